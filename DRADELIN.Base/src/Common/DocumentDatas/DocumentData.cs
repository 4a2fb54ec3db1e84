/*
 * Maps a row of the DocumentData table: a named document with a category and creation and update
 * timestamps. Its file versions are FileData rows whose DocumentId equals this document's Id.
 * UploadData attaches a FileData to the document as either a new highest version or a rewrite of
 * the current latest one. DeleteData removes only the latest temporary version. Both go through
 * FileDataItemsFactory inside the caller's transaction. Documents themselves cannot be deleted,
 * because PreDelete always throws.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.Common.FileDatas;
using DRADELIN.Base.Common.MyTasks;
using OBBELOR.Libs;
using DRADELIN.Base.WPF.Utils.Annotations;
using Newtonsoft.Json;
using DRADELIN.Base.Common.Utils.Marker.Attributes;
using System.Data;

namespace DRADELIN.Base.Common.DocumentDatas
{
    [Table("DocumentData")]
    public class DocumentData : VerySmartTask<long>
    {
        

        public const string TableName = "DocumentData";

        #region Property group names
        private const string CorePg = "Core";
        private const string BindingPg = "Binding";
        private const string DataPg = "Data";
        private const string MetaPg = "Meta";
        private const string RedundancyPg = "Redundancy";
        #endregion

        #region Default values
        private const string DocumentNameDefaultValue = "";

		/// <summary>
		/// DateTime2.MinSystemDate is the stored value for "no date"; the nullable wrappers below
		/// map it to null and back.
		/// </summary>
		private static readonly DateTime RecordCreationDateTimeDtDefaultValue = DateTime2.MinSystemDate;

		private static readonly DateTime RecordUpdationDateTimeDtDefaultValue = DateTime2.MinSystemDate;

		private const long DocumentInSystemCategoryLnDefaultValue = (long)0;
		[Field] private long _documentInSystemCategoryLn = DocumentInSystemCategoryLnDefaultValue;
		#endregion

        protected override void PreDelete(IDbTransaction transaction)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Stamps creation and update times with one UtcNow reading, so a new row starts with both
        /// times equal.
        /// </summary>
        protected override void PreAdd(IDbTransaction transaction)
        {
            base.PreAdd(transaction);
            var now = DateTime.UtcNow;
            RecordCreationDateTime = now;
            RecordUpdationDateTime = now;
        }

        /// <summary>
        /// Only the update time is refreshed; the creation time is left as it was loaded.
        /// </summary>
        protected override void PreUpdate(IDbTransaction transaction)
        {
            base.PreUpdate(transaction);
            RecordUpdationDateTime = DateTime.UtcNow;
        }


        #region Members
        private string _documentName = DocumentNameDefaultValue;
        [TaskProperty(PropertyGroup = CorePg, IsChangedName = nameof(DocumentNameChanged), DefaultValue = DocumentNameDefaultValue)]
        public string DocumentName {
            get { return _documentName; }
            set
            {
                _documentName = value;
                DocumentNameChanged = true;
            }
        }
        public bool DocumentNameChanged { get; set; }

		private DateTime _recordCreationDateTimeDt = RecordCreationDateTimeDtDefaultValue;
        [TaskProperty(PropertyGroup = CorePg, IsChangedName = nameof(RecordCreationDateTimeDtChanged), DefaultValue = true)]
        public DateTime RecordCreationDateTimeDt {
            get { return _recordCreationDateTimeDt; }
            set
            {
                _recordCreationDateTimeDt = value;
                RecordCreationDateTimeDtChanged = true;
            }
        }
        public bool RecordCreationDateTimeDtChanged { get; set; }

		private DateTime _recordUpdationDateTimeDt = RecordUpdationDateTimeDtDefaultValue;
        [TaskProperty(PropertyGroup = CorePg, IsChangedName = nameof(RecordUpdationDateTimeDtChanged), DefaultValue = true)]
        public DateTime RecordUpdationDateTimeDt {
            get { return _recordUpdationDateTimeDt; }
            set
            {
                _recordUpdationDateTimeDt = value;
                RecordUpdationDateTimeDtChanged = true;
            }
        }
        public bool RecordUpdationDateTimeDtChanged { get; set; }



		[TaskProperty(PropertyGroup = CorePg, IsChangedName = nameof(DocumentInSystemCategoryLnChanged), DefaultValue = DocumentInSystemCategoryLnDefaultValue)]
        public long DocumentInSystemCategoryLn { 
			get { return _documentInSystemCategoryLn; } 
			set {
			    _documentInSystemCategoryLn = value; 
				DocumentInSystemCategoryLnChanged = true;
			} 
		}
        public bool DocumentInSystemCategoryLnChanged { get; set; }


        #endregion

        #region Associateds

        /// <summary>
        /// Reads back null for any stored value at or below MinSystemDate. Writing null stores
        /// MinSystemDate, which then reads as null again. It is kept out of JSON because
        /// RecordCreationDateTimeDt already carries the value.
        /// </summary>
        [JsonIgnore]
		public DateTime? RecordCreationDateTime {
            get
            {
                var value = RecordCreationDateTimeDt;
                return DateTime2.MinSystemDate < value ? value : default(DateTime?);
            }
            set { RecordCreationDateTimeDt = value ?? DateTime2.MinSystemDate; }
        }

		[JsonIgnore]
		public DateTime? RecordUpdationDateTime {
            get
            {
                var value = RecordUpdationDateTimeDt;
                return DateTime2.MinSystemDate < value ? value : default(DateTime?);
            }
            set { RecordUpdationDateTimeDt = value ?? DateTime2.MinSystemDate; }
        }

		/// <summary>
		/// Casts the stored long to the enum and back, so a stored 0 reads as whatever
		/// DocumentInSystemCategories member has value 0.
		/// </summary>
		[JsonIgnore]
		public DocumentInSystemCategories DocumentInSystemCategory {
            get { return (DocumentInSystemCategories) DocumentInSystemCategoryLn; }
            set { DocumentInSystemCategoryLn = (long) value; }
        }

		

		#endregion AssociatesFields


		

		/// <summary>
		/// Needs a transaction because it reads the existing rows first and then writes the file
		/// through FileDataItemsFactory.Upload. body may be null only when needBody is false.
		/// </summary>
		public void UploadData([NotNull]FileData data, [NotNull]byte[] body, bool needBody, [NotNull]IDbTransaction transaction)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (null == body && needBody) throw new ArgumentNullException(nameof(body));
            if (transaction == null) throw new ArgumentNullException(nameof(transaction));
            // A FileData with Id 0 or below counts as not yet stored, so checkData stays null and
            // the new-version branch is taken.
            var checkData = data.Id > 0 ? new FileDataItemsFactory().GetById(data.Id, transaction) : null;
            // Passing null for temporary takes the highest FileVersion of this document whether or
            // not that version is temporary.
            var oldData = new FileDataItemsFactory().GetActualFileData(Id, null, transaction);
            // A stored file already bound to a different document (DocumentId above 0 and not this
            // Id) is refused. A DocumentId of -1 or 0 counts as unbound and may be claimed.
            if (null != checkData && checkData.DocumentId != Id && checkData.DocumentId > 0)
                throw new InvalidOperationException();
            data.DocumentId = Id;
            // New file: it gets one above the current highest version, or 0 when the document has
            // none yet. For example, a latest version of 3 gives 4, and no versions gives -1 + 1 =
            // 0. An already stored file must be the current latest version, or the call throws.
            if (null == checkData)
                data.FileVersion = (oldData?.FileVersion ?? -1) + 1;
            else if (checkData.Id != oldData.Id)
                throw new InvalidOperationException();
               
            new FileDataItemsFactory().Upload(data, body, needBody, transaction);
        }

        /// <summary>
        /// Targets only the highest-numbered temporary version. Non-temporary versions are left
        /// alone, and FileData.PreDelete would refuse them anyway. The method does nothing when no
        /// temporary version exists.
        /// </summary>
        public void DeleteData(IDbTransaction transaction)
        {
            if (transaction == null) throw new ArgumentNullException(nameof(transaction));
            var oldData = new FileDataItemsFactory().GetActualFileData(Id, true, transaction);
            if (null != oldData)
                new FileDataItemsFactory().Delete(oldData, transaction);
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
