/*
 * Encodes a texture with a native FFmpeg encoder and sends each encoded frame through an
 * MMVVEngine. Initialize sets the mode and bitrate and creates the encoder. SetTexture and
 * UpdateTexture fill the shared TextureInfo. Encode works only once encodeEnabled is set and a
 * texture, an encoder and an engine are all present. Destroy frees the texture and the encoder.
 * The methods and setters hold locker, so calls from different threads take turns.
 */
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Network.Container;
using mmvv;
using System;
using System.Runtime.InteropServices;
using UniRx;

namespace ImageDistribution
{
  public class CastController
  {
    public enum UseMode
    {
      Chat,
      Share,
    }

    /// <summary>
    /// Being public, outside code can also take this lock to keep its own steps in order with these
    /// methods.
    /// </summary>
    public object locker = new object();

    private UseMode useMode_;
    private int bitrate_;
    private int currentBitrate_;
    private EventTicketInfo eventTicketInfo_;
    private TextureInfo textureInfo_ = new TextureInfo();
    private bool encodeEnabled_ = false;
    private IntPtr encoder_ = IntPtr.Zero;
    private MMVVEngine mmvvEngine_ = null;
    private MMVVEngine mmvvEngineForVC_ = null;

    public int encodedSizeMax;
    public int encoderCounter;
    public int castCounter;

    public UseMode useMode { get { return useMode_; } }
    public int currentBitrate { get { return currentBitrate_; } }

    public bool encodeEnabled { get { return encodeEnabled_; } set { lock (locker) { encodeEnabled_ = value; } } }
    public TextureInfo textureInfo { get { return textureInfo_; } }

    public MMVVEngine mmvvEngine { get { return mmvvEngine_; } set { lock (locker) { mmvvEngine_ = value; } } }
    public MMVVEngine mmvvEngineForVC { get { return mmvvEngineForVC_; } set { lock (locker) { mmvvEngineForVC_ = value; } } }

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="useMode"></param>
    /// <param name="bitrate"></param>
    public void Initialize(UseMode useMode, int bitrate = 0)
    {
      lock (locker)
      {
        useMode_ = useMode;
        bitrate_ = bitrate;
        // Encoding stays off after every Initialize until the caller sets encodeEnabled again.
        encodeEnabled_ = false;
        // The encoder is created only when none exists, so a second Initialize keeps the current
        // one.
        if (encoder_ == IntPtr.Zero)
        {
          encoder_ = FFmpeg.CreateEncoder();
        }
        encodedSizeMax = 0;
        encoderCounter = 0;
        castCounter = 0;
        // The ticket supplies the bitrate later, in Encode, only when bitrate_ is 0.
        eventTicketInfo_ = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo;
      }
    }

    /// <summary>
    /// 解放
    /// </summary>
    public void Destroy()
    {
      lock (locker)
      {
        encodeEnabled_ = false;

        if (textureInfo_ != null)
        {
          textureInfo_.Destroy();
        }

        if (encoder_ != IntPtr.Zero)
        {
          FFmpeg.DeleteEncoder(encoder_);
          // Resetting to Zero stops a second Destroy from deleting the encoder twice, and lets a
          // later Initialize create a new one.
          encoder_ = IntPtr.Zero;
        }
      }
    }

    /// <summary>
    /// テクスチャを設定
    /// </summary>
    /// <param name="texture"></param>
    public void SetTexture(UnityEngine.Texture2D texture)
    {
      lock (locker)
      {
        if (textureInfo_ != null)
        {
          textureInfo_.SetTexture(texture);
        }
      }
    }

    /// <summary>
    /// テクスチャを更新
    /// </summary>
    public void UpdateTexture()
    {
      lock (locker)
      {
        if (textureInfo_ != null)
        {
          textureInfo_.UpdateTexture();
        }
      }
    }

    /// <summary>
    /// テクスチャをエンコードしてキャスト
    /// </summary>
    public void Encode()
    {
      lock (locker)
      {
        if (encodeEnabled_ && textureInfo_ != null && textureInfo_.IsEnabled() && encoder_ != IntPtr.Zero && mmvvEngine_ != null)
        {
          const int quality = 60;
          const int frameRate = 30;

          // For example, with bitrate_ 0 in Chat mode and a ticket cameraBitrate of 500, 500 is
          // used. With no ticket, it stays 0 and no frame is encoded.
          var bitrate = bitrate_;
          if (bitrate == 0 && eventTicketInfo_ != null)
          {
            if (useMode == UseMode.Chat)
            {
              bitrate = eventTicketInfo_.cameraBitrate;
            }
            else if (useMode == UseMode.Share)
            {
              bitrate = eventTicketInfo_.panelBitrate;
            }
          }
          currentBitrate_ = bitrate;

          if (bitrate > 0)
          {
            FFmpeg.Encode(encoder_, bitrate, 1, quality, frameRate, textureInfo_.textureWidth, textureInfo_.textureHeight, textureInfo_.colorPtr);
            encoderCounter++;

            // The bytes are read from native memory owned by the encoder, so they are copied into
            // a managed array before sending.
            var encodedBytes = FFmpeg.GetEncodedBytes(encoder_);
            var encodedSize = FFmpeg.GetEncodedSize(encoder_);
            // encodedSizeMax keeps the largest frame size seen since Initialize.
            if (encodedSizeMax < encodedSize)
            {
              encodedSizeMax = encodedSize;
            }
            // An empty output is counted in encoderCounter but is not sent.
            if (encodedSize > 0)
            {
              var encodedBytesArray = new Byte[encodedSize];
              Marshal.Copy(encodedBytes, encodedBytesArray, 0, encodedSize);

              // Takes the low 16 bits of the voice engine's totalCastSent, for example 70000 &
              // 0xffff = 4464, and 0 when that engine is missing.
              var omikuji = mmvvEngineForVC_ != null ? (UInt16)(mmvvEngineForVC_.totalCastSent & 0xffff) : (UInt16)0;

              mmvvEngine_.CastBytesWithLock(encodedBytesArray, omikuji);
              castCounter++;
            }
          }
        }
      }
    }
  }
}
