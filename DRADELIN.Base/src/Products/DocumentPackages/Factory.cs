/*
 * Config.Init finds or creates a root group of type 17 with a fixed alias and loads each of its
 * subgroups as a DocumentPackage keyed by group id. Factory.CreatePackage opens its own connection
 * and transaction, adds a package group under Config.BaseGroup, then one child group per operation
 * type, and commits only when no error was recorded. DocumentPackage reads those child groups
 * lazily and picks one by the operation type stored as a number in the child's Description, which
 * DocumentPackageGroup decodes. CreatePackage relies on Config.Init having set BaseGroup first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Utils;
using Tortalor.Aquilon2.Core;
using Tortalor.KORM;
using System.Data.SqlClient;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Utils.Json;

namespace DRADELIN.Base.Products.DocumentPackages
{
	public class Config
	{
		protected static string DocumentPackagesBaseGroupAlias = "DocumentPackages";

		/// <summary>
		/// Static, so every Config instance and Factory.CreatePackage share it; each Init call
		/// replaces it.
		/// </summary>
		public static Group BaseGroup = null;
		public Dictionary<long, DocumentPackage> Packages = null;


		/// <summary>
		/// Rebuilds Packages on each call and returns true only when the base group was found or
		/// created; otherwise error is set.
		/// </summary>
		public bool Init(out string error)
		{
			error = "";

			Packages = new Dictionary<long, DocumentPackage>();
			// Looks up an existing group by alias; a null result leads to creating the group
			// below.
			BaseGroup = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 17L)
							.Condition(DbItemField.Alias, DocumentPackagesBaseGroupAlias)

							.QueryGroup(0L)
							;

			if (BaseGroup == null)
			{
				BaseGroup = new Group(BaseInfo.ConfigSettings.DefaultLanguage, 17L);

				BaseGroup.ParentId = 0;
				BaseGroup.Title = "Шаблоны документов";
				BaseGroup.Alias = DocumentPackagesBaseGroupAlias;

				// A failed insert leaves BaseGroup null, which Init then reports as an error; on
				// success Select is called on the new group before its subgroups are read.
				if (BaseGroup.InsertIdentity() == null)
				{ BaseGroup = null; }
				else
				{ BaseGroup.Select(); }
			}

			if (BaseGroup != null)
			{
				foreach (var packageGroup in BaseGroup.SubGroups.Values)
				{
					var documentPackage = new DocumentPackage(packageGroup);

					// When two subgroups share an id, the first package seen is kept.
					if (!Packages.ContainsKey(documentPackage.GroupID))
					{
						Packages.Add(documentPackage.GroupID, documentPackage);
					}
				}
			}
			else
			{
				error = "base group is null";
			}

			return string.IsNullOrEmpty(error);
		}
	}

	public class Factory
	{
		/// <summary>
		/// Adds a child group under the package inside the caller's transaction, with the enum name
		/// as title and its numeric value as Description, which OpeartionType parses back. Returns
		/// null with error set on failure.
		/// </summary>
		protected static DocumentPackageGroup CreatePackageGroup(DocumentPackageOperationTypes operation,
																DocumentPackage parent,
																SqlTransaction tran,
																out string error)
		{
			error = "";
			DocumentPackageGroup result = null;

			var documentPackageOperationGroup = CoreGroup.AddCoreGroup(17L, parent.GroupID, out error, tran);

			if (documentPackageOperationGroup != null)
			{
				documentPackageOperationGroup.Title = operation.ToString();
				documentPackageOperationGroup.Description = ((long)operation).ToString();

				if (!CoreGroup.UpdateCoreGroup(documentPackageOperationGroup, tran))
				{
					error = "ошибка обновления группы пакета документов";
				}
				else
				{
					result = new DocumentPackageGroup(documentPackageOperationGroup);
				}
			}
			else
			{
				error = "ошибка создания группы пакета документов";
			}

			return result;
		}


		public static DocumentPackage CreatePackage(string title, string shortTitle, out string error)
		{
			error = "";
			DocumentPackage result = null;

			SqlConnection conn = null;
			SqlTransaction tran = null;
			try
			{
				conn = new SqlConnection(BaseInfo.ConfigSettings.ConnectionString);
				conn.Open();
				tran = conn.BeginTransaction();

				// Config.BaseGroup must already be set by Config.Init; if it is null, the
				// resulting exception is caught and its message becomes the error.
				var documentPackageGroup = CoreGroup.AddCoreGroup(17L, Config.BaseGroup.ID, out error, tran);

				if (documentPackageGroup != null)
				{
					documentPackageGroup.Title = title;
					documentPackageGroup.MetaTitle = shortTitle;

					if (CoreGroup.UpdateCoreGroup(documentPackageGroup, tran))
					{
						// Children are created in the order Open, Extension, PeriodPay, Close,
						// Sale, Other; && stops at the first call that returns null, and that
						// call's error stays set so the finally block rolls back.
						var package = new DocumentPackage(documentPackageGroup);

						// всем пакетам документов добавить группы для типов операции
						if ((CreatePackageGroup(DocumentPackageOperationTypes.Open, package, tran, out error) != null)
							&& (CreatePackageGroup(DocumentPackageOperationTypes.Extension, package, tran, out error) != null)
							&& (CreatePackageGroup(DocumentPackageOperationTypes.PeriodPay, package, tran, out error) != null)
							&& (CreatePackageGroup(DocumentPackageOperationTypes.Close, package, tran, out error) != null)
							&& (CreatePackageGroup(DocumentPackageOperationTypes.Sale, package, tran, out error) != null)
							&& (CreatePackageGroup(DocumentPackageOperationTypes.Other, package, tran, out error) != null)
							)
						{
							result = package;
						}
					}
					else
					{
						error = "ошибка обновления пакета документов";
					}

				}
				else
				{
					error = "ошибка добавления пакета документов";
				}
			}
			catch (Exception ex)
			{
				error = ex.Message;
			}
			finally
			{
				try
				{
					// контроль транзакции
					if (tran != null)
					{
						// Commit or rollback is chosen only by whether error is empty, so every
						// path that sets error, including a caught exception, rolls back all
						// groups inserted in this transaction.
						if (string.IsNullOrEmpty(error))
						{ tran.Commit(); }
						else
						{ tran.Rollback(); }
					}


					// закрытие подключения
					if ((conn != null) && (conn.State != System.Data.ConnectionState.Closed))
					{
						conn.Close();
					}
				}
				catch (Exception ex)
				{ error = ex.Message; }
				finally
				{
					// Any error, including one raised by commit, rollback or close, forces a null
					// result even when a package was already built.
					if (!string.IsNullOrEmpty(error))
					{ result = null; }
				}
			}


			return result;
		}
	}






	public class DocumentPackage : CoreGroup
	{
		/// <summary>
		/// Filled on first read of PackageGroups from the group's subgroups; if enumeration throws,
		/// it is reset to null so the next read tries again.
		/// </summary>
		protected List<DocumentPackageGroup> _packageGroups = null;
		protected DocumentPackageGroup _salesDocuments = null;
		protected DocumentPackageGroup _otherDocuments = null;

		public DocumentPackage(Group group) : base(group)
		{ }

		public string PackageTitle
		{
			get => _group.Title;
			set
			{
				_group.Title = value;
			}
		}

		public string PackageShortTitle
		{
			get => _group.MetaTitle;
			set
			{
				_group.MetaTitle = value;
			}
		}

		public bool Update(SqlTransaction tran)
		{
			return CoreGroup.UpdateCoreGroup(_group, tran);
		}

		public bool Delete(SqlTransaction tran)
		{
			return CoreGroup.DeleteCoreGroup(_group, tran);
		}

		public List<DocumentPackageGroup> PackageGroups
		{
			get
			{
				if (_packageGroups == null)
				{
					_packageGroups = new List<DocumentPackageGroup>();

					try
					{
						foreach (var operationGroup in _group.SubGroups.Values)
						{
							_packageGroups.Add(new DocumentPackageGroup(operationGroup));
						}
					}
					catch
					{ _packageGroups = null; }
				}

				return _packageGroups;
			}
		}

		/// <summary>
		/// Returns the first child whose decoded operation type matches, or null when none matches
		/// or the subgroups could not be read.
		/// </summary>
		protected DocumentPackageGroup GetGroupByOperationType(DocumentPackageOperationTypes type)
		{
			DocumentPackageGroup result = null;

			if (PackageGroups != null)
			{
				result = PackageGroups.Where(x => x.OpeartionType == type).FirstOrDefault();
			}

			return result;
		}

		public DocumentPackageGroup OpenedDocuments
		{
			get => GetGroupByOperationType(DocumentPackageOperationTypes.Open);
		}

		public DocumentPackageGroup ExtensionDocuments
		{
			get => GetGroupByOperationType(DocumentPackageOperationTypes.Extension);
		}


		public DocumentPackageGroup ClosedDocuments
		{
			get => GetGroupByOperationType(DocumentPackageOperationTypes.Close);
		}


		public DocumentPackageGroup SalesDocuments
		{
			get => GetGroupByOperationType(DocumentPackageOperationTypes.Sale);
		}


		public DocumentPackageGroup OtherDocuments
		{
			get => GetGroupByOperationType(DocumentPackageOperationTypes.Other);
		}
	}

	public class DocumentPackageGroup : CoreGroup
	{
		protected List<DocumentPackageTemplate> _templates = null;

		public DocumentPackageGroup(Group group) : base(group)
		{ }

		public string PackageGroupTitle
		{
			get => _group.Title;
		}

		/// <summary>
		/// Decodes the numeric Description written by CreatePackageGroup; e.g. "3" gives the member
		/// with value 3, while a value of zero or less yields Untyped.
		/// </summary>
		public DocumentPackageOperationTypes OpeartionType
		{
			get
			{
				var result = DocumentPackageOperationTypes.Untyped;

				var id = _group.Description.GetLong(0);
				if (id > 0)
				{
					result = (DocumentPackageOperationTypes)id;
				}

				return result;
			}
		}

		public List<DocumentPackageTemplate> Templates
		{
			get
			{
				return _templates;
			}
		}
	}
}
