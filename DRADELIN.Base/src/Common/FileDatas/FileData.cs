/*
 * Maps a FileData row: one version of a document's file, holding its name, MIME and file type,
 * version number, path metadata as a JSON string, author and timestamps. The body itself lives in
 * a DocumentBlob row reached through DocumentBlobItemsFactory by this row's Id. A row starts
 * temporary. It can be cleared to non-temporary only once a blob exists. After the stored row is
 * non-temporary, updates and deletes throw, so a permanent version is frozen. Setting the path
 * metadata cascades through change events: FileMeta sets OriginalName and MimeType, and MimeType
 * then sets FileType.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DRADELIN.Base.Common.DocumentBlobs;
using DRADELIN.Base.Common.MyTasks;
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.WPF.Utils.Annotations;
using Newtonsoft.Json;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Delegates;
using DRADELIN.Base.Common.Utils.File;
using DRADELIN.Base.Common.Utils.HashUtils;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Marker.Attributes;
using DRADELIN.Base.Common.Utils.MimeTypes;
using DRADELIN.Base.Users;

using System.Data;

namespace DRADELIN.Base.Common.FileDatas
{
    [Table("FileData")]
    public class FileData: VerySmartTask<long>
    {
        

        public const string TableName = "FileData";

        #region Property group names
        private const string CorePg = "Core";
        private const string BindingPg = "Binding";
        private const string DataPg = "Data";
        private const string MetaPg = "Meta";
        private const string RedundancyPg = "Redundancy";
        #endregion

        #region Default values
        /// <summary>
        /// -1 means "not bound to any document"; DocumentData.UploadData treats a DocumentId of 0
        /// or below as free to claim.
        /// </summary>
        private const long DocumentIdDefaultValue = -1;

		private const string OriginalNameDefaultValue = "";

		private const string OwnNameDefaultValue = "";

		private const long FileTypeLnDefaultValue = (long)0;
		[Field] private long _fileTypeLn = FileTypeLnDefaultValue;

		private const string MimeTypeDefaultValue = "";

		private const long FileVersionDefaultValue = (long)0;
		[Field] private long _fileVersion = FileVersionDefaultValue;

		private const string FileMetaDefaultValue = "";

		private static readonly DateTime RecordCreationDateTimeDtDefaultValue = DateTime2.MinSystemDate;

		private static readonly DateTime RecordUpdationDateTimeDtDefaultValue = DateTime2.MinSystemDate;

		private static readonly DateTime UploadDateTimeDtDefaultValue = DateTime2.MinSystemDate;

		/// <summary>
		/// -1 means "no author". PreAdd and PreUpdate fill the author from the session user
		/// whenever AuthorCode is 0 or below.
		/// </summary>
		private const long AuthorCodeDefaultValue = -1;

		private const string AuthorNameDefaultValue = "";

		private const bool TemporaryFlagDefaultValue = true;
		

		private const string Md5HashDefaultValue = "";
		#endregion

        /// <summary>
        /// Deletion needs both this instance and the stored row to be temporary. A missing stored
        /// row also throws, because null compared with true is not equal.
        /// </summary>
        protected override void PreDelete(IDbTransaction transaction)
        {
            if (!TemporaryFlag)
                throw new InvalidOperationException();
            var dataDb = new FileDataItemsFactory().GetById(Id, transaction);
            if (true != dataDb?.TemporaryFlag)
                throw new InvalidOperationException();
        }

        /// <summary>
        /// Only temporary files may be inserted. Before insert it fills OwnName from OriginalName,
        /// stamps both times with the same instant, and sets the session user as author if none is
        /// set.
        /// </summary>
        protected override void PreAdd(IDbTransaction transaction)
        {
            if (transaction == null) throw new ArgumentNullException(nameof(transaction));
            if (!TemporaryFlag)
                throw new InvalidOperationException();
            base.PreAdd(transaction);
            UpdateOwnNameIfNeed();
            var now = DateTime.UtcNow;
            RecordCreationDateTime = now;
            RecordUpdationDateTime = now;
            if (0 >= AuthorCode)
                SetAuthor(ClientSession.Instance.User);
        }

        /// <summary>
        /// Refuses any update once the stored row is non-temporary. A missing stored row passes,
        /// since null compared with false is not equal. Saving this instance as non-temporary needs
        /// an existing blob under this Id, so a version can be made permanent only after its body
        /// is stored.
        /// </summary>
        protected override void PreUpdate([NotNull] IDbTransaction transaction)
        {
            if (transaction == null) throw new ArgumentNullException(nameof(transaction));
            var dataDb = new FileDataItemsFactory().GetById(Id, transaction);
            if (false == dataDb?.TemporaryFlag)
                throw new InvalidOperationException();
            if (!TemporaryFlag && !new DocumentBlobItemsFactory().CheckById(Id, transaction))
                throw new InvalidOperationException();
            base.PreUpdate(transaction);
            UpdateOwnNameIfNeed();
            RecordUpdationDateTime = DateTime.UtcNow;
            if (0 >= AuthorCode)
                SetAuthor(ClientSession.Instance.User);
        }

        /// <summary>
        /// Only an empty or null OwnName is replaced, so a name the caller set survives. For
        /// example, OriginalName "report.pdf" gives "report", and a null result becomes "".
        /// </summary>
        private void UpdateOwnNameIfNeed()
        {
            if (string.IsNullOrEmpty(OwnName))
                OwnName = ExceptionsEater.CallDefault(() => Path.GetFileNameWithoutExtension(OriginalName)) ?? "";
        }

        
        
        /// <summary>
        /// The handlers are attached here, so the cascade from FileMeta to OriginalName, MimeType
        /// and FileType works for every instance built through this constructor, including ones
        /// filled from storage.
        /// </summary>
        public FileData()
        {
            TemporaryFlag = true;
            FileMetaChangedEvent += (o, n) => FileMetaUpdated();
            MimeTypeChangedEvent += (o, n) => FixFileType();
        }

        /// <summary>
        /// Runs on every FileMeta assignment. It derives OriginalName and MimeType from the stored
        /// path, with the extension's leading dot removed before mapping it to a MIME type.
        /// Assigning MimeType here in turn fires FixFileType.
        /// </summary>
        private void FileMetaUpdated()
        {
            OriginalName = ExceptionsEater.CallDefault(() => Path.GetFileName(OriginalPath)) ?? "";
            MimeType = (ExceptionsEater.CallDefault(() => Path.GetExtension(OriginalPath)) ?? "")
                .TrimStart('.').ToMimeType();
        }

        private void FixFileType()
        {
            FileType = MimeType.ToFileType();
        }
        
        #region Members
        private long _documentId = DocumentIdDefaultValue;
        [TaskProperty(PropertyGroup = BindingPg, IsChangedName = nameof(DocumentIdChanged), DefaultValue = DocumentIdDefaultValue)]
        public long DocumentId {
            get { return _documentId; }
            set
            {
                _documentId = value;
                DocumentIdChanged = true;
            }
        }
        public bool DocumentIdChanged { get; set; }

		private string _originalName = OriginalNameDefaultValue;
        [TaskProperty(PropertyGroup = CorePg, IsChangedName = nameof(OriginalNameChanged), DefaultValue = OriginalNameDefaultValue)]
        public string OriginalName {
            get { return _originalName; }
            set
            {
                _originalName = value;
                OriginalNameChanged = true;
            }
        }
        public bool OriginalNameChanged { get; set; }

		private string _ownName = OwnNameDefaultValue;
        [TaskProperty(PropertyGroup = CorePg, IsChangedName = nameof(OwnNameChanged), DefaultValue = OwnNameDefaultValue)]
        public string OwnName {
            get { return _ownName; }
            set
            {
                _ownName = value;
                OwnNameChanged = true;
            }
        }
        public bool OwnNameChanged { get; set; }

        [TaskProperty(PropertyGroup = RedundancyPg, IsChangedName = nameof(FileTypeLnChanged), DefaultValue = FileTypeLnDefaultValue)]
        public long FileTypeLn { 
			get { return _fileTypeLn; } 
			set {
			    _fileTypeLn = value; 
				FileTypeLnChanged = true;
			} 
		}
        public bool FileTypeLnChanged { get; set; }

		/// <summary>
		/// Enum view over FileTypeLn; it is not a TaskProperty itself, so only FileTypeLn is
		/// tracked.
		/// </summary>
		public FileTypes FileType
		{
			get { return (FileTypes) FileTypeLn;  }
			set { FileTypeLn = (long) value; }
		}

		private string _mimeType = MimeTypeDefaultValue;
        [TaskProperty(PropertyGroup = CorePg, IsChangedName = nameof(MimeTypeChanged), DefaultValue = MimeTypeDefaultValue)]
        public string MimeType {
            get { return _mimeType; }
            set
            {
	            var oldValue = _mimeType;
                _mimeType = value;
                MimeTypeChanged = true;
                ActionUtils.SafeInvoke(MimeTypeChangedEvent, oldValue, _mimeType);
            }
        }
        public bool MimeTypeChanged { get; set; }
        public event Action<string, string> MimeTypeChangedEvent;

        [TaskProperty(PropertyGroup = BindingPg, IsChangedName = nameof(FileVersionChanged), DefaultValue = FileVersionDefaultValue)]
        public long FileVersion { 
			get { return _fileVersion; } 
			set {
			    _fileVersion = value; 
				FileVersionChanged = true;
			} 
		}
        public bool FileVersionChanged { get; set; }

		private string _fileMeta = FileMetaDefaultValue;
        [TaskProperty(PropertyGroup = MetaPg, IsChangedName = nameof(FileMetaChanged), DefaultValue = FileMetaDefaultValue)]
        public string FileMeta {
            get { return _fileMeta; }
            set
            {
	            var oldValue = _fileMeta;
                _fileMeta = value;
                FileMetaChanged = true;
                ActionUtils.SafeInvoke(FileMetaChangedEvent, oldValue, _fileMeta);
            }
        }
        public bool FileMetaChanged { get; set; }
        public event Action<string, string> FileMetaChangedEvent;

		/// <summary>
		/// Each read deserializes a fresh object from FileMeta, so changes to the returned object
		/// are lost unless it is assigned back. Writing serializes the object into FileMeta, which
		/// fires the FileMeta cascade.
		/// </summary>
		[JsonIgnore]
		public FileMetaInfo FileMetaData
		{
			get { return FileMeta.Deserialize(default(FileMetaInfo)); }
			set { FileMeta = value.Serialize(); }
		}

		/// <summary>
		/// The setter follows the read-modify-write pattern that FileMetaData requires: it reads a
		/// copy, sets FullPath, and assigns the copy back. That assignment updates OriginalName,
		/// MimeType and FileType. A null path is stored as "".
		/// </summary>
		public string OriginalPath
		{
			get { return FileMetaData.FullPath ?? ""; }
			set
			{
			    var data = FileMetaData;
				data.FullPath = value ?? "";
				FileMetaData = data;
			}
		}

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

		private DateTime _uploadDateTimeDt = UploadDateTimeDtDefaultValue;
        [TaskProperty(PropertyGroup = DataPg, IsChangedName = nameof(UploadDateTimeDtChanged), DefaultValue = true)]
        public DateTime UploadDateTimeDt {
            get { return _uploadDateTimeDt; }
            set
            {
                _uploadDateTimeDt = value;
                UploadDateTimeDtChanged = true;
            }
        }
        public bool UploadDateTimeDtChanged { get; set; }

		private long _authorCode = AuthorCodeDefaultValue;
        [TaskProperty(PropertyGroup = BindingPg, IsChangedName = nameof(AuthorCodeChanged), DefaultValue = AuthorCodeDefaultValue)]
        public long AuthorCode {
            get { return _authorCode; }
            set
            {
                _authorCode = value;
                AuthorCodeChanged = true;
            }
        }
        public bool AuthorCodeChanged { get; set; }

		private string _authorName = AuthorNameDefaultValue;
        [TaskProperty(PropertyGroup = BindingPg, IsChangedName = nameof(AuthorNameChanged), DefaultValue = AuthorNameDefaultValue)]
        public string AuthorName {
            get { return _authorName; }
            set
            {
                _authorName = value;
                AuthorNameChanged = true;
            }
        }
        public bool AuthorNameChanged { get; set; }

		private bool _temporaryFlag = TemporaryFlagDefaultValue;
        [TaskProperty(PropertyGroup = CorePg, IsChangedName = nameof(TemporaryFlagChanged), DefaultValue = TemporaryFlagDefaultValue)]
        public bool TemporaryFlag {
            get { return _temporaryFlag; }
            set
            {
                _temporaryFlag = value;
                TemporaryFlagChanged = true;
            }
        }
        public bool TemporaryFlagChanged { get; set; }

		private string _md5Hash = Md5HashDefaultValue;
        [TaskProperty(PropertyGroup = CorePg, IsChangedName = nameof(Md5HashChanged), DefaultValue = Md5HashDefaultValue)]
        public string Md5Hash {
            get { return _md5Hash; }
            set
            {
                _md5Hash = value;
                Md5HashChanged = true;
            }
        }
        public bool Md5HashChanged { get; set; }
		
        #endregion

        #region Associateds

		/// <summary>
		/// Same null mapping as the other nullable time wrappers: values at or below MinSystemDate
		/// read as null, and null writes MinSystemDate.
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

		[JsonIgnore]
		public DateTime? UploadDateTime {
            get
            {
                var value = UploadDateTimeDt;
                return DateTime2.MinSystemDate < value ? value : default(DateTime?);
            }
            set { UploadDateTimeDt = value ?? DateTime2.MinSystemDate; }
        }

		#endregion AssociatesFields


		#region iodatas

		/// <summary>
		/// Refused for a loaded, non-temporary file. The blob is written before Update, so the blob
		/// check in PreUpdate passes even when TemporaryFlag has been cleared. The hash and upload
		/// time are set from the same byte array and saved by that Update, all within the
		/// transaction.
		/// </summary>
		public void UploadData(byte[] data, IDbTransaction transaction)
		{
			if (Loaded && !TemporaryFlag)
				throw new InvalidOperationException();
			TransactionHelper.InTransaction(t => {
				new DocumentBlobItemsFactory().UploadData(Id, data, t);
				Md5Hash = Md5Utils.ComputeHashString(data);
				UploadDateTime = DateTime.UtcNow;
				Update(t);
			}, transaction);
		}

		/// <summary>
		/// Same steps as UploadData, but it calls the blob factory's ReloadData and returns what
		/// that call returns.
		/// </summary>
		public byte[] ReloadData(byte[] data, IDbTransaction transaction)
		{
			if (Loaded && !TemporaryFlag)
				throw new InvalidOperationException();
			return TransactionHelper.InTransaction(t => {
				var result = new DocumentBlobItemsFactory().ReloadData(Id, data, t);
				Md5Hash = Md5Utils.ComputeHashString(data);
				UploadDateTime = DateTime.UtcNow;
				Update(t);
				return result;
			}, transaction);
		}

		/// <summary>
		/// Reads the body by this row's Id; an unsaved instance still uses its current Id.
		/// </summary>
		public byte[] DownloadData(IDbTransaction transaction)
		{
			return new DocumentBlobItemsFactory().DownloadData(Id, transaction);
		}


	    public bool BodyExists([NotNull] IDbTransaction transaction)
	    {
	        return new DocumentBlobItemsFactory().CheckById(Id, transaction);
	    }

		#endregion

		#region author


		/// <summary>
		/// With a transaction, the user is looked up inside it with the flag false. Without one, it
		/// passes true and no transaction.
		/// </summary>
		public User GetAuthor(IDbTransaction transaction)
		{
			return transaction != null
				? UserItemsFactory.Instance.GetUser(AuthorCode, false, transaction)
				: UserItemsFactory.Instance.GetUser(AuthorCode, true, null);
		}

		/// <summary>
		/// A null author resets the code to -1 and the name to "". PreAdd and PreUpdate then treat
		/// the file as having no author and take the session user on the next save.
		/// </summary>
		public void SetAuthor(User author)
		{
			AuthorCode = author?.ID ?? -1;
			AuthorName = author?.FIO ?? "";
		}

		#endregion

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
