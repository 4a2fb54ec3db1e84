/*
 * Kinds of document packages. Each value after Untyped is a distinct power of two, so values can
 * be combined bitwise: Open | Close gives 9. DescriptionAttribute gives each kind a readable
 * caption that can be read through reflection.
 */
using System.ComponentModel;

namespace DRADELIN.Base.Products.DocumentPackages
{
	/// <summary>
	/// Типы расширенных операций
	/// </summary>
	public enum DocumentPackageOperationTypes
	{
		/// <summary>
		/// Типы не указаны
		/// </summary>
		Untyped = 0,

		/// <summary>
		/// Untyped has no Description attribute, so a caption lookup for it finds none.
		/// </summary>
		[Description("Документы при открытии")]
		Open = 1,

		[Description("Документы при продлении")]
		Extension = 2,

		[Description("Документы при регулярном платеже")]
		PeriodPay = 4,

		[Description("Документы при закрытии")]
		Close = 8,

		[Description("Документы при реализации")]
		Sale = 16,

		[Description("Прочие документы")]
		Other = 32,
	}
}
