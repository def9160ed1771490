using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ImageDistribution
{
    /// <summary>
    /// FFmpegImageWarrper
    /// </summary>
    public static class FFmpeg
    {
        /// <summary>
        /// All entry points load from this one native library and use StdCall. A mismatch with the
        /// native calling convention corrupts the stack.
        /// </summary>
        public const string DllName = "ffmpeg_extensions";

        /// <summary>
        /// Create Encoder instance
        /// </summary>
        /// <returns> Encoder pointer </returns>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr CreateEncoder();

		/// <summary>
		/// Create decoder instance
		/// </summary>
		/// <returns> Decoder pointer </returns>
		[DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr CreateDecoder();

        /// <summary>
        /// Delete encoder instance
        /// </summary>
        /// <param name="encoder"> Encoder pointer </param>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern void DeleteEncoder(IntPtr encoder);

        /// <summary>
        /// Delete decoder instance
        /// </summary>
        /// <param name="decoder"> Decoder pointer </param>
        /// <returns> Null pointer </returns>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr DeleteDecoder(IntPtr decoder);

        /// <summary>
        /// JPEG to H264/H265 encoder
        /// </summary>
        /// <param name="encoder"> Encoder pointer </param>
        /// <param name="width"> Image width </param>
        /// <param name="height"> Image height</param>
        /// <param name="data"> Image data address </param>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern void Encode(IntPtr encoder, int bitrate, int framerate, int gop_size, int gop_bframe, int width, int height, IntPtr data);

        /// <summary>
        /// Get npacket's data address
        /// </summary>
        /// <param name="encoder"> Encoder pointer </param>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetEncodedBytes(IntPtr encoder);

        /// <summary>
        /// Get npacket's size
        /// </summary>
        /// <param name="encoder"> Encoder pointer </param>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetEncodedSize(IntPtr encoder);

        /// <summary>
        /// H264/H265 to YUV decoder
        /// </summary>
        /// <param name="decoder"> Decoder pointer </param>
        /// <param name="data"> Image data address </param>
        /// <param name="size"> packet size </param>
        /// <param name="width"> Image width </param>
        /// <param name="height"> Image height</param>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern void Decode(IntPtr decoder, IntPtr data, int size, int width, int height);

        /// <summary>
        /// H264/H265 to YUV decoder
        /// </summary>
        /// <param name="decoder"> Decoder pointer </param>
        /// <param name="pixel"> Image data address </param>
        /// <param name="width"> Image width </param>
        /// <param name="height"> Image height</param>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern void UpdateTexture2D(IntPtr decoder, IntPtr pixel, int width, int height);

        /// <summary>
        /// Get decode's size
        /// </summary>
        /// <param name="decoder"> Decoder pointer </param>
        /// <returns> Return decoded size</returns>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetDecodedSize(IntPtr decoder);
    }
}
