/*
 * Tests MrsFoundationLibrary's serializers, taking every factory from one shared provider.
 * RoundTrip writes a value with the factory for its static type into a buffer that starts out
 * null, reads it back from offset 0, and checks that the reader used exactly the bytes the writer
 * produced. Read decodes hand-built byte arrays, and the last tests use it to check which
 * exception each reader throws. The cases cover primitives, engine structs, collections and maps,
 * values typed as object, a byte read as a short, and a write that grows the buffer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MrsFoundationLibrary.Serialize;
using UnityEngine;
using Xunit;

namespace Delta.Tests.P001
{
    /// <summary>
    /// The short base type and the negative member check that enum values of a non-int width,
    /// including negative ones, survive the round trip.
    /// </summary>
    public enum Colour : short { Red = -300, Blue = 7 }

    public class SerializeTests
    {
        /// <summary>
        /// The single provider every test uses; GetFactory&lt;T&gt; looks up the serializer for T.
        /// </summary>
        private static readonly MrsTypeFactoryProvider Provider = MrsTypeFactoryProvider.ProviderInstance;

        /// <summary>
        /// Because the buffer is passed as null by ref, Serialize has to allocate it. Comparing
        /// written with read also makes every round trip check that the reader stops exactly at the
        /// record's end.
        /// </summary>
        private static T RoundTrip<T>(T value)
        {
            var factory = Provider.GetFactory<T>();
            byte[] buffer = null;
            int written = factory.Serialize(Provider, ref buffer, 0, value);
            T back = factory.Deserialize(Provider, buffer, 0, out int read);
            Assert.Equal(written, read);
            return back;
        }

        /// <summary>
        /// The count of bytes read is discarded, because the callers expect this call to throw on
        /// malformed input.
        /// </summary>
        private static T Read<T>(params byte[] buffer)
        {
            return Provider.GetFactory<T>().Deserialize(Provider, buffer, 0, out int _);
        }

        [Fact]
        public void Primitives_chars_strings_enums_dates_and_null_round_trip()
        {
            Assert.True(RoundTrip(true));
            Assert.Equal((sbyte)-5, RoundTrip((sbyte)-5));
            Assert.Equal((byte)200, RoundTrip((byte)200));
            // A char above the single-byte range must come back with its full 16-bit value.
            Assert.Equal('\u3042', RoundTrip('\u3042'));
            Assert.Equal((short)-300, RoundTrip((short)-300));
            Assert.Equal((ushort)60000, RoundTrip((ushort)60000));
            // These are the extreme values of each integer width, both signed and unsigned.
            Assert.Equal(int.MinValue, RoundTrip(int.MinValue));
            Assert.Equal(uint.MaxValue, RoundTrip(uint.MaxValue));
            Assert.Equal(long.MinValue, RoundTrip(long.MinValue));
            Assert.Equal(ulong.MaxValue, RoundTrip(ulong.MaxValue));
            Assert.Equal(1.5f, RoundTrip(1.5f));
            Assert.Equal(-2.25, RoundTrip(-2.25));
            Assert.Equal("h\u00e9llo", RoundTrip("h\u00e9llo"));
            // The empty string and null are asserted separately, so neither may read back as the
            // other.
            Assert.Equal("", RoundTrip(""));
            Assert.Null(RoundTrip<string>(null));
            Assert.Equal(Colour.Red, RoundTrip(Colour.Red));
            var when = new DateTime(2026, 12, 13, 11, 7, 0, DateTimeKind.Utc);
            Assert.Equal(when, RoundTrip(when));
            var local = new DateTimeOffset(2026, 12, 13, 16, 37, 0, TimeSpan.FromMinutes(330));
            var back = RoundTrip(local);
            // Assert.Equal on DateTimeOffset compares only the instant. The next line therefore
            // checks that the 330-minute offset is kept as well.
            Assert.Equal(local, back);
            Assert.Equal(local.Offset, back.Offset);
            // Assert.Same requires the reader to return the shared Null.Self instance, not a new
            // marker object.
            Assert.Same(Null.Self, RoundTrip(Null.Self));
        }

        [Fact]
        public void Engine_vectors_quaternions_and_their_arrays_round_trip()
        {
            Assert.Equal(new Vector2(1.5f, -2f), RoundTrip(new Vector2(1.5f, -2f)));
            Assert.Equal(new Vector3(1f, 2f, 3f), RoundTrip(new Vector3(1f, 2f, 3f)));
            Assert.Equal(new Vector4(-1f, 0f, 0.25f, 8f), RoundTrip(new Vector4(-1f, 0f, 0.25f, 8f)));
            var turn = new Quaternion(0f, 0.7071068f, 0f, 0.7071068f);
            Assert.Equal(turn, RoundTrip(turn));
            // Arrays of engine structs are checked element by element, including the negative and
            // fractional parts.
            var path = new[] { new Vector3(0f, 1f, 2f), new Vector3(-3f, 4.5f, 6f) };
            Assert.Equal(path, RoundTrip(path));
            Assert.Equal(new[] { turn, turn }, RoundTrip(new[] { turn, turn }));
            Assert.Equal(new[] { new Vector2(1f, 1f) }, RoundTrip(new[] { new Vector2(1f, 1f) }));
            Assert.Equal(new[] { new Vector4(1f, 2f, 3f, 4f) }, RoundTrip(new[] { new Vector4(1f, 2f, 3f, 4f) }));
        }

        [Fact]
        public void Arrays_lists_sets_queues_and_stacks_round_trip()
        {
            // Twenty elements take the long array header (0x70 and a count byte).
            var numbers = Enumerable.Range(-10, 20).ToArray();
            Assert.Equal(numbers, RoundTrip(numbers));
            // A null entry and an empty entry in one array must keep their positions and stay
            // distinct.
            Assert.Equal(new[] { "a", null, "" }, RoundTrip(new[] { "a", null, "" }));
            Assert.Equal(new byte[] { 0, 1, 255 }, RoundTrip(new byte[] { 0, 1, 255 }));
            Assert.Equal(new[] { Colour.Blue, Colour.Red }, RoundTrip(new[] { Colour.Blue, Colour.Red }));
            // An empty array must read back as an empty array, not as null.
            Assert.Empty(RoundTrip(new object[0]));
            Assert.Equal(new List<int> { 3, 0, -7 }, RoundTrip(new List<int> { 3, 0, -7 }));
            Assert.Equal(new HashSet<string> { "x", "y" }, RoundTrip(new HashSet<string> { "x", "y" }));
            // ToArray yields the queue in dequeue order, 9, 8, 7, so this checks that the order is
            // preserved.
            Assert.Equal(new byte[] { 9, 8, 7 }, RoundTrip(new Queue<byte>(new byte[] { 9, 8, 7 })).ToArray());
            var stack = new Stack<int>(new[] { 1, 2, 3 });
            // Stack.ToArray yields pop order, 3, 2, 1, on both sides, so the value on top before
            // the round trip must still be on top after it.
            Assert.Equal(stack.ToArray(), RoundTrip(stack).ToArray());
        }

        [Fact]
        public void Dictionaries_and_hashtables_round_trip()
        {
            var scores = new Dictionary<string, int> { { "a", 1 }, { "b", -2 } };
            Assert.Equal(scores, RoundTrip(scores));
            Assert.Empty(RoundTrip(new Dictionary<int, string>()));
            var table = new Hashtable { { "k", 5 }, { 7, "v" } };
            var back = RoundTrip(table);
            Assert.Equal(2, back.Count);
            // Here Assert.Equal compares objects, so the value must come back as a boxed int; a
            // boxed long 5 would not be equal.
            Assert.Equal(5, back["k"]);
            Assert.Equal("v", back[7]);
        }

        [Fact]
        public void Object_values_and_object_arrays_round_trip_through_the_portal()
        {
            // With T as object the object factory is used, so each value must come back with its
            // runtime type, for example 2.5 as a double and the array as an int[].
            Assert.Equal(42, RoundTrip<object>(42));
            Assert.Equal("text", RoundTrip<object>("text"));
            Assert.Equal(2.5, RoundTrip<object>(2.5));
            Assert.Equal(new Vector3(1f, 2f, 3f), RoundTrip<object>(new Vector3(1f, 2f, 3f)));
            Assert.Equal(new[] { 1, 2, 3 }, RoundTrip<object>(new[] { 1, 2, 3 }));
            Assert.Equal(new Dictionary<string, int> { { "n", 4 } }, RoundTrip<object>(new Dictionary<string, int> { { "n", 4 } }));
            // An untyped null reads back as the Null marker value.
            Assert.Same(Null.Self, RoundTrip<object>(null));
            // An object array with mixed element types keeps each element's type.
            Assert.Equal(new object[] { 1, "two", 3.5 }, RoundTrip(new object[] { 1, "two", 3.5 }));
        }

        [Fact]
        public void A_plain_object_and_a_map_with_mixed_value_types_read_back_through_the_portal()
        {
            // Only the type is checked: a bare object must read back as a plain object.
            Assert.Equal(typeof(object), RoundTrip(new object()).GetType());
            // The result is used only through IDictionary, so the test does not fix the concrete
            // map type that is returned.
            var back = (IDictionary)RoundTrip<object>(new Dictionary<string, object> { { "a", 1 }, { "b", "x" } });
            Assert.Equal(2, back.Count);
            Assert.Equal(1, back["a"]);
            Assert.Equal("x", back["b"]);
        }

        [Fact]
        public void A_byte_record_reads_back_as_a_short()
        {
            byte[] buffer = null;
            // A record written by the byte factory is read by the short factory. The value 200
            // must widen unchanged, and the short reader must consume the whole byte record.
            int written = Provider.GetFactory<byte>().Serialize(Provider, ref buffer, 0, 200);
            Assert.Equal((short)200, Provider.GetFactory<short>().Deserialize(Provider, buffer, 0, out int read));
            Assert.Equal(written, read);
        }

        [Fact]
        public void A_write_past_the_buffer_end_grows_it_and_keeps_the_bytes_before()
        {
            var buffer = new byte[] { 7, 8, 9 };
            // The write starts at offset 3, which is the end of the three-byte buffer. Serialize
            // must replace the buffer through ref with a larger one, and the next line checks that
            // the first three bytes survive.
            int written = Provider.GetFactory<string>().Serialize(Provider, ref buffer, 3, "grown");
            Assert.Equal(new byte[] { 7, 8, 9 }, buffer.Take(3).ToArray());
            Assert.Equal("grown", Provider.GetFactory<string>().Deserialize(Provider, buffer, 3, out int read));
            Assert.Equal(written, read);
        }

        [Fact]
        public void An_unknown_type_code_throws()
        {
            // Unknown leading bytes make the object reader throw InvalidProgramException. The
            // typed readers below throw InvalidOperationException when the leading byte does not
            // fit their type.
            Assert.Throws<InvalidProgramException>(() => Read<object>(0xFF));
            Assert.Throws<InvalidProgramException>(() => Read<object>(0x00));
            Assert.Throws<InvalidOperationException>(() => Read<string>(0x05, 1));
            Assert.Throws<InvalidOperationException>(() => Read<Vector3>(0x16, 0, 0, 0, 0, 0, 0, 0, 0));
            Assert.Throws<InvalidOperationException>(() => Read<Null>(0x47));
        }

        [Fact]
        public void A_count_beyond_the_buffer_end_throws()
        {
            // Each leading count (200, or 50 for the string) is larger than the bytes that follow
            // it. Array and string readers throw InvalidOperationException, list and Hashtable
            // readers throw ArgumentOutOfRangeException, and the object reader throws
            // InvalidProgramException.
            Assert.Throws<InvalidOperationException>(() => Read<int[]>(0x70, 200, 0x47));
            Assert.Throws<InvalidOperationException>(() => Read<byte[]>(0x73, 200, 1));
            Assert.Throws<InvalidOperationException>(() => Read<string>(0x11, 50, (byte)'a'));
            Assert.Throws<ArgumentOutOfRangeException>(() => Read<List<int>>(0x70, 200, 0x47));
            Assert.Throws<ArgumentOutOfRangeException>(() => Read<Hashtable>(0xA0, 200, 0x47));
            Assert.Throws<InvalidProgramException>(() => Read<object>(0x79, 200, 0x47));
        }
    }
}
