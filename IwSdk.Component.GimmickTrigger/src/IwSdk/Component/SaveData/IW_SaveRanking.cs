/*
 * Holds the definition of one ranking and the rows last received for it. ClearRanking followed by
 * AddRankingElement fills the server ranking, and ClearRtRanking followed by AddRtRankingElement
 * fills the real-time one. GetLatestRanking returns whichever list was cleared last. IsUpdateOK
 * and StartRestrictTimer together keep updates at least restrictTime_ seconds apart.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.SaveData
{
    /// <summary>
    /// A ranking over save data (IW_SaveData): RankingKey names it on the server. It keeps the
    /// ranking the server last sent, this player's own place (SelfRanking), and the real-time
    /// ranking shown on the world's boards; GetLatestRanking gives whichever of the two came last.
    /// DisplayData lists the rows of the point window.
    /// </summary>
    public class IW_SaveRanking : MonoBehaviour
    {
        //--------------------------------------------------------------
        public class Ranking
        {
            public string name_;
            public int point_;
            public int rank_;
            public string characterUuid_;

            public Ranking(string name, int point, int rank, string characterUuid)
            {
                name_ = name;
                point_ = point;
                rank_ = rank;
                characterUuid_ = characterUuid;
            }
        }

        // ポイント画面の1行：targetData_のtargetSubKey_の合計
        [System.Serializable]
        public class DisplayData
        {
            public string caption_ = "";
            public IW_SaveData targetData_ = null;
            public List<string> targetSubKey_ = new List<string>();
        }

        //--------------------------------------------------------------
        [SerializeField] string rankingKey_ = "";
        [SerializeField] string menuTitle_ = "";
        [SerializeField] Sprite backGround_ = null;
        [SerializeField] List<IW_SaveData> saveData_ = new List<IW_SaveData>();
        [SerializeField] List<DisplayData> displayData_ = new List<DisplayData>();
        [SerializeField] float restrictTime_ = 5f;      //更新の最短間隔（秒）
        /// <summary>
        /// Starts at zero, so the first IsUpdateOK call returns true.
        /// </summary>
        float restrictEndTime_ = 0f;

        List<Ranking> ranking_ = new List<Ranking>();
        List<Ranking> rtRanking_ = new List<Ranking>();     //リアルタイムランキング
        bool rtLatest_ = false;     //最後に受けたのがリアルタイムランキングか

        //--------------------------------------------------------------
        public string RankingKey => rankingKey_;
        public string MenuTitle => menuTitle_;
        public Sprite BackGround => backGround_;
        /// <summary>
        /// Set by callers. ClearRanking resets it to null, while ClearRtRanking leaves it as it is.
        /// </summary>
        public Ranking SelfRanking { get; set; } = null;

        //--------------------------------------------------------------
        public List<IW_SaveData> GetSaveData()
        {
            // Returns the serialized list itself, so changes a caller makes reach this component.
            return saveData_;
        }

        public List<DisplayData> GetDisplayData()
        {
            return displayData_;
        }

        // 最後に受けたランキングの行（サーバーのものか、リアルタイムのもの）
        public List<Ranking> GetLatestRanking()
        {
            return rtLatest_ ? rtRanking_ : ranking_;
        }

        //--------------------------------------------------------------
        // 前の更新から最短間隔が過ぎていれば更新してよい
        public bool IsUpdateOK()
        {
            // This only checks; the caller starts the next wait with StartRestrictTimer. Example:
            // with restrictTime_ 5 and StartRestrictTimer called at 12.0, this returns false until
            // Time.time reaches 17.0.
            return Time.time >= restrictEndTime_;
        }

        public void StartRestrictTimer()
        {
            restrictEndTime_ = Time.time + restrictTime_;
        }

        //--------------------------------------------------------------
        public void ClearRanking()
        {
            ranking_.Clear();
            SelfRanking = null;
            // Points GetLatestRanking back at the server list even before any row is added.
            rtLatest_ = false;
        }

        public void AddRankingElement(string name, int point, int rank, string characterUuid)
        {
            // Rows are kept in the order added. rank_ is stored as given, and nothing sorts the
            // rows.
            ranking_.Add(new Ranking(name, point, rank, characterUuid));
        }

        public void ClearRtRanking()
        {
            rtRanking_.Clear();
            // The flag is set here, not when rows are added, so an empty real-time ranking still
            // counts as the latest.
            rtLatest_ = true;
        }

        public void AddRtRankingElement(string name, int point, int rank)
        {
            // Real-time rows carry no character uuid.
            rtRanking_.Add(new Ranking(name, point, rank, null));
        }
    }
}
