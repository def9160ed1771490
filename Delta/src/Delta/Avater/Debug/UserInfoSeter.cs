/*
 * Debug screen helper that fills a UUID input field with a fresh random value, advances the scene
 * through SceneManager and can wipe stored device credentials. The login buttons differ only in
 * side effects: MoveLogin_NoSet re-initializes the user's DeviceInfo first, while the two UUID
 * variants go straight to the next scene. ClearDevice blanks the saved values rather than deleting
 * keys, then persists them.
 */
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Device;
using UnityEngine;
using Delta.SaveData;
using Delta.Ui.Common;
using System;
using UnityEngine.UI;

namespace Delta.Avater.Debug
{
    /// <summary>
    /// ユーザー情報(uuid、名前、)をセットするため
    /// debugのときだけ使用する。
    /// </summary>
    public class UserInfoSeter : MenuSingleton<UserInfoSeter>
    {
        [SerializeField]
        private InputField uuidInput = null;

        // Start is called before the first frame update
        void Start()
        {
            if (UserInfoManager.Instance) { }
        }

        public void MoveLogin_NoSet()
        {
            // Re-initializes the DeviceInfo held by UserInfoManager before the scene change, so
            // the change sees the reset state.
            UserInfoManager.Instance.UserInfo.DeviceInfo.Initialize();
            SingletonMonoBehaviour<SceneManager>.Instance.NextScene();
        }

        public void CreateInstantUuid()
        {
            // Nothing happens when no InputField is assigned in the inspector.
            if(!uuidInput)
            {
                return;
            }
            // The "N" format gives 32 hex digits with no hyphens.
            uuidInput.text = Guid.NewGuid().ToString("N");
        }

        public void MoveLogin_SetUpUuidNotSave()
        {
            SingletonMonoBehaviour<SceneManager>.Instance.NextScene();
        }

        public void MoveLogin_SetUpUuidSave()
        {
            SingletonMonoBehaviour<SceneManager>.Instance.NextScene();
        }
        public void ClearDevice()
        {
            //デバイス情報の消去
            SaveDataManager.SetString_Environment((string.Format("Delta_DeviceUUID_{0}",DeviceTypeManager.AccountRegistrationMode.Auto)), string.Empty);
            // Keys are built from the enum member name, for example Delta_DevicePassword_Auto;
            // UUID and password are blanked for both Auto and Manual modes.
            SaveDataManager.SetString_Environment((string.Format("Delta_DevicePassword_{0}",DeviceTypeManager.AccountRegistrationMode.Auto)), string.Empty);
            SaveDataManager.SetString_Environment((string.Format("Delta_DeviceUUID_{0}", DeviceTypeManager.AccountRegistrationMode.Manual)), string.Empty);
            SaveDataManager.SetString_Environment((string.Format("Delta_DevicePassword_{0}", DeviceTypeManager.AccountRegistrationMode.Manual)), string.Empty);
            // Persists the four blanked entries in one save after all the writes.
            SaveDataManager.Save_Environment();
        }

    }
}
