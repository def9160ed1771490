/*
 * Runs the image-sharing pipeline as a Unity singleton. It owns one cast controller for sending,
 * lists of viewing controllers for receiving in chat and share modes, a single monitor-screen
 * viewer, and camera display info for each sender. Initialize starts a background thread that
 * alternates two steps: an encode through the cast controller, then a decode of every viewing
 * controller under the static locker. The thread starts paused, so nothing is encoded or decoded
 * until SetThreadPause(false) is called. Meanwhile Update, on the main thread and under the same
 * lock, finishes texture setup and calls Update on each viewer.
 */
using System.Collections.Generic;
using System.Threading;
using Delta.Core.Utility;
using UnityEngine;


namespace ImageDistribution
{
	// 画像共有管理
	public class ImageDistributionManager : SingletonMonoBehaviour<ImageDistributionManager>
	{
		// キャスト配信関連
		private CastController castController_ = new CastController();

		// 視聴・共有関連
		// ※ 送信者と受信者の一対一（ポーズ、プランクのおまじないであれば送信者は一人だけ等）
		private List<ViewingController> forChatViewingControllers_ = new List<ViewingController>();
		// ※ 送信者と受信者の多対多（共有であれば全ユーザーが送信者にも受信者にもなる）
		private List<ViewingController> forShareViewingControllers_ = new List<ViewingController>();
		/// <summary>
		/// Holds at most one entry per senderAppUserIntId, because AddShareWebCameraInfo removes
		/// any older entry with the same id before it adds.
		/// </summary>
		private List<ShareWebCameraInfo> shareWebCameraInfos_ = new List<ShareWebCameraInfo>();

		// モニター画面関連
		public const int StackImageInfoMax = 10;
		public const int ViewingControllerMax = 20;

		// マルチスレッド用
		public static object locker = new object();

		// 制御用
		private bool initialized_;

		// キャスト配信関連
		[SerializeField]
		public WebCameraController webCameraController;

		// モニター画面関連
		[SerializeField]
		public MonitorScreenController monitorScreenController;
		private ViewingController monitorScreenViewingController_;

		// マルチスレッド用
		private bool threadDone_ = false;
		/// <summary>
		/// Set to true in Initialize and read by the worker thread, so a new thread idles until it
		/// is unpaused.
		/// </summary>
		private bool threadPause_ = false;
		private Thread thread_;


		// 制御用
		public bool initialized { get { return initialized_; } }

		// キャスト配信関連
		public CastController castController { get { return castController_; } }



		// 視聴・共有関連

		public List<ViewingController> forChatViewingControllers { get { return forChatViewingControllers_; } }
		/// <summary>
		/// Returns the first controller whose sender id matches, or null. It takes no lock itself;
		/// the locked remove methods call it while they hold the lock.
		/// </summary>
		public ViewingController GetForChatViewingController(uint senderAppUserIntId)
		{
			ViewingController viewingController = null;

			if (forChatViewingControllers_ != null)
			{
				viewingController = forChatViewingControllers_.Find(s =>
				{
					return s.senderAppUserIntId == senderAppUserIntId;
				});
			}

			return viewingController;
		}
		public void RemoveForChatViewingController(ViewingController viewingController)
		{
			lock (ImageDistributionManager.locker)
			{
				if (viewingController != null)
				{
					viewingController.Destroy();
					forChatViewingControllers_.Remove(viewingController);
				}
			}
		}
		/// <summary>
		/// A missing id gives null here, and the overload below does nothing for null.
		/// </summary>
		public void RemoveForChatViewingController(uint senderAppUserIntId)
		{
			if (forChatViewingControllers_ != null)
			{
				ViewingController viewingController = GetForChatViewingController(senderAppUserIntId);

				RemoveForChatViewingController(viewingController);
			}
		}
		/// <summary>
		/// Turns the string into an id by casting its hash code to uint, so a negative hash wraps
		/// to a large value. It only finds a controller whose sender id was made the same way.
		/// </summary>
		public void RemoveForChatViewingController(string uuid)
		{
			if (!string.IsNullOrEmpty(uuid))
			{
				RemoveForChatViewingController((uint)uuid.GetHashCode());
			}
		}
		/// <summary>
		/// Destroys every controller whose sender is not in ignoreAppUserIntIds. With a null list
		/// it destroys all of them. Kept controllers are collected first, then the list is cleared
		/// and refilled, so it is never changed inside the foreach. Null entries are neither
		/// destroyed nor kept, so they drop out.
		/// </summary>
		public void RemoveForChatViewingControllers(List<uint> ignoreAppUserIntIds = null)
		{
			lock (ImageDistributionManager.locker)
			{
				if (forChatViewingControllers_ != null)
				{
					List<ViewingController> exclusionViewingControllers = new List<ViewingController>();

					foreach (ViewingController viewingController in forChatViewingControllers_)
					{
						if (viewingController != null)
						{
							if (ignoreAppUserIntIds != null && ignoreAppUserIntIds.Contains(viewingController.senderAppUserIntId))
							{
								exclusionViewingControllers.Add(viewingController);
							}
							else
							{
								viewingController.Destroy();
							}
						}
					}
					forChatViewingControllers_.Clear();
					foreach (ViewingController viewingController in exclusionViewingControllers)
					{
						forChatViewingControllers_.Add(viewingController);
					}
				}
			}
		}

		public List<ViewingController> forShareViewingControllers { get { return forShareViewingControllers_; } }
		public ViewingController GetForShareViewingController(uint senderAppUserIntId)
		{
			ViewingController viewingController = null;

			if (forShareViewingControllers_ != null)
			{
				viewingController = forShareViewingControllers_.Find(s =>
				{
					return s.senderAppUserIntId == senderAppUserIntId;
				});
			}

			return viewingController;
		}
		/// <summary>
		/// Unlike the chat overload, the lookup happens inside the lock, so the found controller
		/// cannot be removed by another caller between the find and the remove.
		/// </summary>
		public void RemoveForShareViewingController(uint senderAppUserIntId)
		{
			lock (ImageDistributionManager.locker)
			{
				if (forShareViewingControllers_ != null)
				{
					ViewingController viewingController = GetForShareViewingController(senderAppUserIntId);

					if (viewingController != null)
					{
						viewingController.Destroy();
						forShareViewingControllers_.Remove(viewingController);
					}
				}
			}
		}
		/// <summary>
		/// Like the chat variant this runs under the lock, but a null entry would throw in the
		/// loop.
		/// </summary>
		public void RemoveForShareViewingControllers()
		{
			lock (ImageDistributionManager.locker)
			{
				if (forShareViewingControllers_ != null)
				{
					foreach (ViewingController viewingController in forShareViewingControllers_)
					{
						viewingController.Destroy();
					}
					forShareViewingControllers_.Clear();
				}
			}
		}

		public List<ShareWebCameraInfo> shareWebCameraInfos { get { return shareWebCameraInfos_; } }
		public ShareWebCameraInfo GetShareWebCameraInfo(uint senderAppUserIntId)
		{
			ShareWebCameraInfo shareWebCameraInfo = null;

			if (shareWebCameraInfos_ != null)
			{
				shareWebCameraInfo = shareWebCameraInfos_.Find(s =>
				{
					return s.senderAppUserIntId == senderAppUserIntId;
				});
			}

			return shareWebCameraInfo;
		}
		/// <summary>
		/// Null input is ignored. An entry with the same sender is replaced, and the new one goes
		/// to the end of the list rather than into the old position.
		/// </summary>
		public void AddShareWebCameraInfo(ShareWebCameraInfo shareWebCameraInfo)
		{
			if (shareWebCameraInfo != null)
			{
				ShareWebCameraInfo src = shareWebCameraInfos_.Find(s =>
				{
					return s.senderAppUserIntId == shareWebCameraInfo.senderAppUserIntId;
				});
				if (src != null)
				{
					shareWebCameraInfos_.Remove(src);
				}
				shareWebCameraInfos_.Add(shareWebCameraInfo);
			}
		}
		public void AddShareWebCameraInfo(uint senderAppUserIntId, GameObject viewingObject, Vector2Int viewingTextureSize)
		{
			ShareWebCameraInfo shareWebCameraInfo = new ShareWebCameraInfo(senderAppUserIntId, viewingObject, viewingTextureSize);

			AddShareWebCameraInfo(shareWebCameraInfo);
		}
		/// <summary>
		/// Takes no lock, unlike the viewing-controller removals; a sender with no entry is a
		/// no-op.
		/// </summary>
		public void RemoveShareWebCameraInfo(uint senderAppUserIntId)
		{
			if (shareWebCameraInfos_ != null)
			{
				ShareWebCameraInfo shareWebCameraInfo = GetShareWebCameraInfo(senderAppUserIntId);

				if (shareWebCameraInfo != null)
				{
					shareWebCameraInfos_.Remove(shareWebCameraInfo);
				}
			}
		}

		public class ShareWebCameraInfo
		{
			public uint senderAppUserIntId = 0;
			public GameObject viewingObject = null;
			public Vector2Int viewingTextureSize = Vector2Int.zero;
			public bool flip = false;

			public ShareWebCameraInfo(uint senderAppUserIntId, GameObject viewingObject, Vector2Int viewingTextureSize, bool flip = false)
			{
				this.senderAppUserIntId = senderAppUserIntId;
				this.viewingObject = viewingObject;
				this.viewingTextureSize = viewingTextureSize;
				this.flip = flip;
			}
			/// <summary>
			/// Copies the fields one by one: the GameObject reference is shared with src, and the
			/// Vector2Int struct is copied by value.
			/// </summary>
			public ShareWebCameraInfo(ShareWebCameraInfo src)
			{
				this.senderAppUserIntId = src.senderAppUserIntId;
				this.viewingObject = src.viewingObject;
				this.viewingTextureSize = src.viewingTextureSize;
				this.flip = src.flip;
			}
		}

		/// <summary>
		/// Awake runs before Start, so FFmpegUtils.Initialize is called before the worker thread is
		/// created.
		/// </summary>
		protected override void Awake()
		{
			FFmpegUtils.Initialize();
		}
		private void Start()
		{
			Initialize();
		}
		/// <summary>
		/// Calling it again does nothing while initialized_ is true, so only one worker thread is
		/// started until Destroy clears the flag.
		/// </summary>
		public void Initialize()
		{
			if (!this.initialized_)
			{
				lock (ImageDistributionManager.locker)
				{
					this.threadDone_ = false;
					this.threadPause_ = true;
					this.thread_ = new Thread(this.ThreadFunc);
					this.thread_.Start();
				}

				this.initialized_ = true;
			}
		}
		/// <summary>
		/// Pauses first so the thread skips work on its next pass. Setting threadDone_ then makes
		/// the loop exit at its next check; the thread is not joined. After that every sender,
		/// receiver and the monitor screen is reset, and a later Initialize can start a new thread.
		/// </summary>
		public void Destroy()
		{
			if (this.initialized_)
			{
				this.SetThreadPause(true);
				lock (ImageDistributionManager.locker)
				{
					this.threadDone_ = true;
				}

				this.ResetForChatSender();
				this.ResetForChatReceiver();

				this.ResetForShareSender();
				this.ResetForShareReceiver();

				this.ResetForMonitorScreen();
				this.initialized_ = false;
			}
		}
		/// <summary>
		/// Holds the locker for the whole pass, so the worker cannot decode into a controller while
		/// its texture is being created or set here.
		/// </summary>
		private void Update()
		{
			lock (ImageDistributionManager.locker)
			{
				if (this.forChatViewingControllers_ != null)
				{
					foreach (ViewingController viewingController in this.forChatViewingControllers_)
					{
						// Retried every frame until IsCompletedSetTexture is true. The texture is
						// created only once, at the controller's own textureSize, and is then set.
						if (!viewingController.IsCompletedSetTexture())
						{
							if (!viewingController.IsCreatedTexture())
							{
								viewingController.CreateTexture(viewingController.textureSize.x, viewingController.textureSize.y);
							}
							viewingController.SetTexture();
						}
						viewingController.Update();
					}
				}
				if (this.forShareViewingControllers_ != null)
				{
					foreach (ViewingController viewingController in this.forShareViewingControllers_)
					{
						if (!viewingController.IsCompletedSetTexture())
						{
							if (!viewingController.IsCreatedTexture())
							{
								viewingController.CreateTexture(viewingController.textureSize.x, viewingController.textureSize.y);
							}
							viewingController.SetTexture();
						}
						viewingController.Update();
					}
				}
				if (this.monitorScreenViewingController_ != null)
				{
					this.monitorScreenViewingController_.Update();
				}
			}
		}

		/// <summary>
		/// Forwards useMode and bitrate unchanged; the default bitrate of 0 is passed on as 0.
		/// </summary>
		public void Setup(CastController.UseMode useMode, int bitrate = 0)
		{
			if (this.castController_ != null)
			{
				this.castController_.Initialize(useMode, bitrate);
			}
		}

		/// <summary>
		/// Destroys the web camera only if it reports initialized, then destroys the cast
		/// controller. ResetForShareSender does the same steps.
		/// </summary>
		public void ResetForChatSender()
		{
			if (this.webCameraController.initialized)
			{
				this.webCameraController.Destroy();
			}
			if (this.castController_ != null)
			{
				this.castController_.Destroy();
			}
		}
		public void ResetForChatReceiver()
		{
			RemoveForChatViewingControllers();
		}

		public void ResetForShareSender()
		{
			if (this.webCameraController.initialized)
			{
				this.webCameraController.Destroy();
			}
			if (this.castController_ != null)
			{
				this.castController_.Destroy();
			}
		}
		/// <summary>
		/// An id of 0 means "all senders". For example, id 5 removes only sender 5's viewing
		/// controller and camera info, while 0 destroys every share controller and clears all
		/// camera info. A sender whose id is 0 therefore cannot be reset alone.
		/// </summary>
		public void ResetForShareReceiver(uint senderAppUserIntId = 0)
		{
			if (senderAppUserIntId != 0)
			{
				RemoveForShareViewingController(senderAppUserIntId);
				RemoveShareWebCameraInfo(senderAppUserIntId);
			}
			else
			{
				RemoveForShareViewingControllers();

				if (shareWebCameraInfos != null)
				{
					shareWebCameraInfos.Clear();
				}
			}
		}

		public void ResetForMonitorScreen()
		{
			if (this.monitorScreenController.initialized)
			{
				this.monitorScreenController.Destroy();
			}
			if (this.castController_ != null)
			{
				this.castController_.Destroy();
			}
			if (this.monitorScreenViewingController_ != null)
			{
				this.monitorScreenViewingController_.Destroy();
				this.monitorScreenViewingController_ = null;
			}
		}

		/// <summary>
		/// Flipping puts the menu below its parent's origin, and unflipping puts it above. For
		/// example, y = 12 becomes −12 when flipped, and y = −12 becomes 12 when not. Repeating the
		/// same call changes nothing.
		/// </summary>
		public void FlipShareCameraPlayerMenu(GameObject viewObject, bool flip)
		{
			if (viewObject != null)
			{
				ShareCameraPlayerMenu shareCameraPlayerMenu = viewObject.GetComponentInChildren<ShareCameraPlayerMenu>();
				if (shareCameraPlayerMenu != null)
				{
					Vector3 pos = shareCameraPlayerMenu.transform.localPosition;
					pos.y = flip ? Mathf.Abs(pos.y) * -1.0f : Mathf.Abs(pos.y);
					shareCameraPlayerMenu.transform.localPosition = pos;
				}
			}
		}

		/// <summary>
		/// Replaces any previous monitor viewer under the lock. The viewer is initialized with
		/// sender id 0 and a fixed 320x240 size, but its texture is created at the given width and
		/// height (240x135 from MonitorScreenController.SetDesViewObject).
		/// </summary>
		public void SetMonitorScreenViewingController(UnityEngine.UI.Image image, int width, int height)
		{
			lock (ImageDistributionManager.locker)
			{
				if (this.monitorScreenViewingController_ != null)
				{
					this.monitorScreenViewingController_.Destroy();
				}

				this.monitorScreenViewingController_ = new ViewingController();

				this.monitorScreenViewingController_.Initialize(0, image, new Vector2Int(320, 240));
				this.monitorScreenViewingController_.CreateTexture(width, height);
				this.monitorScreenViewingController_.SetTexture();
			}
		}

		public void SetThreadPause(bool pause)
		{
			lock (ImageDistributionManager.locker)
			{
				this.threadPause_ = pause;
			}
		}
		/// <summary>
		/// Each pass sleeps 33 ms twice, so one encode and one decode happen about every 66 ms plus
		/// the work time. The encode runs outside the lock, and the decode pass runs inside it.
		/// </summary>
		private void ThreadFunc()
		{
			while (!this.threadDone_)
			{
				// エンコード
				if (!this.threadPause_)
				{
					if (this.castController_ != null)
					{
						this.castController_.Encode();
					}
				}
				Thread.Sleep(33);

				// デコード
				lock (ImageDistributionManager.locker)
				{
					if (!this.threadPause_)
					{
						if (this.forChatViewingControllers_ != null)
						{
							foreach (ViewingController viewingController in this.forChatViewingControllers_)
							{
								viewingController.Decode();
							}
						}
						if (this.forShareViewingControllers_ != null)
						{
							foreach (ViewingController viewingController in this.forShareViewingControllers_)
							{
								viewingController.Decode();
							}
						}
						if (this.monitorScreenViewingController_ != null)
						{
							this.monitorScreenViewingController_.Decode();
						}
					}
				}

				Thread.Sleep(33);
			}
		}
	}
}
