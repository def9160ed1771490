/*
 * Gives each primitive element type, plus string, DateTime and DateTimeOffset, an array factory
 * built on one generic base. MrsPrimitiveArrayFactory writes the typed array header with the
 * element count, then hands every element to the element type's factory and advances offset by the
 * bytes each one returns. Reading mirrors this. The sealed subclasses only pick that element
 * factory and expose one shared instance each.
 */
using System;

namespace MrsFoundationLibrary.Serialize
{
    /// <summary>
    /// Serializes a T array as an array header followed by each element in the encoding of
    /// item_factory; a null array becomes the one-byte null marker and an empty array the header
    /// alone.
    /// </summary>
    internal abstract class MrsPrimitiveArrayFactory<T> : IMrsBinaryFactory, IMrsBinaryFactory<T[]>
    {
        /// <summary>
        /// Set once by the constructor; every element of every array goes through it.
        /// </summary>
        private readonly IMrsBinaryFactory<T> ItemFactory;

        /// <summary>
        /// item_factory decides the encoding of each element; the array adds only the header.
        /// </summary>
        protected MrsPrimitiveArrayFactory(IMrsBinaryFactory<T> item_factory)
        {
            ItemFactory = item_factory;
        }

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, T[] value)
        {
            if (value == null)
            {
                // A null array is one null-marker byte, which Deserialize turns back into null
                // with size 1.
                return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, Null.Self);
            }

            var start_offset = offset;
            // Example: an int array of 2 elements gets header 0x62, and one of 20 gets 0x70, 0x14;
            // the element records follow.
            offset += MrsArrayFactoryHelper.SetArrayHeaderInfo(ref buffer, offset, (uint)value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                // Offset moves by what the element factory reports, so elements of varying size
                // pack tightly.
                offset += ItemFactory.Serialize(provider, ref buffer, offset, value[i]);
            }
            // Header plus all element records.
            return offset - start_offset;
        }

        public T[] Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            if (Null.IsNullType(buffer, offset))
            {
                size = 1;
                return null;
            }

            var start_offset = offset;
            // A code outside the array header forms reads as a zero count of one byte, which gives
            // an empty array.
            var array_size = MrsArrayFactoryHelper.GetArrayHeaderInfo(buffer, offset, out size);
            offset += size;
            // Each element takes at least one byte, so a count larger than the bytes left cannot
            // be valid.
            if ((long)array_size > (long)buffer.Length - offset)
            {
                throw new InvalidOperationException(string.Format("Error: array size({0}) exceeds remaining buffer", array_size));
            }

            // A zero count yields a zero-length array, not null.
            var values = new T[array_size];
            for (int i = 0; i < values.Length; i++)
            {
                // Element sizes can vary, so the size each element reports sets where the next one
                // starts.
                values[i] = ItemFactory.Deserialize(provider, buffer, offset, out size);
                offset += size;
            }

            // Header plus every element; for example, 0x62 followed by two records of 2 bytes each
            // gives 5.
            size = (offset - start_offset);
            return values;
        }
    }

    /// <summary>
    /// The private constructor and static Factory make this the only instance. The sibling classes
    /// below follow the same pattern with their own element factory.
    /// </summary>
    internal sealed class MrsBooleanArrayFactory : MrsPrimitiveArrayFactory<bool>
    {
        public static readonly MrsBooleanArrayFactory Factory = new MrsBooleanArrayFactory();

        private MrsBooleanArrayFactory() : base(MrsBooleanFactory.Factory)
        {
        }
    }

    internal sealed class MrsCharArrayFactory : MrsPrimitiveArrayFactory<char>
    {
        public static readonly MrsCharArrayFactory Factory = new MrsCharArrayFactory();

        private MrsCharArrayFactory() : base(MrsCharFactory.Factory)
        {
        }
    }

    internal sealed class MrsInt16ArrayFactory : MrsPrimitiveArrayFactory<Int16>
    {
        public static readonly MrsInt16ArrayFactory Factory = new MrsInt16ArrayFactory();

        private MrsInt16ArrayFactory() : base(MrsInt16Factory.Factory)
        {
        }
    }

    internal sealed class MrsUInt16ArrayFactory : MrsPrimitiveArrayFactory<UInt16>
    {
        public static readonly MrsUInt16ArrayFactory Factory = new MrsUInt16ArrayFactory();

        private MrsUInt16ArrayFactory() : base(MrsUInt16Factory.Factory)
        {
        }
    }

    internal sealed class MrsInt32ArrayFactory : MrsPrimitiveArrayFactory<Int32>
    {
        public static readonly MrsInt32ArrayFactory Factory = new MrsInt32ArrayFactory();

        private MrsInt32ArrayFactory() : base(MrsInt32Factory.Factory)
        {
        }
    }

    internal sealed class MrsUInt32ArrayFactory : MrsPrimitiveArrayFactory<UInt32>
    {
        public static readonly MrsUInt32ArrayFactory Factory = new MrsUInt32ArrayFactory();

        private MrsUInt32ArrayFactory() : base(MrsUInt32Factory.Factory)
        {
        }
    }

    internal sealed class MrsInt64ArrayFactory : MrsPrimitiveArrayFactory<Int64>
    {
        public static readonly MrsInt64ArrayFactory Factory = new MrsInt64ArrayFactory();

        private MrsInt64ArrayFactory() : base(MrsInt64Factory.Factory)
        {
        }
    }

    internal sealed class MrsUInt64ArrayFactory : MrsPrimitiveArrayFactory<UInt64>
    {
        public static readonly MrsUInt64ArrayFactory Factory = new MrsUInt64ArrayFactory();

        private MrsUInt64ArrayFactory() : base(MrsUInt64Factory.Factory)
        {
        }
    }

    internal sealed class MrsSingleArrayFactory : MrsPrimitiveArrayFactory<Single>
    {
        public static readonly MrsSingleArrayFactory Factory = new MrsSingleArrayFactory();

        private MrsSingleArrayFactory() : base(MrsSingleFactory.Factory)
        {
        }
    }

    internal sealed class MrsDoubleArrayFactory : MrsPrimitiveArrayFactory<Double>
    {
        public static readonly MrsDoubleArrayFactory Factory = new MrsDoubleArrayFactory();

        private MrsDoubleArrayFactory() : base(MrsDoubleFactory.Factory)
        {
        }
    }

    /// <summary>
    /// MrsStringFactory writes null elements as the null marker and empty ones as code 77, so a
    /// string array can hold both and read them back.
    /// </summary>
    internal sealed class MrsStringArrayFactory : MrsPrimitiveArrayFactory<string>
    {
        public static readonly MrsStringArrayFactory Factory = new MrsStringArrayFactory();

        private MrsStringArrayFactory() : base(MrsStringFactory.Factory)
        {
        }
    }

    internal sealed class MrsDateTimeArrayFactory : MrsPrimitiveArrayFactory<DateTime>
    {
        public static readonly MrsDateTimeArrayFactory Factory = new MrsDateTimeArrayFactory();

        private MrsDateTimeArrayFactory() : base(MrsDateTimeFactory.Factory)
        {
        }
    }

    internal sealed class MrsDateTimeOffsetArrayFactory : MrsPrimitiveArrayFactory<DateTimeOffset>
    {
        public static readonly MrsDateTimeOffsetArrayFactory Factory = new MrsDateTimeOffsetArrayFactory();

        private MrsDateTimeOffsetArrayFactory() : base(MrsDateTimeOffsetFactory.Factory)
        {
        }
    }
}
