/*
 * Holds the shared state of the gimmick bridge component. It keeps registries of scene gimmicks
 * grouped by kind: thumbnails, PDF displays, pickups, areas, triggers, web views and video
 * players. It also keeps queues that stage PDF and thumbnail downloads and loads, and records used
 * to sync dynamically created objects. Small nested data holders sit beside a static helper that
 * wraps PlayableDirector control with null checks, a distance-sorting helper, and a FinishExecute
 * family whose Exec overrides decide what happens to downloaded bytes. HideThumbnailMesh puts a
 * thumbnail back to its initial texture or sprite, refits the mesh to the initial texture's aspect
 * ratio, and releases its texture-manager entry if it was on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using IwSdk.Component.Gimmick;
using System.Linq;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Trigger;
using Delta.VtClient.Gimmick.Thumbnail;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component;
using Delta.Core.Utility;
using Delta.Webview;
using Paroxe.PdfRenderer;
using IwSdk.Component.SaveData;
using IwSdk.Component.Mark;
using IwSdk.Component.Area;
using IwSdk.Component.Update;
using IwSdk.Component.RideOn;
using Delta.VtClient.Gimmick.VideoPlayerAction;

namespace Delta.VtClient.Gimmick
{
	public partial class IW_BridgeGimmick : MonoBehaviour
	{
		//------------ サムネイル ------------//
		//画像の解放整理
		private void HideThumbnailMesh(IW_Thumbnail thumbnail)
		{
			//使ってた参照は削除
			bool isOn = thumbnail.IsOn;

			// A mesh display takes priority: the sprite is restored only when there is no mesh,
			// and when neither exists only IsOn is cleared.
			if (thumbnail.DisplayMesh != null)
			{
				// An empty property name sends the restore through material.mainTexture instead of
				// a named shader property.
				string textureName = thumbnail.DisplayMeshTextureName;
				// HasProperty keeps SetTexture aimed at a property the shader really has. A name
				// the shader lacks falls through to the mainTexture branch, as an empty name does.
				if (textureName != "" && thumbnail.DisplayMesh.GetComponent<MeshRenderer>().material.HasProperty(textureName))
				{
					// The named-property path only restores the texture and its tiling. It leaves
					// the mesh's localScale as it is.
					thumbnail.DisplayMesh.GetComponent<MeshRenderer>().material.SetTexture(textureName, thumbnail.InitTexture);
					thumbnail.DisplayMesh.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1f, 1f);
				}
				else
				{
					//デフォルト画像に戻す
					thumbnail.DisplayMesh.GetComponent<MeshRenderer>().material.mainTexture = thumbnail.InitTexture;
					// Resetting mainTextureScale to (1,1) undoes any tiling applied while another
					// image was shown.
					thumbnail.DisplayMesh.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1f, 1f);

					// Unity's implicit bool is false for a null or destroyed texture, so the
					// resize is skipped and localScale keeps its current value.
					if (thumbnail.InitTexture)
					{
						// The parent's lossyScale turns the wanted world scale into a localScale.
						// With no parent, local and world scale are the same, so one is used.
						Vector3 scale = (thumbnail.DisplayMesh.transform.parent == null) ? Vector3.one : thumbnail.DisplayMesh.transform.parent.lossyScale;
						// A zero parent axis is inverted to 0 instead of infinity, so that axis of
						// the result collapses to 0 rather than becoming non-finite.
						Vector3 inverse = new Vector3(
							scale.x == 0f ? 0f : 1f / scale.x,
							scale.y == 0f ? 0f : 1f / scale.y,
							scale.z == 0f ? 0f : 1f / scale.z);
						Vector3 initScale = thumbnail.InitLossyScale;
						// uvRatio is always shorter side over longer side, so it is at most 1. For
						// a 512x1024 texture, height exceeds width and the ratio is 0.5. A square
						// texture gives 1 through the else branch.
						float uvRatio = (thumbnail.InitTexture.height > thumbnail.InitTexture.width) ? ((float)thumbnail.InitTexture.width / (float)thumbnail.InitTexture.height) : ((float)thumbnail.InitTexture.height / (float)thumbnail.InitTexture.width);
						// A portrait texture shrinks the X axis and a landscape one shrinks Y. Z
						// is never changed by the ratio.
						Vector3 ratioScale = (thumbnail.InitTexture.height > thumbnail.InitTexture.width) ? new Vector3(uvRatio, 1.0f, 1.0f) : new Vector3(1.0f, uvRatio, 1.0f);
						// Example: InitLossyScale (2,2,1), parent lossyScale (2,2,2) gives inverse
						// 0.5 per axis. With a portrait ratio of (0.5,1,1), localScale becomes
						// (0.5,1,0.5), so the world scale is (1,2,1): the initial size with X
						// narrowed to the texture's aspect.
						thumbnail.DisplayMesh.transform.localScale = new Vector3(ratioScale.x * initScale.x * inverse.x, ratioScale.y * initScale.y * inverse.y, ratioScale.z * initScale.z * inverse.z);
					}
				}
			}
			else if (thumbnail.DisplaySprite != null)
			{
				// Only the sprite is swapped back; no scale adjustment is made for sprite
				// displays.
				thumbnail.DisplaySprite.sprite = thumbnail.InitSprite;
			}
			// IsOn is cleared on every path, including when the thumbnail has neither a mesh nor a
			// sprite.
			thumbnail.IsOn = false;

			// isOn was read before the reset above, so a second call on an already hidden
			// thumbnail does not unregister its file again.
			if (isOn)
			{
				// Releases this thumbnail's file name from the texture manager with the Countdown
				// delete type, pairing with the registration made while it was on.
				thumbnailTextureManager_.Unregist(thumbnail.ThumbnailFileName, ThumbnailTextureManager.TexturePosition.DeleteType.Countdown);
			}
		}

		//共有カメラ
		private List<IW_Thumbnail> shareCameraList_ = new List<IW_Thumbnail>();

		//------------ 生成依頼Sync ------------//
		public class REQUESTRIST_ //もうデータが転送されている前提のため、作成した場合はIDだけ転送
		{
			/// <summary>
			/// Sync record for one dynamic-creation request, per its own comment sending only IDs
			/// because the data is already transferred.
			/// </summary>
			public int actionListId_;
			public ushort dataSize;
			public ulong EntityID;
			public int anyId_;
			public IW_DynamicCreateObjectBase.DynamicObjectBuffer dynamicObjectBuffer;

			/// <summary>
			/// Per-child sync entry: receiver id, payload size, whether it is a holder sync, and
			/// which SYNC_TYPE applies.
			/// </summary>
			public class ChildData
			{
				public int recieverID;
				public ushort dataSize;
				public bool isHolderSync;
				public SYNC_TYPE syncType;
			}
			public List<ChildData> Childs = new List<ChildData>();
			/// <summary>
			/// Pairs an entity id with a length; Waits can hold any number of these per request.
			/// </summary>
			public class WaitData
			{
				public ulong entityId;
				public ushort len;
			}
			public List<WaitData> Waits = new List<WaitData>();
		}
		/// <summary>
		/// Pending creation requests of the type above, kept in insertion order.
		/// </summary>
		private List<REQUESTRIST_> entityRequestList_ = new List<REQUESTRIST_>();
		public class RecieveCreateData
		{
			public ulong EntityID;
			public byte[] data;
		}
		/// <summary>
		/// Keyed by a ulong entity id; each key holds a list, so several received payloads for the
		/// same entity can accumulate under it.
		/// </summary>
		private Dictionary<ulong, List<RecieveCreateData>> recieveCache = new Dictionary<ulong, List<RecieveCreateData>>();

		//------------ その他ギミック ------------//
		//チャットがもうすぐ完了するギミックが一定時間後に通知に行く
		private List<GameObject> waitChatComplete_ = new List<GameObject>();
		//共有オブジェクトの生成(他クライアント分)
		private List<GameObject> dynamicCreate_ = new List<GameObject>();
		//送信側がまだ分からない生成
		private List<IW_DynamicCreateObjectBase.DynamicObjectBuffer> dynamicCreateBuffer_ = new List<IW_DynamicCreateObjectBase.DynamicObjectBuffer>();
		//チャット倍率
		private float chatScaleRate_ = 1.0f;
		//プレビューを楽しむAreaから進入した次の対象ビューワーを更新
		private int previewViewerAssign_ = -1;
		//pickupChatから送信した場合に、相手から送り返されてきた時に相手が左側からかを習得するための変数(左側なら当たり前にtrue)
		private bool leftDirection = true;
		//------------ ペーパーボード ------------//
		//紙芝居
		private List<IW_PDFDisplay> pdfDisplayList_ = new List<IW_PDFDisplay>();
		//displayを重ねないために、既に展開済みのものを記録
		private List<BuildedPDF> pdfEmbededList_ = new List<BuildedPDF>();
		/// <summary>
		/// Ties a parsed PDFDocument to its raw bytes and source url, with flags for saving and
		/// overriding.
		/// </summary>
		public class BuildedPDF
		{
			public PDFDocument document_;
			public byte[] bytes_;
			public bool isSaveOK_;
			public bool isOverride_;
			public string url_ = "";
		}
		//Web取得後のロード予約
		class WebReservedPDF
		{
			public IW_PDFDisplay displayTarget_;
			public int assign_;
			public int page_;
			public bool isLocal_;
			/// <summary>
			/// The coroutine handle is stored with its target display, bank assignment and page, so
			/// each in-flight download can be matched to where its result goes.
			/// </summary>
			public Coroutine downloadCoroutine_;
		}
		private List<WebReservedPDF> downloadingPDF_ = new List<WebReservedPDF>();
		//すでに展開済みのBuildedPDFに処理を追加する
		public class PDFLoadContext : IwSdk.Common.CallbackContext
		{
			public Coroutine pdfLoadCoroutine_;
			/// <summary>
			/// Both fields start at -1, the value used here before any bank or page is set.
			/// </summary>
			public int loadBankAssign_ = -1;
			public int loadPage = -1;
		}
		private List<PDFLoadContext> pdfLoadingList_ = new List<PDFLoadContext>();
		/// <summary>
		/// Separate from the same-named fields inside PDFLoadContext; changing one does not change
		/// the other.
		/// </summary>
		private int loadBankAssign_ = -1;
		private int loadPage = -1;
		class LoadEndDisplayPDF
		{
			public IW_PDFDisplay displayTarget_;
			public int page_;
			public bool isLocal_;
			public ViewerType viewerType_;

			/// <summary>
			/// Captures one display, page, locality flag and viewer type to update once a cached
			/// PDF finishes loading.
			/// </summary>
			public LoadEndDisplayPDF(IW_PDFDisplay display, int page, bool isLocal, ViewerType viewer)
			{
				displayTarget_ = display;
				page_ = page;
				isLocal_ = isLocal;
				viewerType_ = viewer;
			}
		}
		class LoadingCachedPDF
		{
			public string url_ = "";
			public string folderName_ = "";
			public string fileName_ = "";
			public uint unixTime_;
			public int bankAssign_;
			/// <summary>
			/// A list lets several displays wait on a single load of the same cached file.
			/// </summary>
			public List<LoadEndDisplayPDF> loadEndDisplayList_ = new List<LoadEndDisplayPDF>();
		}
		/// <summary>
		/// Two lists of the same type keep reserved loads apart from loads in progress.
		/// </summary>
		private List<LoadingCachedPDF> loadReservePDF_ = new List<LoadingCachedPDF>();
		private List<LoadingCachedPDF> nowLoadingPDF_ = new List<LoadingCachedPDF>();

		class PDFLoadTaskContext : IwSdk.Common.CallbackContext
		{
			/// <summary>
			/// Carries the LoadingCachedPDF through a callback context; it is null until assigned.
			/// </summary>
			public LoadingCachedPDF loading_ = null;
		}

		class PDFWebDownloadReserve
		{
			public uint unixTime_;
			public string fullURL_ = "";
			public string fileName_ = "";
			public string folderName_ = "";
			public int bankAssign_ = -1;
			/// <summary>
			/// Every reserve gets its own empty LoadingCachedPDF with its own empty display list;
			/// the constructor does not replace it.
			/// </summary>
			public LoadingCachedPDF preDisplayReserve_ = new LoadingCachedPDF();
			/// <summary>
			/// Sets url, file name, timestamp, folder and bank assignment; all other fields keep
			/// their defaults.
			/// </summary>
			public PDFWebDownloadReserve(string url, string fname, uint unixtime, string folderName, int bankAssign)
			{
				fullURL_ = url;
				fileName_ = fname;
				unixTime_ = unixtime;
				folderName_ = folderName;
				bankAssign_ = bankAssign;
			}
		}
		/// <summary>
		/// PDF documents and PDF thumbnails each use a reserve list plus a current-download list of
		/// the same type, so the two streams are tracked independently.
		/// </summary>
		private List<PDFWebDownloadReserve> newDownloadReserveList_ = new List<PDFWebDownloadReserve>();
		private List<PDFWebDownloadReserve> currentDownloadingList_ = new List<PDFWebDownloadReserve>();

		private List<PDFWebDownloadReserve> pdfDownloadThumbnailReserveList_ = new List<PDFWebDownloadReserve>();
		private List<PDFWebDownloadReserve> currentThumbnailDownloadingList_ = new List<PDFWebDownloadReserve>();

		private List<LoadingCachedPDF> loadReserveThumbnail_ = new List<LoadingCachedPDF>();
		private List<LoadingCachedPDF> nowLoadingThumbnail_ = new List<LoadingCachedPDF>();

		/// <summary>
		/// Bundles file location, timestamp, the bytes to write and, optionally, the download
		/// reserve they came from, for a save callback.
		/// </summary>
		class PDFSaveTaskContext : IwSdk.Common.CallbackContext
		{
			public string fileName_ = "";
			public string folderName_ = "";
			public uint unixTime_;
			public byte[] savedByte_ = null;
			public PDFWebDownloadReserve webDownloadReserve_ = null;
		}

		//データ変更があった対象描画先
		public class PDFFullScreen_Current
		{
			public int assign;
			public int page;
			public IW_PDFDisplay display;
		}
		/// <summary>
		/// Created with the component, so it is non-null unless reassigned.
		/// </summary>
		public PDFFullScreen_Current pdfFull_current = new PDFFullScreen_Current();

		//------------ ピックアップ ------------//
		private List<IW_Pickup> pickupList_ = new List<IW_Pickup>();
		private string dumpPickString = "";

		//------------ ミッション関連 ------------//
		private List<IW_SaveRanking> saveRankingList_ = new List<IW_SaveRanking>();
		private List<IW_RankingBoard> saveRankingBoardList_ = new List<IW_RankingBoard>();
		private Dictionary<IW_RankingBoard, GameObject> rankingBoardUI_ = new Dictionary<IW_RankingBoard, GameObject>();
		private List<IW_SaveData> saveDataList_ = new List<IW_SaveData>();

		//------------ ミッション Update用 ------------//
		public class MissionUpdatorQueue
		{
			/// <summary>
			/// Parameters of one queued mission update, with limits kept beside the point value.
			/// </summary>
			public IW_SaveData targetData_;
			public int event_id;
			public int room_id;
			public int point_type;
			public int point;
			public int point_limit;
			public int point_min_limit;
			public int update_limit;
			public string key = "";
			public string sub_key = "";
		}
		private List<MissionUpdatorQueue> missionUpdatorQueues_ = new List<MissionUpdatorQueue>();

		//------------ 自撮り呼び出し ------------//
		public class SelfieAvatarSearchData
		{
			/// <summary>
			/// IsAction depends only on whether a selfie camera action is set.
			/// </summary>
			public bool IsAction => callSelfieAction_ != null;
			/// <summary>
			/// IsEnable is false whenever IsAction is false, whatever the avatar id. It also needs
			/// a non-empty avatar id.
			/// </summary>
			public bool IsEnable => IsAction && callSelfieAvatarId_.Length > 0;
			public IW_GimmickAction_SetSelfieCamera callSelfieAction_;
			public string callSelfieAvatarId_ = "";
			public HumanBodyBones callSelfieAttach_ = HumanBodyBones.Head;
			public HumanBodyBones callSelfieLockat_ = HumanBodyBones.Head;
			public float callSelfieOffset_;

			/// <summary>
			/// Constructor and Reset assign the same defaults; keep them matching when fields are
			/// added.
			/// </summary>
			public SelfieAvatarSearchData()
			{
				callSelfieAction_ = null;
				callSelfieOffset_ = 0;
				callSelfieAvatarId_ = "";
				callSelfieAttach_ = HumanBodyBones.Head;
				callSelfieLockat_ = HumanBodyBones.Head;
			}

			/// <summary>
			/// Returns the entry to the constructor state: no action, zero offset, empty id, Head
			/// for both bones.
			/// </summary>
			public void Reset()
			{
				callSelfieAction_ = null;
				callSelfieOffset_ = 0;
				callSelfieAvatarId_ = "";
				callSelfieAttach_ = HumanBodyBones.Head;
				callSelfieLockat_ = HumanBodyBones.Head;
			}
		}
		private List<SelfieAvatarSearchData> selfieSearchData_ = new List<SelfieAvatarSearchData>();

		//------------ ホルダー達 ------------//
		//キャラクター制御
		private Dictionary<IW_HolderSynchronize, IWPriorityFactor> holderPFs = new Dictionary<IW_HolderSynchronize, IWPriorityFactor>(); //holderすべて

		//------------ タイムライン ------------//
		public Dictionary<PlayableDirector, double> playables_ = new Dictionary<PlayableDirector, double>();

		//------------ WebView・Video関係 ------------//
		public class IW_TimelineOperate
		{
			/// <summary>
			/// Null gives 0; otherwise the director's full duration in seconds.
			/// </summary>
			public static double GetMaxTime(PlayableDirector timeline)
			{
				if (timeline == null)
				{
					return 0.0;
				}
				return timeline.duration;
			}

			/// <summary>
			/// Null gives 0; otherwise the director's current playhead time.
			/// </summary>
			public static double GetCurrentTime(PlayableDirector timeline)
			{
				if (timeline == null)
				{
					return 0.0;
				}
				return timeline.time;
			}

			/// <summary>
			/// A negative start keeps the current time: Play(t, -1) continues from where t stands,
			/// while Play(t, 0) rewinds to the beginning.
			/// </summary>
			public static void Play(PlayableDirector timeline, double start)
			{
				if (timeline != null)
				{
					if (start >= 0.0)
					{
						timeline.time = (double)start;
					}
					timeline.Play();
				}
			}

			/// <summary>
			/// Pause only acts while Playing and Resume only while Paused, so calling either in the
			/// other state does nothing.
			/// </summary>
			public static void Pause(PlayableDirector timeline)
			{
				if (timeline != null && timeline.state == PlayState.Playing)
				{
					timeline.Pause();
				}
			}

			public static void Resume(PlayableDirector timeline)
			{
				if (timeline != null && timeline.state == PlayState.Paused)
				{
					timeline.Resume();
				}
			}

			/// <summary>
			/// No clamping: the time is written as given, even past the duration.
			/// </summary>
			public static void SetCurrentTime(PlayableDirector timeline, double time)
			{
				if (timeline != null)
				{
					timeline.time = (double)time;
				}
			}

			public static void Stop(PlayableDirector timeline)
			{
				if (timeline != null)
				{
					timeline.Stop();
				}
			}
		}


		/// <summary>
		/// Wraps one web view controller together with the page, display and mesh it serves.
		/// </summary>
		public class PairWebView
		{
			public VuplexWebviewController VuplexWebviewController;
			public bool Visible { get; set; }
			public string openURL_ = "";
			public float percent_;
			public MeshRenderer refMesh_;
			public IW_WebPageDisplay refDisplay_;
			private bool inited_;
			/// <summary>
			/// The null-conditional makes Destroy a no-op when no controller was attached.
			/// </summary>
			public void Destroy()
			{
				VuplexWebviewController?.Close();
			}
			/// <summary>
			/// Both accessors return null when there is no controller.
			/// </summary>
			public Vuplex.WebView.IWebView GetWebView() => VuplexWebviewController?.Webview;
			public Vuplex.WebView.WebViewPrefab GetWebViewPrefab() => VuplexWebviewController?.VuplexWebviewPrefab;
		}
		/// <summary>
		/// Keyed by renderer, so each MeshRenderer maps to at most one web view.
		/// </summary>
		private Dictionary<MeshRenderer, PairWebView> webViewDictionary_ = new Dictionary<MeshRenderer, PairWebView>();

		//動画。
		private List<IW_WebVideoPlayer> webVideoPlayerList_ = new List<IW_WebVideoPlayer>();
		private List<GameObject> targetObjects_ = new List<GameObject>();
		private List<WebVideoScreen> webVideoScreenInsList = new List<WebVideoScreen>();
		//共有カメラ
		private List<ShareCameraPlayerMenu> shareCameraPlayerMenuInsList = new List<ShareCameraPlayerMenu>();

		//------------ 全般 ------------//


		//ギミック
		private List<GameObject> gimmicks_ = new List<GameObject>();

		//ポーリング機能群(調整が必要)
		private List<IW_UpdateBase> pollings_ = new List<IW_UpdateBase>(); //pollingすべて



		/// <summary>
		/// These arrays share one 3-slot index, the same length as pickupObject_; a slot index
		/// means the same thing in each, so their sizes must stay equal.
		/// </summary>
		private GameObject[] currentSelect_ = new GameObject[3];
		private float[] pushTime_ = new float[3];
		private Vector3[] pushPos_ = new Vector3[3];
		private bool[] pushFocusOut_ = new bool[3];
		private bool[] checkSelect_ = new bool[3];

		//乗り物処理
		private List<IW_RideOnTarget> rideOnTargetList_ = new List<IW_RideOnTarget>();

		//--------------------------------------------------------//
		//　管理できそうなものは管理する
		private int pickupChatAssign_ = -1;
		//　ゲームボードを逐一更新する
		private int gameBoardAssign_ = -1;
		//	ピックも管理する必要がある
		public IW_GimmickBase[] pickupObject_ = Enumerable.Repeat<IW_GimmickBase>(null, 3).ToArray();
		//	緑棒あたりも
		private int pikeBookAssign_ = -1;
		private string pikeBookNumber_ = string.Empty;
		//--------------------------------------------------------//

		//------------ 進入できるギミック ------------//
		//絵描き座標入場エリア
		private List<IW_AreaBase> areaList_ = new List<IW_AreaBase>();
		//チャットエリア(入場権限あり)
		private List<IW_AuthorityChatArea> chatAreaList_ = new List<IW_AuthorityChatArea>();
		/// <summary>
		/// Each area kind has a full registry plus an Entering list of the same type that names a
		/// subset of it.
		/// </summary>
		private List<IW_AuthorityChatArea> chatAreaListEntering_ = new List<IW_AuthorityChatArea>();
		//動画エリア(入場権限あり)
		private List<IW_WebVideoPlayerArea> webVideoAreaList_ = new List<IW_WebVideoPlayerArea>();
		private List<IW_WebVideoPlayerArea> webVideoAreaListEntering_ = new List<IW_WebVideoPlayerArea>();
		//進入禁止エリア
		private List<IW_NotSpeakerArea> notSpeakerAreaList_ = new List<IW_NotSpeakerArea>();
		private List<IW_NotSpeakerArea> notSpeakerAreaListEntering_ = new List<IW_NotSpeakerArea>();
		//拡声エリア(入場権限あり)
		private List<IW_LoudSpeakerArea> loudSpeakerAreaList_ = new List<IW_LoudSpeakerArea>();
		private List<IW_LoudSpeakerArea> loudSpeakerAreaListEntering_ = new List<IW_LoudSpeakerArea>();
		//プライベートエリア(入場権限あり)
		private List<IW_PrivateSpeakerArea> privateSpeakerAreaList_ = new List<IW_PrivateSpeakerArea>();
		private List<IW_PrivateSpeakerArea> privateSpeakerAreaListEntering_ = new List<IW_PrivateSpeakerArea>();
		//固定カメラエリア(入場権限あり)
		private List<IW_FixedCameraArea> fixedCameraAreaList_ = new List<IW_FixedCameraArea>();
		private List<IW_FixedCameraArea> fixedCameraAreaListEntering_ = new List<IW_FixedCameraArea>();

		//一度カメラエリアに入った状態を記録し重複を防ぐ
		public List<string> shareCameraPlayAreaIntoCheckedList = new List<string>();

		//------------ 起動型(Keyboard) ------------//
		public Dictionary<KeyCode, List<IW_GimmickBase>> keyupDic_ = new Dictionary<KeyCode, List<IW_GimmickBase>>();
		/// <summary>
		/// Each key maps to a list, so one KeyCode can trigger several gimmicks.
		/// </summary>
		public Dictionary<KeyCode, List<IW_GimmickBase>> keyDownDic_ = new Dictionary<KeyCode, List<IW_GimmickBase>>();

		//------------ 起動型(数値) ------------//
		//　スケジュールギミック
		public List<IW_GimmickTrigger_OnSchedule> scheduleTriggers_ = new List<IW_GimmickTrigger_OnSchedule>();
		//	すでに起動したトリガーを排除する
		private List<long> scheduleStamp_ = new List<long>();
		//　登録済み処理をユニック化する場合に利用
		//	UnixTimeStamp
		private long registedUnixTime_ = -1;

		//------------ 起動型(オブジェクト値) ------------//
		//　バリュートリガー
		public List<IW_GimmickTrigger_OnValue> valueTriggers_ = new List<IW_GimmickTrigger_OnValue>();

		//------------ サムネ型ログ表示 ------------//
		private List<IW_Thumbnail> worldThumnails_ = new List<IW_Thumbnail>(); //画像ログ

		private List<LoadingCachedThumbnail> loadReserveNewThumbnail_ = new List<LoadingCachedThumbnail>();
		private List<LoadingCachedThumbnail> nowLoadingNewThumbnail_ = new List<LoadingCachedThumbnail>();

		private List<ThumbnailWebDownloadReserve> downloadNewThumbnailReserveList_ = new List<ThumbnailWebDownloadReserve>();
		private List<ThumbnailWebDownloadReserve> currentNewThumbnailDownloadingList_ = new List<ThumbnailWebDownloadReserve>();

		//------------ ノック機能(Entry、QR含む)------------//
		[HideInInspector]
		public static IW_BridgeGimmick instance = null; //初期化処理用 ※テスト時以外にnullになることがない
		/// <summary>
		/// Static, so this flag is shared by every instance of the component.
		/// </summary>
		private static bool loadsemaphore = false; //ロード中はtrue、そうでなければfalse
		/// <summary>
		/// Static, starting at the Join step.
		/// </summary>
		private static ServerTimerCheckStep serverTimeStep_ = ServerTimerCheckStep.Join;

		//----- ノック機能 -----//
		private List<IW_EntryAuthorityArea> userAuthorityAreaList_ = new List<IW_EntryAuthorityArea>();
		private List<IW_VideoController> userVideoPlayerList_ = new List<IW_VideoController>();
		private List<IW_Present> roomPresentGimmick_ = new List<IW_Present>();

		//------------ 初期化 ------------//
		private Color originAmbientColor = Color.black;

		//------------ 暗証番号変数 ------------//
		private static string PDF_ID_KEY = "PDF_ID_KEY_PLACEHOLDER0000000000";
		private static byte[] PDF_ID_IVVEC = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 0, 1, 2, 3, 4, 5 }; //id用iv

		//------------ Holder状態確認 ------------//
		private static List<GimmickHolderCheck> holderChecks = new List<GimmickHolderCheck>();

		/// <summary>
		/// Static list shared by all instances; each entry links a gimmick and its action clusters
		/// to a list of ulong holder ids.
		/// </summary>
		private class GimmickHolderCheck
		{
			public IW_GimmickBase Gimmick { get; set; }
			public IW_GimmickActionCluster[] Action { get; set; }
			public List<ulong> Holder = new List<ulong>();
		}

		//距離ソート用
		private class forsort
		{
			public float distance;
			public GameObject gobj;

			public forsort(float dist, GameObject obj)
			{
				distance = dist;
				gobj = obj;
			}

			/// <summary>
			/// Positive means a sorts after b. Example: distances 1 and 2 give -1 ascending and 1
			/// when descent is true; equal distances give 0.
			/// </summary>
			public static int Compare(forsort a, forsort b, bool descent)
			{
				int sign = descent ? -1 : 1;
				if (a.distance > b.distance)
				{
					return sign;
				}
				if (a.distance < b.distance)
				{
					return -1 * sign;
				}
				return 0;
			}

			/// <summary>
			/// A zero-size box at the object's position, so only its pivot point is tested against
			/// the planes and the object's extent is ignored.
			/// </summary>
			public static bool CameraCheck(Plane[] planes, GameObject obj)
			{
				Bounds bounds = new Bounds(obj.transform.position, Vector3.zero);
				return GeometryUtility.TestPlanesAABB(planes, bounds);
			}
		}
		//----------------------------------------------------------------------------------------//

		//--------------------------------------------具象化したclass----------------------------------------//
		public class FinishExecute
		{
			/// <summary>
			/// The base Exec does nothing; each subclass decides what the downloaded bytes become.
			/// </summary>
			public virtual void Exec(IW_BridgeGimmick bridgeInstance, byte[] bytes, string fileName)
			{ }
		}

		public class FinishExecute_Image : FinishExecute
		{
			public override void Exec(IW_BridgeGimmick bridgeInstance, byte[] bytes, string fileName)
			{
				// Decodes the bytes and shows the texture on the main monitor; fileName is not
				// used.
				Texture2D tex = bridgeInstance.MakeTexture(bytes, out bool isPng);
				//メインモニタにも付与
				bridgeInstance.SetSingleImageView(tex, null, -1, "");
			}
		}

		public class ImageDownloadFinish : FinishExecute_Image
		{
			/// <summary>
			/// Overrides without calling the base, so the image goes only to a share-content popup,
			/// not to the main monitor.
			/// </summary>
			public override void Exec(IW_BridgeGimmick bridgeInstance, byte[] bytes, string fileName)
			{
				Texture2D tex = bridgeInstance.MakeTexture(bytes, out bool isPng);
				Ui.GameMenu.ShareContent.ShareContentManager.ContentParam param = new Ui.GameMenu.ShareContent.ShareContentManager.ContentParam(
					Ui.GameMenu.ShareContent.ShareContentManager.ContentType.Image,
					new Ui.GameMenu.ShareContent.ImageContentViewer.ImageParam(tex)
				);

				// 表示
				SingletonMonoBehaviour<Ui.GameMenu.ShareContent.ShareContentManager>.Instance.CreateShareContentPopup(param, null);
			}
		}

		public class FinishExecute_Reload : FinishExecute
		{
			public override void Exec(IW_BridgeGimmick bridgeInstance, byte[] bytes, string fileName)
			{
				Texture2D tex = bridgeInstance.MakeTexture(bytes, out bool isPng);
				// When the manager refuses the replacement, the new texture is destroyed so it is
				// not left alive, and no reload happens.
				if (!bridgeInstance.thumbnailTextureManager_.ReplaceTexture(tex, fileName, ThumbnailTextureManager.TexturePosition.DeleteType.Countdown, isPng))
				{
					Destroy(tex);
					return;
				}
				// Runs only after a successful replace, reloading every thumbnail shown for this
				// file name with the new texture.
				bridgeInstance.thumbnailOnOffManager_.ForceReloadAllThumbnail(fileName, tex, isPng);
			}
		}

		public partial class FinishExecute_LoadEnd : FinishExecute
		{
			IW_Thumbnail targetThumbnail;
			/// <summary>
			/// Remembers the one thumbnail this completion applies to.
			/// </summary>
			public FinishExecute_LoadEnd(IW_Thumbnail thumbnail)
			{
				targetThumbnail = thumbnail;
			}
		}
		//--------------------------------------------------------//
	}
}
