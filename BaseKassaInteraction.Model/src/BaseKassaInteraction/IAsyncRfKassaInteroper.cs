using BaseKassaInteraction.Model;
using BaseKassaInteraction.Model.CashOperations;
using BaseKassaInteraction.Model.Checks;
using System.Threading.Tasks;

namespace BaseKassaInteraction
{
    /// <summary>
    /// Предоставляет возможность работать с ККМ асинхронно.
    /// </summary>
    public interface IAsyncRfKassaInteroper
    {
        /// <summary>
        /// Открывает смену.
        /// </summary>
        Task<OperationResult> OpenKassaSessionAsync();

        /// <summary>
        /// Закрывает смену.
        /// </summary>
        Task<OperationResult> CloseKassaSessionAsync();

        /// <summary>
        /// Создает чек в ККМ.
        /// </summary>
        /// <param name="checkOperation">Параметры создания чека.</param>
        Task<OperationResult> CreateCheckAsync(CheckOperation checkOperation);

        /// <summary>
        /// Создает операцию внесения/выемки наличных в ККМ.
        /// </summary>
        /// <param name="cashOperation">Параметры операции внесения/выемки наличных в ККМ.</param>
        Task<OperationResult> CreateCashAsync(CashOperation cashOperation);

        /// <summary>
        /// Устанавливает информацию об операторе ККМ.
        /// </summary>
        /// <param name="operator">Параметры устанавливаящие информацию об операторе ККМ.</param>
        Task<OperationResult> SetOperatorAsync(Operator @operator);
    }
}
