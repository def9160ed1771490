namespace Caldatra.VroidSdk.Api.DataModel
{
    /// <summary>
    /// A model version's counts. The file sizes and the conversion state may be absent.
    /// </summary>
    public class CharacterModelVersion
    {
        public int triangle_count;
        public int mesh_count;
        public int mesh_primitive_count;
        public int mesh_primitive_morph_count;
        public int joint_count;
        public int material_count;
        public int texture_count;
        public long? original_file_size;
        public long? original_file_compressed_file_size;
        public ConversionState conversion_state;
    }

    public class ConversionState
    {
        public EnumConversionState current_state;
    }

    public enum EnumConversionState
    {
        waiting,
        inprocess,
        transcode,
        success
    }
}
