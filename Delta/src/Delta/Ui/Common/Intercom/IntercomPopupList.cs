using System;
using UnityEngine;
using UnityEngine.Events;
using Delta.Core.Utility;

namespace Delta.Ui.Common.Intercom
{
    /// <summary>
    /// インターコムのポップアップの種類
    /// </summary>
    public enum POPUP_TYPE
    {
        Call,
        Notice,
        Log,
    }

    /// <summary>
    /// インターコムのポップアップの表示位置
    /// </summary>
    public enum POPUP_POS
    {
        Top,
        Center,
    }

    /// <summary>
    /// Creates the intercom popups: one prefab per POPUP_TYPE, placed under the parent of its
    /// POPUP_POS. A popup with a count time shows the countdown, any other one a single button.
    /// </summary>
    public class IntercomPopupList : MonoBehaviour
    {
        [SerializeField, EnumNamedArray(typeof(POPUP_TYPE))]
        private PopupBaseIntercom[] popupPrefabs = new PopupBaseIntercom[0];

        [SerializeField, EnumNamedArray(typeof(POPUP_POS))]
        private Transform[] popupParents = new Transform[0];

        /// <summary>
        /// 最後に作ったポップアップ
        /// </summary>
        public GameObject popupObj { get; private set; }

        /// <summary>
        /// ポップアップを作る. On a reconnect the popup made before the connection was lost is
        /// still shown; it is replaced rather than shown twice.
        /// </summary>
        public void CreatePopup(POPUP_TYPE type, POPUP_POS pos, string title, string body, string btnText, UnityAction callback, int countTime, bool reconnect)
        {
            if (reconnect && popupObj != null)
            {
                Destroy(popupObj);
            }

            Transform parent = (int)pos < popupParents.Length && popupParents[(int)pos] != null ? popupParents[(int)pos] : transform;
            PopupBaseIntercom popup = Instantiate(popupPrefabs[(int)type].gameObject, parent, false).GetComponent<PopupBaseIntercom>();
            popup.gameObject.SetActive(true);
            if (0 < countTime)
            {
                popup.Initialize(title, body, countTime);
            }
            else
            {
                popup.Initialize(title, body, btnText, callback);
            }
            popupObj = popup.gameObject;
        }
    }
}
