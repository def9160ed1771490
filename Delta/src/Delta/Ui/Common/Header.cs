/*
 * Shows the local user's account name, taken from UserInfoManager's profile.
 */
using Delta.Avatar;
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    /// <summary>
    /// メニューのヘッダー。自分の名前を出す
    /// </summary>
    public class Header : MonoBehaviour
    {
        [SerializeField]
        private Text nameText = null;

        /// <summary>
        /// 表示を自分のプロフィールに合わせる
        /// </summary>
        public void ViewUpdate()
        {
            // The HasInstance check avoids reading Instance when no manager exists. With no
            // manager or no profile, the name text keeps whatever it showed before.
            var profile = SingletonMonoBehaviour<UserInfoManager>.HasInstance ? SingletonMonoBehaviour<UserInfoManager>.Instance.myProfileData : null;
            if (nameText && profile != null)
            {
                nameText.text = profile.accountName;
            }
        }
    }
}
