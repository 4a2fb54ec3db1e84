/*
 * Holds an event record that links a master object to a slave object, saved as a Task in the table
 * named by Config.TableName. Event fields reuse inherited storage: master type in SystemId, master
 * id in _object1, slave type in _object2, slave id in _resultComment, title in _title. The only
 * extra column is isImportant, which the add, update and load overrides write as 1 or 0 and read
 * back.
 */
using System;
using System.Data.SqlClient;
using OBBELOR.Libs.Services.Tasks;

namespace DRADELIN.Base.Events
{
    public class Config
    {
        /// <summary>
        /// Returned by EventInfo.GetTableName.
        /// </summary>
        public const string TableName = "object_events";
    }

    /// <summary>
    /// Информация о событии
    /// </summary>
    public class EventInfo : Task, IEventTapeItem
    {
        private bool _isImportant;

        // Таблица мастер объекта
        public Common.BaseObjects.BaseObjectTypes MasterObjectType
        {
            get
            {
                Common.BaseObjects.BaseObjectTypes objType = Common.BaseObjects.BaseObjectTypes.None;
                // A zero or negative SystemId reads as None; a positive value is cast without
                // checking that it is a defined member, so SystemId 7 yields (BaseObjectTypes)7.
                if (SystemId > 0)
                {
                    objType = (Common.BaseObjects.BaseObjectTypes) SystemId;
                }
                return objType;
            }
            set
            {
                SystemId = (int)value;
            }
        }

        // Мастер объект
        public long MasterObjectId
        {
            get { return _object1; }
            set { _object1 = value; }
        }

        // Таблица подчиненного объекта
        public EventSlaveObjectType SlaveObjectType
        {
            get
            {
                EventSlaveObjectType objType = EventSlaveObjectType.None;
                // Same rule as MasterObjectType: only a positive _object2 is cast, and anything
                // else gives None.
                if (_object2 > 0)
                {
                    objType = (EventSlaveObjectType) _object2;
                }
                return objType;
            }
            set { _object2 = (int) value; }
        }

        // Подчиненный объект //long или guid слейв объекта
        public string SlaveObjectId
        {
            // Stored as given in a text field; nothing here parses or validates it.
            get { return _resultComment; }
            set { _resultComment = value; }
        }

        public string SlaveObjectTitle
        {
            get
            {
                string title = _title;
                // A null or empty stored title falls back to the generic title for the current
                // SlaveObjectType, so changing the type changes this fallback.
                if (String.IsNullOrEmpty(title))
                {
                    title = EventsFactory.GetSlaveObjectTypeTitle(SlaveObjectType);
                }
                return title;
            }
        }
        
        // Произошло важное событие, необходимо отобразить его акцентированно
        public bool IsImportant
        {
            get { return _isImportant; }
            set { _isImportant = value; }
        }
        
        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            cmd.Parameters.AddWithValue("@isImportant", _isImportant ? 1 : 0);
            
            // необходимо вызывать в конце функции
            base.AddAdditionalFields(cmd);
        }

        protected override string GetTableName()
        {
            return Config.TableName;
        }

        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            // Base fields load first; isImportant is read by column name, and any non-zero stored
            // number converts to true.
            base.LoadAdditionalFields(reader);
            _isImportant = Convert.ToBoolean(reader["isImportant"]);
        }

        /// <summary>
        /// These three overrides only delegate to the base class.
        /// </summary>
        protected override void PostUpdate()
        {
            base.PostUpdate();
        }

        protected override void PreAdd()
        {
            base.PreAdd();
        }

        protected override void PreUpdate()
        {
            base.PreUpdate();
        }

        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            // Here the base parameters are added before @isImportant, the reverse of
            // AddAdditionalFields, whose comment requires the base call last.
            base.UpdateAdditionalFields(cmd);

            cmd.Parameters.AddWithValue("@isImportant", _isImportant ? 1 : 0);
        }
    }
}
