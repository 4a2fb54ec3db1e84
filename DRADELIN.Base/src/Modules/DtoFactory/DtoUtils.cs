using System;
using System.Collections.Generic;
using System.Linq;
using OBBELOR.Libs;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Modules.DtoFactory
{
    /// <summary>
    /// Набор вспомогательных функций для Dto фабрик
    /// </summary>
    public class DtoUtils
    {
        /// <summary>
        /// Name of the filter preset used when the user has not picked one of their own.
        /// </summary>
        public const string DefaultFilterName = "По умолчанию";
        /// <summary>
        /// Вернет список полей разделенных ','
        /// </summary>
        /// <param name="val">строка значений через "зяпятую"</param>
        /// <returns>Список выбранных значений фильтра</returns>
        public static List<string> RestoreStringCollection(string val)
        {
            // Null means "no restriction": the caller must treat a null list as "all values", not
            // as "none".
            var result = (List<string>)null;
            // Throws on a null string; empty entries are dropped, so "a,,b" gives two items and ""
            // gives an empty list rather than null.
            var items = val.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // "-1" is the front end's "select all" marker; if it appears anywhere, for example
            // "3,-1,5", the whole selection collapses to null.
            if (items.Count(x => x == "-1") == 0)
            {
                //результат проверки пользователя: НЕ выбрать все показатели
                result = items;
            }
            return result;
        }

        /// <summary>
        /// Вернет long значения фильтра
        /// </summary>
        /// <param name="val">строка значений через "зяпятую"</param>
        /// <returns>распарсенное значение фильтра</returns>
        public static long? RestoreLongValue(string val)
        {
            var result = (long?)null;
            long longValue = 0;
            // "-1" parses as a number but means "any", so it yields null like unparseable input
            // does.
            if (long.TryParse(val, out longValue))
                if (val != "-1")
                    result = longValue;
            return result;
        }

        /// <summary>
        /// Вернет bool значения фильтра
        /// </summary>
        /// <param name="val">строка значений через "зяпятую"</param>
        /// <returns>распарсенное значение фильтра</returns>
        public static bool? RestoreBoolValue(string val)
        {
            // Returns null when the helper cannot read a boolean, leaving the filter unset.
            return CommonTools.GetBoolNulable(val);
        }

        /// <summary>
        /// Unlike RestoreBoolValue, always yields a bool; unreadable input falls back to the
        /// helper's default.
        /// </summary>
        public static bool RestoreBoolValueWithDefault(string val)
        {
            return CommonTools.GetBool(val);
        }

        /// <summary>
        /// Вернет список long значений фильтра
        /// </summary>
        /// <param name="val">строка значений через "зяпятую"</param>
        /// <returns>Список распарсенных значений фильтра</returns>
        public static List<long> RestoreLongCollection(string val)
        {
            var result = (List<long>)null;
            var items = CommonTools.GetLongArray(val);
            // A "-1" entry means "select all" and yields null; otherwise every parsed id is kept.
            if (!items.Contains(-1))
                result = items.Select(x => (long)x).ToList();
            return result;
        }

        /// <summary>
        /// Вернет Date значение фильтра
        /// </summary>
        /// <param name="val">строка значений через "зяпятую"</param>
        /// <returns>распарсенное значение фильтра</returns>
        public static DateTime? RestoreDate(string val)
        {
            var result = (DateTime?)CommonTools.GetDate(val, false, "");
            // The helper returns the system minimum date for empty or unreadable input; that
            // sentinel becomes null so no date bound is applied.
            if (result == DateTime2.MinSystemDate)
                result = null;
            return result;
        }

        /// <summary>
        /// Вернет значение идентификаторов филиалов для dto запроса
        /// </summary>
        /// <param name="val">Значение которое указал пользователь нафронте</param>
        /// <param name="aviableUserFilials">Филиалы к которым привязан пользователь</param>
        /// <param name="currentUserFilial">Текущий филиал пользователя</param>
        /// <returns>выбранные филиалы</returns>
        public static List<long> RestoreFilials(string val, List<long> aviableUserFilials, long currentUserFilial)
        {
            /*Если выбрали все филиалы пользователя - no-filter
             * Если ничего не выбрали - текущий филиал
             * иначе - выбранный
             */
            var result = (List<long>)null;
            var items = CommonTools.GetLongArray(val);
            // "-1" means all of the user's branches, so the available list is returned as is and
            // the caller receives that same list instance.
            if (!items.Contains(-1))
            {
                // "-2" means nothing was picked, so the filter narrows to the user's current
                // branch only.
                if (!items.Contains(-2))
                    result = items.Select(x => (long)x).ToList();
                else
                {
                    result = new List<long>();
                    result.Add(currentUserFilial);
                }
            }
            else
            {
                result = aviableUserFilials;
            }
            return result;
        }

        /// <summary>
        /// Вернет значение идентификаторов юр. лиц для dto запроса
        /// </summary>
        /// <param name="val">Значение которое указал пользователь нафронте</param>
        /// <param name="aviableUserCompanies">Юр. лица к которым привязан пользователь</param>
        /// <returns>выбранные юр. лица</returns>
        public static List<long> RestoreCompanies(string val, List<long> aviableUserCompanies)
        {
            //Если выбрали все юр. лица пользователя - no-filter
            var result = (List<long>)null;
            var items = CommonTools.GetLongArray(val);
            // "-1" selects every company the user is bound to; otherwise the parsed ids are used
            // verbatim.
            if (!items.Contains(-1))
                result = items.Select(x => (long)x).ToList();
            else
            {
                result = aviableUserCompanies;
            }
            return result;
        }

        /// <summary>
        /// Single-value variant: only a positive id yields a one-item list; zero, negative or
        /// unreadable input gives null.
        /// </summary>
        public static List<long> RestoreCompanies(string val)
        {
            var result = (List<long>)null;
            var item = CommonTools.GetLong(val, 0L);
            if (item > 0)
                result = new List<long>() { item };
            return result;
        }

        /// <summary>
        /// Вернет список флагов для dto запроса
        /// </summary>
        public static List<string> RestoreFlags(string val)
        {
            var result = (List<string>)null;
            var items = val.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // "-1" means "any flag" and gives null, i.e. no flag filter.
            if (items.Count(x => x == "-1") == 0)
            {
                result = new List<string>();
                // The "Нет флагов" option is turned into a list holding one empty string, so the
                // query matches objects without flags; it overrides any other flags picked with
                // it.
                if (items.Count(x => x == "Нет флагов") == 0)
                {
                    result = items;
                }else
                {
                    result.Add("");
                }
            }
            return result;
        }

        /// <summary>
        /// Конвертация строки в заданный тип
        /// </summary>
        /// <typeparam name="T">Тип к которому необходимо конвертировать строку</typeparam>
        /// <param name="str">Строка которую необходимо конвертировать</param>
        /// <param name="val">Результат кокнвертации</param>
        public static bool Unbox<T>(string str, out T val)
        {
            bool result = false;
            val = default(T);
            if (typeof(T) == typeof(string))
            {
                val = (T)(object)str;
                result = true;
            }
            else if (typeof(T) == typeof(bool))
            {
                var buff = CommonTools.GetBoolNulable(str);
                if (buff.HasValue)
                {
                    val = (T)(object)buff;
                    result = true;
                }
            }
            else if (typeof(T) == typeof(int))
            {
                var buff = CommonTools.GetInt(str, false);
                // Each numeric branch treats the type's MinValue as the helper's parse-failure
                // sentinel, so that exact value can never be unboxed successfully.
                if (buff != int.MinValue)
                {
                    val = (T)(object)buff;
                    result = true;
                }
            }
            else if (typeof(T) == typeof(long))
            {
                var buff = CommonTools.GetLong(str, false);
                if (buff != long.MinValue)
                {
                    val = (T)(object)buff;
                    result = true;
                }
            }
            else if (typeof(T) == typeof(double))
            {
                var buff = CommonTools.GetDouble(str);
                if (buff != double.MinValue)
                {
                    val = (T)(object)buff;
                    result = true;
                }
            }
            else if (typeof(T) == typeof(decimal))
            {
                var buff = CommonTools.GetDecimal(str);
                if (buff != decimal.MinValue)
                {
                    val = (T)(object)buff;
                    result = true;
                }
            }
            else if (typeof(T) == typeof(DateTime))
            {
                // Dates use the system minimum date as the failure sentinel, the same one
                // RestoreDate checks.
                var buff = CommonTools.GetDate(str, true, "");
                if (buff != DateTime2.MinSystemDate)
                {
                    val = (T)(object)buff;
                    result = true;
                }
            }
            else if (typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(IEnumerable<>))
            {
                //Для работы с колллекциями используем другую функцию
                throw new Exception("Для распаковки коллекции, необходимо использовать функцию UnboxCollection");
            }
            else if (typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(List<>))
            {
                //Для работы с колллекциями используем другую функцию
                throw new Exception("Для распаковки списка, необходимо использовать функцию UnboxCollection");
            }
            else if (typeof(T).IsArray)
            {
                //Для работы с колллекциями используем другую функцию
                throw new Exception("Для распаковки массива, необходимо использовать функцию UnboxCollection");
            }
            else
            {
                throw new NotImplementedException(string.Format("Не реализовано преобразование типа: {0}", typeof(T)));
            }
            return result;
        }

        /// <summary>
        /// Конвертация строки в заданный тип
        /// </summary>
        /// <typeparam name="T">Тип к которому необходимо конвертировать строку</typeparam>
        /// <param name="str">Строка которую необходимо конвертировать</param>
        /// <param name="val">Результат кокнвертации</param>
        public static bool UnboxCollection<T>(string str, out IEnumerable<T> val)
        {
            List<T> result = new List<T>();

            if (str == null)
            {
                val = null;
                return false;
            }

            if (str == "")
            {
                val = result.AsEnumerable<T>();
                return true;
            }

            // Items are separated by '|', not ',' as in the Restore helpers; "1|2|3" gives three
            // longs.
            string[] items = str.Split(new[] { '|' });
            foreach (var item in items)
            {
                T unboxedParam;
                if (Unbox<T>(item, out unboxedParam))
                    result.Add(unboxedParam);
                else
                {
                    val = null;
                    return false;
                }
            }

            val = result.AsEnumerable<T>();
            if (val == null)
                return false;
            return true;
        }

        /// <summary>
        /// Конвертация строки в заданный тип
        /// </summary>
        /// <typeparam name="T">Тип к которому необходимо конвертировать строку</typeparam>
        /// <param name="str">Строка которую необходимо конвертировать</param>
        /// <param name="val">Результат кокнвертации</param>
        public static bool UnboxCollection<T>(string str, out List<T> val)
        {
            IEnumerable<T> enumerable;
            var result = UnboxCollection<T>(str, out enumerable);

            if (enumerable != null)
                val = enumerable.ToList();
            else
                val = null;

            return result;
        }

        /// <summary>
        /// Конвертация строки в заданный тип
        /// </summary>
        /// <typeparam name="T">Тип к которому необходимо конвертировать строку</typeparam>
        /// <param name="str">Строка которую необходимо конвертировать</param>
        /// <param name="val">Результат кокнвертации</param>
        public static bool UnboxCollection<T>(string str, out T[] val)
        {
            IEnumerable<T> enumerable;
            var result = UnboxCollection<T>(str, out enumerable);
            if (enumerable != null)
                val = enumerable.ToArray();
            else
                val = null;
            return result;
        }

        /// <summary>
        /// value is always assigned, even for an undefined number; only the return value tells
        /// whether num is a member of T.
        /// </summary>
        public static bool TryParseEnum<T>(int num, out T value)
        {
            value = (T)Enum.ToObject(typeof(T), num);
            return Enum.IsDefined(typeof(T), num);
        }

        public static T ParseEnum<T>(int num)
        {
            return (T)Enum.ToObject(typeof(T), num);
        }

        public static Tuple<bool, string> ValidateEnum<T>(object objectValue)
        {
            // Expects the value boxed as decimal, as JSON numbers arrive here; any other boxed
            // type throws on the cast.
            return new Tuple<bool, string>(Enum.IsDefined(typeof(T), (int)(decimal)objectValue), "некорректное значение перечисления");
        }

        public static Tuple<bool, string> ValidateDeserializeObject<T>(object objectValue)
        {
            bool result = true;
            string desc = "";
            // Throws if objectValue is null; an empty string fails validation with a message
            // instead.
            if (string.IsNullOrEmpty(objectValue.ToString()))
            {
                result = false;
                desc = string.Format("необходимо указать значение");
            }
            else
            {
                try
                {
                    // Only JsonReaderException is caught; other deserialization errors propagate
                    // to the caller.
                    Newtonsoft.Json.JsonConvert.DeserializeObject<T>(objectValue.ToString(), Config.JsonDateFormatSettings);
                }
                catch (Newtonsoft.Json.JsonReaderException e)
                {
                    result = false;
                    desc = string.Format("невозможно конвертировать в заданный тип. " +
                        "path - {0}, position - {1}:{2}", e.Path, e.LineNumber, e.LinePosition);
                }
            }
            return Tuple.Create(result, desc);
        }

        /// <summary>
        /// Builds filter options from all members of enum T except excludeValues, with the member's
        /// numeric value as the option value, for example 2 becomes "2".
        /// </summary>
        public static List<FilterFieldValueDto> GetFilterValuesFromEnum<T>(
            Func<T, string> presenter, IEnumerable<T> excludeValues = null)
            where T : struct
        {
            if (!typeof(T).IsEnum)
                throw new ArgumentException("T");

            return Common.Utils.Enums.EnumExtensions.GetList<T>().Except(excludeValues ?? Enumerable.Empty<T>())
                .Select(x => new FilterFieldValueDto
                {
                    Title = presenter(x),
                    Value = Convert.ChangeType(x, TypeCode.Int64).ToString()
                })
                .ToList();
        }

        /// <summary>
        /// Same as the overload above, but the title also depends on influencingValue.
        /// </summary>
        public static List<FilterFieldValueDto> GetFilterValuesFromEnum<T, T2>(
            Func<T, T2, string> presenter, T2 influencingValue, IEnumerable<T> excludeValues = null)
            where T : struct
        {
            if (!typeof(T).IsEnum)
                throw new ArgumentException("T");

            return Common.Utils.Enums.EnumExtensions.GetList<T>().Except(excludeValues ?? Enumerable.Empty<T>())
                .Select(x => new FilterFieldValueDto
                {
                    Title = presenter(x, influencingValue),
                    Value = Convert.ChangeType(x, TypeCode.Int64).ToString()
                })
                .ToList();
        }
    }
}
