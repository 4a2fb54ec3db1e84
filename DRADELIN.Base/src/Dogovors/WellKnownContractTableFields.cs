namespace DRADELIN.Base.Dogovors
{
	/// <summary>
	/// Property ids of the contracts table (16) that do not depend on the installation.
	/// </summary>
	public enum WellKnownContractTableFields : long
	{
		/// <summary>Клиент</summary>
		ClientId = 11,

		/// <summary>Состояние договора (DogovorState)</summary>
		DogovorType = 48,

		/// <summary>Номер договора (строковый)</summary>
		StringNumber = 133
	}
}
