namespace DRADELIN.Base.Common.BaseObjects.Contracts
{
	/// <summary>
	/// Созадётся для обработки реквизитов Филиалов.
	/// Для каждого класса, реализующего интерфейс IBaseObject создаётся метод GetById().
	/// Для класса также можно создать более логичный метод GetById (BaseObjectTypes type).
	/// Для классов, реализующих IBaseObject, необходимо переопределить JoinOn
	/// </summary>
	public interface IFilialHolder
	{
		/// <summary>
		/// Id Филиала базового обьекта.
		/// Необходимо переопределить метод, вернув 0, если есть проблема с инициализацией филиала
		/// </summary>
		long BaseObjectFilialId { get; }
			
		/// <summary>
		/// Id Юр. Лица базового обьекта
		/// </summary>
		long BaseObjectCompanyId { get; }
	}
}
