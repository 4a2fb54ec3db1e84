using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using System;
using DRADELIN.Base.Common.CoreLink;

namespace DRADELIN.Base.Money.PromoCode
{
	/// <summary>
	/// One offer or use of a promo code; -1 ids and the minimal system date mean not set.
	/// </summary>
	public class PromoCodeApplyHistoryItem
	{
		public bool IsProposed { get; set; }
		public string PromoCodeString { get; set; } = string.Empty;
		public DateTime ApplyDate { get; set; } = DateTime2.MinSystemDate;
		public long ContractId { get; set; } = -1;
		public long RequestId { get; set; } = -1;
		public DateTime ProposeDate { get; set; } = DateTime2.MinSystemDate;
	}


	public class PromoCodeItem : CoreValues
	{
		/// <summary>
		/// Aliases name the generic storage fields that hold each promo code property.
		/// </summary>
		public const string PROMOCODETYPE_ALIAS = "intValue0";
		public const string TARGET_ALIAS = "intValue1";
		public const string VALUE_ALIAS = "floatValue";
		public const string VALIDTO_ALIAS = "dateValue0";

		public PromoCodeItem(Item item) : base(item)
		{
		}

		/// <summary>
		/// Without an underlying item, the getter returns an empty string and the setter does
		/// nothing.
		/// </summary>
		public string PromoString {
			get { return _item?.Title ?? ""; }
			set {
				if (_item != null)
					_item.Title = value;
			}
		}

		public string Description {
			get { return _item?.Description ?? ""; }
			set {
				if (_item != null)
					_item.Description = value;
			}
		}

		/// <summary>
		/// тип промо-кода
		/// </summary>
		public PromoCodeType PromoCodeType { get => (PromoCodeType)(int)GetLongPropertyValue(PROMOCODETYPE_ALIAS); set => SetProperty(PROMOCODETYPE_ALIAS, (long)value); }

		/// <summary>
		/// ид цели для применения промо-кода.
		/// если тип кода - promoCodeType.Service - то ид услуги
		/// </summary>
		public long Target { get => GetLongPropertyValue(TARGET_ALIAS); set => SetProperty(TARGET_ALIAS, value); }

		/// <summary>
		/// значение кода - на сколько увеличить/уменьшить цену услуги (промо-код - рублей, промо-код процентный - процент увеличения/уменьшения цены услуги)
		/// </summary>
		public double Value { get => GetDoublePropertyValue(VALUE_ALIAS) == double.MinValue ? 0 : GetDoublePropertyValue(VALUE_ALIAS); set => SetProperty(VALUE_ALIAS, value); }

		/// <summary>
		/// срок действия для промо-кода (по)
		/// </summary>
		public DateTime ValidTo { get => GetDateTimePropertyValue(VALIDTO_ALIAS); set => SetProperty(VALIDTO_ALIAS, value); }

		/// <summary>
		/// код с неограниченным сроком действия?
		/// </summary>
		public bool IsValidIndefinitely => ValidTo == DateTime2.MinSystemDate;

		/// <summary>
		/// код действителен для даты
		/// </summary>
		/// <param name="date"></param>
		/// <returns></returns>
		public bool IsActive(DateTime date) => IsValidIndefinitely || ValidTo >= date.Date;

		public override string ToString()
		{
			return $"{PromoString}, {PromoCodeType.ToBaseViewRepresentation()}, {Value}, действительно до {ValidTo}";
		}
	}
}
