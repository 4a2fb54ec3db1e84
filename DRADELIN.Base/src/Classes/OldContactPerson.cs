/*
 * Holds one contact's name, type and phone as plain text and exchanges them with a three-field
 * FieldGroup. GetFieldsValues emits the fields tagged with NameFC, TypeFC and PhoneFC.
 * SetFieldsValues reads a group back by the same codes, trimming each value. Clear and Remove
 * blank all three values, and IsEmpty, IsValid, ShortValue and CompareTo read them as they
 * currently stand.
 */
using System;
using LANBEREX.Fields;
using System.Data.SqlClient;
using Newtonsoft.Json;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Validator;

namespace DRADELIN.Base.Classes
{
    /// <summary>
    /// Flat contact person with free-text name, type and phone, edited through a field group.
    /// </summary>
    public class OldContactPerson : JsonObject
    {
        public override ObjectWarningState WarningState => ObjectWarningState.Normal;

        private const string Delimiter = "_";
        public string Name { get; set; } = "";
        public string Type { get; set; } = "";
        public string Phone { get; set; } = "";
        /// <summary>
        /// Each code must appear identically in GetFieldsValues and in the switch of
        /// SetFieldsValues, or that property stops round-tripping.
        /// </summary>
        public const string NameFC = "ContactPerson_Name";
        public const string TypeFC = "ContactPerson_Type";
        public const string PhoneFC = "ContactPerson_Phone";

        public const string ClassDescriptionConst = "Контактное лицо";

        public override void Clear()
        {
            Name = "";
            Type = "";
            Phone = "";
        }

        /// <summary>
        /// Equal only to another OldContactPerson with identical name, type and phone.
        /// </summary>
        public override bool CompareTo(JsonObject other)
        {
            if (other is OldContactPerson contactPerson)
            {
                // String == is ordinal and case-sensitive. Values set through SetFieldsValues are
                // trimmed, so surrounding spaces typed in the form do not make two contacts
                // differ.
                return this.Name == contactPerson.Name && this.Type == contactPerson.Type && this.Phone == contactPerson.Phone;
            }
            return false;
        }

        public override bool Remove(SqlTransaction tran = null)
        {
            Clear();
            return true;
        }

        public override string ClassDescription => ClassDescriptionConst;

        /// <summary>
        /// For example, Name "Anna" and Phone "123" give "Anna, 123"; Type is not shown.
        /// </summary>
        public override string ShortValue => Name + ", " + Phone;

        /// <summary>
        /// A value holding only spaces counts as non-empty here, although values arriving through
        /// SetFieldsValues have already been trimmed to empty.
        /// </summary>
        public override bool IsEmpty => string.IsNullOrEmpty(Name) && string.IsNullOrEmpty(Type) && string.IsNullOrEmpty(Phone);

        /// <summary>
        /// All three fields must pass validation, matching their required flags in the field group.
        /// </summary>
        public override bool IsValid => DRADELIN.Validator.ContactPerson.ValidateName(Name) && DRADELIN.Validator.ContactPerson.ValidateType(Type) && DRADELIN.Validator.ContactPerson.ValidatePhone(Phone);

        public override bool IsFullyCompleted => false;

        public override void SetFieldsValues(FieldGroup group)
        {
            // A missing group or field list leaves the contact unchanged.
            if (group == null || group.Fields == null)
                return;
            foreach (Field field in group.Fields)
            {
                // Values are trimmed, so a field whose Value is null throws.
                var value = field.Value.Trim();
                // Unknown codes are skipped, and properties whose code is absent keep their old
                // values.
                switch (field.Code)
                {
                    case NameFC:
                        Name = value;
                        break;
                    case TypeFC:
                        Type = value;
                        break;
                    case PhoneFC:
                        Phone = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Field codes here must match the constants read in SetFieldsValues.
        /// </summary>
        public override FieldGroup GetFieldsValues()
        {
            var group = new FieldGroup();
            group.Title = ClassDescription;

            // Name comes first and is marked required, like Type and Phone after it.
            Field field = new Field("ФИО", Name);
            field.Code = NameFC;
            field.FieldType = "input";
            field.Lng = "ru";
            field.Size = 2;
            field.IsRequired = true;
            group.Fields.Add(field);

            field = new Field("Тип", Type);
            field.Code = TypeFC;
            field.FieldType = "input";
            field.Lng = "ru";
            field.Size = 1;
            field.IsRequired = true;
            group.Fields.Add(field);

            field = new Field("Телефон", Phone);
            field.Code = PhoneFC;
            field.FieldType = "phone-string";
            field.Lng = "ru";
            field.Size = 1;
            field.IsRequired = true;
            group.Fields.Add(field);

            return group;
        }
    }
}
