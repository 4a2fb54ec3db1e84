/*
 * XmlSerializer classes for a call event notification. The root Event carries the subscription id,
 * the target user and an eventData element. eventData holds one call or a list of calls, and a
 * call holds its times, remote party, endpoint and redirections. Every element is bound in one
 * schema namespace, so elements in any other namespace are not mapped. Times and ids stay strings,
 * and MirerelCallEventConverter parses them.
 */
namespace MangoCalls.Mirerel
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// The root element must be Event in the schema namespace for deserialization to start.
    /// </summary>
    [XmlRoot(ElementName = "Event", Namespace = "http://schema.broadsoft.com/xsi")]
    public class SubscriptionEvent
    {
        [XmlElement(ElementName = "eventID", Namespace = "http://schema.broadsoft.com/xsi")]
        public string EventID { get; set; }

        [XmlElement(ElementName = "sequenceNumber", Namespace = "http://schema.broadsoft.com/xsi")]
        public string SequenceNumber { get; set; }

        [XmlElement(ElementName = "userId", Namespace = "http://schema.broadsoft.com/xsi")]
        public string UserId { get; set; }

        [XmlElement(ElementName = "externalApplicationId", Namespace = "http://schema.broadsoft.com/xsi")]
        public string ExternalApplicationId { get; set; }

        /// <summary>
        /// The converters copy this into CallRecord.ApiKey.
        /// </summary>
        [XmlElement(ElementName = "subscriptionId", Namespace = "http://schema.broadsoft.com/xsi")]
        public string SubscriptionId { get; set; }

        [XmlElement(ElementName = "httpContact", Namespace = "http://schema.broadsoft.com/xsi")]
        public HttpContact HttpContact { get; set; }

        /// <summary>
        /// The user id, possibly with an @ suffix that the converters cut off.
        /// </summary>
        [XmlElement(ElementName = "targetId", Namespace = "http://schema.broadsoft.com/xsi")]
        public string TargetId { get; set; }

        [XmlElement(ElementName = "eventData", Namespace = "http://schema.broadsoft.com/xsi")]
        public EventData EventData { get; set; }

        [XmlAttribute(AttributeName = "xsi", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string Xsi { get; set; }

        [XmlAttribute(AttributeName = "xsi1", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string Xsi1 { get; set; }

        /// <summary>
        /// The xsi:type attribute of the root, in the XML Schema instance namespace.
        /// </summary>
        [XmlAttribute(AttributeName = "type", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string Type { get; set; }
    }

    [XmlRoot(ElementName = "httpContact", Namespace = "http://schema.broadsoft.com/xsi")]
    public class HttpContact
    {
        [XmlElement(ElementName = "uri", Namespace = "http://schema.broadsoft.com/xsi")]
        public string Uri { get; set; }
    }

    /// <summary>
    /// XmlRoot on this and the other nested classes names the element only when the class is
    /// serialized as a root. When nested, the XmlElement on the parent property decides the name.
    /// </summary>
    [XmlRoot(ElementName = "eventData", Namespace = "http://schema.broadsoft.com/xsi")]
    public class EventData
    {
        [XmlElement(ElementName = "hookStatus", Namespace = "http://schema.broadsoft.com/xsi")]
        public string HookStatus { get; set; }

        /// <summary>
        /// Values such as "xsi:CallReceivedEvent" select the call state in ConvertToCallRecord.
        /// They are compared as whole strings, prefix included.
        /// </summary>
        [XmlAttribute(AttributeName = "type", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string Type { get; set; }

        [XmlElement(ElementName = "call", Namespace = "http://schema.broadsoft.com/xsi")]
        public Call Call { get; set; }

        /// <summary>
        /// An event carries either a single call or several under calls, and the converters read
        /// only the single call.
        /// </summary>
        [XmlElement(ElementName = "calls", Namespace = "http://schema.broadsoft.com/xsi")]
        public Calls Calls { get; set; }
    }

    [XmlRoot(ElementName = "calls", Namespace = "http://schema.broadsoft.com/xsi")]
    public class Calls
    {
        /// <summary>
        /// XmlElement on a list maps each repeated call element inside calls to one item, with no
        /// further wrapper.
        /// </summary>
        [XmlElement(ElementName = "call", Namespace = "http://schema.broadsoft.com/xsi")]
        public List<Call> Call { get; set; }
    }

    /// <summary>
    /// Personality decides the direction, ExtTrackingId is the id shared across the converted
    /// records, and CallId becomes the entry id.
    /// </summary>
    [XmlRoot(ElementName = "call", Namespace = "http://schema.broadsoft.com/xsi")]
    public class Call
    {
        [XmlElement(ElementName = "callId", Namespace = "http://schema.broadsoft.com/xsi")]
        public string CallId { get; set; }

        [XmlElement(ElementName = "extTrackingId", Namespace = "http://schema.broadsoft.com/xsi")]
        public string ExtTrackingId { get; set; }

        [XmlElement(ElementName = "networkCallId", Namespace = "http://schema.broadsoft.com/xsi")]
        public string NetworkCallId { get; set; }

        [XmlElement(ElementName = "personality", Namespace = "http://schema.broadsoft.com/xsi")]
        public string Personality { get; set; }

        [XmlElement(ElementName = "state", Namespace = "http://schema.broadsoft.com/xsi")]
        public string State { get; set; }

        [XmlElement(ElementName = "releasingParty", Namespace = "http://schema.broadsoft.com/xsi")]
        public string ReleasingParty { get; set; }

        [XmlElement(ElementName = "remoteParty", Namespace = "http://schema.broadsoft.com/xsi")]
        public RemoteParty RemoteParty { get; set; }

        [XmlElement(ElementName = "endpoint", Namespace = "http://schema.broadsoft.com/xsi")]
        public AccessEndpoint Endpoint { get; set; }

        /// <summary>
        /// Times are numeric strings that the converters divide by 1000; which time is read depends
        /// on the event type.
        /// </summary>
        [XmlElement(ElementName = "startTime", Namespace = "http://schema.broadsoft.com/xsi")]
        public string StartTime { get; set; }

        [XmlElement(ElementName = "answerTime", Namespace = "http://schema.broadsoft.com/xsi")]
        public string AnswerTime { get; set; }

        [XmlElement(ElementName = "releaseTime", Namespace = "http://schema.broadsoft.com/xsi")]
        public string ReleaseTime { get; set; }

        [XmlElement(ElementName = "heldTime", Namespace = "http://schema.broadsoft.com/xsi")]
        public string HeldTime { get; set; }

        [XmlElement(ElementName = "recorded", Namespace = "http://schema.broadsoft.com/xsi")]
        public string Recorded { get; set; }

        [XmlElement(ElementName = "detachedTime", Namespace = "http://schema.broadsoft.com/xsi")]
        public string DetachedTime { get; set; }

        [XmlElement(ElementName = "allowedRecordingControls", Namespace = "http://schema.broadsoft.com/xsi")]
        public string AllowedRecordingControls { get; set; }

        [XmlElement(ElementName = "appearance", Namespace = "http://schema.broadsoft.com/xsi")]
        public string Appearance { get; set; }

        /// <summary>
        /// Redirections in document order; the converters take the last one as the receiving line.
        /// </summary>
        [XmlElement(ElementName = "redirections", Namespace = "http://schema.broadsoft.com/xsi")]
        public Redirections Redirections { get; set; }
    }

    /// <summary>
    /// The party inside a redirection, of which the converters read only Address.Text.
    /// </summary>
    [XmlRoot(ElementName = "party", Namespace = "http://schema.broadsoft.com/xsi")]
    public class Party
    {
        [XmlElement(ElementName = "name", Namespace = "http://schema.broadsoft.com/xsi")]
        public string Name { get; set; }

        [XmlElement(ElementName = "address", Namespace = "http://schema.broadsoft.com/xsi")]
        public Address Address { get; set; }

        [XmlElement(ElementName = "userId", Namespace = "http://schema.broadsoft.com/xsi")]
        public string UserId { get; set; }

        [XmlElement(ElementName = "callType", Namespace = "http://schema.broadsoft.com/xsi")]
        public string CallType { get; set; }
    }

    [XmlRoot(ElementName = "redirection", Namespace = "http://schema.broadsoft.com/xsi")]
    public class Redirection
    {
        [XmlElement(ElementName = "party", Namespace = "http://schema.broadsoft.com/xsi")]
        public Party Party { get; set; }

        [XmlElement(ElementName = "reason", Namespace = "http://schema.broadsoft.com/xsi")]
        public string Reason { get; set; }
    }

    [XmlRoot(ElementName = "redirections", Namespace = "http://schema.broadsoft.com/xsi")]
    public class Redirections
    {
        /// <summary>
        /// Repeated redirection elements become list items in order, so the last element is the
        /// last item.
        /// </summary>
        [XmlElement(ElementName = "redirection", Namespace = "http://schema.broadsoft.com/xsi")]
        public List<Redirection> Redirection { get; set; }
    }

    /// <summary>
    /// Text takes the element's text content: &lt;address countryCode="7"&gt;1234&lt;/address&gt;
    /// gives Text "1234" and CountryCode "7".
    /// </summary>
    [XmlRoot(ElementName = "address", Namespace = "http://schema.broadsoft.com/xsi")]
    public class Address
    {
        /// <summary>
        /// Having no namespace, countryCode binds as an unqualified attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "countryCode")]
        public string CountryCode { get; set; }

        [XmlText()]
        public string Text { get; set; }
    }

    /// <summary>
    /// The other party of the call, whose address text becomes the remote side's original number.
    /// </summary>
    [XmlRoot(ElementName = "remoteParty", Namespace = "http://schema.broadsoft.com/xsi")]
    public class RemoteParty
    {
        [XmlElement(ElementName = "address", Namespace = "http://schema.broadsoft.com/xsi")]
        public Address Address { get; set; }

        [XmlElement(ElementName = "callType", Namespace = "http://schema.broadsoft.com/xsi")]
        public string CallType { get; set; }
    }

    /// <summary>
    /// ConvertToTalkRecording places AddressOfRecord into the recording link path.
    /// </summary>
    [XmlRoot(ElementName = "endpoint", Namespace = "http://schema.broadsoft.com/xsi")]
    public class AccessEndpoint
    {
        [XmlElement(ElementName = "addressOfRecord", Namespace = "http://schema.broadsoft.com/xsi")]
        public string AddressOfRecord { get; set; }

        [XmlAttribute(AttributeName = "type", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string Type { get; set; }
    }
}
