/*
 * Holds a client's workplace and moves it between the object and an editing form. GetFieldsValues
 * builds a FieldGroup with one field per property, each tagged with one of the FC code constants.
 * SetFieldsValues walks a returned group and routes each trimmed value back by its code, with the
 * address travelling as JSON text. Clear and Remove reset all six properties to their initial
 * defaults. IsEmpty, IsValid and CompareTo judge the current values.
 */
using System;
using System.Data.SqlClient;
using LANBEREX.Fields;
using Newtonsoft.Json;
using DRADELIN.Validator;

namespace DRADELIN.Base.Classes
{
    /// <summary>
    /// Client's workplace, edited through a field group whose codes map back to the properties in
    /// SetFieldsValues.
    /// </summary>
    public class JobPlace : JsonObject
    {
        public override ObjectWarningState WarningState
        {
            get { return ObjectWarningState.Normal; }
        }

        private const string Delimiter = "_";
        public string CompanyName { get; set; } = "";
        /// <summary>
        /// The address starts as a blank object, but the setter and JSON deserialization can still
        /// leave it null, which IsEmpty and IsValid both allow for.
        /// </summary>
        public Address CompanyAddress { get; set; }= new Address();
        public string WorkingPhone { get; set; } = "";
        public string WorkingPeriodLength { get; set; } = "";
        public string Position { get; set; } = "";
        public string Industry { get; set; } = "";
        /// <summary>
        /// These codes are the only link between the fields emitted by GetFieldsValues and the
        /// cases in SetFieldsValues. Changing a value on one side alone makes that property stop
        /// updating.
        /// </summary>
        public const string CompanyNameFC = "JobPlace_CompanyName";
        public const string CompanyAddressFC = "JobPlace_CompanyAddress";
        public const string WorkingPhoneFC = "JobPlace_WorkingPhone";
        public const string WorkingPeriodLengthFC = "JobPlace_WorkingPeriodLength";
        public const string PositionFC = "JobPlace_Position";
        public const string IndustryFC = "JobPlace_Industry";

        public const string ClassDescriptionConst = "Место работы";

        public override void Clear()
        {
            // Reset to the same values the property initializers use, so a cleared job place
            // reports IsEmpty as true.
            CompanyName = "";
            CompanyAddress = new Address();
            WorkingPhone = "";
            WorkingPeriodLength = "";
            Position = "";
            Industry = "";
        }

        /// <summary>
        /// The address is compared with ==, so equality of two addresses depends on how Address
        /// defines that operator.
        /// </summary>
        public override bool CompareTo(JsonObject other)
        {
            JobPlace jobPlace;
            // A null argument or an object of another type fails this cast, and the method returns
            // false.
            if ((jobPlace = other as JobPlace) != null)
            {
                // The text fields use ordinal, case-sensitive string comparison. For example,
                // "Driver" and "driver" count as different.
                return this.CompanyName == jobPlace.CompanyName && this.CompanyAddress == jobPlace.CompanyAddress
                    && this.WorkingPhone == jobPlace.WorkingPhone && this.WorkingPeriodLength == jobPlace.WorkingPeriodLength
                    && this.Position == jobPlace.Position && this.Industry == jobPlace.Industry;
            }
            return false;
        }

        public override bool Remove(SqlTransaction tran = null)
        {
            Clear();
            return true;
        }

        public override string ClassDescription
        {
            get { return ClassDescriptionConst; }
        }

        public override string ShortValue
        {
            // For example, CompanyName "Alpha" and Position "Driver" give "Alpha, Driver". With
            // both empty the result is ", ".
            get { return CompanyName + ", " + Position; }
        }

        public override bool IsEmpty
        {
            get
            {
                // A null address counts as empty.
                return string.IsNullOrEmpty(CompanyName) && (CompanyAddress == null || CompanyAddress.IsEmpty)
                    && string.IsNullOrEmpty(WorkingPhone) && string.IsNullOrEmpty(WorkingPeriodLength)
                    && string.IsNullOrEmpty(Position) && string.IsNullOrEmpty(Industry);
            }
        }

        public override bool IsValid
        {
            get
            {
                // A null address makes the whole job place invalid.
                return DRADELIN.Validator.JobPlace.ValidateCompanyName(CompanyName) && CompanyAddress != null
                    && CompanyAddress.IsValid && DRADELIN.Validator.JobPlace.ValidateWorkingPhone(WorkingPhone)
                    && DRADELIN.Validator.JobPlace.ValidateWorkingPeriodLength(WorkingPeriodLength)
                    && DRADELIN.Validator.JobPlace.ValidatePosition(Position) && DRADELIN.Validator.JobPlace.ValidateIndustry(Industry);
            }
        }

        public override bool IsFullyCompleted
        {
            get { return false; }
        }

        public override void SetFieldsValues(FieldGroup group)
        {
            // A missing group or field list leaves every property unchanged.
            if (group == null || group.Fields == null)
                return;
            foreach (Field field in group.Fields)
            {
                // Every value is trimmed before use, so a field whose Value is null throws here.
                var value = field.Value.Trim();
                // Codes that match no case are ignored, and properties whose code is absent from
                // the group keep their current values, so a partial group updates only what it
                // carries.
                switch (field.Code)
                {
                    case CompanyNameFC:
                        CompanyName = value;
                        break;
                    case CompanyAddressFC:
                        // The address field holds JSON; empty text gives a new blank address.
                        CompanyAddress = string.IsNullOrEmpty(value)
                            ? new Address()
                            : JsonConvert.DeserializeObject<Address>(value);
                        break;
                    case WorkingPhoneFC:
                        WorkingPhone = value;
                        break;
                    case WorkingPeriodLengthFC:
                        WorkingPeriodLength = value;
                        break;
                    case PositionFC:
                        Position = value;
                        break;
                    case IndustryFC:
                        Industry = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Field codes must match the constants read in SetFieldsValues, or edits are lost on the
        /// round trip.
        /// </summary>
        public override FieldGroup GetFieldsValues()
        {
            var group = new FieldGroup();
            group.Title = ClassDescription;

            // Fields are appended in this order, which differs from the property order: the phone
            // comes before the address.
            Field field = new Field("Название организации", CompanyName);
            field.Code = CompanyNameFC;
            field.FieldType = "input";
            field.Lng = "ru";
            field.Size = 2;
            // Only the company name is flagged as required here, yet IsValid still runs a
            // validator on every property.
            field.IsRequired = true;
            group.Fields.Add(field);

            field = new Field("Телефон (рабочий)", WorkingPhone);
            field.Code = WorkingPhoneFC;
            field.FieldType = "phone-string";
            field.Lng = "ru";
            field.Size = 2;
            field.IsRequired = false;
            group.Fields.Add(field);

            // The address is sent as JSON and read back by SetFieldsValues through JsonConvert.
            field = new Field("Фактический адрес организации", JsonConvert.SerializeObject(CompanyAddress));
            field.Code = CompanyAddressFC;
            // This type string names the editor control used for the address.
            field.FieldType = "complex_XL.Base|Classes.Address,DRADELIN.Base.UI|Classes.Address.ctrlAddress";
            field.Lng = "ru";
            field.Size = 4;
            field.IsRequired = false;
            group.Fields.Add(field);

            field = new Field("Стаж", WorkingPeriodLength);
            field.Code = WorkingPeriodLengthFC;
            field.FieldType = "input";
            field.Lng = "ru";
            field.Size = 1;
            field.IsRequired = false;
            group.Fields.Add(field);

            field = new Field("Должность", Position);
            field.Code = PositionFC;
            field.FieldType = "input";
            field.Lng = "ru";
            field.Size = 3;
            field.IsRequired = false;
            group.Fields.Add(field);

            field = new Field("Отрасль организации", Industry);
            field.Code = IndustryFC;
            field.FieldType = "dict:user_dicts_company_industry";
            field.Lng = "ru";
            field.Size = 4;
            field.IsRequired = false;
            group.Fields.Add(field);

            return group;
        }
    }
}
