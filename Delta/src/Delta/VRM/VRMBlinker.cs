/*
 * Makes a VRM avatar blink by driving the Blink preset of a VRMBlendShapeProxy from a coroutine
 * loop. Each cycle waits a random time up to interVal seconds, ramps from 0 to 1 over
 * closeSeconds, holds for closingTime, then ramps back to 0 over openingSeconds. blinkCoroutine is
 * both the running loop and the guard that makes repeated StartBlink and StopBlink calls do
 * nothing, and both also tell NetworkPlayerManager whether blinking is on. Start begins blinking
 * once and OnDisable stops it, so after re-enabling, blinking resumes only through StartBlink.
 */
using System.Collections;
using UnityEngine;
using VRM;
using Delta.Network.RealTime;
using Delta.Core.Utility;

namespace Delta.VRM
{
    /// <summary>VRMの目パチを行うスクリプト</summary>
    public class VRMBlinker : MonoBehaviour
    {
        [SerializeField]
        private float interVal = 5.0f;

        [SerializeField]
        private float closingTime = 0.06f;

        [SerializeField]
        private float openingSeconds = 0.03f;

        [SerializeField]
        private float closeSeconds = 0.10f;

        private VRMBlendShapeProxy blendShapeProxy;

        private bool isBlinking = false;

        private bool isActiveBlinker = true;

        public bool IsActiveBlinker { get => isActiveBlinker; }

        private Coroutine blinkCoroutine = null;

        // コンポーネントをアタッチした際に発動
        private void Reset()
        {
            // The editor calls Reset when the component is added or reset.
            this.blendShapeProxy = GetComponent<VRMBlendShapeProxy>();
        }

        private void Awake()
        {
            // Keeps a proxy that is already set; otherwise it looks on this GameObject only.
            if (blendShapeProxy == null)
            {
                blendShapeProxy = GetComponent<VRMBlendShapeProxy>();
            }
        }

        private void Start()
        {
            StartBlink();
        }

        private void OnDisable()
        {
            StopBlink();
        }

        /// <summary>まばたきを開始する</summary>
        public void StartBlink()
        {
            if (blinkCoroutine != null)
            {
                return;
            }
            isActiveBlinker = true;
            blinkCoroutine = StartCoroutine(BlinkRoutine());

            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SetVRMBlinkerEnable(true);
        }

        /// <summary>まばたきを止める</summary>
        public void StopBlink()
        {
            if (blinkCoroutine == null)
            {
                return;
            }
            isActiveBlinker = false;
            // Stopping the loop does not stop a close or open ramp it started as its own
            // coroutine; the isActiveBlinker flag set above ends a running close.
            StopCoroutine(blinkCoroutine);
            blinkCoroutine = null;
            // Leaves the eyes open.
            SetBlinkValue(0.0f);
            isBlinking = false;

            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SetVRMBlinkerEnable(false);
        }

        private void SetBlinkValue(float value)
        {
            // Skipped when there is no proxy.
            blendShapeProxy?.ImmediatelySetValue(BlendShapePreset.Blink, value);
        }

        /// <summary>目をぱちぱちさせるルーチン</summary>
        private IEnumerator BlinkRoutine()
        {
            while (true)
            {
                while (isActiveBlinker == false)
                {
                    yield return null;
                }

                // 目を閉じて開ける時の間
                float waitTime = Time.time + Random.value * interVal;
                // Example: interVal 5 and Random.value 0.4 give a 2 second pause; the pause ranges
                // from 0 to interVal.
                while (waitTime > Time.time)
                {
                    yield return null;
                }

                // 閉じる
                yield return StartCoroutine(BlinkClose());

                yield return new WaitForSeconds(closingTime);

                // 開く
                yield return StartCoroutine(BlinkOpen());
            }
        }

        /// <summary>目を閉じるルーチン</summary>
        private IEnumerator BlinkClose()
        {
            isBlinking = true;
            var value = 0.0f;
            // With closeSeconds 0.10 the value rises 10 per second, about 0.17 per frame at 60
            // fps, so it reaches 1 in about six frames.
            var closeSpeed = 1.0f / closeSeconds;

            while (true)
            {
                // If blinking was stopped mid-close, the eyes are opened and the close ends.
                if (!isActiveBlinker)
                {
                    SetBlinkValue(0.0f);
                    yield break;
                }

                value += Time.deltaTime * closeSpeed;

                // The loop breaks before setting, so the value never exceeds 1; the exact 1 is set
                // after the loop.
                if (value >= 1.0f)
                {
                    break;
                }

                SetBlinkValue(value);

                yield return null;
            }

            SetBlinkValue(1.0f);

            yield return null;
            isBlinking = false;
        }

        /// <summary>目を開けるルーチン</summary>
        private IEnumerator BlinkOpen()
        {
            isBlinking = true;
            var value = 1.0f;
            // With openingSeconds 0.03 the value falls about 33 per second, so at 60 fps the eyes
            // open in two frames.
            var openSpeed = 1.0f / openingSeconds;

            while (true)
            {
                value -= Time.deltaTime * openSpeed;

                // A value below 0 is never applied.
                if (value < 0.0f)
                {
                    break;
                }

                SetBlinkValue(value);

                yield return null;
            }

            SetBlinkValue(0.0f);//念のため値を下げる

            yield return null;

            isBlinking = false;
        }
    }
}
