/*
 * Holds the request module's process-wide settings and the deal types loaded from list 17. Init
 * reads the module key and finds the group named requestsSettings. It then wraps each item of that
 * group as a DealType in DealTypesBuffer and collects the summary views of their sales steps into
 * AllSummaryViews. DealType keeps its sales steps as JSON in the setting_bigtext property: the
 * constructor parses it, and Update writes it back before the base save. AddDealType puts new
 * items into BaseDealTypesGroup, so Init must have run first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

using Tortalor.Aquilon2.Core;
using static Tortalor.Aquilon2.Core.BaseInfo;

using LANBEREX.Fields;

using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;


namespace DRADELIN.Base.Requests
{
    public class Config
    {
        /// <summary>
        /// Column tags accepted by IsSortedColumn; the comparison is exact and case-sensitive.
        /// </summary>
        public static List<string> SortedColumns = new List<string>() { "number", "creationDate","remind", "workingState", "saleStepNumber" };

        /// <summary>
        /// Keyed by ItemID and rebuilt on every Init call.
        /// </summary>
        public static Dictionary<long, DealType> DealTypesBuffer = new Dictionary<long, DealType>();
        public static Group BaseDealTypesGroup = null;
        /// <summary>
        /// Keyed by a string built from each summary view's CodesList, as shown in Init.
        /// </summary>
        public static Dictionary<string, SummaryView> AllSummaryViews = new Dictionary<string, SummaryView>();
        public static string Modules_Requests_Enable = "";
        public static string Modules_Requests_Key = "";

        public static string ModulesRequestsKeyFiledName = "modules_Requests_Key";

        public static bool IsSortedColumn(string columnTag)
        {
            // Exact match against SortedColumns: "number" gives true and "Number" gives false, and
            // an empty or null tag gives false.
            if(SortedColumns.Count(x=>x == columnTag) > 0)
            {
                return true;
            }
            return false;
        }

        public static void Init(IDbTransaction tran = null)
        {
            // All steps run through the transaction helper with the supplied transaction, and a
            // throw at any step ends Init before the later steps run.
            TransactionHelper.InTransaction((t) => {

                string getValError = "";
                // A failed read throws with the message from InitConfigurationValue, and this
                // happens before the buffers are reset.
                if (!DRADELIN.Base.Config.InitConfigurationValue(ModulesRequestsKeyFiledName, out Modules_Requests_Key, "", out getValError, t))
                {
                    throw new Exception(getValError);
                }
                // New instances replace the old ones, so entries from an earlier run do not
                // survive a re-run.
                DealTypesBuffer = new Dictionary<long, DealType>();
                AllSummaryViews = new Dictionary<string, SummaryView>();
                // The settings group is found by its name in list 17. Without it no deal types can
                // be loaded or added, so Init stops here.
                BaseDealTypesGroup = new Query(ConfigSettings.DefaultLanguage, 17L).Condition(DbItemField.Name, "requestsSettings").QueryGroup();
                if (BaseDealTypesGroup == null)
                {
                    throw new Exception("base requests settings group not found");
                }

                var q = new Query(ConfigSettings.DefaultLanguage, 17L);
                q.Transaction = t;
                // Items of the settings group come in ascending title order, and both
                // DealTypesBuffer and the first-wins choice in AllSummaryViews follow that order.
                var typesList = q.OrderBy(DbItemField.Title, SortModes.ASC).QueryItems(BaseDealTypesGroup.ID);
                foreach (var dt in typesList.Values)
                {
                    DealType newDT = new DealType(dt);
                    // Add throws if two items share an ItemID.
                    DealTypesBuffer.Add(newDT.ItemID, newDT);
                    foreach (var key in newDT.SalesSteps.SummaryInfo)
                    {
                        // Each inner code list is joined with "|" and the lists are joined with
                        // "||". For example, codes [[a,b],[c]] give "a|b||c", and a null CodesList
                        // gives the empty key.
                        string dictKey = string.Join("||", key.CodesList?.Select((codes)=> { return string.Join("|", codes); }) ?? new List<string> { });
                        // When two views produce the same key, the first one met is kept.
                        if (!AllSummaryViews.ContainsKey(dictKey))
                        {
                            AllSummaryViews.Add(dictKey, key);
                        }
                    }
                }
            }, tran);
        }
    }


    /// <summary>
    /// Deal type backed by a core item. Its sales steps are held in memory as a GroupsList and are
    /// persisted only through Update.
    /// </summary>
    public class DealType : CoreValues
    {
        protected GroupsList _salesSteps;

        public DealType(Item item) : base(item)
        {
            // Missing or empty JSON yields an empty GroupsList, so SalesSteps is not null after
            // construction.
            var stepsInfoSource = GetStringPropertyValue("setting_bigtext");
            if (!string.IsNullOrEmpty(stepsInfoSource))
            {
                _salesSteps = (GroupsList)Newtonsoft.Json.JsonConvert.DeserializeObject(stepsInfoSource, typeof(GroupsList));
            }
            else
            {
                _salesSteps = new GroupsList();
            }
        }

        /// <summary>
        /// Creates and saves a deal type on its own connection and transaction. Returns the new
        /// DealType, or null with a message in exception when the insert or the save reports
        /// failure. The commit happens only while exception stays empty; otherwise the transaction
        /// is rolled back.
        /// </summary>
        public static DealType AddDealType(string title, GroupsList stepsInfo, BaseObjectTypes baseObjectType, out string exception)
        {
            exception = "";
            DealType result = null;

            SqlConnection cn = new SqlConnection(ConfigSettings.ConnectionString);
            SqlTransaction tran = null;
            try
            {
                cn.Open();
                tran = cn.BeginTransaction();

                Item i = new Item(ConfigSettings.DefaultLanguage, 17L);
                i.Title = title;
                // Requires Config.Init to have set BaseDealTypesGroup.
                i.GroupId = Config.BaseDealTypesGroup.ID;
                var resultItem = i.InsertIdentity(tran);
                if (resultItem != null)
                {
                    // Reloads the inserted item in full inside the same transaction, so the
                    // DealType is built from the stored values.
                    i.Select(LoadingType.Full, tran);
                }
                else
                {
                    throw new SimpleErrorMessageException("ошибка добавления элемента");
                }
                result = new DealType(i);

                result.SalesSteps = stepsInfo;
                result.DealTypeBaseType = baseObjectType;
                // Update serializes SalesSteps into setting_bigtext before the base save.
                if (!result.Update(tran))
                {
                    exception = "ошибка сохранения типа сделки";
                    result = null;
                }
            }
            catch (Exception ex)
            {
                exception = ex.Message;
            }
            finally
            {
                // Errors from commit, rollback or close are also reported through exception.
                try
                {
                    if (string.IsNullOrEmpty(exception))
                    {
                        tran.Commit();
                    }
                    else if (tran != null)
                    {
                        tran.Rollback();
                    }
                    if (cn.State != ConnectionState.Closed)
                    {
                        cn.Close();
                    }
                }
                catch (Exception ex)
                {
                    exception = ex.Message;
                }
            }
            return result;
        }
        public string Title
        {
            get
            {
                string result = "";
                // Returns an empty string when no item is attached.
                if (_item != null)
                {
                    result = _item.Title;
                }
                return result;
            }
            set
            {
                _item.Title = value;
            }
        }
        public GroupsList SalesSteps
        {
            get
            {
                return _salesSteps;
            }
            set
            {
                _salesSteps = value;
            }
        }
        public BaseObjectTypes DealTypeBaseType
        {
            get
            {
                // Stored as a long in intValue0 and cast back through int to the enum.
                return (BaseObjectTypes)(int)GetLongPropertyValue("intValue0");
            }
            set
            {
                SetProperty("intValue0", (long)(int)value);
            }
        }

        public override bool Update(IDbTransaction tran = null, System.Text.StringBuilder operationLog = null)
        {
            // A null step list is saved as an empty list rather than as JSON null.
            if (_salesSteps == null)
            {
                _salesSteps = new GroupsList();
            }
            string stepsInfoSource = Newtonsoft.Json.JsonConvert.SerializeObject(_salesSteps, DRADELIN.Base.Config.JsonDateFormatSettings);
            SetProperty("setting_bigtext", stepsInfoSource);

            return base.Update(tran);
        }

        public bool DeleteDealType(IDbTransaction tran = null)
        {
            // Removes the underlying core item; the DealType is not removed from
            // Config.DealTypesBuffer here.
            return DeleteCoreItem(DBItem, tran);
        }
    }
}
