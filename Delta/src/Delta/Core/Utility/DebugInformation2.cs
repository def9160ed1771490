/*
 * Builds an on-screen debug panel that rewrites three Text fields every frame, once Initialize has
 * wired up its child UI. The fields show frame-rate figures, MRS traffic counts read from
 * IWClient, and MMVVEngine traffic counts. Both sets of traffic counters are static totals on
 * IWClient and mmvv.MMVVEngine. Once a second, UpdateMrsRecord and UpdateMmvvRecord copy them into
 * local fields and zero the source, so the panel shows per-second windows. The panel starts hidden
 * behind Button_Appear: three clicks show it with all counters zeroed, and clicking the FPS entry
 * hides it again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace Delta.Core.Utility
{
	public class DebugInformation2 : SingletonMonoBehaviour<DebugInformation2>
	{
        [System.NonSerialized] private int prevScreenWidth_ = 0;
        [System.NonSerialized] private bool initializedScale_ = false;

        public bool initialized { get { return initialized_; } set { initialized_ = value; } }
        private bool initialized_ = false;
        private Vector2 sizeDelta_ = Vector2.zero;
        private Vector2 anchoredPosition_ = Vector2.zero;
        /// <summary>
        /// Counts clicks on Button_Appear; it wraps back to zero when the third click opens the
        /// panel.
        /// </summary>
        private int invokeCounter_ = 0;
        private GameObject Button_Appear_ = null;
        private GameObject ScrollView_ = null;
        private GameObject Content_ = null;
        /// <summary>
        /// These four are replaced in Initialize by lookups under Content_, so values assigned in
        /// the Inspector do not survive.
        /// </summary>
        public Text Fps = null;
        public Text Info1 = null;
        public Text Info2 = null;
		public Text Info3 = null;

        //---

        private float updateTime_ = 0.0f;
        /// <summary>
        /// Once-a-second sample of the one-frame rate, shown in parentheses beside the live
        /// per-frame value.
        /// </summary>
        private string fps_ = "";

        //---

        private const float MrsRecordResetTime = 1.0f;
        /// <summary>
        /// Counts down from MrsRecordResetTime; reaching zero or below triggers the next snapshot
        /// of the IWClient counters.
        /// </summary>
        private float mrsRecordResetTimer_ = 0.0f;
        private uint mrsReadRecordNum_ = 0;
        private uint mrsReadRecordSize_ = 0;
        private uint mrsWriteRecordNum_ = 0;
        private uint mrsWriteRecordSize_ = 0;

        //---
        private const float MmvvRecordResetTime = 1.0f;
        private float mmvvRecordResetTimer = 0.0f;
        private uint mmvvWriteRecordNum = 0;
        private uint mmvvWriteRecordSize = 0;
        private uint mmvvReadRecordNum = 0;
        private uint mmvvReadRecordSize = 0;

        /// <summary>
        /// Reused every frame and cleared before each rebuild of the Info2 text.
        /// </summary>
        private System.Text.StringBuilder mmvvInfo = new System.Text.StringBuilder();

        void Start()
        {
            StartCoroutine(Initialize());
        }

        void Update()
        {
            // Initialize runs synchronously up to its only yield, so initialized is already true
            // by the first Update unless a lookup inside it throws.
            if (!initialized)
            {
                return;
            }

            //### FPS情報を更新 ###//
            updateTime_ += Time.deltaTime;
            if (updateTime_ > 1.0f)
            {
                // At 60 frames per second deltaTime is about 0.0167, so updateTime_ passes 1.0
                // after about 60 frames. Subtracting 1 leaves a small remainder, and fps_ becomes
                // 1/0.0167 ≈ 59.88, formatted as "59.88".
                updateTime_ -= 1;
                fps_ = string.Format("{0:.00}", (1.0f / Time.deltaTime));
            }

            string fpsInfo = "";
            fpsInfo = string.Format("FPS: {0:.00} ({1:.00})\n", (1.0f / Time.deltaTime), fps_);
            fpsInfo += string.Format("TargetFrameRate: {0}", Application.targetFrameRate);
            Fps.text = fpsInfo;

            //### Info1 ###//
            UpdateMrsRecord();

            string info1 = "";

            info1 += string.Format("Ping = {0:0.0000}\n", IWClient.Instance.Ping);
            info1 += string.Format("MRS Read Num = {0}\n", mrsReadRecordNum_);
            info1 += string.Format("MRS Read Size = {0}\n", mrsReadRecordSize_);
            info1 += string.Format("MRS Write Num = {0}\n", mrsWriteRecordNum_);
            info1 += string.Format("MRS Write Size = {0}\n", mrsWriteRecordSize_);
            info1 += string.Format("NumberInRadius10m = {0}\n", RoomInfoManager.Instance.numberInRadius10m);
            // The manager is queried only when an instance exists, and the threshold line is added
            // only for a non-null self avatar with a positive AVATAR_TRANSFORM threshold.
            if (Delta.Network.RealTime.NetworkPlayerManager.HasInstance)
            {
                Delta.Network.RealTime.MunObjSync selfAvatar = Delta.Network.RealTime.NetworkPlayerManager.Instance.SelfAvatar;
                if(selfAvatar != null)
                {
                    double sendTh_transform = selfAvatar.GetSendTimeThreshold(Delta.Network.RealTime.MunObjSync.NearcastType.AVATAR_TRANSFORM);
                    if (sendTh_transform > 0)
                    {
                        info1 += string.Format("SendTimeThreshold = {0}\n", sendTh_transform);
                    }
                }

            }
            Info1.text = info1;

            //### Info2 ###//
            UpdateMmvvRecord();

            mmvvInfo.Clear();

            mmvvInfo.Append("MMVVEngine : \n");
            mmvvInfo.AppendFormat("Last Ping : {0} ms\n", mmvv.MMVVEngine.mmvvPing);
            mmvvInfo.AppendFormat("Write Num : {0} / s\n", mmvvWriteRecordNum);
            mmvvInfo.AppendFormat("Write Size : {0} / s\n", mmvvWriteRecordSize);
            mmvvInfo.AppendFormat("Read Num : {0} / s\n", mmvvReadRecordNum);
            mmvvInfo.AppendFormat("Read Size : {0} / s\n", mmvvReadRecordSize);

            Info2.text = mmvvInfo.ToString();
        }
        

        //+++

        private void UpdateMrsRecord()
        {
            mrsRecordResetTimer_ -= Time.deltaTime;
            if (mrsRecordResetTimer_ <= 0.0f)
            {
                // Snapshot-and-zero: the copied values are what IWClient accumulated over roughly
                // the last second, and zeroing the statics starts the next window.
                mrsRecordResetTimer_ = MrsRecordResetTime;
                mrsReadRecordNum_ = IWClient.mrsReadRecordNum;
                mrsReadRecordSize_ = IWClient.mrsReadRecordSize;
                mrsWriteRecordNum_ = IWClient.mrsWriteRecordNum;
                mrsWriteRecordSize_ = IWClient.mrsWriteRecordSize;
                IWClient.mrsReadRecordNum = 0;
                IWClient.mrsReadRecordSize = 0;
                IWClient.mrsWriteRecordNum = 0;
                IWClient.mrsWriteRecordSize = 0;
            }
        }

        private void ResetMrsRecord()
        {
            // Setting the timer to one frame's deltaTime means the next UpdateMrsRecord call
            // usually drops it to zero or below. It then takes a fresh snapshot almost at once
            // instead of waiting a full second.
            mrsRecordResetTimer_ = Time.deltaTime;
            mrsReadRecordNum_ = 0;
            mrsReadRecordSize_ = 0;
            mrsWriteRecordNum_ = 0;
            mrsWriteRecordSize_ = 0;
            IWClient.mrsReadRecordNum = 0;
            IWClient.mrsReadRecordSize = 0;
            IWClient.mrsWriteRecordNum = 0;
            IWClient.mrsWriteRecordSize = 0;
        }

        private void UpdateMmvvRecord()
        {
            mmvvRecordResetTimer -= Time.deltaTime;

            if (mmvvRecordResetTimer <= 0.0f)
            {
                mmvvRecordResetTimer = MmvvRecordResetTime;
                mmvvWriteRecordNum = mmvv.MMVVEngine.mmvvWriteRecordNum;
                mmvvWriteRecordSize = mmvv.MMVVEngine.mmvvWriteRecordSize;
                mmvvReadRecordNum = mmvv.MMVVEngine.mmvvReadRecordNum;
                mmvvReadRecordSize = mmvv.MMVVEngine.mmvvReadRecordSize;
                mmvv.MMVVEngine.mmvvWriteRecordNum = 0;
                mmvv.MMVVEngine.mmvvWriteRecordSize = 0;
                mmvv.MMVVEngine.mmvvReadRecordNum = 0;
                mmvv.MMVVEngine.mmvvReadRecordSize = 0;
            }

        }

        private void ResetMmvvRecord()
        {
            // Same one-frame timer as ResetMrsRecord, so a fresh MMVV snapshot follows within
            // about a frame.
            mmvvRecordResetTimer = Time.deltaTime;
            mmvvWriteRecordNum = 0;
            mmvvWriteRecordSize = 0;
            mmvvReadRecordNum = 0;
            mmvvReadRecordSize = 0;
            mmvv.MMVVEngine.mmvvWriteRecordNum = 0;
            mmvv.MMVVEngine.mmvvWriteRecordSize = 0;
            mmvv.MMVVEngine.mmvvReadRecordNum = 0;
            mmvv.MMVVEngine.mmvvReadRecordSize = 0;
        }
        //--- ---//

        //---

        public IEnumerator Initialize()
        {
            // Children are found by path; if one is missing, Find returns null and the following
            // .gameObject or GetComponent call throws, leaving initialized false.
            ScrollView_ = transform.Find("Scroll View").gameObject;
            Content_ = transform.Find("Scroll View/Viewport/Content").gameObject;

            //---

            Fps = Content_.transform.Find("FPS/Text").GetComponent<Text>();
            Info1 = Content_.transform.Find("Info1/Text").GetComponent<Text>();
            Info2 = Content_.transform.Find("Info2/Text").GetComponent<Text>();
            Info3 = Content_.transform.Find("Info3/Text").GetComponent<Text>();
            
            // Info3's Text is still looked up, but its entry is hidden.
            Content_.transform.Find("Info3").gameObject.SetActive(false);


            Button_Appear_ = transform.Find("Button_Appear").gameObject;
            Button_Appear_.GetComponent<Button>().onClick.AddListener(
                () =>
                {
                    invokeCounter_++;
                    // On the third click, counters are zeroed and the texts blanked before the
                    // panel appears, so the first figures shown come from a new window.
                    if (invokeCounter_ >= 3)
                    {
                        invokeCounter_ = 0;
                        ResetMrsRecord();
                        Info1.text = "";
						
						ResetMmvvRecord();
						Info2.text = "";

                        ScrollView_.SetActive(true);
                        Button_Appear_.SetActive(false);
                    }
                }
            );

            // Clicking the FPS entry reverses the third-click step, hiding the panel and restoring
            // Button_Appear; the click count was already zeroed when the panel opened.
            Content_.transform.Find("FPS").GetComponent<Button>().onClick.AddListener(
                () =>
                {
                    ScrollView_.SetActive(false);
                    Button_Appear_.SetActive(true);
                }
            );

            //---

            ScrollView_.SetActive(false);
            Button_Appear_.SetActive(true);

            initialized = true;
            yield return null;
        }

        public void UpdateLayout()
        {
            // Needs Initialize to have set Content_. It flushes pending canvas updates, then
            // recomputes the vertical layout and fitted height of Content_.
            Canvas.ForceUpdateCanvases();
            Content_.GetComponent<VerticalLayoutGroup>().CalculateLayoutInputVertical();
            Content_.GetComponent<ContentSizeFitter>().SetLayoutVertical();
        }

        //---
    }
}
