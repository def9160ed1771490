/*
 * Plays a gimmick's clips in step with other players. MakeTimeTable builds one AudioSource per
 * clip, or one for a single clip, plus a table of where each clip starts on the list.
 * NeedTableChange says whether that rebuild is needed. PlaySound takes a shared start time and the
 * current time, stops the other sources and starts the chosen one at the elapsed offset, or
 * reports a wait while the start lies ahead. CurrentTime reads the position back in list time.
 */
using System.Collections.Generic;
using IwSdk.Component.Gimmick.Action;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// A sound player: a list of clips played one after another (or one clip given by an audio
    /// action), each on its own AudioSource (setAudioList_). The client shares when playback
    /// started (AcceptTime) so every player hears the same position: PlaySound works out which
    /// point of the clip to start from.
    /// </summary>
    public class IW_Sound : IW_GimmickBase
    {
        //--------------------------------------------------------------
        // サウンドの操作（同期ではbyteで送る）。PHYSICAL_REVERBの補数がNONE（送るものなし）
        public enum eSET_TYPE
        {
            /// <summary>
            /// Its bitwise complement ~(-1) is 0, which is NONE.
            /// </summary>
            PHYSICAL_REVERB = -1,
            NONE = 0,
            PLAY,           //最初から再生
            Play = PLAY,
            NEXT,           //次のサウンド
            PREV,           //前のサウンド
            PLAY_STOP,      //一時停止・再開
            STOP,           //停止
            VOLUME,         //音量
            /// <summary>
            /// Values run on from PLAY (1, shared with the alias Play): NEXT 2, PREV 3, PLAY_STOP
            /// 4, STOP 5, VOLUME 6, PlayList 7.
            /// </summary>
            PlayList,       //リストを順に再生中
        }

        //--------------------------------------------------------------
        [SerializeField] List<AudioClip> audioClips_ = new List<AudioClip>();
        public bool isLoopSound_ = false;                       //リストをループ
        [SerializeField] bool clipPlayStartMode_ = false;       //受信時に再生を始める

        /// <summary>
        /// Filled only by MakeTimeTable, one source per clip in list order, so index i plays clip i
        /// of the table built.
        /// </summary>
        public List<AudioSource> setAudioList_ = new List<AudioSource>();   //クリップごとの再生先
        public IW_GimmickAction_AudioChange soundGimmickAction = null;      //リスト再生のアクション

        /// <summary>
        /// Parallel to setAudioList_: entry i is the summed length of the clips before it, e.g.
        /// clips of 3 s, 5 s and 2 s give 0, 3 and 8.
        /// </summary>
        List<float> sectionStart_ = new List<float>();          //リスト上の各クリップの開始時間

        //--------------------------------------------------------------
        public int CurrentIndex { get; set; } = -1;             //再生中のリスト番号
        public int PlaySoundIdx { get; set; } = 0;
        public double AcceptTime { get; private set; } = 0;     //再生開始時刻
        public float Volume { get; set; } = 1f;
        public float PauseTime { get; set; } = -1;              //一時停止位置（負なら再生中）
        public uint SinglePlaySerialId { get; set; } = 0;       //単体再生のシリアル番号（0ならリスト）
        /// <summary>
        /// Recorded by PlaySound and reused by PlaySingleSound as its loop setting.
        /// </summary>
        public bool IsLoopPlayed { get; private set; } = false;
        public bool ClipPlayStartMode => clipPlayStartMode_;
        public bool IsReceive { get; set; } = false;            //同期を受信した
        public bool IsListPlaycheck { get; set; } = false;      //リスト再生中

        //--------------------------------------------------------------
        public List<AudioClip> GetAudioClips()
        {
            // Returns the serialized list itself, so a caller's changes alter what NeedTableChange
            // and MakeTimeTable see.
            return audioClips_;
        }

        //--------------------------------------------------------------
        // 再生中クリップのリスト上の開始時間
        public float CurrentSectionStartTime => (0 <= CurrentIndex && CurrentIndex < sectionStart_.Count) ? sectionStart_[CurrentIndex] : 0f;

        // リスト上の再生位置
        public float CurrentTime
        {
            get
            {
                if (CurrentIndex < 0 || setAudioList_.Count <= CurrentIndex || setAudioList_[CurrentIndex] == null)
                {
                    return 0f;
                }
                var source = setAudioList_[CurrentIndex];
                // A source without a clip gives frequency 0, which the next line treats as no
                // offset instead of dividing by zero.
                var freq = source.clip != null ? source.clip.frequency : 0;
                // Samples over rate give seconds into the clip: section start 8 s and 88200
                // samples at 44100 Hz give 8 + 2 = 10 s.
                return CurrentSectionStartTime + (freq > 0 ? (float)source.timeSamples / freq : 0f);
            }
        }

        //--------------------------------------------------------------
        // 再生先の作り直しが要るか。単体クリップは毎回、リストは再生先がリストと違えば
        public bool NeedTableChange(bool isSingle)
        {
            // A single clip is never compared, so it is rebuilt on every request; a source count
            // differing from the clip count also forces a rebuild.
            if (isSingle || setAudioList_.Count != audioClips_.Count)
            {
                return true;
            }
            for (int i = 0; i < audioClips_.Count; ++i)
            {
                // A destroyed source, or one holding a different clip at the same place, means the
                // list changed.
                if (setAudioList_[i] == null || setAudioList_[i].clip != audioClips_[i])
                {
                    return true;
                }
            }
            return false;
        }

        //--------------------------------------------------------------
        // 再生先とタイムテーブルを作る。singleClipがあればその1つだけ
        public void MakeTimeTable(AudioClip singleClip)
        {
            // Old sources are removed so rebuilds do not pile up AudioSource components; Destroy
            // takes effect at the end of the frame.
            foreach (var source in setAudioList_)
            {
                if (source != null)
                {
                    Destroy(source);
                }
            }
            setAudioList_.Clear();
            sectionStart_.Clear();

            // The single clip goes into a new list; audioClips_ itself is left unchanged.
            var clips = singleClip != null ? new List<AudioClip> { singleClip } : audioClips_;
            var start = 0f;
            foreach (var clip in clips)
            {
                var source = gameObject.AddComponent<AudioSource>();
                // Sources must not start on their own; PlaySound decides when and where each
                // plays.
                source.playOnAwake = false;
                source.clip = clip;
                // Volume is copied at build time; a later change to Volume does not reach existing
                // sources from here.
                source.volume = Volume;
                setAudioList_.Add(source);
                sectionStart_.Add(start);
                // A null clip adds no length, so the clip after it starts at the same list time.
                start += clip != null ? clip.length : 0f;
            }
        }

        //--------------------------------------------------------------
        // startTimeに始まった再生を now の位置から鳴らす。まだ開始前ならtrue（待ち）
        public bool PlaySound(double startTime, double now, int index, bool loop)
        {
            // Stored before the checks, so a refused or waiting call still changes the start time,
            // index and loop state.
            AcceptTime = startTime;
            CurrentIndex = index;
            IsLoopPlayed = loop;
            if (index < 0 || setAudioList_.Count <= index || setAudioList_[index] == null)
            {
                return false;
            }
            var elapsed = now - startTime;
            // A start still ahead returns true; nothing is played or stopped.
            if (elapsed < 0)
            {
                return true;
            }
            for (int i = 0; i < setAudioList_.Count; i++)
            {
                if (i != index && setAudioList_[i] != null)
                {
                    setAudioList_[i].Stop();
                }
            }
            var source = setAudioList_[index];
            var clip = source.clip;
            // The source loops only when looping is asked for and the table holds exactly one
            // source; in a list each clip plays once.
            source.loop = loop && setAudioList_.Count == 1;
            if (clip != null && clip.length > 0)
            {
                // Past the end of a non-looping clip nothing is played and false is returned.
                if (elapsed >= clip.length)
                {
                    if (!source.loop)
                    {
                        return false;
                    }
                    // Wraps into the clip: 23 s elapsed on a 10 s clip starts at 3 s.
                    elapsed %= clip.length;
                }
                source.Play();
                // Set after Play as a sample count, e.g. 3 s at 44100 Hz gives 132300; elapsed is
                // measured from startTime, not from the clip's section start.
                source.timeSamples = (int)(elapsed * clip.frequency);
            }
            return false;
        }

        //--------------------------------------------------------------
        // 単体クリップを頭から鳴らす
        public void PlaySingleSound()
        {
            // Uses only the first source; with no table nothing happens.
            if (setAudioList_.Count > 0 && setAudioList_[0] != null)
            {
                setAudioList_[0].loop = IsLoopPlayed;
                setAudioList_[0].Play();
            }
        }
    }
}
