/*
 * Models a cash shift (opening and closing time and sum) as a Task whose values are written and
 * read through the base class's add, update and load hooks. The filial and the opening and closing
 * users are kept in inherited base fields, while the shift's own times and sums are in the fields
 * declared here. The shift state is derived from which of the two times is still at
 * DateTime2.MinSystemDate. Payments and operations for the shift are loaded lazily from their
 * factories and cached until RefreshValues clears them, and the balance properties sum the
 * cash-source payments.
 */
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Operations;

namespace DRADELIN.Base.CashExchange
{
    public class CashExchangeItem : Task
    {
        /// <summary>
        /// DateTime2.MinSystemDate marks a time that has not been set, and CashState compares
        /// against exactly this value, so a shift keeps that value until it is opened or closed.
        /// </summary>
        protected DateTime _openedTime = DateTime2.MinSystemDate;
        protected double _openedSum = 0;

        protected DateTime _closedTime = DateTime2.MinSystemDate;
        protected double _closedSum = 0;

        /// <summary>
        /// Null means not loaded yet; the Pays and Operations getters fill these on first access.
        /// </summary>
        protected List<DRADELIN.Base.Payments.PayTask> _pays;
        protected List<DRADELIN.Base.Operations.Operation> _operations;

        public CashExchangeItem()
        {
        }

        public CashExchangeItem(long id) : base(id)
        {

        }

        public CashExchangeItem(long id, IDbTransaction transaction) : base(id, transaction)
        {

        }

        public CashExchangeItem(Task task) : base(task)
        {

        }

        /// <summary>
        /// The same four parameters are bound here and in UpdateAdditionalFields, after the base
        /// parameters, so any new column must be added to both methods and to LoadAdditionalFields.
        /// </summary>
        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            base.AddAdditionalFields(cmd);
            cmd.Parameters.AddWithValue("@openedTime", _openedTime);
            cmd.Parameters.AddWithValue("@closedTime", _closedTime);
            cmd.Parameters.AddWithValue("@openedSum", _openedSum);
            cmd.Parameters.AddWithValue("@closedSum", _closedSum);
        }

        protected override string GetTableName()
        {
            return Config.TableName;
        }

        /// <summary>
        /// A DBNull in any of these four columns makes Convert throw, so stored rows need all of
        /// them filled.
        /// </summary>
        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            base.LoadAdditionalFields(reader);
            _openedSum = Convert.ToDouble(reader["openedSum"]);
            _closedSum = Convert.ToDouble(reader["closedSum"]);
            _openedTime = Convert.ToDateTime(reader["openedTime"]);
            _closedTime = Convert.ToDateTime(reader["closedTime"]);
        }

        protected override void PostUpdate()
        {
            base.PostUpdate();
        }

        protected override void PreAdd()
        {
            base.PreAdd();
        }

        protected override void PreUpdate()
        {
            base.PreUpdate();
        }

        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            base.UpdateAdditionalFields(cmd);
            cmd.Parameters.AddWithValue("@openedTime", _openedTime);
            cmd.Parameters.AddWithValue("@closedTime", _closedTime);
            cmd.Parameters.AddWithValue("@openedSum", _openedSum);
            cmd.Parameters.AddWithValue("@closedSum", _closedSum);
        }

        /// <summary>
        /// Opening is checked first, so a shift with only ClosedTime set still reads as None; for
        /// example, OpenedTime set and ClosedTime at MinSystemDate gives Opened.
        /// </summary>
        public CashExchangeStates CashState
        {
            get {

                if (OpenedTime == DateTime2.MinSystemDate)
                {
                    return CashExchangeStates.None;
                }
                else if (ClosedTime == DateTime2.MinSystemDate)
                {
                    return CashExchangeStates.Opened;
                }
                else
                {
                    return CashExchangeStates.Closed;
                }
            }
        }

        /// <summary>
        /// FilialId, OpenedUserId and ClosedUserId store their values in inherited base fields, not
        /// in fields of this class.
        /// </summary>
        public long FilialId
        {
            get { return _object1; }
            set { _object1 = value; }
        }

        public long OpenedUserId
        {
            get { return _ownerId; }
            set { _ownerId = value; }
        }

        public DateTime OpenedTime
        {
            get { return _openedTime; }
            set { _openedTime = value; }
        }

        public double OpenedSum
        {
            get { return _openedSum; }
            set { _openedSum = value; }
        }

        public long ClosedUserId
        {
            get { return _employeeId; }
            set { _employeeId = value; }
        }

        public DateTime ClosedTime
        {
            get { return _closedTime; }
            set { _closedTime = value; }
        }

        public double ClosedSum
        {
            get { return _closedSum; }
            set { _closedSum = value; }
        }

        /// <summary>
        /// Closing sum minus opening sum, for example 250 closed and 100 opened gives 150.
        /// </summary>
        public double ClosedBalance
        {
            get { return ClosedSum - OpenedSum; }
        }

        /// <summary>
        /// The loaded list is cached, but when the factory gives null the cache stays null and the
        /// next access queries again.
        /// </summary>
        public List<PayTask> Pays
        {
            get
            {
                if (_pays == null)
                {
                    _pays = ExceptionsEater.CallDefault(() => {
                        
                        var list = new PaymentItemsFactory().GetPaysForCachExchange(Id, null);
                        if (list == null)
                        {
                            return null;
                        }
                        return list.ToList();

                    }, (List<PayTask>)null);
                }
                return _pays;
            }
        }

        public List<PayTask> CashPays
        {
            get
            {
                // Keeps only payments whose source is the cash-desk source, and is null when Pays
                // is null.
                return Pays?.Where(x => x.SourceTypeId == DRADELIN.Base.Sources.SourcesManager.KassaSource.Code).ToList();
            }
        }

        public List<DRADELIN.Base.Operations.Operation> Operations
        {
            get
			{
				if (_operations == null)
				{
					_operations = new OperationItemsFactory().GetForCachExchange(this, null);
				}
				return _operations;
			}
		}

		public List<DRADELIN.Base.Operations.Operation> CashOperations
		{
			get {
				return Operations?.Where(x => x.SourceCode == DRADELIN.Base.Sources.SourcesManager.KassaSourceCode).ToList();
			}
		}

		/// <summary>
		/// Clears both caches and reloads them at once, loading operations only when payments came
		/// back non-null.
		/// </summary>
		public void RefreshValues()
		{
			_pays = null;
			_operations = null;
			if (Pays != null)
			{
				var ops = Operations;
			}
		}

        /// <summary>
        /// Opening sum plus signed cash payments, for example 100 opened, 50 in and 20 out gives
        /// 130.
        /// </summary>
        public double CurrentBalance
        {
            get {
                return this.PaysSum + this.OpenedSum;
            }
        }

        public double PaysSum
        {
            get
            {
                double ret = 0;
                if (CashPays != null)
                {
                    // Incoming payments add their Sum and every other direction subtracts it.
                    ret = CashPays.Sum(x => (x.Direction == Base.Money.MoneyDirection.In) ? x.Sum : x.Sum * (-1)); 
                }
                
                return ret;
            }
        }

	}
}
