/*
 * Reads semicolon-separated Windows-1251 text files of clients, contracts and company signers,
 * turns their rows into DTOs, and writes client DTOs to the database. For clients, ImportClients
 * hands the file to the list form of DoImport. That method parses every row with TextFieldParser
 * and maps each one through ImportClientsAction2 into a ClientInfoDto that carries its own warning
 * and error messages. UploadClientsToDatabase then saves each DTO without errors in its own
 * transaction and, in a second pass, folds duplicated company records into a matching client. The
 * callback form of DoImport first rewrites the file into a "_copy" file with broken records
 * rejoined, then feeds each raw line to an action such as FixBankCards and collects failures in
 * "_error.csv" and "_warning.csv" files beside the source.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Dictionaries;
using DRADELIN.Base.DaData;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.UtilsContainer;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Utils;
using static DRADELIN.Base.DaData.Service;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Model.Clients;
using DRADELIN.Base.Common.Utils.Json;
using Fio = DRADELIN.Base.Classes.Fio;

namespace DRADELIN.Base.Import
{
    /// <summary>
    /// Класс импорта клиентов из файлов
    /// </summary>
    public static class AprokCommonImportHelper
    {

        #region Загрузка клиентов из файла

        /// <summary>
        /// загрузить клиентов из файла
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="sourceName"></param>
        /// <param name="filialId"></param>
        /// <param name="companyId"></param>
        /// <param name="uploadClientAcountBalances"></param>
        /// <param name="uploadClientProfit"></param>
        /// <param name="uploadClientBonuses"></param>
        /// <returns></returns>
        public static List<ClientInfoDto> ImportClients(string filePath, string sourceName, long filialId, long companyId, bool uploadClientAcountBalances, bool uploadClientProfit, bool uploadClientBonuses)
        {
            List<ClientInfoDto> result;
            // Packs the arguments into the seven-item tuple that ImportClientsAction2 checks for;
            // the last item is always false here. The element types and their order must stay
            // exactly as in that check, or every row throws "Неверные параметры импорта", DoImport
            // rethrows it wrapped, and no client is returned.
            DoImport(filePath, new Tuple<string, long, long, bool, bool, bool, bool>(sourceName, filialId, companyId, uploadClientAcountBalances, uploadClientProfit, uploadClientBonuses, false), out result);
            return result;
        }

        /// <summary>
        /// Чтение клиента и перезапись в ClientDTO
        /// </summary>
        private static ClientInfoDto ImportClientsAction2(List<string> headers, string[] source, object importParams)
        {
            Tuple<string/*source*/, long/*filialId*/, long/*companyId*/, bool/*uploadClientAcountBalances*/, bool/*isUploadClientProfit*/, bool/*isUploadClientBonuses*/, bool/*isAddClientCategory*/> importParamsTuple;
            string sourceName;

            // A parameter of any other type, including null, fails the as-cast and throws. This
            // happens before the TryCallDefault block below, so the exception is not turned into a
            // row error: it escapes to DoImport and stops the whole import.
            if ((importParamsTuple = importParams as Tuple<string/*source*/, long/*filialId*/, long/*companyId*/, bool/*uploadClientAcountBalances*/, bool/*isUploadClientProfit*/, bool/*isUploadClientBonuses*/, bool/*isAddClientCategory*/>) != null)
            {
                sourceName = importParamsTuple.Item1;
            }
            else
            {
                throw new Exception("Неверные параметры импорта");
            }
            // Normalises every header so that several spellings reach one case label: "CLI: Дата
            // Рождения" becomes "датарождения" and "\"Phone\"" becomes "phone". Quotes have to be
            // stripped because DoImport splits the header line by hand instead of through
            // TextFieldParser, so quoted header names keep their quotes. The result is a new list
            // built once per row, so the caller's list is not changed.
            headers = headers.Select(h => h.ToLower().Replace("cli:", "").Replace(" ", "").Replace("\"", "")).ToList();

            // A file with no full-name column in either the "name" or the "имя" form throws here
            // on its first row. Like a bad parameter, this ends the whole import rather than
            // marking one row, even when the file has surname and patronymic columns.
            if (!headers.Contains("name") && !headers.Contains("имя"))
            {
                throw new Exception("В файле источника нет столбца с ФИО");
            }


            var result = new ClientInfoDto();
            var clientsFactory = new ClientItemsFactory();

            // The money values stay 0 unless their columns are present. They are always copied
            // into the DTO at the end, and UploadClientsToDatabase decides by its own flags
            // whether to store them.
            decimal clientAccountBalanceSum = 0, initialClientProfit = 0, initialClientBonuses = 0;
            // The row is rejoined with ';' and kept as MigrationInfo and in error texts, so a
            // record can be traced back to its source line. For example, fields {"12", "Name"}
            // become "12;Name".
            var sourceString = String.Join(";", source);
            var clientIsCompany = false;
            var firstName = "";
            var lastName = "";
            var middleName = "";
            // This flag is shared by every phone column. The first phone accepted from any of them
            // is titled "Основной", and every later one is titled "Дополнительный".
            var existPhones = false;//существуют ли телефоны
            BankCards cards = new BankCards();
            DriverLicence dLicence = new DriverLicence();
            BankInfo bankInfo = new BankInfo();
            Phones phones = new Phones();
            var gender = Gender.Unknown;
            // sourcePhones, sourcePassport and sourceLic collect raw cell text, each piece
            // followed by ';'. They are only appended to warning messages when that kind of data
            // is not recognised after the loop.
            var sourcePhones = "";
            var citizenship = "";

            var sourcePassport = "";
            // Every date read from any licence-date column is collected here. After the loop they
            // are applied to the licence only when exactly one or two usable dates remain.
            List<DateTime> licDates = new List<DateTime>();
            string sourceLic = "";

            // Each row starts as a private person. The organisation columns below may turn it into
            // a legal entity or an individual entrepreneur.
            result.ClientLegalStatus = ClientLegalStatusTypes.Person;
            result.LegalClientType = ClientLegalStatusTypes.Person;
            result.MigrationInfo = sourceString;
            result.Source = sourceName;

            // Holds organisation data gathered from the org* columns, and is created only by the
            // "orgid" or "orgname" column. The address, INN, KPP, OGRN, OKPO, director title and
            // director name columns check for it and are ignored while it is null, so they count
            // only when they come after one of those two columns.
            ClientInfoDto company = null;

            Exception conversion = null;
            ExceptionsEater.TryCallDefault(() =>
            {
                // One card object is shared by all card columns of the row. A number from one
                // column and a validity date from another therefore combine into a single card,
                // and a later column overwrites what an earlier one set.
                var card = new BankCard();

                // Walks the headers, not the fields. A row shorter than the header leaves its
                // missing columns untouched, and fields beyond the header are ignored. Header
                // names that match no case are skipped.
                for (var i = 0; i < headers.Count; i++)
                {
                    if (i < source.Length)
                    {
                        var s = source[i];
                        // Strips at most one quote from each end and then trims, so "\" Abc \""
                        // becomes "Abc"; quotes inside the value stay.
                        if (s.StartsWith("\""))
                        {
                            s = s.Substring(1, s.Length - 1);
                        }

                        if (s.EndsWith("\""))
                        {
                            s = s.Substring(0, s.Length - 1);
                        }

                        s = s.Trim();

                        // Every case ends with continue, which moves the for loop to the next
                        // column. When several aliases of the same field appear in one file, the
                        // last one in column order wins for plain assignments.
                        switch (headers[i])
                        {
                            case "имя":
                                firstName = s;
                                continue;

                            case "фамилия":
                                lastName = s;
                                continue;

                            case "отчество":
                                middleName = s;
                                continue;

                            case "id":
                            case "clientid":
                            case "айдиклиента":
                                result.ExternalCode = s;
                                continue;

                            // The single full-name column is parsed with unknown gender. Separate
                            // surname and first-name columns, if either is filled, replace this
                            // result after the loop, and the gender column is applied after that.
                            case "name":
                                result.OrinalName = s;
                                result.FIO = Fio.CreateFromString(s, Gender.Unknown);
                                continue;

                            case "датарождения":
                            case "rogdate":
                                // GetDate returns DateTime2.MinSystemDate for an empty or
                                // unparsable date, so Birthday always receives a value, possibly
                                // that one.
                                result.Birthday = GetDate(s);
                                continue;

                            case "clistat":
                            case "категорияклиента":
                                // A non-empty category is first added to the user dictionary when
                                // neither its code nor its title exists there. It is then looked
                                // up with GetValue(s, false) and, if that finds nothing, with
                                // GetValue(s, true). The code found is stored, or null if both
                                // lookups fail.
                                if (string.IsNullOrEmpty(s))
                                {
                                    continue;
                                }

                                var dict = Dictionaries.Config.GetDictionary("user_dicts_client_categories");
                                //добавить в справочник
                                dict.AddValueIfNotExistsWithSameCodeOrTitle(s, null);

                                var codeValue = dict.GetValue(s, false);
                                if (codeValue == null)
                                {
                                    codeValue = dict.GetValue(s, true);
                                }

                                result.ClientCategory = codeValue?.Code;
                                continue;

                            case "pasportser":
                            case "серияпаспорта":
                                if (string.IsNullOrEmpty(s))
                                {
                                    continue;
                                }

                                // Any non-empty series cell marks the client as a contractor, even
                                // when no four-digit run is found and the cell is then ignored.
                                // Spaces are removed first, so "45 10" becomes "4510" and matches.
                                result.ClientObjectType = ClientObjectTypes.Contractor;
                                s = s.Replace(" ", "");
                                var fourDigitsReg = new Regex(@"(\d{4})");
                                if (!fourDigitsReg.Match(s).Success)
                                {
                                    continue;
                                }

                                // The series is written into a Russian passport already built by
                                // an earlier column. Otherwise a new PassportFull replaces
                                // whatever MainPassport held, including a foreign passport.
                                PassportFull serRus = null;
                                if (result.MainPassport != null && result.MainPassport as PassportFull != null)
                                {
                                    serRus = result.MainPassport as PassportFull;
                                }
                                else
                                {
                                    serRus = new PassportFull();
                                }

                                serRus.Series = s;
                                // IssuedPlaceNo is filled with "000-000" only when empty. A code
                                // from an issuedplaceno column read earlier is therefore kept, and
                                // one read later overwrites it.
                                if (string.IsNullOrEmpty(serRus.IssuedPlaceNo))
                                {
                                    serRus.IssuedPlaceNo = "000-000";
                                }
                                result.MainPassport = serRus;
                                continue;

                            case "pasportnum":
                            case "номерпаспорта":
                            case "серияиномер":
                                if (string.IsNullOrEmpty(s))
                                {
                                    continue;
                                }

                                result.ClientObjectType = ClientObjectTypes.Contractor;
                                s = s.Replace(" ", "");
                                // After spaces are removed, accepts one of three forms: four
                                // digits, '№' and six digits; six digits; or ten digits. For
                                // example, "4510 № 123456" becomes "4510№123456" and matches, and
                                // "123456" matches. "AB1234567" does not match and falls to the
                                // foreign passport branch.
                                var passportReg = new Regex(@"^((\d{4}№\d{6})|\d{6}|\d{10})$");
                                if (passportReg.Match(s).Success)
                                {
                                    var npnum = s.Trim().Replace("№", "");
                                    PassportFull numRus = null;
                                    if (result.MainPassport != null && result.MainPassport as PassportFull != null)
                                    {
                                        numRus = result.MainPassport as PassportFull;
                                    }
                                    else
                                    {
                                        numRus = new PassportFull();
                                    }

                                    // Splits the cleaned number. Ten digits give series = the
                                    // first four and number = the last six, so "4510123456" gives
                                    // "4510" and "123456". Six digits give an empty series, which
                                    // keeps any series already set by a series column, and the
                                    // number alone.
                                    var mPs = new List<string>();
                                    if (npnum.Length == 10)
                                    {
                                        mPs.Add(npnum.Substring(0, 4));
                                        mPs.Add(npnum.Substring(4));
                                    }
                                    else
                                    {
                                        mPs.Add("");
                                        mPs.Add(npnum);
                                    }
                                    if (!string.IsNullOrEmpty(mPs[0]))
                                    {
                                        numRus.Series = mPs[0];
                                    }

                                    numRus.Number = mPs[1];
                                    if (string.IsNullOrEmpty(numRus.IssuedPlaceNo))
                                    {
                                        numRus.IssuedPlaceNo = "000-000";
                                    }

                                    result.MainPassport = numRus;
                                }
                                else
                                {
                                    // Anything else becomes a foreign passport holding the cleaned
                                    // text as its number. It replaces any Russian passport built
                                    // from an earlier series column, and a series column read
                                    // later would replace it in turn.
                                    var pnumber = new PassportForegin();
                                    pnumber.Number = s;
                                    result.MainPassport = pnumber;
                                }
                                // Both the cleaned number and the citizenship cell are kept here
                                // for the warning raised after the loop when a foreign passport
                                // looks Russian.
                                sourcePassport += s + ";";
                                continue;

                            case "pasportvydan":
                            case "местовыдачи":
                                // The issue place goes to whichever passport type exists. If no
                                // passport has been created yet by an earlier column, the value is
                                // dropped, so the passport number or series column must come
                                // first.
                                var pvyd = result.MainPassport as PassportFull;
                                if (pvyd != null)
                                {
                                    pvyd.IssuedPlace = s;
                                    result.MainPassport = pvyd;
                                    continue;
                                }

                                var pvud = result.MainPassport as PassportForegin;
                                if (pvud != null)
                                {
                                    pvud.IssuedPlace = s;
                                    result.MainPassport = pvud;
                                }
                                continue;

                            case "pasportdate":
                            case "датавыдачи":
                                // For a foreign passport, the issue date becomes RegistryDate and
                                // the expiry is preset to ten years later, so 15.03.2015 gives
                                // 15.03.2025. An expdate column read afterwards overrides the
                                // expiry, and one read before this column is overwritten.
                                var pdat = result.MainPassport as PassportFull;
                                if (pdat != null)
                                {
                                    pdat.IssuedDate = GetDate(s);
                                    result.MainPassport = pdat;
                                    continue;
                                }
                                var pdtf = result.MainPassport as PassportForegin;
                                if (pdtf != null)
                                {
                                    pdtf.RegistryDate = GetDate(s);
                                    pdtf.ExpirationDate = pdtf.RegistryDate.AddYears(10);
                                    result.MainPassport = pdtf;
                                }
                                continue;

                            case "birthplace":
                            case "месторождения":
                                // The birthplace is set on any passport type, but only when a
                                // passport already exists from an earlier column.
                                if (string.IsNullOrEmpty(s) || result.MainPassport == null)
                                {
                                    continue;
                                }
                                var iss_b = result.MainPassport;
                                iss_b.Birthplace = s;
                                result.MainPassport = iss_b;
                                continue;

                            case "issuedplaceno":
                            case "кодподразделения":
                                // The department code applies only to a Russian passport built by
                                // an earlier column. For a foreign passport, or when there is no
                                // passport, the cell is ignored.
                                if (string.IsNullOrEmpty(s) || result.MainPassport == null)
                                {
                                    continue;
                                }
                                var pissn = result.MainPassport as PassportFull;
                                if (pissn == null)
                                {
                                    continue;
                                }
                                pissn.IssuedPlaceNo = s;
                                result.MainPassport = pissn;
                                continue;

                            case "expdate":
                            case "конецдействия":
                                // The expiry column applies only to a foreign passport. It
                                // overrides the ten-year default only if it comes after the
                                // issue-date column.
                                var pexfdt = result.MainPassport as PassportForegin;
                                if (pexfdt == null)
                                {
                                    continue;
                                }
                                pexfdt.ExpirationDate = GetDate(s);
                                result.MainPassport = pexfdt;
                                continue;

                            case "rezstr3":
                            case "гражданство":
                                // Citizenship is stored on a foreign passport when one exists. It
                                // is also always kept in citizenship and sourcePassport, because
                                // the check after the loop uses it to spot a Russian passport that
                                // was not recognised as one.
                                var pcfm = result.MainPassport as PassportForegin;
                                if (pcfm != null)
                                {
                                    pcfm.Citizenship = s;
                                    result.MainPassport = pcfm;
                                }
                                citizenship = s;
                                sourcePassport += s + ";";
                                continue;

                            case "addressprop":
                            case "адреспрописки":
                                // The registration address also becomes the living address when
                                // none is set. Column order matters: an "address" column read
                                // later replaces LeavingPlaceValue entirely, while a non-empty one
                                // read earlier is kept.
                                var ap = new Address { source = s };
                                result.AddressValue = ap;
                                if (!string.IsNullOrEmpty(result.LeavingPlaceValue.source))
                                {
                                    continue;
                                }
                                result.LeavingPlaceValue.source = s;
                                continue;

                            case "reclamid":
                            case "кодовоеслово":
                                result.ReclamaSource = s;
                                continue;

                            case "blacklistflag":
                            case "черныйсписок":
                                // Only the exact text "1" bans the client. "да", "true" or "1.0"
                                // all leave IsBanned false.
                                result.IsBanned = s == "1";
                                continue;

                            case "skidka":
                            case "скидка":
                                double discount = 0;
                                if (string.IsNullOrEmpty(s))
                                {
                                    continue;
                                }

                                // Spaces are dropped and '.' is turned into ',' before
                                // double.TryParse with the current culture, so "1 5.5" becomes
                                // "15,5". Whether that parses depends on the culture's decimal
                                // separator. A failed parse leaves Discount as it was and adds a
                                // warning with the raw text.
                                if (double.TryParse(s.Replace(" ", "").Replace(".", ","), out discount))
                                {
                                    result.Discount = discount;
                                }
                                else
                                {
                                    result.WarningMessages.Add(result.ExternalCode + ";" + result.DisplayName + ";Не распознана скидка;" + s);
                                }
                                continue;

                            case "email":
                            case "почта":
                                result.Email = s;
                                continue;

                            case "inn":
                            case "инн":
                                // This personal INN is later replaced by the organisation INN, or
                                // by null, when the row turns out to describe a company.
                                result.INN = s;
                                continue;

                            case "sex":
                            case "пол":
                                s = s.Replace(" ", "").Trim().ToLower();
                                // Maps the trimmed, lower-cased value to a gender. "г-н", "m",
                                // "0", "м" and the Russian words for male give Male; "г-жа", "d",
                                // "1", "ж" and the words for female give Female. Anything else,
                                // including an empty cell, gives Unknown. The value reaches the
                                // FIO only after the loop, so this column may come before or after
                                // the name columns.
                                gender = s == "г-н" || s == "m" || s == "0" || s == "мужской" || s == "мужчина" || s == "м" ? Gender.Male : s == "г-жа" || s == "d" || s == "1" || s == "женский" || s == "женщина" || s == "ж" ? Gender.Female : Gender.Unknown;
                                continue;

                            case "рабочийтелефон":
                            case "мобильныйтелефон":
                            case "phone":
                            case "hphone":
                            case "cphone":
                            case "bphone":
                            case "списоктелефонов":
                                if (string.IsNullOrEmpty(s))
                                {
                                    continue;
                                }

                                // A cell may hold several phones separated by commas. Each one is
                                // handled separately, and phones from all phone columns go into
                                // the same list.
                                var arr = s.Split(',');
                                for (var l = 0; l < arr.Length; l++)
                                {
                                    var str = arr[l];
                                    // Keeps only the digits and normalises the length. Seven
                                    // digits get "495" in front and then, now being ten digits, an
                                    // "8" in front: "123-45-67" becomes "1234567", then
                                    // "4951234567", then "84951234567". Ten-digit numbers get just
                                    // the "8". Other lengths pass unchanged.
                                    var onlyDigit = Regex.Replace(str, @"[^\d]", "");
                                    if (!string.IsNullOrEmpty(onlyDigit))
                                    {
                                        if (onlyDigit.Length == 7)
                                        {
                                            onlyDigit = onlyDigit.Insert(0, "495");
                                        }

                                        if (onlyDigit.Length == 10)
                                        {
                                            onlyDigit = onlyDigit.Insert(0, "8");
                                        }

                                        // Non-digit text around the number, such as a trailing
                                        // label, is kept as the phone comment once spaces,
                                        // parentheses, '+' and '|' are removed.
                                        var addStr = Regex.Replace(str, @"[\d| |(|)|-|+]", "");
                                        // A phone is international when it has more than eleven
                                        // digits, or eleven digits starting with anything other
                                        // than '8' or '7'. For example, "380441234567" (twelve
                                        // digits) is international, while "79001112233" is not.
                                        var phone = new PhoneInfo
                                        {
                                            OriginalPhone = onlyDigit,
                                            International = (onlyDigit.Length > 11 || (onlyDigit.Length == 11 && (onlyDigit[0] != '8' && onlyDigit[0] != '7'))),
                                            Comment = addStr
                                        };
                                        // Only phones that PhoneInfo reports as valid are kept. A
                                        // phone whose ClearingPhone equals one already collected
                                        // is skipped, so the same number in two columns appears
                                        // only once.
                                        if (phone.IsValid)
                                        {
                                            if (phones.List.All(ph => ph.ClearingPhone != phone.ClearingPhone))
                                            {
                                                phone.Title = existPhones ? "Дополнительный" : "Основной";
                                                phones.Add(phone);
                                                existPhones = true;
                                            }
                                        }
                                    }
                                }

                                if (string.IsNullOrEmpty(s))
                                {
                                    continue;
                                }

                                sourcePhones += s + ";";
                                continue;

                            case "prichina":
                            case "note":
                            case "характеристика":
                                if (string.IsNullOrEmpty(s))
                                {
                                    continue;
                                }
                                // Notes from all note columns are appended with a '.' after each
                                // one, so "late" followed by "rude" gives "late.rude.".
                                result.Comment += s + ".";
                                continue;

                            case "номерводительского":
                            case "vodnum":
                                dLicence.Number = s;
                                continue;

                            case "voddate":
                            case "vodvydan":
                            case "датавыдачиву":
                                // Finds a day.month.year pattern with '.', ',', '/' or a space as
                                // separators and a four-digit or two-digit year; at the same
                                // position the four-digit form is tried first. The separators are
                                // turned into '.' for GetDate, so "выдано 1/02/2010" gives
                                // "1.02.2010", which GetDate pads to "01.02.2010".
                                var dateReg = new Regex(@"(\d*\d[.,/ ]\d\d[.,/ ]\d\d\d\d)|(\d*\d[.,/ ]\d\d[.,/ ]\d\d)");
                                var dateMatch = dateReg.Match(s);
                                if (dateMatch.Success)
                                {
                                    // A date that GetDate cannot parse still adds
                                    // DateTime2.MinSystemDate here. Such entries are filtered out
                                    // after the loop.
                                    licDates.Add(GetDate(dateMatch.Value.Replace(",", ".").Replace("/", ".").Replace(" ", ".")));
                                }
                                else
                                {
                                    // When no full date is found, the first run of four digits is
                                    // taken as a year and becomes January 1 of that year, so "с
                                    // 2010 года" gives 01.01.2010.
                                    Regex yearReg = new Regex(@"\d\d\d\d");
                                    Match yearMatch = yearReg.Match(s);
                                    if (yearMatch.Success)
                                    {
                                        licDates.Add(new DateTime(int.Parse(yearMatch.Value), 1, 1));
                                    }
                                }
                                if (string.IsNullOrEmpty(s))
                                {
                                    continue;
                                }

                                sourceLic += s + ";";
                                continue;

                            case "address":
                            case "адреспроживания":
                                var la = new Address { source = s };
                                result.LeavingPlaceValue = la;
                                continue;

                            case "orgid":
                            case "айдиорганизации":
                                // A positive organisation id creates a fresh company with external
                                // code "COMP_" plus the id, so "17" gives "COMP_17". This replaces
                                // any company already built from an "orgname" column read earlier,
                                // and the organisation data gathered so far is lost.
                                if (CommonTools.GetLong(s) > 0L)
                                {
                                    company = new ClientInfoDto
                                    {
                                        ClientLegalStatus = ClientLegalStatusTypes.Legal,
                                        LegalClientType = ClientLegalStatusTypes.Legal,
                                        ExternalCode = "COMP_" + s,
                                        MigrationInfo = result.MigrationInfo,
                                        Source = sourceName
                                    };
                                    clientIsCompany = true;
                                }
                                continue;

                            case "orgname":
                            case "названиеорганизации":
                                if (string.IsNullOrEmpty(s))
                                {
                                    continue;
                                }

                                if (company == null)
                                {
                                    // Without an earlier orgid, the company takes the person's
                                    // external code as read so far. That code is empty if the id
                                    // column comes later in the row.
                                    company = new ClientInfoDto
                                    {
                                        ClientLegalStatus = ClientLegalStatusTypes.Legal,
                                        LegalClientType = ClientLegalStatusTypes.Legal,
                                        ExternalCode = result.ExternalCode,
                                        MigrationInfo = result.MigrationInfo,
                                        Source = sourceName
                                    };
                                    clientIsCompany = true;
                                }

                                // A name starting with "ИП" or with the full words for individual
                                // entrepreneur makes the company an individual entrepreneur. Its
                                // FIO is parsed from the name with every occurrence of those words
                                // removed, not only the prefix.
                                if (s.IndexOf("ИП") == 0 || s.IndexOf("Индивидуальный предприниматель") == 0)
                                {
                                    company.ClientLegalStatus = ClientLegalStatusTypes.Individual;
                                    company.LegalClientType = ClientLegalStatusTypes.Individual;
                                    company.FIO = Fio.CreateFromString(s.Replace("ИП", "").Replace("Индивидуальный предприниматель", ""), Gender.Unknown);
                                }
                                else
                                {
                                    company.ClientLegalStatus = ClientLegalStatusTypes.Legal;
                                    company.LegalClientType = ClientLegalStatusTypes.Legal;
                                    var comtype = "";
                                    var comname = s;
                                    // For other organisations, CompanyUtils.GetCompanyInfo
                                    // receives the name and fills the type and name through its
                                    // ref parameters. If either comes back empty, it is called
                                    // again with the person's original name, with comtype as the
                                    // first call left it.
                                    CompanyUtils.GetCompanyInfo(ref comtype, ref comname);
                                    if (string.IsNullOrEmpty(comname) || string.IsNullOrEmpty(comtype))
                                    {
                                        comname = result.OrinalName;
                                        CompanyUtils.GetCompanyInfo(ref comtype, ref comname);
                                    }
                                    company.CompanyType = comtype;
                                    company.CompanyName = comname;
                                }
                                company.ClientObjectType = ClientObjectTypes.Contractor;
                                continue;

                            case "orgaddress":
                            case "адрескомпании":
                            case "юридическийадрес":
                                // The legal address, INN, KPP, OGRN, OKPO and director columns
                                // apply only when a company already exists. KPP is also copied to
                                // the bank details.
                                if (string.IsNullOrEmpty(s) || company == null)
                                {
                                    continue;
                                }

                                var addr = new Address { source = s };
                                company.CompanyRegisterAddress = addr;
                                continue;

                            case "orginn":
                            case "иннорганизации":
                                if (string.IsNullOrEmpty(s) || company == null)
                                {
                                    continue;
                                }

                                company.INN = s;
                                continue;

                            case "orgkpp":
                            case "кппорганизации":
                                if (string.IsNullOrEmpty(s) || company == null)
                                {
                                    continue;
                                }

                                company.CompanyKpp = s;
                                bankInfo.Kpp = s;
                                continue;

                            case "orgbik":
                            case "бикорганизации":
                                // The bank identifier, accounts and bank name go into bankInfo
                                // even for a private person. They reach the DTO only if the row
                                // turns out to describe a company or an entrepreneur.
                                if (string.IsNullOrEmpty(s))
                                {
                                    continue;
                                }

                                bankInfo.Bik = s;
                                continue;

                            case "orgschet":
                            case "расчетныйсчеторг":
                                if (string.IsNullOrEmpty(s))
                                {
                                    continue;
                                }

                                bankInfo.RAccount = s;
                                continue;

                            case "orgkschet":
                            case "корреспондентскийсчеторг":
                                if (string.IsNullOrEmpty(s))
                                {
                                    continue;
                                }

                                bankInfo.KAccount = s;
                                continue;

                            case "orgbank":
                            case "банкорг":
                                if (string.IsNullOrEmpty(s))
                                {
                                    continue;
                                }

                                bankInfo.BankName = s;
                                continue;

                            case "orgogrn":
                            case "огрнорганизации":
                                if (string.IsNullOrEmpty(s) || company == null)
                                {
                                    continue;
                                }

                                company.CompanyOgrn = s;
                                continue;

                            case "orgokpo":
                            case "окпоорганизации":
                                if (string.IsNullOrEmpty(s) || company == null)
                                {
                                    continue;
                                }

                                company.CompanyOkpo = s;
                                continue;

                            case "orgtitle":
                            case "должностьдиректора":
                                if (string.IsNullOrEmpty(s) || company == null)
                                {
                                    continue;
                                }

                                company.CeoPositionName = s;
                                continue;

                            case "orgfio":
                            case "orgdirector":
                            case "фиодиректора":
                                if (string.IsNullOrEmpty(s) || company == null)
                                {
                                    continue;
                                }

                                company.CeoName = Fio.CreateFromString(s);
                                continue;

                            case "cardid":
                            case "creditcard":
                            case "cardbank":
                            case "shablon2":
                            case "банковскиекарты":
                                if (string.IsNullOrEmpty(s))
                                {
                                    continue;
                                }

                                // Card columns accept text holding a number, a validity date or a
                                // bank name. First an MM/YY, MM\YY or MM.YY group is looked for:
                                // "05/25" gives month 5, year 25 and a ValidDate of 1 May 2025
                                // UTC. A month outside 1–12 or a year outside 10–30 leaves the
                                // date unset. The group is then removed so it does not disturb the
                                // number check.
                                var batchMatch = false;
                                var batchReg = new Regex(@"(\d{2}\/\d{2})|(\d{2}\\\d{2})|(\d{2}\.\d{2})");
                                var batchMatch1 = batchReg.Match(s);
                                if (batchMatch1.Success)
                                {
                                    var batchArr = batchMatch1.Value.Replace(@"\", ".").Replace("/", ".").Split('.');
                                    if (batchArr.Length == 2)
                                    {
                                        int vyearNum = CommonTools.GetInt(batchArr[1]);
                                        int vmonthNum = CommonTools.GetInt(batchArr[0]);
                                        if (vmonthNum >= 1 && vmonthNum <= 12 && vyearNum >= 10 && vyearNum <= 30)
                                        {
                                            card.ValidDate = new DateTime(2000 + vyearNum, vmonthNum, 1, 0, 0, 0, 0, DateTimeKind.Utc);
                                        }

                                        s = batchReg.Replace(s, "");
                                        batchMatch = true;
                                    }
                                }

                                // What remains, with spaces and hyphens removed, is taken as the
                                // card number if it is longer than ten characters and all digits.
                                // For example, "4276 1234-5678 9012" gives "4276123456789012".
                                if (s.Replace(" ", "").Replace("-", "").Length > 10 && s.Replace(" ", "").Replace("-", "").All(char.IsDigit))
                                {
                                    card.ClearingNumber = s.Replace(" ", "").Replace("-", "");
                                }
                                else
                                {
                                    // Otherwise the first run of four or three digits is read as
                                    // MMYY, and a three-digit run gets a leading zero: "525"
                                    // becomes "0525", which means May 2025. An out-of-range month
                                    // or year skips to the next column without setting anything.
                                    // With no digits found and no MM/YY group removed, the whole
                                    // text becomes the bank name.
                                    var reg = new Regex(@"(\d{4})|(\d{3})");
                                    var match = reg.Match(s);
                                    if (match.Success)
                                    {
                                        var batch = match.Value;
                                        if (batch.Length == 3)
                                        {
                                            batch = batch.Insert(0, "0");
                                        }
                                        int yearNum = CommonTools.GetInt(batch[2] + ""+ batch[3]);
                                        int monthNum = CommonTools.GetInt(batch[0] + "" + batch[1]);
                                        if (monthNum < 1 || monthNum > 12 || yearNum < 10 || yearNum > 30)
                                        {
                                            continue;
                                        }
                                        card.ValidDate = new DateTime(2000 + yearNum, monthNum, 1, 0, 0, 0, 0, DateTimeKind.Utc);
                                    }
                                    else if (!batchMatch)
                                    {
                                        card.BankName = s;
                                        continue;
                                    }
                                }
                                continue;

                            case "sumbonus":
                            case "суммабонусов":
                                // Amounts are parsed with the GetDecimal extension and rounded to
                                // two places with decimal.Round's default banker's rounding, so
                                // 10.125 gives 10.12 and 10.135 gives 10.14.
                                initialClientBonuses = decimal.Round(s.GetDecimal(), 2);
                                continue;

                            case "sumzakaz":
                            case "доходклиента":
                                initialClientProfit = decimal.Round(s.GetDecimal(), 2);
                                continue;

                            case "balsum":
                            case "балансклиента":
                            case "лицевойсчет":
                                clientAccountBalanceSum = decimal.Round(s.GetDecimal(), 2);
                                continue;
                        }
                    }
                    
                }

                // A missing external code is recorded as an error rather than a warning because
                // UploadClientsToDatabase finds existing clients by that code. DTOs with any error
                // message are not saved there.
                if (string.IsNullOrEmpty(result.ExternalCode))
                {
                    result.ErrorMessages.Add("вшешний код клиента не указан;" + sourceString);
                }

                // Separate name columns win over the "name" column whenever the surname or first
                // name is filled. They are joined as surname, first name and patronymic, so
                // "Surname", "Name" and an empty patronymic give "Surname Name " before parsing.
                if (!string.IsNullOrEmpty(firstName) || !string.IsNullOrEmpty(lastName))
                {
                    result.OrinalName = lastName + " " + firstName + " " + middleName;
                    result.FIO = Fio.CreateFromString(result.OrinalName, Gender.Unknown);
                }

                // Gender is applied to whichever FIO survived the steps above. A row with no name
                // at all keeps a null FIO, and the gender column is then lost.
                var fio = result.FIO;
                if (fio != null)
                {
                    fio.Gender = gender;
                    result.FIO = fio;
                }

                // A row with organisation columns describes the organisation itself. Its legal
                // data, type, name and bank details are copied onto the DTO, the person's INN is
                // replaced by the organisation INN, and the FIO is replaced by the company FIO,
                // which only the entrepreneur branch fills. company is then cleared, so the block
                // that attaches a separate ClientCompany does not run for this row.
                if (clientIsCompany && company != null)
                {
                    result.LegalClientType = company.LegalClientType;
                    result.ClientLegalStatus = company.ClientLegalStatus;
                    result.CeoPositionName = company.CeoPositionName;
                    result.CompanyOkpo = company.CompanyOkpo;
                    result.CompanyOgrn = company.CompanyOgrn;
                    result.CompanyKpp = company.CompanyKpp;
                    result.INN = company.INN;
                    result.CompanyRegisterAddress = company.CompanyRegisterAddress;
                    result.ClientObjectType = company.ClientObjectType;
                    result.CompanyType = company.CompanyType;
                    result.CompanyName = company.CompanyName;
                    result.FIO = company.FIO;
                    result.Bank = bankInfo;
                    company = null;
                }

                // A foreign passport of a non-legal client whose issue place mentions Russia, or
                // whose citizenship cell reads "Россия", "РФ" or "российское", raises a warning
                // that lists the collected passport text.
                if (result.LegalClientType != ClientLegalStatusTypes.Legal && result.MainPassport as PassportForegin != null)
                {
                    var fp = result.MainPassport as PassportForegin;
                    // IssuedPlace stays null when no place column was given; then only citizenship
                    // is checked.
                    if (fp != null && (fp.IssuedPlace?.IndexOf("России") >= 0 || fp.IssuedPlace?.IndexOf("РФ") >= 0 || fp.IssuedPlace?.IndexOf("россии") >= 0
                        || fp.IssuedPlace?.IndexOf("РОССИИ") >= 0 || citizenship == "Россия" || citizenship == "РФ" || citizenship == "российское"))
                    {
                        result.WarningMessages.Add(result.ExternalCode + ";" + result.DisplayName + ";потенциально российский паспорт не распознан как российский." + sourcePassport);
                        // Takes the leading digits of the foreign number. More than four of them
                        // are split into a four-digit series and the rest as the number, so
                        // "4510123456" gives "4510" and "123456". "AB123" yields an empty match,
                        // and the foreign passport stays.
                        var reg = new Regex(@"\d*");
                        var match = reg.Match(fp.Number);
                        if (match.Success && match.Value.Length > 4)
                        {
                            result.WarningMessages.Add(result.ExternalCode + ";" + result.DisplayName + ";Создан невалидный российский паспорт;");
                            var frp = new PassportFull();
                            frp.Series = match.Value.Substring(0, 4);
                            frp.Number = match.Value.Substring(4);
                            frp.IssuedPlaceNo = "000-000";
                            result.MainPassport = frp;
                        }
                    }
                }

              
                // Even a row whose phone cells were all empty gets this warning, with an empty
                // tail, because it checks only the collected list.
                if (phones.IsEmpty)
                {
                    result.WarningMessages.Add(result.ExternalCode + ";" + result.DisplayName + ";Не распознаны телефоны;" + sourcePhones);
                }


                // A card is stored only when it has both a number and a validity date other than
                // DateTime2.MinSystemDate. A row with only a bank name or only a date yields an
                // empty card list.
                if (!string.IsNullOrEmpty(card.ClearingNumber) && card.ValidDate != OBBELOR.Libs.DateTime2.MinSystemDate)
                {
                    cards.List.Add(card);
                }

                result.BankCards = cards;

                // Unparsed dates are dropped first, and one remaining date serves as both issue
                // date and experience start. With two dates, if the later one lies in the future,
                // both fields get the earlier one. Otherwise the later date becomes the issue date
                // and the earlier one the experience start, so 2005 and 2015 give issue 2015 and
                // experience 2005. Three or more dates set nothing.
                licDates = licDates.Where(d => d != OBBELOR.Libs.DateTime2.MinSystemDate).ToList();
                if (licDates.Any())
                {
                    if (licDates.Count == 1)
                    {
                        dLicence.Date = licDates[0];
                        dLicence.ExperienceBeginDate = licDates[0];
                    }

                    if (licDates.Count == 2)
                    {
                        if (licDates.Max() > DateTime.Now)
                        {
                            dLicence.Date = licDates.Min();
                            dLicence.ExperienceBeginDate = licDates.Min();
                        }
                        else
                        {
                            dLicence.Date = licDates.Max();
                            dLicence.ExperienceBeginDate = licDates.Min();
                        }
                    }
                }
                else
                {
                    // A warning is added only when licence-date text was present but gave no
                    // usable date. A licence with only a number gets no warning.
                    if (sourceLic != "")
                    {
                        result.WarningMessages.Add(result.ExternalCode + ";" + result.DisplayName + ";Не распознаны даты в правах;" + sourceLic);
                    }
                }
                result.DriverLicenceInfo = dLicence;
                result.Phones = phones;
                result.InitialClientAccountBalance = clientAccountBalanceSum;
                result.InitialClientProfit = initialClientProfit;
                result.InitialClientBonuses = initialClientBonuses;

                // Bank details are attached only for a legal entity or an individual entrepreneur,
                // which here can only come from the company block above.
                if (result.LegalClientType == ClientLegalStatusTypes.Legal || result.LegalClientType == ClientLegalStatusTypes.Individual)
                {
                    result.Bank = bankInfo;
                }

                if (company != null)
                {
                    company.Bank = bankInfo;
                    result.ClientCompany = company;
                }
            }, out conversion);

            // An exception reported by TryCallDefault becomes an error message. The partly filled
            // DTO is still returned, but UploadClientsToDatabase will not save it.
            if (conversion != null)
            {
                result.ErrorMessages.Add(conversion.Message);
            }

            return result;
        }
        #endregion


        /// <summary>
        /// Сохранить список клиентов в базу
        /// </summary>
        /// <param name="isUploadClientAcountBalances"></param>
        /// <param name="isUploadClientProfit"></param>
        /// <param name="isUploadClientBonuses"></param>
        /// <param name="listClientsDto"></param>
        /// <param name="isUpdateDuplicates"></param>
        /// <param name="isDadataInclude"></param>
        /// <param name="errors"></param>
        public static void UploadClientsToDatabase(bool isUploadClientAcountBalances, bool isUploadClientProfit, bool isUploadClientBonuses, List<ClientInfoDto> listClientsDto, bool isUpdateDuplicates, bool isDadataInclude, out List<string> errors)
        {
            // errorList gathers one line per client or company that failed to save. It is logged
            // at the end and returned through errors.
            var errorList = new List<string>();
            Exception exc = null;

            ExceptionsEater.TryCallDefault(() =>
            {
                var clientsFactory = new ClientItemsFactory();
                if (listClientsDto == null)
                {
                    throw new Exception(@"listClientsDto не может принимать null");
                }
                //Здесь храним тех клиентов, у которых есть компания, дальше по ней будем находить остальных и привязывать
                var clientsWithCompany = new Dictionary<string, List<ClientInfoDto>>();
                // Keys are company external codes, and each value holds the DTOs saved with that
                // company, in list order.
                foreach (ClientInfoDto clientInfoDto in listClientsDto)
                {
                    // DTOs carrying error messages from parsing are skipped without an entry in
                    // errorList, so the caller has to read their ErrorMessages itself.
                    if (clientInfoDto.ErrorMessages.Count == 0)
                    {
                        Exception saveExc;
                        // Each client goes through its own InTransaction call wrapped in its own
                        // TryCallDefault. An exception for one client is recorded, and the loop
                        // continues with the next.
                        ExceptionsEater.TryCallDefault(() =>
                        {
                            TransactionHelper.InTransaction(t =>
                            {
                                ClientInfo client = null;
                                // An existing client with the same external code is updated in
                                // place; otherwise a new one is created. Every mapped field is
                                // overwritten, even with null or empty values, so a re-import
                                // replaces the stored data rather than merging with it.
                                client = clientsFactory.GetByExternalCode(clientInfoDto.ExternalCode, t) ?? clientsFactory.Create(t);
                                client.MigrationInfo = clientInfoDto.MigrationInfo;
                                client.Source = clientInfoDto.Source;
                                client.ExternalCode = clientInfoDto.ExternalCode;
                                client.FIO = clientInfoDto.FIO;

                                client.Birthday = clientInfoDto.Birthday;
                                client.ClientCategory = clientInfoDto.ClientCategory;
                                client.ClientObjectType = clientInfoDto.ClientObjectType;
                                client.MainPassport = clientInfoDto.MainPassport;
                                // The banned flag is written through the "isBanned" alias property
                                // of the underlying DB item, not through a typed property.
                                client.DBItem.AliasProperties["isBanned"].ObjectValue =
                                    clientInfoDto.IsBanned;
                                client.Discount = clientInfoDto.Discount;
                                client.Email = clientInfoDto.Email;

                                client.Comment = clientInfoDto.Comment;
                                client.AddressValue = clientInfoDto.AddressValue;
                                client.LeavingPlaceValue = clientInfoDto.LeavingPlaceValue;
                                client.LegalClientType = clientInfoDto.LegalClientType;
                                client.INN = clientInfoDto.INN;

                                client.BankCards = clientInfoDto.BankCards;
                                client.DriverLicenceInfo = clientInfoDto.DriverLicenceInfo;

                                client.Phones = clientInfoDto.Phones;

                                // The initial balance, profit and bonuses are copied only when
                                // their flags are set; otherwise the client keeps its stored
                                // values.
                                if (isUploadClientAcountBalances)
                                {
                                    client.InitialClientAccountBalance = clientInfoDto.InitialClientAccountBalance;
                                }

                                if (isUploadClientProfit)
                                {
                                    client.InitialClientProfit = clientInfoDto.InitialClientProfit;
                                }

                                if (isUploadClientBonuses)
                                {
                                    client.InitialClientBonuses = clientInfoDto.InitialClientBonuses;
                                }

                                client.CodeWord = clientInfoDto.ReclamaSource;
                                client.Bank = clientInfoDto.Bank;

                                client.CeoName = clientInfoDto.CeoName;
                                client.CeoPositionName = clientInfoDto.CeoPositionName;
                                client.CompanyOkpo = clientInfoDto.CompanyOkpo;
                                client.CompanyOgrn = clientInfoDto.CompanyOgrn;
                                client.CompanyKpp = clientInfoDto.CompanyKpp;
                                client.CompanyRegisterAddress = clientInfoDto.CompanyRegisterAddress;
                                client.CompanyType = clientInfoDto.CompanyType;
                                client.CompanyName = clientInfoDto.CompanyName;

                                // This test reads the client after copying. Amounts stored by an
                                // earlier import can therefore trigger RecalcMoneyBalance even
                                // when all three flags are off.
                                if (client.InitialClientAccountBalance > 0 || client.InitialClientProfit > 0 ||
                                    client.InitialClientBonuses > 0)
                                {
                                    client.RecalcMoneyBalance(t);
                                }

                                // Modify saves the client, and its ID is written back to the DTO
                                // so the merge pass below can reload the saved clients by ID.
                                clientsFactory.Modify(client, t);
                                clientInfoDto.ClientId = client.ID;
                                // A separate company is found by its external code or created,
                                // filled from the company DTO, saved, and recorded under its code
                                // for the merge pass.
                                if (clientInfoDto.ClientCompany != null)
                                {
                                    ClientInfo common = clientsFactory.GetByExternalCode(clientInfoDto.ClientCompany.ExternalCode, t);
                                    if (common == null)
                                    {
                                        common = clientsFactory.Create(t);
                                    }
                                    if (common != null)
                                    {
                                        if (!clientsWithCompany.ContainsKey(clientInfoDto.ClientCompany.ExternalCode))
                                        {
                                            clientsWithCompany.Add(clientInfoDto.ClientCompany.ExternalCode, new List<ClientInfoDto>());
                                        }
                                        clientsWithCompany[clientInfoDto.ClientCompany.ExternalCode].Add(clientInfoDto);
                                        clientInfoDto.ClientCompany.ClientId = common.ID;
                                        common.MigrationInfo = clientInfoDto.ClientCompany.MigrationInfo;
                                        common.Source = clientInfoDto.Source;
                                        common.ExternalCode = clientInfoDto.ClientCompany.ExternalCode;
                                        common.ClientObjectType = clientInfoDto.ClientCompany.ClientObjectType;
                                        common.Comment = clientInfoDto.ClientCompany.Comment;
                                        common.LegalClientType = clientInfoDto.ClientCompany.LegalClientType;
                                        common.CompanyType = clientInfoDto.ClientCompany.CompanyType;
                                        common.CompanyName = clientInfoDto.ClientCompany.CompanyName;
                                        common.CompanyRegisterAddress = clientInfoDto.ClientCompany.CompanyRegisterAddress;
                                        common.CompanyKpp = clientInfoDto.ClientCompany.CompanyKpp;
                                        common.CompanyOgrn = clientInfoDto.ClientCompany.CompanyOgrn;
                                        common.CompanyOkpo = clientInfoDto.ClientCompany.CompanyOkpo;
                                        common.CeoName = clientInfoDto.ClientCompany.CeoName;
                                        common.CeoPositionName = clientInfoDto.ClientCompany.CeoPositionName;
                                        common.Bank = clientInfoDto.ClientCompany.Bank;
                                        clientsFactory.Modify(common, t);
                                        var persons = common.ContactPersons;
                                        // The client is added as a "Сотрудник" contact only when
                                        // no contact person already has its ID, so importing the
                                        // same file again does not add a second link.
                                        if (persons.List.Count(x => (x.ClientCode == client.ID)) == 0)
                                        {
                                            persons.List.Add(new ContactPerson { Client = client, Type = "Сотрудник" });
                                            common.ContactPersons = persons;
                                            clientsFactory.Modify(common, t);
                                        }
                                    }
                                }
                            });
                        }, out saveExc);
                        if (saveExc != null)
                        {
                            // A failed save is recorded as the external code, the FIO text and the
                            // first phone, separated by ';' like the other CSV output, followed by
                            // the message. A missing FIO or phone leaves its field empty.
                            errorList.Add(clientInfoDto.ExternalCode + ";" + clientInfoDto.FIO?.Result + ";" + clientInfoDto.Phones?.FirstPhone?.OriginalPhone + ";" + saveExc.Message);
                        }
                    }
                }
                //Склейка компании (фуу)
                foreach (var companyKey in clientsWithCompany.Keys)
                {
                    Exception mergeExc = null;
                    // Each company is merged in its own transaction and TryCallDefault, so a
                    // failure is recorded and the next company is still processed.
                    ExceptionsEater.TryCallDefault(() =>
                    {
                        TransactionHelper.InTransaction(t =>
                        {
                            var comClient = clientsFactory.GetByExternalCode(companyKey, t);
                            //Берём одного из своих клиентов и ищем аналогичный по списку компаний, которые храним и проектируем данные из dto (источник ведь тот же)
                            var prefferedClients = clientsWithCompany[companyKey].Where(x => x.ClientId > 0).Select(x => x.ClientId).ToList();
                            var clientsToMerge = clientsFactory.GetByIds(prefferedClients, t);
                            ClientInfo clientWithDublicatedCompany = null;
                            foreach (var client in clientsToMerge)
                            {
                                if (client.FIO != null)
                                {
                                    // The client's FIO text is reduced by
                                    // CompanyUtils.GetCompanyInfo and compared with the company
                                    // name, ignoring case. The first client that matches takes
                                    // over all of the company's data, and a client without an FIO
                                    // is never chosen.
                                    var source = client.FIO.Source;
                                    var type = "";
                                    CompanyUtils.GetCompanyInfo(ref type, ref source);
                                    if (source.ToLower() == comClient.CompanyName.ToLower())
                                    {
                                        client.ClientObjectType = comClient.ClientObjectType;
                                        client.Comment = comClient.Comment;
                                        client.LegalClientType = comClient.LegalClientType;
                                        client.CompanyType = comClient.CompanyType;
                                        client.CompanyName = comClient.CompanyName;
                                        client.CompanyRegisterAddress = comClient.CompanyRegisterAddress;
                                        client.CompanyKpp = comClient.CompanyKpp;
                                        client.CompanyOgrn = comClient.CompanyOgrn;
                                        client.CompanyOkpo = comClient.CompanyOkpo;
                                        client.CeoName = comClient.CeoName;
                                        client.CeoPositionName = comClient.CeoPositionName;
                                        client.Bank = comClient.Bank;
                                        // If Update returns false, the method throws, which
                                        // abandons this company's merge and records the message.
                                        if (!client.Update(t))
                                        {
                                            throw new Exception($"ошибка сохранения юр. лица при склейке: {client.ID}");
                                        }
                                        //Может быть в следующей итерации мы прервёмся, однако всё равно удалить компанию надо.
                                        clientWithDublicatedCompany = client;
                                        break;
                                    }
                                }
                            }

                            // After a match, the company record is deleted and every other client
                            // of that company becomes a "Сотрудник" contact of the matched client.
                            // Each of those clients has its own contact persons cleared and is
                            // updated. The matched client is saved again only if at least one new
                            // contact was added.
                            if (clientWithDublicatedCompany != null)
                            {
                                if (!comClient.Delete(t))
                                {
                                    throw new Exception($"ошибка удаления связанной компании");
                                }
                                var cons = clientWithDublicatedCompany.ContactPersons;
                                var isMerged = false;
                                foreach (var client in clientsToMerge)
                                {
                                    if (client.ID != clientWithDublicatedCompany.ID)
                                    {
                                        if (cons.List.Count(x => (x.ClientCode == client.ID)) == 0)
                                        {
                                            cons.List.Add(new ContactPerson { Client = client, Type = "Сотрудник" });
                                            isMerged = true;
                                        }
                                        client.ContactPersons = new ContactPersons();
                                        if (!client.Update(t))
                                        {
                                            throw new Exception($"ошибка обновления клиента при удалении привязке к удаляемой компании");
                                        }
                                    }
                                }
                                if (isMerged)
                                {
                                    clientWithDublicatedCompany.ContactPersons = cons;
                                    clientsFactory.Modify(clientWithDublicatedCompany, t);
                                }
                            }
                        });
                    }, out mergeExc);
                    if (mergeExc != null)
                    {
                        errorList.Add(mergeExc.Message);
                    }
                }
                if (errorList.Count > 0)
                {
                    // All collected errors go into one error-log entry, joined with "; " and a
                    // line break.
                    UserLogManager.Instance.AddErrorLog("AprokCommonImportHelper:InsertIntoDatabase", "Не удалось добавить/обновить в базу данных записи клиентов", string.Join("; " + Environment.NewLine, errorList), "", false);
                }
            }, out exc);
            // errors is assigned before the rethrow. An exception reported by the outer
            // TryCallDefault is rethrown with a prefixed message that carries only the inner
            // message.
            errors = errorList;
            if (exc != null)
            {
                throw new Exception("Не удалось обработать список DTO клиентов. " + exc.Message);
            }
        }
        /// <summary>
        /// Импорт
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="importParams"></param>
        /// <param name="resultImport"></param>
        public static void DoImport(string filePath, object importParams, out List<ClientInfoDto> resultImport)
        {
            try
            {
                resultImport = new List<ClientInfoDto>();
                List<string> headers = null;
                var allLines = new List<string[]>();
                // Code page 1251 decodes the file as Windows Cyrillic text. Lines starting with
                // '#' are comment tokens, fields are split on ';', and quoted fields may contain
                // ';'.
                using (var parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(filePath, Encoding.GetEncoding(1251)))
                {
                    //Задает, является ли текст комментариями, метод работает совместно с CommentTokens.
                    parser.CommentTokens = new string[] { "#" };
                    parser.SetDelimiters(new string[] { ";" });
                    parser.HasFieldsEnclosedInQuotes = true;

                    // При необходимости пропускает строку заголовка.
                    headers = parser.ReadLine()?.ToLower().Split(';').ToList();


                    while (!parser.EndOfData)
                    {
                        // A line the parser cannot read is dropped: it appears neither in the
                        // result nor as an error.
                        try
                        {
                            string[] fields = parser.ReadFields();
                            allLines.Add(fields);
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                }
                var counter = 0;
                // Rows are mapped only after the file is closed. Every DTO, including those with
                // error messages, is added in file order.
                foreach (var lineFields in allLines)
                {
                    counter++;
                    ClientInfoDto info = ImportClientsAction2(headers, lineFields, importParams);
                    if (info != null)
                    {
                        resultImport.Add(info);
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure becomes a new exception whose message is prefixed and carries only
                // the original message.
                throw new Exception($"В процессе импорта произошли ошибки: {ex.Message}");
            }
            finally
            {
                // Removes filePath + "_copy" whether the import succeeded or not.
                File.Delete(filePath + "_copy");
            }
        }

        /// <summary>
        /// Выполнить импорт клиентов
        /// </summary>
        /// <param name="filePath">Путь к файлу</param>
        /// <param name="importParams">Параметры импорта</param>
        /// <param name="importAction">Действие импорта</param>
        public static void DoImport(string filePath, object importParams, Action<List< string >, string, StreamWriter, StreamWriter,object> importAction)
        {
            try
            {
                //Исключаем перенос строки в одной кодировке
                using (StreamReader reader = new StreamReader(filePath, Encoding.GetEncoding(1251)))
                {
                    using (StreamWriter writer = new StreamWriter(filePath + "_copy", false, Encoding.GetEncoding(1251)))
                    {
                        // The header line is copied without a line break. Every later record is
                        // written as a line break followed by its text, so a piece written without
                        // the break is glued onto the previous record.
                        var headerCount = 0;
                        if (!reader.EndOfStream)
                        {
                            var line = reader.ReadLine();
                            writer.Write(line);
                            // headerCount is the number of ';'-separated parts in the header, so
                            // "id;name;phone" gives 3. A ';' inside quotes counts too, both here
                            // and for data lines.
                            headerCount = line.Split(';').Length;
                        }
                        while (!reader.EndOfStream)
                        {

                            var line = reader.ReadLine();
                            var lineCount = line.Split(';').Length;
                            // A line with fewer parts than the header is treated as a record
                            // broken by a line break inside one of its fields. Lines with as many
                            // parts or more are copied unchanged.
                            if (lineCount < headerCount)
                            {
                                // A line with no ';' at all is appended directly to the previous
                                // record without a separator. With a two-column header, record
                                // "1;note start" followed by "continued" becomes "1;note
                                // startcontinued".
                                if (lineCount == 1)
                                {
                                    writer.Write(line);
                                }
                                else
                                {
                                    var strs = new List<string>();
                                    strs.Add(line);
                                    // Otherwise, the following lines are collected until their
                                    // parts add up to the header count. Each extra line adds its
                                    // parts minus one, because its first part continues the last
                                    // field of the previous line. With four header columns,
                                    // "1;A;note" (3) plus "more;x" (+1) reaches 4.
                                    while (lineCount<headerCount)
                                    {
                                        if (reader.EndOfStream)
                                        {
                                            break;
                                        }

                                        var newStr = reader.ReadLine();
                                        strs.Add(newStr);
                                        lineCount += newStr.Split(';').Length - 1;
                                    }
                                    // When the count matches exactly, the pieces are written as
                                    // one record with a '.' after each piece, so "1;A;note" and
                                    // "more;x" become "1;A;note.more;x.". If the file ends first
                                    // or the count overshoots, the collected lines are written
                                    // back unchanged as separate records.
                                    if (lineCount == headerCount)
                                    {
                                        writer.WriteLine();
                                        foreach (var s in strs)
                                        {
                                            writer.Write(s + ".");
                                        }
                                    }
                                    else
                                    {
                                        foreach (var s in strs)
                                        {
                                            writer.WriteLine();
                                            writer.Write(s);
                                        }
                                    }
                                    
                                }
                            }
                            else
                            {
                                writer.WriteLine();
                                writer.Write(line);
                            }

                        }
                        writer.WriteLine();
                    }
                }

                // The error and warning files sit beside the source with its extension cut off, so
                // "C:\in\clients.csv" gives "C:\in\clients_error.csv" and
                // "C:\in\clients_warning.csv". A path with no '.' makes Substring throw, which
                // ends in the wrapped exception below.
                string errorPath = filePath.Substring(0, filePath.LastIndexOf("."));

                using (StreamReader reader = new StreamReader(filePath + "_copy", Encoding.GetEncoding(1251)))
                using (StreamWriter errorWriter = new StreamWriter(errorPath + "_error.csv", false, Encoding.GetEncoding(1251)))
                using (StreamWriter warningWriter = new StreamWriter(errorPath + "_warning.csv", false, Encoding.GetEncoding(1251)))
                {
                    // Header parts are passed raw, and the action normalises them itself. An empty
                    // copy file gives null headers and no lines.
                    var headers = reader.EndOfStream ? null : (reader.ReadLine())?.Split(';').ToList();
                    var counter = 0;
                    while (!reader.EndOfStream)
                    {
                        counter++;
                        var sourceString = reader.ReadLine();
                        try
                        {
                            // Each line goes unchanged to the action together with both writers
                            // and importParams. An exception is written to the error file as
                            // "message:line", and the next line is processed. A null importAction
                            // does nothing per line.
                            importAction?.Invoke(headers, sourceString, errorWriter, warningWriter, importParams);                        
                        }
                        catch (Exception e)
                        {
                            errorWriter.WriteLine($"{e.Message}:{sourceString}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"В процессе импорта произошли ошибки: {ex.Message}");
            }
            finally
            {
                File.Delete(filePath + "_copy");
            }
        }

        /// <summary>
        /// Преобразовать дату в строке в объект даты
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static DateTime GetDate(string source)
        {
            DateTime result = OBBELOR.Libs.DateTime2.MinSystemDate;
            if (!string.IsNullOrEmpty(source))
            {
                if (source.Length == 9)
                {
                    source = source.Insert(0, "0");
                }
                // The formats use InvariantCulture and '.' only, so "01/02/2020" stays unparsed.
                // The licence-date code converts other separators to '.' before calling this
                // method.
                if (source.Length == 10 || source.Length == 8)
                {
                    source = source.Replace(" ", "0");
                    // Only 10-character strings, or 8-character ones with a two-digit year, are
                    // parsed. "1.02.2020" is padded to "01.02.2020",
                    // and a space inside becomes '0', so "1 .02.2020" also parses. Any other
                    // length, or a string that fits none of the formats, gives
                    // DateTime2.MinSystemDate. Callers use that value to mean "no date".
                    if (DateTime.TryParseExact(source, "dd.MM.yyyy", CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime dt))
                    {
                        result = dt;
                    }
                    else if (DateTime.TryParseExact(source, "dd.MM.yy", CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dt))
                    {
                        result = dt;
                    }
                    else if (DateTime.TryParseExact(source, "d.MM.yyyy", CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dt))
                    {
                        result = dt;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Сформировать объект фио.
        /// Если включено определение ФИО с помощью Dadata, то проверить качество распознавания с помощью Dadata
        /// </summary>
        /// <param name="source"></param>
        /// <param name="requestDataFromDadata"></param>
        /// <returns></returns>
        public static Fio GenerateFioObject(string source, bool requestDataFromDadata)
        {
            Fio result = Fio.CreateFromString(source, Gender.Unknown);
            if (requestDataFromDadata)
            {
                string message = "";
                // With DaData enabled, the result is rebuilt from the service response, so
                // whatever CreateFromString produced above is replaced.
                var dadata = ServiceFactory.CreateService().MakeFioRequest(source, out message);
                result = Fio.CreateFromDaData(dadata);
                if (dadata != null && result != null)
                {
                    // Only Qc values "0" and "1" are handled. Any other value keeps the
                    // RecognitionResult that CreateFromDaData set.
                    switch (dadata.Qc)
                    {
                        case "0":
                            // For "0", the result fails unless the nominative form and the
                            // genitive, ablative and dative forms are all filled.
                            if (string.IsNullOrEmpty(result.Result) || string.IsNullOrEmpty(result.ResultGenitive) ||
                                string.IsNullOrEmpty(result.ResultAblative) || string.IsNullOrEmpty(result.ResultDative))
                            {
                                result.RecognitionResult = RecognitionResult.Fail;
                            }

                            break;

                        case "1":
                            // For "1", the result counts as success only when the source and the
                            // returned name have the same number of words and each pair matches,
                            // ignoring case in the current culture. "ivan petrov" against "Ivan
                            // Petrov" succeeds; a reordered or extra word leaves the result as it
                            // was.
                            var sourceNames = source.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(w => w.Trim()).ToList();
                            var resNames = (result.Result ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(w => w.Trim()).ToList();
                            if (sourceNames.Count == resNames.Count)
                            {
                                var isSuccess = true;
                                for (int i = 0; i < sourceNames.Count; i++)
                                {
                                    if (string.Compare(sourceNames[i], resNames[i], StringComparison.CurrentCultureIgnoreCase) != 0)
                                    {
                                        isSuccess = false;
                                        break;
                                    }
                                }

                                if (isSuccess)
                                {
                                    result.RecognitionResult = RecognitionResult.Success;
                                }
                            }

                            break;
                    }
                }
            }
            else
            {
                // Without DaData, every case form is the source text as given, and the result is
                // marked Manual.
                result.Result = result.Source;
                result.ResultAblative = result.Result;
                result.ResultDative = result.Result;
                result.ResultGenitive = result.Result;
                result.RecognitionResult = RecognitionResult.Manual;
            }


            return result;
        }

        /// <summary>
        /// Callback for the callback form of DoImport that adds one bank card from a raw line to an
        /// existing client. The headers are normalised as in ImportClientsAction2, except that
        /// quotes are kept. The line is split on ';' with no quote handling and must have exactly
        /// as many parts as the header.
        /// </summary>
        public static void FixBankCards(List<string> headers, string sourceString, StreamWriter errorWriter, StreamWriter warningWriter, object importParams)
        {
            headers = headers.Select(h => h.ToLower().Replace("cli:", "").Replace(" ", "")).ToList();
            var factory = new ClientItemsFactory();
            // The whole line is handled inside one InTransaction call. Any failure is written to
            // the error file as "message;line" and then rethrown as a new exception with no
            // message, which DoImport also writes to the error file.
            TransactionHelper.InTransaction(t =>
            {
                try
                {
                    var values = sourceString.Split(';');

                    if (values.Length != headers.Count)
                    {
                        throw new Exception("Неверное число столбцов;");
                    }

                    var cards = new BankCards();
                    ClientInfo client = null;
                    string clientId = "";
                    var newCard = new BankCard();
                    for (var i = 0; i < headers.Count; i++)
                    {
                        var value = values[i];
                        switch (headers[i])
                        {
                            case "clientid":
                            // clientid holds the external code used to find the client, not its
                            // database ID.
                            clientId = value;
                                break;

                            case "cardid":
                            case "creditcard":
                            case "cardbank":
                            case "shablon2":
                                if (!string.IsNullOrEmpty(value))
                                {
                                    // The card text is parsed as in ImportClientsAction2: an
                                    // MM/YY-style group sets the date, a long digit string is the
                                    // number, a three-digit or four-digit run is read as MMYY, and
                                    // any other text is the bank name.
                                    var batchMatch = false;
                                    var batchReg = new Regex(@"(\d{2}\/\d{2})|(\d{2}\\\d{2})|(\d{2}\.\d{2})");
                                    var batchMatch1 = batchReg.Match(value);
                                    if (batchMatch1.Success)
                                    {
                                        var batchArr = batchMatch1.Value.Replace(@"\", ".").Replace("/", ".").Split('.');
                                        if (batchArr.Length == 2)
                                        {
                                            int vyearNum = CommonTools.GetInt(batchArr[1]);
                                            int vmonthNum = CommonTools.GetInt(batchArr[0]);
                                            if (vmonthNum >= 1 && vmonthNum <= 12 && vyearNum >= 10 && vyearNum <= 30)
                                            {
                                                newCard.ValidDate = new DateTime(2000 + vyearNum, vmonthNum, 1, 0, 0, 0, 0, DateTimeKind.Utc);
                                            }

                                            value = batchReg.Replace(value, "");
                                            batchMatch = true;
                                        }
                                    }

                                    if (value.Replace(" ", "").Replace("-", "").Length > 10 && value.Replace(" ", "").Replace("-", "").All(char.IsDigit))
                                    {
                                        newCard.ClearingNumber = value.Replace(" ", "").Replace("-", "");
                                    }
                                    else
                                    {
                                        var reg = new Regex(@"(\d{4})|(\d{3})");
                                        var match = reg.Match(value);
                                        if (match.Success)
                                        {
                                            var batch = match.Value;
                                            if (batch.Length == 3)
                                            {
                                                batch = batch.Insert(0, "0");
                                            }
                                            int yearNum = CommonTools.GetInt(batch[2] + "" + batch[3]);
                                            int monthNum = CommonTools.GetInt(batch[0] + "" + batch[1]);
                                            if (monthNum < 1 || monthNum > 12 || yearNum < 10 || yearNum > 30)
                                            {
                                                // Here continue moves to the next column and leaves
                                                // the card without a date.
                                                continue;
                                            }
                                            newCard.ValidDate = new DateTime(2000 + yearNum, monthNum, 1, 0, 0, 0, 0, DateTimeKind.Utc);
                                        }
                                        else if (!batchMatch)
                                        {
                                            newCard.BankName = value;
                                        }
                                    }
                                }
                                break;

                        }
                    }

                    // Nothing is stored unless a card number was found. The client is looked up
                    // only then, so rows without a number need no matching client.
                    if (!string.IsNullOrEmpty(newCard.ClearingNumber))
                    {
                        client = factory.GetByExternalCode(clientId, t);
                        if (client == null)
                        {
                            throw new Exception("Не найден клиент;");
                        }

                        cards = client.BankCards;
                        // The client's existing cards are filtered to those with a validity date
                        // and an all-digit number before the new card is compared with them. The
                        // filtered list is saved only when the new number is not already present.
                        cards = new BankCards { List = cards.List.Where(c => c.ValidDate != OBBELOR.Libs.DateTime2.MinSystemDate && c.ClearingNumber.All(char.IsDigit)).ToList() };

                        // Cards are compared by ClearingNumber only, so a known number with a new
                        // date is neither added nor updated.
                        if (cards.List.FirstOrDefault(c => c.ClearingNumber == newCard.ClearingNumber) == null)
                        {
                            cards.List.Add(newCard);
                            client.BankCards = cards;
                            factory.Modify(client, t);
                        }
                    }
                }
                catch(Exception ex)
                {
                    errorWriter.WriteLine($"{ex.Message};{(sourceString)}");
                    throw new Exception();
                }
            });
        }

        /// <summary>
        /// Reads a contract file into ImportContract items, one per row that has a positive id or a
        /// non-empty number. The header must include an id column ("id" or "contractid") and a
        /// number column ("number" or "contractnumber"), or the import fails. Lower-cased headers
        /// keep their spaces, so the attribute columns must be spelled "атрибут 1" to "атрибут 10".
        /// </summary>
        public static List<ImportContract> ImportContracts(string filePath)
        {
            var result = new List<ImportContract>();
            try
            {
                List<string> headers = null;
                using (var parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(filePath, Encoding.GetEncoding(1251)))
                {
                    //Задает, является ли текст комментариями, метод работает совместно с CommentTokens.
                    parser.CommentTokens = new string[] { "#" };
                    parser.SetDelimiters(new string[] { ";" });
                    parser.HasFieldsEnclosedInQuotes = true;

                    // При необходимости пропускает строку заголовка.
                    headers = parser.ReadLine()?.ToLower().Split(';').ToList() ?? new List<string>();

                    if (headers.Count(x => x == "id" || x == "contractid") == 0)
                    {
                        throw new Exception("отсутствует необходимый столбец - id или contractid");
                    }

                    if (headers.Count(x => x == "number" || x == "contractnumber") == 0)
                    {
                        throw new Exception("отсутствует необходимый столбец - number или contractnumber");
                    }

                    while (!parser.EndOfData)
                    {
                        try
                        {
                            // A row shorter than the header throws on fields[i]. That row is
                            // skipped, along with any line the parser cannot read.
                            string[] fields = parser.ReadFields();

                            var info = new ImportContract();
                            for (var i = 0; i < headers.Count; i++)
                            {
                                switch (headers[i])
                                {
                                    case "id":
                                    case "contractid":
                                        info.ContractId = fields[i].GetLong(-1);
                                        continue;
                                    case "number":
                                    case "contractnumber":
                                        info.ContractNumber = fields[i];
                                        continue;
                                    case "атрибут 1":
                                        info.CustomAttribute1 = fields[i];
                                        continue;
                                    case "атрибут 2":
                                        info.CustomAttribute2 = fields[i];
                                        continue;
                                    case "атрибут 3":
                                        info.CustomAttribute3 = fields[i];
                                        continue;
                                    case "атрибут 4":
                                        info.CustomAttribute4 = fields[i];
                                        continue;
                                    case "атрибут 5":
                                        info.CustomAttribute5 = fields[i];
                                        continue;
                                    case "атрибут 6":
                                        info.CustomAttribute6 = fields[i];
                                        continue;
                                    case "атрибут 7":
                                        info.CustomAttribute7 = fields[i];
                                        continue;
                                    case "атрибут 8":
                                        info.CustomAttribute8 = fields[i];
                                        continue;
                                    case "атрибут 9":
                                        info.CustomAttribute9 = fields[i];
                                        continue;
                                    case "атрибут 10":
                                        info.CustomAttribute10 = fields[i];
                                        continue;
                                }
                            }

                            // Rows with neither a positive id nor a number are dropped; -1 is the
                            // value given to GetLong for the id.
                            if (info.ContractId > 0 || !string.IsNullOrEmpty(info.ContractNumber))
                            {
                                result.Add(info);
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"В процессе импорта произошли ошибки: {ex.Message}");
            }
            finally
            {
                File.Delete(filePath + "_copy");
            }

            return result;
        }



        /// <summary>
        /// Reads company signers from a file with exactly ten columns in a fixed order. Fields are
        /// read by position, not by header name.
        /// </summary>
        public static List<CompanySigner> ImportSigners(string filePath)
        {
            var result = new List<CompanySigner>();
            try
            {
                List<string> headers = null;
                using (var parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(filePath, Encoding.GetEncoding(1251)))
                {
                    //Задает, является ли текст комментариями, метод работает совместно с CommentTokens.
                    parser.CommentTokens = new string[] { "#" };
                    parser.SetDelimiters(new string[] { ";" });
                    parser.HasFieldsEnclosedInQuotes = true;

                    // При необходимости пропускает строку заголовка.
                    headers = parser.ReadLine()?.ToLower().Split(';').Where(x => !string.IsNullOrEmpty(x)).ToList() ?? new List<string>();

                    var required = new List<string> { "код", "фио" , "подпись1" , "подпись2" , "подпись3" , "должность", "доверенностьрегномер", "доверенностьинн", "доверенностьдатавыдачи", "индекссортировки" };
                    if (!required.SequenceEqual(headers))
                    {
                        throw new Exception("заголовок (первая строка) должна содержать следующие столбцы - " + string.Join(",", required));
                    }

                    while (!parser.EndOfData)
                    {
                        try
                        {
                            string[] fields = parser.ReadFields();
                            var info = new CompanySigner();
                            // Rows whose first field does not give a positive user id are skipped.
                            info.UserId = fields[0].GetLong(-1);
                            if (info.UserId <= 0)
                            {
                                continue;
                            }
                            info.UserName = fields[1];
                            info.SignText1 = fields[2];
                            info.SignText2 = fields[3];
                            info.SignText3 = fields[4];
                            info.Position = fields[5];
                            var mar = new MachineReadableAttorney
                            {
                                Number = fields[6],
                                Inn = fields[7],
                                Date = fields[8].GetDate()
                            };
                            // A sort index outside -1000..1000 becomes long.MinValue, so 1500
                            // gives long.MinValue, and so does -1001, the value passed to GetLong.
                            var sortIndex = fields[9].GetLong(-1001);
                            if (sortIndex < -1000 || sortIndex > 1000)
                            {
                                sortIndex = long.MinValue;
                            }

                            info.SortIndex = sortIndex;

                            // A power of attorney that reports itself invalid drops the whole
                            // signer row. An empty one is stored as null, so the signer has no
                            // attorney.
                            if (!mar.IsValid)
                            {
                                continue;
                            }

                            if (mar.IsEmpty)
                            {
                                mar = null;
                            }
                            info.MachineReadableAttorney = mar;

                            result.Add(info);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"В процессе импорта произошли ошибки: {ex.Message}");
            }
            finally
            {
                File.Delete(filePath + "_copy");
            }

            return result;
        }
    }
}
