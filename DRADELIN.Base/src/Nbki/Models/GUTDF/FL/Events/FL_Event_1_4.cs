using System.Xml.Serialization;

namespace DRADELIN.Base.Nbki.Models.GUTDF.FL.Events
{
    /// <summary>
    /// Event 1.4 payload with the same personal data blocks as event 1.4.1 followed by the deal
    /// blocks. XmlSerializer writes elements in declaration order. Here FL_21_PaymentTerms precedes
    /// FL_20_JointDebtors, and FL_22_TotalCost and FL_29_1_DebtBurdenInfo are included, while
    /// FL_24_Fund, FL_25_26_27_28_Group and FL_31_NonMonetarySubject are absent. Moving a property
    /// changes the element sequence in the output. An unset property produces no element, so only
    /// the blocks that are filled in reach the XML. Element names are bound by the attributes.
    /// </summary>
    public class FL_Event_1_4 : EventBase
    {
        #region Public Properties

        #region Шаг 13.

        /// <summary>
        /// ШАГ 1.13 ДАННЫЕ О ЗАРЕГИСТРИРОВАННОМ МЕСТЕ ЖИТЕЛЬСТВА ИЛИ МЕСТЕ ПРЕБЫВАНИЯ
        /// </summary>
        [XmlElement(ElementName = "FL_8_AddrReg")]
        public FL_8_AddrReg FL_8_AddrReg { get; set; }

        #endregion

        #region Шаг 14.

        /// <summary>
        /// ШАГ 1.14 ДАННЫЕ О ФАКТИЧЕСКОМ МЕСТЕ ПРОЖИВАНИЯ ИЛИ МЕСТЕ ПРЕБЫВАНИЯ
        /// </summary>
        [XmlElement(ElementName = "FL_9_AddrFact")]
        public FL_9_AddrFact FL_9_AddrFact { get; set; }

        #endregion

        #region Шаг 15.

        /// <summary>
        /// ШАГ 1.15 КОНТАКТНАЯ ИНФОРМАЦИЯ
        /// </summary>
        [XmlElement(ElementName = "FL_10_Contact")]
        public FL_10_Contact FL_10_Contact { get; set; }

        /// <summary>
        /// ШАГ 1.16 СВЕДЕНИЯ ОБ ИНДИВИДУАЛЬНОМ ПРЕДПРИНИМАТЕЛЕ
        /// </summary>
        [XmlElement(ElementName = "FL_11_IndividualEntrepreneur")]
        public FL_11_IndividualEntrepreneur FL_11_IndividualEntrepreneur { get; set; }

        /// <summary>
        /// ШАГ 1.17. ЮРИДИЧЕСКОЕ ЛИЦО, В КОТОРОМ ФИЗИЧЕСКОЕ ЛИЦО ЯВЛЯЕТСЯ УЧАСТНИКОМ, ДЕЙСТВУЕТ В КАЧЕСТВЕ ИП, 
        /// ИМЕЕТ ПРАВО САМОСТОЯТЕЛЬНО ОСУЩЕСТВЛЯТЬ ОТ ИМЕНИ ИП ОПРЕДЕЛЕННЫЕ СДЕЛКИ, 
        /// ЯВЛЯЕТСЯ ИНВЕСТИЦИОННЫМ ТОВАРИЩЕСТВОМ
        /// </summary>
        [XmlElement(ElementName = "FL_12_Capacity")]
        public FL_12_Capacity FL_12_Capacity { get; set; }

        #endregion

        #region Шаг 22.

        /// <summary>
        /// ШАГ 1.22. ИДЕНТИФИКАТОР СДЕЛКИ
        /// </summary>
        [XmlElement(ElementName = "FL_17_DealUid")]
        public DealUid FL_17_DealUid { get; set; }

        /// <summary>
        /// ШАГ 1.23. ДАННЫЕ О СДЕЛКЕ
        /// </summary>
        [XmlElement(ElementName = "FL_18_Deal")]
        public Deal FL_18_Deal { get; set; }

        /// <summary>
        /// ШАГ 1.24. СУММА ОБЯЗАТЕЛЬСТВ
        /// </summary>
        [XmlElement(ElementName = "FL_19_Amount")]
        public Amount FL_19_Amount { get; set; }

        /// <summary>
        /// ШАГ 1.25. ИНФОРМАЦИЯ О СУММЕ ОБЯЗАТЕЛЬСТВ
        /// </summary>
        [XmlElement(ElementName = "FL_19_1_AmountInfo")]
        public AmountInfo FL_19_1_AmountInfo { get; set; }

        /// <summary>
        /// ШАГ 1.26. УСЛОВИЯ ПО ПЛАТЕЖАМ
        /// </summary>
        [XmlElement(ElementName = "FL_21_PaymentTerms")]
        public PaymentTerms FL_21_PaymentTerms { get; set; }

        /// <summary>
        /// ШАГ 1.27. СВЕДЕНИЯ О СОЗАЕМЩИКЕ/ПОРУЧИТЕЛЕ
        /// </summary>
        [XmlElement(ElementName = "FL_20_JointDebtors")]
        public JointDebtors FL_20_JointDebtors { get; set; }

        /// <summary>
        /// ШАГ 1.28. ПОЛНАЯ СТОИМОСТЬ ЗАЙМА
        /// </summary>
        [XmlElement(ElementName = "FL_22_TotalCost")]
        public FL_22_TotalCost FL_22_TotalCost { get; set; }

        /// <summary>
        /// ШАГ 1.29. ИНФОРМАЦИЯ О ДОЛГОВОЙ НАГРУЗКЕ
        /// </summary>
        [XmlElement(ElementName = "FL_29_1_DebtBurdenInfo")]
        public FL_29_1_DebtBurdenInfo FL_29_1_DebtBurdenInfo { get; set; }

        /// <summary>
        /// ШАГ 1.30. ECВЕДЕНИЯ О ИСТОЧНИКЕ ЗАЙМА В НЕДЕНЕЖНОЙ ФОРМЕ
        /// </summary>
        [XmlElement(ElementName = "FL_30_NonMonetarySource")]
        public NonMonetarySource FL_30_NonMonetarySource { get; set; }

        /// <summary>
        /// ШАГ 1.32. УЧЕТНЫЕ ДАННЫЕ
        /// </summary>
        [XmlElement(ElementName = "FL_54_Accounting")]
        public Accounting FL_54_Accounting { get; set; }

        /// <summary>
        /// ШАГ 1.33. ПРИЛЕГАЕМЫЕ ДОКУМЕНТЫ
        /// </summary>
        [XmlElement(ElementName = "FL_55_Application")]
        public Application FL_55_Application { get; set; }

        /// <summary>
        /// ШАГ 1.34.
        /// </summary>
        [XmlElement(ElementName = "FL_56_Participation")]
        public Participation FL_56_Participation { get; set; }

        #endregion

        #endregion
    }
}
