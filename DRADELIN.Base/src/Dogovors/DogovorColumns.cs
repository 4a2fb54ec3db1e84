namespace DRADELIN.Base.Dogovors
{
	/// <summary>
	/// Aliases of the contracts table (16) columns that held the car before collaterals did; the
	/// collaterals migration reads them. Each alias is the member's name.
	/// </summary>
	public static class CommonBaseDogovorColumns
	{
		public const string ProdYear = "ProdYear";
		public const string Pts = "Pts";
		public const string PtsDate = "PtsDate";
		public const string PtsWho = "PtsWho";
		public const string VIN = "VIN";
		public const string Motor = "Motor";
		public const string Ssh = "Ssh";
		public const string Fuzov = "Fuzov";
		public const string RegNum = "RegNum";
		public const string RegDate = "RegDate";
		public const string RegOrg = "RegOrg";
		public const string KeysCount = "KeysCount";
		public const string DisableDescription = "DisableDescription";
		public const string AutoType = "AutoType";
		public const string DopSved = "DopSved";
		public const string AutoWearOut = "AutoWearOut";
		public const string Probeg = "Probeg";
		public const string Tracktor = "Tracktor";
	}

	/// <summary>Aliases of the contract's own car columns, read as CommonBaseDogovorColumns are.</summary>
	public static class XDogovorColumns
	{
		public const string Mark = "Mark";
		public const string DistanceType = "DistanceType";
		public const string Damages = "Damages";
		public const string RemovedFromAccounting = "RemovedFromAccounting";
		public const string Annex = "Annex";
		public const string OldDocumentId = "OldDocumentId";
	}

	/// <summary>Aliases of the car description columns of the contract, read as CommonBaseDogovorColumns are.</summary>
	public static class DogovorAutoColumns
	{
		public const string Color = "Color";
		public const string Volume = "Volume";
		public const string EkoClass = "EkoClass";
		public const string CreatorCompany = "CreatorCompany";
	}
}
