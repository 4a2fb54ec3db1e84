/*
 * Describes vehicle collateral. CollateralAutoData is the typed payload that CollateralAuto stores
 * as serialized text through its proxy base. Only the private fields marked JsonProperty, plus
 * ObserversDataString, go into that text. The public properties are marked JsonIgnore and add lazy
 * defaults, normalisation and derived display strings. FixRedundancy reads the payload and copies
 * VIN, make/model/year, plate, observer details, vehicle type and document numbers into the
 * generic MainField columns and Name that the factory's search uses.
 */
using System;
using System.Linq;
using static DRADELIN.Base.Auto.CarTypes;
using DRADELIN.Base.Collaterals.Common;
using DRADELIN.Base.Observers;

namespace DRADELIN.Base.Collaterals.Vehicle
{
    public class CollateralAuto : CollateralProxy<CollateralAutoData>
    {
        public CollateralAuto()
        {
            this.CollateralType = CollateralTypes.Auto;
        }

        public CollateralAuto(CollateralBase clone)
            : base(clone)
        {

        }

        public override void FixRedundancy()
        {
            base.FixRedundancy();

            CollateralAutoData data = ConcreteData;

            // Pts and ConcreteVehicleData create defaults when empty, so these chains are null
            // only when there is no payload at all. A missing vehicle type falls back to 0.
            this.MainField1 = data?.Pts?.Vin ?? "";
            this.MainField2 = data?.MarkModelYearString ?? "";
            this.MainField3 = data?.GosNumber ?? "";
            // Each observer becomes "phone:IMEI:serial", and the entries are joined with commas.
            this.MainField4 = data?.Observers != null ? string.Join(",", data.Observers.Select(x => $"{x.PhoneNumber}:{x.IMEI}:{x.SerialNumber}")) : "";
            this.MainField5 = (long?)data?.ConcreteVehicleData?.AutoType ?? 0;

            // Name joins make/model/year, plate and VIN with ", " and skips empty parts. With "M,
            // N, 2015", plate "A1" and an empty VIN it is "M, N, 2015, A1".
            this.Name = this.MainField2;
            if (!string.IsNullOrEmpty(this.MainField3))
            {
                if (!string.IsNullOrEmpty(this.Name)) this.Name += ", ";
                this.Name += this.MainField3;
            }
            if (!string.IsNullOrEmpty(this.MainField1))
            {
                if (!string.IsNullOrEmpty(this.Name)) this.Name += ", ";
                this.Name += this.MainField1;
            }

            this.MainField6 = data?.Sts?.Number ?? "";
            // Sts has no default object, so a missing certificate gives empty text; otherwise its
            // date is written as day.month.year.
            this.MainField7 = data?.Sts?.Date.ToString("dd.MM.yyyy") ?? "";
            this.MainField8 = data?.Pts?.Number ?? "";
        }



        /// <summary>
        /// The VIN serves as this collateral's contract number, or empty text if there is none.
        /// </summary>
        public override string ContractNumberProperty => this.ConcreteData?.Pts?.Vin ?? "";
    }

    public class CollateralAutoData
    {
        [Newtonsoft.Json.JsonProperty("GosNumber")]
		string _gosNumber;

        [Newtonsoft.Json.JsonProperty("ConcreteVehicleData")]
		DRADELIN.Base.Classes.Vehicle.ConcreteVehicleData _concreteVehicleData;

        /// <summary>
        /// Joins make and model titles with ", ". The friendly name is used only when both are
        /// empty, and the year is appended only when it is positive. Make "M", no model and year
        /// 2015 give "M, 2015".
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
		public string MarkModelYearString
        {
            get
            {
                var result = new System.Text.StringBuilder();

                var Marka = ModInfo?.Marka?.title;
                if (!string.IsNullOrEmpty(Marka))
                {
                    if (0 < result.Length) result = result.Append(", ");
                    result = result.Append(Marka);
                }

                var Model = ModInfo?.Model?.title;
                if (!string.IsNullOrEmpty(Model))
                {
                    if (0 < result.Length) result = result.Append(", ");
                    result = result.Append(Model);
                }

                if (0 == result.Length && !string.IsNullOrEmpty(this.ModInfo?.FrendlyName))
                {
                    result.Append(this.ModInfo?.FrendlyName);
                }

                if ((ModInfo?.Year ?? 0) > 0)
                {
                    var Year = ModInfo?.Year.ToString();
                    if (!string.IsNullOrEmpty(Year))
                    {
                        if (0 < result.Length) result = result.Append(", ");
                        result = result.Append(Year);
                    }
                }

                return result.ToString();
            }
        }

        /// <summary>
        /// Takes the power of the chosen modification and falls back to the filter value when that
        /// is empty.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string PowerString
        {
            get
            {
                string power = ModInfo?.Modification?.PowerLS ?? "";
                if (string.IsNullOrEmpty(power))
                    power = ModInfo?.ModificationFilterValue?.PowerLS ?? "";
                return power;
            }
        }

        /// <summary>
        /// Uses the chosen modification unless its id is empty, then strips the unit words and
        /// joins power and volume with "/". For example, "110 л.с." and "1.6 л." give "110/1.6".
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string EnginePowerLS
        {
            get
            {
                string power = "";
                string v3 = "";

                if (ModInfo.Modification != null && !ModInfo.Modification.IsEmptyId)
                {
                    power = ModInfo.Modification.PowerLS;
                    v3 = ModInfo.Modification.V3;
                }
                else // Если модификация не выбрана, пробуем получить фильтр по мощностям  
                {
                    power = ModInfo.ModificationFilterValue?.PowerLS;
                    v3 = ModInfo.ModificationFilterValue?.V3;
                }

                power = (power ?? "").Replace("л.с.", "").Trim();
                v3 = (v3 ?? "").Replace("л.", "").Replace("куб.см.", "").Trim();
                return (power + "/" + v3);
            }
        }

        /// <summary>
        /// Splitting drops empty parts, so a value is returned only when both power and volume are
        /// present. "/1.6" yields one part, and then both EnginePower and EngineV3 return empty
        /// text.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string EnginePower
        {
            get 
            {
                string[] ss = EnginePowerLS.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (ss.Length == 2)
                    return ss[0].Trim();
                return "";
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string EngineV3
        {
            get
            {
                string[] ss = EnginePowerLS.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (ss.Length == 2)
                    return ss[1].Trim();
                return "";
            }
        }

        [Newtonsoft.Json.JsonProperty("Osago")]
        DRADELIN.Base.Classes.Documents.OSAGO _osago;

        [Newtonsoft.Json.JsonProperty("SaleContract")]
        DRADELIN.Base.Classes.Documents.SaleContract _saleContract;

        [Newtonsoft.Json.JsonProperty("Sts")]
		DRADELIN.Base.Classes.Sts _sts;

        [Newtonsoft.Json.JsonProperty("Pts")]
		DRADELIN.Base.Classes.Pts _pts;

        [Newtonsoft.Json.JsonProperty("ActInfo")]
		LANBEREX.InterOp.Api.ActInfo _actInfo;

        [Newtonsoft.Json.JsonProperty("ModInfo")]
		DRADELIN.Spec.Classes.ModificationInfo _modInfo;

        /// <summary>
        /// Holds the observer list as JSON text; it is serialized with the payload, while Observers
        /// only caches its parsed form.
        /// </summary>
        public string ObserversDataString { get; set; } = "";


        
        /// <summary>
        /// Osago, Pts and ConcreteVehicleData never return null: the getter creates a default and
        /// the setter replaces null with a new object. SaleContract, Sts and ActInfo can be null.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public DRADELIN.Base.Classes.Documents.OSAGO Osago { get { return _osago ?? (_osago = new DRADELIN.Base.Classes.Documents.OSAGO()); } set { _osago = value ?? new DRADELIN.Base.Classes.Documents.OSAGO(); } }
        [Newtonsoft.Json.JsonIgnore]
        public DRADELIN.Base.Classes.Documents.SaleContract SaleContract { get { return _saleContract; } set { _saleContract = value; } }
        [Newtonsoft.Json.JsonIgnore]
        public DRADELIN.Base.Classes.Sts Sts { get { return _sts; } set { _sts = value; } }
        [Newtonsoft.Json.JsonIgnore]
        public DRADELIN.Base.Classes.Pts Pts { get { return _pts ?? (_pts = new DRADELIN.Base.Classes.Pts()); } set { _pts = value ?? new DRADELIN.Base.Classes.Pts(); } }
        [Newtonsoft.Json.JsonIgnore]
        public LANBEREX.InterOp.Api.ActInfo ActInfo { get { return _actInfo; } set { _actInfo = value; } }
        /// <summary>
        /// Fills in a missing info object and missing make, model and modification, so callers can
        /// read their members without null checks.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public DRADELIN.Spec.Classes.ModificationInfo ModInfo 
        { 
            get 
            {
                if (_modInfo == null)
                    _modInfo = new Spec.Classes.ModificationInfo();

                if (_modInfo.Marka == null)
                    _modInfo.Marka = new ARP.InterOp.XMarka();

                if (_modInfo.Model == null)
                    _modInfo.Model = new ARP.InterOp.XModel();

                if (_modInfo.Modification == null)
                    _modInfo.Modification = new ARP.InterOp.XModification();

                return _modInfo;
            }
            set { _modInfo = value; } 
        }

        /// <summary>
        /// The plate is stored as given and returned in upper case. A null assignment is stored as
        /// empty text.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string GosNumber
        {
			get
			{
				return _gosNumber?.ToUpper() ?? "";
			} 
			set
			{
				_gosNumber = value ?? "";
			} 
		}

        [Newtonsoft.Json.JsonIgnore]
        public DRADELIN.Base.Classes.Vehicle.ConcreteVehicleData ConcreteVehicleData { get { return _concreteVehicleData ?? (_concreteVehicleData = new DRADELIN.Base.Classes.Vehicle.ConcreteVehicleData()); } set { _concreteVehicleData = value ?? new DRADELIN.Base.Classes.Vehicle.ConcreteVehicleData(); } }

        /// <summary>
        /// Lists observer identifiers separated by commas, or a fixed label when there are none.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string ObserversShortData
        {
            get
            {
                return (Observers.Count > 0) ? string.Join(",", Observers.Select(x => x.Identifier)) : "не установлены";
            }
        }

        /// <summary>
        /// Parsed lazily from ObserversDataString with the shared date settings, and an empty
        /// string gives an empty list. Changes made to the returned list reach the string only when
        /// the list is assigned back.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public System.Collections.Generic.List<DRADELIN.Base.Observers.ObserverItem> Observers
        {
            get
            {
                if (_observers == null)
                {
                    if (!string.IsNullOrEmpty(ObserversDataString))
                        _observers = (Newtonsoft.Json.JsonConvert.DeserializeObject(ObserversDataString, typeof(System.Collections.Generic.List<DRADELIN.Base.Observers.ObserverItem>), DRADELIN.Base.Config.JsonDateFormatSettings)) as System.Collections.Generic.List<DRADELIN.Base.Observers.ObserverItem>;
                    else
                        _observers = new System.Collections.Generic.List<DRADELIN.Base.Observers.ObserverItem>();
                }
                return _observers;
            }
            // Clearing the cache makes the next read parse the newly stored text.
            set
            {
                if (value != null)
                    ObserversDataString = Newtonsoft.Json.JsonConvert.SerializeObject(value, DRADELIN.Base.Config.JsonDateFormatSettings);
                else
                    ObserversDataString = "";
                _observers = null;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        System.Collections.Generic.List<DRADELIN.Base.Observers.ObserverItem> _observers;
    }
}
