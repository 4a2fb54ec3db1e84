namespace DRADELIN.Base.Operations
{
	/// <summary>
	/// Генератор текущего состояния данных
	/// </summary>
	public interface IOperationCurrentDataFactory
	{
		/// <summary>
		/// Формирование объекта содержащего текущие данные
		/// </summary>
		/// <returns>
		/// Объект с полями в текущем состоянии
		/// </returns>
		object GetCurrentObject(Operation operation);

		/// <summary>
		/// Генератор дополнительной части данных
		/// </summary>
		/// <param name="operation">Объект операции</param>
		/// <returns>Объект с дополнительными данными</returns>
		object GetAdditionalObject(Operation operation);
	}
}
