/*
 * Shows a placeholder while an avatar is being swapped and keeps it placed under a tracked
 * transform. Awake creates the dummy as a child and hides this object. Assigning AvatarObject
 * shows the placeholder when no live avatar is held. LateUpdate deletes the held avatar while the
 * sync component reports loading, hides the placeholder once an avatar exists, and sets the
 * height.
 */
using Delta.Network.RealTime;
using UnityEngine;

/// <summary>
/// [IW共通] 配信アバター差し替え中に表示する
/// </summary>
public class ProvisionalAvatar : MonoBehaviour
{
	[SerializeField]
	private GameObject loadingAvatarPrefab_;	//!< 配信アバター読み込み中に表示するダミー	
	[SerializeField]
	private Transform tracePositionObject;  //!< avatarObjectの足下の位置になるように調整するためのやつ
    
    private GameObject avatarObject;    //!< 差し替え後のアバター
    private MunObjSync munObjSync_;	//!< avatarObjectがシンク制御されているか判断する用
    
    #region Property
    
    public GameObject AvatarObject
    {
        set
        {
            avatarObject = value;
            
            // Unity's null check is true for destroyed objects as well, so a deleted avatar also
            // shows the dummy.
            if (!CheckAvatarEnable())
            {
                SetDummyAvatarActive(true);
            }
        }
    }

	#endregion Property

	void Awake()
	{
		if (loadingAvatarPrefab_ != null)
		{
			var go = GameObject.Instantiate(loadingAvatarPrefab_, this.transform);

			go.transform.localRotation = Quaternion.identity;
		}

		if (tracePositionObject != null)
		{
			munObjSync_ = tracePositionObject.GetComponent<MunObjSync>();
		}
		// Hidden at start; it becomes visible only after AvatarObject is assigned.
		SetDummyAvatarActive(false);
	}

	void LateUpdate()
	{
		//! Syncオブジェクトだった場合アバター切り替え予約状態のアバターを削除する。

		if (munObjSync_ != null && munObjSync_.lodingAvatar)   //!< シンク制御されているオブジェクトであるか
		{
			if (avatarObject != null)
			{
				GameObject.Destroy(avatarObject);
				avatarObject = null;
			}
		}
		
		// Deactivating this object also stops LateUpdate, so it runs again only after the setter
		// re-activates it.
		if (CheckAvatarEnable())
		{
			SetDummyAvatarActive(false);
		}
		
		if (tracePositionObject != null)
		{
			Vector3 p = tracePositionObject.localPosition;
			if (munObjSync_ != null)
			{
				// Synced avatars place this object one avatar height below the tracked point.
				p.y = -munObjSync_.AvatarHeight;
			}
			else
			{
				p.y = -p.y;
			}

			p.x = p.z = 0f;
			this.transform.localPosition = p;
		}
	}

    #region Method
    
    public bool CheckAvatarEnable()
    {
        if (avatarObject == null)
        {
            // Replaces a destroyed reference with a true null.
            avatarObject = null;
            return false;
        }
        return true;
    }
    
    public void SetDummyAvatarActive(bool isActive)
    {
        if (this.gameObject.activeSelf != isActive)
        {
            this.gameObject.SetActive(isActive);
        }
    }
    
    #endregion Method
}
