using System;

namespace DRADELIN.Base.Classes
{
    /// <summary>
    /// Общая информация Договора, требующаяся для расчета Комиссий
    /// </summary>
    public interface IContractSimpleInfo
    {
        /// <summary>
        /// Сумма Договора
        /// </summary>
        double ContractSum { get; set; }

        /// <summary>
        /// Дата начала Договора
        /// </summary>
        DateTime DateFrom { get; set; }

        /// <summary>
        /// Дата окончания Договора
        /// </summary>
        DateTime DateTo { get; set; }
    }
}
