/*
 * Turns operation types into the Russian names shown for operations. The nullable overload deals
 * with a missing value, then hands the unwrapped value to the plain overload, which maps each
 * listed enum member to a fixed label through one switch. Both are extension methods, so callers
 * can write operationType.ToBaseViewRepresentation() on a plain or a nullable value and get a
 * non-null string either way.
 */
namespace DRADELIN.Base.Operations.View
{
    /// <summary>
    /// C# only allows extension methods in a static, non-generic, top-level class, which is why the
    /// class is declared this way.
    /// </summary>
    public static class OperationExtensions
    {
        /// <summary>
        /// A null operation type shows "Не известно".
        /// </summary>
        public static string ToBaseViewRepresentation(this OperationTypes? operationType)
        {
            // The null check must come before reading Value, since reading Value on an empty
            // nullable throws InvalidOperationException.
            if (operationType == null)
            {
                return "Не известно";
            }
            // This calls the plain overload with the unwrapped value, so both overloads return the
            // same labels for set values.
            return ToBaseViewRepresentation(operationType.Value);
        }

        /// <summary>
        /// Each listed member gets its own fixed label, and every other value goes to the default
        /// branch, so the result is never null.
        /// </summary>
        public static string ToBaseViewRepresentation(this OperationTypes operationType)
        {
            // If two enum members share the same underlying number, they cannot both appear as
            // cases here, because C# rejects duplicate case labels. A new member gets a Russian
            // label only when a case is added for it.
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
                // This label does not follow from the member name: CashPointCalculation is shown
                // as a payment order.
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
                case OperationTypes.PaymentFromBank:
                    return "Оплата, поступившая из банка";
                case OperationTypes.ReturnVehicle:
                    return "Возврат транспортного средства";
                case OperationTypes.IssuanceLeasing:
                    return "Выдача по договору лизинга";
                case OperationTypes.IssuanceLunch:
                    return "Выдача займа";
                case OperationTypes.ClosingContractWithLeasing:
                    return "Закрытие договора лизинга";
                case OperationTypes.PayOneSum:
                    return "Оплата одной суммой";
                case OperationTypes.AdditionalAgreementLeasingPart:
                    return "Дополнительное соглашение по договору лизинга";
                case OperationTypes.RestructContractLeasing:
                    return "Реструктуризация договора лизинга";
                case OperationTypes.RestructContractLeasingLate:
                    return "Реструктуризация договора лизинга при просрочке";
                case OperationTypes.RestructContractLeasingLateFullOperation:
                    return "Реструктуризация договора лизинга при просрочке (полная операция)";
                case OperationTypes.RestructureContractWithByingBackCollateral:
                    return "Реструктуризация договора с выкупом залога";
                case OperationTypes.DogovorSpravka:
                    return "Справка по договору";
                case OperationTypes.DogovorProlongLimit:
                    return "Продление лимита по договору";
                case OperationTypes.DogovorBasePrimary:
                    return "Первичное начисление основного долга";
                case OperationTypes.DogovorPercentPrimary:
                    return "Первичное начисление процентов";
                case OperationTypes.DogovorPeniPrimary:
                    return "Первичное начисление пени";
                case OperationTypes.ProcessingState:
                    return "Смена состояния договора";
                case OperationTypes.Recalc:
                    return "Перерасчёт договора";
                case OperationTypes.SetWorkFlag:
                    return "Установка рабочего флага";
                case OperationTypes.UnSetWorkFlag:
                    return "Снятие рабочего флага";
                // Members named in Cyrillic are matched like any others. Their labels are separate
                // strings and differ from the member text, for example ДатаНачалаДоговора is shown
                // with spaces as "Дата начала договора".
                case OperationTypes.РасчетПени:
                    return "Расчет пени";
                case OperationTypes.ДатаСозданияРасписки:
                    return "Дата создания расписки";
                case OperationTypes.ДатаСозданияСудебногоПриказа:
                    return "Дата создания судебного приказа";
                case OperationTypes.ДатаНачалаДоговора:
                    return "Дата начала договора";
                case OperationTypes.DogovorRefund:
                    return "Возврат средств клиенту по договору";
                // Types without a Russian name fall back to the enum member name.
                default:
                    // Enum.ToString returns the member name for a named value. A value that
                    // matches no member, for example one cast from an integer, comes back as its
                    // number in text.
                    return operationType.ToString();

            }
        }
    }
}
