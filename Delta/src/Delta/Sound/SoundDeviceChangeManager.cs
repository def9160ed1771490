/*
 * Keeps the list of microphones from Unity and the one chosen for use, and its methods always pick
 * a device from the list, or the empty string when there are none. UpdateMicDevice refreshes the
 * list. SetMicDeviceChange picks a device and passes it to the voice chat service when that
 * service exists. WorldJoinSetup runs both with the saved setting.
 */
using System.Collections.Generic;
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.Events;

namespace Delta.Sound
{
    /// <summary>
    /// 使えるマイクの一覧と、使用中のマイクを持つ。マイクの切り替えはボイスチャットへ伝える
    /// </summary>
    public class SoundDeviceChangeManager : SingletonMonoBehaviour<SoundDeviceChangeManager>
    {
        private readonly List<string> micDevices_ = new List<string>();

        private string nowPlayingMicDevice_ = "";

        /// <summary>
        /// 使えるマイクの一覧(UpdateMicDevice で更新する。コピーではなく内部の一覧を返す)
        /// </summary>
        public List<string> getMicDevices { get { return micDevices_; } }

        /// <summary>
        /// 使用中のマイク(無ければ空文字)
        /// </summary>
        public string getNowPlayingMicDevice { get { return nowPlayingMicDevice_; } }

        /// <summary>
        /// マイクの一覧を取り直す。使用中のマイクが無くなっていたら先頭のマイクにする
        /// </summary>
        public void UpdateMicDevice()
        {
            micDevices_.Clear();
            micDevices_.AddRange(Microphone.devices);
            // The current device is kept if it is still in the list; otherwise the first device is
            // used. For example, with a list of A and B after the current device C goes away, A is
            // chosen.
            if (!micDevices_.Contains(nowPlayingMicDevice_))
            {
                nowPlayingMicDevice_ = micDevices_.Count > 0 ? micDevices_[0] : "";
            }
        }

        /// <summary>
        /// 使うマイクを変える。一覧に無い名前(空文字を含む)なら先頭のマイクにする
        /// </summary>
        public void SetMicDeviceChange(string deviceName, UnityAction callback)
        {
            if (!string.IsNullOrEmpty(deviceName) && micDevices_.Contains(deviceName))
            {
                nowPlayingMicDevice_ = deviceName;
            }
            else
            {
                nowPlayingMicDevice_ = micDevices_.Count > 0 ? micDevices_[0] : "";
            }

            if (MMVVServiceManager.HasInstance)
            {
                MMVVServiceManager.Instance.SetMicDeviceChange(nowPlayingMicDevice_, false, callback);
            }
            else
            {
                // Without the voice chat service the callback still runs, so callers are not left
                // waiting.
                callback?.Invoke();
            }
        }

        /// <summary>
        /// ワールド入室時: 一覧を取り直し、設定のマイクを選び直す
        /// </summary>
        public void WorldJoinSetup()
        {
            UpdateMicDevice();
            SetMicDeviceChange(AppConfig.Instance.soundMicDeviceSetting, null);
        }
    }
}
