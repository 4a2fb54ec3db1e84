/*
 * Holds a damage record stored through the SmartTask base class. Its properties map damage data
 * onto the base's generic fields, such as object ids, owner, title, description and employee. The
 * extra columns are read in LoadAdditionalFields and sent as parameters in AddAdditionalFields and
 * UpdateAdditionalFields, so those three methods must list the same columns. Photos and linked
 * repairment ids are kept as strings and parsed lazily on first read. DamageItemsFactory builds
 * queries over the same table, relying on these storage formats: employeeid at or below zero means
 * open, delimiter-wrapped repairment ids, and the minimum date meaning not removed.
 */
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Images.Dom;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.AutoDamages
{
    public class DamageInfo : SmartTask
    {
        private bool _viewInAct = false;
        private XImagesContainer _images = null;
        private string _damageDetailCode = "";

        public string DamageTypeName { get; set; } = "";
        public string DamageTypeCode { get; set; } = "";

        public string RepairTypeName { get; set; } = "";
        public string RepairTypeCode { get; set; } = "";


        private DateTime _addingTime = OBBELOR.Libs.DateTime2.MinSystemDate;
        private string _removeDamageComment = "";
        private string _detalization = "";
        /// <summary>
        /// A remove time equal to the minimum system date means the damage is still present;
        /// GetDamagesByAutoAtTheMoment tests for exactly this value.
        /// </summary>
        private DateTime _removeTime = OBBELOR.Libs.DateTime2.MinSystemDate;
        private string _photos = "";
        /// <summary>
        /// Each stored repairment id is wrapped on both sides by this delimiter, so ids 5 and 12
        /// become ":5:12:". A LIKE on ":5:" then matches 5 but not 15.
        /// </summary>
        public const string RedundancyDelimiter = ":";
        private string _allRepairments = "";
        /// <summary>
        /// Cache of the parsed ids; it is null until first read and reset by every assignment to
        /// RepairmentIds.
        /// </summary>
        private List<long> _repairmentIds = null;

        public DamageInfo()
        {
        }

        public DamageInfo(long id)
            : base(id)
        {
        }

        public DamageInfo(long id, System.Data.IDbTransaction transaction)
            : base(id, transaction)
        {
        }

        public DamageInfo(OBBELOR.Libs.Services.Tasks.Task task)
            : base(task)
        {
        }

        /// <summary>
        /// AutoId and DogId live in base object fields 1 and 2, which the factory filters as
        /// columns objectid_1 and objectid_2; RepairmentId uses object field 3.
        /// </summary>
        public long AutoId { get { return _object1; } set { _object1 = value; } }
        public long DogId { get { return _object2; } set { _object2 = value; } }
        public long RepairmentId { get { return Object3; } set { Object3 = value; } }
        public long AddUserId { get { return _ownerId; } set { _ownerId = value; } }
        public string AddUserName { get { return _ownerTitle; } set { _ownerTitle = value; } }
        public string DamageDetailName { get { return _title; } set { _title = value; } }
        public string DamageDetailCode { get { return _damageDetailCode; } set { _damageDetailCode = value; } }

        /// <summary>
        /// Maps the type code to one letter for display. Codes 1 and 2 share a symbol, as do 4 and
        /// 6, and any other or empty code yields an empty string.
        /// </summary>
        public string DamageTypeSymbol
        {
            get
            {
                string r = "";
                switch (DamageTypeCode)
                {
                    case "1": { r = "С"; } break;
                    case "2": { r = "С"; } break;
                    case "3": { r = "V"; } break;
                    case "6": { r = "P"; } break;
                    case "7": { r = "A"; } break;
                    case "4": { r = "P"; } break;
                    case "5": { r = "O"; } break;
                    case "8": { r = "X"; } break;
                }
                return r;
            }
        }

        public string DamageComment { get { return _description; } set { _description = value; } }
        public DateTime AddingTime { get { return _addingTime; } set { _addingTime = value; } }

        /// <summary>
        /// Stored in the base employee field. The factory's onlyOpened filters keep only rows with
        /// employeeid at or below zero, so setting a positive id here removes the damage from open
        /// lists.
        /// </summary>
        public long RemoveUserId { get { return _employeeId; } set { _employeeId = value; } }
        public string RemoveUserName { get { return _employeeTitle; } set { _employeeTitle = value; } }
        public string RemoveDamagesComment { get { return _removeDamageComment; } set { _removeDamageComment = value; } }
        public string Detalization { get { return _detalization; } set { _detalization = value; } }

        public DateTime RemoveTime { get { return _removeTime; } set { _removeTime = value; } }

        public bool ViewInAct { get { return _viewInAct; } set { _viewInAct = value; } }

        /// <summary>
        /// On first read, builds the container from the stored text. If that yields nothing, a
        /// fresh empty container with a random object id is made. That new container is not written
        /// back to the stored text until it is assigned through the setter.
        /// </summary>
        public XImagesContainer Images
        {
            get
            {
                return _images ??
                       (_images = _photos.Deserialize<XImagesContainer>(null) ??
                        new XImagesContainer {ObjectType = "AutoDamages", ObjectId = Guid.NewGuid().ToString()});
            }
            // Assigning null clears the stored text to an empty string.
            set
            {
                _images = value;
                _photos = _images?.Serialize() ?? "";
            }
        }

        public IEnumerable<long> RepairmentIds
        {
            // Splits the stored text on the delimiter and drops empty pieces: ":5:12:" gives 5 and
            // 12, and both "" and ":" give an empty list.
            get
            {
                if (_repairmentIds == null)
                {
                    _repairmentIds = _allRepairments.Split(RedundancyDelimiter.ToCharArray(),
                                   StringSplitOptions.RemoveEmptyEntries)
                                   .Select(fstr => fstr.GetLong()).ToList() ?? new List<long>();
                }
                return _repairmentIds;
            }
            // Always starts with the delimiter and ends each id with one, so [5, 12] becomes
            // ":5:12:". An empty sequence stores ":", while null stores "". Both read back as an
            // empty list.
            set
            {
                _repairmentIds = null;
                if (value != null)
                {
                    _allRepairments = value.Aggregate(new StringBuilder(RedundancyDelimiter),
                                                      (sb, f) => sb.Append(f.ToString()).Append(RedundancyDelimiter)).ToString();
                }
                else
                {
                    _allRepairments = "";
                }
            }
        }

        /// <summary>
        /// Reads, extends and reassigns the whole list, so the stored string is rebuilt. Distinct
        /// keeps an id that is already linked from appearing twice.
        /// </summary>
        public void AddRepairmentId(long rId)
        {
            var li = RepairmentIds.ToList();
            li.Add(rId);
            RepairmentIds = li.Distinct();
        }

        /// <summary>
        /// Removes only the first matching id, and does nothing if the id is not linked; the string
        /// is rebuilt either way.
        /// </summary>
        public void RemoveRepairmentId(long rId)
        {
            var li = RepairmentIds.ToList();
            li.Remove(rId);
            RepairmentIds = li;
        }

        public long ActId { get; set; }
        public long СoordinateX { get; set; }
        public long СoordinateY { get; set; }

        public long Number { get; set; }

        /// <summary>
        /// Runs after the base fields are loaded. The date, boolean and number columns go through
        /// Convert, so they must hold values rather than database nulls for the load to succeed.
        /// </summary>
        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            base.LoadAdditionalFields(reader);
            DamageTypeName = reader["damageType"].ToString();
            _removeDamageComment = reader["removeDamageComment"].ToString();
            _detalization = reader["detalization"].ToString();
            _addingTime = Convert.ToDateTime(reader["addingTime"]);
            _removeTime = Convert.ToDateTime(reader["removeTime"]);
            _viewInAct = Convert.ToBoolean(reader["viewInAct"]);
            _photos = reader["images"].ToString();
            _allRepairments = reader["allRepairments"].ToString();
            _damageDetailCode = reader["damageDetailCode"].ToString();

            DamageTypeCode = reader["damageTypeCode"].ToString();
            RepairTypeName = reader["repairTypeName"].ToString();
            RepairTypeCode = reader["repairTypeCode"].ToString();

            ActId = Convert.ToInt64(reader["actId"]);
            СoordinateX = Convert.ToInt64(reader["coordinateX"]);
            СoordinateY = Convert.ToInt64(reader["coordinateY"]);

            Number = Convert.ToInt64(reader["number"]);
        }

        protected override void PreUpdate()
        {
        }

        protected override void PreAdd()
        {
        }

        protected override string GetTableName()
        {
            return AutoDamagesConfig.TableName;
        }

        /// <summary>
        /// Parameter names mirror the column names read in LoadAdditionalFields; a new column needs
        /// a matching line here, in UpdateAdditionalFields and in the loader.
        /// </summary>
        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            base.AddAdditionalFields(cmd);
            cmd.Parameters.AddWithValue("@damageType", DamageTypeName);
            cmd.Parameters.AddWithValue("@removeDamageComment", _removeDamageComment);
            cmd.Parameters.AddWithValue("@detalization", _detalization);
            cmd.Parameters.AddWithValue("@addingTime", _addingTime);
            cmd.Parameters.AddWithValue("@removeTime", _removeTime);
            cmd.Parameters.AddWithValue("@viewInAct", _viewInAct);
            cmd.Parameters.AddWithValue("@images", _photos);
            cmd.Parameters.AddWithValue("@allRepairments", _allRepairments);
            cmd.Parameters.AddWithValue("@damageDetailCode", _damageDetailCode);

            cmd.Parameters.AddWithValue("@damageTypeCode", DamageTypeCode);
            cmd.Parameters.AddWithValue("@repairTypeName", RepairTypeName);
            cmd.Parameters.AddWithValue("@repairTypeCode", RepairTypeCode);

            cmd.Parameters.AddWithValue("@actId", ActId);
            cmd.Parameters.AddWithValue("@coordinateX", СoordinateX);
            cmd.Parameters.AddWithValue("@coordinateY", СoordinateY);

            cmd.Parameters.AddWithValue("@number", Number);
        }

        /// <summary>
        /// Sends the same parameter set as AddAdditionalFields; the two lists must stay in step so
        /// an update writes every column an insert does.
        /// </summary>
        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            base.UpdateAdditionalFields(cmd);
            cmd.Parameters.AddWithValue("@damageType", DamageTypeName);
            cmd.Parameters.AddWithValue("@removeDamageComment", _removeDamageComment);
            cmd.Parameters.AddWithValue("@detalization", _detalization);
            cmd.Parameters.AddWithValue("@addingTime", _addingTime);
            cmd.Parameters.AddWithValue("@removeTime", _removeTime);
            cmd.Parameters.AddWithValue("@viewInAct", _viewInAct);
            cmd.Parameters.AddWithValue("@images", _photos);
            cmd.Parameters.AddWithValue("@allRepairments", _allRepairments);
            cmd.Parameters.AddWithValue("@damageDetailCode", _damageDetailCode);

            cmd.Parameters.AddWithValue("@damageTypeCode", DamageTypeCode);
            cmd.Parameters.AddWithValue("@repairTypeName", RepairTypeName);
            cmd.Parameters.AddWithValue("@repairTypeCode", RepairTypeCode);

            cmd.Parameters.AddWithValue("@actId", ActId);
            cmd.Parameters.AddWithValue("@coordinateX", СoordinateX);
            cmd.Parameters.AddWithValue("@coordinateY", СoordinateY);

            cmd.Parameters.AddWithValue("@number", Number);
        }

        /// <summary>
        /// Builds a new transfer object on each read. Reading Images can create an empty container.
        /// An empty detail code is sent as "other". Removal is disabled once the damage is linked
        /// to an act or a repairment, meaning ActId or RepairmentId is above zero.
        /// </summary>
        public AutoDamageDto DamageDto
        {
            get
            {
                return new AutoDamageDto
                {
                    ID = Id,
                    Comment = DamageComment,
                    X = СoordinateX,
                    Y = СoordinateY,
                    Images = Images.Images,
                    DamageTypeCode = DamageTypeCode,
                    DamageTypeName = DamageTypeName,
                    DetailCode = string.IsNullOrEmpty(DamageDetailCode)?"other": DamageDetailCode,
                    DetailName = DamageDetailName,
                    StringNumber = Number,
                    RepairTypeCode = RepairTypeCode,
                    RepairTypeName = RepairTypeName,
                    DisableRemove = ActId>0 || RepairmentId>0
                };
            }
            
        }
    }

    public class DamageItemsFactory : DefaultTaskItemsFactory<DamageInfo>
    {
        protected override bool OnlyCreatedDefault { get; } = true;
        public DamageItemsFactory() : base(AutoDamagesConfig.TableName)
        {
        }

        /// <summary>
        /// Adds one equality condition per id argument, each on its own column. With onlyOpened it
        /// also requires employeeid at or below zero, which excludes damages that have a remove
        /// user. Results are ordered newest first by addingTime.
        /// </summary>
        public TaskFilter GetItemsFilter(long? autoId, long? dogId, long? repairmentId, long? actId, bool onlyOpened)
        {
            var filter = CreateFilter();

            var sb = new StringBuilder();
            AppendFilter(filter, sb, autoId, null, Conditions.Equal, "objectid_1", "objectid_1");
            AppendFilter(filter, sb, dogId, null, Conditions.Equal, "objectid_2", "objectid_2");
            AppendFilter(filter, sb, repairmentId, null, Conditions.Equal, "objectid_3", "objectid_3");
            AppendFilter(filter, sb, actId, null, Conditions.Equal, "actId", "actId");

            if (onlyOpened)
            {
                AppendFilter(filter, sb, 0, null, Conditions.LessOrEqual, "employeeid", "employeeid");
            }

            filter.AdditionalFilter += sb.ToString();
            filter.OrderQuery = "order by addingTime desc";
            filter.OrderColumnType = "datetime";
            return filter;
        }

        public IEnumerable<DamageInfo> GetItems(long? autoId, long? dogId, long? repairmentId, long? actId, bool onlyOpened, System.Data.IDbTransaction transaction)
        {
            return GetByFilter(GetItemsFilter(autoId, dogId, repairmentId, actId, onlyOpened), transaction);
        }

        /// <summary>
        /// Finds damages by repairment using the delimiter-wrapped format: id 5 produces
        /// "allRepairments LIKE '%:5:%'". The id is a long, so only digits and a sign enter the SQL
        /// text.
        /// </summary>
        public List<DamageInfo> GetAllDamagesByRepairment(long repairmentId, bool onlyOpened, System.Data.IDbTransaction transaction)
        {
            var filter = CreateFilter();
            var sb = new StringBuilder();
            sb.Append($" allRepairments LIKE '%{DamageInfo.RedundancyDelimiter}{repairmentId}{DamageInfo.RedundancyDelimiter}%'");

            if (onlyOpened)
            {
                if (0 < sb.Length)
                {
                    sb = sb.Append(" and ");
                }
                sb.Append("employeeid <= 0");
            }

            // The condition is wrapped in parentheses and joined with "and" so it cannot change
            // the meaning of any filter already on the base filter.
            if (0 < sb.Length)
            {
                if (!string.IsNullOrEmpty(filter.AdditionalFilter))
                {
                    filter.AdditionalFilter += " and ";
                }
                filter.AdditionalFilter += $"({sb})";
            }
            return GetByFilter(filter, transaction).ToList();
        }

        /// <summary>
        /// Shortcut for GetItems with only the auto id set.
        /// </summary>
        public IEnumerable<DamageInfo> GetAutoDamages(long autoId, bool onlyOpened, System.Data.IDbTransaction transaction)
        {
            return GetItems(autoId, null, null, null, onlyOpened, transaction);
        }

        /// <summary>
        /// Returns damages created at or before the moment that were either never removed or
        /// removed after it. For example, a damage created at 10:00 and removed at 12:00 is
        /// included for 11:00 but not for 13:00.
        /// </summary>
        public IEnumerable<DamageInfo> GetDamagesByAutoAtTheMoment(long autoId, DateTime moment, System.Data.IDbTransaction transaction)
        {
            var filter = CreateFilter();
            var sb = new StringBuilder();
            AppendFilter(filter, sb, autoId, null, Conditions.Equal, "objectid_1", "objectid_1");
            AppendFilter(filter, sb, moment, null, Conditions.LessOrEqual, "currenttime", "creationtime");
            filter.FilterParams.Add(new SqlParameter("@minDateTime", OBBELOR.Libs.DateTime2.MinSystemDate));
            // The appended text uses @currenttime, the parameter named in the date AppendFilter
            // call above, and its leading AND depends on that call having already written a
            // condition.
            sb.Append(" AND (removeTime = @minDateTime OR removeTime > @currenttime)");
            filter.AdditionalFilter += sb.ToString();
            return GetByFilter(filter, transaction);
        }
    }
}
