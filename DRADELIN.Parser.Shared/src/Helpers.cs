/*
 * Turns internal identifiers and enum values into Russian display text. A function identifier is a
 * colon-separated string such as "vin.gibdd.ru:owner". Its first segment picks a service:
 * GetServiceName gives a short label for it, and GetServiceActionName gives a longer check
 * description plus an optional party suffix taken from the second segment.
 * GetSimpleServiceActionName calls GetServiceActionName and cuts that suffix off again, and
 * GetTotalFunctions lists the service keys the switches recognise. The remaining methods pick the
 * Russian plural form for a record count and give titles for ResponseState and PackState values;
 * no state is shared between calls.
 */
using System;
using System.Collections.Generic;

namespace DRADELIN.Parser.Shared
{
    /// <summary>
    /// Holds only static methods with no fields, so every result depends on the arguments alone.
    /// </summary>
    public class Helpers
    {
        /// <summary>
        /// Returns the Russian word for "record" that agrees with count. For example, 21 gives
        /// "запись", 23 gives "записи", and 25 or 112 give "записей".
        /// </summary>
        public static string GetRecordNumericText(int count)
        {
            // This starting value is always replaced, either by the early return or by one of the
            // switch branches, all of which assign.
            string responseText = "запись";
            // The last two digits are checked before the last digit because 11–14 take the plural
            // form even though they end in 1–4. For example, 111 gives lastTwo 11 and returns
            // "записей" rather than "запись".
            int lastTwo = count % 100;
            if (lastTwo >= 11 && lastTwo <= 14)
                return "записей";
            // In C# the remainder keeps the sign of count, so a negative count such as -1 gives -1
            // here and falls to the default plural form.
            switch (count % 10)
            {
                case 0: responseText = "записей"; break;
                case 1: responseText = "запись"; break;
                case 2:
                case 3:
                case 4: responseText = "записи"; break;
                default: responseText = "записей"; break;
            }
            return responseText;
        }

        /// <summary>
        /// Returns a short service label for the first colon-separated segment of functionName and
        /// ignores any later segments. It returns "" for null or empty input.
        /// </summary>
        public static string GetServiceName(string functionName)
        {
            string result = "";
            if (string.IsNullOrEmpty(functionName))
                return result;
            // Empty entries are dropped, so leading or doubled colons are skipped. For example,
            // ":vin.gibdd.ru" still yields "vin.gibdd.ru" as the first part.
            string[] actionParts = functionName.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            // A string made only of colons, such as ":::", splits into zero parts and returns ""
            // like an empty input.
            if (actionParts.Length < 1)
                return result;
            string funcName = "";
            funcName = actionParts[0];
            // The match is exact and case-sensitive, so "VIN.GIBDD.RU" or a key with surrounding
            // spaces reaches the default branch. Some different keys share a label, for example
            // the i-gibdd and gibdd variants of the same check.
            switch (funcName)
            {
                case "encumbrance.fedresurs.ru":
                    result = "ОБРЕМЕНЕНИЯ.ФЕДРЕСУРС";
                    break;
                case "vin.i-gibdd.ru":
                    result = "ИСТОРИЯ.ГИБДД";
                    break;
                case "vin_wanted.i-gibdd.ru":
                    result = "РОЗЫСК.ГИБДД";
                    break;
                case "vin_restrict.i-gibdd.ru":
                    result = "ОГРАНИЧЕНИЯ.ГИБДД";
                    break;
                case "vin_dtp.i-gibdd.ru":
                    result = "ДТП.ГИБДД";
                    break;
                case "vin.my-gibdd.ru":
                    result = "ИСТОРИЯ.ГИБДД (3.0)";
                    break;
                case "vin_wanted.my-gibdd.ru":
                    result = "РОЗЫСК.ГИБДД (3.0)";
                    break;
                case "vin_restrict.my-gibdd.ru":
                    result = "ОГРАНИЧЕНИЯ.ГИБДД (3.0)";
                    break;
                case "vin_dtp.my-gibdd.ru":
                    result = "ДТП.ГИБДД (3.0)";
                    break;
                case "vin.gibdd.ru":
                    result = "ИСТОРИЯ.ГИБДД";
                    break;
                case "vin_wanted.gibdd.ru":
                    result = "РОЗЫСК.ГИБДД";
                    break;
                case "vin_restrict.gibdd.ru":
                    result = "ОГРАНИЧЕНИЯ.ГИБДД";
                    break;
                case "vin_dtp.gibdd.ru":
                    result = "ДТП.ГИБДД";
                    break;
                case "fines.i-gibdd.ru":
                    result = "ШТРАФЫ.ГИБДД";
                    break;
                case "fines.gibdd.ru":
                    result = "ШТРАФЫ.ГИБДД";
                    break;
                case "driver.i-gibdd.ru":
                    result = "ПРАВА.ГИБДД";
                    break;
                case "driver.gibdd.ru":
                    result = "ПРАВА.ГИБДД";
                    break;
                case "vin.reestr-zalogov.ru":
                    result = "VIN.REESTR-ZALOGOV.RU";
                    break;
                case "person.reestr-zalogov.ru":
                    result = "PERSON.REESTR-ZALOGOV.RU";
                    break;
                case "dover.reestr-dover.ru":
                    result = "REESTR-DOVER.RU";
                    break;
                case "vin.avtokod.mos.ru":
                    result = "АВТОКОД";
                    break;
                case "vin.auto.ru":
                    result = "VIN.AUTO.RU";
                    break;
                case "bankrot.fedresurs.ru":
                    result = "РЕЕСТР ДОЛЖНИКОВ";
                    break;
                case "ind.fssp.ru":
                    result = "ФИЗЛИЦО.FSSP.RU";
                    break;
                case "search.fssp.ru":
                    result = "РОЗЫСКДЕЛ.FSSP.RU";
                    break;
                case "inn.nalog.ru":
                    result = "INN.NALOG.RU";
                    break;
                case "kad.arbitr.ru":
                    result = "KAD.ARBITR.RU";
                    break;
                case "crime.fssp.ru":
                    result = "РОЗЫСКЛИЦ.FSSP.RU";
                    break;
                case "terror.fedsfm.ru":
                    result = "ТЕРРОР.FEDSFM.RU";
                    break;
                case "fms.gov.ru":
                    result = "ПАСПОРТ.ФМС.RU";
                    break;
                case "notary.notariat.ru":
                    result = "НОТАРИУС.ФНП";
                    break;
                case "osago.rsa.ru":
                    result = "ОСАГО.РСА";
                    break;
                case "ins":
                    result = "ИНФОСФЕРА.РУС";
                    break;
                case "ximera":
                    result = "ХИМЕРА.ИНФО";
                    break;
                case "cbrf.belvoro.ru":
                    result = "Перечень отказов ЦБ РФ";
                    break;
                // An unrecognised key gets a non-empty "unknown service" label. This lets callers
                // tell it apart from the "" returned for missing input.
                default:
                    result = "неизвестный сервис";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Gives the action description without the party suffix. For example, "vin.gibdd.ru:owner"
        /// first becomes "Проверка по ИСТОРИЯ.ГИБДД: собственник" and is then cut to "Проверка по
        /// ИСТОРИЯ.ГИБДД".
        /// </summary>
        public static string GetSimpleServiceActionName(string functionName)
        {
            // GetServiceActionName returns "" rather than null for missing input, so IndexOf here
            // always has a string to search.
            string result = GetServiceActionName(functionName);
            // The cut is made at the first colon. None of the base descriptions contain a colon,
            // so only the ": party" suffix added by GetServiceActionName is removed.
            int splitIndex = result.IndexOf(":");
            if (splitIndex > -1)
                result = result.Substring(0, splitIndex);
            return result;
        }

        /// <summary>
        /// Returns the service keys, each of which has its own case in both the GetServiceName and
        /// GetServiceActionName switches.
        /// </summary>
        public static List<string> GetTotalFunctions()
        {
            // A new list is built on each call, so a caller can add or remove entries without
            // changing what later callers receive.
            return new List<string>() { 
                    "encumbrance.fedresurs.ru",
                    "vin.i-gibdd.ru",
                    "vin_wanted.i-gibdd.ru",
                    "vin_restrict.i-gibdd.ru",
                    "vin_dtp.i-gibdd.ru",
                    "vin.my-gibdd.ru",
                    "vin_wanted.my-gibdd.ru",
                    "vin_restrict.my-gibdd.ru",
                    "vin_dtp.my-gibdd.ru",
                    "vin.gibdd.ru",
                    "vin_wanted.gibdd.ru",
                    "vin_restrict.gibdd.ru",
                    "vin_dtp.gibdd.ru",
                    "driver.i-gibdd.ru",
                    "driver.gibdd.ru",
                    "fines.i-gibdd.ru",
                    "fines.gibdd.ru",
                    "vin.reestr-zalogov.ru",
                    "person.reestr-zalogov.ru",
                    "dover.reestr-dover.ru",
                    "vin.avtokod.mos.ru",
                    "vin.auto.ru",
                    "bankrot.fedresurs.ru",
                    "ind.fssp.ru",
                    "search.fssp.ru",
                    "inn.nalog.ru",
                    "kad.arbitr.ru",
                    "crime.fssp.ru",
                    "fms.gov.ru",
                    "terror.fedsfm.ru",
                    "notary.notariat.ru",
                    "osago.rsa.ru",
                    "ins",
                    "ximera",
                    "cbrf.belvoro.ru"
                    };
        }

        /// <summary>
        /// Builds a longer check description from the first segment of functionName. If the second
        /// segment is "client" or "owner", it appends ": " and the matching party word. Empty input
        /// and colon-only input return "", exactly as in GetServiceName.
        /// </summary>
        public static string GetServiceActionName(string functionName)
        {
            string result = "";
            if (string.IsNullOrEmpty(functionName))
                return result;
            // The split is the same as in GetServiceName, with empty entries removed. So
            // "vin.gibdd.ru::owner" still has "owner" as its second part.
            string[] actionParts = functionName.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            if (actionParts.Length < 1)
                return result;
            string funcName = "";
            funcName = actionParts[0];
            // This switch covers the same keys as GetServiceName but returns full descriptions
            // rather than short labels. It is exact and case-sensitive in the same way.
            switch (funcName)
            {
                case "encumbrance.fedresurs.ru":
                    result = "Проверка обременений ФЕДРЕСУРС";
                    break;
                case "vin.i-gibdd.ru":
                    result = "Проверка по ИСТОРИЯ.ГИБДД";
                    break;
                case "vin_wanted.i-gibdd.ru":
                    result = "Проверка по РОЗЫСК.ГИБДД";
                    break;
                case "vin_restrict.i-gibdd.ru":
                    result = "Проверка по ОГРАНИЧЕНИЯ.ГИБДД";
                    break;
                case "vin_dtp.i-gibdd.ru":
                    result = "Проверка по ДТП.ГИБДД";
                    break;
                case "vin.my-gibdd.ru":
                    result = "Проверка по ИСТОРИЯ.ГИБДД (3.0)";
                    break;
                case "vin_wanted.my-gibdd.ru":
                    result = "Проверка по РОЗЫСК.ГИБДД (3.0)";
                    break;
                case "vin_restrict.my-gibdd.ru":
                    result = "Проверка по ОГРАНИЧЕНИЯ.ГИБДД (3.0)";
                    break;
                case "vin_dtp.my-gibdd.ru":
                    result = "Проверка по ДТП.ГИБДД (3.0)";
                    break;
                case "vin.gibdd.ru":
                    result = "Проверка по ИСТОРИЯ.ГИБДД";
                    break;
                case "vin_wanted.gibdd.ru":
                    result = "Проверка по РОЗЫСК.ГИБДД";
                    break;
                case "vin_restrict.gibdd.ru":
                    result = "Проверка по ОГРАНИЧЕНИЯ.ГИБДД";
                    break;
                case "vin_dtp.gibdd.ru":
                    result = "Проверка по ДТП.ГИБДД";
                    break;
                case "driver.i-gibdd.ru":
                    result = "Проверка ВУ по ГИБДД";
                    break;
                case "driver.gibdd.ru":
                    result = "Проверка ВУ по ГИБДД";
                    break;
                case "fines.i-gibdd.ru":
                    result = "Проверка штрафов по ГИБДД";
                    break;
                case "fines.gibdd.ru":
                    result = "Проверка штрафов по ГИБДД";
                    break;
                case "vin.reestr-zalogov.ru":
                    result = "Залог по REESTR-ZALOGOV.RU";
                    break;
                case "person.reestr-zalogov.ru":
                    result = "Имущество по REESTR-ZALOGOV.RU";
                    break;
                case "dover.reestr-dover.ru":
                    result = "Информация о доверенности";
                    break;
                case "vin.avtokod.mos.ru":
                    result = "История авто AVTOKOD.MOS.RU";
                    break;
                case "vin.auto.ru":
                    result = "Залог по VIN.AUTO.RU";
                    break;
                case "bankrot.fedresurs.ru":
                    result = "Реестр должников FedResurs.ru";
                    break;
                case "ind.fssp.ru":
                    result = "Исполнительные производства ФССП";
                    break;
                case "search.fssp.ru":
                    result = "Реестр розыска ФССП";
                    break;
                case "inn.nalog.ru":
                    result = "Проверка ИНН";
                    break;
                case "kad.arbitr.ru":
                    result = "Арбитражный суд";
                    break;
                case "crime.fssp.ru":
                    result = "Лица в розыске ФССП";
                    break;
                case "fms.gov.ru":
                    result = "Паспорт РФ по ФМС";
                    break;
                case "terror.fedsfm.ru":
                    result = "Перечень террористов FEDSFM.RU";
                    break;
                case "notary.notariat.ru":
                    result = "Проверка нотариуса ФНП";
                    break;
                case "osago.rsa.ru":
                    result = "Проверка полиса ОСАГО";
                    break;
                case "ins":
                    result = "ИНФОРСФЕРА.РУС";
                    break;
                case "ximera":
                    result = "ХИМЕРА.ИНФО";
                    break;
                case "cbrf.belvoro.ru":
                    result = "Проверка по перечню отказов ЦБ РФ";
                    break;

                // Unknown keys get an "unknown check" description, and that description can still
                // receive a party suffix below.
                default:
                    result = "неизвестная проверка";
                    break;
            }
            // The party stays empty unless the second segment is exactly "client" or "owner". Any
            // other value, and any third or later segment, is ignored.
            string party = "";
            // With only one segment there is no party to read. For example, "osago.rsa.ru" returns
            // "Проверка полиса ОСАГО" unchanged.
            if (actionParts.Length >= 2)
            {
                switch (actionParts[1])
                {
                    case "client":
                        party = "клиент";
                        break;
                    case "owner":
                        party = "собственник";
                        break;
                    default:
                        break;
                }
            }
            // The suffix is added whatever the first segment was. For example, "foo:owner" gives
            // "неизвестная проверка: собственник", and "osago.rsa.ru:client:x" gives "Проверка
            // полиса ОСАГО: клиент".
            if (!string.IsNullOrEmpty(party))
                result += ": " + party;
            return result;
        }

        /// <summary>
        /// Maps a ResponseState value to a Russian status title.
        /// </summary>
        public static string GetResultStateTitle(ResponseState state)
        {
            // This fallback is kept for any value without a case below, such as an integer cast to
            // ResponseState. It reads differently from the Undefined title, so the two cases stay
            // distinguishable.
            string result = "ошибка определения статуса";
            switch (state)
            {
                case ResponseState.Undefined:
                    result = "статус неизвестен";
                    break;
                case ResponseState.InputDataError:
                    result = "входные параметры некорретны";
                    break;
                case ResponseState.EndPointUnavailable:
                    result = "сервис недоступен";
                    break;
                case ResponseState.ProcessError:
                    result = "ошибка получения данных";
                    break;
                case ResponseState.ParserError:
                    result = "ошибка обработки данных";
                    break;
                case ResponseState.OutputDataError:
                    result = "ошибка выходных данных";
                    break;
                case ResponseState.CapthaError:
                    result = "ошибка распознавания картинки";
                    break;
                case ResponseState.OK:
                    result = "обработка успешна";
                    break;
                case ResponseState.SaveDataError:
                    result = "ошибка сохранения данных";
                    break;
                case ResponseState.DataNotFound:
                    result = "информация не найдена";
                    break;
                // Falling through to default leaves the fallback title assigned above unchanged.
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Maps a PackState value to a Russian status title, following the same pattern as
        /// GetResultStateTitle.
        /// </summary>
        public static string GetPackStateTitle(PackState state)
        {
            // This fallback is returned for any PackState value not listed in the switch, such as
            // one produced by casting an arbitrary integer. It differs from the Undefined title.
            string result = "ошибка определения статуса";
            switch (state)
            {
                case PackState.Undefined:
                    result = "статус неизвестен";
                    break;
                case PackState.Invalid:
                    result = "параметры пакета некорректны";
                    break;
                case PackState.Ready:
                    result = "готов для добавления";
                    break;
                case PackState.Added:
                    result = "добавлен в БД";
                    break;
                case PackState.Retry:
                    result = "повторная обработка";
                    break;
                case PackState.Selected:
                    result = "выбран для обработки";
                    break;
                case PackState.Running:
                    result = "обрабатывается";
                    break;
                case PackState.Suspended:
                    result = "приостановлен";
                    break;
                case PackState.Finished:
                    result = "завершен";
                    break;
                case PackState.Broken:
                    result = "поврежден";
                    break;
                case PackState.Aborted:
                    result = "обработка прервана";
                    break;
                case PackState.Canceled:
                    result = "отменена пользователем";
                    break;
                case PackState.SystemCanceled:
                    result = "отменена системой";
                    break;
                case PackState.WaitParams:
                    result = "ожидание данных";
                    break;
                // Unlisted values keep the fallback title rather than producing an empty string.
                default:
                    break;
            }
            return result;
        }

    }
}
