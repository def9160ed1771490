using System;
using Delta.Core.Utility;
using Delta.Webview;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// The text input bar for a web view (smartphone): what is typed goes to the page instead of the chat.
	/// The actions given on opening replace WebviewControl's own ones.
	/// </summary>
	public class NodeWebViewInput : NodeTextChatInput
	{
		private Action<string> inputAction_;
		private Action backspaceAction_;
		private Action deleteAction_;
		private Action closeAction_;

		/// <summary>
		/// 外部入力を開く。null の処理は WebviewControl の既定の処理を使う。
		/// </summary>
		public void OpenWebViewInput(Action<string> inputAct, Action backspaceAct, Action deleteAct, Action closeAct, Action<string> nativeAct, bool forWebView, bool noscanfield)
		{
			WebviewControl webviewControl = SingletonMonoBehaviour<WebviewControl>.Instance;
			inputAction_ = inputAct ?? webviewControl.InputAction;
			backspaceAction_ = backspaceAct ?? webviewControl.BackSpaceAction;
			deleteAction_ = deleteAct ?? webviewControl.DeleteAction;
			closeAction_ = closeAct ?? webviewControl.CloseAction;

			if (!ViewObject.activeSelf)
				ViewObject.SetActive(true);
		}

		/// <summary>
		/// 入力した文字列をWebViewに送る
		/// </summary>
		public void OnWebViewInput(string input)
		{
			inputAction_?.Invoke(input);
		}

		public void OnWebViewBackSpace()
		{
			backspaceAction_?.Invoke();
		}

		public void OnWebViewDelete()
		{
			deleteAction_?.Invoke();
		}

		public void OnWebViewClose()
		{
			closeAction_?.Invoke();
			CloseTextChatInput();
		}
	}
}
