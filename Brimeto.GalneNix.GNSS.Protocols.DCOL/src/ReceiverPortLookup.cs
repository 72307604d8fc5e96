/*
 * Holds the lookup data for receiver ports and GNSS types in one static class. It declares several
 * int-valued enums, a set of byte constants, two switch-based methods that turn a ReceiverGroup or
 * a GnssSelector into a GNSSType, and two read-only tables keyed by name. The static constructor
 * fills both tables once, and the runtime runs it before the first use of any static member, so
 * callers reach the tables only after they are built. The keys, the port-id values and every
 * GNSSType result come from StringTable and ConstantTable when they are called. What a given name
 * or number means is therefore settled in those tables and not in this class.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimeto.GalneNix.GNSS.Core.Data;

/// <summary>
/// The class is static, so it has no instances, and internal, so only this assembly can name it.
/// All of its state sits in private static fields that the static constructor sets. No member shown
/// here changes those fields afterwards, so every caller reads the same tables for the life of the
/// process.
/// </summary>
internal static class ReceiverPortLookup
{
    /// <summary>
    /// Every value here plus one is a declared ReceiverOption value. Examples are Serial1 = 0 with
    /// Option1 = 1, BluetoothGNSS = 11 with Option12 = 12, NetworkSocket1 = 20 with Option21 = 21,
    /// and IAP2NMEA = 48 with Option49 = 49. Keep the two enums in step when adding a member to
    /// either one. Values 4–10, 12–14 and 30–45 have no name here. Casting such a number to this
    /// enum still succeeds, but the result matches no member, and ToString returns the bare number.
    /// </summary>
    public enum ZeroBasedReceiverPortID : int
    {
        /// <summary>
        /// The serial entries take 0 through 3 in order, so SerialN has the value N minus one. For
        /// example, Serial3 is 2, and Serial3 plus one gives Option3 in ReceiverOption.
        /// </summary>
        Serial1 = 0,
        Serial2 = 1,

        Serial3 = 2,
        Serial4 = 3,

        /// <summary>
        /// OldRTKRadio has the value 3, the same as Serial4, so the two names are one enum value.
        /// Comparisons cannot tell them apart, and a switch can carry a case for only one of the
        /// two names. Enum.GetName or ToString on 3 may return either name, because the declaration
        /// does not fix which one wins. Its matching option value, 4, is also declared twice in
        /// ReceiverOption.
        /// </summary>
        OldRTKRadio = 3,
        /// <summary>
        /// Nothing is declared between Serial4/OldRTKRadio at 3 and this entry at 11, so values 4
        /// through 10 are unnamed. 11 plus one gives Option12.
        /// </summary>
        BluetoothGNSS = 11,
        /// <summary>
        /// USB at 15 and RTKRadio at 16 sit next to each other after another unnamed gap, 12
        /// through 14. Their option counterparts are Option16 and Option17.
        /// </summary>
        USB = 15,
        RTKRadio = 16,

        /// <summary>
        /// The Bluetooth SPP entries follow RTKRadio without a gap, so BluetoothSPPn equals 16 plus
        /// n. For example, BluetoothSPP3 is 19, and its option counterpart is Option20.
        /// </summary>
        BluetoothSPP1 = 17,
        BluetoothSPP2 = 18,
        BluetoothSPP3 = 19,

        /// <summary>
        /// The ten socket entries run from 20 to 29, so NetworkSocketN equals 19 plus N. For
        /// example, NetworkSocket10 is 29, and its option counterpart is Option30. A new socket
        /// entry at 30 would need a matching Option31, which ReceiverOption does not declare.
        /// </summary>
        NetworkSocket1 = 20,
        NetworkSocket2 = 21,
        NetworkSocket3 = 22,
        NetworkSocket4 = 23,
        NetworkSocket5 = 24,
        NetworkSocket6 = 25,
        NetworkSocket7 = 26,
        NetworkSocket8 = 27,
        NetworkSocket9 = 28,
        NetworkSocket10 = 29,

        /// <summary>
        /// The three IAP2 entries jump from 29 to 46 and run to 48, the highest value in this enum.
        /// Their option counterparts are Option47 to Option49.
        /// </summary>
        IAP2GNSS = 46,
        IAP2Correction = 47,
        IAP2NMEA = 48
    }

    /// <summary>
    /// Each constant's name carries its own value, so Code7 is 7. C# compiles const fields straight
    /// into the code that reads them. Changing a value here therefore takes effect only in code
    /// that is rebuilt against this class.
    /// </summary>
    public static class ProtocolCodes
    {
        /// <summary>
        /// 2 and 3 are the lowest codes. No constant is declared for 0, 1 or 4.
        /// </summary>
        public const byte Code2 = 2;
        public const byte Code3 = 3;

        /// <summary>
        /// 5 through 8 form the one run of four codes in a row. Nothing is declared for 9 through
        /// 15.
        /// </summary>
        public const byte Code5 = 5;
        public const byte Code6 = 6;
        public const byte Code7 = 7;
        public const byte Code8 = 8;

        /// <summary>
        /// 16 and 21 stand alone. 21 is the largest code, and every value fits easily in a byte.
        /// </summary>
        public const byte Code16 = 16;
        public const byte Code21 = 21;
    }

    /// <summary>
    /// Values run from 0 to 5 and then jump to 10, so 6 through 9 are unnamed. Within the code
    /// shown, this enum is used only as the input to MapGroupToGnssType, which handles every named
    /// member.
    /// </summary>
    public enum ReceiverGroup : int
    {
        Variant0 = 0,
        Variant1 = 1,
        Variant2 = 2,
        Variant3 = 3,
        Variant4 = 4,
        Variant5 = 5,
        /// <summary>
        /// Variant10 is the one member outside the 0–5 run. It gets its own case in
        /// MapGroupToGnssType, and its result differs from the result for Selector10 in
        /// MapSelectorToGnssType.
        /// </summary>
        Variant10 = 10
    }

    /// <summary>
    /// Values 0 through 10 have no gaps, plus a single far value of 255. MapSelectorToGnssType
    /// handles only some of them explicitly, and the rest fall through to its default result.
    /// </summary>
    public enum GnssSelector : int
    {
        Selector0 = 0,
        Selector1 = 1,
        Selector2 = 2,
        Selector3 = 3,
        Selector4 = 4,
        Selector5 = 5,
        Selector6 = 6,
        Selector7 = 7,
        Selector8 = 8,
        Selector9 = 9,
        Selector10 = 10,
        /// <summary>
        /// 255 is the largest value a byte can hold. MapSelectorToGnssType has no case for it, so
        /// it yields the default ConstantTable.Get(1), the same as Selector8 and Selector9.
        /// </summary>
        SelectorUnknown = 255
    }

    /// <summary>
    /// The declared values are 1 to 4, 12, 16 to 30, and 47 to 49. Together they are exactly the
    /// ZeroBasedReceiverPortID values each increased by one, with 4 named twice to match the
    /// doubled port value 3.
    /// </summary>
    public enum ReceiverOption : int
    {
        Option1 = 1,
        Option2 = 2,
        Option3 = 3,
        Option4 = 4,
        /// <summary>
        /// Option4Alias shares the value 4 with Option4, so the runtime treats them as one value. A
        /// switch can list only one of the two names, and ToString on 4 may give either name.
        /// </summary>
        Option4Alias = 4,
        Option12 = 12,
        Option16 = 16,
        Option17 = 17,
        Option18 = 18,
        Option19 = 19,
        Option20 = 20,
        Option21 = 21,
        Option22 = 22,
        Option23 = 23,
        Option24 = 24,
        Option25 = 25,
        Option26 = 26,
        Option27 = 27,
        Option28 = 28,
        Option29 = 29,
        Option30 = 30,
        /// <summary>
        /// These last three values are the IAP2 port ids 46–48 plus one. They are separated from
        /// Option30 by the unnamed values 31 through 46.
        /// </summary>
        Option47 = 47,
        Option48 = 48,
        Option49 = 49
    }

    /// <summary>
    /// Turns a ReceiverGroup into a GNSSType by casting a number fetched from ConstantTable. The
    /// method has no state and needs no setup beyond ConstantTable being usable. The argument
    /// passed to ConstantTable.Get is what separates one group from another. The two mapping
    /// methods share most of their arguments, so a change to one usually needs checking against the
    /// other.
    /// </summary>
    public static GNSSType MapGroupToGnssType(ReceiverGroup group)
    {
        // The switch tests only the named members. An int cast to ReceiverGroup that is not
        // declared, such as 6 or 42, is accepted without a range check and reaches the default
        // return below.
        switch (group)
        {
            // Variant0 through Variant4 use arguments 0, 5, 6, 7 and 8. These are the same
            // arguments MapSelectorToGnssType uses for Selector0 through Selector4, so the two
            // methods agree for inputs 0–4.
            case ReceiverGroup.Variant0: return (GNSSType)ConstantTable.Get(0);
            case ReceiverGroup.Variant1: return (GNSSType)ConstantTable.Get(5);
            case ReceiverGroup.Variant2: return (GNSSType)ConstantTable.Get(6);
            case ReceiverGroup.Variant3: return (GNSSType)ConstantTable.Get(7);
            case ReceiverGroup.Variant4: return (GNSSType)ConstantTable.Get(8);
            // Variant5 uses argument 9, the same as Selector5 in the other method, so input 5 also
            // agrees between the two.
            case ReceiverGroup.Variant5: return (GNSSType)ConstantTable.Get(9);
            // Here the two methods part ways. Variant10 gives ConstantTable.Get(10), while
            // Selector10 gives ConstantTable.Get(9). Among the selectors, only Selector6 reaches
            // Get(10).
            case ReceiverGroup.Variant10: return (GNSSType)ConstantTable.Get(10);
        }
        // This is reached for any value without a case. For example, (ReceiverGroup)7 goes through
        // the switch unmatched and returns (GNSSType)ConstantTable.Get(1). Get(1) is also the
        // value of the first entry the static constructor puts into the port table.
        return (GNSSType)ConstantTable.Get(1);
    }

    /// <summary>
    /// Turns a GnssSelector into a GNSSType using the same ConstantTable arguments as
    /// MapGroupToGnssType, but several selectors share a result. Selectors 5, 7 and 10 all give
    /// Get(9), and selectors 8, 9 and 255 all give Get(1). The mapping therefore cannot be
    /// reversed: a GNSSType does not identify a single selector.
    /// </summary>
    public static GNSSType MapSelectorToGnssType(GnssSelector selector)
    {
        // As in the group method, the switch only tests named members. A GnssSelector cast from an
        // undeclared int, such as 200, falls to the default return without any error.
        switch (selector)
        {
            // Inputs 0 to 4 match MapGroupToGnssType case for case, using arguments 0, 5, 6, 7 and
            // 8. For example, Selector3 and Variant3 both return (GNSSType)ConstantTable.Get(7).
            case GnssSelector.Selector0: return (GNSSType)ConstantTable.Get(0);
            case GnssSelector.Selector1: return (GNSSType)ConstantTable.Get(5);
            case GnssSelector.Selector2: return (GNSSType)ConstantTable.Get(6);
            case GnssSelector.Selector3: return (GNSSType)ConstantTable.Get(7);
            case GnssSelector.Selector4: return (GNSSType)ConstantTable.Get(8);

            // These three stacked labels share one return. Selector5, Selector7 and Selector10
            // each give (GNSSType)ConstantTable.Get(9). This is why Selector10 and Variant10
            // differ.
            case GnssSelector.Selector5:
            case GnssSelector.Selector7:
            case GnssSelector.Selector10:
                return (GNSSType)ConstantTable.Get(9);

            // Selector6 is the only selector mapped to Get(10). Meanwhile, 6 is not a
            // ReceiverGroup value at all, so each method reaches Get(10) from a different input
            // number.
            case GnssSelector.Selector6: return (GNSSType)ConstantTable.Get(10);
        }
        // Selector8, Selector9, SelectorUnknown (255) and any undeclared value all end here with
        // (GNSSType)ConstantTable.Get(1).
        return (GNSSType)ConstantTable.Get(1);
    }

    /// <summary>
    /// Exposes the name-to-port-id table that the static constructor builds. Callers can look up
    /// and enumerate entries but get no Add or Remove access through this type. A lookup of a name
    /// that is absent throws KeyNotFoundException through the indexer, so use TryGetValue or
    /// ContainsKey when the name may be absent.
    /// </summary>
    static public ReadOnlyDictionary<string, int> PortIdsByName
    {
        get
        {
            // Returns the single stored wrapper, so every call hands back the same object. It is a
            // view over PortIdsByNameDictionary and not a copy, so a reader sees whatever that
            // dictionary holds at the time of the read.
            return PortIdsByNameInner;
        }
    }

    /// <summary>
    /// The null initializer runs as part of static field initialization, which C# runs before the
    /// static constructor body. The static constructor then replaces it, so callers outside the
    /// class only ever see the built wrapper.
    /// </summary>
    static private ReadOnlyDictionary<string, int> PortIdsByNameInner = null;
    /// <summary>
    /// This is the mutable store behind PortIdsByName. The read-only wrapper only forwards to it,
    /// so any later change made here would show through the public property. No member shown writes
    /// to it after the static constructor.
    /// </summary>
    static private Dictionary<string, int> PortIdsByNameDictionary = null;

    /// <summary>
    /// Exposes the name-to-builder table. The values are the three PortBuilderRoot instances
    /// created once in the static constructor, so every caller that looks up the same name gets the
    /// same shared object.
    /// </summary>
    static public ReadOnlyDictionary<string, PortBuilderRoot> HandlersByName
    {
        get
        {
            // Unlike PortIdsByName, this allocates a new wrapper around HandlersByNameInner on
            // every call. Two calls therefore return different objects that hold the same entries:
            // reference equality between them is false, but every lookup gives the same builder
            // instance.
            return new ReadOnlyDictionary<string, PortBuilderRoot>(HandlersByNameInner);
        }
    }

    /// <summary>
    /// Set once by the static constructor to wrap a local dictionary. After that, this wrapper is
    /// the only reference to the builder map, so no shown code can add or remove handlers.
    /// </summary>
    static private ReadOnlyDictionary<string, PortBuilderRoot> HandlersByNameInner = null;


    /// <summary>
    /// The runtime runs this once per process, before the first access to any static member. It
    /// blocks other threads until the body finishes. The port table is built first and then
    /// wrapped, and after that the handler table is built and wrapped. If any step throws, the type
    /// fails to initialize, and every later use of ReceiverPortLookup throws
    /// TypeInitializationException.
    /// </summary>
    static ReceiverPortLookup()
    {
        // Each pair in this initializer is added with Dictionary.Add in the order written. If two
        // keys from StringTable came out equal, Add would throw ArgumentException, and a null key
        // would throw ArgumentNullException. Either one aborts the static constructor. Keys use
        // the default string comparer, so lookups are ordinal and case-sensitive. Values are not
        // checked for uniqueness, so two names may map to the same id. The first entries use
        // ConstantTable arguments 1, 0 and then 5 to 10, the same arguments the two GNSS mappings
        // return, and later entries climb to 596.
        PortIdsByNameDictionary = new Dictionary<string, int>
        {
                { StringTable.GetString2(27258), ConstantTable.Get(1) },
                { StringTable.GetString2(27252), ConstantTable.Get(0) },
                { StringTable.GetString2(27254), ConstantTable.Get(5) },
                { StringTable.GetString2(27251), ConstantTable.Get(6) },
                { StringTable.GetString2(27244), ConstantTable.Get(7) },
                { StringTable.GetString2(27241), ConstantTable.Get(8) },
                { StringTable.GetString2(27242), ConstantTable.Get(9) },
                { StringTable.GetString2(27239), ConstantTable.Get(10) },
                { StringTable.GetString2(27232), ConstantTable.Get(11) },
                { StringTable.GetString2(27165), ConstantTable.Get(12) },
                { StringTable.GetString2(27166), ConstantTable.Get(4) },
                { StringTable.GetString2(27163), ConstantTable.Get(13) },
                { StringTable.GetString2(27156), ConstantTable.Get(14) },
                { StringTable.GetString2(27153), ConstantTable.Get(15) },
                { StringTable.GetString2(27154), ConstantTable.Get(16) },
                { StringTable.GetString2(27151), ConstantTable.Get(17) },
                { StringTable.GetString2(27144), ConstantTable.Get(18) },
                { StringTable.GetString2(27141), ConstantTable.Get(19) },
                { StringTable.GetString2(27142), ConstantTable.Get(20) },
                { StringTable.GetString2(27139), ConstantTable.Get(21) },
                { StringTable.GetString2(27196), ConstantTable.Get(22) },
                { StringTable.GetString2(27193), ConstantTable.Get(23) },
                { StringTable.GetString2(27194), ConstantTable.Get(24) },
                { StringTable.GetString2(27191), ConstantTable.Get(25) },
                { StringTable.GetString2(27184), ConstantTable.Get(26) },
                { StringTable.GetString2(27181), ConstantTable.Get(27) },
                { StringTable.GetString2(27182), ConstantTable.Get(28) },
                { StringTable.GetString2(27179), ConstantTable.Get(29) },
                { StringTable.GetString2(27172), ConstantTable.Get(30) },
                { StringTable.GetString2(27169), ConstantTable.Get(31) },
                { StringTable.GetString2(27170), ConstantTable.Get(32) },
                { StringTable.GetString2(27615), ConstantTable.Get(33) },
                { StringTable.GetString2(27608), ConstantTable.Get(34) },
                { StringTable.GetString2(27605), ConstantTable.Get(35) },
                { StringTable.GetString2(27606), ConstantTable.Get(36) },
                { StringTable.GetString2(27603), ConstantTable.Get(37) },
                { StringTable.GetString2(27596), ConstantTable.Get(38) },
                { StringTable.GetString2(27593), ConstantTable.Get(39) },
                { StringTable.GetString2(27594), ConstantTable.Get(40) },
                { StringTable.GetString2(27591), ConstantTable.Get(41) },
                { StringTable.GetString2(27584), ConstantTable.Get(42) },
                { StringTable.GetString2(27645), ConstantTable.Get(43) },
                { StringTable.GetString2(27646), ConstantTable.Get(44) },
                { StringTable.GetString2(27643), ConstantTable.Get(45) },
                { StringTable.GetString2(27636), ConstantTable.Get(3) },
                { StringTable.GetString2(27633), ConstantTable.Get(46) },
                { StringTable.GetString2(27634), ConstantTable.Get(47) },
                { StringTable.GetString2(27631), ConstantTable.Get(48) },
                { StringTable.GetString2(27624), ConstantTable.Get(49) },
                { StringTable.GetString2(27621), ConstantTable.Get(50) },
                { StringTable.GetString2(27622), ConstantTable.Get(51) },
                { StringTable.GetString2(27619), ConstantTable.Get(52) },
                { StringTable.GetString2(27548), ConstantTable.Get(53) },
                { StringTable.GetString2(27545), ConstantTable.Get(54) },
                { StringTable.GetString2(27546), ConstantTable.Get(55) },
                { StringTable.GetString2(27543), ConstantTable.Get(56) },
                { StringTable.GetString2(27536), ConstantTable.Get(57) },
                { StringTable.GetString2(27533), ConstantTable.Get(58) },
                { StringTable.GetString2(27534), ConstantTable.Get(59) },
                { StringTable.GetString2(27531), ConstantTable.Get(2) },
                { StringTable.GetString2(27524), ConstantTable.Get(60) },
                { StringTable.GetString2(27521), ConstantTable.Get(61) },
                { StringTable.GetString2(27522), ConstantTable.Get(62) },
                { StringTable.GetString2(27583), ConstantTable.Get(63) },
                { StringTable.GetString2(27576), ConstantTable.Get(64) },
                { StringTable.GetString2(27573), ConstantTable.Get(65) },
                { StringTable.GetString2(27574), ConstantTable.Get(66) },
                { StringTable.GetString2(27571), ConstantTable.Get(67) },
                { StringTable.GetString2(27564), ConstantTable.Get(68) },
                { StringTable.GetString2(27561), ConstantTable.Get(69) },
                { StringTable.GetString2(27562), ConstantTable.Get(70) },
                { StringTable.GetString2(27559), ConstantTable.Get(71) },
                { StringTable.GetString2(27552), ConstantTable.Get(72) },
                { StringTable.GetString2(27485), ConstantTable.Get(73) },
                { StringTable.GetString2(27486), ConstantTable.Get(74) },
                { StringTable.GetString2(27483), ConstantTable.Get(75) },
                { StringTable.GetString2(27476), ConstantTable.Get(76) },
                { StringTable.GetString2(27473), ConstantTable.Get(77) },
                { StringTable.GetString2(27474), ConstantTable.Get(78) },
                { StringTable.GetString2(27471), ConstantTable.Get(79) },
                { StringTable.GetString2(27464), ConstantTable.Get(80) },
                { StringTable.GetString2(27461), ConstantTable.Get(81) },
                { StringTable.GetString2(27462), ConstantTable.Get(82) },
                { StringTable.GetString2(27459), ConstantTable.Get(83) },
                { StringTable.GetString2(27516), ConstantTable.Get(84) },
                { StringTable.GetString2(27513), ConstantTable.Get(85) },
                { StringTable.GetString2(27514), ConstantTable.Get(86) },
                { StringTable.GetString2(27511), ConstantTable.Get(87) },
                { StringTable.GetString2(27504), ConstantTable.Get(88) },
                { StringTable.GetString2(27501), ConstantTable.Get(89) },
                { StringTable.GetString2(27502), ConstantTable.Get(90) },
                { StringTable.GetString2(27499), ConstantTable.Get(91) },
                { StringTable.GetString2(27492), ConstantTable.Get(92) },
                { StringTable.GetString2(27489), ConstantTable.Get(93) },
                { StringTable.GetString2(27490), ConstantTable.Get(94) },
                { StringTable.GetString2(27423), ConstantTable.Get(95) },
                { StringTable.GetString2(27416), ConstantTable.Get(96) },
                { StringTable.GetString2(27413), ConstantTable.Get(97) },
                { StringTable.GetString2(27414), ConstantTable.Get(98) },
                { StringTable.GetString2(27411), ConstantTable.Get(99) },
                { StringTable.GetString2(27404), ConstantTable.Get(100) },
                { StringTable.GetString2(27401), ConstantTable.Get(101) },
                { StringTable.GetString2(27402), ConstantTable.Get(102) },
                { StringTable.GetString2(27399), ConstantTable.Get(103) },
                { StringTable.GetString2(27392), ConstantTable.Get(104) },
                { StringTable.GetString2(27453), ConstantTable.Get(105) },
                { StringTable.GetString2(27454), ConstantTable.Get(106) },
                { StringTable.GetString2(27451), ConstantTable.Get(107) },
                { StringTable.GetString2(27444), ConstantTable.Get(108) },
                { StringTable.GetString2(27441), ConstantTable.Get(109) },
                { StringTable.GetString2(27442), ConstantTable.Get(110) },
                { StringTable.GetString2(27439), ConstantTable.Get(111) },
                { StringTable.GetString2(27432), ConstantTable.Get(112) },
                { StringTable.GetString2(27429), ConstantTable.Get(113) },
                { StringTable.GetString2(27430), ConstantTable.Get(114) },
                { StringTable.GetString2(27427), ConstantTable.Get(115) },
                { StringTable.GetString2(26844), ConstantTable.Get(116) },
                { StringTable.GetString2(26841), ConstantTable.Get(117) },
                { StringTable.GetString2(26842), ConstantTable.Get(118) },
                { StringTable.GetString2(26839), ConstantTable.Get(119) },
                { StringTable.GetString2(26832), ConstantTable.Get(120) },
                { StringTable.GetString2(26829), ConstantTable.Get(121) },
                { StringTable.GetString2(26830), ConstantTable.Get(122) },
                { StringTable.GetString2(26827), ConstantTable.Get(123) },
                { StringTable.GetString2(26820), ConstantTable.Get(124) },
                { StringTable.GetString2(26817), ConstantTable.Get(125) },
                { StringTable.GetString2(26818), ConstantTable.Get(126) },
                { StringTable.GetString2(26879), ConstantTable.Get(127) },
                { StringTable.GetString2(26872), ConstantTable.Get(128) },
                { StringTable.GetString2(26869), ConstantTable.Get(129) },
                { StringTable.GetString2(26870), ConstantTable.Get(130) },
                { StringTable.GetString2(26867), ConstantTable.Get(131) },
                { StringTable.GetString2(26860), ConstantTable.Get(132) },
                { StringTable.GetString2(26857), ConstantTable.Get(133) },
                { StringTable.GetString2(26858), ConstantTable.Get(134) },
                { StringTable.GetString2(26855), ConstantTable.Get(135) },
                { StringTable.GetString2(26848), ConstantTable.Get(136) },
                { StringTable.GetString2(26781), ConstantTable.Get(137) },
                { StringTable.GetString2(26782), ConstantTable.Get(138) },
                { StringTable.GetString2(26779), ConstantTable.Get(139) },
                { StringTable.GetString2(26772), ConstantTable.Get(140) },
                { StringTable.GetString2(26769), ConstantTable.Get(141) },
                { StringTable.GetString2(26770), ConstantTable.Get(142) },
                { StringTable.GetString2(26767), ConstantTable.Get(143) },
                { StringTable.GetString2(26760), ConstantTable.Get(144) },
                { StringTable.GetString2(26757), ConstantTable.Get(145) },
                { StringTable.GetString2(26758), ConstantTable.Get(146) },
                { StringTable.GetString2(26755), ConstantTable.Get(147) },
                { StringTable.GetString2(26812), ConstantTable.Get(148) },
                { StringTable.GetString2(26809), ConstantTable.Get(149) },
                { StringTable.GetString2(26810), ConstantTable.Get(150) },
                { StringTable.GetString2(26807), ConstantTable.Get(151) },
                { StringTable.GetString2(26800), ConstantTable.Get(152) },
                { StringTable.GetString2(26797), ConstantTable.Get(153) },
                { StringTable.GetString2(26798), ConstantTable.Get(154) },
                { StringTable.GetString2(26795), ConstantTable.Get(155) },
                { StringTable.GetString2(26788), ConstantTable.Get(156) },
                { StringTable.GetString2(26785), ConstantTable.Get(157) },
                { StringTable.GetString2(26786), ConstantTable.Get(158) },
                { StringTable.GetString2(26719), ConstantTable.Get(159) },
                { StringTable.GetString2(26712), ConstantTable.Get(160) },
                { StringTable.GetString2(26709), ConstantTable.Get(161) },
                { StringTable.GetString2(26710), ConstantTable.Get(162) },
                { StringTable.GetString2(26707), ConstantTable.Get(163) },
                { StringTable.GetString2(26700), ConstantTable.Get(164) },
                { StringTable.GetString2(26697), ConstantTable.Get(165) },
                { StringTable.GetString2(26698), ConstantTable.Get(166) },
                { StringTable.GetString2(26695), ConstantTable.Get(167) },
                { StringTable.GetString2(26688), ConstantTable.Get(168) },
                { StringTable.GetString2(26749), ConstantTable.Get(169) },
                { StringTable.GetString2(26750), ConstantTable.Get(170) },
                { StringTable.GetString2(26747), ConstantTable.Get(171) },
                { StringTable.GetString2(26740), ConstantTable.Get(172) },
                { StringTable.GetString2(26737), ConstantTable.Get(173) },
                { StringTable.GetString2(26738), ConstantTable.Get(174) },
                { StringTable.GetString2(26735), ConstantTable.Get(175) },
                { StringTable.GetString2(26728), ConstantTable.Get(176) },
                { StringTable.GetString2(26725), ConstantTable.Get(177) },
                { StringTable.GetString2(26726), ConstantTable.Get(178) },
                { StringTable.GetString2(26723), ConstantTable.Get(179) },
                { StringTable.GetString2(26652), ConstantTable.Get(180) },
                { StringTable.GetString2(26649), ConstantTable.Get(181) },
                { StringTable.GetString2(26650), ConstantTable.Get(182) },
                { StringTable.GetString2(26647), ConstantTable.Get(183) },
                { StringTable.GetString2(26640), ConstantTable.Get(184) },
                { StringTable.GetString2(26637), ConstantTable.Get(185) },
                { StringTable.GetString2(26638), ConstantTable.Get(186) },
                { StringTable.GetString2(26635), ConstantTable.Get(187) },
                { StringTable.GetString2(26628), ConstantTable.Get(188) },
                { StringTable.GetString2(26625), ConstantTable.Get(189) },
                { StringTable.GetString2(26626), ConstantTable.Get(190) },
                { StringTable.GetString2(26687), ConstantTable.Get(191) },
                { StringTable.GetString2(26680), ConstantTable.Get(192) },
                { StringTable.GetString2(26677), ConstantTable.Get(193) },
                { StringTable.GetString2(26678), ConstantTable.Get(194) },
                { StringTable.GetString2(26675), ConstantTable.Get(195) },
                { StringTable.GetString2(26668), ConstantTable.Get(196) },
                { StringTable.GetString2(26665), ConstantTable.Get(197) },
                { StringTable.GetString2(26666), ConstantTable.Get(198) },
                { StringTable.GetString2(26663), ConstantTable.Get(199) },
                { StringTable.GetString2(26656), ConstantTable.Get(200) },
                { StringTable.GetString2(27101), ConstantTable.Get(201) },
                { StringTable.GetString2(27102), ConstantTable.Get(202) },
                { StringTable.GetString2(27099), ConstantTable.Get(203) },
                { StringTable.GetString2(27092), ConstantTable.Get(204) },
                { StringTable.GetString2(27089), ConstantTable.Get(205) },
                { StringTable.GetString2(27090), ConstantTable.Get(206) },
                { StringTable.GetString2(27087), ConstantTable.Get(207) },
                { StringTable.GetString2(27080), ConstantTable.Get(208) },
                { StringTable.GetString2(27077), ConstantTable.Get(209) },
                { StringTable.GetString2(27078), ConstantTable.Get(210) },
                { StringTable.GetString2(27075), ConstantTable.Get(211) },
                { StringTable.GetString2(27132), ConstantTable.Get(212) },
                { StringTable.GetString2(27129), ConstantTable.Get(213) },
                { StringTable.GetString2(27130), ConstantTable.Get(214) },
                { StringTable.GetString2(27127), ConstantTable.Get(215) },
                { StringTable.GetString2(27120), ConstantTable.Get(216) },
                { StringTable.GetString2(27117), ConstantTable.Get(217) },
                { StringTable.GetString2(27118), ConstantTable.Get(218) },
                { StringTable.GetString2(27115), ConstantTable.Get(219) },
                { StringTable.GetString2(27108), ConstantTable.Get(220) },
                { StringTable.GetString2(27105), ConstantTable.Get(221) },
                { StringTable.GetString2(27106), ConstantTable.Get(222) },
                { StringTable.GetString2(27039), ConstantTable.Get(223) },
                { StringTable.GetString2(27032), ConstantTable.Get(224) },
                { StringTable.GetString2(27029), ConstantTable.Get(225) },
                { StringTable.GetString2(27030), ConstantTable.Get(226) },
                { StringTable.GetString2(27027), ConstantTable.Get(227) },
                { StringTable.GetString2(27020), ConstantTable.Get(228) },
                { StringTable.GetString2(27017), ConstantTable.Get(229) },
                { StringTable.GetString2(27018), ConstantTable.Get(230) },
                { StringTable.GetString2(27015), ConstantTable.Get(231) },
                { StringTable.GetString2(27008), ConstantTable.Get(232) },
                { StringTable.GetString2(27069), ConstantTable.Get(233) },
                { StringTable.GetString2(27070), ConstantTable.Get(234) },
                { StringTable.GetString2(27067), ConstantTable.Get(235) },
                { StringTable.GetString2(27060), ConstantTable.Get(236) },
                { StringTable.GetString2(27057), ConstantTable.Get(237) },
                { StringTable.GetString2(27058), ConstantTable.Get(238) },
                { StringTable.GetString2(27055), ConstantTable.Get(239) },
                { StringTable.GetString2(27048), ConstantTable.Get(240) },
                { StringTable.GetString2(27045), ConstantTable.Get(241) },
                { StringTable.GetString2(27046), ConstantTable.Get(242) },
                { StringTable.GetString2(27043), ConstantTable.Get(243) },
                { StringTable.GetString2(26972), ConstantTable.Get(244) },
                { StringTable.GetString2(26969), ConstantTable.Get(245) },
                { StringTable.GetString2(26970), ConstantTable.Get(246) },
                { StringTable.GetString2(26967), ConstantTable.Get(247) },
                { StringTable.GetString2(26960), ConstantTable.Get(248) },
                { StringTable.GetString2(26957), ConstantTable.Get(249) },
                { StringTable.GetString2(26958), ConstantTable.Get(250) },
                { StringTable.GetString2(26955), ConstantTable.Get(251) },
                { StringTable.GetString2(26948), ConstantTable.Get(252) },
                { StringTable.GetString2(26945), ConstantTable.Get(253) },
                { StringTable.GetString2(26946), ConstantTable.Get(254) },
                { StringTable.GetString2(27007), ConstantTable.Get(255) },
                { StringTable.GetString2(27000), ConstantTable.Get(256) },
                { StringTable.GetString2(26997), ConstantTable.Get(257) },
                { StringTable.GetString2(26998), ConstantTable.Get(258) },
                { StringTable.GetString2(26995), ConstantTable.Get(259) },
                { StringTable.GetString2(26988), ConstantTable.Get(260) },
                { StringTable.GetString2(26985), ConstantTable.Get(261) },
                { StringTable.GetString2(26986), ConstantTable.Get(262) },
                { StringTable.GetString2(26983), ConstantTable.Get(263) },
                { StringTable.GetString2(26976), ConstantTable.Get(264) },
                { StringTable.GetString2(26909), ConstantTable.Get(265) },
                { StringTable.GetString2(26910), ConstantTable.Get(266) },
                { StringTable.GetString2(26907), ConstantTable.Get(267) },
                { StringTable.GetString2(26900), ConstantTable.Get(268) },
                { StringTable.GetString2(26897), ConstantTable.Get(269) },
                { StringTable.GetString2(26898), ConstantTable.Get(270) },
                { StringTable.GetString2(26895), ConstantTable.Get(271) },
                { StringTable.GetString2(26888), ConstantTable.Get(272) },
                { StringTable.GetString2(26885), ConstantTable.Get(273) },
                { StringTable.GetString2(26886), ConstantTable.Get(274) },
                { StringTable.GetString2(26883), ConstantTable.Get(275) },
                { StringTable.GetString2(26940), ConstantTable.Get(276) },
                { StringTable.GetString2(26937), ConstantTable.Get(277) },
                { StringTable.GetString2(26938), ConstantTable.Get(278) },
                { StringTable.GetString2(26935), ConstantTable.Get(279) },
                { StringTable.GetString2(26928), ConstantTable.Get(280) },
                { StringTable.GetString2(26925), ConstantTable.Get(281) },
                { StringTable.GetString2(26926), ConstantTable.Get(282) },
                { StringTable.GetString2(26923), ConstantTable.Get(283) },
                { StringTable.GetString2(26916), ConstantTable.Get(284) },
                { StringTable.GetString2(26913), ConstantTable.Get(285) },
                { StringTable.GetString2(26914), ConstantTable.Get(286) },
                { StringTable.GetString2(28383), ConstantTable.Get(287) },
                { StringTable.GetString2(28376), ConstantTable.Get(288) },
                { StringTable.GetString2(28373), ConstantTable.Get(289) },
                { StringTable.GetString2(28374), ConstantTable.Get(290) },
                { StringTable.GetString2(28371), ConstantTable.Get(291) },
                { StringTable.GetString2(28364), ConstantTable.Get(292) },
                { StringTable.GetString2(28361), ConstantTable.Get(293) },
                { StringTable.GetString2(28362), ConstantTable.Get(294) },
                { StringTable.GetString2(28359), ConstantTable.Get(295) },
                { StringTable.GetString2(28352), ConstantTable.Get(296) },
                { StringTable.GetString2(28413), ConstantTable.Get(297) },
                { StringTable.GetString2(28414), ConstantTable.Get(298) },
                { StringTable.GetString2(28411), ConstantTable.Get(299) },
                { StringTable.GetString2(28404), ConstantTable.Get(300) },
                { StringTable.GetString2(28401), ConstantTable.Get(301) },
                { StringTable.GetString2(28402), ConstantTable.Get(302) },
                { StringTable.GetString2(28399), ConstantTable.Get(303) },
                { StringTable.GetString2(28392), ConstantTable.Get(304) },
                { StringTable.GetString2(28389), ConstantTable.Get(305) },
                { StringTable.GetString2(28390), ConstantTable.Get(306) },
                { StringTable.GetString2(28387), ConstantTable.Get(307) },
                { StringTable.GetString2(28316), ConstantTable.Get(308) },
                { StringTable.GetString2(28313), ConstantTable.Get(309) },
                { StringTable.GetString2(28314), ConstantTable.Get(310) },
                { StringTable.GetString2(28311), ConstantTable.Get(311) },
                { StringTable.GetString2(28304), ConstantTable.Get(312) },
                { StringTable.GetString2(28301), ConstantTable.Get(313) },
                { StringTable.GetString2(28302), ConstantTable.Get(314) },
                { StringTable.GetString2(28299), ConstantTable.Get(315) },
                { StringTable.GetString2(28292), ConstantTable.Get(316) },
                { StringTable.GetString2(28289), ConstantTable.Get(317) },
                { StringTable.GetString2(28290), ConstantTable.Get(318) },
                { StringTable.GetString2(28351), ConstantTable.Get(319) },
                { StringTable.GetString2(28344), ConstantTable.Get(320) },
                { StringTable.GetString2(28341), ConstantTable.Get(321) },
                { StringTable.GetString2(28342), ConstantTable.Get(322) },
                { StringTable.GetString2(28339), ConstantTable.Get(323) },
                { StringTable.GetString2(28332), ConstantTable.Get(324) },
                { StringTable.GetString2(28329), ConstantTable.Get(325) },
                { StringTable.GetString2(28330), ConstantTable.Get(326) },
                { StringTable.GetString2(28327), ConstantTable.Get(327) },
                { StringTable.GetString2(28320), ConstantTable.Get(328) },
                { StringTable.GetString2(28253), ConstantTable.Get(329) },
                { StringTable.GetString2(28254), ConstantTable.Get(330) },
                { StringTable.GetString2(28251), ConstantTable.Get(331) },
                { StringTable.GetString2(28244), ConstantTable.Get(332) },
                { StringTable.GetString2(28241), ConstantTable.Get(333) },
                { StringTable.GetString2(28242), ConstantTable.Get(334) },
                { StringTable.GetString2(28239), ConstantTable.Get(335) },
                { StringTable.GetString2(28232), ConstantTable.Get(336) },
                { StringTable.GetString2(28229), ConstantTable.Get(337) },
                { StringTable.GetString2(28230), ConstantTable.Get(338) },
                { StringTable.GetString2(28227), ConstantTable.Get(339) },
                { StringTable.GetString2(28284), ConstantTable.Get(340) },
                { StringTable.GetString2(28281), ConstantTable.Get(341) },
                { StringTable.GetString2(28282), ConstantTable.Get(342) },
                { StringTable.GetString2(28279), ConstantTable.Get(343) },
                { StringTable.GetString2(28272), ConstantTable.Get(344) },
                { StringTable.GetString2(28269), ConstantTable.Get(345) },
                { StringTable.GetString2(28270), ConstantTable.Get(346) },
                { StringTable.GetString2(28267), ConstantTable.Get(347) },
                { StringTable.GetString2(28260), ConstantTable.Get(348) },
                { StringTable.GetString2(28257), ConstantTable.Get(349) },
                { StringTable.GetString2(28258), ConstantTable.Get(350) },
                { StringTable.GetString2(28191), ConstantTable.Get(351) },
                { StringTable.GetString2(28184), ConstantTable.Get(352) },
                { StringTable.GetString2(28181), ConstantTable.Get(353) },
                { StringTable.GetString2(28182), ConstantTable.Get(354) },
                { StringTable.GetString2(28179), ConstantTable.Get(355) },
                { StringTable.GetString2(28172), ConstantTable.Get(356) },
                { StringTable.GetString2(28169), ConstantTable.Get(357) },
                { StringTable.GetString2(28170), ConstantTable.Get(358) },
                { StringTable.GetString2(28167), ConstantTable.Get(359) },
                { StringTable.GetString2(28160), ConstantTable.Get(360) },
                { StringTable.GetString2(28221), ConstantTable.Get(361) },
                { StringTable.GetString2(28222), ConstantTable.Get(362) },
                { StringTable.GetString2(28219), ConstantTable.Get(363) },
                { StringTable.GetString2(28212), ConstantTable.Get(364) },
                { StringTable.GetString2(28209), ConstantTable.Get(365) },
                { StringTable.GetString2(28210), ConstantTable.Get(366) },
                { StringTable.GetString2(28207), ConstantTable.Get(367) },
                { StringTable.GetString2(28200), ConstantTable.Get(368) },
                { StringTable.GetString2(28197), ConstantTable.Get(369) },
                { StringTable.GetString2(28198), ConstantTable.Get(370) },
                { StringTable.GetString2(28195), ConstantTable.Get(371) },
                { StringTable.GetString2(28636), ConstantTable.Get(372) },
                { StringTable.GetString2(28633), ConstantTable.Get(373) },
                { StringTable.GetString2(28634), ConstantTable.Get(374) },
                { StringTable.GetString2(28631), ConstantTable.Get(375) },
                { StringTable.GetString2(28624), ConstantTable.Get(376) },
                { StringTable.GetString2(28621), ConstantTable.Get(377) },
                { StringTable.GetString2(28622), ConstantTable.Get(378) },
                { StringTable.GetString2(28619), ConstantTable.Get(379) },
                { StringTable.GetString2(28612), ConstantTable.Get(380) },
                { StringTable.GetString2(28609), ConstantTable.Get(381) },
                { StringTable.GetString2(28610), ConstantTable.Get(382) },
                { StringTable.GetString2(28671), ConstantTable.Get(383) },
                { StringTable.GetString2(28664), ConstantTable.Get(384) },
                { StringTable.GetString2(28661), ConstantTable.Get(385) },
                { StringTable.GetString2(28662), ConstantTable.Get(386) },
                { StringTable.GetString2(28659), ConstantTable.Get(387) },
                { StringTable.GetString2(28652), ConstantTable.Get(388) },
                { StringTable.GetString2(28649), ConstantTable.Get(389) },
                { StringTable.GetString2(28650), ConstantTable.Get(390) },
                { StringTable.GetString2(28647), ConstantTable.Get(391) },
                { StringTable.GetString2(28640), ConstantTable.Get(392) },
                { StringTable.GetString2(28573), ConstantTable.Get(393) },
                { StringTable.GetString2(28574), ConstantTable.Get(394) },
                { StringTable.GetString2(28571), ConstantTable.Get(395) },
                { StringTable.GetString2(28564), ConstantTable.Get(396) },
                { StringTable.GetString2(28561), ConstantTable.Get(397) },
                { StringTable.GetString2(28562), ConstantTable.Get(398) },
                { StringTable.GetString2(28559), ConstantTable.Get(399) },
                { StringTable.GetString2(28552), ConstantTable.Get(400) },
                { StringTable.GetString2(28549), ConstantTable.Get(401) },
                { StringTable.GetString2(28550), ConstantTable.Get(402) },
                { StringTable.GetString2(28547), ConstantTable.Get(403) },
                { StringTable.GetString2(28604), ConstantTable.Get(404) },
                { StringTable.GetString2(28601), ConstantTable.Get(405) },
                { StringTable.GetString2(28602), ConstantTable.Get(406) },
                { StringTable.GetString2(28599), ConstantTable.Get(407) },
                { StringTable.GetString2(28592), ConstantTable.Get(408) },
                { StringTable.GetString2(28589), ConstantTable.Get(409) },
                { StringTable.GetString2(28590), ConstantTable.Get(410) },
                { StringTable.GetString2(28587), ConstantTable.Get(411) },
                { StringTable.GetString2(28580), ConstantTable.Get(412) },
                { StringTable.GetString2(28577), ConstantTable.Get(413) },
                { StringTable.GetString2(28578), ConstantTable.Get(414) },
                { StringTable.GetString2(28511), ConstantTable.Get(415) },
                { StringTable.GetString2(28504), ConstantTable.Get(416) },
                { StringTable.GetString2(28501), ConstantTable.Get(417) },
                { StringTable.GetString2(28502), ConstantTable.Get(418) },
                { StringTable.GetString2(28499), ConstantTable.Get(419) },
                { StringTable.GetString2(28492), ConstantTable.Get(420) },
                { StringTable.GetString2(28489), ConstantTable.Get(421) },
                { StringTable.GetString2(28490), ConstantTable.Get(422) },
                { StringTable.GetString2(28487), ConstantTable.Get(423) },
                { StringTable.GetString2(28480), ConstantTable.Get(424) },
                { StringTable.GetString2(28541), ConstantTable.Get(425) },
                { StringTable.GetString2(28542), ConstantTable.Get(426) },
                { StringTable.GetString2(28539), ConstantTable.Get(427) },
                { StringTable.GetString2(28532), ConstantTable.Get(428) },
                { StringTable.GetString2(28529), ConstantTable.Get(429) },
                { StringTable.GetString2(28530), ConstantTable.Get(430) },
                { StringTable.GetString2(28527), ConstantTable.Get(431) },
                { StringTable.GetString2(28520), ConstantTable.Get(432) },
                { StringTable.GetString2(28517), ConstantTable.Get(433) },
                { StringTable.GetString2(28518), ConstantTable.Get(434) },
                { StringTable.GetString2(28515), ConstantTable.Get(435) },
                { StringTable.GetString2(28444), ConstantTable.Get(436) },
                { StringTable.GetString2(28441), ConstantTable.Get(437) },
                { StringTable.GetString2(28442), ConstantTable.Get(438) },
                { StringTable.GetString2(28439), ConstantTable.Get(439) },
                { StringTable.GetString2(28432), ConstantTable.Get(440) },
                { StringTable.GetString2(28429), ConstantTable.Get(441) },
                { StringTable.GetString2(28430), ConstantTable.Get(442) },
                { StringTable.GetString2(28427), ConstantTable.Get(443) },
                { StringTable.GetString2(28420), ConstantTable.Get(444) },
                { StringTable.GetString2(28417), ConstantTable.Get(445) },
                { StringTable.GetString2(28418), ConstantTable.Get(446) },
                { StringTable.GetString2(28479), ConstantTable.Get(447) },
                { StringTable.GetString2(28472), ConstantTable.Get(448) },
                { StringTable.GetString2(28469), ConstantTable.Get(449) },
                { StringTable.GetString2(28470), ConstantTable.Get(450) },
                { StringTable.GetString2(28467), ConstantTable.Get(451) },
                { StringTable.GetString2(28460), ConstantTable.Get(452) },
                { StringTable.GetString2(28457), ConstantTable.Get(453) },
                { StringTable.GetString2(28458), ConstantTable.Get(454) },
                { StringTable.GetString2(28455), ConstantTable.Get(455) },
                { StringTable.GetString2(28448), ConstantTable.Get(456) },
                { StringTable.GetString2(27869), ConstantTable.Get(457) },
                { StringTable.GetString2(27870), ConstantTable.Get(458) },
                { StringTable.GetString2(27867), ConstantTable.Get(459) },
                { StringTable.GetString2(27860), ConstantTable.Get(460) },
                { StringTable.GetString2(27857), ConstantTable.Get(461) },
                { StringTable.GetString2(27858), ConstantTable.Get(462) },
                { StringTable.GetString2(27855), ConstantTable.Get(463) },
                { StringTable.GetString2(27848), ConstantTable.Get(464) },
                { StringTable.GetString2(27845), ConstantTable.Get(465) },
                { StringTable.GetString2(27846), ConstantTable.Get(466) },
                { StringTable.GetString2(27843), ConstantTable.Get(467) },
                { StringTable.GetString2(27900), ConstantTable.Get(468) },
                { StringTable.GetString2(27897), ConstantTable.Get(469) },
                { StringTable.GetString2(27898), ConstantTable.Get(470) },
                { StringTable.GetString2(27895), ConstantTable.Get(471) },
                { StringTable.GetString2(27888), ConstantTable.Get(472) },
                { StringTable.GetString2(27885), ConstantTable.Get(473) },
                { StringTable.GetString2(27886), ConstantTable.Get(474) },
                { StringTable.GetString2(27883), ConstantTable.Get(475) },
                { StringTable.GetString2(27876), ConstantTable.Get(476) },
                { StringTable.GetString2(27873), ConstantTable.Get(477) },
                { StringTable.GetString2(27874), ConstantTable.Get(478) },
                { StringTable.GetString2(27807), ConstantTable.Get(479) },
                { StringTable.GetString2(27800), ConstantTable.Get(480) },
                { StringTable.GetString2(27797), ConstantTable.Get(481) },
                { StringTable.GetString2(27798), ConstantTable.Get(482) },
                { StringTable.GetString2(27795), ConstantTable.Get(483) },
                { StringTable.GetString2(27788), ConstantTable.Get(484) },
                { StringTable.GetString2(27785), ConstantTable.Get(485) },
                { StringTable.GetString2(27786), ConstantTable.Get(486) },
                { StringTable.GetString2(27783), ConstantTable.Get(487) },
                { StringTable.GetString2(27776), ConstantTable.Get(488) },
                { StringTable.GetString2(27837), ConstantTable.Get(489) },
                { StringTable.GetString2(27838), ConstantTable.Get(490) },
                { StringTable.GetString2(27835), ConstantTable.Get(491) },
                { StringTable.GetString2(27828), ConstantTable.Get(492) },
                { StringTable.GetString2(27825), ConstantTable.Get(493) },
                { StringTable.GetString2(27826), ConstantTable.Get(494) },
                { StringTable.GetString2(27823), ConstantTable.Get(495) },
                { StringTable.GetString2(27816), ConstantTable.Get(496) },
                { StringTable.GetString2(27813), ConstantTable.Get(497) },
                { StringTable.GetString2(27814), ConstantTable.Get(498) },
                { StringTable.GetString2(27811), ConstantTable.Get(499) },
                { StringTable.GetString2(27740), ConstantTable.Get(500) },
                { StringTable.GetString2(27737), ConstantTable.Get(501) },
                { StringTable.GetString2(27738), ConstantTable.Get(502) },
                { StringTable.GetString2(27735), ConstantTable.Get(503) },
                { StringTable.GetString2(27728), ConstantTable.Get(504) },
                { StringTable.GetString2(27725), ConstantTable.Get(505) },
                { StringTable.GetString2(27726), ConstantTable.Get(506) },
                { StringTable.GetString2(27723), ConstantTable.Get(507) },
                { StringTable.GetString2(27716), ConstantTable.Get(508) },
                { StringTable.GetString2(27713), ConstantTable.Get(509) },
                { StringTable.GetString2(27714), ConstantTable.Get(510) },
                { StringTable.GetString2(27775), ConstantTable.Get(511) },
                { StringTable.GetString2(27768), ConstantTable.Get(512) },
                { StringTable.GetString2(27765), ConstantTable.Get(513) },
                { StringTable.GetString2(27766), ConstantTable.Get(514) },
                { StringTable.GetString2(27760), ConstantTable.Get(515) },
                { StringTable.GetString2(27757), ConstantTable.Get(516) },
                { StringTable.GetString2(27758), ConstantTable.Get(517) },
                { StringTable.GetString2(27755), ConstantTable.Get(518) },
                { StringTable.GetString2(27748), ConstantTable.Get(519) },
                { StringTable.GetString2(27745), ConstantTable.Get(520) },
                { StringTable.GetString2(27746), ConstantTable.Get(521) },
                { StringTable.GetString2(27679), ConstantTable.Get(522) },
                { StringTable.GetString2(27672), ConstantTable.Get(523) },
                { StringTable.GetString2(27669), ConstantTable.Get(524) },
                { StringTable.GetString2(27670), ConstantTable.Get(525) },
                { StringTable.GetString2(27667), ConstantTable.Get(526) },
                { StringTable.GetString2(27660), ConstantTable.Get(527) },
                { StringTable.GetString2(27657), ConstantTable.Get(528) },
                { StringTable.GetString2(27658), ConstantTable.Get(529) },
                { StringTable.GetString2(27655), ConstantTable.Get(530) },
                { StringTable.GetString2(27648), ConstantTable.Get(531) },
                { StringTable.GetString2(27709), ConstantTable.Get(532) },
                { StringTable.GetString2(27710), ConstantTable.Get(533) },
                { StringTable.GetString2(27707), ConstantTable.Get(534) },
                { StringTable.GetString2(27700), ConstantTable.Get(535) },
                { StringTable.GetString2(27697), ConstantTable.Get(536) },
                { StringTable.GetString2(27698), ConstantTable.Get(537) },
                { StringTable.GetString2(27695), ConstantTable.Get(538) },
                { StringTable.GetString2(27688), ConstantTable.Get(539) },
                { StringTable.GetString2(27685), ConstantTable.Get(540) },
                { StringTable.GetString2(27686), ConstantTable.Get(541) },
                { StringTable.GetString2(27683), ConstantTable.Get(542) },
                { StringTable.GetString2(28124), ConstantTable.Get(543) },
                { StringTable.GetString2(28121), ConstantTable.Get(544) },
                { StringTable.GetString2(28122), ConstantTable.Get(545) },
                { StringTable.GetString2(28119), ConstantTable.Get(546) },
                { StringTable.GetString2(28112), ConstantTable.Get(547) },
                { StringTable.GetString2(28109), ConstantTable.Get(548) },
                { StringTable.GetString2(28110), ConstantTable.Get(549) },
                { StringTable.GetString2(28107), ConstantTable.Get(550) },
                { StringTable.GetString2(28100), ConstantTable.Get(551) },
                { StringTable.GetString2(28097), ConstantTable.Get(552) },
                { StringTable.GetString2(28098), ConstantTable.Get(553) },
                { StringTable.GetString2(28159), ConstantTable.Get(554) },
                { StringTable.GetString2(28152), ConstantTable.Get(555) },
                { StringTable.GetString2(28149), ConstantTable.Get(556) },
                { StringTable.GetString2(28150), ConstantTable.Get(557) },
                { StringTable.GetString2(28147), ConstantTable.Get(558) },
                { StringTable.GetString2(28140), ConstantTable.Get(559) },
                { StringTable.GetString2(28137), ConstantTable.Get(560) },
                { StringTable.GetString2(28138), ConstantTable.Get(561) },
                { StringTable.GetString2(28135), ConstantTable.Get(562) },
                { StringTable.GetString2(28128), ConstantTable.Get(563) },
                { StringTable.GetString2(28061), ConstantTable.Get(564) },
                { StringTable.GetString2(28062), ConstantTable.Get(565) },
                { StringTable.GetString2(28059), ConstantTable.Get(566) },
                { StringTable.GetString2(28052), ConstantTable.Get(567) },
                { StringTable.GetString2(28049), ConstantTable.Get(568) },
                { StringTable.GetString2(28050), ConstantTable.Get(569) },
                { StringTable.GetString2(28047), ConstantTable.Get(570) },
                { StringTable.GetString2(28040), ConstantTable.Get(571) },
                { StringTable.GetString2(28037), ConstantTable.Get(572) },
                { StringTable.GetString2(28038), ConstantTable.Get(573) },
                { StringTable.GetString2(28035), ConstantTable.Get(574) },
                { StringTable.GetString2(28092), ConstantTable.Get(575) },
                { StringTable.GetString2(28089), ConstantTable.Get(576) },
                { StringTable.GetString2(28090), ConstantTable.Get(577) },
                { StringTable.GetString2(28087), ConstantTable.Get(578) },
                { StringTable.GetString2(28080), ConstantTable.Get(579) },
                { StringTable.GetString2(28077), ConstantTable.Get(580) },
                { StringTable.GetString2(28078), ConstantTable.Get(581) },
                { StringTable.GetString2(28075), ConstantTable.Get(582) },
                { StringTable.GetString2(28068), ConstantTable.Get(583) },
                { StringTable.GetString2(28065), ConstantTable.Get(584) },
                { StringTable.GetString2(28066), ConstantTable.Get(585) },
                { StringTable.GetString2(27999), ConstantTable.Get(586) },
                { StringTable.GetString2(27992), ConstantTable.Get(587) },
                { StringTable.GetString2(27989), ConstantTable.Get(588) },
                { StringTable.GetString2(27990), ConstantTable.Get(589) },
                { StringTable.GetString2(27987), ConstantTable.Get(590) },
                { StringTable.GetString2(27980), ConstantTable.Get(591) },
                { StringTable.GetString2(27977), ConstantTable.Get(592) },
                { StringTable.GetString2(27978), ConstantTable.Get(593) },
                { StringTable.GetString2(27975), ConstantTable.Get(594) },
                { StringTable.GetString2(27969), ConstantTable.Get(595) },
                { StringTable.GetString2(27970), ConstantTable.Get(596) },
        };
        // This line must come after the dictionary is filled, because the ReadOnlyDictionary
        // constructor rejects a null argument. Wrapping does not copy anything: the wrapper reads
        // the live PortIdsByNameDictionary.
        PortIdsByNameInner = new ReadOnlyDictionary<string, int>(PortIdsByNameDictionary);

        // This dictionary is a local and is not kept in any field, so once it is wrapped nothing
        // can change it. Each of the three builders is constructed exactly once here, and all
        // callers share those instances through HandlersByName. The same duplicate-key and
        // null-key rules as the port table apply.
        Dictionary<string, PortBuilderRoot> handlers = new Dictionary<string, PortBuilderRoot>
        {
                { StringTable.GetString2(28031), new VersionedPortBuilder() },
                { StringTable.GetString2(28021), new LegacyPortBuilder() },
                { StringTable.GetString2(28019), new StandardPortBuilder() },
        };
        // Storing only the wrapper leaves the three builder entries fixed for the life of the
        // process. Each call to HandlersByName wraps this same view again.
        HandlersByNameInner = new ReadOnlyDictionary<string, PortBuilderRoot>(handlers);
    }
}
