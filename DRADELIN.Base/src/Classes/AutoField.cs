/*
 * Links a catalog vehicle by id and caches its details, with free text used when no vehicle is
 * chosen. AutoInfo loads the vehicle through VehicleItemsFactory on first access, or LoadData
 * loads it inside a transaction. Either way, its title, discount and discount flag are copied into
 * the plain properties that are serialized. Changing AutoId drops the cached object so the next
 * access reloads it.
 */
using System.Data;

using LANBEREX.Fields;

using Newtonsoft.Json;

using DRADELIN.Base.Auto;

namespace DRADELIN.Base.Classes
{
	public class AutoField : JsonObject
	{
		protected long _autoId = -1;
		public string CustomText = "";

		public double AutoDiscount { get; set; }

		public bool AutoDiscountApplyOnlyRentToday { get; set; }

		public long AutoId
		{
			get
			{
				return _autoId;
			}
			set
			{
				if(_autoId != value)
				{
					_autoId = value;
					_autoInfo = null;
				}
			}
		}

		public string AutoTitle { get; set; }
		public override ObjectWarningState WarningState { get { return ObjectWarningState.Normal; } }
		public override bool IsFullyCompleted{ get { return _autoId > 0; } }

		[JsonIgnore]
		public AutoInfo AutoInfo
		{
			get
			{
				if(_autoInfo == null && AutoId > 0)
				{
					// The discount set before loading is kept: a positive value overrides the
					// catalog discount, while zero or less keeps the catalog's.
					double discount = AutoDiscount;

					_autoInfo = (new VehicleItemsFactory()).GetById(AutoId);

					if(discount > 0)
						_autoInfo.Discount = (decimal)discount;

					AutoTitle = _autoInfo.TitleSt;
					AutoDiscount = (double)_autoInfo.Discount;
					AutoDiscountApplyOnlyRentToday = _autoInfo.DiscountApplyOnlyRentToday;
				}
				return _autoInfo;
			}
			set
			{
				// Null resets the id to -1 and the copied values to empty and zero. The backing
				// field is written directly so the AutoId setter does not drop the cache being
				// assigned.
				_autoId = value?.ItemID ?? -1;
				AutoTitle = value?.TitleSt ?? "";
				AutoDiscount = (double)(value?.Discount ?? 0);
				AutoDiscountApplyOnlyRentToday = value?.DiscountApplyOnlyRentToday ?? false;
				_autoInfo = value;
			}
		}

		[JsonIgnore]
		protected AutoInfo _autoInfo;


		#region OVERRIDES

		public override void Clear()
		{
			CustomText = "";
			AutoId = -1;
			_autoInfo = null;
			AutoTitle = "";
			AutoDiscount = 0;
			AutoDiscountApplyOnlyRentToday = false;
		}

		public override bool Remove(System.Data.SqlClient.SqlTransaction tran = null)
		{
			Clear();
			return true;
		}

		public override string ClassDescription
		{
			get
			{
				return "Авто из каталога";
			}
		}

		public override string ShortValue
		{
			get
			{
				string value = "";
				// Order: stored title, then the catalog title (reading AutoInfo may load it), then
				// custom text, then the empty placeholder.
				if(!string.IsNullOrEmpty(AutoTitle))
					value = AutoTitle;
				else if(AutoInfo is object)
					value = AutoInfo.TitleSt;
				else if(!string.IsNullOrEmpty(CustomText))
					value = CustomText;
				else
					value = Config.EmptyDefaultString;

				return value;
			}
		}

		public override bool IsEmpty
		{
			get
			{
				return AutoId <= 0 && string.IsNullOrEmpty(CustomText);
			}
		}

		public override bool IsValid
		{
			get
			{
				if(AutoId <= 0 && string.IsNullOrEmpty(CustomText))
					return false;

				return true;
			}
		}

		public override void SetFieldsValues(FieldGroup group)
		{
		}

		public override FieldGroup GetFieldsValues()
		{
			return null;
		}

		public override void LoadData(IDbTransaction tran)
		{
			// Unlike the AutoInfo getter, this path keeps the catalog discount and ignores any
			// AutoDiscount set beforehand.
			if(_autoInfo == null && AutoId > 0)
			{
				_autoInfo = (new VehicleItemsFactory()).GetById(AutoId, tran);

				AutoTitle = _autoInfo.TitleSt;
				AutoDiscount = (double)_autoInfo.Discount;
				AutoDiscountApplyOnlyRentToday = _autoInfo.DiscountApplyOnlyRentToday;
			}
		}

		#endregion 
	}
}
