using Tortalor.Aquilon2.Core;

namespace DRADELIN.Base.Dogovors
{
	/// <summary>
	/// Columns of the contracts table (16) that queries name directly: property ids, the alias of
	/// the family code and the item column holding the document pack.
	/// </summary>
	public static class DogovorFields
	{
		/// <summary>Состояние договора</summary>
		public const long STATES = (long)WellKnownContractTableFields.DogovorType;

		/// <summary>Ожидает операции в кассе</summary>
		public const long CASH_STATUS = 102L;

		/// <summary>Дата договора</summary>
		public const long DATE = 57L;

		/// <summary>Порядковый номер договора (индекс)</summary>
		public const long INDEX = 94L;

		/// <summary>Филиал</summary>
		public const long FILIAL = 52L;

		/// <summary>Код семейства договора ("zalog", "komissia", ...)</summary>
		public const string FAMILY = "Alias_tarifa";

		/// <summary>Пакет документов (тип договора)</summary>
		public const DbItemField DOCPACK = DbItemField.Description;
	}
}
