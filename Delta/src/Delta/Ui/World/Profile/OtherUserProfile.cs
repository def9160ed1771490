/*
 * Opens and closes a simple profile panel for another user by finding them among the avatars
 * currently synced in the room. OpenProfile hands off to RoomUserRealTime, which scans
 * OtherAvatarManager's user dictionary for a matching character ID and passes that user's name and
 * ID to MainMenu's PileUp. CloseProfile closes the panel through PileUp directly.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using Delta.Device;
using Delta.Core.Utility;
using Delta.Core.Test;
using Delta.Core.Language;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using Delta.Ui.Common;
using Delta.Ui.Common.Loading;
using VRoidSDK;
using Delta.Core.Asset_Bundle;
using PLAYER = Delta.Core.Utility.AppConfig.ProjectId;
using Delta.Ui.Title;
using Delta.Ui.GameMenu;
using Delta.Avatar;
using Delta.Network.RealTime;
using System.Runtime.Serialization.Json;
using UnityEngine.SceneManagement;
using Delta.Webview;

namespace Delta.Ui.World.Profile
{
/// <summary>
/// 他ユーザー
/// </summary>

public class OtherUserProfile : SingletonMonoBehaviour<OtherUserProfile>
{
    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    /// <summary>
    /// リアルタイムのユーザー一覧を調べる
    /// </summary>
    private void RoomUserRealTime(string uuid)
    {
        // Stops at the first match; if no synced user has the ID, nothing opens and no message is
        // shown.
        foreach (var i in OtherAvatarManager.Instance.OtherList.UserDic)
        {
            MunObjSync munObjSync = i.Value.SyncObj;

            if (uuid == munObjSync.CharacterID)
            {
                // If PileUp is missing, a match still ends the search without opening anything.
                if (MainMenu.Instance.PileUp)
                {
                    MainMenu.Instance.PileUp.OpenPileSimpleOtherPlayer(munObjSync.CharacterName, munObjSync.CharacterID);
                }
                return;
            }
        }
    }

    /// <summary>
    /// 他ユーザーのプロフィールを開く
    /// </summary>
    public void OpenProfile(string uuid)
    {
        RoomUserRealTime(uuid);
    }

    /// <summary>
    /// 他ユーザーのプロフィールを閉じる
    /// </summary>
    public void CloseProfile()
    {
        // Requires MainMenu's PileUp to exist; unlike the open path, no check is made here.
        MainMenu.Instance.PileUp.ClosePileSimpleOtherPlayer();
    }

}
}
