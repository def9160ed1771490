/*
 * Encodes a DateTimeOffset as a type header with code 21, then its clock ticks written as a
 * DateTime, then the offset in whole minutes as an Int16. Deserialize reads the same three parts
 * in the same order, moving offset forward by each part's reported size. It returns the total span
 * as size.
 */
using System;

namespace MrsFoundationLibrary.Serialize
{
    internal class MrsDateTimeOffsetFactory : IMrsBinaryFactory<DateTimeOffset>
    {
        public static readonly MrsDateTimeOffsetFactory Factory = new MrsDateTimeOffsetFactory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, DateTimeOffset value)
        {
            int head = offset;

            offset += MrsFactoryHelper.SetTypeHeaderInfo(ref buffer, offset, 21);

            // The clock ticks of value are kept unchanged; marking them Utc stops ToBinary from
            // applying any local-zone conversion, so the same ticks come back.
            offset += MrsDateTimeFactory.Factory.Serialize(provider, ref buffer, offset, new DateTime(value.Ticks, DateTimeKind.Utc));

            // An offset of +09:00 is stored as 540; the cast to short drops any fraction of a
            // minute.
            offset += MrsInt16Factory.Factory.Serialize(provider, ref buffer, offset, (short)value.Offset.TotalMinutes);

            return offset - head;
        }

        public DateTimeOffset Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            int head = offset;

            uint code = MrsFactoryHelper.GetTypeHeaderInfo(buffer, offset, out size);

            if (code != 21)
            {
                throw new InvalidOperationException(string.Format("Error: miss match type code({0})", buffer[offset]));
            }

            offset += size;

            DateTime utc = MrsDateTimeFactory.Factory.Deserialize(provider, buffer, offset, out size);

            offset += size;

            short localOffsetTime = MrsInt16Factory.Factory.Deserialize(provider, buffer, offset, out size);

            offset += size;

            size = offset - head;

            // The ticks are treated as clock time at the stored offset, which mirrors how
            // Serialize wrote value.Ticks.
            return new DateTimeOffset(utc.Ticks, TimeSpan.FromMinutes(localOffsetTime));
        }
    }
}
