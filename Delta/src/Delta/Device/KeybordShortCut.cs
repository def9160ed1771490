/*
 * Checks keyboard shortcuts each frame. Exactly one modifier branch runs per frame, and left Shift
 * takes precedence over either Control key. Shift+C leaves camera mode through the camera mode
 * manager, using an exit callback chosen per project, then turns off the camera footer button and
 * the camera UI switch.
 */
using UnityEngine;
using Delta.Ui.GameMenu;
using Delta.Core.Utility;

namespace Delta.Device
{
    public class KeybordShortCut : MonoBehaviour
    {
        void Update()
        {

            // シフト押しながらの処理
            if (Input.GetKey(KeyCode.LeftShift))
            {
                CheckShiftShortCut();
            }
            else if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                CheckCtrlShortCut();
            }
            else
            {
                CheckShortCut();
            }

        }

        void CheckShiftShortCut()
        {
            if (Input.GetKeyDown(KeyCode.C))
            {
                System.Action callback = null;
                // Delta, Life and Chemistry use CameraUIManager's exit handler and Pike uses
                // CaldatraCameraUIManager's; any other project passes a null callback.
                switch (AppConfig.projectId)
                {
                    case AppConfig.ProjectId.Delta:
                    case AppConfig.ProjectId.Life:
                    case AppConfig.ProjectId.Chemistry:
                        callback = SingletonMonoBehaviour<CameraUIManager>.Instance.OnExitCameraMode;
                        break;
                    case AppConfig.ProjectId.Pike:
                        callback = SingletonMonoBehaviour<CaldatraCameraUIManager>.Instance.OnExitCameraMode;
                        break;
                }

                // Nothing happens when no camera mode manager exists, even though the callback has
                // already been chosen.
                if (SingletonMonoBehaviour<CameraModeManager>.HasInstance)
                {
                    SingletonMonoBehaviour<CameraUIManager>.Instance.DisableFocusMode();
                    SingletonMonoBehaviour<CameraModeManager>.Instance.ExitCameraMode(callback);

                    MainMenu.Instance.Bottom.SwitchButtonEnabled(HUDBottom.FooterType.Camera, false);
                    SingletonMonoBehaviour<CameraUIManager>.Instance.SetUISwitch(false);
                }
            }
        }

        void CheckCtrlShortCut()
        {

        }

        void CheckShortCut()
        {
        }

    }
}
