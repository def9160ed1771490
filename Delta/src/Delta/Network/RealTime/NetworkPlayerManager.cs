/*
 * Bridges the real-time entity network client and the scene. It subscribes to IWClient's entity,
 * chat and disconnect events and to MunObjSync's outgoing send events, then routes each incoming
 * message by server entity ID to an avatar sync object, a gimmick synchronizer or a distant-avatar
 * symbol. Two dictionaries keyed by entity ID are shared by the handlers: entityType records what
 * each entity turned out to be when queried, and syncObjects holds the instantiated avatar sync
 * objects, the player's own included. An unknown entity triggers a query, and the query result
 * creates or initialises the matching object, after which updates for that ID are dispatched by
 * type. The RpcSend wrappers and SetMyAvatarInfo need the own sync object built by CreateVcObj;
 * until then they return without sending.
 */
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.VtClient;
using IwSdk.Component;
using IwSdk.Component.Gimmick;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VRoidSDK;

namespace Delta.Network.RealTime
{
	/// <summary>
	/// Fields declared at the end of the class (noSyncObjectAvatars, its check timer and
	/// updateGroundObjectIndex) are used by EntityPosition, Update and the ground-update round
	/// robin below.
	/// </summary>
	public class NetworkPlayerManager : SingletonMonoBehaviour<NetworkPlayerManager>
    {
		/// <summary>
		/// Type code per server entity ID, written only on the first query result for that ID and
		/// removed in EntityRemove; EntityUpdate routes data by it, and a missing entry marks an
		/// entity as not yet queried.
		/// </summary>
		private Dictionary<ulong, int> entityType = new Dictionary<ulong, int>();

        /// <summary>
        /// Avatar sync objects by server entity ID, filled only by CreateAvatarObject; the player's
        /// own object is in here too, so Count and the round-robin index include it.
        /// </summary>
        private Dictionary<ulong, MunObjSync> syncObjects = new Dictionary<ulong, MunObjSync>();

        /// <summary>
        /// The player's own sync object; null until CreateVcObj runs, and the public senders return
        /// without effect while it is null or destroyed.
        /// </summary>
        private MunObjSync netObj = null;
        /// <summary>
        /// 自己のアバターオブジェクト
        /// </summary>
        public MunObjSync SelfAvatar { get { return this.netObj; } }

		private List<IW_GimmickSynchronize> currentGimmickList = new List<IW_GimmickSynchronize>();

		/// <summary>
		/// Last avatar info set through SetMyAvatarInfo; it is kept even when no own sync object
		/// exists yet, so CreateVcObj can send it later, and it is cleared to null when a default
		/// avatar is chosen.
		/// </summary>
		private AvatarInfo avatarInfo_ = null;
		public AvatarInfo avatarInfo
		{
			get { return avatarInfo_; }
			private set { avatarInfo_ = value; }
		}

		/// <summary>
		/// Handlers are attached to static events, so they outlive this component unless OnDestroy
		/// detaches exactly the same set; any handler added here needs a matching removal there.
		/// </summary>
		void Start()
		{
			IWClient.OnHolder += this.EntityHolder;
			IWClient.OnEntityUpdate += this.EntityUpdate;
			IWClient.OnEntityPosition += this.EntityPosition;
			IWClient.OnEntityQuery += this.EntityQuery;
			IWClient.OnUnicastResult += this.UnicastResult;
			IWClient.OnEntityCreate += this.EntityCreateResult;
			IWClient.OnEntityRemove += this.EntityRemove;
			IWClient.OnDisConnect += this.EntityClear;
			IWClient.OnChat += this.OnTextChat;
			IWClient.OnSysMsg += this.SystemMessage;
			MunObjSync.OnNearcast += this.ClientNearcast;
			MunObjSync.OnUserUnicast += this.ClientUserUnicase;
		}

		void OnDestroy()
		{
			IWClient.OnHolder -= this.EntityHolder;
			IWClient.OnEntityUpdate -= this.EntityUpdate;
			IWClient.OnEntityPosition -= this.EntityPosition;
			IWClient.OnEntityQuery -= this.EntityQuery;
			IWClient.OnUnicastResult -= this.UnicastResult;
			IWClient.OnEntityCreate -= this.EntityCreateResult;
			IWClient.OnEntityRemove -= this.EntityRemove;
			IWClient.OnDisConnect -= this.EntityClear;
			IWClient.OnChat -= this.OnTextChat;
			IWClient.OnSysMsg -= this.SystemMessage;
			MunObjSync.OnNearcast -= this.ClientNearcast;
			MunObjSync.OnUserUnicast -= this.ClientUserUnicase;
		}

		/// <summary>
		/// eidからオブジェクトを取り出す
		/// </summary>
		/// <param name="server_eid"></param>
		/// <returns></returns>
		public MunObjSync GetSyncObject(ulong server_eid)
		{
			// Returns null rather than throwing when the ID has no avatar sync object, for example
			// for a gimmick or a not yet queried entity.
			MunObjSync result = null;
			if (this.syncObjects.ContainsKey(server_eid)) result = this.syncObjects[server_eid];

			return result;
		}


		/// <summary>
		/// ギミック掴み状態を受信
		/// </summary>
		/// <param name="server_eid"></param>
		/// <param name="holder_eid"></param>
		private void EntityHolder(ulong server_eid, ulong holder_eid)
		{
			// Holder changes go straight to the gimmick bridge; EntityQuery also calls this after
			// initialising a gimmick so its holder state is applied.
			IW_Bridge.Instance.BridgeGimmick.RecieveHolder(server_eid, holder_eid);
		}

		/// <summary>
		/// IWClientからQuery Entityの結果を受情したとき
		/// </summary>
		/// <param name="server_eid"></param>
		/// <param name="uuid"></param>
		/// <param name="holder_eid"></param>
		/// <param name="et"></param>
		/// <param name="data"></param>
		private void EntityQuery(ulong server_eid, ulong uuid, ulong holder_eid, int et, byte[] data)
		{
			Debug.Log("EntityQuery result eid: " + server_eid + " uuid: " + uuid + " holder: " + holder_eid + " type: " + et + " data: " + data.Length);
			// The query tracker is told first, before any branch can return early, so the pending
			// query is settled even for a gimmick that is never matched.
			IWEntityQuery.QueryResult(server_eid, uuid);
			// Only the first type seen for an ID is kept; a repeated query with a different type
			// code does not overwrite it.
			if (!this.entityType.ContainsKey(server_eid)) this.entityType.Add(server_eid, et);

			if (et == 1) // avatar on the network
			{
				// The character UUID is read from the init data so the avatar can be registered
				// for loading under that UUID when it is created.
				string userUuid = GetUserUuid(data);

				MunObjSync s = null;
				// A repeated query for an avatar already present reuses its object, because
				// CreateAvatarObject uses Dictionary.Add, which throws on a duplicate key.
				if (this.syncObjects.ContainsKey(server_eid))
				{
					s = this.syncObjects[server_eid];
				}
				else
				{
					s = CreateAvatarObject(server_eid, MunObjSync.ENTITY_TYPE.OtherPlayerCharacter, userUuid);
				}
				// Init data is applied in both cases, so the profile below can read UserID,
				// CharacterName and avatarCode from it.
				s.RecieveInitData(data);

				// ユーザー情報を仮作成
				if (!SingletonMonoBehaviour<RoomInfoManager>.Instance.IsExistJoinUser(userUuid))
				{
					// A placeholder join entry is built from the sync object only when the room
					// manager does not list this UUID yet; fields the init data does not carry are
					// left empty or false, and the nearcast range is recomputed after adding it.
					var profile = new RoomUserinfo();
					profile.isOwner = false;
					profile.isInternalUser = false;
					profile.characterId = (int)s.UserID;
					profile.name = s.CharacterName;
					profile.gender = "";
					profile.profile = "";
					profile.userIcon = "";
					profile.characterUuid = userUuid;
					profile.avatarBinaryCode = s.avatarCode;
					profile.isBlocked = false;
					profile.isOnline = true;
					profile.isOfficial = false;

					SingletonMonoBehaviour<RoomInfoManager>.Instance.AddJoinUser(profile);
					Delta.Ui.World.RoomManager.UpdateNearCastRange();
				}
				// The display is refreshed whether or not a placeholder was added.
				SingletonMonoBehaviour<Ui.GameMenu.MainScene>.Instance.UpdateUserBaseInfoDisplay(userUuid);
			}
			else if (et == 2) // gimmick on the network
			{
				// A gimmick is first matched by entity ID; failing that, a nonzero uuid matches a
				// scene synchronizer, which then takes this entity ID so later updates find it by
				// ID.
				var s = IW_GimmickSynchronize.GetSynchronizeByEntityID(server_eid);
				if (s == null)
				{
					if (uuid > 0)
					{
						s = IW_GimmickSynchronize.GetSynchronizeByUUID(uuid);
						if (s) s.EntityID = server_eid;
						else
						{
							// 見つからなかった
							return;
						}
					}
					else
					{
						// With no uuid the entity is treated as dynamically created: the bridge
						// builds the object from the data, and the init and holder steps below are
						// skipped.
						VtClient.Gimmick.IW_BridgeGimmick.instance.ReceiveCreateObject(server_eid, holder_eid, data);
						return;
					}
				}
				// Init data and then holder state are applied to the matched synchronizer.
				SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.RecieveSynchronizeInitData(s, data);
				EntityHolder(server_eid, holder_eid);
			}
		}

		/// <summary>
		/// IWClientから更新情報を受信したとき
		/// </summary>
		/// <param name="server_eid"></param>
		/// <param name="offset"></param>
		/// <param name="data"></param>
		private void EntityUpdate(ulong server_eid, ushort offset, byte[] data)
		{
			// Known entities are dispatched by the type recorded at query time; data for an avatar
			// with no object, or for a gimmick with no synchronizer, is dropped.
			if (this.entityType.ContainsKey(server_eid))
			{
				var type = this.entityType[server_eid];
				if (type == 1)
				{
					if (this.syncObjects.ContainsKey(server_eid))
					{
						var s = this.syncObjects[server_eid];
						if (s != null) s.RecieveData(offset, data);
					}
				}
				else if (type == 2)
				{
					var s = IW_GimmickSynchronize.GetSynchronizeByEntityID(server_eid);
					if (s != null) SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.RecieveSynchronize(s, offset, data);
				}

			}
			else
			{
				// For an ID with no recorded type, ID 0 or the player's own entity ID goes to the
				// own sync object.
				if (server_eid == 0 || server_eid == IWClient.Instance.PlayerEntityID)
				{
					netObj.RecieveData(offset, data);
				}
				else
				{
					// Another unknown entity's data is applied to the own object only when its
					// offset is one of the broadcast types; in both branches a query is sent, so
					// later updates can be dispatched by type.
					if (netObj.broadcastTypes.Contains((int)offset))
					{
						if (!this.entityType.ContainsKey(server_eid)) IWEntityQuery.QueryEntity(server_eid);
						netObj.RecieveData(offset, data);
					}
					else IWEntityQuery.QueryEntity(server_eid);
				}
			}
		}

		/// <summary>
		/// System messages are only logged.
		/// </summary>
		private void SystemMessage(ushort type, byte[] data)
		{
			Debug.Log("System Message: " + type + " len: " + data.Length);
		}

		/// <summary>
		/// 位置移動情報
		/// </summary>
		/// <param name="server_eid"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		private void EntityPosition(ulong server_eid, int x, int y, int z)
		{
			// Coordinates arrive as integers scaled by ten, so x = 125 becomes 12.5.
			var pos = new Vector3(x / 10.0f, y / 10.0f, z / 10.0f);
			RaycastHit hit;

            // The mask covers every layer except Delta_Player, so the downward ray lands on the
            // ground or other geometry rather than on a player.
            int layerMask = ~(1 << LayerMask.NameToLayer("Delta_Player"));
            // The point is snapped down to the first hit below it; with no hit the raw position is
            // kept.
            if (Physics.Raycast(pos, Vector3.down, out hit, float.MaxValue, layerMask, QueryTriggerInteraction.Ignore))
            {
				pos = hit.point;
            }
            // Any object in syncObjects, the own one included, is moved directly; IDs 0 and the
            // player's own ID are never given a symbol.
            if (this.syncObjects.ContainsKey(server_eid))
			{
				var s = this.syncObjects[server_eid];
				if (s != null)
				{
					s.transform.position = pos;
				}
			}
			else if (server_eid != 0 && server_eid != IWClient.Instance.PlayerEntityID)
			{
				// An avatar with no sync object is shown only as a distant symbol, created on
				// first sight, and its latest position is recorded so Update can drop the symbol
				// once that position is within nearcast distance. Nothing is recorded when the
				// symbol manager has no instance.
				if (Avatar.DistantSymbolManager.HasInstance == true)
				{
					Avatar.DistantSymbolManager instance = Avatar.DistantSymbolManager.Instance;

					if (!instance.HasSymbol(server_eid))
					{
						instance.CreateSymbol(server_eid, pos, Quaternion.identity, null, Avatar.DistantSymbolManager.VEC3ZERO);
					}

					instance.SetSymbolPosition(server_eid, pos);

					if (noSyncObjectAvatars.ContainsKey(server_eid))
					{
						noSyncObjectAvatars[server_eid] = pos;
					}
					else
					{
						noSyncObjectAvatars.Add(server_eid, pos);
					}
				}
			}
		}

		/// <summary>
		/// Unicast data is handled exactly like an entity update from the sending entity.
		/// </summary>
		private void UnicastResult(ulong from_user_id, ulong from_entity_id, ushort offset, byte[] data)
		{
			Debug.Log("UnicastResult user: " + from_user_id + " entity: " + from_entity_id + " offset: " + offset + " len: " + data.Length);
			EntityUpdate(from_entity_id, offset, data);
		}

		/// <summary>
		/// EntityCreateの結果を受情したとき
		/// </summary>
		/// <param name="server_eid"></param>
		/// <param name="create_time"></param>
		/// <param name="len"></param>

		private void EntityCreateResult(ulong server_eid, double create_time, ushort len)
		{
			Debug.Log("EntityCreateResult server_eid: " + server_eid + " create_time: " + create_time + " len: " + len);
			// Create results are forwarded only when the gimmick bridge exists; otherwise they are
			// just logged.
			if (VtClient.Gimmick.IW_BridgeGimmick.instance != null) { VtClient.Gimmick.IW_BridgeGimmick.instance.CreateEntityResult(server_eid, create_time, len); }
		}
		/// <summary>
		/// Clears any distant symbol for the ID, then tears down either the avatar sync object or
		/// every gimmick with that entity ID. It finally forgets the ID in the query tracker and
		/// entityType, so a later message for it triggers a fresh query.
		/// </summary>
		public void EntityRemove(ulong server_eid)
		{
			Debug.Log("EntityRemove: " + server_eid);

            // 離れて見えるアバターのシンボルがいる場合は消す
            if (Avatar.DistantSymbolManager.HasInstance == true)
            {
                Avatar.DistantSymbolManager instance = Avatar.DistantSymbolManager.Instance;
                instance.DestroySymbol(server_eid);
            }

            if (this.syncObjects.ContainsKey(server_eid))
            {
				var s = this.syncObjects[server_eid];

                // ユーザーが消えたので、WebCam画像共有を止める
                if (s != null) SingletonMonoBehaviour<ImageDistribution.ImageDistributionServiceManager>.Instance.StopShareWebCam(s.CharacterID);

                // The per-user services below are keyed by CharacterID, which is read from the
                // sync object, so they are released before the object is destroyed.
                if (s != null && s.gameObject)
                {
					// The avatar may be wrapped in a "Normerel_ScaleAbsorber" parent. That wrapper
					// is destroyed too so it is not left behind empty.
					if (s.transform.parent != null && s.transform.parent.gameObject.name == "Normerel_ScaleAbsorber") { Destroy(s.transform.parent.gameObject); }

					// The share-content leave handler runs as a coroutine on this manager, and
					// only if that manager exists.
					if (SingletonMonoBehaviour<Ui.GameMenu.ShareContent.ShareContentManager>.HasInstance)
					{
                        StartCoroutine(SingletonMonoBehaviour<Ui.GameMenu.ShareContent.ShareContentManager>.Instance.OnOthereUserLeave(s.CharacterID));
					}
					SingletonMonoBehaviour<Avatar.Default.FacePictureLoader>.Instance.Remove(s.CharacterID);
					SingletonMonoBehaviour<Avatar.OtherAvatarManager>.Instance.RemoveLoadOtherPlayer(s.CharacterID);
                    SingletonMonoBehaviour<ImageDistribution.ImageDistributionServiceManager>.Instance.RemoveWebCamRelatedForChat(s.CharacterID, false);
					Destroy(s.gameObject);
                }
					// The entry is removed even when the stored object was already destroyed, so
					// the dictionary keeps no dead reference.
					this.syncObjects.Remove(server_eid);

                if (s != null)
                {
                    SingletonMonoBehaviour<RoomInfoManager>.Instance.DeleteJoinUser(s.CharacterID);
                }
                // The nearcast range is recomputed after the join user is deleted.
                Ui.World.RoomManager.UpdateNearCastRange();
                if (s != null)
                {
                    SingletonMonoBehaviour<Ui.GameMenu.MainScene>.Instance.UpdateUserBaseInfoDisplay(s.CharacterID);
                }
            }
			else
			{
				// An ID without an avatar object is looked up by scanning every
				// IW_GimmickSynchronize in the scene; if several share the ID, all of them are
				// destroyed.
				foreach (IW_GimmickSynchronize gimmick in FindObjectsOfType<IW_GimmickSynchronize>())
				{
					if (gimmick.EntityID == server_eid)
					{
						if (gimmick && gimmick.gameObject)
						{
							// A dynamically created object has its delete delegate called before
							// its GameObject is destroyed.
							if (gimmick.gameObject.TryGetComponent(out IW_DynamicCreateObjectBase create))
							{
								create.CallDeleteDelegate();
							}
							Destroy(gimmick.gameObject);
						}
					}
                }
			}

			IWEntityQuery.EntityRemove(server_eid);
			this.entityType.Remove(server_eid);
		}

		/// <summary>
		/// Mun切断時
		/// </summary>
		private void EntityClear()
		{
			// On disconnect every avatar object is destroyed, the player's own included, so once
			// destruction takes effect netObj tests false and the next CreateVcObj builds a fresh
			// one.
			foreach (var s in this.syncObjects.Values)
			{
				if (s && s.gameObject)
				{
					Destroy(s.gameObject);
				}
			}
			// All ID-keyed tables are emptied together so that no handler finds an entry whose
			// object was just destroyed.
			this.syncObjects.Clear();
			this.entityType.Clear();
			currentGimmickList.Clear();

			IWEntityQuery.Clear();

            // The other-user dictionary is cleared only when the list exists; afterwards the mic
            // is released and the voice service is logged out.
            if (SingletonMonoBehaviour<Avatar.OtherAvatarManager>.Instance.OtherList != null) { SingletonMonoBehaviour<Avatar.OtherAvatarManager>.Instance.OtherList.UserDic.Clear(); }

			this.noSyncObjectAvatars.Clear();

			SingletonMonoBehaviour<Ui.GameMenu.LoudSpeakerVoiceChatManager>.Instance.ReleaseMicFromNetworkDisconnection();

			SingletonMonoBehaviour<Core.Utility.MMVVServiceManager>.Instance.Logout();
		}

		/// <summary>
		/// 近隣通信
		/// </summary>
		/// <param name="sync"></param>
		/// <param name="offset"></param>
		/// <param name="pf"></param>
		/// <param name="data"></param>
		/// <param name="update_pos"></param>
		private void ClientNearcast(MunObjSync sync, ushort offset, float pf, byte[] data, bool update_pos, bool broadcast)
		{
			// update_pos selects the variant that also sends the object's transform; both take the
			// entity ID from the sending sync object.
			if (update_pos) IWClient.Instance.EntityNearcastPosition(sync.EntityID, sync.transform, offset, pf, data, broadcast);
			else IWClient.Instance.EntityNearcast(sync.EntityID, offset, pf, data, broadcast);
		}

		/// <summary>
		/// ユーザー指定通信
		/// </summary>
		/// <param name="userID"></param>
		/// <param name="offset"></param>
		/// <param name="data"></param>
		private void ClientUserUnicase(ulong userID, ushort offset, byte[] data)
		{
			// Forwards a targeted send from a sync object to the network client.
			IWClient.Instance.UserUnicast(userID, offset, data);
		}

		/// <summary>
		/// All per-frame work runs only while the own sync object exists.
		/// </summary>
		void Update()
		{
			if (netObj)
			{
				// The own object follows the local avatar, raised by the move manager's height,
				// and the distance checks below are measured from that point.
				var pos = Device.MoveManager.Instance.AvatarPosTransform.position;
				pos.y += Device.MoveManager.Instance.Height;
				netObj.transform.position = pos;
				netObj.transform.rotation = Device.MoveManager.Instance.AvatarPosTransform.rotation;

				// A registered gimmick inside FarDistance is reported as in range if it already
				// has an entity ID, or is queried if not. One outside the range is reported lost
				// if it has an ID; one outside the range without an ID is left alone.
				IW_GimmickSynchronize.SyncList.ForEach(s =>
				{
					if (s != null)
					{
						if (IWClient.ComputeNearcastDistance(netObj.transform.position, s.transform.position) < IWClient.FarDistance)
						{
							if (s.EntityID > 0) IWEntityQuery.InsideNearcast(s.EntityID);
							else IWEntityQuery.QueryEntity(s);
						}
						else
						{
							if (s.EntityID > 0)
							{
								IWEntityQuery.EntityLost(s.EntityID);
							}
						}
					}
				});

				// The no-sync avatar list is checked once per NoSyncObjectAvatarsCheckTime
				// seconds, not every frame; at 60 fps with the 1.0 s interval, the check runs
				// about every 60 frames.
				this.noSyncObjectAvatarsCheckTimer_ -= Time.deltaTime;
				if (this.noSyncObjectAvatarsCheckTimer_ <= 0.0f)
				{
					this.noSyncObjectAvatarsCheckTimer_ = NoSyncObjectAvatarsCheckTime;
					if (noSyncObjectAvatars.Count > 0)
					{
						// IDs to drop are gathered first and removed after the loop, because
						// removing from a Dictionary while enumerating it throws.
						List<ulong> hitEIDs = new List<ulong>();
                        foreach (var item in noSyncObjectAvatars)
						{
							var userEID = item.Key;
							// An entry is dropped when a sync object now exists for it, or when it
							// has come within FarDistance, in which case its symbol is destroyed
							// too; entries still far away stay and keep their symbols.
							if (!this.syncObjects.ContainsKey(userEID))
							{
								if (IWClient.ComputeNearcastDistance(netObj.transform.position, item.Value) < IWClient.FarDistance)
								{
									if (Avatar.DistantSymbolManager.HasInstance == true)
									{
										Avatar.DistantSymbolManager instance = Avatar.DistantSymbolManager.Instance;
										instance.DestroySymbol(userEID);
									}

									hitEIDs.Add(userEID);
								}
							}
							else
							{
								hitEIDs.Add(userEID);
							}
						}

						foreach (var userEID in hitEIDs)
						{
							noSyncObjectAvatars.Remove(userEID);
						}
					}
				}

                // The ground-update index advances once per frame, so IsGroundUpdateObject picks a
                // different grounded object each frame.
                AddGroundUpdateObjectIndex();
            }
		}

		/// <summary>
		/// 同期オブジェクトを削除する
		/// </summary>
		public void DeleteVcObj()
		{
			// The own object is removed from syncObjects under its current entity ID and
			// destroyed, and the field is cleared so the senders stop sending.
			if (netObj)
			{
				this.syncObjects.Remove(netObj.EntityID);
				Destroy(netObj.gameObject);
				netObj = null;
			}
		}


		/// <summary>
		/// ネットワークにつながった時
		/// 同期オブジェクトを作る
		/// </summary>
		/// <param name="reconnect"></param>
		public void CreateVcObj(bool reconnect = false)
		{
			// With an existing own object, only its old key is dropped and its ID is replaced by
			// the current player entity ID; it is not added back under the new ID here, and none
			// of the initial state below is resent.
			if (netObj)
			{
				var sync = netObj.GetComponent<MunObjSync>();
				this.syncObjects.Remove(sync.EntityID);
				sync.EntityID = IWClient.Instance.PlayerEntityID;
			}
			else
			{
				// A new own object is created and its initial state is sent in this order:
				// character info, mic and camera icons, voice state, heart, then the avatar.
				netObj = CreateAvatarObject(IWClient.Instance.PlayerEntityID, MunObjSync.ENTITY_TYPE.MyPlayerCharacter);
				netObj.RpcSend_CharacterInfo(
					SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid.ToString(),
					SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.myProfileData.accountName ?? "",
					SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.myProfileData.accountComment ?? "",
					SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterId
					);
				netObj.RpcSend_MicIcon(SingletonMonoBehaviour<Core.Utility.MMVVServiceManager>.Instance.GetMicIsMute());
                // The camera icon flag is the inverse of the webcam state, so true means the
                // webcam is off.
                netObj.RpcSend_CamIcon(!SingletonMonoBehaviour<ImageDistribution.ImageDistributionServiceManager>.Instance.IsChatWebCamEnabled());
                SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.SendVoiceChatState(netObj);
				SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.communicator.SendCommunicationHeart(netObj);
				SingletonMonoBehaviour<Avatar.Default.FacePictureLoader>.Instance.Request(SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid);

				// These defaults mean no custom avatar; binaryVersion stays -1 when no avatarInfo
				// was set.
				var binaryCode = "";
				int binaryVersion = -1 ;
				var downloadLicenseID = "";
				int personalityName = 0;
				var characterIconVersion = SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.myProfileData.faceIconVersion;
				if (this.avatarInfo != null)
                {
					binaryCode = this.avatarInfo.binaryCode;
					binaryVersion = this.avatarInfo.binaryVersion;
				}
				if(AppConfig.VRoidEnabled)
                {
					downloadLicenseID = SingletonMonoBehaviour<VRoidLoader>.Instance.downloadLicenseID;
					personalityName = (int)SingletonMonoBehaviour<VRoidLoader>.Instance.personalityName;
				}
				
				// A custom avatar is announced when either a binary code or a download license ID
				// is present. For example, with avatarInfo null and VRoid disabled both are empty,
				// so the default avatar for the character UUID is sent instead.
				if (!(string.IsNullOrEmpty(binaryCode) && string.IsNullOrEmpty(downloadLicenseID)))
				{
					// The license ID and personality are sent only when VRoid is enabled.
					if (AppConfig.VRoidEnabled)
						netObj.RpcSend_CharacterCreate(binaryVersion, binaryCode, downloadLicenseID, personalityName, characterIconVersion);
					else
						netObj.RpcSend_CharacterCreate(binaryVersion, binaryCode, "", 0, characterIconVersion);
				}
				else
				{
					netObj.RpcSend_DefaultAvatarChanged(SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid);
				}

				var col = netObj.gameObject.GetComponent<Collider>();
				if (col != null) col.enabled = false;

				var userInfo = SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance?.UserInfo?.LoginInfo;

				// Room and private logs are cleared only on a first connection, not on a
				// reconnect.
				if(!reconnect)
                {
                    RTLogManager.Instance.Clear(RTLogType.Room);
                    RTLogManager.Instance.Clear(RTLogType.Private);
                }
            }
		}

		/// <summary>
		/// プレイヤーのオブジェクトを生成
		/// </summary>
		/// <param name="entityID"></param>
		/// <param name="entityType"></param>
		/// <returns></returns>
		private MunObjSync CreateAvatarObject(ulong entityID, MunObjSync.ENTITY_TYPE entityType, string characterUuid = null)
		{
			// The prefab is loaded from Resources on each call and placed at the origin; later
			// position updates move it.
			var go = Instantiate(Resources.Load("Mun/munobj vc"), Vector3.zero, Quaternion.identity) as GameObject;
			var s = go.GetComponent<MunObjSync>();
		
			s.EntityID = entityID;
			s.EntityType = entityType;
			// Registration uses Dictionary.Add, which throws for an ID already present, so callers
			// must check syncObjects first, as EntityQuery does.
			this.syncObjects.Add(entityID, s);

			// Other players are parented under the other-avatar list, given an OtherPlayer
			// component if the prefab lacks one, and registered for loading by their character
			// UUID; their name plate is turned on here only while the dummy avatar is active. The
			// own object uses the player name plate setting.
			if (entityType == MunObjSync.ENTITY_TYPE.OtherPlayerCharacter)
			{
				s.transform.parent = SingletonMonoBehaviour<Avatar.OtherAvatarManager>.Instance.OtherList.transform;
				var other = s.GetComponent<Avatar.OtherPlayer>();
				if (!other)
				{
					other = s.gameObject.AddComponent<Avatar.OtherPlayer>();
				}

				Avatar.OtherAvatarManager.Instance.AddLoadOtherPlayer(characterUuid, other);
				if (other.DummyAvatarActive())
				{
					s.SetNamePlateActive(AppConfig.Instance.showOtherNamePlate, true);
				}
			}
			else
			{
				s.SetPlayerNamePlateDataInfo();
				s.SetNamePlateActive(AppConfig.Instance.showPlayerNamePlate, true);
			}


			return s;
		}

  
		/// <summary>
		/// アバター設定
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public int SetMyAvatarInfo(Container.AvatarInfo info)
		{

			// The info is compared with ==; setting the same info again sends nothing and returns
			// 1.
			var is_samevcinfo = this.avatarInfo == info;
			if (!is_samevcinfo)
			{
				this.avatarInfo = info;
			}

			// Returns 0 when the avatar was sent, 1 when the info is unchanged, and 2 when no own
			// object exists; in case 2 the new info is still stored for CreateVcObj to send later.
			int error_type = 0;
			if (netObj)
			{
				if (!is_samevcinfo)
				{
					netObj.ResetSyncObject();//アバターを切り替えたタイミングでシンクオブジェクトをリセットする。

					var characterIconVersion = SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.myProfileData.faceIconVersion;
					if (AppConfig.VRoidEnabled)
						netObj.RpcSend_CharacterCreate(info.binaryVersion, info.binaryCode, SingletonMonoBehaviour<VRoidLoader>.Instance.downloadLicenseID, (int)SingletonMonoBehaviour<VRoidLoader>.Instance.personalityName, characterIconVersion);
					else
						netObj.RpcSend_CharacterCreate(info.binaryVersion, info.binaryCode, "", 0, characterIconVersion);
				}
				else
				{
					error_type = 1;
				}
			}
			else
			{
				error_type = 2;
			}

			switch (error_type)
			{
				case 1:
					Debug.Log("Same avatar already set.");
					break;
				case 2:
					Debug.Log("Not found self-synchronization object.");
					break;
			}
			return error_type;
		}

		/// <summary>
		/// デフォルトアバターが切り替わったのを通知
		/// </summary>
		/// <param name="character_uuid">キャラクターUUID</param>
		public void NotifyMyDefaultAvatarChanged(string character_uuid)
		{
			// Nothing changes, not even avatarInfo, when no own object exists. Otherwise
			// avatarInfo is cleared, so a later CreateVcObj sends the default avatar rather than
			// the previous custom one, and the cached default data for this UUID is removed.
			if (netObj is null) return;
			avatarInfo = null;
			Avatar.Default.DefaultAvatarCache.Instance.RemoveDefaultAvatarDataCache(character_uuid);

			netObj.ResetSyncObject();//アバターを切り替えたタイミングでシンクオブジェクトをリセットする。
			netObj.RpcSend_DefaultAvatarChanged(character_uuid);
		}

		/// <summary>
		/// 自分のMunObjSyncを取得
		/// </summary>
		/// <returns></returns>
		public MunObjSync GetMyMunObjSync()
		{
			if (netObj)
			{
				// Returns the own object only while it exists and is typed as the own player
				// character; otherwise returns null.
				var s = netObj.GetComponent<MunObjSync>();
				if (s && s.EntityType == MunObjSync.ENTITY_TYPE.MyPlayerCharacter)
				{
					return s;
				}
			}
			return null;
		}

		/// <summary>
		/// 座標送信
		/// </summary>
		/// <param name="avatarPos"></param>
		/// <param name="avatarHeight"></param>
		/// <param name="moveType"></param>
		/// <param name="camera"></param>
		public void SetStandardPos(Transform avatarPos, float avatarHeight, MunObjSync.MoveType moveType, Transform camera, bool isBroadcast = false)
		{
			// Position senders do nothing until the own object exists.
			if (!netObj)
			{
				return;
			}
			netObj.RpcSend_TransformSync(avatarPos, avatarHeight, moveType, camera, isBroadcast);
		}
		/// <summary>
		/// 親子付け送信
		/// </summary>
		/// <param name="avatarPos"></param>
		/// <param name="isRideOn"></param>

		public void SendLocalMode(Transform avatarPos, bool isRideOn, uint serialId, bool isBroadcast = false)
        {
			if (!netObj) { return; }
            // When riding, the position and rotation local to the parent are sent; otherwise world
            // values are sent.
            netObj.RpcSend_ParentInfoSync
                (serialId, isRideOn == true ? avatarPos.localPosition : avatarPos.position, isRideOn == true ? avatarPos.localRotation : avatarPos.rotation, isRideOn, isBroadcast);
        }

        /// <summary>
        /// IK情報送信
        /// </summary>
        /// <param name="cameraTrans"></param>
        /// <param name="leftHand"></param>
        /// <param name="rightHand"></param>
        public void SetStandardIK(Transform cameraTrans, Transform leftHand, Transform rightHand, bool ikSync, Transform leftFoot = null, Transform rightFoot = null)
		{
			if (!netObj)
			{
				return;
			}
			netObj.RpcSend_IKSync(cameraTrans, leftHand, rightHand, leftFoot, rightFoot,ikSync);
		}
		/// <summary>
		/// エモーションモーション再生送信
		/// </summary>
		/// <param name="emoteId"></param>
		public void SetEmoteMotion(int emoteId)
		{
			if (netObj)
			{
				netObj.RpcSend_EmoteMotion(emoteId);
			}
		}
		/// <summary>
		/// モーションパラメータ送信
		/// </summary>
		/// <param name="parameters">パラメータ配列</param>
		/// <param name="values">値配列</param>
		public void SetMoitonParams(Avatar.Animation.AnimationParameter[] parameters, object[] values)
		{
			if (netObj)
			{
				netObj.RpcSend_MotionParams(parameters, values);
			}
		}
		/// <summary>
		/// エモーションアクション再生送信
		/// </summary>
		/// <param name="effect_id"></param>
		/// <param name="dead_time"></param>
		/// <param name="effect"></param>
		public void SetStandardEmote(int effect_id, float dead_time, Transform effect, int anim_state_hash = 0)
		{
			if (netObj)
			{
				netObj.RpcSend_EmoteAction(effect_id, dead_time, effect, anim_state_hash);
			}
		}

        /// <summary>
        /// チップエフェクト送信
        /// </summary>
        /// <param name="item_id"></param>
        /// <param name="use_character_id"></param>
        /// <param name="target_character_id"></param>
        /// <param name="use_character_pos"></param>
        /// <param name="target_character_pos"></param>
		public void SetStandardTipEffect(int item_id, string use_character_id, string target_character_id, Vector3 use_character_pos, Vector3 target_character_pos)
		{
			if (netObj)
			{
				netObj.RpcSend_TipEffect(item_id, use_character_id, target_character_id, use_character_pos, target_character_pos);
			}
		}

		/// <summary>
		/// ミュート状態をほかプレイヤーに送る
		/// </summary>
		/// <param name="micmute"></param>
		public void SetStandardMicIcon(bool micmute)
		{
			if (netObj)
			{
				netObj.RpcSend_MicIcon(micmute);
			}
		}
		/// <summary>
		/// VRM送信
		/// </summary>
		/// <param name="headRot"></param>
		/// <param name="rootPos"></param>
		/// <param name="rootRot"></param>
		public void VRMFaceRigHead(Quaternion headRot, Vector3 rootPos, Quaternion rootRot)
		{
		}

		/// <summary>
		/// Face送信
		/// </summary>
		/// <param name="sync"></param>
		public void IsARSync(bool sync)
		{
			if (netObj)
			{
				netObj.RpcSend_VRMIsSync(sync);
			}
		}
		public void SetVRMFace(Vector3 rightEye, Vector3 leftEye, float mouth_a, float mouth_i, float mouth_u, float mouth_e, float mouth_o)
		{
		}
		/// <summary>
		/// ブリンク
		/// </summary>
		/// <param name="enable"></param>
		public void SetVRMBlinkerEnable(bool enable)
		{
		}
		public void SetVRMFace_Mouth(float mouth_a, float mouth_i, float mouth_u, float mouth_e, float mouth_o)
		{
		}
		/// <summary>
		/// ジャンプ情報を送信
		/// </summary>
		/// <param name="_jumpStartPos">ジャンプ開始座標</param>
		public void SetJumpInfo(Vector3 _jumpStartPos)
        {
			if (netObj)
			{
				netObj.RpcSend_JumpInfo(_jumpStartPos);
			}
		}

		/// <summary>
		/// 移動速度変化率を送信
		/// </summary>
		/// <param name="rate">変化率(1で普通。0.5で上1/2。2で2倍)　このあたりの性質を移動ギミックならのと揃えるために、加算ではなく乗算の値とする</param>
		public void SetMoveSpeedRate(float rate)
        {
			if(netObj)
            {
				netObj.RpcSend_MoveSpeedRate(rate);
            }
        }

		/// <summary>
		/// イス（いす？）の上に座っているかどうかのフラグを送信
		/// </summary>
		/// <param name="onChair"></param>
		public void SetOnChairFlag(bool onChair)
        {
			if(netObj)
            {
				netObj.RpcSend_OnChair(onChair);
            }
        }

		/// <summary>
		/// ログインオブジェクトの情報を取ってきてuuidを返す
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		private string GetUserUuid(byte[] data)
		{
			// The data is skipped by this fixed offset, and the same value is passed on as the
			// nearcast type that UuidAnalysis matches.
			var ofs = (ushort)298;
			return UuidAnalysis(ofs, data.Skip((int)ofs).ToArray());
		}

		private string UuidAnalysis(ushort offset, byte[] data)
		{
			// Only the CHARACTER_INFO type yields a UUID; any other offset returns an empty
			// string.
			var noType = (MunObjSync.NearcastType)offset;

			switch (noType)
			{
				case MunObjSync.NearcastType.CHARACTER_INFO:
					return GetCharacterUuid(data, 0);
			}
			return "";
		}

		// キャラクターIDを読み取る
		private string GetCharacterUuid(byte[] _data, uint ofs)
		{
			// Reads two 64-length strings in sequence and returns the first; ofs advances past
			// each, so the second starts right after the first.
			var uuid = "";
			var userId = "";
			MrsGen.get_str(_data, ofs, ref uuid, 64);
			ofs += 64;
			MrsGen.get_str(_data, ofs, ref userId, 64);
			ofs += 64;

			return uuid;
		}

        /// <summary>
        /// Starts a coroutine so the log entry is added after delaytime seconds.
        /// </summary>
        private void AddRealtimeLog(ulong server_eid, ushort offset, byte[] data, float delaytime = 0.0f)
        {
            StartCoroutine(CoAddRealtimeLog(server_eid, offset, data, delaytime));
        }

        // 間隔をあけて、送信時の情報を差し込む
        private IEnumerator CoAddRealtimeLog(ulong server_eid, ushort offset, byte[] data, float delaytime)
        {
            yield return new WaitForSeconds(delaytime);

            // The entity may have been removed during the wait, so both tables are checked again
            // before logging.
            if (this.entityType.ContainsKey(server_eid) &&
                this.syncObjects.ContainsKey(server_eid))
            {
                var sync = this.syncObjects[server_eid];

                var log = new RTLogData(0,
                    server_eid, this.entityType[server_eid],
                    sync != null ? (ulong)sync.UserID : 0, sync != null ? sync.CharacterID : string.Empty, string.Empty,
                    offset, data, "", "");
                RTLogManager.Instance.Add(RTLogType.Room, log);
            }
        }

        /// <summary>
        /// テキストチャットを受信したとき
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="type"></param>
        /// <param name="msg"></param>
        private void OnTextChat(ulong userID, ClientReceiver.ChannelType type, string msg)
        {
            // Chat from a user with no other-avatar object is given to the player's own avatar.
            MunObjSync sync = Avatar.OtherAvatarManager.Instance.GetAvatarObjectSeverID(userID);
            if(sync)
            {
                sync.Recv_ChatText(userID,type,msg);
            }
            else
            {
                SelfAvatar.Recv_ChatText(userID, type, msg);
            }
        }

        /// <summary>
        /// Round robin over syncObjects: with 3 objects the index goes 0, 1, 2, 0; with none it
        /// resets to 0.
        /// </summary>
        private void AddGroundUpdateObjectIndex()
        {
            if (syncObjects.Count > 0)
            {
                updateGroundObjectIndex = (updateGroundObjectIndex + 1) % syncObjects.Count;
            }
            else
            {
                updateGroundObjectIndex = 0;
            }
        }

		public bool IsGroundUpdateObject(MunObjSync objSync)
		{
			// The own avatar and any ungrounded object are updated every frame; a grounded other
			// object is updated only on the frame the index points at it.
			if(objSync == SelfAvatar || false == objSync.IsGrounded)
            {
				return true;
            }
			if(0 == syncObjects.Count)
            {
				return false;
            }
			// The modulo keeps the index in range when objects were removed since the last
			// advance, so index 2 with 2 objects picks the first; the order follows dictionary
			// enumeration.
			var item = syncObjects.ToArray()[updateGroundObjectIndex % syncObjects.Count];
			return item.Value == objSync;
		}

        /// <summary>
        /// Noync object avatars check time.[s]
        /// </summary>
        private const float NoSyncObjectAvatarsCheckTime = 1.0f;

        /// <summary>
        /// List of rendering route correspondence avatars.
        /// From the Entity ID to the position.
        /// </summary>
        private Dictionary<ulong, Vector3> noSyncObjectAvatars = new Dictionary<ulong, Vector3>();

        /// <summary>
        /// No sync object avatars check timer.
        /// </summary>
        private float noSyncObjectAvatarsCheckTimer_;

        /// <summary>
        /// index to update pos and rot of grounded object every frame
        /// </summary>
        private int updateGroundObjectIndex;
	}
}
