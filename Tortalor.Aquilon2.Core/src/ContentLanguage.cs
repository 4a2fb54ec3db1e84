/*
 * Models a content language stored in the Languages table and keeps the database schema in step
 * with the set of languages. Each language gets its own set of text columns, named with the
 * language id as a suffix, in the shared tables and in each catalog's tables. InsertIdentity
 * inserts the row and adds those columns, plus property columns or ItemData rows, inside one
 * transaction. Delete removes the row and drops the same columns. GetDefaultFromDB and
 * GetAllFromDB read languages back and set CurrentLanguage on each result, and both write paths
 * update BaseInfo.ContentLanguages and mark CatalogsCache as not actual.
 */
namespace Tortalor.Aquilon2.Core
{
	#region Using Directives

	using System;
	using System.Text;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SqlClient;

	using Tortalor.KORM;
	using ORM = Tortalor.KORM.ORM;

	#endregion

	/// <summary>
	/// Represents a Language object
	/// </summary>
	[Serializable]
	[ClassMap("Languages")]
	public class ContentLanguage : DbItem, ICloneable
	{
		#region Private Members

		/// <summary>
		/// Backing field for ShortName; the setter stores any value, null included, without checks.
		/// </summary>
		private string _shortName;

		#endregion

		#region Constructors

		/// <summary>
		/// Default constructor
		/// </summary>
		public ContentLanguage() { }

		/// <summary>
		/// Only CurrentLanguage is taken from cl; the id, title and short name of cl are not
		/// copied.
		/// </summary>
		public ContentLanguage(ContentLanguage cl)
		{
			CurrentLanguage = cl;
		}

		/// <summary>
		/// CurrentLanguage points at this object itself, which InsertIdentity treats as the
		/// first-language case when it picks the order of its schema steps.
		/// </summary>
		public ContentLanguage(string title, string shortName)
		{
			this.Title = title;
			this.ShortName = shortName;
			this.CurrentLanguage = this;
		}

		/// <summary>
		/// Unlike the two-argument form, the caller chooses the language the texts are expressed
		/// in, so InsertIdentity takes the path for an additional language.
		/// </summary>
		public ContentLanguage(string title, string shortName, ContentLanguage currentLanguage)
		{
			this.Title = title;
			this.ShortName = shortName;
			this.CurrentLanguage = currentLanguage;
		}

		public ContentLanguage(long id, string title, string shortName, ContentLanguage currentLanguage)
		{
			this.ID = id;
			this.Title = title;
			this.ShortName = shortName;
			this.CurrentLanguage = currentLanguage;
		}

		/// <summary>
		/// Self-referencing CurrentLanguage, as in the title/shortName constructor, but with a
		/// preset id that InsertIdentity can keep.
		/// </summary>
		public ContentLanguage(long id, string title, string shortName)
		{
			this.ID = id;
			this.Title = title;
			this.ShortName = shortName;
			this.CurrentLanguage = this;
		}

		/// <summary>
		/// Full-state constructor used by Clone; every value except ShortName is handed to DbItem.
		/// </summary>
		public ContentLanguage(long id, string title, string shortName,
				string description, string metaTitle, string metaDescription, string metaKeywords,
				DateTime creationDate, ContentLanguage currentLanguage,
				User lastChangeAuthor, long lastChangeAuthorId, DateTime lastModification,
				User owner, long ownerId, long sortIndex, EntityMetaStatus metaStatus,
				string alias, bool isSystem)
			: base( id, title, description, metaTitle, metaDescription, metaKeywords,
					creationDate, currentLanguage,
					lastChangeAuthor, lastChangeAuthorId, lastModification,
					owner, ownerId, sortIndex, metaStatus, alias, isSystem )
		{
			this.ShortName = shortName;
		}

		#endregion

		#region Properites

		/// <summary>
		/// Shorten language name, e.x. "en-US"
		/// </summary>
		public string ShortName
		{
			get
			{
				return _shortName;
			}
			set
			{
				_shortName = value;
			}
		}

		#endregion

		#region InsertIdentity

		/// <summary>
		/// Inserts new contentLanguage object into DB.
		/// </summary>
		/// <returns></returns>
		public override object InsertIdentity()
		{
			// Opens its own connection and transaction; the result is a boxed bool from the
			// overload below.
			return InsertIdentity(false);
		}

		/// <summary>
		/// Runs the transactional overload inside a fresh transaction so the row insert, every
		/// ALTER TABLE and the ItemData inserts commit or roll back together. Returns true after
		/// commit; on any exception it rolls back, then either rethrows (LoggingType ThrowOut) or
		/// writes a Logs entry and returns false.
		/// </summary>
		public override object InsertIdentity(bool IsUseID)
		{
			bool result = true;

			using (IDbConnection conn = ORM.DataProvider.GetNewDbConnection())
			{
				IDbTransaction tran = null;
				try
				{
					conn.Open();
					tran = conn.BeginTransaction();

					InsertIdentity(tran, IsUseID);
					tran.Commit();
				}
				catch (Exception err)
				{
					// tran is still null when Open or BeginTransaction itself failed, so there is
					// nothing to roll back.
					if (tran != null)
					{
						tran.Rollback();
					}

					if (Logs.LoggingType == Logs.LogsType.ThrowOut)
					{
						throw err;
					}
					else
					{
						Logs log = new Logs(1, "Cannot add new language to DB, Error: " + err.Message, err.StackTrace);
						log.InsertIdentity();
					}

					result = false;
				}
				finally
				{
					conn.Close();
				}
			}

			return result;
		}

		/// <summary>
		/// Inserts the Languages row, then adds this language's columns to Languages, Catalogs,
		/// Dictionaries, DictionariesValues and to each catalog's Properties_, PropertiesGroups_,
		/// Items_, Groups_ and ItemsLinks_ tables, then adds property columns or ItemData rows.
		/// Every statement runs on LangTran; the caller commits. It returns true or throws.
		/// </summary>
		public override object InsertIdentity(IDbTransaction LangTran, bool IsUseID)
		{
			// Captured before ID may be changed below, so it records whether the caller supplied
			// an id.
			long langId = this.ID;
			StringBuilder sb = new StringBuilder();
			ContentLanguage defaultLanguage = null;
			Dictionary<long, Catalog> catalogsIds = new Dictionary<long, Catalog>();

			// alter  languages only on insert first language
			if (this.CurrentLanguage == null)
			{
				// A null CurrentLanguage is taken as the first language; it then describes itself.
				this.CurrentLanguage = this;
				// With ID -1 the first language is given id 1, yet langId keeps -1, so the insert
				// further down uses the overload without IsUseID.
				if (ID == -1)
				{
					this.CurrentLanguage.ID = 1;
				}
			}
			else
			{
				//получили язык контента по умолчанию
				defaultLanguage = new ContentLanguage();
				// The default language id comes from SystemSettings inside the same transaction;
				// Int64.Parse throws on a non-numeric value, which aborts the whole insert.
				defaultLanguage.ID = Int64.Parse(DbInfo.GetValue("SystemSettings", "DefaultLanguageID", LangTran));
				defaultLanguage.CurrentLanguage = defaultLanguage;
				// Loads the default language's row; its catalogs and properties are the templates
				// for the columns this language needs.
				defaultLanguage.Select(LangTran);

				//каталоги для языка по умолчанию
				catalogsIds = Catalog.GetAllCatalogs(defaultLanguage, LangTran);
			}

			// Reference check: true when CurrentLanguage was null on entry or was set to this by a
			// constructor.
			if (this.CurrentLanguage == this)  // первый язык контента
			{
				// The Languages columns are added before the row is inserted; with ID 1 this adds
				// Description_1, Title_1, MetaDescription_1, MetaKeywords_1 and MetaTitle_1.
				sb.AppendFormat(" alter table Languages add Description_{0} nvarchar(4000) NOT NULL DEFAULT '' ", this.ID);
				sb.AppendFormat(" alter table Languages add Title_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID);
				sb.AppendFormat(" alter table Languages add MetaDescription_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID);
				sb.AppendFormat(" alter table Languages add MetaKeywords_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID);
				sb.AppendFormat(" alter table Languages add MetaTitle_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID);

				ORM.DataQueries.Command(sb.ToString(), LangTran);

				// вставка в сущность языка с заданным id
				if (langId != -1)
				{
					// A caller-supplied id is passed on together with IsUseID.
					base.InsertIdentity(LangTran, IsUseID);
				}
				else
				{
					base.InsertIdentity(LangTran);
				}

			}
			else
			{
				// вставка в сущность языка с заданным id
				if (langId != -1)
				{
					// Here the row is inserted first, so the ALTER statements below use whatever
					// ID the insert leaves on this object.
					base.InsertIdentity(LangTran, IsUseID);
				}
				else
				{
					// No preset id: IsUseID is forced to false whatever the caller passed.
					base.InsertIdentity(LangTran, false);
				}

				// Same five Languages columns as in the first-language branch, now named with the
				// ID left by the insert.
				sb.AppendFormat(" alter table Languages add Description_{0} nvarchar(4000) NOT NULL DEFAULT '' ", this.ID);
				sb.AppendFormat(" alter table Languages add Title_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID);
				sb.AppendFormat(" alter table Languages add MetaDescription_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID);
				sb.AppendFormat(" alter table Languages add MetaKeywords_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID);
				sb.AppendFormat(" alter table Languages add MetaTitle_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID);

				ORM.DataQueries.Command(sb.ToString(), LangTran);
			}

			// These shared tables get columns for every new language; with ID 3,
			// DictionariesValues gains DisplayValue_3 and DataValue1_3 to DataValue3_3.
			sb = new StringBuilder();
			// для всех языков контента
			sb.AppendFormat(" alter table Catalogs add Description_{0} nvarchar(4000) NOT NULL DEFAULT '' ", this.ID);
			sb.AppendFormat(" alter table Catalogs add Title_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID);
			sb.AppendFormat(" alter table Catalogs add MetaDescription_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID);
			sb.AppendFormat(" alter table Catalogs add MetaKeywords_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID);
			sb.AppendFormat(" alter table Catalogs add MetaTitle_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID);

			sb.AppendFormat(" alter table Dictionaries add Description_{0} nvarchar(4000) NOT NULL DEFAULT '' ", this.ID);
			sb.AppendFormat(" alter table Dictionaries add Title_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID);
			sb.AppendFormat(" alter table Dictionaries add MetaDescription_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID);
			sb.AppendFormat(" alter table Dictionaries add MetaKeywords_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID);
			sb.AppendFormat(" alter table Dictionaries add MetaTitle_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID);

			sb.AppendFormat(" alter table DictionariesValues add DisplayValue_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID);
			sb.AppendFormat(" alter table DictionariesValues add DataValue1_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID);
			sb.AppendFormat(" alter table DictionariesValues add DataValue2_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID);
			sb.AppendFormat(" alter table DictionariesValues add DataValue3_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID);

			ORM.DataQueries.Command(sb.ToString(), LangTran);

			sb = new StringBuilder();
			// catalogsIds is filled only when the default language was loaded. For language 3 and
			// catalog 7, this adds Title_3 and the rest to Properties_7, PropertiesGroups_7,
			// Items_7 and Groups_7, and Value1_3 to Value3_3 to ItemsLinks_7.
			foreach (long catalogId in catalogsIds.Keys)
			{
				sb.AppendFormat(" alter table Properties_{1} add Description_{0} nvarchar(4000) NOT NULL DEFAULT '' ", this.ID, catalogId);
				sb.AppendFormat(" alter table Properties_{1} add Title_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID, catalogId);
				sb.AppendFormat(" alter table Properties_{1} add MetaDescription_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID, catalogId);
				sb.AppendFormat(" alter table Properties_{1} add MetaKeywords_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID, catalogId);
				sb.AppendFormat(" alter table Properties_{1} add MetaTitle_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID, catalogId);
				sb.AppendFormat(" alter table Properties_{1} add DefaultValue_{0} varchar(MAX) NOT NULL DEFAULT '' ", this.ID, catalogId);

				sb.AppendFormat(" alter table PropertiesGroups_{1} add Description_{0} nvarchar(4000) NOT NULL DEFAULT '' ", this.ID, catalogId);
				sb.AppendFormat(" alter table PropertiesGroups_{1} add Title_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID, catalogId);
				sb.AppendFormat(" alter table PropertiesGroups_{1} add MetaDescription_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID, catalogId);
				sb.AppendFormat(" alter table PropertiesGroups_{1} add MetaKeywords_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID, catalogId);
				sb.AppendFormat(" alter table PropertiesGroups_{1} add MetaTitle_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID, catalogId);

				sb.AppendFormat(" alter table Items_{1} add Description_{0} nvarchar(4000) NOT NULL DEFAULT '' ", this.ID, catalogId);
				sb.AppendFormat(" alter table Items_{1} add Title_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID, catalogId);
				sb.AppendFormat(" alter table Items_{1} add MetaDescription_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID, catalogId);
				sb.AppendFormat(" alter table Items_{1} add MetaKeywords_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID, catalogId);
				sb.AppendFormat(" alter table Items_{1} add MetaTitle_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID, catalogId);

				sb.AppendFormat(" alter table Groups_{1} add Description_{0} nvarchar(4000) NOT NULL DEFAULT '' ", this.ID, catalogId);
				sb.AppendFormat(" alter table Groups_{1} add Title_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID, catalogId);
				sb.AppendFormat(" alter table Groups_{1} add MetaDescription_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID, catalogId);
				sb.AppendFormat(" alter table Groups_{1} add MetaKeywords_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID, catalogId);
				sb.AppendFormat(" alter table Groups_{1} add MetaTitle_{0} varchar(255) NOT NULL DEFAULT '' ", this.ID, catalogId);

				// ItemsLinks column names are bracketed in the DDL; the other tables' names are
				// not.
				sb.AppendFormat(" alter table ItemsLinks_{1} add [Value1_{0}] nvarchar(4000) NOT NULL DEFAULT '' ", this.ID, catalogId);
				sb.AppendFormat(" alter table ItemsLinks_{1} add [Value2_{0}] nvarchar(4000) NOT NULL DEFAULT '' ", this.ID, catalogId);
				sb.AppendFormat(" alter table ItemsLinks_{1} add [Value3_{0}] nvarchar(4000) NOT NULL DEFAULT '' ", this.ID, catalogId);

				// Each catalog's text columns run as one batch before that catalog's property
				// work, and the builder is reset for the property statements.
				ORM.DataQueries.Command(sb.ToString(), LangTran);
				sb = new StringBuilder();

				// если нет языка по умолчанию, свойства не обновляем
				if (defaultLanguage == null)
				{
					// Without a loaded default language there are no properties to copy, so the
					// catalog loop ends here.
					break;
				}

				// The catalog's properties as described in the default language decide which
				// property columns and data rows this language receives.
				Dictionary<long, Property> CurrentLangProperties = Property.GetAllProperties(catalogId, defaultLanguage, LangTran);
				foreach (Property prop in CurrentLangProperties.Values)
				{
					// Computed properties get a column only when lingual; non-lingual computed
					// columns are not per language.
					if (prop as ComputeProperty != null)
					{
						if (prop.IsLingual)
						{
							// Argument order: {4} is Items or Groups by IsGroup, {0} the
							// property's CatalogId, {1} this language id, {2} the property id, {3}
							// the formula, e.g. Items_7 gains Property_3_12 AS formula. No default
							// constraint is created, which is why Delete drops none for computed
							// properties.
							sb.AppendFormat(" ALTER TABLE {4}_{0} ADD Property_{1}_{2} AS {3}", prop.CatalogId, this.ID, prop.ID, (prop as ComputeProperty).ComputeFormula, prop.IsGroup ? "Groups" : "Items");
						}
					}
					else // другие типы свойств
					{
						// Both values are placed into the DDL text as they are: defaultType as the
						// column type and defaultValue inside DEFAULT(...).
						string defaultValue = prop._systemDefaultValue;

						string defaultType = prop._systemColumnType;

						// если свойство глобальное
						if (prop.IsGlobal)
						{
							// если свойство лингвистическое или языком контента по умолчанию является текущий язык, то изменяем таблицу Groups_id
							if (prop.IsLingual || this.ID == BaseInfo.ConfigSettings.DefaultLanguage.ID)
							{
								// Global properties live as columns: lingual ones get a column per
								// language, and non-lingual ones only when this is the configured
								// default language.
								if (!prop.IsGroup)
								{
									// For language 3, property 12, catalog 7 the constraint is
									// named DF_Property_3_12_7, the name Delete drops before the
									// column.
									sb.AppendFormat(@" alter table Items_{0} add Property_{1}_{2} {3} NOT NULL CONSTRAINT [DF_Property_{1}_{2}_{0}] DEFAULT ({4}) ", catalogId, this.ID, prop.ID, defaultType, defaultValue);
								}
								else
								{
									sb.AppendFormat(@" alter table Groups_{0} add Property_{1}_{2} {3} NOT NULL CONSTRAINT [DF_Property_{1}_{2}_{0}] DEFAULT ({4}) ", catalogId, this.ID, prop.ID, defaultType, defaultValue);
								}
							}
						}
						else // если свойство не глобальное, то обновляем ItemData
						{
							// Non-global values are rows in ItemData_, not columns; the same
							// lingual-or-default-language rule decides whether rows are created.
							if (prop.IsLingual || this.ID == BaseInfo.ConfigSettings.DefaultLanguage.ID)
							{
								// Builds INSERT ... SELECT that writes one row per item and
								// matching non-global property with LanguageID set to this
								// language.
								sb.AppendFormat(" insert into ItemData_{0} ", catalogId);
								sb.AppendFormat(" select it.id as ItemId, it.groupId as GroupId, pt.Id as PropertyId, pt.PropertiesGroupId, {0} as LanguageID, ", this.ID);
								// Only the data column matching the property's _systemColumnType
								// gets the value from DefaultValue_ of this language; the others
								// get '' or 0. Single quotes are stripped from string and text
								// defaults.
								sb.AppendFormat(@" (case pt._systemColumnType when 'StringData' then replace(pt.DefaultValue_{0}, '''', '') else '' end) as StringData, ", this.ID);

								// The cast to bigint, float or bit happens in SQL, so a default
								// value that does not convert makes the batch fail and the
								// transaction roll back.
								sb.AppendFormat(@" (case pt._systemColumnType when 'IntData' then cast(pt.DefaultValue_{0} as bigint) else 0 end) as IntData, ", this.ID);
								sb.AppendFormat(@" (case pt._systemColumnType when 'FloatData' then cast(pt.DefaultValue_{0} as float) else 0 end) as FloatData, ", this.ID);
								sb.AppendFormat(@" (case pt._systemColumnType when 'BoolData' then cast(pt.DefaultValue_{0} as bit) else 0 end) as BoolData, ", this.ID);
								sb.AppendFormat(@" (case pt._systemColumnType when 'TextData' then replace(pt.DefaultValue_{0}, '''', '') else '' end) as TextData ", this.ID);

								// Links each item to the properties whose property group is
								// attached to the item's group through PropertyGroupsToGroups_.
								sb.AppendFormat(" from Items_{0} it, Properties_{0} pt ", catalogId);
								sb.AppendFormat(" JOIN PropertiesGroups_{0} pg ON pt.PropertiesGroupId = pg.Id ", catalogId);
								sb.AppendFormat(" JOIN PropertyGroupsToGroups_{0} pgg ON pgg.PropGroupId = pg.Id ", catalogId);
								sb.AppendFormat(" where pgg.GroupId = it.GroupId and pt.IsGlobal = 0 ", this.ID);
							}
						}
					}
				}

				// A catalog with no qualifying properties sends no statement.
				if (sb.Length != 0)
				{
					ORM.DataQueries.Command(sb.ToString(), LangTran);
				}

				// Fresh builder so the next catalog's ALTERs do not repeat this catalog's
				// statements.
				sb = new StringBuilder();
			}

			// если в словаре BaseInfo нет этого языка, то добавляем его
			if (!BaseInfo.ContentLanguages.ContainsKey(this.ID))
			{
				// Adds this language to the in-memory dictionary only if its id is not already a
				// key, so a repeated id keeps the earlier object.
				BaseInfo.ContentLanguages.Add(this.ID, this);
			}

			// Catalog texts now have new columns, so the cached catalogs are marked as not actual.
			CatalogsCache.IsActual = false;
			return true;
		}

		#endregion

		#region Delete
		/// <summary>
		/// Deletes the Languages row and drops every per-language column that InsertIdentity adds,
		/// then removes the language from BaseInfo.ContentLanguages once the transaction has
		/// committed. Returns true on success, false when a SqlException was logged.
		/// </summary>
		public override bool Delete()
		{
			bool result = false;
			StringBuilder sb = new StringBuilder();	//container of SQL queries
			using (IDbConnection conn = ORM.DataProvider.GetNewDbConnection())
			{

				IDbTransaction LangTran = null;
				try
				{
					conn.Open();
					// определяем язык по умолчанию
					ContentLanguage CurrentLanguage = BaseInfo.ConfigSettings.DefaultLanguage;
					// Catalogs are read through the configured default language before the
					// transaction begins, on a separate query.
					Dictionary<long, Catalog> catalogsIds = Catalog.GetAllCatalogs(CurrentLanguage);

					// From here the row delete and all column drops share one transaction.
					LangTran = conn.BeginTransaction();

					// удаление языка вместе с колонками
					base.Delete(LangTran);

					//Удаление колонок в таблицах
					//Catalogs
					sb.AppendFormat(" exec DropColumnWithConstraint 'Catalogs', 'Description_{0}' ", this.ID);
					// Each column is dropped by calling the DropColumnWithConstraint procedure
					// with the table and column name as strings.
					sb.AppendFormat(" exec DropColumnWithConstraint 'Catalogs', 'Description_{0}' ", this.ID);
					sb.AppendFormat(" exec DropColumnWithConstraint 'Catalogs', 'Title_{0}' ", this.ID);
					sb.AppendFormat(" exec DropColumnWithConstraint 'Catalogs', 'MetaDescription_{0}' ", this.ID);
					sb.AppendFormat(" exec DropColumnWithConstraint 'Catalogs', 'MetaKeywords_{0}' ", this.ID);
					sb.AppendFormat(" exec DropColumnWithConstraint 'Catalogs', 'MetaTitle_{0}' ", this.ID);

					//Languages
					sb.AppendFormat(" exec DropColumnWithConstraint 'Languages', 'Description_{0}' ", this.ID);
					sb.AppendFormat(" exec DropColumnWithConstraint 'Languages', 'Title_{0}' ", this.ID);
					sb.AppendFormat(" exec DropColumnWithConstraint 'Languages', 'MetaDescription_{0}' ", this.ID);
					sb.AppendFormat(" exec DropColumnWithConstraint 'Languages', 'MetaKeywords_{0}' ", this.ID);
					sb.AppendFormat(" exec DropColumnWithConstraint 'Languages', 'MetaTitle_{0}' ", this.ID);

					//Dictionaries
					sb.AppendFormat(" exec DropColumnWithConstraint 'Dictionaries', 'Description_{0}' ", this.ID);
					sb.AppendFormat(" exec DropColumnWithConstraint 'Dictionaries', 'Title_{0}' ", this.ID);
					sb.AppendFormat(" exec DropColumnWithConstraint 'Dictionaries', 'MetaDescription_{0}' ", this.ID);
					sb.AppendFormat(" exec DropColumnWithConstraint 'Dictionaries', 'MetaKeywords_{0}' ", this.ID);
					sb.AppendFormat(" exec DropColumnWithConstraint 'Dictionaries', 'MetaTitle_{0}' ", this.ID);

					//DictionariesValues
					sb.AppendFormat(" exec DropColumnWithConstraint 'DictionariesValues', 'DisplayValue_{0}' ", this.ID);
					sb.AppendFormat(" exec DropColumnWithConstraint 'DictionariesValues', 'DataValue1_{0}' ", this.ID);
					sb.AppendFormat(" exec DropColumnWithConstraint 'DictionariesValues', 'DataValue2_{0}' ", this.ID);
					sb.AppendFormat(" exec DropColumnWithConstraint 'DictionariesValues', 'DataValue3_{0}' ", this.ID);

					//Catalogs Tables
					foreach (long catalogId in catalogsIds.Keys)
					{
						sb.AppendFormat(" exec DropColumnWithConstraint 'Properties_{1}', 'Description_{0}' ", this.ID, catalogId);
						sb.AppendFormat(" exec DropColumnWithConstraint 'Properties_{1}', 'Title_{0}' ", this.ID, catalogId);
						sb.AppendFormat(" exec DropColumnWithConstraint 'Properties_{1}', 'MetaDescription_{0}' ", this.ID, catalogId);
						sb.AppendFormat(" exec DropColumnWithConstraint 'Properties_{1}', 'MetaKeywords_{0}' ", this.ID, catalogId);
						sb.AppendFormat(" exec DropColumnWithConstraint 'Properties_{1}', 'MetaTitle_{0}' ", this.ID, catalogId);
						sb.AppendFormat(" exec DropColumnWithConstraint 'Properties_{1}', 'DefaultValue_{0}' ", this.ID, catalogId);

						sb.AppendFormat(" exec DropColumnWithConstraint 'PropertiesGroups_{1}', 'Description_{0}' ", this.ID, catalogId);
						sb.AppendFormat(" exec DropColumnWithConstraint 'PropertiesGroups_{1}', 'Title_{0}' ", this.ID, catalogId);
						sb.AppendFormat(" exec DropColumnWithConstraint 'PropertiesGroups_{1}', 'MetaDescription_{0}' ", this.ID, catalogId);
						sb.AppendFormat(" exec DropColumnWithConstraint 'PropertiesGroups_{1}', 'MetaKeywords_{0}' ", this.ID, catalogId);
						sb.AppendFormat(" exec DropColumnWithConstraint 'PropertiesGroups_{1}', 'MetaTitle_{0}' ", this.ID, catalogId);

						sb.AppendFormat(" exec DropColumnWithConstraint 'Items_{1}', 'Description_{0}' ", this.ID, catalogId);
						sb.AppendFormat(" exec DropColumnWithConstraint 'Items_{1}', 'Title_{0}' ", this.ID, catalogId);
						sb.AppendFormat(" exec DropColumnWithConstraint 'Items_{1}', 'MetaDescription_{0}' ", this.ID, catalogId);
						sb.AppendFormat(" exec DropColumnWithConstraint 'Items_{1}', 'MetaKeywords_{0}' ", this.ID, catalogId);
						sb.AppendFormat(" exec DropColumnWithConstraint 'Items_{1}', 'MetaTitle_{0}' ", this.ID, catalogId);

						sb.AppendFormat(" exec DropColumnWithConstraint 'Groups_{1}', 'Description_{0}' ", this.ID, catalogId);
						sb.AppendFormat(" exec DropColumnWithConstraint 'Groups_{1}', 'Title_{0}' ", this.ID, catalogId);
						sb.AppendFormat(" exec DropColumnWithConstraint 'Groups_{1}', 'MetaDescription_{0}' ", this.ID, catalogId);
						sb.AppendFormat(" exec DropColumnWithConstraint 'Groups_{1}', 'MetaKeywords_{0}' ", this.ID, catalogId);
						sb.AppendFormat(" exec DropColumnWithConstraint 'Groups_{1}', 'MetaTitle_{0}' ", this.ID, catalogId);

						sb.AppendFormat(" exec DropColumnWithConstraint 'ItemsLinks_{1}', 'Value1_{0}' ", this.ID, catalogId);
						sb.AppendFormat(" exec DropColumnWithConstraint 'ItemsLinks_{1}', 'Value2_{0}' ", this.ID, catalogId);
						sb.AppendFormat(" exec DropColumnWithConstraint 'ItemsLinks_{1}', 'Value3_{0}' ", this.ID, catalogId);


						// удаление колонок глобальных свойств для Items и Groups
						Dictionary<long, Property> currentLangProperties = Property.GetAllProperties(catalogId, CurrentLanguage, LangTran);
						// Properties are read inside the transaction; only lingual ones had
						// per-language storage added for every language, and non-lingual ones are
						// left untouched here.
						foreach (Property prop in currentLangProperties.Values)
						{
							if (prop.IsLingual)
							{
								if (prop.IsGlobal)
								{
									if (!prop.IsGroup)
									{
										// Regular global properties carry the
										// DF_Property_lang_prop_catalog default constraint, which
										// is dropped before the column; computed columns have
										// none.
										if ((prop as ComputeProperty) == null)
										{
											sb.AppendFormat(@" alter table Items_{0} drop constraint [DF_Property_{1}_{2}_{0}]", catalogId, this.ID, prop.ID);
										}
										sb.AppendFormat(@" alter table Items_{0} drop column Property_{1}_{2}", catalogId, this.ID, prop.ID);
									}
									else
									{
										if ((prop as ComputeProperty) == null)
										{
											sb.AppendFormat(@" alter table Groups_{0} drop constraint [DF_Property_{1}_{2}_{0}]", catalogId, this.ID, prop.ID);
										}
										sb.AppendFormat(@" alter table Groups_{0} drop column Property_{1}_{2}", catalogId, this.ID, prop.ID);
									}
								}
								else
								{
									// Non-global values are rows, so this language's ItemData_
									// rows for the catalog are deleted instead of dropping
									// columns.
									sb.AppendFormat(@" delete from ItemData_{0} where LanguageId = {1} ", catalogId, this.ID);
								}
							}
						}
					}

					// All drops and deletes for every catalog run as one batch.
					ORM.DataQueries.Command(sb.ToString(), LangTran);
					CatalogsCache.IsActual = false;

					LangTran.Commit();

					result = true;
				}
				catch (SqlException err)
				{
					// Only SqlException is handled here; any other exception propagates out of the
					// method.
					if (LangTran != null)
					{
						LangTran.Rollback();
					}

					if (Logs.LoggingType == Logs.LogsType.ThrowOut)
					{
						throw err;
					}
					else
					{
						Logs log = new Logs(1, "Cannot delete language from DB, Error: " + err.Message, err.StackTrace);
						log.InsertIdentity();
					}

					result = false;
				}
				finally
				{
					conn.Close();
				}

				if (result)
				{
					// The in-memory entry is removed only after commit, so a failed delete keeps
					// the cache as it was.
					BaseInfo.ContentLanguages.Remove(this.ID);
				}
			}
			return result;
		}
		#endregion

		#region Get From DB Funcs

		/// <summary>
		/// Get default Language from database. Language with min primary key value is considered default.
		/// </summary>
		/// <returns></returns>
		public static ContentLanguage GetDefaultFromDB()
		{
			// Reads outside any transaction.
			return GetDefaultFromDB(null);
		}

		/// <summary>
		/// Returns the language with the smallest id, or null when Languages is empty.
		/// </summary>
		public static ContentLanguage GetDefaultFromDB(IDbTransaction tran)
		{
			string command = "select min(id) from languages";
			object minValue;
			if (tran != null)
			{
				minValue = ORM.Core.ExecuteScalar(command, tran);
			}
			else
			{
				minValue = ORM.Core.ExecuteScalar(command);
			}

			// min(id) over an empty table yields DBNull, which is reported as null.
			if (minValue is DBNull)
			{
				return null;
			}

			long ID = Convert.ToInt64(minValue);

			ContentLanguage lang = new ContentLanguage();
			lang.ID = ID;
			lang.CurrentLanguage = lang;
			if (tran != null)
			{
				// lang is passed as the template for the ORM object factory and replaced by the
				// first returned object; top 1 ordered by id selects the same row as min(id).
				lang = ORM.ObjectFactory.GetObjects("select top 1 * from Languages order by id",
					lang, tran)[0] as ContentLanguage;
			}
			else
			{
				lang = ORM.ObjectFactory.GetObjects("select top 1 * from Languages order by id",
					lang)[0] as ContentLanguage;
			}
			// Uses the indexer, so the language with that id must already be in
			// BaseInfo.ContentLanguages or a KeyNotFoundException is thrown.
			lang.CurrentLanguage = BaseInfo.ContentLanguages[ID];
			return lang;
		}

		/// <summary>
		/// Gets languages from DB in current language (default language is used).
		/// </summary>
		/// <returns></returns>
		public static Dictionary<long, ContentLanguage> GetAllFromDB()
		{
			// Uses the configured default language, so BaseInfo.ConfigSettings.DefaultLanguage
			// must be set.
			return GetAllFromDB(BaseInfo.ConfigSettings.DefaultLanguage.ID);
		}

		/// <summary>
		/// Gets languages from DB in indicated language.
		/// </summary>
		/// <param name="languageId"></param>
		/// <returns></returns>
		public static Dictionary<long, ContentLanguage> GetAllFromDB(long languageId)
		{
			// Returns every language keyed by Id, ordered by SortIndex, with each CurrentLanguage
			// pointing at the entry for languageId.
			Dictionary<long, ContentLanguage> lget = null;
			NameValuePair[] s = new NameValuePair[] {
				new NameValuePair("CurrentLanguage.ID", languageId)
			};
			// The CurrentLanguage.ID pair is passed to both the command builder and the object
			// factory, which expand {Names:*} for ContentLanguage.
			IDbCommand command = ORM.DataQueries.Build.BuildCommand("select {Names:*} from Languages Order by SortIndex ", typeof(ContentLanguage), s);
			using (command.Connection = ORM.DataProvider.GetNewDbConnection())
			{
				command.Connection.Open();

				lget = ORM.Core.GetNewDictionary<long, ContentLanguage>(
					ORM.ObjectFactory.GetIndexedObjects(command, "Id", typeof(ContentLanguage), s));

				foreach (ContentLanguage lg in lget.Values)
				{
					// Shares one CurrentLanguage object across the set; if languageId is not among
					// the rows the indexer throws.
					lg.CurrentLanguage = lget[languageId];
				}
				command.Connection.Close();
			}

			return lget;
		}

		/// <summary>
		/// Gets languages from DB in transaction with default language
		/// </summary>
		/// <param name="tran"></param>
		/// <returns></returns>
		public static Dictionary<long, ContentLanguage> GetAllFromDB(IDbTransaction tran)
		{
			// The default id is read from SystemSettings within tran, parsed as Int32 and widened
			// to long.
			return GetAllFromDB(Int32.Parse(DbInfo.GetValue("SystemSettings", "DefaultLanguageID", tran)), tran);
		}

		/// <summary>
		/// Gets languages from DB in indicated language and transaction.
		/// </summary>
		/// <param name="languageId"></param>
		/// <param name="tran"></param>
		/// <returns></returns>
		public static Dictionary<long, ContentLanguage> GetAllFromDB(long languageId, IDbTransaction tran)
		{
			// Without a transaction it falls back to the overload that opens its own connection.
			if (tran == null)
			{
				return GetAllFromDB(languageId);
			}

			NameValuePair[] s = new NameValuePair[] {
				new NameValuePair("CurrentLanguage.ID", languageId)
			};
			IDbCommand command = ORM.DataQueries.Build.BuildCommand("select {Names:*} from Languages Order by SortIndex ", typeof(ContentLanguage), s);
			// Runs on the caller's connection and transaction; the connection is not opened or
			// closed here.
			command.Connection = tran.Connection;
			command.Transaction = tran;

			Dictionary<long, ContentLanguage> lget = null;
			lget = ORM.Core.GetNewDictionary<long, ContentLanguage>(
				ORM.ObjectFactory.GetIndexedObjects(command, "Id", typeof(ContentLanguage), s));

			foreach (ContentLanguage lg in lget.Values)
			{
				// Same linking as the non-transactional overload: every language points at the
				// entry for languageId.
				lg.CurrentLanguage = lget[languageId];
			}

			return lget;
		}

		#endregion

		#region Overriden ToString & Clone Funcs

		public override string ToString()
		{
			// For example Title "English" and ShortName "en-US" give "English (en-US)".
			return this.Title + " (" + this.ShortName + ")";
		}

		public override object Clone()
		{
			// string.Clone returns the same instance, so the copy shares its strings and
			// CurrentLanguage object; the author and owner objects are passed as null while their
			// ids are kept.
			return new ContentLanguage(_ID, _title.Clone().ToString(), _shortName.Clone().ToString(),
				_description.Clone().ToString(), _metaTitle.Clone().ToString(), _metaDescription.Clone().ToString(), _metaKeywords.Clone().ToString(),
				_creationDate, _currentLanguage, null,
				_lastChangeAuthorId, _lastModification, null,
				_ownerId, _sortIndex, MetaStatus,
				_alias, _isSystem);
		}

		#endregion
	}
}
