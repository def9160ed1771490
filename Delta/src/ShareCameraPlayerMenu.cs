using IwSdk.Component.Gimmick.Action;
using UnityEngine;

/// <summary>
/// The world-space menu of a share camera monitor, made on the monitor's thumbnail. Its position is
/// mirrored with the camera picture.
/// </summary>
public class ShareCameraPlayerMenu : MonoBehaviour
{
    private const string PREFAB_PATH = "Prefab/Gimmick/ShareCameraPlayerMenu";

    #region メンバー変数
    private string monitorName_ = "";
    #endregion

    #region プロパティ
    public string monitorName { get { return monitorName_; } }
    /// <summary>
    /// The local notify of the gimmick the menu belongs to (it says who may use the camera), under the thumbnail's trigger.
    /// </summary>
    public IW_GimmickAction_LocalNotify GetParentLocalNotify { get { return transform.parent.GetComponentInChildren<IW_GimmickAction_LocalNotify>(); } }
    #endregion

    #region メソッド
    /// <summary>
    /// Makes the menu (from its prefab when there is one) under the thumbnail.
    /// </summary>
    public static ShareCameraPlayerMenu CreateShareCameraPlayerMenu(Transform parent)
    {
        GameObject prefab = Resources.Load<GameObject>(PREFAB_PATH);
        GameObject obj = prefab != null ? Instantiate(prefab, parent, false) : new GameObject("ShareCameraPlayerMenu");
        if (prefab == null)
        {
            obj.transform.SetParent(parent, false);
        }
        ShareCameraPlayerMenu menu = obj.GetComponent<ShareCameraPlayerMenu>();
        if (menu == null)
        {
            menu = obj.AddComponent<ShareCameraPlayerMenu>();
        }
        return menu;
    }

    public void Initialize(string monitorName)
    {
        monitorName_ = monitorName;
    }

    /// <summary>
    /// The menu's play button: the user shares a camera on the monitor (picked in the set-up popup) at the gimmick's bitrate.
    /// </summary>
    public void OnClickPlay()
    {
        ImageDistribution.ImageDistributionServiceManager.Instance.PlayShareWebCamSender(transform.parent.gameObject, GetParentLocalNotify.GetShareCameraBitrate());
    }

    public void Destroy()
    {
        Destroy(gameObject);
    }
    #endregion
}
