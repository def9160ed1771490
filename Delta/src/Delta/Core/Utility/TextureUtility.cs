/*
 * Recognises DDS, KTX and ASTC images held as raw byte arrays and turns them into Unity textures.
 * Each format has a pair of methods. An Is...Header method checks the signature bytes and reads
 * the size fields, returning 0 when the format is not recognised. A Make...Texture method strips
 * the header and loads the rest with LoadRawTextureData, then calls Apply. Callers pass the
 * Is...Header outputs into the matching Make method, which does not re-check the header or the
 * array length.
 */
using UnityEngine;

namespace Delta.Core.Utility
{
    public class TextureUtility
    {
        /// <summary>
        /// Bytes skipped before the pixel data of a DDS file: the 4-byte signature plus the
        /// 124-byte header.
        /// </summary>
        private const int DDS_HEADER_SIZE = 128;
        private const int KTX_HEADER_SIZE = 64;
        /// <summary>
        /// These are OpenGL format enums. Only GL_RGBA is compared: it selects ETC2_RGBA8, and
        /// every other value gives ETC2_RGB.
        /// </summary>
        private const int GL_RGB = 0x1907;
        private const int GL_RGBA = 0x1908;
        /// <summary>
        /// Length of the ASTC header; IsDDSHeader also uses this constant as byte offset 16 for its
        /// width field.
        /// </summary>
        private const int ASTC_HEADER_SIZE = 16;

        //================================================================================
        // DDS.
        //================================================================================
        /// <summary>
        /// DDSファイルのヘッダ情報を取得する
        /// </summary>
        /// <param name="result">DDSファイルのバイナリ</param>
        /// <param name="width">取得した幅</param>
        /// <param name="height">取得した高さ</param>
        /// <returns>0=ヘッダ情報なし / 1=無圧縮 / 5=DXT5</returns>
        public static int IsDDSHeader(byte[] result, out int width, out int height)
        {
            // The outputs are zeroed first, so every failure path returns 0 with a 0 x 0 size.
            width = height = 0;

            if (result == null)
                return 0;

            // Requiring more than 128 bytes keeps the signature bytes at 84 to 87 and the size
            // fields at 12 and 16 in range.
            if (result.Length <= DDS_HEADER_SIZE)
                return 0;

            // Bytes 84 to 86 must match a fixed signature. Byte 87 then selects the variant, and
            // any other value there falls through to 0.
            if (result[84] == 0x44 && result[85] == 0x58 && result[86] == 0x54)
            {
                if (result[87] == 0x31) // Uncompress
                {
                    // Height and width are read as 32-bit integers through BitConverter at offsets
                    // 12 and 16.
                    height = System.BitConverter.ToInt32(result, 12);
                    width = System.BitConverter.ToInt32(result, ASTC_HEADER_SIZE);
                    return 1;
                }
                else if (result[87] == 0x35) // DXT5
                {
                    height = System.BitConverter.ToInt32(result, 12);
                    width = System.BitConverter.ToInt32(result, ASTC_HEADER_SIZE);
                    return 5;
                }
            }

            return 0;
        }
        /// <summary>
        /// DDSファイルのバイナリからテクスチャを構築する
        /// </summary>
        /// <param name="result">DDSファイルのバイナリ</param>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        /// <param name="isDXT5">DXT5 flag</param>
        /// <returns>Texture2D</returns>
        public static Texture2D MakeDDSTexture(byte[] result, int width, int height, bool isDXT5)
        {
            // Everything after the 128-byte header is uploaded as it is; for a 1000-byte file that
            // is 872 bytes. A false isDXT5 selects DXT1.
            byte[] buf = new byte[result.Length - DDS_HEADER_SIZE];
            System.Buffer.BlockCopy(result, DDS_HEADER_SIZE, buf, 0, result.Length - DDS_HEADER_SIZE);
            Texture2D tex2d = new Texture2D(width, height, isDXT5 ? TextureFormat.DXT5 : TextureFormat.DXT1, false);
            tex2d.LoadRawTextureData(buf);
            tex2d.Apply();
            return tex2d;
        }

        //================================================================================
        // KTX.
        //================================================================================
        /// <summary>
        /// KTXファイルのヘッダ情報を取得する
        /// </summary>
        /// <param name="result">KTXファイルのバイナリ</param>
        /// <param name="width">取得した幅</param>
        /// <param name="height">取得した高さ</param>
        /// <param name="format">取得したフォーマット(RGB or RGBA)</param>
        /// <returns></returns>
        public static int IsKTXHeader(byte[] result, out int width, out int height, out int format)
        {
            width = height = format = 0;

            if (result == null)
                return 0;

            // More than 64 bytes are required so that the identifier bytes and the fields at
            // offsets 32, 36 and 40 can be read.
            if (result.Length <= KTX_HEADER_SIZE)
                return 0;

            // The first four bytes are compared with the start of the KTX identifier. When they
            // match, the 32-bit fields at offsets 32, 36 and 40 become format, width and height.
            if (result[0] == 0xAB && result[1] == 0x4B && result[2] == 0x54 && result[3] == 0x58)
            {
                format = System.BitConverter.ToInt32(result, 32);
                width = System.BitConverter.ToInt32(result, 36);
                height = System.BitConverter.ToInt32(result, 40);
                return 1;
            }

            return 0;
        }
        /// <summary>
        /// KTXファイルのバイナリからテクスチャを構築する
        /// </summary>
        /// <param name="result">KTXファイルのバイナリ</param>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        /// <param name="format">フォーマット(RGB or RGBA)</param>
        /// <returns></returns>
        public static Texture2D MakeKTXTexture(byte[] result, int width, int height, int format)
        {
            // Pixel data is taken from offset 68, after the 64-byte header and four more bytes; a
            // 10,068-byte file yields 10,000 bytes.
            byte[] buf = new byte[result.Length - KTX_HEADER_SIZE - 4];
            System.Buffer.BlockCopy(result, 68, buf, 0, result.Length - KTX_HEADER_SIZE - 4);
            Texture2D tex2d = new Texture2D(width, height, (format == GL_RGBA) ? TextureFormat.ETC2_RGBA8 : TextureFormat.ETC2_RGB, false);
            tex2d.LoadRawTextureData(buf);
            tex2d.Apply();
            return tex2d;
        }

        //================================================================================
        // ASTC.
        //================================================================================
        /// <summary>
        /// ASTCファイルのヘッダ情報を取得する
        /// </summary>
        /// <param name="result">ASTCファイルのバイナリ</param>
        /// <param name="width">取得した幅</param>
        /// <param name="height">取得した高さ</param>
        /// <param name="xblock">取得したブロックサイズ(横)</param>
        /// <param name="yblock">取得したブロックサイズ(縦)</param>
        /// <returns></returns>
        public static int IsASTCHeader(byte[] result, out int width, out int height, out int xblock, out int yblock)
        {
            width = height = xblock = yblock = 0;

            if (result == null)
                return 0;

            if (result.Length <= ASTC_HEADER_SIZE)
                return 0;

            // After the four signature bytes, byte 4 and byte 5 hold the block width and height;
            // byte 6 is not read.
            if (result[0] == 0x13 && result[1] == 0xAB && result[2] == 0xA1 && result[3] == 0x5C)
            {
                xblock = result[0x4];
                yblock = result[0x5];
                // Dimensions are 24-bit little-endian values: the bytes 0x00, 0x04, 0x00 at
                // offsets 7 to 9 give 0 + 4 * 256 + 0 = 1024.
                width = result[0x7] + result[0x8] * 256 + result[0x9] * 256 * 256;
                height = result[0xA] + result[0xB] * 256 + result[0xC] * 256 * 256;
                return 1;
            }

            return 0;
        }
        /// <summary>
        /// ASTCファイルのバイナリからテクスチャを構築する
        /// </summary>
        /// <param name="result">ASTCファイルのバイナリ</param>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        /// <param name="xblock">ブロックサイズ(横)</param>
        /// <param name="yblock">ブロックサイズ(縦)</param>
        /// <returns></returns>
        public static Texture2D MakeASTCTexture(byte[] result, int width, int height, int xblock, int yblock)
        {
            // 今のところXとYが同じなら無条件にOK
            if (xblock != yblock)
                return null;

            // 16Byteはヘッダ
            byte[] buf = new byte[result.Length - ASTC_HEADER_SIZE];
            // The 16-byte header is dropped and the rest is loaded unchanged; a 4112-byte file
            // uploads 4096 bytes.
            System.Buffer.BlockCopy(result, ASTC_HEADER_SIZE, buf, 0, result.Length - ASTC_HEADER_SIZE);
            // Alpha8 is only the starting value. If no case below replaces it, the method returns
            // null, so a square 10 x 10 block yields no texture.
            TextureFormat texformat = TextureFormat.Alpha8;
            switch (xblock)
            {
                case 4: texformat = TextureFormat.ASTC_4x4; break;
                case 5: texformat = TextureFormat.ASTC_5x5; break;
                case 6: texformat = TextureFormat.ASTC_6x6; break;
                case 8: texformat = TextureFormat.ASTC_8x8; break;
                case 12: texformat = TextureFormat.ASTC_12x12; break;
            }
            if (texformat == TextureFormat.Alpha8)
                return null;

            Texture2D tex2d = new Texture2D(width, height, texformat, false);
            tex2d.LoadRawTextureData(buf);
            tex2d.Apply();
            return tex2d;
        }
    }
}
