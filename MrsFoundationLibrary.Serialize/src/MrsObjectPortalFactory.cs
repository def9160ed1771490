/*
 * Serializes and deserializes values whose static type is object or object[] in a binary format
 * where each value begins with a one-byte type code. MrsObjectPortalFactory and its nested
 * InternalObjectPortalFactory are type providers that answer only for object and object[], handing
 * out the singleton InternalObjectFactory and InternalObjectArrayFactory. On write,
 * InternalObjectFactory finds the concrete factory for the value's runtime type through
 * MrsTypeFactoryProvider, caches it with its Serialize method, and calls it by reflection. On
 * read, the first byte indexes a static 256-entry jump table; array and map codes go to
 * ArrayDeserialize, which picks a category from a second table and recurses through the provider's
 * object factory for elements, keys and values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;

namespace MrsFoundationLibrary.Serialize
{
    /// <summary>
    /// Public face of the provider: both lookups are passed straight to the
    /// InternalObjectPortalFactory singleton, so this class has no state of its own and answers
    /// null for any type other than object and object[].
    /// </summary>
    internal sealed class MrsObjectPortalFactory : IMrsTypeProvider
    {
        /// <summary>
        /// Shared instance; the class holds no fields, so one instance serves every caller.
        /// </summary>
        public static readonly MrsObjectPortalFactory Factory = new MrsObjectPortalFactory();
        public IMrsBinaryFactory GetTypeFactory(Type type)
        {
            return InternalObjectPortalFactory.Factory.GetTypeFactory(type);
        }
        public IMrsBinaryFactory<T> GetFactory<T>()
        {
            return InternalObjectPortalFactory.Factory.GetFactory<T>();
        }

        /// <summary>
        /// Provider backed by a fixed two-entry table, so a lookup for any other type, including
        /// subclasses or other array types, yields null rather than throwing.
        /// </summary>
        internal sealed class InternalObjectPortalFactory : IMrsTypeProvider
        {
            public static readonly MrsObjectPortalFactory.InternalObjectPortalFactory Factory = new MrsObjectPortalFactory.InternalObjectPortalFactory();
            /// <summary>
            /// Only these two keys exist, and the table is never modified after construction. Keys
            /// match by exact Type, so typeof(string[]) does not find the object[] entry.
            /// </summary>
            private static readonly Dictionary<Type, IMrsBinaryFactory> FactoryProvider = new Dictionary<Type, IMrsBinaryFactory>
            {
                { typeof(object), MrsObjectPortalFactory.InternalObjectFactory.Factory },
                { typeof(object[]), MrsObjectPortalFactory.InternalObjectArrayFactory.Factory }
            };
            /// <summary>
            /// Returns the registered factory, or null when the type is not one of the two keys.
            /// </summary>
            public IMrsBinaryFactory GetTypeFactory(Type type)
            {
                IMrsBinaryFactory factory = null;
                if (!FactoryProvider.TryGetValue(type, out factory))
                {
                    return null;
                }
                return factory;
            }
            /// <summary>
            /// Same lookup keyed by typeof(T); for T = object the result is InternalObjectFactory
            /// and for T = object[] it is InternalObjectArrayFactory.
            /// </summary>
            public IMrsBinaryFactory<T> GetFactory<T>()
            {
                IMrsBinaryFactory factory = null;
                if (!FactoryProvider.TryGetValue(typeof(T), out factory))
                {
                    return null;
                }
                // The cast holds for both registered entries because each factory implements the
                // generic interface for its own key type.
                return (IMrsBinaryFactory<T>)factory;
            }
        }

        /// <summary>
        /// Factory for values typed as object: writing dispatches on the value's runtime type,
        /// reading dispatches on the leading type code through the static Deserializes table.
        /// </summary>
        internal sealed class InternalObjectFactory : IMrsBinaryFactory, IMrsBinaryFactory<object>
        {
            /// <summary>
            /// Singleton also stored in InternalObjectPortalFactory's table, so the serialize cache
            /// below is shared by every caller that goes through the portal.
            /// </summary>
            public static readonly MrsObjectPortalFactory.InternalObjectFactory Factory = new MrsObjectPortalFactory.InternalObjectFactory();
            /// <summary>
            /// Cache from runtime type to the factory instance and the Serialize MethodInfo of the
            /// closed IMrsBinaryFactory&lt;T&gt; interface, filled on first use of each type and
            /// guarded by a lock because the singleton is shared.
            /// </summary>
            private readonly Dictionary<Type, KeyValuePair<object, MethodInfo>> InvokeSerializeLists = new Dictionary<Type, KeyValuePair<object, MethodInfo>>();
            /// <summary>
            /// Category values stored in TransCodes and switched on in ArrayDeserialize; Invalid is
            /// the default for every code not listed in the static constructor.
            /// </summary>
            private const byte PrimitiveArray = 0;
            private const byte ByteArray = 1;
            private const byte SByteArray = 2;
            private const byte ObjectArray = 3;
            private const byte Map = 4;
            private const byte Invalid = 5;
            private delegate int InvokeSerialize(object factory, IMrsTypeProvider provider, ref byte[] buffer, int offset, object value);
            /// <summary>
            /// Signature of each jump-table entry: it receives the offset of the type code byte
            /// itself and reports through size how many bytes the whole value used.
            /// </summary>
            private delegate object InvokeDeserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size);
#region DeserializeTable
            /// <summary>
            /// Indexed directly by a byte, so 256 slots cover every possible type code without a
            /// range check.
            /// </summary>
            private static readonly InvokeDeserialize[] Deserializes = new InvokeDeserialize[256];
            /// <summary>
            /// Maps array and map type codes to the category constants above.
            /// </summary>
            private static readonly byte[] TransCodes = new byte[256];
            /// <summary>
            /// Builds both tables once per AppDomain before first use; Initialize can be called to
            /// make this happen early.
            /// </summary>
            static InternalObjectFactory()
            {
                // Every slot starts empty so an unlisted code reaches the null check in
                // Deserialize and throws instead of decoding.
                for (int i = 0; i < Deserializes.Length; ++i)
                {
                    Deserializes[i] = null;
                }
                // This fill matters: the default byte value 0 equals PrimitiveArray, so without it
                // every unlisted code would be treated as a primitive array.
                for (int i = 0; i < TransCodes.Length; ++i)
                {
                    TransCodes[i] = Invalid;
                }

                // Each entry forwards the full buffer and the code's own offset, so the chosen
                // factory reads the type byte itself as part of its value.
                Deserializes[0x01] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsNullFactory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x03] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsBooleanFactory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x04] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsInt8Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x05] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsUInt8Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x06] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsCharFactory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x07] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsInt16Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x08] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsUInt16Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x09] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsInt32Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x0A] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsUInt32Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x0B] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsInt64Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x0C] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsUInt64Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x0D] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsSingleFactory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x0E] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsDoubleFactory.Factory.Deserialize(p, b, o, out s); };
                // Reads back the two-byte header written by SetObjectHeaderInfo: it reports size 2
                // and returns a new plain object without looking at the second byte.
                Deserializes[0x10] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { s = 2; return new object(); };
                // Three distinct codes all decode through the string factory, which is left to
                // interpret the code it finds at offset.
                Deserializes[0x11] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsStringFactory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x12] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsStringFactory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x13] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsStringFactory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x14] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsDateTimeFactory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x15] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsDateTimeOffsetFactory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x16] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsUnityEngineVector2Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x17] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsUnityEngineVector3Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x18] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsUnityEngineVector4Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x19] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsUnityEngineQuaternionFactory.Factory.Deserialize(p, b, o, out s); };

#region Property of U3D
                // Second block of codes reusing the scalar factories; ArrayDeserialize also
                // accepts 0x40 and 0x41 as boolean element codes.
                Deserializes[0x40] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsBooleanFactory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x41] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsBooleanFactory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x42] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsInt8Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x43] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsUInt8Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x44] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsCharFactory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x45] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsInt16Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x46] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsUInt16Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x47] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsInt32Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x48] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsUInt32Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x49] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsInt64Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x4A] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsUInt64Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x4B] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsSingleFactory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x4C] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsDoubleFactory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0x4D] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsStringFactory.Factory.Deserialize(p, b, o, out s); };
#endregion

                // Every code from 0x60 to 0xA2 inclusive goes to ArrayDeserialize; the byte
                // counter is safe here because the bound stays below 0xFF. Codes inside the range
                // with no TransCodes entry, such as 0x7C to 0x7F, still reach ArrayDeserialize and
                // fail in its default case.
                for (byte i = 0x60; i <= 0xA2; ++i)
                {
                    Deserializes[i] = ArrayDeserialize;
                }

#region Int24/Int40/Int48/Int56
                // Codes 0xB0 to 0xB2 decode through the Int16 factory, 0xB3 to 0xB9 through Int32
                // and 0xBA to 0xC1 through Int64; 0xB7 is not assigned and so stays null. Each
                // factory receives the code byte's offset and interprets that code itself.
                Deserializes[0xB0] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsInt16Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0xB1] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsInt16Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0xB2] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsInt16Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0xB3] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsInt32Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0xB4] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsInt32Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0xB5] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsInt32Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0xB6] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsInt32Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0xB8] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsInt32Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0xB9] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsInt32Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0xBA] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsInt64Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0xBB] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsInt64Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0xBC] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsInt64Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0xBD] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsInt64Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0xBE] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsInt64Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0xBF] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsInt64Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0xC0] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsInt64Factory.Factory.Deserialize(p, b, o, out s); };
                Deserializes[0xC1] = delegate (IMrsTypeProvider p, byte[] b, int o, out int s) { return MrsInt64Factory.Factory.Deserialize(p, b, o, out s); };
#endregion

#region Type Code
                // Grouping used by ArrayDeserialize: 0x60 to 0x72 are primitive arrays, 0x73 to
                // 0x75 byte arrays, 0x76 to 0x78 sbyte arrays, 0x79 to 0x7B and 0x80 to 0x8F
                // object arrays, and 0x90 to 0xA2 maps.
                TransCodes[0x60] = PrimitiveArray;
                TransCodes[0x61] = PrimitiveArray;
                TransCodes[0x62] = PrimitiveArray;
                TransCodes[0x63] = PrimitiveArray;
                TransCodes[0x64] = PrimitiveArray;
                TransCodes[0x65] = PrimitiveArray;
                TransCodes[0x66] = PrimitiveArray;
                TransCodes[0x67] = PrimitiveArray;
                TransCodes[0x68] = PrimitiveArray;
                TransCodes[0x69] = PrimitiveArray;
                TransCodes[0x6A] = PrimitiveArray;
                TransCodes[0x6B] = PrimitiveArray;
                TransCodes[0x6C] = PrimitiveArray;
                TransCodes[0x6D] = PrimitiveArray;
                TransCodes[0x6E] = PrimitiveArray;
                TransCodes[0x6F] = PrimitiveArray;
                TransCodes[0x70] = PrimitiveArray;
                TransCodes[0x71] = PrimitiveArray;
                TransCodes[0x72] = PrimitiveArray;
                TransCodes[0x73] = ByteArray;
                TransCodes[0x74] = ByteArray;
                TransCodes[0x75] = ByteArray;
                TransCodes[0x76] = SByteArray;
                TransCodes[0x77] = SByteArray;
                TransCodes[0x78] = SByteArray;
                TransCodes[0x79] = ObjectArray;
                TransCodes[0x7A] = ObjectArray;
                TransCodes[0x7B] = ObjectArray;
                TransCodes[0x80] = ObjectArray;
                TransCodes[0x81] = ObjectArray;
                TransCodes[0x82] = ObjectArray;
                TransCodes[0x83] = ObjectArray;
                TransCodes[0x84] = ObjectArray;
                TransCodes[0x85] = ObjectArray;
                TransCodes[0x86] = ObjectArray;
                TransCodes[0x87] = ObjectArray;
                TransCodes[0x88] = ObjectArray;
                TransCodes[0x89] = ObjectArray;
                TransCodes[0x8A] = ObjectArray;
                TransCodes[0x8B] = ObjectArray;
                TransCodes[0x8C] = ObjectArray;
                TransCodes[0x8D] = ObjectArray;
                TransCodes[0x8E] = ObjectArray;
                TransCodes[0x8F] = ObjectArray;
                TransCodes[0x90] = Map;
                TransCodes[0x91] = Map;
                TransCodes[0x92] = Map;
                TransCodes[0x93] = Map;
                TransCodes[0x94] = Map;
                TransCodes[0x95] = Map;
                TransCodes[0x96] = Map;
                TransCodes[0x97] = Map;
                TransCodes[0x98] = Map;
                TransCodes[0x99] = Map;
                TransCodes[0x9A] = Map;
                TransCodes[0x9B] = Map;
                TransCodes[0x9C] = Map;
                TransCodes[0x9D] = Map;
                TransCodes[0x9E] = Map;
                TransCodes[0x9F] = Map;
                TransCodes[0xA0] = Map;
                TransCodes[0xA1] = Map;
                TransCodes[0xA2] = Map;
#endregion
            }
#endregion
            /// <summary>
            /// Empty on purpose in effect: calling it runs the static constructor if it has not run
            /// yet, so the tables are built before the first Deserialize.
            /// </summary>
            public static void Initialize()
            {
            }
            /// <summary>
            /// A byte index cannot leave the 256-entry table, so any code yields a category, with
            /// Invalid for codes not listed.
            /// </summary>
            private static byte ToArrayTransCode(byte code)
            {
                return TransCodes[code];
            }
            /**
             * シリアライズ処理。
             * どの形式で送信する場合でもオブジェクトヘッダを含めます。
             */
            public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, object value)
            {
                // A null value is written through the null factory using the Null.Self marker, so
                // the stream carries an explicit null code rather than nothing.
                if (value == null)
                {
                    return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, Null.Self);
                }
                Type type = value.GetType();
                // Exact type match only: a bare new object() has no factory of its own and is
                // written as the two-byte header, while any subclass goes through the factory
                // lookup below.
                if (type == typeof(object))
                {
                    return SetObjectHeaderInfo(ref buffer, offset);
                }
                // Without braces the lock covers only the following if statement, so lookup and
                // insert are atomic but the reflective Invoke further down runs outside the lock.
                KeyValuePair<object, MethodInfo> serializeDelegate;
                lock (InvokeSerializeLists)
                if (!InvokeSerializeLists.TryGetValue(type, out serializeDelegate))
                {
                    IMrsBinaryFactory factory = null;
                    MethodInfo getFactory;
                    // Generic types are resolved by closing MrsTypeFactoryProvider.GetFactory<T>
                    // over the runtime type via reflection, since T is only known at run time;
                    // other types use the non-generic GetTypeFactory.
                    if (type.IsGenericType)
                    {
                        getFactory = typeof(MrsTypeFactoryProvider).GetMethod("GetFactory")
                                                .MakeGenericMethod(new Type[] { type });
                        factory = (IMrsBinaryFactory)getFactory.Invoke(MrsTypeFactoryProvider.ProviderInstance, null);
                    }
                    else
                    {
                        factory = MrsTypeFactoryProvider.ProviderInstance.GetTypeFactory(type);
                    }
                    // No factory for the runtime type means the value cannot be encoded; the
                    // exception is thrown before anything is written or cached, so the next call
                    // repeats the lookup.
                    if (factory == null)
                    {
                        throw new FormatException(string.Format("Error: Not supported format ({0})", type));
                    }
                    // The MethodInfo comes from the closed interface IMrsBinaryFactory<type>, so
                    // invoking it on the factory dispatches to that factory's implementation of
                    // Serialize.
                    MethodInfo serializeMethod = typeof(IMrsBinaryFactory<>).MakeGenericType(new Type[] { type })
                                                        .GetMethod("Serialize");
                    serializeDelegate = new KeyValuePair<object, MethodInfo>(factory, serializeMethod);
                    InvokeSerializeLists.Add(type, serializeDelegate);
                }
                // Reflection cannot pass a ref argument directly: the buffer goes in through the
                // args array and Invoke stores the callee's final buffer back into args[1].
                object[] args = new object[] { provider, buffer, offset, value };
                int written = (int)serializeDelegate.Value.Invoke(serializeDelegate.Key, args);
                // Copying args[1] back is required because the inner factory may replace the
                // buffer with a larger one; skipping this would leave the caller with the old, too
                // small array.
                buffer = (byte[])args[1];
                return written;
            }
            /**
             * デシリアライズ。デシリアライズロジックにはジャンプテーブルを使用
             * どの形式で送信する場合でもオブジェクトヘッダを含めたデータにして下さい
             */
            public object Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
            {
                // The byte at offset is the type code and selects the decoder; an offset past the
                // end of the buffer throws IndexOutOfRangeException here.
                byte b = buffer[offset];
                InvokeDeserialize method = Deserializes[b];
                if (method == null)
                {
                    throw new InvalidProgramException(string.Format("Error: Invalid type code ({0})", b));
                }
                return method(provider, buffer, offset, out size);
            }
            /// <summary>
            /// Writes the plain-object marker 0x10 followed by 0x00 and reports 2 bytes, the same
            /// size the 0x10 jump-table entry reports on read.
            /// </summary>
            private static int SetObjectHeaderInfo(ref byte[] buffer, int offset)
            {
                // The two bytes are written by direct indexing, so the buffer must first be
                // checked, and possibly replaced, through the ref parameter.
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 2);
                buffer[offset++] = 0x10;
                buffer[offset] = 0x00;
                return 2;
            }
            /// <summary>
            /// Copies every entry of a typed dictionary into a Dictionary&lt;object, object&gt; of
            /// the same count, used when a later map entry does not fit the key or value type
            /// inferred from the first entry.
            /// </summary>
            private static IDictionary ToObjectDictionary(IDictionary source)
            {
                Dictionary<object, object> result = new Dictionary<object, object>(source.Count);
                foreach (DictionaryEntry entry in source)
                {
                    result.Add(entry.Key, entry.Value);
                }
                return result;
            }
            /// <summary>
            /// Decodes every code that the jump table routes here; start keeps the code's offset so
            /// each branch can report size as the total bytes from the code to the end of the
            /// value.
            /// </summary>
            private static object ArrayDeserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
            {
                int start = offset;
                byte code = buffer[offset];
                switch (ToArrayTransCode(code))
                {
                case PrimitiveArray:
                    {
                        // For primitive-array codes the header helper falls into its default case,
                        // returning count 0 and size 1, which just steps past the array code to
                        // the element type code that follows it.
                        int position = offset;
                        MrsObjectPortalFactory.InternalObjectArrayFactory.GetObjArrayHeaderInfo(buffer, offset, out size);
                        position += size;
                        object result = null;
                        byte elementCode = buffer[position];
                        // The element code picks the typed array factory, following the same
                        // groups as the scalar jump table. Example: bytes 0x65 0x09 select
                        // MrsInt32ArrayFactory. The chosen factory is given offset of the array
                        // code, not of the element code.
                        switch (elementCode)
                        {
                        case 0x03:
                        case 0x40:
                        case 0x41:
                            result = MrsBooleanArrayFactory.Factory.Deserialize(provider, buffer, offset, out size);
                            break;
                        case 0x04:
                            result = MrsSByteArrayFactory.Factory.Deserialize(provider, buffer, offset, out size);
                            break;
                        case 0x05:
                            result = MrsByteArrayFactory.Factory.Deserialize(provider, buffer, offset, out size);
                            break;
                        case 0x06:
                            result = MrsCharArrayFactory.Factory.Deserialize(provider, buffer, offset, out size);
                            break;
                        case 0x07:
                        case 0xB0:
                        case 0xB1:
                        case 0xB2:
                            result = MrsInt16ArrayFactory.Factory.Deserialize(provider, buffer, offset, out size);
                            break;
                        case 0x08:
                            result = MrsUInt16ArrayFactory.Factory.Deserialize(provider, buffer, offset, out size);
                            break;
                        case 0x09:
                        case 0xB3:
                        case 0xB4:
                        case 0xB5:
                        case 0xB6:
                        case 0xB8:
                        case 0xB9:
                            result = MrsInt32ArrayFactory.Factory.Deserialize(provider, buffer, offset, out size);
                            break;
                        case 0x0A:
                            result = MrsUInt32ArrayFactory.Factory.Deserialize(provider, buffer, offset, out size);
                            break;
                        case 0x0B:
                        case 0xBA:
                        case 0xBB:
                        case 0xBC:
                        case 0xBD:
                        case 0xBE:
                        case 0xBF:
                        case 0xC0:
                        case 0xC1:
                            result = MrsInt64ArrayFactory.Factory.Deserialize(provider, buffer, offset, out size);
                            break;
                        case 0x0C:
                            result = MrsUInt64ArrayFactory.Factory.Deserialize(provider, buffer, offset, out size);
                            break;
                        case 0x0D:
                            result = MrsSingleArrayFactory.Factory.Deserialize(provider, buffer, offset, out size);
                            break;
                        case 0x0E:
                            result = MrsDoubleArrayFactory.Factory.Deserialize(provider, buffer, offset, out size);
                            break;
                        case 0x11:
                        case 0x12:
                        case 0x13:
                            result = MrsStringArrayFactory.Factory.Deserialize(provider, buffer, offset, out size);
                            break;
                        case 0x14:
                            result = MrsDateTimeArrayFactory.Factory.Deserialize(provider, buffer, offset, out size);
                            break;
                        case 0x15:
                            result = MrsDateTimeOffsetArrayFactory.Factory.Deserialize(provider, buffer, offset, out size);
                            break;
                        case 0x16:
                            result = MrsVector2ArrayFactory.Factory.Deserialize(provider, buffer, offset, out size);
                            break;
                        case 0x17:
                            result = MrsVector3ArrayFactory.Factory.Deserialize(provider, buffer, offset, out size);
                            break;
                        case 0x18:
                            result = MrsVector4ArrayFactory.Factory.Deserialize(provider, buffer, offset, out size);
                            break;
                        case 0x19:
                            result = MrsQuaternionArrayFactory.Factory.Deserialize(provider, buffer, offset, out size);
                            break;
                        default:
                            throw new InvalidProgramException(string.Format("Error: Invalid type code ({0})", buffer[offset]));
                        }
                        // Offset still equals start here, so size ends up as the byte count
                        // reported by the array factory.
                        offset += size;
                        size = offset - start;
                        return result;
                    }
                case ByteArray:
                    {
                        // Byte array codes decode straight to byte[] rather than object[], which
                        // is why InternalObjectArrayFactory.Deserialize can return null for them.
                        byte[] bytes = MrsByteArrayFactory.Factory.Deserialize(provider, buffer, offset, out size);
                        offset += size;
                        size = offset - start;
                        return bytes;
                    }
                case SByteArray:
                    {
                        sbyte[] sbytes = MrsSByteArrayFactory.Factory.Deserialize(provider, buffer, offset, out size);
                        offset += size;
                        size = offset - start;
                        return sbytes;
                    }
                case ObjectArray:
                    {
                        // Object arrays carry their count in the header parsed by
                        // GetObjArrayHeaderInfo, whose size output moves offset past the header to
                        // the first element.
                        uint count = MrsObjectPortalFactory.InternalObjectArrayFactory.GetObjArrayHeaderInfo(buffer, offset, out size);
                        offset += size;
                        // Each element takes at least one byte, so a count larger than the bytes
                        // left cannot be valid; the check rejects it before allocating the array.
                        // The long cast keeps the comparison from wrapping.
                        if (count > (long)buffer.Length - offset)
                        {
                            throw new InvalidProgramException(string.Format("Error: Invalid array size ({0})", count));
                        }
                        // Elements are read through the provider's object factory, not through
                        // this instance directly, so each element can be any encoded type
                        // including nested arrays and maps.
                        IMrsBinaryFactory<object> factory = provider.GetFactory<object>();
                        object[] array = new object[count];
                        for (int i = 0; i < array.Length; ++i)
                        {
                            array[i] = factory.Deserialize(provider, buffer, offset, out size);
                            offset += size;
                        }
                        size = offset - start;
                        return array;
                    }
                case Map:
                    {
                        // The map header gives the number of key/value pairs, each stored as a key
                        // followed by its value.
                        uint count = MrsMapHelper.GetMapHeaderInfo(buffer, offset, out size);
                        offset += size;
                        IMrsBinaryFactory<object> factory = provider.GetFactory<object>();
                        object firstKey = factory.Deserialize(provider, buffer, offset, out size);
                        offset += size;
                        object firstValue = factory.Deserialize(provider, buffer, offset, out size);
                        offset += size;
                        // The first pair fixes the dictionary's generic types: keys use the first
                        // key's runtime type, values the first value's type or object when it is
                        // null. Example: first pair ("a", 1) creates Dictionary<string, int>.
                        Type keyType = firstKey.GetType();
                        Type valueType = firstValue == null ? typeof(object) : firstValue.GetType();
                        Type dictionaryType = typeof(Dictionary<,>).MakeGenericType(new Type[] { keyType, valueType });
                        IDictionary dictionary = (IDictionary)Activator.CreateInstance(dictionaryType);
                        dictionary.Add(firstKey, firstValue);
                        // Starts at 1 because the first pair is already added, so count pairs are
                        // read in total. A repeated key makes Dictionary.Add throw
                        // ArgumentException.
                        for (int i = 1; i < count; ++i)
                        {
                            object key = factory.Deserialize(provider, buffer, offset, out size);
                            offset += size;
                            object item = factory.Deserialize(provider, buffer, offset, out size);
                            offset += size;
                            // A later key of another type, a value of another type, or a null
                            // value where the value type is a value type forces widening. Example:
                            // with Dictionary<string, int>, the pair ("b", "x") copies the entries
                            // into Dictionary<object, object>. After widening both types are
                            // object, so every later pair passes the check.
                            if (!keyType.IsInstanceOfType(key) || (item == null ? valueType.IsValueType : !valueType.IsInstanceOfType(item)))
                            {
                                dictionary = ToObjectDictionary(dictionary);
                                keyType = typeof(object);
                                valueType = typeof(object);
                            }
                            dictionary.Add(key, item);
                        }
                        size = offset - start;
                        return dictionary;
                    }
                // Reached by codes in the 0x60 to 0xA2 range that have no TransCodes entry, such
                // as 0x7C to 0x7F.
                default:
                    throw new InvalidProgramException(string.Format("Error: Invalid type code ({0})", code));
                }
            }
        }

        /// <summary>
        /// Factory for object[]: writes a count header followed by each element through the
        /// provider's object factory, and reads by delegating to InternalObjectFactory.
        /// </summary>
        internal sealed class InternalObjectArrayFactory : IMrsBinaryFactory, IMrsBinaryFactory<object[]>
        {
            public static readonly MrsObjectPortalFactory.InternalObjectArrayFactory Factory = new MrsObjectPortalFactory.InternalObjectArrayFactory();
            public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, object[] value)
            {
                if (value == null)
                {
                    return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, Null.Self);
                }

                // Holds the starting offset so the return value is the total number of bytes
                // written, header included.
                int size = offset;
                // Elements are written by whatever factory the provider maps to object, so each
                // element carries its own type code.
                IMrsBinaryFactory<object> factory = (IMrsBinaryFactory<object>)provider.GetTypeFactory(typeof(object));
                // Reserves room for the longest header, 5 bytes, because SetObjArrayHeaderInfo
                // writes by direct indexing without checking the buffer itself.
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 5);
                offset += SetObjArrayHeaderInfo(ref buffer, offset, (uint)value.Length);
                for (int i = 0; i < value.Length; ++i)
                {
                    offset += factory.Serialize(provider, ref buffer, offset, value[i]);
                }
                return offset - size;
            }
            public object[] Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
            {
                // Any encoded value is decoded, and the as cast turns a result that is not an
                // object[], such as a byte[], a typed array or a map, into null.
                return InternalObjectFactory.Factory.Deserialize(provider, buffer, offset, out size) as object[];
            }
            /// <summary>
            /// Writes the shortest count header and returns its length. Example: count 300 (0x012C)
            /// is above 0xFF and at most 0xFFFF, so it writes 0x7A, 0x2C, 0x01 and returns 3. The
            /// buffer must already have room for up to 5 bytes from offset.
            /// </summary>
            public static int SetObjArrayHeaderInfo(ref byte[] buffer, int offset, uint write_count)
            {
                // Zero gets the same byte 0x80 that the next branch would produce;
                // GetObjArrayHeaderInfo reads 0x80 back as count 0 through its default path.
                if (write_count == 0)
                {
                    buffer[offset] = 0x80;
                    return 1;
                }
                // Counts 1 to 15 fit in the low four bits of a single byte. Example: 5 gives 0x85.
                if (write_count <= 0xF)
                {
                    buffer[offset] = (byte)((byte)0x80 | write_count);
                    return 1;
                }
                // Larger counts use a marker byte followed by the count in little-endian order,
                // with 1, 2 or 4 count bytes.
                if (write_count <= 0xFF)
                {
                    buffer[offset++] = 0x79;
                    buffer[offset] = (byte)write_count;
                    return 2;
                }
                if (write_count <= 0xFFFF)
                {
                    buffer[offset++] = 0x7A;
                    buffer[offset++] = (byte)write_count;
                    buffer[offset] = (byte)(write_count >> 0x8);
                    return 3;
                }
                buffer[offset++] = 0x7B;
                buffer[offset++] = (byte)write_count;
                buffer[offset++] = (byte)(write_count >> 0x8);
                buffer[offset++] = (byte)(write_count >> 0x10);
                buffer[offset++] = (byte)(write_count >> 0x18);
                return 5;
            }
            /// <summary>
            /// Inverse of SetObjArrayHeaderInfo: returns the element count and sets size to the
            /// header length, 1, 2, 3 or 5 bytes.
            /// </summary>
            public static uint GetObjArrayHeaderInfo(byte[] buffer, int offset, out int size)
            {
                byte type = buffer[offset];
                switch (type)
                {
                case 0x79:
                    size = 2;
                    return buffer[offset + 1];
                case 0x7A:
                    size = 3;
                    return (uint)buffer[offset + 2] << 8 | buffer[offset + 1];
                case 0x7B:
                    size = 5;
                    return (uint)buffer[offset + 4] << 24 | (uint)buffer[offset + 3] << 16 | (uint)buffer[offset + 2] << 8 | buffer[offset + 1];
                default:
                    // Codes 0x81 to 0x8F hold the count in the code byte; clearing bit 7 gives it,
                    // so 0x85 yields 5.
                    if (type > 0x80 && type <= 0x8F)
                    {
                        size = 1;
                        return (uint)(type & 0xFFFFFF7F);
                    }
                    // Any other code, including 0x80 and the primitive-array codes, yields count 0
                    // with a 1-byte header, which ArrayDeserialize uses to step over the array
                    // code to the element code.
                    size = 1;
                    return 0;
                }
            }
        }
    }
}
