/*
 * Plays emotes, poses and voice emotes on one avatar by driving its AnimationManager. Each emote's
 * clip and effect are loaded from an asset bundle on first use and then cached. Init must run
 * first, with animationManager assigned, to create the particle manager and to tell whether the
 * avatar belongs to a remote player. The public Play methods check the emote and the animator
 * state, then start a coroutine. That coroutine may wait out an EmoteWait transition, schedules a
 * face reset and hands the clip to the private PlayEmoteMotion overloads, which load the bundle
 * when the clip is not cached. Applause requests are queued instead of played at once.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using IwSdk.Component.Gimmick.Avatar;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Avatar.Emote
{
	public class EmoteManager : MonoBehaviour
	{
		private class EmotePlayRequest
		{
			public int EmoteId;

			public float EffectDeadTime;

			public EmotePlayRequest(int emoteID, float effectDeadTime)
			{
				EmoteId = emoteID;
				EffectDeadTime = effectDeadTime;
			}
		}

		/// <summary>
		/// ID of the last emote whose motion was requested, or -1 if there is none yet. It is set
		/// even before the emote's bundle finishes loading, and repeat presses compare against it
		/// to stop or ignore the same emote.
		/// </summary>
		private int lastPlayMotionByEmoteID = -1;

		/// <summary>
		/// IDs of emotes whose clip load is in flight. An ID is removed only after its clip was
		/// found and played.
		/// </summary>
		private HashSet<int> loadingEmoteMotionID = new HashSet<int>();

		/// <summary>
		/// Loaded clips are keyed by asset bundle name, not by emote ID, so emotes that share a
		/// bundle also share a clip.
		/// </summary>
		private Dictionary<string, AnimationClip> emoteAnimationClips = new Dictionary<string, AnimationClip>();

		/// <summary>
		/// Effect objects taken from the bundles, keyed by emote ID and stored as loaded, without a
		/// cast.
		/// </summary>
		private Dictionary<int, object> emoteEffects = new Dictionary<int, object>();

		public EmoteUserData emoteUserData;

		public AnimationManager animationManager;

		public Ui.GameMenu.ParticleManager particleManager { get; set; }

		public int LastPlayMotionByEmoteID => lastPlayMotionByEmoteID;

		/// <summary>
		/// Single-flight flag for LoadAsyncEmoteAsset: while it is true, a new load returns at
		/// once. LoadToPlayEmoteMotion polls it to learn when a load has finished.
		/// </summary>
		public bool isLoadingBundle { get; private set; }

		public Dictionary<int, object> EmoteEffects => emoteEffects;

		/// <summary>
		/// Pending applause plays, at most three. The first is played as it is added, and
		/// CheckApplauseEmotePlayRequest consumes the rest.
		/// </summary>
		private readonly List<EmotePlayRequest> emotePlayRequest = new List<EmotePlayRequest>();

		public const string EmoteBundlePath = "emote/";

		private IW_AvatarParameter.MotionGenderType genderType;

		private bool isOtherPlayer;

		private IEnumerator delayTimeMethod;

		private string characterUuid;

		private const float EMOTE_WAIT_TIME = 0.18f;

		public void Init()
		{
			// Without an AnimationManager nothing is set up, and particleManager stays null for
			// the Play methods.
			if (!(animationManager == null))
			{
				IW_AvatarParameter component = GetComponent<IW_AvatarParameter>();
				if (component != null)
				{
					genderType = component.MotionGender;
				}
				else
				{
					genderType = default(IW_AvatarParameter.MotionGenderType);
				}
				particleManager = base.gameObject.AddComponent<Ui.GameMenu.ParticleManager>();
				particleManager.Initialize();
				// A remote avatar has an OtherPlayer component above it, and its ID comes from the
				// network sync component. The local avatar's ID comes from the login info.
				isOtherPlayer = base.transform.GetComponentInParent<OtherPlayer>() != null;
				characterUuid = (isOtherPlayer ? GetComponentInParent<Network.RealTime.MunObjSync>()?.CharacterID : SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo?.LoginInfo?.characterUuid);
				isLoadingBundle = false;
			}
		}

		public void ResetFace(float delayTime)
		{
			// Only one face reset is pending at a time: a new call cancels the earlier one, so the
			// most recent delay wins.
			if (delayTimeMethod != null)
			{
				StopCoroutine(delayTimeMethod);
				delayTimeMethod = null;
			}
			delayTimeMethod = DelayTimeMethod(delayTime, delegate
			{
				// The reset clears the VoiceEmote override and zeroes every nonzero blend shape on
				// the child named Face.
				SkinnedMeshRenderer skinnedMeshRenderer = base.transform.Find("Face")?.GetComponent<SkinnedMeshRenderer>();
				animationManager.ClearAnimatorOverrideController(AnimationManager.AnimationType.VoiceEmote);
				if (skinnedMeshRenderer != null)
				{
					for (int j = 0; j < skinnedMeshRenderer.sharedMesh.blendShapeCount; j++)
					{
						if (skinnedMeshRenderer.GetBlendShapeWeight(j) > 0f)
						{
							skinnedMeshRenderer.SetBlendShapeWeight(j, 0f);
						}
					}
				}
			});
			StartCoroutine(delayTimeMethod);
		}

		private IEnumerator DelayTimeMethod(float time, System.Action action)
		{
			// With a zero delay there is no yield before the action, so StartCoroutine runs the
			// action inside the calling method.
			if (time > 0f)
			{
				yield return new WaitForSeconds(time);
			}
			action.Invoke();
		}

		public void PlayEmote(int emoteID, float effectDeadTime = 2f)
		{
			if (emoteID < 0)
			{
				return;
			}
			 EmoteData result = null;
			EmoteMasterData.Get(emoteID, out result);
			if (result == null)
			{
				return;
			}
			if (!SingletonMonoBehaviour<Device.MoveManager>.Instance.AvaterActive)
			{
				return;
			}
			if (SingletonMonoBehaviour<Device.MoveManager>.Instance.LatsMoveDir != 0 && SingletonMonoBehaviour<Device.MoveManager>.Instance.playerMoveEnabled)
			{
				SingletonMonoBehaviour<Device.MoveManager>.Instance.playerMoveEnabled = false;
			}
			// Emotes start only from idle, sitting, walking or another emote state. In any other
			// animator state the request is dropped.
			if (!animationManager.IsCurrentState(AnimationManager.AnimationType._idle_breath) && !animationManager.IsCurrentState(AnimationManager.AnimationType.Emote) && !animationManager.IsCurrentState(AnimationManager.AnimationType.LoopEmote) && !animationManager.IsCurrentState(AnimationManager.AnimationType.VoiceEmote) && !animationManager.IsCurrentState(AnimationManager.AnimationType.EmoteWait) && !animationManager.IsCurrentState(AnimationManager.AnimationType._on_chair_Loop) && !animationManager.IsCurrentState(AnimationManager.AnimationType._move_walk_front) && !animationManager.IsCurrentState(AnimationManager.AnimationType._move_walk_back))
			{
				return;
			}
			// Pressing a looping emote again while it plays stops it: the avatar returns to idle
			// and -1 is sent to the network as the current emote.
			if (lastPlayMotionByEmoteID == result.ID && animationManager.isPlayEmoteAnimation && animationManager.IsCurrentState(AnimationManager.AnimationType.LoopEmote))
			{
				animationManager.AvatarAnimator.ResetTrigger("LoopEmote");
				animationManager.PlayIdelAnimation();
				SingletonMonoBehaviour<Network.RealTime.NetworkPlayerManager>.Instance.SetEmoteMotion(-1);
				return;
			}
			animationManager.AvatarAnimator.SetFloat("EmoteSpeed", 1f);
			// Applause requests go through the queue and never reach the code below.
			if (AddApplauseEmotePlayRequest(emoteID, 0f, result))
			{
				return;
			}
			// Repeating the same emote while it still plays is ignored, unless the animator is in
			// EmoteWait between two emotes.
			if (lastPlayMotionByEmoteID == result.ID && animationManager.isPlayEmoteAnimation && !animationManager.IsCurrentState(AnimationManager.AnimationType.EmoteWait))
			{
				return;
			}
			if (SingletonMonoBehaviour<Device.MoveManager>.Instance.IsSpeak)
			{
				particleManager.ResetEffect();
			}
			// The effect lifetime comes from the emote record's EffectEndTime.
			IEnumerator enumerator = EmoteCoroutine(result, result.EffectEndTime);
			StartCoroutine(enumerator);
		}

		private IEnumerator EmoteCoroutine(EmoteData data, float effectDeadTime)
		{
			// If an emote is already playing and the animator is not mid-transition, the EmoteWait
			// trigger lets it blend out. After 0.18 seconds the trigger is cleared if the clip has
			// ended or the avatar is back in idle, so it cannot fire later.
			if (animationManager.IsCurrentState(AnimationManager.AnimationType.Emote) || animationManager.IsCurrentState(AnimationManager.AnimationType.LoopEmote))
			{
				if (!animationManager.AvatarAnimator.IsInTransition(0))
				{
					animationManager.AvatarAnimator.SetTrigger("EmoteWait");
					yield return new WaitForSeconds(0.18f);
					AnimatorStateInfo currentAnimatorStateInfo = animationManager.AvatarAnimator.GetCurrentAnimatorStateInfo(0);
					if (currentAnimatorStateInfo.normalizedTime >= 1f || currentAnimatorStateInfo.IsName("_idle_breath"))
					{
						animationManager.AvatarAnimator.ResetTrigger("EmoteWait");
					}
				}
			}
			else
			{
				// Otherwise any leftover EmoteWait trigger is cleared so it cannot interrupt the
				// new emote.
				animationManager.AvatarAnimator.ResetTrigger("EmoteWait");
			}
			// The face is reset three seconds later. Setting IsEmote marks the avatar as busy for
			// PlayVoiceEmote's check.
			ResetFace(3f);
			SingletonMonoBehaviour<Device.MoveManager>.Instance.IsEmote = true;
			PlayEmoteMotion(data);
			if (!animationManager.isOrihime)
			{
				PlayEmoteEffect(data, effectDeadTime);
			}
		}

		public void PlayPose(int emoteID, float effectDeadTime = 2f)
		{
			if (emoteID < 0)
			{
				return;
			}
			EmoteData result = null;
			EmoteMasterData.Get(emoteID, out result);
			if (result == null)
			{
				return;
			}
			if (!SingletonMonoBehaviour<Device.MoveManager>.Instance.AvaterActive)
			{
				return;
			}
			// Poses need a standing avatar, and unlike PlayEmote, the walking and sitting states
			// are not in the allowed list.
			if (!SingletonMonoBehaviour<Device.MoveManager>.Instance.IsStanding)
			{
				return;
			}
			if (!animationManager.IsCurrentState(AnimationManager.AnimationType._idle_breath) && !animationManager.IsCurrentState(AnimationManager.AnimationType.Emote) && !animationManager.IsCurrentState(AnimationManager.AnimationType.LoopEmote) && !animationManager.IsCurrentState(AnimationManager.AnimationType.EmoteWait) && !animationManager.IsCurrentState(AnimationManager.AnimationType.VoiceEmote))
			{
				return;
			}
			// Choosing the current pose again ends posing by clearing IsPose, without starting
			// anything.
			if (lastPlayMotionByEmoteID == result.ID && animationManager.isPlayEmoteAnimation)
			{
				SingletonMonoBehaviour<Device.MoveManager>.Instance.IsPose = false;
				return;
			}
			if (SingletonMonoBehaviour<Device.MoveManager>.Instance.IsSpeak)
			{
				particleManager.ResetEffect();
			}
			IEnumerator enumerator = PoseCoroutine(result, effectDeadTime);
			StartCoroutine(enumerator);
		}

		private IEnumerator PoseCoroutine(EmoteData data, float effectDeadTime)
		{
			// Switching from one pose to another first plays the EmoteWait transition for 0.18
			// seconds.
			if (SingletonMonoBehaviour<Device.MoveManager>.Instance.IsPose)
			{
				animationManager.AvatarAnimator.SetTrigger("EmoteWait");
				yield return new WaitForSeconds(0.18f);
			}
			ResetFace(3f);
			SingletonMonoBehaviour<Device.MoveManager>.Instance.IsPose = true;
			SingletonMonoBehaviour<Device.MoveManager>.Instance.IsEmote = true;
			PlayEmoteMotion(data);
			PlayEmoteEffect(data, effectDeadTime);
		}

		public void PlayVoiceEmote(int emoteID, float effectDeadTime = 2f)
		{
			if (emoteID < 0)
			{
				return;
			}
			EmoteData result = null;
			EmoteMasterData.Get(emoteID, out result);
			if (result == null)
			{
				return;
			}
			if (!SingletonMonoBehaviour<Device.MoveManager>.Instance.AvaterActive)
			{
				return;
			}
			// A voice emote cannot interrupt a running emote, except when isPlayRaisedHands is
			// set. That flag is consumed here.
			if (SingletonMonoBehaviour<Device.MoveManager>.Instance.IsEmote && !SingletonMonoBehaviour<Avatar.Animation.AnimationEventManager>.Instance.isPlayRaisedHands)
			{
				return;
			}
			if (animationManager.isPlayEmoteAnimation && !SingletonMonoBehaviour<Avatar.Animation.AnimationEventManager>.Instance.isPlayRaisedHands)
			{
				return;
			}
			SingletonMonoBehaviour<Avatar.Animation.AnimationEventManager>.Instance.isPlayRaisedHands = false;
			// A zero delay resets the face at once, before the new effect and motion start.
			ResetFace(0f);
			PlayEmoteEffect(result, effectDeadTime);
			PlayEmoteMotion(result);
		}

		/// <summary>
		/// Plays only the motion, with no avatar-state checks and no effect. Applause still goes
		/// through the queue.
		/// </summary>
		public void PlayEmoteMotion(int emoteID)
		{
			if (emoteID < 0)
			{
				return;
			}
			 EmoteData result = null;
			EmoteMasterData.Get(emoteID, out result);
			if (result != null && !AddApplauseEmotePlayRequest(emoteID, 0f, result))
			{
				IEnumerator enumerator = EmoteCoroutine(result);
				StartCoroutine(enumerator);
			}
		}

		private IEnumerator EmoteCoroutine(EmoteData data)
		{
			if (animationManager.IsCurrentState(AnimationManager.AnimationType.Emote) || animationManager.IsCurrentState(AnimationManager.AnimationType.LoopEmote))
			{
				// Unlike the other EmoteCoroutine, this one uses EmoteWait only when a different
				// emote is currently playing.
				if (lastPlayMotionByEmoteID != data.ID && animationManager.isPlayEmoteAnimation && !animationManager.AvatarAnimator.IsInTransition(0))
				{
					animationManager.AvatarAnimator.SetTrigger("EmoteWait");
					yield return new WaitForSeconds(0.18f);
					AnimatorStateInfo currentAnimatorStateInfo = animationManager.AvatarAnimator.GetCurrentAnimatorStateInfo(0);
					if (currentAnimatorStateInfo.normalizedTime >= 1f || currentAnimatorStateInfo.IsName("_idle_breath"))
					{
						animationManager.AvatarAnimator.ResetTrigger("EmoteWait");
					}
				}
			}
			else
			{
				animationManager.AvatarAnimator.ResetTrigger("EmoteWait");
			}
			// Voice emotes get an immediate face reset; other emotes keep the face for three
			// seconds.
			if (Network.RealTime.MunObjSync.VoiceEmoteCheck(data.ID))
			{
				ResetFace(0f);
			}
			else
			{
				ResetFace(3f);
			}
			PlayEmoteMotion(data);
		}

		
		private void PlayEmoteMotion(EmoteData data)
		{
			// An emote without a motion name plays no clip and leaves lastPlayMotionByEmoteID
			// unchanged.
			if (data.MotionName == string.Empty)
			{
				return;
			}
			bool flag = HasLoadedMotion(data.AssetBundleName);
			// There are three cases. If the clip is not cached and not loading, a load starts. If
			// it is not cached but already loading, isLoadingBundle is cleared so the retry is not
			// turned away by the single-flight check. If it is cached, it plays at once.
			if (!flag && !loadingEmoteMotionID.Contains(data.ID))
			{
				StartCoroutine(LoadToPlayEmoteMotion(data));
			}
			else if (!flag && loadingEmoteMotionID.Contains(data.ID))
			{
				isLoadingBundle = false;
				StartCoroutine(LoadToPlayEmoteMotion(data));
			}
			else
			{
				PlayEmoteMotion(emoteAnimationClips[data.AssetBundleName], data.ID);
			}
			lastPlayMotionByEmoteID = data.ID;
		}

		
		private void PlayEmoteMotion(AnimationClip motionClip, int motionID)
		{
			// The applause clip is recognised by its name, and AnimationEventManager is told that
			// applause is playing on this avatar.
			if (motionClip.name == "EMOTE_06_anim")
			{
				SingletonMonoBehaviour<Avatar.Animation.AnimationEventManager>.Instance.OnPlayApplauseEmote(characterUuid, base.gameObject);
			}
			base.gameObject.GetComponent<AnimationManager>().AvatarAnimator.SetFloat("EmoteSpeed", 1f);
			// A remote player already in the raised-hands log has its avatar registered in
			// raisedHandOtherObj, only once.
			if (isOtherPlayer && SingletonMonoBehaviour<Avatar.Animation.AnimationEventManager>.Instance.raisedHandsLog.ContainsKey(characterUuid) && !animationManager.raisedHandOtherObj.ContainsKey(characterUuid))
			{
				animationManager.raisedHandOtherObj.Add(characterUuid, base.gameObject);
			}
			animationManager.PlayEmoteMotion(motionClip, motionID);
			// Only the local avatar broadcasts its emote ID through NetworkPlayerManager.
			if (!isOtherPlayer)
			{
				SingletonMonoBehaviour<Network.RealTime.NetworkPlayerManager>.Instance.SetEmoteMotion(motionID);
			}
		}

		private bool HasLoadedMotion(string BundleName)
		{
			return emoteAnimationClips.ContainsKey(BundleName);
		}

		public IEnumerator LoadAsyncEmoteAsset(EmoteData emoteData)
		{
			if (emoteData == null)
			{
				yield break;
			}
			if (emoteData.MotionName == string.Empty)
			{
				yield break;
			}
			if (emoteAnimationClips == null)
			{
				emoteAnimationClips = new Dictionary<string, AnimationClip>();
			}
			if (isLoadingBundle)
			{
				yield break;
			}
			isLoadingBundle = true;
			// The path is lowercased; for example, bundle name Emote_01 gives emote/emote_01.
			string bundlePath = (EmoteBundlePath + emoteData.AssetBundleName).ToLower();
			// The callback sorts the loaded objects. A key containing MotionName supplies the
			// clip, cached under the bundle name with the first match kept. A key containing
			// EffectName supplies the effect, stored under the emote ID. isLoadingBundle is
			// cleared only here, so waiters keep waiting until the loader calls back.
			SingletonMonoBehaviour<Core.Asset_Bundle.AssetBundleManager>.Instance.StartLoadAssetBundlePackage(bundlePath, delegate (Dictionary<string, object> objDic)
			{
				foreach (KeyValuePair<string, object> item in objDic)
				{
					if (item.Key.Contains(emoteData.MotionName))
					{
						if (!emoteAnimationClips.ContainsKey(emoteData.AssetBundleName))
						{
							emoteAnimationClips[emoteData.AssetBundleName] = (AnimationClip)item.Value;
						}
					}
					else if (item.Key.Contains(emoteData.EffectName))
					{
						emoteEffects[emoteData.ID] = item.Value;
					}
				}
				isLoadingBundle = false;
			}, true, false);
		}

		private IEnumerator LoadToPlayEmoteMotion(EmoteData data)
		{
			// The ID is marked before the load starts and removed only when the clip turns up. A
			// load that yields no clip leaves it marked, so the next request takes the retry path
			// in PlayEmoteMotion.
			loadingEmoteMotionID.Add(data.ID);
			StartCoroutine(LoadAsyncEmoteAsset(data));
			// LoadAsyncEmoteAsset sets the flag without yielding first, so the flag is already
			// true here unless the loader called back synchronously.
			while (isLoadingBundle)
			{
				yield return null;
			}
			if (emoteAnimationClips.ContainsKey(data.AssetBundleName))
			{
				AnimationClip motionClip = emoteAnimationClips[data.AssetBundleName];
				PlayEmoteMotion(motionClip, data.ID);
				loadingEmoteMotionID.Remove(data.ID);
			}
		}

		private void PlayEmoteEffect(EmoteData data, float effectDeadTime)
		{
			// Only emotes that name an effect play one; the particle manager is given just the
			// emote ID and the lifetime.
			if (!string.IsNullOrEmpty(data.EffectName))
			{
				particleManager.PlayParticle(data.ID, effectDeadTime);
			}
		}

		private bool AddApplauseEmotePlayRequest(int emoteID, float effectDeadTime, EmoteData data)
		{
			// Applause is the one emote recognised by its motion name rather than its ID.
			if (data.MotionName != "EMOTE_06_anim")
			{
				return false;
			}
			// With three requests already queued, further presses are swallowed but still reported
			// as handled.
			if (emotePlayRequest.Count > 2)
			{
				return true;
			}
			emotePlayRequest.Add(new EmotePlayRequest(emoteID, effectDeadTime));
			Debug.Log($"EmoteManager.PlayEmote - Applause Emote Request count {emotePlayRequest.Count}");
			// The first request plays at once; later ones wait for CheckApplauseEmotePlayRequest.
			if (emotePlayRequest.Count == 1)
			{
				if (SingletonMonoBehaviour<Device.MoveManager>.Instance.IsSpeak)
				{
					particleManager.ResetEffect();
				}
				StartCoroutine(EmoteCoroutine(data, effectDeadTime));
				Debug.Log("EmoteManager.PlayEmote - Play Applause First");
			}
			return true;
		}

		public void ClearApplauseEmotePlayRequest()
		{
			Debug.Log("エモートリセット：" + emotePlayRequest.Count);
			emotePlayRequest.Clear();
			animationManager.isApplauseEmoteLoopCancelRequest = false;
		}

		public void CheckApplauseEmotePlayRequest()
		{
			// Entry 0 stands for the play already under way. For example, with two queued, a check
			// plays entry 0 again and removes it, leaving one; the next check finds one and clears
			// the queue. So each extra press yields one more applause.
			if (emotePlayRequest.Count <= 1)
			{
				emotePlayRequest.Clear();
				return;
			}
			EmoteData result;
			EmoteMasterData.Get(emotePlayRequest[0].EmoteId, out result);
			if (result != null)
			{
				StartCoroutine(EmoteCoroutine(result, emotePlayRequest[0].EffectDeadTime));
				Debug.Log($"EmoteManager.CheckEmotePlayRequest - Play Emote ID : {emotePlayRequest[0].EmoteId}");
				emotePlayRequest.RemoveAt(0);
			}
		}

		public void CorrectEmoteClip(IW_AvatarParameter avatarParam)
		{
			try
			{
				// Reads the avatar's previous override controller. Each original clip whose name
				// is a bundle listed for this project's emotes has its override cached under that
				// name, so HasLoadedMotion finds it and no bundle is loaded. Any exception is
				// logged, not thrown.
				if (avatarParam == null || avatarParam.OldAnimator == null)
				{
					return;
				}
				AnimatorOverrideController oldAnimator = avatarParam.OldAnimator;
				List<KeyValuePair<AnimationClip, AnimationClip>> list = new List<KeyValuePair<AnimationClip, AnimationClip>>();
				oldAnimator.GetOverrides(list);
				foreach (KeyValuePair<AnimationClip, AnimationClip> item in list)
				{
					if (EmoteMasterData.IsContainBundleName(item.Key.name) && item.Value != null)
					{
						emoteAnimationClips[item.Key.name] = item.Value;
					}
				}
			}
			catch (System.Exception ex)
			{
				Debug.LogError("エラー EmoteManager.CorrectEmoteClip " + ex);
			}
		}
	}
}
