namespace DRADELIN.Base.Operations.View
{
    public static class OperationExtensions
    {
        /// <summary>
        /// A null operation type shows "Не известно".
        /// </summary>
        public static string ToBaseViewRepresentation(this OperationTypes? operationType)
        {
            if (operationType == null)
            {
                return "Не известно";
            }
            return ToBaseViewRepresentation(operationType.Value);
        }

        public static string ToBaseViewRepresentation(this OperationTypes operationType)
        {
            switch (operationType)
            {
               
                case OperationTypes.OpenContract:
                    return "Открытие договора";
                case OperationTypes.CloseContract:
                    return "Закрытие договора";
                case OperationTypes.ChangeContract:
                    return "Реструктуризация договора";
                case OperationTypes.ExtendContract:
                    return "Продление договора";
                case OperationTypes.PeriodPay:
                    return "Начисление по графику";
                case OperationTypes.Payment:
                    return "Платежная операция";
                case OperationTypes.SaleProperty:
                    return "Реализация ТС";
                case OperationTypes.PurchaseProperty:
                    return "Покупка ТС";
                case OperationTypes.MoneyMove:
                    return "Перемещение средств";
                case OperationTypes.ClientAccount:
                    return "Операция с лицевым счетом";
                case OperationTypes.CashPointCalculation:
                    return "Платежное поручение";
                case OperationTypes.ContractPrepayment:
                    return "Предоплата по договору";
                case OperationTypes.ContractTermination:
                    return "Расторжение договора";
                case OperationTypes.MoveToRealisation:
                    return "Перевод в реализацию";
                case OperationTypes.Defolt:
                    return "Дефолт";
                case OperationTypes.ServiceOperation:
                    return "Сервисная операция";
                case OperationTypes.PartnerCalculations:
                    return "Начисления партнеру";
                case OperationTypes.ExchangeOperation:
                    return "Операция обмена";
                case OperationTypes.LatePayment:
                    return "Фиксация просрочки по оплате";
                case OperationTypes.GroupOperation:
                    return "Групповая операция";
                // Types without a Russian name fall back to the enum member name.
                default:
                    return operationType.ToString();

            }
        }
    }
}
