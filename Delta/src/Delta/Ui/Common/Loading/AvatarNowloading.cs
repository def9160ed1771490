/*
 * Shows or hides one assigned icon object to mark an avatar as loading; with no icon assigned,
 * SetAvatarLoading does nothing.
 */
using UnityEngine;

namespace Delta.Ui.Common.Loading
{
    /// <summary>
    /// アバター読み込み中アイコン
    /// </summary>
    public class AvatarNowloading : MonoBehaviour
    {
        [SerializeField] private GameObject icon;

        /// <summary>
        /// 読み込み中表示のオン・オフ
        /// </summary>
        public void SetAvatarLoading(bool isOn)
        {
            if (icon != null)
            {
                icon.SetActive(isOn);
            }
        }
    }
}
