/*
 * Returns text entries 748 to 976 by index, with one static getter per entry. Each getter reads
 * CachedStrings at its own index and calls DecodeString only when that slot is null. The three
 * DecodeString arguments are the index, a start position and a length. The ranges sit end to end
 * with no gap or overlap: each start equals the previous start plus the previous length, running
 * from 16592 for entry 748 up to 21079 after entry 976. The getters share no state in this code
 * except CachedStrings, and none of them needs another to be called first.
 */
namespace App.Localization {
    internal partial class StringTable {
        /// <summary>
        /// The number in the getter's name, the CachedStrings index and the first DecodeString
        /// argument are the same value in every getter here. When adding or renumbering an entry,
        /// change all three together, or the cached slot and the decoded range will belong to
        /// different entries.
        /// </summary>
        public static string GetString748() {
            // The `??` operator reads CachedStrings[748] once and returns it unchanged when it is
            // non-null, so DecodeString is skipped. When the slot is null, the result of
            // DecodeString(748, 16592, 15) is returned instead. Start 16592 plus length 15 gives
            // 16607, which is exactly where entry 749 starts.
            return CachedStrings[748] ?? DecodeString(748, 16592, 15);
        }

        public static string GetString749() {
            // Entry 749 covers the eight positions 16607 to 16614. The sum 16607 + 8 = 16615 is
            // the start of entry 750, so changing this length alone would overlap or leave a gap
            // with the next range unless every later start moved by the same amount.
            return CachedStrings[749] ?? DecodeString(749, 16607, 8);
        }

        public static string GetString750() {
            // Entry 750 starts at 16615 with length 42, so it ends at 16656 and the next free
            // position is 16657. Entry 751 uses that start.
            return CachedStrings[750] ?? DecodeString(750, 16615, 42);
        }

        public static string GetString751() {
            return CachedStrings[751] ?? DecodeString(751, 16657, 8);
        }

        public static string GetString752() {
            // Entry 752 has the largest length in this range, 89, covering 16665 through 16753.
            // Its successor starts at 16665 + 89 = 16754, so the long entries follow the same
            // end-to-end rule as the short ones.
            return CachedStrings[752] ?? DecodeString(752, 16665, 89);
        }

        public static string GetString753() {
            return CachedStrings[753] ?? DecodeString(753, 16754, 19);
        }

        public static string GetString754() {
            return CachedStrings[754] ?? DecodeString(754, 16773, 16);
        }

        public static string GetString755() {
            return CachedStrings[755] ?? DecodeString(755, 16789, 19);
        }

        public static string GetString756() {
            return CachedStrings[756] ?? DecodeString(756, 16808, 19);
        }

        public static string GetString757() {
            return CachedStrings[757] ?? DecodeString(757, 16827, 18);
        }

        public static string GetString758() {
            return CachedStrings[758] ?? DecodeString(758, 16845, 18);
        }

        public static string GetString759() {
            // Entries 759 and 760 both have length 5. Their starts still differ, 16863 and 16868,
            // because each start adds the previous length. Equal lengths never mean shared
            // positions here.
            return CachedStrings[759] ?? DecodeString(759, 16863, 5);
        }

        public static string GetString760() {
            return CachedStrings[760] ?? DecodeString(760, 16868, 5);
        }

        public static string GetString761() {
            // Entry 761 begins at 16873, which is 16868 + 5 from entry 760. Its 50 positions carry
            // the chain to 16923, the start of entry 762.
            return CachedStrings[761] ?? DecodeString(761, 16873, 50);
        }

        public static string GetString762() {
            return CachedStrings[762] ?? DecodeString(762, 16923, 24);
        }

        public static string GetString763() {
            return CachedStrings[763] ?? DecodeString(763, 16947, 7);
        }

        public static string GetString764() {
            return CachedStrings[764] ?? DecodeString(764, 16954, 42);
        }

        public static string GetString765() {
            return CachedStrings[765] ?? DecodeString(765, 16996, 18);
        }

        public static string GetString766() {
            return CachedStrings[766] ?? DecodeString(766, 17014, 7);
        }

        public static string GetString767() {
            // Entry 767 spans 49 positions from 17021, ending at 17069. Entry 768 therefore starts
            // at 17070 with length 12.
            return CachedStrings[767] ?? DecodeString(767, 17021, 49);
        }

        public static string GetString768() {
            return CachedStrings[768] ?? DecodeString(768, 17070, 12);
        }

        public static string GetString769() {
            return CachedStrings[769] ?? DecodeString(769, 17082, 7);
        }

        public static string GetString770() {
            return CachedStrings[770] ?? DecodeString(770, 17089, 50);
        }

        public static string GetString771() {
            return CachedStrings[771] ?? DecodeString(771, 17139, 12);
        }

        public static string GetString772() {
            return CachedStrings[772] ?? DecodeString(772, 17151, 8);
        }

        public static string GetString773() {
            // Entry 773 is one of the longer ranges at 76 positions, from 17159 through 17234. The
            // next getter passes 17235 = 17159 + 76.
            return CachedStrings[773] ?? DecodeString(773, 17159, 76);
        }

        public static string GetString774() {
            return CachedStrings[774] ?? DecodeString(774, 17235, 7);
        }

        public static string GetString775() {
            return CachedStrings[775] ?? DecodeString(775, 17242, 55);
        }

        public static string GetString776() {
            return CachedStrings[776] ?? DecodeString(776, 17297, 17);
        }

        public static string GetString777() {
            return CachedStrings[777] ?? DecodeString(777, 17314, 8);
        }

        public static string GetString778() {
            // Entry 778 takes 51 positions starting at 17322. The total 17322 + 51 = 17373 feeds
            // entry 779, which is only 6 long.
            return CachedStrings[778] ?? DecodeString(778, 17322, 51);
        }

        public static string GetString779() {
            return CachedStrings[779] ?? DecodeString(779, 17373, 6);
        }

        public static string GetString780() {
            // Entry 780 has length 1, the smallest length used in this range, so DecodeString gets
            // a one-position span at 17379. Entry 781 begins immediately after, at 17380. No
            // getter here passes a length of zero.
            return CachedStrings[780] ?? DecodeString(780, 17379, 1);
        }

        public static string GetString781() {
            return CachedStrings[781] ?? DecodeString(781, 17380, 9);
        }

        public static string GetString782() {
            return CachedStrings[782] ?? DecodeString(782, 17389, 27);
        }

        public static string GetString783() {
            return CachedStrings[783] ?? DecodeString(783, 17416, 12);
        }

        public static string GetString784() {
            return CachedStrings[784] ?? DecodeString(784, 17428, 9);
        }

        public static string GetString785() {
            return CachedStrings[785] ?? DecodeString(785, 17437, 21);
        }

        public static string GetString786() {
            // Entries 786, 787, 789 and 790 all have length 9. Their starts 17458, 17467, 17496
            // and 17505 step by 9, except across entry 788, whose length of 20 moves 17476 to
            // 17496.
            return CachedStrings[786] ?? DecodeString(786, 17458, 9);
        }

        public static string GetString787() {
            return CachedStrings[787] ?? DecodeString(787, 17467, 9);
        }

        public static string GetString788() {
            return CachedStrings[788] ?? DecodeString(788, 17476, 20);
        }

        public static string GetString789() {
            return CachedStrings[789] ?? DecodeString(789, 17496, 9);
        }

        public static string GetString790() {
            return CachedStrings[790] ?? DecodeString(790, 17505, 9);
        }

        public static string GetString791() {
            return CachedStrings[791] ?? DecodeString(791, 17514, 18);
        }

        public static string GetString792() {
            return CachedStrings[792] ?? DecodeString(792, 17532, 10);
        }

        public static string GetString793() {
            return CachedStrings[793] ?? DecodeString(793, 17542, 9);
        }

        public static string GetString794() {
            return CachedStrings[794] ?? DecodeString(794, 17551, 27);
        }

        public static string GetString795() {
            return CachedStrings[795] ?? DecodeString(795, 17578, 10);
        }

        public static string GetString796() {
            return CachedStrings[796] ?? DecodeString(796, 17588, 9);
        }

        public static string GetString797() {
            return CachedStrings[797] ?? DecodeString(797, 17597, 23);
        }

        public static string GetString798() {
            return CachedStrings[798] ?? DecodeString(798, 17620, 8);
        }

        public static string GetString799() {
            return CachedStrings[799] ?? DecodeString(799, 17628, 9);
        }

        public static string GetString800() {
            // Entry 800 starts at 17637 with length 28. Adding them gives 17665, the start of
            // entry 801.
            return CachedStrings[800] ?? DecodeString(800, 17637, 28);
        }

        public static string GetString801() {
            return CachedStrings[801] ?? DecodeString(801, 17665, 12);
        }

        public static string GetString802() {
            return CachedStrings[802] ?? DecodeString(802, 17677, 9);
        }

        public static string GetString803() {
            // Entry 803 runs 39 positions from 17686 to 17724. Entry 804 picks up at 17725.
            return CachedStrings[803] ?? DecodeString(803, 17686, 39);
        }

        public static string GetString804() {
            return CachedStrings[804] ?? DecodeString(804, 17725, 20);
        }

        public static string GetString805() {
            return CachedStrings[805] ?? DecodeString(805, 17745, 9);
        }

        public static string GetString806() {
            return CachedStrings[806] ?? DecodeString(806, 17754, 27);
        }

        public static string GetString807() {
            return CachedStrings[807] ?? DecodeString(807, 17781, 25);
        }

        public static string GetString808() {
            return CachedStrings[808] ?? DecodeString(808, 17806, 9);
        }

        public static string GetString809() {
            return CachedStrings[809] ?? DecodeString(809, 17815, 25);
        }

        public static string GetString810() {
            return CachedStrings[810] ?? DecodeString(810, 17840, 16);
        }

        public static string GetString811() {
            return CachedStrings[811] ?? DecodeString(811, 17856, 9);
        }

        public static string GetString812() {
            return CachedStrings[812] ?? DecodeString(812, 17865, 28);
        }

        public static string GetString813() {
            return CachedStrings[813] ?? DecodeString(813, 17893, 25);
        }

        public static string GetString814() {
            return CachedStrings[814] ?? DecodeString(814, 17918, 9);
        }

        public static string GetString815() {
            return CachedStrings[815] ?? DecodeString(815, 17927, 17);
        }

        public static string GetString816() {
            return CachedStrings[816] ?? DecodeString(816, 17944, 20);
        }

        public static string GetString817() {
            // Entry 817 is 60 long from 17964. The sum 17964 + 60 = 18024 is the start of entry
            // 818, which is only two positions long.
            return CachedStrings[817] ?? DecodeString(817, 17964, 60);
        }

        public static string GetString818() {
            // Entry 818 has a length of 2 at positions 18024 and 18025. The short span still moves
            // the next start forward, to 18026.
            return CachedStrings[818] ?? DecodeString(818, 18024, 2);
        }

        public static string GetString819() {
            // Entry 819 covers 65 positions from 18026. It ends at 18090, so entry 820 starts at
            // 18091.
            return CachedStrings[819] ?? DecodeString(819, 18026, 65);
        }

        public static string GetString820() {
            return CachedStrings[820] ?? DecodeString(820, 18091, 55);
        }

        public static string GetString821() {
            return CachedStrings[821] ?? DecodeString(821, 18146, 14);
        }

        public static string GetString822() {
            // Entry 822 has length 3, starting at 18160, which is 18146 + 14 from entry 821. It
            // leaves 18163 as the next start.
            return CachedStrings[822] ?? DecodeString(822, 18160, 3);
        }

        public static string GetString823() {
            return CachedStrings[823] ?? DecodeString(823, 18163, 15);
        }

        public static string GetString824() {
            // Entry 824 is 69 positions long, from 18178 through 18246. Entry 825 begins at 18247.
            return CachedStrings[824] ?? DecodeString(824, 18178, 69);
        }

        public static string GetString825() {
            return CachedStrings[825] ?? DecodeString(825, 18247, 9);
        }

        public static string GetString826() {
            return CachedStrings[826] ?? DecodeString(826, 18256, 43);
        }

        public static string GetString827() {
            // Entry 827 is another two-position entry, at 18299 and 18300. Entry 828 starts at
            // 18301 as a result.
            return CachedStrings[827] ?? DecodeString(827, 18299, 2);
        }

        public static string GetString828() {
            return CachedStrings[828] ?? DecodeString(828, 18301, 15);
        }

        public static string GetString829() {
            return CachedStrings[829] ?? DecodeString(829, 18316, 18);
        }

        public static string GetString830() {
            return CachedStrings[830] ?? DecodeString(830, 18334, 9);
        }

        public static string GetString831() {
            return CachedStrings[831] ?? DecodeString(831, 18343, 20);
        }

        public static string GetString832() {
            return CachedStrings[832] ?? DecodeString(832, 18363, 13);
        }

        public static string GetString833() {
            return CachedStrings[833] ?? DecodeString(833, 18376, 9);
        }

        public static string GetString834() {
            return CachedStrings[834] ?? DecodeString(834, 18385, 7);
        }

        public static string GetString835() {
            return CachedStrings[835] ?? DecodeString(835, 18392, 14);
        }

        public static string GetString836() {
            return CachedStrings[836] ?? DecodeString(836, 18406, 25);
        }

        public static string GetString837() {
            return CachedStrings[837] ?? DecodeString(837, 18431, 16);
        }

        public static string GetString838() {
            return CachedStrings[838] ?? DecodeString(838, 18447, 27);
        }

        public static string GetString839() {
            return CachedStrings[839] ?? DecodeString(839, 18474, 16);
        }

        public static string GetString840() {
            // Entry 840 has length 2 at 18490, following entry 839, which spans 18474 plus 16.
            // Entry 841 starts at 18492.
            return CachedStrings[840] ?? DecodeString(840, 18490, 2);
        }

        public static string GetString841() {
            // Entries 841 and 842 each take 23 positions: 18492 to 18514, then 18515 to 18537.
            // Entry 843 opens at 18538.
            return CachedStrings[841] ?? DecodeString(841, 18492, 23);
        }

        public static string GetString842() {
            return CachedStrings[842] ?? DecodeString(842, 18515, 23);
        }

        public static string GetString843() {
            return CachedStrings[843] ?? DecodeString(843, 18538, 8);
        }

        public static string GetString844() {
            return CachedStrings[844] ?? DecodeString(844, 18546, 18);
        }

        public static string GetString845() {
            return CachedStrings[845] ?? DecodeString(845, 18564, 16);
        }

        public static string GetString846() {
            return CachedStrings[846] ?? DecodeString(846, 18580, 7);
        }

        public static string GetString847() {
            return CachedStrings[847] ?? DecodeString(847, 18587, 10);
        }

        public static string GetString848() {
            return CachedStrings[848] ?? DecodeString(848, 18597, 8);
        }

        public static string GetString849() {
            return CachedStrings[849] ?? DecodeString(849, 18605, 10);
        }

        public static string GetString850() {
            return CachedStrings[850] ?? DecodeString(850, 18615, 7);
        }

        public static string GetString851() {
            return CachedStrings[851] ?? DecodeString(851, 18622, 18);
        }

        public static string GetString852() {
            return CachedStrings[852] ?? DecodeString(852, 18640, 3);
        }

        public static string GetString853() {
            // Entries 853 and 854 both use length 5, at 18643 and 18648. Entry 855 starts at
            // 18653.
            return CachedStrings[853] ?? DecodeString(853, 18643, 5);
        }

        public static string GetString854() {
            return CachedStrings[854] ?? DecodeString(854, 18648, 5);
        }

        public static string GetString855() {
            return CachedStrings[855] ?? DecodeString(855, 18653, 10);
        }

        public static string GetString856() {
            return CachedStrings[856] ?? DecodeString(856, 18663, 8);
        }

        public static string GetString857() {
            return CachedStrings[857] ?? DecodeString(857, 18671, 19);
        }

        public static string GetString858() {
            return CachedStrings[858] ?? DecodeString(858, 18690, 4);
        }

        public static string GetString859() {
            return CachedStrings[859] ?? DecodeString(859, 18694, 9);
        }

        public static string GetString860() {
            // Entry 860 has length 3 at 18703. Entry 861 follows at 18706 with length 2, which
            // brings the chain to 18708.
            return CachedStrings[860] ?? DecodeString(860, 18703, 3);
        }

        public static string GetString861() {
            return CachedStrings[861] ?? DecodeString(861, 18706, 2);
        }

        public static string GetString862() {
            return CachedStrings[862] ?? DecodeString(862, 18708, 16);
        }

        public static string GetString863() {
            return CachedStrings[863] ?? DecodeString(863, 18724, 16);
        }

        public static string GetString864() {
            return CachedStrings[864] ?? DecodeString(864, 18740, 9);
        }

        public static string GetString865() {
            return CachedStrings[865] ?? DecodeString(865, 18749, 7);
        }

        public static string GetString866() {
            return CachedStrings[866] ?? DecodeString(866, 18756, 9);
        }

        public static string GetString867() {
            return CachedStrings[867] ?? DecodeString(867, 18765, 14);
        }

        public static string GetString868() {
            return CachedStrings[868] ?? DecodeString(868, 18779, 13);
        }

        public static string GetString869() {
            return CachedStrings[869] ?? DecodeString(869, 18792, 14);
        }

        public static string GetString870() {
            return CachedStrings[870] ?? DecodeString(870, 18806, 9);
        }

        public static string GetString871() {
            return CachedStrings[871] ?? DecodeString(871, 18815, 12);
        }

        public static string GetString872() {
            return CachedStrings[872] ?? DecodeString(872, 18827, 16);
        }

        public static string GetString873() {
            return CachedStrings[873] ?? DecodeString(873, 18843, 9);
        }

        public static string GetString874() {
            // Entry 874 is two positions long, at 18852. The next start, 18854, is where entry 875
            // reads its 14 positions.
            return CachedStrings[874] ?? DecodeString(874, 18852, 2);
        }

        public static string GetString875() {
            return CachedStrings[875] ?? DecodeString(875, 18854, 14);
        }

        public static string GetString876() {
            return CachedStrings[876] ?? DecodeString(876, 18868, 21);
        }

        public static string GetString877() {
            return CachedStrings[877] ?? DecodeString(877, 18889, 21);
        }

        public static string GetString878() {
            // Entry 878 spans 26 positions from 18910. It ends at 18935, so the one-position entry
            // 879 sits at 18936.
            return CachedStrings[878] ?? DecodeString(878, 18910, 26);
        }

        public static string GetString879() {
            // Entry 879 has length 1 at position 18936. Entry 880 therefore begins at 18937.
            return CachedStrings[879] ?? DecodeString(879, 18936, 1);
        }

        public static string GetString880() {
            return CachedStrings[880] ?? DecodeString(880, 18937, 11);
        }

        public static string GetString881() {
            return CachedStrings[881] ?? DecodeString(881, 18948, 8);
        }

        public static string GetString882() {
            // Entries 882 and 883 are each 15 long, at 18956 and 18971. Entry 884 starts at 18986
            // = 18971 + 15.
            return CachedStrings[882] ?? DecodeString(882, 18956, 15);
        }

        public static string GetString883() {
            return CachedStrings[883] ?? DecodeString(883, 18971, 15);
        }

        public static string GetString884() {
            return CachedStrings[884] ?? DecodeString(884, 18986, 5);
        }

        public static string GetString885() {
            return CachedStrings[885] ?? DecodeString(885, 18991, 4);
        }

        public static string GetString886() {
            return CachedStrings[886] ?? DecodeString(886, 18995, 25);
        }

        public static string GetString887() {
            return CachedStrings[887] ?? DecodeString(887, 19020, 21);
        }

        public static string GetString888() {
            return CachedStrings[888] ?? DecodeString(888, 19041, 23);
        }

        public static string GetString889() {
            return CachedStrings[889] ?? DecodeString(889, 19064, 11);
        }

        public static string GetString890() {
            return CachedStrings[890] ?? DecodeString(890, 19075, 7);
        }

        public static string GetString891() {
            return CachedStrings[891] ?? DecodeString(891, 19082, 18);
        }

        public static string GetString892() {
            return CachedStrings[892] ?? DecodeString(892, 19100, 19);
        }

        public static string GetString893() {
            return CachedStrings[893] ?? DecodeString(893, 19119, 20);
        }

        public static string GetString894() {
            return CachedStrings[894] ?? DecodeString(894, 19139, 17);
        }

        public static string GetString895() {
            return CachedStrings[895] ?? DecodeString(895, 19156, 21);
        }

        public static string GetString896() {
            return CachedStrings[896] ?? DecodeString(896, 19177, 11);
        }

        public static string GetString897() {
            return CachedStrings[897] ?? DecodeString(897, 19188, 14);
        }

        public static string GetString898() {
            return CachedStrings[898] ?? DecodeString(898, 19202, 16);
        }

        public static string GetString899() {
            return CachedStrings[899] ?? DecodeString(899, 19218, 16);
        }

        public static string GetString900() {
            // Entry 900 has length 4 at 19234, reached from entry 899 as 19218 + 16. It passes
            // 19238 on to entry 901.
            return CachedStrings[900] ?? DecodeString(900, 19234, 4);
        }

        public static string GetString901() {
            return CachedStrings[901] ?? DecodeString(901, 19238, 21);
        }

        public static string GetString902() {
            return CachedStrings[902] ?? DecodeString(902, 19259, 5);
        }

        public static string GetString903() {
            return CachedStrings[903] ?? DecodeString(903, 19264, 11);
        }

        public static string GetString904() {
            return CachedStrings[904] ?? DecodeString(904, 19275, 12);
        }

        public static string GetString905() {
            return CachedStrings[905] ?? DecodeString(905, 19287, 4);
        }

        public static string GetString906() {
            // Entry 906 spans 30 positions from 19291. The two-position entry 907 starts at 19321.
            return CachedStrings[906] ?? DecodeString(906, 19291, 30);
        }

        public static string GetString907() {
            return CachedStrings[907] ?? DecodeString(907, 19321, 2);
        }

        public static string GetString908() {
            return CachedStrings[908] ?? DecodeString(908, 19323, 4);
        }

        public static string GetString909() {
            // Entry 909 takes 35 positions from 19327, and entry 910 takes 33 from 19362. Together
            // they end at 19394, so entry 911 starts at 19395.
            return CachedStrings[909] ?? DecodeString(909, 19327, 35);
        }

        public static string GetString910() {
            return CachedStrings[910] ?? DecodeString(910, 19362, 33);
        }

        public static string GetString911() {
            return CachedStrings[911] ?? DecodeString(911, 19395, 5);
        }

        public static string GetString912() {
            return CachedStrings[912] ?? DecodeString(912, 19400, 5);
        }

        public static string GetString913() {
            return CachedStrings[913] ?? DecodeString(913, 19405, 7);
        }

        public static string GetString914() {
            return CachedStrings[914] ?? DecodeString(914, 19412, 9);
        }

        public static string GetString915() {
            return CachedStrings[915] ?? DecodeString(915, 19421, 4);
        }

        public static string GetString916() {
            return CachedStrings[916] ?? DecodeString(916, 19425, 5);
        }

        public static string GetString917() {
            return CachedStrings[917] ?? DecodeString(917, 19430, 6);
        }

        public static string GetString918() {
            // Entry 918 is a single position, 19436, which is 19430 + 6 from entry 917. Entry 919
            // continues at 19437.
            return CachedStrings[918] ?? DecodeString(918, 19436, 1);
        }

        public static string GetString919() {
            return CachedStrings[919] ?? DecodeString(919, 19437, 4);
        }

        public static string GetString920() {
            return CachedStrings[920] ?? DecodeString(920, 19441, 11);
        }

        public static string GetString921() {
            return CachedStrings[921] ?? DecodeString(921, 19452, 11);
        }

        public static string GetString922() {
            // Entry 922 runs 61 positions from 19463 to 19523. Entry 923 begins at 19524.
            return CachedStrings[922] ?? DecodeString(922, 19463, 61);
        }

        public static string GetString923() {
            return CachedStrings[923] ?? DecodeString(923, 19524, 14);
        }

        public static string GetString924() {
            return CachedStrings[924] ?? DecodeString(924, 19538, 48);
        }

        public static string GetString925() {
            return CachedStrings[925] ?? DecodeString(925, 19586, 54);
        }

        public static string GetString926() {
            // Entry 926 is 72 long, the longest in this stretch after entry 752's 89. It starts at
            // 19640 and hands 19712 to entry 927.
            return CachedStrings[926] ?? DecodeString(926, 19640, 72);
        }

        public static string GetString927() {
            return CachedStrings[927] ?? DecodeString(927, 19712, 49);
        }

        public static string GetString928() {
            return CachedStrings[928] ?? DecodeString(928, 19761, 15);
        }

        public static string GetString929() {
            return CachedStrings[929] ?? DecodeString(929, 19776, 19);
        }

        public static string GetString930() {
            return CachedStrings[930] ?? DecodeString(930, 19795, 57);
        }

        public static string GetString931() {
            // Entry 931 covers 66 positions from 19852. The next start is 19852 + 66 = 19918.
            return CachedStrings[931] ?? DecodeString(931, 19852, 66);
        }

        public static string GetString932() {
            return CachedStrings[932] ?? DecodeString(932, 19918, 12);
        }

        public static string GetString933() {
            return CachedStrings[933] ?? DecodeString(933, 19930, 42);
        }

        public static string GetString934() {
            return CachedStrings[934] ?? DecodeString(934, 19972, 65);
        }

        public static string GetString935() {
            // Entry 935 spans 62 positions from 20037, ending at 20098. Entry 936, only 6 long,
            // starts at 20099.
            return CachedStrings[935] ?? DecodeString(935, 20037, 62);
        }

        public static string GetString936() {
            return CachedStrings[936] ?? DecodeString(936, 20099, 6);
        }

        public static string GetString937() {
            return CachedStrings[937] ?? DecodeString(937, 20105, 6);
        }

        public static string GetString938() {
            return CachedStrings[938] ?? DecodeString(938, 20111, 5);
        }

        public static string GetString939() {
            return CachedStrings[939] ?? DecodeString(939, 20116, 5);
        }

        public static string GetString940() {
            return CachedStrings[940] ?? DecodeString(940, 20121, 13);
        }

        public static string GetString941() {
            return CachedStrings[941] ?? DecodeString(941, 20134, 10);
        }

        public static string GetString942() {
            return CachedStrings[942] ?? DecodeString(942, 20144, 10);
        }

        public static string GetString943() {
            return CachedStrings[943] ?? DecodeString(943, 20154, 6);
        }

        public static string GetString944() {
            return CachedStrings[944] ?? DecodeString(944, 20160, 7);
        }

        public static string GetString945() {
            return CachedStrings[945] ?? DecodeString(945, 20167, 43);
        }

        public static string GetString946() {
            return CachedStrings[946] ?? DecodeString(946, 20210, 51);
        }

        public static string GetString947() {
            return CachedStrings[947] ?? DecodeString(947, 20261, 50);
        }

        public static string GetString948() {
            return CachedStrings[948] ?? DecodeString(948, 20311, 9);
        }

        public static string GetString949() {
            return CachedStrings[949] ?? DecodeString(949, 20320, 61);
        }

        public static string GetString950() {
            return CachedStrings[950] ?? DecodeString(950, 20381, 49);
        }

        public static string GetString951() {
            // Entry 951 has length 1 at 20430, right after entry 950, which spans 20381 plus 49.
            // Entry 952 begins at 20431.
            return CachedStrings[951] ?? DecodeString(951, 20430, 1);
        }

        public static string GetString952() {
            return CachedStrings[952] ?? DecodeString(952, 20431, 13);
        }

        public static string GetString953() {
            return CachedStrings[953] ?? DecodeString(953, 20444, 13);
        }

        public static string GetString954() {
            return CachedStrings[954] ?? DecodeString(954, 20457, 35);
        }

        public static string GetString955() {
            return CachedStrings[955] ?? DecodeString(955, 20492, 26);
        }

        public static string GetString956() {
            // Entry 956 takes 60 positions from 20518. Entry 957 follows at 20578 with 58 more.
            return CachedStrings[956] ?? DecodeString(956, 20518, 60);
        }

        public static string GetString957() {
            return CachedStrings[957] ?? DecodeString(957, 20578, 58);
        }

        public static string GetString958() {
            return CachedStrings[958] ?? DecodeString(958, 20636, 47);
        }

        public static string GetString959() {
            return CachedStrings[959] ?? DecodeString(959, 20683, 42);
        }

        public static string GetString960() {
            // Entry 960 covers 70 positions from 20725 to 20794. Entry 961 starts at 20795.
            return CachedStrings[960] ?? DecodeString(960, 20725, 70);
        }

        public static string GetString961() {
            return CachedStrings[961] ?? DecodeString(961, 20795, 58);
        }

        public static string GetString962() {
            return CachedStrings[962] ?? DecodeString(962, 20853, 18);
        }

        public static string GetString963() {
            return CachedStrings[963] ?? DecodeString(963, 20871, 12);
        }

        public static string GetString964() {
            return CachedStrings[964] ?? DecodeString(964, 20883, 16);
        }

        public static string GetString965() {
            return CachedStrings[965] ?? DecodeString(965, 20899, 13);
        }

        public static string GetString966() {
            // Entries 966 and 967 each have length 15, at 20912 and 20927. Entry 968 begins at
            // 20942.
            return CachedStrings[966] ?? DecodeString(966, 20912, 15);
        }

        public static string GetString967() {
            return CachedStrings[967] ?? DecodeString(967, 20927, 15);
        }

        public static string GetString968() {
            return CachedStrings[968] ?? DecodeString(968, 20942, 16);
        }

        public static string GetString969() {
            return CachedStrings[969] ?? DecodeString(969, 20958, 24);
        }

        public static string GetString970() {
            return CachedStrings[970] ?? DecodeString(970, 20982, 19);
        }

        public static string GetString971() {
            return CachedStrings[971] ?? DecodeString(971, 21001, 10);
        }

        public static string GetString972() {
            return CachedStrings[972] ?? DecodeString(972, 21011, 28);
        }

        public static string GetString973() {
            // Entries 973 and 974 both use length 8, at 21039 and 21047. Entry 975 therefore
            // starts at 21055.
            return CachedStrings[973] ?? DecodeString(973, 21039, 8);
        }

        public static string GetString974() {
            return CachedStrings[974] ?? DecodeString(974, 21047, 8);
        }

        public static string GetString975() {
            return CachedStrings[975] ?? DecodeString(975, 21055, 11);
        }

        /// <summary>
        /// The last getter in this range. Its entry follows entry 975, which spans 21055 plus 11
        /// and ends at 21065.
        /// </summary>
        public static string GetString976() {
            // Entry 976 starts at 21066 with length 13, so the last position used here is 21078.
            // Across all 229 entries, from 16592 up to 21079, the ranges account for exactly 4487
            // positions with no gap between them.
            return CachedStrings[976] ?? DecodeString(976, 21066, 13);
        }
    }
}
