// Stand-in for Caldatra.Bassist.UnityIntegration, a transcoder from .basis texture files to engine textures.
// It reads the .basis header (signature "sB", slice count, flags, slice table offset) and the slice
// descriptions, finds the first mip level of the asked image and makes a texture of that image's original
// size in the format the selector picks. The compressed blocks are not transcoded: like the engine stand-in,
// nothing is drawn, so the texture's pixels stay blank.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Caldatra.Bassist.UnityIntegration
{
    /// <summary>Picks the texture format a .basis image is transcoded to.</summary>
    public class CompressedTextureFormatSelector
    {
        private readonly bool forceUncompressed_;
        private readonly bool linear_;

        public CompressedTextureFormatSelector(bool forceUncompressed, bool linear)
        {
            forceUncompressed_ = forceUncompressed;
            linear_ = linear;
        }

        public bool Linear { get { return linear_; } }

        public TextureFormat Select(bool hasAlpha)
        {
            if (forceUncompressed_)
            {
                return hasAlpha ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            }
            return hasAlpha ? TextureFormat.DXT5 : TextureFormat.DXT1;
        }
    }

    public static class BasisImageConversion
    {
        private const int HeaderSize = 77;
        private const int SliceDescSize = 23;
        private const int FlagHasAlphaSlices = 4;

        /// <summary>
        /// Makes the texture for image imageIndex of the .basis data. Returns null (and reports through
        /// onError when given) when the data is not a .basis file or has no such image.
        /// </summary>
        public static Task<Texture2D> CreateAndLoadImageAsync(byte[] data, int imageIndex, CompressedTextureFormatSelector selector, bool mipChain, Action<string> onError)
        {
            string error;
            Texture2D texture = CreateAndLoadImage(data, imageIndex, selector, mipChain, out error);
            if (texture == null && onError != null)
            {
                onError(error);
            }
            return Task.FromResult(texture);
        }

        private static Texture2D CreateAndLoadImage(byte[] data, int imageIndex, CompressedTextureFormatSelector selector, bool mipChain, out string error)
        {
            error = null;
            if (data == null || data.Length < HeaderSize || data[0] != 's' || data[1] != 'B')
            {
                error = "not a .basis file";
                return null;
            }
            int headerSize = (int)ReadUInt(data, 4, 2);
            long dataSize = ReadUInt(data, 8, 4);
            if (headerSize < HeaderSize || headerSize + dataSize > data.Length)
            {
                error = "truncated .basis file";
                return null;
            }
            int totalSlices = (int)ReadUInt(data, 14, 3);
            int flags = (int)ReadUInt(data, 21, 2);
            long sliceDescOffset = ReadUInt(data, 65, 4);
            if (sliceDescOffset + (long)totalSlices * SliceDescSize > data.Length)
            {
                error = "bad slice table";
                return null;
            }
            for (int i = 0; i < totalSlices; i++)
            {
                int ofs = (int)sliceDescOffset + i * SliceDescSize;
                int sliceImage = (int)ReadUInt(data, ofs, 3);
                int level = data[ofs + 3];
                if (sliceImage == imageIndex && level == 0)
                {
                    int width = (int)ReadUInt(data, ofs + 5, 2);
                    int height = (int)ReadUInt(data, ofs + 7, 2);
                    bool hasAlpha = (flags & FlagHasAlphaSlices) != 0;
                    return new Texture2D(width, height, selector.Select(hasAlpha), mipChain, selector.Linear);
                }
            }
            error = "no image " + imageIndex + " in .basis file";
            return null;
        }

        private static long ReadUInt(byte[] data, int offset, int size)
        {
            long value = 0;
            for (int i = size - 1; i >= 0; i--)
            {
                value = (value << 8) | data[offset + i];
            }
            return value;
        }
    }
}
