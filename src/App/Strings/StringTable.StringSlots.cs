/*
 * Serves numbered text entries from one packed byte buffer. Each StringSlotN accessor returns
 * StringCache[N] when that entry is non-null; otherwise it passes Decode the slot number, a start
 * offset and a length. Slots 374 to 747 form one unbroken run in which each offset equals the
 * previous offset plus the previous length, ending at 28340. The static constructor sizes
 * StringBytes to exactly that end and StringCache to 748 entries, so every index from 0 to 747
 * exists. The LookupString748 to LookupString768 methods read neither array and return their own
 * method names.
 */
namespace App.Strings;

internal partial class StringTable
{
    /// <summary>
    /// Each accessor returns the cached entry when it is non-null and otherwise calls Decode with
    /// (slot, offset, length). The slot number appears three times on every line: in the method
    /// name, in the StringCache index and as Decode's first argument. All three must stay equal, or
    /// a caller gets text meant for another slot. Offsets are packed back to back, so each entry
    /// starts where the previous one ends. Here slot 374 covers 17678 up to 17683, which is exactly
    /// where slot 375 begins.
    /// </summary>
    public static string StringSlot374() { return StringCache[374] ?? Decode(374, 17678, 5); }
    /// <summary>
    /// Like slot 375, every offset after the first must equal the previous offset plus the previous
    /// length, here 17678 + 5 = 17683. A gap or overlap between neighbours reads the wrong span for
    /// one slot, and no check on this line catches it.
    /// </summary>
    public static string StringSlot375() { return StringCache[375] ?? Decode(375, 17683, 2); }
    /// <summary>
    /// Slot 376 starts at 17685 because slot 375 covers 17683 plus 2 units. Its 6 units end at
    /// 17691, the offset that slot 377 uses.
    /// </summary>
    public static string StringSlot376() { return StringCache[376] ?? Decode(376, 17685, 6); }
    /// <summary>
    /// Slot 377 is a single unit at 17691, so slot 378 starts at 17692.
    /// </summary>
    public static string StringSlot377() { return StringCache[377] ?? Decode(377, 17691, 1); }
    /// <summary>
    /// Slot 378 takes 24 units from 17692 and ends at 17716, so slot 379 must open at 17716.
    /// </summary>
    public static string StringSlot378() { return StringCache[378] ?? Decode(378, 17692, 24); }
    /// <summary>
    /// 17716 + 35 = 17751, which is the offset handed to slot 380 on the next line.
    /// </summary>
    public static string StringSlot379() { return StringCache[379] ?? Decode(379, 17716, 35); }
    /// <summary>
    /// Slot 380 reads 89 units, from 17751 to 17840. Changing this length without moving slot 381
    /// would make the two spans overlap or leave a gap between them.
    /// </summary>
    public static string StringSlot380() { return StringCache[380] ?? Decode(380, 17751, 89); }
    /// <summary>
    /// 17840 + 51 = 17891, the start of slot 382.
    /// </summary>
    public static string StringSlot381() { return StringCache[381] ?? Decode(381, 17840, 51); }
    /// <summary>
    /// Slot 382 is the first span of more than 100 units in this run: 17891 + 101 = 17992, the
    /// start of slot 383.
    /// </summary>
    public static string StringSlot382() { return StringCache[382] ?? Decode(382, 17891, 101); }
    /// <summary>
    /// Slot 383 ends at 17992 + 58 = 18050, where slot 384 begins.
    /// </summary>
    public static string StringSlot383() { return StringCache[383] ?? Decode(383, 17992, 58); }
    public static string StringSlot384() { return StringCache[384] ?? Decode(384, 18050, 72); }
    /// <summary>
    /// 18122 + 53 = 18175, so slot 386 opens at 18175.
    /// </summary>
    public static string StringSlot385() { return StringCache[385] ?? Decode(385, 18122, 53); }
    public static string StringSlot386() { return StringCache[386] ?? Decode(386, 18175, 35); }
    /// <summary>
    /// Slots 387 to 390 are short spans of 4, 4, 5 and 6 units. Their offsets step 18210, 18214,
    /// 18218, 18223, and the run reaches 18229, where the long slot 391 starts.
    /// </summary>
    public static string StringSlot387() { return StringCache[387] ?? Decode(387, 18210, 4); }
    public static string StringSlot388() { return StringCache[388] ?? Decode(388, 18214, 4); }
    public static string StringSlot389() { return StringCache[389] ?? Decode(389, 18218, 5); }
    public static string StringSlot390() { return StringCache[390] ?? Decode(390, 18223, 6); }
    /// <summary>
    /// Slot 391 spans 248 units starting at 18229, so slot 392 must begin at 18229 + 248 = 18477.
    /// </summary>
    public static string StringSlot391() { return StringCache[391] ?? Decode(391, 18229, 248); }
    /// <summary>
    /// Slot 392 picks up at 18477, after the 248-unit slot 391, and runs 70 units to 18547.
    /// </summary>
    public static string StringSlot392() { return StringCache[392] ?? Decode(392, 18477, 70); }
    public static string StringSlot393() { return StringCache[393] ?? Decode(393, 18547, 5); }
    /// <summary>
    /// Slot 394 is 4 units, from 18552 to 18556, between two 5-unit neighbours.
    /// </summary>
    public static string StringSlot394() { return StringCache[394] ?? Decode(394, 18552, 4); }
    public static string StringSlot395() { return StringCache[395] ?? Decode(395, 18556, 5); }
    /// <summary>
    /// 18561 + 57 = 18618, the start given to slot 397.
    /// </summary>
    public static string StringSlot396() { return StringCache[396] ?? Decode(396, 18561, 57); }
    public static string StringSlot397() { return StringCache[397] ?? Decode(397, 18618, 38); }
    public static string StringSlot398() { return StringCache[398] ?? Decode(398, 18656, 81); }
    /// <summary>
    /// Slot 399 ends at 18737 + 50 = 18787, where slot 400 reads its 46 units.
    /// </summary>
    public static string StringSlot399() { return StringCache[399] ?? Decode(399, 18737, 50); }
    public static string StringSlot400() { return StringCache[400] ?? Decode(400, 18787, 46); }
    /// <summary>
    /// Slot 401 covers 18833 to 18846 with 13 units and hands 18846 to the three-unit slot 402.
    /// </summary>
    public static string StringSlot401() { return StringCache[401] ?? Decode(401, 18833, 13); }
    /// <summary>
    /// Slot 402 is only 3 units long, from 18846 to 18849, which is where slot 403 starts.
    /// </summary>
    public static string StringSlot402() { return StringCache[402] ?? Decode(402, 18846, 3); }
    /// <summary>
    /// Slot 403 opens a long stretch of short spans, 2 to 17 units each, that lasts up to slot 458.
    /// Here 18849 + 7 = 18856 for slot 404.
    /// </summary>
    public static string StringSlot403() { return StringCache[403] ?? Decode(403, 18849, 7); }
    public static string StringSlot404() { return StringCache[404] ?? Decode(404, 18856, 9); }
    /// <summary>
    /// Slot 405 runs 8 units from 18865 to 18873.
    /// </summary>
    public static string StringSlot405() { return StringCache[405] ?? Decode(405, 18865, 8); }
    public static string StringSlot406() { return StringCache[406] ?? Decode(406, 18873, 10); }
    public static string StringSlot407() { return StringCache[407] ?? Decode(407, 18883, 9); }
    /// <summary>
    /// 18892 + 13 = 18905, the start of slot 409.
    /// </summary>
    public static string StringSlot408() { return StringCache[408] ?? Decode(408, 18892, 13); }
    public static string StringSlot409() { return StringCache[409] ?? Decode(409, 18905, 10); }
    public static string StringSlot410() { return StringCache[410] ?? Decode(410, 18915, 11); }
    /// <summary>
    /// Slot 411 starts at 18926 with 15 units and ends at 18941, the offset of slot 412.
    /// </summary>
    public static string StringSlot411() { return StringCache[411] ?? Decode(411, 18926, 15); }
    public static string StringSlot412() { return StringCache[412] ?? Decode(412, 18941, 11); }
    /// <summary>
    /// Slot 413 ends at 18952 + 12 = 18964.
    /// </summary>
    public static string StringSlot413() { return StringCache[413] ?? Decode(413, 18952, 12); }
    public static string StringSlot414() { return StringCache[414] ?? Decode(414, 18964, 7); }
    public static string StringSlot415() { return StringCache[415] ?? Decode(415, 18971, 14); }
    /// <summary>
    /// Slot 416 is 9 units, from 18985 to 18994, where the 14-unit slot 417 begins.
    /// </summary>
    public static string StringSlot416() { return StringCache[416] ?? Decode(416, 18985, 9); }
    public static string StringSlot417() { return StringCache[417] ?? Decode(417, 18994, 14); }
    public static string StringSlot418() { return StringCache[418] ?? Decode(418, 19008, 15); }
    public static string StringSlot419() { return StringCache[419] ?? Decode(419, 19023, 10); }
    /// <summary>
    /// Slot 420 covers 19033 to 19040 with 7 units.
    /// </summary>
    public static string StringSlot420() { return StringCache[420] ?? Decode(420, 19033, 7); }
    public static string StringSlot421() { return StringCache[421] ?? Decode(421, 19040, 11); }
    public static string StringSlot422() { return StringCache[422] ?? Decode(422, 19051, 12); }
    public static string StringSlot423() { return StringCache[423] ?? Decode(423, 19063, 11); }
    public static string StringSlot424() { return StringCache[424] ?? Decode(424, 19074, 12); }
    /// <summary>
    /// 19086 + 14 = 19100, the start of slot 426.
    /// </summary>
    public static string StringSlot425() { return StringCache[425] ?? Decode(425, 19086, 14); }
    public static string StringSlot426() { return StringCache[426] ?? Decode(426, 19100, 11); }
    public static string StringSlot427() { return StringCache[427] ?? Decode(427, 19111, 13); }
    /// <summary>
    /// Slot 428 is 6 units from 19124 to 19130. Its length is the first in a sequence that slots
    /// 461 onward repeat.
    /// </summary>
    public static string StringSlot428() { return StringCache[428] ?? Decode(428, 19124, 6); }
    public static string StringSlot429() { return StringCache[429] ?? Decode(429, 19130, 9); }
    public static string StringSlot430() { return StringCache[430] ?? Decode(430, 19139, 9); }
    /// <summary>
    /// Slot 431 takes 5 units from 19148 and ends at 19153.
    /// </summary>
    public static string StringSlot431() { return StringCache[431] ?? Decode(431, 19148, 5); }
    public static string StringSlot432() { return StringCache[432] ?? Decode(432, 19153, 10); }
    public static string StringSlot433() { return StringCache[433] ?? Decode(433, 19163, 11); }
    /// <summary>
    /// 19174 + 12 = 19186, so slot 435 starts there with 4 units.
    /// </summary>
    public static string StringSlot434() { return StringCache[434] ?? Decode(434, 19174, 12); }
    public static string StringSlot435() { return StringCache[435] ?? Decode(435, 19186, 4); }
    public static string StringSlot436() { return StringCache[436] ?? Decode(436, 19190, 8); }
    /// <summary>
    /// Slot 437 is the longest span between slots 403 and 458, covering 17 units from 19198 to
    /// 19215.
    /// </summary>
    public static string StringSlot437() { return StringCache[437] ?? Decode(437, 19198, 17); }
    public static string StringSlot438() { return StringCache[438] ?? Decode(438, 19215, 7); }
    public static string StringSlot439() { return StringCache[439] ?? Decode(439, 19222, 6); }
    /// <summary>
    /// Slot 440 ends at 19228 + 10 = 19238.
    /// </summary>
    public static string StringSlot440() { return StringCache[440] ?? Decode(440, 19228, 10); }
    public static string StringSlot441() { return StringCache[441] ?? Decode(441, 19238, 6); }
    public static string StringSlot442() { return StringCache[442] ?? Decode(442, 19244, 4); }
    /// <summary>
    /// Three units at 19248 end at 19251, the start of slot 444.
    /// </summary>
    public static string StringSlot443() { return StringCache[443] ?? Decode(443, 19248, 3); }
    public static string StringSlot444() { return StringCache[444] ?? Decode(444, 19251, 5); }
    public static string StringSlot445() { return StringCache[445] ?? Decode(445, 19256, 6); }
    public static string StringSlot446() { return StringCache[446] ?? Decode(446, 19262, 4); }
    /// <summary>
    /// Slot 447 is 9 units, from 19266 to 19275. Slot 480 later shares this length.
    /// </summary>
    public static string StringSlot447() { return StringCache[447] ?? Decode(447, 19266, 9); }
    public static string StringSlot448() { return StringCache[448] ?? Decode(448, 19275, 4); }
    public static string StringSlot449() { return StringCache[449] ?? Decode(449, 19279, 9); }
    public static string StringSlot450() { return StringCache[450] ?? Decode(450, 19288, 7); }
    public static string StringSlot451() { return StringCache[451] ?? Decode(451, 19295, 6); }
    /// <summary>
    /// Slot 452 ends at 19301 + 8 = 19309, the offset the two-unit slot 453 starts from.
    /// </summary>
    public static string StringSlot452() { return StringCache[452] ?? Decode(452, 19301, 8); }
    /// <summary>
    /// Slot 453 is two units, from 19309 to 19311, which is where slot 454 begins.
    /// </summary>
    public static string StringSlot453() { return StringCache[453] ?? Decode(453, 19309, 2); }
    /// <summary>
    /// Slots 454 to 458 step through 19311, 19317, 19324, 19330 and 19337 with lengths 6, 7, 6, 7
    /// and 5, closing at 19342.
    /// </summary>
    public static string StringSlot454() { return StringCache[454] ?? Decode(454, 19311, 6); }
    public static string StringSlot455() { return StringCache[455] ?? Decode(455, 19317, 7); }
    /// <summary>
    /// 19324 + 6 = 19330, the start of slot 457.
    /// </summary>
    public static string StringSlot456() { return StringCache[456] ?? Decode(456, 19324, 6); }
    public static string StringSlot457() { return StringCache[457] ?? Decode(457, 19330, 7); }
    public static string StringSlot458() { return StringCache[458] ?? Decode(458, 19337, 5); }
    /// <summary>
    /// Slot 459 breaks the short run with 58 units, from 19342 to 19400. Slot 460 adds 74 more to
    /// reach 19474.
    /// </summary>
    public static string StringSlot459() { return StringCache[459] ?? Decode(459, 19342, 58); }
    public static string StringSlot460() { return StringCache[460] ?? Decode(460, 19400, 74); }
    /// <summary>
    /// From slot 461 to slot 479 the lengths repeat those of slots 428 to 446 one for one (6, 9, 9,
    /// 5, 10 and so on). Each slot still has its own offset, so sharing a length does not make two
    /// slots read the same span.
    /// </summary>
    public static string StringSlot461() { return StringCache[461] ?? Decode(461, 19474, 6); }
    public static string StringSlot462() { return StringCache[462] ?? Decode(462, 19480, 9); }
    public static string StringSlot463() { return StringCache[463] ?? Decode(463, 19489, 9); }
    /// <summary>
    /// Slot 464 runs 5 units from 19498 to 19503, matching slot 431's length.
    /// </summary>
    public static string StringSlot464() { return StringCache[464] ?? Decode(464, 19498, 5); }
    public static string StringSlot465() { return StringCache[465] ?? Decode(465, 19503, 10); }
    public static string StringSlot466() { return StringCache[466] ?? Decode(466, 19513, 11); }
    /// <summary>
    /// 19524 + 12 = 19536, the start of the 4-unit slot 468.
    /// </summary>
    public static string StringSlot467() { return StringCache[467] ?? Decode(467, 19524, 12); }
    public static string StringSlot468() { return StringCache[468] ?? Decode(468, 19536, 4); }
    public static string StringSlot469() { return StringCache[469] ?? Decode(469, 19540, 8); }
    /// <summary>
    /// Slot 470 matches slot 437 at 17 units and covers 19548 to 19565.
    /// </summary>
    public static string StringSlot470() { return StringCache[470] ?? Decode(470, 19548, 17); }
    public static string StringSlot471() { return StringCache[471] ?? Decode(471, 19565, 7); }
    public static string StringSlot472() { return StringCache[472] ?? Decode(472, 19572, 6); }
    public static string StringSlot473() { return StringCache[473] ?? Decode(473, 19578, 10); }
    /// <summary>
    /// Slot 474 ends at 19588 + 6 = 19594.
    /// </summary>
    public static string StringSlot474() { return StringCache[474] ?? Decode(474, 19588, 6); }
    public static string StringSlot475() { return StringCache[475] ?? Decode(475, 19594, 4); }
    public static string StringSlot476() { return StringCache[476] ?? Decode(476, 19598, 3); }
    /// <summary>
    /// Slot 477 runs 5 units from 19601 to 19606.
    /// </summary>
    public static string StringSlot477() { return StringCache[477] ?? Decode(477, 19601, 5); }
    public static string StringSlot478() { return StringCache[478] ?? Decode(478, 19606, 6); }
    public static string StringSlot479() { return StringCache[479] ?? Decode(479, 19612, 4); }
    /// <summary>
    /// Slots 480 and 481 are both 9 units, 19616 to 19625 and 19625 to 19634. The repeat of earlier
    /// lengths stops here, because slot 481 is not the same length as slot 448.
    /// </summary>
    public static string StringSlot480() { return StringCache[480] ?? Decode(480, 19616, 9); }
    public static string StringSlot481() { return StringCache[481] ?? Decode(481, 19625, 9); }
    public static string StringSlot482() { return StringCache[482] ?? Decode(482, 19634, 7); }
    /// <summary>
    /// 19641 + 6 = 19647, the start of the two-unit slot 484.
    /// </summary>
    public static string StringSlot483() { return StringCache[483] ?? Decode(483, 19641, 6); }
    /// <summary>
    /// Slot 484 is two units, from 19647 to 19649, which is where slot 485 begins.
    /// </summary>
    public static string StringSlot484() { return StringCache[484] ?? Decode(484, 19647, 2); }
    /// <summary>
    /// Slots 485 to 489 use lengths 6, 7, 6, 7 and 5, the same sequence as slots 454 to 458, and
    /// end at 19680.
    /// </summary>
    public static string StringSlot485() { return StringCache[485] ?? Decode(485, 19649, 6); }
    public static string StringSlot486() { return StringCache[486] ?? Decode(486, 19655, 7); }
    public static string StringSlot487() { return StringCache[487] ?? Decode(487, 19662, 6); }
    /// <summary>
    /// Slot 488 covers 19668 to 19675 with 7 units.
    /// </summary>
    public static string StringSlot488() { return StringCache[488] ?? Decode(488, 19668, 7); }
    public static string StringSlot489() { return StringCache[489] ?? Decode(489, 19675, 5); }
    public static string StringSlot490() { return StringCache[490] ?? Decode(490, 19680, 6); }
    /// <summary>
    /// Slot 491 spans 19686 to 19691, where the 152-unit slot 492 begins.
    /// </summary>
    public static string StringSlot491() { return StringCache[491] ?? Decode(491, 19686, 5); }
    /// <summary>
    /// Slots 492 to 497 alternate between a long and a short span: 152 and 5, 153 and 5, 158 and 5.
    /// Slot 493 starts at 19691 + 152 = 19843, and slot 495 starts at 19848 + 153 = 20001.
    /// </summary>
    public static string StringSlot492() { return StringCache[492] ?? Decode(492, 19691, 152); }
    /// <summary>
    /// Slot 493 is one of the 5-unit spans between the long ones. It ends at 19848, where slot 494
    /// begins.
    /// </summary>
    public static string StringSlot493() { return StringCache[493] ?? Decode(493, 19843, 5); }
    /// <summary>
    /// Slot 494 is the 153-unit span: 19848 + 153 = 20001.
    /// </summary>
    public static string StringSlot494() { return StringCache[494] ?? Decode(494, 19848, 153); }
    public static string StringSlot495() { return StringCache[495] ?? Decode(495, 20001, 5); }
    /// <summary>
    /// Slot 496 is the longest of the three long spans: 20006 + 158 = 20164. That leaves slot 497
    /// its 5 units starting at 20164.
    /// </summary>
    public static string StringSlot496() { return StringCache[496] ?? Decode(496, 20006, 158); }
    public static string StringSlot497() { return StringCache[497] ?? Decode(497, 20164, 5); }
    /// <summary>
    /// Slot 498 takes 14 units from 20169 to 20183, and slot 499 adds 5 to reach 20188.
    /// </summary>
    public static string StringSlot498() { return StringCache[498] ?? Decode(498, 20169, 14); }
    public static string StringSlot499() { return StringCache[499] ?? Decode(499, 20183, 5); }
    /// <summary>
    /// Slot 500 spans 92 units: 20188 + 92 = 20280, the offset of the first one-unit slot, 501.
    /// </summary>
    public static string StringSlot500() { return StringCache[500] ?? Decode(500, 20188, 92); }
    /// <summary>
    /// Slots 501, 502 and 503 are one-unit spans at 20280, 20281 and 20282. Their offsets therefore
    /// rise by exactly one each, and slot 504 begins at 20283.
    /// </summary>
    public static string StringSlot501() { return StringCache[501] ?? Decode(501, 20280, 1); }
    public static string StringSlot502() { return StringCache[502] ?? Decode(502, 20281, 1); }
    public static string StringSlot503() { return StringCache[503] ?? Decode(503, 20282, 1); }
    /// <summary>
    /// After the three one-unit slots, slot 504 runs 37 units from 20283 to 20320.
    /// </summary>
    public static string StringSlot504() { return StringCache[504] ?? Decode(504, 20283, 37); }
    public static string StringSlot505() { return StringCache[505] ?? Decode(505, 20320, 10); }
    /// <summary>
    /// Slot 506 is exactly 100 units: 20330 + 100 = 20430, the start of slot 507.
    /// </summary>
    public static string StringSlot506() { return StringCache[506] ?? Decode(506, 20330, 100); }
    public static string StringSlot507() { return StringCache[507] ?? Decode(507, 20430, 7); }
    /// <summary>
    /// Slot 508 ends at 20437 + 18 = 20455.
    /// </summary>
    public static string StringSlot508() { return StringCache[508] ?? Decode(508, 20437, 18); }
    public static string StringSlot509() { return StringCache[509] ?? Decode(509, 20455, 14); }
    public static string StringSlot510() { return StringCache[510] ?? Decode(510, 20469, 5); }
    /// <summary>
    /// 20474 + 10 = 20484, which is where the 108-unit slot 512 begins.
    /// </summary>
    public static string StringSlot511() { return StringCache[511] ?? Decode(511, 20474, 10); }
    /// <summary>
    /// Slot 512 reads 108 units, from 20484 to 20592.
    /// </summary>
    public static string StringSlot512() { return StringCache[512] ?? Decode(512, 20484, 108); }
    public static string StringSlot513() { return StringCache[513] ?? Decode(513, 20592, 12); }
    public static string StringSlot514() { return StringCache[514] ?? Decode(514, 20604, 17); }
    /// <summary>
    /// Slot 515 runs 150 units, from 20621 to 20771, where slot 516 starts.
    /// </summary>
    public static string StringSlot515() { return StringCache[515] ?? Decode(515, 20621, 150); }
    public static string StringSlot516() { return StringCache[516] ?? Decode(516, 20771, 11); }
    public static string StringSlot517() { return StringCache[517] ?? Decode(517, 20782, 27); }
    /// <summary>
    /// Slot 518 ends at 20809 + 6 = 20815, the start of the two-unit slot 519.
    /// </summary>
    public static string StringSlot518() { return StringCache[518] ?? Decode(518, 20809, 6); }
    /// <summary>
    /// Slot 519 is two units, from 20815 to 20817, which is where slot 520 begins.
    /// </summary>
    public static string StringSlot519() { return StringCache[519] ?? Decode(519, 20815, 2); }
    /// <summary>
    /// Slot 520 opens at 20817 and runs 11 units to 20828. Every slot from here through 547 stays
    /// between 5 and 29 units.
    /// </summary>
    public static string StringSlot520() { return StringCache[520] ?? Decode(520, 20817, 11); }
    public static string StringSlot521() { return StringCache[521] ?? Decode(521, 20828, 9); }
    public static string StringSlot522() { return StringCache[522] ?? Decode(522, 20837, 8); }
    public static string StringSlot523() { return StringCache[523] ?? Decode(523, 20845, 8); }
    /// <summary>
    /// Slot 524 covers 20853 to 20862 with 9 units.
    /// </summary>
    public static string StringSlot524() { return StringCache[524] ?? Decode(524, 20853, 9); }
    public static string StringSlot525() { return StringCache[525] ?? Decode(525, 20862, 7); }
    public static string StringSlot526() { return StringCache[526] ?? Decode(526, 20869, 11); }
    public static string StringSlot527() { return StringCache[527] ?? Decode(527, 20880, 7); }
    /// <summary>
    /// 20887 + 5 = 20892, the start of slot 529.
    /// </summary>
    public static string StringSlot528() { return StringCache[528] ?? Decode(528, 20887, 5); }
    public static string StringSlot529() { return StringCache[529] ?? Decode(529, 20892, 7); }
    public static string StringSlot530() { return StringCache[530] ?? Decode(530, 20899, 6); }
    public static string StringSlot531() { return StringCache[531] ?? Decode(531, 20905, 12); }
    /// <summary>
    /// Slot 532 runs 27 units, from 20917 to 20944.
    /// </summary>
    public static string StringSlot532() { return StringCache[532] ?? Decode(532, 20917, 27); }
    public static string StringSlot533() { return StringCache[533] ?? Decode(533, 20944, 10); }
    public static string StringSlot534() { return StringCache[534] ?? Decode(534, 20954, 16); }
    /// <summary>
    /// Slot 535 is the longest span from 520 to 547 at 29 units: 20970 + 29 = 20999.
    /// </summary>
    public static string StringSlot535() { return StringCache[535] ?? Decode(535, 20970, 29); }
    public static string StringSlot536() { return StringCache[536] ?? Decode(536, 20999, 21); }
    public static string StringSlot537() { return StringCache[537] ?? Decode(537, 21020, 6); }
    /// <summary>
    /// Slot 538 ends at 21026 + 19 = 21045.
    /// </summary>
    public static string StringSlot538() { return StringCache[538] ?? Decode(538, 21026, 19); }
    public static string StringSlot539() { return StringCache[539] ?? Decode(539, 21045, 9); }
    /// <summary>
    /// Slots 540 and 542 share a length of 23 but sit at 21054 and 21085, with the 8-unit slot 541
    /// between them.
    /// </summary>
    public static string StringSlot540() { return StringCache[540] ?? Decode(540, 21054, 23); }
    public static string StringSlot541() { return StringCache[541] ?? Decode(541, 21077, 8); }
    public static string StringSlot542() { return StringCache[542] ?? Decode(542, 21085, 23); }
    /// <summary>
    /// Slot 543 takes 25 units, from 21108 to 21133.
    /// </summary>
    public static string StringSlot543() { return StringCache[543] ?? Decode(543, 21108, 25); }
    public static string StringSlot544() { return StringCache[544] ?? Decode(544, 21133, 18); }
    /// <summary>
    /// 21151 + 20 = 21171, the start of slot 546.
    /// </summary>
    public static string StringSlot545() { return StringCache[545] ?? Decode(545, 21151, 20); }
    public static string StringSlot546() { return StringCache[546] ?? Decode(546, 21171, 22); }
    /// <summary>
    /// Slot 547 ends at 21193 + 27 = 21220, the start of the 180-unit slot 548.
    /// </summary>
    public static string StringSlot547() { return StringCache[547] ?? Decode(547, 21193, 27); }
    /// <summary>
    /// Slots 548, 549 and 550 are long spans of 180, 117 and 175 units. They chain as 21220 + 180 =
    /// 21400, then 21400 + 117 = 21517, then 21517 + 175 = 21692, which is where slot 551 starts.
    /// </summary>
    public static string StringSlot548() { return StringCache[548] ?? Decode(548, 21220, 180); }
    public static string StringSlot549() { return StringCache[549] ?? Decode(549, 21400, 117); }
    public static string StringSlot550() { return StringCache[550] ?? Decode(550, 21517, 175); }
    /// <summary>
    /// Slot 551 starts at 21692, after the three long spans, and reaches 21742 with 50 units.
    /// </summary>
    public static string StringSlot551() { return StringCache[551] ?? Decode(551, 21692, 50); }
    public static string StringSlot552() { return StringCache[552] ?? Decode(552, 21742, 56); }
    /// <summary>
    /// Slot 553 runs 73 units, from 21798 to 21871.
    /// </summary>
    public static string StringSlot553() { return StringCache[553] ?? Decode(553, 21798, 73); }
    public static string StringSlot554() { return StringCache[554] ?? Decode(554, 21871, 88); }
    /// <summary>
    /// Slots 555 to 558 are 142, 123, 107 and 100 units. Their offsets step 21959, 22101, 22224 and
    /// 22331, and the run ends at 22431.
    /// </summary>
    public static string StringSlot555() { return StringCache[555] ?? Decode(555, 21959, 142); }
    public static string StringSlot556() { return StringCache[556] ?? Decode(556, 22101, 123); }
    /// <summary>
    /// 22224 + 107 = 22331, the start of slot 558.
    /// </summary>
    public static string StringSlot557() { return StringCache[557] ?? Decode(557, 22224, 107); }
    public static string StringSlot558() { return StringCache[558] ?? Decode(558, 22331, 100); }
    /// <summary>
    /// Slot 559 is 4 units, from 22431 to 22435, which leaves 22435 for the two-unit slot 560.
    /// </summary>
    public static string StringSlot559() { return StringCache[559] ?? Decode(559, 22431, 4); }
    /// <summary>
    /// Slot 560 is two units, from 22435 to 22437, which is where slot 561 begins.
    /// </summary>
    public static string StringSlot560() { return StringCache[560] ?? Decode(560, 22435, 2); }
    /// <summary>
    /// Slots 561 and 562 both take 25 units, 22437 to 22462 and 22462 to 22487.
    /// </summary>
    public static string StringSlot561() { return StringCache[561] ?? Decode(561, 22437, 25); }
    public static string StringSlot562() { return StringCache[562] ?? Decode(562, 22462, 25); }
    public static string StringSlot563() { return StringCache[563] ?? Decode(563, 22487, 4); }
    /// <summary>
    /// Slot 564 is 5 units from 22491, ending at 22496, where slot 565 begins.
    /// </summary>
    public static string StringSlot564() { return StringCache[564] ?? Decode(564, 22491, 5); }
    /// <summary>
    /// Slot 565 is two units, from 22496 to 22498. Slot 566 starts there with 105 units and ends at
    /// 22603.
    /// </summary>
    public static string StringSlot565() { return StringCache[565] ?? Decode(565, 22496, 2); }
    public static string StringSlot566() { return StringCache[566] ?? Decode(566, 22498, 105); }
    /// <summary>
    /// From slot 567 to slot 573, one-unit spans alternate with longer ones. Slot 567 sits at
    /// 22603, and slot 568 follows at 22604 with 76 units, ending at 22680, where slot 569 starts.
    /// </summary>
    public static string StringSlot567() { return StringCache[567] ?? Decode(567, 22603, 1); }
    public static string StringSlot568() { return StringCache[568] ?? Decode(568, 22604, 76); }
    public static string StringSlot569() { return StringCache[569] ?? Decode(569, 22680, 1); }
    /// <summary>
    /// Slot 570 follows the one-unit slot 569 at 22681 and runs 64 units to 22745.
    /// </summary>
    public static string StringSlot570() { return StringCache[570] ?? Decode(570, 22681, 64); }
    public static string StringSlot571() { return StringCache[571] ?? Decode(571, 22745, 1); }
    /// <summary>
    /// Slot 572 runs 42 units from 22746 to 22788. Slot 573 then takes the single unit at 22788.
    /// </summary>
    public static string StringSlot572() { return StringCache[572] ?? Decode(572, 22746, 42); }
    public static string StringSlot573() { return StringCache[573] ?? Decode(573, 22788, 1); }
    /// <summary>
    /// Slot 574 ends the alternation of one-unit and longer spans: 22789 + 82 = 22871.
    /// </summary>
    public static string StringSlot574() { return StringCache[574] ?? Decode(574, 22789, 82); }
    /// <summary>
    /// Slots 575 and 576 are both 42 units, 22871 to 22913 and 22913 to 22955.
    /// </summary>
    public static string StringSlot575() { return StringCache[575] ?? Decode(575, 22871, 42); }
    public static string StringSlot576() { return StringCache[576] ?? Decode(576, 22913, 42); }
    /// <summary>
    /// Two 6-unit spans at 22955 and 22961 end at 22967, the start of slot 579.
    /// </summary>
    public static string StringSlot577() { return StringCache[577] ?? Decode(577, 22955, 6); }
    public static string StringSlot578() { return StringCache[578] ?? Decode(578, 22961, 6); }
    /// <summary>
    /// Slot 579 covers 32 units, from 22967 to 22999.
    /// </summary>
    public static string StringSlot579() { return StringCache[579] ?? Decode(579, 22967, 32); }
    public static string StringSlot580() { return StringCache[580] ?? Decode(580, 22999, 18); }
    /// <summary>
    /// Slots 581 and 582 are 4 units each and together cover 23017 to 23025.
    /// </summary>
    public static string StringSlot581() { return StringCache[581] ?? Decode(581, 23017, 4); }
    public static string StringSlot582() { return StringCache[582] ?? Decode(582, 23021, 4); }
    /// <summary>
    /// Slot 583 runs 93 units to 23118, and slot 584 adds 51 to reach 23169.
    /// </summary>
    public static string StringSlot583() { return StringCache[583] ?? Decode(583, 23025, 93); }
    public static string StringSlot584() { return StringCache[584] ?? Decode(584, 23118, 51); }
    public static string StringSlot585() { return StringCache[585] ?? Decode(585, 23169, 4); }
    /// <summary>
    /// Slot 586 ends at 23173 + 12 = 23185, the start of the 377-unit slot 587.
    /// </summary>
    public static string StringSlot586() { return StringCache[586] ?? Decode(586, 23173, 12); }
    /// <summary>
    /// Slot 587 is the longest span in this range at 377 units, covering 23185 up to 23562. Slot
    /// 588 must start at 23562, so shortening or lengthening this entry shifts every following
    /// offset.
    /// </summary>
    public static string StringSlot587() { return StringCache[587] ?? Decode(587, 23185, 377); }
    /// <summary>
    /// Slots 588 to 601 are fourteen consecutive three-unit spans. They run from 23562 to 23562 +
    /// 14 * 3 = 23604, which is where slot 602 begins.
    /// </summary>
    public static string StringSlot588() { return StringCache[588] ?? Decode(588, 23562, 3); }
    /// <summary>
    /// Each offset in this run is 23562 plus three times the slot's distance from 588. For slot 589
    /// that is 23562 + 1 * 3 = 23565.
    /// </summary>
    public static string StringSlot589() { return StringCache[589] ?? Decode(589, 23565, 3); }
    public static string StringSlot590() { return StringCache[590] ?? Decode(590, 23568, 3); }
    /// <summary>
    /// Slot 591 sits three slots after 588: 23562 + 9 = 23571.
    /// </summary>
    public static string StringSlot591() { return StringCache[591] ?? Decode(591, 23571, 3); }
    public static string StringSlot592() { return StringCache[592] ?? Decode(592, 23574, 3); }
    public static string StringSlot593() { return StringCache[593] ?? Decode(593, 23577, 3); }
    public static string StringSlot594() { return StringCache[594] ?? Decode(594, 23580, 3); }
    /// <summary>
    /// Slot 595 sits seven slots after 588: 23562 + 7 * 3 = 23583.
    /// </summary>
    public static string StringSlot595() { return StringCache[595] ?? Decode(595, 23583, 3); }
    public static string StringSlot596() { return StringCache[596] ?? Decode(596, 23586, 3); }
    public static string StringSlot597() { return StringCache[597] ?? Decode(597, 23589, 3); }
    public static string StringSlot598() { return StringCache[598] ?? Decode(598, 23592, 3); }
    public static string StringSlot599() { return StringCache[599] ?? Decode(599, 23595, 3); }
    /// <summary>
    /// Slot 600 sits twelve slots after 588: 23562 + 36 = 23598.
    /// </summary>
    public static string StringSlot600() { return StringCache[600] ?? Decode(600, 23598, 3); }
    /// <summary>
    /// Slot 601 is the last of the three-unit run. Slot 602 breaks the pattern with 5 units at
    /// 23604, so slot 603 starts at 23609.
    /// </summary>
    public static string StringSlot601() { return StringCache[601] ?? Decode(601, 23601, 3); }
    public static string StringSlot602() { return StringCache[602] ?? Decode(602, 23604, 5); }
    /// <summary>
    /// Slot 603 covers 23609 to 23611 with 2 units.
    /// </summary>
    public static string StringSlot603() { return StringCache[603] ?? Decode(603, 23609, 2); }
    /// <summary>
    /// Slot 604 is a single unit at 23611, so slot 605 starts at 23612.
    /// </summary>
    public static string StringSlot604() { return StringCache[604] ?? Decode(604, 23611, 1); }
    /// <summary>
    /// Slots 605 to 607 are 2, 3 and 3 units long. They start at 23612, 23614 and 23617 and end at
    /// 23620.
    /// </summary>
    public static string StringSlot605() { return StringCache[605] ?? Decode(605, 23612, 2); }
    public static string StringSlot606() { return StringCache[606] ?? Decode(606, 23614, 3); }
    public static string StringSlot607() { return StringCache[607] ?? Decode(607, 23617, 3); }
    /// <summary>
    /// Slot 608 is a single unit at 23620, and slot 609 begins at 23621 with 7 units.
    /// </summary>
    public static string StringSlot608() { return StringCache[608] ?? Decode(608, 23620, 1); }
    /// <summary>
    /// Slot 609 ends at 23621 + 7 = 23628, where the one-unit slot 610 sits.
    /// </summary>
    public static string StringSlot609() { return StringCache[609] ?? Decode(609, 23621, 7); }
    /// <summary>
    /// Slot 610 is a single unit at 23628, so slot 611 starts at 23629.
    /// </summary>
    public static string StringSlot610() { return StringCache[610] ?? Decode(610, 23628, 1); }
    /// <summary>
    /// Slots 611 to 623 are thirteen consecutive three-unit spans. They run from 23629 to 23629 +
    /// 13 * 3 = 23668, which is where slot 624 begins.
    /// </summary>
    public static string StringSlot611() { return StringCache[611] ?? Decode(611, 23629, 3); }
    /// <summary>
    /// Offsets here are 23629 plus 3 times the distance from slot 611, so slot 612 is at 23629 + 3
    /// = 23632.
    /// </summary>
    public static string StringSlot612() { return StringCache[612] ?? Decode(612, 23632, 3); }
    public static string StringSlot613() { return StringCache[613] ?? Decode(613, 23635, 3); }
    /// <summary>
    /// Slot 614 is three slots in: 23629 + 9 = 23638.
    /// </summary>
    public static string StringSlot614() { return StringCache[614] ?? Decode(614, 23638, 3); }
    public static string StringSlot615() { return StringCache[615] ?? Decode(615, 23641, 3); }
    public static string StringSlot616() { return StringCache[616] ?? Decode(616, 23644, 3); }
    public static string StringSlot617() { return StringCache[617] ?? Decode(617, 23647, 3); }
    /// <summary>
    /// Slot 618 is seven slots in: 23629 + 21 = 23650.
    /// </summary>
    public static string StringSlot618() { return StringCache[618] ?? Decode(618, 23650, 3); }
    public static string StringSlot619() { return StringCache[619] ?? Decode(619, 23653, 3); }
    public static string StringSlot620() { return StringCache[620] ?? Decode(620, 23656, 3); }
    public static string StringSlot621() { return StringCache[621] ?? Decode(621, 23659, 3); }
    public static string StringSlot622() { return StringCache[622] ?? Decode(622, 23662, 3); }
    /// <summary>
    /// Slot 623 is the thirteenth span: 23629 + 12 * 3 = 23665, and it ends at 23668.
    /// </summary>
    public static string StringSlot623() { return StringCache[623] ?? Decode(623, 23665, 3); }
    /// <summary>
    /// Slots 624 to 628 each span 6 units: 23668, 23674, 23680, 23686 and 23692. Slot 629 then
    /// starts at 23692 + 6 = 23698 and is 7 units long.
    /// </summary>
    public static string StringSlot624() { return StringCache[624] ?? Decode(624, 23668, 6); }
    /// <summary>
    /// Slot 625 is the second 6-unit span: 23668 + 6 = 23674.
    /// </summary>
    public static string StringSlot625() { return StringCache[625] ?? Decode(625, 23674, 6); }
    public static string StringSlot626() { return StringCache[626] ?? Decode(626, 23680, 6); }
    public static string StringSlot627() { return StringCache[627] ?? Decode(627, 23686, 6); }
    public static string StringSlot628() { return StringCache[628] ?? Decode(628, 23692, 6); }
    /// <summary>
    /// Slot 629 runs from 23698 to 23705, the start of the two-unit trio 630 to 632.
    /// </summary>
    public static string StringSlot629() { return StringCache[629] ?? Decode(629, 23698, 7); }
    /// <summary>
    /// Slots 630, 631 and 632 are two units each, at 23705, 23707 and 23709. Slot 633 therefore
    /// begins at 23711.
    /// </summary>
    public static string StringSlot630() { return StringCache[630] ?? Decode(630, 23705, 2); }
    public static string StringSlot631() { return StringCache[631] ?? Decode(631, 23707, 2); }
    public static string StringSlot632() { return StringCache[632] ?? Decode(632, 23709, 2); }
    /// <summary>
    /// Slot 633 at 23711 with 6 units and slot 634 with 5 units carry the chain to 23722.
    /// </summary>
    public static string StringSlot633() { return StringCache[633] ?? Decode(633, 23711, 6); }
    public static string StringSlot634() { return StringCache[634] ?? Decode(634, 23717, 5); }
    /// <summary>
    /// Slots 635 to 639 each span 5 units, running from 23722 to 23747, which is where slot 640
    /// starts.
    /// </summary>
    public static string StringSlot635() { return StringCache[635] ?? Decode(635, 23722, 5); }
    /// <summary>
    /// Within the five-unit run each offset is 23722 plus 5 per step: slot 636 is at 23727, and
    /// slot 639 is at 23722 + 20 = 23742.
    /// </summary>
    public static string StringSlot636() { return StringCache[636] ?? Decode(636, 23727, 5); }
    public static string StringSlot637() { return StringCache[637] ?? Decode(637, 23732, 5); }
    public static string StringSlot638() { return StringCache[638] ?? Decode(638, 23737, 5); }
    public static string StringSlot639() { return StringCache[639] ?? Decode(639, 23742, 5); }
    /// <summary>
    /// Slot 640 spans 9 units, from 23747 to 23756.
    /// </summary>
    public static string StringSlot640() { return StringCache[640] ?? Decode(640, 23747, 9); }
    /// <summary>
    /// Slots 641 and 642 are 4 units each and cover 23756 to 23764.
    /// </summary>
    public static string StringSlot641() { return StringCache[641] ?? Decode(641, 23756, 4); }
    public static string StringSlot642() { return StringCache[642] ?? Decode(642, 23760, 4); }
    public static string StringSlot643() { return StringCache[643] ?? Decode(643, 23764, 9); }
    public static string StringSlot644() { return StringCache[644] ?? Decode(644, 23773, 9); }
    /// <summary>
    /// Slot 645 takes 12 units, from 23782 to 23794.
    /// </summary>
    public static string StringSlot645() { return StringCache[645] ?? Decode(645, 23782, 12); }
    public static string StringSlot646() { return StringCache[646] ?? Decode(646, 23794, 10); }
    /// <summary>
    /// 23804 + 13 = 23817, the start of slot 648.
    /// </summary>
    public static string StringSlot647() { return StringCache[647] ?? Decode(647, 23804, 13); }
    public static string StringSlot648() { return StringCache[648] ?? Decode(648, 23817, 12); }
    public static string StringSlot649() { return StringCache[649] ?? Decode(649, 23829, 10); }
    public static string StringSlot650() { return StringCache[650] ?? Decode(650, 23839, 7); }
    /// <summary>
    /// Slot 651 ends at 23846 + 11 = 23857.
    /// </summary>
    public static string StringSlot651() { return StringCache[651] ?? Decode(651, 23846, 11); }
    public static string StringSlot652() { return StringCache[652] ?? Decode(652, 23857, 15); }
    public static string StringSlot653() { return StringCache[653] ?? Decode(653, 23872, 9); }
    /// <summary>
    /// Slot 654 ends at 23881 + 16 = 23897, and slot 655 runs 57 more units to 23954.
    /// </summary>
    public static string StringSlot654() { return StringCache[654] ?? Decode(654, 23881, 16); }
    public static string StringSlot655() { return StringCache[655] ?? Decode(655, 23897, 57); }
    /// <summary>
    /// Slot 656 spans 172 units from 23954, and slot 657 starts at 23954 + 172 = 24126.
    /// </summary>
    public static string StringSlot656() { return StringCache[656] ?? Decode(656, 23954, 172); }
    /// <summary>
    /// Slot 657 follows the 172-unit slot 656 at 24126 and ends at 24171.
    /// </summary>
    public static string StringSlot657() { return StringCache[657] ?? Decode(657, 24126, 45); }
    public static string StringSlot658() { return StringCache[658] ?? Decode(658, 24171, 40); }
    /// <summary>
    /// Slot 659 is 100 units, from 24211 to 24311.
    /// </summary>
    public static string StringSlot659() { return StringCache[659] ?? Decode(659, 24211, 100); }
    public static string StringSlot660() { return StringCache[660] ?? Decode(660, 24311, 53); }
    /// <summary>
    /// 24364 + 38 = 24402, the start of slot 662.
    /// </summary>
    public static string StringSlot661() { return StringCache[661] ?? Decode(661, 24364, 38); }
    public static string StringSlot662() { return StringCache[662] ?? Decode(662, 24402, 34); }
    /// <summary>
    /// Slot 663 spans 110 units, from 24436 to 24546.
    /// </summary>
    public static string StringSlot663() { return StringCache[663] ?? Decode(663, 24436, 110); }
    public static string StringSlot664() { return StringCache[664] ?? Decode(664, 24546, 45); }
    /// <summary>
    /// Slot 665 ends at 24591 + 46 = 24637.
    /// </summary>
    public static string StringSlot665() { return StringCache[665] ?? Decode(665, 24591, 46); }
    public static string StringSlot666() { return StringCache[666] ?? Decode(666, 24637, 53); }
    /// <summary>
    /// Slot 667 spans 133 units, from 24690 to 24823.
    /// </summary>
    public static string StringSlot667() { return StringCache[667] ?? Decode(667, 24690, 133); }
    public static string StringSlot668() { return StringCache[668] ?? Decode(668, 24823, 77); }
    /// <summary>
    /// Slot 669 covers 19 units, from 24900 to 24919.
    /// </summary>
    public static string StringSlot669() { return StringCache[669] ?? Decode(669, 24900, 19); }
    public static string StringSlot670() { return StringCache[670] ?? Decode(670, 24919, 11); }
    /// <summary>
    /// Slot 671 is 3 units, from 24930 to 24933. Slot 672 then runs 68 units to 25001.
    /// </summary>
    public static string StringSlot671() { return StringCache[671] ?? Decode(671, 24930, 3); }
    public static string StringSlot672() { return StringCache[672] ?? Decode(672, 24933, 68); }
    /// <summary>
    /// Slot 673 spans 254 units, from 25001 to 25255, and slot 674 starts exactly there. Slot 674
    /// is 128 units long and ends at 25383, where slot 675 begins.
    /// </summary>
    public static string StringSlot673() { return StringCache[673] ?? Decode(673, 25001, 254); }
    public static string StringSlot674() { return StringCache[674] ?? Decode(674, 25255, 128); }
    /// <summary>
    /// After the 254-unit and 128-unit spans, slot 675 takes 28 units, from 25383 to 25411.
    /// </summary>
    public static string StringSlot675() { return StringCache[675] ?? Decode(675, 25383, 28); }
    public static string StringSlot676() { return StringCache[676] ?? Decode(676, 25411, 4); }
    public static string StringSlot677() { return StringCache[677] ?? Decode(677, 25415, 10); }
    public static string StringSlot678() { return StringCache[678] ?? Decode(678, 25425, 27); }
    /// <summary>
    /// Slot 679 spans 129 units, from 25452 to 25581.
    /// </summary>
    public static string StringSlot679() { return StringCache[679] ?? Decode(679, 25452, 129); }
    public static string StringSlot680() { return StringCache[680] ?? Decode(680, 25581, 13); }
    public static string StringSlot681() { return StringCache[681] ?? Decode(681, 25594, 65); }
    /// <summary>
    /// 25659 + 16 = 25675, the start of slot 683.
    /// </summary>
    public static string StringSlot682() { return StringCache[682] ?? Decode(682, 25659, 16); }
    public static string StringSlot683() { return StringCache[683] ?? Decode(683, 25675, 21); }
    public static string StringSlot684() { return StringCache[684] ?? Decode(684, 25696, 9); }
    /// <summary>
    /// Slot 685 ends at 25705 + 13 = 25718.
    /// </summary>
    public static string StringSlot685() { return StringCache[685] ?? Decode(685, 25705, 13); }
    public static string StringSlot686() { return StringCache[686] ?? Decode(686, 25718, 14); }
    /// <summary>
    /// Slot 687 covers 88 units, from 25732 to 25820.
    /// </summary>
    public static string StringSlot687() { return StringCache[687] ?? Decode(687, 25732, 88); }
    public static string StringSlot688() { return StringCache[688] ?? Decode(688, 25820, 19); }
    /// <summary>
    /// Slot 689 runs 76 units to 25915, where the 5-unit slot 690 begins.
    /// </summary>
    public static string StringSlot689() { return StringCache[689] ?? Decode(689, 25839, 76); }
    public static string StringSlot690() { return StringCache[690] ?? Decode(690, 25915, 5); }
    public static string StringSlot691() { return StringCache[691] ?? Decode(691, 25920, 20); }
    /// <summary>
    /// Slot 692 is 100 units, from 25940 to 26040. Slots 693 to 695 then shrink by one unit each:
    /// 41, 40 and 39.
    /// </summary>
    public static string StringSlot692() { return StringCache[692] ?? Decode(692, 25940, 100); }
    public static string StringSlot693() { return StringCache[693] ?? Decode(693, 26040, 41); }
    /// <summary>
    /// 26081 + 40 = 26121, the start of slot 695.
    /// </summary>
    public static string StringSlot694() { return StringCache[694] ?? Decode(694, 26081, 40); }
    public static string StringSlot695() { return StringCache[695] ?? Decode(695, 26121, 39); }
    /// <summary>
    /// Slot 696 ends at 26160 + 15 = 26175, the start of the 212-unit slot 697.
    /// </summary>
    public static string StringSlot696() { return StringCache[696] ?? Decode(696, 26160, 15); }
    /// <summary>
    /// Slot 697 spans 212 units from 26175, and slot 698 starts at 26175 + 212 = 26387.
    /// </summary>
    public static string StringSlot697() { return StringCache[697] ?? Decode(697, 26175, 212); }
    /// <summary>
    /// Slot 698 picks up at 26387 and runs 99 units to 26486.
    /// </summary>
    public static string StringSlot698() { return StringCache[698] ?? Decode(698, 26387, 99); }
    public static string StringSlot699() { return StringCache[699] ?? Decode(699, 26486, 6); }
    public static string StringSlot700() { return StringCache[700] ?? Decode(700, 26492, 3); }
    /// <summary>
    /// Slot 701 takes 73 units, from 26495 to 26568.
    /// </summary>
    public static string StringSlot701() { return StringCache[701] ?? Decode(701, 26495, 73); }
    public static string StringSlot702() { return StringCache[702] ?? Decode(702, 26568, 42); }
    public static string StringSlot703() { return StringCache[703] ?? Decode(703, 26610, 80); }
    /// <summary>
    /// Slot 704 covers 6 units, from 26690 to 26696.
    /// </summary>
    public static string StringSlot704() { return StringCache[704] ?? Decode(704, 26690, 6); }
    public static string StringSlot705() { return StringCache[705] ?? Decode(705, 26696, 11); }
    public static string StringSlot706() { return StringCache[706] ?? Decode(706, 26707, 7); }
    /// <summary>
    /// Slots 707 and 708 are both 13 units, 26714 to 26727 and 26727 to 26740.
    /// </summary>
    public static string StringSlot707() { return StringCache[707] ?? Decode(707, 26714, 13); }
    public static string StringSlot708() { return StringCache[708] ?? Decode(708, 26727, 13); }
    public static string StringSlot709() { return StringCache[709] ?? Decode(709, 26740, 25); }
    /// <summary>
    /// Slot 710 ends at 26765 + 79 = 26844.
    /// </summary>
    public static string StringSlot710() { return StringCache[710] ?? Decode(710, 26765, 79); }
    public static string StringSlot711() { return StringCache[711] ?? Decode(711, 26844, 36); }
    /// <summary>
    /// Slot 712 spans 115 units, from 26880 to 26995, where slot 713 starts.
    /// </summary>
    public static string StringSlot712() { return StringCache[712] ?? Decode(712, 26880, 115); }
    /// <summary>
    /// Slot 713 spans 244 units from 26995, and slot 714 starts at 26995 + 244 = 27239.
    /// </summary>
    public static string StringSlot713() { return StringCache[713] ?? Decode(713, 26995, 244); }
    /// <summary>
    /// Slots 714 to 718 are 55, 67, 72, 73 and 83 units. Their offsets step 27239, 27294, 27361,
    /// 27433 and 27506, and the run ends at 27589.
    /// </summary>
    public static string StringSlot714() { return StringCache[714] ?? Decode(714, 27239, 55); }
    public static string StringSlot715() { return StringCache[715] ?? Decode(715, 27294, 67); }
    public static string StringSlot716() { return StringCache[716] ?? Decode(716, 27361, 72); }
    /// <summary>
    /// 27433 + 73 = 27506, the start of slot 718.
    /// </summary>
    public static string StringSlot717() { return StringCache[717] ?? Decode(717, 27433, 73); }
    public static string StringSlot718() { return StringCache[718] ?? Decode(718, 27506, 83); }
    /// <summary>
    /// Slots 719 to 727 alternate two-unit spans with longer ones. For example, slot 719 covers
    /// 27589 to 27591, and slot 720 then covers 27591 + 34 = 27625, where slot 721 starts.
    /// </summary>
    public static string StringSlot719() { return StringCache[719] ?? Decode(719, 27589, 2); }
    public static string StringSlot720() { return StringCache[720] ?? Decode(720, 27591, 34); }
    public static string StringSlot721() { return StringCache[721] ?? Decode(721, 27625, 2); }
    /// <summary>
    /// Slot 722 takes 64 units, from 27627 to 27691, the offset of the two-unit slot 723.
    /// </summary>
    public static string StringSlot722() { return StringCache[722] ?? Decode(722, 27627, 64); }
    public static string StringSlot723() { return StringCache[723] ?? Decode(723, 27691, 2); }
    /// <summary>
    /// Slot 724 runs 33 units, from 27693 to 27726.
    /// </summary>
    public static string StringSlot724() { return StringCache[724] ?? Decode(724, 27693, 33); }
    public static string StringSlot725() { return StringCache[725] ?? Decode(725, 27726, 2); }
    /// <summary>
    /// Slot 726 ends at 27728 + 49 = 27777. The last two-unit span, slot 727, ends at 27779.
    /// </summary>
    public static string StringSlot726() { return StringCache[726] ?? Decode(726, 27728, 49); }
    public static string StringSlot727() { return StringCache[727] ?? Decode(727, 27777, 2); }
    /// <summary>
    /// Slots 728 and 729 take 11 and 13 units and reach 27803, the position of the one-unit slot
    /// 730.
    /// </summary>
    public static string StringSlot728() { return StringCache[728] ?? Decode(728, 27779, 11); }
    public static string StringSlot729() { return StringCache[729] ?? Decode(729, 27790, 13); }
    /// <summary>
    /// Slot 730 is a single unit at 27803, so slot 731 starts at 27804.
    /// </summary>
    public static string StringSlot730() { return StringCache[730] ?? Decode(730, 27803, 1); }
    /// <summary>
    /// Slot 731 begins at 27804 and runs 40 units to 27844.
    /// </summary>
    public static string StringSlot731() { return StringCache[731] ?? Decode(731, 27804, 40); }
    public static string StringSlot732() { return StringCache[732] ?? Decode(732, 27844, 54); }
    public static string StringSlot733() { return StringCache[733] ?? Decode(733, 27898, 30); }
    public static string StringSlot734() { return StringCache[734] ?? Decode(734, 27928, 10); }
    /// <summary>
    /// Slot 735 spans 135 units, from 27938 to 28073.
    /// </summary>
    public static string StringSlot735() { return StringCache[735] ?? Decode(735, 27938, 135); }
    public static string StringSlot736() { return StringCache[736] ?? Decode(736, 28073, 5); }
    public static string StringSlot737() { return StringCache[737] ?? Decode(737, 28078, 9); }
    public static string StringSlot738() { return StringCache[738] ?? Decode(738, 28087, 19); }
    public static string StringSlot739() { return StringCache[739] ?? Decode(739, 28106, 16); }
    /// <summary>
    /// Slot 740 covers 109 units, from 28122 to 28231.
    /// </summary>
    public static string StringSlot740() { return StringCache[740] ?? Decode(740, 28122, 109); }
    public static string StringSlot741() { return StringCache[741] ?? Decode(741, 28231, 15); }
    /// <summary>
    /// 28246 + 19 = 28265, the start of slot 743.
    /// </summary>
    public static string StringSlot742() { return StringCache[742] ?? Decode(742, 28246, 19); }
    public static string StringSlot743() { return StringCache[743] ?? Decode(743, 28265, 13); }
    /// <summary>
    /// Slot 744 ends at 28278 + 20 = 28298.
    /// </summary>
    public static string StringSlot744() { return StringCache[744] ?? Decode(744, 28278, 20); }
    public static string StringSlot745() { return StringCache[745] ?? Decode(745, 28298, 18); }
    /// <summary>
    /// Slot 746 ends at 28316 + 12 = 28328, the offset slot 747 starts from.
    /// </summary>
    public static string StringSlot746() { return StringCache[746] ?? Decode(746, 28316, 12); }
    /// <summary>
    /// This is the last slot in this part of the table and ends at 28328 + 12 = 28340. Slots 374
    /// through 747 together span 28340 - 17678 = 10662 units of packed data. Any change to one
    /// length here moves every later offset and the end of this range.
    /// </summary>
    public static string StringSlot747() { return StringCache[747] ?? Decode(747, 28328, 12); }

    /// <summary>
    /// The data block is not in the project. A placeholder of filler bytes reaches the end of slot
    /// 747 (28340), so every getter returns filler text of its slot's length.
    /// </summary>
    static StringTable()
    {
        // The size 28340 equals the end of slot 747 (28328 + 12), so the last span reads up to the
        // final byte. A longer slot 747, or a new slot after it, would reach past the array unless
        // this size grows with it. The runtime runs this constructor once, before any static
        // member of the class is first used, so both arrays exist before any accessor reads them.
        StringBytes = new byte[28340];
        // Every byte is set to the code of the underscore character, so any span read from this
        // buffer holds that single value repeated.
        Array.Fill(StringBytes, (byte)'_');
        // 748 entries give indices 0 to 747, one for each slot number up to StringSlot747. A new
        // array holds only nulls, so any accessor whose entry stays null falls through to Decode.
        StringCache = new string[748];
        // Neutral placeholder: the amount parser's culture (310) is the invariant culture.
        StringCache[310] = "";
    }

    /// <summary>
    /// Returns the text LookupString748, the method's own name as nameof yields it. It reads
    /// neither StringCache nor StringBytes, so it never touches index 748, which is one past the
    /// end of the 748-entry cache.
    /// </summary>
    public static string LookupString748() => nameof(LookupString748);
    /// <summary>
    /// Returns its own identifier in the same way. The number in the name is not used as an index
    /// into any array.
    /// </summary>
    public static string LookupString749() => nameof(LookupString749);
    public static string LookupString750() => nameof(LookupString750);
    public static string LookupString751() => nameof(LookupString751);
    public static string LookupString752() => nameof(LookupString752);
    /// <summary>
    /// Because nameof follows the identifier, renaming this method also changes the text it
    /// returns.
    /// </summary>
    public static string LookupString753() => nameof(LookupString753);
    public static string LookupString754() => nameof(LookupString754);
    public static string LookupString755() => nameof(LookupString755);
    public static string LookupString756() => nameof(LookupString756);
    public static string LookupString757() => nameof(LookupString757);
    /// <summary>
    /// Returns the name LookupString758. No offset, length or cache entry is involved.
    /// </summary>
    public static string LookupString758() => nameof(LookupString758);
    public static string LookupString759() => nameof(LookupString759);
    public static string LookupString760() => nameof(LookupString760);
    public static string LookupString761() => nameof(LookupString761);
    public static string LookupString762() => nameof(LookupString762);
    /// <summary>
    /// Like the others in this run, the result is fixed when the code is compiled and is the same
    /// on every call.
    /// </summary>
    public static string LookupString763() => nameof(LookupString763);
    public static string LookupString764() => nameof(LookupString764);
    public static string LookupString765() => nameof(LookupString765);
    public static string LookupString766() => nameof(LookupString766);
    public static string LookupString767() => nameof(LookupString767);
    /// <summary>
    /// The last of the run returns LookupString768. None of these methods calls Decode or reads the
    /// packed buffer.
    /// </summary>
    public static string LookupString768() => nameof(LookupString768);
}
