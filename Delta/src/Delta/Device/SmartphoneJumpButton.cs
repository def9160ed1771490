/*
 * Wires the required Button's click to MoveManager.Jump while enabled; the listener is removed on
 * disable, so re-enabling does not add it twice.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Device
{
    [RequireComponent(typeof(Button))]
    public class SmartphoneJumpButton : MonoBehaviour
    {
        Button jumpButton;
        MoveManager moveManager;

        void OnEnable()
        {
            jumpButton = GetComponent<Button>();
            jumpButton?.onClick.AddListener(OnClick);
            moveManager = Core.Utility.SingletonMonoBehaviour<MoveManager>.Instance;
        }

        void OnDisable()
        {
            jumpButton?.onClick.RemoveListener(OnClick);
        }

        private void OnClick()
        {
            moveManager.Jump();
        }
    }
}
