/*
 * Checks key/value request parameters before a parse job runs. ValidateInputData is the entry
 * point: it maps a function name to one per-source check, or to a fixed true. Each per-source
 * check reads the list with GetVal or its own loop and applies shape rules from the
 * DRADELIN.Validator library. ValidateVin and ValidateSts also normalise the list itself,
 * replacing a passing value with its cleaned form. Because of this, the order in which checks run
 * decides what later checks and callers see in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Validator;
using System.Globalization;

namespace DRADELIN.Parser.Shared
{
    /// <summary>
    /// Static helpers, some protected, so derived parser classes can call the per-source checks
    /// directly.
    /// </summary>
    public class Validator
    {
        /// <summary>
        /// Returns the trimmed value of the first pair whose key matches exactly and
        /// case-sensitively, or an empty string when no pair matches or its value is null or empty.
        /// </summary>
        public static string GetVal(List<KeyValuePair<string, string>> values, String key)
        {
            var fvalue = "";
            // When nothing matches, FirstOrDefault yields a default KeyValuePair whose Value is
            // null, and the null check below turns that into an empty string.
            var fKey = values.Where(x => x.Key == key).FirstOrDefault();
            if (!String.IsNullOrEmpty(fKey.Value))
            {
                fvalue = fKey.Value.Trim();
            }

            return fvalue;
        }

        /// <summary>
        /// Извлекает данные из строки разделённой определённым сепаратором. Выводит в out две строки, состоящие из данных  
        /// </summary>
        public static void ExtractPairVals (string originVal, char separator, out string val1, out string val2)
        {
            val1 = "";
            val2 = "";
            // Only the first separator splits the string: "a/b/c" with '/' gives val1 "a" and val2
            // "b/c".
            int sInd = originVal.IndexOf(separator);
            if (sInd > -1)
            {

                val1 = originVal.Substring(0, sInd).Trim();
                val2 = originVal.Substring(sInd + 1, originVal.Length - (sInd + 1)).Trim();

                // A side whose text is one of these two words, compared in lower case, counts as
                // empty.
                if (val1.ToLower() == "нет" || val1.ToLower() == "отсутствует")
                {
                    val1 = "";
                }
                if (val2.ToLower() == "нет" || val2.ToLower() == "отсутствует")
                {
                    val2 = "";
                }

                // If only the second side has data, it moves into val1. For example, "нет / 1234"
                // with '/' ends as val1 "1234" and val2 "".
                if (string.IsNullOrEmpty(val1) && !string.IsNullOrEmpty(val2))
                {
                    val1 = val2;
                    val2 = "";
                }
            }
            else
            {
                // With no separator, the whole input goes to val1 untrimmed and with no word
                // check.
                val1 = originVal;
            }
        }


        /// <summary>
        /// True only for a real calendar date in exact dd.MM.yyyy form. "31.02.2020", "1.2.2020"
        /// and null all give false, and so does "01.01.0001", because it parses to MinValue and
        /// fails the strict comparison below.
        /// </summary>
        public static bool DateValid(string val)
        {

            DateTime date = DateTime.MinValue;
            try
            {
                // A failed parse leaves MinValue in date, and the check below turns that into
                // false.
                if (!DateTime.TryParseExact(val, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    date = DateTime.MinValue;
                }

            }
            catch
            {
                date = DateTime.MinValue;
            }

            if (date > DateTime.MinValue)
            {
                return true;
            }

            return false;


        }


        //------------------------------------------------------------
        // Общие парсинги
        //------------------------------------------------------------
        protected static bool ValidateVin(List<KeyValuePair<string, string>> values)
        {
            bool result = false;

            for (int i = 0; i < values.Count; i++)
            {
                var item = values[i];
                if (item.Key == "vin")
                {
                    string vin = item.Value.Trim().Replace(" ", "");
                    result = VIN.SimpleValidate(vin);
                    // The cleaned pair is removed and appended, so it moves to the end of the
                    // list. The break right after keeps the loop from running over the changed
                    // list.
                    if (result && item.Value != vin)
                    {
                        values.Remove(item);
                        KeyValuePair<string, string> kv = new KeyValuePair<string, string>(item.Key, vin);
                        values.Add(kv);
                    }
                    break;
                }
            }
            return result;
        }


        /// <summary>
        /// Reuses the "vin" value as a body or chassis number for sources that accept either
        /// identifier. It reads the list as left by any earlier ValidateVin call.
        /// </summary>
        protected static bool ValidateBODYCHASSIS(List<KeyValuePair<string, string>> values)
        {
            bool result = false;
            string vin = Validator.GetVal(values, "vin");
            if(!String.IsNullOrEmpty(vin) && BODYCHASSIS.Validate(vin))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Same pattern as ValidateVin for the "sts" key. The value loses its spaces, goes through
        /// STS.ClearData, and a passing cleaned value replaces the original at the end of the list.
        /// </summary>
        protected static bool ValidateSts(List<KeyValuePair<string, string>> values)
        {
            bool result = false;

            for (int i = 0; i < values.Count; i++)
            {
                var item = values[i];
                if (item.Key == "sts")
                {
                    string val = item.Value.Trim().Replace(" ", "");
                    val = DRADELIN.Validator.STS.ClearData(val);
                    result = STS.Validate(val);
                    if (result && item.Value != val)
                    {
                        values.Remove(item);
                        KeyValuePair<string, string> kv = new KeyValuePair<string, string>(item.Key, val);
                        values.Add(kv);
                    }
                    break;
                }
            }

            return result;
        }





        //-------------------------------------------------------------
        // Парсинги сайтов
        //-------------------------------------------------------------

        //"https://www.reestr-zalogov.ru/search/index"
        protected static bool ReestrZalogov_Vin_ValidateInputData(List<KeyValuePair<string, string>> values)
        {
            bool r = ValidateVin(values);
            if(!r)
            {
                r = ValidateBODYCHASSIS(values);
            }
            return r;
        }

        /// <summary>
        /// Needs non-empty first name, last name, birth date, passport series and number. The birth
        /// date must parse exactly as dd.MM.yyyy. With duplicate keys the last value wins, unlike
        /// GetVal.
        /// </summary>
        protected static bool ReestrZalogov_Person_ValidateInputData(List<KeyValuePair<string, string>> values)
        {
            var result = false;
            var firstName = "";
            var lastName = "";
            var middleName = "";
            var birthDay = "";
            var passSeria = "";
            var passNumber = "";

            // Проверяем, что в перечне есть все параметры, необходимы для проверки
            foreach (var item in values)
            {
                var key = item.Key;
                switch (key)
                {
                    case "firstName": firstName = item.Value; break;
                    case "lastName": lastName = item.Value; break;
                    case "middleName": middleName = item.Value; break;
                    case "birthDay": birthDay = item.Value; break;
                    case "passSeria": passSeria = item.Value; break;
                    case "passNumber": passNumber = item.Value; break;
                }
            }

            // Values are not trimmed here, so a birth date with surrounding spaces fails
            // ParseExact and the check returns false.
            if (!String.IsNullOrEmpty(firstName) && !String.IsNullOrEmpty(lastName) &&  !String.IsNullOrEmpty(birthDay) && !String.IsNullOrEmpty(passSeria) && !String.IsNullOrEmpty(passNumber))
            {
                try
                {
                    DateTime.ParseExact(birthDay, "dd.MM.yyyy", CultureInfo.InvariantCulture);
                    result = true;
                }
                catch
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Passes when any "notariusFirstName" entry is non-empty. Because the loop does not stop
        /// early, the last such entry decides.
        /// </summary>
        protected static bool Notariat_Notarius_ValidateInputData(List<KeyValuePair<string, string>> values)
        {
            bool result = false;
            var fname = "";
            foreach (var item in values)
            {
                var key = item.Key;
                switch (key)
                {
                    case "notariusFirstName": fname = item.Value; break;
                }
            }
            if (!String.IsNullOrEmpty(fname))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Passes as soon as any "polisNumber" entry satisfies Osago.Validate. Later entries are
        /// not checked.
        /// </summary>
        protected static bool RSA_Osago_ValidaInputData(List<KeyValuePair<string, string>> values)
        {
            bool result = false;
            foreach (var item in values)
            {
                var key = item.Key;
                if (key == "polisNumber" && Osago.Validate(item.Value))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Passes on any non-empty trimmed "inn" value. The value's format is not checked.
        /// </summary>
        protected static bool Arbitr_INN_ValidateInputData(List<KeyValuePair<string, string>> values)
        {
            bool result = false;
            var inn = Validator.GetVal(values, "inn");

            if(!String.IsNullOrEmpty(inn))
            {
                result = true;
            }
            

            return result;
        }

        /// <summary>
        /// All six fields must be non-empty after trimming, and both dates must pass DateValid,
        /// that is exact dd.MM.yyyy.
        /// </summary>
        protected static bool Nalog_INN_ValidateInputData(List<KeyValuePair<string, string>> values)
        {
            bool result = false;
            var firstName = Validator.GetVal(values, "firstName");
            var lastName = Validator.GetVal(values, "lastName");
            var passSeria = Validator.GetVal(values, "passSeria");
            var passNumber = Validator.GetVal(values, "passNumber");
            var date = Validator.GetVal(values, "birthDay");
            var passDate = Validator.GetVal(values, "passIssueDate");

            if (!String.IsNullOrEmpty(firstName) && !String.IsNullOrEmpty(lastName) && !String.IsNullOrEmpty(passSeria) && !String.IsNullOrEmpty(passNumber) && !String.IsNullOrEmpty(date) && !String.IsNullOrEmpty(passDate))
            {
                if(Validator.DateValid(passDate) && Validator.DateValid(date))
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// First name, last name and a dd.MM.yyyy birth date are required. The last value wins for
        /// repeated keys.
        /// </summary>
        protected static bool FSSP_Ind_ValidateInputData(List<KeyValuePair<string, string>> values)
        {
            var result = false;
            var firstName = "";
            var lastName = "";
            var middleName = "";
            var birthDay = "";

            foreach (var item in values)
            {
                var key = item.Key;
                switch (key)
                {
                    case "firstName": firstName = item.Value; break;
                    case "lastName": lastName = item.Value; break;
                    case "middleName": middleName = item.Value; break;
                    case "birthDay": birthDay = item.Value; break;
                }
            }

            if (!String.IsNullOrEmpty(firstName) && !String.IsNullOrEmpty(lastName) && !String.IsNullOrEmpty(birthDay))
            {
                try
                {
                    DateTime.ParseExact(birthDay, "dd.MM.yyyy", CultureInfo.InvariantCulture);
                    result = true;
                }
                catch
                {
                    result = false;
                }
            }


            return result;
        }

        /// <summary>
        /// Same rule as FSSP_Ind_ValidateInputData: first and last name plus a birth date that
        /// parses exactly as dd.MM.yyyy.
        /// </summary>
        protected static bool FEDSFM_Terror_ValidateInputData(List<KeyValuePair<string, string>> values)
        {
            var result = false;
            var firstName = "";
            var lastName = "";
            var middleName = "";
            var birthDay = "";

            foreach (var item in values)
            {
                var key = item.Key;
                switch (key)
                {
                    case "firstName": firstName = item.Value; break;
                    case "lastName": lastName = item.Value; break;
                    case "middleName": middleName = item.Value; break;
                    case "birthDay": birthDay = item.Value; break;
                }
            }

            if (!String.IsNullOrEmpty(firstName) && !String.IsNullOrEmpty(lastName) && !String.IsNullOrEmpty(birthDay))
            {
                try
                {
                    DateTime.ParseExact(birthDay, "dd.MM.yyyy", CultureInfo.InvariantCulture);
                    result = true;
                }
                catch
                {
                    result = false;
                }
            }


            return result;
        }

        //http://www.avtokod.mos.ru/choice
        protected static bool AvtoKod_Vin_ValidateInputData(List<KeyValuePair<string, string>> values)
        {
            // The non-short-circuit & makes both checks run even when the VIN fails, so a valid
            // "sts" value is still normalised in the list.
            return ValidateVin(values) & ValidateSts(values);

        }

        //"https://auto.ru/history/"
        protected static bool AutoRU_Vin_ValidateInputData(List<KeyValuePair<string, string>> values)
        {
            return ValidateVin(values);

        }

        //------------------------------------------------------------
        //GIBDD
        //------------------------------------------------------------
        // VIN
        protected static bool Gibdd_Vin_ValidateInputData(List<KeyValuePair<string, string>> values)
        {
            bool r = ValidateVin(values);
            if(!r)
            {
                r = Validator.ValidateBODYCHASSIS(values);
            }
            return r;
        }


        
        protected static bool Gibdd_Driver_ValidateInputData(List<KeyValuePair<string, string>> values)
        {
            bool result = false;
            // The licence number goes through STS.Validate, and its date goes through the
            // library's Tools.DateValid, not this class's DateValid.
            if(DRADELIN.Validator.STS.Validate(Validator.GetVal(values, "driverLicence")) && DRADELIN.Validator.Tools.DateValid(Validator.GetVal(values, "driverLicenceDate")))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Needs a valid "sts" entry plus a registration number and region accepted by
        /// RegNumber.Validate. The detected number type is not used.
        /// </summary>
        protected static bool Gibdd_Fines_ValidateInputData(List<KeyValuePair<string, string>> values)
        {
            bool result = false;
            String number = "";
            String region = "";
            foreach (var item in values)
            {
                switch(item.Key)
                {
                    case "region" : region = item.Value; break;
                    case "number" : number = item.Value; break;
                }
            }

            RegNumber.NumberType type;

            // The && order runs ValidateSts first, so the "sts" entry may already be normalised in
            // the list, and RegNumber is checked only when it passes.
            if(Validator.ValidateSts(values) && RegNumber.Validate(number, region, out type))
            {
                result = true;
            }

            return result;
        }

        //'https://гувм.мвд.рф/' 
        private static bool GOV_FMS_ValidateInputData(List<KeyValuePair<string, string>> values)
        {
            var passSeria = "";
            var passNumber = "";

            // Проверяем, что в перечне есть все параметры, необходимы для проверки
            foreach (var item in values)
            {
                var key = item.Key;
                switch (key)
                {
                    case "passSeria": passSeria = item.Value; break;
                    case "passNumber": passNumber = item.Value; break;
                }
            }
            passSeria = passSeria.Trim();
            passNumber = passNumber.Trim();


            return DRADELIN.Validator.Passport.RF.ValidateSeria(passSeria) & DRADELIN.Validator.Passport.RF.ValidateNumber(passNumber);
        }

        //http://www.reestr-dover.ru
        private static bool Dover_ReestrDover_ValidateInputData(List<KeyValuePair<string, string>> values)
        {
            var result = false;
            var number = "";
            var date = "";

            // Проверяем, что в перечне есть все параметры, необходимы для проверки
            foreach (var item in values)
            {
                var key = item.Key;
                switch (key)
                {
                    case "doverNumber": number = item.Value.Trim(); break;
                    case "doverDate": date = item.Value.Trim(); break;
                }
            }

            
            if (!String.IsNullOrEmpty(number) && !String.IsNullOrEmpty(date))
            {
                try
                {
                    DateTime.ParseExact(date, "dd.MM.yyyy", CultureInfo.InvariantCulture);
                    result = true;
                }
                catch
                {
                    result = false;
                }
            }

            return result;
        }

        public static bool Phone_ValidateInputData(List<KeyValuePair<string, string>> values)
        {
            // Only "clientPhone" is read. The second argument is passed to Phone.IsValid
            // unchanged.
            return DRADELIN.Validator.Phone.IsValid(GetVal(values, "clientPhone"), "7");
        }

        /// <summary>
        /// Accepts the first document kind whose rules pass: an RF passport, then an RB passport,
        /// then a residence-permit number. Each needs a date that passes Tools.DateValid.
        /// </summary>
        protected static bool Cbrf_ValidateInputData(List<KeyValuePair<string, string>> values)
        {
            string series = Validator.GetVal(values, "series").Trim();
            string number = Validator.GetVal(values, "number").Trim();
            string date = Validator.GetVal(values, "date").Trim();

            bool result = false;
            // Разбор паспорта РФ
            if (DRADELIN.Validator.Passport.RF.ValidateSeria(series) && DRADELIN.Validator.Passport.RF.ValidateNumber(number) && DRADELIN.Validator.Tools.DateValid(date))
            {
                result = true;
            }
            // Разбор паспорта РБ
            else if (DRADELIN.Validator.Passport.RB.ValidateSeria(series) && DRADELIN.Validator.Passport.RB.ValidateNumber(number) && DRADELIN.Validator.Tools.DateValid(date))
            {
                result = true;
            }
            // РВП
            else if (DRADELIN.Validator.Passport.PassportResidence.ValidateNumber(number) && DRADELIN.Validator.Tools.DateValid(date))
            {
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Выполняем первичную валидацию входных данных
        /// </summary>
        public static bool ValidateInputData(List<KeyValuePair<string, string>> values, string function)
        {
            var result = false;

            switch (function)
            {

                case "ximera":
                case "ins" :
                    {
                        // The || chain stops at the first passing check.
                        // Gibdd_Vin_ValidateInputData, which can rewrite the "vin" entry, runs
                        // only when the phone, person and driver checks all fail.
                        result =     Phone_ValidateInputData(values)
                                  || FSSP_Ind_ValidateInputData(values)
                                  || Gibdd_Driver_ValidateInputData(values)
                                  || Gibdd_Vin_ValidateInputData(values);
                    }
                    break;

                
                case "vin_wanted.i-gibdd.ru":
                case "vin_restrict.i-gibdd.ru":
                case "vin_dtp.i-gibdd.ru":
                case "vin_wanted.my-gibdd.ru":
                case "vin_restrict.my-gibdd.ru":
                case "vin_dtp.my-gibdd.ru": 
                    // These sources are accepted without looking at the values.
                    result = true;
                    break;



                case "encumbrance.fedresurs.ru":
                case "vin.i-gibdd.ru":
                case "vin.my-gibdd.ru":
                case "vin.gibdd.ru":
                case "vin_wanted.gibdd.ru":
                case "vin_restrict.gibdd.ru":
                case "vin_dtp.gibdd.ru":
                    // These sources all share the VIN-or-body/chassis rule. It can normalise the
                    // "vin" entry in the caller's list.
                    result = Gibdd_Vin_ValidateInputData(values);
                    break;

                

                case "fines.i-gibdd.ru":
                case "fines.gibdd.ru":
                    result = Gibdd_Fines_ValidateInputData(values);
                    break;

                

                case "driver.i-gibdd.ru":
                case "driver.gibdd.ru":
                    result = Gibdd_Driver_ValidateInputData(values);
                    break;

                


                case "vin.auto.ru":
                    result = AutoRU_Vin_ValidateInputData(values);
                    break;

                case "vin.reestr-zalogov.ru":
                    result = ReestrZalogov_Vin_ValidateInputData(values);
                    break;

                // The ":client" and ":owner" suffixes select the same rule as the bare name.
                case "person.reestr-zalogov.ru":
                case "person.reestr-zalogov.ru:client":
                case "person.reestr-zalogov.ru:owner":
                    result = ReestrZalogov_Person_ValidateInputData(values);
                    break;

                case "dover.reestr-dover.ru":
                    result = Dover_ReestrDover_ValidateInputData(values);
                    break;

                

                

                case "vin.avtokod.mos.ru":
                    result = AvtoKod_Vin_ValidateInputData(values);
                    break;

                

                case "bankrot.fedresurs.ru":
                case "bankrot.fedresurs.ru:client":
                case "bankrot.fedresurs.ru:owner":
                    // Bankruptcy lookups, in every variant, are accepted without checks.
                    result = true;
                    break;

                case "kad.arbitr.ru":
                    // Accepted without checks. Arbitr_INN_ValidateInputData is not called for this
                    // source.
                    result = true;
                    break;

                case "inn.nalog.ru":
                case "inn.nalog.ru:client":
                case "inn.nalog.ru:owner":
                    result = Nalog_INN_ValidateInputData(values);
                    break;

                case "ind.fssp.ru":
                case "ind.fssp.ru:client":
                case "ind.fssp.ru:owner":

                case "search.fssp.ru":
                case "search.fssp.ru:client":
                case "search.fssp.ru:owner":

                case "crime.fssp.ru":
                case "crime.fssp.ru:client":
                case "crime.fssp.ru:owner":
                    // All three FSSP sources, in every suffix variant, need the same name and
                    // birth-date set.
                    result = FSSP_Ind_ValidateInputData(values);
                    break;

                case "fms.gov.ru":
                case "fms.gov.ru:client":
                case "fms.gov.ru:owner":
                    result = GOV_FMS_ValidateInputData(values);
                    break;

                case "terror.fedsfm.ru":
                case "terror.fedsfm.ru:client":
                case "terror.fedsfm.ru:owner":
                    result = FEDSFM_Terror_ValidateInputData(values);
                    break;

                case "notary.notariat.ru":
                    result = Notariat_Notarius_ValidateInputData(values);
                    break;

                case "osago.rsa.ru":
                    result = RSA_Osago_ValidaInputData(values);
                    break;

                case "cbrf.belvoro.ru":
                case "cbrf.belvoro.ru:client":
                case "cbrf.belvoro.ru:owner":
                    // Any variant runs the passport, RB or residence-permit cascade.
                    result = Cbrf_ValidateInputData(values);
                    break;
            }


            return result;
        }

    }
}
