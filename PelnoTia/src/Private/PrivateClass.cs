/*
 * Turns a fixed byte table into 43 strings on demand. The static constructor rewrites every byte
 * of PrivateData in place, XORing it with its own index and 0xAA, so the table already holds
 * decoded bytes before any getter can run. Each GetStringN reads its slot in PrivateArray and,
 * while that slot is still null, calls PrivateGetter. PrivateGetter decodes a fixed UTF-8 byte
 * range of the table and stores the result in that slot. Later calls for the same N return the
 * stored string without decoding again.
 */
using System.Runtime.InteropServices;
using System.Text;

#pragma warning disable 1591

namespace Private
{
    /// <summary>
    /// Only static members exist here, so callers use the type without an instance. The getters are
    /// public, but since the class is internal they can be reached only inside this assembly.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] internal class PrivateClass
    {
        /// <summary>
        /// Holds the encoded bytes only until the static constructor finishes, and the decoded
        /// bytes from then on. Writing to this array after that point changes what a getter returns
        /// if its string is not cached yet, while strings already cached keep their old value.
        /// </summary>
        internal static byte[] PrivateData;
        /// <summary>
        /// One cache slot per getter, indexed 0 to 42 to match GetString0 through GetString42. A
        /// null slot means that string has not been built yet.
        /// </summary>
        internal static string[] PrivateArray=new string[43];

        /// <summary>
        /// Runs once, before the first access to any static member, so no getter can see the table
        /// in its encoded form.
        /// </summary>
        static PrivateClass()
        {
            PrivateData = new byte[] { 229, 219, 221, 218, 253, 219, 222, 200, 195, 206, 201, 207, 193, 247, 200, 196, 195, 222, 202, 252, 204, 205, 211, 207, 136, 147, 214, 208, 223, 219, 209, 209, 170, 255, 231, 169, 239, 227, 224, 226, 225, 226, 244, 228, 166, 200, 244, 240, 233, 222, 246, 250, 241, 251, 249, 239, 188, 214, 226, 227, 249, 229, 174, 181, 140, 138, 129, 133, 139, 139, 204, 153, 141, 195, 137, 143, 143, 147, 141, 132, 150, 146, 130, 156, 222, 154, 146, 158, 157, 151, 149, 131, 216, 178, 134, 135, 165, 185, 242, 233, 168, 174, 165, 161, 167, 167, 224, 181, 169, 231, 165, 169, 182, 180, 187, 184, 170, 186, 252, 144, 189, 189, 191, 179, 191, 163, 149, 160, 78, 66, 71, 106, 66, 70, 92, 3, 107, 77, 70, 78, 28, 7, 71, 77, 91, 85, 95, 80, 80, 88, 28, 89, 87, 80, 95, 85, 83, 23, 87, 93, 107, 101, 102, 108, 98, 124, 34, 72, 112, 113, 111, 115, 60, 39, 98, 100, 115, 119, 125, 125, 62, 107, 115, 61, 97, 103, 113, 99, 98, 55, 102, 112, 9, 4, 26, 13, 7, 1, 11, 67, 43, 13, 6, 14, 92, 71, 23, 17, 27, 9, 12, 89, 29, 30, 12, 9, 7, 1, 21, 95, 63, 25, 18, 26, 112, 107, 59, 61, 33, 63, 108, 46, 35, 51, 52, 52, 52, 34, 106, 0, 40, 41, 55, 43, 100, 127, 58, 60, 59, 63, 53, 53, 118, 35, 59, 117, 238, 196, 248, 219, 193, 204, 201, 222, 209, 198, 196, 143, 241, 198, 214, 204, 212, 210, 214, 222, 132, 159, 234, 210, 219, 208, 213, 229, 215, 197, 211, 208, 254, 171, 225, 250, 174, 225, 249, 225, 238, 173, 197, 243, 244, 232, 246, 191, 186, 253, 249, 240, 242, 250, 248, 189, 230, 252, 176, 245, 243, 244, 251, 241, 143, 203, 158, 134, 135, 140, 137, 205, 134, 130, 148, 128, 200, 162, 150, 151, 149, 137, 194, 217, 152, 158, 149, 145, 151, 151, 208, 133, 153, 215, 132, 153, 171, 178, 232, 191, 161, 166, 175, 168, 226, 167, 161, 181, 167, 233, 228, 151, 191, 168, 189, 173, 254, 179, 179, 174, 166, 243, 166, 190, 191, 180, 177, 245, 90, 74, 75, 66, 75, 91, 2, 13, 107, 77, 68, 68, 94, 26, 4, 104, 91, 67, 116, 86, 77, 75, 117, 83, 86, 86, 72, 12, 22, 115, 81, 89, 107, 114, 109, 109, 92, 106, 111, 98, 116, 102, 114, 120, 85, 110, 104, 96, 116, 111, 76, 112, 115, 122, 33, 88, 96, 97, 127, 99, 44, 55, 91, 101, 31, 24, 72, 40, 62, 38, 76, 4, 17, 67, 14, 20, 10, 11, 74, 32, 8, 9, 23, 11, 68, 95, 18, 18, 82, 20, 21, 5, 86, 7, 24, 20, 51, 46, 58, 105, 45, 32, 33, 61, 45, 45, 37, 47, 50, 105, 1, 55, 40, 52, 42, 99, 126, 57, 61, 52, 62, 54, 52, 113, 34, 56, 116, 52, 198, 199, 199, 202, 207, 219, 201, 141, 237, 211, 213, 210, 226, 194, 199, 202, 222, 222, 202, 151, 251, 205, 206, 210, 192, 137, 144, 215, 215, 222, 216, 208, 238, 171, 252, 230, 174, 198, 226, 228, 246, 234, 225, 237, 239, 253, 225, 192, 232, 233, 247, 235, 164, 191, 250, 252, 251, 255, 245, 245, 182, 227, 251, 181, 139, 135, 132, 134, 141, 142, 152, 136, 194, 145, 137, 143, 129, 199, 134, 144, 156, 157, 157, 139, 209, 186, 142, 143, 157, 129, 202, 209, 144, 150, 157, 153, 175, 175, 232, 189, 161, 239, 129, 162, 172, 172, 162, 168, 178, 134, 177, 161, 179, 180, 155, 181, 183, 175, 242, 158, 160, 182, 177, 165, 179, 148, 184, 188, 90, 3, 1, 7, 107, 93, 94, 66, 80, 25, 0, 71, 71, 78, 72, 64, 94, 27, 76, 86, 30, 83, 83, 92, 86, 19, 83, 94, 91, 71, 91, 91, 111, 101, 124, 41, 97, 105, 44, 76, 119, 103, 105, 110, 85, 104, 113, 119, 121, 126, 54, 57, 78, 115, 125, 100, 50, 113, 101, 119, 112, 114, 102, 53, 25, 3, 7, 27, 26, 14, 11, 8, 76, 67, 48, 13, 7, 30, 55, 4, 23, 11, 20, 28, 13, 66, 92, 41, 29, 7, 17, 29, 33, 5, 29, 1, 47, 24, 41, 36, 62, 35, 41, 62, 127, 99, 18, 36, 43, 38, 45, 43, 9, 58, 53, 41, 50, 58, 47, 96, 114, 21, 34, 48, 59, 50, 7, 52, 199, 219, 196, 204, 221, 146, 140, 239, 215, 197, 198, 196, 212, 228, 203, 208, 212, 207, 133, 153, 253, 211, 213, 205, 225, 210, 221, 193, 218, 210, 199, 136, 170, 219, 228, 232, 247, 175, 232, 232, 238, 226, 249, 228, 226, 169, 164, 213, 246, 250, 225, 202, 255, 242, 236, 241, 247, 224, 173, 177, 215, 251, 248, 250, 157, 142, 140, 185, 130, 142, 149, 190, 131, 142, 144, 141, 131, 148, 217, 197, 190, 158, 148, 152, 135, 172, 157, 144, 130, 159, 149, 130, 203, 215, 181, 153, 166, 164, 191, 133, 175, 168, 159, 172, 175, 179, 172, 164, 181, 250, 129, 183, 168, 180, 170, 227, 254, 185, 189, 180, 190, 182, 180, 241, 162, 184, 244, 177, 79, 72, 71, 77, 75, 15, 78, 88, 68, 69, 69, 83, 8, 98, 86, 87, 85, 73, 2, 25, 88, 94, 85, 81, 87, 87, 16, 69, 89, 23, 87, 71, 111, 106, 124, 108, 46, 125, 101, 99, 101, 35, 98, 116, 96, 97, 97, 119, 52, 126, 106, 107, 113, 109, 38, 61, 112, 106, 100, 116, 101, 72, 100, 112, 24, 52, 30, 8, 2, 26, 9, 77, 95, 67, 27, 81, 27, 34, 22, 23, 21, 9, 66, 89, 16, 16, 92, 26, 23, 7, 80, 28, 31, 20, 6, 26, 58, 35, 39, 39, 43, 111, 47, 34, 47, 51, 47, 47, 35, 41, 48, 107, 10, 41, 61, 42, 59, 43, 102, 125, 41, 99, 45, 20, 36, 37, 59, 39, 144, 139, 206, 200, 199, 195, 201, 201, 130, 215, 207, 129, 207, 201, 205, 209, 211, 218, 212, 208, 196, 218, 156, 217, 215, 208, 223, 213, 211, 197, 154, 240, 248, 249, 231, 251, 180, 175, 195, 253, 247, 240, 197, 243, 244, 232, 246, 173, 179, 222, 234, 235, 241, 237, 166, 189, 244, 242, 249, 253, 243, 243, 180, 225, 133, 203, 137, 133, 130, 128, 143, 140, 150, 134, 192, 147, 143, 137, 131, 197, 152, 142, 158, 159, 155, 141, 210, 184, 160, 161, 191, 163, 204, 215, 157, 155, 188, 170, 164, 160, 170, 239, 162, 184, 175, 161, 165, 179, 230, 168, 162, 229, 185, 179, 185, 183, 176, 186, 176 };

            // The mask depends on the position, so each byte is processed with its own index. The
            // loop visits each index once; running it a second time would bring back the encoded
            // bytes, because XOR with the same mask undoes itself.
            for (int i = 0; i < PrivateData.Length; i++)
            {
                // The int expression b ^ i ^ 0xAA is cut to its low 8 bits by the byte cast, so
                // the mask repeats every 256 positions. For example, index 1 uses mask 1 ^ 0xAA =
                // 0xAB, and index 256 uses 0x100 ^ 0xAA = 0x1AA, whose low byte 0xAA equals the
                // mask at index 0.
                PrivateData[i] = (byte)( PrivateData[i] ^  i ^ 0xAA);
            }
        }

        /// <summary>
        /// Decodes length bytes starting at offset as UTF-8, stores the string in slot index and
        /// returns it. Offset and length count bytes, not characters, so a string with multibyte
        /// characters has fewer characters than its length argument.
        /// </summary>
        private static string PrivateGetter(int index, int offset, int length)
        {
            // Throws ArgumentOutOfRangeException if offset or length is negative or offset +
            // length is past the end of the table. Invalid UTF-8 sequences in the range come back
            // as replacement characters rather than an exception.
            string r = Encoding.UTF8.GetString(PrivateData, offset, length);
            // The slot is written without a lock, so two threads that both make the first call may
            // each decode and store an equal string, and the last write wins.
            PrivateArray[index] = r;
            return r;
        }

        /// <summary>
        /// The ?? operator returns the cached slot when it is non-null and otherwise decodes and
        /// caches. GetString never returns null, so every call after the first takes the cached
        /// branch.
        /// </summary>
        public static string GetString0()
        {
            return PrivateArray[0] ?? PrivateGetter(0,0,19);
        }

        public static string GetString1()
        {
            // The slices are laid end to end: this one starts at 19, where GetString0's range 0 +
            // 19 stops, and ends at 19 + 38 = 57, the offset GetString2 uses.
            return PrivateArray[1] ?? PrivateGetter(1,19,38);
        }

        public static string GetString2()
        {
            return PrivateArray[2] ?? PrivateGetter(2,57,36);
        }

        public static string GetString3()
        {
            return PrivateArray[3] ?? PrivateGetter(3,93,43);
        }

        public static string GetString4()
        {
            return PrivateArray[4] ?? PrivateGetter(4,136,31);
        }

        public static string GetString5()
        {
            return PrivateArray[5] ?? PrivateGetter(5,167,33);
        }

        public static string GetString6()
        {
            return PrivateArray[6] ?? PrivateGetter(6,200,20);
        }

        public static string GetString7()
        {
            return PrivateArray[7] ?? PrivateGetter(7,220,19);
        }

        public static string GetString8()
        {
            return PrivateArray[8] ?? PrivateGetter(8,239,29);
        }

        public static string GetString9()
        {
            return PrivateArray[9] ?? PrivateGetter(9,268,30);
        }

        public static string GetString10()
        {
            return PrivateArray[10] ?? PrivateGetter(10,298,35);
        }

        public static string GetString11()
        {
            return PrivateArray[11] ?? PrivateGetter(11,333,33);
        }

        public static string GetString12()
        {
            return PrivateArray[12] ?? PrivateGetter(12,366,32);
        }

        public static string GetString13()
        {
            return PrivateArray[13] ?? PrivateGetter(13,398,14);
        }

        public static string GetString14()
        {
            return PrivateArray[14] ?? PrivateGetter(14,412,27);
        }

        public static string GetString15()
        {
            return PrivateArray[15] ?? PrivateGetter(15,439,24);
        }

        public static string GetString16()
        {
            return PrivateArray[16] ?? PrivateGetter(16,463,31);
        }

        public static string GetString17()
        {
            return PrivateArray[17] ?? PrivateGetter(17,494,38);
        }

        public static string GetString18()
        {
            return PrivateArray[18] ?? PrivateGetter(18,532,27);
        }

        public static string GetString19()
        {
            return PrivateArray[19] ?? PrivateGetter(19,559,38);
        }

        public static string GetString20()
        {
            return PrivateArray[20] ?? PrivateGetter(20,597,47);
        }

        public static string GetString21()
        {
            return PrivateArray[21] ?? PrivateGetter(21,644,47);
        }

        public static string GetString22()
        {
            return PrivateArray[22] ?? PrivateGetter(22,691,35);
        }

        public static string GetString23()
        {
            return PrivateArray[23] ?? PrivateGetter(23,726,19);
        }

        public static string GetString24()
        {
            return PrivateArray[24] ?? PrivateGetter(24,745,15);
        }

        public static string GetString25()
        {
            return PrivateArray[25] ?? PrivateGetter(25,760,14);
        }

        public static string GetString26()
        {
            return PrivateArray[26] ?? PrivateGetter(26,774,13);
        }

        public static string GetString27()
        {
            return PrivateArray[27] ?? PrivateGetter(27,787,13);
        }

        public static string GetString28()
        {
            return PrivateArray[28] ?? PrivateGetter(28,800,27);
        }

        public static string GetString29()
        {
            return PrivateArray[29] ?? PrivateGetter(29,827,20);
        }

        public static string GetString30()
        {
            return PrivateArray[30] ?? PrivateGetter(30,847,14);
        }

        public static string GetString31()
        {
            return PrivateArray[31] ?? PrivateGetter(31,861,17);
        }

        public static string GetString32()
        {
            return PrivateArray[32] ?? PrivateGetter(32,878,31);
        }

        public static string GetString33()
        {
            return PrivateArray[33] ?? PrivateGetter(33,909,36);
        }

        public static string GetString34()
        {
            return PrivateArray[34] ?? PrivateGetter(34,945,28);
        }

        public static string GetString35()
        {
            return PrivateArray[35] ?? PrivateGetter(35,973,35);
        }

        public static string GetString36()
        {
            return PrivateArray[36] ?? PrivateGetter(36,1008,11);
        }

        public static string GetString37()
        {
            return PrivateArray[37] ?? PrivateGetter(37,1019,36);
        }

        public static string GetString38()
        {
            return PrivateArray[38] ?? PrivateGetter(38,1055,17);
        }

        public static string GetString39()
        {
            // A one-byte slice always decodes to a single character, either that ASCII byte or a
            // replacement character.
            return PrivateArray[39] ?? PrivateGetter(39,1072,1);
        }

        public static string GetString40()
        {
            return PrivateArray[40] ?? PrivateGetter(40,1073,38);
        }

        public static string GetString41()
        {
            return PrivateArray[41] ?? PrivateGetter(41,1111,7);
        }

        public static string GetString42()
        {
            // The last range covers bytes 1118 to 1142, so together the slices use the first 1118
            // + 25 = 1143 bytes of the table.
            return PrivateArray[42] ?? PrivateGetter(42,1118,25);
        }
    }
}
