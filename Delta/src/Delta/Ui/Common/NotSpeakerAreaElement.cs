/*
 * One row in a list of IW_NotSpeakerArea objects. The row shows the area's name and uses a check
 * mark to mirror whether the area's game object is active. SetElement binds an area and wires both
 * buttons, and OnEnable re-syncs the check mark. Either click asks the EditModeManager's edit UI
 * to refresh the list buttons, then adds or removes the area's red collider visualizer to match
 * the check mark and the row's selection.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;
using Delta.EditMode;
using IwSdk.Component.Area;

namespace Delta.Ui.Common
{
    ///チェックボックス付きボタンのクリック時の挙動を制御する
    //原則的にEditUIのGetCheckNotSpeakerAreaListのリストアップ要素として使う
    //機能を流用する場合は、エリア配置ロジックまで対応する必要がある
    public class NotSpeakerAreaElement : MonoBehaviour
    {
        #region serialize
        [Header("エリアボタン格納用")] [SerializeField] UiColliderCallbacker areaButton;
        Button myButton;
        [Header("チェックボックスボタン格納用")] [SerializeField] UiColliderCallbacker checkBoxButton;
        [Header("エリア名Text格納用")] [SerializeField] Text areaNameText;
        [Header("チェックマークオブジェクト格納用")] [SerializeField] GameObject checkMarkObj;
        [Header("紐付いた発言禁止エリア ※設定不要")] [SerializeField] IW_NotSpeakerArea notSpeakerArea;
        #endregion

        #region property
        public UiColliderCallbacker getareaButton => areaButton;
        /// <summary>
        /// Looks up the Button on areaButton and caches it. While that lookup finds nothing, it
        /// returns null and the lookup is retried on the next access.
        /// </summary>
        Button getMyButton => myButton ? myButton : myButton = getareaButton?.GetComponent<Button>();
        /// <summary>
        /// These read false, or an empty name, when the referenced object is missing.
        /// </summary>
        public bool getCheckMarkObjActive => checkMarkObj?.activeInHierarchy ?? false;
        public bool getNotSpeakerAreaActive => notSpeakerArea?.gameObject?.activeInHierarchy ?? false;
        public string getNotSpeakerAreaName => notSpeakerArea?.gameObject?.name ?? "";
        #endregion

        /// <summary>
        /// Runs again on each enable, so the check mark shows the area's state at the moment the
        /// row appears.
        /// </summary>
        void OnEnable()
        {
            CheckMarkSetup();
        }

        public void SetElement(IW_NotSpeakerArea nsa)
        {
            // A null area leaves the row exactly as it was, including any earlier binding and
            // callbacks.
            if (nsa == null) return;
            notSpeakerArea = nsa;
            //ゲームオブジェクトには日本語名を設定しているが、
            //一度保存して読み込むと文字化けするので文字列をオーバーライドする
            if (areaNameText) areaNameText.text = notSpeakerArea.gameObject.name;

            CheckMarkSetup();

            if (areaButton) areaButton.Callback = OnAreaButton;
            if (checkBoxButton) checkBoxButton.Callback = OnCheckBoxButton;
        }

        //参照エリアのアクティブ状態に依存せずにチェックマークのみのアクティブ状態を弄る機会もあるかもしれないので分けておく
        void CheckMarkSetup()
        {
            // The check mark copies the area's activeInHierarchy. If either reference is missing,
            // nothing changes.
            if (checkMarkObj && notSpeakerArea)
            {
                var forceActive = notSpeakerArea.gameObject.activeInHierarchy;
                if (forceActive)
                {
                    if (!checkMarkObj.activeInHierarchy) checkMarkObj.SetActive(true);
                }
                else
                {
                    if (checkMarkObj.activeInHierarchy) checkMarkObj.SetActive(false);
                }
            }
        }

        /// <summary>
        /// First calls ResetColliderVisualizers with the area. It then adds a red
        /// ColliderVisualizer only when the check mark is shown and forcedoffflag is false;
        /// otherwise it destroys any existing one. For example, a shown mark with forcedoffflag
        /// true removes the visualizer.
        /// </summary>
        void CheckMarkColliderVisualizer(bool forcedoffflag = false)
        {
            if (notSpeakerArea != null)
            {
                SingletonMonoBehaviour<EditModeManager>.Instance.ResetColliderVisualizers(notSpeakerArea);

                var visualizer = notSpeakerArea?.GetComponent<ColliderVisualizer>();
                if (checkMarkObj.activeInHierarchy && !forcedoffflag)
                {
                    if (visualizer == null)
                    {
                        notSpeakerArea.gameObject.AddComponent<ColliderVisualizer>().Initialize(ColliderVisualizer.VisualizerColorType.Red);    // 禁止.
                    }
                }
                else
                {
                    if (visualizer != null)
                    {
                        visualizer.DestroyColliderVisualizer();
                    }
                }
            }
        }

        //リストボタンのクリック時にEditorUIを更新する
        void OnAreaButton()
        {
            NotSpeakerAreaElement mine = null;
            // The row counts as selected only when its Button's normal trigger is named "Normal".
            // Otherwise mine stays null, the edit UI is passed null, and the visualizer is forced
            // off.
            if (getMyButton && getMyButton.animationTriggers.normalTrigger == "Normal") mine = this;
            SingletonMonoBehaviour<EditModeManager>.Instance.getEditUI.ResetNotSpeakerAreaListUIButton(mine);
            CheckMarkColliderVisualizer(mine == null);
        }

        //チェックマークのオンオフの変更
        void OnCheckBoxButton()
        {
            // The toggle reads activeInHierarchy, so under an inactive parent the mark reads as
            // off and is switched on.
            checkMarkObj.SetActive(!checkMarkObj.activeInHierarchy);
            SingletonMonoBehaviour<EditModeManager>.Instance.getEditUI.ResetNotSpeakerAreaListUIButton(this); //オンオフ時のEditorUI更新
            // No force flag is passed, so the visualizer follows the new check-mark state.
            CheckMarkColliderVisualizer();
        }
    }
}
