using System.Xml.Serialization;

namespace DRADELIN.Base.Nbki.Models.GUTDF.FL.Events
{
    /// <summary>
    /// Event 1.2 payload carrying only the debt burden and attached documents blocks, written in
    /// this order. Either block is omitted from the XML when left null.
    /// </summary>
    public class FL_Event_1_2 : EventBase
    {
        #region Public Properties

        /// <summary>
        /// ШАГ 1.24. ИНФОРМАЦИЯ О ДОЛГОВОЙ НАГРУЗКЕ
        /// </summary>
        [XmlElement(ElementName = "FL_29_1_DebtBurdenInfo")]
        public FL_29_1_DebtBurdenInfo FL_29_1_DebtBurdenInfo { get; set; }

        /// <summary>
        /// ШАГ 1.25. ПРИЛЕГАЕМЫЕ ДОКУМЕНТЫ
        /// </summary>
        [XmlElement(ElementName = "FL_55_Application")]
        public Application FL_55_Application { get; set; }

        #endregion

    }
}
