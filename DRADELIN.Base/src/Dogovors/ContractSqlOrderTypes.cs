namespace DRADELIN.Base.Dogovors
{
	/// <summary>
	/// Orders of contract selections, given to the contract strategies as the code of the
	/// property to sort by.
	/// </summary>
	public enum ContractSqlOrderTypes : long
	{
		/// <summary>Действующие договоры для телефонии: по дате договора (с направлением Desc - новые первыми)</summary>
		AllActualForTelephony = DogovorFields.DATE
	}
}
