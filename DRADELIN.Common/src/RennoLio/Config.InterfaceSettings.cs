/*
 * Holds application settings as public static strings grouped in nested classes, and derives typed
 * values from some of them when they are read. Most fields start as empty strings and are read as
 * raw text. The getters in the interface-settings class turn that text into role lists,
 * grammatical forms of a title, colors, day ranges and flag lists. Six numbered day bands each
 * pair a from/to day count with a color and a JSON block of extra settings; their parsed values
 * are cached in static fields marked by sentinels, and ResetColorsSetting clears the range and
 * color caches so the next read parses the current strings again. GetDayColor and
 * GetDayFlagTemplates test the bands in the same order, 1 to 6, and use the first band whose
 * inclusive range contains the given day count.
 */
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Web;
using DRADELIN.Base;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Flags;
using static DRADELIN.Base.Flags.Config;
using DRADELIN.Base.Utils;
using DRADELIN.Common;
using DRADELIN.Controls;
using CircleCheck = DRADELIN.Common.CircleCheck;

namespace RennoLio
{
    public partial class Config
    {
        public partial class Security
        {
            /// <summary>
            /// Security options held as raw text, each starting empty; apart from the role list
            /// below, nothing in this class parses them.
            /// </summary>
            public static string BlockChangeDogovor = "";
            public static string DisableDogParams = "";
            public static string ForbidBackCalcOperation = "";
            public static string ForbidBackCalcOperationCountDays = "";
            public static string DisableDogOpenedDate = "";
            public static string SetCurrentDogOpenedDate = "";
            /// <summary>
            /// Raw comma-separated source for EnabledRolesSetDogOpenedDate, which splits it again
            /// on every read, so assigning a new string takes effect immediately without any reset.
            /// </summary>
            public static string EnabledRolesSetDogOpenedDateValue = "";
            /// <summary>
            /// Builds a new list on each read by splitting the raw value on commas and dropping
            /// empty pieces. Pieces are not trimmed, so "admin, kassir" yields "admin" and "
            /// kassir" with its leading space, and ",," yields an empty list. Null or empty input
            /// also gives an empty list rather than null, so callers can test membership without a
            /// null check.
            /// </summary>
            public static List<string> EnabledRolesSetDogOpenedDate
            {
                get
                {
                    return !String.IsNullOrEmpty(EnabledRolesSetDogOpenedDateValue)
                               ? (EnabledRolesSetDogOpenedDateValue.Split(new char[] {','},
                                                                          StringSplitOptions.RemoveEmptyEntries)).ToList()
                               : new List<string>();
                }
            }
        }

        /// <summary>
        /// Module switches held as raw text, plus one shared CircleCheck settings object.
        /// </summary>
        public class Modules
        {
            public static string Modules_Investors_ViewDogovorInvestFinance = "";
            public static string Modules_Investors_DontCalcNegativePercent = "";
            public static string Modules_MarketingReports_Enabled = "";
            /// <summary>
            /// Created once, when the class is first used, and shared by every reader; a caller
            /// that changes its members changes them for all others too.
            /// </summary>
            public static CircleCheck.Config CircleCheckConfig = new CircleCheck.Config();
        }

        /// <summary>
        /// Interface settings: raw strings plus getters that derive the ban title forms, the
        /// colors, ranges and flags of six day bands, and the set of sortable columns. Everything
        /// is static, so all callers share one set of values and caches.
        /// </summary>
        public class InterafaceSettings
        {
            /// <summary>
            /// Returns the first of the four pipe-separated forms in BanTitle, trimmed, or the
            /// built-in default when BanTitle is empty or does not split into exactly four parts.
            /// Nothing is cached; the text is split again on every read, so a change to BanTitle
            /// shows at once.
            /// </summary>
            public static string BanTitleNominative
            {
                get
                {
                    var result = "штраф";
                    if (!String.IsNullOrEmpty(BanTitle))
                    {
                        // Empty pieces are dropped before counting, so "a||b|c|d" still gives four
                        // parts, while "a|b|c" or a five-part string falls back to the default for
                        // all four getters.
                        var banTitles = BanTitle.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        if (banTitles.Length == 4)
                        {
                            // Trimming lets the configured text use spaces around the separators,
                            // as in "a | b | c | d".
                            result = banTitles[0].Trim();
                        }
                    }
                    return result;
                }
            }

            /// <summary>
            /// Same parsing as BanTitleNominative but takes the fourth part, index 3; for "a|b|c|d"
            /// it returns "d". The two plural forms sit at indices 2 and 3, not next to their
            /// singular forms, so the order in BanTitle must follow the indices used by these four
            /// getters.
            /// </summary>
            public static string BanTitleNominativePlural
            {
                get
                {
                    var result = "штрафы";
                    if (!String.IsNullOrEmpty(BanTitle))
                    {
                        var banTitles = BanTitle.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        if (banTitles.Length == 4)
                        {
                            result = banTitles[3].Trim();
                        }
                    }
                    return result;
                }
            }

            /// <summary>
            /// Takes the second part, index 1, of a four-part BanTitle; for "a|b|c|d" it returns
            /// "b", otherwise the built-in default.
            /// </summary>
            public static string BanTitleGenitive
            {
                get
                {
                    var result = "штрафa";
                    if (!String.IsNullOrEmpty(BanTitle))
                    {
                        var banTitles = BanTitle.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        if (banTitles.Length == 4)
                        {
                            result = banTitles[1].Trim();
                        }
                    }
                    return result;
                }
            }

            /// <summary>
            /// Takes the third part, index 2, of a four-part BanTitle; for "a|b|c|d" it returns
            /// "c", otherwise the built-in default.
            /// </summary>
            public static string BanTitleGenitivePlural
            {
                get
                {
                    var result = "штрафов";
                    if (!String.IsNullOrEmpty(BanTitle))
                    {
                        var banTitles = BanTitle.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        if (banTitles.Length == 4)
                        {
                            result = banTitles[2].Trim();
                        }
                    }
                    return result;
                }
            }
            public static string SalonTabName = "";
            public static string DogsDefaultOrderType = "";
            public static string ViewKassaImprestForKassirOnly = "";
            public static string ViewKassaOperationsForKassirOnly = "";
            /// <summary>
            /// Pipe-separated list of exactly four forms, read in this order by the getters above:
            /// index 0 nominative, 1 genitive, 2 genitive plural, 3 nominative plural.
            /// </summary>
            public static string BanTitle = "";
            public static string EnableCustomDayColors = "";
            /// <summary>
            /// Raw inputs for day band 1: lower and upper day counts as text, a color string passed
            /// to ColorConverter, and a JSON block of extra settings. Bands 2 to 6 repeat the same
            /// layout, each with its own fields.
            /// </summary>
            public static string DayColFrom1 = "";
            public static string DayColTo1 = "";
            public static string DayColor1 = "";
            /// <summary>
            /// Cache of the parsed band 1 color; Color.Empty means not yet parsed, and
            /// ResetColorsSetting puts it back to that state.
            /// </summary>
            private static Color _dayColorValue1 = Color.Empty;
            /// <summary>
            /// Cache of the parsed lower bound; int.MaxValue means not yet parsed. A configured
            /// value of exactly int.MaxValue is indistinguishable from the sentinel, so it is
            /// parsed again on each read, with the same result.
            /// </summary>
            protected static int _dayColFromValue1 = int.MaxValue;
            protected static int _dayColToValue1 = int.MaxValue;
            public static string DayColAdditionalSettings1 = "";
            /// <summary>
            /// Cache for the deserialized extra settings of band 1; null means not yet read.
            /// ResetColorsSetting does not clear this field.
            /// </summary>
            private static DayAdditionalSettings _dayColAdditionalSettingsValue1 = null;

            /// <summary>
            /// Band 2 inputs and caches, with the same sentinels and rules as band 1.
            /// </summary>
            public static string DayColFrom2 = "";
            public static string DayColTo2 = "";
            public static string DayColor2 = "";
            private static Color _dayColorValue2 = Color.Empty;
            protected static int _dayColFromValue2 = int.MaxValue;
            protected static int _dayColToValue2 = int.MaxValue;
            public static string DayColAdditionalSettings2 = "";
            private static DayAdditionalSettings _dayColAdditionalSettingsValue2 = null;

            public static string DayColFrom3 = "";
            public static string DayColTo3 = "";
            public static string DayColor3 = "";
            private static Color _dayColorValue3 = Color.Empty;
            protected static int _dayColFromValue3 = int.MaxValue;
            protected static int _dayColToValue3 = int.MaxValue;
            public static string DayColAdditionalSettings3 = "";
            private static DayAdditionalSettings _dayColAdditionalSettingsValue3 = null;

            public static string DayColFrom4 = "";
            public static string DayColTo4 = "";
            public static string DayColor4 = "";
            private static Color _dayColorValue4 = Color.Empty;
            protected static int _dayColFromValue4 = int.MaxValue;
            protected static int _dayColToValue4 = int.MaxValue;
            public static string DayColAdditionalSettings4 = "";
            private static DayAdditionalSettings _dayColAdditionalSettingsValue4 = null;

            public static string DayColFrom5 = "";
            public static string DayColTo5 = "";
            public static string DayColor5 = "";
            private static Color _dayColorValue5 = Color.Empty;
            protected static int _dayColFromValue5 = int.MaxValue;
            protected static int _dayColToValue5 = int.MaxValue;
            public static string DayColAdditionalSettings5 = "";
            private static DayAdditionalSettings _dayColAdditionalSettingsValue5 = null;

            /// <summary>
            /// Band 6 is tested last, so it applies only to day counts that no lower-numbered band
            /// covers.
            /// </summary>
            public static string DayColFrom6 = "";
            public static string DayColTo6 = "";
            public static string DayColor6 = "";
            private static Color _dayColorValue6 = Color.Empty;
            protected static int _dayColFromValue6 = int.MaxValue;
            protected static int _dayColToValue6 = int.MaxValue;
            public static string DayColAdditionalSettings6 = "";
            private static DayAdditionalSettings _dayColAdditionalSettingsValue6 = null;

            /// <summary>
            /// Parses DayColor1 on first read and caches the result; an empty string yields White.
            /// ColorConverter accepts names such as "Red" or hex such as "#FF0000". If the
            /// conversion throws, the assignment never happens, the cache stays Empty and the
            /// exception reaches the caller, so the next read tries again.
            /// </summary>
            public static Color DayColorValue1
            {
                get
                {
                    if (_dayColorValue1 == Color.Empty)
                    {
                        if (!String.IsNullOrEmpty(DayColor1))
                        {
                            var converter = new ColorConverter();
                            _dayColorValue1 = (Color)converter.ConvertFromString(DayColor1);
                        }
                        else
                        {
                            _dayColorValue1 = Color.White;
                        }
                    }
                    return _dayColorValue1;
                }
            }

            /// <summary>
            /// Lower bound of band 1, parsed once and cached. An empty string becomes int.MinValue,
            /// which leaves the band open below: with From empty and To "10", any count up to 10,
            /// negatives included, matches. For non-empty text, int.MinValue is passed to
            /// CommonTools.GetInt as its fallback value.
            /// </summary>
            public static int DayColFromValue1
            {
                get
                {
                    if (_dayColFromValue1 == int.MaxValue)
                    {
                        if (String.IsNullOrEmpty(DayColFrom1))
                        {
                            _dayColFromValue1 = int.MinValue;
                        }
                        else
                        {
                            _dayColFromValue1 = CommonTools.GetInt(DayColFrom1, int.MinValue);
                        }
                    }
                    return _dayColFromValue1;
                }
            }

            /// <summary>
            /// Upper bound of band 1, cached like the lower bound. An empty string also becomes
            /// int.MinValue, so a band with an empty To matches no count except exactly
            /// int.MinValue; for example From "5" with To "" never matches, and the search moves on
            /// to band 2.
            /// </summary>
            public static int DayColToValue1
            {
                get
                {
                    if (_dayColToValue1 == int.MaxValue)
                    {
                        if (String.IsNullOrEmpty(DayColTo1))
                        {
                            _dayColToValue1 = int.MinValue;
                        }
                        else
                        {
                            _dayColToValue1 = CommonTools.GetInt(DayColTo1, int.MinValue);
                        }
                    }
                    return _dayColToValue1;
                }
            }

            /// <summary>
            /// Deserializes DayColAdditionalSettings1 with the shared JSON date settings on first
            /// read and keeps the result. If that yields null, a fresh default object is cached
            /// instead, so this getter never returns null. The cache outlives ResetColorsSetting,
            /// so after the first read this getter keeps returning the same object even if the JSON
            /// string changes.
            /// </summary>
            static private DayAdditionalSettings DayColAdditionalSettingsValue1
            {
                get
                {
                    _dayColAdditionalSettingsValue1 = _dayColAdditionalSettingsValue1 ??
                        DayColAdditionalSettings1.Deserialize<DayAdditionalSettings>(DRADELIN.Base.Config.JsonDateFormatSettings) ??
                        new DayAdditionalSettings();
                    return _dayColAdditionalSettingsValue1;
                }
            }

            /// <summary>
            /// Flag identifiers checked for band 1, read from the cached extra settings;
            /// GetDayFlagTemplates turns them into flag templates.
            /// </summary>
            static public List<string> DayColFlagsValue1
            {
                get
                {
                    return DayColAdditionalSettingsValue1.CheckedFlags;
                }
            }

            /// <summary>
            /// Band 2 getters mirror band 1 exactly, each reading only its own fields; a change to
            /// the parsing rules has to be repeated in all six copies to keep the bands consistent.
            /// </summary>
            public static Color DayColorValue2
            {
                get
                {
                    if (_dayColorValue2 == Color.Empty)
                    {
                        if (!String.IsNullOrEmpty(DayColor2))
                        {
                            var converter = new ColorConverter();
                            _dayColorValue2 = (Color)converter.ConvertFromString(DayColor2);
                        }
                        else
                        {
                            _dayColorValue2 = Color.White;
                        }
                    }
                    return _dayColorValue2;
                }
            }

            /// <summary>
            /// Band 2 lower bound; empty text gives int.MinValue, which opens the band below,
            /// exactly as for band 1.
            /// </summary>
            public static int DayColFromValue2
            {
                get
                {
                    if (_dayColFromValue2 == int.MaxValue)
                    {
                        if (String.IsNullOrEmpty(DayColFrom2))
                        {
                            _dayColFromValue2 = int.MinValue;
                        }
                        else
                        {
                            _dayColFromValue2 = CommonTools.GetInt(DayColFrom2, int.MinValue);
                        }
                    }
                    return _dayColFromValue2;
                }
            }

            /// <summary>
            /// Band 2 upper bound; empty text gives int.MinValue, which makes the band match
            /// nothing in practice.
            /// </summary>
            public static int DayColToValue2
            {
                get
                {
                    if (_dayColToValue2 == int.MaxValue)
                    {
                        if (String.IsNullOrEmpty(DayColTo2))
                        {
                            _dayColToValue2 = int.MinValue;
                        }
                        else
                        {
                            _dayColToValue2 = CommonTools.GetInt(DayColTo2, int.MinValue);
                        }
                    }
                    return _dayColToValue2;
                }
            }

            /// <summary>
            /// Band 2 extra settings, deserialized once and never null, with the same caching as
            /// band 1.
            /// </summary>
            static private DayAdditionalSettings DayColAdditionalSettingsValue2
            {
                get
                {
                    _dayColAdditionalSettingsValue2 = _dayColAdditionalSettingsValue2 ??
                       DayColAdditionalSettings2.Deserialize<DayAdditionalSettings>(DRADELIN.Base.Config.JsonDateFormatSettings) ??
                       new DayAdditionalSettings();
                    return _dayColAdditionalSettingsValue2;
                }
            }


            static public List<string> DayColFlagsValue2
            {
                get
                {
                    return DayColAdditionalSettingsValue2.CheckedFlags;
                }
            }

            /// <summary>
            /// Band 3 color, parsed and cached as for band 1, with White for an empty string.
            /// </summary>
            public static Color DayColorValue3
            {
                get
                {
                    if (_dayColorValue3 == Color.Empty)
                    {
                        if (!String.IsNullOrEmpty(DayColor3))
                        {
                            var converter = new ColorConverter();
                            _dayColorValue3 = (Color)converter.ConvertFromString(DayColor3);
                        }
                        else
                        {
                            _dayColorValue3 = Color.White;
                        }
                    }
                    return _dayColorValue3;
                }
            }


            /// <summary>
            /// Band 3 bounds follow the same empty-to-int.MinValue and cache rules as the earlier
            /// bands.
            /// </summary>
            public static int DayColFromValue3
            {
                get
                {
                    if (_dayColFromValue3 == int.MaxValue)
                    {
                        if (String.IsNullOrEmpty(DayColFrom3))
                        {
                            _dayColFromValue3 = int.MinValue;
                        }
                        else
                        {
                            _dayColFromValue3 = CommonTools.GetInt(DayColFrom3, int.MinValue);
                        }
                    }
                    return _dayColFromValue3;
                }
            }

            public static int DayColToValue3
            {
                get
                {
                    if (_dayColToValue3 == int.MaxValue)
                    {
                        if (String.IsNullOrEmpty(DayColTo3))
                        {
                            _dayColToValue3 = int.MinValue;
                        }
                        else
                        {
                            _dayColToValue3 = CommonTools.GetInt(DayColTo3, int.MinValue);
                        }
                    }
                    return _dayColToValue3;
                }
            }

            /// <summary>
            /// Band 3 extra settings, cached once and never null; ResetColorsSetting does not clear
            /// them.
            /// </summary>
            static private DayAdditionalSettings DayColAdditionalSettingsValue3
            {
                get
                {
                    _dayColAdditionalSettingsValue3 = _dayColAdditionalSettingsValue3 ??
                        DayColAdditionalSettings3.Deserialize<DayAdditionalSettings>(DRADELIN.Base.Config.JsonDateFormatSettings) ??
                        new DayAdditionalSettings();
                    return _dayColAdditionalSettingsValue3;
                }
            }


            static public List<string> DayColFlagsValue3
            {
                get
                {
                    return DayColAdditionalSettingsValue3.CheckedFlags;
                }
            }

            /// <summary>
            /// Band 4 color, parsed on first read and cached until ResetColorsSetting.
            /// </summary>
            public static Color DayColorValue4
            {
                get
                {
                    if (_dayColorValue4 == Color.Empty)
                    {
                        if (!String.IsNullOrEmpty(DayColor4))
                        {
                            var converter = new ColorConverter();
                            _dayColorValue4 = (Color)converter.ConvertFromString(DayColor4);
                        }
                        else
                        {
                            _dayColorValue4 = Color.White;
                        }
                    }
                    return _dayColorValue4;
                }
            }

            /// <summary>
            /// Band 4 bounds; both are inclusive, so From "7" and To "7" matches only a count of 7.
            /// </summary>
            public static int DayColFromValue4
            {
                get
                {
                    if (_dayColFromValue4 == int.MaxValue)
                    {
                        if (String.IsNullOrEmpty(DayColFrom4))
                        {
                            _dayColFromValue4 = int.MinValue;
                        }
                        else
                        {
                            _dayColFromValue4 = CommonTools.GetInt(DayColFrom4, int.MinValue);
                        }
                    }
                    return _dayColFromValue4;
                }
            }

            public static int DayColToValue4
            {
                get
                {
                    if (_dayColToValue4 == int.MaxValue)
                    {
                        if (String.IsNullOrEmpty(DayColTo4))
                        {
                            _dayColToValue4 = int.MinValue;
                        }
                        else
                        {
                            _dayColToValue4 = CommonTools.GetInt(DayColTo4, int.MinValue);
                        }
                    }
                    return _dayColToValue4;
                }
            }

            /// <summary>
            /// Band 4 extra settings, cached once and never null.
            /// </summary>
            static private DayAdditionalSettings DayColAdditionalSettingsValue4
            {
                get
                {
                    _dayColAdditionalSettingsValue4 = _dayColAdditionalSettingsValue4 ??
                        DayColAdditionalSettings4.Deserialize<DayAdditionalSettings>(DRADELIN.Base.Config.JsonDateFormatSettings) ??
                        new DayAdditionalSettings();
                    return _dayColAdditionalSettingsValue4;
                }
            }


            static public List<string> DayColFlagsValue4
            {
                get
                {
                    return DayColAdditionalSettingsValue4.CheckedFlags;
                }
            }

            /// <summary>
            /// Band 5 color, parsed on first read and cached until ResetColorsSetting.
            /// </summary>
            public static Color DayColorValue5
            {
                get
                {
                    if (_dayColorValue5 == Color.Empty)
                    {
                        if (!String.IsNullOrEmpty(DayColor5))
                        {
                            var converter = new ColorConverter();
                            _dayColorValue5 = (Color)converter.ConvertFromString(DayColor5);
                        }
                        else
                        {
                            _dayColorValue5 = Color.White;
                        }
                    }
                    return _dayColorValue5;
                }
            }

            /// <summary>
            /// Band 5 bounds, parsed and cached like the others; an inverted range such as From
            /// "10" and To "5" never matches.
            /// </summary>
            public static int DayColFromValue5
            {
                get
                {
                    if (_dayColFromValue5 == int.MaxValue)
                    {
                        if (String.IsNullOrEmpty(DayColFrom5))
                        {
                            _dayColFromValue5 = int.MinValue;
                        }
                        else
                        {
                            _dayColFromValue5 = CommonTools.GetInt(DayColFrom5, int.MinValue);
                        }
                    }
                    return _dayColFromValue5;
                }
            }

            public static int DayColToValue5
            {
                get
                {
                    if (_dayColToValue5 == int.MaxValue)
                    {
                        if (String.IsNullOrEmpty(DayColTo5))
                        {
                            _dayColToValue5 = int.MinValue;
                        }
                        else
                        {
                            _dayColToValue5 = CommonTools.GetInt(DayColTo5, int.MinValue);
                        }
                    }
                    return _dayColToValue5;
                }
            }

            /// <summary>
            /// Band 5 extra settings, cached once and never null.
            /// </summary>
            static private DayAdditionalSettings DayColAdditionalSettingsValue5
            {
                get
                {
                    _dayColAdditionalSettingsValue5 = _dayColAdditionalSettingsValue5 ??
                        DayColAdditionalSettings5.Deserialize<DayAdditionalSettings>(DRADELIN.Base.Config.JsonDateFormatSettings) ??
                        new DayAdditionalSettings();
                    return _dayColAdditionalSettingsValue5;
                }
            }


            static public List<string> DayColFlagsValue5
            {
                get
                {
                    return DayColAdditionalSettingsValue5.CheckedFlags;
                }
            }

            /// <summary>
            /// Band 6 color, parsed on first read and cached until ResetColorsSetting.
            /// </summary>
            public static Color DayColorValue6
            {
                get
                {
                    if (_dayColorValue6 == Color.Empty)
                    {
                        if (!String.IsNullOrEmpty(DayColor6))
                        {
                            var converter = new ColorConverter();
                            _dayColorValue6 = (Color)converter.ConvertFromString(DayColor6);
                        }
                        else
                        {
                            _dayColorValue6 = Color.White;
                        }
                    }
                    return _dayColorValue6;
                }
            }

            /// <summary>
            /// Band 6 bounds, same rules as the other bands.
            /// </summary>
            public static int DayColFromValue6
            {
                get
                {
                    if (_dayColFromValue6 == int.MaxValue)
                    {
                        if (String.IsNullOrEmpty(DayColFrom6))
                        {
                            _dayColFromValue6 = int.MinValue;
                        }
                        else
                        {
                            _dayColFromValue6 = CommonTools.GetInt(DayColFrom6, int.MinValue);
                        }
                    }
                    return _dayColFromValue6;
                }
            }

            public static int DayColToValue6
            {
                get
                {
                    if (_dayColToValue6 == int.MaxValue)
                    {
                        if (String.IsNullOrEmpty(DayColTo6))
                        {
                            _dayColToValue6 = int.MinValue;
                        }
                        else
                        {
                            _dayColToValue6 = CommonTools.GetInt(DayColTo6, int.MinValue);
                        }
                    }
                    return _dayColToValue6;
                }
            }

            /// <summary>
            /// Band 6 extra settings, cached once and never null.
            /// </summary>
            static private DayAdditionalSettings DayColAdditionalSettingsValue6
            {
                get
                {
                    _dayColAdditionalSettingsValue6 = _dayColAdditionalSettingsValue6 ??
                        DayColAdditionalSettings6.Deserialize<DayAdditionalSettings>(DRADELIN.Base.Config.JsonDateFormatSettings) ??
                        new DayAdditionalSettings();
                    return _dayColAdditionalSettingsValue6;
                }
            }


            static public List<string> DayColFlagsValue6
            {
                get
                {
                    return DayColAdditionalSettingsValue6.CheckedFlags;
                }
            }

            /// <summary>
            /// Puts the sentinels back for the bounds and colors of all six bands, so the next read
            /// of each getter parses the current strings again. Call it after changing any
            /// DayColFrom, DayColTo or DayColor string, because until then the cached values stay
            /// in use. The extra-settings caches are left unchanged.
            /// </summary>
            public static void ResetColorsSetting()
            {
                _dayColFromValue1 = int.MaxValue;
                _dayColToValue1 = int.MaxValue;
                _dayColorValue1 = Color.Empty;

                _dayColFromValue2 = int.MaxValue;
                _dayColToValue2 = int.MaxValue;
                _dayColorValue2 = Color.Empty;

                _dayColFromValue3 = int.MaxValue;
                _dayColToValue3 = int.MaxValue;
                _dayColorValue3 = Color.Empty;

                _dayColFromValue4 = int.MaxValue;
                _dayColToValue4 = int.MaxValue;
                _dayColorValue4 = Color.Empty;

                _dayColFromValue5 = int.MaxValue;
                _dayColToValue5 = int.MaxValue;
                _dayColorValue5 = Color.Empty;

                _dayColFromValue6 = int.MaxValue;
                _dayColToValue6 = int.MaxValue;
                _dayColorValue6 = Color.Empty;
            }

            /// <summary>
            /// Raw option read as text; nothing in this class parses it.
            /// </summary>
            static public string ViewDogInKassaAndCurrentState = "";

            /// <summary>
            /// Returns the color of the first band, in order 1 to 6, whose inclusive range contains
            /// countDays, or White when none does. Example: band 1 is 1 to 5 in red and band 2 is 3
            /// to 10 in yellow; a count of 4 gives red because band 1 is tested first, and 8 gives
            /// yellow. Because of short-circuiting, only the bounds this method actually reaches
            /// are parsed and cached.
            /// </summary>
            public static Color GetDayColor(long countDays)
            {
                var result = Color.White;
                // countDays is a long compared with int bounds, so a count beyond the int range
                // still compares correctly and simply falls outside every band.
                if (countDays >= DayColFromValue1 && countDays <= DayColToValue1)
                {
                    result = DayColorValue1;
                }
                else if (countDays >= DayColFromValue2 && countDays <= DayColToValue2)
                {
                    result = DayColorValue2;
                }
                else if (countDays >= DayColFromValue3 && countDays <= DayColToValue3)
                {
                    result = DayColorValue3;
                }
                else if (countDays >= DayColFromValue4 && countDays <= DayColToValue4)
                {
                    result = DayColorValue4;
                }
                else if (countDays >= DayColFromValue5 && countDays <= DayColToValue5)
                {
                    result = DayColorValue5;
                }
                else if (countDays >= DayColFromValue6 && countDays <= DayColToValue6)
                {
                    result = DayColorValue6;
                }

                // A guard so that callers never receive Color.Empty, which the band getters use
                // internally as their not-yet-parsed marker.
                if (result == Color.Empty)
                {
                    result = Color.White;
                }
                return result;
            }

            /// <summary>
            /// Picks a band with the same tests and order as GetDayColor, so the flags always come
            /// from the band whose color is shown. It then maps that band's checked flag strings to
            /// templates.
            /// </summary>
            public static List<FlagTemplate> GetDayFlagTemplates(long countDays)
            {
                // Stays null when no band matches; the null-conditional below then yields null,
                // and the method returns an empty list.
                List<string> resultStrs = null;
                if (countDays >= DayColFromValue1 && countDays <= DayColToValue1)
                {
                    resultStrs = DayColFlagsValue1;
                }
                else if (countDays >= DayColFromValue2 && countDays <= DayColToValue2)
                {
                    resultStrs = DayColFlagsValue2;
                }
                else if (countDays >= DayColFromValue3 && countDays <= DayColToValue3)
                {
                    resultStrs = DayColFlagsValue3;
                }
                else if (countDays >= DayColFromValue4 && countDays <= DayColToValue4)
                {
                    resultStrs = DayColFlagsValue4;
                }
                else if (countDays >= DayColFromValue5 && countDays <= DayColToValue5)
                {
                    resultStrs = DayColFlagsValue5;
                }
                else if (countDays >= DayColFromValue6 && countDays <= DayColToValue6)
                {
                    resultStrs = DayColFlagsValue6;
                }

                // Each string is converted with GetLongFromString and looked up in FlagsCache.
                // Identifiers that are not found are dropped rather than returned as null, so for
                // two checked flags of which only one is in FlagsCache, the result holds a single
                // template.
                var result = resultStrs?.Select(x => FlagsCache.TryGetValue(x.GetLongFromString(), out var tmp) ? tmp : null)
                    .Where(x => x != null)
                    .ToList();
                // Never returns null: a count that matches no band, or a band whose flag list is
                // null, gives an empty list.
                return result ?? new List<FlagTemplate>();
            }

            /// <summary>
            /// Column names that IsSortedColumn accepts. The array is public and static, so
            /// changing an element or assigning a new array changes the result for every caller.
            /// </summary>
            public static string[] SortedColumns = new string[] { "dogNumber", "openedDate", "paymentDate", "closedDate", "factClosedDate", "saledDate", "client", "summ", "presaleSumm", "saledSumm", "saledProfit", "state" };

            /// <summary>
            /// True when columnName equals one of SortedColumns exactly. The comparison is
            /// case-sensitive, so "DogNumber" is rejected. Null or an empty name returns false,
            /// because no entry in the initial array is null or empty.
            /// </summary>
            public static bool IsSortedColumn(string columnName)
            {
                if (SortedColumns.Count(x => x == columnName) > 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Three raw text settings; nothing in this class parses them.
        /// </summary>
        public class KO2
        {
            public static string KO2ZaimOsn = "";
            public static string KO2ZaimOsn2 = "";
            public static string FactPaymentsSumInKassaDocs = "";
        }

        /// <summary>
        /// Raw text settings for the DKP contract type, covering document names, prolongation, the
        /// preferential period, minimum payments and penalty days and rates. None of them is parsed
        /// here, and nearly all start empty.
        /// </summary>
        public class DKP
        {
            public static string DKP_Use = "";
            public static string DKP_ZaymPts_Enable = "";
            // Название документа ДКП
            public static string DKP_DocumentName = "";
            // Название приложений ДКП
            public static string DKP_OpenedDocsName = "";
            /// <summary>
            /// Eight custom names for opened documents and, below, eight for closed ones, numbered
            /// 1 to 8 and all empty by default.
            /// </summary>
            public static string DKP_OpenedDocsName_Custom1 = "";
            public static string DKP_OpenedDocsName_Custom2 = "";
            public static string DKP_OpenedDocsName_Custom3 = "";
            public static string DKP_OpenedDocsName_Custom4 = "";
            public static string DKP_OpenedDocsName_Custom5 = "";
            public static string DKP_OpenedDocsName_Custom6 = "";
            public static string DKP_OpenedDocsName_Custom7 = "";
            public static string DKP_OpenedDocsName_Custom8 = "";

            public static string DKP_ClosedDocsName_Custom1 = "";
            public static string DKP_ClosedDocsName_Custom2 = "";
            public static string DKP_ClosedDocsName_Custom3 = "";
            public static string DKP_ClosedDocsName_Custom4 = "";
            public static string DKP_ClosedDocsName_Custom5 = "";
            public static string DKP_ClosedDocsName_Custom6 = "";
            public static string DKP_ClosedDocsName_Custom7 = "";
            public static string DKP_ClosedDocsName_Custom8 = "";

            /// <summary>
            /// Names and rules for the prolongation and closing documents; they are read as text,
            /// like the rest of this class.
            /// </summary>
            public static string DKP_ProlongationDocumentName = "";
            public static string DKP_ClosedDocumentName = "";
            public static string DKP_ProlongationType = "";
            public static string DKP_LegalPeriodCountDays = "";
            public static string DKP_NewDogProlongationStartedDateType = "";
            public static string DKP_NewDogProlongationStartedDateType_After = "";
            public static string DKP_ClosedDogovorDocuments = "";

            // расчётный процент в месяц (наименование)
            public static string DKP_Title_DKPO = "";
            /// <summary>
            /// PTS counterpart of DKP_Title_DKPO; several settings below likewise have a _PTS,
            /// _Second or _LG twin, which must be kept in step with the base setting.
            /// </summary>
            public static string DKP_Title_DKPO_PTS = "";

            // поепроцентный договор (ПП)
            public static string DKP_UseDayPercent = "";
            /// <summary>
            /// Auto-calculation switch and its accuracy for the day-percent contract, both held as
            /// text.
            /// </summary>
            public static string DKP_DayPercentAutoCalc = "";
            public static string DKP_DayPercentAutoCalcAccuracy = "";

            // Использование льготного периода при заключении договора
            public static string DKP_UsePreferentialPeriod = "";
            // Процентная ставка в льготном периоде
            public static string DKP_PreferentialPeriodDayPercent = "";
            /// <summary>
            /// Options for automatic percent calculation in the preferential period, its type, and
            /// weekend handling, all raw text.
            /// </summary>
            public static string DKP_AutoCalcPercentInPreferentialPeriod = "";
            public static string DKP_AutoCalcPercentInPreferentialPeriodType = "";
            public static string DKP_DontCalcPercentInPreferentialPeriodOnWeeknd = "";
            public static string DKP_MinDogovorPay = "";
            public static string DKP_MinDogovorPayType = "";
            // Использовать минимальный срок займа
            public static string DKP_UseStrongZaymPeriod = "";
            // Срок отсчёта сум., дней - В случае п/п определяет первый день в договоре отсчёта процентов от суммы + один день
            public static string DKP_FirstProlongOrCloseWithContractCountDays = "";
            public static string DKP_FirstProlongOrCloseWithContractCountDays_PTS = "";
            // Продление на один день больше
            public static string DKP_OneDayPlus = "";
            // Комиссия за продление (тип)
            public static string DKP_ProlongationPay = "";
            // Комиссия за продление (руб. или %)
            public static string DKP_ProlongationPayType = "";
            // Комиссия за переход на следующий внешний период (%) (наименование)
            public static string DKP_AppendFixedPayAtOverdueOperation = "";
            /// <summary>
            /// Type field that goes with DKP_AppendFixedPayAtOverdueOperation, in the same way that
            /// each pay setting above is paired with a Type setting.
            /// </summary>
            public static string DKP_AppendFixedPayAtOverdueOperationType = "";
            public static string DKP_AppendPayWithOverdueCloused = "";
            // Номер дня начала удержания комиссии за льготный реиод при досрочном закрытии:
            public static string DKP_PreferentialPeriodBeginDayNumber = "";

            // Номер дня начала просрочки. Начиная с этого дня включительно будет начисляться пеня
            public static string DKP_DayNumberPeny = "";
            // Пеня 1: по просроченным процентам (% от суммы непогашенных процентов в день)
            public static string DKP_DaylyPenyPercent = "";
            // Номер дня начала просрочки. Начиная с этого дня включительно будет начисляться пеня
            public static string DKP_DayNumberPeny_Second = "";
            // Пеня 2: по просроченному телу (% от суммы невозвращенного основного долга в день)
            public static string DKP_DaylyPenyPercent_Second = "";
            // Номер дня начала просрочки. Начиная с этого дня включительно будет начисляться пеня
            public static string DKP_DayNumberPeny_LG = "";
            // Пеня 1 для ПП: по просроченным процентам (% от суммы непогашенных процентов в день)
            public static string DKP_DaylyPenyPercent_LG = "";
            // Номер дня начала просрочки. Начиная с этого дня включительно будет начисляться пеня
            public static string DKP_DayNumberPeny_Second_LG = "";
            // Пеня 2 для ПП: по просроченному телу (% от суммы невозвращенного основного долга в день)
            public static string DKP_DaylyPenyPercent_Second_LG = "";

            /// <summary>
            /// Starts as null rather than as an empty string, unlike the rest of this class. A
            /// check with String.IsNullOrEmpty treats the two alike, but comparing with "" or
            /// calling a member on the value behaves differently.
            /// </summary>
            public static string DKP_BlockCloseContractWithOverduePayment = null;
        }

        /// <summary>
        /// Raw text settings for the Bilet contract type. Many of them parallel the DKP settings,
        /// with extra options for custom percent terms, blank forms and ticket numbering.
        /// </summary>
        public class Bilet
        {
            // 0 - от суммы + процент + продление + доп услуги + ОСЗ + страховка, 
            // 1 - от суммы + процент + продление (остальные суммы прибавляются в "Сумма к возврату" отдельными занчениями)
            public static string CustomPercentSumCalcType = "0";

            // Серия новых бланков займов
            public static string ZaimBSOSeria = "";
            // Использовать реестр БСО
            public static string UseBSOReestr = "";
            // Использовать бланки займов
            public static string UseZaimBSO = "";
            // Билет инд. срока
            public static string Bilet_Use = "";
            /// <summary>
            /// PTS switch for this contract type, parallel to DKP_ZaymPts_Enable, held as text.
            /// </summary>
            public static string Bilet_BiletPts_Enable = "";
            // Продление на один день больше
            public static string Bilet_OneDayPlus = "";
            // Использование первоначального основания для продления в открывающихся документах
            public static string Bilet_UseOriginalDogovorForProlongation = "";
            // Использование первоначального основания для печати в открывающихся документах
            public static string Bilet_UseOriginalDogovorPrintOpenedDocuments = "";

            // "Использовать индивидуальные сроки займа с процентом"
            public static string Bilet_UseCustomPercent = "";
            /// <summary>
            /// Raw text; nothing here constrains it to particular values.
            /// </summary>
            public static string Bilet_LegalPeriodType = "";
            //- "Срок займа до"
            public static string Bilet_CustomPercentDefaultPeriodsCount = "";
            /// <summary>
            /// Formula type for custom percent terms, raw text and empty by default.
            /// </summary>
            public static string Bilet_CustomPercentFormulaType = "";
            // "Ставка после истечения срока займа, %"
            public static string Bilet_AfterLegalPeriodPercent = "";
            public static string Bilet_CustomPercentAccuracy = "";
            // Создавать отдельный ПКО для доп.услуг   
            public static string Bilet_CreateCustomPKOForAdditionalServices = "";
            // Сгенерировать номер билета
            public static string Bilet_GenerateCustomBiletNumber = "";
            // Название документа Билета
            public static string Bilet_DocumentName = "";
            // Название приложений Билета
            public static string Bilet_OpenedDocsName = "";
            /// <summary>
            /// Custom opened- and closed-document names, 1 to 8, laid out as in DKP and all empty
            /// by default.
            /// </summary>
            public static string Bilet_OpenedDocsName_Custom1 = "";
            public static string Bilet_OpenedDocsName_Custom2 = "";
            public static string Bilet_OpenedDocsName_Custom3 = "";
            public static string Bilet_OpenedDocsName_Custom4 = "";
            public static string Bilet_OpenedDocsName_Custom5 = "";
            public static string Bilet_OpenedDocsName_Custom6 = "";
            public static string Bilet_OpenedDocsName_Custom7 = "";
            public static string Bilet_OpenedDocsName_Custom8 = "";

            public static string Bilet_ClosedDocsName_Custom1 = "";
            public static string Bilet_ClosedDocsName_Custom2 = "";
            public static string Bilet_ClosedDocsName_Custom3 = "";
            public static string Bilet_ClosedDocsName_Custom4 = "";
            public static string Bilet_ClosedDocsName_Custom5 = "";
            public static string Bilet_ClosedDocsName_Custom6 = "";
            public static string Bilet_ClosedDocsName_Custom7 = "";
            public static string Bilet_ClosedDocsName_Custom8 = "";

            /// <summary>
            /// Unlike DKP, this type has separate names for the other prolongation and closing
            /// documents.
            /// </summary>
            public static string Bilet_ProlongationDocumentName = "";
            public static string Bilet_ProlongationOtherDocumentName = "";
            public static string Bilet_ClosedDocumentName = "";
            public static string Bilet_ClosedOtherDocumentName = "";
            public static string Bilet_ProlongationType = "";
            public static string Bilet_NewDogProlongationStartedDateType = "";
            public static string Bilet_NewDogProlongationStartedDateType_After = "";
            public static string Bilet_ClosedDogovorDocuments = "";
            //- 29 дней (срок по умолчанию)
            public static string Bilet_Use29Days = "";
            // поепроцентный договор (ПП)
            public static string Bilet_UseDayPercent = "";
            /// <summary>
            /// Auto-calculation switch and its accuracy for the day-percent contract, paralleling
            /// the DKP pair.
            /// </summary>
            public static string Bilet_DayPercentAutoCalc = "";
            public static string Bilet_DayPercentAutoCalcAccuracy = "";

            // Использование льготного периода при заключении договора
            public static string Bilet_UsePreferentialPeriod = "";
            // Процентная ставка в льготном периоде
            public static string Bilet_PreferentialPeriodDayPercent = "";
            // Процентная ставка в льготном периоде с даты подписания второго ДКП по ФЛ
            public static string Bilet_PreferentialPeriodDayAlterPercent = "";
            /// <summary>
            /// Unlike DKP, this type adds a separate switch for automatic preferential-period
            /// calculation limited to closing.
            /// </summary>
            public static string Bilet_AutoCalcPercentInPreferentialPeriod = "";
            public static string Bilet_AutoCalcPercentInPreferentialPeriodOnlyClose = "";
            public static string Bilet_AutoCalcPercentInPreferentialPeriodType = "";
            public static string Bilet_DontCalcPercentInPreferentialPeriodOnWeeknd = "";

            // Сумма ДКП при выдаче (тип)
            public static string Bilet_MinDogovorPay = "";
            // Сумма ДКП при выдаче (руб. или %)
            public static string Bilet_MinDogovorPayType = "";
            // Использовать минимальный срок займа
            public static string Bilet_UseStrongZaymPeriod = "";
            // Не отсчитвать процент за первый день
            public static string Bilet_FirstDayWithotPercent = "";
            /// <summary>
            /// Two switches about subtracting one day when calculating percent, one of them limited
            /// to opening; both start empty.
            /// </summary>
            public static string Bilet_MinusOneDayToCalcPercent = "";
            public static string Bilet_MinusOneDayToCalcPercentOnlyForOpen = "";
            // Макс срок займа - не позднее одного года
            public static string Bilet_MaxPeriodOneYear = "0";
            // Комиссия за продление (тип)
            public static string Bilet_ProlongationPay = "";
            // Комиссия за продление (руб. или %)
            public static string Bilet_ProlongationPayType = "";

            /// <summary>
            /// Counterpart of DKP_AppendPayWithOverdueCloused for this type, held as raw text and
            /// empty by default.
            /// </summary>
            public static string Bilet_AppendPayWithOverdueCloused = "";
            // Номер дня начала удержания комиссии за льготный реиод при досрочном закрытии:
            public static string Bilet_PreferentialPeriodBeginDayNumber = "";
        }

        public partial class Bilet2
        {
        }
    }
}
