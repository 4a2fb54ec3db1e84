using DRADELIN.Base.Money;
using System;
using DRADELIN.Base.Common.BaseObjects;
using OBBELOR.Libs;

namespace DRADELIN.Base.Calculations
{
    /// <summary>
    /// Serializable, so renaming or removing members can break data stored in serialized form.
    /// </summary>
    [Serializable]
    public class CalculationData : IMoney
    {
        /// <summary>
        /// Id операции высчета, в случае высчета расходов
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Направление операции (выставляется автоматически, внимательно проверяйте, если задаете явно)
        /// </summary>
        public MoneyDirection Direction { get; set; }

        /// <summary>
        /// Сумма операции высчета
        /// </summary>
        public double Sum { get; set; }

        /// <summary>
        /// Id клиента, на которого делается высчет
        /// </summary>
        public long MoneyClientId { get; set; }

        /// <summary>
        /// Сумма с направлением (выставляется автоматически, внимательно проверяйте, если задаете явно)
        /// </summary>
        public double DirectionSum => MoneyHelpers.GetDirectionSum(Sum, Direction);

        /// <summary>
        /// Дата операции высчета
        /// </summary>
        public DateTime AccountingDate { get; set; } = DateTime2.MinSystemDate;

        /// <summary>
        /// Id категории высчета
        /// </summary>
        public long CategoryId { get; set; } = -1;

        /// <summary>
        /// Название категории высчета
        /// </summary>
        public string CategoryTitle { get; set; } = "";

        /// <summary>
        /// Простой допелнительный текст операции высчета
        /// </summary>
        public string SubCategory { get; set; } = "";

        /// <summary>
        /// Описательный текст операции высчета
        /// </summary>
        public string MoneyDescription { get; set; } = "";

        /// <summary>
        /// Сумма с направлением (выставляется автоматически, внимательно проверяйте, если задаете явно)
        /// </summary>
        public double SumWithDirection
        {
            get
            {
                return _sumWithDirection;
            }
            set
            {
                _sumWithDirection = value;

                Sum = Math.Abs(_sumWithDirection);

                if (_sumWithDirection > 0)
                {
                    Direction = MoneyDirection.In;
                }
                else if (_sumWithDirection < 0)
                {
                    Direction = MoneyDirection.Out;
                }
                else
                {
                    Direction = MoneyDirection.Internal;
                }
            }
        }
        double _sumWithDirection;

        /// <summary>
        /// Полное количество неопходимое для начисления
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// Название количества, неопходимого для начисления
        /// </summary>
        public string AmountTitle { get; set; } = "";

        /// <summary>
        /// Не изменять дату действия счета при операции высчета
        /// </summary>
        public bool DontChangeAccountDateWithOperation { get; set; }

        /// <summary>
        /// Тип перемещения между счетами (обязательное при перемещении)
        /// </summary>
        public MoneyTransferTypes TransferMoneyType { get; set; }

        /// <summary>
        /// Рассчитанная сумма партнера
        /// </summary>
        public double CalculatedPartnerSum { get; set; }

        /// <summary>
        /// Дата начала периода, состоящего из "количества".
        /// </summary>
        public DateTime AmountIntervalBegin { get; set; } = DateTime2.MinSystemDate;

        /// <summary>
        /// Дата окончания периода, состоящего из "количества".
        /// </summary>
        public DateTime AmountIntervalEnd { get; set; } = DateTime2.MinSystemDate;

        /// <summary>
        /// id Расчета, связанного с операцией высчета денежных средств.
        /// </summary>
        public long CalculationId { get; set; }

        /// <summary>
        /// Название объекта расчета, связанного с операцией высчета денежных средств.
        /// </summary>
        public string MoneyObjectName { get; set; } = "";

        /// <summary>
        /// Id объекта расчета, связанного с операцией высчета денежных средств.
        /// </summary>
        public long MoneyObjectId { get; set; }

        /// <summary>
        /// Тип объекта расчета, связанного с операцией высчета денежных средств.
        /// </summary>
        public BaseObjectTypes MoneyObjectType { get; set; }
    }
}
