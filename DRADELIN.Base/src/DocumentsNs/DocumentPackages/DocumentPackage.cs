/*
 * DocumentPackage is a stored record in the DocumentsPackage table, keyed by long. Each property
 * setter stores its value and raises a matching Changed flag, which the TaskProperty attribute
 * names along with the property's default value and group. OperationsDocumentTemplates exposes the
 * JSON text in OperationsDocumentTemplatesStr as a cached dictionary from operation type to a list
 * of longs. DocumentPackageItemsFactory reads and writes the same table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using static Tortalor.Aquilon2.Core.Utils;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Operations;

namespace DRADELIN.Base.DocumentsNs.DocumentPackages
{
	public class DocumentPackage : VerySmartTask<long>
	{
		public const string TableName = "DocumentsPackage";
		
		#region Properties

		private const string CorePg = "Core";
		private const string BindingPg = "Binding";
		private const string DataPg = "Data";
		private const string MetaPg = "Meta";
		private const string RedundancyPg = "Redundancy";
		
		#region DocumentsPackageName

		private const string DocumentsPackageNameDefaultValue = "";

		private string _documentsPackageName = DocumentsPackageNameDefaultValue;

		public bool DocumentsPackageNameChanged { get; set; }

		/// <summary>
		/// IsChangedName must match the flag property's exact name; the setter raises the flag even
		/// when the value is unchanged.
		/// </summary>
		[TaskProperty(IsChangedName = "DocumentsPackageNameChanged", DefaultValue = DocumentsPackageNameDefaultValue, PropertyGroup = BindingPg)]
		public string DocumentsPackageName
		{
			get { return _documentsPackageName; }
			set { _documentsPackageName = value; DocumentsPackageNameChanged = true; }
		}

		#endregion


		#region OperationsDocumentTemplates
		#region OperationsDocumentTemplatesStr
		#region Redundant implementation

		private const string OperationsDocumentTemplatesStrDefaultValue = "";

		private string _operationsDocumentTemplatesStr = OperationsDocumentTemplatesStrDefaultValue;

		public bool OperationsDocumentTemplatesStrChanged { get; set; }

		[TaskProperty(IsChangedName = "OperationsDocumentTemplatesStrChanged", DefaultValue = OperationsDocumentTemplatesStrDefaultValue, PropertyGroup = DataPg)]
		public string OperationsDocumentTemplatesStr
		{
			get { return _operationsDocumentTemplatesStr; }
			set { _operationsDocumentTemplatesStr = value; OperationsDocumentTemplatesStrChanged = true; }
		}

		#endregion

		/// <summary>
		/// Cached after the first read. Changing the dictionary in place does not update
		/// OperationsDocumentTemplatesStr; assign the property again to store the changes.
		/// </summary>
		private Dictionary<OperationTypes, List<long>> _operationsDocumentTemplates;

		/// <summary>
		/// Assigning OperationsDocumentTemplatesStr directly does not clear the cached dictionary,
		/// so after the first read this getter keeps returning the earlier object.
		/// </summary>
		public Dictionary<OperationTypes, List<long>> OperationsDocumentTemplates
		{
			// Empty or unreadable text falls back to an empty CDictionary.
			get { return _operationsDocumentTemplates ?? (_operationsDocumentTemplates = OperationsDocumentTemplatesStr.Deserialize<Dictionary<OperationTypes, List<long>>>(new CDictionary<OperationTypes, List<long>>())); }
			set
			{
				_operationsDocumentTemplates = value;
				// Replacing the whole dictionary also sets OperationsDocumentTemplatesStrChanged,
				// because it goes through that property's setter.
				OperationsDocumentTemplatesStr = _operationsDocumentTemplates.Serialize();
			}
		}

		#endregion
		#endregion
		#endregion

		/// <summary>
		/// Packages cannot be deleted through the base path.
		/// </summary>
		protected override void PreDelete(IDbTransaction transaction)
		{
			throw new InvalidOperationException();
		}
		

		protected override string GetTableName()
		{
			return TableName;
		}

		/// <summary>
		/// Yields all five group names, including Core, Meta and Redundancy, which no property in
		/// this class uses.
		/// </summary>
		public override IEnumerable<string> AllPropertyGroups()
        {
			yield return CorePg;
			yield return BindingPg;
			yield return DataPg;
			yield return MetaPg;
			yield return RedundancyPg;
        }
	}

	public class DocumentPackageItemsFactory : DefaultMyVerySmartTaskItemsFactory<DocumentPackage, long>
	{
		/// <summary>
		/// Uses the same constant as DocumentPackage, so both always point at one table.
		/// </summary>
		protected override string TableName => DocumentPackage.TableName;
	}
}
