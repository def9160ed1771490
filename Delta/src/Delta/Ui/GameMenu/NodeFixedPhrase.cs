/*
 * Shows one fixed chat phrase and, when tapped, hands its whole data object back to the callback
 * that the data itself carries.
 */
using System;
using UnityEngine;
using Delta.Ui.Common;
using UnityEngine.UI;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Core.Asset_Bundle;
using Delta.Sound;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// 定型文ノード
    /// </summary>
    public class NodeFixedPhrase : NodeBase
    {
        #region local param
        /// <summary>
        /// Kept so OnClickNode can pass the same object it was bound with back to the callback.
        /// </summary>
        private SelectFixedPhraseGridScrollData data = null;
        #endregion local param

        #region inspector
        [SerializeField]
        private Text phrase;

        /// <summary> ”定型文”枠画像</summary>
        [SerializeField]
        private Image defaultFrame;

        /// <summary> "自分でチャットを書く"枠画像 </summary>
        [SerializeField]
        private Image inputFrame;

        [SerializeField] 
        private UiColliderNode uiCollider;
        #endregion inspector

        #region local param
        private Action<SelectFixedPhraseGridScrollData> selectFunc;
        #endregion local param

        public void SetInfo(SelectFixedPhraseGridScrollData _data)
        {
            this.data = _data;
            this.selectFunc = _data.selectFunc;
            this.phrase.text = _data.info.label;
            // Id 0 marks the write-your-own entry: it shows the input frame and hides the phrase
            // frame. Any other id, e.g. 3, does the opposite.
            this.defaultFrame.enabled = _data.info.id != 0;
            this.inputFrame.enabled = _data.info.id == 0;
            this.uiCollider.Initialize();
        }

        public override void OnClickNode()
        {
            IWAudioManager.Instance.PlaySound("se_common_ok");
            if (selectFunc != null)
            {
                this.selectFunc.Invoke(this.data);
            }
        }
    }
}
