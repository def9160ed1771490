/*
 * Counts native FFmpeg decoders so that no more than decoderMax exist at once. CreateDecoder
 * returns IntPtr.Zero when that limit is reached. When either web camera option is on, Initialize
 * first creates and deletes one decoder as a check, then resets the limit and the count.
 */
using Delta.Core.Utility;
using System;

namespace ImageDistribution
{
  public static class FFmpegUtils
  {
    public static readonly int DefaultDecoderMax = 20;
    public static int decoderMax = DefaultDecoderMax;
    public static int decoderNum = 0;

    public static void Initialize()
    {
      if (AppConfig.WebCameraForChatEnabled || AppConfig.WebCameraForShareEnabled)
      {
        // 検査
        var decoderTest = CreateDecoder();
        DeleteDecoder(decoderTest);
      }

      decoderMax = DefaultDecoderMax;
      decoderNum = 0;
    }

    public static bool IsCanCreateDecoder { get { return decoderNum < decoderMax; } }

    public static IntPtr CreateDecoder()
    {
      IntPtr decoder = IntPtr.Zero;
      if (IsCanCreateDecoder)
      {
        decoder = FFmpeg.CreateDecoder();
        decoderNum++;
      }

      return decoder;
    }

    public static bool DeleteDecoder(IntPtr decoder)
    {
      FFmpeg.DeleteDecoder(decoder);

      // The count goes down on every call to DeleteDecoder.
      decoderNum--;

      return true;
    }
  }
}
