using System;
using System.Text;

namespace IwSdk.Common.Constant
{
    /// <summary>
    /// Tells downloaded binaries apart by their first bytes and splits the header of the
    /// encrypted kinds from their body.
    /// An engine asset bundle starts "UnityFS". An encrypted bundle: "IWBD", the body's length
    /// (4 bytes, big-endian), the 16-byte key id (the IV), then the encrypted body.
    /// An encrypted VRM: "IWVR", the file size (4 bytes, big-endian), the hash (32 ASCII bytes)
    /// and the motion flag (1 byte).
    /// </summary>
    public static class IW_BinaryConstant
    {
        //--------------------------------------------------------------
        public const string IW_WORLD_STATIC_OBJECT = "IW_WORLD_STATIC_OBJECT";

        const string UNITY_BUNDLE_MARK = "UnityFS";
        const string IW_BUNDLE_MARK = "IWBD";
        const string CRYPTED_VRM_MARK = "IWVR";
        const int KEY_ID_SIZE = 16;
        const int HASH_SIZE = 32;

        //--------------------------------------------------------------
        public static bool IsUnityAssetBundle(byte[] data)
        {
            return StartsWith(data, UNITY_BUNDLE_MARK);
        }

        //--------------------------------------------------------------
        public static bool IsIWBundle(byte[] data)
        {
            return StartsWith(data, IW_BUNDLE_MARK) && 8 + KEY_ID_SIZE <= data.Length;
        }

        //--------------------------------------------------------------
        public static bool IsCryptedVRM(byte[] data)
        {
            return StartsWith(data, CRYPTED_VRM_MARK) && 8 + HASH_SIZE + 1 <= data.Length;
        }

        //--------------------------------------------------------------
        // 暗号化バンドルの本体を返す。srcBytesCountは本体の長さ、keyIdは復号化ベクトル
        public static byte[] TreatVtBundleDownloadByte(byte[] data, out int srcBytesCount, out byte[] keyId)
        {
            srcBytesCount = ReadBigEndian(data, 4);
            keyId = new byte[KEY_ID_SIZE];
            Array.Copy(data, 8, keyId, 0, KEY_ID_SIZE);
            int bodyStart = 8 + KEY_ID_SIZE;
            int count = Math.Min(srcBytesCount, data.Length - bodyStart);
            var body = new byte[count];
            Array.Copy(data, bodyStart, body, 0, count);
            return body;
        }

        //--------------------------------------------------------------
        // 暗号化VRMのヘッダを読む
        public static void TreatVtVRMDownloadByte(byte[] data, ref uint fileSize, ref string fileHash, ref byte motion)
        {
            fileSize = (uint)ReadBigEndian(data, 4);
            fileHash = Encoding.ASCII.GetString(data, 8, HASH_SIZE);
            motion = data[8 + HASH_SIZE];
        }

        //--------------------------------------------------------------
        static int ReadBigEndian(byte[] data, int index)
        {
            return (data[index] << 24) | (data[index + 1] << 16) | (data[index + 2] << 8) | data[index + 3];
        }

        //--------------------------------------------------------------
        static bool StartsWith(byte[] data, string mark)
        {
            if (data == null || data.Length < mark.Length)
            {
                return false;
            }
            for (int i = 0; i < mark.Length; ++i)
            {
                if (data[i] != (byte)mark[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
