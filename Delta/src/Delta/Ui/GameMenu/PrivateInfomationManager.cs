/*
 * Shows at most one info panel per InfoType under a shared parent transform. AddInfo clones the
 * prefab for that type, opens it and tracks it, and RemoveInfo untracks and closes it. Clear
 * destroys every tracked panel. Update hides the parent once it has no children left, and AddInfo
 * shows it again.
 */
using Delta.Core.Utility;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
	public class PrivateInfomationManager : SingletonMonoBehaviour<PrivateInfomationManager>
	{
		public enum InfoType
		{
			OnPrivateChat,
			InNotSpeakerArea,
			PrivateSpeakArea
		}

		[SerializeField][Tooltip("Content親オブジェクト")]
		private Transform parent;

		/// <summary>
		/// Indexed by (int)InfoType, so the array order must match the enum order: OnPrivateChat is
		/// 0 and PrivateSpeakArea is 2.
		/// </summary>
		[SerializeField][Tooltip("Contents")][Core.Utility.EnumNamedArray(typeof(InfoType))]
		private GameObject[] infoContents;

		private List<PrivateInfoMenuBase> infoList = new List<PrivateInfoMenuBase>();


		private void Start()
		{
			foreach (PrivateInfoMenuBase info in infoList)
			{
				Destroy(info.gameObject);
			}
		}

		private void Update()
		{
			// The parent is hidden only when childCount is zero, so any panel object still
			// parented here keeps it visible.
			if (parent.gameObject.activeSelf &&
				parent.childCount == 0)
			{
				parent.gameObject.SetActive(false);
			}
		}

		public void Clear()
		{
			foreach (PrivateInfoMenuBase info in infoList)
			{
				Destroy(info.gameObject);
			}
			infoList.Clear();
		}

		public void AddInfo(InfoType type)
		{
			// A second request for a type that is already tracked only logs and returns, so no
			// duplicate panel is created.
			if (infoList.Any(x => x.infoType == type))
			{
				Debug.Log($"Aleady info. type : {type.ToString()}");
				return;
			}

			parent.gameObject.SetActive(true);

			var menuBase = Instantiate(infoContents[(int)type], parent).GetComponent<PrivateInfoMenuBase>();
			// Initialized with null before Open, so these panels get no data.
			menuBase.Initialize(null);
			menuBase.Open();
			infoList.Add(menuBase);
		}

		public void RemoveInfo(InfoType type)
		{
			PrivateInfoMenuBase info = infoList.FirstOrDefault(x => x.infoType == type);
			if (info != null)
			{
				// The panel leaves the list before Close, so HasInfo turns false and a new AddInfo
				// of this type is accepted at once. The object itself is not destroyed here.
				infoList.Remove(info);
				info.Close();
			}
		}

		public bool HasInfo(InfoType type)
		{
			return infoList.FirstOrDefault(x => x.infoType == type) != null;
		}
	}
}
