/*
 * Wraps a stored category item and turns most of its settings into typed properties. Those
 * settings are kept in one ';'-separated string in property 4, which the constructor reads by
 * position and Update writes back in the same order. The excluded flag is kept in its own
 * property, 21. Title and Description come straight from the item. Description is also read as a
 * comma-separated list by both ApproveUsers and SubCategories. Changes to the properties stay in
 * memory until Update rebuilds the settings string and calls the base Update. IsSystem is never
 * stored.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Tortalor.Aquilon2.Core;
using Tortalor.KORM;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Money;
using DRADELIN.Base.UtilsContainer;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.PaymentCategories
{

    /// <summary>
    /// Класс-враппер для работы с базой платежных категорий
    /// </summary>
    public class FinCategory : CoreValues
    {
        /// <summary>
        /// IsSystem is not written by Update and is never read from the item. It stays false unless
        /// a caller sets it, as CategoriesFactory does after loading.
        /// </summary>
        protected bool _isSystem;

        public bool IsSystem
        {
            get { return _isSystem; }
            set { _isSystem = value; }
        }

        protected ProfitTypes _profitType;
        /// <summary>
        /// Stays null until the first ApproveUsers read, and is then cached for the life of the
        /// wrapper. A later change to Description, even through SubCategories, does not reload it.
        /// </summary>
        protected List<Item> _approveUsers;

        /// <summary>
        /// These empty defaults remain whenever the stored string has too few segments to reach
        /// their positions.
        /// </summary>
        protected string _rko_KorAccount = "";
        protected string _pko_KorAccount = "";
        protected string _rko_Kredit = "";
        protected string _pko_Debet = "";
        protected string _rko_DocumentTitle = "";
        protected string _pko_DocumentTitle = "";

        protected bool _useForDovorCalculations = false;
        protected bool _exportCategory = false;
        protected bool _createPayOrder = false;
        /// <summary>
        /// Segment 14. It stays 0 when that segment is missing or not a number.
        /// </summary>
        protected int _usingType = 0;
        protected bool _isProfit = false;
        protected bool _isExpence = false;
        protected bool _isDisabled = false;

        /// <summary>
        /// The setter only changes the in-memory item. Nothing reaches the database until base
        /// Update runs.
        /// </summary>
        private string SettingsString
        {
            get { return GetStringPropertyValue(4); }
            set { SetProperty(4, value); }
        }

        /// <summary>
        /// UnitType is segment 21 and ColorCode is segment 23. Both are copied verbatim, with no
        /// parsing.
        /// </summary>
        public string UnitType { get; set; } = "";

        public string ColorCode { get; set; } = "";

        public FinCategory(Item item) : base(item)
        {
            // With a null item every field keeps its default, Title reads as "", and Update and
            // Delete return false.
            if (_item != null)
            {
                // Property 21 holds the excluded flag as 1 or 0. Any other value counts as not
                // excluded.
                IsExcluded = GetLongPropertyValue(21) == 1;
                // Settings are positional. Missing trailing segments keep their defaults, so older
                // shorter strings still load.
                var segments = SettingsString.Split(';');
                // Worked example: "1;A;Doc" sets ExportCategory true, RKO_KorAccount "A" and
                // RKO_DocumentTitle "Doc", and leaves everything from segment 3 onward at its
                // default.
                if (segments.Length > 0)
                    _exportCategory = (segments[0] == "1");
                if (segments.Length > 1)
                    _rko_KorAccount = segments[1];
                if (segments.Length > 2)
                    _rko_DocumentTitle = segments[2];
                if (segments.Length > 3)
                    _rko_Kredit = segments[3];
                if (segments.Length > 4)
                    _pko_KorAccount = segments[4];
                if (segments.Length > 5)
                    _pko_DocumentTitle = segments[5];
                if (segments.Length > 6)
                    _pko_Debet = segments[6];
                if (segments.Length > 7)
                    _createPayOrder = (segments[7] == "1");
                // Segments 8 and 9 back the obsolete IsProfit and IsExpence. They are still read
                // here and written by Update.
                if (segments.Length > 8)
                    _isProfit = (segments[8] == "1");
                if (segments.Length > 9)
                    _isExpence = (segments[9] == "1");
                // Segments 10 and 11 are ignored on load. Update always writes "0" to them.
                if (segments.Length > 12)
                    _useForDovorCalculations = (segments[12] == "1");
                if (segments.Length > 13)
                    _isDisabled = (segments[13] == "1");
                // Non-numeric values fall back to 0.
                if (segments.Length > 14)
                    _usingType = CommonTools.GetInt(segments[14], 0);
                // The cast has no range check, so a stored number that is not a ProfitTypes member
                // becomes an unnamed enum value. 0 is used when the segment is missing.
                if (segments.Length > 15)
                    _profitType = (ProfitTypes)CommonTools.GetInt(segments[15], 0);
                if (segments.Length > 16)
                    NonProfitInBaseObjects = (CommonTools.GetInt(segments[16], 0) == 1);
                if (segments.Length > 17)
                    NeedComment = (CommonTools.GetInt(segments[17], 0) == 1);
                if (segments.Length > 18)
                    NDS = CommonTools.GetInt(segments[18], 0);
                // Same unchecked cast for MoneyDirection. A missing segment gives the value 0.
                if (segments.Length > 19)
                    DefaultDirection = (MoneyDirection)CommonTools.GetInt(segments[19], 0);
                if (segments.Length > 20)
                    CalcByValue = (segments[20] == "1");
                if (segments.Length > 21)
                    UnitType = segments[21];
                if (segments.Length > 22)
                    NecessarilyContract = (segments[22] == "1");
                if (segments.Length > 23)
                    ColorCode = segments[23];
                if (segments.Length > 24)
                    RKO_SubAccount = segments[24];
                if (segments.Length > 25)
                    PKO_SubAccount = segments[25];
            }
        }

        /// <summary>
        /// Segment 18. It is 0 when the segment is missing or not a number.
        /// </summary>
        public int NDS { get; set; }

        /// <summary>
        /// Нужно ли включать на принимающем объекте эту категорию в доходы/расходы
        /// </summary>
        public bool NonProfitInBaseObjects { get; set; }

        /// <summary>
        /// Segment 15. CategoriesFactory.UpdateCategoryValuesToObjects chooses its update
        /// statements from this value.
        /// </summary>
        public ProfitTypes ProfitType
        {
            get { return _profitType; }
            set { _profitType = value; }
        }

        public List<Item> ApproveUsers
        {
            get
            {
                // Loaded lazily once from the comma-separated Description, matching users by
                // trimmed title. Titles with no matching user are dropped silently.
                if (_approveUsers == null)
                {
                    _approveUsers = new List<Item>();
                    // Each non-empty entry is trimmed and looked up with its own query against
                    // item type 1. A list of N titles therefore costs N queries on the first read.
                    foreach (var userTitle in _item.Description.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries))
                    {
                        var user = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 1)
                            .Condition(DbItemField.Title, userTitle.Trim()).QueryItem();
                        if (user != null)
                        {
                            _approveUsers.Add(user);
                        }
                    }
                }
                return _approveUsers;
            }
        }

        public string Title
        {
            get
            {
                // A null item reads as "" and makes the setter do nothing. ToString relies on
                // this.
                if (_item != null)
                {
                    return _item.Title;
                }
                return "";
            }
            set
            {
                if (_item != null)
                {
                    _item.Title = value;
                }
            }
        }

        public override string ToString()
        {
            return Title;
        }

        public override bool Update(IDbTransaction transaction = null, StringBuilder operationLog = null)
        {
            var result = false;
            // The result stays false and nothing is written when the item is null.
            if (_item != null)
            {
                // The position of each entry must match the indices read in the constructor.
                // Adding a field means appending it and reading the same index there. The last
                // three entries are segments 23–25.
                var settingsArray = new[]
                {
                    ExportCategory ? "1" : "0",                 //0
                    RKO_KorAccount,                             //1
                    RKO_DocumentTitle,                          //2
                    RKO_Kredit,                                 //3
                    PKO_KorAccount,                             //4
                    PKO_DocumentTitle,                          //5
                    PKO_Debet,                                  //6
                    CreatePayOrder ? "1" : "0",                 //7
                    IsProfit ? "1" : "0",                       //8
                    IsExpence ? "1" : "0",                      //9
                    "0",  //используется ли сумма за секцию //10
                    "0",                                        //11
                    UseForDovorCalculations ? "1" : "0",        //12
                    IsDisabled ? "1" : "0",                     //13
                    UsingType.ToString(),                        //14
                    ((int)ProfitType).ToString(),                //15
                    NonProfitInBaseObjects ? "1" : "0",          //16
                    NeedComment ? "1" : "0",                     //17
                    NDS.ToString(),                          //18
                    ((int)DefaultDirection).ToString(),          //19
                    CalcByValue ? "1" : "0",                    //20
                    UnitType,                                   //21
                    NecessarilyContract ? "1" : "0",            //22
                    ColorCode,
                    RKO_SubAccount,
                    PKO_SubAccount
                };
                // A value containing ';' would shift every later segment on the next load.
                SettingsString = settingsArray.JoinSeparator(";");
                // Written as 1 or 0 so that the constructor's == 1 check reads it back the same
                // way.
                _item.Properties[21].ObjectValue = (IsExcluded ? 1 : 0);
                // The settings string and the excluded flag are both saved by this single base
                // call, under the caller's transaction if one is given.
                result = base.Update(transaction);
            }
            return result;
        }

        /// <summary>
        /// Segment 20. It is true only when the stored value is exactly "1".
        /// </summary>
        public bool CalcByValue { get; set; }

        public bool Delete()
        {
            var result = false;
            // A null item returns false without touching the database.
            if (_item != null)
            {
                // Uses non-short-circuit &, so Erase runs even if the table delete fails.
                result = _item.Delete() & _item.Erase();
            }
            return result;
        }

        /// <summary>
        /// Segment 12. GetSortedCategoryList filters on it, and IsUseForContractCulculationCategory
        /// reads it from the buffer.
        /// </summary>
        public bool UseForDovorCalculations
        {
            get { return _useForDovorCalculations; }
            set { _useForDovorCalculations = value; }
        }

        public bool NeedComment { get; set; }
        public MoneyDirection DefaultDirection { get; set; }

        public bool ExportCategory
        {
            get { return _exportCategory; }
            set { _exportCategory = value; }
        }

        /// <summary>
        /// Segment 22. It is true only for exactly "1".
        /// </summary>
        public bool NecessarilyContract { get; set; }

        public bool CreatePayOrder
        {
            get { return _createPayOrder; }
            set { _createPayOrder = value; }
        }

        /// <summary>
        /// Stored as segment 14 through ToString, and read back with a fallback of 0.
        /// </summary>
        public int UsingType
        {
            get { return _usingType; }
            set { _usingType = value; }
        }

        public string RKO_KorAccount
        {
            get { return _rko_KorAccount; }
            set { _rko_KorAccount = value; }
        }

        public string PKO_KorAccount
        {
            get { return _pko_KorAccount; }
            set { _pko_KorAccount = value; }
        }

        /// <summary>
        /// Segments 24 and 25. They have no initializer, so they stay null when the stored string
        /// has fewer segments.
        /// </summary>
        public string RKO_SubAccount { get; set; }
        public string PKO_SubAccount { get; set; }

        public string RKO_Kredit
        {
            get { return _rko_Kredit; }
            set { _rko_Kredit = value; }
        }

        public string PKO_Debet
        {
            get { return _pko_Debet; }
            set { _pko_Debet = value; }
        }

        public string RKO_DocumentTitle
        {
            get { return _rko_DocumentTitle; }
            set { _rko_DocumentTitle = value; }
        }

        public string PKO_DocumentTitle
        {
            get { return _pko_DocumentTitle; }
            set { _pko_DocumentTitle = value; }
        }

        /// <summary>
        /// Obsolete, yet still kept in sync with segment 8 on both load and save.
        /// </summary>
        [Obsolete]
        public bool IsProfit
        {
            get { return _isProfit; }
            set { _isProfit = value; }
        }

        [Obsolete]
        public bool IsExpence
        {
            get { return _isExpence; }
            set { _isExpence = value; }
        }

        public List<string> SubCategories
        {
            // Shares Description with ApproveUsers. Both read the same comma-separated list.
            get { return DBItem.Description.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList(); }
            // The getter splits Description again on every read, so changes made to the returned
            // list do not reach the item. Assign a whole list through this setter to change it.
            set
            {
                // Entries are joined as given, with no trimming. A null list clears Description,
                // which also empties ApproveUsers for any wrapper built afterwards.
                if (value != null)
                    DBItem.Description = string.Join(",", value.ToArray());
                else
                    DBItem.Description = "";
            }
        }

        /// <summary>
        /// Segment 13. GetSortedCategoryList drops disabled categories when onlyEnabled is true.
        /// </summary>
        public bool IsDisabled
        {
            get { return _isDisabled; }
            set { _isDisabled = value; }
        }

        /// <summary>
        /// Kept in property 21 instead of the settings string, so changing the settings layout
        /// never shifts it.
        /// </summary>
        public bool IsExcluded { get; set; }
    }
}
