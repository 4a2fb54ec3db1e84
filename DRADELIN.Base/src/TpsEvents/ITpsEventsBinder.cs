using System.Threading;
using System.Threading.Tasks;

namespace DRADELIN.Base.TpsEvents
{
    /// <summary>
    /// Binds vehicles that arrive from the tracking system.
    /// </summary>
    public interface ITpsEventsBinder
    {
        /// <summary>
        /// Проверка, добавление транспортных средств при их поступлении из системы мониторинга ТС.
        /// Добавленные ТС будут отображаться в ведомостях Xlombard.
        /// Данный метод запуска фоновым таском службы и выполняет генерациько задач ТС
        /// </summary>
        /// <param name="ct">Сигнал отмены фоновой задачи</param>
        /// <returns>Задача c синхронизацией баз даных</returns>
        Task BindAsync(CancellationToken ct);
    }
}
