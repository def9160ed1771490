/*
 * Declares nested types that the bridge gimmick uses for thumbnail handling. A cached-thumbnail
 * load record, the callback contexts for load and save tasks, and a web download reservation each
 * hold an optional FinishExecute to run when the work completes. FinishExecute_LoadEnd is one such
 * finish step, and it makes its thumbnail visible. The file also declares enums for area events,
 * request kinds, sync patterns, viewer kinds and server timer check phases, plus two private
 * delegate signatures that apply a force or velocity to an object for a player.
 */
using System;
using UnityEngine;
using Cinemachine;
using IwSdk;
using IwSdk.Component;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.World;
using IwSdk.Component.SaveData;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Ui.World;
using Delta.Avatar;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Device;
using Cysharp.Text;
using Delta.Ui.GameMenu;
using ImageDistribution;
using UnityStandardAssets.CrossPlatformInput;
using UnityEngine.UI;
using UniRx;

namespace Delta.VtClient.Gimmick
{

    // ギャラリーシーンに配置する色々
    // システム共通のギミックもここからパーツ等へのアクセス
    // ブリッジギミックは全コンポーネントを読み込んだ後に向こうで自動生成される
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        public partial class FinishExecute_LoadEnd : FinishExecute
        {
            /// <summary>
            /// Only makes sure the target thumbnail's GameObject is active; the downloaded bytes
            /// and file name passed in are not used by this step.
            /// </summary>
            public override void Exec(IW_BridgeGimmick bridgeInstance, byte[] bytes, string fileName)
            {
                if (!targetThumbnail.gameObject.activeSelf)
                {
                    targetThumbnail.gameObject.SetActive(true);
                }
            }
        }


        /// <summary>
        /// Fields start as empty strings, zero time and null references, so a new instance has no
        /// URL, file or finish step until they are assigned.
        /// </summary>
        public class LoadingCachedThumbnail
        {
            public string url_ = "";
            public string fileName_ = "";
            public uint unixTime_ = 0;
            // 強制再度ダウンロードはしない時の最後に表示してたとこ
            public IW_Thumbnail loadEndDisplayThumbnail_ = null;

            // 終了時実行処理
            public FinishExecute finish_ = null;
        }

        /// <summary>
        /// Carries one loading record through an IwSdk callback so the handler can recover which
        /// thumbnail load it belongs to.
        /// </summary>
        private class ThumbnailLoadTaskContext : IwSdk.Common.CallbackContext
        {
            public LoadingCachedThumbnail loading_;
        }

        private class ThumbnailSaveTaskContext : IwSdk.Common.CallbackContext
        {
            public string fileName_ = "";
            public uint unixTime_ = 0;
            public byte[] savedByte_ = null;
            public ThumbnailWebDownloadReserve webDownloadReserve_ = null;

            // 終了時実行処理
            public FinishExecute finish_ = null;
        }

        /// <summary>
        /// The constructor sets the URL, file name, time and finish step only; downloadOwner_ and
        /// endReload_ stay null and false until assigned.
        /// </summary>
        private class ThumbnailWebDownloadReserve
        {
            public string fullURL_ = "";
            public string fileName_ = "";
            public uint unixTime_ = 0;
            public IW_Thumbnail downloadOwner_ = null;
            public bool endReload_ = false;

            // 終了時実行処理
            public FinishExecute finishExecute_ = null;

            public ThumbnailWebDownloadReserve(string url, string fname, uint unixtime, FinishExecute finishExecute = null)
            {
                fullURL_ = url;
                fileName_ = fname;
                unixTime_ = unixtime;
                finishExecute_ = finishExecute;
            }
        }

        public enum AreaDelegateType
        {
            INTO,
            STAY,
            EXIT
        }

        /// <summary>
        /// Backed by a byte with members starting at 1, so a value of 0 matches no named member.
        /// </summary>
        public enum REQUEST_TYPE_ : byte
        {
            CREATE_OBJECT = 1,
            CREATE_CHILD = 2,
        }

        // Gimmickのオブジェクトを作成するパターン
        public enum SYNC_TYPE
        {
            SYNCHRONIZER,           // 同期を取る
            SYNCHRONIZERtoHOLDER,   // 生成時に最初に部屋にいるユーザーに責任Clientが送る
        };

        /// <summary>
        /// Values are explicit, so None is 0 and FullScreen is 2 regardless of member order.
        /// </summary>
        public enum ViewerType
        {
            None = 0,
            OldViewer = 1,
            FullScreen = 2
        };


        /// <summary>
        /// Values are implicit, so Join is 0, TimerInit is 1 and Normal is 2 in declaration order.
        /// </summary>
        public enum ServerTimerCheckStep
        {
            /// <summary>
            /// 入室時ロード中のため、どういう関係修正が入ったかを確認(TimerBomb、TimerStop)
            /// </summary>
            Join,
            /// <summary>
            /// 初期化処理実行のため、どういう状態になるかを確認(TimerBomb、TimerStart)
            /// </summary>
            TimerInit,
            /// <summary>
            /// 通常動作(TimerBomb、TimerStart、TimerStop)
            /// </summary>
            Normal
        };

        /// <summary>
        /// Both delegates take the same parameters: the target object, a vector, a position and the
        /// player's id.
        /// </summary>
        private delegate void SetObjectForce_Func(GameObject obj, Vector3 force, Vector3 pos, ulong playerId);
        private delegate void SetObjectVelosity_Func(GameObject obj, Vector3 velocity, Vector3 pos, ulong playerId);
    }
}
