using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace MrsFoundationLibrary.Serialize
{
    /// <summary>
    /// The entry point: hands out the encoder for any supported type. Primitives, strings, dates,
    /// the engine's vectors and their arrays are fixed; object and object[] come from the object
    /// portal, HashSet, Queue and Stack from the collection portal, Hashtable and generic
    /// dictionaries from the dictionary portal; enums, List and other arrays are made on first use.
    /// Each encoder is kept once made.
    /// </summary>
    public sealed class MrsTypeFactoryProvider : IMrsTypeProvider
    {
        public static readonly MrsTypeFactoryProvider ProviderInstance = new MrsTypeFactoryProvider();

        private static readonly MethodInfo GetFactoryMethod = typeof(MrsTypeFactoryProvider).GetMethod("GetFactory");

        private readonly object SyncRoot = new object();

        private readonly Dictionary<Type, IMrsBinaryFactory> Factories = new Dictionary<Type, IMrsBinaryFactory>
        {
            { typeof(Null), MrsNullFactory.Factory },
            { typeof(bool), MrsBooleanFactory.Factory },
            { typeof(sbyte), MrsInt8Factory.Factory },
            { typeof(byte), MrsUInt8Factory.Factory },
            { typeof(char), MrsCharFactory.Factory },
            { typeof(short), MrsInt16Factory.Factory },
            { typeof(ushort), MrsUInt16Factory.Factory },
            { typeof(int), MrsInt32Factory.Factory },
            { typeof(uint), MrsUInt32Factory.Factory },
            { typeof(long), MrsInt64Factory.Factory },
            { typeof(ulong), MrsUInt64Factory.Factory },
            { typeof(float), MrsSingleFactory.Factory },
            { typeof(double), MrsDoubleFactory.Factory },
            { typeof(string), MrsStringFactory.Factory },
            { typeof(DateTime), MrsDateTimeFactory.Factory },
            { typeof(DateTimeOffset), MrsDateTimeOffsetFactory.Factory },
            { typeof(Vector2), MrsUnityEngineVector2Factory.Factory },
            { typeof(Vector3), MrsUnityEngineVector3Factory.Factory },
            { typeof(Vector4), MrsUnityEngineVector4Factory.Factory },
            { typeof(Quaternion), MrsUnityEngineQuaternionFactory.Factory },
            { typeof(bool[]), MrsBooleanArrayFactory.Factory },
            { typeof(sbyte[]), MrsSByteArrayFactory.Factory },
            { typeof(byte[]), MrsByteArrayFactory.Factory },
            { typeof(char[]), MrsCharArrayFactory.Factory },
            { typeof(short[]), MrsInt16ArrayFactory.Factory },
            { typeof(ushort[]), MrsUInt16ArrayFactory.Factory },
            { typeof(int[]), MrsInt32ArrayFactory.Factory },
            { typeof(uint[]), MrsUInt32ArrayFactory.Factory },
            { typeof(long[]), MrsInt64ArrayFactory.Factory },
            { typeof(ulong[]), MrsUInt64ArrayFactory.Factory },
            { typeof(float[]), MrsSingleArrayFactory.Factory },
            { typeof(double[]), MrsDoubleArrayFactory.Factory },
            { typeof(string[]), MrsStringArrayFactory.Factory },
            { typeof(DateTime[]), MrsDateTimeArrayFactory.Factory },
            { typeof(DateTimeOffset[]), MrsDateTimeOffsetArrayFactory.Factory },
            { typeof(Vector2[]), MrsVector2ArrayFactory.Factory },
            { typeof(Vector3[]), MrsVector3ArrayFactory.Factory },
            { typeof(Vector4[]), MrsVector4ArrayFactory.Factory },
            { typeof(Quaternion[]), MrsQuaternionArrayFactory.Factory },
        };

        /// <summary>
        /// The encoder for type, or null when the type is not supported.
        /// </summary>
        public IMrsBinaryFactory GetTypeFactory(Type type)
        {
            IMrsBinaryFactory factory;
            lock (SyncRoot)
            {
                if (Factories.TryGetValue(type, out factory))
                {
                    return factory;
                }
            }
            return (IMrsBinaryFactory)GetFactoryMethod.MakeGenericMethod(type).Invoke(this, null);
        }

        /// <summary>
        /// The encoder for T, or null when T is not supported.
        /// </summary>
        public IMrsBinaryFactory<T> GetFactory<T>()
        {
            IMrsBinaryFactory factory;
            lock (SyncRoot)
            {
                if (Factories.TryGetValue(typeof(T), out factory))
                {
                    return (IMrsBinaryFactory<T>)factory;
                }
            }

            // Made outside the lock: making one may run static constructors that ask this provider
            // for the element encoders.
            factory = CreateFactory<T>();
            if (factory != null)
            {
                lock (SyncRoot)
                {
                    Factories[typeof(T)] = factory;
                }
            }
            return (IMrsBinaryFactory<T>)factory;
        }

        private static IMrsBinaryFactory CreateFactory<T>()
        {
            Type type = typeof(T);
            if (type.IsEnum)
            {
                return new MrsEnumFactory<T>();
            }

            IMrsBinaryFactory factory = MrsObjectPortalFactory.Factory.GetFactory<T>()
                ?? MrsCollectionPortalFactory.Factory.GetFactory<T>()
                ?? (IMrsBinaryFactory)MrsIDictionaryPortalFactory.Factory.GetFactory<T>();
            if (factory != null)
            {
                return factory;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return (IMrsBinaryFactory)typeof(MrsListFactory<>).MakeGenericType(type.GetGenericArguments())
                    .GetField("Factory").GetValue(null);
            }

            // MrsGenericArrayFactory needs an element type it can construct.
            if (type.IsArray && type.GetArrayRank() == 1)
            {
                Type elementType = type.GetElementType();
                if (elementType.IsValueType || (!elementType.IsAbstract && elementType.GetConstructor(Type.EmptyTypes) != null))
                {
                    return (IMrsBinaryFactory)typeof(MrsGenericArrayFactory<>).MakeGenericType(elementType)
                        .GetField("Factory").GetValue(null);
                }
            }
            return null;
        }
    }
}
