/*
 * Base for decoders that choose a routine from a 256-entry table indexed by the leading type-code
 * byte. Every slot starts as a fallback that returns default(T) with size 1.
 */
namespace MrsFoundationLibrary.Serialize
{
    internal class MrsFactoryBase<T>
    {
        protected delegate T DecodeTypeCode(IMrsTypeProvider provider, byte[] buffer, int offset, out int size);

        private const int MaxArray = 256;

        protected static readonly MrsFactoryBase<T>.DecodeTypeCode[] Lookup = new DecodeTypeCode[MaxArray];

        public MrsFactoryBase()
        {
            int max = MaxArray;

            // Lookup is static for each T, so every new instance resets all slots; subclass
            // constructors run afterwards and put their codes back.
            for (int i = 0; i < max; i++) { Lookup[i] = new DecodeTypeCode(InvalidDecodeTypeCode); }
        }

        private static T InvalidDecodeTypeCode(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            size = 1;

            return default(T);
        }
    }
}
