// Stand-in for the analyzer's decoder framework (DecoderISO14443_3): a small working replacement
// of the decoders' base class with only the members that the decoder calls.
namespace DecoderISO14443_3
{
    using System.Collections.Generic;
    using DecodeUtils;
    using DecodeUtils.Enums;
    using DecodeUtils.Events;

    /// <summary>
    /// Base of the contactless decoders: the host hands each captured frame to Decode.
    /// </summary>
    public abstract class CDecoderISO14443_3
    {
        /// <summary>
        /// Frame being decoded.
        /// </summary>
        protected CEvent m_constructedEvent;

        /// <summary>
        /// Type of the last decoded frame.
        /// </summary>
        protected CEventType m_previousEvent;

        /// <summary>
        /// Whether the host should show this decoder's results.
        /// </summary>
        protected bool m_decoderShouldbeDisplayed;

        /// <summary>
        /// Whether the target's last information block asked for chaining.
        /// </summary>
        protected bool ChainingPicc;

        /// <summary>
        /// Whether the reader's last information block asked for chaining.
        /// </summary>
        protected bool ChainingPcd;

        public EProtocol DecoderProtocol { get; set; }

        public bool TimingAnalysisAvailable { get; set; }

        /// <summary>
        /// Forgets the previous frames.
        /// </summary>
        public virtual void Init()
        {
            m_previousEvent = null;
            ChainingPicc = false;
            ChainingPcd = false;
        }

        /// <summary>
        /// Decodes one captured frame; null when the frame is left to other decoders.
        /// </summary>
        public CEvent Decode(CEvent frame)
        {
            m_constructedEvent = frame;
            return DecodeFrame();
        }

        public abstract List<string> GetReaderFrames();

        public abstract List<string> GetCardFrames();

        protected abstract CEvent DecodeFrame();

        /// <summary>
        /// Clears the frame dates kept for timing analysis. This stand-in offers no timing
        /// analysis, so it keeps no dates.
        /// </summary>
        protected void ResetAllDates()
        {
        }

        /// <summary>
        /// Marks a frame that no rule recognised and lists its bytes.
        /// </summary>
        protected CEvent Decode_UNKNOW(CEvent newEvent)
        {
            newEvent.EventType = new CEventType { EventType = CEventType.GetTypeBaseLabel(CEventType.EEventTypeBase.UNKNOWN) };
            m_previousEvent = newEvent.EventType;
            newEvent.ValueNode.Value = newEvent.EventType.EventType;
            for (var i = 0; i < newEvent.NBBytes; i++)
            {
                newEvent.ValueNode.AddChild(newEvent.ValueBytes[i].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);
            }

            return newEvent;
        }

        /// <summary>
        /// Adds the data bytes from offset up to the CRC to node and returns the offset after them.
        /// </summary>
        protected int DecodeDataBlock(CEvent newEvent, CEventNode node, int offset, bool chainingTx, bool chaining)
        {
            while (offset < newEvent.NBBytes - 2)
            {
                node.AddChild(newEvent.ValueBytes[offset].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);
                offset++;
            }

            return offset;
        }
    }
}
