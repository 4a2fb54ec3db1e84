using BaseKassaInteraction.Model;
using BaseKassaInteraction.Model.CashOperations;
using BaseKassaInteraction.Model.Checks;

namespace BaseKassaInteraction
{
    /// <summary>
    /// Предоставляет возможность работать с ККМ синхронно.
    /// </summary>
    public interface IRfKassaInteroper
    {
        /// <summary>
        /// Открывает смену.
        /// </summary>
        OperationResult OpenKassaSession();

        /// <summary>
        /// Закрывает смену.
        /// </summary>
        OperationResult CloseKassaSession();
        
        /// <summary>
        /// Создает чек в ККМ.
        /// </summary>
        /// <param name="checkOperation">Параметры создания чека.</param>
        OperationResult CreateCheck(CheckOperation checkOperation);

        /// <summary>
        /// Создает операцию внесения/выемки наличных в ККМ.
        /// </summary>
        /// <param name="cashOperation">Параметры операции внесения/выемки наличных в ККМ.</param>
        OperationResult CreateCash(CashOperation cashOperation);

        /// <summary>
        /// Устанавливает информацию об операторе ККМ.
        /// </summary>
        /// <param name="operator">Параметры устанавливаящие информацию об операторе ККМ.</param>
        OperationResult SetOperator(Operator @operator);
    }
}
