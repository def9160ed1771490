// Stand-in for UniVRM's VRMShaders: what a loader hands a texture deserializer (image bytes, mipmap, colour
// space), the material descriptor (shader, queue, texture slots, values, and actions run on the made material),
// and the await caller that lets a load go on in the next turn of the engine's frame loop.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace VRMShaders
{
    public enum ColorSpace { sRGB, Linear }

    public struct DeserializingTextureInfo
    {
        public DeserializingTextureInfo(byte[] imageData, bool useMipmap, ColorSpace colorSpace)
        {
            ImageData = imageData;
            UseMipmap = useMipmap;
            ColorSpace = colorSpace;
        }

        public byte[] ImageData { get; }
        public bool UseMipmap { get; }
        public ColorSpace ColorSpace { get; }
    }

    public interface IAwaitCaller
    {
        Task NextFrame();
    }

    public interface ITextureDeserializer
    {
        Task<Texture2D> LoadTextureAsync(DeserializingTextureInfo textureInfo, IAwaitCaller awaitCaller);
    }

    /// <summary>Goes on in the next turn of the current synchronization context (the engine's frame loop).</summary>
    public sealed class RuntimeOnlyAwaitCaller : IAwaitCaller
    {
        public Task NextFrame()
        {
            var done = new TaskCompletionSource<bool>();
            SynchronizationContext context = SynchronizationContext.Current;
            if (context != null) {
                context.Post(_ => done.SetResult(true), null);
            }
            else {
                done.SetResult(true);
            }
            return done.Task;
        }
    }

    public struct TextureDescriptor
    {
        public TextureDescriptor(int textureIndex, Vector2 offset, Vector2 scale)
        {
            TextureIndex = textureIndex;
            Offset = offset;
            Scale = scale;
        }

        public int TextureIndex { get; }
        public Vector2 Offset { get; }
        public Vector2 Scale { get; }
    }

    public sealed class MaterialDescriptor
    {
        public MaterialDescriptor(string name, string shaderName, int? renderQueue,
            IReadOnlyDictionary<string, TextureDescriptor> textureSlots, IReadOnlyDictionary<string, float> floatValues,
            IReadOnlyDictionary<string, Color> colors, IReadOnlyDictionary<string, Vector4> vectors,
            IEnumerable<Action<Material>> actions)
        {
            Name = name;
            ShaderName = shaderName;
            RenderQueue = renderQueue;
            TextureSlots = textureSlots;
            FloatValues = floatValues;
            Colors = colors;
            Vectors = vectors;
            Actions = actions;
        }

        public string Name { get; }
        public string ShaderName { get; }
        public int? RenderQueue { get; }
        public IReadOnlyDictionary<string, TextureDescriptor> TextureSlots { get; }
        public IReadOnlyDictionary<string, float> FloatValues { get; }
        public IReadOnlyDictionary<string, Color> Colors { get; }
        public IReadOnlyDictionary<string, Vector4> Vectors { get; }
        public IEnumerable<Action<Material>> Actions { get; }
    }
}
