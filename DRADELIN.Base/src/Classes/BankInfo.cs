/*
 * Holds bank payment details in protected strings behind properties whose setters pass each value
 * through NullToEmpty. The bank id, bank name and both accounts decide emptiness and validity.
 * Full completion also needs _inn and _kpp, and CompareTo checks every field including ClientName.
 */
using LANBEREX.Fields;

using System.Data.SqlClient;

namespace DRADELIN.Base.Classes
{
	public class BankInfo : JsonObject
	{
		protected string _bik = "";

		protected string _bankName = "";

		protected string _kAccount = "";

		protected string _rAccount = "";

		public string ClientName { get; set; } = "";

		protected string _inn = "";

		protected string _kpp = "";

		public override ObjectWarningState WarningState => ObjectWarningState.Normal;

		/// <summary>
		/// ClientName, _inn and _kpp do not count here, so an object holding only them is still
		/// empty and so not valid.
		/// </summary>
		public override bool IsEmpty =>
			string.IsNullOrEmpty(_bik) &&
			string.IsNullOrEmpty(_bankName) &&
			string.IsNullOrEmpty(_rAccount) &&
			string.IsNullOrEmpty(_kAccount);

		public override bool IsValid => !IsEmpty;

		public override string ClassDescription => "Платежные реквизиты";

		public override string ShortValue => _bankName;

		public override FieldGroup GetFieldsValues()
		{
			// The group has no fields, and SetFieldsValues ignores its argument, so nothing
			// round-trips through a field group.
			var res = new FieldGroup
			{
			};
			return res;
		}

		public override void SetFieldsValues(FieldGroup group)
		{
		}

		public override void Clear()
		{
			_bik = "";
			_bankName = "";
			_kAccount = "";
			_rAccount = "";
			_inn = "";
			_kpp = "";
			ClientName = "";
		}

		public override bool CompareTo(JsonObject other)
		{
			if(other is BankInfo bo)
				return _bik == bo._bik &&
					   _bankName == bo._bankName &&
					   _kAccount == bo._kAccount &&
					   _rAccount == bo._rAccount &&
					   _inn == bo._inn &&
				       _kpp == bo._kpp &&
				       ClientName == bo.ClientName;

			return false;
		}

		/// <summary>
		/// ClientName is not required here, although CompareTo includes it.
		/// </summary>
		public override bool IsFullyCompleted =>
			!string.IsNullOrEmpty(_bik) &&
			!string.IsNullOrEmpty(_bankName) &&
			!string.IsNullOrEmpty(_kAccount) &&
			!string.IsNullOrEmpty(_rAccount) &&
			!string.IsNullOrEmpty(_inn) &&
			!string.IsNullOrEmpty(_kpp);

		public override bool Remove(SqlTransaction tran = null)
		{
			// Removing only clears the values in memory and always reports success.
			Clear();
			return true;
		}

		public string Bik
		{
			get
			{
				return _bik;
			}
			set
			{
				_bik = NullToEmpty(value);
			}
		}

		public string BankName
		{
			get
			{
				return _bankName;
			}
			set
			{
				_bankName = NullToEmpty(value);
			}
		}

		public string KAccount
		{
			get
			{
				return _kAccount;
			}
			set
			{
				_kAccount = NullToEmpty(value);
			}
		}

		public string RAccount
		{
			get
			{
				return _rAccount;
			}
			set
			{
				_rAccount = NullToEmpty(value);
			}
		}

		public string Inn
		{
			get
			{
				return _inn;
			}
			set
			{
				_inn = NullToEmpty(value);
			}
		}

		public string Kpp
		{
			get
			{
				return _kpp;
			}
			set
			{
				_kpp = NullToEmpty(value);
			}
		}
	}
}
