/*
 * Provides 304 parameterless static string accessors on the partial class rh, one for each index
 * from 770 to 1073 of the array sh. Each accessor returns the element of sh at its own index when
 * that element is not null. Otherwise it returns whatever si gives back for three integers: that
 * same index, then two more. Across the file, each call's second integer equals the previous
 * call's second plus its third, so the calls cover 24436 up to 30833 with no gap and no overlap.
 * No accessor calls another, so callers may use them in any order.
 */
namespace qa {
    internal partial class rh {
/// <summary>
/// The ?? operator evaluates its right side only when sh[770] is null, so si is not reached while
/// that element holds a string. For this first entry, 24436 + 15 = 24451, which is exactly the
/// second argument on the next line.
/// </summary>
public static string HV ( ) { return sh [770] ?? si ( 770, 24436, 15 ); }
/// <summary>
/// A null coming back from si passes straight through to the caller, because nothing after ??
/// checks it. Every call reads sh[771] again, so si is invoked again on any later call while that
/// element is still null.
/// </summary>
public static string Hv ( ) { return sh [771] ?? si ( 771, 24451, 15 ); }
public static string HW ( ) { return sh [772] ?? si ( 772, 24466, 15 ); }
public static string Hw ( ) { return sh [773] ?? si ( 773, 24481, 15 ); }
/// <summary>
/// The third argument drops from 15 to 12 here, and the next line follows the real value: 24496 +
/// 12 = 24508, not 24511. Each second argument must be recomputed from the actual third argument
/// before it, never assumed from a pattern.
/// </summary>
public static string HX ( ) { return sh [774] ?? si ( 774, 24496, 12 ); }
public static string Hx ( ) { return sh [775] ?? si ( 775, 24508, 15 ); }
public static string HY ( ) { return sh [776] ?? si ( 776, 24523, 12 ); }
public static string Hy ( ) { return sh [777] ?? si ( 777, 24535, 14 ); }
public static string HZ ( ) { return sh [778] ?? si ( 778, 24549, 14 ); }
public static string Hz ( ) { return sh [779] ?? si ( 779, 24563, 14 ); }
public static string hA ( ) { return sh [780] ?? si ( 780, 24577, 14 ); }
public static string ha ( ) { return sh [781] ?? si ( 781, 24591, 14 ); }
public static string hB ( ) { return sh [782] ?? si ( 782, 24605, 14 ); }
public static string hb ( ) { return sh [783] ?? si ( 783, 24619, 14 ); }
public static string hC ( ) { return sh [784] ?? si ( 784, 24633, 12 ); }
public static string hc ( ) { return sh [785] ?? si ( 785, 24645, 15 ); }
/// <summary>
/// The third argument is 16 here, giving 24660 + 16 = 24676 for hd. A single larger value shifts
/// every second argument after it by the extra amount.
/// </summary>
public static string hD ( ) { return sh [786] ?? si ( 786, 24660, 16 ); }
public static string hd ( ) { return sh [787] ?? si ( 787, 24676, 15 ); }
public static string hE ( ) { return sh [788] ?? si ( 788, 24691, 15 ); }
public static string he ( ) { return sh [789] ?? si ( 789, 24706, 15 ); }
public static string hF ( ) { return sh [790] ?? si ( 790, 24721, 15 ); }
public static string hf ( ) { return sh [791] ?? si ( 791, 24736, 12 ); }
public static string hG ( ) { return sh [792] ?? si ( 792, 24748, 12 ); }
public static string hg ( ) { return sh [793] ?? si ( 793, 24760, 12 ); }
public static string hH ( ) { return sh [794] ?? si ( 794, 24772, 10 ); }
public static string hh ( ) { return sh [795] ?? si ( 795, 24782, 10 ); }
public static string hI ( ) { return sh [796] ?? si ( 796, 24792, 10 ); }
public static string hi ( ) { return sh [797] ?? si ( 797, 24802, 10 ); }
/// <summary>
/// This entry has 22 as its third argument, so the next one begins at 24812 + 22 = 24834. The run
/// of 17s that follows continues from there.
/// </summary>
public static string hJ ( ) { return sh [798] ?? si ( 798, 24812, 22 ); }
public static string hj ( ) { return sh [799] ?? si ( 799, 24834, 17 ); }
public static string hK ( ) { return sh [800] ?? si ( 800, 24851, 17 ); }
public static string hk ( ) { return sh [801] ?? si ( 801, 24868, 17 ); }
public static string hL ( ) { return sh [802] ?? si ( 802, 24885, 17 ); }
public static string hl ( ) { return sh [803] ?? si ( 803, 24902, 17 ); }
public static string hM ( ) { return sh [804] ?? si ( 804, 24919, 17 ); }
public static string hm ( ) { return sh [805] ?? si ( 805, 24936, 17 ); }
public static string hN ( ) { return sh [806] ?? si ( 806, 24953, 16 ); }
public static string hn ( ) { return sh [807] ?? si ( 807, 24969, 16 ); }
/// <summary>
/// Changing a third argument anywhere in this list means every later second argument must move by
/// the same difference to keep the chain unbroken. For example, raising this 18 to 20 would require
/// ho to start at 25005 instead of 25003, and the shift would carry through every line after it.
/// </summary>
public static string hO ( ) { return sh [808] ?? si ( 808, 24985, 18 ); }
public static string ho ( ) { return sh [809] ?? si ( 809, 25003, 18 ); }
public static string hP ( ) { return sh [810] ?? si ( 810, 25021, 18 ); }
public static string hp ( ) { return sh [811] ?? si ( 811, 25039, 18 ); }
public static string hQ ( ) { return sh [812] ?? si ( 812, 25057, 21 ); }
public static string hq ( ) { return sh [813] ?? si ( 813, 25078, 18 ); }
public static string hR ( ) { return sh [814] ?? si ( 814, 25096, 18 ); }
public static string hr ( ) { return sh [815] ?? si ( 815, 25114, 18 ); }
public static string hS ( ) { return sh [816] ?? si ( 816, 25132, 18 ); }
public static string hs ( ) { return sh [817] ?? si ( 817, 25150, 18 ); }
public static string hT ( ) { return sh [818] ?? si ( 818, 25168, 15 ); }
public static string ht ( ) { return sh [819] ?? si ( 819, 25183, 16 ); }
public static string hU ( ) { return sh [820] ?? si ( 820, 25199, 15 ); }
public static string hu ( ) { return sh [821] ?? si ( 821, 25214, 15 ); }
public static string hV ( ) { return sh [822] ?? si ( 822, 25229, 18 ); }
/// <summary>
/// A third argument of 4 is one of the smaller values in this part of the list: 25247 + 4 = 25251,
/// which is where hW begins.
/// </summary>
public static string hv ( ) { return sh [823] ?? si ( 823, 25247, 4 ); }
public static string hW ( ) { return sh [824] ?? si ( 824, 25251, 13 ); }
public static string hw ( ) { return sh [825] ?? si ( 825, 25264, 11 ); }
public static string hX ( ) { return sh [826] ?? si ( 826, 25275, 9 ); }
public static string hx ( ) { return sh [827] ?? si ( 827, 25284, 9 ); }
public static string hY ( ) { return sh [828] ?? si ( 828, 25293, 15 ); }
public static string hy ( ) { return sh [829] ?? si ( 829, 25308, 13 ); }
public static string hZ ( ) { return sh [830] ?? si ( 830, 25321, 13 ); }
public static string hz ( ) { return sh [831] ?? si ( 831, 25334, 11 ); }
/// <summary>
/// On every line the number inside sh[...] and the first argument to si are the same integer.
/// Keeping them equal when editing matters: a mismatch would make the accessor test one slot of sh
/// while passing a different index to si.
/// </summary>
public static string IA ( ) { return sh [832] ?? si ( 832, 25345, 15 ); }
public static string Ia ( ) { return sh [833] ?? si ( 833, 25360, 13 ); }
public static string IB ( ) { return sh [834] ?? si ( 834, 25373, 18 ); }
public static string Ib ( ) { return sh [835] ?? si ( 835, 25391, 12 ); }
public static string IC ( ) { return sh [836] ?? si ( 836, 25403, 13 ); }
public static string Ic ( ) { return sh [837] ?? si ( 837, 25416, 16 ); }
public static string ID ( ) { return sh [838] ?? si ( 838, 25432, 9 ); }
public static string Id ( ) { return sh [839] ?? si ( 839, 25441, 11 ); }
public static string IE ( ) { return sh [840] ?? si ( 840, 25452, 11 ); }
public static string Ie ( ) { return sh [841] ?? si ( 841, 25463, 5 ); }
public static string IF ( ) { return sh [842] ?? si ( 842, 25468, 11 ); }
public static string If ( ) { return sh [843] ?? si ( 843, 25479, 10 ); }
public static string IG ( ) { return sh [844] ?? si ( 844, 25489, 10 ); }
public static string Ig ( ) { return sh [845] ?? si ( 845, 25499, 9 ); }
public static string IH ( ) { return sh [846] ?? si ( 846, 25508, 12 ); }
public static string Ih ( ) { return sh [847] ?? si ( 847, 25520, 12 ); }
public static string II ( ) { return sh [848] ?? si ( 848, 25532, 13 ); }
/// <summary>
/// Ii and IJ both use 25 as their third argument, so they advance the chain from 25545 to 25570 and
/// then to 25595.
/// </summary>
public static string Ii ( ) { return sh [849] ?? si ( 849, 25545, 25 ); }
public static string IJ ( ) { return sh [850] ?? si ( 850, 25570, 25 ); }
public static string Ij ( ) { return sh [851] ?? si ( 851, 25595, 18 ); }
public static string IK ( ) { return sh [852] ?? si ( 852, 25613, 12 ); }
public static string Ik ( ) { return sh [853] ?? si ( 853, 25625, 10 ); }
public static string IL ( ) { return sh [854] ?? si ( 854, 25635, 18 ); }
public static string Il ( ) { return sh [855] ?? si ( 855, 25653, 10 ); }
public static string IM ( ) { return sh [856] ?? si ( 856, 25663, 14 ); }
public static string Im ( ) { return sh [857] ?? si ( 857, 25677, 18 ); }
public static string IN ( ) { return sh [858] ?? si ( 858, 25695, 20 ); }
public static string In ( ) { return sh [859] ?? si ( 859, 25715, 22 ); }
/// <summary>
/// IO and Io each take a third argument of 1, so their second arguments are consecutive: 25737,
/// 25738, then 25739 for IP. A value of 1 still occupies one step of the chain and cannot be
/// dropped without renumbering the rest.
/// </summary>
public static string IO ( ) { return sh [860] ?? si ( 860, 25737, 1 ); }
public static string Io ( ) { return sh [861] ?? si ( 861, 25738, 1 ); }
/// <summary>
/// From here the third arguments grow much larger. IP takes 76, giving 25739 + 76 = 25815, and IR
/// later takes 96.
/// </summary>
public static string IP ( ) { return sh [862] ?? si ( 862, 25739, 76 ); }
public static string Ip ( ) { return sh [863] ?? si ( 863, 25815, 60 ); }
public static string IQ ( ) { return sh [864] ?? si ( 864, 25875, 1 ); }
public static string Iq ( ) { return sh [865] ?? si ( 865, 25876, 59 ); }
public static string IR ( ) { return sh [866] ?? si ( 866, 25935, 96 ); }
public static string Ir ( ) { return sh [867] ?? si ( 867, 26031, 21 ); }
public static string IS ( ) { return sh [868] ?? si ( 868, 26052, 77 ); }
/// <summary>
/// At 108, this is one of the largest third arguments in the list: 26129 + 108 = 26237, where IT
/// starts.
/// </summary>
public static string Is ( ) { return sh [869] ?? si ( 869, 26129, 108 ); }
public static string IT ( ) { return sh [870] ?? si ( 870, 26237, 70 ); }
public static string It ( ) { return sh [871] ?? si ( 871, 26307, 47 ); }
public static string IU ( ) { return sh [872] ?? si ( 872, 26354, 58 ); }
public static string Iu ( ) { return sh [873] ?? si ( 873, 26412, 103 ); }
public static string IV ( ) { return sh [874] ?? si ( 874, 26515, 20 ); }
public static string Iv ( ) { return sh [875] ?? si ( 875, 26535, 75 ); }
public static string IW ( ) { return sh [876] ?? si ( 876, 26610, 95 ); }
public static string Iw ( ) { return sh [877] ?? si ( 877, 26705, 95 ); }
public static string IX ( ) { return sh [878] ?? si ( 878, 26800, 61 ); }
public static string Ix ( ) { return sh [879] ?? si ( 879, 26861, 74 ); }
public static string IY ( ) { return sh [880] ?? si ( 880, 26935, 54 ); }
public static string Iy ( ) { return sh [881] ?? si ( 881, 26989, 58 ); }
/// <summary>
/// IZ spans 29, from 27047 to 27076. Iz then continues with 14, reaching 27090.
/// </summary>
public static string IZ ( ) { return sh [882] ?? si ( 882, 27047, 29 ); }
public static string Iz ( ) { return sh [883] ?? si ( 883, 27076, 14 ); }
public static string iA ( ) { return sh [884] ?? si ( 884, 27090, 5 ); }
public static string ia ( ) { return sh [885] ?? si ( 885, 27095, 38 ); }
public static string iB ( ) { return sh [886] ?? si ( 886, 27133, 3 ); }
public static string ib ( ) { return sh [887] ?? si ( 887, 27136, 14 ); }
public static string iC ( ) { return sh [888] ?? si ( 888, 27150, 56 ); }
public static string ic ( ) { return sh [889] ?? si ( 889, 27206, 27 ); }
public static string iD ( ) { return sh [890] ?? si ( 890, 27233, 35 ); }
public static string id ( ) { return sh [891] ?? si ( 891, 27268, 21 ); }
public static string iE ( ) { return sh [892] ?? si ( 892, 27289, 23 ); }
public static string ie ( ) { return sh [893] ?? si ( 893, 27312, 18 ); }
public static string iF ( ) { return sh [894] ?? si ( 894, 27330, 16 ); }
/// <summary>
/// The @ prefix lets the C# keyword if serve as a method name. The @ is not part of the name
/// itself, and callers must also write rh.@if().
/// </summary>
public static string @if ( ) { return sh [895] ?? si ( 895, 27346, 13 ); }
public static string iG ( ) { return sh [896] ?? si ( 896, 27359, 2 ); }
public static string ig ( ) { return sh [897] ?? si ( 897, 27361, 4 ); }
public static string iH ( ) { return sh [898] ?? si ( 898, 27365, 7 ); }
public static string ih ( ) { return sh [899] ?? si ( 899, 27372, 7 ); }
public static string iI ( ) { return sh [900] ?? si ( 900, 27379, 8 ); }
public static string ii ( ) { return sh [901] ?? si ( 901, 27387, 20 ); }
public static string iJ ( ) { return sh [902] ?? si ( 902, 27407, 20 ); }
public static string ij ( ) { return sh [903] ?? si ( 903, 27427, 13 ); }
public static string iK ( ) { return sh [904] ?? si ( 904, 27440, 7 ); }
public static string ik ( ) { return sh [905] ?? si ( 905, 27447, 5 ); }
public static string iL ( ) { return sh [906] ?? si ( 906, 27452, 13 ); }
public static string il ( ) { return sh [907] ?? si ( 907, 27465, 8 ); }
public static string iM ( ) { return sh [908] ?? si ( 908, 27473, 9 ); }
public static string im ( ) { return sh [909] ?? si ( 909, 27482, 8 ); }
public static string iN ( ) { return sh [910] ?? si ( 910, 27490, 10 ); }
/// <summary>
/// The @ prefix is needed because in is a C# keyword. Call sites must write rh.@in() as well.
/// </summary>
public static string @in ( ) { return sh [911] ?? si ( 911, 27500, 6 ); }
public static string iO ( ) { return sh [912] ?? si ( 912, 27506, 11 ); }
public static string io ( ) { return sh [913] ?? si ( 913, 27517, 4 ); }
public static string iP ( ) { return sh [914] ?? si ( 914, 27521, 6 ); }
public static string ip ( ) { return sh [915] ?? si ( 915, 27527, 6 ); }
public static string iQ ( ) { return sh [916] ?? si ( 916, 27533, 8 ); }
public static string iq ( ) { return sh [917] ?? si ( 917, 27541, 4 ); }
public static string iR ( ) { return sh [918] ?? si ( 918, 27545, 4 ); }
public static string ir ( ) { return sh [919] ?? si ( 919, 27549, 3 ); }
public static string iS ( ) { return sh [920] ?? si ( 920, 27552, 5 ); }
public static string @is ( ) { return sh [921] ?? si ( 921, 27557, 6 ); }
public static string iT ( ) { return sh [922] ?? si ( 922, 27563, 58 ); }
public static string it ( ) { return sh [923] ?? si ( 923, 27621, 74 ); }
public static string iU ( ) { return sh [924] ?? si ( 924, 27695, 7 ); }
public static string iu ( ) { return sh [925] ?? si ( 925, 27702, 10 ); }
public static string iV ( ) { return sh [926] ?? si ( 926, 27712, 7 ); }
/// <summary>
/// With a third argument of 164, the chain jumps from 27719 to 27883, where iW begins.
/// </summary>
public static string iv ( ) { return sh [927] ?? si ( 927, 27719, 164 ); }
public static string iW ( ) { return sh [928] ?? si ( 928, 27883, 5 ); }
public static string iw ( ) { return sh [929] ?? si ( 929, 27888, 22 ); }
public static string iX ( ) { return sh [930] ?? si ( 930, 27910, 40 ); }
public static string ix ( ) { return sh [931] ?? si ( 931, 27950, 19 ); }
public static string iY ( ) { return sh [932] ?? si ( 932, 27969, 26 ); }
public static string iy ( ) { return sh [933] ?? si ( 933, 27995, 13 ); }
public static string iZ ( ) { return sh [934] ?? si ( 934, 28008, 19 ); }
public static string iz ( ) { return sh [935] ?? si ( 935, 28027, 26 ); }
public static string JA ( ) { return sh [936] ?? si ( 936, 28053, 28 ); }
public static string Ja ( ) { return sh [937] ?? si ( 937, 28081, 36 ); }
public static string JB ( ) { return sh [938] ?? si ( 938, 28117, 16 ); }
public static string Jb ( ) { return sh [939] ?? si ( 939, 28133, 15 ); }
public static string JC ( ) { return sh [940] ?? si ( 940, 28148, 9 ); }
public static string Jc ( ) { return sh [941] ?? si ( 941, 28157, 11 ); }
/// <summary>
/// JD, Jd, JE and Je take 149, 257, 110 and 260 as their third arguments. Together they advance the
/// chain from 28168 to 28944.
/// </summary>
public static string JD ( ) { return sh [942] ?? si ( 942, 28168, 149 ); }
public static string Jd ( ) { return sh [943] ?? si ( 943, 28317, 257 ); }
public static string JE ( ) { return sh [944] ?? si ( 944, 28574, 110 ); }
/// <summary>
/// The value 260 is the largest third argument in the file: 28684 + 260 = 28944, the second
/// argument of JF.
/// </summary>
public static string Je ( ) { return sh [945] ?? si ( 945, 28684, 260 ); }
public static string JF ( ) { return sh [946] ?? si ( 946, 28944, 60 ); }
public static string Jf ( ) { return sh [947] ?? si ( 947, 29004, 21 ); }
public static string JG ( ) { return sh [948] ?? si ( 948, 29025, 40 ); }
public static string Jg ( ) { return sh [949] ?? si ( 949, 29065, 3 ); }
public static string JH ( ) { return sh [950] ?? si ( 950, 29068, 8 ); }
public static string Jh ( ) { return sh [951] ?? si ( 951, 29076, 10 ); }
public static string JI ( ) { return sh [952] ?? si ( 952, 29086, 8 ); }
public static string Ji ( ) { return sh [953] ?? si ( 953, 29094, 3 ); }
public static string JJ ( ) { return sh [954] ?? si ( 954, 29097, 3 ); }
/// <summary>
/// Jj has a third argument of 1, so it moves the chain only from 29100 to 29101.
/// </summary>
public static string Jj ( ) { return sh [955] ?? si ( 955, 29100, 1 ); }
public static string JK ( ) { return sh [956] ?? si ( 956, 29101, 5 ); }
public static string Jk ( ) { return sh [957] ?? si ( 957, 29106, 11 ); }
public static string JL ( ) { return sh [958] ?? si ( 958, 29117, 11 ); }
public static string Jl ( ) { return sh [959] ?? si ( 959, 29128, 11 ); }
/// <summary>
/// JM and Jm both use 11. They carry the chain from 29139 to 29150 and on to 29161.
/// </summary>
public static string JM ( ) { return sh [960] ?? si ( 960, 29139, 11 ); }
public static string Jm ( ) { return sh [961] ?? si ( 961, 29150, 11 ); }
public static string JN ( ) { return sh [962] ?? si ( 962, 29161, 7 ); }
public static string Jn ( ) { return sh [963] ?? si ( 963, 29168, 7 ); }
public static string JO ( ) { return sh [964] ?? si ( 964, 29175, 7 ); }
public static string Jo ( ) { return sh [965] ?? si ( 965, 29182, 11 ); }
public static string JP ( ) { return sh [966] ?? si ( 966, 29193, 10 ); }
public static string Jp ( ) { return sh [967] ?? si ( 967, 29203, 6 ); }
public static string JQ ( ) { return sh [968] ?? si ( 968, 29209, 10 ); }
public static string Jq ( ) { return sh [969] ?? si ( 969, 29219, 16 ); }
public static string JR ( ) { return sh [970] ?? si ( 970, 29235, 3 ); }
public static string Jr ( ) { return sh [971] ?? si ( 971, 29238, 3 ); }
public static string JS ( ) { return sh [972] ?? si ( 972, 29241, 3 ); }
public static string Js ( ) { return sh [973] ?? si ( 973, 29244, 4 ); }
public static string JT ( ) { return sh [974] ?? si ( 974, 29248, 4 ); }
public static string Jt ( ) { return sh [975] ?? si ( 975, 29252, 4 ); }
public static string JU ( ) { return sh [976] ?? si ( 976, 29256, 6 ); }
public static string Ju ( ) { return sh [977] ?? si ( 977, 29262, 5 ); }
public static string JV ( ) { return sh [978] ?? si ( 978, 29267, 3 ); }
public static string Jv ( ) { return sh [979] ?? si ( 979, 29270, 2 ); }
public static string JW ( ) { return sh [980] ?? si ( 980, 29272, 2 ); }
public static string Jw ( ) { return sh [981] ?? si ( 981, 29274, 2 ); }
public static string JX ( ) { return sh [982] ?? si ( 982, 29276, 3 ); }
public static string Jx ( ) { return sh [983] ?? si ( 983, 29279, 2 ); }
public static string JY ( ) { return sh [984] ?? si ( 984, 29281, 7 ); }
public static string Jy ( ) { return sh [985] ?? si ( 985, 29288, 8 ); }
public static string JZ ( ) { return sh [986] ?? si ( 986, 29296, 3 ); }
public static string Jz ( ) { return sh [987] ?? si ( 987, 29299, 3 ); }
/// <summary>
/// jA through jE each use 3, stepping 29302, 29305, up to 29326. jE therefore ends at 29329, the
/// second argument of je.
/// </summary>
public static string jA ( ) { return sh [988] ?? si ( 988, 29302, 3 ); }
public static string ja ( ) { return sh [989] ?? si ( 989, 29305, 3 ); }
public static string jB ( ) { return sh [990] ?? si ( 990, 29308, 3 ); }
public static string jb ( ) { return sh [991] ?? si ( 991, 29311, 3 ); }
public static string jC ( ) { return sh [992] ?? si ( 992, 29314, 3 ); }
public static string jc ( ) { return sh [993] ?? si ( 993, 29317, 3 ); }
public static string jD ( ) { return sh [994] ?? si ( 994, 29320, 3 ); }
public static string jd ( ) { return sh [995] ?? si ( 995, 29323, 3 ); }
public static string jE ( ) { return sh [996] ?? si ( 996, 29326, 3 ); }
public static string je ( ) { return sh [997] ?? si ( 997, 29329, 19 ); }
public static string jF ( ) { return sh [998] ?? si ( 998, 29348, 22 ); }
public static string jf ( ) { return sh [999] ?? si ( 999, 29370, 64 ); }
/// <summary>
/// The 21 accessors from jG through jQ, indices 1000 to 1020, all take 2 as their third argument.
/// Their second arguments step by 2 from 29434 to 29474, and the run ends at 29476, the second
/// argument of jq.
/// </summary>
public static string jG ( ) { return sh [1000] ?? si ( 1000, 29434, 2 ); }
public static string jg ( ) { return sh [1001] ?? si ( 1001, 29436, 2 ); }
public static string jH ( ) { return sh [1002] ?? si ( 1002, 29438, 2 ); }
public static string jh ( ) { return sh [1003] ?? si ( 1003, 29440, 2 ); }
public static string jI ( ) { return sh [1004] ?? si ( 1004, 29442, 2 ); }
public static string ji ( ) { return sh [1005] ?? si ( 1005, 29444, 2 ); }
public static string jJ ( ) { return sh [1006] ?? si ( 1006, 29446, 2 ); }
public static string jj ( ) { return sh [1007] ?? si ( 1007, 29448, 2 ); }
public static string jK ( ) { return sh [1008] ?? si ( 1008, 29450, 2 ); }
public static string jk ( ) { return sh [1009] ?? si ( 1009, 29452, 2 ); }
public static string jL ( ) { return sh [1010] ?? si ( 1010, 29454, 2 ); }
public static string jl ( ) { return sh [1011] ?? si ( 1011, 29456, 2 ); }
public static string jM ( ) { return sh [1012] ?? si ( 1012, 29458, 2 ); }
public static string jm ( ) { return sh [1013] ?? si ( 1013, 29460, 2 ); }
public static string jN ( ) { return sh [1014] ?? si ( 1014, 29462, 2 ); }
public static string jn ( ) { return sh [1015] ?? si ( 1015, 29464, 2 ); }
public static string jO ( ) { return sh [1016] ?? si ( 1016, 29466, 2 ); }
public static string jo ( ) { return sh [1017] ?? si ( 1017, 29468, 2 ); }
public static string jP ( ) { return sh [1018] ?? si ( 1018, 29470, 2 ); }
public static string jp ( ) { return sh [1019] ?? si ( 1019, 29472, 2 ); }
public static string jQ ( ) { return sh [1020] ?? si ( 1020, 29474, 2 ); }
/// <summary>
/// jq breaks the run of 2s with 8, so jR begins at 29476 + 8 = 29484.
/// </summary>
public static string jq ( ) { return sh [1021] ?? si ( 1021, 29476, 8 ); }
public static string jR ( ) { return sh [1022] ?? si ( 1022, 29484, 9 ); }
public static string jr ( ) { return sh [1023] ?? si ( 1023, 29493, 12 ); }
public static string jS ( ) { return sh [1024] ?? si ( 1024, 29505, 11 ); }
public static string js ( ) { return sh [1025] ?? si ( 1025, 29516, 13 ); }
public static string jT ( ) { return sh [1026] ?? si ( 1026, 29529, 11 ); }
public static string jt ( ) { return sh [1027] ?? si ( 1027, 29540, 8 ); }
public static string jU ( ) { return sh [1028] ?? si ( 1028, 29548, 24 ); }
public static string ju ( ) { return sh [1029] ?? si ( 1029, 29572, 19 ); }
public static string jV ( ) { return sh [1030] ?? si ( 1030, 29591, 9 ); }
public static string jv ( ) { return sh [1031] ?? si ( 1031, 29600, 49 ); }
public static string jW ( ) { return sh [1032] ?? si ( 1032, 29649, 22 ); }
public static string jw ( ) { return sh [1033] ?? si ( 1033, 29671, 17 ); }
public static string jX ( ) { return sh [1034] ?? si ( 1034, 29688, 9 ); }
public static string jx ( ) { return sh [1035] ?? si ( 1035, 29697, 15 ); }
public static string jY ( ) { return sh [1036] ?? si ( 1036, 29712, 11 ); }
/// <summary>
/// jy takes 43 and jZ takes 48, so the chain moves from 29723 to 29766 and then to 29814.
/// </summary>
public static string jy ( ) { return sh [1037] ?? si ( 1037, 29723, 43 ); }
public static string jZ ( ) { return sh [1038] ?? si ( 1038, 29766, 48 ); }
public static string jz ( ) { return sh [1039] ?? si ( 1039, 29814, 5 ); }
/// <summary>
/// KA spans only 3, from 29819 to 29822. Ka then takes 54.
/// </summary>
public static string KA ( ) { return sh [1040] ?? si ( 1040, 29819, 3 ); }
public static string Ka ( ) { return sh [1041] ?? si ( 1041, 29822, 54 ); }
public static string KB ( ) { return sh [1042] ?? si ( 1042, 29876, 65 ); }
public static string Kb ( ) { return sh [1043] ?? si ( 1043, 29941, 54 ); }
public static string KC ( ) { return sh [1044] ?? si ( 1044, 29995, 48 ); }
public static string Kc ( ) { return sh [1045] ?? si ( 1045, 30043, 9 ); }
public static string KD ( ) { return sh [1046] ?? si ( 1046, 30052, 5 ); }
public static string Kd ( ) { return sh [1047] ?? si ( 1047, 30057, 7 ); }
public static string KE ( ) { return sh [1048] ?? si ( 1048, 30064, 4 ); }
public static string Ke ( ) { return sh [1049] ?? si ( 1049, 30068, 37 ); }
/// <summary>
/// KF takes 96, so Kf's second argument is 30105 + 96 = 30201.
/// </summary>
public static string KF ( ) { return sh [1050] ?? si ( 1050, 30105, 96 ); }
public static string Kf ( ) { return sh [1051] ?? si ( 1051, 30201, 20 ); }
public static string KG ( ) { return sh [1052] ?? si ( 1052, 30221, 10 ); }
public static string Kg ( ) { return sh [1053] ?? si ( 1053, 30231, 10 ); }
/// <summary>
/// KH and Kh take 1 each, giving 30241, 30242 and then 30243 for KI.
/// </summary>
public static string KH ( ) { return sh [1054] ?? si ( 1054, 30241, 1 ); }
public static string Kh ( ) { return sh [1055] ?? si ( 1055, 30242, 1 ); }
public static string KI ( ) { return sh [1056] ?? si ( 1056, 30243, 17 ); }
public static string Ki ( ) { return sh [1057] ?? si ( 1057, 30260, 9 ); }
public static string KJ ( ) { return sh [1058] ?? si ( 1058, 30269, 8 ); }
/// <summary>
/// At 106, Kj's third argument moves the chain from 30277 to 30383.
/// </summary>
public static string Kj ( ) { return sh [1059] ?? si ( 1059, 30277, 106 ); }
public static string KK ( ) { return sh [1060] ?? si ( 1060, 30383, 6 ); }
public static string Kk ( ) { return sh [1061] ?? si ( 1061, 30389, 6 ); }
public static string KL ( ) { return sh [1062] ?? si ( 1062, 30395, 6 ); }
public static string Kl ( ) { return sh [1063] ?? si ( 1063, 30401, 5 ); }
/// <summary>
/// KM takes 43 and sits between two runs of 6s. Km therefore starts at 30406 + 43 = 30449.
/// </summary>
public static string KM ( ) { return sh [1064] ?? si ( 1064, 30406, 43 ); }
public static string Km ( ) { return sh [1065] ?? si ( 1065, 30449, 6 ); }
public static string KN ( ) { return sh [1066] ?? si ( 1066, 30455, 6 ); }
public static string Kn ( ) { return sh [1067] ?? si ( 1067, 30461, 6 ); }
public static string KO ( ) { return sh [1068] ?? si ( 1068, 30467, 17 ); }
public static string Ko ( ) { return sh [1069] ?? si ( 1069, 30484, 44 ); }
/// <summary>
/// KP takes 140, the largest value near the end of the list: 30528 + 140 = 30668.
/// </summary>
public static string KP ( ) { return sh [1070] ?? si ( 1070, 30528, 140 ); }
public static string Kp ( ) { return sh [1071] ?? si ( 1071, 30668, 29 ); }
public static string KQ ( ) { return sh [1072] ?? si ( 1072, 30697, 64 ); }
/// <summary>
/// This is the last accessor in the file, at index 1073. Its range ends at 30761 + 72 = 30833, the
/// top of the span these calls cover.
/// </summary>
public static string Kq ( ) { return sh [1073] ?? si ( 1073, 30761, 72 ); }
    }
}
