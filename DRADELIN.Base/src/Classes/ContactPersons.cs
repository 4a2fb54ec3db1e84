/*
 * Models contact persons as links to clients: each ContactPerson keeps the client's code, display
 * name and first phone, plus a free-text type and extra info. ContactPerson converts to and from
 * ContactPersonDto, mapping the phone at a given permission level and copying the other fields.
 * ContactPersons and OldContactPersons wrap a list in a JsonObject that summarizes itself by item
 * count; only ContactPersons converts whole lists to and from DTOs. Reading Client loads the
 * client from the database by ClientCode, while setting it only copies values.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using OBBELOR.Libs;
using LANBEREX.Fields;
using Newtonsoft.Json;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Validator;

namespace DRADELIN.Base.Classes
{
    [Serializable]
    public class ContactPerson
    {
        /// <summary>
        /// Defaults avoid nulls on a fresh instance; -1 is the code the Client setter uses when no
        /// client is given.
        /// </summary>
        [JsonProperty("ClientCode")]
        public long ClientCode { get; set; } = -1;

        [JsonProperty("ClientName")]
        public string ClientName { get; set; } = "";

        [JsonProperty("FirstPhone")]
        public PhoneInfo FirstPhone { get; set; } = new PhoneInfo();

        [JsonProperty("Type")]
        public string Type { get; set; } = "";

        [JsonProperty("AddInfo")]
        public string AddInfo { get; set; } = "";

        [JsonIgnore]
        public string TypeFirstPart
        {
            get
            {
                var result = Type;
                // Only the text before the first "/" is kept and trimmed, e.g. "Director / Owner"
                // gives "Director"; without a slash Type is returned untrimmed.
                var pos = result.IndexOf("/");
                if (pos > -1)
                {
                    result = result.Substring(0, pos).Trim();
                }

                return result;
            }
        }

        [JsonIgnore]
        public ClientInfo Client
        {
            // Each read performs a fresh lookup through GetClient with no caching.
            get => GetClient();
            set
            {
                // A null client resets the code to -1, the name to empty and the phone to a new
                // PhoneInfo.
                ClientCode = value?.ID ?? -1;
                ClientName = value?.DisplayName ?? "";
                FirstPhone = value?.Phones?.FirstPhone ?? new PhoneInfo();
            }
        }

        public ClientInfo GetClient(System.Data.IDbTransaction transaction = null)
        {
            // Uses the supplied transaction or lets the helper open its own.
            return TransactionHelper.InTransaction(t => new ClientItemsFactory().GetById(this.ClientCode, t), transaction);
        }

        public ContactPersonDto ToDto(CommonPermitionLevels level)
        {
            return new ContactPersonDto
            {
                ClientCode = this.ClientCode,
                ClientName = this.ClientName,
                FirstPhone = this.FirstPhone.ToDto(level),
                Type = this.Type,
                AddInfo = this.AddInfo
            };
        }

        public static ContactPerson FromDto(ContactPersonDto contactPerson)
        {
            ContactPerson result = null;
            // A null DTO yields null, and ContactPersons.FromDto keeps such nulls in its list.
            if (contactPerson != null)
            {
                result = new ContactPerson
                {
                    ClientCode = contactPerson.ClientCode,
                    ClientName = contactPerson.ClientName,
                    FirstPhone = PhoneInfo.FromDto(contactPerson.FirstPhone),
                    Type = contactPerson.Type,
                    AddInfo = contactPerson.AddInfo
                };
            }
            return result;
        }
    }
    
    /// <summary>
    /// The same count-based list wrapper for OldContactPerson items, with no DTO conversion.
    /// </summary>
    public class OldContactPersons : JsonObject
    {
        public override ObjectWarningState WarningState => ObjectWarningState.Normal;

        public List<OldContactPerson> List
        {
            get => _list;
            set
            {
                // Refills the same readonly list; a null value leaves it empty.
                _list.Clear();
                if (value != null)
                    _list.AddRange(value);
            }
        }

        [JsonIgnore] private readonly List<OldContactPerson> _list = new List<OldContactPerson>();
        public const string ClassDescriptionConst = "Контактные лица";
        private const string Delimiter = "_";
        public const string ListFC = "ContactPersons_List";

        public override void Clear()
        {
            // Goes through the List setter, so the existing instance is emptied rather than
            // replaced.
            List = new List<OldContactPerson>();
        }

        public override string ClassDescription => ClassDescriptionConst;

        public override string ShortValue => string.Format("{0}", List.Count);

        public override bool IsEmpty => 0 >= List.Count;

        public override bool Remove(SqlTransaction tran = null)
        {
            // Works only in memory and always reports success.
            Clear();
            return true;
        }

        public override bool IsValid => true;

        public override bool IsFullyCompleted => false;

        public override void SetFieldsValues(FieldGroup group)
        {
          
		}

        public override FieldGroup GetFieldsValues()
        {
            return null;
        }
    }

    public class ContactPersons : JsonObject
    {
        public override ObjectWarningState WarningState => ObjectWarningState.Normal;

        public List<ContactPerson> List
        {
            get => _list;
            set
            {
                // Refills the same readonly list instance; a null value leaves it empty.
                _list.Clear();
                if (value != null)
                    _list.AddRange (value);
            }
        }

        [JsonIgnore] private readonly List<ContactPerson> _list = new List<ContactPerson>();
        public const string ClassDescriptionConst = "Контактные лица";
        private const string Delimiter = "_";
        public const string ListFC = "ContactPersons_List";

        public override void Clear()
        {
            // Goes through the List setter, so the existing instance is emptied rather than
            // replaced.
            List = new List<ContactPerson>();
        }

        public override string ClassDescription => ClassDescriptionConst;

        public override string ShortValue => string.Format("{0}", List.Count);

        public override bool IsEmpty => 0 >= List.Count;

        public override bool Remove(SqlTransaction tran = null)
        {
            // Works only in memory and always reports success.
            Clear();
            return true;
        }

        public override bool IsValid => true;

        public override bool IsFullyCompleted => false;

        public override void SetFieldsValues(FieldGroup group)
        {

        }

        /// <summary>
        /// No field group is produced; SetFieldsValues above likewise does nothing.
        /// </summary>
        public override FieldGroup GetFieldsValues()
        {
            return null;
        }

        public List<ContactPersonDto> ToDto(CommonPermitionLevels level)
        {
            var result = new List<ContactPersonDto>();

            // An empty list gives an empty DTO list, never null.
            if (this.List != null && this.List.Count > 0)
            {
                result = this.List.Select(x => x.ToDto(level)).ToList();
            }

            return result;
        }

        public static ContactPersons FromDto(List<ContactPersonDto> contactPersons)
        {
            var result = new ContactPersons();

            // A null or empty input gives a ContactPersons with an empty List.
            if (contactPersons != null && contactPersons.Count > 0)
            {
                result.List = contactPersons.Select(x => ContactPerson.FromDto(x)).ToList();
            }

            return result;
        }
    }
}
