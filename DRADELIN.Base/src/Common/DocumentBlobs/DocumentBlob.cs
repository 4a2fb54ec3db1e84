/*
 * Maps one row of the DocumentBlob table, which holds a file body as a byte array under an
 * explicitly assigned long id. FileData reaches these rows through DocumentBlobItemsFactory,
 * passing its own Id. The update and delete hooks here both throw, so these rows cannot be updated
 * or deleted through this entity's hooks.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using OBBELOR.Libs;
using Newtonsoft.Json;
using DRADELIN.Base.Common.FileDatas;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Delegates;
using DRADELIN.Base.Common.Utils.Marker.Attributes;
using System.Data;
using DRADELIN.Base.Common.Transactions;

namespace DRADELIN.Base.Common.DocumentBlobs
{
	[Table("DocumentBlob", TableOptions.IdExplicitIdenity)]
	public class DocumentBlob: VerySmartTaskExplicitId<long>
	{
	    #region Data

		public const string TableName = "DocumentBlob";

		#region Property group names
		private const string CorePg = "Core";
		private const string BindingPg = "Binding";
		private const string DataPg = "Data";
		private const string MetaPg = "Meta";
		private const string RedundancyPg = "Redundancy";
		#endregion

		private byte[] _data;
		/// <summary>
		/// Any assignment to Data sets DataChanged, even if the same array or null is assigned
		/// again; the attribute links the property to that flag by name.
		/// </summary>
		[TaskProperty(PropertyGroup = CorePg, IsChangedName = nameof(DataChanged), DefaultValue = null)]
		public byte[] Data {
			get { return _data; }
			set
			{
				_data = value;
				DataChanged = true;
			}
		}
		public bool DataChanged { get; set; }
		#endregion

		/// <summary>
		/// Both hooks throw InvalidOperationException unconditionally, so every update or delete
		/// that runs them fails for every blob row.
		/// </summary>
		protected override void PreUpdate(IDbTransaction transaction)
		{
			throw new InvalidOperationException();
		}

		protected override void PreDelete(IDbTransaction transaction)
		{
			throw new InvalidOperationException();
		}

		protected override string GetTableName()
		{
			return TableName;
		}

		public override IEnumerable<string> AllPropertyGroups()
		{
			yield return CorePg;
			yield return BindingPg;
			yield return DataPg;
			yield return MetaPg;
			yield return RedundancyPg;
		}
	}
}
