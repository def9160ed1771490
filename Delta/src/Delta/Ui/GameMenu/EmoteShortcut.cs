/*
 * One emote shortcut slot. Initialize wires the collider's button action to OnClick and fills the
 * slot, Set swaps the shown emote, and a click passes the slot's EmoteData to ClickEvent.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.Common;
using Delta.Avatar.Emote;
using Delta.Device;

namespace Delta.Ui.GameMenu
{
	public class EmoteShortcut : MonoBehaviour
	{
		public delegate void OnClickEvent(EmoteData data);
		public OnClickEvent ClickEvent { get; set; } = null;

		[SerializeField]
		private Image mImage = null;

		[SerializeField]
		private UiColliderCallbacker mCollider = null;

		public EmoteData Data { private set; get; }
		public bool IsEmpty => Data == null;

		public void Initialize(EmoteData data = null, OnClickEvent onClick = null)
		{
			ClickEvent = onClick;
			mCollider.Initialize();
			mCollider.ButtonAction = OnClick;
			Set(data);
		}

		public void Set(EmoteData data, Sprite sprite = null)
		{
			Data = data;
			if (Data != null)
			{
				mImage.enabled = true;
				if (sprite != null)
				{
					mImage.sprite = sprite;
				}
				else
				{
					// Without a given sprite, the icon is loaded on every call from Resources
					// under "emote/" followed by the data's IconName.
					mImage.sprite = Resources.Load<Sprite>("emote/" + data.IconName);
				}
			}
			else
			{
				mImage.enabled = false;
			}
		}

		public void OnClick(UiColliderBase ui)
		{
			// An empty slot ignores clicks, so the handler never receives null.
			if (!IsEmpty)
			{
				ClickEvent?.Invoke(Data);
			}
		}
	}
}
