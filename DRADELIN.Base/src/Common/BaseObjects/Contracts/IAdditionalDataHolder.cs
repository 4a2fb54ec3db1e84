namespace DRADELIN.Base.Common.BaseObjects.Contracts
{
	/// <summary>
	/// Контракт интерфейса дополнительных данных
	/// </summary>
	/// <typeparam name="T">Класс дополнительных данных</typeparam>
	public interface IAdditionalDataHolder<out T>
	{
		/// <summary>
		/// Дополнительные данные
		/// </summary>
		T BaseObjectAdditionalData { get; }
	}
}
