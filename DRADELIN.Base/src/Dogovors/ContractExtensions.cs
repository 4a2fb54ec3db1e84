/*
 * Maps DogovorFamily values to text through two switch-based extension methods: one gives Russian
 * display labels, the other short string codes. A family that a switch does not list falls through
 * to that method's default, so adding a family to the enum does not change either output until it
 * is added here.
 */
namespace DRADELIN.Base.Dogovors
{
	public static class ContractExtensions
	{
		/// <summary>
		/// Returns the Russian label for a family; any value not listed, including a number cast to
		/// the enum that matches no member, yields the catch-all label from the default branch.
		/// </summary>
		public static string ToBaseViewRepresentation(this DogovorFamily instance)
		{
			switch (instance)
			{
				case DogovorFamily.PlainLeasing:
					return "Прямой лизинг";
				case DogovorFamily.Loan:
					return "Договор займа";
				case DogovorFamily.Purchase:
					return "Покупка имущества";
				case DogovorFamily.Commission:
					return "Комиссия";
				case DogovorFamily.Untyped0:
					return "Обмен ТС";
				case DogovorFamily.Lease:
					return "Договор аренды";
				case DogovorFamily.Sale:
					return "Реализация";
				case DogovorFamily.Installment:
					return "Договор рассрочки";
				case DogovorFamily.Registration:
					return "Регистрация залога";
				case DogovorFamily.Invest:
					return "Инвестиционный договор";
				case DogovorFamily.KpNoIndecs:
					return "Покупка без индексации";
				case DogovorFamily.ValutniyDepozit:
					return "Валютный депозит";
				case DogovorFamily.Lombard:
					return "Ломбардный договор";
				case DogovorFamily.Bilet:
					return "Залоговый билет";
				case DogovorFamily.PKU:
					return "Договор ПКУ";
				case DogovorFamily.Contragent:
					return "Договор с контрагентом";
				case DogovorFamily.TarifContract:
					return "Договор по тарифу";
				case DogovorFamily.ServicesContract:
					return "Договор услуг";
				case DogovorFamily.depo:
					return "Депозит";
				case DogovorFamily.payment:
					return "Договор платежа";
				default:
					return "Неважно";

			}
		}
		/// <summary>
		/// Only seven families have a code; for every other value the switch matches nothing and
		/// the empty string assigned at the start is returned.
		/// </summary>
		public static string GetDogovorFamilyCode(this DogovorFamily family)
		{
			string result = "";
			switch (family)
			{
				case DogovorFamily.PlainLeasing:
					result = "plainLeasing";
					break;
				case DogovorFamily.Loan:
					result = "zalog";
					break;
				case DogovorFamily.Commission:
					result = "komissia";
					break;
				case DogovorFamily.Purchase:
					result = "buyauto";
					break;
				case DogovorFamily.Lease:
					result = "prokat";
					break;
				case DogovorFamily.Sale:
					result = "sale";
					break;
				case DogovorFamily.Installment:
					result = "inst";
					break;
			}

			return result;
		}
	}
}
