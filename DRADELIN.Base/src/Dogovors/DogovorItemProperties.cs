namespace DRADELIN.Base.Dogovors
{
	/// <summary>
	/// Property ids of the contract item read straight from the item.
	/// </summary>
	public static class DogovorItemProperties
	{
		/// <summary>Клиент договора</summary>
		public const long Client = (long)WellKnownContractTableFields.ClientId;
	}
}
