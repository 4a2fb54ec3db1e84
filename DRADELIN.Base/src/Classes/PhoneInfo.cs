/*
 * Stores one phone entry: a title, a comment, the raw text as entered and a parsed number. Setting
 * OriginalPhone or International re-parses through FixPhone, so Phone always reflects the latest
 * pair of values. Display forms such as formatted, masked and clearing are computed on each read
 * from Phone by PhoneNumberUtils. Validity needs a successful parse and non-empty input. ToDto and
 * FromDto map the entry to and from PhoneDto, masking the displayed number below full permission.
 */
using System;
using LANBEREX.Fields;
using JetBrains.Annotations;
using Newtonsoft.Json;
using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Utils;
using DRADELIN.Phone;
using DRADELIN.Validator;
using DRADELIN.Validator.Utils;

namespace DRADELIN.Base.Classes
{
    [Serializable]
    public class PhoneInfo : JsonObject
    {
        public const string ClassDescriptionConst = "Номер телефона";
        [JsonProperty]
        public string Title { get; set; } = "";

        [JsonProperty]
        public string Comment = "";

        /// <summary>
        /// Newtonsoft writes this private field under the name "International". On deserialization
        /// the field is set directly, so FixPhone does not run; Phone is restored from its own JSON
        /// entry.
        /// </summary>
        [JsonProperty(nameof(International))]
        private bool _international;

        [JsonIgnore]
        public bool International
        {
            get { return _international; }
            // Every assignment re-parses, even if the value is unchanged.
            set
            {
                _international = value;
                FixPhone(); 
            }
        }

        /// <summary>
        /// Two entries are equal when their comments and parsed numbers match; Title and
        /// International are ignored. Two unparsed entries (both Phone null) compare as equal when
        /// their comments match.
        /// </summary>
        public override bool CompareTo(JsonObject other)
        {
            if (other is PhoneInfo comparePhone)
            {
                if (Comment == comparePhone.Comment)
                {
                    return Phone?.Number == comparePhone.Phone?.Number;
                }

                return false;
            }
            return false;
        }

        [JsonProperty] [CanBeNull]
        public DRADELIN.Phone.PhoneNumber? Phone { get; protected set; }

        [JsonProperty] [JetBrains.Annotations.CanBeNull]
        private string _originalPhone = "";

        [JsonIgnore]
        public string OriginalPhone
        {
            get => _originalPhone;
            set
            {
                _originalPhone = value;
                FixPhone();
            }
        }

        private void FixPhone()
        {
            // The result depends on both inputs, so whichever setter runs last leaves Phone
            // consistent with both values.
            Phone = PhoneNumberExtensions.CreatePhoneNumber(OriginalPhone, International);
        }

        /// <summary>
        /// Нормальный номер телефона для калл-центров
        /// </summary>
        [JsonIgnore]
        public string FormattedPhoneForRecall
        {
            get
            {
                // International numbers are returned in clearing form unchanged.
                if (International) return ClearingPhone;

                var clearingPhone = ClearingPhone;

                if (!string.IsNullOrEmpty(clearingPhone))
                {
                    // Eleven digits lose the first one and ten digits gain a leading "8":
                    // "89161234567" gives "9161234567", and "9161234567" gives "89161234567".
                    // Other lengths pass through unchanged.
                    if (clearingPhone.Length == 11)
                        clearingPhone = clearingPhone.Substring(1, clearingPhone.Length - 1);
                    else if (clearingPhone.Length == 10)
                        clearingPhone = "8" + clearingPhone;
                }

                return clearingPhone;
            }
        }

        [JsonIgnore]
        public string FormattedPhone => PhoneNumberUtils.ToFormatedNumber(Phone, International);

        [JsonIgnore]
        public string MaskedPhone => PhoneNumberUtils.ToMaskedNumber(Phone, International);

        [JsonIgnore]
        public string ClearingPhone => PhoneNumberUtils.ToClearingNumber(Phone, International);

        /// <summary>
        /// An empty clearing number gives 0; otherwise the value comes from the GetLong extension,
        /// called with -1.
        /// </summary>
        [JsonIgnore]
        public long PhoneAsNumber => !string.IsNullOrEmpty(ClearingPhone)
            ? ClearingPhone.GetLong(-1)
            : 0;

		public override ObjectWarningState WarningState => ObjectWarningState.Normal;

        /// <summary>
        /// Setting OriginalPhone also re-parses Phone. Comment and International keep their values.
        /// </summary>
        public override void Clear()
        {
            Title = "";
            OriginalPhone = "";
        }

        public override bool Remove(System.Data.SqlClient.SqlTransaction tran = null)
        {
            Clear();
            return true;
        }

        public override string ToString()
        {
            var phone = FormattedPhone;

            // When formatting yields nothing, for example because the input did not parse, the raw
            // input is shown instead.
            if(string.IsNullOrEmpty(phone))
                phone = OriginalPhone;

            return phone;
        }

        /// <summary>
        /// Always false, so a phone entry never counts as fully completed.
        /// </summary>
        public override bool IsFullyCompleted => false;

        public override string ClassDescription => ClassDescriptionConst;

        public override string ShortValue => Title + " " + MaskedPhone;

        public override bool IsEmpty => string.IsNullOrEmpty(OriginalPhone);

        public override bool IsValid => Phone != null && !IsEmpty;

        public override void SetFieldsValues(FieldGroup group)
        {
   
        }

        public override FieldGroup GetFieldsValues()
        {
         return null;
        }


        public PhoneDto ToDto(CommonPermitionLevels level)
        {
            return new PhoneDto()
            {
                Title = Title,
                OriginalPhone = OriginalPhone,
                DisplayPhone = CommonPermitionLevels.Full > level ? MaskedPhone : FormattedPhone,
                Comment = Comment,
                IsInternational = International
            };
        }

        public static PhoneInfo FromDto(PhoneDto phone)
        {
            PhoneInfo item = null;
            // A null DTO gives a null PhoneInfo.
            if (phone != null)
            {
                // OriginalPhone and International each trigger FixPhone; since the second call
                // sees both values, the final Phone is right whatever their order.
                item = new PhoneInfo()
                {
                    Title = phone.Title,
                    OriginalPhone = phone.OriginalPhone,
                    Comment = phone.Comment,
                    International = phone.IsInternational
                };
            }

            return item;
        }


    }
}
