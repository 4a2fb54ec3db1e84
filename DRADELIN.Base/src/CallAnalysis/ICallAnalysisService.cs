using System.Data;
using DRADELIN.Base.Telephony;

namespace DRADELIN.Base.CallAnalysis
{
    /// <summary>
    /// Сервис анализа звонков
    /// </summary>
    public interface ICallAnalysisService
    {
        /// <summary>
        /// Обработать задачу анализа
        /// </summary>
        void ProcessTask(CallAnalysisItem item);

        /// <summary>
        /// Обработать звонок
        /// </summary>
        void ProcessCall(PhoneCall call, CallAnalysisItem item = null, string link = null, IDbTransaction transaction = null);

        /// <summary>
        /// Повторно отправить звонок
        /// </summary>
        void ReSendCall(CallAnalysisItem ca);
    }
}
