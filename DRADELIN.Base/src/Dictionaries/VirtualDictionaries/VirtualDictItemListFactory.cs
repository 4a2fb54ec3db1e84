/*
 * Gives callers a fixed country reference list held in memory and built only when first asked for.
 * A caller passes an AvailableLists value to GetListByType. On the first request for OksmList, the
 * static field is still null, so InitLists fills it with the hard-coded entries. Every later
 * request returns that same stored list. The static field is the only state, and it is shared by
 * the whole process. InitLists must run before the field is read; GetListByType ensures this by
 * checking for null first, so callers never need to call InitLists or any setup step themselves.
 */
using System.Collections.Generic;

namespace DRADELIN.Base.Dictionaries.VirtualDictionaries
{
    /// <summary>
    /// Source of fixed, in-memory reference lists. Callers pick a list by enum value and get it
    /// back as a List of VirtualDictItem; nothing is loaded from a file or database.
    /// </summary>
    public class VirtualDictItemListFactory
    {
        /// <summary>
        /// Each value picks one built-in list. GetListByType and InitLists switch on these values,
        /// so a new value without cases in both methods makes GetListByType return null.
        /// </summary>
        public enum AvailableLists
        {
            /// <summary>
            /// The only list defined now: the country classifier. Its numeric value is 0, the
            /// default for the enum, so an uninitialised AvailableLists variable selects this list.
            /// </summary>
            OksmList                   //--//--//--//--//--//Классификатор стран мира
        }

        /// <summary>
        /// Cache for the country list, shared by the whole process. It stays null until the first
        /// GetListByType call for OksmList and is never reset by this class afterwards, so the data
        /// is built at most once in normal single-threaded use.
        /// </summary>
        private static List<VirtualDictItem> _OksmList;

        /// <summary>
        /// Fills the static field for the requested list. It is only called from GetListByType
        /// after a null check, and it writes nothing for a value that has no case, so that field
        /// stays null.
        /// </summary>
        private static void InitLists(AvailableLists type)
        {
            // Only the OksmList case does any work, and the switch has no default, so an unhandled
            // value returns without touching any field.
            switch (type)
            {
                // Each entry sets only Code, Name, Summary and Summary2 through an object
                // initializer; any other members of VirtualDictItem are left as that type sets
                // them. Code values mostly rise down the list, but not always. For example, "732"
                // comes before "729", and "728" appears near the end after "896". A search by Code
                // that assumes ascending order, such as a binary search on this list as it stands,
                // would therefore miss those entries. A linear search or a lookup built from the
                // list would still find them.
                case AvailableLists.OksmList:
                    // Each call to this case builds a whole new list and replaces the field, so
                    // calling InitLists again discards the earlier instance. Code is kept as a
                    // three-character string with leading zeros, so lookups must compare strings
                    // in that form: "004" matches, while "4" or the number 4 turned into text does
                    // not. Summary holds the three-letter code and Summary2 the two-letter code.
                    // Entries stay in the order written here, and nothing sorts them at runtime,
                    // so a caller that needs a sorted order or a unique key must sort or check
                    // that itself.
                    _OksmList = new List<VirtualDictItem>()
                    {
                        new VirtualDictItem(){ Code = "004", Name = "АФГАНИСТАН", Summary = "AFG", Summary2 = "AF"},
                        new VirtualDictItem(){ Code = "008", Name = "АЛБАНИЯ", Summary = "ALB", Summary2 = "AL"},
                        new VirtualDictItem(){ Code = "010", Name = "АНТАРКТИДА", Summary = "ATA", Summary2 = "AQ"},
                        new VirtualDictItem(){ Code = "012", Name = "АЛЖИР", Summary = "DZA", Summary2 = "DZ"},
                        new VirtualDictItem(){ Code = "016", Name = "АМЕРИКАНСКОЕ САМОА", Summary = "ASM", Summary2 = "AS"},
                        new VirtualDictItem(){ Code = "020", Name = "АНДОРРА", Summary = "AND", Summary2 = "AD"},
                        new VirtualDictItem(){ Code = "024", Name = "АНГОЛА", Summary = "AGO", Summary2 = "AO"},
                        new VirtualDictItem(){ Code = "028", Name = "АНТИГУА И БАРБУДА", Summary = "ATG", Summary2 = "AG"},
                        new VirtualDictItem(){ Code = "031", Name = "АЗЕРБАЙДЖАН", Summary = "AZE", Summary2 = "AZ"},
                        new VirtualDictItem(){ Code = "032", Name = "АРГЕНТИНА", Summary = "ARG", Summary2 = "AR"},
                        new VirtualDictItem(){ Code = "036", Name = "АВСТРАЛИЯ", Summary = "AUS", Summary2 = "AU"},
                        new VirtualDictItem(){ Code = "040", Name = "АВСТРИЯ", Summary = "AUT", Summary2 = "AT"},
                        new VirtualDictItem(){ Code = "044", Name = "БАГАМЫ", Summary = "BHS", Summary2 = "BS"},
                        new VirtualDictItem(){ Code = "048", Name = "БАХРЕЙН", Summary = "BHR", Summary2 = "BH"},
                        new VirtualDictItem(){ Code = "050", Name = "БАНГЛАДЕШ", Summary = "BGD", Summary2 = "BD"},
                        new VirtualDictItem(){ Code = "051", Name = "АРМЕНИЯ", Summary = "ARM", Summary2 = "AM"},
                        new VirtualDictItem(){ Code = "052", Name = "БАРБАДОС", Summary = "BRB", Summary2 = "BB"},
                        new VirtualDictItem(){ Code = "056", Name = "БЕЛЬГИЯ", Summary = "BEL", Summary2 = "BE"},
                        new VirtualDictItem(){ Code = "060", Name = "БЕРМУДЫ", Summary = "BMU", Summary2 = "BM"},
                        new VirtualDictItem(){ Code = "064", Name = "БУТАН", Summary = "BTN", Summary2 = "BT"},
                        new VirtualDictItem(){ Code = "068", Name = "БОЛИВИЯ, МНОГОНАЦИОНАЛЬНОЕ ГОСУДАРСТВО", Summary = "BOL", Summary2 = "BO"},
                        new VirtualDictItem(){ Code = "070", Name = "БОСНИЯ И ГЕРЦЕГОВИНА", Summary = "BIH", Summary2 = "BA"},
                        new VirtualDictItem(){ Code = "072", Name = "БОТСВАНА", Summary = "BWA", Summary2 = "BW"},
                        new VirtualDictItem(){ Code = "074", Name = "ОСТРОВ БУВЕ", Summary = "BVT", Summary2 = "BV"},
                        new VirtualDictItem(){ Code = "076", Name = "БРАЗИЛИЯ", Summary = "BRA", Summary2 = "BR"},
                        new VirtualDictItem(){ Code = "084", Name = "БЕЛИЗ", Summary = "BLZ", Summary2 = "BZ"},
                        new VirtualDictItem(){ Code = "086", Name = "БРИТАНСКАЯ ТЕРРИТОРИЯ В ИНДИЙСКОМ ОКЕАНЕ", Summary = "IOT", Summary2 = "IO"},
                        new VirtualDictItem(){ Code = "090", Name = "СОЛОМОНОВЫ ОСТРОВА", Summary = "SLB", Summary2 = "SB"},
                        new VirtualDictItem(){ Code = "092", Name = "ВИРГИНСКИЕ ОСТРОВА (БРИТАНСКИЕ)", Summary = "VGB", Summary2 = "VG"},
                        new VirtualDictItem(){ Code = "096", Name = "БРУНЕЙ-ДАРУССАЛАМ", Summary = "BRN", Summary2 = "BN"},
                        new VirtualDictItem(){ Code = "100", Name = "БОЛГАРИЯ", Summary = "BGR", Summary2 = "BG"},
                        new VirtualDictItem(){ Code = "104", Name = "МЬЯНМА", Summary = "MMR", Summary2 = "MM"},
                        new VirtualDictItem(){ Code = "108", Name = "БУРУНДИ", Summary = "BDI", Summary2 = "BI"},
                        new VirtualDictItem(){ Code = "112", Name = "БЕЛАРУСЬ", Summary = "BLR", Summary2 = "BY"},
                        new VirtualDictItem(){ Code = "116", Name = "КАМБОДЖА", Summary = "KHM", Summary2 = "KH"},
                        new VirtualDictItem(){ Code = "120", Name = "КАМЕРУН", Summary = "CMR", Summary2 = "CM"},
                        new VirtualDictItem(){ Code = "124", Name = "КАНАДА", Summary = "CAN", Summary2 = "CA"},
                        new VirtualDictItem(){ Code = "132", Name = "КАБО-ВЕРДЕ", Summary = "CPV", Summary2 = "CV"},
                        new VirtualDictItem(){ Code = "136", Name = "ОСТРОВА КАЙМАН", Summary = "CYM", Summary2 = "KY"},
                        new VirtualDictItem(){ Code = "140", Name = "ЦЕНТРАЛЬНО-АФРИКАНСКАЯ РЕСПУБЛИКА", Summary = "CAF", Summary2 = "CF"},
                        new VirtualDictItem(){ Code = "144", Name = "ШРИ-ЛАНКА", Summary = "LKA", Summary2 = "LK"},
                        new VirtualDictItem(){ Code = "148", Name = "ЧАД", Summary = "TCD", Summary2 = "TD"},
                        new VirtualDictItem(){ Code = "152", Name = "ЧИЛИ", Summary = "CHL", Summary2 = "CL"},
                        new VirtualDictItem(){ Code = "156", Name = "КИТАЙ", Summary = "CHN", Summary2 = "CN"},
                        new VirtualDictItem(){ Code = "158", Name = "ТАЙВАНЬ (КИТАЙ)", Summary = "TWN", Summary2 = "TW"},
                        new VirtualDictItem(){ Code = "162", Name = "ОСТРОВ РОЖДЕСТВА", Summary = "CXR", Summary2 = "CX"},
                        new VirtualDictItem(){ Code = "166", Name = "КОКОСОВЫЕ (КИЛИНГ) ОСТРОВА", Summary = "CCK", Summary2 = "CC"},
                        new VirtualDictItem(){ Code = "170", Name = "КОЛУМБИЯ", Summary = "COL", Summary2 = "CO"},
                        new VirtualDictItem(){ Code = "174", Name = "КОМОРЫ", Summary = "COM", Summary2 = "KM"},
                        new VirtualDictItem(){ Code = "175", Name = "МАЙОТТА", Summary = "MYT", Summary2 = "YT"},
                        new VirtualDictItem(){ Code = "178", Name = "КОНГО", Summary = "COG", Summary2 = "CG"},
                        new VirtualDictItem(){ Code = "180", Name = "КОНГО, ДЕМОКРАТИЧЕСКАЯ РЕСПУБЛИКА", Summary = "COD", Summary2 = "CD"},
                        new VirtualDictItem(){ Code = "184", Name = "ОСТРОВА КУКА", Summary = "COK", Summary2 = "CK"},
                        new VirtualDictItem(){ Code = "188", Name = "КОСТА-РИКА", Summary = "CRI", Summary2 = "CR"},
                        new VirtualDictItem(){ Code = "191", Name = "ХОРВАТИЯ", Summary = "HRV", Summary2 = "HR"},
                        new VirtualDictItem(){ Code = "192", Name = "КУБА", Summary = "CUB", Summary2 = "CU"},
                        new VirtualDictItem(){ Code = "196", Name = "КИПР", Summary = "CYP", Summary2 = "CY"},
                        new VirtualDictItem(){ Code = "203", Name = "ЧЕХИЯ", Summary = "CZE", Summary2 = "CZ"},
                        new VirtualDictItem(){ Code = "204", Name = "БЕНИН", Summary = "BEN", Summary2 = "BJ"},
                        new VirtualDictItem(){ Code = "208", Name = "ДАНИЯ", Summary = "DNK", Summary2 = "DK"},
                        new VirtualDictItem(){ Code = "212", Name = "ДОМИНИКА", Summary = "DMA", Summary2 = "DM"},
                        new VirtualDictItem(){ Code = "214", Name = "ДОМИНИКАНСКАЯ РЕСПУБЛИКА", Summary = "DOM", Summary2 = "DO"},
                        new VirtualDictItem(){ Code = "218", Name = "ЭКВАДОР", Summary = "ECU", Summary2 = "EC"},
                        new VirtualDictItem(){ Code = "222", Name = "ЭЛЬ-САЛЬВАДОР", Summary = "SLV", Summary2 = "SV"},
                        new VirtualDictItem(){ Code = "226", Name = "ЭКВАТОРИАЛЬНАЯ ГВИНЕЯ", Summary = "GNQ", Summary2 = "GQ"},
                        new VirtualDictItem(){ Code = "231", Name = "ЭФИОПИЯ", Summary = "ETH", Summary2 = "ET"},
                        new VirtualDictItem(){ Code = "232", Name = "ЭРИТРЕЯ", Summary = "ERI", Summary2 = "ER"},
                        new VirtualDictItem(){ Code = "233", Name = "ЭСТОНИЯ", Summary = "EST", Summary2 = "EE"},
                        new VirtualDictItem(){ Code = "234", Name = "ФАРЕРСКИЕ ОСТРОВА", Summary = "FRO", Summary2 = "FO"},
                        new VirtualDictItem(){ Code = "238", Name = "ФОЛКЛЕНДСКИЕ ОСТРОВА (МАЛЬВИНСКИЕ)", Summary = "FLK", Summary2 = "FK"},
                        new VirtualDictItem(){ Code = "239", Name = "ЮЖНАЯ ДЖОРДЖИЯ И ЮЖНЫЕ САНДВИЧЕВЫ ОСТРОВА", Summary = "SGS", Summary2 = "GS"},
                        new VirtualDictItem(){ Code = "242", Name = "ФИДЖИ", Summary = "FJI", Summary2 = "FJ"},
                        new VirtualDictItem(){ Code = "246", Name = "ФИНЛЯНДИЯ", Summary = "FIN", Summary2 = "FI"},
                        new VirtualDictItem(){ Code = "248", Name = "ЭЛАНДСКИЕ ОСТРОВА", Summary = "ALA", Summary2 = "AX"},
                        new VirtualDictItem(){ Code = "250", Name = "ФРАНЦИЯ", Summary = "FRA", Summary2 = "FR"},
                        new VirtualDictItem(){ Code = "254", Name = "ФРАНЦУЗСКАЯ ГВИАНА", Summary = "GUF", Summary2 = "GF"},
                        new VirtualDictItem(){ Code = "258", Name = "ФРАНЦУЗСКАЯ ПОЛИНЕЗИЯ", Summary = "PYF", Summary2 = "PF"},
                        new VirtualDictItem(){ Code = "260", Name = "ФРАНЦУЗСКИЕ ЮЖНЫЕ ТЕРРИТОРИИ", Summary = "ATF", Summary2 = "TF"},
                        new VirtualDictItem(){ Code = "262", Name = "ДЖИБУТИ", Summary = "DJI", Summary2 = "DJ"},
                        new VirtualDictItem(){ Code = "266", Name = "ГАБОН", Summary = "GAB", Summary2 = "GA"},
                        new VirtualDictItem(){ Code = "268", Name = "ГРУЗИЯ", Summary = "GEO", Summary2 = "GE"},
                        new VirtualDictItem(){ Code = "270", Name = "ГАМБИЯ", Summary = "GMB", Summary2 = "GM"},
                        new VirtualDictItem(){ Code = "275", Name = "ПАЛЕСТИНА, ГОСУДАРСТВО", Summary = "PSE", Summary2 = "PS"},
                        new VirtualDictItem(){ Code = "276", Name = "ГЕРМАНИЯ", Summary = "DEU", Summary2 = "DE"},
                        new VirtualDictItem(){ Code = "288", Name = "ГАНА", Summary = "GHA", Summary2 = "GH"},
                        new VirtualDictItem(){ Code = "292", Name = "ГИБРАЛТАР", Summary = "GIB", Summary2 = "GI"},
                        new VirtualDictItem(){ Code = "296", Name = "КИРИБАТИ", Summary = "KIR", Summary2 = "KI"},
                        new VirtualDictItem(){ Code = "300", Name = "ГРЕЦИЯ", Summary = "GRC", Summary2 = "GR"},
                        new VirtualDictItem(){ Code = "304", Name = "ГРЕНЛАНДИЯ", Summary = "GRL", Summary2 = "GL"},
                        new VirtualDictItem(){ Code = "308", Name = "ГРЕНАДА", Summary = "GRD", Summary2 = "GD"},
                        new VirtualDictItem(){ Code = "312", Name = "ГВАДЕЛУПА", Summary = "GLP", Summary2 = "GP"},
                        new VirtualDictItem(){ Code = "316", Name = "ГУАМ", Summary = "GUM", Summary2 = "GU"},
                        new VirtualDictItem(){ Code = "320", Name = "ГВАТЕМАЛА", Summary = "GTM", Summary2 = "GT"},
                        new VirtualDictItem(){ Code = "324", Name = "ГВИНЕЯ", Summary = "GIN", Summary2 = "GN"},
                        new VirtualDictItem(){ Code = "328", Name = "ГАЙАНА", Summary = "GUY", Summary2 = "GY"},
                        new VirtualDictItem(){ Code = "332", Name = "ГАИТИ", Summary = "HTI", Summary2 = "HT"},
                        new VirtualDictItem(){ Code = "334", Name = "ОСТРОВ ХЕРД И ОСТРОВА МАКДОНАЛЬД", Summary = "HMD", Summary2 = "HM"},
                        new VirtualDictItem(){ Code = "336", Name = "ПАПСКИЙ ПРЕСТОЛ (ГОСУДАРСТВО - ГОРОД ВАТИКАН)", Summary = "VAT", Summary2 = "VA"},
                        new VirtualDictItem(){ Code = "340", Name = "ГОНДУРАС", Summary = "HND", Summary2 = "HN"},
                        new VirtualDictItem(){ Code = "344", Name = "ГОНКОНГ", Summary = "HKG", Summary2 = "HK"},
                        new VirtualDictItem(){ Code = "348", Name = "ВЕНГРИЯ", Summary = "HUN", Summary2 = "HU"},
                        new VirtualDictItem(){ Code = "352", Name = "ИСЛАНДИЯ", Summary = "ISL", Summary2 = "IS"},
                        new VirtualDictItem(){ Code = "356", Name = "ИНДИЯ", Summary = "IND", Summary2 = "IN"},
                        new VirtualDictItem(){ Code = "360", Name = "ИНДОНЕЗИЯ", Summary = "IDN", Summary2 = "ID"},
                        new VirtualDictItem(){ Code = "364", Name = "ИРАН (ИСЛАМСКАЯ РЕСПУБЛИКА)", Summary = "IRN", Summary2 = "IR"},
                        new VirtualDictItem(){ Code = "368", Name = "ИРАК", Summary = "IRQ", Summary2 = "IQ"},
                        new VirtualDictItem(){ Code = "372", Name = "ИРЛАНДИЯ", Summary = "IRL", Summary2 = "IE"},
                        new VirtualDictItem(){ Code = "376", Name = "ИЗРАИЛЬ", Summary = "ISR", Summary2 = "IL"},
                        new VirtualDictItem(){ Code = "380", Name = "ИТАЛИЯ", Summary = "ITA", Summary2 = "IT"},
                        new VirtualDictItem(){ Code = "384", Name = "КОТ Д'ИВУАР", Summary = "CIV", Summary2 = "CI"},
                        new VirtualDictItem(){ Code = "388", Name = "ЯМАЙКА", Summary = "JAM", Summary2 = "JM"},
                        new VirtualDictItem(){ Code = "392", Name = "ЯПОНИЯ", Summary = "JPN", Summary2 = "JP"},
                        new VirtualDictItem(){ Code = "398", Name = "КАЗАХСТАН", Summary = "KAZ", Summary2 = "KZ"},
                        new VirtualDictItem(){ Code = "400", Name = "ИОРДАНИЯ", Summary = "JOR", Summary2 = "JO"},
                        new VirtualDictItem(){ Code = "404", Name = "КЕНИЯ", Summary = "KEN", Summary2 = "KE"},
                        new VirtualDictItem(){ Code = "408", Name = "КОРЕЯ, НАРОДНО-ДЕМОКРАТИЧЕСКАЯ РЕСПУБЛИКА", Summary = "PRK", Summary2 = "KP"},
                        new VirtualDictItem(){ Code = "410", Name = "КОРЕЯ, РЕСПУБЛИКА", Summary = "KOR", Summary2 = "KR"},
                        new VirtualDictItem(){ Code = "414", Name = "КУВЕЙТ", Summary = "KWT", Summary2 = "KW"},
                        new VirtualDictItem(){ Code = "417", Name = "КИРГИЗИЯ", Summary = "KGZ", Summary2 = "KG"},
                        new VirtualDictItem(){ Code = "418", Name = "ЛАОССКАЯ НАРОДНО-ДЕМОКРАТИЧЕСКАЯ РЕСПУБЛИКА", Summary = "LAO", Summary2 = "LA"},
                        new VirtualDictItem(){ Code = "422", Name = "ЛИВАН", Summary = "LBN", Summary2 = "LB"},
                        new VirtualDictItem(){ Code = "426", Name = "ЛЕСОТО", Summary = "LSO", Summary2 = "LS"},
                        new VirtualDictItem(){ Code = "428", Name = "ЛАТВИЯ", Summary = "LVA", Summary2 = "LV"},
                        new VirtualDictItem(){ Code = "430", Name = "ЛИБЕРИЯ", Summary = "LBR", Summary2 = "LR"},
                        new VirtualDictItem(){ Code = "434", Name = "ЛИВИЯ", Summary = "LBY", Summary2 = "LY"},
                        new VirtualDictItem(){ Code = "438", Name = "ЛИХТЕНШТЕЙН", Summary = "LIE", Summary2 = "LI"},
                        new VirtualDictItem(){ Code = "440", Name = "ЛИТВА", Summary = "LTU", Summary2 = "LT"},
                        new VirtualDictItem(){ Code = "442", Name = "ЛЮКСЕМБУРГ", Summary = "LUX", Summary2 = "LU"},
                        new VirtualDictItem(){ Code = "446", Name = "МАКАО", Summary = "MAC", Summary2 = "MO"},
                        new VirtualDictItem(){ Code = "450", Name = "МАДАГАСКАР", Summary = "MDG", Summary2 = "MG"},
                        new VirtualDictItem(){ Code = "454", Name = "МАЛАВИ", Summary = "MWI", Summary2 = "MW"},
                        new VirtualDictItem(){ Code = "458", Name = "МАЛАЙЗИЯ", Summary = "MYS", Summary2 = "MY"},
                        new VirtualDictItem(){ Code = "462", Name = "МАЛЬДИВЫ", Summary = "MDV", Summary2 = "MV"},
                        new VirtualDictItem(){ Code = "466", Name = "МАЛИ", Summary = "MLI", Summary2 = "ML"},
                        new VirtualDictItem(){ Code = "470", Name = "МАЛЬТА", Summary = "MLT", Summary2 = "MT"},
                        new VirtualDictItem(){ Code = "474", Name = "МАРТИНИКА", Summary = "MTQ", Summary2 = "MQ"},
                        new VirtualDictItem(){ Code = "478", Name = "МАВРИТАНИЯ", Summary = "MRT", Summary2 = "MR"},
                        new VirtualDictItem(){ Code = "480", Name = "МАВРИКИЙ", Summary = "MUS", Summary2 = "MU"},
                        new VirtualDictItem(){ Code = "484", Name = "МЕКСИКА", Summary = "MEX", Summary2 = "MX"},
                        new VirtualDictItem(){ Code = "492", Name = "МОНАКО", Summary = "MCO", Summary2 = "MC"},
                        new VirtualDictItem(){ Code = "496", Name = "МОНГОЛИЯ", Summary = "MNG", Summary2 = "MN"},
                        new VirtualDictItem(){ Code = "498", Name = "МОЛДОВА, РЕСПУБЛИКА", Summary = "MDA", Summary2 = "MD"},
                        new VirtualDictItem(){ Code = "499", Name = "ЧЕРНОГОРИЯ", Summary = "MNE", Summary2 = "ME"},
                        new VirtualDictItem(){ Code = "500", Name = "МОНТСЕРРАТ", Summary = "MSR", Summary2 = "MS"},
                        new VirtualDictItem(){ Code = "504", Name = "МАРОККО", Summary = "MAR", Summary2 = "MA"},
                        new VirtualDictItem(){ Code = "508", Name = "МОЗАМБИК", Summary = "MOZ", Summary2 = "MZ"},
                        new VirtualDictItem(){ Code = "512", Name = "ОМАН", Summary = "OMN", Summary2 = "OM"},
                        new VirtualDictItem(){ Code = "516", Name = "НАМИБИЯ", Summary = "NAM", Summary2 = "NA"},
                        new VirtualDictItem(){ Code = "520", Name = "НАУРУ", Summary = "NRU", Summary2 = "NR"},
                        new VirtualDictItem(){ Code = "524", Name = "НЕПАЛ", Summary = "NPL", Summary2 = "NP"},
                        new VirtualDictItem(){ Code = "528", Name = "НИДЕРЛАНДЫ", Summary = "NLD", Summary2 = "NL"},
                        new VirtualDictItem(){ Code = "531", Name = "КЮРАСАО", Summary = "CUW", Summary2 = "CW"},
                        new VirtualDictItem(){ Code = "533", Name = "АРУБА", Summary = "ABW", Summary2 = "AW"},
                        new VirtualDictItem(){ Code = "534", Name = "СЕН-МАРТЕН (нидерландская часть)", Summary = "SXM", Summary2 = "SX"},
                        new VirtualDictItem(){ Code = "535", Name = "БОНЭЙР, СИНТ-ЭСТАТИУС И САБА", Summary = "BES", Summary2 = "BQ"},
                        new VirtualDictItem(){ Code = "540", Name = "НОВАЯ КАЛЕДОНИЯ", Summary = "NCL", Summary2 = "NC"},
                        new VirtualDictItem(){ Code = "548", Name = "ВАНУАТУ", Summary = "VUT", Summary2 = "VU"},
                        new VirtualDictItem(){ Code = "554", Name = "НОВАЯ ЗЕЛАНДИЯ", Summary = "NZL", Summary2 = "NZ"},
                        new VirtualDictItem(){ Code = "558", Name = "НИКАРАГУА", Summary = "NIC", Summary2 = "NI"},
                        new VirtualDictItem(){ Code = "562", Name = "НИГЕР", Summary = "NER", Summary2 = "NE"},
                        new VirtualDictItem(){ Code = "566", Name = "НИГЕРИЯ", Summary = "NGA", Summary2 = "NG"},
                        new VirtualDictItem(){ Code = "570", Name = "НИУЭ", Summary = "NIU", Summary2 = "NU"},
                        new VirtualDictItem(){ Code = "574", Name = "ОСТРОВ НОРФОЛК", Summary = "NFK", Summary2 = "NF"},
                        new VirtualDictItem(){ Code = "578", Name = "НОРВЕГИЯ", Summary = "NOR", Summary2 = "NO"},
                        new VirtualDictItem(){ Code = "580", Name = "СЕВЕРНЫЕ МАРИАНСКИЕ ОСТРОВА", Summary = "MNP", Summary2 = "MP"},
                        new VirtualDictItem(){ Code = "581", Name = "МАЛЫЕ ТИХООКЕАНСКИЕ ОТДАЛЕННЫЕ ОСТРОВА СОЕДИНЕННЫХ ШТАТОВ", Summary = "UMI", Summary2 = "UM"},
                        new VirtualDictItem(){ Code = "583", Name = "МИКРОНЕЗИЯ, ФЕДЕРАТИВНЫЕ ШТАТЫ", Summary = "FSM", Summary2 = "FM"},
                        new VirtualDictItem(){ Code = "584", Name = "МАРШАЛЛОВЫ ОСТРОВА", Summary = "MHL", Summary2 = "MH"},
                        new VirtualDictItem(){ Code = "585", Name = "ПАЛАУ", Summary = "PLW", Summary2 = "PW"},
                        new VirtualDictItem(){ Code = "586", Name = "ПАКИСТАН", Summary = "PAK", Summary2 = "PK"},
                        new VirtualDictItem(){ Code = "591", Name = "ПАНАМА", Summary = "PAN", Summary2 = "PA"},
                        new VirtualDictItem(){ Code = "598", Name = "ПАПУА-НОВАЯ ГВИНЕЯ", Summary = "PNG", Summary2 = "PG"},
                        new VirtualDictItem(){ Code = "600", Name = "ПАРАГВАЙ", Summary = "PRY", Summary2 = "PY"},
                        new VirtualDictItem(){ Code = "604", Name = "ПЕРУ", Summary = "PER", Summary2 = "PE"},
                        new VirtualDictItem(){ Code = "608", Name = "ФИЛИППИНЫ", Summary = "PHL", Summary2 = "PH"},
                        new VirtualDictItem(){ Code = "612", Name = "ПИТКЕРН", Summary = "PCN", Summary2 = "PN"},
                        new VirtualDictItem(){ Code = "616", Name = "ПОЛЬША", Summary = "POL", Summary2 = "PL"},
                        new VirtualDictItem(){ Code = "620", Name = "ПОРТУГАЛИЯ", Summary = "PRT", Summary2 = "PT"},
                        new VirtualDictItem(){ Code = "624", Name = "ГВИНЕЯ-БИСАУ", Summary = "GNB", Summary2 = "GW"},
                        new VirtualDictItem(){ Code = "626", Name = "ТИМОР-ЛЕСТЕ", Summary = "TLS", Summary2 = "TL"},
                        new VirtualDictItem(){ Code = "630", Name = "ПУЭРТО-РИКО", Summary = "PRI", Summary2 = "PR"},
                        new VirtualDictItem(){ Code = "634", Name = "КАТАР", Summary = "QAT", Summary2 = "QA"},
                        new VirtualDictItem(){ Code = "638", Name = "РЕЮНЬОН", Summary = "REU", Summary2 = "RE"},
                        new VirtualDictItem(){ Code = "642", Name = "РУМЫНИЯ", Summary = "ROU", Summary2 = "RO"},
                        new VirtualDictItem(){ Code = "643", Name = "РОССИЯ", Summary = "RUS", Summary2 = "RU"},
                        new VirtualDictItem(){ Code = "646", Name = "РУАНДА", Summary = "RWA", Summary2 = "RW"},
                        new VirtualDictItem(){ Code = "652", Name = "СЕН-БАРТЕЛЕМИ", Summary = "BLM", Summary2 = "BL"},
                        new VirtualDictItem(){ Code = "654", Name = "СВЯТАЯ ЕЛЕНА, ОСТРОВ ВОЗНЕСЕНИЯ, ТРИСТАН-ДА-КУНЬЯ", Summary = "SHN", Summary2 = "SH"},
                        new VirtualDictItem(){ Code = "659", Name = "СЕНТ-КИТС И НЕВИС", Summary = "KNA", Summary2 = "KN"},
                        new VirtualDictItem(){ Code = "660", Name = "АНГИЛЬЯ", Summary = "AIA", Summary2 = "AI"},
                        new VirtualDictItem(){ Code = "662", Name = "СЕНТ-ЛЮСИЯ", Summary = "LCA", Summary2 = "LC"},
                        new VirtualDictItem(){ Code = "663", Name = "СЕН-МАРТЕН (французская часть)", Summary = "MAF", Summary2 = "MF"},
                        new VirtualDictItem(){ Code = "666", Name = "СЕН-ПЬЕР И МИКЕЛОН", Summary = "SPM", Summary2 = "PM"},
                        new VirtualDictItem(){ Code = "670", Name = "СЕНТ-ВИНСЕНТ И ГРЕНАДИНЫ", Summary = "VCT", Summary2 = "VC"},
                        new VirtualDictItem(){ Code = "674", Name = "САН-МАРИНО", Summary = "SMR", Summary2 = "SM"},
                        new VirtualDictItem(){ Code = "678", Name = "САН-ТОМЕ И ПРИНСИПИ", Summary = "STP", Summary2 = "ST"},
                        new VirtualDictItem(){ Code = "682", Name = "САУДОВСКАЯ АРАВИЯ", Summary = "SAU", Summary2 = "SA"},
                        new VirtualDictItem(){ Code = "686", Name = "СЕНЕГАЛ", Summary = "SEN", Summary2 = "SN"},
                        new VirtualDictItem(){ Code = "688", Name = "СЕРБИЯ", Summary = "SRB", Summary2 = "RS"},
                        new VirtualDictItem(){ Code = "690", Name = "СЕЙШЕЛЫ", Summary = "SYC", Summary2 = "SC"},
                        new VirtualDictItem(){ Code = "694", Name = "СЬЕРРА-ЛЕОНЕ", Summary = "SLE", Summary2 = "SL"},
                        new VirtualDictItem(){ Code = "702", Name = "СИНГАПУР", Summary = "SGP", Summary2 = "SG"},
                        new VirtualDictItem(){ Code = "703", Name = "СЛОВАКИЯ", Summary = "SVK", Summary2 = "SK"},
                        new VirtualDictItem(){ Code = "704", Name = "ВЬЕТНАМ", Summary = "VNM", Summary2 = "VN"},
                        new VirtualDictItem(){ Code = "705", Name = "СЛОВЕНИЯ", Summary = "SVN", Summary2 = "SI"},
                        new VirtualDictItem(){ Code = "706", Name = "СОМАЛИ", Summary = "SOM", Summary2 = "SO"},
                        new VirtualDictItem(){ Code = "710", Name = "ЮЖНАЯ АФРИКА", Summary = "ZAF", Summary2 = "ZA"},
                        new VirtualDictItem(){ Code = "716", Name = "ЗИМБАБВЕ", Summary = "ZWE", Summary2 = "ZW"},
                        new VirtualDictItem(){ Code = "724", Name = "ИСПАНИЯ", Summary = "ESP", Summary2 = "ES"},
                        new VirtualDictItem(){ Code = "732", Name = "ЗАПАДНАЯ САХАРА", Summary = "ESH", Summary2 = "EH"},
                        new VirtualDictItem(){ Code = "729", Name = "СУДАН", Summary = "SDN", Summary2 = "SD"},
                        new VirtualDictItem(){ Code = "740", Name = "СУРИНАМ", Summary = "SUR", Summary2 = "SR"},
                        new VirtualDictItem(){ Code = "744", Name = "ШПИЦБЕРГЕН И ЯН МАЙЕН", Summary = "SJM", Summary2 = "SJ"},
                        new VirtualDictItem(){ Code = "748", Name = "ЭСВАТИНИ", Summary = "SWZ", Summary2 = "SZ"},
                        new VirtualDictItem(){ Code = "752", Name = "ШВЕЦИЯ", Summary = "SWE", Summary2 = "SE"},
                        new VirtualDictItem(){ Code = "756", Name = "ШВЕЙЦАРИЯ", Summary = "CHE", Summary2 = "CH"},
                        new VirtualDictItem(){ Code = "760", Name = "СИРИЙСКАЯ АРАБСКАЯ РЕСПУБЛИКА", Summary = "SYR", Summary2 = "SY"},
                        new VirtualDictItem(){ Code = "762", Name = "ТАДЖИКИСТАН", Summary = "TJK", Summary2 = "TJ"},
                        new VirtualDictItem(){ Code = "764", Name = "ТАИЛАНД", Summary = "THA", Summary2 = "TH"},
                        new VirtualDictItem(){ Code = "768", Name = "ТОГО", Summary = "TGO", Summary2 = "TG"},
                        new VirtualDictItem(){ Code = "772", Name = "ТОКЕЛАУ", Summary = "TKL", Summary2 = "TK"},
                        new VirtualDictItem(){ Code = "776", Name = "ТОНГА", Summary = "TON", Summary2 = "TO"},
                        new VirtualDictItem(){ Code = "780", Name = "ТРИНИДАД И ТОБАГО", Summary = "TTO", Summary2 = "TT"},
                        new VirtualDictItem(){ Code = "784", Name = "ОБЪЕДИНЕННЫЕ АРАБСКИЕ ЭМИРАТЫ", Summary = "ARE", Summary2 = "AE"},
                        new VirtualDictItem(){ Code = "788", Name = "ТУНИС", Summary = "TUN", Summary2 = "TN"},
                        new VirtualDictItem(){ Code = "792", Name = "ТУРЦИЯ", Summary = "TUR", Summary2 = "TR"},
                        new VirtualDictItem(){ Code = "795", Name = "ТУРКМЕНИСТАН", Summary = "TKM", Summary2 = "TM"},
                        new VirtualDictItem(){ Code = "796", Name = "ОСТРОВА ТЕРКС И КАЙКОС", Summary = "TCA", Summary2 = "TC"},
                        new VirtualDictItem(){ Code = "798", Name = "ТУВАЛУ", Summary = "TUV", Summary2 = "TV"},
                        new VirtualDictItem(){ Code = "800", Name = "УГАНДА", Summary = "UGA", Summary2 = "UG"},
                        new VirtualDictItem(){ Code = "804", Name = "УКРАИНА", Summary = "UKR", Summary2 = "UA"},
                        new VirtualDictItem(){ Code = "807", Name = "СЕВЕРНАЯ МАКЕДОНИЯ", Summary = "MKD", Summary2 = "MK"},
                        new VirtualDictItem(){ Code = "818", Name = "ЕГИПЕТ", Summary = "EGY", Summary2 = "EG"},
                        new VirtualDictItem(){ Code = "826", Name = "СОЕДИНЕННОЕ КОРОЛЕВСТВО", Summary = "GBR", Summary2 = "GB"},
                        new VirtualDictItem(){ Code = "831", Name = "ГЕРНСИ", Summary = "GGY", Summary2 = "GG"},
                        new VirtualDictItem(){ Code = "832", Name = "ДЖЕРСИ", Summary = "JEY", Summary2 = "JE"},
                        new VirtualDictItem(){ Code = "833", Name = "ОСТРОВ МЭН", Summary = "IMN", Summary2 = "IM"},
                        new VirtualDictItem(){ Code = "834", Name = "ТАНЗАНИЯ, ОБЪЕДИНЕННАЯ РЕСПУБЛИКА", Summary = "TZA", Summary2 = "TZ"},
                        new VirtualDictItem(){ Code = "840", Name = "СОЕДИНЕННЫЕ ШТАТЫ", Summary = "USA", Summary2 = "US"},
                        new VirtualDictItem(){ Code = "850", Name = "ВИРГИНСКИЕ ОСТРОВА (США)", Summary = "VIR", Summary2 = "VI"},
                        new VirtualDictItem(){ Code = "854", Name = "БУРКИНА-ФАСО", Summary = "BFA", Summary2 = "BF"},
                        new VirtualDictItem(){ Code = "858", Name = "УРУГВАЙ", Summary = "URY", Summary2 = "UY"},
                        new VirtualDictItem(){ Code = "860", Name = "УЗБЕКИСТАН", Summary = "UZB", Summary2 = "UZ"},
                        new VirtualDictItem(){ Code = "862", Name = "ВЕНЕСУЭЛА (БОЛИВАРИАНСКАЯ РЕСПУБЛИКА)", Summary = "VEN", Summary2 = "VE"},
                        new VirtualDictItem(){ Code = "876", Name = "УОЛЛИС И ФУТУНА", Summary = "WLF", Summary2 = "WF"},
                        new VirtualDictItem(){ Code = "882", Name = "САМОА", Summary = "WSM", Summary2 = "WS"},
                        new VirtualDictItem(){ Code = "887", Name = "ЙЕМЕН", Summary = "YEM", Summary2 = "YE"},
                        new VirtualDictItem(){ Code = "894", Name = "ЗАМБИЯ", Summary = "ZMB", Summary2 = "ZM"},
                        new VirtualDictItem(){ Code = "895", Name = "АБХАЗИЯ", Summary = "ABH", Summary2 = "AB"},
                        new VirtualDictItem(){ Code = "896", Name = "ЮЖНАЯ ОСЕТИЯ", Summary = "OST", Summary2 = "OS"},
                        new VirtualDictItem(){ Code = "728", Name = "ЮЖНЫЙ СУДАН", Summary = "SSD", Summary2 = "SS"},
                        new VirtualDictItem(){ Code = "897", Name = "ДНР", Summary = "DNR", Summary2 = "DN"},
                        new VirtualDictItem(){ Code = "898", Name = "ЛНР", Summary = "LNR", Summary2 = "LN"},
                    };
                    // The field is assigned before leaving the case, so when InitLists returns the
                    // caller can read _OksmList as non-null.
                    break;
            }
        }

        /// <summary>
        /// Public entry point and the only way to read a list. The list for a type is built on the
        /// first request and the cached instance is returned on every later request; a type without
        /// a case gives null.
        /// </summary>
        public static List<VirtualDictItem> GetListByType(AvailableLists type)
        {
            // The switch picks the case first and checks the cache second, so each list type would
            // keep its own separate cached field. Here is how it runs for OksmList. On the first
            // call, _OksmList is null, so InitLists(OksmList) assigns the new list and the method
            // returns it. On the second call, the null check is false, InitLists is skipped, and
            // the same instance comes back. A value such as (AvailableLists)1 goes straight to
            // default and returns null without ever calling InitLists.
            switch (type)
            {
                // Adding a new list needs a matching case both here and in InitLists; a value
                // handled only here falls through to InitLists without effect and returns a null
                // field.
                case AvailableLists.OksmList:
                    // The null check is the only guard, with no lock, so two threads making the
                    // first request together can both run InitLists; each builds a new list and
                    // the later assignment wins. Callers that keep a reference from one of those
                    // calls may hold a different instance than later callers get.
                    if (_OksmList == null)
                        InitLists(type);

                    // Every caller receives the same List instance, not a copy, so any Add,
                    // Remove, Sort or change to an item's fields by one caller is seen by every
                    // later caller for the life of the process.
                    return _OksmList;
                    
                // Reached only by enum values with no list of their own, including integers cast
                // to the enum that lie outside its named values.
                default:
                    // Any enum value without its own case gets null, not an empty list, so callers
                    // must check for null before iterating or binding the result.
                    return null;
            }
        }
    }
}
