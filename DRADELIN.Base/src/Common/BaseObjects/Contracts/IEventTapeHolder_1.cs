namespace DRADELIN.Base.Common.BaseObjects.Contracts
{
	/// <summary>
	/// Контракт интерфейса базового обьекта имеющего комментарии в ленте событий;
	/// тип X
	/// </summary>
	public interface IEventTapeHolder_1
	{
        /// <summary>
        /// Последний комментарий, добавленный в ленту событий
        /// </summary>
        Events.IEventTapeItem LastEventTapeComment_1 { get; set; }

        /// <summary>
        /// Последний комментарий, добавленный в ленту событий
        /// </summary>
        Events.IEventTapeItem LastEventTapeComment_2 { get; set; }
    }
}
