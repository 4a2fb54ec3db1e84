using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Services.Interaction.VehicleFines;

namespace DRADELIN.Base.VehicleFines
{
    /// <summary>
    /// Loads fines from the given service.
    /// </summary>
    public interface IFinesBinder
    {
        /// <summary>
        /// Проверка, добавление штрафов при их поступлении из системы мониторинга ТС.
        /// Добавленные ТС будут отображаться в ведомостях Xlombard.
        /// Данный метод запуска фоновым таском службы и выполняет генерациько задач проверки и добавления штрафов
        /// </summary>
        /// <param name="ct">Сигнал отмены фоновой задачи</param>
        /// <returns>Задача c синхронизацией баз даных</returns>
        Task BindFInesAsync(Service service, CancellationToken ct);
    }
}
