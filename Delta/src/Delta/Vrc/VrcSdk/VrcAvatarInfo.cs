/*
 * Carries the descriptive strings for one avatar as a serializable record.
 * VrcAvatarLoadManager.StartLoad reads ImageFilePath to decide where the request goes in its load
 * queue.
 */
using System;
using UnityEngine;

namespace Delta.Vrc.VrcSdk
{
    [Serializable]
    public class VrcAvatarInfo
    {
        public string VrcId;
        public string RelationId;
        public string Gender;
        public string Clothes;
        public string Hair;
        public string VrcFileName;

        /// <summary>画像ファイル</summary>
        public string ImageFilePath;

        /// <summary>
        /// Every parameter defaults to an empty string, so omitted fields end up empty rather than
        /// null.
        /// </summary>
        public VrcAvatarInfo(string vrcId = "", string relationId = "", string gender = "", string clothes = "", string hair = "", string vrcFileName = "", string imageFilePath = "")
        {
            VrcId = vrcId;
            RelationId = relationId;
            Gender = gender;
            Clothes = clothes;
            Hair = hair;
            VrcFileName = vrcFileName;
            ImageFilePath = imageFilePath;
        }
    }
}
