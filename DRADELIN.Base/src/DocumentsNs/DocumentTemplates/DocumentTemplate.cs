/*
 * Persists document templates as task records with per-property change tracking, and links each
 * template to a document data item that holds its file body. Each stored property pairs a backing
 * field with a Changed flag that its setter raises, and its TaskProperty attribute names that
 * flag, the default and the property group. Adding or updating a template first creates or syncs
 * its document data item inside the same transaction, then records that item's id. The factory
 * builds listing filters and turns a loaded base record into its typed subclass, whose proxy base
 * keeps type-specific data as a JSON string.
 */
using System;
using System.Data;
using System.Text;
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.DocumentDatas;
using DRADELIN.Base.Common.FileDatas;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Utils.Containers;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Users;
using DRADELIN.Base.WPF.Utils.Annotations;

namespace DRADELIN.Base.DocumentsNs.DocumentTemplates
{
	/// <summary>
	/// Base task record for templates. Typed variants derive from DocumentTemplateProxy and use the
	/// same table, because none of them overrides GetTableName.
	/// </summary>
	public class DocumentTemplate : VerySmartTask<long>
	{
		/// <summary>
		/// Returned both by GetTableName and by the factory's TableName, so the record and its
		/// factory address the same table.
		/// </summary>
		public const string TableName = "DocumentTemplate";

		#region Properties

		/// <summary>
		/// Group names used by the TaskProperty attributes below and listed by AllPropertyGroups.
		/// </summary>
		private const string CorePg = "Core";
		private const string BindingPg = "Binding";
		private const string DataPg = "Data";
		private const string MetaPg = "Meta";
		private const string RedundancyPg = "Redundancy";

		
		#region DocumentDataId

		/// <summary>
		/// -1 marks a template that is not yet linked to a document data item. PreAdd and PreUpdate
		/// overwrite it with the id of the item they store.
		/// </summary>
		private const long DocumentDataIdDefaultValue = -1L;

		private long _documentDataId = -1L;

		/// <summary>
		/// The setter raises this flag on every assignment, even when the value is unchanged. Every
		/// other Changed flag in this class follows the same pattern.
		/// </summary>
		public bool DocumentDataIdChanged { get; set; }

		[TaskProperty(IsChangedName = "DocumentDataIdChanged", DefaultValue = DocumentDataIdDefaultValue, PropertyGroup = BindingPg)]
		public long DocumentDataId
		{
			get { return _documentDataId; }
			set { _documentDataId = value; DocumentDataIdChanged = true; }
		}

		#endregion

		#region DocumentDataName

		private const string DocumentDataNameDefaultValue = "";

		private string _documentDataName = DocumentDataNameDefaultValue;

		public bool DocumentDataNameChanged { get; set; }

		[TaskProperty(IsChangedName = "DocumentDataNameChanged", DefaultValue = DocumentDataNameDefaultValue, PropertyGroup = BindingPg)]
		public string DocumentDataName
		{
			get { return _documentDataName; }
			set { _documentDataName = value; DocumentDataNameChanged = true; }
		}

		#endregion
		
		#region DocumentFrormulaDataUpdationDateTimeField

		/// <summary>
		/// The DateTime properties store DateTime2.MinSystemDate to mean no value. The nullable
		/// wrappers further down translate that value to and from null.
		/// </summary>
		private static readonly DateTime DocumentDataUpdationDateTimeDtDefaultValue = DateTime2.MinSystemDate;

		private DateTime _documentDataUpdationDateTimeDt = DocumentDataUpdationDateTimeDtDefaultValue;

		public bool DocumentDataUpdationDateTimeDtChanged { get; set; }

		[TaskProperty(IsChangedName = "DocumentDataUpdationDateTimeDtChanged", DefaultValue = true, PropertyGroup = CorePg)]
		public DateTime DocumentDataUpdationDateTimeDt
		{
			get { return _documentDataUpdationDateTimeDt; }
			set { _documentDataUpdationDateTimeDt = value; DocumentDataUpdationDateTimeDtChanged = true; }
		}

		#endregion

		#region RecordCreationDateTime

		private static readonly DateTime RecordCreationDateTimeDtDefaultValue = DateTime2.MinSystemDate;

		private DateTime _recordCreationDateTimeDt = RecordCreationDateTimeDtDefaultValue;

		public bool RecordCreationDateTimeDtChanged { get; set; }

		[TaskProperty(IsChangedName = "RecordCreationDateTimeDtChanged", DefaultValue = true, PropertyGroup = CorePg)]
		public DateTime RecordCreationDateTimeDt
		{
			get { return _recordCreationDateTimeDt; }
			set { _recordCreationDateTimeDt = value; RecordCreationDateTimeDtChanged = true; }
		}

		#endregion

		#region RecordUpdationDateTime

		private static readonly DateTime RecordUpdationDateTimeDtDefaultValue = DateTime2.MinSystemDate;

		private DateTime _recordUpdationDateTimeDt = RecordUpdationDateTimeDtDefaultValue;

		public bool RecordUpdationDateTimeDtChanged { get; set; }

		[TaskProperty(IsChangedName = "RecordUpdationDateTimeDtChanged", DefaultValue = true, PropertyGroup = CorePg)]
		public DateTime RecordUpdationDateTimeDt
		{
			get { return _recordUpdationDateTimeDt; }
			set { _recordUpdationDateTimeDt = value; RecordUpdationDateTimeDtChanged = true; }
		}

		#endregion
		
		#region RecordModificatorCode

		private const long RecordModificatorCodeDefaultValue = -1L;

		private long _recordModificatorCode = -1L;

		public bool RecordModificatorCodeChanged { get; set; }

		[TaskProperty(IsChangedName = "RecordModificatorCodeChanged", DefaultValue = RecordModificatorCodeDefaultValue, PropertyGroup = BindingPg)]
		public long RecordModificatorCode
		{
			get { return _recordModificatorCode; }
			set { _recordModificatorCode = value; RecordModificatorCodeChanged = true; }
		}

		#endregion

		#region RecordModificatorNameField

		private const string RecordModificatorNameDefaultValue = "";

		private string _recordModificatorName = "";

		public bool RecordModificatorNameChanged { get; set; }

		[TaskProperty(IsChangedName = "RecordModificatorNameChanged", DefaultValue = RecordModificatorNameDefaultValue, PropertyGroup = BindingPg)]
		public string RecordModificatorName
		{
			get { return _recordModificatorName; }
			set { _recordModificatorName = value; RecordModificatorNameChanged = true; }
		}

		#endregion
		
		#region BodyModificatorCode

		private const long BodyModificatorCodeDefaultValue = -1L;

		private long _bodyModificatorCode = -1L;

		public bool BodyModificatorCodeChanged { get; set; }

		[TaskProperty(IsChangedName = "BodyModificatorCodeChanged", DefaultValue = BodyModificatorCodeDefaultValue, PropertyGroup = BindingPg)]
		public long BodyModificatorCode
		{
			get { return _bodyModificatorCode; }
			set { _bodyModificatorCode = value; BodyModificatorCodeChanged = true; }
		}

		#endregion

		#region BodyModificatorNameField

		private const string BodyModificatorNameDefaultValue = "";

		private string _bodyModificatorName = "";

		public bool BodyModificatorNameChanged { get; set; }

		[TaskProperty(IsChangedName = "BodyModificatorNameChanged", DefaultValue = BodyModificatorNameDefaultValue, PropertyGroup = BindingPg)]
		public string BodyModificatorName
		{
			get { return _bodyModificatorName; }
			set { _bodyModificatorName = value; BodyModificatorNameChanged = true; }
		}

		#endregion


		#region AllowTemporary

		/// <summary>
		/// Defaults to true, so a new template starts with this flag set.
		/// </summary>
		private const bool AllowTemporaryDefaultValue = true;

		private bool _allowTemporary = AllowTemporaryDefaultValue;

		public bool AllowTemporaryChanged { get; set; }

		[TaskProperty(IsChangedName = "AllowTemporaryChanged", DefaultValue = AllowTemporaryDefaultValue, PropertyGroup = CorePg)]
		public bool AllowTemporary
		{
			get { return _allowTemporary; }
			set { _allowTemporary = value; AllowTemporaryChanged = true; }
		}

		#endregion

		#region DocumentTemplateTypeLn

		/// <summary>
		/// Raw numeric storage behind DocumentTemplateType, which casts it to and from the enum.
		/// </summary>
		private const long DocumentTemplateTypeLnDefaultValue = 0L;

		private long _documentTemplateTypeLn = DocumentTemplateTypeLnDefaultValue;

		public bool DocumentTemplateTypeLnChanged { get; set; }

		[TaskProperty(IsChangedName = "DocumentTemplateTypeLnChanged", DefaultValue = DocumentTemplateTypeLnDefaultValue, PropertyGroup = CorePg)]
		public long DocumentTemplateTypeLn
		{
			get { return _documentTemplateTypeLn; }
			set { _documentTemplateTypeLn = value; DocumentTemplateTypeLnChanged = true; }
		}

		#endregion

		#region DocumentTemplateTypedData

		/// <summary>
		/// JSON text of a typed template's data, read and written through
		/// DocumentTemplateProxy.ConcreteData. An empty string is what a null assignment stores.
		/// </summary>
		private const string DocumentTemplateTypedDataDefaultValue = "";

		private string _documentTemplateTypedData = DocumentTemplateTypedDataDefaultValue;

		public bool DocumentTemplateTypedDataChanged { get; set; }

		[TaskProperty(IsChangedName = "DocumentTemplateTypedDataChanged", DefaultValue = DocumentTemplateTypedDataDefaultValue, PropertyGroup = DataPg)]
		public string DocumentTemplateTypedData
		{
			get { return _documentTemplateTypedData; }
			set { _documentTemplateTypedData = value; DocumentTemplateTypedDataChanged = true; }
		}

		#endregion


		#region Deleted

		/// <summary>
		/// The factory's listing filter matches on this flag. Removing the row through PreDelete is
		/// not possible.
		/// </summary>
		private const bool DeletedDefaultValue = false;

		private bool _deleted = DeletedDefaultValue;

		public bool DeletedChanged { get; set; }

		[TaskProperty(IsChangedName = "DeletedChanged", DefaultValue = DeletedDefaultValue, PropertyGroup = CorePg)]
		public bool Deleted
		{
			get { return _deleted; }
			set { _deleted = value; DeletedChanged = true; }
		}

		#endregion


		#region DocumentTemplateSourceTypeLn

		/// <summary>
		/// Raw storage behind DocumentTemplateSourceType, and the column that the factory's filter
		/// compares against.
		/// </summary>
		private const long DocumentTemplateSourceTypeLnDefaultValue = 0L;

		private long _documentTemplateSourceTypeLn = DocumentTemplateSourceTypeLnDefaultValue;

		public bool DocumentTemplateSourceTypeLnChanged { get; set; }

		[TaskProperty(IsChangedName = "DocumentTemplateSourceTypeLnChanged", DefaultValue = DocumentTemplateSourceTypeLnDefaultValue, PropertyGroup = CorePg)]
		public long DocumentTemplateSourceTypeLn
		{
			get { return _documentTemplateSourceTypeLn; }
			set { _documentTemplateSourceTypeLn = value; DocumentTemplateSourceTypeLnChanged = true; }
		}

		#endregion

		#endregion
		

		/// <summary>
		/// Always throws, so the base delete flow cannot remove a template row.
		/// </summary>
		protected override void PreDelete(IDbTransaction transaction)
		{
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Runs before the row is inserted. Both timestamps get one UTC instant, so a new record
		/// has equal creation and update times, and a document data item is then created in the
		/// same transaction.
		/// </summary>
		protected override void PreAdd(IDbTransaction transaction)
		{
			base.PreAdd(transaction);
			var now = DateTime.UtcNow;

			RecordCreationDateTime = now;
			RecordUpdationDateTime = now;

			var factory = new DocumentDataItemsFactory();

			// Refuses to add the template when DocumentDataId already names a stored item, so this
			// path never links a new template to an existing item.
			if (factory.CheckById(DocumentDataId, transaction))
				throw new InvalidOperationException();

			var documentData = factory.Create();

			// The item takes the template's category and name. PreUpdate repeats these two
			// assignments to keep them in sync.
			documentData.DocumentInSystemCategory = DocumentInSystemCategories.DocumentTemplate;
			documentData.DocumentName = DocumentDataName;

			factory.Add(documentData, transaction);

			// Read after Add, so the link holds the id of the item just stored.
			DocumentDataId = documentData.Id;
		}

		/// <summary>
		/// Refreshes the update time and syncs the linked item's category and name. If the item is
		/// missing, a new one is created and the link is replaced.
		/// </summary>
		protected override void PreUpdate(IDbTransaction transaction)
		{
			base.PreUpdate(transaction);
			RecordUpdationDateTime = DateTime.UtcNow;

			var factory = new DocumentDataItemsFactory();

			var documentData = factory.GetById(DocumentDataId, transaction) ?? factory.Create();

			documentData.DocumentInSystemCategory = DocumentInSystemCategories.DocumentTemplate;
			documentData.DocumentName = DocumentDataName;

			factory.ModifyOrAdd(documentData, transaction);

			// This matters when the item was newly created, because its id then differs from the
			// old link.
			DocumentDataId = documentData.Id;
		}


		/// <summary>
		/// Alias for DocumentDataName, so the template name and the linked item's name are a single
		/// value that PreAdd and PreUpdate copy to the item.
		/// </summary>
		public string Name
		{
			get { return DocumentDataName; }
			set { DocumentDataName = value; }
		}

		/// <summary>
		/// Nullable view of the stored time: any stored value at or before DateTime2.MinSystemDate
		/// reads as null, and assigning null stores MinSystemDate. For example, set null, then get
		/// returns null. The two properties below work the same way.
		/// </summary>
		public DateTime? DocumentDataUpdationDateTime
		{
			get
			{
				var result = DocumentDataUpdationDateTimeDt;
				return DateTime2.MinSystemDate >= result ? (DateTime?)null : result;
			}
			set { DocumentDataUpdationDateTimeDt = value ?? DateTime2.MinSystemDate; }
		}

		public DateTime? RecordCreationDateTime
		{
			get
			{
				var result = RecordCreationDateTimeDt;
				return DateTime2.MinSystemDate >= result ? (DateTime?)null : result;
			}
			set { RecordCreationDateTimeDt = value ?? DateTime2.MinSystemDate; }
		}

		public DateTime? RecordUpdationDateTime
		{
			get
			{
				var result = RecordUpdationDateTimeDt;
				return DateTime2.MinSystemDate >= result ? (DateTime?)null : result;
			}
			set { RecordUpdationDateTimeDt = value ?? DateTime2.MinSystemDate; }
		}

		/// <summary>
		/// Resolves the user whose code is stored in RecordModificatorCode, passing false and the
		/// given transaction to GetUser.
		/// </summary>
		public User GetRecordModificator(IDbTransaction transaction)
		{
			return transaction != null ? UserItemsFactory.Instance.GetUser(RecordModificatorCode, false, transaction) : UserItemsFactory.Instance.GetUser(RecordModificatorCode, false, transaction);
		}

		/// <summary>
		/// A null user resets the code to -1 and the name to an empty string, which are their
		/// defaults. The name is copied at this point, so later changes to the user do not update
		/// it.
		/// </summary>
		public void SetRecordModificator(User recordModificator)
		{
			RecordModificatorCode = recordModificator?.ID ?? -1L;
			RecordModificatorName = recordModificator?.FIO ?? "";
		}

		/// <summary>
		/// With a transaction, calls GetUser with false and that transaction. Without one, calls it
		/// with true and no transaction.
		/// </summary>
		public User GetBodyModificator(IDbTransaction transaction)
		{
			return transaction != null ?UserItemsFactory.Instance.GetUser(BodyModificatorCode, false, transaction) : UserItemsFactory.Instance.GetUser(BodyModificatorCode, true, null);
		}

		public void SetBodyModificator(User bodyModificator)
		{
			BodyModificatorCode = bodyModificator?.ID ?? -1L;
			BodyModificatorName = bodyModificator?.FIO ?? "";
		}

		/// <summary>
		/// Casts the stored long without a range check, so a number that matches no enum member
		/// passes through as is. The factory's Create then returns null for it.
		/// </summary>
		public DocumentTemlateTypes DocumentTemplateType
		{
			get { return (DocumentTemlateTypes)DocumentTemplateTypeLn; }
			set { DocumentTemplateTypeLn = (long) value; }
		}

		/// <summary>
		/// Uploads a file into the linked document data item and copies its upload time onto this
		/// template. The template itself is not saved here; only the property and its Changed flag
		/// change.
		/// </summary>
		public void AddOrUpdateFileData([NotNull]FileData data, [NotNull]byte[] body, bool needBody,[NotNull]IDbTransaction transaction)
		{
			if (data == null) throw new ArgumentNullException(nameof(data));
			// body may be null when needBody is false. The non-short-circuit & evaluates both
			// operands, which has no side effect here.
			if (body == null & needBody) throw new ArgumentNullException(nameof(body));
			if (transaction == null) throw new ArgumentNullException(nameof(transaction));

			var formulaData = new DocumentDataItemsFactory().GetById(DocumentDataId, transaction);

			// The template must already be linked to a stored item, which PreAdd provides, so call
			// this only after the template has been added.
			if (formulaData == null)
				throw new InvalidOperationException();

			formulaData.UploadData(data, body, needBody, transaction);
			DocumentDataUpdationDateTime = data.UploadDateTime;
		}

		/// <summary>
		/// Clears the linked item's data. The template's data time becomes the current UTC time,
		/// because there is no upload time to copy.
		/// </summary>
		public void DeleteFileData([NotNull]IDbTransaction transaction)
		{
			if (transaction == null) throw new ArgumentNullException(nameof(transaction));

			var formulaData = new DocumentDataItemsFactory().GetById(DocumentDataId, transaction);

			if (formulaData == null)
				throw new InvalidOperationException();

			formulaData.DeleteData(transaction);
			DocumentDataUpdationDateTime = DateTime.UtcNow;
		}

		/// <summary>
		/// Same unchecked cast as DocumentTemplateType.
		/// </summary>
		public DocumentTemplateSourceTypes DocumentTemplateSourceType
		{
			get { return (DocumentTemplateSourceTypes) DocumentTemplateSourceTypeLn;}
			set { DocumentTemplateSourceTypeLn = (long) value; }
		}

		protected override string GetTableName()
		{
			return TableName;
		}

		/// <summary>
		/// Yields the five group names in a fixed order. No property in this class is declared in
		/// the Meta or Redundancy groups.
		/// </summary>
		public override System.Collections.Generic.IEnumerable<string> AllPropertyGroups()
        {
			yield return CorePg;
			yield return BindingPg;
			yield return DataPg;
			yield return MetaPg;
			yield return RedundancyPg;
        }
	}

	public class DocumentTemplateItemsFactory : DefaultMyVerySmartTaskItemsFactory<DocumentTemplate, long>
	{
		/// <summary>
		/// Chooses by DocumentTemplateType. PrintingForm returns the same instance, Accounting
		/// copies it into a new AccountingDocumentTemplate, and a null argument or any other type
		/// returns null.
		/// </summary>
		public override DocumentTemplate Create(DocumentTemplate value)
		{
			var documentTemplateType = value?.DocumentTemplateType;
			if (documentTemplateType != null)
				switch (documentTemplateType.Value)
				{
					case DocumentTemlateTypes.PrintingForm:
						return value;

					case DocumentTemlateTypes.Accounting:
						return Create<Accounting.AccountingDocumentTemplate>(value);
				}

			return null;
		}

		public virtual T Create<T>(DocumentTemplate value) where T : DocumentTemplate
		{
			// Activator needs a public constructor of T that takes a DocumentTemplate. A type
			// without one makes this throw at run time.
			return (T)Activator.CreateInstance(typeof(T), value);
		}

		public virtual T Create<T>() where T : DocumentTemplate
		{
			// Needs a public parameterless constructor, as AccountingDocumentTemplate has.
			return (T)Activator.CreateInstance(typeof(T));
		}

		/// <summary>
		/// Creates a default instance of T and adds it in the given transaction before returning
		/// it.
		/// </summary>
		public virtual T CreateAndAdd<T>(IDbTransaction transaction) where T : DocumentTemplate
		{
			var result = Create<T>();
			Add(result, transaction);
			return result;
		}

		/// <summary>
		/// Builds the listing filter from equality conditions on source type and deleted flag, an
		/// optional order clause and paging.
		/// </summary>
		public MyTaskFilter GetFilter(string sortColumn, System.Data.SqlClient.SortOrder sortOrder, int? skip, int? take, DocumentTemplateSourceTypes? documentTemplateSourceType, bool? deleted)
		{
			var filter = NewFilter;

			var strFilter = new StringBuilder();

			AppendFilter(filter, strFilter, documentTemplateSourceType, null, Conditions.Equal, "DocumentTemplateSourceTypeLn", "DocumentTemplateSourceTypeLn");
			AppendFilter(filter, strFilter, deleted, null, Conditions.Equal, "Deleted", "Deleted");

			// Appended with +=, so any text already in the new filter's AdditionalFilter is kept.
			filter.AdditionalFilter += strFilter.ToString();

			// The sort column is concatenated into the query text, so it is used only when an
			// order is given and every character passes IsSafeColumnName. Otherwise no order
			// clause is set and no error is raised.
			if (System.Data.SqlClient.SortOrder.Unspecified != sortOrder && !string.IsNullOrEmpty(sortColumn) && IsSafeColumnName(sortColumn))
			{
				var textOrder = sortOrder == System.Data.SqlClient.SortOrder.Ascending ? "asc" : "desc";
				filter.OrderQuery = " order by " + sortColumn + " " + textOrder;
			}

			// Take resets Skip to 0, and skip is applied afterwards, so skip wins. Skip 20 with
			// take 10 gives Skip 20 and Take 10, while take 10 alone gives Skip 0.
			if (take != null)
			{
				filter.Skip = 0;
				filter.Take = take.Value;
			}

			if (skip != null)
			{
				filter.Skip = skip.Value;
			}

			return filter;

		}

		/// <summary>
		/// Accepts only letters, digits, underscore, dot and square brackets. [dbo].[Name] passes,
		/// while "Name desc" fails on the space. char.IsLetterOrDigit also accepts non-Latin
		/// letters.
		/// </summary>
		private static bool IsSafeColumnName(string column)
		{
			foreach (var c in column)
			{
				if (!char.IsLetterOrDigit(c) && c != '_' && c != '.' && c != '[' && c != ']')
					return false;
			}

			return true;
		}

		public System.Collections.Generic.IEnumerable<DocumentTemplate> GetItems(string sortColumn, System.Data.SqlClient.SortOrder sortOrder, int? skip, int? take, DocumentTemplateSourceTypes? documentTemplateSourceType, bool? deleted, IDbTransaction transaction)
		{
			var filter = GetFilter(sortColumn, sortOrder, skip, take, documentTemplateSourceType, deleted);
			return GetByFilter(filter, transaction);
		}

		/// <summary>
		/// Unsorted and unpaged variant of GetItems.
		/// </summary>
		public System.Collections.Generic.IEnumerable<DocumentTemplate> GetItemsByTypeAndDeleted(DocumentTemplateSourceTypes? documentTemplateSourceType, bool? deleted, IDbTransaction transaction)
		{
			return GetItems(null, System.Data.SqlClient.SortOrder.Unspecified, null, null, documentTemplateSourceType, deleted, transaction);
		}

		protected override string TableName => DocumentTemplate.TableName;
	}

	/// <summary>
	/// Base for typed templates: it stores a T in DocumentTemplateTypedData as JSON and shares the
	/// parent's table and columns.
	/// </summary>
	public abstract class DocumentTemplateProxy<T> : DocumentTemplate, IContainer<T>
	{
		protected DocumentTemplateProxy()
		{
			// Derived constructors run after this one, so AccountingDocumentTemplate overwrites
			// this PrintingForm type with Accounting.
			DocumentTemplateType = DocumentTemlateTypes.PrintingForm;
		}

		/// <summary>
		/// Builds a typed copy of a loaded base record, as the factory's Create does. This
		/// constructor does not set the type, so the copy keeps whatever type the clone held.
		/// </summary>
		protected DocumentTemplateProxy(DocumentTemplate clone)
		{
			if (clone == null)
				throw new ArgumentNullException(nameof(clone));

			// Identity and loaded state go straight into the base fields before SetAllValuesFrom
			// copies the property values.
			IdField = clone.Id;
			LoadedField = clone.Loaded;
			SetAllValuesFrom(clone, false, true, true);
		}

		public virtual T ConcreteData
		{
			// Deserialized from the stored string on each read, so changes to the returned object
			// are kept only by assigning it back.
			get { return DocumentTemplateTypedData.Deserialize(default(T)); }
			set
			{
				// A null value stores an empty string, and FixRedundancy then runs after every
				// assignment.
				DocumentTemplateTypedData = value?.Serialize() ?? "";
				FixRedundancy();
			}
		}

		/// <summary>
		/// Empty hook that derived types can override to update other stored fields whenever
		/// ConcreteData is assigned.
		/// </summary>
		protected virtual void FixRedundancy()
		{
		}
	}
}
