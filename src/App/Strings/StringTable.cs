/*
 * Serves a fixed set of text entries from one shared UTF-8 byte array, decoding each entry the
 * first time it is asked for and keeping the result. Each numbered getter holds its entry's cache
 * slot, starting byte offset and byte length, and passes them to Decode. Decode turns that slice
 * into a string and stores it in the matching StringCache slot. Later calls find the slot non-null
 * and return it without reading the bytes again. Both static arrays are shared by all callers and
 * must be assigned before any getter needs them: StringBytes needs at least 17678 bytes and
 * StringCache at least 374 slots.
 */
using System.Runtime.InteropServices;

namespace App.Strings
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal partial class StringTable
    {
        /// <summary>
        /// Holds the entries packed back to back, with no length prefixes. Where one entry ends and
        /// the next begins is known only from the offset and length pairs written into the getters.
        /// The slices are laid end to end: each offset equals the previous offset plus the previous
        /// length, so no byte lies between two slices, and the last slice ends at byte 17678.
        /// Changing the length of any entry therefore shifts the offset of every entry after it.
        /// </summary>
        internal static byte[] StringBytes;
        /// <summary>
        /// One slot per entry, indexed by the number in the getter's name. A null slot means the
        /// entry has not been decoded yet. Any non-null string is returned as is, including an
        /// empty one. Setting a slot back to null makes the next call decode it again. A string
        /// placed in a slot ahead of time means that entry's bytes are never read. An array shorter
        /// than 374 elements makes the getters for the higher indexes throw
        /// IndexOutOfRangeException.
        /// </summary>
        internal static string[] StringCache;

        /// <summary>
        /// Called by the getters on a cache miss. The index selects the cache slot, while offset
        /// and length are byte positions within StringBytes, not character positions. A 9-byte
        /// slice can come back as fewer than 9 characters when it holds multi-byte UTF-8 sequences.
        /// </summary>
        private static string Decode(int index, int offset, int length)
        {
            // GetString throws ArgumentNullException when StringBytes is null. It throws
            // ArgumentOutOfRangeException when offset plus length runs past the array's end, so a
            // too-short byte array fails here and the slot stays null. Encoding.UTF8 replaces
            // invalid bytes with U+FFFD instead of throwing. A slice boundary that cuts through a
            // multi-byte character therefore yields replacement characters, not an error.
            string text = System.Text.Encoding.UTF8.GetString(StringBytes, offset, length);
            // Storing before returning is what makes later calls cheap: the next call for this
            // index sees a non-null slot and skips decoding. Two threads that miss at the same
            // moment can each decode and store. Both strings have the same content, and whichever
            // write lands last stays in the slot.
            StringCache[index] = text;
            // Returns the object just written to the slot, so this caller and later cache hits
            // normally share one string instance.
            return text;
        }

        /// <summary>
        /// The ?? operator picks the path: a non-null slot is returned directly, and a null one
        /// goes to Decode. Entry 0 covers bytes 0 through 27, which is why entry 1 must begin at
        /// 28.
        /// </summary>
        public static string GetText0() => StringCache[0] ?? Decode(0, 0, 28);
        /// <summary>
        /// Starts at 28, the end of entry 0 (0 + 28). Its 32 bytes end at 60, where entry 2 starts.
        /// This chain of offset plus length equals next offset is the check to rerun after editing
        /// any entry.
        /// </summary>
        public static string GetText1() => StringCache[1] ?? Decode(1, 28, 32);
        /// <summary>
        /// One of the longer slices at 256 bytes: 60 + 256 = 316, the start of entry 3. Because the
        /// count is in bytes, the decoded string has at most 256 characters.
        /// </summary>
        public static string GetText2() => StringCache[2] ?? Decode(2, 60, 256);
        /// <summary>
        /// A single byte yields a one-character string. That character is ASCII when the byte is
        /// below 0x80, and the replacement character otherwise, since no multi-byte sequence fits
        /// in one byte.
        /// </summary>
        public static string GetText3() => StringCache[3] ?? Decode(3, 316, 1);
        public static string GetText4() => StringCache[4] ?? Decode(4, 317, 11);
        public static string GetText5() => StringCache[5] ?? Decode(5, 328, 3);
        public static string GetText6() => StringCache[6] ?? Decode(6, 331, 2);
        public static string GetText7() => StringCache[7] ?? Decode(7, 333, 3);
        public static string GetText8() => StringCache[8] ?? Decode(8, 336, 4);
        public static string GetText9() => StringCache[9] ?? Decode(9, 340, 9);
        public static string GetText10() => StringCache[10] ?? Decode(10, 349, 3);
        /// <summary>
        /// Spans bytes 352 to 604, and 352 + 253 = 605 is the next offset. Long and short entries
        /// take the same path; the only difference is how many bytes the first call decodes.
        /// </summary>
        public static string GetText11() => StringCache[11] ?? Decode(11, 352, 253);
        public static string GetText12() => StringCache[12] ?? Decode(12, 605, 4);
        public static string GetText13() => StringCache[13] ?? Decode(13, 609, 5);
        public static string GetText14() => StringCache[14] ?? Decode(14, 614, 75);
        public static string GetText15() => StringCache[15] ?? Decode(15, 689, 114);
        public static string GetText16() => StringCache[16] ?? Decode(16, 803, 197);
        public static string GetText17() => StringCache[17] ?? Decode(17, 1000, 5);
        public static string GetText18() => StringCache[18] ?? Decode(18, 1005, 73);
        public static string GetText19() => StringCache[19] ?? Decode(19, 1078, 4);
        public static string GetText20() => StringCache[20] ?? Decode(20, 1082, 7);
        public static string GetText21() => StringCache[21] ?? Decode(21, 1089, 6);
        /// <summary>
        /// Offset 1095 follows entry 21's six bytes at 1089. Entries 22 through 45 are all between
        /// 52 and 265 bytes long, still strictly end to end.
        /// </summary>
        public static string GetText22() => StringCache[22] ?? Decode(22, 1095, 96);
        public static string GetText23() => StringCache[23] ?? Decode(23, 1191, 69);
        public static string GetText24() => StringCache[24] ?? Decode(24, 1260, 79);
        public static string GetText25() => StringCache[25] ?? Decode(25, 1339, 86);
        public static string GetText26() => StringCache[26] ?? Decode(26, 1425, 107);
        public static string GetText27() => StringCache[27] ?? Decode(27, 1532, 79);
        public static string GetText28() => StringCache[28] ?? Decode(28, 1611, 71);
        public static string GetText29() => StringCache[29] ?? Decode(29, 1682, 81);
        public static string GetText30() => StringCache[30] ?? Decode(30, 1763, 68);
        public static string GetText31() => StringCache[31] ?? Decode(31, 1831, 62);
        public static string GetText32() => StringCache[32] ?? Decode(32, 1893, 103);
        public static string GetText33() => StringCache[33] ?? Decode(33, 1996, 72);
        public static string GetText34() => StringCache[34] ?? Decode(34, 2068, 67);
        public static string GetText35() => StringCache[35] ?? Decode(35, 2135, 58);
        public static string GetText36() => StringCache[36] ?? Decode(36, 2193, 65);
        /// <summary>
        /// 225 bytes from 2258 end at 2483, matching entry 38's offset. A mismatch anywhere in this
        /// chain would make neighbouring entries overlap or leave unread bytes between them.
        /// </summary>
        public static string GetText37() => StringCache[37] ?? Decode(37, 2258, 225);
        public static string GetText38() => StringCache[38] ?? Decode(38, 2483, 215);
        public static string GetText39() => StringCache[39] ?? Decode(39, 2698, 111);
        public static string GetText40() => StringCache[40] ?? Decode(40, 2809, 109);
        public static string GetText41() => StringCache[41] ?? Decode(41, 2918, 52);
        /// <summary>
        /// The 265 bytes from 2970 end at 3235, entry 43's offset.
        /// </summary>
        public static string GetText42() => StringCache[42] ?? Decode(42, 2970, 265);
        public static string GetText43() => StringCache[43] ?? Decode(43, 3235, 98);
        public static string GetText44() => StringCache[44] ?? Decode(44, 3333, 186);
        public static string GetText45() => StringCache[45] ?? Decode(45, 3519, 207);
        public static string GetText46() => StringCache[46] ?? Decode(46, 3726, 6);
        public static string GetText47() => StringCache[47] ?? Decode(47, 3732, 165);
        public static string GetText48() => StringCache[48] ?? Decode(48, 3897, 209);
        public static string GetText49() => StringCache[49] ?? Decode(49, 4106, 121);
        public static string GetText50() => StringCache[50] ?? Decode(50, 4227, 177);
        /// <summary>
        /// From here to entry 65 the slices are short, 5 to 27 bytes each, running from 4404 to
        /// 4618.
        /// </summary>
        public static string GetText51() => StringCache[51] ?? Decode(51, 4404, 16);
        public static string GetText52() => StringCache[52] ?? Decode(52, 4420, 12);
        public static string GetText53() => StringCache[53] ?? Decode(53, 4432, 5);
        public static string GetText54() => StringCache[54] ?? Decode(54, 4437, 11);
        public static string GetText55() => StringCache[55] ?? Decode(55, 4448, 22);
        public static string GetText56() => StringCache[56] ?? Decode(56, 4470, 14);
        public static string GetText57() => StringCache[57] ?? Decode(57, 4484, 8);
        public static string GetText58() => StringCache[58] ?? Decode(58, 4492, 10);
        public static string GetText59() => StringCache[59] ?? Decode(59, 4502, 12);
        public static string GetText60() => StringCache[60] ?? Decode(60, 4514, 13);
        public static string GetText61() => StringCache[61] ?? Decode(61, 4527, 18);
        public static string GetText62() => StringCache[62] ?? Decode(62, 4545, 14);
        public static string GetText63() => StringCache[63] ?? Decode(63, 4559, 18);
        public static string GetText64() => StringCache[64] ?? Decode(64, 4577, 14);
        public static string GetText65() => StringCache[65] ?? Decode(65, 4591, 27);
        public static string GetText66() => StringCache[66] ?? Decode(66, 4618, 66);
        public static string GetText67() => StringCache[67] ?? Decode(67, 4684, 10);
        public static string GetText68() => StringCache[68] ?? Decode(68, 4694, 4);
        public static string GetText69() => StringCache[69] ?? Decode(69, 4698, 4);
        public static string GetText70() => StringCache[70] ?? Decode(70, 4702, 8);
        /// <summary>
        /// Entries 71 to 77 are close in size, 112 to 120 bytes, and remain contiguous. For
        /// example, 4710 + 112 = 4822 and 4822 + 116 = 4938, up to 5410 + 114 = 5524 for entry 78.
        /// </summary>
        public static string GetText71() => StringCache[71] ?? Decode(71, 4710, 112);
        public static string GetText72() => StringCache[72] ?? Decode(72, 4822, 116);
        public static string GetText73() => StringCache[73] ?? Decode(73, 4938, 116);
        public static string GetText74() => StringCache[74] ?? Decode(74, 5054, 118);
        public static string GetText75() => StringCache[75] ?? Decode(75, 5172, 118);
        public static string GetText76() => StringCache[76] ?? Decode(76, 5290, 120);
        public static string GetText77() => StringCache[77] ?? Decode(77, 5410, 114);
        /// <summary>
        /// Entries 78 to 111 are 2 to 14 bytes each. A cache slot costs one reference whatever the
        /// entry's length.
        /// </summary>
        public static string GetText78() => StringCache[78] ?? Decode(78, 5524, 14);
        public static string GetText79() => StringCache[79] ?? Decode(79, 5538, 7);
        public static string GetText80() => StringCache[80] ?? Decode(80, 5545, 8);
        public static string GetText81() => StringCache[81] ?? Decode(81, 5553, 8);
        public static string GetText82() => StringCache[82] ?? Decode(82, 5561, 9);
        public static string GetText83() => StringCache[83] ?? Decode(83, 5570, 4);
        public static string GetText84() => StringCache[84] ?? Decode(84, 5574, 3);
        public static string GetText85() => StringCache[85] ?? Decode(85, 5577, 8);
        public static string GetText86() => StringCache[86] ?? Decode(86, 5585, 6);
        public static string GetText87() => StringCache[87] ?? Decode(87, 5591, 8);
        public static string GetText88() => StringCache[88] ?? Decode(88, 5599, 8);
        public static string GetText89() => StringCache[89] ?? Decode(89, 5607, 3);
        public static string GetText90() => StringCache[90] ?? Decode(90, 5610, 7);
        public static string GetText91() => StringCache[91] ?? Decode(91, 5617, 9);
        public static string GetText92() => StringCache[92] ?? Decode(92, 5626, 8);
        public static string GetText93() => StringCache[93] ?? Decode(93, 5634, 6);
        public static string GetText94() => StringCache[94] ?? Decode(94, 5640, 5);
        public static string GetText95() => StringCache[95] ?? Decode(95, 5645, 8);
        public static string GetText96() => StringCache[96] ?? Decode(96, 5653, 5);
        public static string GetText97() => StringCache[97] ?? Decode(97, 5658, 3);
        public static string GetText98() => StringCache[98] ?? Decode(98, 5661, 5);
        public static string GetText99() => StringCache[99] ?? Decode(99, 5666, 8);
        public static string GetText100() => StringCache[100] ?? Decode(100, 5674, 7);
        public static string GetText101() => StringCache[101] ?? Decode(101, 5681, 7);
        public static string GetText102() => StringCache[102] ?? Decode(102, 5688, 4);
        public static string GetText103() => StringCache[103] ?? Decode(103, 5692, 8);
        public static string GetText104() => StringCache[104] ?? Decode(104, 5700, 12);
        public static string GetText105() => StringCache[105] ?? Decode(105, 5712, 11);
        public static string GetText106() => StringCache[106] ?? Decode(106, 5723, 8);
        public static string GetText107() => StringCache[107] ?? Decode(107, 5731, 6);
        public static string GetText108() => StringCache[108] ?? Decode(108, 5737, 4);
        public static string GetText109() => StringCache[109] ?? Decode(109, 5741, 7);
        public static string GetText110() => StringCache[110] ?? Decode(110, 5748, 5);
        public static string GetText111() => StringCache[111] ?? Decode(111, 5753, 2);
        /// <summary>
        /// 68 bytes at 5755, which follows the two-byte entry 111 at 5753 (5753 + 2 = 5755).
        /// </summary>
        public static string GetText112() => StringCache[112] ?? Decode(112, 5755, 68);
        public static string GetText113() => StringCache[113] ?? Decode(113, 5823, 11);
        public static string GetText114() => StringCache[114] ?? Decode(114, 5834, 67);
        public static string GetText115() => StringCache[115] ?? Decode(115, 5901, 1);
        public static string GetText116() => StringCache[116] ?? Decode(116, 5902, 45);
        public static string GetText117() => StringCache[117] ?? Decode(117, 5947, 5);
        public static string GetText118() => StringCache[118] ?? Decode(118, 5952, 46);
        public static string GetText119() => StringCache[119] ?? Decode(119, 5998, 6);
        public static string GetText120() => StringCache[120] ?? Decode(120, 6004, 97);
        public static string GetText121() => StringCache[121] ?? Decode(121, 6101, 6);
        public static string GetText122() => StringCache[122] ?? Decode(122, 6107, 29);
        public static string GetText123() => StringCache[123] ?? Decode(123, 6136, 6);
        public static string GetText124() => StringCache[124] ?? Decode(124, 6142, 17);
        public static string GetText125() => StringCache[125] ?? Decode(125, 6159, 5);
        public static string GetText126() => StringCache[126] ?? Decode(126, 6164, 9);
        public static string GetText127() => StringCache[127] ?? Decode(127, 6173, 68);
        public static string GetText128() => StringCache[128] ?? Decode(128, 6241, 5);
        public static string GetText129() => StringCache[129] ?? Decode(129, 6246, 46);
        public static string GetText130() => StringCache[130] ?? Decode(130, 6292, 61);
        public static string GetText131() => StringCache[131] ?? Decode(131, 6353, 30);
        public static string GetText132() => StringCache[132] ?? Decode(132, 6383, 157);
        /// <summary>
        /// 264 bytes from 6540 end at 6804, where the next entry starts.
        /// </summary>
        public static string GetText133() => StringCache[133] ?? Decode(133, 6540, 264);
        /// <summary>
        /// A one-byte entry between two long ones: 6804 + 1 = 6805, where the 330-byte entry 135
        /// starts.
        /// </summary>
        public static string GetText134() => StringCache[134] ?? Decode(134, 6804, 1);
        public static string GetText135() => StringCache[135] ?? Decode(135, 6805, 330);
        public static string GetText136() => StringCache[136] ?? Decode(136, 7135, 190);
        public static string GetText137() => StringCache[137] ?? Decode(137, 7325, 4);
        public static string GetText138() => StringCache[138] ?? Decode(138, 7329, 287);
        public static string GetText139() => StringCache[139] ?? Decode(139, 7616, 289);
        public static string GetText140() => StringCache[140] ?? Decode(140, 7905, 163);
        public static string GetText141() => StringCache[141] ?? Decode(141, 8068, 168);
        public static string GetText142() => StringCache[142] ?? Decode(142, 8236, 12);
        public static string GetText143() => StringCache[143] ?? Decode(143, 8248, 207);
        public static string GetText144() => StringCache[144] ?? Decode(144, 8455, 101);
        public static string GetText145() => StringCache[145] ?? Decode(145, 8556, 18);
        public static string GetText146() => StringCache[146] ?? Decode(146, 8574, 2);
        public static string GetText147() => StringCache[147] ?? Decode(147, 8576, 67);
        public static string GetText148() => StringCache[148] ?? Decode(148, 8643, 6);
        public static string GetText149() => StringCache[149] ?? Decode(149, 8649, 62);
        public static string GetText150() => StringCache[150] ?? Decode(150, 8711, 94);
        public static string GetText151() => StringCache[151] ?? Decode(151, 8805, 57);
        public static string GetText152() => StringCache[152] ?? Decode(152, 8862, 60);
        public static string GetText153() => StringCache[153] ?? Decode(153, 8922, 88);
        public static string GetText154() => StringCache[154] ?? Decode(154, 9010, 41);
        /// <summary>
        /// Ends at 9051 + 25 = 9076, the offset shared by the next two getters.
        /// </summary>
        public static string GetText155() => StringCache[155] ?? Decode(155, 9051, 25);
        /// <summary>
        /// Length 0 makes this an empty slice at 9076. GetString returns a zero-length string,
        /// which is non-null, so it is cached like any other result and later calls skip Decode. It
        /// consumes no bytes, so entry 157 starts at the same offset.
        /// </summary>
        public static string GetText156() => StringCache[156] ?? Decode(156, 9076, 0);
        /// <summary>
        /// Begins at 9076 because the entry before it has zero length; 9076 + 111 = 9187 for entry
        /// 158.
        /// </summary>
        public static string GetText157() => StringCache[157] ?? Decode(157, 9076, 111);
        public static string GetText158() => StringCache[158] ?? Decode(158, 9187, 134);
        public static string GetText159() => StringCache[159] ?? Decode(159, 9321, 30);
        public static string GetText160() => StringCache[160] ?? Decode(160, 9351, 86);
        /// <summary>
        /// Three five-byte entries in a row, at 9437, 9442 and 9447. Each reads its own bytes and
        /// fills its own slot, so equal lengths share nothing. The run ends at 9452, entry 164's
        /// offset.
        /// </summary>
        public static string GetText161() => StringCache[161] ?? Decode(161, 9437, 5);
        public static string GetText162() => StringCache[162] ?? Decode(162, 9442, 5);
        public static string GetText163() => StringCache[163] ?? Decode(163, 9447, 5);
        public static string GetText164() => StringCache[164] ?? Decode(164, 9452, 117);
        public static string GetText165() => StringCache[165] ?? Decode(165, 9569, 5);
        public static string GetText166() => StringCache[166] ?? Decode(166, 9574, 5);
        public static string GetText167() => StringCache[167] ?? Decode(167, 9579, 32);
        public static string GetText168() => StringCache[168] ?? Decode(168, 9611, 32);
        public static string GetText169() => StringCache[169] ?? Decode(169, 9643, 91);
        public static string GetText170() => StringCache[170] ?? Decode(170, 9734, 14);
        public static string GetText171() => StringCache[171] ?? Decode(171, 9748, 13);
        public static string GetText172() => StringCache[172] ?? Decode(172, 9761, 4);
        public static string GetText173() => StringCache[173] ?? Decode(173, 9765, 3);
        public static string GetText174() => StringCache[174] ?? Decode(174, 9768, 6);
        public static string GetText175() => StringCache[175] ?? Decode(175, 9774, 1);
        public static string GetText176() => StringCache[176] ?? Decode(176, 9775, 6);
        public static string GetText177() => StringCache[177] ?? Decode(177, 9781, 21);
        public static string GetText178() => StringCache[178] ?? Decode(178, 9802, 6);
        public static string GetText179() => StringCache[179] ?? Decode(179, 9808, 10);
        public static string GetText180() => StringCache[180] ?? Decode(180, 9818, 6);
        public static string GetText181() => StringCache[181] ?? Decode(181, 9824, 60);
        /// <summary>
        /// 253 bytes from 9884 end at 10137. The short entries around it show that lengths vary
        /// freely, with no alignment or padding kept between slices.
        /// </summary>
        public static string GetText182() => StringCache[182] ?? Decode(182, 9884, 253);
        public static string GetText183() => StringCache[183] ?? Decode(183, 10137, 3);
        public static string GetText184() => StringCache[184] ?? Decode(184, 10140, 229);
        public static string GetText185() => StringCache[185] ?? Decode(185, 10369, 3);
        public static string GetText186() => StringCache[186] ?? Decode(186, 10372, 215);
        public static string GetText187() => StringCache[187] ?? Decode(187, 10587, 5);
        public static string GetText188() => StringCache[188] ?? Decode(188, 10592, 53);
        public static string GetText189() => StringCache[189] ?? Decode(189, 10645, 9);
        public static string GetText190() => StringCache[190] ?? Decode(190, 10654, 24);
        public static string GetText191() => StringCache[191] ?? Decode(191, 10678, 19);
        public static string GetText192() => StringCache[192] ?? Decode(192, 10697, 87);
        public static string GetText193() => StringCache[193] ?? Decode(193, 10784, 31);
        public static string GetText194() => StringCache[194] ?? Decode(194, 10815, 21);
        public static string GetText195() => StringCache[195] ?? Decode(195, 10836, 7);
        public static string GetText196() => StringCache[196] ?? Decode(196, 10843, 36);
        public static string GetText197() => StringCache[197] ?? Decode(197, 10879, 13);
        public static string GetText198() => StringCache[198] ?? Decode(198, 10892, 3);
        public static string GetText199() => StringCache[199] ?? Decode(199, 10895, 91);
        public static string GetText200() => StringCache[200] ?? Decode(200, 10986, 76);
        public static string GetText201() => StringCache[201] ?? Decode(201, 11062, 147);
        public static string GetText202() => StringCache[202] ?? Decode(202, 11209, 3);
        public static string GetText203() => StringCache[203] ?? Decode(203, 11212, 8);
        public static string GetText204() => StringCache[204] ?? Decode(204, 11220, 5);
        public static string GetText205() => StringCache[205] ?? Decode(205, 11225, 5);
        public static string GetText206() => StringCache[206] ?? Decode(206, 11230, 3);
        public static string GetText207() => StringCache[207] ?? Decode(207, 11233, 26);
        public static string GetText208() => StringCache[208] ?? Decode(208, 11259, 2);
        public static string GetText209() => StringCache[209] ?? Decode(209, 11261, 21);
        public static string GetText210() => StringCache[210] ?? Decode(210, 11282, 2);
        /// <summary>
        /// Entries 211 to 219 run from 11284 to 11362. Their lengths 8, 10, 6, 8, 10, 8, 10, 8 and
        /// 10 add up to 78, which is 11362 - 11284.
        /// </summary>
        public static string GetText211() => StringCache[211] ?? Decode(211, 11284, 8);
        public static string GetText212() => StringCache[212] ?? Decode(212, 11292, 10);
        public static string GetText213() => StringCache[213] ?? Decode(213, 11302, 6);
        public static string GetText214() => StringCache[214] ?? Decode(214, 11308, 8);
        public static string GetText215() => StringCache[215] ?? Decode(215, 11316, 10);
        public static string GetText216() => StringCache[216] ?? Decode(216, 11326, 8);
        public static string GetText217() => StringCache[217] ?? Decode(217, 11334, 10);
        public static string GetText218() => StringCache[218] ?? Decode(218, 11344, 8);
        public static string GetText219() => StringCache[219] ?? Decode(219, 11352, 10);
        public static string GetText220() => StringCache[220] ?? Decode(220, 11362, 12);
        public static string GetText221() => StringCache[221] ?? Decode(221, 11374, 11);
        public static string GetText222() => StringCache[222] ?? Decode(222, 11385, 109);
        /// <summary>
        /// 327 bytes from 11494 through 11820, so entry 224 starts at 11821.
        /// </summary>
        public static string GetText223() => StringCache[223] ?? Decode(223, 11494, 327);
        public static string GetText224() => StringCache[224] ?? Decode(224, 11821, 18);
        public static string GetText225() => StringCache[225] ?? Decode(225, 11839, 3);
        public static string GetText226() => StringCache[226] ?? Decode(226, 11842, 3);
        public static string GetText227() => StringCache[227] ?? Decode(227, 11845, 4);
        public static string GetText228() => StringCache[228] ?? Decode(228, 11849, 3);
        public static string GetText229() => StringCache[229] ?? Decode(229, 11852, 1);
        public static string GetText230() => StringCache[230] ?? Decode(230, 11853, 5);
        public static string GetText231() => StringCache[231] ?? Decode(231, 11858, 5);
        public static string GetText232() => StringCache[232] ?? Decode(232, 11863, 5);
        public static string GetText233() => StringCache[233] ?? Decode(233, 11868, 2);
        public static string GetText234() => StringCache[234] ?? Decode(234, 11870, 1);
        public static string GetText235() => StringCache[235] ?? Decode(235, 11871, 11);
        public static string GetText236() => StringCache[236] ?? Decode(236, 11882, 7);
        public static string GetText237() => StringCache[237] ?? Decode(237, 11889, 5);
        public static string GetText238() => StringCache[238] ?? Decode(238, 11894, 4);
        public static string GetText239() => StringCache[239] ?? Decode(239, 11898, 5);
        public static string GetText240() => StringCache[240] ?? Decode(240, 11903, 5);
        public static string GetText241() => StringCache[241] ?? Decode(241, 11908, 5);
        public static string GetText242() => StringCache[242] ?? Decode(242, 11913, 62);
        /// <summary>
        /// Another run of equal five-byte slices at 11975, 11980 and 11985, ending at 11990.
        /// </summary>
        public static string GetText243() => StringCache[243] ?? Decode(243, 11975, 5);
        public static string GetText244() => StringCache[244] ?? Decode(244, 11980, 5);
        public static string GetText245() => StringCache[245] ?? Decode(245, 11985, 5);
        public static string GetText246() => StringCache[246] ?? Decode(246, 11990, 71);
        public static string GetText247() => StringCache[247] ?? Decode(247, 12061, 138);
        public static string GetText248() => StringCache[248] ?? Decode(248, 12199, 106);
        public static string GetText249() => StringCache[249] ?? Decode(249, 12305, 4);
        public static string GetText250() => StringCache[250] ?? Decode(250, 12309, 80);
        public static string GetText251() => StringCache[251] ?? Decode(251, 12389, 44);
        public static string GetText252() => StringCache[252] ?? Decode(252, 12433, 13);
        public static string GetText253() => StringCache[253] ?? Decode(253, 12446, 12);
        public static string GetText254() => StringCache[254] ?? Decode(254, 12458, 80);
        public static string GetText255() => StringCache[255] ?? Decode(255, 12538, 107);
        public static string GetText256() => StringCache[256] ?? Decode(256, 12645, 7);
        public static string GetText257() => StringCache[257] ?? Decode(257, 12652, 6);
        public static string GetText258() => StringCache[258] ?? Decode(258, 12658, 2);
        public static string GetText259() => StringCache[259] ?? Decode(259, 12660, 5);
        public static string GetText260() => StringCache[260] ?? Decode(260, 12665, 254);
        public static string GetText261() => StringCache[261] ?? Decode(261, 12919, 57);
        /// <summary>
        /// 402 bytes, one of the two slices above 400: 12976 + 402 = 13378 for entry 263.
        /// </summary>
        public static string GetText262() => StringCache[262] ?? Decode(262, 12976, 402);
        public static string GetText263() => StringCache[263] ?? Decode(263, 13378, 257);
        public static string GetText264() => StringCache[264] ?? Decode(264, 13635, 97);
        public static string GetText265() => StringCache[265] ?? Decode(265, 13732, 148);
        public static string GetText266() => StringCache[266] ?? Decode(266, 13880, 3);
        public static string GetText267() => StringCache[267] ?? Decode(267, 13883, 45);
        public static string GetText268() => StringCache[268] ?? Decode(268, 13928, 23);
        public static string GetText269() => StringCache[269] ?? Decode(269, 13951, 155);
        public static string GetText270() => StringCache[270] ?? Decode(270, 14106, 7);
        public static string GetText271() => StringCache[271] ?? Decode(271, 14113, 7);
        public static string GetText272() => StringCache[272] ?? Decode(272, 14120, 23);
        public static string GetText273() => StringCache[273] ?? Decode(273, 14143, 5);
        public static string GetText274() => StringCache[274] ?? Decode(274, 14148, 5);
        public static string GetText275() => StringCache[275] ?? Decode(275, 14153, 5);
        public static string GetText276() => StringCache[276] ?? Decode(276, 14158, 3);
        public static string GetText277() => StringCache[277] ?? Decode(277, 14161, 5);
        public static string GetText278() => StringCache[278] ?? Decode(278, 14166, 168);
        public static string GetText279() => StringCache[279] ?? Decode(279, 14334, 4);
        public static string GetText280() => StringCache[280] ?? Decode(280, 14338, 5);
        public static string GetText281() => StringCache[281] ?? Decode(281, 14343, 8);
        public static string GetText282() => StringCache[282] ?? Decode(282, 14351, 3);
        public static string GetText283() => StringCache[283] ?? Decode(283, 14354, 6);
        public static string GetText284() => StringCache[284] ?? Decode(284, 14360, 5);
        public static string GetText285() => StringCache[285] ?? Decode(285, 14365, 8);
        /// <summary>
        /// The largest length here, 431 bytes: 14373 + 431 = 14804, where entry 287 begins. This is
        /// the most work a single first call does.
        /// </summary>
        public static string GetText286() => StringCache[286] ?? Decode(286, 14373, 431);
        public static string GetText287() => StringCache[287] ?? Decode(287, 14804, 49);
        public static string GetText288() => StringCache[288] ?? Decode(288, 14853, 202);
        public static string GetText289() => StringCache[289] ?? Decode(289, 15055, 23);
        public static string GetText290() => StringCache[290] ?? Decode(290, 15078, 114);
        public static string GetText291() => StringCache[291] ?? Decode(291, 15192, 31);
        public static string GetText292() => StringCache[292] ?? Decode(292, 15223, 36);
        public static string GetText293() => StringCache[293] ?? Decode(293, 15259, 10);
        public static string GetText294() => StringCache[294] ?? Decode(294, 15269, 28);
        public static string GetText295() => StringCache[295] ?? Decode(295, 15297, 38);
        public static string GetText296() => StringCache[296] ?? Decode(296, 15335, 12);
        public static string GetText297() => StringCache[297] ?? Decode(297, 15347, 280);
        public static string GetText298() => StringCache[298] ?? Decode(298, 15627, 29);
        public static string GetText299() => StringCache[299] ?? Decode(299, 15656, 128);
        public static string GetText300() => StringCache[300] ?? Decode(300, 15784, 64);
        /// <summary>
        /// Five consecutive six-byte entries at 15848, 15854, 15860, 15866 and 15872. The run ends
        /// at 15878, entry 306's offset.
        /// </summary>
        public static string GetText301() => StringCache[301] ?? Decode(301, 15848, 6);
        public static string GetText302() => StringCache[302] ?? Decode(302, 15854, 6);
        public static string GetText303() => StringCache[303] ?? Decode(303, 15860, 6);
        public static string GetText304() => StringCache[304] ?? Decode(304, 15866, 6);
        public static string GetText305() => StringCache[305] ?? Decode(305, 15872, 6);
        public static string GetText306() => StringCache[306] ?? Decode(306, 15878, 80);
        public static string GetText307() => StringCache[307] ?? Decode(307, 15958, 175);
        public static string GetText308() => StringCache[308] ?? Decode(308, 16133, 240);
        public static string GetText309() => StringCache[309] ?? Decode(309, 16373, 83);
        public static string GetText310() => StringCache[310] ?? Decode(310, 16456, 5);
        /// <summary>
        /// One byte at 16461, so entry 312 starts at 16462.
        /// </summary>
        public static string GetText311() => StringCache[311] ?? Decode(311, 16461, 1);
        public static string GetText312() => StringCache[312] ?? Decode(312, 16462, 110);
        public static string GetText313() => StringCache[313] ?? Decode(313, 16572, 13);
        public static string GetText314() => StringCache[314] ?? Decode(314, 16585, 121);
        public static string GetText315() => StringCache[315] ?? Decode(315, 16706, 45);
        public static string GetText316() => StringCache[316] ?? Decode(316, 16751, 202);
        public static string GetText317() => StringCache[317] ?? Decode(317, 16953, 53);
        public static string GetText318() => StringCache[318] ?? Decode(318, 17006, 4);
        public static string GetText319() => StringCache[319] ?? Decode(319, 17010, 36);
        public static string GetText320() => StringCache[320] ?? Decode(320, 17046, 52);
        public static string GetText321() => StringCache[321] ?? Decode(321, 17098, 1);
        public static string GetText322() => StringCache[322] ?? Decode(322, 17099, 28);
        public static string GetText323() => StringCache[323] ?? Decode(323, 17127, 59);
        public static string GetText324() => StringCache[324] ?? Decode(324, 17186, 5);
        public static string GetText325() => StringCache[325] ?? Decode(325, 17191, 2);
        public static string GetText326() => StringCache[326] ?? Decode(326, 17193, 3);
        public static string GetText327() => StringCache[327] ?? Decode(327, 17196, 7);
        public static string GetText328() => StringCache[328] ?? Decode(328, 17203, 16);
        public static string GetText329() => StringCache[329] ?? Decode(329, 17219, 70);
        public static string GetText330() => StringCache[330] ?? Decode(330, 17289, 30);
        public static string GetText331() => StringCache[331] ?? Decode(331, 17319, 3);
        public static string GetText332() => StringCache[332] ?? Decode(332, 17322, 5);
        public static string GetText333() => StringCache[333] ?? Decode(333, 17327, 8);
        public static string GetText334() => StringCache[334] ?? Decode(334, 17335, 9);
        public static string GetText335() => StringCache[335] ?? Decode(335, 17344, 13);
        public static string GetText336() => StringCache[336] ?? Decode(336, 17357, 5);
        public static string GetText337() => StringCache[337] ?? Decode(337, 17362, 3);
        public static string GetText338() => StringCache[338] ?? Decode(338, 17365, 10);
        public static string GetText339() => StringCache[339] ?? Decode(339, 17375, 11);
        public static string GetText340() => StringCache[340] ?? Decode(340, 17386, 12);
        public static string GetText341() => StringCache[341] ?? Decode(341, 17398, 8);
        public static string GetText342() => StringCache[342] ?? Decode(342, 17406, 7);
        public static string GetText343() => StringCache[343] ?? Decode(343, 17413, 4);
        public static string GetText344() => StringCache[344] ?? Decode(344, 17417, 7);
        public static string GetText345() => StringCache[345] ?? Decode(345, 17424, 5);
        public static string GetText346() => StringCache[346] ?? Decode(346, 17429, 6);
        public static string GetText347() => StringCache[347] ?? Decode(347, 17435, 3);
        public static string GetText348() => StringCache[348] ?? Decode(348, 17438, 3);
        public static string GetText349() => StringCache[349] ?? Decode(349, 17441, 8);
        public static string GetText350() => StringCache[350] ?? Decode(350, 17449, 12);
        public static string GetText351() => StringCache[351] ?? Decode(351, 17461, 11);
        public static string GetText352() => StringCache[352] ?? Decode(352, 17472, 7);
        public static string GetText353() => StringCache[353] ?? Decode(353, 17479, 2);
        /// <summary>
        /// A two-byte slice yields one character when the pair forms a two-byte UTF-8 sequence, and
        /// two characters otherwise.
        /// </summary>
        public static string GetText354() => StringCache[354] ?? Decode(354, 17481, 2);
        public static string GetText355() => StringCache[355] ?? Decode(355, 17483, 13);
        public static string GetText356() => StringCache[356] ?? Decode(356, 17496, 11);
        public static string GetText357() => StringCache[357] ?? Decode(357, 17507, 2);
        public static string GetText358() => StringCache[358] ?? Decode(358, 17509, 9);
        public static string GetText359() => StringCache[359] ?? Decode(359, 17518, 9);
        public static string GetText360() => StringCache[360] ?? Decode(360, 17527, 6);
        public static string GetText361() => StringCache[361] ?? Decode(361, 17533, 7);
        /// <summary>
        /// Entries 362 to 372 are 10 to 15 bytes each. Their eleven lengths add up to 132, which is
        /// 17672 - 17540.
        /// </summary>
        public static string GetText362() => StringCache[362] ?? Decode(362, 17540, 10);
        public static string GetText363() => StringCache[363] ?? Decode(363, 17550, 10);
        public static string GetText364() => StringCache[364] ?? Decode(364, 17560, 11);
        public static string GetText365() => StringCache[365] ?? Decode(365, 17571, 12);
        public static string GetText366() => StringCache[366] ?? Decode(366, 17583, 14);
        public static string GetText367() => StringCache[367] ?? Decode(367, 17597, 15);
        public static string GetText368() => StringCache[368] ?? Decode(368, 17612, 11);
        public static string GetText369() => StringCache[369] ?? Decode(369, 17623, 12);
        public static string GetText370() => StringCache[370] ?? Decode(370, 17635, 15);
        public static string GetText371() => StringCache[371] ?? Decode(371, 17650, 11);
        public static string GetText372() => StringCache[372] ?? Decode(372, 17661, 11);
        /// <summary>
        /// The last entry: 17672 + 6 = 17678 is the minimum length of StringBytes, and index 373
        /// means StringCache needs 374 slots. An entry appended after it would start at 17678 and
        /// leave existing offsets unchanged. Inserting one in the middle shifts every later offset.
        /// </summary>
        public static string GetText373() => StringCache[373] ?? Decode(373, 17672, 6);
    }
}
