/*
 * Represents a catalog property whose database column is computed by a SQL expression rather than
 * stored. The formula lives in AdditionalInfo, and the result type is kept as a number in the
 * column-type field. Text conversion borrows a temporary property of that result type. Insert,
 * Update and Delete keep the computed column in step with the property row: insert adds the
 * column, update drops and re-adds it, and delete drops it before removing the row. Each overload
 * without a transaction opens its own connection and transaction, and on failure either throws or
 * logs, depending on Logs.LoggingType.
 */
using System;
using System.Text;
using System.Data;
using XmlSerializerPlus;

namespace Tortalor.Aquilon2.Core
{
    [Serializable]
    [KORM.ClassMap("Properties_{CatalogId}")]

    public class ComputeProperty : Property
    {
        /// <summary>
        /// Holds whatever the result type produces. Assigning through ObjectValue makes no type
        /// check.
        /// </summary>
        [PropertyValue]
        private object _objectValue;

        public ComputeProperty()
        {
            Init("0", PropertyType.ComputeProperty);
        }

        public ComputeProperty(PropertyType type)
        {
            ComputeType = type;
            Init("0", PropertyType.ComputeProperty);
        }

        public ComputeProperty(ContentLanguage currentLanguage, PropertyType type)
            : base(currentLanguage)
        {
            ComputeType = type;
            Init("0", PropertyType.ComputeProperty);
        }

        public ComputeProperty(ContentLanguage currentLanguage, long catalogId, PropertyType type)
            : base(currentLanguage, catalogId)
        {
            ComputeType = type;
            Init("0", PropertyType.ComputeProperty);
        }

        public ComputeProperty(ContentLanguage currentLanguage, long catalogId, long id)
            : base(currentLanguage, catalogId, id)
        {
            Init("0", PropertyType.ComputeProperty);
        }


        public ComputeProperty(long id, string title, string description, string metaTitle, string metaDescription,
            string metaKeywords, DateTime creationDate, ContentLanguage currentLanguage, User lastChangeAuthor,
            long lastChangeAuthorId, DateTime lastModification, User owner, long ownerId, long sortIndex,
            EntityMetaStatus metaStatus, long catalogId, long groupId, PropertyType ptype, object value,
            PropertiesGroup group, bool isGlobal, bool isLigual, bool isMain, bool isGroup, long holderId,
            string additionalInfo, string defaultValue, string alias, bool isRequired, bool isUnique, bool isSystem)
            : base(id, title, description, metaTitle, metaDescription, metaKeywords, creationDate, currentLanguage, lastChangeAuthor,
            lastChangeAuthorId, lastModification, owner, ownerId, sortIndex, metaStatus, catalogId, groupId, ptype, value,
            group, isGlobal, isLigual, isMain, isGroup, holderId, additionalInfo, defaultValue, alias, isRequired, isUnique, isSystem)
        {
        }


        #region Properties

        [KORM.PropertyMap(Ignore=true)]
        public override object ObjectValue
        {
            get { return _objectValue; }
            set { _objectValue = value; }
        }

        [KORM.PropertyMap(Ignore = true)]
        public override string StringValue
        {
            get
            {
                // Converts through a throwaway property of ComputeType: the enum name is mapped to
                // a property type, and ToProperty builds an instance whose own rules then apply.
                // For example, with ComputeType BooleanProperty, a stored string value makes that
                // property's ObjectValue throw.
                Property p = ToProperty(Property.PropertyNameToType(ComputeType.ToString()));
                p.ObjectValue = _objectValue;

                return p.StringValue;
            }
            set
            {
                Property p = ToProperty(Property.PropertyNameToType(ComputeType.ToString()));
                // Parsing also goes through the result type. For BooleanProperty, the text "true"
                // leaves a boxed long 1 in _objectValue. In every case _objectValue takes whatever
                // the temporary holds afterwards.
                p.StringValue = value;

                _objectValue = p.ObjectValue;
            }
        }

        [KORM.PropertyMap(Ignore = true)]
        public string ComputeFormula
        {
            get
            {
                return AdditionalInfo;
            }
            set { AdditionalInfo = value; }
        }

        [KORM.PropertyMap(Ignore = true)]
        public PropertyType ComputeType
        {
            get
            {
                // The result type is stored as the text of its numeric enum value. A null or
                // non-numeric stored string makes long.Parse throw.
                return (PropertyType)long.Parse(__systemColumnType);
            }
            set
            {
                __systemColumnType = ((long)value).ToString();
            }
        }

        public override string _systemColumnType
        {
            get
            {
                // Returns the stored enum number rather than an SQL type name, unlike the other
                // property types.
                return __systemColumnType;
            }
            set
            {
                __systemColumnType = value;
            }
        }

        #endregion

        #region Methods

        internal bool DropAndAddColumn(bool DropConstraint)
        {
            // Returns true only after the commit. On any failure it rolls back, then either
            // rethrows when LoggingType is ThrowOut, or writes a log entry and returns false.
            bool ret = false;
            using (System.Data.IDbConnection conn = KORM.ORM.DataProvider.GetNewDbConnection())
            {
                System.Data.IDbTransaction tran = null;
                try
                {
                    conn.Open();
                    tran = conn.BeginTransaction();

                    DropAndAddColumn(tran, DropConstraint);

                    tran.Commit();

                    ret = true;
                }
                catch (Exception e)
                {
                    if (tran != null)
                        tran.Rollback();
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut)
                        throw e;
                    else
                        new Logs(1, "Cannot change ComputeProperty, Error: " + e.Message, e.StackTrace).InsertIdentity();

                    ret = false;
                }
                finally
                {
                    conn.Close();
                }
            }
            return ret;
        }

        internal void DropAndAddColumn(System.Data.IDbTransaction tran, bool DropConstraint)
        {
            StringBuilder sb = new StringBuilder();

            // The table is Groups_ or Items_ plus CatalogId, and the column is Property_ plus the
            // language ID and the property ID. A lingual property gets one column per content
            // language; any other property gets only the default language's column.
            if (this.IsLingual)
                foreach (long key in BaseInfo.ContentLanguages.Keys)
                {
                    // With false, the existing column is dropped before it is re-added; true skips
                    // the drop. For example, catalog 3, property 12, language 1, an item and
                    // formula Price*2 with false give " ALTER TABLE Items_3 drop column
                    // Property_1_12 ALTER TABLE Items_3 ADD Property_1_12 AS Price*2".
                    if (!DropConstraint)
                        sb.AppendFormat(" ALTER TABLE {3}_{0} drop column Property_{1}_{2}", CatalogId, key, ID, IsGroup ? "Groups" : "Items");
                    // ComputeFormula is inserted as written after AS, so it must be a valid SQL
                    // expression for that table.
                    sb.AppendFormat(" ALTER TABLE {4}_{0} ADD Property_{1}_{2} AS {3}", CatalogId, key, ID, ComputeFormula, IsGroup ? "Groups" : "Items");
                }
            else
            {
                if (!DropConstraint)
                    sb.AppendFormat(" ALTER TABLE {3}_{0} drop column Property_{1}_{2}", CatalogId, BaseInfo.ConfigSettings.DefaultLanguage.ID, ID, IsGroup ? "Groups" : "Items");
                sb.AppendFormat(" ALTER TABLE {4}_{0} ADD Property_{1}_{2} AS {3}", CatalogId, BaseInfo.ConfigSettings.DefaultLanguage.ID, ID, ComputeFormula, IsGroup ? "Groups" : "Items");
            }


            // All statements run as one batch on the given transaction.
            KORM.ORM.DataQueries.Command(sb.ToString(), tran);


        }

        public override bool Delete()
        {
            bool ret = false;
            // Same pattern as the DropAndAddColumn overload without a transaction: its own
            // connection and transaction, then either commit and true, or rollback followed by a
            // rethrow or a log entry and false.
            using (System.Data.IDbConnection conn = KORM.ORM.DataProvider.GetNewDbConnection())
            {
                System.Data.IDbTransaction tran = null;
                try
                {
                    conn.Open();
                    tran = conn.BeginTransaction();

                    Delete(tran);

                    tran.Commit();

                    ret = true;
                }
                catch (Exception e)
                {
                    if (tran != null)
                        tran.Rollback();
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut)
                        throw e;
                    else
                        new Logs(1, "Cannot change ComputeProperty, Error: " + e.Message, e.StackTrace).InsertIdentity();

                    ret = false;
                }
                finally
                {
                    conn.Close();
                }
            }
            return ret;
        }

        public override bool Delete(System.Data.IDbTransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }
            if (transaction.Connection == null)
            {
                throw new ArgumentNullException("transaction.Connection");
            }

            // Only a global property can be deleted here. A non-global one throws before any SQL
            // runs.
            if (!this.IsGlobal)
            {
                throw new Exception("Compute property must be global");
            }

            StringBuilder sb = new StringBuilder();

            if (this.IsLingual)
                foreach (long key in BaseInfo.ContentLanguages.Keys)
                {
                    sb.AppendFormat(" ALTER TABLE {3}_{0} drop column Property_{1}_{2}", CatalogId, key, ID, IsGroup ? "Groups" : "Items");
                }
            else
                sb.AppendFormat(" ALTER TABLE {3}_{0} drop column Property_{1}_{2}", CatalogId, BaseInfo.ConfigSettings.DefaultLanguage.ID, ID, IsGroup ? "Groups" : "Items"); 


            // The columns are dropped before base.Delete removes the property, both on the
            // caller's transaction. The method returns true whenever nothing throws.
            KORM.ORM.DataQueries.Command(sb.ToString(), transaction);

            base.Delete(transaction);

            return true;
        }

        public override bool Update()
        {
            // The column is rebuilt in a separate new transaction even when base.Update reports
            // false. A failure in the rebuild shows only as a log entry or an exception, never in
            // the returned value.
            bool ok = base.Update();

            DropAndAddColumn(false);

            return ok;
        }

        public override bool Update(IDbTransaction transaction)
        {
            bool ok = base.Update(transaction);

            // Here the rebuild shares the caller's transaction, so a column error propagates
            // instead of being logged.
            DropAndAddColumn(transaction, false);

            return ok;
        }

        public override object InsertIdentity(System.Data.IDbTransaction PropTran, bool isUseID)
        {
            object res = base.InsertIdentity(PropTran, isUseID);

            // Runs after the base insert on the same transaction and passes true, so only ADD
            // statements are issued for the new column.
            DropAndAddColumn(PropTran, true);

            return res;
        }

        public override object Clone()
        {
            // The full constructor doesn't take the column type, so the initializer copies it,
            // which preserves ComputeType in the clone.
            return new ComputeProperty(_ID, _title.Clone().ToString(), _description.Clone().ToString(),
            _metaTitle.Clone().ToString(), _metaDescription.Clone().ToString(), _metaKeywords.Clone().ToString(), _creationDate,
            _currentLanguage, null, _lastChangeAuthorId, _lastModification, null, _ownerId, _sortIndex,
            _metaStatus, _catalogId, _propertiesGroupId, _ptype, _value, null, _isGlobal, _isLingual, _isMain, _isGroup, _holderId,
            _additionalInfo, _systemDefaultValue, _alias, _isRequired, _isUnique, _isSystem){_systemColumnType = _systemColumnType};
        }

        #endregion
    }
}
