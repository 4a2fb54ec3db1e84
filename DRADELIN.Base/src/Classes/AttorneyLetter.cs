/*
 * Holds the details of a power of attorney (series, date, registry number, validity term, notary
 * and acting notary) and moves them between the object and a FieldGroup used for form input.
 * GetFieldsValues builds one field per property and tags it with a public *FC code constant.
 * SetFieldsValues reads fields back by the same codes, so a code has to be changed only in its
 * constant. IsValid passes each property to the matching DRADELIN.Validator.AttorneyLetter check,
 * while IsEmpty and ShortValue summarise the current values.
 */
using LANBEREX.Fields;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using OBBELOR.Libs;
using DRADELIN.Validator;

namespace DRADELIN.Base.Classes
{
    /// <summary>
    /// Доверенность
    /// </summary>
    public class AttorneyLetter : JsonObject
    {
        private const string Delimiter = "_";
        /// <summary>
        /// These codes are shared by GetFieldsValues and SetFieldsValues; an incoming field whose
        /// Code matches none of them is ignored.
        /// </summary>
        public const string SeriesNumberFC = "AttorneyLetter_SeriesNumber";
        public const string DateFC = "AttorneyLetter_Date";
        public const string RegistryNumberFC = "AttorneyLetter_RegistryNumber";
        public const string ValidityFC = "AttorneyLetter_Validity";
        public const string NotaryNameFC = "AttorneyLetter_NotaryName";
        public const string NotaryEONameFC = "AttorneyLetter_NotaryEOName";

        /// <summary>
        /// Серия
        /// </summary>
        public string SeriesNumber { get; set; } = "";

        /// <summary>
        /// Дата
        /// </summary>
        public DateTime? Date { get; set; }

        /// <summary>
        /// Реестровый номер
        /// </summary>
        public string RegistryNumber { get; set; } = "";

        /// <summary>
        /// Срок действия
        /// </summary>
        public string Validity { get; set; } = "";

        /// <summary>
        /// Нотариус
        /// </summary>
        public string NotaryName { get; set; } = "";

        /// <summary>
        /// Временный Нотариус
        /// </summary>
        public string NotaryEOName { get; set; } = "";

        /// <summary>
        /// Состояние предупреждения объекта
        /// </summary>
        public override ObjectWarningState WarningState
        {
            // The object never raises a warning, whatever its contents.
            get { return ObjectWarningState.Normal; }
        }

        /// <summary>
        /// Strings go back to empty rather than null and the date to null, which is the state a new
        /// instance starts in.
        /// </summary>
        public override void Clear()
        {
            SeriesNumber = "";
            Date = null;
            RegistryNumber = "";
            Validity = "";
            NotaryName = "";
            NotaryEOName = "";
        }

        /// <summary>
        /// The transaction is not used; removal only clears the values in memory and always reports
        /// success.
        /// </summary>
        public override bool Remove(SqlTransaction tran = null)
        {
            Clear();
            return true;
        }

        public override string ClassDescription
        {
            get { return ClassDescriptionConst; }
        }
        public const string ClassDescriptionConst = "Доверенность";
        public override string ShortValue
        {
            get
            {
                // With RegistryNumber "77/1-н" and a date set, the result is "77/1-н от " followed
                // by the date as dd.MM.yyyy. Without a date only the registry number is returned,
                // and an empty registry number then gives an empty string.
                var dateStr = Date.HasValue ? $" от {Date:dd.MM.yyyy}" : "";
                return $"{RegistryNumber}{dateStr}";
            }
        }

        public override bool IsEmpty
        {
            get
            {
                // True only when every string is null or empty and the date is either missing or
                // not later than DateTime2.MinSystemDate, so a placeholder minimum date still
                // counts as empty.
                return
                    string.IsNullOrEmpty(SeriesNumber)
                && (!Date.HasValue || DateTime2.MinSystemDate >= Date.Value)
                && string.IsNullOrEmpty(RegistryNumber)
                && string.IsNullOrEmpty(Validity)
                && string.IsNullOrEmpty(NotaryName)
                && string.IsNullOrEmpty(NotaryEOName);
            }
        }

        public override bool IsValid
        {
            get
            {
                // All six validators must pass; && stops at the first one that fails, so the later
                // checks do not run.
                return DRADELIN.Validator.AttorneyLetter.ValidateSeriesNumber(SeriesNumber)
                    && DRADELIN.Validator.AttorneyLetter.ValidateDate(Date)
                    && DRADELIN.Validator.AttorneyLetter.ValidateRegistryNumber(RegistryNumber)
                    && DRADELIN.Validator.AttorneyLetter.ValidateValidity(Validity)
                    && DRADELIN.Validator.AttorneyLetter.ValidateNotaryName(NotaryName)
                    && DRADELIN.Validator.AttorneyLetter.ValidateNotaryEOName(NotaryEOName);
            }
        }

        public override bool IsFullyCompleted
        {
            get { return false; }
        }

        /// <summary>
        /// Applies only the fields present in the group. Properties whose codes are absent keep
        /// their current values, and a null group or a null field list leaves the object untouched.
        /// </summary>
        public override void SetFieldsValues(FieldGroup group)
        {
            if (group == null || group.Fields == null)
            {
                return;
            }

            foreach (var field in group.Fields)
            {
                // Every value is trimmed before it is stored or parsed, so surrounding spaces from
                // input never reach the properties.
                var tmp = field.Value.Trim();

                switch(field.Code)
                {
                    case SeriesNumberFC:
                        SeriesNumber = tmp;
                        break;
                    case DateFC:
                        DateTime d;
                        // DateTime.TryParse uses the current culture; an empty or unparseable
                        // value clears the date instead of keeping the old one.
                        if(DateTime.TryParse(tmp, out d))
                        {
                            Date = d;
                        }
                        else
                        {
                            Date = null;
                        }
                        break;
                    case RegistryNumberFC:
                        RegistryNumber = tmp;
                        break;
                    case ValidityFC:
                        Validity = tmp;
                        break;
                    case NotaryNameFC:
                        NotaryName = tmp;
                        break;
                    case NotaryEONameFC:
                        NotaryEOName = tmp;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the input form in a fixed order. Every field except the acting notary is marked
        /// required, and the two notary fields get Size 2.
        /// </summary>
        public override FieldGroup GetFieldsValues()
        {
            // Класс объекта
            var result = new FieldGroup { Title = ClassDescription };

            var item = new Field("Серия", SeriesNumber)
            {
                Code = SeriesNumberFC,
                FieldType = "input",
                Lng = "ru",
                Size = 1,
                IsRequired = true
            };
            result.Fields.Add(item);

            // A missing date, or one equal to DateTime2.MinSystemDate, is shown as an empty
            // string. Other dates use Config.DefaultDateFormat, which must be a format
            // DateTime.TryParse accepts in the current culture for the value to survive a round
            // trip through SetFieldsValues.
            item = new Field("Дата", (Date.HasValue && Date.Value != DateTime2.MinSystemDate) ? Date.Value.ToString(Config.DefaultDateFormat) : "")
            {
                Code = DateFC,
                FieldType = "date-string",
                Lng = "ru",
                Size = 1,
                IsRequired = true
            };
            result.Fields.Add(item);

            // The Validator string names two members by the assembly-qualified name of
            // DRADELIN.Validator.AttorneyLetter plus "_ValidateRegistryNumber" and
            // "_FormatRegistryNumber", joined by "|". Renaming or moving that class changes this
            // string.
            item = new Field("Реестровый номер", RegistryNumber)
            {
                Code = RegistryNumberFC,
                FieldType = "input",
                Lng = "ru",
                Size = 1,
                Validator = typeof(DRADELIN.Validator.AttorneyLetter).AssemblyQualifiedName + "_ValidateRegistryNumber|"
                    + typeof(DRADELIN.Validator.AttorneyLetter).AssemblyQualifiedName + "_FormatRegistryNumber",
                LFOV = false,
                IsRequired = true
            };
            result.Fields.Add(item);

            item = new Field("Срок", Validity)
            {
                Code = ValidityFC,
                FieldType = "input",
                Lng = "ru",
                Size = 1,
                IsRequired = true
            };
            result.Fields.Add(item);

            item = new Field("Нотариус", NotaryName)
            {
                Code = NotaryNameFC,
                FieldType = "input",
                Lng = "ru",
                Size = 2,
                IsRequired = true
            };
            result.Fields.Add(item);

            item = new Field("ВРИО нотариуса", NotaryEOName)
            {
                Code = NotaryEONameFC,
                FieldType = "input",
                Lng = "ru",
                Size = 2,
                IsRequired = false
            };
            result.Fields.Add(item);
            return result;
        }
    }
}
