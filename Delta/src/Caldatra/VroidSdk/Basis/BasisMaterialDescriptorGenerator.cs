/*
 * Wraps the VRM material descriptor generator and returns a copy of each descriptor with one extra
 * action appended. That action runs against the Unity material built from the descriptor. It flips
 * the vertical tiling and offset of the main, normal, shade and emission texture slots. The action
 * reads the scale and offset back from the descriptor captured in its closure, so each of those
 * slots must have an entry in TextureSlots.
 */
using System.Linq;

using VRM;

using UniGLTF;

using VRMShaders;

namespace Caldatra.VroidSdk.Basis
{
    /// <summary>
    /// Implementation of VRM.IMaterialDescriptorGenerator with shader-fixing preprocesses.
    /// </summary>
    public sealed class BasisMaterialDescriptorGenerator : IMaterialDescriptorGenerator
    {
        /// <summary>
        /// Produces the base descriptors; this class only adds a UV step on top of them.
        /// </summary>
        private readonly VRMMaterialDescriptorGenerator _descriptorGenerator;

        public BasisMaterialDescriptorGenerator(glTF_VRM_extensions vrm)
        {
            _descriptorGenerator = new VRMMaterialDescriptorGenerator(vrm);
        }

        /// <summary>
        /// Generates material-descriptor with VRM shader-fixing preprocesses.
        /// </summary>
        /// <param name="data">Source glTF data</param>
        /// <param name="i">GLTF-Material-Index</param>
        /// <returns>Material descriptor</returns>
        public MaterialDescriptor Get(GltfData data, int i)
        {
            var baseDescriptor = _descriptorGenerator.Get(data, i);
            // The list is passed to the constructor below and the UV action is appended to it
            // afterwards, because the closure needs the new descriptor variable to exist first.
            var actions = baseDescriptor.Actions.ToList();

            var descriptor = new MaterialDescriptor(baseDescriptor.Name, baseDescriptor.ShaderName,
                baseDescriptor.RenderQueue, baseDescriptor.TextureSlots, baseDescriptor.FloatValues,
                baseDescriptor.Colors, baseDescriptor.Vectors, actions);

            // Postprocess for uv
            actions.Add(material =>
            {
                var slots = descriptor.TextureSlots.Keys;
                foreach (var slot in slots)
                {
                    // Only these four slots are flipped; every other texture slot keeps the values
                    // the base generator produced.
                    if (slot == "_MainTex" || slot == "_BumpMap" || slot == "_ShadeTexture" || slot == "_EmissionMap")
                    {
                        InverseUV(descriptor, material, slot);
                    }
                }
            });

            return descriptor;
        }

        /// <summary>
        /// Inverse uv offset and tiling.
        /// </summary>
        /// <param name="descriptor">MaterialDescriptor</param>
        /// <param name="material">Material to fix</param>
        /// <param name="property">Target-Slot</param>
        private void InverseUV(MaterialDescriptor descriptor, UnityEngine.Material material, string property)
        {
            var offset = descriptor.TextureSlots[property].Offset;
            var scale = descriptor.TextureSlots[property].Scale;

            // Negating the Y scale and adding 1 to the Y offset mirrors V: with default scale
            // (1,1) and offset (0,0), the result is scale (1,-1) and offset (0,1), so v becomes 1
            // - v.
            material.SetTextureScale(property, new UnityEngine.Vector2(scale.x, -scale.y));
            material.SetTextureOffset(property, new UnityEngine.Vector2(offset.x, 1 + offset.y));
        }
    }
}
