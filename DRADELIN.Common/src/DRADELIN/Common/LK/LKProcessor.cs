/*
 * Prepares one online payment of a contract for an authorized client and exposes the figures shown
 * for it. The constructor loads the contract by its string code and checks that it belongs to the
 * client and uses a payment graph. It then picks the debt or future payment as of now and sets its
 * current sum; any failure there is rethrown from the constructor. The properties derive the
 * payable total, the total with the acquiring commission, the payment description and the QR link
 * from that contract and payment. PayByBank and ResetPayByBank store or clear the bank-payment
 * await date on the contract, and GetValue formats single payment fields by name.
 */
using System;
using System.Data;
using System.Linq;
using OBBELOR.Libs;
using Tortalor.KORM;
using static RennoLio.Dogovor;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Utils;
using DRADELIN.Services.PaymentServices.Acquirinq;

namespace DRADELIN.Common.LK
{
    public class LKProcessor
    {
        #region Variables and constants

        /// <summary>
        /// Set once by the constructor and read through Contract by every property and method that
        /// follows.
        /// </summary>
        protected DogovorInfo _contract;
        // 1 долг, 2 будущие
        protected int _paymentType;

        // Код договора
        private string _codeContract = "";

        // Дата расчёта
        private DateTime _calculationDate = DateTime2.MinSystemDate;

        // Расчёт графика платежей
        protected KassaPaymentInfo _payment;

        #endregion

        #region Constructors

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="codeContract">Код договора</param>
        /// <param name="paymentType">Вид оплаты: 1 - текущие просрочки, 2 - будущие обязательства</param>
        /// <param name="clientId">Идентификатор авторизованного клиента</param>
        /// <exception cref="Exception"></exception>
        public LKProcessor(string codeContract, int paymentType, long clientId)
        {
            // TryCallDefault fills this with whatever the lambda throws, instead of letting the
            // exception escape.
            Exception err;

            ExceptionsEater.TryCallDefault(() =>
            {
                // Дата расчета
                _calculationDate = DateTime.Now;

                _codeContract = codeContract;
                // По коду находим договор
                _contract = new ContractItemsFactory().GetByStringKey(codeContract, false, null) as DogovorInfo;

                // Ownership is checked before any payment is read, so another client's contract
                // code fails here.
                if (_contract.ClientId != clientId)
                    throw new Exception("Авторизованный пользователь не является клиентом по договору");

                if (!_contract.IsPaymentGraphContract)
                    throw new Exception("Оплата договора поддерживается только для графиков платежей");

                _paymentType = paymentType;

                // Payments are computed as of _calculationDate for the contract's current graph.
                var payments = _contract.GetPaymentsForGraph(_contract.CurrentPaymentGraph, _calculationDate, false, null);

                // Each type prefers its own kind of payment and falls back to the other kind. For
                // type 1, when there is no ByGraph payment but a PartPay one exists, _paymentType
                // is switched to 2, so PaymentType reflects the payment actually chosen. Type 2
                // keeps its value even when it falls back to ByGraph. Any other type leaves
                // _payment null and ends in the exception below.
                switch (_paymentType)
                {
                    case 1:
                        _payment = payments.FirstOrDefault(x => x.PaymentType == FactPaymentTypes.ByGraph);

                        if (_payment == null)
                        {
                            _payment = payments.FirstOrDefault(x => x.PaymentType == FactPaymentTypes.PartPay);

                            if (_payment != null)
                            {
                                _paymentType = 2;
                            }
                        }

                        break;
                    case 2:
                        _payment = payments.FirstOrDefault(x => x.PaymentType == FactPaymentTypes.PartPay);

                        if (_payment == null)
                        {
                            _payment = payments.FirstOrDefault(x => x.PaymentType == FactPaymentTypes.ByGraph);
                        }

                        break;
                    default:
                        break;
                }

                if (_payment != null)
                {
                    // The current sum is the calculated total plus the recalculation. Both config
                    // flags count as true only for the string "1", and a contract without a
                    // company passes an NDS of 0.
                    _payment.SetCurrentSum(_payment.TotalCalculationSum + _payment.RecalculationSumm,
                        _contract.CurrentPaymentGraph, RennoLio.Config.PaymentGraph.PaymentGraph_ClosePeriodWithPeny == "1",
                        _contract.Company?.NDS ?? 0, (RennoLio.Config.PaymentGraph.PaymentGraph_CalcNDSUpper == "1"));
                }
                else
                {
                    throw new Exception("Не удалось проинициализировать текущий платеж");
                }
            }, out err);
            // The new exception carries the caught message and the caught exception's inner
            // exception.
            if (err != null)
                throw new Exception(err.Message, err.InnerException);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Расчетная дата
        /// </summary>
        public DateTime CalculationDate => _calculationDate;

        /// <summary>
        /// Код договора
        /// </summary>
        public string CodeContract => _codeContract;

        /// <summary>
        /// Стеновой номер
        /// </summary>
        public string ContractNumber => _contract == null ? "" : _contract.StringNumber;

        /// <summary>
        /// Значение для сохранения в договоре при оплате через банк
        /// </summary>

        public void PayByBank()
        {
            // Both checks depend on the constructor having completed. The date check catches an
            // instance whose calculation date was never set.
            if (Contract == null)
            {
                throw new Exception("Текущий договор не проинициализирован");
            }

            if (_calculationDate == DateTime2.MinSystemDate)
            {
                throw new Exception("Дата создания начисления не проинициалиирована");
            }

            TransactionHelper.InTransaction((t) =>
            {
                // The contract is reloaded by ID rather than reusing _contract, so the await date
                // is changed on a freshly loaded copy before saving.
                var currentContract = new ContractItemsFactory().GetById(Contract.ID, null) as DogovorInfo;

                // Stores the calculation date as the date from which a bank payment is awaited.
                // ResetPayByBank writes MinSystemDate back to clear it.
                currentContract.ClientBankPaymentAwaitDate = _calculationDate;

                if (!currentContract.DBItem.Update(t))
                {
                    throw new Exception("Ошибка сохранения договора");
                }
            }, null);
        }

        public void ResetPayByBank()
        {
            if (Contract == null)
            {
                throw new Exception("Текущий договор не проинициализирован");
            }

            if (_calculationDate == DateTime2.MinSystemDate)
            {
                throw new Exception("Дата создания начисления не проинициалиирована");
            }

            TransactionHelper.InTransaction((t) =>
            {
                var currentContract = new ContractItemsFactory().GetById(Contract.ID, null) as DogovorInfo;

                // MinSystemDate is the same not-set value the class uses for its own calculation
                // date.
                currentContract.ClientBankPaymentAwaitDate = DateTime2.MinSystemDate;

                if (!currentContract.DBItem.Update(t))
                {
                    throw new Exception("Ошибка сохранения договора");
                }
            }, null);
        }

        /// <summary>
        /// Назначение платежа
        /// </summary>
        public string PaymentDescription
        {
            get
            {
                string description = "";

                if (Contract != null)
                {
                    // The description template comes from the LK config. Without a contract, the
                    // description is an empty string.
                    description =
                        Contract.GeneratePaymentDescription(RennoLio.Config.LK.LK_QrCodePaymentDescription, 0);
                }

                return description;
            }
        }

        /// <summary>
        /// Корректная ссылка для оплаты через банк
        /// </summary>
        public string QrCodeForBankPaymentUr
        {
            get
            {
                string formURL = "";

                if (Contract != null)
                {
                    // The link generator gets the payable total multiplied by 100; for example,
                    // 1230.50 becomes 123050.
                    formURL = Contract.GenerateQRCodeLink(RennoLio.Config.LK.LK_QrCodePaymentDescription,
                        TotalPaymentSum * 100);
                }

                return formURL;
            }
        }

        /// <summary>
        /// Текущий договор
        /// </summary>
        public DogovorInfo Contract => _contract;

        /// <summary>
        /// коды видов оплат: 1 - текущие осворочности, 2 - будущие обязательства по договору
        /// </summary>
        public int PaymentType => _paymentType;

        /// <summary>
        /// Текущий платеж
        /// </summary>
        public KassaPaymentInfo Payment => _payment;

        /// <summary>
        /// Полная сумма платежа, принятая для оплаты
        /// </summary>
        public decimal TotalPaymentSum
        {
            get
            {
                decimal result = 0;

                if (Payment != null)
                {
                    // The contract balance is subtracted, so a debit balance adds to the payment
                    // and a credit balance reduces it. A payment of 1000 with a balance of -200
                    // gives 1200; with a balance of 300 it gives 700.
                    result = Payment.TotalPaymentSumm + Contract.CurrentCalculationsDebitSumSt * (-1);
                }

                return result;
            }
        }

        /// <summary>
        /// Полная сумма платежа, принятая для оплаты (с учетом коммисии с заказчика)
        /// </summary>
        public decimal TotalPaymentSumWithCommission => TotalPaymentSum * (1 + CompanyAcquiringProviderCommission / 100);

        /// <summary>
        /// Коммиссия банка
        /// </summary>
        private decimal CompanyAcquiringProviderCommission
        {
            get
            {
                // TotalPaymentSumWithCommission applies this value as a percentage: 1200 with a
                // commission of 2.5 gives 1200 × 1.025 = 1230. A contract without a company counts
                // as none and gives 0, and each provider reads its own commission field from the
                // company.
                var provider = Contract.Company?.LK_AcquiringProvider ?? AcquiringType.none;
                switch (provider)
                {
                    case AcquiringType.none:
                        return 0;

                    case AcquiringType.ukassa:
                        return Contract.Company.Ukassa_Commission;

                    case AcquiringType.cloudpayments:
                        return Contract.Company.CloudPayments_Commission;

                    case AcquiringType.tinkof:
                        return Contract.Company.Tinkof_Commission;

                    case AcquiringType.mandarin:
                        return Contract.Company.Mandarin_Commission;

                    case AcquiringType.moneta:
                        return Contract.Company.Moneta_Commission;

                    case AcquiringType.alphakvell:
                        return Contract.Company.AlphaKvellAcquiring_Commission;

                    default:
                        // Providers not listed here add no commission.
                        return 0;
                }

            }
        }

        #endregion

        #region Business logic

        /// <summary>
        /// Берёт поле из графика платежей
        /// </summary>
        /// <param name="valName">Название поля</param>
        /// <returns>Возврат значения</returns>
        public string GetValue(string valName)
        {
            // Without a payment, every field name gives an empty string. An unknown name also
            // gives an empty string through the default case.
            if (Payment == null)
            {
                return "";
            }

            string ret = "";

            switch (valName)
            {
                case "totalPercentSum":
                    ret = CommonTools.FormatSumm(Payment.TotalPercentSum);
                    break;
                case "totalBaseSum":
                    ret = CommonTools.FormatSumm(Payment.TotalBaseSumm);
                    break;
                case "totalCalcSum":
                    ret = CommonTools.FormatSumm(Payment.TotalPaymentSumm);
                    break;
                case "prevPeny":
                    ret = CommonTools.FormatSumm(Payment.InputSumms.PrevPenySum);
                    break;
                case "penyDays":
                    // With more than one peny period, each period's day count is listed and joined
                    // by " + ", for example "10 + 5". Otherwise the single day count is shown,
                    // followed by the skipped days when there are any.
                    if (Payment.PenyPeriods != null && Payment.PenyPeriods.Count > 1)
                    {
                        ret = string.Join(" + ",
                            Payment.PenyPeriods.Select(x => CommonTools.FormatSumm(x.CountDays)));
                    }
                    else
                    {
                        ret = CommonTools.FormatSumm(_payment.InputSumms.PenyDays);

                        if (_payment.InputSumms.SkippedPenyCountDays > 0)
                        {
                            ret += ", минус дней: " + _payment.InputSumms.SkippedPenyCountDays;
                        }
                    }

                    break;
                case "calcSum":
                    // Same split as penyDays, but listing each period's calculation sum.
                    if (Payment.PenyPeriods != null && Payment.PenyPeriods.Count > 1)
                    {
                        ret = string.Join(" + ",
                            Payment.PenyPeriods.Select(x => CommonTools.FormatSumm(x.CalculationSum)));
                    }
                    else
                    {
                        ret = CommonTools.FormatSumm(Payment.InputSumms.PenyCalcSum);
                    }

                    break;
                case "calcPeny":
                    // Only the peny added in this calculation: total peny minus previous peny, so
                    // 150 - 100 gives 50.
                    ret = CommonTools.FormatSumm(Payment.InputSumms.PenySumm - Payment.InputSumms.PrevPenySum);
                    break;
                case "totalPenySum":
                    ret = CommonTools.FormatSumm(Payment.InputSumms.PenySumm);
                    break;
                case "currentDebet":
                    // A negative balance is a debt and is shown as a positive amount. A zero or
                    // credit balance shows "0".
                    if (Contract.CurrentCalculationsDebitSumSt < 0)
                    {
                        ret = CommonTools.FormatSumm(Contract.CurrentCalculationsDebitSumSt * (-1));
                    }
                    else
                    {
                        ret = "0";
                    }

                    break;
                case "totalPaymentSum":
                    ret = CommonTools.FormatSumm(TotalPaymentSum);
                    break;
                case "totalPaymentSumWithCommission":
                    ret = CommonTools.FormatSumm(TotalPaymentSumWithCommission);
                    break;
                default:
                    break;
            }

            return ret;
        }

        #endregion
    }
}
