using System.Runtime.InteropServices;
using System.Text;

namespace App.Text
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class StringTable
    {
		/// <summary>
		/// This holds the masked bytes only until the static constructor finishes. After that it
		/// holds the plain UTF-8 bytes that DecodeString slices. The field is internal and
		/// writable, so a change made here after construction affects entries whose slots are still
		/// empty. Entries that are already cached keep their old text.
		/// </summary>
		internal static byte[] EncodedData;

        /// <summary>
        /// The slot index must match the index passed to DecodeString by the accessor of the same
        /// number. Two accessors sharing a slot would return whichever text was cached first.
        /// </summary>
        internal static string[] CachedStrings;

        /// <summary>
        /// This decodes one entry and stores it in its slot, so later calls skip decoding. Lengths
        /// are in bytes, not characters, so a multi-byte UTF-8 character gives a string shorter
        /// than length. If offset + length goes past the array end, Encoding.GetString throws
        /// ArgumentOutOfRangeException and nothing is cached. Byte sequences that are not valid
        /// UTF-8 come back as U+FFFD replacement characters rather than an error.
        /// </summary>
        private static string DecodeString(int index, int offset, int length)
        {
            string value = Encoding.UTF8.GetString(EncodedData, offset, length);
            // Nothing locks the slot. Two threads reading an empty slot at the same time both
            // decode and both store. Each gets equal text, but the instances can differ, and the
            // last write stays in the slot.
            CachedStrings[index] = value;
            return value;
        }

        /// <summary>
        /// The runtime runs this once, before the first access to any static member. The array must
        /// be assigned and unmasked here, before any accessor can read a slot. If this constructor
        /// throws, every later use of the class throws TypeInitializationException.
        /// </summary>
        static StringTable()
        {
            // There must be one slot per accessor, GetString0 through GetString87, so the size is
            // 88. A null slot means "not decoded yet". Every decoded value is a non-null string,
            // so a filled slot is never decoded again.
            CachedStrings = new string[88];
            EncodedData = new byte[] { 218, 210, 220, 193, 193, 193, 233, 213, 199, 192, 213, 213, 199, 197, 200, 192, 205, 212, 202, 210, 219, 205, 239, 222, 192, 218, 192, 197, 210, 210, 192, 208, 233, 255, 225, 230, 224, 194, 227, 233, 231, 239, 196, 232, 244, 226, 231, 241, 245, 233, 225, 235, 251, 252, 243, 250, 252, 250, 228, 248, 249, 249, 217, 250, 142, 142, 132, 173, 135, 157, 137, 142, 150, 140, 146, 152, 146, 142, 137, 128, 149, 142, 140, 212, 188, 210, 181, 208, 170, 134, 132, 151, 206, 218, 217, 145, 175, 191, 229, 164, 161, 171, 169, 161, 239, 238, 178, 164, 165, 234, 169, 170, 190, 190, 180, 137, 167, 171, 180, 178, 188, 254, 156, 176, 163, 177, 174, 176, 67, 95, 103, 106, 124, 2, 123, 66, 80, 72, 69, 83, 98, 70, 87, 5, 86, 84, 83, 88, 82, 90, 28, 114, 113, 97, 29, 116, 68, 92, 81, 91, 100, 126, 102, 110, 125, 98, 99, 105, 103, 111, 108, 33, 113, 114, 118, 97, 127, 59, 118, 112, 125, 119, 104, 61, 117, 118, 118, 100, 120, 115, 113, 123, 68, 47, 9, 26, 78, 3, 3, 6, 3, 15, 5, 65, 41, 36, 54, 72, 54, 30, 11, 28, 19, 16, 24, 24, 30, 31, 80, 6, 3, 5, 16, 16, 106, 37, 33, 42, 38, 59, 108, 42, 39, 37, 53, 47, 34, 34, 42, 107, 122, 44, 45, 43, 58, 58, 124, 51, 59, 48, 56, 37, 118, 48, 49, 51, 223, 197, 204, 204, 192, 129, 233, 196, 204, 131, 240, 199, 199, 195, 132, 204, 201, 207, 152, 220, 204, 217, 211, 207, 214, 214, 194, 221, 223, 212, 220, 155, 197, 232, 250, 219, 235, 254, 249, 232, 241, 247, 160, 250, 166, 209, 225, 247, 233, 242, 247, 247, 190, 162, 188, 177, 178, 210, 243, 229, 255, 248, 250, 181, 215, 203, 196, 201, 190, 139, 138, 189, 131, 151, 136, 193, 219, 199, 171, 134, 136, 169, 157, 138, 142, 144, 146, 142, 151, 188, 155, 209, 203, 215, 216, 213, 156, 174, 186, 186, 167, 160, 162, 237, 255, 227, 236, 225, 150, 166, 163, 160, 169, 251, 229, 249, 242, 255, 153, 175, 160, 188, 162, 146, 185, 179, 177, 245, 23, 11, 4, 9, 99, 74, 95, 94, 67, 68, 69, 1, 27, 7, 107, 70, 72, 107, 89, 94, 91, 111, 93, 90, 87, 125, 69, 92, 84, 82, 70, 21, 55, 43, 36, 41, 90, 106, 116, 121, 34, 62, 32, 45, 38, 66, 104, 96, 119, 126, 118, 109, 109, 63, 33, 61, 93, 112, 98, 84, 122, 114, 121, 112, 4, 31, 60, 12, 22, 27, 76, 80, 66, 79, 64, 34, 9, 9, 2, 12, 30, 30, 22, 26, 27, 95, 65, 93, 94, 83, 60, 20, 16, 3, 84, 72, 106, 103, 104, 29, 33, 63, 108, 112, 98, 111, 96, 22, 47, 35, 48, 45, 122, 102, 120, 117, 126, 23, 57, 52, 53, 59, 36, 113, 107, 119, 0, 48, 210, 223, 235, 198, 192, 201, 197, 201, 199, 205, 195, 196, 234, 194, 194, 209, 238, 212, 200, 238, 215, 219, 200, 213, 250, 214, 217, 214, 222, 195, 228, 212, 237, 238, 198, 252, 227, 237, 233, 255, 199, 239, 229, 236, 227, 233, 240, 246, 204, 254, 234, 234, 247, 240, 242, 220, 241, 231, 249, 254, 248, 199, 240, 243, 186, 138, 156, 129, 161, 132, 188, 140, 133, 134, 147, 164, 148, 149, 139, 151, 185, 148, 156, 156, 179, 154, 143, 142, 147, 148, 149, 165, 158, 146, 212, 150, 165, 165, 190, 172, 188, 187, 169, 191, 226, 228, 187, 241, 187, 224, 228, 172, 169, 251, 182, 182, 170, 255, 191, 178, 191, 163, 177, 165, 191, 181, 184, 176, 10, 92, 65, 93, 70, 15, 88, 69, 71, 3, 84, 88, 86, 66, 4, 2, 65, 10, 69, 30, 16, 107, 84, 88, 18, 80, 95, 95, 64, 82, 70, 65, 111, 121, 40, 46, 117, 63, 113, 42, 34, 96, 97, 111, 104, 104, 112, 37, 104, 126, 108, 108, 108, 113, 60, 115, 103, 127, 124, 49, 121, 101, 52, 116, 74, 33, 27, 6, 0, 44, 3, 3, 20, 6, 18, 21, 3, 21, 34, 4, 25, 15, 23, 11, 7, 95, 21, 19, 1, 7, 17, 31, 21, 18, 90, 1, 47, 51, 60, 42, 33, 33, 42, 36, 38, 38, 46, 34, 35, 43, 33, 35, 46, 47, 55, 41, 41, 54, 56, 41, 58, 59, 53, 56, 49, 63, 32, 37, 203, 204, 205, 231, 219, 194, 206, 200, 208, 198, 204, 196, 203, 194, 202, 209, 201, 205, 221, 203, 205, 214, 211, 211, 211, 208, 196, 216, 217, 217, 196, 209, 236, 219, 233, 253, 230, 224, 231, 253, 227, 228, 229, 242, 227, 245, 246, 234, 232, 216, 247, 253, 251, 242, 249, 238, 225, 242, 247, 244, 237, 181, 251, 254, 200, 209, 147, 203, 129, 132, 206, 205, 216, 195, 130, 128, 149, 130, 136, 140, 148, 158, 188, 144, 155, 223, 172, 185, 180, 211, 150, 50, 74, 133, 212, 186, 137, 153, 232, 160, 189, 187, 236, 161, 167, 166, 178, 239, 150, 131, 130, 247, 159, 180, 187, 171, 144, 182, 178, 173, 167, 167, 254, 161, 178, 177, 144, 176, 88, 11, 68, 70, 69, 78, 64, 72, 2, 108, 99, 115, 11, 112, 75, 87, 81, 94, 74, 25, 85, 80, 82, 83, 70, 86, 16, 95, 95, 84, 92, 65, 42, 108, 109, 122, 122, 110, 126, 121, 103, 119, 32, 118, 99, 117, 96, 96, 116, 53, 41, 107, 123, 124, 115, 122, 124, 122, 106, 116, 59, 103, 112, 115, 46, 14, 26, 73, 2, 0, 7, 12, 14, 6, 64, 46, 37, 53, 73, 50, 21, 9, 19, 28, 12, 95, 20, 28, 6, 83, 27, 20, 31, 25, 17, 85, 11, 37, 60, 62, 33, 61, 56, 109, 37, 38, 44, 40, 35, 33, 33, 55, 46, 117, 28, 48, 59, 127, 19, 30, 0, 126, 17, 63, 34, 32, 59, 39, 222, 139, 195, 198, 192, 193, 216, 200, 130, 205, 201, 194, 206, 211, 132, 194, 223, 215, 221, 202, 219, 209, 156, 202, 215, 193, 212, 212, 216, 153, 240, 220, 239, 171, 228, 230, 229, 238, 224, 232, 162, 204, 195, 211, 171, 194, 246, 238, 255, 245, 246, 236, 240, 248, 188, 244, 225, 231, 176, 247, 243, 255, 248, 242, 143, 152, 139, 129, 130, 142, 139, 136, 140, 205, 164, 136, 131, 199, 136, 138, 145, 154, 148, 156, 222, 176, 191, 175, 223, 182, 130, 154, 147, 153, 154, 128, 164, 172, 232, 161, 175, 187, 236, 169, 163, 176, 224, 155, 163, 174, 176, 169, 179, 182, 177, 173, 254, 28, 96, 191, 183, 161, 163, 178, 190, 165, 189, 161, 94, 78, 70, 7, 125, 74, 88, 89, 75, 77, 71, 1, 79, 73, 77, 81, 23, 84, 86, 85, 71, 31, 76, 79, 93, 67, 85, 67, 66, 94, 81, 70, 42, 98, 123, 41, 96, 96, 120, 45, 113, 118, 112, 113, 105, 117, 112, 96, 126, 59, 113, 119, 62, 108, 115, 104, 96, 112, 117, 49, 113, 114, 122, 112, 24, 10, 28, 0, 1, 1, 76, 0, 13, 7, 5, 79 };
            // This decodes the array in place exactly once, inside the static constructor, before
            // any GetStringN can run. DecodeString reads these already-unmasked bytes. Running
            // this loop a second time would apply the mask again and turn the data back into the
            // masked form.
            for (int index = 0; index < EncodedData.Length; index++)
            {
                // The mask depends on the position, so a byte decodes correctly only at its
                // original index. Moving, inserting or removing bytes shifts every later mask. The
                // cast keeps only the low 8 bits of index ^ 170. For example, index 300 gives 300
                // ^ 170 = 390, which becomes 134 as a byte. That is the same as (300 & 255) ^ 170
                // = 44 ^ 170.
                EncodedData[index] = (byte)(EncodedData[index] ^ index ^ 170);
            }
		}
		/// <summary>
		/// Each accessor names a fixed (slot, byte offset, byte length) triple, and the ranges are
		/// contiguous: each entry starts where the previous one ends. Entry 0 covers bytes 0 to 15,
		/// so entry 1 starts at 16, and so on. The last entry ends at 1156 + 72 = 1228, so
		/// EncodedData must hold at least 1228 bytes. Changing one length means shifting every
		/// later offset.
		/// </summary>
		public static string GetString0() { return CachedStrings[0] ?? DecodeString(0, 0, 16); }
		public static string GetString1() { return CachedStrings[1] ?? DecodeString(1, 16, 12); }
		public static string GetString2() { return CachedStrings[2] ?? DecodeString(2, 28, 23); }
		public static string GetString3() { return CachedStrings[3] ?? DecodeString(3, 51, 25); }
		public static string GetString4() { return CachedStrings[4] ?? DecodeString(4, 76, 7); }
		public static string GetString5() { return CachedStrings[5] ?? DecodeString(5, 83, 2); }
		public static string GetString6() { return CachedStrings[6] ?? DecodeString(6, 85, 2); }
		public static string GetString7() { return CachedStrings[7] ?? DecodeString(7, 87, 2); }
		public static string GetString8() { return CachedStrings[8] ?? DecodeString(8, 89, 4); }
		public static string GetString9() { return CachedStrings[9] ?? DecodeString(9, 93, 11); }
		public static string GetString10() { return CachedStrings[10] ?? DecodeString(10, 104, 11); }
		public static string GetString11() { return CachedStrings[11] ?? DecodeString(11, 115, 15); }
		public static string GetString12() { return CachedStrings[12] ?? DecodeString(12, 130, 10); }
		public static string GetString13() { return CachedStrings[13] ?? DecodeString(13, 140, 53); }
		public static string GetString14() { return CachedStrings[14] ?? DecodeString(14, 193, 47); }
		public static string GetString15() { return CachedStrings[15] ?? DecodeString(15, 240, 22); }
		public static string GetString16() { return CachedStrings[16] ?? DecodeString(16, 262, 26); }
		public static string GetString17() { return CachedStrings[17] ?? DecodeString(17, 288, 10); }
		public static string GetString18() { return CachedStrings[18] ?? DecodeString(18, 298, 3); }
		public static string GetString19() { return CachedStrings[19] ?? DecodeString(19, 301, 10); }
		public static string GetString20() { return CachedStrings[20] ?? DecodeString(20, 311, 11); }
		public static string GetString21() { return CachedStrings[21] ?? DecodeString(21, 322, 12); }
		public static string GetString22() { return CachedStrings[22] ?? DecodeString(22, 334, 11); }
		public static string GetString23() { return CachedStrings[23] ?? DecodeString(23, 345, 5); }
		public static string GetString24() { return CachedStrings[24] ?? DecodeString(24, 350, 12); }
		public static string GetString25() { return CachedStrings[25] ?? DecodeString(25, 362, 10); }
		public static string GetString26() { return CachedStrings[26] ?? DecodeString(26, 372, 14); }
		public static string GetString27() { return CachedStrings[27] ?? DecodeString(27, 386, 12); }
		public static string GetString28() { return CachedStrings[28] ?? DecodeString(28, 398, 7); }
		public static string GetString29() { return CachedStrings[29] ?? DecodeString(29, 405, 13); }
		public static string GetString30() { return CachedStrings[30] ?? DecodeString(30, 418, 9); }
		public static string GetString31() { return CachedStrings[31] ?? DecodeString(31, 427, 13); }
		public static string GetString32() { return CachedStrings[32] ?? DecodeString(32, 440, 10); }
		public static string GetString33() { return CachedStrings[33] ?? DecodeString(33, 450, 7); }
		public static string GetString34() { return CachedStrings[34] ?? DecodeString(34, 457, 15); }
		public static string GetString35() { return CachedStrings[35] ?? DecodeString(35, 472, 9); }
		public static string GetString36() { return CachedStrings[36] ?? DecodeString(36, 481, 8); }
		public static string GetString37() { return CachedStrings[37] ?? DecodeString(37, 489, 10); }
		public static string GetString38() { return CachedStrings[38] ?? DecodeString(38, 499, 11); }
		public static string GetString39() { return CachedStrings[39] ?? DecodeString(39, 510, 4); }
		public static string GetString40() { return CachedStrings[40] ?? DecodeString(40, 514, 10); }
		public static string GetString41() { return CachedStrings[41] ?? DecodeString(41, 524, 4); }
		public static string GetString42() { return CachedStrings[42] ?? DecodeString(42, 528, 3); }
		public static string GetString43() { return CachedStrings[43] ?? DecodeString(43, 531, 5); }
		public static string GetString44() { return CachedStrings[44] ?? DecodeString(44, 536, 6); }
		public static string GetString45() { return CachedStrings[45] ?? DecodeString(45, 542, 10); }
		public static string GetString46() { return CachedStrings[46] ?? DecodeString(46, 552, 8); }
		public static string GetString47() { return CachedStrings[47] ?? DecodeString(47, 560, 7); }
		public static string GetString48() { return CachedStrings[48] ?? DecodeString(48, 567, 6); }
		public static string GetString49() { return CachedStrings[49] ?? DecodeString(49, 573, 7); }
		public static string GetString50() { return CachedStrings[50] ?? DecodeString(50, 580, 2); }
		public static string GetString51() { return CachedStrings[51] ?? DecodeString(51, 582, 5); }
		public static string GetString52() { return CachedStrings[52] ?? DecodeString(52, 587, 9); }
		public static string GetString53() { return CachedStrings[53] ?? DecodeString(53, 596, 7); }
		public static string GetString54() { return CachedStrings[54] ?? DecodeString(54, 603, 58); }
		public static string GetString55() { return CachedStrings[55] ?? DecodeString(55, 661, 74); }
		public static string GetString56() { return CachedStrings[56] ?? DecodeString(56, 735, 4); }
		public static string GetString57() { return CachedStrings[57] ?? DecodeString(57, 739, 10); }
		public static string GetString58() { return CachedStrings[58] ?? DecodeString(58, 749, 4); }
		public static string GetString59() { return CachedStrings[59] ?? DecodeString(59, 753, 3); }
		public static string GetString60() { return CachedStrings[60] ?? DecodeString(60, 756, 5); }
		public static string GetString61() { return CachedStrings[61] ?? DecodeString(61, 761, 6); }
		public static string GetString62() { return CachedStrings[62] ?? DecodeString(62, 767, 10); }
		public static string GetString63() { return CachedStrings[63] ?? DecodeString(63, 777, 8); }
		public static string GetString64() { return CachedStrings[64] ?? DecodeString(64, 785, 7); }
		public static string GetString65() { return CachedStrings[65] ?? DecodeString(65, 792, 6); }
		public static string GetString66() { return CachedStrings[66] ?? DecodeString(66, 798, 7); }
		public static string GetString67() { return CachedStrings[67] ?? DecodeString(67, 805, 2); }
		public static string GetString68() { return CachedStrings[68] ?? DecodeString(68, 807, 5); }
		public static string GetString69() { return CachedStrings[69] ?? DecodeString(69, 812, 9); }
		public static string GetString70() { return CachedStrings[70] ?? DecodeString(70, 821, 7); }
		public static string GetString71() { return CachedStrings[71] ?? DecodeString(71, 828, 6); }
		public static string GetString72() { return CachedStrings[72] ?? DecodeString(72, 834, 7); }
		public static string GetString73() { return CachedStrings[73] ?? DecodeString(73, 841, 1); }
		public static string GetString74() { return CachedStrings[74] ?? DecodeString(74, 842, 8); }
		public static string GetString75() { return CachedStrings[75] ?? DecodeString(75, 850, 26); }
		public static string GetString76() { return CachedStrings[76] ?? DecodeString(76, 876, 5); }
		public static string GetString77() { return CachedStrings[77] ?? DecodeString(77, 881, 3); }
		public static string GetString78() { return CachedStrings[78] ?? DecodeString(78, 884, 1); }
		public static string GetString79() { return CachedStrings[79] ?? DecodeString(79, 885, 9); }
		public static string GetString80() { return CachedStrings[80] ?? DecodeString(80, 894, 52); }
		public static string GetString81() { return CachedStrings[81] ?? DecodeString(81, 946, 1); }
		public static string GetString82() { return CachedStrings[82] ?? DecodeString(82, 947, 13); }
		public static string GetString83() { return CachedStrings[83] ?? DecodeString(83, 960, 50); }
		public static string GetString84() { return CachedStrings[84] ?? DecodeString(84, 1010, 44); }
		public static string GetString85() { return CachedStrings[85] ?? DecodeString(85, 1054, 44); }
		public static string GetString86() { return CachedStrings[86] ?? DecodeString(86, 1098, 58); }
		public static string GetString87() { return CachedStrings[87] ?? DecodeString(87, 1156, 72); }
	}
}
