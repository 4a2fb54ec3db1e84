using System.Xml.Serialization;

namespace DRADELIN.Base.Nbki.Models.GUTDF.FL.Events
{
    /// <summary>
    /// Event 2.2 payload, serialized by XmlSerializer in declaration order, so property order here
    /// is the element order in the produced XML. It differs from event 2.3 by carrying FL_24_Fund
    /// and having no warranty return element. FL_20_JointDebtors is declared after the payment and
    /// debt burden blocks, so it is emitted after them. Null properties are skipped on output,
    /// leaving optional blocks absent. Renaming a property leaves the XML unchanged because element
    /// names come from attributes.
    /// </summary>
    public class FL_Event_2_2 : EventBase
    {
        #region Public Properties

        /// <summary>
        /// ШАГ 35. ИДЕНТИФИКАТОР СДЕЛКИ
        /// </summary>
        [XmlElement(ElementName = "FL_17_DealUid")]
        public DealUid FL_17_DealUid { get; set; }

        /// <summary>
        /// ШАГ 36. ДАННЫЕ О СДЕЛКЕ
        /// </summary>

        [XmlElement(ElementName = "FL_18_Deal")]
        public Deal FL_18_Deal { get; set; }

        /// <summary>
        /// ШАГ 37. СУММА ОБЯЗАТЕЛЬСТВ
        /// </summary>
        [XmlElement(ElementName = "FL_19_Amount")]
        public Amount FL_19_Amount { get; set; }

        /// <summary>
        /// ШАГ 38. ИНФОРМАЦИЯ О СУММЕ ОБЯЗАТЕЛЬСТВ
        /// </summary>
        [XmlElement(ElementName = "FL_19_1_AmountInfo")]
        public AmountInfo FL_19_1_AmountInfo { get; set; }

        /// <summary>
        /// ШАГ 39. УСЛОВИЯ ПО ПЛАТЕЖАМ
        /// </summary>
        [XmlElement(ElementName = "FL_21_PaymentTerms")]
        public PaymentTerms FL_21_PaymentTerms { get; set; }

        /// <summary>
        /// ШАГ 40. ПОЛНАЯ СТОИМОСТЬ КРЕДИТА
        /// </summary>
        [XmlElement(ElementName = "FL_22_TotalCost")]
        public FL_22_TotalCost FL_22_TotalCost { get; set; }

        /// <summary>
        /// ШАГ 41. ФИНАНСИРУЕМЫЙ ТОВАР
        /// </summary>
        [XmlElement(ElementName = "FL_24_Fund")]
        public Fund FL_24_Fund { get; set; }

        /// <summary>
        /// ШАГ 42. ПЛАТЕЖИ
        /// </summary>
        [XmlElement(ElementName = "FL_25_26_27_28_Group")]
        public PaymentsGroup FL_25_26_27_28_Group { get; set; }

        /// <summary>
        /// ШАГ 43. ИНФОРМАЦИЯ О ЕЖЕМЕСЯЧНОМ ПЛАТЕЖЕ
        /// </summary>
        [XmlElement(ElementName = "FL_29_MonthlyPayment")]
        public FL_29_MonthlyPayment FL_29_MonthlyPayment { get; set; }

        /// <summary>
        /// ШАГ 44. ИНФОРМАЦИЯ О ДОЛГОВОЙ НАГРУЗКЕ
        /// </summary>
        [XmlElement(ElementName = "FL_29_1_DebtBurdenInfo")]
        public FL_29_1_DebtBurdenInfo FL_29_1_DebtBurdenInfo { get; set; }

        /// <summary>
        /// ШАГ 45. СВЕДЕНИЯ О СОЗАЕМЩИКАХ, ПОРУЧИТЕЛЯХ
        /// </summary>
        [XmlElement(ElementName = "FL_20_JointDebtors")]
        public JointDebtors FL_20_JointDebtors { get; set; }

        /// ШАГ 46. СВЕДЕНИЯ О ИСТОЧНИКЕ ЗАЙМА В НЕДЕНЕЖНОЙ ФОРМЕ
        [XmlElement(ElementName = "FL_30_NonMonetarySource")]
        public NonMonetarySource FL_30_NonMonetarySource { get; set; }

        /// <summary>
        /// ШАГ 58. УЧЕТНЫЕ ДАННЫЕ
        /// </summary>
        [XmlElement(ElementName = "FL_54_Accounting")]
        public Accounting FL_54_Accounting { get; set; }

        /// <summary>
        /// ШАГ 59. ПРИЛЕГАЕМЫЕ ДОКУМЕНТЫ
        /// </summary>
        [XmlElement(ElementName = "FL_55_Application")]
        public Application FL_55_Application { get; set; }

        /// <summary>
        /// ШАГ 60.
        /// </summary>
        [XmlElement(ElementName = "FL_56_Participation")]
        public Participation FL_56_Participation { get; set; }

        #endregion

    }
}
