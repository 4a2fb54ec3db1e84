namespace DRADELIN.Base.Common.BaseObjects.Contracts
{
	/// <summary>
	/// Обрабатывает Короткая имя объекта
	/// </summary>
	public interface IShortNameHolder
	{
		/// <summary>
		/// Возвращает строковое представление типа объекта в виде короткого имени
		/// </summary>
		string BaseObjectShortName { get; }
	}
}
