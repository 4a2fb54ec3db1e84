namespace DRADELIN.Finmonitoring.Classes
{
	/// <summary>
	/// The lists published on the Rosfinmonitoring portal. Stored in logs and passed in requests as
	/// numbers; 0 is no list.
	/// </summary>
	public enum RosFinCatalogType
	{
		/// <summary> Перечень организаций и физических лиц, причастных к экстремизму или терроризму </summary>
		Terror = 1,
		/// <summary> Решения Межведомственной комиссии о замораживании (блокировании) имущества </summary>
		MoneyBlock = 2,
		/// <summary> Перечень лиц, причастных к распространению оружия массового уничтожения </summary>
		Weapon = 3,
	}
}
