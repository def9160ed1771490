/*
 * Serializes enum values by handing them to the factory for their underlying integer type, so an
 * enum's wire form is the same as that integer's. MrsEnumFactory<T> checks in its static
 * constructor that T is an enum. It then closes GenericEnumFactory over T and its underlying type,
 * and forwards both calls to that instance. GenericEnumFactory fetches the integer factory from
 * MrsTypeFactoryProvider once for each closed type and boxes each value to convert it in either
 * direction.
 */
using System;
using System.Runtime.InteropServices;

namespace MrsFoundationLibrary.Serialize
{
    internal sealed class MrsEnumFactory<T> : IMrsBinaryFactory<T>
    {
        public static readonly IMrsBinaryFactory<T> Factory;

        static MrsEnumFactory()
        {
            Type EnumType = typeof(T);

            // A throw from a static constructor reaches callers as TypeInitializationException on
            // first use, and the type stays unusable afterwards.
            if (!EnumType.IsEnum) // only enum type
            {
                throw new InvalidOperationException(string.Format("Error: {0}", EnumType));
            }

            Type BaseType = EnumType.GetEnumUnderlyingType();

            Type GenericType = typeof(GenericEnumFactory<,>);

            Type typeOfType = GenericType.MakeGenericType(EnumType, BaseType);

            // For example, enum Color : byte closes to GenericEnumFactory<Color, byte>, which then
            // uses the byte factory.
            Factory = (IMrsBinaryFactory<T>)Activator.CreateInstance(typeOfType);
        }

        #region IMrsBinaryFactory<T> Members

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, T value)
        {
            return Factory.Serialize(provider, ref buffer, offset, value);
        }

        public T Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            return Factory.Deserialize(provider, buffer, offset, out size);
        }

        #endregion
    }

    internal class GenericEnumFactory<TEnumType,TEnumBaseType> : IMrsBinaryFactory<TEnumType>
    {
        public static readonly IMrsBinaryFactory<TEnumBaseType> Factory;

        static GenericEnumFactory()
        {
            // The provider is asked only once, when this closed type is first initialized.
            Factory = MrsTypeFactoryProvider.ProviderInstance.GetFactory<TEnumBaseType>();
        }

        #region IMrsBinaryFactory<TEnumType> Members

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, TEnumType value)
        {
            return Factory.Serialize(provider, ref buffer, offset, ConvertToEnumBase(value));
        }

        public TEnumType Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            return ConvertToEnum(Factory.Deserialize(provider, buffer, offset, out size));
        }

        #endregion

        [StructLayout(LayoutKind.Explicit)]
        private struct EnumConvert
        {
            [FieldOffset(0)]
            public TEnumType EnumField;

            [FieldOffset(0)]
            public TEnumBaseType EnumBaseField;

            public EnumConvert(TEnumType value) : this() { EnumField = value; }

            public EnumConvert(TEnumBaseType value) : this() { EnumBaseField = value; }
        }

        // The runtime refuses to load a generic type with explicit layout, so EnumConvert cannot
        // be used; a boxed enum unboxes as its underlying type and back.
        private TEnumType ConvertToEnum(TEnumBaseType value)
        {
            return (TEnumType)(object)value;
        }

        private TEnumBaseType ConvertToEnumBase(TEnumType value)
        {
            // Unboxing works only because TEnumBaseType is exactly the enum's underlying type, as
            // chosen in MrsEnumFactory; each call allocates a box.
            return (TEnumBaseType)(object)value;
        }
    }

}
