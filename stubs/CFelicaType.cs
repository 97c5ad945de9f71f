// Stand-in for the analyzer's decoder framework (DecoderFeliCa): a small working replacement with
// only the members that the decoder calls.
namespace DecoderFeliCa
{
    using System;
    using DecodeUtils;

    /// <summary>
    /// Event type of a FeliCa frame.
    /// </summary>
    [Serializable()]
    public class CFelicaType : CEventType
    {
        public enum EFelicaType
        {
            PollingRequest,
            PollingResponse
        }

        public CFelicaType(EFelicaType type)
        {
            EventType = GetFelicaTypeLabel(type);
        }

        /// <summary>
        /// Gets the label of a FeliCa frame type.
        /// </summary>
        public static string GetFelicaTypeLabel(EFelicaType type)
        {
            return type == EFelicaType.PollingRequest ? "POLLING_REQ" : "POLLING_RES";
        }
    }
}
