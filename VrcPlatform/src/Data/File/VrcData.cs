// One part of a .vrc file (a model, texture, map or input image; Data is encrypted), in the form
// the FlatBuffers compiler gives for:
//   table VrcData { Name:string; Type:string; Data:[ubyte]; }

namespace Vrc.Platform.Data.File
{
    using Google.FlatBuffers;

    public struct VrcData : IFlatbufferObject
    {
        private Table __p;
        public ByteBuffer ByteBuffer { get { return __p.bb; } }
        public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
        public VrcData __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

        public string Name { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
        public string Type { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
        public byte[] GetDataArray() { return __p.__vector_as_array<byte>(8); }
    }
}
