/*
 * Writes and reads the engine's Vector2, Vector3, Vector4 and Quaternion values as fixed-size
 * records. Each Serialize makes room in the buffer, writes the type code, then writes the
 * components in x, y, z, w order at fixed offsets through SetSingle. Each Deserialize first checks
 * the code with CheckTypeCode, then reads the floats through GetSingle with a moving position. The
 * byte count it reports is how far that position moved. The provider argument is not used by any
 * of these encoders, because none of them nest other values.
 */
using System;
using UnityEngine;

namespace MrsFoundationLibrary.Serialize
{
    /// <summary>
    /// The engine's vectors and quaternions: a type code (0x16 Vector2, 0x17 Vector3, 0x18 Vector4,
    /// 0x19 Quaternion) followed by each component as four bytes, high byte first, with no per
    /// component code or length.
    /// </summary>
    internal static class MrsUnityEngineFactoryHelper
    {
        /// <summary>
        /// Always returns 4, the bytes written; the encoders below ignore it and step by fixed
        /// offsets of 4 instead.
        /// </summary>
        public static int SetSingle(byte[] buffer, int offset, float value)
        {
            FloatField tmp = new FloatField(value);

            // The four overlaid bytes are written in reverse on little-endian hosts and as they
            // are otherwise, so the bytes on the wire come out in the same order on any host.
            if (BitConverter.IsLittleEndian)
            {
                buffer[offset + 0] = tmp.ByteField3;
                buffer[offset + 1] = tmp.ByteField2;
                buffer[offset + 2] = tmp.ByteField1;
                buffer[offset + 3] = tmp.ByteField0;
            }
            else
            {
                buffer[offset + 0] = tmp.ByteField0;
                buffer[offset + 1] = tmp.ByteField1;
                buffer[offset + 2] = tmp.ByteField2;
                buffer[offset + 3] = tmp.ByteField3;
            }
            return 4;
        }

        /// <summary>
        /// Advances offset by the byte count FloatField reports, so consecutive calls walk through
        /// the components without the caller adding 4 itself.
        /// </summary>
        public static float GetSingle(byte[] buffer, ref int offset)
        {
            int read_size;
            FloatField tmp = new FloatField(buffer, offset, out read_size);
            offset += read_size;
            return tmp.FloatValue;
        }

        /// <summary>
        /// Throws InvalidOperationException naming the byte actually found. For example, reading a
        /// Vector3 where a Vector2 (0x16) was written fails here instead of reading unrelated
        /// floats.
        /// </summary>
        public static void CheckTypeCode(byte[] buffer, int offset, byte code)
        {
            if (buffer[offset] != code)
            {
                throw new InvalidOperationException(string.Format("Error: miss match type code({0})", buffer[offset]));
            }
        }
    }

    internal sealed class MrsUnityEngineVector2Factory : IMrsBinaryFactory, IMrsBinaryFactory<Vector2>
    {
        public static readonly MrsUnityEngineVector2Factory Factory = new MrsUnityEngineVector2Factory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, Vector2 value)
        {
            // The buffer is passed by reference, so after this call it may be a different array;
            // the writes below use whatever array the call leaves. 9 is one code byte plus two
            // 4-byte floats.
            MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 9);
            // For Vector2(1, 2) at offset 0: byte 0 is 0x16, bytes 1 to 4 hold x, bytes 5 to 8
            // hold y, and 9 is returned.
            buffer[offset] = 0x16;
            MrsUnityEngineFactoryHelper.SetSingle(buffer, offset + 1, value.x);
            MrsUnityEngineFactoryHelper.SetSingle(buffer, offset + 5, value.y);
            return 9;
        }

        public Vector2 Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            MrsUnityEngineFactoryHelper.CheckTypeCode(buffer, offset, 0x16);
            int position = offset + 1;
            float x = MrsUnityEngineFactoryHelper.GetSingle(buffer, ref position);
            float y = MrsUnityEngineFactoryHelper.GetSingle(buffer, ref position);
            // Size is the distance position moved: 1 for the code plus what each GetSingle read,
            // which is 9 when each float reads four bytes.
            size = position - offset;
            return new Vector2(x, y);
        }
    }

    internal sealed class MrsUnityEngineVector3Factory : IMrsBinaryFactory, IMrsBinaryFactory<Vector3>
    {
        public static readonly MrsUnityEngineVector3Factory Factory = new MrsUnityEngineVector3Factory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, Vector3 value)
        {
            // 13 is one code byte plus three 4-byte floats at offsets 1, 5 and 9.
            MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 13);
            buffer[offset] = 0x17;
            MrsUnityEngineFactoryHelper.SetSingle(buffer, offset + 1, value.x);
            MrsUnityEngineFactoryHelper.SetSingle(buffer, offset + 5, value.y);
            MrsUnityEngineFactoryHelper.SetSingle(buffer, offset + 9, value.z);
            return 13;
        }

        public Vector3 Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            MrsUnityEngineFactoryHelper.CheckTypeCode(buffer, offset, 0x17);
            int position = offset + 1;
            float x = MrsUnityEngineFactoryHelper.GetSingle(buffer, ref position);
            float y = MrsUnityEngineFactoryHelper.GetSingle(buffer, ref position);
            float z = MrsUnityEngineFactoryHelper.GetSingle(buffer, ref position);
            size = position - offset;
            return new Vector3(x, y, z);
        }
    }

    internal sealed class MrsUnityEngineVector4Factory : IMrsBinaryFactory, IMrsBinaryFactory<Vector4>
    {
        public static readonly MrsUnityEngineVector4Factory Factory = new MrsUnityEngineVector4Factory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, Vector4 value)
        {
            // 17 is one code byte plus four 4-byte floats at offsets 1, 5, 9 and 13.
            MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 17);
            buffer[offset] = 0x18;
            MrsUnityEngineFactoryHelper.SetSingle(buffer, offset + 1, value.x);
            MrsUnityEngineFactoryHelper.SetSingle(buffer, offset + 5, value.y);
            MrsUnityEngineFactoryHelper.SetSingle(buffer, offset + 9, value.z);
            MrsUnityEngineFactoryHelper.SetSingle(buffer, offset + 13, value.w);
            return 17;
        }

        public Vector4 Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            MrsUnityEngineFactoryHelper.CheckTypeCode(buffer, offset, 0x18);
            int position = offset + 1;
            float x = MrsUnityEngineFactoryHelper.GetSingle(buffer, ref position);
            float y = MrsUnityEngineFactoryHelper.GetSingle(buffer, ref position);
            float z = MrsUnityEngineFactoryHelper.GetSingle(buffer, ref position);
            float w = MrsUnityEngineFactoryHelper.GetSingle(buffer, ref position);
            size = position - offset;
            return new Vector4(x, y, z, w);
        }
    }

    internal sealed class MrsUnityEngineQuaternionFactory : IMrsBinaryFactory, IMrsBinaryFactory<Quaternion>
    {
        public static readonly MrsUnityEngineQuaternionFactory Factory = new MrsUnityEngineQuaternionFactory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, Quaternion value)
        {
            // Same 17-byte layout as Vector4; only the type code 0x19 tells the two apart when
            // decoding.
            MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 17);
            buffer[offset] = 0x19;
            MrsUnityEngineFactoryHelper.SetSingle(buffer, offset + 1, value.x);
            MrsUnityEngineFactoryHelper.SetSingle(buffer, offset + 5, value.y);
            MrsUnityEngineFactoryHelper.SetSingle(buffer, offset + 9, value.z);
            MrsUnityEngineFactoryHelper.SetSingle(buffer, offset + 13, value.w);
            return 17;
        }

        public Quaternion Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            MrsUnityEngineFactoryHelper.CheckTypeCode(buffer, offset, 0x19);
            int position = offset + 1;
            float x = MrsUnityEngineFactoryHelper.GetSingle(buffer, ref position);
            float y = MrsUnityEngineFactoryHelper.GetSingle(buffer, ref position);
            float z = MrsUnityEngineFactoryHelper.GetSingle(buffer, ref position);
            float w = MrsUnityEngineFactoryHelper.GetSingle(buffer, ref position);
            size = position - offset;
            // The components are passed in the order they were read (x, y, z, w), which matches
            // the order Serialize wrote them.
            return new Quaternion(x, y, z, w);
        }
    }
}
