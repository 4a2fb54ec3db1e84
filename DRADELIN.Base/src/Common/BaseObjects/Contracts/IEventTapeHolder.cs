using DRADELIN.Base.Events;

namespace DRADELIN.Base.Common.BaseObjects.Contracts
{
	/// <summary>
	/// Обрабатывает реквизиты связанные с комментариями ленты событий 
	/// </summary>
    public interface IEventTapeHolder
	{
        /// <summary>
        /// Latest comment added to the event tape.
        /// </summary>
        IEventTapeItem LastEventTapeComment { get; set; }
    }
}
