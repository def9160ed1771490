/*
 * Wraps the VRMBlendShapeProxy found on this object or its children in Awake, and sets and reads
 * blend shape values by preset. Each preset's BlendShapeKey is created on first use and cached in
 * presetToKeyMap, so later calls reuse it. Every method does nothing when no proxy was found, and
 * GetValue then returns -1. Values are applied at once through ImmediatelySetValue rather than
 * accumulated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VRM;

namespace Delta.VRM
{
    /// <summary>VRMのモデルのBlendShapeを扱う</summary>
    public class VRMBlendShapeManager : MonoBehaviour
    {
        private VRMBlendShapeProxy blendShapeProxy;

        /// <summary>
        /// Keys are cached per preset and filled only through TryAddBlendShapeKey.
        /// </summary>
        private Dictionary<BlendShapePreset, BlendShapeKey> presetToKeyMap = new Dictionary<BlendShapePreset, BlendShapeKey>();

        private void Awake()
        {
            // Searches children too. Awake runs once, so if no proxy is found here,
            // blendShapeProxy stays null and a proxy added later is not picked up.
            blendShapeProxy = GetComponentInChildren<VRMBlendShapeProxy>();
        }

        private void TryAddBlendShapeKey(BlendShapePreset preset)
        {
            // Presets already cached are skipped, since Dictionary.Add throws on an existing key.
            if (presetToKeyMap.ContainsKey(preset))
            {
                return;
            }

            presetToKeyMap.Add(preset, BlendShapeKey.CreateFromPreset(preset));
        }

        /// <summary>指定されたプリセットの値をセットする</summary>
        /// <param name="preset">セットするプリセット</param>
        /// <param name="value">プリセットにセットする値</param>
        public void SetValue(BlendShapePreset preset, float value)
        {
            if (blendShapeProxy == null)
            {
                return;
            }

            TryAddBlendShapeKey(preset);
            // ImmediatelySetValue applies the value straight away instead of waiting for an Apply
            // call.
            blendShapeProxy.ImmediatelySetValue(presetToKeyMap[preset], value);
        }

        /// <summary>指定されたプリセットの値を取得する</summary>
        /// <param name="preset">取得するプリセット</param>
        /// <returns>指定されたプリセットの値</returns>
        public float GetValue(BlendShapePreset preset)
        {
            if (blendShapeProxy == null)
            {
                // -1 signals that no proxy is present.
                return -1;
            }

            TryAddBlendShapeKey(preset);

            return blendShapeProxy.GetValue(presetToKeyMap[preset]);
        }

        public void SetEyeLookAt(float lYaw, float rYaw, float lPitch, float rPitch)
        {
        }

        /// <summary>両眼まばたき処理</summary>
        /// <param name="l">左眼まばたきの値</param>
        /// <param name="r">右眼まばたきの値</param>
        public void SetLRBlink(float l, float r)
        {
            if (blendShapeProxy == null)
            {
                return;
            }

            // The left and right eyes use separate presets.
            SetValue(BlendShapePreset.Blink_L, l);
            SetValue(BlendShapePreset.Blink_R, r);
        }

        /// <summary>まばたき処理</summary>
        /// <param name="value">まばたきの値</param>
        public void SetBlink(float value)
        {
            if (blendShapeProxy == null)
            {
                return;
            }

            SetValue(BlendShapePreset.Blink, value);
        }

        /// <summary>口のシェイプをセットする</summary>
        /// <param name="a">Aのシェイプの値</param>
        /// <param name="i">Iのシェイプの値</param>
        /// <param name="u">Uのシェイプの値</param>
        /// <param name="e">Eのシェイプの値</param>
        /// <param name="o">Oのシェイプの値</param>
        public void SetMouthValue(float a, float i, float u, float e, float o)
        {
            if (blendShapeProxy == null)
            {
                return;
            }

            SetValue(BlendShapePreset.A, a);
            SetValue(BlendShapePreset.I, i);
            SetValue(BlendShapePreset.U, u);
            SetValue(BlendShapePreset.E, e);
            SetValue(BlendShapePreset.O, o);
        }

        /// <summary>全部リセットする</summary>
        public void ResetAllValues()
        {
            if (blendShapeProxy == null)
            {
                return;
            }

            // Sets every member of BlendShapePreset to 0, which also fills the key cache for all
            // of them.
            foreach (BlendShapePreset preset in Enum.GetValues(typeof(BlendShapePreset)))
            {
                SetValue(preset, 0);
            }
        }
    }
}
