/*
 * Mirrors on-screen WASD movement buttons into the PC move controller. Each frame, Update checks
 * whether each assigned button's Animator is in its Pressed state and writes that to the matching
 * wMove, aMove, sMove or dMove flag. Initialize runs the one-time setup, which uses the user's
 * saved option and AppConfig.ShowMoveControl to decide whether the whole movement HUD is shown.
 */
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui.Common;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
    // 移動HUDの監視クラス
    public class HUDMoveButton : MenuBase
    {
        [Header("前方向移動ボタンUIオブジェクト格納用")]
        [SerializeField] private GameObject _moveWButton = null;
        [Header("左方向移動ボタンUIオブジェクト格納用")]
        [SerializeField] private GameObject _moveAButton = null;
        [Header("後方向移動ボタンUIオブジェクト格納用")]
        [SerializeField] private GameObject _moveSButton = null;
        [Header("右方向移動ボタンUIオブジェクト格納用")]
        [SerializeField] private GameObject _moveDButton = null;
        private MoveControllerPc _MoveControllerPC = null;
        private bool isInitialize = false;

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize(string option = null)
        {
            if (!isInitialize)
            {
                Once();
            }
        }

        // HUDの更新
        private void Update()
        {
            // The controller is looked up lazily and cached. A null MoveController.Instance casts
            // to null, so the frame is skipped until an instance exists.
            if (_MoveControllerPC == null)
            {
                _MoveControllerPC = (MoveControllerPc)MoveController.Instance;
            }
            if(_MoveControllerPC == null)
            {
                return;
            }
            // An unassigned button is skipped, so its direction flag keeps whatever value it
            // already had instead of being cleared.
            if (_moveWButton != null)
            {
                _MoveControllerPC.wMove = CheckButtonHold(_moveWButton);
            }
            if (_moveAButton != null)
            {
                _MoveControllerPC.aMove = CheckButtonHold(_moveAButton);
            }
            if (_moveSButton != null)
            {
                _MoveControllerPC.sMove = CheckButtonHold(_moveSButton);
            }
            if (_moveDButton != null)
            {
                _MoveControllerPC.dMove = CheckButtonHold(_moveDButton);
            }

        }

        protected override void Once()
        {
            SetMoveButtonActive();

            isInitialize = true;
        }

        /// <summary>
        /// ボタンオブジェクトからそのボタン状態を判定する
        /// </summary>
        /// <param name="buttonobj"></param>
        /// <returns></returns>
        private bool CheckButtonHold(GameObject buttonobj)
        {
            Animator animator = buttonobj.GetComponent<Animator>();

            if (animator == null)
            {
                return false;
            }

            // Only the current state of layer 0 is checked. A button counts as held while that
            // state is named Pressed, and a button with no Animator always reads as not held.
            return animator.GetCurrentAnimatorStateInfo(0).IsName("Pressed");
        }

        // ボタンの非表示設定
        public void SetMoveButtonActive()
        {
            // Reads the saved setting for the logged-in character, keyed by its characterUuid,
            // falling back to 1 when nothing is stored.
            AppConfig.MouseMoveShowHide saveMouseMoveShowHide = (AppConfig.MouseMoveShowHide)SaveData.SaveDataManager.GetInt_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionMouseMoveShowhide", 1);

            bool isOn = false;

            switch (saveMouseMoveShowHide)
            {
                case AppConfig.MouseMoveShowHide.Show:
                    isOn = true;
                    break;
                case AppConfig.MouseMoveShowHide.Hide:
                    isOn = false;
                    break;
                // Any other stored value leaves isOn false, which hides the HUD unless
                // ShowMoveControl overrides it below.
                default:
                    break;
            }

            if (AppConfig.ShowMoveControl)
            {
                isOn = true;
            }

            // Deactivating this object also stops Update, so the movement flags stop being written
            // while the HUD is hidden.
            gameObject.SetActive(isOn);
        }
    }
}
