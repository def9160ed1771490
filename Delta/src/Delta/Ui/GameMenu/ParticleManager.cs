/*
 * Spawns emote effect prefabs taken from the EmoteManager on the same GameObject and tracks them
 * in two lists: effects parented to this transform at its origin, and free effects placed at a
 * given world position, rotation and scale. Each list can be cleared on its own, and both are
 * cleared when this component is destroyed. Effects with a positive lifetime are also scheduled
 * for destruction, and entries already destroyed are pruned from a list whenever a new effect is
 * added to it.
 */
using System.Collections.Generic;
using Delta.Avatar.Emote;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// エモートのエフェクトを出す。エフェクトのプレハブは同じオブジェクトの EmoteManager が読み込んだものを使う。
    /// アバターに付けて出すもの(自分のエモート)と、位置を指定して出すもの(他人から届いたタッチ演出)を分けて持つ
    /// </summary>
    public class ParticleManager : MonoBehaviour
    {
        private EmoteManager emoteManager_ = null;

        private readonly List<GameObject> effects_ = new List<GameObject>();

        private readonly List<GameObject> otherEffects_ = new List<GameObject>();

        public void Initialize()
        {
            emoteManager_ = GetComponent<EmoteManager>();
        }

        /// <summary>
        /// アバターに付けてエフェクトを出す。deadTime 秒後に消す(0以下なら消さない)
        /// </summary>
        public void PlayParticle(int emoteId, float deadTime)
        {
            var obj = CreateEffect(emoteId, transform);
            if (obj == null)
            {
                return;
            }
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
            Register(effects_, obj, deadTime);
        }

        /// <summary>
        /// 指定の位置、向き、大きさでエフェクトを出す
        /// </summary>
        public void PlayParticle(int emoteId, Vector3 position, Quaternion rotation, Vector3 scale, float deadTime)
        {
            var obj = CreateEffect(emoteId, null);
            if (obj == null)
            {
                return;
            }
            obj.transform.SetPositionAndRotation(position, rotation);
            obj.transform.localScale = scale;
            Register(otherEffects_, obj, deadTime);
        }

        /// <summary>
        /// アバターに付けたエフェクトを消す
        /// </summary>
        public void ResetEffect()
        {
            Clear(effects_);
        }

        /// <summary>
        /// 位置を指定して出したエフェクトを消す
        /// </summary>
        public void ResetOtherEffect()
        {
            Clear(otherEffects_);
        }

        private void OnDestroy()
        {
            Clear(effects_);
            Clear(otherEffects_);
        }

        private GameObject CreateEffect(int emoteId, Transform parent)
        {
            // Looks the EmoteManager up on first use, so playing works even when Initialize was
            // not called first.
            if (emoteManager_ == null)
            {
                Initialize();
            }
            object prefab;
            // An unknown emote id or a missing EmoteManager plays nothing.
            if (emoteManager_ == null || !emoteManager_.EmoteEffects.TryGetValue(emoteId, out prefab))
            {
                return null;
            }
            // The table holds plain objects; a value that is not a GameObject is skipped.
            var source = prefab as GameObject;
            if (source == null)
            {
                return null;
            }
            return parent != null ? Instantiate(source, parent) : Instantiate(source);
        }

        private void Register(List<GameObject> list, GameObject obj, float deadTime)
        {
            // Drops entries already destroyed by their timer, since Unity's null check is true for
            // destroyed objects.
            list.RemoveAll(o => o == null);
            list.Add(obj);
            if (deadTime > 0f)
            {
                // A deadTime of 0 or less keeps the effect until a reset or this component's
                // destruction.
                Destroy(obj, deadTime);
            }
        }

        private static void Clear(List<GameObject> list)
        {
            foreach (var obj in list)
            {
                // Skips effects that their timer has already destroyed.
                if (obj != null)
                {
                    Destroy(obj);
                }
            }
            list.Clear();
        }
    }
}
