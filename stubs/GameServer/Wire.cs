// Stand-in for the game's servers: little-endian field readers and writers for record payloads.
using System;
using System.IO;

namespace GameServer
{
    /// <summary>Reads fields in order; a field that does not fit throws, dropping the record.</summary>
    public sealed class FieldReader
    {
        readonly byte[] b;
        int at;
        public FieldReader(byte[] b) { this.b = b; }
        byte[] Take(int n)
        {
            if (at + n > b.Length) throw new InvalidDataException("record too short");
            var r = new byte[n];
            Buffer.BlockCopy(b, at, r, 0, n);
            at += n;
            return r;
        }
        public byte U8() { return Take(1)[0]; }
        public ushort U16() { return BitConverter.ToUInt16(Take(2), 0); }
        public uint U32() { return BitConverter.ToUInt32(Take(4), 0); }
        public int I32() { return BitConverter.ToInt32(Take(4), 0); }
        public ulong U64() { return BitConverter.ToUInt64(Take(8), 0); }
        public float F32() { return BitConverter.ToSingle(Take(4), 0); }
        /// <summary>A u32 length and that many bytes.</summary>
        public byte[] Bytes() { return Take((int)U32()); }
    }

    public sealed class FieldWriter
    {
        readonly MemoryStream m = new MemoryStream();
        FieldWriter Put(byte[] v) { m.Write(v, 0, v.Length); return this; }
        public FieldWriter U8(byte v) { m.WriteByte(v); return this; }
        public FieldWriter U16(ushort v) { return Put(BitConverter.GetBytes(v)); }
        public FieldWriter I16(short v) { return Put(BitConverter.GetBytes(v)); }
        public FieldWriter U32(uint v) { return Put(BitConverter.GetBytes(v)); }
        public FieldWriter I32(int v) { return Put(BitConverter.GetBytes(v)); }
        public FieldWriter U64(ulong v) { return Put(BitConverter.GetBytes(v)); }
        public FieldWriter F32(float v) { return Put(BitConverter.GetBytes(v)); }
        public FieldWriter F64(double v) { return Put(BitConverter.GetBytes(v)); }
        public FieldWriter Bytes(byte[] v) { U32((uint)(v == null ? 0 : v.Length)); return v == null ? this : Put(v); }
        public byte[] ToArray() { return m.ToArray(); }
    }
}
