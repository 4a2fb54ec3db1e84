using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Users;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Contacts;

namespace DRADELIN.Base.Money
{
    /// <summary>
    /// базовая сущность, к которой привязываются движения денег
    /// </summary>
    public class MoneyHolder : IMoney
    {
        /// <summary>
        /// холдер для порождения объекта
        /// </summary>
        public Common.BaseObjects.Contracts.IBaseObject Holder { get; set; }

        /// <summary>
        /// основной объект для линковки. для счетов - это счет
        /// </summary>
        public Common.BaseObjects.Contracts.IBaseObject PrimaryObject { get; set; }

        /// <summary>
        /// второстепенный объект
        /// </summary>
        public Common.BaseObjects.Contracts.IBaseObject SecondaryObject { get; set; }

        /// <summary>
        /// код 
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// дата совершения
        /// </summary>
        public DateTime AccountingDate { get; set; }

        /// <summary>
        /// направление: входящее, исходящее, внутреннее
        /// </summary>
        public MoneyDirection Direction { get; set; }

        /// <summary>
        /// сумма в валюте. для обычных платежей она равно directionSum. может отличаться в случае когда клиент прислал платеж не в той валюте, в которой наш филиал выдает чек или ставит в оплату заказа.
        /// </summary>
        public double Sum { get; set; }

        /// <summary>
        /// сумма в валюте со знаком в зависимости от направления платежа
        /// </summary>
        public double DirectionSum { get; set; }

        /// <summary>
        /// код контакта клиента из-за которого записали движение денег
        /// </summary>
        public long MoneyClientId { get; set; }

        /// <summary>
        /// описание операции 
        /// </summary>
        public string MoneyDescription { get; set; }

        /// <summary>
        /// код категории
        /// </summary>
        public long CategoryId { get; set; }

        /// <summary>
        /// название категории или дебетора-кредитора
        /// </summary>
        public string CategoryTitle { get; set; }

        /// <summary>
        /// подкатегория
        /// </summary>
        public string SubCategory { get; set; }

        /// <summary>
        /// сумма для начисления или для назначения платежа
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// название суммы
        /// </summary>
        public string AmountTitle { get; set; }

        /// <summary>
        /// начало интервала подсчета суммы
        /// </summary>
        public DateTime AmountIntervalBegin { get; set; }

        /// <summary>
        /// конец интервала подсчета суммы
        /// </summary>
        public DateTime AmountIntervalEnd { get; set; }

        /// <summary>
        /// тип дохода для кассы
        /// </summary>
        public ProfitTypes ProfitType { get; set; }

        public MoneyTransferTypes TransferMoneyType { get; set; }

        public PayTypes MoneyType { get; set; }

        /// <summary>
        /// код филиала, учитывается только у платежей
        /// </summary>
        public long FilialId { get; set; }

        /// <summary>
        /// расчетная сумма до которых идет начисление партнерских бонусов, указывается при распределении средств между контрагентами на каждом этапе отдельно
        /// </summary>
        public double CalculatedPartnerSum { get; set; }

        public DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Operations.SimpleMoneyHolderInputDto ToSimpleDto()
        {
            return new DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Operations.SimpleMoneyHolderInputDto()
            {
                Id = this.Id,
                Sum = this.Sum,
                DirectionSum = this.DirectionSum,
                MoneyDescription = this.MoneyDescription
            };
        }

        public static MoneyHolder FromSimpleDto(DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Operations.SimpleMoneyHolderInputDto inputDto)
        {
            return new MoneyHolder()
            {
                Id = inputDto.Id,
                Sum = inputDto.Sum,
                DirectionSum = inputDto.DirectionSum,
                MoneyDescription = inputDto.MoneyDescription
            };
        }
    }

    /// <summary>
    /// помощник для работы с деньгами. поместил в базу потому как информацию по операциям gui формирует из "собственных" объектов
    /// </summary>
    public class MoneyHelpers
    {
        /// <summary>
        /// упорядочить объекты, согласно необходимости положить главный объект и договор в первый слот
        /// </summary>
        /// <param name="primaryObject"></param>
        /// <param name="secondaryObject"></param>
        /// <returns></returns>
        public static void GetSortedBaseObjectsInMoney(Common.BaseObjects.Contracts.IBaseObject primaryObject, Common.BaseObjects.Contracts.IBaseObject secondaryObject, out Common.BaseObjects.Contracts.IBaseObject firstSlave, out Common.BaseObjects.Contracts.IBaseObject secondSlave)
        {
            firstSlave = null;
            secondSlave = null;
            if (primaryObject != null)
            {
                if (primaryObject.BaseObjectType == Common.BaseObjects.BaseObjectTypes.Contract)
                {
                    firstSlave = primaryObject;
                }
                else
                {
                    secondSlave = primaryObject;
                }
            }
            if (secondaryObject != null)
            {
                if (secondaryObject.BaseObjectType == Common.BaseObjects.BaseObjectTypes.Contract)
                {
                    if (firstSlave != null)
                    {
                        throw new Exception("не может быть добавлено два договора одновременно");
                    }
                    else
                    {
                        firstSlave = secondaryObject;
                    }
                }
                else
                {
                    if (secondSlave != null)
                    {
                        throw new Exception("не может быть два добавлено два НЕ договора одновременно");
                    }
                    else
                    {
                        secondSlave = secondaryObject;
                    }

                }
            }
        }

        /// <summary>
        /// проверить на то, что начисление содержит бонусные категории (используются для проверки того, что бонусы нельзя тратить в бонусных категориях)
        /// </summary>
        /// <returns></returns>
        public static bool ContainsOnlyBonusesPayments(List<DRADELIN.Base.Calculations.CalculationInfo> calculations)
        {

            bool result = false;

            List<long> backCategories = Config.PaymentBonusesCategoriesIds;

            int categoriesCheckCount = 0;
            if (Config.EnableClientBonuses && backCategories.Count > 0)
            {
                foreach (long id in backCategories)
                {
                    // The count is summed over each configured id. If the same id appears twice in
                    // the config, its calculations are counted twice and the equality can fail.
                    categoriesCheckCount += calculations.Count(x => x.CategoryId == id);
                }

                if (categoriesCheckCount == calculations.Count)
                    result = true;
            }

            return result;
        }

        /// <summary>
        /// определить сумму сделки, до которой разрешено использовать бонусы
        /// </summary>
        /// <returns></returns>
        public static double GetMaxPaymentBinusesSum(double currentBonusesSum, List<DRADELIN.Base.Calculations.CalculationInfo> calculations)
        {
            double allPercentedSum = 0;
            List<long> backCategories = Config.PaymentBonusesCategoriesIds;

            // An existing bonus balance keeps the cap active even when client bonuses are switched
            // off.
            if ((Config.EnableClientBonuses || currentBonusesSum > 0) && backCategories.Count > 0 && Config.MaxBonusesPaymentPercent > 0)
            {
                foreach (long id in backCategories)
                {
                    allPercentedSum += calculations.Where(x => x.CategoryId == id).Sum(x => x.ToPaymentSum);
                }

                if (allPercentedSum > 0)
                    allPercentedSum = CommonTools.GetFloatPercentSumm(allPercentedSum, Convert.ToDouble(Config.MaxBonusesPaymentPercent));
            }

            allPercentedSum = Math.Round(allPercentedSum, 2);

            return allPercentedSum;
        }

        public static bool NeedCalculateBonuses(MoneyDirection direction, long categoryId, ClientLegalStatusTypes clientLegalStatus, double clientBonusPercentForCalculation)
        {
            bool result = false;
            if (Config.EnableClientBonuses && Config.CalculatedBonusesCategoriesIds.Contains(categoryId) && clientBonusPercentForCalculation > 0)
            {
                // Bonuses are withheld only when DisableClientBonusesForLegal is set and the
                // status is Individual or Legal. Every other status still accrues them.
                if (!(Config.DisableClientBonusesForLegal && (clientLegalStatus == ClientLegalStatusTypes.Individual || clientLegalStatus == ClientLegalStatusTypes.Legal)))
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// подсчитать сумму списка IMoney объектов
        /// </summary>
        /// <param name="payments"></param>
        /// <returns></returns>
        public static double PaymentsSum(IEnumerable<MoneyHolder> payments)
        {
            // Only In adds; Out and Internal both subtract. The result is rounded to 2 places.
            return Math.Round(payments.Sum(x => x.Direction == MoneyDirection.In ? x.Sum : -1 * x.Sum), 2);
        }

        /// <summary>
        /// подсчитать сумму списка IMoney объектов
        /// </summary>
        /// <param name="payments"></param>
        /// <returns></returns>
        public static double PaymentsSum(IEnumerable<Payments.PayTask> payments)
        {
            return Math.Round(payments.Sum(x => x.Direction == MoneyDirection.In ? x.Sum : -1 * x.Sum), 2);
        }

        public static double CalculationsSum(IEnumerable<Calculations.CalculationInfo> calculations)
        {


            return Math.Round(calculations.Sum(x => x.Direction == MoneyDirection.In ? x.Sum : -1 * x.Sum), 2);
        }

        public static double CalculationsSum(IEnumerable<Calculations.CalculationData> calculations)
        {


            return Math.Round(calculations.Sum(x => x.Direction == MoneyDirection.In ? x.Sum : -1 * x.Sum), 2);
        }

        public static double CalculationsToPaymentSum(IEnumerable<Calculations.CalculationInfo> calculations)
        {
            return Math.Round(calculations.Sum(x => x.ToPaymentSum), 2);
        }

        /// <summary>
        /// получить список кодов категорий, для движения средств внутри внутренних счетов
        /// </summary>
        public static List<long> GetPaymentCategoriesForInnerSources()
        {
            return new List<long>()
            {
                PaymentCategories.PaysStandartCategories.ContractPrepayment,
                PaymentCategories.PaysStandartCategories.DogovorDeposit,
                PaymentCategories.Config.PaysCategoryClientsDeposit,
            };
        }

        /// <summary>
        /// получить тип объекта из стандартного перечисления по классу
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static Common.BaseObjects.BaseObjectTypes GetBaseObjectTypeForMoneyObject(IMoney obj)
        {
            if (obj is Calculations.CalculationInfo)
                return Common.BaseObjects.BaseObjectTypes.Calculation;
            else if (obj is Payments.PayTask)
                return Common.BaseObjects.BaseObjectTypes.Payment;
            else if (obj is Operations.Operation)
                return Common.BaseObjects.BaseObjectTypes.Operation;
            else
                return Common.BaseObjects.BaseObjectTypes.None;
        }

        /// <summary>
        /// получить код договора для IMoney объекта. отрицательное число в случае если договор не найден
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static long GetContractIdForMoneyObject(IMoney obj)
        {
            if (obj != null)
            {
                if (obj is Operations.Operation)
                {
                    Operations.Operation ops = (Operations.Operation)obj;
                    return ops.DogovorIdBegin;
                }
                else if (obj is Payments.PayTask)
                {
                    Payments.PayTask pay = (Payments.PayTask)obj;
                    if (pay.FirstSlaveObjectType == Common.BaseObjects.BaseObjectTypes.Contract)
                        return pay.FirstSlaveObjectId;
                }
                else if (obj is Calculations.CalculationInfo)
                {
                    Calculations.CalculationInfo calc = (Calculations.CalculationInfo)obj;
                    if (calc.FirstSlaveObjectType == Common.BaseObjects.BaseObjectTypes.Contract)
                        return calc.FirstSlaveObjectId;
                }
            }
            return -1;
        }

        /// <summary>
        /// суммы платежей согласно перечислению операций с материальными ценностями. нужен отдельный список, поскольку многие операции отрабатывались по правилу if (operationType == OperationTypes.SomeOperation) 
        /// </summary>
        public static readonly DRADELIN.Base.Operations.OperationTypes[] PaymentsOperationTypes = new Operations.OperationTypes[]
        {
            DRADELIN.Base.Operations.OperationTypes.ClientAccount,
            DRADELIN.Base.Operations.OperationTypes.ContractPrepayment,
            DRADELIN.Base.Operations.OperationTypes.MoneyMove,
            DRADELIN.Base.Operations.OperationTypes.Payment,
        };


        /// <summary>
        /// Internal gives the absolute value, In keeps the sign and every other direction negates
        /// the sum. For example, 50 with Out gives -50.
        /// </summary>
        public static double GetDirectionSum(double sum, MoneyDirection direction)
        {
            if (sum == 0)
                return 0;
            if (direction == MoneyDirection.Internal)
                return Math.Abs(sum);
            if (direction != MoneyDirection.In)
                return -1 * sum;
            return sum;
        }

        /// <summary>
        /// Unlike GetDirectionSum, Internal gives 0, so internal moves do not change the accounting
        /// total.
        /// </summary>
        public static double GetAccountingSum(double sum, MoneyDirection direction)
        {
            if (sum == 0)
                return 0;
            if (direction == MoneyDirection.Internal)
                return 0;
            if (direction != MoneyDirection.In)
                return -1 * sum;
            return sum;
        }

        public static MoneyDirection GetDirectionBySum(double sum)
        {
            if (sum > 0)
                return MoneyDirection.In;
            if (sum < 0)
                return MoneyDirection.Out;
            return MoneyDirection.Internal;
        }

        /// <summary>
        /// A positive result is an overpayment and a negative one is a shortfall. For example, paid
        /// 100 against 120 gives -20.
        /// </summary>
        public static double GetPaymentOverSum(double calculationsSum, double factPaymentSum)
        {
            return Math.Round(factPaymentSum - calculationsSum, 2);
        }

        public static bool CheckOverSumSign(double overSum, double innerSumBalance)
        {
            // An overpayment always passes. A shortfall passes only if there is an inner balance
            // to cover it, and zero never passes.
            return overSum > 0 || (overSum < 0 && innerSumBalance > 0);
        }

        /// <summary>
        /// рассчитать предварительно список использования внутренних источников для схемы оплаты
        /// </summary>
        /// <param name="calculationsSum">общая сумма внутренних начислений</param>
        /// <param name="factPaymentSum">сумма началений с которой планируется начать оплату</param>
        public static List<InnerSumInfo> GetInnerSources(double calculationsSum, double factPaymentSum, double clientAccountSum, double clientAccountManualFlowSum, bool clientAccountEnabled, double contractDepositSum, double contractDepositManualFlowSum, bool contractDepositSumEnabled, double contractPrepaymentSum, double contractPrepaymentManualFlowSum, bool contractPrepaymentSumEnabled, double bonusesSum = 0, double bonusesManualFlowSum = 0, bool bonusesEnabled = false)
        {
            List<InnerSumInfo> result = new List<InnerSumInfo>();
            double overSum = GetPaymentOverSum(calculationsSum, factPaymentSum);
            // For an overpayment, the whole excess goes to the first enabled source in the order
            // client account, deposit, prepayment. Bonuses are never credited. If no source is
            // enabled, the list is empty.
            if (overSum > 0)
            {
                // переплата зачисляется в первый доступный внутренний источник
                if (clientAccountEnabled)
                    result.Add(new InnerSumInfo() { SourceType = InnerSourceTypes.ClientAccount, BeforeSum = clientAccountSum, IsLast = true });
                else if (contractDepositSumEnabled)
                    result.Add(new InnerSumInfo() { SourceType = InnerSourceTypes.ContractDeposit, BeforeSum = contractDepositSum, IsLast = true });
                else if (contractPrepaymentSumEnabled)
                    result.Add(new InnerSumInfo() { SourceType = InnerSourceTypes.ContractPrepayment, BeforeSum = contractPrepaymentSum, IsLast = true });

                if (result.Count > 0)
                    result[0].FlowSum = overSum;
            }
            else if (overSum < 0)
            {
                // недостающая сумма списывается с внутренних источников по очереди
                double restSum = overSum;
                // For a shortfall, sources are drawn from in the order prepayment, deposit, client
                // account, bonuses. Any manual flow already entered is carried into FlowSum.
                if (contractPrepaymentSumEnabled)
                    result.Add(new InnerSumInfo() { SourceType = InnerSourceTypes.ContractPrepayment, BeforeSum = contractPrepaymentSum, IsLast = true, FlowSum = contractPrepaymentManualFlowSum });
                if (contractDepositSumEnabled)
                    result.Add(new InnerSumInfo() { SourceType = InnerSourceTypes.ContractDeposit, BeforeSum = contractDepositSum, IsLast = true, FlowSum = contractDepositManualFlowSum });
                if (clientAccountEnabled)
                    result.Add(new InnerSumInfo() { SourceType = InnerSourceTypes.ClientAccount, BeforeSum = clientAccountSum, IsLast = true, FlowSum = clientAccountManualFlowSum });
                if (bonusesEnabled)
                    result.Add(new InnerSumInfo() { SourceType = InnerSourceTypes.ClientBonuses, BeforeSum = bonusesSum, IsLast = true, FlowSum = bonusesManualFlowSum });

                if (result.Count > 0)
                {
                    // Only the final source in the list keeps IsLast set to true.
                    for (int i = 0; i < result.Count - 1; i++)
                    {
                        result[i].IsLast = false;
                    }

                    foreach (InnerSumInfo info in result)
                    {
                        if (restSum < 0)
                        {
                            if (info.FlowSum != 0)
                            {
                                // A manual flow counts toward the shortfall by its absolute value
                                // and is kept as entered, even if it exceeds what was owed.
                                restSum += Math.Abs(info.FlowSum);
                            }
                            else if (info.BeforeSum > 0)
                            {
                                // For example, a shortfall of -30 against a balance of 50 gives
                                // FlowSum -30 and finishes. Against a balance of 20 it gives
                                // FlowSum -20, and -10 remains for the next source. Any remainder
                                // after the last source is left uncovered.
                                if (info.BeforeSum >= Math.Abs(restSum))
                                {
                                    info.FlowSum = restSum;
                                    restSum = 0;
                                }
                                else
                                {
                                    restSum += info.BeforeSum;
                                    info.FlowSum = -1 * info.BeforeSum;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}
