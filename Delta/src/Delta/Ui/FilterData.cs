/*
 * Serializable list of filter entries, with a linear lookup by ID.
 */
namespace Delta.Ui
{
    [System.Serializable]
    public class FilterData
    {
        /// <summary>
        /// フィルターデータ
        /// </summary>
        public Data[] datas;

        /// <summary>
        /// フィルターデータの個別取得
        /// </summary>
        public Data GetData(int id)
        {
            // Returns the first entry whose ID matches, or null when none does; if IDs repeat, the
            // earlier entry is returned.
            for (int i = 0; i < datas.Length; i++)
            {
                Data data = datas[i];

                if (data.ID == id) { return data; }
            }

            return null;
        }


        [System.Serializable]
        public class Data
        {
            public int ID;
            public int SortNo;
            public string Name;
            public string Path;
        }


    }
}
