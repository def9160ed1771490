/*
 * Three nested plain field holders with no logic: CharacterModelProperty carries a BoundingBox,
 * which in turn carries a Size of three floats.
 */
namespace Caldatra.VroidSdk.Api.DataModel
{
    /// <summary>
    /// The counts and bounding box of a character model's optimized version.
    /// </summary>
    public class CharacterModelProperty
    {
        public string id;
        public int triangle_count;
        public int mesh_count;
        public int mesh_primitive_count;
        public int mesh_primitive_morph_count;
        public int joint_count;
        public int material_count;
        public int texture_count;
        public BoundingBox character_model_version_bounding_box;
    }

    public class BoundingBox
    {
        /// <summary>
        /// Only the extents are kept here; the box has no position member.
        /// </summary>
        public Size size;
    }

    public class Size
    {
        public float x;
        public float y;
        public float z;
    }
}
