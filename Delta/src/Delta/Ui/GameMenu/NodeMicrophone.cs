using Delta.Ui.Common;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// Mute node; holds only the icon and overlay references, the permission flag and the mute
	/// flag.
	/// </summary>
	public class NodeMicrophone : NodeBase
    {
        /// <summary> ミュートのオンオフで使用するオブジェクト </summary>
        [SerializeField]
        private GameObject[] micIcon = null;
        /// <summary> ミュートのオーバーレイ </summary>
        [SerializeField]
        private GameObject[] mic_Overlay;

        /// <summary> ボタンでマイクにブロックかかけられているか </summary>
        private bool micPermission;

		/// <summary> ミュートのオンオフのフラグ </summary>
		public bool MicMute { get; set; }
    }
}
