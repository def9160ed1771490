/*
 * Tracks the scene's IW_NotSpeakerArea components and the edit menu, and is kept across scene
 * loads. After a world join, WorldJoinSetUp collects the areas, creates or initializes the edit
 * menu canvas, and asks the server for the current area states. Those states go through
 * ReceiveNotSpeakerAreaEdit, which turns areas on at once but turns them off in two steps. First
 * it lifts each area far upward and queues it in undoNotSpeakerAreas. Then, two frames later, a
 * coroutine disables and lowers every queued area. Turning on an area that is still queued cancels
 * its pending disable.
 */
using IwSdk.Component.Area;
using Delta.Ui.Common;
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using Delta.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Delta.Avatar;

namespace Delta.EditMode
{
    /// <summary>
    /// エディットモード管理クラス
    /// </summary>
    public class EditModeManager : SingletonMonoBehaviour<EditModeManager>
    {
        /// <summary> 発言禁止エリアのリスト </summary>
        [Header("発言禁止エリアのリスト")]
        [SerializeField] private List<IW_NotSpeakerArea> notSpeakerAreas = new List<IW_NotSpeakerArea>();
        /// <summary>
        /// Areas lifted by notSpeakerAreaMoveY that wait for NextFrameeNotSpeakerAreaCool to
        /// disable them and lower them again. An area turned off twice before the coroutine runs
        /// appears twice, and each entry is lowered once.
        /// </summary>
        private List<IW_NotSpeakerArea> undoNotSpeakerAreas = new List<IW_NotSpeakerArea>();

        //発言禁止エリアがアクティブ状態でないときに設置する上方向への座標値
        private float notSpeakerAreaMoveY = 9999.9f;

        /// <summary> 編集モードUI管理クラス格納用 </summary>
        [Header("編集モードUI管理クラス格納用")]
        [SerializeField] private EditMenuCanvas editUI;

        //一定フレーム数に達したらクールする
        private Coroutine nextFrameCool;

        public EditMenuCanvas getEditUI => editUI;
        /// <summary>
        /// Returns the live list, not a copy, so a caller that edits it changes what
        /// ReceiveNotSpeakerAreaEdit and ResetColliderVisualizers walk.
        /// </summary>
        public List<IW_NotSpeakerArea> getNotSpeakerAreas => notSpeakerAreas;
        protected override void Awake()
        {
            // The object is kept across scene loads only when CheckInstance returns true.
            if (CheckInstance()) {
                DontDestroyOnLoad(gameObject);
            }
        }

        /// <summary>
        /// ワールド参加完了後に行うクラスのセットアップ処理
        /// </summary>
        public void WorldJoinSetUp()
        {
            // FindObjectsOfType skips inactive objects, so areas that are inactive at join time
            // are never tracked and server updates cannot turn them on.
            IW_NotSpeakerArea[] playerControllerObjs = (IW_NotSpeakerArea[])FindObjectsOfType(typeof(IW_NotSpeakerArea));

            // 発言禁止エリアリストに格納するために、一度リストを空にする
            notSpeakerAreas.Clear();

            for (int i = 0; i < playerControllerObjs.Length; i++)
            {
                notSpeakerAreas.Add(playerControllerObjs[i]);
            }

            if (editUI == null)
            {
                GameObject editObj = Instantiate(Resources.Load("Prefab/Menu/EditMenu/EditMenuCanvas"), transform) as GameObject;
                if(editObj != null)
                {
                    // The canvas instance is parented under this manager. If the instance has no
                    // EditMenuCanvas component, editUI stays null and SetEditMenu does nothing.
                    editUI = editObj.GetComponent<EditMenuCanvas>();
                }
            }

            if(editUI != null)
            {
                // Runs on every call, even when editUI was already assigned in the inspector.
                editUI.Initialize();
            }

            //webリクエスト通信を利用して、発言禁止エリア情報を取得してくる
            UserInfomation userInfo = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo;
            // A missing room manager or room info gives room id 0. Convert.ToInt32 below throws
            // OverflowException for ids above int.MaxValue.
            ulong p_RoomInfo = (ulong)(SingletonMonoBehaviour<RoomInfoManager>.Instance?.roomInfo?.roomId  ?? 0);

            var data = GimmickContentListContainer.GetRequestData(userInfo?.DeviceInfo?.password ?? "", userInfo?.DeviceInfo?.location ?? "", Convert.ToInt32(p_RoomInfo));

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                GimmickContentListContainer.URL,
                WebRequestManager.ReceiveType.Json,
                data,
                () =>
                {
                    // The response body is read from the manager's JsonText, not passed to the
                    // lambda.
                    var r = GimmickContentListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                    //正常に値が返ってくればリストの設定を行う
                    if (r.__bas.result == "OK")
                    {
                        var gimmickVoiceChatArea = r?.__dat?.gimmickVoiceChatArea;

                        if (gimmickVoiceChatArea != null)
                        {
                            // The list is wrapped in the type ReceiveNotSpeakerAreaEdit takes, so
                            // start-up states use the same path as later updates. A null list
                            // leaves every area unchanged.
                            NotSpeakerAreaRTResponse receiveData = new NotSpeakerAreaRTResponse();
                            receiveData.gimmickVoiceChatArea = gimmickVoiceChatArea;
                            //リストにリクエストデータでやってきた値をセットする
                            ReceiveNotSpeakerAreaEdit(receiveData);
                        }
                    }
                    else
                    {
                        Debug.Log("発言禁止エリア初回制御情報受信に失敗");
                    }
                },
                null
                );
        }

        /// <summary>
        /// エディットメニュー有効化関数
        /// </summary>
        /// <param name="activeflag"></param>
        public void SetEditMenu(bool activeflag)
        {
            // Does nothing until the inspector or WorldJoinSetUp has supplied editUI.
            if (editUI != null)
            {
                editUI.SetEditMenuCanvas(activeflag);
            }
        }

        /// <summary>
        /// 発言禁止エリアの可視化オブジェクトを削除する関数
        /// </summary>
        public void ResetColliderVisualizers(IW_NotSpeakerArea notremovearea = null)
        {
            for (int i = 0; i < notSpeakerAreas.Count; i++)
            {
                // With the default null, every tracked area loses its visualizer. Passing an area
                // keeps the visualizer on that one.
                if (notSpeakerAreas[i] != notremovearea)
                {
                    ColliderVisualizer notSpeakerColvisua = notSpeakerAreas[i]?.GetComponent<ColliderVisualizer>();

                    if (notSpeakerColvisua != null)
                    {
                        notSpeakerColvisua.DestroyColliderVisualizer();
                    }
                }
            }
        }

        /// <summary>
        /// 発言禁止エリアの編集情報を取得する。
        /// 変更があったエリアの名前と、有効状態を格納したリストを返す
        /// </summary>
        /// <param name="nsaelist"></param>
        /// <returns></returns>
        public NotSpeakerAreaEditList GetNotSpeakerAreaEditList(List<NotSpeakerAreaElement> nsaelist)
        {
            NotSpeakerAreaEditList sndlist = new NotSpeakerAreaEditList();

            //nullチェック
            if (nsaelist != null)
            {
                // リストの分だけ繰り返す
                foreach (var sne in nsaelist)
                {
                    //エリアの有効状態とチェックマークの状態が違えば リストに格納
                    if(sne.getNotSpeakerAreaActive != sne.getCheckMarkObjActive)
                    {
                        NotSpeakerAreaEditElement elementdata = new NotSpeakerAreaEditElement();
                        elementdata.gimmick_name = sne.getNotSpeakerAreaName;
                        // Only rows whose checkmark disagrees with the area's state are sent. For
                        // example, an active area with its box unchecked gives is_enable 0, and
                        // unchanged rows are omitted.
                        elementdata.is_enable = Convert.ToInt32(sne.getCheckMarkObjActive);
                        sndlist.list.Add(elementdata);
                    }
                }
            }
            
            return sndlist;
        }

        #region UpdateNotSpeakerArea関連

        /// <summary>
        /// 発言禁止エリアのデータ受信用関数
        /// </summary>
        /// <param name="response"></param>
        public void ReceiveNotSpeakerAreaEdit(NotSpeakerAreaRTResponse response)
        {

            // Entries are matched by GameObject name against every tracked area, and the inner
            // loop does not stop, so all areas sharing a name are updated. An empty name is
            // skipped, and a null isEnable counts as 0 (off).
            for(int i = 0; i < response.gimmickVoiceChatArea.Count; i++)
            {
                string responseAreaName = response?.gimmickVoiceChatArea[i]?.gimmickName ?? "";
                bool responseAreaActive = Convert.ToBoolean(response?.gimmickVoiceChatArea[i]?.isEnable ?? 0);

                if (!string.IsNullOrEmpty(responseAreaName))
                {
                    for (int j = 0; j < getNotSpeakerAreas.Count; j++)
                    {
                        if (responseAreaName == getNotSpeakerAreas[j].name)
                        {
                            if (responseAreaActive)
                            {
                                // 前回のチェック状態のリストにあるなら、位置を初期位置に変更し、リストから削除する
                                foreach (IW_NotSpeakerArea beforenotSpeakerArea in undoNotSpeakerAreas)
                                {
                                    // 同じエリアであれば
                                    if (beforenotSpeakerArea == getNotSpeakerAreas[j])
                                    {
                                        //Y座標をマイナス。　初期位置に戻す
                                        Vector3 vec = beforenotSpeakerArea.transform.position;
                                        // Undoes the earlier lift and drops the area from the
                                        // queue, so the coroutine will not disable it.
                                        vec.y -= notSpeakerAreaMoveY;
                                        beforenotSpeakerArea.transform.position = vec;
                                        undoNotSpeakerAreas.Remove(beforenotSpeakerArea);

                                        // The break must follow Remove, because continuing a
                                        // foreach after changing the list throws
                                        // InvalidOperationException. Only one queued entry is
                                        // removed per call.
                                        break;
                                    }
                                }

                                //もし対象の発言禁止エリアがアクティブではないなら
                                if (!getNotSpeakerAreas[j].gameObject.activeInHierarchy)
                                {
                                    // アクティブ化
                                    getNotSpeakerAreas[j].gameObject.SetActive(true);

                                    // Reached only when the area was inactive, so an area that is
                                    // already active is not re-armed.
                                    NotSpeakerAreaToastCheck activecheck = getNotSpeakerAreas[j]?.gameObject?.GetComponent<NotSpeakerAreaToastCheck>();

                                    // トーストメッセージ表示用スクリプトがないならつける
                                    if (activecheck == null)
                                    {
                                        activecheck = getNotSpeakerAreas[j].gameObject.AddComponent<NotSpeakerAreaToastCheck>();
                                    }
                                    //あったなら実行
                                    if (activecheck != null)
                                    {
                                        // Arms the toast check for its 0.25 s window.
                                        activecheck.Initialize();
                                    }
                                }
                            }
                            // 非アクティブ状態にする場合
                            else
                            {
                                //こちらの場合は、駐車させたい位置にもっていくのみ
                                Vector3 vec = getNotSpeakerAreas[j].transform.position;
                                // The area is lifted while still active and stays active for the
                                // two frames before the coroutine disables it.
                                vec.y += notSpeakerAreaMoveY;
                                getNotSpeakerAreas[j].transform.position = vec;

                                //1フレーム後実行する可能性があるため、リストへいったん追加だけする
                                undoNotSpeakerAreas.Add(getNotSpeakerAreas[j]);

                                //もし残っていた場合
                                NotSpeakerAreaToastCheck activecheck = getNotSpeakerAreas[j]?.gameObject?.GetComponent<NotSpeakerAreaToastCheck>();

                                // トーストメッセージ表示用スクリプトがないならつける
                                if (activecheck == null)
                                {
                                    activecheck = getNotSpeakerAreas[j].gameObject.AddComponent<NotSpeakerAreaToastCheck>();
                                }
                                //あったなら実行
                                if (activecheck != null)
                                {
                                    // Arming here lets the toast check react during those frames,
                                    // until the coroutine calls CheckClose.
                                    activecheck.Initialize();
                                }
                            }
                        }
                    }
                }
            }

            //クールタイム用コルーチンの多重起動防止
            if(nextFrameCool != null)
            {
                // Stopping the old coroutine restarts the two-frame wait, so a burst of updates is
                // handled by one pass over the queue after the last call.
                StopCoroutine(nextFrameCool);
                nextFrameCool = null;
            }
            //クールタイム用コルーチン
            nextFrameCool = StartCoroutine("NextFrameeNotSpeakerAreaCool");
        }

        /// <summary>
        /// 次のフレームの始めに発言禁止エリアをクールするするコルーチン
        /// </summary>
        /// <returns></returns>
        private IEnumerator NextFrameeNotSpeakerAreaCool()
        {
            //2フレーム後
            for (int i = 0; i < 2; i++)
            {
                // Each yield waits one frame, so the queue is handled on the second frame after
                // the last call.
                yield return null;
            }

            //リストの中身分繰り返す
            for (int i = 0; i < undoNotSpeakerAreas.Count; i++)
            {
                //トーストメッセージ停止
                NotSpeakerAreaToastCheck activecheck = undoNotSpeakerAreas[i]?.gameObject?.GetComponent<NotSpeakerAreaToastCheck>();
                if(activecheck != null)
                {
                    activecheck.CheckClose();
                }

                //非アクティブ化する
                undoNotSpeakerAreas[i].gameObject.SetActive(false);

                //初期位置にもっていく
                Vector3 vec = undoNotSpeakerAreas[i].transform.position;
                // Lowering by the same offset returns the area to its height before the lift.
                vec.y -= notSpeakerAreaMoveY;
                undoNotSpeakerAreas[i].transform.position = vec;

            }

            //リストを削除する
            undoNotSpeakerAreas.Clear();


            //クールタイム用コルーチンの多重起動防止
            if (nextFrameCool != null)
            {
                StopCoroutine(nextFrameCool);
                // Clears the handle so the next call does not stop a finished coroutine.
                nextFrameCool = null;
            }
        }
        #endregion //UpdateNotSpeakerArea関連
    }
}
