/*
 * Drives one avatar's Animator: it builds lookup tables from the AnimationType names to state
 * hashes, watches layer 0 each frame, and attaches or removes hand-held props as specific animator
 * bools or clip names switch on and off. Emotes are played by swapping a clip into a "Dummy" slot
 * of the AnimatorOverrideController and then setting a parameter through
 * AnimationParameterManager. Update tracks the current state hash and spots when an emote state
 * gives way to a non-emote one; at that point it resets MoveManager, network emote and applause
 * state. Init must run before Update or PlayEmoteMotion, because it fills the tables, the
 * LookupParam watchers and characterUuid that they read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Delta.Avatar.Animation;
using Delta.Device;
using Delta.Core.Utility;
using Delta.Avatar.Emote;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Avatar;
using UnityEngine.Playables;
using Delta.VtClient.Gimmick;
using Delta.Network.RealTime;
using Delta.Ui.GameMenu;

namespace Delta.Avatar
{
    /// <summary>
    /// ミュンのアニメーションを管理するクラス
    /// </summary>
    public class AnimationManager : MonoBehaviour
    {
        /// <summary>
        /// Fetched from the same GameObject in Init; used to end or re-check applause requests and
        /// to reset the face.
        /// </summary>
        private EmoteManager emoteManager;
        /// <summary>
        /// 最後にアニメーションを再生したフレームのハッシュ
        /// </summary>
        private float lastPlayAnimationHashTime;

        /// <summary>
        /// アニメーションのデフォルトのトランジション時間
        /// </summary>
        const float ANIME_DEFAULT_TRANSITION_DURATION = 0.1f;

        /// <summary>
        /// 移動アニメーションを反映予定
        /// </summary>
        public const float MOVE_ANIMATION_RESTRICTION = 0.005f;

        /// <summary>
        /// 読書中のフラグ
        /// </summary>
        private bool readingFlag = false;

        /// <summary>
        /// Name of the last clip handed to PlayEmoteMotion; Update and
        /// CheckSetApplauseEmoteLoopCancelRequest compare it with "EMOTE_06_anim" and
        /// "EMOTE_07_anim".
        /// </summary>
        public string currentEmoteClipName;
        public string currentEmoteName;
        public bool animStop = false;
        /// <summary>
        /// Set by CheckSetApplauseEmoteLoopCancelRequest and read when an "EMOTE_06_anim" emote
        /// ends, to choose between clearing and re-checking the applause play request.
        /// </summary>
        public bool isApplauseEmoteLoopCancelRequest = false;

        /// <summary>
        /// The AnimationManager component on this same GameObject, looked up in Init; Update reads
        /// the Animator and the raised-hands flags through it.
        /// </summary>
        AnimationManager animationManager;
        public bool raisedHandsEnable = false;
        /// <summary>
        /// True only while the current state's clip is "EMOTE_07_anim" and raised hands were
        /// enabled when that state began; Update uses it to freeze that emote once.
        /// </summary>
        bool isRaisedHandEmote = false;
        public bool isOrihime = false;

        /// <summary>
        /// 現在アニメハッシュ
        /// </summary>
        int currentState = -1;

        /// <summary>
        /// 現在アニメハッシュ
        /// </summary>
        int currentPlayAnimState;

        /// <summary>
        /// Animator
        /// </summary>
        public Animator AvatarAnimator { get; set; }

        /// <summary>
        /// AnimationParameterManager
        /// </summary>
        public AnimationParameterManager AnimationParamMgr { get; set; }

        /// <summary>
        /// キャラクターUUID
        /// </summary>
        string characterUuid;
        /// <summary>
        /// Guards Init against a second run; InitAnimationHashMaps also sets it, so calling that
        /// method before Init makes Init return at once.
        /// </summary>
        bool isInitialized = false;

        /// <summary>
        /// エモートクリップ名の接頭辞
        /// </summary>
        private const string DummyEmoteClipName = "Dummy";

        /// <summary>
        /// エモート待機用クリップ名
        /// </summary>
        private const string WaitEmoteClipName = "WaitEmote";

        /// <summary>
        /// アニメーション制御用
        /// </summary>
        private AnimatorOverrideController animatorOverrideController;

        /// <summary>
        /// 購入演出のコルーチン
        /// </summary>
        private Coroutine buyEffectCoroutine;

        /// <summary>
        /// エモートアニメーションを再生しているか
        /// </summary>
        public bool isPlayEmoteAnimation { get; private set; }
        /// <summary>
        /// アニメーションを入れ替えて再生するためのパラメーター
        /// </summary>
        public enum AnimationParameterType
        {
            /// <summary>
            /// Numeric values of the parameters that swap animations in; passed on to
            /// AnimationParameterManager.
            /// </summary>
            IsOnChair = 0,
            Reading = 1,
            Emote = 2,
            LoopEmote = 3,
            VoiceEmote = 4,
            BuyItem = 5,
            Run = 6,
            MoveDir = 7,
            Jump = 8,
            Fall = 9,
        }

        /// <summary>
        /// 性別からアニメの性別を判定し、適切な性別に変更する
        /// </summary>
        private IW_AvatarParameter.MotionGenderType genderType;

        /// <summary>
        /// アニメーションステート種別
        /// </summary>
        public enum AnimationType
        {
             /// <summary>
             /// Each name is hashed with Animator.StringToHash, so it must match an Animator state
             /// name exactly. Declaration order matters too: Update treats any state declared after
             /// _jump (including _fall and _landing) as an emote.
             /// </summary>
             _idle_breath,
             _on_chair,
             _on_chair_Loop,
             _stand_chair,
             _move_walk_front,
             _move_walk_back,
             _move_run_front,
             _jump,
             _fall,
             _landing,

             loop_get1,
             loop_get2,
             loop_read,

             Emote,
             LoopEmote,
             VoiceEmote,
             EmoteWait,
             IsPose,

             BuyItem,
             Reading,
        }

        /// <summary>
        /// One watched condition for DoIf. A nonzero hash means an Animator bool parameter is read;
        /// otherwise clip is compared with the name of the first clip playing on layer 0. flag
        /// keeps the result from the last frame, so a prop is taken or released only when the
        /// condition changes.
        /// </summary>
        class LookupParam
        {
            public string clip { get; set; }
            public int hash { get; set; }
            public bool flag { get; set; }
            public LookupParam(int _hash)
            {
                this.hash = _hash;
                this.flag = false;
            }
            public LookupParam(string _clip)
            {
                this.clip = _clip;
                this.hash = 0;
                this.flag = false;
            }
        }

        /// <summary>
        /// Filled in Init: Reading and BuyItem watch bool parameters by index, the others watch
        /// clip names.
        /// </summary>
        LookupParam Reading;
        LookupParam BuyItem;
        LookupParam Endline, FishingStanding, FishingSitting;
        LookupParam BalloonVoice, BalloonText, BalloonRiseki, BalloonDontspk, BalloonRec;
        LookupParam BusinessCard;
        LookupParam JankenPanelG, JankenPanelC, JankenPanelP;

        /// <summary>
        /// 分解予定の理由：DoIf
        /// </summary>
        public Dictionary<AnimationType, int> animationHashes = new Dictionary<AnimationType, int>();
        /// <summary>
        /// Reverse of animationHashes, filled in the same loop; Update uses it to turn the playing
        /// state hash back into an AnimationType.
        /// </summary>
        public Dictionary<int, AnimationType> animationHashToAnimTypes = new Dictionary<int, AnimationType>();

        /// <summary>
        /// 使用予定の理由：手持ちオブジェクト設定
        /// </summary>
        GameObject tmpBook, tmpPlate, tmpFishingRod, tmpBalloonVoice, tmpBalloonText, tmpBalloonRiseki, tmpBalloonDontspk, tmpBalloonRec, tmpBusinessCard;
        GameObject tmpJankenPanelG, tmpJankenPanelC, tmpJankenPanelP;
        GameObject book, plate, fishingRod, balloonVoice, balloonText, balloonRiseki, balloonDontspk, balloonRec, businessCard;
        GameObject jankenPanelG, jankenPanelC, jankenPanelP;
        GameObject tmpBook2, book2, tmpStar, Star, tmpKamihubuki, Kamihubuki;

        /// <summary>
        /// 使用予定の理由：エモートアニメーション設定
        /// </summary>
        public Dictionary<string, GameObject> raisedHandOtherObj = new Dictionary<string, GameObject>();

        /// <summary>
        /// Unity calls this once on the first frame; other code may call Init sooner, and the
        /// isInitialized guard keeps the second call from doing anything.
        /// </summary>
        private void Start()
        {
            Init();
        }
        /// <summary>
        /// 初期化を実行
        /// </summary>
        public void Init()
        {
            if(isInitialized) return;
            if(AvatarAnimator == null)
            {
                // Only searched when nothing was assigned beforehand; if no child has an Animator,
                // Update returns early every frame.
                AvatarAnimator = GetComponentInChildren<Animator>();
            }
            if(emoteManager == null)
            {
                emoteManager = GetComponent<EmoteManager>();
            }
            var custom = GetComponent<IW_AvatarParameter>();
            if(custom)
            {
                // Falls back to Unknown when the avatar carries no IW_AvatarParameter.
                genderType = custom.MotionGender;
            }
            else
            {
                genderType = IW_AvatarParameter.MotionGenderType.Unknown;
            }
            if (AvatarAnimator != null)
            {
                // Stays null unless the runtime controller is an AnimatorOverrideController;
                // PlayEmoteMotion and ClearAnimatorOverrideController write clips into it.
                animatorOverrideController = AvatarAnimator.runtimeAnimatorController as AnimatorOverrideController;
            }

            // AnimationParameterManagerがインスペクタで設定されていない場合はコンポーネントを取得する
            if (AnimationParamMgr == null)
            {
                AnimationParamMgr = GetComponent<AnimationParameterManager>();
                //　AnimationParameterManagerコンポーネントが取得できない(アタッチされていない場合)場合は追加する
                if (AnimationParamMgr == null)
                {
                    AnimationParamMgr = gameObject.AddComponent<AnimationParameterManager>();
                }
            }
            // Runs on every path, because the parameter manager is found or added just above.
            AnimationParamMgr.Init();

            // アニメーションのハッシュ値テーブル作成
            this.InitAnimationHashMaps();
            // Treat idle as the playing state until Update sees the real one, so
            // IsCurrentState(_idle_breath) is true from the start.
            currentState = AnimationManager.TypeToHash(AnimationType._idle_breath);
            currentPlayAnimState = currentState;
            // DoIf用情報作成
            Reading = new LookupParam(MoveManager.Instance.ReadingParam.Index);
            BuyItem = new LookupParam(MoveManager.Instance.BuyItemParam.Index);
            // アニメ名(パラメータセット済みアニメクリップの確認用)
            Endline = new LookupParam("pose_endline");
            FishingStanding = new LookupParam("fishing_standing");
            FishingSitting = new LookupParam("fishing_sitting");
            BalloonVoice = new LookupParam("balloon_voicechat_ok");
            BalloonText = new LookupParam("balloon_textchat_ok");
            BalloonRiseki = new LookupParam("balloon_awayfromkeyboard");
            BalloonDontspk = new LookupParam("balloon_chat_no");
            BalloonRec = new LookupParam("balloon_livestreaming");
            BusinessCard = new LookupParam("emote_meishi");
            JankenPanelG = new LookupParam("janken_g");
            JankenPanelC = new LookupParam("janken_c");
            JankenPanelP = new LookupParam("janken_p");
            // キャラクターIDの取得
            characterUuid = (GetComponentInParent<OtherPlayer>() != null) ? (GetComponentInParent<MunObjSync>()?.CharacterID) : (SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo?.LoginInfo?.characterUuid);
            animationManager = gameObject.GetComponent<AnimationManager>();
            // オリヒメ判定
            if (gameObject.name.ToLower().IndexOf("orihime") >= 0 && AvatarAnimator != null)
            {
                isOrihime = true;
                AvatarAnimator.applyRootMotion = true;
                AvatarAnimator.updateMode = AnimatorUpdateMode.AnimatePhysics;
            }
            isInitialized = true;
            // When a purchase history item is selected (not -1), the HandParam animation parameter
            // is synced as true for this user.
            if(MainMenu.Instance.purchaseHistory.selectItem != -1)
            {
                SingletonMonoBehaviour<UserInfoManager>.Instance.SetAnimationParameterSync(MoveManager.Instance.HandParam, true);
            }
        }

        /// <summary>
        ///種別から生成されるハッシュ値の辞書を常に再利用する
        /// </summary>
        public void InitAnimationHashMaps()
        {
            // Clearing before refilling lets this run again: Dictionary.Add would throw on a key
            // that already exists.
            if (animationHashes != null)
            {
                animationHashes.Clear();
            }
            else
            {
                animationHashes = new Dictionary<AnimationType, int>();
            }
            if (animationHashToAnimTypes != null)
            {
                animationHashToAnimTypes.Clear();
            }
            else
            {
                animationHashToAnimTypes = new Dictionary<int, AnimationType>();
            }

            // ハッシュ値を持っておく
            foreach (AnimationType animType in Enum.GetValues(typeof(AnimationType)))
            {
                var hash = AnimationManager.TypeToHash(animType);
                animationHashes.Add(animType, hash);
                animationHashToAnimTypes.Add(hash, animType);
            }

            isInitialized = true;
        }
        /// <summary>
        /// Each frame the props are synced first; the state bookkeeping below then runs only on the
        /// frames where layer 0's state hash changes.
        /// </summary>
        void Update() {
            if(AvatarAnimator == null)
            {
                return;
            }
            // 手元のオブジェクト
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device != DeviceTypeManager.Device.VR)
            {
                // On VR devices the book is never taken, so Reading.flag and IsReading stay false.
                DoIf(Reading, TakeBook, ReleaseBook);
            }
            DoIf(Endline, TakePlate, ReleasePlate);
            DoIf(BuyItem,   BuyEffect,     BuyEffectEnd);
            DoIf(FishingStanding, TakeFishingRod, ReleaseFishingRod);
            // Standing and sitting fishing both hold their rod in the one fishingRod field.
            DoIf(FishingSitting, TakeFishingRod, ReleaseFishingRod);
            DoIf(BalloonVoice, TakeBalloonVoice, ReleaseBalloonVoice);
            DoIf(BalloonText, TakeBalloonText, ReleaseBalloonText);
            DoIf(BalloonRiseki, TakeBalloonRiseki, ReleaseBalloonRiseki);
            DoIf(BalloonDontspk, TakeBalloonDontspk, ReleaseBalloonDontspk);
            DoIf(BalloonRec, TakeBalloonRec, ReleaseBalloonRec);
            DoIf(BusinessCard, TakeBusinessCard, ReleaseBusinessCard);
            DoIf(JankenPanelG, TakeJankenPanelG, ReleaseJankenPanelG);
            DoIf(JankenPanelC, TakeJankenPanelC, ReleaseJankenPanelC);
            DoIf(JankenPanelP, TakeJankenPanelP, ReleaseJankenPanelP);

            // The rest of Update runs only once the AnimationType hash table has been built.
            // States with no matching enum name are still tracked for change detection.
            if(animationHashToAnimTypes.Count == 0) return;

            // アニメーション状態
            var currentAnimState = AvatarAnimator.GetCurrentAnimatorStateInfo(0);
            var currentAnimHash = currentAnimState.shortNameHash;
            // Compared by short name hash, so the state names must match the AnimationType names.
            var hasAnimationChanged = currentAnimHash != currentPlayAnimState;

            // エモートモーションの片手ステルス
            var emoteAnimState = animationManager.AvatarAnimator.GetCurrentAnimatorStateInfo(0);
            // A raised-hand emote is frozen in place once playback passes 70% of its clip
            // (normalizedTime 0.7); clearing both flags keeps this from firing again until a new
            // state re-arms it.
            if (animationManager.raisedHandsEnable && isPlayEmoteAnimation && isRaisedHandEmote && emoteAnimState.normalizedTime > 0.7f)
            {
                animationManager.AvatarAnimator.SetFloat("EmoteSpeed", 0);
                animationManager.raisedHandsEnable = false;
                isRaisedHandEmote = false;
                Debug.Log("エモート一時停止");
            }

            // Everything below runs only on the frame a new state starts.
            if (hasAnimationChanged == false) return;
            // 片手ステルスコントロール
            try
            {
                // Decides for the new state whether it is the raised-hand clip; an exception here
                // is logged so the bookkeeping below still runs.
                var clips = animationManager.AvatarAnimator.GetCurrentAnimatorClipInfo(0);
                if (clips != null && clips.Length != 0)
                {
                    if(clips[0].clip.name == "EMOTE_07_anim")
                    {
                        isRaisedHandEmote = animationManager.raisedHandsEnable;
                    }
                    else
                    {
                        isRaisedHandEmote = false;
                    }
                }

            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            // Stored before the lookup below, so IsCurrentState follows even states that have no
            // AnimationType.
            currentPlayAnimState = currentAnimHash;

            if(currentState != currentPlayAnimState)
            {
                currentState = currentPlayAnimState;
            }

            //アニメーションの初期化処理
            if (animationHashToAnimTypes.ContainsKey(currentAnimHash))
            {
                var currentAnimType = animationHashToAnimTypes[currentAnimHash];
                //現アニメーションがエモートアニメーションか
                bool befIsPlayEmoteAnimation = isPlayEmoteAnimation;
                // Ordinal test: _jump is 7, so _fall (8), _landing (9) and every value after them
                // count as emote states, while the idle, chair, walk and run states do not.
                isPlayEmoteAnimation = ((int)currentAnimType > (int)AnimationManager.AnimationType._jump);
                // アニメーション終了時にMoveManagerの状態を初期化する
                if (true == befIsPlayEmoteAnimation && false == isPlayEmoteAnimation)
                {
                    var moveManager = MoveManager.Instance;
                    moveManager.IsEmote = false;

                    // ユーザーのエモート路線実行状だったら
                    if (characterUuid == SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid)
                    {
                        SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SetEmoteMotion(-1);
                        if(currentEmoteClipName == "EMOTE_07_anim")
                        {
                            SingletonMonoBehaviour<AnimationEventManager>.Instance.isPlayRaisedHands = false;
                        }
                    }

                    animationManager.animStop = false;
                    // The end of applause is reported with the current cancel request; the queued
                    // applause request is then cleared if a cancel was asked for, or checked again
                    // otherwise.
                    if (currentEmoteClipName == "EMOTE_06_anim")
                    {
                        SingletonMonoBehaviour<AnimationEventManager>.Instance.OnEndApplauseEmote(characterUuid, isApplauseEmoteLoopCancelRequest);
                        if (isApplauseEmoteLoopCancelRequest)
                        {
                            emoteManager.ClearApplauseEmotePlayRequest();
                        }
                        else
                        {
                            emoteManager.CheckApplauseEmotePlayRequest();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records a cancel only while the applause clip "EMOTE_06_anim" is playing and no cancel
        /// is pending yet.
        /// </summary>
        public void CheckSetApplauseEmoteLoopCancelRequest()
        {
            if (isPlayEmoteAnimation &&  currentEmoteClipName == "EMOTE_06_anim" && isApplauseEmoteLoopCancelRequest == false)
            {
                isApplauseEmoteLoopCancelRequest = true;
            }
        }

        /// <summary>
        /// エモートアニメーション再生 リピートアニメーションのコントール不可 raisedHandsEnable
        /// </summary>
        /// <param name="playClip">再生するクリップ</param>
        public void PlayEmoteMotion(AnimationClip playClip, int motionID)
        {
            // The slot is chosen in this order: Emote by default, LoopEmote if the clip loops, and
            // VoiceEmote whenever VoiceEmoteCheck accepts motionID, even for a looping clip. A
            // looping non-voice clip thus fills the slot "DummyLoopEmote".
            var playAnimType = AnimationType.Emote;
            var emoteClipName = DummyEmoteClipName;

            currentEmoteClipName = playClip.name;
            if (true == playClip.isLooping)
            {
                playAnimType = AnimationType.LoopEmote;
            }
            if (MunObjSync.VoiceEmoteCheck(motionID) == true)
            {
                playAnimType = AnimationType.VoiceEmote;
            }
            switch (playAnimType)
            {
                case AnimationType.Emote:
                case AnimationType.IsPose:
                    emoteClipName += AnimationType.Emote.ToString();
                    break;
                case AnimationType.LoopEmote:
                    emoteClipName += AnimationType.LoopEmote.ToString();
                    break;
                case AnimationType.VoiceEmote:
                    emoteClipName += AnimationType.VoiceEmote.ToString();
                    break;
                default:
                    emoteClipName += AnimationType.Emote.ToString();
                    break;
            }


            //片手ステルス以外のエモートなら片手ステルス状態を解除
            if(characterUuid == SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid && SingletonMonoBehaviour<AnimationEventManager>.Instance.isPlayRaisedHands && currentEmoteClipName != "EMOTE_07_anim")
            {
                SingletonMonoBehaviour<AnimationEventManager>.Instance.isPlayRaisedHands = false;
            }
            // Any emote other than applause ends applause and clears its queued request.
            if (currentEmoteClipName != "EMOTE_06_anim")
            {
                //拍手エモート以外だった場合の処理
                SingletonMonoBehaviour<AnimationEventManager>.Instance.OnEndApplauseEmote(characterUuid, false);

                emoteManager.ClearApplauseEmotePlayRequest();
            }

            // Needs animatorOverrideController set in Init; the clip is swapped into the slot
            // before the parameter is set, so the transition plays the new clip.
            animatorOverrideController[emoteClipName] = playClip;
            // アニメーションを即時更新
            AvatarAnimator.Update(0);

            // Setting the parameter last starts the transition into the slot filled just above.
            AnimationParamMgr.SetAnimationParameter(playAnimType);
        }
        /// <summary>
        /// Enumをハッシュに変換
        /// </summary>
        public static int TypeToHash(Enum type)
        {
            // Hashes the enum's identifier, e.g. AnimationType.Emote becomes
            // Animator.StringToHash("Emote").
            return Animator.StringToHash(type.ToString());
        }
        /// <summary>
        /// 指定キーのアニメが再生中一致アニメ終了でtrue
        /// </summary>
        public bool IsCurrentState(int stateHash)
        {
            // currentPlayAnimState changes only in Update, so this reflects the state seen on the
            // last frame on which Update ran.
            return currentPlayAnimState == stateHash;
        }
        /// <summary>
        /// 指定キーのアニメが再生中一致アニメ終了でtrue
        /// </summary>
        public bool IsCurrentState(AnimationType type)
        {
            //対象のアニメがない場合はなし
            if (!animationHashes.ContainsKey(type))
            {
                // Also false before InitAnimationHashMaps has filled the table.
                return false;
            }
            return currentPlayAnimState == animationHashes[type];
        }

        /// <summary>
        /// 板に座る(アバターの移動などによる初期化に利用)
        /// </summary>
        public void PlayIdelAnimation()
        {
            // Resets the face with 3.0 and cross-fades to _idle_breath over 0.05 seconds; the hash
            // table must already be built, or the indexer throws KeyNotFoundException.
            emoteManager.ResetFace(3.0f);
            this.AvatarAnimator.CrossFade(this.animationHashes[AnimationType._idle_breath],0.05f);
        }
        /// <summary>
        /// アニメーション再生中か
        /// </summary>
        /// <param name="layer">対象のレイヤー</param>
        /// <returns></returns>
        public bool IsInTransition(int layer = 0)
        {
            // Forwards to the Animator for the given layer; it throws NullReferenceException if no
            // Animator was found.
            return AvatarAnimator.IsInTransition(layer);
        }
        /// <summary>
        /// Edge-triggered: start runs on the first frame the condition holds and end on the first
        /// frame it stops. For example, Reading's bool going false, true, true, false calls
        /// TakeBook once and then ReleaseBook once.
        /// </summary>
        private void DoIf(LookupParam p, Action start, Action end)
        {
            bool flag;
            //動いている対象のアニメーションを判定
            if (p.hash != 0)
            {
                flag = AvatarAnimator.GetBool(p.hash);
            }
            else if (AvatarAnimator.GetCurrentAnimatorClipInfo(0).Length != 0)
            {
                // Only the first clip playing on layer 0 is compared, so a match on a clip that is
                // only blending in is not seen.
                flag = AvatarAnimator.GetCurrentAnimatorClipInfo(0)[0].clip.name == p.clip;
            }
            else { flag = false; }
            if (flag)
            {
                if (false == p.flag)
                {
                    p.flag = true; start();
                }
            }
            else if (p.flag)
            {
                p.flag = false; end();
            }
        }

        void TakeBook()
        {
            TakeProcess(ref tmpBook, ref book, "Pike/book_b5_open", true, HandHoldObjectType.Left);
        }
        /// <summary>
        /// Turns on or off every pickup listed in IW_BridgeGimmick whose GrabObject is this
        /// avatar's left hand.
        /// </summary>
        void SetHandBook(bool f)
        {
            var lhand = GetComponent<IW_AvatarCustom>().LHandTransform;
            foreach (IW_Pickup pickUp in IW_BridgeGimmick.instance.PiclipList)
            {
                if (pickUp != null && pickUp.GrabObject == lhand)
                {
                    pickUp.gameObject.SetActive(f);
                }
            }
        }

        void TakePlate()
        {
            TakeProcess(ref tmpPlate, ref plate, "Pike/EndLine_kanban", true, HandHoldObjectType.Left);
        }
        void TakeFishingRod()
        {
            TakeProcess(ref tmpFishingRod, ref fishingRod, "Pike/Fishing_rod"  , true, HandHoldObjectType.Right);
        }
        void TakeBalloonVoice()
        {
            TakeProcess(ref tmpBalloonVoice, ref balloonVoice, "Pike/Balloon_voice", true, HandHoldObjectType.Right);
        }
        void TakeBalloonText()
        {
            TakeProcess(ref tmpBalloonText, ref balloonText, "Pike/Balloon_text"    , true, HandHoldObjectType.Right);
        }
        void TakeBalloonRiseki()
        {
            TakeProcess(ref tmpBalloonRiseki, ref balloonRiseki , "Pike/Balloon_riseki" , true, HandHoldObjectType.Right);
        }
        void TakeBalloonDontspk()
        {
            TakeProcess(ref tmpBalloonDontspk, ref balloonDontspk, "Pike/Balloon_dontspk", true, HandHoldObjectType.Right);
        }
        void TakeBalloonRec()
        {
            TakeProcess(ref tmpBalloonRec, ref balloonRec, "Pike/Balloon_rec", true, HandHoldObjectType.Right);
        }
        void TakeBusinessCard()
        {
            TakeProcess(ref tmpBusinessCard, ref businessCard, "Pike/Meishi", true, HandHoldObjectType.Right);
        }

        void TakeJankenPanelG()
        {
            TakeProcess(ref tmpJankenPanelG, ref jankenPanelG, "Pike/Janken_panel_g", true, HandHoldObjectType.Right);
        }
        void TakeJankenPanelC()
        {
            TakeProcess(ref tmpJankenPanelC, ref jankenPanelC, "Pike/Janken_panel_c", true, HandHoldObjectType.Right);
        }
        void TakeJankenPanelP()
        {
            TakeProcess(ref tmpJankenPanelP, ref jankenPanelP, "Pike/Janken_panel_p", true, HandHoldObjectType.Right);
        }

        /// <summary>
        /// Loads the prefab from Resources once and keeps it in tmp, then creates a new instance in
        /// obj on each call. When parent is true the instance is attached to the chosen hand with
        /// worldPositionStays false, so the prefab's own position and rotation are kept relative to
        /// the hand.
        /// </summary>
        void TakeProcess(ref GameObject tmp, ref GameObject obj, string path, bool parent = true, HandHoldObjectType handType = HandHoldObjectType.Left)
        {
            if (tmp == null)
            {
                tmp = Resources.Load<GameObject>(path);
            }
            obj = Instantiate(tmp);
            if (parent == true)
            {
                switch (handType)
                {
                    case HandHoldObjectType.Right:
                        obj.transform.SetParent(GetComponent<IW_AvatarCustom>().RHandTransform, false);
                        break;
                    case HandHoldObjectType.Left:
                        obj.transform.SetParent(GetComponent<IW_AvatarCustom>().LHandTransform, false);
                        break;
                }
            }
        }

        /// <summary>
        /// Each Release method destroys its prop and clears the field, so the next Take creates a
        /// new instance.
        /// </summary>
        void ReleaseBook()
        {
            Destroy(book);
            book = null;
        }
        void ReleasePlate()
        {
            Destroy(plate);
            plate = null;
        }
        void ReleaseFishingRod()
        {
            Destroy(fishingRod);
            fishingRod = null;
        }
        void ReleaseBalloonVoice()
        {
            Destroy(balloonVoice);
            balloonVoice = null;
        }
        void ReleaseBalloonText()
        {
            Destroy(balloonText);
            balloonText = null;
        }
        void ReleaseBalloonRiseki()
        {
            Destroy(balloonRiseki);
            balloonRiseki = null;
        }
        void ReleaseBalloonDontspk()
        {
            Destroy(balloonDontspk);
            balloonDontspk = null;
        }
        void ReleaseBalloonRec()
        {
            Destroy(balloonRec);
            balloonRec = null;
        }
        void ReleaseBusinessCard()
        {
            Destroy(businessCard);
            businessCard = null;
        }

        void ReleaseJankenPanelG()
        {
            Destroy(jankenPanelG);
            jankenPanelG = null;
        }
        void ReleaseJankenPanelC()
        {
            Destroy(jankenPanelC);
            jankenPanelC = null;
        }
        void ReleaseJankenPanelP()
        {
            Destroy(jankenPanelP);
            jankenPanelP = null;
        }

        //絵本を読むモーション用
        void HandStart()
        {
            // Hides the "Plane" child of the book while the reading motion needs the hand; nothing
            // happens when no book is held.
            book?.transform.Find("Plane")?.gameObject.SetActive(false);
        }
        //絵本を読むモーション用
        void HandEnd()
        {
            book?.transform.Find("Plane")?.gameObject.SetActive(true);
        }
        //購入演出 本
        void BuyEffect()
        {
            // The handle is kept so that BuyEffectEnd can stop the sequence partway through.
            buyEffectCoroutine = StartCoroutine(BuyEffectWait());
        }
        /// <summary>
        /// Waits until "loop_get1" plays, then shows the book and a star in front of the avatar,
        /// spins the book for 0.5 s, drops it until 1.12 s, snaps it to the left hand, and 1.05 s
        /// later shows confetti for 1 s.
        /// </summary>
        IEnumerator BuyEffectWait()
        {
            do { yield return null; } while (AvatarAnimator.GetCurrentAnimatorClipInfo(0)[0].clip.name != "loop_get1");
            //本の設置
            var rotangle = transform.eulerAngles.y * Mathf.Deg2Rad;
            // Forward vector from the yaw: at 90 degrees this is (1, 0, 0), so the book appears
            // 0.3 m along +x, raised by NetworkHeight plus 0.5 m.
            var front = new Vector3(Mathf.Sin(rotangle), 0, Mathf.Cos(rotangle));
            var pos = transform.position + front * 0.3f;
            pos.y += MoveManager.Instance.NetworkHeight + 0.5f;
            TakeProcess(ref tmpBook2, ref book2, "Pike/Book_B5", false, HandHoldObjectType.Left);
            TakeProcess(ref tmpStar, ref Star, "Pike/effect_star", false, HandHoldObjectType.Left);
            book2.transform.position = pos;
            Star.transform.position = pos;
            var camera = DeviceTypeManager.Instance.Camera_.transform;
            Star.transform.LookAt(camera);
            //本の上昇
            float timer = 0;
            do
            {
                yield return null;
                // Rotates 30 and 25 degrees per frame, so the spin speed depends on frame rate.
                book2.transform.Rotate(30, 25, 0);
                timer += Time.deltaTime;
            } while (timer < 0.5f);
            //エフェクトの終了
            Destroy(Star);
            //落下演出
            float speed = 0;
            var bookPos = book2.transform.position;
            do
            {
                yield return null;
                // timer carries on from the spin, so the drop lasts about 0.62 s. Speed grows
                // 0.093 per second and is subtracted once per frame: at 60 fps that is about
                // 0.00155 more each frame, for roughly 1.09 m of drop over about 37 frames.
                timer += Time.deltaTime;
                speed += 0.093f * Time.deltaTime;
                bookPos.y -= speed;
                book2.transform.position = bookPos;
            } while (timer < 1.12f);
            //キャッチ
            book2.transform.localRotation = Quaternion.Euler(0, 90, 0);
            book2.transform.localPosition = new Vector3(-0.1f, 0, 0.1f);
            book2.transform.SetParent(GetComponent<IW_AvatarCustom>().LHandTransform, false);
            //紙吹雪演出
            yield return new WaitForSeconds(1.05f);
            TakeProcess(ref tmpKamihubuki, ref Kamihubuki, "Pike/effect_kamihubuki", false, HandHoldObjectType.Left);
            Kamihubuki.transform.position = book2.transform.position;
            Kamihubuki.transform.LookAt(camera);
            //終了処理
            yield return new WaitForSeconds(1.0f);
            Destroy(Kamihubuki);
        }
        /// <summary>
        /// Called when BuyItem's bool goes false or from ReleaseHandEffect. It stops the sequence
        /// wherever it is and destroys all three of its objects.
        /// </summary>
        void BuyEffectEnd()
        {
            if (buyEffectCoroutine != null)
            {
                StopCoroutine(buyEffectCoroutine);
                buyEffectCoroutine = null;
            }
            Destroy(book2);
            book2 = null;
            Destroy(Star);
            Star = null;
            Destroy(Kamihubuki);
            Kamihubuki = null;
        }

        private void PlayEmoteSe(int seID)
        {
            // The int is cast straight to EmoteSeID; only Applause plays a sound, at this avatar's
            // position, and any other value is only logged.
            EmoteSeID id = (EmoteSeID)seID;
            switch(id)
            {
                case EmoteSeID.Applause:
                    SingletonMonoBehaviour<AnimationEventManager>.Instance.PlayOnePersonApplauseSe(characterUuid, this.transform.position);
                    break;          
                default:
                    Debug.Log("該当するSEタイプがない");
                    break;
            }
        }

        /// <summary>
        /// アバターゲーム表示のみで持っているオブジェクトを表示
        /// 位置の計算をしないと反映されなだけで生成はされています
        /// </summary>
        public void ReleaseHandEffect()
        {
            ReleasePlate();
            ReleaseBook();
            BuyEffectEnd();

            ReleaseFishingRod();

            ReleaseBalloonVoice();
            ReleaseBalloonText();
            ReleaseBalloonRiseki();
            ReleaseBalloonDontspk();
            ReleaseBalloonRec();
            ReleaseBusinessCard();

            ReleaseJankenPanelG();
            ReleaseJankenPanelC();
            ReleaseJankenPanelP();
        }

        #region 高速化作業分解予定(動的要素がなくOnce実行に分離できる見込み)
        /// <summary>
        /// RootMotion設定値に応じたAnimatorUpdateModeの設定
        /// </summary>
        /// <param name="isCheckOrihime">オリヒメチェック無効化フラグ</param>
        public void SetAnimatorUpdateMode(AnimatorUpdateMode mode, bool isCheckOrihime = true)
        {
            // Avatars flagged isOrihime keep the AnimatePhysics mode set in Init unless
            // isCheckOrihime is false.
            if (isCheckOrihime && this.isOrihime)
            {
                return;
            }
            if(AvatarAnimator != null)
            {
                AvatarAnimator.updateMode = mode;
            }
        }
        #endregion
        /// <summary>
        /// AnimatorOverrideControllerのクリップを初期化する
        /// eg: エモートをキャンセルした場合レストクリップに置き換え
        /// </summary>
        /// <param name="animationType">AnimationType</param>
        public void ClearAnimatorOverrideController(AnimationType animationType)
        {
            // Any exception, for example a null animatorOverrideController, is logged instead of
            // thrown.
            try
            {
                string emoteClipName = DummyEmoteClipName;
                // Maps the type to a slot name just as PlayEmoteMotion does; any other type falls
                // back to "DummyEmote".
                switch (animationType)
                {
                    case AnimationType.Emote:
                    case AnimationType.IsPose:
                        emoteClipName += AnimationType.Emote.ToString();
                        break;
                    case AnimationType.LoopEmote:
                        emoteClipName += AnimationType.LoopEmote.ToString();
                        break;
                    case AnimationType.VoiceEmote:
                        emoteClipName += AnimationType.VoiceEmote.ToString();
                        break;
                    default:
                        emoteClipName += AnimationType.Emote.ToString();
                        break;
                }
                // The clip currently set for the "Idle" slot is copied into the emote slot, and
                // nothing changes if that slot holds no clip.
                var clip = animatorOverrideController["Idle"];

                if (clip != null)
                {
                    animatorOverrideController[emoteClipName] = clip;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        public bool IsReading
        {
            get
            {
                // Mirrors the Reading watcher, which is only updated off VR.
                return Reading.flag;
            }
        }

        public enum EmoteSeID
        {
            Applause = 0,
        }

        /// <summary>
        /// Right is 0 and Left is 1; TakeProcess uses Left when no hand is given.
        /// </summary>
        public enum HandHoldObjectType
        {
            Right = 0,
            Left
        };
    }
}
