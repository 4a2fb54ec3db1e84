/*
 * An expense order request stored as a task row, with cash and bank fields, the owning branch and
 * company, signatories and the contract it belongs to. LoadAdditionalFields reads these columns
 * after the base task fields, and AddAdditionalFields and UpdateAdditionalFields write the same
 * set back as SQL parameters. Several properties do not have their own fields but reuse inherited
 * generic slots: _object1 to _object3, _resultComment, _employeeId, _employeeTitle and _systemId.
 * InitPrintArgs copies the current state into a PrintArgs kept in CurrentPrintArgs, which is the
 * shape PayOrderItemsFactory reads when it creates or overwrites an order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using OBBELOR.Libs;
using OBBELOR.Libs.Services;
using OBBELOR.Libs.Services.Tasks;
using LANBEREX.Fields;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Money;
using DRADELIN.Base.Print;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Users;
using DRADELIN.Base.Clients;


namespace DRADELIN.Base.Operations
{
	/// <summary>
	/// заявка на расходный ордер
	/// </summary>
	public class PayOrder : DRADELIN.Base.Common.OldTasks.SmartTask
    {	
		#region Управляющие поля и свойства

        /// <summary>
        /// Stays null until InitPrintArgs runs, and is a snapshot: later property changes are not
        /// reflected until InitPrintArgs is called again.
        /// </summary>
        public PrintArgs CurrentPrintArgs { get; private set; }

		/// <summary>
		/// Builds the print title by prefixing the document number once, then copies the order's
		/// fields into a new PrintArgs. For example, number 12 with Title "Payment" gives "12.
		/// Payment", while a Title already starting with "12." is left alone.
		/// </summary>
		public void InitPrintArgs(IEnumerable<BaseDogovor> contracts)
		{
			PrintArgs args = null;
            string baseTaskTitle = "";

			// When DocumentNumber is zero or negative, the title is used as is, even if a string
			// number was set explicitly.
			if (DocumentNumber > 0)
			{
				// The prefix check prevents a doubled prefix when an already prefixed title is
				// printed again. It only looks for the number followed by a dot, so "12.Payment"
				// also counts as prefixed.
				if (!Title.StartsWith(StringDocumentNumber + "."))
				{
					baseTaskTitle = StringDocumentNumber + ". " + Title;
				}
				else
				{
					baseTaskTitle = Title;
				}
			}
			else
			{
				baseTaskTitle = Title;
			}
			
			// DocumentId is the first constructor argument; the factory later derives Direction
			// from the same value.
			args = new PrintArgs(this.DocumentId, baseTaskTitle);

			args.DocumentObjectId = Id;
			args.DocumentNumber = DocumentNumber;
			args.StringDocumentNumber = StringDocumentNumber;
			// Only the calendar day of CreationTime is printed; the time part is dropped.
			args.Date = CreationTime.Date;
			args.DogovorId = DogovorId;
			args.DogovorStringNumber = DogovorStringNumber;
			args.FilialId = FilialId;
			args.FilialTitle = FilialTitle;
			args.ClientId = DogovorClientId;
            args.ClientName = DogovorClientName;
		    args.Text1 = Description;
			args.Summ = Summ;

            args.IsNds = IsNds;
            // AccountNumber travels in AdditionalParams, and the factory reads it back from there.
            // That keeps the round trip symmetric.
            args.AdditionalParams = AccountNumber;
            args.PaymentCategories = PaymentCategories;
		    args.DogovorSignUserId = DogovorSignUserId;

            // Picks the contract whose ItemID equals DogovorId, skipping null entries. Tag is null
            // when contracts is null or nothing matches, and the first match wins if there are
            // duplicates.
            args.Tag = contracts != null ? contracts.Where(x => x != null).FirstOrDefault(x => x.ItemID == this.DogovorId) : null;
            args.CompanyName = CompanyName;
            args.CompanyShortName = CompanyShortName;
            args.StructTitle = StructTitle;
            args.Director = Director;
            args.Accountant = Accountant;
            args.Kassir = Kassir;
		    args.OrderGroupName = OrderGroupName;
		    // Both BaseObjectId and DocumentObjectId carry this order's Id.
		    args.BaseObjectId = Id;

            args.CalcOperationId = CalcOperationId;
            args.CompanyOkpo = OKPO;

			CurrentPrintArgs = args;
		}

        /// <summary>
        /// Persisted as its integer value in the direction column.
        /// </summary>
        protected MoneyDirection _direction;

		public MoneyDirection Direction
		{
			get { return this._direction; }
			set { this._direction = value; }
		}

        #region Банк
        /// <summary>
        /// Written as 1 or 0 and read back through Convert.ToBoolean.
        /// </summary>
        protected bool _isNds;

	    public bool IsNds
	    {
	        get { return this._isNds; }
	        set { this._isNds = value; }
	    }
        #endregion

        #region Касса
        protected double _summ;

		public double Summ
		{
			get { return this._summ; }
			set { this._summ = value; }
		}
		#endregion

		protected long _filialId;
		protected long _companyId;

		public long CalcOperationId { get; set; }

		/// <summary>
		/// идентификатор операции - основания для создания платежного поручения
		/// </summary>
		public long OperationId
		{
			get { return this._object1; }
			set { this._object1 = value; }
		}

	    /// <summary>
	    /// Kept in _object2; InitPrintArgs uses it to find the contract for Tag.
	    /// </summary>
	    public long DogovorId
	    {
	        get { return this._object2; }
	        set { this._object2 = value; }
	    }

	    /// <summary>
	    /// Shares the inherited _resultComment slot, so anything writing that field changes this
	    /// value too.
	    /// </summary>
	    public string DogovorStringNumber
	    {
	        get { return this._resultComment; }
	        set { this._resultComment = value; }
	    }

		/// <summary>
		/// Номер документа
		/// </summary>
		public long DocumentNumber
		{
			get { return this._object3; }
			set { this._object3 = value; }
		}

		/// <summary>
		/// Выводимый номер документа
		/// </summary>
		public string StringDocumentNumber
		{
			get
			{
				if (String.IsNullOrEmpty(this._stringDocumentNumber))
				{
					return DocumentNumber.ToString();
				}
				return this._stringDocumentNumber;
			}
			set { this._stringDocumentNumber = value; }
		}
		/// <summary>
		/// The add and update parameters send this raw field, not the getter. An unset value is
		/// stored as empty rather than as the numeric fallback.
		/// </summary>
		protected string _stringDocumentNumber = "";

		/// <summary>
		/// Филиал
		/// </summary>
		public long FilialId
		{
			get { return this._filialId; }
			set { this._filialId = value; }
		}

		public string FilialTitle
		{
			get { return this._filialTitle; }
			set { this._filialTitle = value; }
		}

		public string AccountNumber
		{
			get { return this._accountNumber; }
			set { this._accountNumber = value; }
		}

        public string CompanyName
        {
            get { return this._companyName; }
            set { this._companyName = value; }
        }

        public string CompanyShortName
        {
            get { return this._companyShortName; }
            set { this._companyShortName = value; }
        }

        public string StructTitle
        {
            get { return this._structTitle; }
            set { this._structTitle = value; }
        }

        public string Director
        {
            get { return this._director; }
            set { this._director = value; }
        }

        public string Accountant
        {
            get { return this._accountant; }
            set { this._accountant = value; }
        }

        public string Kassir
        {
            get { return this._kassir; }
            set { this._kassir = value; }
        }

        public string OKPO
        {
            get { return this._okpo; }
            set { this._okpo = value; }
        }
	    
        /// <summary>
        /// Client id and name reuse the inherited _employeeId and _employeeTitle slots.
        /// </summary>
        public long DogovorClientId
        {
            get { return this._employeeId; }
            set { this._employeeId = value; }
        }

	    public string DogovorClientName
	    {
	        get { return this._employeeTitle; }
	        set { this._employeeTitle = value; }
	    }
	    
        public long CompanyId
        {
            get { return this._companyId; }
            set { this._companyId = value; }
        }

        /// <summary>
        /// Holds the category list as one string, and a database null loads as "".
        /// </summary>
        public string PaymentCategories { get; set; } = "";

        public long SourceTypeId
        {
            get { return this._sourceTypeId; }
            set { this._sourceTypeId = value; }
        }

	    /// <summary>
	    /// Kept in the int _systemId slot. The factory maps this value to Direction, so changing it
	    /// without changing Direction leaves the two out of step.
	    /// </summary>
	    public int DocumentId
	    {
            get { return this._systemId; }
            set { this._systemId = value; }
        }
        
        public string OrderGroupName
        {
            get { return _orderGroupName; }
            set { _orderGroupName = value; }
        }

		#endregion

		/// <summary>
		/// Starting at "" means a freshly created order writes empty strings for these columns
		/// unless a value is assigned.
		/// </summary>
		protected string _filialTitle = "";
		protected string _accountNumber = "";
        protected string _companyName = "";
        protected string _companyShortName = "";
        protected string _structTitle = "";
        protected string _director = "";
        protected string _accountant = "";
        protected string _kassir = "";
        protected string _okpo = "";

        /// <summary>
        /// -1 marks an order with no source; the factory assigns it whenever no SourceObject is
        /// passed.
        /// </summary>
        protected  long _sourceTypeId = -1; // SourceObject.Code
	    protected string _orderGroupName = ""; //Группа операций в заявке


		#region Конструктор

		public PayOrder() : base() { }

		/// <summary>
		/// The id overloads are what the factory uses to reload an order after saving, either alone
		/// or inside the caller's transaction.
		/// </summary>
		public PayOrder(long id): base(id) { }

		public PayOrder(long id, System.Data.IDbTransaction transaction): base(id, transaction) { }

		public PayOrder(Task task) : base(task) { }

        public long DogovorSignUserId { get; set; }
        #endregion

        #region Реализация абстрактных методов Task

        /// <summary>
        /// Must match the table the factory is constructed with, Config.PayOrdersTableName, so
        /// lookups and saves hit the same table.
        /// </summary>
        protected override string GetTableName()
		{
			return Config.PayOrdersTableName;
		}

		/// <summary>
		/// Base fields are read first. The Convert calls on numeric columns throw on a database
		/// null, while the ToString reads turn null into "".
		/// </summary>
		protected override void LoadAdditionalFields(SqlDataReader reader)
		{
			base.LoadAdditionalFields(reader);
			this._summ = Convert.ToDouble(reader["summ"]);
            this._isNds = Convert.ToBoolean(reader["isNds"]);
            this.PaymentCategories = reader["PaymentCategories"].ToString();

            this.CalcOperationId = Convert.ToInt64(reader["CalcOperationId"]);

			// The stored integer is cast straight to MoneyDirection without a range check.
			this._direction = (MoneyDirection)Convert.ToInt32(reader["direction"]);
			this._filialId = Convert.ToInt64(reader["filialId"]);
			this._filialTitle = reader["filialTitle"].ToString();
			this._accountNumber = reader["accountNumber"].ToString();
            this._companyName = reader["companyName"].ToString();
            this._companyShortName = reader["companyShortName"].ToString();
            this._structTitle = reader["structTitle"].ToString();
            this._director = reader["director"].ToString();
            this._accountant = reader["accountant"].ToString();
            this._kassir = reader["kassir"].ToString();
		    this._orderGroupName = reader["orderGroupName"].ToString();
		    this._companyId = Convert.ToInt64(reader["companyId"]);
            this.DogovorSignUserId = Convert.ToInt64(reader["DogovorSignUserId"]);
		    // Read as Int32 and widened into the long field; writes cast it back to int.
		    this._sourceTypeId = Convert.ToInt32(reader["sourceType"]);
		    this._stringDocumentNumber = reader["stringDocumentNumber"].ToString();
            this._okpo = reader["okpo"].ToString();
        }

		/// <summary>
		/// No preparation happens before update or add, so values are saved exactly as set.
		/// </summary>
		protected override void PreUpdate()
		{

		}

		protected override void PreAdd()
		{
		}

		/// <summary>
		/// Writes the same parameter set as UpdateAdditionalFields. A new column has to be added to
		/// both methods and to LoadAdditionalFields, or it will not round-trip.
		/// </summary>
		protected override void AddAdditionalFields(System.Data.SqlClient.SqlCommand cmd)
		{
			base.AddAdditionalFields(cmd);
            cmd.Parameters.AddWithValue("@CalcOperationId", CalcOperationId);
		    cmd.Parameters.AddWithValue("@PaymentCategories", this.PaymentCategories);
			cmd.Parameters.AddWithValue("@summ", _summ);
            cmd.Parameters.AddWithValue("@isNds", _isNds?1:0);
			cmd.Parameters.AddWithValue("@direction", (int) _direction);
			cmd.Parameters.AddWithValue("@filialId", _filialId);
			cmd.Parameters.AddWithValue("@filialTitle", _filialTitle);
			cmd.Parameters.AddWithValue("@accountNumber", _accountNumber);
            cmd.Parameters.AddWithValue("@companyName", _companyName);
            cmd.Parameters.AddWithValue("@companyShortName", _companyShortName);
            cmd.Parameters.AddWithValue("@structTitle", _structTitle);
            cmd.Parameters.AddWithValue("@director", _director);
            cmd.Parameters.AddWithValue("@accountant", _accountant);
            cmd.Parameters.AddWithValue("@kassir", _kassir);
		    cmd.Parameters.AddWithValue("@orderGroupName", _orderGroupName);
		    cmd.Parameters.AddWithValue("@companyId", _companyId);
            cmd.Parameters.AddWithValue("@sourceType", (int)_sourceTypeId);
            // Sends the raw field, so an empty string number is stored empty rather than as the
            // DocumentNumber fallback.
            cmd.Parameters.AddWithValue("@stringDocumentNumber", _stringDocumentNumber);
		    cmd.Parameters.AddWithValue("@DogovorSignUserId", DogovorSignUserId);
            cmd.Parameters.AddWithValue("@okpo", _okpo);
        }

        /// <summary>
        /// Must stay parameter-for-parameter in line with AddAdditionalFields, after the base
        /// parameters are added.
        /// </summary>
        protected override void UpdateAdditionalFields(System.Data.SqlClient.SqlCommand cmd)
        {
            base.UpdateAdditionalFields(cmd);            
            cmd.Parameters.AddWithValue("@CalcOperationId", CalcOperationId);
            cmd.Parameters.AddWithValue("@PaymentCategories", this.PaymentCategories);
            cmd.Parameters.AddWithValue("@summ", _summ);
            cmd.Parameters.AddWithValue("@isNds", _isNds ? 1 : 0);
            cmd.Parameters.AddWithValue("@direction", (int)_direction);
            cmd.Parameters.AddWithValue("@filialId", _filialId);
            cmd.Parameters.AddWithValue("@filialTitle", _filialTitle);
            cmd.Parameters.AddWithValue("@accountNumber", _accountNumber);
            cmd.Parameters.AddWithValue("@companyName", _companyName);
            cmd.Parameters.AddWithValue("@companyShortName", _companyShortName);
            cmd.Parameters.AddWithValue("@structTitle", _structTitle);
            cmd.Parameters.AddWithValue("@director", _director);
            cmd.Parameters.AddWithValue("@accountant", _accountant);
            cmd.Parameters.AddWithValue("@kassir", _kassir);
            cmd.Parameters.AddWithValue("@orderGroupName", _orderGroupName);
            cmd.Parameters.AddWithValue("@companyId", _companyId);
            cmd.Parameters.AddWithValue("@sourceType", (int)_sourceTypeId);
            cmd.Parameters.AddWithValue("@stringDocumentNumber", _stringDocumentNumber);
            cmd.Parameters.AddWithValue("@DogovorSignUserId", DogovorSignUserId);
            cmd.Parameters.AddWithValue("@okpo", _okpo);
        }
		#endregion
	}
}
