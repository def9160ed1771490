using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace mmvv
{
    /// <summary>
    /// Keeps the voice/video engines of the logged-in user, one per connection type (and alias),
    /// and the settings they share: which one transmits the microphone, mute, mic level, echo
    /// canceller reference, noise suppression and the audio handed to speech recognition.
    /// MMVVServiceManager drives it from the main thread; the engines' network thread calls back
    /// into it under the engines' lock.
    /// </summary>
    public class MMVVEngineManager
    {
        public enum LoginState
        {
            NotLoggedIn,
            LoggedIn,
        }

        /// <summary>
        /// How an engine joins and plays its room (MMVVServiceManager sets it per connection type).
        /// </summary>
        public class ConnectProperties
        {
            public float audibleDistance = 6.0f;
            public float conversationalDistance = 4.0f;
            public ServerInfo[,] serverInfos;
            public MMVVEngine.UseMode useMode = MMVVEngine.UseMode.Sound;
            public MMVVEngine.CastMode castMode = MMVVEngine.CastMode.OTHERCAST;
            public bool enableMemberEvents;
            public bool skipNearcastDistanceCheck;
            public bool distanceAttenuationEnabled;
            public bool recvCastVoiceEnabled = true;
            public MMVVEngine.PlaybackMethod listenerPlaybackMethod = MMVVEngine.PlaybackMethod.Monaural;
            public bool sendVoiceDataDisabled;
        }

        /// <summary>
        /// Asked while mixing whether a shared video has passed the voice of a speaker (its
        /// app int id) at the given voice seqnum.
        /// </summary>
        public delegate bool SeqNumOvertakingDelegate(ulong speakerAppIntId, ushort seqnum_voice);

        static MMVVEngineManager instance;

        public static MMVVEngineManager Instance
        {
            get
            {
                if (instance == null) instance = new MMVVEngineManager();
                return instance;
            }
        }

        /// <summary>
        /// The microphone the user picked; null or empty while none is.
        /// </summary>
        public static string selectMicDeviceName;

        public LoginState loginState { get; private set; } = LoginState.NotLoggedIn;
        public string serverIp;
        public string room_uuid { get; private set; }
        string character_uuid_;

        public bool enableAec3 = true;
        public bool echoCancellerEnabled = true;
        public bool enableNoiseSuppression = true;
        public bool enableSimpleGainControl;
        public bool autoThresholdChangeEnabled;
        public bool pollMicEnabled = true;
        public bool voiceRecognitionEnabled;

        public SeqNumOvertakingDelegate SetSeqNumOvertaking;
        public event UnityAction<string, string> OnTransmissionChangedEvent;

        public Dictionary<string, MMVVEngine> mmvvEngines = new Dictionary<string, MMVVEngine>();
        /// <summary>
        /// What each sending connection played, by connection id: the echo canceller's reference.
        /// </summary>
        public Dictionary<long, SampleBuffer> echoCancellerHintBufs = new Dictionary<long, SampleBuffer>();
        /// <summary>
        /// App int ids (character uuid hashes) whose voice is not played.
        /// </summary>
        public List<uint> localMuteUsers = new List<uint>();

        readonly Stack<string> transmittingStack = new Stack<string>();
        bool globalInitialized;
        bool micIsMute;
        float micLevel = 1f;
        float inputThreshold = MMVVEngine.InputThresDef;

        // Speech recognition: processed mic samples wait in pending until the encoder takes them
        // (AddVoiceRecognitionBuffer), then wait in ready until GetVoiceRecognitionBuffer.
        readonly object recognitionLock = new object();
        readonly List<short> recognitionPending = new List<short>();
        readonly List<byte> recognitionReady = new List<byte>();

        static string Key(string type, string alias)
        {
            return string.IsNullOrEmpty(alias) ? type : type + "/" + alias;
        }

        public void Initialize(string serverIp)
        {
            this.serverIp = serverIp;
            if (!globalInitialized)
            {
                MMVVEngine.GlobalInitialize(false);
                globalInitialized = true;
            }
        }

        public void Destroy()
        {
            DisconnectAll();
            if (globalInitialized)
            {
                MMVVEngine.GlobalFinalize();
                globalInitialized = false;
            }
            if (instance == this) instance = null;
        }

        /// <summary>
        /// Reads the microphone into the transmitting engine.
        /// </summary>
        public void Update()
        {
            if (!pollMicEnabled) return;
            foreach (var e in new List<MMVVEngine>(mmvvEngines.Values))
            {
                e?.PollMic();
            }
        }

        public bool Login(string character_uuid, string room_uuid)
        {
            if (string.IsNullOrEmpty(character_uuid) || string.IsNullOrEmpty(room_uuid)) return false;
            character_uuid_ = character_uuid;
            this.room_uuid = room_uuid;
            loginState = LoginState.LoggedIn;
            return true;
        }

        public void Logout()
        {
            DisconnectAll();
            transmittingStack.Clear();
            loginState = LoginState.NotLoggedIn;
        }

        public MMVVEngine CreateMMVVEngine(string type, string alias, MMVVEngine.UseMode useMode, ServerInfo[,] serverInfos)
        {
            RemoveMMVVEngine(type, alias);
            var e = new MMVVEngine(useMode, serverInfos, 20000, this);
            e.SetServerAddress(serverIp);
            mmvvEngines[Key(type, alias)] = e;
            return e;
        }

        public MMVVEngine GetMMVVEngine(string type, string alias)
        {
            MMVVEngine e;
            return mmvvEngines.TryGetValue(Key(type, alias), out e) ? e : null;
        }

        public void RemoveMMVVEngine(string type, string alias)
        {
            var key = Key(type, alias);
            MMVVEngine e;
            if (!mmvvEngines.TryGetValue(key, out e)) return;
            mmvvEngines.Remove(key);
            e?.Close();
        }

        /// <summary>
        /// Joins roomId with the engine of this type and alias, made anew when it is missing or in
        /// another room. The user is the logged-in character; its int id is the uuid's hash.
        /// </summary>
        public void Connect(string type, string alias, string roomId, bool transmission, ConnectProperties prop, UnityAction onJoinCallback
            , UnityAction micHolderUpdateCallback
            , UnityAction afterRegistrationCallback)
        {
            if (loginState != LoginState.LoggedIn) return;
            var e = GetMMVVEngine(type, alias);
            if (e == null || e.appRoomId != roomId)
            {
                e = CreateMMVVEngine(type, alias, prop.useMode, prop.serverInfos);
            }
            e.castMode = prop.castMode;
            e.enableMemberEvents = prop.enableMemberEvents;
            e.skipNearcastDistanceCheck = prop.skipNearcastDistanceCheck;
            e.SetDistanceAttenuationEnabled(prop.distanceAttenuationEnabled);
            e.SetListenerProperties(prop.audibleDistance, prop.conversationalDistance);
            e.SetRecvCastVoiceEnabled(prop.recvCastVoiceEnabled);
            e.SetListenerPlaybackMethod(prop.listenerPlaybackMethod);
            e.sendVoiceDataDisabled = prop.sendVoiceDataDisabled;
            e.micLevelMultiplier = micLevel;
            e.inputVolRatio = micIsMute ? 0f : 1f;
            e.inputThres = inputThreshold;
            e.SetLocalMuteUsers(localMuteUsers);
            if (onJoinCallback != null) e.RegisterOnJoinChannelCallback(onJoinCallback);
            if (micHolderUpdateCallback != null) e.RegisterMicHolderUpdateCallback(micHolderUpdateCallback);
            if (string.IsNullOrEmpty(MMVVEngine.currentMicDevice) && !string.IsNullOrEmpty(selectMicDeviceName))
            {
                MMVVEngine.SetMicDevice(selectMicDeviceName);
            }
            e.ConnectToRoom(roomId, character_uuid_, (uint)character_uuid_.GetHashCode());
            if (transmission) SetTransmission(type, alias);
            afterRegistrationCallback?.Invoke();
        }

        public void Disconnect(string type, string alias)
        {
            bool wasTransmitting = IsTransmitting(type, alias);
            RemoveMMVVEngine(type, alias);
            if (wasTransmitting) OnTransmissionChangedEvent?.Invoke(null, null);
        }

        public void DisconnectAll()
        {
            foreach (var e in mmvvEngines.Values)
            {
                e?.Close();
            }
            mmvvEngines.Clear();
        }

        /// <summary>
        /// The engine of this type and alias takes the microphone; every other engine stops
        /// transmitting.
        /// </summary>
        public void SetTransmission(string type, string alias)
        {
            var target = GetMMVVEngine(type, alias);
            foreach (var e in mmvvEngines.Values)
            {
                if (e != null) e.transmission = e == target;
            }
            OnTransmissionChangedEvent?.Invoke(type, alias);
        }

        public bool IsTransmitting(string type, string alias)
        {
            var e = GetMMVVEngine(type, alias);
            return e != null && e.IsTransmitting();
        }

        /// <summary>
        /// The connection type of the transmitting engine, or null.
        /// </summary>
        public string GetConnectionTypeOfTransmitting()
        {
            foreach (var pair in mmvvEngines)
            {
                if (pair.Value != null && pair.Value.IsTransmitting())
                {
                    int slash = pair.Key.IndexOf('/');
                    return slash < 0 ? pair.Key : pair.Key.Substring(0, slash);
                }
            }
            return null;
        }

        MMVVEngine Transmitting()
        {
            foreach (var e in mmvvEngines.Values)
            {
                if (e != null && e.IsTransmitting()) return e;
            }
            return null;
        }

        /// <summary>
        /// Saves a transmission to return to: the given type, or with null the one transmitting
        /// now.
        /// </summary>
        public void PushStackTransmittingConnectionType(string type)
        {
            transmittingStack.Push(type ?? GetConnectionTypeOfTransmitting());
        }

        /// <summary>
        /// Returns the microphone to the last saved type.
        /// </summary>
        public void PopStackTransmittingConnectionType()
        {
            if (transmittingStack.Count == 0) return;
            var type = transmittingStack.Pop();
            if (type != null) SetTransmission(type, null);
        }

        public string PeekStackTransmittingConnectionType()
        {
            return transmittingStack.Count > 0 ? transmittingStack.Peek() : null;
        }

        public RoomMember GetRoomMember(string type, string alias, uint appUserIntId)
        {
            var e = GetMMVVEngine(type, alias);
            if (e == null) return null;
            foreach (var m in e.members.ToArray())
            {
                if (m != null && m.appUserIntId == appUserIntId) return m;
            }
            return null;
        }

        public void SetInputThreshold(float value)
        {
            inputThreshold = value;
            foreach (var e in mmvvEngines.Values)
            {
                if (e != null) e.inputThres = value;
            }
        }

        public float GetInputThreshold()
        {
            return inputThreshold;
        }

        public void SetMicLevel(float ratio)
        {
            micLevel = ratio;
            foreach (var e in mmvvEngines.Values)
            {
                if (e != null) e.micLevelMultiplier = ratio;
            }
        }

        /// <summary>
        /// Gives the engine of this type and alias the current mic level.
        /// </summary>
        public void UpdateMicLevel(string type, string alias)
        {
            var e = GetMMVVEngine(type, alias);
            if (e != null) e.micLevelMultiplier = micLevel;
        }

        /// <summary>
        /// A muted microphone is still read (so speaking while muted can be noticed) but sends
        /// silence.
        /// </summary>
        public void SetMicIsMute(bool mute)
        {
            micIsMute = mute;
            foreach (var e in mmvvEngines.Values)
            {
                if (e != null) e.inputVolRatio = mute ? 0f : 1f;
            }
        }

        public bool GetMicIsMute()
        {
            return micIsMute;
        }

        public void LocalMute(string character_uuid, bool mute)
        {
            uint id = (uint)character_uuid.GetHashCode();
            if (mute && !localMuteUsers.Contains(id)) localMuteUsers.Add(id);
            if (!mute) localMuteUsers.Remove(id);
            foreach (var e in mmvvEngines.Values)
            {
                e?.SetLocalMuteUsers(localMuteUsers);
            }
        }

        public bool IsExistLocalMuteUser(string character_uuid)
        {
            return localMuteUsers.Contains((uint)character_uuid.GetHashCode());
        }

        /// <summary>
        /// Peak of the microphone of the transmitting engine, as read.
        /// </summary>
        public float AudioEnergySelfRaw()
        {
            var e = Transmitting();
            return e == null || e.micbuf == null ? 0f : e.micbuf.timedMax;
        }

        /// <summary>
        /// Peak of the microphone of the transmitting engine, optionally scaled by its volume and
        /// gain, cut below its input threshold, or silenced while it sends no voice.
        /// </summary>
        public float AudioEnergySelf(bool enableInputThreshold, bool enableVolumeControl, bool enableSendVoiceDataDisabled)
        {
            var e = Transmitting();
            if (e == null || e.micbuf == null) return 0f;
            float energy = e.micbuf.timedMax;
            if (enableVolumeControl) energy *= e.inputVolRatio * e.micLevelMultiplier * e.currentGain;
            if (enableInputThreshold && energy < e.inputThres) energy = 0f;
            if (enableSendVoiceDataDisabled && e.sendVoiceDataDisabled) energy = 0f;
            return energy;
        }

        /// <summary>
        /// Loudness (linear) of one member of the engine of this type, or with user id 0 of all
        /// that it plays.
        /// </summary>
        public float AudioEnergy(string type, uint appUserIntId)
        {
            var e = GetMMVVEngine(type, null);
            if (e == null) return 0f;
            if (appUserIntId == 0)
            {
                return Util.DecibelToLinear(Mathf.Max(e.lastMixedDecibel[0], e.lastMixedDecibel[1]));
            }
            foreach (var m in e.members.ToArray())
            {
                if (m != null && m.appUserIntId == appUserIntId) return Util.DecibelToLinear(m.currentDecibel);
            }
            return 0f;
        }

        public void CreateEchoCancellerHintSampleBuffer(long conn)
        {
            echoCancellerHintBufs[conn] = new SampleBuffer(48000, MMVVEngine.micFrequency);
        }

        public void RemoveEchoCancellerHintSampleBuffer(long conn)
        {
            echoCancellerHintBufs.Remove(conn);
        }

        public void PushEchoCancellerHintSamples(long conn, float[] samples, int start, int len)
        {
            SampleBuffer b;
            if (echoCancellerHintBufs.TryGetValue(conn, out b)) b.PushSamples(samples, start, len);
        }

        /// <summary>
        /// Keeps the processed microphone frame (interleaved stereo, the left channel is kept)
        /// until the encoder takes it.
        /// </summary>
        public void PushVoiceRecognitionSamples(int frameLen, short[] frame)
        {
            lock (recognitionLock)
            {
                for (int i = 0; i < frameLen; i++) recognitionPending.Add(frame[i * 2]);
            }
        }

        /// <summary>
        /// The encoder took len samples: they become ready for recognition, 16-bit little endian.
        /// </summary>
        public void AddVoiceRecognitionBuffer(int len)
        {
            lock (recognitionLock)
            {
                int n = Math.Min(len, recognitionPending.Count);
                for (int i = 0; i < n; i++)
                {
                    short s = recognitionPending[i];
                    recognitionReady.Add((byte)s);
                    recognitionReady.Add((byte)(s >> 8));
                }
                recognitionPending.RemoveRange(0, n);
            }
        }

        /// <summary>
        /// The audio ready since the last call (null when none); it is taken out.
        /// </summary>
        public byte[] GetVoiceRecognitionBuffer()
        {
            lock (recognitionLock)
            {
                if (recognitionReady.Count == 0) return null;
                var r = recognitionReady.ToArray();
                recognitionReady.Clear();
                return r;
            }
        }

        public void ClearVoiceRecognitionBuffer()
        {
            lock (recognitionLock)
            {
                recognitionPending.Clear();
                recognitionReady.Clear();
            }
        }
    }
}//namespace mmvv
