/*
 * Holds the string codes that identify field kinds within a step. As const values, they are copied
 * into calling assemblies at compile time, so changing one means rebuilding its users.
 */
namespace DRADELIN.Base.FieldSteps
{
	/// <summary>Типы полей, описывающие в рамках шага</summary>
	public static class FieldTypes
	{
		public const string ClientFioFieldType = "client-fio";
		public const string InputFieldType = "input";
		public const string EmailFieldType = "email";
		/// <summary>
		/// The string value, not the constant name, is what callers receive, so keep it exactly as
		/// written.
		/// </summary>
		public const string ClientBirthdayFieldType = "client-birtday";
		public const string ClientAddressLivingFieldType = "client-address-leaving";
		public const string ClientAddressRegistryFieldType = "client-address-register";
		public const string AutoMillenage = "auto-milleage";
		public const string ContractAssessedSum = "contract-assessed-sum";
	}
}
