/*
 * Defines the shared XML shape of event records and a mapping from operation code values to their
 * text form. Every serialized event carries the four attributes declared here, and the XmlInclude
 * list lets XmlSerializer write and read the listed derived types wherever an EventBase is
 * expected.
 */
using System.Xml.Serialization;
using DRADELIN.Base.Nbki.Models.GUTDF.FL.Events;
using DRADELIN.Base.Nbki.Models.GUTDF.UL.Events;

namespace DRADELIN.Base.Nbki.Models.GUTDF
{
    /// <summary>
    /// A derived event type left out of this list makes XmlSerializer throw when it meets that type
    /// through an EventBase reference.
    /// </summary>
    [XmlInclude(typeof(FL_Event_1_1))]
    [XmlInclude(typeof(FL_Event_1_2))]
    [XmlInclude(typeof(FL_Event_1_3))]
    [XmlInclude(typeof(FL_Event_1_4))]
    [XmlInclude(typeof(FL_Event_1_4_1))]
    [XmlInclude(typeof(FL_Event_1_16))]
    [XmlInclude(typeof(FL_Event_2_2))]
    [XmlInclude(typeof(FL_Event_2_3))]
    [XmlInclude(typeof(FL_Event_2_4))]
    [XmlInclude(typeof(FL_Event_2_5))]
    [XmlInclude(typeof(FL_Event_3_3))]

    [XmlInclude(typeof(UL_Event_1_1))]
    [XmlInclude(typeof(UL_Event_1_2))]
    [XmlInclude(typeof(UL_Event_1_3))]
    [XmlInclude(typeof(UL_Event_1_4))]
    [XmlInclude(typeof(UL_Event_1_4_1))]
    [XmlInclude(typeof(UL_Event_2_2))]
    [XmlInclude(typeof(UL_Event_2_3))]
    [XmlInclude(typeof(UL_Event_2_4))]
    [XmlInclude(typeof(UL_Event_2_5))]
    [XmlInclude(typeof(UL_Event_3_3))]
    public abstract class EventBase
    {
        [XmlAttribute(AttributeName = "eventComment")]
        public string EventComment { get; set; }

        [XmlAttribute(AttributeName = "eventDate")]
        public string EventDate { get; set; }

        [XmlAttribute(AttributeName = "operationCode")]
        public string OperationCode { get; set; }

        /// <summary>
        /// Being a non-nullable int, this attribute is always written, as 0 when never set.
        /// </summary>
        [XmlAttribute(AttributeName = "orderNum")]
        public int OrderNum { get; set; }
    }

    public static class Extensions
    {
        public static string ToStringRepresentation(this OperationCodes instance)
        {
            // Codes with a digit map to a dotted form, so C1 gives "C.1"; any unlisted value,
            // including a cast integer, falls to the default and yields an empty string, not null.
            switch (instance)
            {
                case OperationCodes.A:
                    return "A";
                case OperationCodes.B:
                    return "B";
                case OperationCodes.C1:
                    return "C.1";
                case OperationCodes.C2:
                    return "C.2";
                case OperationCodes.D1:
                    return "D.1";
                case OperationCodes.D2:
                    return "D.2";
                case OperationCodes.D3:
                    return "D.3";
                case OperationCodes.D4:
                    return "D.4";
                default:
                    return "";
            }
        }
    }
}
