/*
 * Runs a voice chat client that captures microphone audio, optionally cancels echo, encodes it
 * with Opus and casts it over one chosen connection, while decoding incoming packets into
 * per-speaker receive buffers that the audio callback mixes for playback. A single static network
 * thread creates the native context, then in each loop resets member decibels, runs the native
 * update and calls Poll on every registered engine, all under the static locker that the
 * main-thread PollMic and the audio-thread ReadMixedPlaybackSamples also take. Calls must come in
 * order: GlobalInitialize starts the thread, the constructor builds codecs and connection slots,
 * and ConnectToRoom registers the engine and allocates the sample buffers. After that, samples
 * flow from the mic clip to micbuf, encodebuf and the network, and from recvbufs to mixedbufs and
 * the output data. Connections are opened and rejoined by TryEnsureConnection from Poll, and Close
 * sends a leave and unregisters the engine.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Threading;
using UnityEngine.Events;
using System.Text;
using POpusCodec;
using AOT;
using POpusCodec.Enums;

namespace mmvv
{
    /// <summary>
    /// One instance per room session. Several can coexist, up to MMVVEngineNum registered at once,
    /// and they share the static mic clip, clock, codec settings and lock.
    /// </summary>
    public class MMVVEngine
    {
        /// <summary>
        /// The one lock shared by every engine and every thread. The network thread holds it across
        /// the native update and all Poll calls, so PollMic, ReadMixedPlaybackSamples and anything
        /// else that takes it can wait for up to one full network iteration.
        /// </summary>
        private static object locker = new object();

        public enum PlaybackMethod
        {
            Monaural,
            Stereo,
        };

        /// <summary>
        /// Selects which Client send call CastBytes uses. NEARCAST and ECHOBACK also let Poll send
        /// audio without holding a mic slot, while OTHERCAST requires one.
        /// </summary>
        public enum CastMode
        {
            OTHERCAST,
            NEARCAST,
            ECHOBACK,
        };

        /// <summary>
        /// The value 2 is skipped. TryEnsureConnection sets CONNECTING when it opens a connection,
        /// Poll moves a writable CONNECTING connection to JOIN_SENT after sending the join, and
        /// OnJoin sets JOIN_SUCCESS.
        /// </summary>
        public enum State
        {
            CLOSED = 0,
            CONNECTING = 1,
            JOIN_SENT = 3,
            JOIN_SUCCESS = 4,
            LEFT = 5
        }

        /// <summary>
        /// In Sound mode ConnectToRoom allocates all audio buffers and Poll runs the whole capture
        /// and send path; in Video mode no buffers are allocated.
        /// </summary>
        public enum UseMode
        {
            Sound = 0,
            Video = 1,
        }

        /// <summary>
        /// Per-server connection state. The constructor creates one per row of serverInfos, and an
        /// id of -1 means no native connection is open.
        /// </summary>
        public class ConnectionInfo{
            public ConnectionInfo(){
                sender = false;
                id = -1;
                currentUserId = 0;
                lastPingSent = 0;
                pingSeq = 0;
                firstConnectTry = false;
                lastConnectTrialAt = 0;
                connectionTrialIndex = 0;
                currentIpAddress = "";
                currentPortNumber = 0;
                currentConnType = 0;
                serverConfigs = null;
            }
            /// <summary>
            /// Set on exactly one entry, the one picked at random in the constructor. Only that
            /// connection encodes and sends voice, gets an echo hint buffer and has its pending
            /// audio cleared.
            /// </summary>
            public bool sender;
            public long id;
            /// <summary>
            /// The uid the server assigned, recorded in OnJoin. It stays 0 until then, and Poll's
            /// HasMic check and SetCurrentPosition's self update use it.
            /// </summary>
            public uint currentUserId;
            public State state;
            /// <summary>
            /// elapsedTime, in seconds, when the last ping went out. Poll sends at most one ping
            /// per second on each writable connection.
            /// </summary>
            public float lastPingSent;
            public uint pingSeq;
            /// <summary>
            /// False until the first pass of TryEnsureConnection, which then tries at once instead
            /// of waiting for the 2 s retry interval.
            /// </summary>
            public bool firstConnectTry;
            public float lastConnectTrialAt;
            /// <summary>
            /// Counts every attempt, including skipped ones. Taken modulo the serverConfigs length
            /// it walks the configs round robin; with three configs, attempts 0, 1, 2, 3 use
            /// configs 0, 1, 2, 0.
            /// </summary>
            public int connectionTrialIndex;
            public String currentIpAddress;
            public ushort currentPortNumber;
            public Mrs3.MrsConnectionType currentConnType;
            /// <summary>
            /// The fallback list for this connection. An entry whose address is the literal "null"
            /// is filled from serverIp on first use.
            /// </summary>
            public ServerConfig[] serverConfigs;
        };

        /// <summary>
        /// Debug throughput counters. Most fields count per second and are copied into their Prev
        /// field by Update.
        /// </summary>
        public class DebugInfo
        {
            public uint totalCastSent;
            /// <summary>
            /// Ring position 0 to 3 in totalCastSents, advanced once per second by Update.
            /// </summary>
            public uint totalCastSentIndex;
            public uint[] totalCastSents = new uint[4];
            public uint pushSampleNum;
            public uint pushSampleNumPrev;
            public uint clipDataNum;
            public uint clipDataNumPrev;
            public uint clipDataCounter;
            public uint clipDataCounterPrev;
            public uint totalCastSentBytes;
            public uint totalCastSentBytesPrev;
            public uint toSendCounter;
            public uint toSendCounterPrev;
            public uint readMixedPlaybackSamplesCounter;
            public uint readMixedPlaybackSamplesCounterPrev;
            /// <summary>
            /// A running total that Update never resets, unlike the per-second counters.
            /// </summary>
            public uint mixedbufsTotalPushed;
            /// <summary>
            /// Accumulates Time.deltaTime, so Update advances only when it is called from Unity's
            /// frame loop.
            /// </summary>
            float updateTime_;

            /// <summary>
            /// Once per second, the per-second counters are rolled into their Prev fields.
            /// totalCastSents keeps the last four seconds, and the slot for the current second is
            /// cleared.
            /// </summary>
            public void Update()
            {
                updateTime_ += Time.deltaTime;
                if (updateTime_ > 1f)
                {
                    // Subtracting one second instead of resetting to zero keeps the leftover time,
                    // so over many frames the roll-over happens once per second on average.
                    updateTime_ -= 1f;
                    totalCastSents[totalCastSentIndex] = totalCastSent;
                    totalCastSent = 0;
                    totalCastSentIndex = (totalCastSentIndex + 1) % 4;
                    totalCastSents[totalCastSentIndex] = 0;
                    totalCastSentBytesPrev = totalCastSentBytes;
                    totalCastSentBytes = 0;
                    toSendCounterPrev = toSendCounter;
                    toSendCounter = 0;
                    pushSampleNumPrev = pushSampleNum;
                    pushSampleNum = 0;
                    clipDataNumPrev = clipDataNum;
                    clipDataNum = 0;
                    clipDataCounterPrev = clipDataCounter;
                    clipDataCounter = 0;
                    readMixedPlaybackSamplesCounterPrev = readMixedPlaybackSamplesCounter;
                    readMixedPlaybackSamplesCounter = 0;
                }
            }
        }

        /// <summary>
        /// Created in the constructor and never null afterwards. Its length is the number of rows
        /// in serverInfos, or 1 when none were given.
        /// </summary>
        private ConnectionInfo[] connectionInfos_;
        public ConnectionInfo[] connectionInfos
        {
            get
            {
                return connectionInfos_;
            }
        }
        /// <summary>
        /// Returns null for id -1 or when there is no match. An id of -1 means the connection was
        /// never opened or has been closed.
        /// </summary>
        public ConnectionInfo GetConnectionInfo(long id){
            // Any exception during the lookup is logged and the method returns null, as it does
            // when nothing matches.
            try{
                if(id != -1 && connectionInfos_ != null){
                    foreach(ConnectionInfo c in connectionInfos_){
                        if(c != null &&  c.id == id){
                            return c;
                        }
                    }
                }
            }
            catch(System.Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }
        /// <summary>
        /// Index into connectionInfos_ of the sending connection, chosen at random in the
        /// constructor.
        /// </summary>
        public int sendConnectionInfoId = -1;
        /// <summary>
        /// The throwaway instance here is replaced in the constructor by the chosen entry of
        /// connectionInfos_, so after construction it is always one of the array's elements.
        /// </summary>
        ConnectionInfo sendConnectionInfo_ = new ConnectionInfo();
        public ConnectionInfo sendConnectionInfo
        {
            get
            {
                return sendConnectionInfo_;
            }
        }

        /// <summary>
        /// Size of the static engines registry. Any engine registered beyond this count is never
        /// polled.
        /// </summary>
        public const int MMVVEngineNum = 8;
        /// <summary>
        /// Number of remote speakers that can be buffered and mixed at once. Each receive slot i is
        /// paired with decoders[i].
        /// </summary>
        const int RecvBufferMax = 8;
        /// <summary>
        /// The delay and sampling rate are static, so every engine's encoder and decoders use the
        /// values that were current when the engine was constructed, while Poll reads the current
        /// values again to size each Opus frame.
        /// </summary>
        public const POpusCodec.Enums.Delay Default_OpusDelay = POpusCodec.Enums.Delay.Delay40ms;
        public static POpusCodec.Enums.Delay opusDelay = POpusCodec.Enums.Delay.Delay40ms;
        public const POpusCodec.Enums.SamplingRate Default_SamplingRate = POpusCodec.Enums.SamplingRate.Sampling24000;
        /// <summary>
        /// The microphone clip and every SampleBuffer use micFrequency. By default it matches the
        /// 24000 Hz Opus sampling rate, and the 240-sample AEC frame length in Poll assumes that
        /// rate.
        /// </summary>
        public const int Default_MicFrequency = 24000;
        public static POpusCodec.Enums.SamplingRate samplingRate = POpusCodec.Enums.SamplingRate.Sampling24000;
        public static int micFrequency = 24000;
        /// <summary>
        /// Name of the device whose clip is running, or null when none is selected. It is shared by
        /// all engines.
        /// </summary>
        public static string currentMicDevice = null;
        /// <summary>
        /// A 1 s looping clip shared by all engines. It is null while no device is recording, and
        /// ConnectToRoom starts it only if it is null.
        /// </summary>
        static AudioClip clip = null;
        /// <summary>
        /// Seconds during which the mic position has stayed at 0. It resets to 0 whenever new
        /// samples are pushed or the device is changed.
        /// </summary>
        public static float micRecordingPositionStoppedDurationSec = 0;
        /// <summary>
        /// The clip position up to which PollMic has already copied samples. It is set when
        /// recording starts and after each read.
        /// </summary>
        static int lastMicPos;
        /// <summary>
        /// Native context created by the network thread before its loop. TryEnsureConnection, which
        /// runs from Poll on that thread, passes it to every mrs_connect.
        /// </summary>
        static long mrsctx;
        /// <summary>
        /// Read by debug_send_record. When false, selected payload types are sent non-sequenced.
        /// </summary>
        public static bool useSequenced = true;
        /// <summary>
        /// The last measured round-trip time in ms. It is static, so the most recent pong from any
        /// engine overwrites it.
        /// </summary>
        public static ulong mmvvPing = 0;
        /// <summary>
        /// Record counters updated by the static send and read callbacks, so they add up traffic
        /// from every engine.
        /// </summary>
        public static uint mmvvWriteRecordNum = 0;
        public static uint mmvvWriteRecordSize = 0;
        public static uint mmvvReadRecordNum = 0;
        public static uint mmvvReadRecordSize = 0;
        public static bool enableDesktopAudioCapture = false;
        /// <summary>
        /// Gates mic capture in PollMic and the reading of echo hints in Poll. Close sets it to
        /// false.
        /// </summary>
        public bool transmission;
        /// <summary>
        /// Random source for the simulated send loss in CastBytes. The fixed seed makes the drop
        /// pattern repeat from run to run.
        /// </summary>
        Mwc mwc = new Mwc(12345);
        /// <summary>
        /// Raw captured samples pushed by PollMic and drained by Poll, 240 at a time when AEC is
        /// on, or all at once when it is off.
        /// </summary>
        public SampleBuffer micbuf;
        /// <summary>
        /// Mic audio after optional echo cancellation. It waits here until Poll takes it in whole
        /// Opus frames or clears it when not sending.
        /// </summary>
        public SampleBuffer encodebuf;
        /// <summary>
        /// One buffer per remote speaker slot. Each keeps maxJitter samples in reserve, and the
        /// mixer reads only what lies above that reserve.
        /// </summary>
        public SampleBuffer[] recvbufs = new SampleBuffer[RecvBufferMax];
        /// <summary>
        /// Index 0 holds the mono or left mix and index 1 the right mix, both at micFrequency
        /// before resampling.
        /// </summary>
        public SampleBuffer[] mixedbufs = new SampleBuffer[2];
        /// <summary>
        /// Holds the audio that was actually played, as the echo reference when no manager is set.
        /// ReadMixedPlaybackSamples fills it and Poll drains it in 240-sample frames.
        /// </summary>
        public SampleBuffer playedbuf;
        /// <summary>
        /// Default jitter reserve in samples. At 24000 Hz, 8192 samples is about 0.34 s of buffered
        /// audio per speaker.
        /// </summary>
        const int JITTER = 8192;
        private int maxJitter_ = JITTER;
        public bool enableOpus;

        public OpusDecoder[] decoders = new OpusDecoder[RecvBufferMax];
        /// <summary>
        /// The address substituted into any server config whose address is the literal "null" the
        /// first time that config is tried.
        /// </summary>
        public string serverIp = "127.0.0.1";
        bool sendVoiceDataDisabled_;

        AudioClip outclip;
        /// <summary>
        /// Probability from 0 to 1 that CastBytes drops an outgoing packet. At 0, nothing is
        /// dropped.
        /// </summary>
        public float sendLossRate;

        /// <summary>
        /// Used only when there is no manager, since the enableAec3 getter then returns the
        /// manager's setting instead.
        /// </summary>
        [SerializeField] bool enableAec3_ = true;

        [System.Serializable]
        public class AppData
        {
            public string userName = "";
            public bool isMicMuted = false;
            public bool isCamMuted = false;
            public bool isCamFlipH = false;
            public bool isCamFlipV = false;
        };
        /// <summary>
        /// Serialized into appDataByte_ by EncodeAppData. That byte array goes out with every join
        /// and every app data update.
        /// </summary>
        AppData appData_ = new AppData();

        [SerializeField] DebugInfo debugInfo_ = new DebugInfo();

        /// <summary>
        /// elapsedTime at the last per-second statistics update in Poll.
        /// </summary>
        float lastStatUpdated;
        /// <summary>
        /// The per-second rates below are differences between running totals, taken once per second
        /// in Poll. Each last... field holds the total at the previous update.
        /// </summary>
        public ulong lastTotalSamplesRecordedPerSecond;
        public float overallMaxRttJitter;
        public float overallMaxPingLossRate;
        ulong lastTotalSamplesRecorded;
        public ulong lastTotalSamplesReceivedPerSecond;
        ulong lastTotalSamplesReceived;
        public ulong lastTotalSamplesOutClipReadPerSecond;
        ulong lastTotalSamplesOutClipRead;
        /// <summary>
        /// Reported next to totalCastSent in the status text as a sent minus received difference.
        /// </summary>
        public uint totalCastReceived;
        public uint totalCastReceivedBytes;
        public uint totalCastSent;
        public uint totalCastSentBytes;
        /// <summary>
        /// Incremented once per channel in each audio callback where the mixed buffer could not
        /// supply ressss samples.
        /// </summary>
        public uint totalMixedFrameShortage;
        /// <summary>
        /// audibleDistance is sent to the server as the nearcast radius after every successful
        /// join.
        /// </summary>
        public float audibleDistance = 6.0f;
        public float conversationalDistance = 4.0f;
        public bool recvCastVoiceEnabled = true;
        public PlaybackMethod listenerPlaybackMethod = PlaybackMethod.Stereo;
        public Vector3 listenerPos = Vector3.zero;
        public Vector3 listenerAtOrient = Vector3.zero;
        /// <summary>
        /// Static, so it turns the new-speaker fade-in in ReceiveSamples on or off for every
        /// engine.
        /// </summary>
        public static bool recvFadeinEnabled = true;

        /// <summary>
        /// Newest first. rttLogMs[0] is also sent with every ping, so the server receives the last
        /// measured round-trip time.
        /// </summary>
        public uint[] rttLogMs = new uint[20];
        /// <summary>
        /// Sequence numbers of received pongs, newest first. calcPingLossRate looks for gaps
        /// between neighbours.
        /// </summary>
        public uint[] pongSeqLog = new uint[20];
        
        /// <summary>
        /// Counts every float the audio callback asks for, across all channels, including calls
        /// that return early before buffers exist.
        /// </summary>
        ulong outclipReadTotal;

        /// <summary>
        /// Shifts the log by one, dropping the oldest of the 20 entries, and puts the new value at
        /// index 0.
        /// </summary>
        void appendRttMsLog(uint rttms)
        {
            for (int i = rttLogMs.Length - 1; i >= 1; i--)
            {
                rttLogMs[i] = rttLogMs[i - 1];
            }
            rttLogMs[0] = rttms;
        }

        /// <summary>
        /// Zero entries, meaning slots that are not filled yet, are skipped in the sum but still
        /// count in the divisor. The average is therefore low until all 20 pings have arrived.
        /// </summary>
        float calcAverageRtt()
        {
            uint sum = 0;
            for (int i = 0; i < rttLogMs.Length; i++)
            {
                if (rttLogMs[i] != 0)
                {
                    sum += rttLogMs[i];
                }
            }
            // For example, five pongs of 100 ms each and fifteen empty slots give 500 / 20 = 25
            // ms.
            return (sum) / (float)rttLogMs.Length;
        }
        /// <summary>
        /// Mean absolute deviation of the RTT log around its average. Empty zero slots also count
        /// as deviations.
        /// </summary>
        public float calcCurrentRttJitter()
        {
            float avg = calcAverageRtt();
            float mdsum = 0;
            for (int i = 0; i < rttLogMs.Length; i++)
            {
                // The uint entry is converted to float before the subtraction because avg is a
                // float, so the difference cannot wrap. With five 100 ms entries and fifteen
                // zeros, the average is 25 and the deviations sum to 5 * 75 + 15 * 25 = 750,
                // giving 37.5.
                mdsum += Mathf.Abs(rttLogMs[i] - avg);
            }
            float retval = mdsum / rttLogMs.Length;
            // The overall maximum only ever rises; no code here resets it.
            if (retval > overallMaxRttJitter)
            {
                overallMaxRttJitter = retval;
            }
            return retval;
        }
        /// <summary>
        /// Same shift as appendRttMsLog: newest at index 0, and the oldest entry falls off the end.
        /// </summary>
        void appendPongSeqLog(uint seq)
        {
            for (int i = pongSeqLog.Length - 1; i >= 1; i--)
            {
                pongSeqLog[i] = pongSeqLog[i - 1];
            }
            pongSeqLog[0] = seq;
        }
        /// <summary>
        /// Each pair of adjacent entries that is not consecutive counts as one loss. The scan stops
        /// at the first empty slot. The count is divided by 20 even when the log is only partly
        /// filled.
        /// </summary>
        public float calcPingLossRate()
        {
            int lossnum = 0;
            for (int i = 0; i < pongSeqLog.Length - 1; i++)
            {
                if (pongSeqLog[i] == 0)
                {
                    break;
                }
                // The last filled entry is compared with the empty zero slot after it, so it
                // counts as a loss unless its sequence number is 1. For example, 10, 9, 7, 6
                // followed by zeros gives two losses, (9,7) and (6,0), and so 2 / 20 = 0.1.
                if (pongSeqLog[i] != pongSeqLog[i + 1] + 1)
                {
                    lossnum += 1;
                }
            }
            float retval = lossnum / (float)pongSeqLog.Length;
            if (retval > overallMaxPingLossRate)
            {
                overallMaxPingLossRate = retval;
            }
            return retval;
        }

        /// <summary>
        /// Poll returns at once while this is false. The constructor sets it to true as its last
        /// step.
        /// </summary>
        bool initialized_;
        public bool initialized
        {
            get
            {
                return initialized_;
            }
            set
            {
                initialized_ = value;
            }
        }

        /// <summary>
        /// Set by ConnectToRoom and sent by SendJoin as ASCII bytes.
        /// </summary>
        public string appRoomId;
        public string appUserId;

        public AppData appData
        {
            get
            {
                return appData_;
            }
        }
        /// <summary>
        /// The application's numeric user id. It is sent in the join and used as the local member's
        /// appUserIntId in OnJoin.
        /// </summary>
        public uint appUserIntId;
        /// <summary>
        /// True only when every connection is in the given state. An empty array also gives true.
        /// </summary>
        public bool CompareState(State state){
            // connectionInfos_ is never null after construction, so this always has something to
            // iterate over.
            foreach (ConnectionInfo c in connectionInfos_){
                if (c.state != state){
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Re-encodes the app data as UTF-8 JSON and marks it so that Poll sends it on each joined
        /// connection.
        /// </summary>
        public void EncodeAppData(){
            // JsonUtility serializes the public fields of AppData, so the whole record is re-sent
            // even when only one field changed.
            appDataByte_ = System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(appData_));
            updateAppData_ = true;
        }
        /// <summary>
        /// Each setter changes one field and re-encodes everything. The network send happens on the
        /// next Poll, on the network thread.
        /// </summary>
        public void SetUserName(string userName){
            appData_.userName = userName;
            EncodeAppData();
        }
        public void SetIsMicMuted(bool isMicMuted){
            appData_.isMicMuted = isMicMuted;
            EncodeAppData();
        }
        public void SetIsCamMuted(bool isCamMuted){
            appData_.isCamMuted = isCamMuted;
            EncodeAppData();
        }
        public void SetIsCamFlip(bool isCamFlipH, bool isCamFlipV){
            appData_.isCamFlipH = isCamFlipH;
            appData_.isCamFlipV = isCamFlipV;
            EncodeAppData();
        }

        /// <summary>
        /// Native callbacks must be static methods marked with MonoPInvokeCallback so they can be
        /// marshalled under AOT compilation. This one only logs; the join is driven by Poll seeing
        /// the connection become writable.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(Mrs3.MrsConnectCallback))]
        static void on_connect(long conn)
        {
            Debug.Log("on_connect");
        }

        /// <summary>
        /// Counts every incoming record for all engines before Client decodes it.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(Mrs3.MrsReadRecordCallback))]
        static void on_read_record(long conn, byte optbits, ushort payload_type, IntPtr _payload, uint payload_len)
        {
            mmvvReadRecordNum++;
            mmvvReadRecordSize += payload_len;
            Client.readRecordCallback(conn, optbits, payload_type, _payload, payload_len);
        }
        /// <summary>
        /// Closes the native connection but leaves the ConnectionInfo id unchanged. Whether it
        /// reconnects depends on TryEnsureConnection getting a negative writable result for that
        /// id.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(Mrs3.MrsErrorCallback))]
        static void on_error(long conn, Mrs3.MrsErrorCode code)
        {
            Debug.Log("on_error: code:" + code);
            Mrs3.mrs_connection_close(conn);
        }

        UseMode useMode_ = UseMode.Sound;//The MMVV Engine has two different use cases, Sound and Video. This sets the mode to define which mode is running
        public UseMode useMode
        {
            get
            {
                return useMode_;
            }
            set
            {
                useMode_ = value;
            }
        }

        /// <summary>
        /// When a manager is present its setting wins, and the setter only changes the local
        /// fallback.
        /// </summary>
        public bool enableAec3
        {
            get
            {
                if(mmvvEngineManager_ != null){
                    return mmvvEngineManager_.enableAec3;
                }
                return enableAec3_;
            }
            set
            {
                enableAec3_ = value;
            }
        }

        /// <summary>
        /// A linear amplitude from 0 to 1 that is compared with peak values. Simple gain control
        /// and the automatic noise threshold in Poll may rewrite it on every poll.
        /// </summary>
        private float inputThres_ = .02f;
        public const float InputThresDef = 0.02f;
        public float inputThres
        {
            get
            {
                return inputThres_;
            }
            set
            {
                inputThres_ = value;
            }
        }

        /// <summary>
        /// The setter only stores the value for buffers created later. SetMaxJitter also applies it
        /// to existing receive buffers.
        /// </summary>
        public int maxJitter
        {
            get
            {
                return maxJitter_;
            }
            set
            {
                maxJitter_ = value;
            }
        }

        /// <summary>
        /// -100 dB is the starting value and stays in place until Poll sees samples in micbuf.
        /// </summary>
        [NonSerialized] public float lastMicDecibel = -100f;
        [NonSerialized] public float[] lastMixedDecibel = new float[] { -100f, -100f };
        /// <summary>
        /// inputVolRatio, micLevelMultiplier and currentGain are multiplied together as the gain
        /// used when the send frames are converted to 16-bit samples.
        /// </summary>
        public float inputVolRatio = 1f;
        /// <summary>
        /// Applied when the mix is pushed into mixedbufs, so it scales every remote speaker
        /// equally.
        /// </summary>
        public float outputVolRatio = 1f;
        /// <summary>
        /// Zero or below turns off sending completely in Poll.
        /// </summary>
        public float micLevelMultiplier = 1f;
        public float currentGain = 1f;
        /// <summary>
        /// Copied onto the decoder before every decode, so a change takes effect with the next
        /// packet.
        /// </summary>
        public bool enableRepeatOnPacketLoss = true;
        /// <summary>
        /// Room members known from received audio and joins. Entries are added, updated and expired
        /// by the network-thread paths below.
        /// </summary>
        [NonSerialized] public List<RoomMember> members = new List<RoomMember>();
        /// <summary>
        /// Every DeleteRoomMember call appends to this list; this class never removes entries from
        /// it.
        /// </summary>
        [NonSerialized] public List<uint> deletedMemberUIds = new List<uint>();
        /// <summary>
        /// When true, Poll sets toSend to false regardless of the mic slot or cast mode.
        /// </summary>
        public bool sendVoiceDataDisabled
        {
            get
            {
                return sendVoiceDataDisabled_;
            }
            set
            {
                sendVoiceDataDisabled_ = value;
            }
        }
        /// <summary>
        /// Optional. When set, it supplies the AEC, noise suppression and gain control settings,
        /// and it receives the echo reference per sending connection.
        /// </summary>
        private MMVVEngineManager mmvvEngineManager_;
        public MMVVEngineManager mmvvEngineManager
        {
            get
            {
                return mmvvEngineManager_;
            }
        }

        [NonSerialized] public List<uint> participants = new List<uint>();

        /// <summary>
        /// 16 mic slots mirrored from the server by UpdateMicHolders. A user_id of 0 marks a free
        /// slot.
        /// </summary>
        [NonSerialized] public MicHolder_[] micHolders = new MicHolder_[16];

        public bool distanceAttenuationEnabled;
        public float nearcastCircleRadiusOrg;
        public float nearcastCircleRadiusRev;
        public float nearcastCircleRatio;

        /// <summary>
        /// lastFilterReadAbsMax is the peak of the most recent callback. timedFilterRead holds the
        /// highest peak and decays slowly for display.
        /// </summary>
        public float lastFilterReadAbsMax;
        public float timedFilterRead;

        /// <summary>
        /// Invoked through SyncContext, on the context captured by the constructor.
        /// </summary>
        UnityAction onJoinChannel;
        UnityAction onMicHoldersUpdate;

        public Action<MMVVEngine, byte[], ushort, ushort, uint, uint> RecvDataCallback;

        public DebugInfo debugInfo
        {
            get
            {
                return debugInfo_;
            }
        }

        /// <summary>
        /// GlobalInitialize creates and starts a new thread every time it is called.
        /// </summary>
        static Thread networkThread;

        /// <summary>
        /// Must run before any engine connects: the thread it starts creates the native context and
        /// is the only place Poll is called. Aec3.Init sets up one process-wide echo canceller.
        /// </summary>
        public static void GlobalInitialize(bool desktopCapture)
        {
            currentMicDevice = null;
            clip = null;
            networkThreadDone = false;
            networkThread = new Thread(NetworkThreadFunc);
            networkThread.Start();

            enableDesktopAudioCapture = desktopCapture;
            Aec3.Init(Aec3.NoiseSuppressionLevel.HIGH, enableDesktopAudioCapture);
        }
        /// <summary>
        /// Only sets the flag. The thread finishes its current iteration, including the sleep, then
        /// finalizes the native library; nothing waits for it here.
        /// </summary>
        public static void GlobalFinalize()
        {
            networkThreadDone = true;
        }

        /// <summary>
        /// Captured in the constructor. If the engine is built on a thread with no synchronization
        /// context, this is null and the Post calls in OnJoin and UpdateMicHolders throw.
        /// </summary>
        SynchronizationContext SyncContext;

        private uint lastPongSeq;
        /// <summary>
        /// serverInfos is indexed as [connection, fallback config]. Each row becomes one
        /// ConnectionInfo that tries its columns in turn.
        /// </summary>
        public MMVVEngine(UseMode useMode = UseMode.Sound, ServerInfo[,] serverInfos = null, int opusBitrate = 20000, MMVVEngineManager mmvvEngineManager = null)
        {
            useMode_ = useMode;
            mmvvEngineManager_ = mmvvEngineManager;
            // Encoding here ensures appDataByte_ exists before SendJoin ever sends it.
            EncodeAppData();
            Debug.Log("MMVVENgine cons called");

            // Because enableOpus is set to true here, the encoder and decoders are always created;
            // the raw PCM paths run only if the field is cleared later.
            enableOpus = true;
            if (enableOpus)
            {
                encoder = new OpusEncoder(samplingRate, Channels.Mono, opusBitrate, OpusApplicationType.Voip, opusDelay);
                // DTX lets the encoder shrink packets during silence, which matters because Poll
                // keeps encoding zeroed frames while not speaking.
                encoder.DtxEnabled = true;
                for (int i = 0; i < decoders.Length; i++)
                {
                    decoders[i] = new OpusDecoder(samplingRate, Channels.Mono);
                }
            }

            int connectionInfoNum = 1;
            if (serverInfos == null)
            {
                connectionInfos_ = new ConnectionInfo[connectionInfoNum];
                ConnectionInfo connectionInfo = new ConnectionInfo();
                connectionInfos_[0] = connectionInfo;
                connectionInfo.serverConfigs = new ServerConfig[3];
                // Without serverInfos there is a single connection with three fallbacks. All of
                // them use the "null" placeholder, so they connect to serverIp.
                connectionInfo.serverConfigs[0] = new ServerConfig("null", 3478, Mrs3.MrsConnectionType.MRU);
                connectionInfo.serverConfigs[1] = new ServerConfig("null", 3478, Mrs3.MrsConnectionType.WS);
                connectionInfo.serverConfigs[2] = new ServerConfig("null", 80, Mrs3.MrsConnectionType.WS);
            }
            else
            {
                // A rectangular array, so every connection gets the same number of fallback
                // configs.
                connectionInfoNum = serverInfos.GetLength(0);
                connectionInfos_ = new ConnectionInfo[connectionInfoNum];
                for (int i = 0; i < connectionInfos_.Length; i++)
                {
                    ConnectionInfo connectionInfo = new ConnectionInfo();
                    connectionInfos_[i] = connectionInfo;
                    connectionInfo.serverConfigs = new ServerConfig[serverInfos.GetLength(1)];
                    for (int j = 0; j < connectionInfo.serverConfigs.Length; j++)
                    {
                        ServerInfo config = serverInfos[i, j];
                        connectionInfo.serverConfigs[j] = new ServerConfig(config.serverIp, config.portNumber, config.connType);
                    }
                }
            }
            // One connection is picked at random to carry outgoing audio. The others only join,
            // ping and receive.
            sendConnectionInfoId = UnityEngine.Random.Range(0, connectionInfos_.Length);
            sendConnectionInfo_ = connectionInfos_[sendConnectionInfoId];
            sendConnectionInfo_.sender = true;

            // Filling every slot means the mic lookups never meet a null holder.
            for (int i = 0; i < micHolders.Length; i++)
            {
                micHolders[i] = new MicHolder_();
            }

            SyncContext = SynchronizationContext.Current;
            initialized = true;
        }

        /// <summary>
        /// Read by the network loop each iteration. GlobalInitialize clears it and GlobalFinalize
        /// sets it.
        /// </summary>
        static bool networkThreadDone;
        public static bool networkThreadSleepAuto = true;
        public static int networkThreadSleepBaseMS = Default_NetworkThreadSleepBaseMS;
        /// <summary>
        /// Static initializers run in the order they appear, so this starts as the base value of 10
        /// ms.
        /// </summary>
        public static int networkThreadSleepMS = networkThreadSleepBaseMS;
        public static float networkThreadFPS = 0;
        /// <summary>
        /// Engines polled by the network thread. It is read under locker, and RegisterEngine is
        /// called inside the lock in ConnectToRoom.
        /// </summary>
        static MMVVEngine[] engines = new MMVVEngine[MMVVEngineNum];

        /// <summary>
        /// An engine is registered at most once. When all eight slots are taken, it is silently not
        /// registered and the network thread never polls it.
        /// </summary>
        static void RegisterEngine(MMVVEngine e)
        {
            for (int i = 0; i < engines.Length; i++)
            {
                if (engines[i] == e)
                {
                    return;
                }
            }
            for (int i = 0; i < engines.Length; i++)
            {
                if (engines[i] == null)
                {
                    engines[i] = e;
                    Debug.Log("registered engine");
                    return;
                }
            }
        }
        static void UnregisterEngine(MMVVEngine e)
        {
            for (int i = 0; i < engines.Length; i++)
            {
                if (engines[i] == e)
                {
                    engines[i] = null;
                    return;
                }
            }
        }
        /// <summary>
        /// The static callbacks only know a connection id, so this maps it back to the first
        /// registered engine that owns it. An id of -1 never matches.
        /// </summary>
        public static MMVVEngine GetEngineByConn(long connid)
        {
            for (int i = 0; i < engines.Length; i++)
            {
                MMVVEngine mmvve = engines[i];
                if (mmvve == null)
                {
                    continue;
                }
                if (mmvve.GetConnectionInfo(connid) != null)
                {
                    return mmvve;
                }
            }
            return null;
        }

        /// <summary>
        /// Disabled configs are still visited in the round robin, but each one uses up an attempt
        /// without connecting.
        /// </summary>
        public void SkipMRU()
        {
            foreach (ConnectionInfo connectionInfo in connectionInfos_)
            {
                foreach (ServerConfig sconf in connectionInfo.serverConfigs)
                {
                    if (sconf.connType == Mrs3.MrsConnectionType.MRU)
                    {
                        sconf.enabled = false;
                        Debug.Log(String.Format("serverConfig disabled ip:{0} port:{1}", sconf.serverIp, sconf.portNumber));
                    }
                }
            }
        }

        /// <summary>
        /// When a manager is set, Poll overwrites this flag with the manager's value on every poll.
        /// </summary>
        public void EnableGainControl(bool enable)
        {
            enableSimpleGainControl = enable;
        }
        /// <summary>
        /// Seconds left in the send hold. Frames are sent as real audio only while it is above
        /// zero.
        /// </summary>
        public float sendEnabledTimer
        {
            get
            {
                return sendEnabledTimer_;
            }
        }

        /// <summary>
        /// An empty address falls back to a built-in default. Only configs that still hold the
        /// "null" placeholder pick up the new value.
        /// </summary>
        public void SetServerAddress(string ip)
        {
            if (string.IsNullOrEmpty(ip))
            {
                string serverip = "203.0.113.10";
                Debug.Log("mmvv: server ip is not set, using " + serverip);
                ip = serverip;
            }
            serverIp = ip;
            Debug.Log("serverip setting:" + serverIp);
        }

        /// <summary>
        /// An empty name stops the running clip and clears the device. A non-empty name only
        /// records it; recording starts in ConnectToRoom or StartMicDevice, and a clip that is
        /// already running keeps going.
        /// </summary>
        public static void SetMicDevice(string devname)
        {
            lock (locker)
            {
                MMVVEngine.micRecordingPositionStoppedDurationSec = 0;
                if (string.IsNullOrEmpty(devname))
                {
                    if (!string.IsNullOrEmpty(MMVVEngine.currentMicDevice))
                    {
                        if (clip != null)
                        {
                            Microphone.End(MMVVEngine.currentMicDevice);
                            clip = null;
                        }
                        MMVVEngine.currentMicDevice = null;
                    }
                }
                else
                {
                    MMVVEngine.currentMicDevice = devname;
                    Debug.Log("mmvv SetMicDevice devname:" + devname);
                }
            }
        }

        /// <summary>
        /// Does the same as SetMicDevice with an empty name, but without taking locker.
        /// </summary>
        public static void EndMicDevice(){
            MMVVEngine.micRecordingPositionStoppedDurationSec = 0;
            if (!string.IsNullOrEmpty(MMVVEngine.currentMicDevice))
            {
                if (clip != null)
                {
                    Microphone.End(MMVVEngine.currentMicDevice);
                    clip = null;
                }
                MMVVEngine.currentMicDevice = null;
            }
        }

        /// <summary>
        /// Blocks until the device reports a recording position.
        /// </summary>
        public static void StartMicDevice(string deviceName){
            MMVVEngine.currentMicDevice = deviceName;
            Debug.Log("MMVVEngine.StartMicDevice device name:" + deviceName);
            if(!String.IsNullOrEmpty(deviceName)){
                // The clip is a 1 s loop at micFrequency, so its sample count equals micFrequency.
                // PollMic's wrap-around arithmetic depends on that.
                clip = Microphone.Start(deviceName, true, 1, micFrequency);
                iPhoneSpeaker.ForceToSpeaker();
                int pos;
                do
                {
                    pos = Microphone.GetPosition(deviceName);
                    lastMicPos = pos;
                } while (pos < 0);

                Debug.Log("mmvv started mic:" + deviceName + " micpos:" + lastMicPos + " freq:" + clip.frequency + " chan:" + clip.channels);
            }
        }
        
        public bool IsTransmitting()
        {
            return transmission;
        }

        /// <summary>
        /// Updates the local member's position even when a connection is not writable, and sends it
        /// only where the connection is writable.
        /// </summary>
        public bool SetCurrentPosition(Vector3 pos)
        {
            // Counts the connections that accepted the update, for the return value.
            int numSent = 0;
            foreach (ConnectionInfo connectionInfo in connectionInfos_)
            {
                currentPos = pos;

                // update my pos by myself
                UpdateRoomMemberPosition(connectionInfo.currentUserId, pos);

                lock (locker)
                {
                    // The position is sent only on writable connections, in tenths of a unit,
                    // truncated toward zero.
                    if (Mrs3.mrs_connection_is_writable(connectionInfo.id, 1024) > 0)
                    {
                        Client.send_update_position(connectionInfo.id, (int)(currentPos.x * 10), (int)(currentPos.y * 10), (int)(currentPos.z * 10));
                        numSent += 1;
                    }
                }
            }
            // True only if the position reached every connection.
            return connectionInfos_.Length == numSent;
        }
        public void SetDistanceAttenuationEnabled(bool distanceAttenuationEnabled){
            this.distanceAttenuationEnabled = distanceAttenuationEnabled;
        }
        public void SetListenerProperties(float audibleDistance, float conversationalDistance){
            this.audibleDistance = audibleDistance;
            this.conversationalDistance = conversationalDistance;
        }
        public void SetRecvCastVoiceEnabled(bool recvCastVoiceEnabled){
            this.recvCastVoiceEnabled = recvCastVoiceEnabled;
        }
        public void SetListenerPlaybackMethod(PlaybackMethod listenerPlaybackMethod){
            this.listenerPlaybackMethod = listenerPlaybackMethod;
        }
        public void SetListenerPosition(Vector3 listenerPos, Vector3 listenerAtOrient){
            this.listenerPos = listenerPos;
            this.listenerAtOrient = listenerAtOrient;
        }

        /// <summary>
        /// Both ids are checked before any state changes, so a failed call leaves the engine
        /// untouched.
        /// </summary>
        public void ConnectToRoom(string app_room_id, string app_user_id, uint app_user_int_id)
        {
            Debug.Log("CCCHCHCH:" + enableNearcastPositionChanged);
            if (string.IsNullOrEmpty(app_room_id))
            {
                throw new Exception("invaid room id");
            }
            if (string.IsNullOrEmpty(app_user_id))
            {
                throw new Exception("invalid user id");
            }

            lock (locker)
            {
                appRoomId = app_room_id;
                appUserId = app_user_id;
                appUserIntId = app_user_int_id;
                RegisterEngine(this);

                Debug.LogFormat("ConnectToRoom()\nappRoomId={0}\nappUserId={1}\nappUserIntId={2}", appRoomId, appUserId, appUserIntId);

                // The clip is static, so a second engine joining while a clip is running reuses it
                // instead of starting the device again.
                if (MMVVEngine.currentMicDevice != null)
                {
                    if (clip == null)
                    {
                        clip = Microphone.Start(MMVVEngine.currentMicDevice, true, 1, micFrequency);
                        iPhoneSpeaker.ForceToSpeaker();
                        int pos;
                        do
                        {
                            pos = Microphone.GetPosition(MMVVEngine.currentMicDevice);
                            lastMicPos = pos;
                        } while (pos < 0);
                        Debug.Log("mmvv started mic:" + MMVVEngine.currentMicDevice + " micpos:" + lastMicPos + " freq:" + clip.frequency + " chan:" + clip.channels);
                    }
                }
                else
                {
                    Debug.Log("mmvv start without microphone.");
                }

                if (useMode == UseMode.Sound)
                {
                    // 48000 samples is 2 s at the default 24000 Hz mic rate, for every buffer
                    // created here.
                    const int bufferSize = 48000;
                    micbuf = new SampleBuffer(bufferSize, micFrequency);
                    encodebuf = new SampleBuffer(bufferSize, micFrequency);
                    for (int i = 0; i < recvbufs.Length; i++)
                    {
                        // With a single connection, a receive slot is reserved for only 0.1 s
                        // after its speaker goes quiet.
                        recvbufs[i] = new SampleBuffer(bufferSize, micFrequency, maxJitter_);
                        if (connectionInfos_ != null && connectionInfos_.Length == 1)
                        {
                            recvbufs[i].persistenceTime = 0.1f;
                        }
                    }
                    for (int i = 0; i < mixedbufs.Length; i++)
                    {
                        mixedbufs[i] = new SampleBuffer(bufferSize, micFrequency);
                    }
                    playedbuf = new SampleBuffer(bufferSize, micFrequency);
                    // Playback resamples by the ratio of output rate to mic rate in
                    // ReadMixedPlaybackSamplesNeedLock.
                    if (AudioSettings.outputSampleRate != micFrequency)
                    {
                        Debug.Log("system sample rate is different! :" + AudioSettings.outputSampleRate);
                    }
                }
                // Cached so the audio callback does not query AudioSettings itself. It is set in
                // both use modes.
                audioSettingsOutputSampleRate = AudioSettings.outputSampleRate;
                Debug.Log("ConnectToRoom: AudioSettings.outputSampleRate:" + audioSettingsOutputSampleRate);
            }
        }
        /// <summary>
        /// Changes the jitter reserve of every existing receive buffer under the lock, so the mixer
        /// sees the new value right away.
        /// </summary>
        public void SetMaxJitter(int maxJitter)
        {
            lock (locker)
            {
                maxJitter_ = maxJitter;
                if (recvbufs != null)
                {
                    for (int i = 0; i < recvbufs.Length; i++)
                    {
                        var buf = recvbufs[i];
                        if (buf != null)
                        {
                            buf.jitterLen = maxJitter;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each connection retries at most every 2 s. Each attempt moves to the next entry in
        /// serverConfigs. A disabled entry or an entry without an address consumes an attempt
        /// without connecting. The very first call always tries.
        /// </summary>
        public void TryEnsureConnection(){
            foreach (ConnectionInfo connectionInfo in connectionInfos_){
                if (elapsedTime > (connectionInfo.lastConnectTrialAt + 2f) || !connectionInfo.firstConnectTry)
                {
                    connectionInfo.firstConnectTry = true;
                    connectionInfo.lastConnectTrialAt = elapsedTime;

                    // A negative writable result is taken to mean the connection is unusable and
                    // must be reopened. This includes the initial id of -1.
                    if (Mrs3.mrs_connection_is_writable(connectionInfo.id, 1024) < 0)
                    {
                        Debug.Log("conn: " + connectionInfo.id + " is not available, (re)connect. trialIndex:" + connectionInfo.connectionTrialIndex);
                        int tryind = connectionInfo.connectionTrialIndex % connectionInfo.serverConfigs.Length;
                        ServerConfig config = connectionInfo.serverConfigs[tryind];
                        if (!config.enabled)
                        {
                            connectionInfo.connectionTrialIndex++;
                            Debug.Log("skipping disabled serverConfig. " + config.portNumber + " , " + config.connType);
                            // Returning ends the whole pass, so connections after this one are not
                            // checked until the next call.
                            return;
                        }
                        if (String.IsNullOrEmpty(config.serverIp) || config.serverIp =="0.0.0.0")
                        {
                            connectionInfo.connectionTrialIndex++;
                            return;
                        }

                        // The placeholder "null" is replaced by serverIp on first use. The
                        // replacement is written into the config, so later changes to serverIp are
                        // not picked up by that entry.
                        if (config.serverIp == "null")
                        {
                            config.serverIp = serverIp;
                        }
                        // The id returned here replaces the previous one. The callbacks are
                        // registered on the new id right after.
                        connectionInfo.id = Mrs3.mrs_connect(mrsctx, (int)config.connType, config.serverIp, config.portNumber, 2000, 2 * 1024 * 1024, 2 * 1024 * 1024);
                        connectionInfo.currentIpAddress = config.serverIp;
                        connectionInfo.currentPortNumber = config.portNumber;
                        connectionInfo.currentConnType = config.connType;
                        Debug.Log("mrs_connect: ctx:" + mrsctx + " conn:" + connectionInfo.id.ToString("X") + " conntype:" + config.connType + " portnum:" + config.portNumber);
                        // The index moves on after every real attempt as well, so if this
                        // connection later becomes unusable the next try uses the next config.
                        connectionInfo.connectionTrialIndex++;

                        Mrs3.mrs_set_connect_callback(connectionInfo.id, on_connect);
                        Mrs3.mrs_set_disconnect_callback(connectionInfo.id, on_disconnect);
                        // send_func is static, so every engine shares this record sender.
                        Client.send_func = debug_send_record;
                        Mrs3.mrs_set_read_record_callback(connectionInfo.id, on_read_record);
                        Mrs3.mrs_set_error_callback(connectionInfo.id, on_error);
                        // Poll sends the join once the connection becomes writable in this state.
                        connectionInfo.state = State.CONNECTING;
                        connectionInfo.lastConnectTrialAt = elapsedTime;

                        if (mmvvEngineManager_ != null && connectionInfo.sender)
                        {
                            // Only the sending connection gets an echo hint buffer, keyed by its
                            // new id.
                            mmvvEngineManager_.CreateEchoCancellerHintSampleBuffer(connectionInfo.id);
                        }
                    }
                }
            }
        }
        DateTime dt;
        /// <summary>
        /// A static clock in seconds, advanced only by the network thread. Pings, retries,
        /// statistics and member expiry all use it.
        /// </summary>
        private static float elapsedTime = 0;
        [MonoPInvokeCallback(typeof(Mrs3.MrsDisconnectCallback))]
        static void on_disconnect(long conn)
        {
            Debug.Log("on_disconnect");
        }
        [MonoPInvokeCallback(typeof(Mrs3.MrsSendRecordFunction))]
        static bool debug_send_record(long conn, byte options, ushort payload_type, byte[] payload, uint payload_len)
        {
            mmvvWriteRecordNum++;
            mmvvWriteRecordSize += payload_len;
            // When sequencing is off, these payload types are sent non-sequenced with option bit
            // 4.
            if (!useSequenced)
            {
                if (payload_type == 6 ||
                    payload_type == 7 ||
                    payload_type == 21 ||
                    payload_type == 8 ||
                    payload_type == 1)
                {
                    options |= 4; // SEND_NONSEQUENCED
                }
            }

            // A failed send is logged and returned to Client; nothing is retried here.
            bool send_record_retval = Mrs3.mrs_send_record(conn, options, payload_type, payload, payload_len);
            if (!send_record_retval)
            {
                Debug.Log("cant send");
            }
            return send_record_retval;
        }
        /// <summary>
        /// Entry point for the audio callback. It takes locker, so playback can wait while the
        /// network thread is inside its locked section.
        /// </summary>
        public void ReadMixedPlaybackSamples(float[] data, int channels)
        {
            lock (locker)
            {
                ReadMixedPlaybackSamplesNeedLock(data, channels);
            }
        }
        /// <summary>
        /// The caller must hold locker. This method mixes all receive buffers into mixedbufs at the
        /// mic rate, then copies the mix into the audio callback's data at the output rate. It
        /// returns early, after counting the read, if any mixed buffer has not been created yet,
        /// which is the case before ConnectToRoom.
        /// </summary>
        void ReadMixedPlaybackSamplesNeedLock(float[] data, int channels)
        {
            // Counted before the early returns, so the output read rate is reported even before
            // the engine has joined.
            outclipReadTotal += (ulong)data.Length;
            if (mixedbufs == null)
            {
                return;
            }
            for (int i = 0; i < mixedbufs.Length; i++)
            {
                if (mixedbufs[i] == null)
                {
                    return;
                }
            }
            debugInfo.readMixedPlaybackSamplesCounter++;
            for (int i = 0; i < mixedbufs.Length; i++)
            {
                // Timed updates run once per callback, before any buffer is read.
                mixedbufs[i].UpdateTimed();
            }
            for (int i = 0; i < recvbufs.Length; i++)
            {
                recvbufs[i].UpdateTimed();
            }
            float resamplingRatio = 1;

            // ressss is the number of mic-rate samples needed to fill one output channel. For
            // example, a 48000 Hz output with a 24000 Hz mic gives a ratio of 2, so 2048 stereo
            // floats become 1024 frames and 512 samples.
            resamplingRatio = (float)audioSettingsOutputSampleRate / micFrequency;
            // With 44100 Hz output, 2 channels and 2048 floats, the ratio is 1.8375 and ressss is
            // (int)(1024 / 1.8375) = 557.
            int ressss = (int)(data.Length / channels / resamplingRatio);

            // Shared by the mono and stereo branches. It stays false if every speaker contributed
            // only zeros.
            bool pushed = false;

            // Test mode that keeps slot 0 topped up with a reference signal whenever it holds
            // fewer than 2048 samples.
            if (enableDebugRefSound)
            {
                if (recvbufs[0].GetUsed() < 2048)
                {
                    float[] debugSamples = new float[2048];
                    for (int i = 0; i < 2048; i++)
                    {
                        debugSamples[i] = DebugRefSound.GetNextSample();
                    }
                    recvbufs[0].PushSamples(debugSamples, 0, 2048, 1.0f, (ushort)0);
                }
            }
            if (channels == 1)
            {
                // If the mix buffer lacks room for a whole block, no mixing happens this callback
                // and the read below drains what is already there.
                if (mixedbufs[0].GetSpace() >= ressss)
                {
                    float[] sd = new float[ressss];
                    for (int i = 0; i < recvbufs.Length; i++)
                    {
                        var rb = recvbufs[i];
                        // Only audio above the jitter reserve can be consumed, so jitterLen
                        // samples always stay buffered to absorb late packets.
                        var currentUsed = rb.GetUsed() - rb.jitterLen;
                        if (currentUsed > 0)
                        {
                            // Quiet 512-sample blocks at the head of the buffer are dropped until
                            // a block at or above InputThresDef is reached. This lets a backlog of
                            // silence drain instead of adding delay before speech.
                            int numTry = currentUsed / 512;
                            // For example, 1300 samples above the reserve allow 2 checks of 512.
                            // The check stops at the first block that is loud enough.
                            for (int j = 0; j < numTry; j++)
                            {
                                int size = 512;
                                if(currentUsed >= size){
                                    float[] dbg = rb.GetSamples(0, size);
                                    if (dbg != null)
                                    {
                                        if (Util.DecibelToLinear((float)SampleBuffer.CalcDecibel(dbg)) < InputThresDef)
                                        {
                                            rb.ShiftSamplesWithJitter(size, false);
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // Reports the sequence number at the head of this speaker's buffer, or 0
                        // when no sync data is queued.
                        if(mmvvEngineManager_ != null && mmvvEngineManager_.SetSeqNumOvertaking != null)
                        {
                            if(rb.syncDatas.Count > 0)
                            {
                                mmvvEngineManager_.SetSeqNumOvertaking(rb.speakerAppIntId, rb.syncDatas[0].seqnum);
                            }
                            else
                            {
                                mmvvEngineManager_.SetSeqNumOvertaking(rb.speakerAppIntId, 0);
                            }
                        }
                        // A null result adds nothing, so a speaker who has fallen behind is simply
                        // absent from this block.
                        float[] dec = rb.ShiftSamplesWithJitter(ressss, false);
                        if (dec != null)
                        {

                            for (int l = 0; l < ressss; l++)
                            {
                                if (dec[l] != 0){
                                    pushed = true;
                                }
                                // Each speaker is weighted by the volume that was set on its last
                                // received packet. The sum is not clipped here.
                                sd[l] += dec[l] * rb.monauralVolume;
                            }
                        }
                    }
                    // The mix is pushed only if some speaker contributed a non-zero sample. An
                    // all-silent mix leaves mixedbufs untouched, and the read below then counts a
                    // shortage.
                    if (pushed)
                    {
                        mixedbufs[0].PushSamples(sd, 0, ressss, outputVolRatio, 0);
                        debugInfo.mixedbufsTotalPushed += (uint)ressss;
                    }
                    lastMixedDecibel[0] = (float)mixedbufs[0].CalcDecibel();
                    lastMixedDecibel[1] = lastMixedDecibel[0];
                }
            }
            else if (channels == 2)
            {
                // Stereo mixing needs room for a whole block in both channel buffers.
                if (mixedbufs[0].GetSpace() >= ressss && mixedbufs[1].GetSpace() >= ressss)
                {
                    float[] sdl = new float[ressss];
                    float[] sdr = new float[ressss];
                    for (int i = 0; i < recvbufs.Length; i++)
                    {
                        var rb = recvbufs[i];
                        var currentUsed = rb.GetUsed() - rb.jitterLen;
                        if (currentUsed > 0)
                        {
                            int numTry = currentUsed / 512;
                            for (int j = 0; j < numTry; j++)
                            {
                                int size = 512;
                                if(currentUsed >= size){ 
                                    float[] dbg = rb.GetSamples(0, size);
                                    if (dbg != null)
                                    {
                                        if (Util.DecibelToLinear((float)SampleBuffer.CalcDecibel(dbg)) < InputThresDef)
                                        {
                                            rb.ShiftSamplesWithJitter(size, false);
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        if(mmvvEngineManager_ != null && mmvvEngineManager_.SetSeqNumOvertaking != null)
                        {
                            if(rb.syncDatas.Count > 0)
                            {
                                mmvvEngineManager_.SetSeqNumOvertaking(rb.speakerAppIntId, rb.syncDatas[0].seqnum);
                            }
                            else
                            {
                                mmvvEngineManager_.SetSeqNumOvertaking(rb.speakerAppIntId, 0);
                            }
                        }
                        float[] dec = rb.ShiftSamplesWithJitter(ressss, false);
                        if (dec != null)
                        {
                            for (int l = 0; l < ressss; l++)
                            {
                                if (dec[l] != 0){
                                    pushed = true;
                                }
                                // The stereo volumes from the speaker's last packet pan the same
                                // decoded sample into the left and right mixes.
                                sdl[l] += dec[l] * rb.stereoVolumes[0];
                                sdr[l] += dec[l] * rb.stereoVolumes[1];
                            }
                        }
                    }
                    if (pushed)
                    {
                        mixedbufs[0].PushSamples(sdl, 0, ressss, outputVolRatio, 0);
                        mixedbufs[1].PushSamples(sdr, 0, ressss, outputVolRatio, 0);
                        debugInfo.mixedbufsTotalPushed += (uint)ressss;
                    }
                    lastMixedDecibel[0] = (float)mixedbufs[0].CalcDecibel();
                    lastMixedDecibel[1] = (float)mixedbufs[1].CalcDecibel();
                }
            }

            if (lastFilterReadAbsMax > timedFilterRead)
            {
                timedFilterRead = lastFilterReadAbsMax;
            }
            else
            {
                // Decays the displayed peak by 5% per callback whenever it is not being exceeded.
                timedFilterRead *= 0.95f;
            }
            // read holds the left or mono block and readother the right block. Their null states
            // decide the echo reference path below.
            float[] read = null;
            float[] readother = null;
            if (channels >= 1)
            {
                float readabsmax = 0f;
                read = mixedbufs[0].ShiftSamples(ressss, true);
                if (read != null)
                {
                    // Only every channels-th float is written here, and with more than two
                    // channels the extra channels keep whatever the caller supplied.
                    for (int i = 0; i < data.Length / channels; i++)
                    {
                        // Nearest-sample upsampling: each output frame repeats the mic-rate sample
                        // at i / ratio. No interpolation is done.
                        int ii = (int)(i / resamplingRatio);
                        // Guards against the frame count exceeding ressss times the ratio after
                        // rounding. The remaining frames keep their previous contents.
                        if (ii >= read.Length)
                        {
                            break;
                        }
                        float v = read[ii];
                        if (Mathf.Abs(v) > readabsmax)
                        {
                            readabsmax = Mathf.Abs(v);
                        }
                        data[i * channels] = v;
                    }
                }
                else
                {
                    // On a shortage this channel's output data is left as the caller passed it in.
                    totalMixedFrameShortage++;
                }
                lastFilterReadAbsMax = readabsmax;
            }
            if (channels >= 2)
            {
                float readabsmax = 0f;
                readother = mixedbufs[1].ShiftSamples(ressss, true);
                if (readother != null)
                {
                    for (int i = 0; i < data.Length / channels; i++)
                    {
                        int ii = (int)(i / resamplingRatio);
                        if (ii >= readother.Length)
                        {
                            break;
                        }
                        float v = readother[ii];
                        if (Mathf.Abs(v) > readabsmax)
                        {
                            readabsmax = Mathf.Abs(v);
                        }
                        data[i * channels + 1] = v;
                    }
                }
                else
                {
                    totalMixedFrameShortage++;
                }
                // When there are two channels, the right channel's peak overwrites the left
                // channel's.
                lastFilterReadAbsMax = readabsmax;
            }
            // The audio that was actually played is fed back as the echo reference. A manager
            // routes it per sender connection; without a manager it goes to playedbuf, which Poll
            // consumes.
            if (enableAec3)
            {
                // Mix into playedbuf for AEC3 
                if (readother == null)
                {
                    // A mono callback sends the single mixed channel as the echo reference,
                    // unchanged.
                    if (read != null)
                    {
                        if(mmvvEngineManager_ != null)
                        {
                            mmvvEngineManager_.PushEchoCancellerHintSamples(sendConnectionInfo_.id, read, 0, read.Length);
                        }
                        else{
                            playedbuf.PushSamples(read, 0, read.Length);
                        }
                    }
                }
                else
                {
                    if (read != null)
                    {
                        for (int i = 0; i < read.Length; i++)
                        {
                            // Stereo is downmixed in place into readother by averaging the two
                            // channels. The right-channel samples are therefore altered after they
                            // have already been copied to data.
                            readother[i] += read[i];
                            readother[i] /= 2f;
                        }
                        if(mmvvEngineManager_ != null)
                        {
                            mmvvEngineManager_.PushEchoCancellerHintSamples(sendConnectionInfo_.id, readother, 0, readother.Length);
                        }
                        else{
                            playedbuf.PushSamples(readother, 0, readother.Length);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs for the whole process on its own thread. Every engine's Poll and the native update
        /// run under the shared static lock, so audio reads, mic polling and network callbacks
        /// never touch the buffers at the same time as this loop. The loop exits only after
        /// GlobalFinalize sets networkThreadDone, and then it finalizes the native library.
        /// </summary>
        static void NetworkThreadFunc()
        {
            // The native library is set up on this thread, so all native calls that follow come
            // from the same thread.
            Mrs3.mrs_initialize();
            mrsctx = Mrs3.mrs_context_create(8, 0);
            DateTime lastLoopAt = DateTime.Now;
            DateTime lastFpsUpdatedAt = DateTime.Now;
            while (!networkThreadDone)
            {
                DateTime now = DateTime.Now;
                TimeSpan span = now - lastLoopAt;
                // Wall-clock time in seconds, measured between iterations, advances the shared
                // clock whether or not any engine is registered.
                elapsedTime += (float)span.TotalMilliseconds / 1000f;
                lastLoopAt = now;
                lock (locker)
                {
                    for (int i = 0; i < engines.Length; i++)
                    {
                        MMVVEngine mmvve = engines[i];
                        if (mmvve != null)
                        {
                            // Member decibels are reset before the native update so that each
                            // member's reading reflects only the packets received during this
                            // iteration.
                            mmvve.ClearMemberCurrentDecibel();
                        }
                    }
                    // Runs with the lock held, so any engine callbacks it triggers see the buffers
                    // in a consistent state.
                    Mrs3.mrs_update();
                    for (int i = 0; i < engines.Length; i++)
                    {
                        MMVVEngine mmvve = engines[i];
                        if (mmvve != null)
                        {
                            mmvve.Poll();
                        }
                    }
                }
                if (networkThreadSleepAuto)
                {
                    span = DateTime.Now - lastLoopAt;
                    // Sleeps for whatever is left of the base period after the work is done. For
                    // example, with a 10 ms base and 3 ms of work it sleeps 7 ms. The sleep never
                    // goes below 5 ms, even when the work overran the base.
                    networkThreadSleepMS = (int)(networkThreadSleepBaseMS - span.TotalMilliseconds);
                    if (networkThreadSleepMS < 5)
                    {
                        networkThreadSleepMS = 5;
                    }
                }
                else
                {
                    networkThreadSleepMS = networkThreadSleepBaseMS;
                }
                Thread.Sleep(networkThreadSleepMS);
                // Seconds is the whole-seconds part of the span, which is at least 1 once a full
                // second has passed since the last FPS update.
                if ((DateTime.Now - lastFpsUpdatedAt).Seconds >= 1f)
                {
                    lastFpsUpdatedAt = DateTime.Now;
                    // lastLoopAt was taken before the lock and the sleep, so this measures one
                    // full iteration including the sleep. networkThreadFPS is the reciprocal of
                    // that iteration time.
                    double loopSec = (DateTime.Now - lastLoopAt).TotalSeconds;
                    if (loopSec > 0)
                    {
                        networkThreadFPS = (float)(1 / loopSec);
                    }
                    else
                    {
                        networkThreadFPS = 0;
                    }
                }
            }
            // Runs only after the loop exits, so connections must be closed before GlobalFinalize
            // to send their leaves.
            Mrs3.mrs_finalize();
            Debug.Log("networkThreadFunc finished");
        }

        /// <summary>
        /// Copies newly recorded samples from the looping clip into micbuf and updates the send and
        /// persistence timers. It uses Time.deltaTime, so it must be called from Unity's frame
        /// loop.
        /// </summary>
        public void PollMic()
        {
            lock (locker)
            {
                if (micbuf == null)
                {
                    return;
                }
                // clip is tested with Unity's object truth test, so a destroyed clip also skips
                // capture.
                if (IsTransmitting() && clip)
                {
                    // The sine test tone is mixed into the captured samples only when
                    // debugSineWave is set.
                    float sineVol = 0.2f;
                    int pos = Microphone.GetPosition(currentMicDevice);
                    // The mic clip is a 1 s looping buffer, so its length equals micFrequency. A
                    // negative diff means the write position wrapped. In that case the tail from
                    // lastMicPos to the end is pushed first, then the head up to pos.
                    int diff = pos - lastMicPos;
                    // The whole clip is copied on every call, then only the region between
                    // lastMicPos and pos is pushed.
                    float[] samples = new float[clip.samples * clip.channels];
                    if (samples.Length != 0)
                    {
                        clip.GetData(samples, 0);
                        debugInfo.clipDataNum += (uint)samples.Length;
                        debugInfo.clipDataCounter++;
                    }
                    // The stall duration only grows while the position sits at 0, which usually
                    // means the device stopped recording.
                    if (diff == 0 || samples.Length == 0)
                    {
                        if (pos == 0)
                        {
                            micRecordingPositionStoppedDurationSec += Time.deltaTime;
                        }
                    }
                    else if (diff < 0)
                    {
                        // For example, with lastMicPos 23500 and pos 500 at 24000 Hz, 500 tail
                        // samples are pushed, then 500 head samples.
                        int tailLen = micFrequency - lastMicPos;
                        if (debugSineWave)
                        {
                            for (int i = 0; i < tailLen; i++)
                            {
                                samples[lastMicPos + i] += GenerateNextSine(sineVol);
                            }
                        }
                        debugInfo.pushSampleNum += (uint)tailLen;
                        micbuf.PushSamples(samples, lastMicPos, tailLen, 1f, 0);
                        if (debugSineWave)
                        {
                            for (int i = 0; i < pos; i++)
                            {
                                samples[i] += GenerateNextSine(sineVol);
                            }
                        }
                        debugInfo.pushSampleNum += (uint)pos;
                        micbuf.PushSamples(samples, 0, pos, 1f, 0);
                        micRecordingPositionStoppedDurationSec = 0;
                    }
                    else if (diff > 0)
                    {
                        if (debugSineWave)
                        {
                            for (int i = 0; i < diff; i++)
                            {
                                samples[lastMicPos + i] += GenerateNextSine(sineVol);
                            }
                        }
                        micbuf.PushSamples(samples, lastMicPos, diff, 1f, 0);
                        debugInfo.pushSampleNum += (uint)diff;
                        micRecordingPositionStoppedDurationSec = 0;
                    }
                    // Recorded even when nothing was pushed, so the next call starts from the
                    // current position.
                    lastMicPos = pos;
                }
                // Uses the raw mic peak, before AEC, to rearm the send hold.
                if (micbuf.timedMax > inputThres)
                {
                    sendEnabledTimer_ = SendEnabledTime;
                }
                else if (sendEnabledTimer_ > 0)
                {
                    // Outside a hold, the timer counts down by frame time and stops at zero.
                    sendEnabledTimer_ -= Time.deltaTime;
                    if (sendEnabledTimer_ < 0)
                    {
                        sendEnabledTimer_ = 0;
                    }
                }
                // Counts down how long each receive buffer stays reserved for its speaker after
                // that speaker's last loud packet.
                foreach (SampleBuffer rb in recvbufs)
                {
                    if (rb.persistenceTimer > 0)
                    {
                        rb.persistenceTimer -= Time.deltaTime;
                        if (rb.persistenceTimer <= 0)
                        {
                            rb.persistenceTimer = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called from the network thread while locker is held. Video mode only keeps the
        /// connection, pings, join and app data alive; it does not handle any audio.
        /// </summary>
        public void Poll()
        {
            // Runs once per network iteration for each registered engine, with locker already held
            // by the caller.
            if (!initialized)
            {
                return;
            }
            if (useMode == UseMode.Video)
            {
                TryEnsureConnection();
                foreach (ConnectionInfo connectionInfo in connectionInfos_)
                {
                    if (Mrs3.mrs_connection_is_writable(connectionInfo.id, 1024) > 0)
                    {
                        if (elapsedTime > connectionInfo.lastPingSent + 1f)
                        {
                            connectionInfo.lastPingSent = elapsedTime;
                            connectionInfo.pingSeq++;
                            // The ping carries the sequence number, the send time in ms on the
                            // elapsedTime clock, and the latest RTT. ReceivePong uses the
                            // timestamp to compute the round trip.
                            Client.send_ping(connectionInfo.id, connectionInfo.pingSeq, (ulong)(connectionInfo.lastPingSent * 1000f), rttLogMs[0]);
                        }
                        if (connectionInfo.state == State.CONNECTING)
                        {
                            SendJoin(connectionInfo);
                            if (enableMemberEvents)
                            {
                                Client.send_request_user_list(connectionInfo.id);
                            }
                            connectionInfo.state = State.JOIN_SENT;
                        }
                        else if (connectionInfo.state == State.JOIN_SUCCESS && updateAppData_)
                        {
                            SendSetAppData(connectionInfo);
                        }
                    }
                }
                // With member events off, members are expired locally, one per poll at most.
                if (!enableMemberEvents)
                {
                    CheckCleanRoomMembers();
                }
                // In video mode too, the flag is cleared after all connections have been handled.
                updateAppData_ = false;
                return;
            }
            // Audio buffers exist only after ConnectToRoom.
            if (micbuf == null)
            {
                return;
            }
            if (elapsedTime >= lastStatUpdated + 1f)
            {
                lastStatUpdated = elapsedTime;
                // totalPushed counters only grow, so the per-second figure is the increase since
                // the last update.
                lastTotalSamplesRecordedPerSecond = micbuf.totalPushed - lastTotalSamplesRecorded;
                lastTotalSamplesRecorded = micbuf.totalPushed;
                lastTotalSamplesReceivedPerSecond = mixedbufs[0].totalPushed - lastTotalSamplesReceived;
                lastTotalSamplesReceived = mixedbufs[0].totalPushed;
                lastTotalSamplesOutClipReadPerSecond = outclipReadTotal - lastTotalSamplesOutClipRead;
                lastTotalSamplesOutClipRead = outclipReadTotal;
            }
            // Runs before any sending, so a connection that just dropped is reopened before audio
            // is considered.
            TryEnsureConnection();
            if (micbuf.GetUsed() > 0)
            {
                // Measured before AEC drains the buffer, so it reflects the raw mic level.
                lastMicDecibel = (float)micbuf.CalcDecibel();
            }
            micbuf.UpdateTimed();
            // 240 samples is the frame length handed to Aec3 (10 ms at 24000 Hz). At most 10
            // frames are processed per poll, so a backlog larger than 2400 samples carries over to
            // the next poll.
            if (micbuf.GetUsed() >= 240)
            {
                if (enableAec3)
                {
                    int frameLen = 240;
                    // The same array holds the mic frame, then the reference frame, then the
                    // processed output, so each step overwrites the one before.
                    short[] frame = new short[frameLen * 2];
                    for (int n = 0; n < 10; n++)
                    {
                        // A null result means fewer than 240 samples remain, and the rest waits
                        // for the next poll.
                        float[] samples = micbuf.ShiftSamples(frameLen, true);
                        if (samples == null)
                        {
                            break;
                        }
                        for (int i = 0; i < frameLen; i++)
                        {
                            // Aec3 is fed interleaved stereo with the mono sample duplicated into
                            // both channels. This is why every length passed in is frameLen * 2.
                            frame[i * 2] = frame[i * 2 + 1] = Util.FloatToS16(samples[i]);
                        }
                        // The mic frame must be handed over before the reference and the Process
                        // call, in that order.
                        Aec3.UpdateRecFrame(frame, frameLen * 2);
                        if (mmvvEngineManager_ != null)
                        {
                            for (int i = 0; i < frameLen * 2; i++)
                            {
                                // With a manager, the reference is the sum of all hint buffers.
                                // The sum is zero while not transmitting or while echo
                                // cancellation is disabled. The short additions can wrap around if
                                // several loud hints overlap.
                                frame[i] = 0;
                            }
                            if (IsTransmitting())
                            {
                                // Each hint buffer belongs to one sending connection. All of them
                                // are drained by 240 samples per frame whether or not their
                                // content is used.
                                Dictionary<long, SampleBuffer> hintBufs = mmvvEngineManager_.echoCancellerHintBufs;
                                if (hintBufs != null)
                                {
                                    foreach (SampleBuffer hintBuf in hintBufs.Values)
                                    {
                                        samples = hintBuf.ShiftSamples(frameLen, true);
                                        if (mmvvEngineManager_.echoCancellerEnabled && samples != null)
                                        {
                                            for (int i = 0; i < frameLen; i++)
                                            {
                                                short s = Util.FloatToS16(samples[i]);
                                                frame[i * 2] += s;
                                                frame[i * 2 + 1] += s;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without a manager the echo reference is what
                            // ReadMixedPlaybackSamples last played, and silence is used when
                            // nothing is queued.
                            samples = playedbuf.ShiftSamples(frameLen, true);
                            if (samples != null)
                            {
                                for (int i = 0; i < frameLen; i++)
                                {
                                    frame[i * 2] = frame[i * 2 + 1] = Util.FloatToS16(samples[i]);
                                }
                            }
                            else
                            {
                                for (int i = 0; i < frameLen * 2; i++)
                                {
                                    frame[i] = 0;
                                }
                            }
                        }
                        Aec3.UpdateRefFrame(frame, frameLen * 2);
                        if (mmvvEngineManager_ != null)
                        {
                            // The manager's setting is re-read for every frame.
                            enableNoiseSuppression = mmvvEngineManager_.enableNoiseSuppression;
                        }
                        // The processed output is read back from frame, and only the left channel
                        // is kept.
                        Aec3.Process(100, frame, frameLen * 2, enableNoiseSuppression);
                        // Metrics are read after every processed frame, so the public fields show
                        // the values from the last frame of this poll.
                        Aec3.Metrics metrics = Aec3.GetMetrics();
                        echoReturnLoss = metrics.echo_return_loss;
                        echoReturnLossEnhancement = metrics.echo_return_loss_enhancement;
                        echoDelayMs = metrics.delay_ms;
                        float[] processed = new float[frameLen];
                        for (int i = 0; i < frameLen; i++)
                        {
                            processed[i] = Util.S16ToFloat(frame[i * 2]);
                        }
                        // Each processed 10 ms frame is queued for encoding at unit gain. Volume
                        // and gain are applied later, at S16 conversion.
                        encodebuf.PushSamples(processed, 0, frameLen, 1f, 0);
                        if (mmvvEngineManager_ != null && mmvvEngineManager_.voiceRecognitionEnabled)
                        {
                            // Voice recognition receives the interleaved processed frame, not the
                            // mono float copy.
                            mmvvEngineManager_.PushVoiceRecognitionSamples(frameLen, frame);
                        }
                    }
                }
                else
                {
                    // Without AEC the whole mic buffer moves to encodebuf unchanged.
                    float[] samples = micbuf.ShiftSamples(micbuf.GetUsed(), true);
                    encodebuf.PushSamples(samples, 0, samples.Length, 1f, 0);
                }
            }
            // The spectrum and timed peak are updated once per poll, whether or not new frames
            // arrived.
            encodebuf.UpdateSpectrum();
            encodebuf.UpdateTimed();
            if (mmvvEngineManager_ != null)
            {
                // The manager's setting overrides whatever EnableGainControl set.
                enableSimpleGainControl = mmvvEngineManager_.enableSimpleGainControl;
            }
            if (enableSimpleGainControl && micbuf.overallPeak > 0)
            {
                float targetPeak = 0.3f;
                // Simple gain control moves currentGain toward the gain that would bring the
                // overall peak to 0.3, by at most 0.05 per poll. For example, a peak of 0.15 gives
                // a target of 2, which is reached from 1 in 20 polls. The threshold follows the
                // target gain: 0.3 / 10 / 2 = 0.015, with a floor of 0.001.
                float targetGain = targetPeak / micbuf.overallPeak;
                float gainStep = 0.05f;
                if (targetGain > currentGain + gainStep)
                {
                    currentGain += gainStep;
                }
                if (targetGain < currentGain - gainStep)
                {
                    currentGain -= gainStep;
                }
                // The threshold is one tenth of the target peak, mapped back to pre-gain levels.
                // It is computed from targetGain even while currentGain is still stepping toward
                // it.
                inputThres = targetPeak / 10f / targetGain;
                if (inputThres < 0.001f)
                {
                    inputThres = 0.001f;
                }
            }
            // May overwrite the inputThres set just above when automatic threshold changes are
            // enabled.
            UpdateNoiseThreshold();
            // Any peak above the threshold rearms a 1.5 s hold. While the hold is running, frames
            // are sent as real audio; after it expires they are zeroed.
            if (encodebuf.timedMax > inputThres)
            {
                sendEnabledTimer_ = SendEnabledTime;
            }
            // Keeps the previous decision so the first frame after a pause can be faded in.
            toSendLastPoll = toSend;
            if (micLevelMultiplier > 0)
            {
                // Sending requires holding a mic slot, unless the cast mode is NEARCAST or
                // ECHOBACK. A zero or negative multiplier, or sendVoiceDataDisabled, always stops
                // sending.
                toSend = HasMic(sendConnectionInfo_.currentUserId) || castMode == CastMode.NEARCAST || castMode == CastMode.ECHOBACK;
                if (sendVoiceDataDisabled)
                {
                    toSend = false;
                }
            }
            else
            {
                toSend = false;
            }
            foreach (ConnectionInfo connectionInfo in connectionInfos_)
            {
                if (Mrs3.mrs_connection_is_writable(connectionInfo.id, 1024) > 0)
                {
                    if (elapsedTime > connectionInfo.lastPingSent + 1f)
                    {
                        connectionInfo.lastPingSent = elapsedTime;
                        connectionInfo.pingSeq++;
                        Client.send_ping(connectionInfo.id, connectionInfo.pingSeq, (ulong)(connectionInfo.lastPingSent * 1000f), rttLogMs[0]);
                    }
                    // The join is sent once, on the first poll after the connection becomes
                    // writable. JOIN_SUCCESS is set later, in OnJoin.
                    if (connectionInfo.state == State.CONNECTING)
                    {
                        SendJoin(connectionInfo);
                        if (enableMemberEvents)
                        {
                            Client.send_request_user_list(connectionInfo.id);
                        }
                        connectionInfo.state = State.JOIN_SENT;
                    }
                    else if (connectionInfo.state == State.JOIN_SUCCESS)
                    {
                        // Only the sending connection handles audio, and only when frames are
                        // queued.
                        if (connectionInfo.sender && encodebuf.GetUsed() > 0)
                        {
                            if (toSend)
                            {
                                debugInfo.toSendCounter++;
                                if (enableOpus)
                                {
                                    // True on the first poll of a sending stretch, which triggers
                                    // the fade-in on the first frame.
                                    bool startedSending = !toSendLastPoll;
                                    int used = encodebuf.GetUsed();
                                    int frameSize = 0;
                                    // Samples per Opus frame at 24000 Hz for the configured delay.
                                    // The switch below rescales this for other rates; for example,
                                    // 40 ms at 48000 Hz gives 1920. Any delay not listed leaves
                                    // frameSize at 0, and then nothing is encoded.
                                    if (opusDelay == Delay.Delay10ms)
                                    {
                                        frameSize = 240;
                                    }
                                    else if (opusDelay == Delay.Delay20ms)
                                    {
                                        frameSize = 480;
                                    }
                                    else if (opusDelay == Delay.Delay40ms)
                                    {
                                        frameSize = 960;
                                    }
                                    else if (opusDelay == Delay.Delay60ms)
                                    {
                                        frameSize = 1440;
                                    }
                                    switch (samplingRate)
                                    {
                                        case SamplingRate.Sampling08000:
                                            frameSize /= 3;
                                            break;
                                        case SamplingRate.Sampling12000:
                                            frameSize /= 2;
                                            break;
                                        case SamplingRate.Sampling16000:
                                            frameSize = (int)(frameSize / 1.5f);
                                            break;
                                        case SamplingRate.Sampling24000:
                                            break;
                                        case SamplingRate.Sampling48000:
                                            frameSize *= 2;
                                            break;
                                    }
                                    if (frameSize > 0)
                                    {
                                        // Only whole frames are encoded. The remainder stays in
                                        // encodebuf for the next poll.
                                        int frameNum = used / frameSize;
                                        if (mmvvEngineManager_ != null && mmvvEngineManager_.voiceRecognitionEnabled)
                                        {
                                            int recognitionLen = frameSize * frameNum;
                                            // Voice recognition is told how many samples this poll
                                            // will consume, which is whole frames only.
                                            mmvvEngineManager_.AddVoiceRecognitionBuffer(recognitionLen);
                                        }
                                        for (int i = 0; i < frameNum; i++)
                                        {
                                            short[] pcm = new short[frameSize];
                                            if (i == 0 && startedSending)
                                            {
                                                // The first frame after a pause is faded in so that
                                                // sending does not start with a click.
                                                encodebuf.FadeIn(0, 50);
                                            }
                                            // The frame is read with the combined gain before it
                                            // is removed, so the gain never changes the stored
                                            // samples.
                                            encodebuf.GetS16Array(pcm, 0, frameSize, inputVolRatio * micLevelMultiplier * currentGain);
                                            encodebuf.ShiftSamples(frameSize, true);
                                            // The frame is still encoded and sent while silent.
                                            // Sequence numbers keep advancing, and DTX on the
                                            // encoder keeps the packets small.
                                            if (sendEnabledTimer_ <= 0)
                                            {
                                                for (int j = 0; j < frameSize; j++)
                                                {
                                                    pcm[j] = 0;
                                                }
                                            }
                                            byte[] encoded = encoder.Encode(pcm);
                                            // Sent on the sending connection with a new sequence
                                            // number, whatever connection the loop is on.
                                            CastBytes(encoded, 0);
                                        }
                                    }
                                }
                                else
                                {
                                    // Raw PCM takes 2 bytes per sample, and all queued samples are
                                    // sent as one packet.
                                    byte[] raw = new byte[encodebuf.GetUsed() * 2];
                                    encodebuf.GetBytes(raw, 0, encodebuf.GetUsed(), inputVolRatio * micLevelMultiplier * currentGain);
                                    encodebuf.clear();
                                    CastBytes(raw, 0);
                                }
                            }
                            else if (connectionInfo.sender)
                            {
                                // A sender that is not sending discards its captured audio, so
                                // stale speech is not sent later.
                                encodebuf.clear();
                            }
                        }
                        // App data updates go to every joined connection, not only the sender.
                        if (updateAppData_)
                        {
                            SendSetAppData(connectionInfo);
                        }
                    }
                }
                else if (connectionInfo.sender)
                {
                    // A sender that is not writable also drops its pending audio.
                    encodebuf?.clear();
                }
            }
            if (!enableMemberEvents)
            {
                CheckCleanRoomMembers();
            }
            // The flag is cleared after every connection has had its chance to send, so app data
            // changes go out at most once per poll.
            updateAppData_ = false;
        }

        /// <summary>
        /// Passed to Aec3.Process. When a manager is set it is overwritten from the manager for
        /// every frame.
        /// </summary>
        public bool enableNoiseSuppression;

        /// <summary>
        /// Set in ConnectToRoom and used by the audio callback to compute the resampling ratio.
        /// </summary>
        public int audioSettingsOutputSampleRate;
        public const bool Default_NetworkThreadSleepAuto = true;
        public const int Default_NetworkThreadSleepBaseMS = 10;
        const uint AudioEnergyMax = 10;
        /// <summary>
        /// State for UpdateNoiseThreshold: a ring of recent energy values and their slopes, plus
        /// rings of detected noise peaks and their peak-to-valley spans.
        /// </summary>
        uint audioEnergyIndex_;
        const uint AudioEnergyNoiseDiffMax = 10;
        const uint AudioEnergyNoiseHighMax = 10;
        uint audioEnergyNoiseCount_;
        float[] audioEnergys_ = new float[AudioEnergyMax];
        float[] audioEnergyDiffs_ = new float[AudioEnergyMax];
        /// <summary>
        /// -1 means no peak or valley has been found since the last threshold update.
        /// </summary>
        float audioEnergyNoiseMax_ = -1;
        float audioEnergyNoiseMin_ = -1;
        float[] audioEnergyNoiseDiffs_ = new float[AudioEnergyNoiseDiffMax];
        float[] audioEnergyNoiseHighs_ = new float[AudioEnergyNoiseHighMax];
        /// <summary>
        /// Guards only the location map reference, not its contents.
        /// </summary>
        private static object lockerLocationInfos = new object();
        Dictionary<uint, LocationInfo> locationInfos_ = null;
        /// <summary>
        /// A position and a distance per user, stored as a map keyed by uid through
        /// SetLocationInfos.
        /// </summary>
        public class LocationInfo
        {
            public Vector3 pos;
            public float distance;
            public LocationInfo(Vector3 pos, float distance)
            {
                this.pos = pos;
                this.distance = distance;
            }
        }

        private static object lockerLocalMuteUsers = new object();
        List<uint> localMuteUsers_ = new List<uint>();

        void SendConfigAudibleDistance(ConnectionInfo connectionInfo)
        {
            // Found through the registry, so nothing is sent if this engine is not registered.
            MMVVEngine mmvve = GetEngineByConn(connectionInfo.id);
            if (mmvve != null)
            {
                // Tells the server the nearcast radius, using the audible distance.
                string config = String.Format("nearcast_radius {0}", mmvve.audibleDistance);
                byte[] configBytes = System.Text.Encoding.UTF8.GetBytes(config);
                Client.send_config(connectionInfo.id, configBytes);
            }
        }

        void SendJoin(ConnectionInfo connectionInfo)
        {
            // Encoding.ASCII replaces any non-ASCII character with '?', so both ids must be ASCII
            // to reach the server unchanged.
            byte[] roomId = System.Text.Encoding.ASCII.GetBytes(appRoomId);
            byte[] userId = System.Text.Encoding.ASCII.GetBytes(appUserId);
            byte flags = 0;
            if (enableMemberEvents)
            {
                flags |= 1;
            }
            // Join flags: bit 0 turns on member events, bit 1 skips the nearcast distance check,
            // bit 2 turns on nearcast position updates.
            if (skipNearcastDistanceCheck)
            {
                flags |= 2;
            }
            if (enableNearcastPositionChanged)
            {
                flags |= 4;
            }
            Client.send_join(connectionInfo.id, roomId, userId, appUserIntId, flags, appDataByte_);
            Debug.Log("sending join appRoomId:" + appRoomId + " appUserId:" + appUserId + " intid:" + appUserIntId + " encpch:" + enableNearcastPositionChanged);
        }

        void SendSetAppData(ConnectionInfo connectionInfo)
        {
            Client.send_set_app_data(connectionInfo.id, appDataByte_);
        }

        private void UpdateNoiseThreshold()
        {
            // Runs only with a manager that enables automatic thresholds, and only while
            // transmitting. In every other case inputThres is left alone.
            if (mmvvEngineManager_ != null && mmvvEngineManager_.autoThresholdChangeEnabled && IsTransmitting())
            {
                // The raw mic peak is used, so the threshold follows the noise that reaches the
                // microphone before echo cancellation.
                float currentEnergy = micbuf.timedMax;
                // audioEnergyIndex_ grows without bound. For both indices, taking it modulo 10
                // gives a ring of 10 slots. At index 0, subtracting 1 wraps the uint, but that
                // slot is not read until the index is at least 1.
                uint nextIndex = (audioEnergyIndex_ % AudioEnergyMax);
                uint currentIndex = ((audioEnergyIndex_ - 1) % AudioEnergyMax);
                audioEnergys_[nextIndex] = currentEnergy;
                audioEnergyDiffs_[nextIndex] = 0;
                if (audioEnergyIndex_ >= 1)
                {
                    float currentEnergyRecord = audioEnergys_[currentIndex];
                    float currentEnergyDiff = currentEnergy - currentEnergyRecord;
                    audioEnergyDiffs_[nextIndex] = currentEnergyDiff;
                    if (audioEnergyIndex_ >= 2)
                    {
                        float prevEnergyDiff = audioEnergyDiffs_[currentIndex];
                        // A sign change in the energy slope marks a local peak or valley. A
                        // falling slope stores the previous value as the noise max, a rising slope
                        // stores it as the noise min.
                        if (Mathf.Sign(currentEnergyDiff) != Mathf.Sign(prevEnergyDiff))
                        {
                            if (Mathf.Sign(currentEnergyDiff) < 0)
                            {
                                audioEnergyNoiseMax_ = currentEnergyRecord;
                            }
                            else
                            {
                                audioEnergyNoiseMin_ = currentEnergyRecord;
                            }
                            // The threshold is recomputed only once both a peak and a valley have
                            // been seen since the last update.
                            if (audioEnergyNoiseMax_ >= 0 && audioEnergyNoiseMin_ >= 0)
                            {
                                float diffAvg = 0;
                                float diffSum = 0;
                                uint diffCnt = 0;
                                // Averages up to 9 of the most recent stored entries. The loop
                                // starts at 1, so the newest of the 10 slots is the one written
                                // furthest back.
                                for (uint i = 1; i < AudioEnergyNoiseDiffMax; i++)
                                {
                                    if (i <= audioEnergyNoiseCount_)
                                    {
                                        diffSum += audioEnergyNoiseDiffs_[(audioEnergyNoiseCount_ - i) % AudioEnergyNoiseDiffMax];
                                        diffCnt++;
                                    }
                                }
                                if (diffCnt > 0)
                                {
                                    diffAvg = diffSum / diffCnt;
                                }

                                float highNoiseAvg = 0;
                                float highNoiseSum = 0;
                                uint highNoiseCnt = 0;
                                for (uint i = 1; i < AudioEnergyNoiseHighMax; i++)
                                {
                                    if (i <= audioEnergyNoiseCount_)
                                    {
                                        highNoiseSum += audioEnergyNoiseHighs_[(audioEnergyNoiseCount_ - i) % AudioEnergyNoiseHighMax];
                                        highNoiseCnt++;
                                    }
                                }
                                if (highNoiseCnt > 0)
                                {
                                    highNoiseAvg = highNoiseSum / highNoiseCnt;
                                }

                                float autoThresLowLimit = mmvvEngineManager_.GetInputThreshold();
                                // A peak counts as noise if it lies within 0.05 of the average
                                // noise peak or below the manager's threshold. Louder peaks are
                                // treated as speech and are not recorded.
                                if (Mathf.Abs(audioEnergyNoiseMax_ - highNoiseAvg) < 0.05f || audioEnergyNoiseMax_ < autoThresLowLimit)
                                {
                                    audioEnergyNoiseDiffs_[audioEnergyNoiseCount_ % AudioEnergyNoiseDiffMax] = Mathf.Abs(audioEnergyNoiseMax_ - audioEnergyNoiseMin_);
                                    audioEnergyNoiseHighs_[audioEnergyNoiseCount_ % AudioEnergyNoiseHighMax] = audioEnergyNoiseMax_;
                                    audioEnergyNoiseCount_++;
                                }
                                // Both extremes are cleared so that the next update needs a fresh
                                // peak and valley.
                                audioEnergyNoiseMax_ = -1;
                                audioEnergyNoiseMin_ = -1;
                                // The threshold is 1.5 times the average noise peak, never lower
                                // than the manager's threshold. For example, an average of 0.04
                                // gives 0.06.
                                inputThres = highNoiseAvg * 1.5f;
                                if (inputThres < autoThresLowLimit)
                                {
                                    inputThres = autoThresLowLimit;
                                }
                            }
                        }
                    }
                }
                // Advanced once per poll while transmitting, so the ring spans the last 10 polls.
                audioEnergyIndex_++;
            }
        }

        /// <summary>
        /// For callers outside the network thread. Poll calls CastBytes directly because it already
        /// holds the lock.
        /// </summary>
        public void CastBytesWithLock(byte[] bytes, ushort seqnum_sub = 0)
        {
            lock (locker)
            {
                CastBytes(bytes, seqnum_sub);
            }
        }

        /// <summary>
        /// The caller must hold locker. When simulated loss drops a packet, the counter still
        /// advances, so the receiver sees a gap in sequence numbers.
        /// </summary>
        public void CastBytes(byte[] bytes, ushort seqnum_sub = 0)
        {
            if (sendLossRate > 0 && mwc.NextFloat() < sendLossRate)
            {
                debugInfo.totalCastSent++;
                totalCastSent++;
                return;
            }
            // The sequence number is the low 16 bits of the total sent count. It wraps after
            // 65535.
            ushort seqnum = (ushort)(totalCastSent & 0xffff);
            // Every mode sends on the sending connection only. NEARCAST omits the two zero
            // arguments that the other two modes pass.
            if (castMode == CastMode.NEARCAST)
            {
                Client.send_nearcast(sendConnectionInfo_.id, seqnum, seqnum_sub, bytes);
            }
            else if (castMode == CastMode.ECHOBACK)
            {
                Client.send_echoback(sendConnectionInfo_.id, seqnum, seqnum_sub, 0, 0, bytes);
            }
            else
            {
                Client.send_othercast(sendConnectionInfo_.id, seqnum, seqnum_sub, 0, 0, bytes);
            }
            // Counted only after the send call, so the debug counter and the public counter both
            // include dropped packets as well as sent ones.
            debugInfo.totalCastSent++;
            debugInfo.totalCastSentBytes += (uint)bytes.Length;
            totalCastSent++;
            totalCastSentBytes += (uint)bytes.Length;
        }

        /// <summary>
        /// Closes the connections without a leave and keeps the engine registered. The id of -1
        /// makes TryEnsureConnection reconnect on its next pass.
        /// </summary>
        public void DebugForceCloseConn()
        {
            Debug.Log("debugforcecloseconn");
            lock (locker)
            {
                foreach (ConnectionInfo connectionInfo in connectionInfos_)
                {
                    if (connectionInfo.id != -1)
                    {
                        Mrs3.mrs_connection_close(connectionInfo.id);
                        connectionInfo.id = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Sends a leave before closing each open connection, and removes the echo hint buffer that
        /// TryEnsureConnection created for it.
        /// </summary>
        public void Close()
        {
            lock (locker)
            {
                foreach (ConnectionInfo connectionInfo in connectionInfos_)
                {
                    if (connectionInfo.id == -1)
                    {
                        Debug.Log("mmvv Close: conn is not initialized");
                    }
                    else
                    {
                        Debug.Log("mmvv.Close: closing.. state:" + connectionInfo.state);
                        // Stops capture in PollMic as soon as any open connection is being closed.
                        transmission = false;
                        if (mmvvEngineManager_ != null)
                        {
                            mmvvEngineManager_.RemoveEchoCancellerHintSampleBuffer(connectionInfo.id);
                        }
                        Client.send_leave(connectionInfo.id);
                        Mrs3.mrs_connection_close(connectionInfo.id);
                        // The engine is unregistered as soon as its first open connection closes.
                        // After that, GetEngineByConn no longer finds this engine for its other
                        // connections.
                        UnregisterEngine(this);
                        connectionInfo.id = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Empties every receive buffer but keeps each slot's speaker assignment. It does not take
        /// locker.
        /// </summary>
        public void ClearRecvBuffer()
        {
            if (recvbufs != null)
            {
                for (int i = 0; i < recvbufs.Length; i++)
                {
                    var buf = recvbufs[i];
                    if (buf != null)
                    {
                        buf.clear();
                    }
                }
            }
        }

        /// <summary>
        /// A slot keeps its speaker id after the speaker goes quiet, so this is true for any
        /// recently heard speaker.
        /// </summary>
        public bool IsExistRecvBuffer(uint userid)
        {
            if (recvbufs != null)
            {
                for (int i = 0; i < recvbufs.Length; i++)
                {
                    var buf = recvbufs[i];
                    if (buf != null && buf.speakerUserId == userid)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Slot choice, in order: the speaker's own slot, then an unused slot with speakerUserId 0,
        /// then any slot whose persistence has expired. -1 means that all eight slots are held by
        /// active speakers.
        /// </summary>
        public int FindRecvBufferIndex(uint userid)
        {
            if (recvbufs != null)
            {
                for (int i = 0; i < recvbufs.Length; i++)
                {
                    var buf = recvbufs[i];
                    if (buf != null && buf.speakerUserId == userid)
                    {
                        return i;
                    }
                }
                for (int i = 0; i < recvbufs.Length; i++)
                {
                    var buf = recvbufs[i];
                    // A speakerUserId of 0 marks a slot that has never been assigned.
                    if (buf != null && buf.speakerUserId == 0)
                    {
                        return i;
                    }
                }
                for (int i = 0; i < recvbufs.Length; i++)
                {
                    var buf = recvbufs[i];
                    if (buf != null && !buf.isPersistence)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public void ReceiveEncodedBytes(uint senderuid, uint senderuser_appintid, ushort seqnum, byte[] encoded, float monauralVolume, float stereoVolumeL, float stereoVolumeR)
        {
            // A new speaker can take the slot of someone whose persistence has expired, and then
            // the slot's old audio stays in front of the new audio.
            int index = FindRecvBufferIndex(senderuid);
            if (index < 0)
            {
                Debug.Log("discarding samples from user:" + senderuid);
                return;
            }
            SampleBuffer rb = recvbufs[index];
            // The volumes are stored on the buffer and applied at mix time, so they also affect
            // audio from earlier packets that is still queued.
            rb.monauralVolume = monauralVolume;
            rb.stereoVolumes[0] = stereoVolumeL;
            rb.stereoVolumes[1] = stereoVolumeR;
            float[] samples = null;
            if (enableOpus)
            {
                // Opus decoders are stateful, so a slot that is being reused by a different
                // speaker starts from a clean decoder.
                if (rb.speakerUserId != senderuid)
                {
                    decoders[index].ResetState();
                }
                decoders[index].enableRepeatOnPacketLoss = enableRepeatOnPacketLoss;
                samples = decoders[index].DecodePacketFloat(encoded, seqnum);
            }
            else
            {
                // Raw PCM is 16-bit, so an odd byte length cannot be valid.
                if (encoded.Length % 2 > 0)
                {
                    Debug.Log("recv_cast: invalid data len:" + encoded.Length);
                    return;
                }
                // Without Opus the payload is read as 16-bit samples converted to floats.
                samples = Util.BytesToFloat(encoded, 0, encoded.Length);
            }
            ReceiveSamples(rb, senderuid, senderuser_appintid, seqnum, samples, 1f);
        }

        public void ReceiveSamples(SampleBuffer rb, uint senderuid, uint senderuser_appintid, ushort seqnum, float[] samples, float multiply)
        {
            // Read before the overwrite so that a change of speaker can be detected for the
            // fade-in and the persistence reset.
            ulong prevSpeakerUserId = rb.speakerUserId;
            rb.speakerUserId = senderuid;
            rb.speakerAppIntId = senderuser_appintid;
            // A new speaker in a slot is faded in over its first 50 samples to avoid a click.
            if (recvFadeinEnabled && prevSpeakerUserId != rb.speakerUserId)
            {
                int fadeLen = 50;
                // The fade changes the caller's array in place. For example, sample 25 is scaled
                // by 25 / 50 = 0.5.
                for (int i = 0; i < fadeLen && i < samples.Length; i++)
                {
                    float ratio = (float)i / fadeLen;
                    samples[i] *= ratio;
                }
            }
            rb.PushSamples(samples, 0, samples.Length, multiply, seqnum);
            // The arrival time is recorded on the network clock for the buffer's jitter history.
            rb.PushJitterHistory(elapsedTime);
            float db = (float)rb.CalcDecibel();
            // Loud audio, or a change of speaker, keeps the slot reserved for persistenceTime.
            if (Util.DecibelToLinear(db) >= inputThres || prevSpeakerUserId != rb.speakerUserId)
            {
                rb.persistenceTimer = rb.persistenceTime;
            }
            // A uid of 0 is never tracked as a room member. Received audio keeps a member alive
            // for 3 s.
            if (senderuid != 0)
            {
                EnsureRoomMember(senderuid, db, null, senderuser_appintid, 3f);
            }
        }

        public void EnsureRoomMember(uint uid, float dB, string appuid, uint appuserintid, float expireSec)
        {
            // A user int id belongs to only one session uid. Stale entries with the same int id
            // but a different uid are removed first.
            for (int i = members.Count - 1; i >= 0; i--)
            {
                RoomMember m = members[i];
                if (m.appUserIntId == appuserintid && m.userId != uid)
                {
                    members.RemoveAt(i);
                }
            }
            for (int i = 0; i < members.Count; i++)
            {
                RoomMember m = members[i];
                if (m.userId == uid)
                {
                    // currentDecibel is reset to -100 at the start of every network iteration, so
                    // it shows only this iteration's level.
                    m.currentDecibel = dB;
                    if (!string.IsNullOrEmpty(appuid))
                    {
                        m.appUserId = appuid;
                    }
                    m.appUserIntId = appuserintid;
                    m.lastActiveAt = elapsedTime;
                    return;
                }
            }
            // Only new members get an expiry. Updates keep the expireTimeSec the member was
            // created with.
            RoomMember newMember = new RoomMember(uid, dB, appuid, appuserintid);
            members.Add(newMember);
            newMember.lastActiveAt = elapsedTime;
            newMember.expireTimeSec = expireSec;
        }

        /// <summary>
        /// The uid is recorded even if no member matches it. The isDeletedRoomMember flag marks the
        /// object for anyone still holding a reference to it.
        /// </summary>
        public void DeleteRoomMember(uint uid)
        {
            deletedMemberUIds.Add(uid);
            for (int i = 0; i < members.Count; i++)
            {
                RoomMember m = members[i];
                if (m.userId == uid)
                {
                    m.isDeletedRoomMember = true;
                    members.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Removes at most one expired member per call, since deleting shifts the list.
        /// </summary>
        void CheckCleanRoomMembers()
        {
            // For example, with an expiry of 3 s, a member last active at 10 s is removed once
            // elapsedTime passes 13 s.
            for (int i = 0; i < members.Count; i++)
            {
                RoomMember m = members[i];
                // Expiry is checked against elapsedTime, the network-thread clock, which is the
                // same clock that sets lastActiveAt.
                if (m.lastActiveAt < elapsedTime - m.expireTimeSec)
                {
                    DeleteRoomMember(m.userId);
                    return;
                }
            }
        }

        /// <summary>
        /// Does nothing if the uid is not a member yet. OnJoin sets the local position again right
        /// after adding the local member.
        /// </summary>
        public void UpdateRoomMemberPosition(uint uid, Vector3 pos)
        {
            for (int i = 0; i < members.Count; i++)
            {
                RoomMember m = members[i];
                if (m.userId == uid)
                {
                    m.pos = pos;
                    return;
                }
            }
        }

        /// <summary>
        /// -100 dB stands for silence until a packet arrives during the current iteration.
        /// </summary>
        public void ClearMemberCurrentDecibel()
        {
            foreach (RoomMember m in members)
            {
                m.currentDecibel = -100f;
            }
        }

        public RoomMember GetRoomMember(uint uid)
        {
            for (int i = 0; i < members.Count; i++)
            {
                RoomMember m = members[i];
                if (m.userId == uid)
                {
                    return m;
                }
            }
            return null;
        }

        uint sineCounter;
        /// <summary>
        /// Sums four sines with different periods and divides by 4, so the result stays within plus
        /// or minus vol. The counter is per engine and keeps running across calls.
        /// </summary>
        float GenerateNextSine(float vol){
            var p1 = (float)sineCounter / 25f;
            var p2 = (float)sineCounter / 40f;
            var p3 = (float)sineCounter / 70f;
            var p4 = (float)sineCounter / 150f;
            sineCounter++;
            return (Mathf.Sin(p1) + Mathf.Sin(p2) + Mathf.Sin(p3) + Mathf.Sin(p4)) / 4 * vol;
        }
        
        /// <summary>
        /// Null until the constructor calls EncodeAppData, and then replaced on every app data
        /// change.
        /// </summary>
        byte[] appDataByte_;
        /// <summary>
        /// Set by EncodeAppData and cleared at the end of each Poll, after every joined connection
        /// has sent the update.
        /// </summary>
        bool updateAppData_;
        /// <summary>
        /// Length in seconds of the send hold that a loud peak rearms.
        /// </summary>
        const float SendEnabledTime = 1.5f;
        float sendEnabledTimer_;
        OpusEncoder encoder;
        public bool enableSimpleGainControl;
        public bool debugSineWave;
        public CastMode castMode = CastMode.OTHERCAST;
        /// <summary>
        /// Decided once per Poll. IsSending reports it.
        /// </summary>
        bool toSend;
        bool toSendLastPoll;
        public double echoReturnLoss;
        public double echoReturnLossEnhancement;
        public int echoDelayMs;
        public bool enableDebugRefSound;
        /// <summary>
        /// When set, the join asks for member events and a user list, and local member expiry is
        /// switched off.
        /// </summary>
        public bool enableMemberEvents;
        public bool skipNearcastDistanceCheck;
        public bool enableNearcastPositionChanged;
        public Vector3 currentPos = new Vector3(0, 0, 0);

        /// <summary>
        /// Called with the connection id and the uid the server assigned. Unknown connection ids
        /// are ignored.
        /// </summary>
        public void OnJoin(long conn, uint uid){
            ConnectionInfo connectionInfo = GetConnectionInfo(conn);
            if(connectionInfo != null){
                connectionInfo.state = State.JOIN_SUCCESS;
                connectionInfo.currentUserId = uid;
                // The local user never expires in practice because of the very large expiry time.
                EnsureRoomMember(uid, -100, appUserId, appUserIntId, 999999);
                UpdateRoomMemberPosition(uid, currentPos);

                // The audible distance goes to the server after every join, including rejoins
                // after a reconnect.
                SendConfigAudibleDistance(connectionInfo);

                // Callbacks run on the context captured in the constructor, not on the network
                // thread.
                SyncContext.Post(__ => {
                    onJoinChannel?.Invoke();
                }, null);
            }
        }
        public void RegisterOnJoinChannelCallback(UnityAction callback){
            onJoinChannel += callback;
        }
        public int GetConnectionWritable(){
            return Mrs3.mrs_connection_is_writable(sendConnectionInfo_.id, 1);
        }
        public void UpdateMicHolders(MicHolder[] holders)
        {
            // Copies at most 16 slots. Any slots missing from holders keep their old values.
            for (int i = 0; i < holders.Length && i < micHolders.Length; i++)
            {
                micHolders[i].user_id = holders[i].user_id;
                // The app user id arrives as UTF-8 bytes and is stored as a string, which the
                // string overloads of FindMicHolder and HasMic compare against.
                micHolders[i].app_user_id = System.Text.Encoding.UTF8.GetString(holders[i].app_user_id);
            }

            SyncContext.Post(__ =>
            {
                onMicHoldersUpdate?.Invoke();
            }, null);
        }
        public void RegisterMicHolderUpdateCallback(UnityAction callback)
        {
            onMicHoldersUpdate += callback;
        }
        
        /// <summary>
        /// Mic slot requests go only over the sending connection. The result arrives later through
        /// UpdateMicHolders.
        /// </summary>
        public void GetMic(byte index)
        {
            Debug.Log("sending getmic " + index);
            Client.send_get_mic(sendConnectionInfo_.id, index);
        }
        public void PutMic(byte index)
        {
            Debug.Log("sending putmic " + index);
            Client.send_put_mic(sendConnectionInfo_.id, index);
        }
        /// <summary>
        /// Returns the first slot with user_id 0, or -1 when all 16 slots are taken.
        /// </summary>
        public int FindAvailableMic()
        {
            for (int i = 0; i < micHolders.Length; i++)
            {
                if (micHolders[i].user_id == 0)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Passing 0 returns the first free slot, because free slots hold user_id 0.
        /// </summary>
        public int FindMicHolder(uint uid)
        {
            for (int i = 0; i < micHolders.Length; i++)
            {
                if (micHolders[i].user_id == uid)
                {
                    return i;
                }
            }
            return -1;
        }
        public int FindMicHolder(string app_user_id)
        {
            for (int i = 0; i < micHolders.Length; i++)
            {
                if (micHolders[i].app_user_id == app_user_id)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// A uid of 0, which currentUserId holds before OnJoin, matches any slot with user_id 0, so
        /// it is true whenever a slot is free.
        /// </summary>
        public bool HasMic(uint uid)
        {
            for (int i = 0; i < micHolders.Length; i++)
            {
                if (micHolders[i].user_id == uid)
                {
                    return true;
                }
            }
            return false;
        }
        public bool HasMic(string app_user_id)
        {
            for (int i = 0; i < micHolders.Length; i++)
            {
                if (micHolders[i].app_user_id == app_user_id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// No range check is done here, so an index outside 0 to 15 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public MicHolder_ GetMicHolder(int ind)
        {
            return micHolders[ind];
        }

        public bool IsSending()
        {
            return toSend;
        }
        public string GetMicOwnerCharacterUuid(int micIndex)
        {
            return micHolders[micIndex].app_user_id;
        }

        /// <summary>
        /// Adds up the skipped sequence numbers reported by every receive slot's decoder.
        /// </summary>
        public int GetTotalSkipSeq(){
            int ret = 0;
            for(int i = 0; i < decoders.Length; i++){
                if(decoders[i] != null){
                    ret += decoders[i].seqnumSkippedCount;
                }
            }
            return ret;
        }

        public string GetStatusText()
        {
            int skipseq = 0;
            for(int i = 0; i < decoders.Length; i++){
                if(decoders[i] != null){
                    skipseq += decoders[i].seqnumSkippedCount;
                }
            }
            
            // Reports only the first connection and reads micbuf, recvbufs and mixedbufs, so it
            // needs the buffers that ConnectToRoom creates. The sent-recv difference wraps in uint
            // and is then cast to int, so 5 sent and 7 received shows -2.
            return
                " ip:" + serverIp +
                " writable:" + GetConnectionWritable() +
                " state:" + connectionInfos_[0].state +
                " room:" + appRoomId +
                " uidstr:" + appUserId +
                " uidint:" + connectionInfos_[0].currentUserId +
                " micdev:" + currentMicDevice +
                " mev:" + enableMemberEvents +
                " ncpc:" + enableNearcastPositionChanged +
                " ping:" + calcAverageRtt().ToString("F2") +
                " jitter:" + calcCurrentRttJitter().ToString("F2") + "(" + overallMaxRttJitter.ToString("F2") + ")" +
                " loss:" + calcPingLossRate().ToString("F2") + "(" + overallMaxPingLossRate.ToString("F2") + ")" +
                " castmode:" + castMode +
                " transport:" + connectionInfos_[0].currentConnType +
                " connTrialInd:" + connectionInfos_[0].connectionTrialIndex +
                " inputthres:" + inputThres.ToString("F3") +
                " sending:" + IsSending() +
                " castrecv:" + totalCastReceived +
                " castsent:" + totalCastSent +
                " sent-recv:" + ((int)(totalCastSent - totalCastReceived)) +
                " mixedstg:" + totalMixedFrameShortage +
                " pushpeak:" + micbuf.lastPushPeak.ToString("F3") +
                " allpeak:" + micbuf.overallPeak.ToString("F3") +
                " mic:" + lastMicDecibel.ToString("F2") +
                "dB " + " mul:" + micLevelMultiplier.ToString("F2") +
                " gain:" + currentGain.ToString("F3") +
                " mixed[0]:" + lastMixedDecibel[0].ToString("F2") +
                "dB " + " mixed[1]:" + lastMixedDecibel[1].ToString("F2") +
                "dB " + " volRatio:" + inputVolRatio.ToString("F2") +
                " recv[0].used:" + recvbufs[0].GetUsed() + " mixed[0].used:" + mixedbufs[0].GetUsed() +
                " mixed[1].used:" + mixedbufs[1].GetUsed() +
                " outSR:" + audioSettingsOutputSampleRate +
                " ERL: " + echoReturnLoss + " ENH: " + echoReturnLossEnhancement + " Edelay: " + echoDelayMs + " NS:"
                + Aec3.GetNoiseSuppressorDiff().ToString("F3") +
                " pos: " + currentPos.ToString() +
                " skipseq: " + skipseq +
                " dtcap: " + enableDesktopAudioCapture.ToString() +
                " lblv: " + Aec3.GetLoopbackDeviceLevel() +
                " lbused: " + Aec3.GetLoopbackBufferUsed();
        }

        /// <summary>
        /// Sent on every connection without checking whether it is writable.
        /// </summary>
        public void BlockUser(uint uid_to_block){
            Debug.Log("BlockUser: uid:" + uid_to_block);
            foreach (ConnectionInfo connectionInfo in connectionInfos_)
            {
                Client.send_block_user_uid(connectionInfo.id, uid_to_block);
            }
        }

        public void BlockUser(string uid_to_block){
            Debug.Log("BlockUser: str:" + uid_to_block);
            // ASCII encoding, as in SendJoin, so the string must match the server's form of the
            // id.
            byte[] uid = System.Text.Encoding.ASCII.GetBytes(uid_to_block);
            foreach (ConnectionInfo connectionInfo in connectionInfos_)
            {
                Client.send_block_user_app_id(connectionInfo.id, uid);
            }
        }

        public void ReceivePong(uint seq, ulong ts)
        {
            // The ping timestamp is elapsedTime in milliseconds, the same clock used when sending,
            // so the difference is the round-trip time.
            uint delayms = (uint)(elapsedTime * 1000 - ts);

            // The RTT and the pong sequence are logged together, and the jitter and loss figures
            // are computed from these two logs.
            appendRttMsLog(delayms);
            appendPongSeqLog(seq);

            // A static field, so with several engines the most recent pong from any of them is
            // shown.
            mmvvPing = delayms;

        }

        public void SetLocationInfos(Dictionary<uint, LocationInfo> locationInfos){
            lock (lockerLocationInfos){
                // The caller's dictionary is stored by reference. Changes the caller makes later
                // are visible through GetLocationInfos.
                locationInfos_ = locationInfos;
            }
        }
        public Dictionary<uint, LocationInfo> GetLocationInfos(){
            lock (lockerLocationInfos)
            {
                // Returns the stored reference itself, so readers share the map with whoever set
                // it.
                return locationInfos_;
            }
        }
        public void SetLocalMuteUsers(List<uint> localMuteUsers){
            // This locks lockerLocationInfos, while IsExistLocalMuteUser locks
            // lockerLocalMuteUsers. The list is replaced rather than modified.
            lock (lockerLocationInfos){
                localMuteUsers_ = new List<uint>(localMuteUsers);
            }
        }
        /// <summary>
        /// Looks up by app user int id, not session uid.
        /// </summary>
        public bool IsExistLocalMuteUser(uint appUserIntId){
            lock(lockerLocalMuteUsers){
                return localMuteUsers_.Contains(appUserIntId);
            }
        }

    }
}
