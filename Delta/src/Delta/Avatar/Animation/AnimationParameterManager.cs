/*
 * Collects the Animator's parameters once and finds them by name, name hash or enum. Writes are
 * queued instead of applied at once: each Set call buffers the latest value for its parameter and
 * marks the manager dirty. Each Update sorts the queued parameters into controller order, applies
 * only those whose values changed, and fires triggers every time. If any value changed and the
 * object is not under an OtherPlayer, every last known value goes to NetworkPlayerManager. Init
 * must run before the lookups and most setters do anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Delta.Core.Utility;
using Delta.Network.RealTime;

namespace Delta.Avatar.Animation
{
	public class AnimationParameterManager : MonoBehaviour
    {
		public Animator AvatarAnimator { get; set; }

		private Dictionary<string, AnimationParameter> animationParams = new Dictionary<string, AnimationParameter>();
		/// <summary>
		/// Maps the name hash back to the name, so index-based calls can reach the name-keyed
		/// parameter map.
		/// </summary>
		private Dictionary<int, string> indexToParamName = new Dictionary<int, string>();
		/// <summary>
		/// Holds each parameter's position in the controller's list, used to sort a frame's
		/// updates.
		/// </summary>
		private Dictionary<int, int> indexSortNumbers = new Dictionary<int, int>();

		private bool initialized = false;

		/// <summary>
		/// True when a parent has an OtherPlayer component; it suppresses network sends.
		/// </summary>
		private bool isOtherPlayer = false;

		// 通信対象のパラメータのみを扱うDictionary
		private Dictionary<AnimationParameter, object> updateParamValueBuffer = new Dictionary<AnimationParameter, object>();

		// 更新対象のパラメータのHash
		private HashSet<AnimationParameter> updateParams = new HashSet<AnimationParameter>();

		// パラメータごとの値を保持し、初回反映時に他プレイヤーにパラメータ情報を送信する
		private Dictionary<AnimationParameter, object> paramValues = new Dictionary<AnimationParameter, object>();

		// 更新が必要なパラメータがあるかどうかのフラグ.パラメータごとの値に差分があるかを判定するフラグ
		private bool isDirty = false;

		// 初期値パラメータの保持
		private Dictionary<AnimationParameter, object> defaultParamValues = new Dictionary<AnimationParameter, object>();

		// EnumでSetする場合のパラメータ情報の保持
		private Dictionary<Enum, AnimationParameter> enumToParam = new Dictionary<Enum, AnimationParameter>();

		// 値同期の分解能指定
		private float floatValueThreshold = 0.00001f;

		/// <summary>
		/// Safe to call again. Parameters are collected before defaults because the default pass
		/// walks the collected map. Without an Animator the maps stay empty but initialization
		/// still completes, so every later lookup returns null.
		/// </summary>
		public void Init()
		{
			if (initialized)
				return;

			AvatarAnimator = GetComponentInChildren<Animator>();
			isOtherPlayer = GetComponentInParent<OtherPlayer>() != null;

			CollectAnimationParams();

			CollectDefaultParamValues();

			initialized = true;
		}

		/// <summary>
		/// アバターにセットされているパラメータ一覧のDictionaryを構成する
		/// </summary>
		private void CollectAnimationParams()
		{
			if (AvatarAnimator == null)
				return;

			var ctrl_params = AvatarAnimator.parameters;
			// 初期設定の並び順と一致させるためにInt32が良い
			int order = 0;
			foreach (var p in ctrl_params)
			{
				// The name hash is the key the Animator's Get and Set overloads accept.
				var index = Animator.StringToHash(p.name);
				var type = AnimationParameter.ConvertType(p.type);
				animationParams.Add(p.name, new AnimationParameter(index, type, true));
				indexToParamName.Add(index, p.name);
				// For example, the third controller parameter gets 2, so it is applied after the
				// first two in the same frame.
				indexSortNumbers.Add(index, order);

				order++;
			}
		}

		/// <summary>
		/// パラメータの初期値を取得して格納する
		/// </summary>
		private void CollectDefaultParamValues()
		{
			if (AvatarAnimator == null)
				return;

			// Triggers never enter paramValues, so a reset never fires them and they are never in
			// the network payload.
			foreach (var param in animationParams.Values)
			{
				// Triggerにはデフォルト値がないので、格納しない
				if (param.ParamType == AnimationParameter.Type.Trigger)
					continue;

				object val = null;

				switch (param.ParamType)
				{
					case AnimationParameter.Type.Float: val = AvatarAnimator.GetFloat(param.Index); break;
					case AnimationParameter.Type.Int: val = AvatarAnimator.GetInteger(param.Index); break;
					case AnimationParameter.Type.Bool: val = AvatarAnimator.GetBool(param.Index); break;
				}

				// Seeding paramValues with the current values lets the first change be compared
				// against real values. It also makes the first send include every non-trigger
				// parameter.
				defaultParamValues.Add(param, val);
				paramValues.Add(param, val);
			}
		}

		void Update()
		{
			// Applies at most one batch of queued changes per frame.
			UpdateParameterFromBuffer();
		}

		/// <summary>
		/// パラメータ一覧を初回参照時の情報に戻す
		/// </summary>
		public void ResetParameterValues()
		{
			if (!initialized)
				return;

			// Defaults go through the queue, so they reach the Animator on the next Update and are
			// sent only if they differ from the current values.
			foreach (var def_param in defaultParamValues)
			{
				SetAnimationParameter(def_param.Key, def_param.Value);
			}
		}

		/// <summary>
		/// インデックスからアニメーションパラメータ情報の構造体を返す
		/// アニメーションパラメータにないインデックスが指定された場合はnullを返す
		/// </summary>
		/// <param name="index">アニメーションパラメータのインデックス</param>
		/// <returns>アニメーションパラメータ情報</returns>
		public AnimationParameter GetParameterObject(int index)
		{
			if (!initialized)
				return null;

			if (!indexToParamName.ContainsKey(index))
				return null;

			var param_name = indexToParamName[index];

			return GetParameterObject(param_name);
		}

		/// <summary>
		/// アニメーションパラメータの名称からアニメーションパラメータ情報の構造体を返す
		/// 一致しない名称の場合はnullを返す
		/// </summary>
		/// <param name="paramName">アニメーションパラメータの名称</param>
		/// <returns>アニメーションパラメータ情報</returns>
		public AnimationParameter GetParameterObject(string paramName)
		{
			if (!initialized)
				return null;

			if (!animationParams.ContainsKey(paramName))
				return null;

			return animationParams[paramName];
		}

		public AnimationParameter GetParameterObject(Enum param)
		{
			if (!initialized)
				return null;
			// The enum's member name must equal the parameter name. Misses are cached as null, so
			// an enum with no matching parameter keeps resolving to null until it is removed.
			if(!enumToParam.ContainsKey(param))
			{
				enumToParam.Add(param, GetParameterObject(param.ToString()));
			}

			return enumToParam[param];
		}

		/// <summary>
		/// 指定したアニメーションパラメータの値を返す
		/// 一致しない場合はnullを返す
		/// </summary>
		/// <param name="param">オブジェクト指向で表現したアニメーションパラメータ</param>
		/// <returns>アニメーションパラメータで保持している値</returns>
		public object GetParameterValue(AnimationParameter param)
		{
			// Returns the last value applied to the Animator, not one still waiting in the buffer.
			if (!paramValues.ContainsKey(param))
				return null;

			return paramValues[param];
		}

		public object GetParameterValue(Enum param)
		{
			return GetParameterValue(GetParameterObject(param));
		}

		// アニメーションパラメータをセット
		/// <summary>
		/// アニメーションパラメータのオブジェクトを渡してアバターにアニメーションパラメータをセットする
		/// </summary>
		/// <param name="param">オブジェクト指向で表現したアニメーションパラメータ</param>
		/// <param name="value">アニメーションパラメータにセットする値はFloat, Int, Boolのみ。Triggerの場合はnull入力可</param>
		public void SetAnimationParameter(AnimationParameter param, object value = null)
		{
			// A value must be boxed as exactly the parameter's type (float, int or bool), because
			// the apply step unboxes it with a direct cast. If several sets happen in one frame,
			// the last value wins, and a trigger set twice fires once.
			if (AvatarAnimator == null || param == null)
				return;
			// Trigger以外はnull例外
			if (param.ParamType != AnimationParameter.Type.Trigger && value == null)
				return;

			isDirty = true;

			updateParams.Add(param);
			if (!updateParamValueBuffer.ContainsKey(param))
				updateParamValueBuffer.Add(param, value);
			else
				updateParamValueBuffer[param] = value;
		}

		/// <summary>
		/// インデックスを指定してアニメーションパラメータを設定する
		/// </summary>
		/// <param name="paramIndex">アニメーションパラメータのインデックス</param>
		/// <param name="value">アニメーションパラメータにセットする値はFloat, Int, Boolのみ。Triggerの場合はnull入力可</param>
		public void SetAnimationParameter(int paramIndex, object value = null)
		{
			if (!initialized)
				return;

			if (!indexToParamName.ContainsKey(paramIndex))
				return;

			var param_name = indexToParamName[paramIndex];

			// Every hash in the index map has a matching name entry, so this lookup cannot miss.
			SetAnimationParameter(animationParams[param_name], value);
		}

		/// <summary>
		/// 名称を指定してアニメーションパラメータを設定する
		/// </summary>
		/// <param name="paramName">アニメーションパラメータの名称</param>
		/// <param name="value">アニメーションパラメータにセットする値はFloat, Int, Boolのみ。Triggerの場合はnull入力可</param>
		public void SetAnimationParameter(string paramName, object value = null)
		{
			if (!initialized)
				return;

			if (!animationParams.ContainsKey(paramName))
				return;

			SetAnimationParameter(animationParams[paramName], value);
		}

		public void SetAnimationParameter(Enum param, object value = null)
		{
			if (!initialized)
				return;
			// Resolves and caches the enum the same way as GetParameterObject. A cached null is
			// dropped by the null check in the object overload.
			if(!enumToParam.ContainsKey(param))
			{
				enumToParam.Add(param, GetParameterObject(param.ToString()));
			}

			SetAnimationParameter(enumToParam[param], value);
		}

		/// <summary>
		/// 他プレイヤーのState同期上限到達時に優先度の低いオブジェクトのパラメータを削除するメソッド
		/// </summary>
		public void RemoveAnimationParameter(Enum param, object value = null)
		{
			// Only affects enums already resolved by a get or set. It drops the pending change but
			// not the last applied value, which is still sent with later batches. Forgetting the
			// enum mapping makes the next enum call look the name up again.
			if (enumToParam.ContainsKey(param))
			{
				var aParam = enumToParam[param];
				if (aParam != null)
				{
					if (updateParams.Contains(aParam))
					{
						updateParams.Remove(aParam);
					}
					if(updateParamValueBuffer.ContainsKey(aParam))
					{
						updateParamValueBuffer.Remove(aParam);
					}
					isDirty = true;
				}

				enumToParam.Remove(param);
			}
		}

		private void UpdateParameterFromBuffer()
		{
			if (!isDirty)
				return;

			var updateParamSort = updateParams.ToList();
			// Controller order makes the apply order deterministic. For example, parameters at
			// positions 4 and 1 are applied 1 first, then 4.
			updateParamSort.Sort((l, r) => indexSortNumbers[l.Index] - indexSortNumbers[r.Index]);

			bool sendParam = false;
			foreach (var param in updateParamSort)
			{
				// Every queued parameter has a buffered value, because both are added and removed
				// together.
				var buf_value = updateParamValueBuffer[param];
				// Null for triggers and for a parameter with no recorded value, which takes the
				// add branch below.
				var cur_value = paramValues.ContainsKey(param) ? paramValues[param] : null;
				switch (param.ParamType)
				{
					case AnimationParameter.Type.Float:
						if (cur_value != null)
						{
							// For example, a current value of 0.5 and a buffered value of 0.500005
							// differ by 0.000005, which is under the threshold. Nothing is set,
							// and that parameter does not cause a send.
							if (Mathf.Abs((float)cur_value - (float)buf_value) < floatValueThreshold)
								continue;
							paramValues[param] = buf_value;
						}
						else
						{
							paramValues.Add(param, buf_value);
						}
						sendParam = true;
						AvatarAnimator.SetFloat(param.Index, (float)buf_value);
						break;
					case AnimationParameter.Type.Int:
						if (cur_value != null)
						{
							// Equals on the boxed values compares by value, so an unchanged int or
							// bool is skipped.
							if (cur_value.Equals(buf_value))
								continue;
							paramValues[param] = buf_value;
						}
						else
						{
							paramValues.Add(param, buf_value);
						}
						sendParam = true;
						AvatarAnimator.SetInteger(param.Index, (int)buf_value);
						break;
					case AnimationParameter.Type.Bool:
						if (cur_value != null)
						{
							if (cur_value.Equals(buf_value))
								continue;
							paramValues[param] = buf_value;
						}
						else
						{
							paramValues.Add(param, buf_value);
						}
						sendParam = true;
						AvatarAnimator.SetBool(param.Index, (bool)buf_value);
						break;
					// Triggers fire on every queued frame and do not set sendParam, so a frame
					// that only fires triggers sends nothing.
					case AnimationParameter.Type.Trigger:
						AvatarAnimator.SetTrigger(param.Index);
						break;
				}
			}

			if (!isOtherPlayer)
			{
				if (sendParam)
				{
					// Sends the whole value map, not only the entries that changed. Keys and
					// Values of an unmodified dictionary come out in matching order.
					SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SetMoitonParams(paramValues.Keys.ToArray(), paramValues.Values.ToArray());
				}
			}

			// Only the queue is cleared. Old buffered values are read again only after their
			// parameter is queued again.
			updateParams.Clear();
			isDirty = false;
		}
	}
}
