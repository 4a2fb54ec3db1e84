/*
 * Default contract factory: CreateContractInstance wraps a non-null Item in a plain BaseDogovor
 * and returns null for null, and SearchContractsFilter returns a Query over table 16 in the
 * database's default content language.
 */
using Tortalor.Aquilon2.Core;

namespace DRADELIN.Base.Dogovors
{
	using Tortalor.KORM;

	/// <summary>
	/// Класс фабрики по умолчанию
	/// </summary>
	public class DefaultContractsFactory : IContractItemsFactory
	{
		BaseDogovor IContractItemsFactory.CreateContractInstance(Item item)
		{
			if (item == null)
			{
				return null;
			}
			return new BaseDogovor(item);
		}

		public Query SearchContractsFilter(string text)
		{
			return new Query(ContentLanguage.GetDefaultFromDB(), 16);
		}
	}
}
