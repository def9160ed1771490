/*
 * Decides, each frame, which other players get a full avatar, a distant symbol or nothing, and
 * splits the work between a worker thread and the Unity main thread. Initialize starts ThreadWork.
 * Update, holding sync_, copies the camera and self-avatar positions into fields, then applies the
 * add, delete and change lists the worker filled, and sets runWorkThread_. On its next pass the
 * worker sorts every entry of OtherList.UserDic by nearcast area, camera view and entity-lost
 * state, fills the lists up to the display cap, and clears the flag. Players accepted this frame
 * get OtherPlayerUpdate outside the lock. With the Pike project id, removed avatar objects can be
 * kept inactive and destroyed later.
 */
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network;
using Delta.Network.RealTime;
using Delta.Ui.GameMenu;
using Delta.Ui.World.Profile;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Threading;
using Delta.Network.Container;
using Delta.Avatar.Benchmark;

namespace Delta.Avatar
{
    /// <summary>
    /// 他プレイヤーの入退場管理・他プレイヤーの制御呼び出しを行う
    /// </summary>
    public class OtherAvatarManager : SingletonMonoBehaviour<OtherAvatarManager>
    {
        // 遅延削除までの時間(秒)
        private const int DestroyDelayTimeSec = 30;

        // 表示する最大人数
        public int validAvatarMin = 10;
        /// <summary>
        /// Initialize sets this to 100.
        /// </summary>
        public int validAvatarMax = 10;
        /// <summary>
        /// When zero or more, it replaces validAvatarNum as the worker's cap; the default of -1
        /// leaves validAvatarNum in charge.
        /// </summary>
        public int ForceAvatarValidNum { get; set; } = -1;

        /// <summary>
        /// Initialize replaces this from AppConfig.avatarDisplayNum, so the serialized value holds
        /// only until then.
        /// </summary>
        [SerializeField]
        public int validAvatarNum = 100;

        [SerializeField]
        public float instantiateKeepWaitingFPS = 120f;
        [SerializeField]
        public float instantiateKeepWaitingTimeMaxSecond = 1f;

        // アバターインスタンス生成時通知用デリゲート
        public delegate void LoadAvatarNotice(OtherPlayer avatar);
        /// <summary>
        /// Called from AddLoadOtherPlayer, inside the lock, once for each new uuid.
        /// </summary>
        public static LoadAvatarNotice loadAvatarNotice_;

        /// <summary>
        /// Half-angle in degrees of the view cone; IsUpdateCheck widens it by 10.
        /// </summary>
        public float CullingAngle = 60.0f;

        private Thread thread_;
        private volatile bool isFinished_ = false;

        /// <summary>
        /// A single lock shared by Update, the worker, AddLoadOtherPlayer and
        /// RemoveLoadOtherPlayer.
        /// </summary>
        private readonly UnityEngine.Object sync_ = new UnityEngine.Object();

        /// <summary>
        /// The worker appends to these three lists and Update empties them, both only while holding
        /// sync_.
        /// </summary>
        private volatile List<OtherPlayer> addList_ = new List<OtherPlayer>();
        private volatile List<OtherPlayer> delList_ = new List<OtherPlayer>();
        private volatile List<OtherPlayer> changeList_ = new List<OtherPlayer>();
        /// <summary>
        /// Used only on the main thread: the players to update this frame, rebuilt from scratch
        /// each frame.
        /// </summary>
        private List<OtherPlayer> updateList_ = new List<OtherPlayer>();
        /// <summary>
        /// Handshake flag: Update sets it after draining the lists and the worker clears it after a
        /// pass, so there is at most one sorting pass per frame.
        /// </summary>
        private volatile bool runWorkThread_ = false;
        /// <summary>
        /// Loop condition for the worker; OnDestroy clears it.
        /// </summary>
        private bool threadLoop = false;

        /// <summary>
        /// Copies taken in Update under the lock, so the worker reads plain vectors and never
        /// touches camera or avatar Transforms.
        /// </summary>
        private Vector3 tempPos = Vector3.zero;
        private Vector3 tempForward = Vector3.zero;
        private Vector3 selfAvatarPos = Vector3.zero;
        private float selfAvatarHeight = 0;

        public OtherPlayerList OtherList;

        public AnimatorOverrideController maleAnimController_;
        public AnimatorOverrideController femaleAnimController_;

        private RoomInfoManager roomInfoManager_;

        /// <summary>
        /// An avatar object set aside, stamped with the local time it was added, for destruction
        /// after the delay.
        /// </summary>
        class DelayDestroyAvatar
        {
            public DateTime dateTime;
            public OtherPlayer otherPlayer;
            public GameObject obj;
            public DelayDestroyAvatar(OtherPlayer otherPlayer, GameObject obj)
            {
                dateTime = DateTime.Now;
                this.otherPlayer = otherPlayer;
                this.obj = obj;
            }
        }
        private List<DelayDestroyAvatar> delayDestroyAvatars_ = new List<DelayDestroyAvatar>();

        void Start()
        {
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize()
        {
            // The worker starts first; it does nothing until the first Update sets runWorkThread_.
            threadLoop = true;
            thread_ = new Thread(ThreadWork);
            thread_.Start();

            // Project ids not listed here keep whatever controllers were already assigned.
            switch (AppConfig.projectId)
            {
                case AppConfig.ProjectId.Delta:
                case AppConfig.ProjectId.Life:
                case AppConfig.ProjectId.Chemistry:
                    maleAnimController_ = Resources.Load<AnimatorOverrideController>("BaseAnimatorInClient/MaleOverrideControllerInClient");
                    femaleAnimController_ = Resources.Load<AnimatorOverrideController>("BaseAnimatorInClient/FemaleOverrideControllerInClient");
                    break;
                case AppConfig.ProjectId.Pike:
                    maleAnimController_ = Resources.Load<AnimatorOverrideController>("BaseAnimatorInClient/PikeMaleOverrideControllerInClient");
                    femaleAnimController_ = Resources.Load<AnimatorOverrideController>("BaseAnimatorInClient/PikeFemaleOverrideControllerInClient");
                    break;
            }

            if (AppConfig.projectId == AppConfig.ProjectId.Pike)
            {
                validAvatarMax = 100;
                // With the Pike project id, avatarDisplayNum is a percentage of 100; for example,
                // 50 gives 50, and fractions are cut off by the int cast.
                validAvatarNum = (int)((float)validAvatarMax * (float)AppConfig.Instance.avatarDisplayNum / 100.0f);
            }
            else
            {
                validAvatarMax = 100;
                validAvatarNum = AppConfig.Instance.avatarDisplayNum;
            }

            // The benchmark avatar-limit singleton is destroyed here.
            SingletonMonoBehaviour<BenchmarkAvatarLimit>.Instance.Destroy();

            ClearDelayDestroyAvatar();
        }

        // Update is called once per frame
        void Update()
        {
            lock (sync_)
            {
                // Cached here for the worker's sort, which cannot reach singletons safely from its
                // thread.
                roomInfoManager_ = SingletonMonoBehaviour<RoomInfoManager>.HasInstance ? RoomInfoManager.Instance : null;

                if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_)
                {
                    tempPos = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.transform.position;
                    tempForward = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.transform.forward;
                }

                if (NetworkPlayerManager.Instance.SelfAvatar)
                {
                    selfAvatarPos = NetworkPlayerManager.Instance.SelfAvatar.transform.position;
                    selfAvatarHeight = NetworkPlayerManager.Instance.SelfAvatar.AvatarHeight;
                }

                // デリゲート追加対象者のアバターを表示
                for (int i = 0; i < addList_.Count; ++i)
                {
                    // The new count starts at zero on each pass through this loop.
                    int createCount = 0;
                    if (createCount > 1)
                        break;

                    OtherPlayer addPlayer = addList_[i];

                    // ブロック対象者の場合はアバター作成しない
                    if (SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.CheckBlockList(addPlayer.SyncObj.CharacterID))
                    {
                        // Blocked or reported players go to delList_, which the loop below drains
                        // in this same frame.
                        delList_.Add(addPlayer);
                        continue;
                    }
                    else if (ReportManager.Instance.IsExistBlockList(addPlayer.SyncObj.CharacterID))
                    {
                        delList_.Add(addPlayer);
                        continue;
                    }

                    // Players whose update stacker is not zero are skipped and do not join
                    // updateList_.
                    if (addPlayer == null || !addPlayer.SyncObj.disabledOtherPlayerUpdateStacker.IsZero())
                        continue;

                    addPlayer.isUpdate = true;

                    // A creation starts only when there is no avatar object and no creation is
                    // running, either here or on the sync object.
                    if (addPlayer.munObjavatarObj == null && !addPlayer.IsCreatingAvatar && !addPlayer.SyncObj.lodingAvatar)
                    {
                        addPlayer.SetDummyAvatarActive(true);
                        addPlayer.DestroyDistantSymbol();

                        createCount++;

                        // A cached AvatarObj is taken off the delayed-destroy list before reuse,
                        // so the timer cannot destroy it; without one, the full character creation
                        // runs instead.
                        if (addPlayer.AvatarObj != null)
                        {
                            RemoveDelayDestroyAvatar(addPlayer);
                            addPlayer.CreateAvatar(addPlayer.transform, true);
                        }
                        else
                        {
                            addPlayer.SyncObj.CharacterCreate();
                        }
                    }
                    else if (AppConfig.Instance.camViewType == (int)CameraViewType.Fps)
                    {
                        // In first-person view, players that already have an avatar get their name
                        // plate and voice-chat icon refreshed; vehicles always get them hidden.
                        bool handleSetActiveNameAndVoiceChat = false;
                        if (addPlayer.SyncObj.EntityType != DTConstants.EntityTypeChr.VEHICLE)
                        {
                            if (AppConfig.Instance.showOtherNamePlate)
                            {
                                if (addPlayer.munObjavatarObj != null || addPlayer.DummyAvatarActive())
                                {
                                    handleSetActiveNameAndVoiceChat = true;
                                }
                            }
                        }
                        // The name plate is shown for a while when the player is in view and the
                        // plate is not already showing.
                        bool activeNameTemporarily = addPlayer.inDisplayRange && !addPlayer.SyncObj.IsNamePlateActive();
                        addPlayer.SyncObj.SetNamePlateActive(handleSetActiveNameAndVoiceChat, activeNameTemporarily);

                        addPlayer.SyncObj.SetVoiceChatIconActive(handleSetActiveNameAndVoiceChat, true);
                    }

                    // Every accepted player joins this frame's update, even when its avatar is
                    // still being created.
                    updateList_.Add(addPlayer);
                }
                addList_.Clear();

                // デリゲート削除対象者のアバターを非表示
                for (int i = 0; i < delList_.Count; ++i)
                {
                    OtherPlayer delPlayer = delList_[i];
                    if (delPlayer != null)
                    {
                        MunObjSync delMunObjSync = delPlayer.GetComponent<MunObjSync>();

                        // Players the sync object reports as parallel staff are never hidden here.
                        if (delMunObjSync.IsParallelStaff()) continue;

                        if (delPlayer.IsCreatingAvatar)
                        {
                            // A creation in progress is asked to cancel instead of being left to
                            // finish.
                            delPlayer.requestCancelCreateAvatar = true;
                        }

                        if (delMunObjSync.IsNamePlateActive())
                        {
                            delMunObjSync.SetNamePlateActive(false, true);
                        }

                        if (delMunObjSync.IsVoiceChatIconActive())
                        {
                            delMunObjSync.SetVoiceChatIconActive(false, true);
                        }

                        if (delPlayer.munObjavatarObj != null)
                        {
                            delMunObjSync.DestroyOtherEffect();

                            delMunObjSync.ResetRequest();

                            // Taken out of updateList_ because the add loop above may already have
                            // queued this player for this frame.
                            updateList_.Remove(delPlayer);

                            delPlayer.DestroyMUNAvatarObject(false);
                        }

                        if (delPlayer.DummyAvatarActive())
                        {
                            delPlayer.SetDummyAvatarActive(false);
                        }

                        // Any distant symbol is removed too, so a deleted player keeps neither
                        // avatar nor symbol.
                        if (SingletonMonoBehaviour<DistantSymbolManager>.Instance.HasSymbol(delMunObjSync.EntityID))
                        {
                            delPlayer.DestroyDistantSymbol();
                        }

                        // If the profile view is showing the player being removed, it is closed.
                        MainMenu menu = MainMenu.Instance;
                        // プロフィールが表示されている状態でニアキャストを切った場合にプロフィールを閉じる
                        if (menu.PileUp != null && menu.SimpleOtherPlayerController != null)
                        {
                            if (menu.SimpleOtherPlayerController.userBaseInfoDisplayController.uuid == delMunObjSync.CharacterID)
                            {
                                SingletonMonoBehaviour<OtherUserProfile>.Instance.CloseProfile();
                            }
                        }
                    }
                }
                delList_.Clear();

                // FARユーザーを以下の場合で処理を分ける
                // +アバターありの状態で範囲外に移動したとき
                // -アバターオブジェクトを消し、スタッフシンボルを生成
                // +アバターなしの状態で範囲内に移動したとき
                // - アバターオブジェクトを生成し、スタッフシンボルを削除
                // ※アバターオブジェクトの生成はcreateAvatarでチェックしている

                for (int i = 0; i < changeList_.Count; ++i)
                {
                    // Players beyond the display cap: a shown avatar is destroyed with flag true,
                    // and a player with no avatar gets a distant symbol if none exists.
                    OtherPlayer changePlayer = changeList_[i];
                    if (changePlayer != null)
                    {
                        MunObjSync changeMunObjSync = changePlayer.GetComponent<MunObjSync>();

                        if (changePlayer.IsCreatingAvatar)
                        {
                            changePlayer.requestCancelCreateAvatar = true;
                        }

                        if (changePlayer.munObjavatarObj != null)
                        {
                            changeMunObjSync.SetNamePlateActive(false, true);
                            changeMunObjSync.SetVoiceChatIconActive(false, true);
                            updateList_.Remove(changePlayer);
                            changePlayer.DestroyMUNAvatarObject(true);
                        }
                        else if (!SingletonMonoBehaviour<DistantSymbolManager>.Instance.HasSymbol(changePlayer.SyncObj.EntityID))
                        {
                            changePlayer.CreateDistantSymbol(changeMunObjSync.transform.position);
                        }
                        changePlayer.SetDummyAvatarActive(false);
                    }
                }
                changeList_.Clear();

                // Runs inside the lock every frame; it returns early unless the project id is Pike
                // and a room has been entered.
                UpdateDelayDestroyAvatar();

                // Tells the worker the lists are empty and the snapshots are fresh.
                runWorkThread_ = true;
            }

            // Runs outside the lock so that per-player updates do not block the worker.
            foreach (OtherPlayer updatePlayer in updateList_)
            {
                if (updatePlayer.isUpdate)
                {
                    updatePlayer.OtherPlayerUpdate();
                }
            }
            updateList_.Clear();
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        void OnDestroy()
        {
            // Join blocks until the worker finishes its current sleep and pass.
            threadLoop = false;
            thread_?.Join();
        }

        private void ThreadWork()
        {
            while (threadLoop)
            {
                // The sleep happens before the lock is taken, so Update is not held up by it.
                System.Threading.Thread.Sleep(17);

                lock (sync_)
                {
                    try
                    {
                        // This continue leaves the lock and skips the pass until Update sets the
                        // flag again.
                        if (!runWorkThread_)
                            continue;

                        int validAvatarCnt = ForceAvatarValidNum >= 0 ? ForceAvatarValidNum : validAvatarNum;

                        int num = 0;
                        // addBork collects in-view candidates and farList collects out-of-view
                        // players that still have an avatar.
                        List<OtherPlayer> addBork = new List<OtherPlayer>();
                        List<OtherPlayer> farList = new List<OtherPlayer>();
                        // AddLoadOtherPlayer and RemoveLoadOtherPlayer take the same lock, so they
                        // cannot change the dictionary during this loop.
                        foreach (var other in OtherList.UserDic)
                        {
                            OtherPlayer otherPlayer = other.Value;

                            if (otherPlayer && otherPlayer.SyncObj)
                            {
                                // カメラ範囲チェック
                                otherPlayer.inDisplayRange = IsUpdateCheck(tempPos, tempForward, otherPlayer.Position);
                                // The distance is the full 3D distance from the self avatar, used
                                // to sort below.
                                otherPlayer.distance = (selfAvatarPos - otherPlayer.Position).magnitude;

                                // 四角形の中心から距離を判定する
                                var selfPos = selfAvatarPos;
                                // Both positions are lowered by their avatar height before the
                                // nearcast check.
                                selfPos.y -= selfAvatarHeight;

                                var otherPos = otherPlayer.Position;
                                otherPos.y -= otherPlayer.SyncObj.AvatarHeight;

                                // ニアキャストしていない場合処理をスキップさせる
                                var position = IWClient.GetNearcastPosition(selfPos, otherPos);

                                // OutsideNear removes the player only in third-person view;
                                // otherwise the player goes on to the checks below.
                                if (position == IWClient.NearcastPosition.OutsideNear)
                                {
                                    // カメラがニアキャスト外の時だけ一般用ニアキャスト外を考慮する
                                    if (AppConfig.Instance.camViewType == (int)CameraViewType.Tps)
                                    {
                                        // 見えているエンティティアバターオブジェクトを除外リストに入れるのみ
                                        IWEntityQuery.EntityLost(otherPlayer.SyncObj.EntityID);
                                        delList_.Add(otherPlayer);
                                        continue;
                                    }
                                }
                                else if (position == IWClient.NearcastPosition.OutsideFar)
                                {
                                    // OutsideFar always marks the entity lost and removes the
                                    // player.
                                    IWEntityQuery.EntityLost(otherPlayer.SyncObj.EntityID);
                                    delList_.Add(otherPlayer);
                                    continue;
                                }

                                // エンティティ削除
                                if (!IWEntityQuery.IsEntityLost(otherPlayer.SyncObj.EntityID))
                                {
                                    // Not lost and in view makes a candidate; out of view with an
                                    // avatar goes to farList; out of view without one is deleted.
                                    if (otherPlayer.inDisplayRange)
                                    {
                                        addBork.Add(otherPlayer);
                                    }
                                    else
                                    {
                                        if (otherPlayer.munObjavatarObj != null)
                                        {
                                            farList.Add(otherPlayer);
                                        }
                                        else
                                        {
                                            delList_.Add(otherPlayer);
                                        }
                                    }
                                }
                                else
                                {
                                    delList_.Add(otherPlayer);
                                }
                            }
                        }

                        // With Staff display priority and a room manager, a higher grade sorts
                        // first; ties, or any other priority, sort nearest first.
                        addBork.Sort((a, b) =>
                        {
                            if (AppConfig.Instance.avatarDisplayPriority == AppConfig.AvatarDisplayPriority.Staff && roomInfoManager_ != null)
                            {
                                StaffInfo.GradeId aGrade = roomInfoManager_.GetStaffGradeId(a.SyncObj.CharacterID);
                                StaffInfo.GradeId bGrade = roomInfoManager_.GetStaffGradeId(b.SyncObj.CharacterID);

                                if (aGrade != bGrade)
                                {
                                    if (aGrade > bGrade)
                                        return -1;
                                    else if (aGrade < bGrade)
                                        return 1;
                                }
                            }

                            if (b.distance < a.distance)
                                return 1;
                            else if (b.distance > a.distance)
                                return -1;
                            return 0;
                        });

                        // Far players are sorted nearest first only.
                        farList.Sort((a, b) =>
                        {
                            if (b.distance < a.distance)
                                return 1;
                            else if (b.distance > a.distance)
                                return -1;
                            return 0;
                        });

                        // One counter covers both lists. For example, with a cap of 10, 12 in-view
                        // players put 10 into addList_ and 2 into changeList_, and then every far
                        // player is deleted; with 6 in view and 6 far, the 4 nearest far players
                        // are kept and 2 are deleted.
                        for (int i = 0; i < addBork.Count; i++)
                        {
                            var add = addBork[i];
                            if (num < validAvatarCnt)
                            {
                                addList_.Add(add);
                            }
                            else
                            {
                                changeList_.Add(add);
                            }
                            num++;
                        }
                        for (int i = 0; i < farList.Count; i++)
                        {
                            var far = farList[i];
                            if (num < validAvatarCnt)
                            {
                                addList_.Add(far);
                            }
                            else
                            {
                                delList_.Add(far);
                            }
                            num++;
                        }

                    }
                    catch (Exception exception)
                    {
                        // An exception is logged and the flag below is still cleared, so the next
                        // frame starts a fresh pass.
                        Debug.LogException(exception);
                    }

                    runWorkThread_ = false;
                }
            }
        }

        /// <summary>
        /// 表示を行うか
        /// </summary>
        /// <param name="cameraPos"></param>
        /// <param name="cameraForward"></param>
        /// <param name="pos"></param>
        private bool IsUpdateCheck(Vector3 cameraPos, Vector3 cameraForward, Vector3 pos)
        {
            // The camera forward and the direction to the player are flattened onto the XZ plane,
            // so height does not count.
            Vector3 forward = new Vector3(cameraForward.x, 0.0f, cameraForward.z);
            forward.Normalize();
            Vector3 direction = pos - cameraPos;
            direction.y = 0;
            direction.Normalize();

            // When the player is straight above or below the camera, the direction is zero and dot
            // is 0, which reads as 90° and fails any cone narrower than that.
            float dot = Vector3.Dot(forward, direction);

            // In front of the camera, the player is in view within CullingAngle + 10 degrees; for
            // example, with 60 that is 70°, so 45° passes and 80° fails.
            if (dot >= 0)
            {
                float rad = (float)Mathf.Acos(dot);
                float culling = CullingAngle + 10;

                if (Mathf.Abs(Mathf.Rad2Deg * rad) < culling)
                {
                    return true;
                }
            }
            else
            {
                // Behind the camera, the player can count as in view only when the widened angle
                // reaches 90° or more.
                float culling = CullingAngle + 10;
                if (culling < 90)
                {
                    return false;
                }

                float rad = (float)Mathf.Acos(dot);
                if (Mathf.Abs(Mathf.Rad2Deg * rad) < culling)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// アバターオブジェクトゲッター
        /// </summary>
        /// <param name="appUserIntId">AppUserIntId</param>
        /// <returns>アバターオブジェクト</returns>
        public OtherPlayer GetAvatarObject(uint appUserIntId)
        {
            // Returns null until OtherList is assigned.
            if (OtherList == null)
                return null;

            return OtherList.GetOtherPlayerToUserId(appUserIntId);
        }

        /// <summary>
        /// アバターオブジェクトゲッター
        /// </summary>
        /// <param name="userId">キャラクターのUUID</param>
        /// <returns>アバターオブジェクト</returns>
        public OtherPlayer GetAvatarObject(string userId)
        {
            if (OtherList == null)
                return null;

            return OtherList.GetOtherPlayerToUserId(userId);
        }

        /// <summary>
        /// アバターオブジェクトゲッター
        /// </summary>
        /// <param name="entity">キャラクターのエンティティ</param>
        /// <returns>アバターオブジェクト</returns>
        public OtherPlayer GetAvatarObjectByEntityId(ulong entity)
        {
            if (OtherList == null)
                return null;

            return OtherList.GetOtherPlayerByEntidyId(entity);
        }

        /// <summary>
        /// ユーザーデータの追加
        /// </summary>
        /// <param name="uuid">uuid</param>
        /// <param name="other">OtherPlayer</param>
        public void AddLoadOtherPlayer(string uuid, OtherPlayer other)
        {
            lock (sync_)
            {
                // A duplicate uuid is ignored and does not fire the notice.
                if (!OtherList.UserDic.ContainsKey(uuid))
                {
                    OtherList.UserDic.Add(uuid, other);
                    // プレイヤーロード通知
                    if (loadAvatarNotice_ != null) loadAvatarNotice_(other);
                }
            }
        }

        /// <summary>
        /// ユーザーデータの削除
        /// </summary>
        /// <param name="uuid">uuid</param>
        public void RemoveLoadOtherPlayer(string uuid)
        {
            lock (sync_)
            {
                if (OtherList.UserDic.ContainsKey(uuid))
                {
                    OtherList.UserDic.Remove(uuid);
                }
            }
        }

        /// <summary>
        /// 全てのプレイヤーの名前情報を有効にする
        /// </summary>
        /// <param name="_active">有効・無効</param>
        public void SetNamePlateActiveAll(bool _active)
        {
            // Runs without the lock, iterating the shared dictionary on the calling thread.
            foreach (var other in OtherList.UserDic)
            {
                OtherPlayer otherPlayer = other.Value;

                if (otherPlayer != null)
                {
                    otherPlayer.SetVoiceChatIconActive(_active);
                    otherPlayer.SetNamePlateActiveAll(_active);
                }
            }
        }

        /// <summary>
        /// 全ての吹き出しを無効にする
        /// </summary>
        public void SetChatHiddenAll()
        {
            foreach (var other in OtherList.UserDic)
            {
                OtherPlayer otherPlayer = other.Value;

                if (otherPlayer != null)
                {
                    otherPlayer.SetChatHidden();
                }
            }
        }

        /// <summary>
        /// サーバーIDから他プレイヤー情報を取得する
        /// </summary>
        /// <param name="_id">Server ID</param>
        /// <returns>MunObjSync</returns>
        public MunObjSync GetAvatarObjectSeverID(ulong _id)
        {
            foreach (var other in OtherList.UserDic)
            {
                // A linear search by server user id; every entry needs a non-null SyncObj.
                if (_id == other.Value.SyncObj.UserID)
                {
                    return other.Value.SyncObj;
                }
            }
            return null;
        }

        /// <summary>
        /// タグバー情報を更新する
        /// </summary>
        public void UpdateUserBaseInfoDisplay(string uuid = null)
        {
            foreach (var other in OtherList.UserDic)
            {
                OtherPlayer otherPlayer = other.Value;

                if (otherPlayer != null)
                {
                    // A null or empty uuid refreshes every player.
                    if (string.IsNullOrEmpty(uuid) || uuid == otherPlayer.SyncObj.CharacterID)
                    {
                        otherPlayer.SyncObj.UpdateUserBaseInfoDisplay();
                    }
                }
            }
        }

        /// <summary>
        /// 他のプレイヤーの親オブジェクトを変更する
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="entity"></param>
        public void ParentChangeByEntityId(GameObject obj, ulong entity)
        {
            OtherPlayer player = GetAvatarObjectByEntityId(entity);
            if (player == null)
                return;

            // スケール吸収オブジェクトを生成
            GameObject scaleAbsorber = new GameObject("Normerel_ScaleAbsorber");

            // 吸収オブジェクトの親を1個目のオブジェクトに
            scaleAbsorber.transform.parent = obj.transform;
            // An absorber object sits between obj and the player, and its scale comes from
            // MoveManager.ScaleControll.
            scaleAbsorber.transform.localPosition = Vector3.zero;
            scaleAbsorber.transform.localRotation = Quaternion.identity;

            // スケール制御
            scaleAbsorber.transform.localScale = MoveManager.Instance.ScaleControll(scaleAbsorber.transform, Vector3.one);

            // プレイヤーの親を吸収オブジェクトに
            player.gameObject.transform.parent = scaleAbsorber.transform;
        }

        /// <summary>
        /// 親オブジェクトを元に戻す
        /// </summary>
        /// <param name="entity">エンティティID</param>
        public void RestoreByEndityId(ulong entity)
        {
            OtherPlayer player = GetAvatarObjectByEntityId(entity);
            if (player == null)
                return;

            // The player is moved back under OtherList first; the parent is destroyed only if its
            // name marks it as an absorber, so the player survives the Destroy.
            Transform scaleAbsorberObj = player.gameObject.transform.parent;

            // 親が異なる場合に以後のプレイヤーの親をOtherAvatarManagerに戻す
            if (scaleAbsorberObj != OtherList.transform)
                player.gameObject.transform.parent = OtherList.transform;

            // スケール吸収オブジェクトだった場合吸収オブジェクトを削除
            if (scaleAbsorberObj != null && scaleAbsorberObj.gameObject.name == "Normerel_ScaleAbsorber")
                Destroy(scaleAbsorberObj.gameObject);

        }

        private void UpdateDelayDestroyAvatar()
        {
            // PIKEのみ実施
            if (AppConfig.projectId != AppConfig.ProjectId.Pike) return;

            // 入室していない場合は何もしない
            if (!RoomInfoManager.Instance.IsEnteredRoom)
            {
                // Outside a room, entries wait and their timers keep running.
                return;
            }

            if (delayDestroyAvatars_ != null)
            {
                // The loop walks backward so that RemoveAt does not skip entries.
                for (int num = delayDestroyAvatars_.Count - 1; num >= 0; num--)
                {
                    DelayDestroyAvatar dda = delayDestroyAvatars_[num];
                    // Ages come from DateTime.Now against the stamp taken when the entry was
                    // added.
                    if ((DateTime.Now - dda.dateTime).Seconds > DestroyDelayTimeSec)
                    {
                        if (dda.obj != null)
                        {
                            try
                            {
                                Destroy(dda.obj);
                                dda.obj = null;
                                // The player's cached AvatarObj is destroyed and cleared too, so a
                                // later re-entry runs a full CharacterCreate.
                                if (dda.otherPlayer.AvatarObj != null)
                                {
                                    Destroy(dda.otherPlayer.AvatarObj);
                                    dda.otherPlayer.AvatarObj = null;
                                }
                            }
                            catch (Exception e)
                            {
                                Debug.LogError(e);
                            }
                            Debug.Log($"UpdateDelayDestroyAvatar:Destroy{dda.dateTime}");
                        }
                        // The entry is dropped even when its object was already gone.
                        delayDestroyAvatars_.RemoveAt(num);
                    }
                }
            }
        }

        public void AddDelayDestroyAvatar(OtherPlayer otherPlayer, GameObject obj)
        {
            // PIKEのみ実施
            if (AppConfig.projectId != AppConfig.ProjectId.Pike) return;

            if (delayDestroyAvatars_ != null && otherPlayer != null && obj != null)
            {
                // The object is only deactivated here and kept until UpdateDelayDestroyAvatar ages
                // it out.
                obj.SetActive(false);
                delayDestroyAvatars_.Add(new DelayDestroyAvatar(otherPlayer, obj));
            }
        }
        public void RemoveDelayDestroyAvatar(OtherPlayer otherPlayer)
        {
            // PIKEのみ実施
            if (AppConfig.projectId != AppConfig.ProjectId.Pike) return;

            if (delayDestroyAvatars_ != null)
            {
                for (int num = delayDestroyAvatars_.Count - 1; num >= 0; num--)
                {
                    // Every entry for this player is removed, and its objects are left alive for
                    // reuse.
                    if (delayDestroyAvatars_[num].otherPlayer == otherPlayer)
                    {
                        delayDestroyAvatars_.RemoveAt(num);
                    }
                }
            }
        }
        public void ClearDelayDestroyAvatar()
        {
            // PIKEのみ実施
            if (AppConfig.projectId != AppConfig.ProjectId.Pike) return;

            if (delayDestroyAvatars_ != null)
            {
                // Entries are dropped without destroying their inactive objects.
                delayDestroyAvatars_.Clear();
            }
        }
    }
}
