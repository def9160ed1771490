/*
 * Base for intercom popups, with two Initialize overloads left empty for subclasses and a helper
 * that destroys the popup's GameObject.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Delta.Ui.Common
{
	public class PopupBaseIntercom : MonoBehaviour
	{
		public virtual void Initialize(string title, string body, string btnText, UnityAction callback = null, Sprite sprite = null)
		{
		}

		public virtual void Initialize(string title, string body, int countTime)
		{
		}

		protected void PopupClear()
		{
			Destroy(gameObject);
		}
	}
}
