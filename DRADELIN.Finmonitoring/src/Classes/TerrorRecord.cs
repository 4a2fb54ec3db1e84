namespace DRADELIN.Finmonitoring.Classes
{
	/// <summary>
	/// One subject of a downloaded list: a person (name, birth date) or an organisation (name,
	/// OGRN); the INN may be given for either. Values are kept as the list gives them.
	/// </summary>
	public class TerrorRecord
	{
		public string Id { get; set; }
		public bool IsPerson { get; set; }
		public string Name { get; set; }
		public string BirthDate { get; set; }
		public string Inn { get; set; }
		public string Ogrn { get; set; }
	}
}
