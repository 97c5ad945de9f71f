// Stand-in for the analyzer's decoder framework (DecodeUtils, DecodeUtils.Enums): a small
// working replacement with only the members that the decoder calls.
namespace DecodeUtils
{
    using System;

    /// <summary>
    /// Type of a decoded event, shown to the user through its EventType label.
    /// </summary>
    [Serializable()]
    public class CEventType
    {
        /// <summary>
        /// Generic event types that no protocol decoder names.
        /// </summary>
        public enum EEventTypeBase
        {
            BASE_EVENT,
            UNKNOWN
        }

        public CEventType()
        {
        }

        /// <summary>
        /// Label of the event type.
        /// </summary>
        public string EventType { get; set; }

        /// <summary>
        /// Gets the label of a generic event type.
        /// </summary>
        public static string GetTypeBaseLabel(EEventTypeBase type)
        {
            return type == EEventTypeBase.UNKNOWN ? "Unknown" : "Event";
        }
    }
}

namespace DecodeUtils.Enums
{
    /// <summary>
    /// Who sent a captured frame.
    /// </summary>
    public enum ESender
    {
        Reader,
        Commun,
        Coupler,
        Picc,
        RN,
        Tag,
        Card
    }

    /// <summary>
    /// Status of a decoded event.
    /// </summary>
    public enum EErrorCode
    {
        NoError,
        InvalidLength,
        InvalidPayload,
        BadDateLength,
        CrcError
    }

    /// <summary>
    /// Protocol that decoded an event.
    /// </summary>
    public enum EProtocol
    {
        NFC
    }

    /// <summary>
    /// Whether a node status counts as an error on its event.
    /// </summary>
    public enum ERelevantError
    {
        none,
        error
    }
}
