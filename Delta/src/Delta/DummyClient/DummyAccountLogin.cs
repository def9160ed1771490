using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Delta.Avatar;
using Delta.Network.Container;
using Delta.Network.WebRequest;

namespace Delta.DummyClient
{
    /// <summary>
    /// Logs the load-test accounts in, one after another, and keeps what the dummies join with:
    /// character id, access key and uuid of each account, the realtime server, the room and the
    /// avatar they show.
    /// </summary>
    public class DummyAccountLogin : MonoBehaviour
    {
        /// <summary>各アカウントのデバイスパスワード</summary>
        [SerializeField] private string[] devicePasswords = new string[0];
        [SerializeField] private string deviceLocation = "";
        /// <summary>接続するリアルタイムサーバー(設定で指定)</summary>
        [SerializeField] private string accessHost = "";
        [SerializeField] private string accessPort = "";
        /// <summary>入室するルーム</summary>
        [SerializeField] private ulong roomId = 0;

        /// <summary>ダミーの表示名(ログイン順)</summary>
        public List<string> userNames = new List<string>();

        public List<LoginInfomation> loginDatas = new List<LoginInfomation>();

        /// <summary>
        /// ダミーが使うアバター. The first login's original avatar unless set before.
        /// </summary>
        public AvatarInfo OriginalAvatar { get; set; }

        public EventAreaInfo SelectRoom { get; private set; }

        /// <summary>ログイン完了</summary>
        public bool loginFlag { get; private set; }

        private IEnumerator Start()
        {
            SelectRoom = new EventAreaInfo() { roomId = roomId };

            // A run given its avatar on the command line skips the web login.
            var test = GetComponent<DummyTest>();
            if (test != null && test.SkipWeb)
            {
                loginFlag = true;
                yield break;
            }

            foreach (var devicePassword in devicePasswords)
            {
                bool done = false;
                var request = LoginContainer.GetRequestData(devicePassword, deviceLocation);
                WebRequestManager.Instance.StartRequest(LoginContainer.URL, WebRequestManager.ReceiveType.Json, request, () =>
                {
                    LoginResponse response = LoginContainer.GetResponse(WebRequestManager.Instance.JsonText);
                    loginDatas.Add(new LoginInfomation()
                    {
                        accountToken = response.__dat.accountToken,
                        characterUuid = response.__dat.characterUuid,
                        accessKey = response.__dat.accessKey,
                        characterId = response.__dat.characterId,
                        accessHost = accessHost,
                        accessPort = accessPort,
                    });
                    if (OriginalAvatar == null)
                    {
                        OriginalAvatar = response.__dat.originalAvatar;
                    }
                    done = true;
                }, (errorCode, container) =>
                {
                    Debug.LogWarning("[DummyAccountLogin] login failed: " + errorCode);
                    // a failed request holds the queue until skipped; the next account logs in after it
                    WebRequestManager.Instance.FailedNextRequest();
                    done = true;
                });
                yield return new WaitUntil(() => done);
            }
            loginFlag = true;
        }
    }
}
