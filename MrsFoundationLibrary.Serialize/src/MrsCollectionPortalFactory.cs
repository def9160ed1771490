/*
 * Builds and caches binary factories for HashSet<>, Queue<> and Stack<> types, and for arrays
 * whose elements are one of these. The factories are kept in one static dictionary keyed by the
 * concrete Type and shared by all instances. GetFactory<T> screens out types that cannot match.
 * Under a lock on the dictionary, it then looks up a factory or makes one by closing the matching
 * open factory type through reflection, and stores it. A type that matches nothing leaves factory
 * null, which is returned but not stored, so it is checked again on every call. GetTypeFactory
 * only reads entries that GetFactory has already stored.
 */
using System;
using System.Collections.Generic;

namespace MrsFoundationLibrary.Serialize
{
    internal sealed class MrsCollectionPortalFactory : IMrsTypeProvider
    {
        public static readonly MrsCollectionPortalFactory Factory = new MrsCollectionPortalFactory();

        /// <summary>
        /// Serves as the shared cache and also as the lock object for every read and write of it.
        /// </summary>
        private static readonly Dictionary<Type, IMrsBinaryFactory> Factories = new Dictionary<Type, IMrsBinaryFactory>();

        public IMrsBinaryFactory GetTypeFactory(Type type)
        {
            IMrsBinaryFactory tmp;

            lock (Factories)
            {
                // Returns null for any type that GetFactory has not yet built, including those it
                // rejects.
                return Factories.TryGetValue(type, out tmp) ? tmp : null;
            }
        }

        public IMrsBinaryFactory<T> GetFactory<T>()
        {
            IMrsBinaryFactory factory = null;

            Type type = typeof(T);

            // Non-generic, non-array types such as int return null without taking the lock.
            if (!type.IsGenericType && !type.IsArray)
            {
                return null;
            }

            // An array type is not itself generic, so this is empty for arrays and they pass;
            // Dictionary<K,V> has two arguments and returns null.
            var gt = type.GetGenericArguments();

            if (gt.Length > 1)
            {
                return null;
            }

            // The dictionary is static, so lookups and stores are made under a lock on it.
            lock (Factories)
            if (!Factories.TryGetValue(typeof(T), out factory))
            {
                // Arrays are closed over the whole element type: Queue<int>[] gives
                // MrsGenericArrayFactory<Queue<int>>, while a plain Queue<int> below gives
                // MrsQueueFactory<int>.
                if (type.IsArray)
                {
                    Type elementType = type.GetElementType();

                    if (!elementType.IsGenericType)
                    {
                        // Returning inside the lock still releases it; int[] and other arrays of
                        // non-generic elements end here.
                        return null;
                    }

                    Type collectionType = elementType.GetGenericTypeDefinition();

                    if (collectionType == typeof(HashSet<>)
                        || collectionType == typeof(Queue<>)
                        || collectionType == typeof(Stack<>))
                    {
                        Type gType = typeof(MrsGenericArrayFactory<>).MakeGenericType(elementType);

                        factory =  (IMrsBinaryFactory)Activator.CreateInstance(gType);

                        // Stored under the array type, not the element type, so a later lookup of
                        // the same array finds it.
                        Factories[type] = factory;
                    }
                }
                else
                {
                    // Types with one generic argument but another definition, such as List<int>,
                    // match no branch and leave factory null.
                    Type collectionType = type.GetGenericTypeDefinition();

                    if (collectionType == typeof(HashSet<>))
                    {
                        Type genericType = type.GetGenericArguments()[0];

                        Type gType = typeof(MrsHashSetFactory<>).MakeGenericType(genericType);

                        factory = (IMrsBinaryFactory)Activator.CreateInstance(gType);

                        Factories[type] = factory;
                    }
                    else if (collectionType == typeof(Queue<>))
                    {
                        Type genericType = type.GetGenericArguments()[0];

                        Type gType = typeof(MrsQueueFactory<>).MakeGenericType(genericType);

                        factory = (IMrsBinaryFactory)Activator.CreateInstance(gType);

                        Factories[type] = factory;
                    }
                    else if (collectionType == typeof(Stack<>))
                    {
                        Type genericType = type.GetGenericArguments()[0];

                        Type gType = typeof(MrsStatckFactory<>).MakeGenericType(genericType);

                        factory = (IMrsBinaryFactory)Activator.CreateInstance(gType);

                        Factories[type] = factory;
                    }
                }
            }

            // When factory is null the cast yields null, so callers must check the result.
            return (IMrsBinaryFactory<T>)factory;
        }

    }
}
