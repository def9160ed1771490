/*
 * Binary factories for collections: hash sets, queues and stacks through a shared base class,
 * non-generic and generic dictionaries through a map header, and lists, plus a per-thread scratch
 * buffer. Each Serialize writes at offset into a buffer passed by ref and returns the number of
 * bytes written. Each Deserialize reads from offset and reports the bytes consumed through size,
 * and callers advance their offset by these counts. Element factories come from a type provider.
 * The dictionary portal builds generic dictionary factories on demand and caches them under a
 * lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MrsFoundationLibrary.Serialize;
using IxbeRen;
using Object = System.Object;

// ReSharper disable once CheckNamespace
namespace MrsFoundationLibrary.Serialize
{
	/// <summary>
	/// Writes a collection as an element count followed by its elements. Rebuilds it by creating an
	/// empty instance and adding each decoded element through AddValue, so subclasses supply only
	/// the count and the add operation.
	/// </summary>
	internal abstract class MrsGenericCollectionFactory<TCollection, TArgType> : IMrsBinaryFactory<TCollection>
		where TCollection : IEnumerable<TArgType>
	{
		/// <summary>
		/// TCollection needs a public parameterless constructor; Activator throws otherwise.
		/// </summary>
		public static readonly Func<TCollection> CreateInstance = () => (TCollection)Activator.CreateInstance(typeof(TCollection));

		private static readonly Type CollectionType = typeof(TCollection);
		private static readonly Type ArgType = typeof(TArgType);

		/// <summary>
		/// Both factories are resolved once per closed generic type from the default provider and
		/// are used by Serialize, while Deserialize asks the provider it is given.
		/// </summary>
		private static readonly IMrsBinaryFactory<TArgType> Factory = MrsTypeFactoryProvider.ProviderInstance.GetFactory<TArgType>();
		private static readonly IMrsBinaryFactory<TArgType[]> ArrayFactory = MrsTypeFactoryProvider.ProviderInstance.GetFactory<TArgType[]>();

		/// <summary>
		/// Must equal the number of items enumeration yields, because this count is written as the
		/// header and Deserialize reads exactly that many elements.
		/// </summary>
		protected abstract int GetArrayLength(TCollection value);
		protected abstract void AddValue(TCollection collection, TArgType arg);

		public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, TCollection value)
		{
			// A null collection is written as the null marker, which Deserialize reads back as
			// default, consuming one byte.
			if (value == null)
			{
				return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, Null.Self);
			}

			int position = offset;

			// When the runtime value is an array, the whole encoding is handed to the array
			// factory.
			TArgType[] array = value as TArgType[];
			if (array != null)
			{
				offset += ArrayFactory.Serialize(provider, ref buffer, offset, array);
			}
			else
			{
				int length = GetArrayLength(value);

				// Byte and sbyte elements go to the dedicated byte-array factories together with
				// the count, rather than through the per-element factory.
				if (ArgType == typeof(byte))
				{
					IEnumerable<byte> byteValue = (IEnumerable<byte>)value;
					// Stack enumerates from top to bottom, so its items are written reversed.
					// Example: pushing 1, 2, 3 enumerates 3, 2, 1, writes 1, 2, 3, and Deserialize
					// pushes 1, 2, 3 again, leaving 3 on top as before.
					if (typeof(TCollection) != typeof(Stack<TArgType>))
					{
						offset += MrsByteArrayFactory.Factory.Serialize(provider, ref buffer, offset, byteValue, length);
					}
					else
					{
						offset += MrsByteArrayFactory.Factory.Serialize(provider, ref buffer, offset, byteValue.Reverse(), length);
					}
				}
				else if (ArgType == typeof(sbyte))
				{
					IEnumerable<sbyte> sbyteValue = (IEnumerable<sbyte>)value;
					if (typeof(TCollection) != typeof(Stack<TArgType>))
					{
						offset += MrsSByteArrayFactory.Factory.Serialize(provider, ref buffer, offset, sbyteValue, length);
					}
					else
					{
						offset += MrsSByteArrayFactory.Factory.Serialize(provider, ref buffer, offset, sbyteValue.Reverse(), length);
					}
				}
				else
				{
					offset += MrsArrayFactoryHelper.SetArrayHeaderInfo(ref buffer, offset, (uint)length);
					if (typeof(TCollection) != typeof(Stack<TArgType>))
					{
						using (var tor = value.GetEnumerator())
						{
							while (tor.MoveNext())
							{
								offset += Factory.Serialize(provider, ref buffer, offset, tor.Current);
							}
						}
					}
					else
					{
						foreach (var item in value.Reverse())
						{
							offset += Factory.Serialize(provider, ref buffer, offset, item);
						}
					}
				}
			}

			// Bytes written, counted from the starting offset.
			return offset - position;
		}

		public TCollection Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
		{
			// A one-byte null marker decodes to default.
			if (Null.IsNullType(buffer, offset))
			{
				size = 1;
				return default(TCollection);
			}

			int position = offset;

			// Each element is decoded with the caller's provider, not the static Factory used when
			// writing.
			var factory = provider.GetFactory<TArgType>();
			var value = CreateInstance();

			// Reads what MrsByteArrayFactory wrote. When TArgType is byte, the cast through object
			// yields that same array, and its elements are added in order.
			if (ArgType == typeof(byte))
			{
				byte[] byte_array = MrsByteArrayFactory.Factory.Deserialize(provider, buffer, offset, out size);
				offset += size;

				TArgType[] b_array = (object)byte_array as TArgType[];
				if (b_array != null)
				{
					for (int i = 0; i < b_array.Length; ++i)
					{
						AddValue(value, b_array[i]);
					}
				}
			}
			else if (ArgType == typeof(sbyte))
			{
				sbyte[] sbyte_array = MrsSByteArrayFactory.Factory.Deserialize(provider, buffer, offset, out size);
				offset += size;

				TArgType[] s_array = (object)sbyte_array as TArgType[];
				if (s_array != null)
				{
					for (int i = 0; i < s_array.Length; ++i)
					{
						AddValue(value, s_array[i]);
					}
				}
			}
			else
			{
				// Other element types read the count header, then that many elements, advancing
				// offset by each reported size.
				uint first_length = MrsArrayFactoryHelper.GetArrayHeaderInfo(buffer, offset, out size);
				offset += size;

				for (int i = 0; i < first_length; ++i)
				{
					TArgType v = factory.Deserialize(provider, buffer, offset, out size);
					offset += size;
					AddValue(value, v);
				}
			}

			// The reported size includes the header, so callers can step past the whole
			// collection.
			size = offset - position;

			return value;
		}
	}

	/// <summary>
	/// Add keeps one copy of each equal element, so a set decodes to at most as many elements as
	/// the header count.
	/// </summary>
	internal sealed class MrsHashSetFactory<T> : MrsGenericCollectionFactory<HashSet<T>, T>
	{
		public static readonly MrsHashSetFactory<T> Factory = new MrsHashSetFactory<T>();

		protected override int GetArrayLength(HashSet<T> value)
		{
			return value.Count;
		}

		protected override void AddValue(HashSet<T> collection, T arg)
		{
			collection.Add(arg);
		}
	}

	/// <summary>
	/// Enqueue in wire order keeps the original front-to-back order, because a queue enumerates
	/// from the front.
	/// </summary>
	internal sealed class MrsQueueFactory<T> : MrsGenericCollectionFactory<Queue<T>, T>
	{
		public static readonly MrsQueueFactory<T> Factory = new MrsQueueFactory<T>();

		protected override int GetArrayLength(Queue<T> value)
		{
			return value.Count;
		}

		protected override void AddValue(Queue<T> collection, T arg)
		{
			collection.Enqueue(arg);
		}
	}

	/// <summary>
	/// Push in wire order restores the original top, because Serialize wrote the stack bottom
	/// first.
	/// </summary>
	internal sealed class MrsStatckFactory<T> : MrsGenericCollectionFactory<Stack<T>, T>
	{
		public static readonly MrsStatckFactory<T> Factory = new MrsStatckFactory<T>();

		protected override int GetArrayLength(Stack<T> value)
		{
			return value.Count;
		}

		protected override void AddValue(Stack<T> collection, T arg)
		{
			collection.Push(arg);
		}
	}

	//
	// Summary:
	//     Mrs map helper.
	internal sealed class MrsMapHelper
	{
		/// <summary>
		/// Writes a map header in the shortest of four forms and returns its length. Counts 1 to 15
		/// take one byte, 144 OR count. Larger counts take marker 160, 161 or 162 followed by 1, 2
		/// or 4 count bytes, least significant first. Example: 300 writes 161, 44, 1 and returns 3.
		/// The buffer is not grown here, so callers first reserve 5 bytes.
		/// </summary>
		public static int SetMapHeaderInfo(ref byte[] buffer, int offset, uint write_count)
		{
			// Zero is rejected; callers write an empty map as the single byte 144 instead.
			if (write_count == 0)
			{
				throw new ArgumentException("Error: array header is zero.");
			}
			else if (write_count <= 15)
			{
				buffer[offset] = (byte)(144u | write_count);
				return sizeof(byte);
			}
			else if (write_count <= byte.MaxValue)
			{
				buffer[offset] = 160;
				buffer[offset + 1] = (byte)(write_count >> 0);
				return sizeof(byte) + sizeof(byte);
			}
			else if (write_count <= ushort.MaxValue)
			{
				buffer[offset] = 161;
				buffer[offset + 1] = (byte)(write_count >> 0);
				buffer[offset + 2] = (byte)(write_count >> 8);
				return sizeof(byte) + sizeof(byte) + sizeof(byte);
			}
			else
			{
				buffer[offset] = 162;
				buffer[offset + 1] = (byte)(write_count >> 0);
				buffer[offset + 2] = (byte)(write_count >> 8);
				buffer[offset + 3] = (byte)(write_count >> 16);
				buffer[offset + 4] = (byte)(write_count >> 24);
				return sizeof(byte) + sizeof(byte) * 4;
			}
		}

		/// <summary>
		/// Returns the count and reports the header length through size. Example: bytes 161, 44, 1
		/// give (1 &lt;&lt; 8) | 44 = 300 with size 3.
		/// </summary>
		public static uint GetMapHeaderInfo(byte[] buffer, int offset, out int size)
		{
			byte type = buffer[offset];

			switch (type)
			{
				case 160:
					{
						size = 2;
						return (uint)buffer[offset + 1];
					}
				case 161:
					{
						size = 2 + 1;
						return (uint)(((uint)buffer[offset + 2]) << 8 | ((uint)buffer[offset + 1]));
					}
				case 162:
					{
						size = 4 + 1;
						return (uint)(((uint)buffer[offset + 4]) << 24 | ((uint)buffer[offset + 3]) << 16 | ((uint)buffer[offset + 2]) << 8 | ((uint)buffer[offset + 1]));
					}
				default:
					{
						// Bytes 145 through 159 carry the count in their low four bits. Byte 144
						// and any unlisted byte read as zero with size one, which is how the
						// empty-map byte decodes.
						if (type > 144 && type <= 159)
						{
							size = 1;
							return (uint)((uint)type & ~144u);
						}
						else
						{
							size = 1;
							return 0;
						}
					}
			}
		}
	}

	/// <summary>
	/// Type provider for dictionary types, backed by a table from type to factory. The table is
	/// seeded with Hashtable and Hashtable[] and grows as GetFactory meets new generic dictionary
	/// types.
	/// </summary>
	internal sealed class MrsIDictionaryPortalFactory : IMrsTypeProvider 
	{
		public static readonly MrsIDictionaryPortalFactory Factory;
		private static readonly Dictionary<Type, IMrsBinaryFactory> Factories;

		/// <summary>
		/// The static constructor fills the table before any lookup, and AddFactory sets by type,
		/// so repeated entries replace rather than duplicate.
		/// </summary>
		static MrsIDictionaryPortalFactory()
		{
			Factory = new MrsIDictionaryPortalFactory();

			var dict = new Dictionary<Type, IMrsBinaryFactory>();
			dict.Add(typeof(Hashtable), MrsIDictionaryFactory<Hashtable>.Factory);

			dict.Add(typeof(Hashtable[]), MrsGenericArrayFactory<Hashtable>.Factory);
			Factories = dict;

			AddFactory<Hashtable>(MrsIDictionaryFactory<Hashtable>.Factory);

			AddFactory<Hashtable[]>(MrsGenericArrayFactory<Hashtable>.Factory);
		}

		private static void AddFactory<T>(IMrsBinaryFactory factory)
		{
			Factories[typeof(T)] = factory;
		}

		private static void AddFactory(Type type, IMrsBinaryFactory factory)
		{
			Factories[type] = factory;
		}

		/// <summary>
		/// Lookup only; an unregistered type returns null and nothing is created.
		/// </summary>
		public IMrsBinaryFactory GetTypeFactory(Type type)
		{
			IMrsBinaryFactory factory;
			// The lock covers only the following if statement.
			lock (Factories)
			if (!Factories.TryGetValue(type, out factory))
			{
				return null;
			}
			return factory;
		}

		/// <summary>
		/// When a type is missing from the table, it takes the first branch if it has two generic
		/// arguments, implements a constructed IDictionary&lt;,&gt; and has a parameterless
		/// constructor. That branch creates and caches a MrsGenericDictionaryFactory for it. An
		/// array of such a type gets a cached MrsGenericArrayFactory. Any other unregistered type
		/// returns null.
		/// </summary>
		public IMrsBinaryFactory<T> GetFactory<T>()
		{
			IMrsBinaryFactory factory = null;
			var type = typeof(T);

			// Lookup, creation and insertion all happen under one lock, so concurrent callers
			// store and reuse a single factory per type.
			lock (Factories)
			if (!Factories.TryGetValue(type, out factory))
			{
				if (type.GetGenericArguments().Length == 2 &&
				    type.GetInterfaces().Any(i =>
				    {
					    return TypeExtensions.IsConstructedGenericType(i)
					      && i.GetGenericTypeDefinition() == typeof(IDictionary<,>);
				    }) &&
					(type.GetConstructors().Any(f => f.GetParameters().Length == 0)))
				{
					if (Factories.TryGetValue(type, out factory) == false)
					{
						var genericArguments = type.GetGenericArguments();
						// Key and value types are the type's own first and second generic
						// arguments. For example, Dictionary<string, int> gives TKey string and
						// TValue int.
						var key = genericArguments[0];
						var value = genericArguments[1];

						// The created factory's T is the concrete dictionary type, so its
						// CreateInstance builds that exact type.
						var genericFactoryType = typeof(MrsGenericDictionaryFactory<,,>).MakeGenericType(new Type[] { type, key, value });
						factory = (IMrsBinaryFactory)Activator.CreateInstance(genericFactoryType);
						Factories[type] = factory;
					}

					return (IMrsBinaryFactory<T>)factory;
				}
				else if (type.IsArray)
				{
					// The array case applies the same dictionary test to the element type.
					var array_type = (type.GetElementType());
					if (array_type.GetGenericArguments().Length == 2 && (array_type.GetInterfaces().Any(i =>
					{
						return TypeExtensions.IsConstructedGenericType(i) && i.GetGenericTypeDefinition() == typeof(IDictionary<,>);
					})) && array_type.GetConstructors().Any(f => f.GetParameters().Length == 0))
					{
						if (Factories.TryGetValue(type, out factory) == false)
						{
							var genericFactoryType = typeof(MrsGenericArrayFactory<>)
								.MakeGenericType(new Type[]
								  {array_type});
							factory = (IMrsBinaryFactory)Activator.CreateInstance(genericFactoryType);
							Factories[type] = factory;
						}

						return (IMrsBinaryFactory<T>)factory;
					}
				}
			}

			return (IMrsBinaryFactory<T>)factory;
		}
	}

	/// <summary>
	/// Factory for non-generic IDictionary types. Keys and values go through the object factory, so
	/// each entry is encoded by its own runtime type.
	/// </summary>
	internal sealed class MrsIDictionaryFactory<T> : IMrsBinaryFactory<T> where T : IDictionary
	{
		public static readonly MrsIDictionaryFactory<T> Factory = new MrsIDictionaryFactory<T>();

		public static readonly Func<T> CreateInstance = () => (T)Activator.CreateInstance(typeof(T));

		public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, T value)
		{
			if (value == null)
			{
				return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, Null.Self);
			}

			// An empty map is the header 144 alone, which Deserialize reads as no entries.
			if (value.Count == 0)
			{
				return MrsFactoryHelper.SetTypeHeaderInfo(ref buffer, offset, 144);
			}

			int position = offset;
			// Reserves room for the largest map header of five bytes, because SetMapHeaderInfo
			// writes without growing the buffer.
			MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 5);
			offset += MrsMapHelper.SetMapHeaderInfo(ref buffer, offset, (uint)value.Count);

			// Each entry is written as its key, then its value, in the dictionary's enumeration
			// order.
			foreach (DictionaryEntry pair in value)
			{
				offset += MrsObjectPortalFactory.InternalObjectFactory.Factory.Serialize(provider, ref buffer, offset, pair.Key);
				offset += MrsObjectPortalFactory.InternalObjectFactory.Factory.Serialize(provider, ref buffer, offset, pair.Value);
			}

			return offset - position;
		}

		public T Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
		{
			int position = offset;
			// A zero count, including the single 144 byte of an empty map, returns a new empty
			// instance with the size of one byte set by the header read.
			int length = (int)MrsMapHelper.GetMapHeaderInfo(buffer, offset, out size);
			if (length == 0)
			{
				return CreateInstance();
			}
			offset += size;

			// Counts larger than the bytes remaining are rejected before the entry array is
			// allocated, which bounds its size by the buffer.
			if (length < 0 || length > buffer.Length - offset)
			{
				throw new ArgumentOutOfRangeException("buffer", "Error: map header exceeds buffer length.");
			}

			// All entries are decoded before the dictionary is created and then added in wire
			// order. Adding a repeated key to a dictionary such as Hashtable throws.
			DictionaryEntry[] pairs = new DictionaryEntry[length];
			for (int i = 0; i < pairs.Length; ++i)
			{
				pairs[i].Key = MrsObjectPortalFactory.InternalObjectFactory.Factory.Deserialize(provider, buffer, offset, out size);
				offset += size;

				pairs[i].Value = MrsObjectPortalFactory.InternalObjectFactory.Factory.Deserialize(provider, buffer, offset, out size);
				offset += size;
			}

			IDictionary temp = (IDictionary)CreateInstance();
			for (int i = 0; i < pairs.Length; ++i)
			{
				temp.Add(pairs[i].Key, pairs[i].Value);
			}

			size = offset - position;
			return (T)temp;
		}
	}

	/// <summary>
	/// Factory for generic dictionary types, created on demand by the portal. Keys and values use
	/// the provider's factories for TKey and TValue rather than per-entry type information.
	/// </summary>
	internal sealed class MrsGenericDictionaryFactory<T, TKey, TValue> : IMrsBinaryFactory<T> where T : IDictionary<TKey, TValue>
	{
		public static readonly MrsGenericDictionaryFactory<T, TKey, TValue> Factory = new MrsGenericDictionaryFactory<T, TKey, TValue>();

		public static readonly Func<T> CreateInstance = () => (T)Activator.CreateInstance(typeof(T));

		public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, T value)
		{
			if (value == null)
			{
				return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, Null.Self);
			}

			if (value.Count == 0)
			{
				return MrsFactoryHelper.SetTypeHeaderInfo(ref buffer, offset, 144);
			}

			var position = offset;
			// Both element factories are fetched once per call, not once per entry.
			var keyFactory = provider.GetFactory<TKey>();
			var valueFactory = provider.GetFactory<TValue>();

			MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 5);
			offset += MrsMapHelper.SetMapHeaderInfo(ref buffer, offset, (uint)value.Count);

			foreach (var pair in value)
			{
				offset += keyFactory.Serialize(provider, ref buffer, offset, pair.Key);
				offset += valueFactory.Serialize(provider, ref buffer, offset, pair.Value);
			}

			return offset - position;
		}

		public T Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
		{
			var position = offset;

			// The instance is created before the count is checked, so a zero count returns an
			// empty dictionary with size one.
			var length = (int)MrsMapHelper.GetMapHeaderInfo(buffer, offset, out size);
			var temp = CreateInstance();
			if (length == 0)
			{
				return temp;
			}
			offset += size;

			var keyFactory = provider.GetFactory<TKey>();
			var valueFactory = provider.GetFactory<TValue>();

			for (int i = 0; i < length; ++i)
			{
				var key = keyFactory.Deserialize(provider, buffer, offset, out size);
				offset += size;

				var value = valueFactory.Deserialize(provider, buffer, offset, out size);
				offset += size;

				// Entries are added as they are decoded; on types whose Add rejects duplicates, a
				// repeated key throws.
				temp.Add(key, value);
			}

			size = offset - position;
			return temp;
		}
	}

	//
	// Summary:
	//     Mrs intermediate buffer.
	internal static class MrsInternalBuffer
	{
		/// <summary>
		/// One byte under 64 KiB, that is 65535, and the unit in which Resize grows buffers.
		/// </summary>
		public const int DefaultBufferSize = 64 * 1024 - 1;

		/// <summary>
		/// Each thread holds its own reference, created lazily by GetBuffer.
		/// </summary>
		[ThreadStatic]
		private static byte[] s_internalBuffer;

		public static void Initialize()
		{
		}

		public static byte[] GetBuffer()
		{
			if (s_internalBuffer == null)
			{
				s_internalBuffer = new byte[DefaultBufferSize];
			}

			return s_internalBuffer;
		}

		/// <summary>
		/// Replaces this thread's buffer, for example with a larger array from Resize. Passing null
		/// makes the next GetBuffer allocate the default size again.
		/// </summary>
		public static void SetBuffer(byte[] buf)
		{
			s_internalBuffer = buf;
		}

		/// <summary>
		/// Returns a new zeroed array whose length is the smallest multiple of DefaultBufferSize
		/// above ref_size, without copying or storing it. Example: 70000 / 65535 = 1, plus 1 gives
		/// 2, so 131070 bytes.
		/// </summary>
		public static byte[] Resize(int ref_size)
		{
			int upper_size = (ref_size / DefaultBufferSize) + 1;
			return new byte[DefaultBufferSize * upper_size];
		}
	}

	/// <summary>
	/// Exposes a single shared list factory that writes a count header followed by each element in
	/// index order.
	/// </summary>
	internal class MrsListFactory<T>
	{
		public static readonly IMrsBinaryFactory<List<T>> Factory = new InternalListFactory();

		internal class InternalListFactory : IMrsBinaryFactory<List<T>>
		{
			private static readonly IMrsTypeProvider DefaultProvider = MrsTypeFactoryProvider.ProviderInstance;

			public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, List<T> value)
			{
				if (value == null)
				{
					return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, Null.Self);
				}

				int position = offset;

				// A null provider falls back to the default provider instance, in both directions.
				if (provider == null)
					provider = DefaultProvider;

				var factory = provider.GetFactory<T>();

				offset += MrsArrayFactoryHelper.SetArrayHeaderInfo(ref buffer, offset, (uint)value.Count);

				for (int i = 0; i < value.Count; ++i)
				{
					offset += factory.Serialize(provider, ref buffer, offset, value[i]);
				}

				return offset - position;
			}

			public List<T> Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
			{
				if (Null.IsNullType(buffer, offset))
				{
					size = 1;
					return null;
				}

				if (provider == null)
					provider = DefaultProvider;

				var factory = provider.GetFactory<T>();
				int position = offset;

				int tmp_size = 0;

				uint first_length = MrsArrayFactoryHelper.GetArrayHeaderInfo(buffer, offset, out tmp_size);
				// A zero count decodes as null rather than an empty list, consuming one byte.
				if (first_length == 0)
				{
					size = 1;
					return null;
				}

				// Counts larger than the bytes left after the header are rejected before the list
				// capacity is allocated.
				if (first_length > (uint)(buffer.Length - offset - tmp_size))
				{
					throw new ArgumentOutOfRangeException("buffer", "Error: array header exceeds buffer length.");
				}

				// Capacity is preset to the header count, so adding the elements does not
				// reallocate.
				var list = new List<T>((int)first_length);

				offset += tmp_size;
				for (uint i = 0; i < first_length; ++i)
				{
					list.Add(factory.Deserialize(provider, buffer, offset, out tmp_size));
					offset += tmp_size;
				}

				size = offset - position;
				return list;
			}
		}
	}
}
