// Accessors for the .vrc file, a flat buffer, in the form the FlatBuffers compiler gives for:
//   table VrcFile { ThreeDData:[VrcData]; TextureData:[VrcData]; MapData:[VrcData]; InputData:[VrcData]; }
//   root_type VrcFile;

namespace Vrc.Platform.Data.File
{
    using Google.FlatBuffers;

    public struct VrcFile : IFlatbufferObject
    {
        /// <summary>
        /// Every accessor below reads through this table view, so a field is read from the buffer
        /// only when it is asked for.
        /// </summary>
        private Table __p;
        public ByteBuffer ByteBuffer { get { return __p.bb; } }
        /// <summary>
        /// The int32 at the buffer's current position is the root table's offset from that
        /// position, so the table starts at their sum.
        /// </summary>
        public static VrcFile GetRootAsVrcFile(ByteBuffer _bb) { return (new VrcFile()).__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb); }
        public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
        public VrcFile __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

        /// <summary>
        /// Slot 4 is the first schema field, and an offset of 0 means the vector is absent, which
        /// gives null. Element j sits at vector start + j*4, because each entry is a 4-byte offset
        /// that __indirect follows to its table; j is not checked against ThreeDDataLength.
        /// </summary>
        public VrcData? ThreeDData(int j) { int o = __p.__offset(4); return o != 0 ? (VrcData?)(new VrcData()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
        /// <summary>
        /// An absent vector reports length 0, so loops over it run zero times.
        /// </summary>
        public int ThreeDDataLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
        /// <summary>
        /// These accessors use the same layout as ThreeDData, with slots 6, 8 and 10 following the
        /// schema order.
        /// </summary>
        public VrcData? TextureData(int j) { int o = __p.__offset(6); return o != 0 ? (VrcData?)(new VrcData()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
        public int TextureDataLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
        public VrcData? MapData(int j) { int o = __p.__offset(8); return o != 0 ? (VrcData?)(new VrcData()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
        public int MapDataLength { get { int o = __p.__offset(8); return o != 0 ? __p.__vector_len(o) : 0; } }
        public VrcData? InputData(int j) { int o = __p.__offset(10); return o != 0 ? (VrcData?)(new VrcData()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
        public int InputDataLength { get { int o = __p.__offset(10); return o != 0 ? __p.__vector_len(o) : 0; } }
    }
}
