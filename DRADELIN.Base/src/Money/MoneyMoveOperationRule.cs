using System;
using System.Data.SqlClient;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Utils;
using Newtonsoft.Json;
using DRADELIN.Base.Sources;
using DRADELIN.Logging;


namespace DRADELIN.Base.Money
{
    /// <summary>
    /// проведение денег с одного обезличенного источника на другой с использованием шаблонов
    /// </summary>
    public class MoneyMoveOperationRule
    {
        /// <summary>
        /// для сериализации
        /// </summary>
        public MoneyMoveOperationRule() { }

        /// <summary>
        /// для загрузки из строки
        /// </summary>
        /// <param name="value"></param>
        public MoneyMoveOperationRule(string value)
        {
            // Fields are positional and separated by ';'. A short line, or a non-numeric rule id,
            // ends up in LoadingError instead of throwing. That leaves the fields parsed so far
            // filled in and IsValid false.
            try
            {
                String[] props = value.Split(new char[] { ';' });
                this.Title = props[0];
                this.RuleId = Convert.ToInt64(props[1]);
                this.ComissionPercent = CommonTools.GetDouble(props[2],0);
                this.MinComissionSum = CommonTools.GetDouble(props[3], 0);
                this.ComissionPaymentDescription = props[4];
                this.SourceCodeFrom = CommonTools.GetLong(props[5],0);
                this.SourceCodeTo = CommonTools.GetLong(props[6],0);
                this.FromSumTransformType = (SumTransformTypes)CommonTools.GetLong(props[7],0);
                this.FromOperationSumMoveType = (OperationSumMoveTypes)CommonTools.GetLong(props[8],0);
                this.ToSumTransformType = (SumTransformTypes)CommonTools.GetLong(props[9],0);
                this.ToOperationSumMoveType = (OperationSumMoveTypes)CommonTools.GetLong(props[10],0);
                // Only the exact text "1" turns blocking on.
                this.BlockOperation = props[11] == "1" ? true : false;
            }
            catch (Exception ex)
            {
                this.LoadingError = ex.Message;
            }
        }

        /// <summary>
        /// для записи ошибки при загрузке из файла
        /// </summary>
        [JsonIgnore]
        public string LoadingError { get; private set; } = "";

        /// <summary>
        /// если правило валидно - оно загружено и не получило ошибки при инициализации - код правила > 0
        /// </summary>
        [JsonIgnore]
        public bool IsValid { get { return this.RuleId > 0 && String.IsNullOrEmpty(this.LoadingError); } }

        /// <summary>
        /// наиментоване правила при ручном его запуске
        /// </summary>
        public string Title { get; set; } = "";

        /// <summary>
        /// код правила выполнения операции. из хранилища всех процессов
        /// </summary>
        public long RuleId { get; set; }

        /// <summary>
        /// комиссия в процентах за выполнение операции
        /// </summary>
        public double ComissionPercent { get; set; }

        /// <summary>
        /// минимальная сумма с которой снимается комиссия, если начисленная согласно процента сумма операции меньше этого значения - берется это значение
        /// </summary>
        public double MinComissionSum { get; set; }

        /// <summary>
        /// описание платежа при проведении денег за комиссию
        /// </summary>
        public string ComissionPaymentDescription { get; set; } = "";

        /// <summary>
        /// код источника денежных средств от которого отталкиваться
        /// </summary>
        public long SourceCodeFrom { get; set; }

        /// <summary>
        /// код источника денежных средств куда осуществлять перевод
        /// </summary>
        public long SourceCodeTo { get; set; }

        /// <summary>
        /// провести операцию с начисленными денежными средствами с учтением комиссии согласно типа операции
        /// </summary>
        /// <param name="sum"></param>
        /// <param name="comission"></param>
        /// <returns></returns>
        protected double SumTransform(double sum, double comission, SumTransformTypes transformType)
        {
            // SumMinusComission throws rather than return a negative amount. For example, 50 minus
            // 60 throws, while 100 minus 10 gives 90.
            switch (transformType)
            {
                case SumTransformTypes.SumMinusComission:
                    {
                        if (sum - comission < 0)
                            throw new Exception("при вычитании комиссии из суммы получилась отрицательная сумма");
                        else
                            return sum - comission;
                    }
                case SumTransformTypes.SumPlusComission:
                    {
                        return sum + comission;
                    }
                case SumTransformTypes.SumNoChange:
                    {
                        return sum;
                    }
                default:
                    {
                        throw new Exception($"неизвестный тип трансформации суммы {transformType}");
                    }
            }
        }

        /// <summary>
        /// способ изменения суммы при отправке
        /// </summary>
        public SumTransformTypes FromSumTransformType { get; set; }

        /// <summary>
        /// способ отправки комиссии, от источника
        /// </summary>
        public OperationSumMoveTypes FromOperationSumMoveType { get; set; }

        /// <summary>
        /// способ изменения суммы при получении
        /// </summary>
        public SumTransformTypes ToSumTransformType { get; set; }

        /// <summary>
        /// способ отправки комиссии, при получении
        /// </summary>
        public OperationSumMoveTypes ToOperationSumMoveType { get; set; }
        
        /// <summary>
        /// если у операции имеется код установки блокировки - блокируем и выставляем причину
        /// </summary>
        public bool BlockOperation { get; set; }
        
        /// <summary>
        /// расчитать сумму перевода для данного правила
        /// </summary>
        /// <param name="sum"></param>
        /// <param name="fromSum"></param>
        /// <param name="fromComission"></param>
        /// <param name="toSum"></param>
        /// <param name="toComission"></param>
        public void CalculateRuleSum(double sum,out double fromSum,out double fromComission, out double toSum, out double toComission)
        {
            // All outputs are 0 when ComissionPercent is 0 or less. That includes fromSum and
            // toSum, so the plain sum is not passed through in that case.
            fromSum = 0;
            fromComission = 0;
            toSum = 0;
            toComission = 0;
            if (this.ComissionPercent > 0) // если процент больше чем ничего, то считает, что мы проводим сложную схему расчетов, оперируя двумя правилами - считается комиссия, снимается комиссия при отправке, начисляется комиссия при получении
            {
                // The commission is the percent of the sum, raised to MinComissionSum when it
                // falls below it. For example, 1% of 1000 is 10, and with a minimum of 50 it
                // becomes 50.
                double calculatedComission = CommonTools.GetFloatPercentSumm(sum, this.ComissionPercent);
                if (this.MinComissionSum > 0 && calculatedComission < this.MinComissionSum)
                    calculatedComission = this.MinComissionSum;

                // Both sides are transformed before the move types apply. OnlyComission then
                // zeroes that side's sum, but any exception from the transform has already been
                // thrown.
                fromSum = this.SumTransform(sum, calculatedComission, this.FromSumTransformType);
                toSum = this.SumTransform(sum, calculatedComission, this.ToSumTransformType);

                switch (this.FromOperationSumMoveType)
                {
                    case OperationSumMoveTypes.OnlySum:
                        {
                            fromComission = 0;
                            break;
                        }
                    case OperationSumMoveTypes.SumAndComission:
                        {
                            fromComission = calculatedComission;
                            break;
                        }
                    case OperationSumMoveTypes.OnlyComission:
                        {
                            fromSum = 0;
                            fromComission = calculatedComission;
                            break;
                        }
                    default:
                        {
                            throw new Exception($"для правила {this.RuleId} используется недопустимый способ перевода ДС {this.FromOperationSumMoveType}");
                        }
                }
                switch (this.ToOperationSumMoveType)
                {
                    case OperationSumMoveTypes.OnlySum:
                        {
                            toComission = 0;
                            break;
                        }
                    case OperationSumMoveTypes.SumAndComission:
                        {
                            toComission = calculatedComission;
                            break;
                        }
                    case OperationSumMoveTypes.OnlyComission:
                        {
                            toSum = 0;
                            toComission = calculatedComission;
                            break;
                        }
                    default:
                        {
                            throw new Exception($"для правила {this.RuleId} используется недопустимый способ перевода ДС {this.ToOperationSumMoveType}");
                        }
                }

            }
        }
    }
}
