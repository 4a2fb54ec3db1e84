/*
 * Holds one financial product as a row of raw stored fields. Each field is a string or long with a
 * Changed flag that its setter raises, plus a TaskProperty attribute that gives its default and
 * its property group. The typed properties store nothing of their own. They convert to and from
 * those raw fields by parsing, JSON serialization, enum casts or lookups, so assigning through
 * them raises the flags of the raw fields they write. The copy methods pass group names to the
 * inherited SetValuesFrom, and each field's PropertyGroup attribute decides which group moves it.
 */
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Documents;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.FinancialProducts.CalculationModel.Base;
using DRADELIN.Base.FinancialProducts.CalculationModel.Core;

namespace DRADELIN.Base.FinancialProducts
{
    /// <summary>
    /// Configurable financial product row. Fields are split into the Core and Config property
    /// groups so they can be copied separately.
    /// </summary>
    public class FinancialProduct : VerySmartTask<long>
    {
        /// <summary>
        /// Public so other code can name the same table; GetTableName returns it for the base
        /// class.
        /// </summary>
        public const string TableName = "FinancialProduct";

        /// <summary>
        /// These strings must match the PropertyGroup values on the attributes below and the names
        /// yielded by AllPropertyGroups; if one side is renamed alone, the copy methods stop
        /// picking up those fields.
        /// </summary>
        private const string CorePg = "Core";
        private const string ConfigPg = "Config";

        /// <summary>
        /// Branch ids are kept in FilialsStr as a space-separated list, e.g. "3 17 42" gives [3,
        /// 17, 42].
        /// </summary>
        public List<long> Filials
        {
            get
            {
                // A fresh list is built on each get, so adding to or removing from the returned
                // list leaves FilialsStr untouched; assign the list back to store it.
                var res = new List<long>();

                // A null FilialsStr is read as empty. Only the space character separates tokens,
                // so "3,17" is a single token that fails to parse and is dropped. Order and
                // duplicates are kept: "5 3 5" gives [5, 3, 5].
                foreach (var item in (this.FilialsStr ?? "").Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()))
                {
                    // Tokens that are not numbers are skipped without error, so "3 x 5" gives [3,
                    // 5].
                    if (long.TryParse(item, out var r))
                    {
                        res.Add(r);
                    }
                }

                return res;
            }

            set
            {
                // A null or empty list clears the stored string to "" instead of keeping null.
                if (value == null || 0 >= value.Count)
                {
                    this.FilialsStr = "";
                }
                else
                {
                    // Round-trips with the getter: [3, 17, 42] is stored as "3 17 42", and reading
                    // it back gives the same list.
                    this.FilialsStr = string.Join(" ", value);
                }
            }
        }

        /// <summary>
        /// Returns the main model deserialized from MainCalculationModelStr; the caller picks the
        /// concrete type, since the string stores no type.
        /// </summary>
        public TMainModel GetMainCalulationModel<TMainModel>() where TMainModel : class, IMainFInancialModel
        {
            // The stored JSON is read as whatever type the caller names, so reading with a
            // different model type than the one that was saved gives that type's view of the same
            // text.
            return this.MainCalculationModelStr.Deserialize<TMainModel>();
        }

        /// <summary>
        /// Returns null when the stored JSON deserializes to a type that does not implement
        /// IMainFInancialModel.
        /// </summary>
        public IMainFInancialModel GetMainCalulationModel(System.Type concreteType)
        {
            // Used when the concrete type is only known at run time; the `as` cast turns a
            // mismatch into null instead of an exception.
            return this.MainCalculationModelStr.Deserialize(concreteType) as IMainFInancialModel;
        }

        /// <summary>
        /// Writes the raw MainCalculationModelStr, so MainCalculationModelStrChanged is raised even
        /// when the JSON is identical to what was stored.
        /// </summary>
        public void SetMainCalulationModel(IMainFInancialModel model)
        {
            // Null serialization is stored as "" so the column never holds null.
            this.MainCalculationModelStr = model.Serialize() ?? "";
        }

        /// <summary>
        /// Same as the main model, but read from AdditionalCalculationModelStr.
        /// </summary>
        public TAdditionalModel GetAdditionalCalulationModel<TAdditionalModel>() where TAdditionalModel : class, IAdditionalFinancialModel
        {
            // Reads AdditionalCalculationModelStr, which is independent of the main model string;
            // either can be set without touching the other.
            return this.AdditionalCalculationModelStr.Deserialize<TAdditionalModel>();
        }

        public IAdditionalFinancialModel GetAdditionalCalulationModel(System.Type concreteType)
        {
            return this.AdditionalCalculationModelStr.Deserialize(concreteType) as IAdditionalFinancialModel;
        }

        public void SetAdditionalCalulationModel(IAdditionalFinancialModel model)
        {
            // As with the main model, a null serialization result is stored as "" and the Changed
            // flag of the raw string is raised.
            this.AdditionalCalculationModelStr = model.Serialize() ?? "";
        }

        /// <summary>
        /// The pack is looked up by alias on every get; setting null clears the alias to "".
        /// </summary>
        public DocumentsPack DocumentsPack
        {
            // Only DocumentsPackName is used for the lookup; DocumentsPackCode is neither read nor
            // written by this property.
            get { return DocumentsFactory.GetPackByAlias(this.DocumentsPackName); }
            set { this.DocumentsPackName = value?.Alias ?? ""; }
        }

        /// <summary>
        /// The setter also writes DogovorFamilyName so the stored code and name stay matched; set
        /// the code directly and the name goes stale.
        /// </summary>
        public DogovorFamily DogovorFamily
        {
            // The stored long is cast without checking, so any stored number, including the -1
            // default, comes back as a DogovorFamily value whether it is named or not.
            get { return (DogovorFamily)this.DogovorFamilyCode; }
            set
            {
                // The code is written before the name, and both raw setters raise their own
                // Changed flags.
                this.DogovorFamilyCode = (int)value;
                this.DogovorFamilyName = GetDogovorFamilyName(value);
            }
        }

        /// <summary>
        /// Fixed names stored next to the code; unknown values map to "None".
        /// </summary>
        private static string GetDogovorFamilyName(DogovorFamily value)
        {
            // The stored names differ from the enum member names, e.g. Purchase is stored as
            // "BuyAuto". Changing a string here affects only later assignments; rows saved earlier
            // keep the old name.
            switch (value)
            {
                case DogovorFamily.Purchase:
                    return "BuyAuto";

                case DogovorFamily.Commission:
                    return "Komissia";

                case DogovorFamily.Untyped0:
                    return "Obmen";

                case DogovorFamily.Lease:
                    return "Prokat";

                case DogovorFamily.Untyped1:
                    return "Third";

                case DogovorFamily.Loan:
                    return "Zalog";

                case DogovorFamily.None:
                default:
                    return "None";
            }
        }

        /// <summary>
        /// Like DogovorFamily, the setter keeps CalculationIntervalName matched to the code.
        /// </summary>
        public CalculationModelItnervals CalculationInterval
        {
            // The cast is unchecked as well, so the -1 default comes back as an unnamed
            // CalculationModelItnervals value.
            get { return (CalculationModelItnervals)this.CalculationIntervalCode; }
            set
            {
                this.CalculationIntervalCode = (int)value;
                // CalculationIntervalName is written only here, so it stays matched only when the
                // interval is assigned through this property.
                this.CalculationIntervalName = GetCalulationIntervalName(value);
            }
        }

        private static string GetCalulationIntervalName(CalculationModelItnervals value)
        {
            // Unlike the DogovorFamily table, these names equal the enum member names, e.g.
            // Scheduled is stored as "Scheduled".
            switch (value)
            {
                case CalculationModelItnervals.Daily:
                    return "Daily";

                case CalculationModelItnervals.Scheduled:
                    return "Scheduled";

                case CalculationModelItnervals.Both:
                    return "Both";

                case CalculationModelItnervals.None:
                default:
                    return "None";
            }
        }

        /// <summary>
        /// Backed by DocumentsNamingSettingsStr, which is in the Core group, so these settings
        /// travel with SetCoreFrom.
        /// </summary>
        public DocumentsNamingSettings DocumentsNamingSettings
        {
            // Deserializes on every get, so changes to the returned object are lost unless it is
            // assigned back.
            get { return this.DocumentsNamingSettingsStr.Deserialize<DocumentsNamingSettings>(null); }
            // A null value is stored as "", which keeps the column non-null in the same way as the
            // model setters.
            set { this.DocumentsNamingSettingsStr = value?.Serialize() ?? ""; }
        }

        /// <summary>
        /// Resolved from Config.CompaniesBuffer by CompanyId; returns null when the id is not
        /// cached. Setting null stores -1 and "".
        /// </summary>
        public Company Company
        {
            // Only CompanyId is used. CompanyName is not a fallback, so with the -1 default or an
            // id missing from the buffer the getter gives null even when CompanyName holds text.
            get { return !Companies.Config.CompaniesBuffer.ContainsKey(this.CompanyId) ? null : Companies.Config.CompaniesBuffer[this.CompanyId]; }

            set
            {
                // Id and name are written together. CompanyName is a copy taken at assignment time
                // and is written nowhere else in this class.
                this.CompanyId = value?.ItemID ?? -1;
                this.CompanyName = value?.CompanyName ?? "";
            }
        }

        /// <summary>
        /// Supplies the table name that the base class asks for through this override.
        /// </summary>
        protected override string GetTableName()
        {
            return TableName;
        }

        /// <summary>
        /// Yields Core first, then Config. A new group has to be added both here and in the
        /// PropertyGroup of the attributes of its fields.
        /// </summary>
        public override IEnumerable<string> AllPropertyGroups()
        {
            yield return CorePg;
            yield return ConfigPg;
        }

        /// <summary>
        /// Copies the chosen property groups from another product; returns the result of
        /// SetValuesFrom.
        /// </summary>
        public bool SetCoreAndConfigFrom(FinancialProduct copy)
        {
            // Passes both group names, so every field tagged Core or Config is taken from the
            // other product, whatever region it sits in.
            return this.SetValuesFrom(copy, false, true, true, CorePg, ConfigPg);
        }

        public bool SetCoreFrom(FinancialProduct copy)
        {
            // Only fields whose attribute says CorePg are copied; the two calculation model
            // strings are left as they are.
            return this.SetValuesFrom(copy, false, true, true, CorePg);
        }

        public bool SetConfigFrom(FinancialProduct copy)
        {
            // Copies the two calculation model strings and leaves naming settings, company, family
            // and interval fields unchanged.
            return this.SetValuesFrom(copy, false, true, true, ConfigPg);
        }

        #region Поля Core

        #region ProductName

        /// <summary>
        /// Each default is a constant because it serves both as the field initializer and as the
        /// attribute's DefaultValue, and C# attribute arguments must be compile-time constants.
        /// </summary>
        private const string ProductNameDefaultValue = "";

        private string _productName = ProductNameDefaultValue;

        /// <summary>
        /// Raised by every assignment, even one that stores the same value; nothing in this class
        /// clears it.
        /// </summary>
        public bool ProductNameChanged { get; set; }

        /// <summary>
        /// IsChangedName links the property to its flag through nameof, so renaming the flag
        /// updates the attribute as well.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(ProductNameChanged), DefaultValue = ProductNameDefaultValue, PropertyGroup = CorePg)]
        [JsonProperty(nameof(ProductName))]
        public string ProductName
        {
            get { return this._productName; }
            set
            {
                this._productName = value;
                // The flag is set after the value, so it also becomes true when the new value
                // equals the old one.
                this.ProductNameChanged = true;
            }
        }

        #endregion ProductName

        #region ContractPrefix

        private const string ContractPrefixDefaultValue = "";

        private string _contractPrefix = ContractPrefixDefaultValue;

        public bool ContractPrefixChanged { get; set; }

        /// <summary>
        /// Part of the Core group; like ProductName it is stored as given, with no trimming or
        /// check.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(ContractPrefixChanged), DefaultValue = ContractPrefixDefaultValue, PropertyGroup = CorePg)]
        [JsonProperty(nameof(ContractPrefix))]
        public string ContractPrefix
        {
            get { return this._contractPrefix; }
            set
            {
                this._contractPrefix = value;
                this.ContractPrefixChanged = true;
            }
        }

        #endregion ContractPrefix

        #region FilialsStr

        private const string FilialsStrDefaultValue = "";

        private string _filialsStr = FilialsStrDefaultValue;

        public bool FilialsStrChanged { get; set; }

        /// <summary>
        /// The raw string behind Filials. Writing it directly bypasses the list setter, so any text
        /// is stored, and the getter later drops tokens that do not parse.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(FilialsStrChanged), DefaultValue = FilialsStrDefaultValue, PropertyGroup = CorePg)]
        [JsonProperty(nameof(FilialsStr))]
        public string FilialsStr
        {
            get { return this._filialsStr; }
            set
            {
                // Null is accepted here even though the Filials setter never stores it; the
                // Filials getter reads null as an empty list.
                this._filialsStr = value;
                this.FilialsStrChanged = true;
            }
        }

        #endregion FilialsStr

        #region CompanyId

        /// <summary>
        /// -1 means no company, matching what the Company setter stores for null.
        /// </summary>
        private const long CompanyIdDefaultValue = -1;

        /// <summary>
        /// Starts at -1, so a new product resolves Company to null unless the buffer holds an entry
        /// keyed -1.
        /// </summary>
        private long _companyId = CompanyIdDefaultValue;

        public bool CompanyIdChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(CompanyIdChanged), DefaultValue = CompanyIdDefaultValue, PropertyGroup = CorePg)]
        [JsonProperty(nameof(CompanyId))]
        public long CompanyId
        {
            get { return this._companyId; }
            set
            {
                this._companyId = value;
                this.CompanyIdChanged = true;
            }
        }

        #endregion CompanyId

        #region CompanyName

        /// <summary>
        /// Written by the Company setter together with CompanyId, and never derived from the id.
        /// </summary>
        private const string CompanyNameDefaultValue = "";

        private string _companyName = CompanyNameDefaultValue;

        public bool CompanyNameChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(CompanyNameChanged), DefaultValue = CompanyNameDefaultValue, PropertyGroup = CorePg)]
        [JsonProperty(nameof(CompanyName))]
        public string CompanyName
        {
            get { return this._companyName; }
            set
            {
                this._companyName = value;
                this.CompanyNameChanged = true;
            }
        }

        #endregion CompanyName

        #region DogovorFamilyCode

        /// <summary>
        /// -1 is not a named DogovorFamily, so a new product starts unmatched until the family is
        /// set.
        /// </summary>
        private const long DogovorFamilyCodeDefaultValue = -1;

        /// <summary>
        /// Both the default and the stored code are long, while the DogovorFamily setter casts the
        /// enum to int before storing it.
        /// </summary>
        private long _dogovorFamilyCode = DogovorFamilyCodeDefaultValue;

        public bool DogovorFamilyCodeChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(DogovorFamilyCodeChanged), DefaultValue = DogovorFamilyCodeDefaultValue, PropertyGroup = CorePg)]
        [JsonProperty(nameof(DogovorFamilyCode))]
        public long DogovorFamilyCode
        {
            get { return this._dogovorFamilyCode; }
            set
            {
                // Assigning the code directly leaves DogovorFamilyName as it was; only the
                // DogovorFamily setter writes both.
                this._dogovorFamilyCode = value;
                this.DogovorFamilyCodeChanged = true;
            }
        }

        #endregion DogovorFamilyCode

        #region DogovorFamilyName

        private const string DogovorFamilyNameDefaultValue = "";

        private string _dogovorFamilyName = DogovorFamilyNameDefaultValue;

        public bool DogovorFamilyNameChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(DogovorFamilyNameChanged), DefaultValue = DogovorFamilyNameDefaultValue, PropertyGroup = CorePg)]
        [JsonProperty(nameof(DogovorFamilyName))]
        public string DogovorFamilyName
        {
            get { return this._dogovorFamilyName; }
            set
            {
                this._dogovorFamilyName = value;
                this.DogovorFamilyNameChanged = true;
            }
        }

        #endregion DogovorFamilyName

        #region DocumentsPackCode

        /// <summary>
        /// Nothing else in this class reads or writes this code; the DocumentsPack property works
        /// only through DocumentsPackName.
        /// </summary>
        private const long DocumentsPackCodeDefaultValue = -1;

        private long _documentsPackCode = DocumentsPackCodeDefaultValue;

        public bool DocumentsPackCodeChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(DocumentsPackCodeChanged), DefaultValue = DocumentsPackCodeDefaultValue, PropertyGroup = CorePg)]
        [JsonProperty(nameof(DocumentsPackCode))]
        public long DocumentsPackCode
        {
            get { return this._documentsPackCode; }
            set
            {
                this._documentsPackCode = value;
                this.DocumentsPackCodeChanged = true;
            }
        }

        #endregion DocumentsPackCode

        #region DocumentsPackName

        private const string DocumentsPackNameDefaultValue = "";

        private string _documentsPackName = DocumentsPackNameDefaultValue;

        public bool DocumentsPackNameChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(DocumentsPackNameChanged), DefaultValue = DocumentsPackNameDefaultValue, PropertyGroup = CorePg)]
        [JsonProperty(nameof(DocumentsPackName))]
        public string DocumentsPackName
        {
            get { return this._documentsPackName; }
            set
            {
                // This alias is what DocumentsPack resolves through DocumentsFactory on every
                // read.
                this._documentsPackName = value;
                this.DocumentsPackNameChanged = true;
            }
        }

        #endregion DocumentsPackName

        #region CalculationIntervalCode

        /// <summary>
        /// -1 means no interval has been chosen yet.
        /// </summary>
        private const long CalculationIntervalCodeDefaultValue = -1;

        private long _calculationIntervalCode = CalculationIntervalCodeDefaultValue;

        public bool CalculationIntervalCodeChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(CalculationIntervalCodeChanged), DefaultValue = CalculationIntervalCodeDefaultValue, PropertyGroup = CorePg)]
        [JsonProperty(nameof(CalculationIntervalCode))]
        public long CalculationIntervalCode
        {
            get { return this._calculationIntervalCode; }
            set
            {
                // Like DogovorFamilyCode, a direct assignment here leaves CalculationIntervalName
                // unchanged.
                this._calculationIntervalCode = value;
                this.CalculationIntervalCodeChanged = true;
            }
        }

        #endregion CalculationIntervalCode

        #region CalculationIntervalName

        /// <summary>
        /// Holds the text written by GetCalulationIntervalName, or "" until an interval is assigned
        /// through CalculationInterval.
        /// </summary>
        private const string CalculationIntervalNameDefaultValue = "";

        private string _calculationIntervalName = CalculationIntervalNameDefaultValue;

        public bool CalculationIntervalNameChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(CalculationIntervalNameChanged), DefaultValue = CalculationIntervalNameDefaultValue, PropertyGroup = CorePg)]
        [JsonProperty(nameof(CalculationIntervalName))]
        public string CalculationIntervalName
        {
            get { return this._calculationIntervalName; }
            set
            {
                this._calculationIntervalName = value;
                this.CalculationIntervalNameChanged = true;
            }
        }

        #endregion CalculationIntervalName

        #endregion Поля Core

        #region Поля Config

        #region MainCalculationModelStr

        /// <summary>
        /// Belongs to the Config group, so SetConfigFrom and SetCoreAndConfigFrom copy it and
        /// SetCoreFrom does not.
        /// </summary>
        private const string MainCalculationModelStrDefaultValue = "";

        private string _mainCalculationModelStr = MainCalculationModelStrDefaultValue;

        public bool MainCalculationModelStrChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(MainCalculationModelStrChanged), DefaultValue = MainCalculationModelStrDefaultValue, PropertyGroup = ConfigPg)]
        [JsonProperty(nameof(MainCalculationModelStr))]
        public string MainCalculationModelStr
        {
            get { return this._mainCalculationModelStr; }
            set
            {
                this._mainCalculationModelStr = value;
                this.MainCalculationModelStrChanged = true;
            }
        }

        #endregion MainCalculationModelStr

        #region AdditionalCalculationModelStr

        /// <summary>
        /// Also in the Config group, and always copied together with the main model string.
        /// </summary>
        private const string AdditionalCalculationModelStrDefaultValue = "";

        private string _additionalCalculationModelStr = AdditionalCalculationModelStrDefaultValue;

        public bool AdditionalCalculationModelStrChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(AdditionalCalculationModelStrChanged), DefaultValue = AdditionalCalculationModelStrDefaultValue, PropertyGroup = ConfigPg)]
        [JsonProperty(nameof(AdditionalCalculationModelStr))]
        public string AdditionalCalculationModelStr
        {
            get { return this._additionalCalculationModelStr; }
            set
            {
                this._additionalCalculationModelStr = value;
                this.AdditionalCalculationModelStrChanged = true;
            }
        }

        #endregion AdditionalCalculationModelStr

        #region DocumentsNamingSettingsStr

        /// <summary>
        /// With the "" default, DocumentsNamingSettings is deserialized from an empty string until
        /// settings are assigned.
        /// </summary>
        private const string DocumentsNamingSettingsStrDefaultValue = "";

        private string _documentsNamingSettingsStr = DocumentsNamingSettingsStrDefaultValue;

        public bool DocumentsNamingSettingsStrChanged { get; set; }

        /// <summary>
        /// Although it sits in the Config region, this property is in the Core group, so
        /// SetCoreFrom copies it and SetConfigFrom does not.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(DocumentsNamingSettingsStrChanged), DefaultValue = DocumentsNamingSettingsStrDefaultValue, PropertyGroup = CorePg)]
        [JsonProperty(nameof(DocumentsNamingSettingsStr))]
        public string DocumentsNamingSettingsStr
        {
            get { return this._documentsNamingSettingsStr; }
            set
            {
                // Writing raw JSON here bypasses serialization, so its text is not checked until
                // DocumentsNamingSettings is read.
                this._documentsNamingSettingsStr = value;
                this.DocumentsNamingSettingsStrChanged = true;
            }
        }

        #endregion DocumentsNamingSettingsStr

        #endregion Поля Config
    }
}
