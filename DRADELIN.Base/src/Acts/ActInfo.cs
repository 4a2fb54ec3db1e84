/*
 * Wraps one act record as typed properties: each property reads or writes a named slot of the
 * underlying CoreValues record through base helpers, and some live in the record's Description and
 * MetaDescription fields. Photos, field groups and e-signatures are kept as JSON text. Each is
 * parsed on first read and cached in a private field. The display texts (title, state line) are
 * built from ActType, ActState and the stored timestamps. Filial is found in a static buffer that
 * is filled elsewhere.
 */
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using LANBEREX.Fields;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Utils.Enums;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Images.Dom;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Acts
{
    /// <summary>
    /// Flags lives only on this object; it is not written into any record slot.
    /// </summary>
    public class ActInfo : CoreValues, IImagesHolder, IFlags
    {
        /// <summary>
        /// Флаги
        /// </summary>
        public IEnumerable<FlagInfo> Flags { get; set; } = new List<FlagInfo>();

        public ActInfo(Item item) : base(item) { }

        /// <summary>
        /// Binds to the record with this id in the table given by ActItemsFactory.TableIdConst.
        /// </summary>
        public ActInfo(long id) : base(id, ActItemsFactory.TableIdConst) { }

        public override BaseObjectTypes BaseObjectType { get { return BaseObjectTypes.Act; } }

        public override string BaseObjectName
        {
            get
            {
                // Period acts get a fixed title. Every other type uses its display text, e.g. type
                // In with ItemID 42 gives "Акт приемки авто №42". An unknown type gives just "
                // №42", because ToBaseViewRepresentation returns an empty string.
                if (ActType == ActTypes.Period)
                {
                    return $"Акт осмотра №{ItemID}";
                }

                return $"{ActType.ToBaseViewRepresentation()} №{ItemID}";
            }
        }

        public bool HasNewDamages
        {
            get { return GetBoolPropertyValue("HasNewDamages"); }
            set { SetProperty("HasNewDamages", value); }
        }

        public bool SetRepairState
        {
            get { return GetBoolPropertyValue("SetRepairState"); }
            set { SetProperty("SetRepairState", value); }
        }
        /// <summary>
        /// Built from ItemID by a library formatting helper, not read from a stored slot.
        /// </summary>
        public string StringNumber { get { return OBBELOR.Libs.Text.Format.AppendZeroToNumber(ItemID); } }


        public long AutoId
        {
            get { return GetLongPropertyValue("autoId"); }
            set { SetProperty("autoId", value); }
        }

        public string AutoTitle
        {
            get { return GetStringPropertyValue("autoTitle"); }
            set { SetProperty("autoTitle", value); }
        }

        public long ContractId
        {
            get { return GetLongPropertyValue("dogId"); }
            set { SetProperty("dogId", value); }
        }

        public string ContractNumber
        {
            // Kept in the record's own Description field rather than in a named property slot.
            get { return (DBItem).Description; }
            set { (DBItem).Description = value; }
        }

        public string ClientFio
        {
            // Kept in the record's MetaDescription field.
            get { return (DBItem).MetaDescription; }
            set { (DBItem).MetaDescription = value; }
        }

        public long ClientId
        {
            get { return GetLongPropertyValue("clientId"); }
            set { SetProperty("clientId", value); }
        }

        public long UserId
        {
            get { return GetLongPropertyValue("userId"); }
            set { SetProperty("userId", value); }
        }

        public string UserName
        {
            // Addressed by the numeric property key 5L instead of a string name.
            get { return GetStringPropertyValue(5L); }
            set { SetProperty(5L, value); }
        }

        public long AdministrativeUserId
        {
            get
            {
                var administrativeUserId = GetLongPropertyValue("AdministrativeUserId");
                // Zero or negative means no administrative user was stored, so the act's own
                // UserId is returned; e.g. stored 0 with UserId 7 returns 7.
                return administrativeUserId > 0 ? administrativeUserId : UserId;
            }
            set { SetProperty("AdministrativeUserId", value); }
        }

        public string AdministrativeUserName
        {
            get
            {
                var administrativeUserName = GetStringPropertyValue("AdministrativeUserName");
                // Same fallback as AdministrativeUserId: an empty stored name yields UserName.
                return !string.IsNullOrEmpty(administrativeUserName) ? administrativeUserName :
                    UserName;
            }

            set { SetProperty("AdministrativeUserName", value); }
        }

        public DateTime SelectedTime
        {
            get { return GetDateTimePropertyValue("selectedTime"); }
            set { SetProperty("selectedTime", value); }
        }

        public DateTime StartedTime
        {
            get { return GetDateTimePropertyValue("startedTime"); }
            set { SetProperty("startedTime", value); }
        }

        public DateTime FinishedTime
        {
            get { return GetDateTimePropertyValue("finishedTime"); }
            set { SetProperty("finishedTime", value); }
        }

        public DateTime ClientTime
        {
            get { return GetDateTimePropertyValue("clientTime"); }
            set { SetProperty("clientTime", value); }
        }

        public DateTime PlannedTime
        {
            get { return GetDateTimePropertyValue("plannedTime"); }
            set { SetProperty("plannedTime", value); }
        }

        public string FullStateString
        {
            get
            {
                // Each state pairs a fixed phrase with the timestamp that matters for it. A state
                // not listed returns an empty string.
                switch (ActState)
                {
                    case ActStates.None:        return "ожидает заполнения";
                    case ActStates.Selected:    return "взят в работу, " + CommonTools.GetSmartTimeString(SelectedTime);
                    // Measured against DateTime.Now, so the text changes on each read while the
                    // act is in progress.
                    case ActStates.InProgress:  return "в работе, " + CommonTools.GetTimeIntervalString(StartedTime, DateTime.Now);
                    case ActStates.Finished:    return "завершен, " + CommonTools.GetSmartTimeString(ClientTime);
                    case ActStates.Canceled:    return "отменен";
                    case ActStates.Aborted:     return "отказ клиента";
                    case ActStates.Draft:       return "ожидает принятия, " + CommonTools.GetSmartTimeString(ClientTime);
                }
                return "";
            }
        }

        public ActStates ActState
        {
            // Stored as a long and narrowed to int before the enum cast; the setter widens it
            // back.
            get { return (ActStates)(int)GetLongPropertyValue("actState"); }
            set { SetProperty("actState", (long)value); }
        }

        public ActTypes ActType
        {
            get { return (ActTypes)(int)GetLongPropertyValue("actType"); }
            set { SetProperty("actType", (long)value); }
        }

        private GroupsList _fieldGroups;
        public GroupsList FieldGroups
        {
            get
            {
                // Only a non-null result is cached. When the stored text is empty the getter
                // returns null and reads the slot again on the next call.
                if (_fieldGroups != null) return _fieldGroups;
                var fg = GetStringPropertyValue("actFieldGroups");
                _fieldGroups = string.IsNullOrEmpty(fg)
                    ? null
                    : GroupsList.RestoreObject(GetStringPropertyValue("actFieldGroups"));
                return _fieldGroups;
            }
            // A null value is stored as an empty string, which the getter turns back into null.
            set { SetProperty("actFieldGroups", value?.Json ?? ""); }
        }

        public long FilialId
        {
            get { return GetLongPropertyValue("filialId"); }
            set { SetProperty("filialId", value); }
        }

        [JsonIgnore]
        public Filial Filial => FilialId > 0 && Filials.Config.FilialsBuffer.ContainsKey(FilialId) ? Filials.Config.FilialsBuffer[FilialId] : null;

        private XImagesContainer _images;
        public XImagesContainer Images
        {
            get
            {
                // When the photos text is empty or cannot be parsed, a new empty container with a
                // fresh GUID ObjectId is cached, so this getter never returns null.
                if (_images != null) return _images;
                var t = GetStringPropertyValue("photos");
                if (!string.IsNullOrEmpty(t))
                {
                    // If deserialization reports failure, the partly set value is replaced by an
                    // empty container.
                    if (!ExceptionsEater.TryCallDefault(() =>
                    {
                        _images = JsonConvert.DeserializeObject<XImagesContainer>(t) ?? new XImagesContainer()
                           { ObjectType = BaseObjectTypes.Contract.ToStringEx(), ObjectId = Guid.NewGuid().ToString() };
                    }, out _))
                    {
                        _images = new XImagesContainer() { ObjectType = BaseObjectTypes.Contract.ToStringEx(), ObjectId = Guid.NewGuid().ToString() };
                    }
                }
                else
                {
                    _images = new XImagesContainer() { ObjectType = BaseObjectTypes.Contract.ToStringEx(), ObjectId = Guid.NewGuid().ToString() };
                }

                return _images;
            }
            set
            {
                _images = value;
                // Updates the cache and the stored JSON together; null is stored as an empty
                // string.
                SetProperty("photos", _images == null ? "" : JsonConvert.SerializeObject(_images));
            }
        }

        public string ESignJson
        {
            get { return GetStringPropertyValue("ESignJson"); }
            set { SetProperty("ESignJson", value); }
        }

        public List<ESign> ESigns
        {
            get
            {
                // Parsed once from ESignJson. Empty text gives an empty list, which is cached.
                if (_eSigns is null)
                {
                    var t = ESignJson;
                    _eSigns = string.IsNullOrEmpty(t) ? new List<ESign>() : t.Deserialize<List<ESign>>(Base.Config.JsonDateFormatSettings);
                }
                return _eSigns;
            }
            // Serializes with the shared date format settings, so the getter parses the same
            // format back.
            set { ESignJson = value.Serialize(Base.Config.JsonDateFormatSettings); }
        }

        public void SetESign()
        {
            // Writes the cached list back through the setter, so changes made in place to ESigns
            // reach ESignJson.
            ESigns = _eSigns;
        }

        private List<ESign> _eSigns;


    }
}
