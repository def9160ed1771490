/*
 * Turns queued encoded frames into a displayed texture through a native decoder. RecvData queues
 * frames in sequence-number order. Decode takes frames from the head into textureInfo_'s pixel
 * buffer and sets decoded_. Update then uploads that buffer, clears decoded_ and moves the shown
 * frame into nextImageInfo_. Update also creates the decoder, so Decode does nothing until Update
 * has run after Initialize. A display target needs Initialize, then CreateTexture, then
 * SetTexture.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ImageDistribution
{
    public class ViewingController
    {
        /// <summary>
        /// Decode keeps taking frames until at most this many remain: with 12 queued, one pass
        /// removes 2. Every removed frame goes through the decoder, but its single buffer keeps
        /// only the last picture.
        /// </summary>
        const int ImageInfoStackMax = 10;
        /// <summary>
        /// Decoding starts only when more than 4 frames are queued. With 5 to 10 queued, one pass
        /// takes a single frame and leaves 4.
        /// </summary>
        const int NumberOfImageInfoStacksRequiredForDecoding = 4;

        /// <summary>
        /// Native decoder handle; Zero means none. Update creates it, and Initialize and Destroy
        /// delete it.
        /// </summary>
        IntPtr decoder_ = IntPtr.Zero;
        public IntPtr decoder { get { return decoder_; } }

        uint senderAppUserIntId_;
        public uint senderAppUserIntId { get { return senderAppUserIntId_; } }

        List<ImageInfo> imageInfos_ = new List<ImageInfo>();

        TextureInfo textureInfo_;
        public Vector2Int textureSize_ = Vector2Int.zero;

        /// <summary>
        /// Last frame taken by Decode; Update moves it into nextImageInfo_ and the old next into
        /// prevImageInfo_.
        /// </summary>
        ImageInfo decodedImageInfo_;
        ImageInfo nextImageInfo_;
        ImageInfo prevImageInfo_;
        /// <summary>
        /// Set by Decode and cleared by Update; while it is set, Decode takes no more frames, so
        /// each decoded picture is uploaded before the buffer is reused.
        /// </summary>
        bool decoded_;
        /// <summary>
        /// Returns true when seqnum_voice has not passed the shown frame's value, in the direction
        /// from prev to next. With prev 100 and next 105, 103 gives true and 106 false. With prev
        /// 65534 and next 2, any value of 2 or more gives true. Null or equal frames give false.
        /// </summary>
        public bool CheckSeqNumOvertaking(UInt16 seqnum_voice)
        {
            if (nextImageInfo_!=null && prevImageInfo_!=null)
            {
                if (nextImageInfo_.seqnum_voice > prevImageInfo_.seqnum_voice)
                {
                    if (nextImageInfo_.seqnum_voice>=seqnum_voice)
                    {
                        return true;
                    }
                }
                else if (nextImageInfo_.seqnum_voice < prevImageInfo_.seqnum_voice)
                {
                    if (nextImageInfo_.seqnum_voice <= seqnum_voice)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        Image image_;
        public Image image { get { return image_; } }

        MeshRenderer meshRenderer_;
        public MeshRenderer meshRenderer { get { return meshRenderer_; } }

        Texture2D texture_;
        public Vector2Int textureSize { get { return textureSize_; } }

        public int decodeCounter = 0;

        /// <summary>
        /// Note:imageInfos_, nextImageInfo_ and prevImageInfo_ are initialized every time the public function is called. 
        /// </summary>
        void Initialize(uint senderAppUserIntId, Image image, MeshRenderer meshRenderer, Vector2Int textureSize)
        {
            senderAppUserIntId_ = senderAppUserIntId;
            textureInfo_ = new TextureInfo();
            imageInfos_ = new List<ImageInfo>();

            decodedImageInfo_ = null;
            nextImageInfo_ = null;
            prevImageInfo_ = null;

            if (decoder_ != IntPtr.Zero)
            {
                FFmpegUtils.DeleteDecoder(decoder_);
                decoder_ = IntPtr.Zero;
            }

            this.image_ = image;
            this.meshRenderer_ = meshRenderer;
            texture_ = null;

            textureSize_ = textureSize;
            decodeCounter=0;
        }

        /// <summary>
        /// Targets a UI Image; the mesh renderer stays null.
        /// </summary>
        public void Initialize(uint senderAppUserIntId, Image image, Vector2Int textureSize)
        {
            Initialize(senderAppUserIntId, image, null, textureSize);
        }

        /// <summary>
        /// Targets a MeshRenderer; the Image stays null.
        /// </summary>
        public void Initialize(uint senderAppUserIntId, MeshRenderer meshRenderer, Vector2Int textureSize)
        {
            Initialize(senderAppUserIntId, null, meshRenderer, textureSize);
        }

        /// <summary>
        /// After this, imageInfos_ is null, so RecvData drops frames and GetImageInfosCount returns
        /// 0. textureInfo_ is null, so Decode does nothing.
        /// </summary>
        public void Destroy()
        {
            textureInfo_ = null;
            if (imageInfos_!=null)
            {
                imageInfos_.Clear();
                imageInfos_ = null;
            }

            decodedImageInfo_ = null;
            nextImageInfo_ = null;
            prevImageInfo_ = null;

            if (decoder_ != IntPtr.Zero)
            {
                FFmpegUtils.DeleteDecoder(decoder_);
                decoder_ = IntPtr.Zero;
            }

            image_ = null;
            texture_ = null;
        }

        public void Update()
        {
            if (decoder_ == IntPtr.Zero)
            {
                decoder_ = FFmpegUtils.CreateDecoder();
            }

            // Pixels that Decode left in textureInfo_'s buffer reach the texture only here.
            if (decoded_)
            {
                if (textureInfo_ != null && textureInfo_.texture != null)
                {
                    textureInfo_.texture.SetPixels32(textureInfo_.color);
                    textureInfo_.texture.Apply();

                    // The frame pointers move only when the texture was actually updated.
                    if (decodedImageInfo_!=null)
                    {
                        prevImageInfo_ = nextImageInfo_;
                        nextImageInfo_ = decodedImageInfo_;
                    }
                    
                }
                decoded_ = false;
            }
        }

        public int GetImageInfosCount()
        {
            if (imageInfos_!=null)
            {
                return imageInfos_.Count;
            }
            return 0;
        }

        /// <summary>
        /// The new texture is filled black until the first decoded frame. The sprite pivot is its
        /// centre.
        /// </summary>
        public void CreateTexture(int width, int height)
        {
            texture_ = new Texture2D(width, height);
            TextureUtils.SetPixelFull(texture_, Color.black);
            if (image_!=null)
            {
                image_.sprite = Sprite.Create(texture_, new Rect(0f, 0f, width, height), new Vector2(0.5f, 0.5f));
            }
            if (meshRenderer!=null)
            {
                // A new material built from the current shader gets the texture as _MainTex; other
                // settings of the old material are not copied.
                Material material = new Material(meshRenderer.material.shader);
                material.SetTexture("_MainTex", texture_);
                meshRenderer.material = material;
            }
        }

        public void SetFullScreenViewObject(GameObject fullScreenViewObject, bool flip)
        {
            if (texture_!=null)
            {
                Vector3 scale = fullScreenViewObject.transform.localScale;
                // Abs makes the result depend only on flip, not on the current sign: flip gives a
                // negative y scale.
                scale.y = flip ? Mathf.Abs(scale.y) * (-1) : Mathf.Abs(scale.y);
                fullScreenViewObject.transform.localScale = scale;

                Image fullScreenImage = fullScreenViewObject.GetComponent<Image>();
                if (fullScreenImage!=null)
                {
                    fullScreenImage.sprite = Sprite.Create(texture_, new Rect(0f, 0f, texture_.width, texture_.height), new Vector2(0.5f, 0.5f));
                }

                AspectRatioFitter aspectRatioFitter = fullScreenViewObject.GetComponent<AspectRatioFitter>();
                if (aspectRatioFitter != null)
                {
                    aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
                    // Width over height, e.g. 1280×720 gives about 1.78 to fit inside the parent.
                    aspectRatioFitter.aspectRatio = (float)texture_.width / (float)texture_.height;
                }
            }
        }

        public bool IsCreatedTexture()
        {
            if (texture_ != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gives texture_ to textureInfo_; call it after CreateTexture, or texture_ is still null.
        /// </summary>
        public void SetTexture()
        {
            if (textureInfo_!=null)
            {
                textureInfo_.SetTexture(texture_);
            }
        }

        public bool IsCompletedSetTexture()
        {
            if (textureInfo_!=null && textureInfo_.IsCompletedSetTexture())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Decoding occurs
        /// after the image to be used for prevImageInfo_ and nextImageInfo_ has been saved.
        /// </summary>
        public void Decode()
        {
            // Needs a prepared textureInfo_, a decoder created by Update, and no decoded picture
            // still waiting for Update.
            if (textureInfo_ != null && textureInfo_.IsEnabled() && decoder_ != IntPtr.Zero && decoded_ == false)
            {
                if (imageInfos_ != null && imageInfos_.Count > NumberOfImageInfoStacksRequiredForDecoding)
                {
                    /// Use a while statement to run fast imageInfos stack to the goal.
                    /// Keep the number of images stacked in imageInfos always above a certain number.
                    /// Project smoothness and synchronous response are compatible.
                    do
                    {
                        ImageInfo imageInfo = imageInfos_[0];
                        byte[] data = imageInfo.data;

                        decodedImageInfo_ = imageInfo;
                        // The frame is removed before decoding, so a frame with empty data is
                        // still consumed and still sets decoded_, though decodeCounter does not
                        // grow.
                        imageInfos_.RemoveAt(0);
                        int size = (data != null) ? data.Length : 0;
                        if (size > 0)
                        {
                            // The managed bytes are copied to unmanaged memory for the native
                            // call, which is freed in finally even if decoding throws.
                            IntPtr dataPtr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(size);
                            try
                            {
                                System.Runtime.InteropServices.Marshal.Copy(data, 0, dataPtr, size);
                                FFmpeg.Decode(decoder_, dataPtr, size, textureInfo_.textureWidth, textureInfo_.textureHeight);
                                // Writes the decoded picture into the buffer at
                                // textureInfo_.colorPtr at textureWidth×textureHeight.
                                FFmpeg.UpdateTexture2D(decoder_, textureInfo_.colorPtr, textureInfo_.textureWidth, textureInfo_.textureHeight);
                                decodeCounter++;
                            }
                            finally
                            {
                                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(dataPtr);
                            }
                        }
                        decoded_ = true;
                    }
                    while (imageInfos_.Count>ImageInfoStackMax);
                    
                }
            }
        }

        /// <summary>
        /// The decoder identifies the encoding method by the first data by inputting the first data to stream.
        /// Therefore, the first data (Key frame) is held until the rest (Difference frame) is supplemented.
        /// However, since the structure does not hold the first data (Key frame), decoding may not start until the replenishment is complete.
        /// </summary>
        public void RecvData(byte[] data, UInt16 seqnum, UInt16 seqnum_sub)
        {
            // seqnum_sub is stored as seqnum_voice. After Destroy, imageInfos_ is null and the
            // frame is dropped.
            ImageInfo imageInfo = new ImageInfo(data, seqnum, seqnum_sub);
            if (imageInfos_ != null)
            {
                imageInfos_.Add(imageInfo);
                // Keeps the list in ascending seqnum order. The comparer never returns 0, and it
                // uses the signed 16-bit difference so frames after the wrap from 65535 to 0 sort after old ones.
                imageInfos_.Sort((ImageInfo a, ImageInfo b) => {return unchecked((short)(a.seqnum - b.seqnum)) < 0 ? -1 : 1; });
            }
        }

        /// <summary>
        /// Drops only the queued frames; the decoder and the frame pointers are kept.
        /// </summary>
        public void ClearImageInfos()
        {
            if (imageInfos_!=null)
            {
                imageInfos_.Clear();
            }
        }

        /// <summary>
        /// Prepare for failure of decoding of key frame
        /// </summary>
        public void SetPixelFull(Color color)
        {
            // Does nothing before CreateTexture; uses the fast single-array fill.
            if (texture_!=null)
            {
                TextureUtils.SetPixelFull(texture_, color);
            }
        }
    }
}
