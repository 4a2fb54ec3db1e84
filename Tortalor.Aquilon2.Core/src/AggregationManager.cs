/*
 * Builds one SQL SELECT that counts rows of a catalog's item or group table and computes one
 * aggregate per requested property. It runs the query on the caller's transaction or on a fresh
 * connection. Each result is written into the matching field's ResultProperty.ObjectValue, and the
 * count is returned. Fields from another catalog, or of the wrong kind, are either thrown on or
 * logged and left out, depending on Logs.LoggingType. Global properties are read from columns of
 * the main table. Local properties come from ItemData_{catalog} rows joined under the alias
 * Local_{id}. The filter text, extra tables and parameters come from the FilterManager.
 */
namespace Tortalor.Aquilon2.Core
{
    #region Using

    using System;
    using System.Data;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Text;
    using static Tortalor.KORM.ORM;

    #endregion

    [Serializable]
    static public class AggregationManager
    {
		public static long Aggregate(DbItems entity, long catalogId, long groupId, HolderStatus holderStatus, FilterManager fm, ref List<AggrField> fields)
		{
			// A null transaction makes the main overload open and close its own connection.
			return Aggregate(entity, catalogId, groupId, holderStatus, fm, ref fields, null); 
		}
        public static long Aggregate(DbItems entity, long catalogId, long groupId, HolderStatus holderStatus, FilterManager fm, ref List<AggrField> fields, IDbTransaction transaction)
        {
            // Stays -1 when the reader returns no row.
            long retVal = -1;
            List<AggrField> selectedFields = new List<AggrField>();
            StringBuilder sb = new StringBuilder();			

            // Only Item or Group is accepted, because the entity name becomes the table prefix,
            // for example Items_ or Groups_.
            if (entity != DbItems.Item && entity != DbItems.Group)
            {
                throw new Exception(@"Cannot build aggregate query entity is """ + entity.ToString() + @"""");								
            }

            // Count is always column 0; aggregate columns follow in the order of the selected
            // fields, and the reading loops below depend on that order.
            sb.Append(" Select count(maintable.id) as count ");
            foreach(AggrField fld in fields)			
            {
                Property prop = fld.ResultProperty;
                // A field from another catalog gets no column and no join.
                if (prop.CatalogId != catalogId)
                {
					if (Logs.LoggingType == Logs.LogsType.ThrowOut)
					{
						throw new Exception(@"Cannot build aggregate query, Property skipped, " +
							@"Error: Property.CatalogId != catalogId");
					}
					else
					{
						(new Logs(1, @"Cannot build aggregate query, Property skipped, " +
							@"Error: Property.CatalogId != catalogId")).InsertIdentity();
					}
                }
                else if (!prop.IsGroup)
                {
                    // Non-group properties are aggregated only for items; for groups they are
                    // rejected the same way as a catalog mismatch.
                    if (entity == DbItems.Item)
                    {
                        selectedFields.Add(fld);
                        // The global or local branch decides whether the column comes from the
                        // main table or from the Local_{id} join.
                        if (prop.IsGlobal)						
                            WorkOutGlobalProperty(fld, ref sb);							
                        else												
                            WorkOutLocalPropertyColumn(fld, ref sb);							

                    } 
                    else
                    {
						if (Logs.LoggingType == Logs.LogsType.ThrowOut)
						{
							throw new Exception(@"Cannot build aggregate query, Error: Property:" +
								prop.ID + @" has IsGroup = true when entity is Item");
						}
						else
						{
							(new Logs(1, @"Cannot build aggregate query, Error: Property:" +
								prop.ID + @" has IsGroup = true when entity is Item")).InsertIdentity();
						}
                    }
                }
                else if (prop.IsGlobal) 
				{						
					// Group properties are used only when global; a non-global group property is
					// dropped without a log entry.
					selectedFields.Add(fld);
					WorkOutGlobalProperty(fld, ref sb);
				}
            }

            // For Item with catalog 7 this emits "from Items_7 maintable (nolock)", followed by
            // any extra tables the filter needs. The nolock hint makes SQL Server read without
            // taking shared locks.
            sb.AppendFormat
            (
                @"from {0}s_{1} maintable (nolock) {2} ",
                entity.ToString(),
                catalogId,
				fm.GetAddTablesString()
            );

            // Only the selected fields get joins (the join skips global ones), so a skipped field
            // adds no join.
            WorkOutLocalPropertyJoins(selectedFields, ref sb);
            string filter = fm.GetFilterSqlString();

            // WHERE is written only when at least one condition will follow, so an unfiltered
            // query stays valid.
            if (filter != "" || groupId >= 0 || holderStatus != default(HolderStatus))
            {
                sb.Append(" WHERE ");
            }
            if (groupId >= 0)
            {
                // A negative groupId means no group restriction. Items are matched on groupId and
                // groups on parentId.
                sb.AppendFormat(" {0} = {1} ", entity == DbItems.Item ? "groupId" : "parentId", groupId);
            }

            // default(HolderStatus) means no status filter; any other value is compared by its
            // integer code.
            if (holderStatus != default(HolderStatus))
            {
                if (groupId >= 0)
                {
                    sb.Append(" and ");
                }

                sb.AppendFormat(" (maintable.status = {0})", (int)holderStatus );
            }
            sb.Append(filter);

            // With no group or status condition, a filter starting with "\n\tAND" would directly
            // follow WHERE. For example, "WHERE \n\tAND x=1" becomes "WHERE x=1". When a condition
            // precedes it, the AND is kept to join the two.
            sb.Replace("WHERE \n\tAND", "WHERE");

            IDataReader reader = null;           
			IDbCommand cmd = null;

			if (transaction != null) 			
			{
				cmd = Tortalor.KORM.ORM.DataProvider.GetNewDbCommand(sb.ToString(), transaction);
				// The filter's SqlParameters are copied by name and value into parameters created
				// by the provider's own command.
				foreach(SqlParameter param in fm.SqlParameters)
				{
					IDataParameter iparam = cmd.CreateParameter();
					iparam.ParameterName = param.ParameterName;
					iparam.Value = param.Value;
					cmd.Parameters.Add(iparam);
				}

				reader = cmd.ExecuteReader();
				if (reader.Read())
				{
					retVal = Convert.ToInt64(reader[0]);

					for(int i = 0; i < selectedFields.Count; i++)
					{
						// Column 0 is the count, so field i reads column i+1. A NULL aggregate,
						// such as SUM over no rows, is stored as 0.
						selectedFields[i].ResultProperty.ObjectValue = (reader[i+1] is System.DBNull) ? 0 : reader[i+1];					
					}				
				}                
				// Only the reader is closed here; the caller owns the transaction and its
				// connection.
				reader.Close();				
			}

			else
			{
					// The using block disposes the connection even if the query throws.
					using(IDbConnection connection = Tortalor.KORM.ORM.DataProvider.GetNewDbConnection())
					{
						connection.Open();
						cmd = Tortalor.KORM.ORM.DataProvider.GetNewDbCommand(sb.ToString(), connection);
						foreach(SqlParameter param in fm.SqlParameters)
						{
							IDataParameter iparam = cmd.CreateParameter();
							iparam.ParameterName = param.ParameterName;
							iparam.Value = param.Value;
							cmd.Parameters.Add(iparam);
						}

						reader = cmd.ExecuteReader();
						if (reader.Read())
						{
							retVal = Convert.ToInt64(reader[0]);

							for(int i = 0; i < selectedFields.Count; i++)
							{
								selectedFields[i].ResultProperty.ObjectValue = (reader[i+1] is System.DBNull) ? 0 : reader[i+1];					
							}				
						}
						reader.Close();
						connection.Close();
					}
			}
            return retVal;
        }

        #region Work out queries events

        static void WorkOutGlobalProperty(AggrField fld, ref StringBuilder sb)
        {
            // For SUM on property 12 with language 1, this emits ", SUM(Property_1_12) as
            // Property_12_SUM". The enum member name serves as the SQL function name. A lingual
            // property uses its current language; any other uses the configured default.
            sb.AppendFormat
            (
                ", {0}(Property_{1}_{2}) as Property_{2}_{0} ",
                fld.AggrType.ToString(),
                fld.ResultProperty.IsLingual ?
                        fld.ResultProperty.CurrentLanguage.ID :
                        BaseInfo.ConfigSettings.DefaultLanguage.ID,
                fld.ResultProperty.ID
            );
        }
        /// <summary>
        /// Reads the local value column, named by the property's column type, from the join alias
        /// Local_{id} added by WorkOutLocalPropertyJoins.
        /// </summary>
        static void WorkOutLocalPropertyColumn(AggrField fld, ref StringBuilder sb)
        {
            // For MAX on property 12 with column type "int", this emits ", MAX(Local_12.int) as
            // Property_12_MAX".
            sb.AppendFormat
            (
                ", {0}(Local_{1}.{2}) as Property_{1}_{0} ",
                fld.AggrType.ToString(),
                fld.ResultProperty.ID,
                fld.ResultProperty._systemColumnType
            );
        }
        /// <summary>
        /// Adds one join per local field; must stay in step with WorkOutLocalPropertyColumn so every
        /// Local_{id} alias it references exists.
        /// </summary>
        static void WorkOutLocalPropertyJoins(List<AggrField> flds, ref StringBuilder sb)
        {
            foreach (AggrField fld in flds)
            {
                if (!fld.ResultProperty.IsGlobal)
                {
                    // This is an inner join, so rows with no value row for a local property in
                    // that language drop out of the count and of every aggregate.
                    sb.AppendFormat
                    (" join ItemData_{0} Local_{1} on Local_{1}.ItemId = maintable.id and Local_{1}.PropertyId = {1} and Local_{1}.LanguageId = {2} ",
                        fld.ResultProperty.CatalogId,
                        fld.ResultProperty.ID,
                        fld.ResultProperty.IsLingual ?
                            fld.ResultProperty.CurrentLanguage.ID :
                            BaseInfo.ConfigSettings.DefaultLanguage.ID
                    );
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Pairs a property with an aggregate function; the query result is written back into
    /// ResultProperty.
    /// </summary>
    [Serializable]
	public class AggrField
    {
        Property _property; 
        AggrTypes _aggrType;
        
        public Property ResultProperty
        {
            get { 
                return _property;
            }
            set
            {
                _property = value;
            }
        }
        
        public AggrTypes AggrType
        {
            get
            {
                return _aggrType;
            }
            set
            {
                _aggrType = value;
            }
        }

        public AggrField(Property property, AggrTypes aggrType)
        {
            ResultProperty = property;
            AggrType = aggrType;
        }      

        public  AggrField Clone()
        {
            // The property is cloned as well, so aggregating on a clone leaves the original
            // property's value untouched.
            return new AggrField((Property)_property.Clone(), _aggrType);
        }
    }	
}
