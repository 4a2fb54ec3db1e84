using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DRADELIN.Base.Smses.Tasks
{
    /// <summary>
    /// Процессор автоматический задач смс.
    /// Процессор выполняется в автоматическом наборщике и генерирует автоматические задачи СМС
    /// На данных момент генерации автоматических задач СМС осущетсвляется в 2 этапа:
    ///     1) Создание новых задач на основе базовых задач отправки на выполнение 
    ///     2) Проверка условий выполнения задач и их отправка на выполнениее
    /// </summary>
    public interface ISmsesAutoProcessor
    {
        /// <summary>
        /// Создание новых задач на основе базовых задач 
        /// </summary>
        /// <param name="ct">Сигнал отмены</param>
        /// <returns>Cписок созданных задач</returns>
        Task<List<SmsTask>> CreateNewSmses(CancellationToken ct);

        /// <summary>
        /// Процессинг СМС задач
        /// </summary>
        /// <param name="sms">Смс задача для процессинга</param>
        /// <param name="ct">Сигнал отмены</param>
        /// <returns>Task</returns>
        Task<bool> ProcessSms(SmsTask sms, CancellationToken ct);
    }
}
