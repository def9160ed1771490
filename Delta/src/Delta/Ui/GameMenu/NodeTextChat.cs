using System;
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// The text chat button of the HUD: opens and closes the chat input, switches its channel
	/// and shows the input's errors.
	/// </summary>
	public class NodeTextChat : NodeBase
	{
		/// <summary>
		/// One button per channel type, indexed by ClientReceiver.ChannelType; only the current
		/// channel's button is shown.
		/// </summary>
		[Serializable]
		public class TCInputTypeSwitch
		{
			public GameObject btn;
		}

		public enum TCInputErrorType
		{
			Restriction,
			NotConection,
			RealNotConection,
			LimitOver,
			NotTyping,
		}

		[SerializeField]
		private NodeTextChatInput textChatInput = null;
		public NodeTextChatInput TextChatInput { get { return textChatInput; } }

		[SerializeField]
		private Text errorText = null;

		/// <summary>
		/// Error messages indexed by TCInputErrorType.
		/// </summary>
		[SerializeField, EnumNamedArray(typeof(TCInputErrorType))]
		private string[] errorMessages = new string[0];

		private static NodeTextChat instance_ = null;

		private ClientReceiver.ChannelType inputType_ = ClientReceiver.ChannelType.C_WORLD;

		private void Awake()
		{
			instance_ = this;
		}

		private void OnDestroy()
		{
			if (instance_ == this)
			{
				instance_ = null;
			}
		}

		/// <summary>
		/// 入力欄の開閉
		/// </summary>
		public override void OnClickNode()
		{
			if (textChatInput.gameObject.activeSelf)
			{
				CloseTextChatInput();
			}
			else
			{
				OpenTextChatInput(inputType_);
			}
		}

		/// <summary>
		/// 送信先チャンネルを次に切り替える
		/// </summary>
		public void ChangeInputType()
		{
			int count = Enum.GetValues(typeof(ClientReceiver.ChannelType)).Length;
			OpenTextChatInput((ClientReceiver.ChannelType)(((int)inputType_ + 1) % count));
		}

		public void OpenTextChatInput(ClientReceiver.ChannelType _typ, ulong? _id = null)
		{
			inputType_ = _typ;
			if (errorText != null)
			{
				errorText.text = "";
			}
			textChatInput.gameObject.SetActive(true);
			textChatInput.OpenTextChatInput(_typ, _id);
		}

		public void CloseTextChatInput()
		{
			textChatInput.CloseTextChatInput();
		}

		/// <summary>
		/// 入力エラーの表示. message is the refused input.
		/// </summary>
		public static void ErrorSet(TCInputErrorType type, string message)
		{
			if (instance_ == null)
			{
				return;
			}
			if (instance_.errorText != null && (int)type < instance_.errorMessages.Length)
			{
				instance_.errorText.text = instance_.errorMessages[(int)type];
			}
		}
	}
}
