/*
 * Packs gimmick state into fixed-offset byte payloads, sends them over the gimmick synchronization
 * channel, and applies them to Unity components on receipt: sound playback, text, texture index,
 * streaming URL and rigidbody velocity. Each feature pairs a sender, a receiver and a setter. The
 * sender finds the object's IW_GimmickSynchronize, fills a buffer sized by
 * IW_GimmickActionCluster.GetSynchroDataSize through MrsGen setters and passes it to
 * SendSynchronize. The receiver reads the same offsets and calls the setter that changes the
 * component. Some senders check NeedCast and apply the change locally when no cast is needed. The
 * sound path shares playback state on IW_Sound plus the recieveSoundGimmickTime field, and the
 * closing methods check ticket dates and area capacity and gate room joins behind a hashed
 * password prompt.
 */
using Delta.Core.Utility;
using Delta.Ui.World;
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.World;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Playables;
using Delta.Core;
using System.Text;
using UnityEngine.Audio;
using Delta.Network;
using Delta.Network.Container;
using Delta.Core.GameTime;
using Delta.Core.Language;
using Delta.Ui.Common;

namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        #region Sound
        /// <summary>
        /// Full sound-state payload for eSetSoundLoop. Layout: flag at 0, volume f32 at 1, loop at
        /// 5, start time f64 at 6, play index i32 at 14, pause time f32 at 18, single-play serial
        /// u32 at 22, action byte at 26, start-play flag at 27, reserved i32 at 28.
        /// ReceiveSyncSoundData reads exactly these offsets, so both must change together.
        /// </summary>
        private void SendSyncSoundData(
            GameObject obj, 
            float setVolume, 
            bool isLoop, 
            double playStartTime, 
            int currentPlayIdx, 
            float pauseTime,
            uint singleId,
            IW_Sound.eSET_TYPE sendAction,
            bool startPlay,
            bool isBroadCast)
        {
            // Without a synchronize component there is no channel, and the call sends nothing.
            IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);

            if (sync != null)
            {
                // The size comes from the cluster table, so it must cover the last field, which
                // ends at byte 32.
                int size = IW_GimmickActionCluster.GetSynchroDataSize(
                        IW_GimmickActionType.eSetSoundLoop);

                byte[] sendData = new byte[size];

                // The receiver decodes the rest only when this first byte is true.
                MrsGen.set_bool(sendData, 0, true);                         // Use Custom
                MrsGen.set_f32(sendData, 1, setVolume);                     // 音量
                MrsGen.set_bool(sendData, 5, isLoop);                       // ルーピングフラグ
                MrsGen.set_f64(sendData, 6, playStartTime);                 // 再生開始Time
                MrsGen.set_i32(sendData, 14, currentPlayIdx);               // リストの再生インデックス
                MrsGen.set_f32(sendData, 18, pauseTime);                    // 一時停止情報
                MrsGen.set_u32(sendData, 22, singleId);                     // 単体再生時のシリアル番号
                MrsGen.set_u8(sendData, 26, (byte)sendAction);              // アクション列挙
                MrsGen.set_bool(sendData, 27, startPlay);                   // 再生中？
                MrsGen.set_i32(sendData, 28, 0);                            // 予備領域

                // isBroadCast is passed through unchanged and picks how SendSynchronize
                // distributes the payload.
                SendSynchronize(sync, IW_GimmickActionType.eSetSoundLoop, sendData, isBroadCast);
            }
        }

        /// <summary>
        /// Decodes the payload written by SendSyncSoundData and forwards it to SetSoundData for the
        /// IW_Sound on the receiving object.
        /// </summary>
        private void ReceiveSyncSoundData(IW_GimmickSynchronize obj_, byte[] data_)
        {
            // A false flag at offset 0 means the payload is ignored entirely.
            if (MrsGen.get_bool(data_, 0))
            {
                var setVolume = MrsGen.get_f32(data_, 1);                  // 音量
                var isLoop = MrsGen.get_bool(data_, 5);                    // ルーピングフラグ
                var playStartTime = MrsGen.get_f64(data_, 6);              // 再生開始Time
                var currentPlayIdx = MrsGen.get_i32(data_, 14);            // リストの再生インデックス
                var pauseTime = MrsGen.get_f32(data_, 18);                 // 一時停止情報
                var SingleId = MrsGen.get_u32(data_, 22);                  // 単体再生時のシリアル番号
                var Action = (IW_Sound.eSET_TYPE)MrsGen.get_i8(data_, 26); // アクション列挙
                var startPlay = MrsGen.get_bool(data_, 27);                // 再生中？
                var obj2 = MrsGen.get_i32(data_, 28);                      // 予備領域

                // GetComponent may return null, and SetSoundData then returns at once.
                SetSoundData(obj_.GetComponent<IW_Sound>(), setVolume, SingleId, isLoop, playStartTime, currentPlayIdx, pauseTime, Action, startPlay);
            }
        }

        /// <summary>
        /// Applies sound state in a fixed order: resolve a clip by serial, rebuild the time table
        /// for Play when needed, apply volume, store pause time and serial, then pause, play or
        /// stop. A non-negative pauseTime means paused. Otherwise a non-negative playIndex means
        /// play and a negative one means stop.
        /// </summary>
        private void SetSoundData(
            IW_Sound iwSound,
            float volume,
            uint serialId,
            bool loop,
            double startTime,
            int playIndex,
            float pauseTime,
            IW_Sound.eSET_TYPE command,
            bool startPlay)
        {
            if (iwSound == null) return;

            AudioClip tempClip = null;

            // Serial 0 means no single-play clip. Otherwise audioChangeActionList_ is scanned for
            // a matching SerialId, and because the loop does not break, the last match wins.
            if (serialId != 0 && audioChangeActionList_ != null)
            {
                foreach (var item in audioChangeActionList_)
                {
                    if (item.SerialId == serialId)
                    {
                        tempClip = item._setAudioClip;
                    }
                }
            }

            // サウンドのタイムテーブルを作る（音が途切れないように作るものだが現状必要かは不明）
            if (command == IW_Sound.eSET_TYPE.Play &&
                iwSound.NeedTableChange(tempClip != null))
            {
                // Playback is stopped and the indices reset before MakeTimeTable runs with the
                // resolved clip, which is null when no serial matched.
                SoundPlayerStop(iwSound);
                iwSound.MakeTimeTable(tempClip);
            }

            // setAudioList_ is the list of AudioSources that the volume, pause and stop steps
            // below act on.
            var soundList = iwSound.setAudioList_;

            // A negative volume leaves volume untouched. For example, -1 skips this block, while
            // 0.5 is written to every source and to the cached Volume.
            if (volume >= 0.0f)
            {
                for (int i = 0; i < soundList.Count; i++)
                {
                    soundList[i].volume = volume;
                }
                iwSound.Volume = volume;
            }

            // Pause time and serial are stored even when playback is stopped below, so later calls
            // see the latest values.
            iwSound.PauseTime = pauseTime;
            iwSound.SinglePlaySerialId = serialId;

            // Pause takes priority over playIndex. SyncSoundToDataOnlySend and
            // SyncSoundToDataOnlyRecv pass -1 here, so they reach the play or stop branches.
            if (pauseTime >= 0.0f)
            {
                foreach (var item in soundList)
                {
                    if (item != null && item.isPlaying)
                        item.Pause();
                }
            }
            else if (playIndex >= 0)
            {
                // A start time equal to the stored AcceptTime counts as already handled and is not
                // replayed.
                if (startTime != iwSound.AcceptTime)
                {
                    // PlaySound gets both the requested start time and the current IWTime, and its
                    // return value reports whether playback is waiting.
                    var isWait = iwSound.PlaySound(startTime, IWTime.CurrentTime, playIndex, loop);

                    // The single-clip fallback plays only if all of these hold: not waiting, not
                    // looping, AcceptTime not positive, a serial given, no earlier receive on this
                    // sound, and startPlay set.
                    if (isWait == false && loop == false && iwSound.AcceptTime <= 0 && serialId > 0 && iwSound.IsReceive == false
                        && startPlay == true)
                    {
                        iwSound.PlaySingleSound();
                    }
                }
            }
            else
            {
                // A negative playIndex without a pause stops every source and resets the indices.
                SoundPlayerStop(iwSound);
            }

            // Set after every non-null call, so the IsReceive condition above only lets the first
            // applied state start a single clip.
            iwSound.IsReceive = true;
        }

        /// <summary>
        /// Stops every non-null AudioSource in setAudioList_ and resets playback indices.
        /// IsListPlaycheck is cleared only when isStop is true.
        /// </summary>
        private void SoundPlayerStop(IW_Sound gmk, bool isStop = true)
        {
            if (gmk != null)
            {
                if (gmk != null)
                {
                    if (isStop == true)
                        gmk.IsListPlaycheck = false;

                }

                // After a stop, PlaySoundIdx is 0, CurrentIndex is -1 and PauseTime is -1, which
                // SetSoundData reads as not paused.
                gmk.PlaySoundIdx = 0;
                gmk.CurrentIndex = -1;
                gmk.PauseTime = -1;
                for (int i = 0; i < gmk.setAudioList_.Count; i++)
                {
                    var item2 = gmk.setAudioList_[i];

                    if (item2 != null)
                    {
                        item2.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only for a Play action when a source is already playing, the action
        /// carries no clip of its own and CurrentIndex is 0 or higher. Every other case, including
        /// all non-Play actions, returns true.
        /// </summary>
        private bool IsPlayCheck(IW_GimmickBase gimmick, IW_GimmickAction_AudioChange action)
        {
            // The scan below stops at the first playing source, so one playing source is enough to
            // block.
            if (action._setType == IW_Sound.eSET_TYPE.Play)
            {
                bool PlayDeta = false;
                for (int i = 0; i < action._soundData.setAudioList_.Count; i++)
                {
                    AudioSource audioVoice = action._soundData.setAudioList_[i];

                    if (audioVoice != null && audioVoice.isPlaying)
                    {
                        PlayDeta = true;
                        break;
                    }
                }

                // 既に音声があれば終了
                if (PlayDeta == true && action._setAudioClip == null &&
                    0 <= action._soundData.CurrentIndex)
                {
                    // Playback already in progress is left running rather than restarted.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Maps an elapsed time onto a position in the clip, returning -1 when a non-looping clip
        /// has finished.
        /// </summary>
        private float SoundPlayPos(bool isLoop, AudioClip clip, double time)
        {
            float ret = 0.0f;
            // A null clip counts as length 0.
            var clipLen = (clip == null) ? (0) : (clip.length);

            if (isLoop)
            {
                // Looping wraps by removing whole clip lengths. For a 10 s clip and time 25, the
                // result is 25 - 2*10 = 5.
                ret = (time < clipLen) ? ((float)time) : ((float)(time - (int)(time / clipLen) * clipLen));
            }
            else
            {
                // Non-looping returns -1 once time reaches the clip length. For a 10 s clip, time
                // 12 gives -1 and time 4 gives 4.
                ret = (time < clipLen) ? ((float)time) : (-1f);
            }

            return ret;
        }

        /// <summary>
        /// Converts seconds since the Unix epoch into a UTC DateTime. AddSeconds keeps fractions,
        /// so 90.5 gives one minute and 30.5 seconds past the epoch.
        /// </summary>
        public static DateTime UnixTimeToDateTime(double unixTime)
        {
            var dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dt = dt.AddSeconds(unixTime);
            return dt;
        }

        /// <summary>
        /// Lightweight sound sync that carries only the sound's UUID, the send time, the command
        /// and the play index. When casting, it packs an eSupplementaryActionFor33 payload sent
        /// without broadcast. Otherwise it applies the command locally with volume 1, serial 0,
        /// start time 0 and no pause.
        /// </summary>
        private void SyncSoundToDataOnlySend(
            IW_GimmickSynchronize sync,
            IW_Sound gmk,
            IW_Sound.eSET_TYPE type)
        {
            // The sound gimmick's own synchronize component supplies the UUID, while sync is only
            // the channel the message travels on.
            var gmkSync = (gmk == null) ? (null) : gmk.GetComponent<IW_GimmickSynchronize>();

            if (sync == null || gmkSync == null) return;

            // NeedCast decides between the network path and the local path.
            if (NeedCast(gmk))
            {
                var actionType = IW_GimmickActionType.eSupplementaryActionFor33;
                int size = IW_GimmickActionCluster.GetSynchroDataSize(actionType);
                byte[] sendData = new byte[size];

                // Layout: UUID u64 at 0, send time f64 at 8, command i32 at 16, play index i32 at
                // 20.
                MrsGen.set_u64(sendData, 0, gmkSync.UUID);          // SoundGimmickのUUID
                MrsGen.set_f64(sendData, 8, IWTime.CurrentTime);    // 再生時間
                MrsGen.set_i32(sendData, 16, (int)type);            // 設定コマンド
                MrsGen.set_i32(sendData, 20, gmk.PlaySoundIdx);     // プレイインデックス

                SendSynchronize(sync, actionType, sendData, false);
            }
            else
            {
                // The local path zeroes the shared receive time, while the receive path stores the
                // sender's time there instead.
                recieveSoundGimmickTime = 0.0f;

                SetSoundData(
                    gmk,
                    1.0f,
                    0,
                    gmk.isLoopSound_,
                    0.0f,
                    gmk.PlaySoundIdx,
                    -1.0f,
                    type,
                    false);
            }
        }

        /// <summary>
        /// Resolves the target sound by the UUID in the payload, not by obj_, and converts the send
        /// time into elapsed time.
        /// </summary>
        private void SyncSoundToDataOnlyRecv(IW_GimmickSynchronize obj_, byte[] data_)
        {
            if (obj_ == null || data_ == null) return;

            // An unknown UUID yields a null gimmick, and the message is dropped.
            var syncSound = IW_GimmickSynchronize.GetSynchronizeByUUID(MrsGen.get_u64(data_, 0));
            var gmk = (syncSound == null) ? (null) : (syncSound.GetComponent<IW_Sound>());

            if (gmk != null)
            {
                var sendTime = MrsGen.get_f64(data_, 8);                // 再生時間
                var type = MrsGen.get_i32(data_, 16);                   // 設定コマンド
                var playSoundIdx = MrsGen.get_i32(data_, 20);           // インデック

                // Stores the sender's time in the field shared with the local path of
                // SyncSoundToDataOnlySend.
                recieveSoundGimmickTime = sendTime;

                // The start time is the time elapsed since the send. Sent at 100.0 and received at
                // 100.25, SetSoundData gets 0.25.
                SetSoundData(
                    gmk,
                    1.0f,
                    0,
                    gmk.isLoopSound_,
                    IWTime.CurrentTime - sendTime,
                    playSoundIdx,
                    -1.0f,
                    (IW_Sound.eSET_TYPE)type,
                    false);
            }
        }

        /// <summary>
        /// Moves an index by addIdx inside the list, wrapping when isListLoop is set and otherwise
        /// keeping nowIdx at either end. A null or empty list returns -1.
        /// </summary>
        private int GetChangeSoundIdx(int nowIdx, int addIdx, List<AudioClip> soundList, bool isListLoop)
        {
            if ((soundList == null) || (soundList.Count < 1))
            {
                return -1;
            }

            int limit = soundList.Count;
            int id = nowIdx + addIdx;

            // Stepping below 0 with 3 clips gives 2 when looping and nowIdx when not.
            if (id < 0)
            {
                id = isListLoop ? soundList.Count - 1 : nowIdx;
            }
            else if (limit <= id)
            {
                // Stepping past the end with 3 clips, for example 2 + 1 = 3, gives 0 when looping
                // and 2 when not. NextSoundListPlay reads an unchanged index as the end of the
                // list.
                id = isListLoop ? 0 : nowIdx;
            }

            return id;
        }

        /// <summary>
        /// Advances the list by one clip through SetSoundAction and stops playback when the list is
        /// finished.
        /// </summary>
        private void NextSoundListPlay(IW_Sound gmk)
        {
            if (gmk == null || gmk.soundGimmickAction == null) return;

            // The null check on gmk repeats the guard above, so isLoop is simply isLoopSound_.
            var isLoop = (gmk == null) ? (false) : (gmk.isLoopSound_);
            var preIdx = gmk.PlaySoundIdx;
            // With isLoop false and the last clip playing, the index does not change, which
            // triggers the stop below.
            var newIdx = GetChangeSoundIdx(preIdx, 1, gmk.GetAudioClips(), isLoop);

            // 再生音声リストを終えたら停止して終了
            if (newIdx == preIdx)
            {
                // Stopping resets PlaySoundIdx to 0.
                SoundPlayerStop(gmk);
                return;
            }

            // 再生音声インデックスを次に変更設定する
            gmk.PlaySoundIdx = newIdx;
            // Play and the new index are set only for the SetSoundAction call. Afterwards
            // PlaySoundIdx is restored to preIdx and the action type is set to PlayList.
            gmk.soundGimmickAction._setType = IW_Sound.eSET_TYPE.Play;
            SetSoundAction(gmk, gmk.soundGimmickAction);
            gmk.PlaySoundIdx = preIdx;
            gmk.soundGimmickAction._setType = IW_Sound.eSET_TYPE.PlayList;
        }
        #endregion

        #region Text
        /// <summary>
        /// Truncates a string to at most maxByte UTF-8 bytes, stopping before a char whose bytes
        /// would exceed the limit.
        /// </summary>
        private string CutByte(string moto, int maxByte)
        {
            string ret = "";
            int total = 0;

            for (int i = 0; i < moto.Length; i++)
            {
                char c = (char)moto[i];
                char[] c1 = new char[] { c };
                // Each char is encoded alone to count its bytes. For "aé" with maxByte 2, 'a'
                // brings the total to 1 and 'é' brings it to 3, which is over 2, so the result is
                // "a".
                byte[] bc = Encoding.UTF8.GetBytes(c1);
                total += bc.Length;

                // The first char over the limit ends the loop, so no later, shorter char is
                // appended.
                if (total > maxByte)
                {
                    break;
                }
                ret += new string(c1);
            }
            return ret;
        }

        /// <summary>
        /// Cuts the text to 200 UTF-8 bytes, then either sends it in an eSetText payload or writes
        /// it directly to obj when no cast is needed.
        /// </summary>
        private void SendTextSet(GameObject obj, IW_GimmickAction_SetText act, IW_GimmickBase gmk, bool isBroad)
        {
            string text = act.text_;

            // The 200-byte cut keeps the text within the 204-byte string field written below.
            text = IW_GimmickAction_SetText.StringCutAsUTF8(text, 200);


            // Castが必要
            if (NeedCast(gmk))
            {
                IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);

                if (sync == null) return;

                // If the object has no synchronize component, the text is neither sent nor applied
                // locally.
                int size = IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.eSetText);
                byte[] sendData = new byte[size];

                // Layout: flag at 0, then a string field of 204 bytes starting at 1.
                MrsGen.set_bool(sendData, 0, true);
                MrsGen.set_str(sendData, 1, text, 204);

                SendSynchronize(sync, IW_GimmickActionType.eSetText, sendData, isBroad);
            }
            else
            {
                SetText(obj, text);
            }
        }

        /// <summary>
        /// Reads the string field written by SendTextSet and applies it to the object that owns the
        /// synchronize component.
        /// </summary>
        private void ReceiveSetText(IW_GimmickSynchronize sync, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                string movingImageURL = "";
                // The 204-byte length must match the size used by SendTextSet.
                MrsGen.get_str(data, 1, ref movingImageURL, 204);
                SetText(sync.gameObject, movingImageURL);
            }
        }

        /// <summary>
        /// Writes to the first text component found, in the order TextMesh, TMP_Text, then UI Text.
        /// If none is present, nothing changes.
        /// </summary>
        private void SetText(GameObject obj, string txt)
        {
            TextMesh textMesh = obj.gameObject.GetComponent<TextMesh>();
            TMP_Text tmpText = obj.gameObject.GetComponent<TMP_Text>();
            Text text = obj.gameObject.GetComponent<Text>();

            // When an object has more than one of these components, only the first in this order
            // is updated.
            if (textMesh != null)
            {
                textMesh.text = txt;
                return;
            }
            if (tmpText != null)
            {
                tmpText.text = txt;
                return;
            }
            if (text != null)
            {
                text.text = txt;
                return;
            }
        }
        #endregion

        #region Texture

        /// <summary>
        /// Assigning through Renderer.material gives this renderer its own material instance, so
        /// other renderers sharing the material keep their texture.
        /// </summary>
        private void SetTexture(GameObject obj, Texture tex )
        {
            Renderer renderr = obj.gameObject.GetComponent<Renderer>();
            if (renderr == null)
            {
                return;
            }

            // A null texture from the bank clears the main texture.
            renderr.material.mainTexture = tex;
        }

        /// <summary>
        /// Sends only a texture index in an eSetTexture payload. The receiver resolves the texture
        /// from its own IW_TextureBank, so all clients need banks with the same order.
        /// </summary>
        private void SendTextureIndex(GameObject obj, int index, bool isBroadCast)
        {
            if (obj != null)
            {
                IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);
                // Unity's implicit bool conversion treats both null and a destroyed component as
                // false.
                if (sync)
                {

                    int size = IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.eSetTexture);
                    byte[] sendData = new byte[size];

                    MrsGen.set_bool(sendData, 0, true);
                    MrsGen.set_i32(sendData, 1, index);

                    SendSynchronize(sync, IW_GimmickActionType.eSetTexture, sendData, isBroadCast);
                }
                else
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_SetTexture : " + obj);
                }
            }
        }

        /// <summary>
        /// Resolves the received index through the IW_TextureBank on the object from
        /// GetStaticInWorld and applies the texture to the receiving object.
        /// </summary>
        private void RecieveTextureIndex(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0)) {

                int index = MrsGen.get_i32(data, 1);

                // If there is no bank object or no IW_TextureBank component, the message is
                // dropped without a warning.
                GameObject iw_texBank = GetStaticInWorld();
                if (iw_texBank == null) {
                    return;
                }

                var txtResource = iw_texBank.GetComponent<IW_TextureBank>();
                if (txtResource == null) {
                    return;
                }

                // The index is passed to GetTexture as received, with no range check here.
                SetTexture(obj.gameObject, txtResource.GetTexture(index));

            }
        }
        #endregion

        #region URL
        // set url action when press skip action 
        public void SetAnyActionURL(IW_GimmickAction_SetURL act, string url)
        {
            // check action
            if (act == null && url.Length < 1)
            {
                return;
            }

            // when player enter the area , set url to same gimmick and same action index 
            if (IWClient.Instance.inRoom) {
                // Inside a room the URL goes over the network through SendSetURL. Outside one it
                // is applied directly, and a null act gives a null target, so SetURL returns at
                // once.
                SendSetURL(act, url);
            }else{
                SetURL((act == null) ? (null) : (act.gmkOBS_), url);
            }

        }
   
        // send set url
        public void SendSetURL(IW_GimmickAction_SetURL act, string sendURL)
        {
            // Target is not URL Gimmick.
            if (act == null) return;
            // An action without a target stream object has nothing to update.
            if (act.gmkOBS_ == null) return;

            // setURL target gimmick action
            var origin = IW_GimmickTriggerCluster.FindGimmickBaseAttached(act.transform);
            // Finds the gimmick that owns this action. Its UUID goes into the payload so receivers
            // can find the same action again.
            var gmk = (origin == null) ? (null) : (origin.GetComponent<IW_GimmickBase>());
            var sync = (gmk == null) ? (null) : GetGimmickSynchronize(gmk.gameObject);
            if (gmk == null || sync == null)
            {
                // Not regist module.
                return;
            }

            // get actTarget
            var actTarget = GetGimmickSynchronize(act.gmkOBS_.gameObject);
            if (actTarget == null)
            {
                return;
            }

            // The buffer is allocated once and reused on later calls, so each send overwrites the
            // previous contents.
            if (buffSetURL == null)
            {
                buffSetURL = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.eSetMovingImageURL)];
            }

	        int idxEvent  = 0;
	        int idxAction = 0;

            // The event and action indices locate act inside gmk. If act is not found, nothing is
            // sent.
            if(!gmk.GetGimmickActionListIdx(act, ref idxEvent, ref idxAction))
            {
                return;
            }

            // Layout: URL in a 256-byte field at 0, event index at 256, action index at 260, owner
            // UUID at 264.
            MrsGen.set_str(buffSetURL, 0, sendURL, 256);
	        MrsGen.set_i32(buffSetURL, 256, idxEvent);
	        MrsGen.set_i32(buffSetURL, 260, idxAction);
	        MrsGen.set_u64(buffSetURL, 264, sync.UUID);

            // Sent through the target's synchronize component, and broadcast only when the owning
            // gimmick's CastType is eBroadCast.
            SendSynchronize(actTarget, IwSdk.Common.Constant.IW_GimmickActionType.eSetMovingImageURL, buffSetURL, gmk.CastType == IW_CastType.eBroadCast);

        }

        // Recv url
        public void ReceiveSetURL(IW_GimmickSynchronize obj, byte[] data)
        {
            // Decodes the URL payload, finds the matching action on the owning gimmick and applies
            // the URL to that action's stream target.
            if (data == null)
            {
                // Not regist module.
                return;
            }

            string url = "";
            MrsGen.get_str(data, 0, ref url, 256);

            int eventIndex = MrsGen.get_i32(data, 256);
            int actionIndex = MrsGen.get_i32(data, 260);

            ulong tgmkID = MrsGen.get_u64(data, 264);
            // Negative indices or a UUID of 0 are rejected before any lookup.
            if (eventIndex < 0 || actionIndex < 0 || tgmkID < 1)
            {
                return;
            }

            var tsync = IW_GimmickSynchronize.GetSynchronizeByUUID(tgmkID);
            var tgmk = (tsync == null) ? (null) : (tsync.GetComponent<IW_GimmickBase>());
            if (tgmk == null)
            {
                return;
            }

            // The type check before the cast means a stale or mismatched index returns quietly
            // instead of throwing an InvalidCastException.
            var act = tgmk.GetGimmickAction(eventIndex, actionIndex);
            if(act == null || act.GetActionType() != IwSdk.Common.Constant.IW_GimmickActionType.eSetMovingImageURL)
            {
                return;
            }

            var unpact = (IW_GimmickAction_SetURL)act;

            // The URL goes to the action's own gmkOBS_, not to obj, which is not used here.
            SetURL(unpact.gmkOBS_, url);
        }
        #endregion

        // gimmick obs url change
        public void SetURL(IW_StreamingOBS gmk, string url)
        {
            // With a null target or no ControllerOBS the stream is left unchanged.
            if (gmk == null)
            {
                return;
            }

            // replay obs 
            if (gmk.ControllerOBS != null)
            {
                // stop selfie check
                StopSelfieAvatarCheck(gmk.obsSelfieCamera_);
                // StopSelfieAvatarCheck runs before the stream is restarted with the new url.
                gmk.BeginStreamingOBS(url);
            }
        }

        #region Velocity

        /// <summary>
        /// Builds a direction from the transform axes of the target or of setDirTargetObject, or
        /// from the fixed setVelocityDir_. It scales that direction by setVelocityForce_, then adds
        /// it to or replaces the current rigidbody velocity. For example, Forward (0,0,1) with
        /// force 5 added to (1,0,0) gives (1,0,5).
        /// </summary>
        private Vector3 GetVelocity(IW_GimmickAction_SetVelocity act, GameObject target)
        {
            if(act == null || target == null)
            {
                return Vector3.zero;
            }

            Vector3 calVelocity = Vector3.zero;

            // isAnyTargetDir_ picks whose axes are used. Without isTransformDir_, the fixed vector
            // is used as is.
            if (act.isTransformDir_)
            {
                //変換に使用するオブジェクトを取得
                GameObject setDirTarget = (act.isAnyTargetDir_) ? (act.setDirTargetObject) : (target);

                // A missing direction object leaves the vector at zero. eAdd then keeps the
                // current velocity and eReplace sets it to zero.
                if(setDirTarget != null)
                {
                    //ベクトルの向きを変換
                    switch (act.velocityDirType_)
                    {
                        case IW_GimmickAction_SetVelocity.eTransFormDir.Forward:
                            calVelocity = setDirTarget.transform.forward;
                            break;

                        case IW_GimmickAction_SetVelocity.eTransFormDir.Back:
                            calVelocity = -(setDirTarget.transform.forward);
                            break;

                        case IW_GimmickAction_SetVelocity.eTransFormDir.Right:
                            calVelocity = setDirTarget.transform.right;
                            break;

                        case IW_GimmickAction_SetVelocity.eTransFormDir.Left:
                            calVelocity = -(setDirTarget.transform.right);
                            break;

                        case IW_GimmickAction_SetVelocity.eTransFormDir.Up:
                            calVelocity = setDirTarget.transform.up;
                            break;

                        case IW_GimmickAction_SetVelocity.eTransFormDir.Down:
                            calVelocity = -(setDirTarget.transform.up);
                            break;

                        default:
                            break;
                    }

                }

            }
            else
            {
                calVelocity = act.setVelocityDir_;
            }

            // Transform axes are unit length, so force equals speed. setVelocityDir_ is not
            // normalized here, so its length also scales the result.
            calVelocity *= act.setVelocityForce_;

            // Without a Rigidbody the base velocity is zero, so eAdd and eReplace give the same
            // result.
            Rigidbody targetRigid = target.GetComponent<Rigidbody>();
            var preVelocity = (targetRigid == null) ? Vector3.zero : targetRigid.velocity;

            // An unrecognised set type returns the current velocity unchanged.
            switch (act.setVelocityType_)
            {
                case IW_GimmickAction_SetVelocity.eSetType.eAdd:
                    preVelocity += calVelocity;
                    break;

                case IW_GimmickAction_SetVelocity.eSetType.eReplace:
                    preVelocity = calVelocity;
                    break;

                default:
                    break;
            }

            return preVelocity;
        }

        /// <summary>
        /// Sends a player id, a velocity and a position in an eAttachSetVelocityRigidbody payload
        /// through the object's synchronize component.
        /// </summary>
        private void SendAddVelocity(GameObject obj, Vector3 velocity, Vector3 pos, ulong playerId, bool isBroadCast)
        {
            IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);

            if (sync == null) return;

            // addPosBuffer_ is reused across calls, and each send overwrites all 32 bytes it
            // writes.
            if (addVelosityBuff_ == null)
            {
                addPosBuffer_ = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.eAttachSetVelocityRigidbody)];
            }

            // Layout: player id u64 at 0, velocity x/y/z f32 at 8/12/16, position x/y/z f32 at
            // 20/24/28.
            MrsGen.set_u64(addPosBuffer_, 0, playerId);

            MrsGen.set_f32(addPosBuffer_, 8, velocity.x);
            MrsGen.set_f32(addPosBuffer_, 12, velocity.y);
            MrsGen.set_f32(addPosBuffer_, 16, velocity.z);

            MrsGen.set_f32(addPosBuffer_, 20, pos.x);
            MrsGen.set_f32(addPosBuffer_, 24, pos.y);
            MrsGen.set_f32(addPosBuffer_, 28, pos.z);

            SendSynchronize(sync, IW_GimmickActionType.eAttachSetVelocityRigidbody, addPosBuffer_, isBroadCast);
        }

        /// <summary>
        /// Decodes the velocity payload and applies it when a player id is present.
        /// </summary>
        private void ReceiveVelocityData(IW_GimmickSynchronize obj, byte[] data)
        {
            var playerId = MrsGen.get_u64(data, 0);

            // A player id of 0 means the payload is ignored.
            if (obj != null && 0 < playerId)
            {
                var velocity = Vector3.zero;
                var pos = Vector3.zero;
                velocity.x = MrsGen.get_f32(data, 8);
                velocity.y = MrsGen.get_f32(data, 12);
                velocity.z = MrsGen.get_f32(data, 16);
                pos.x = MrsGen.get_f32(data, 20);
                pos.y = MrsGen.get_f32(data, 24);
                pos.z = MrsGen.get_f32(data, 28);

                SetVelocityData(obj.gameObject, velocity, pos, playerId);
            }
        }

        /// <summary>
        /// Makes the rigidbody non-kinematic so that physics moves it, then sets its velocity
        /// directly. Objects without a Rigidbody are left alone.
        /// </summary>
        private void SetVelocityData(GameObject obj, Vector3 velocity, Vector3 pos, ulong playerId)
        {
            Rigidbody rgdb = (obj == null) ? (null) : (obj.GetComponent<Rigidbody>());
            if (rgdb != null)
            {
                IwSdk.Common.IWLog.Log(">. user Idx: " + playerId.ToString() + " / " + IWClient.Instance.PlayerEntityID.ToString());

                // オブジェクトが動けるようにする
                rgdb.isKinematic = false;

                // This assignment replaces the current velocity rather than adding to it.
                rgdb.velocity = velocity;
            }
        }
        #endregion


        public bool IsSetWorldAction{get{return isSetWorldAction_;}set{isSetWorldAction_ = value;}}

        /// <summary>
        /// Shows an error popup, clears worldRequested_ and returns false unless the user has a
        /// ticket, the current time is inside the event window and the area is not full. Returns
        /// true otherwise.
        /// </summary>
        private bool RoomAllowCheck(EventAreaInfo area, Delta.Network.WebRequest.TicketEventInfoData eventInfo){

            // Current game time in Unix seconds, compared with the parsed event dates below.
            long currentTime = GameTimeManager.Instance.GetGameUnixTime();

            var Datetimeok = true;

            // With both dates set, the current time must lie strictly between them.
            if (eventInfo.eventTicketInfo.startDate != null && eventInfo.eventTicketInfo.startDate != "")
            {
                if (eventInfo.eventTicketInfo.endDate != null && eventInfo.eventTicketInfo.endDate != "")
                {
                    DateTime startTime = DateTime.Parse(eventInfo.eventTicketInfo.startDate);
                    DateTime endTime = DateTime.Parse(eventInfo.eventTicketInfo.endDate);
                    long startUnixTime = GameTimeManager.GetUnixTimeByDataTime(startTime);
                    long endUnixTime = GameTimeManager.GetUnixTimeByDataTime(endTime);
                    // With start 1000 and end 2000, time 1000 or 2000 fails and 1500 passes,
                    // because both boundaries are excluded.
                    if(currentTime <= startUnixTime || endUnixTime <= currentTime){
                        Datetimeok = false;
                    }
                }
            }

            // With only a start date, the current time must be strictly after it. Without a start
            // date there is no date limit.
            if (eventInfo.eventTicketInfo.startDate != null && eventInfo.eventTicketInfo.startDate != "")
            {
                if (eventInfo.eventTicketInfo.endDate == null || eventInfo.eventTicketInfo.endDate == "")
                {
                    DateTime startTime = DateTime.Parse(eventInfo.eventTicketInfo.startDate);
                    long startUnixTime = GameTimeManager.GetUnixTimeByDataTime(startTime);
                    if(currentTime <= startUnixTime){
                        Datetimeok = false;
                    }
                }
            }

            // Entry also requires that the real join count is below joinMax.
            if(eventInfo.haveTicket && Datetimeok){
                // 入場人数以下かチェック
                int? area_joinRealNum = area?.joinRealNum;
                int? area_joinMax = area?.joinMax;
                // A lifted comparison on null ints is false, so a missing area or limit counts as
                // not full. With joinRealNum 50 and joinMax 50 the area is full and entry is
                // refused.
                if(!(area_joinRealNum >= area_joinMax && area_joinRealNum != null && area_joinMax != null)){
                    return true;
                }
            }

            // Later checks override earlier ones: a date failure replaces the capacity message,
            // and the capacity message replaces the no-ticket message.
            string messege = "";
            if (!eventInfo.haveTicket)
            {
                messege = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_6_1");
            }

            int? joinNum = area?.joinNum;
            int? joinMax = area?.joinMax;

            // The capacity message is chosen by joinNum, while the entry check above uses
            // joinRealNum.
            if(joinNum >= joinMax && joinNum != null && joinMax != null){
                messege = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_6_2");
            }
            // A date failure always decides the final message.
            if(!Datetimeok){
                messege = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_6_3");
            }

            // The error popup is shown, then worldRequested_ is cleared before false is returned.
            var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");

            popup.Initialize(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_error_common_title"),
                             messege);

            worldRequested_ = false;
            return false;
        }

        /// <summary>
        /// For a room with a password, opens an input popup whose OK handler hashes the input and
        /// compares it with roomInfo.roomPassword before joining. A room without a password is
        /// joined directly at act.spawnPointName_.
        /// </summary>
        private void PassWordCheck(EventAreaInfo area, Delta.Network.WebRequest.TicketEventInfoData eventInfo , RoomInfo roomInfo , IW_GimmickAction_WorldChange act){
            // パスワード無しならParamにパスを入れて他鯖にジャンプ
            if (roomInfo.needPassword) {
                // ユーザーにパスワードを聴いて検証する
                var popupPassword = (PopupCommonInput)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Common_input");
                // The first button's handler does the check and join. The cancel button's handler
                // is empty.
                popupPassword.Initialize(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_areadetail_1_1"),
                                         ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_areadetail_1_2"),
                                         new PopupCommonInput.Param(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () => {
                                                // The input is read when OK is pressed, not when the
                                                // popup opens.
                                                var inputText = popupPassword.GetInputString();

                                                // 入力を公開しないためPWをハッシュ化する
                                                var hasher = new System.Security.Cryptography.SHA256CryptoServiceProvider();
                                                var hashBytes = hasher.ComputeHash( Encoding.UTF8.GetBytes( inputText ) );
                                                // BitConverter gives "AB-01-…". Lowercasing and
                                                // removing the dashes gives a 64-character hex
                                                // string such as "ab01…" for comparison with
                                                // roomPassword.
                                                string hashPassword = BitConverter.ToString(hashBytes).ToLower().Replace("-", "");
                                                
                                                // パスワードが異なるケースはぬける
                                                if (!(hashPassword == roomInfo.roomPassword)) {
                                                    // On a mismatch the error popup is shown and
                                                    // worldRequested_ is cleared, so another request can
                                                    // start.
                                                    var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                                                    popup.Initialize(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_error_common_title"),
                                                                    ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_5"));
                                                    worldRequested_ = false;
                                                    return;
                                                }

                                                // worldRequested_ is cleared only in the join
                                                // callback, after RoomManager.Join reports back.
                                                RoomManager.Join(roomInfo, roomInfo.eventId.ToString() , (gameObjects) =>
                                                {
                                                    worldRequested_ = false;
                                                }, null , null);
                                           }, true),
                                        new PopupCommonInput.Param(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), () => {
                                            }, true));
                // Input is restricted to integer characters.
                popupPassword.SetInputContentType(InputField.ContentType.IntegerNumber);

                // 自身がAgoraにインス立てた時のケース
                if (roomInfo.characterId == Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterId){
                    // When the room's characterId matches the logged-in user's, the field is
                    // filled from roomInfo.roomPassword and locked.
                    popupPassword.SetInputString(roomInfo.roomPassword);
                    popupPassword.SetInputInteractable(false);
                }
            }else{
                // This join also passes the action's spawn point name and a true flag, which the
                // password path does not pass.
                RoomManager.Join(roomInfo, roomInfo.eventId.ToString() , (gameObjects) =>
                {
                    worldRequested_ = false;
                }, null , act.spawnPointName_ , true);
            }
        }
    }
}
