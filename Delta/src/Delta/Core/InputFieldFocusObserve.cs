/*
 * Watches the globally selected UI object each frame in cloud-gaming builds and reports
 * input-field focus changes to the server over the cloud-gaming UDP controller's custom data
 * channel. When an editable InputField becomes selected, its current text is sent. When the
 * selection leaves an input field, an out-of-focus message is sent instead. Text entered on the
 * native side comes back through InputFieldText, which writes it into the cached field and clears
 * the selection so that the next Update reports the loss of focus.
 */
using Delta.CloudGaming;
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Delta.Core{
	/// <summary>
	/// クラウドゲーのみで<br/>
	/// グローバルで選択状態のオブジェクトがInputFieldコンポーネントを持って居たら、そのテキストをサーバーに送る
	/// </summary>
	public class InputFieldFocusObserve : SingletonMonoBehaviour<InputFieldFocusObserve>
	{

		private GameObject lastSelectedObject;
		private bool isInitialized;
		//コンポーネントキャッシュ用
		private InputField inputFieldComponent;

		/// <summary>
		/// Must be called before Update does anything; it also keeps this object alive across scene
		/// loads.
		/// </summary>
		public void Initialize(){
			isInitialized = true;
			DontDestroyOnLoad(this);
		}

		private void Update(){
			if (!AppConfig.IsCloudGaming || !isInitialized) return;

			var current = EventSystem.current.currentSelectedGameObject;

			// Messages are sent only when the selection changes, not every frame.
			if (lastSelectedObject == current)
			{
				return;
			}

			// Based on the previous selection, so leaving an input field is reported when the new
			// selection is a non-input object or nothing; moving to another editable field sends
			// only the new focus message.
			var needNotify = (lastSelectedObject != null && lastSelectedObject.GetComponent<InputField>() != null);

			//フォーカスがある状態
			if (current != null)
			{
				//フォーカスのあるオブジェクトがインプットフィールド
				inputFieldComponent = current.GetComponent<InputField>();
				// Read-only fields count as non-input objects, so selecting one after an input
				// field sends the out-of-focus message.
				if (inputFieldComponent != null && !inputFieldComponent.readOnly)
				{
					//パスワードの入力フィールドだったら
					if (inputFieldComponent.inputType == InputField.InputType.Password)
					{
						SingletonMonoBehaviour<TencentCloudGamingUDPController>.Instance.CustomDataChanelSendMessage("OnFocusInputField_Password", inputFieldComponent.text); //テキスト欄が空でもFocusのメッセージは送る
					} else {
						SingletonMonoBehaviour<TencentCloudGamingUDPController>.Instance.CustomDataChanelSendMessage("OnFocusInputField", inputFieldComponent.text); //テキスト欄が空でもFocusのメッセージは送る
					}
				}
				else if(needNotify)
				{//前にFocusがあったが、フォーカスのあるオブジェクトがインプットフィールドでない(Focusしてあったオブジェクトの＿下Focusが外れた)
					SingletonMonoBehaviour<TencentCloudGamingUDPController>.Instance.CustomDataChanelSendMessage("OutOfFocusInputField", "");
					//コンポーネントキャッシュを破棄
					inputFieldComponent = null;
				}
			}
			else if(needNotify)
			{//前にFocusがあったが、フォーカスが無くなった(クリック空白場所：inputField以外のオブジェクトをクリック)
				SingletonMonoBehaviour<TencentCloudGamingUDPController>.Instance.CustomDataChanelSendMessage("OutOfFocusInputField", "");
				//コンポーネントキャッシュを破棄
				inputFieldComponent = null;
			}

			lastSelectedObject = current;
		}

		private string inputFieldText = "";

		/// <summary>
		/// ネイティブからセットされるテキスト内容
		/// </summary>
		/// <param name="message"></param>
		public void InputFieldText(string message)
		{
			if (inputFieldComponent != null)
            {
				inputFieldComponent.text = message;
				Debug.Log("[InputFieldFocusObserve.InputFieldText] message : " + (inputFieldComponent.inputType == InputField.InputType.Password ? "********" : message));
			}
			// Clearing the selection makes the next Update see a change away from the input field
			// and send OutOfFocusInputField.
			EventSystem.current.SetSelectedGameObject(null);

			Debug.Log(string.Format("[InputFieldFocusObserve.InputFieldText] EventSystem.current.currentSelectedGameObject is null : {0}", EventSystem.current.currentSelectedGameObject == null));
		}
	}
}
