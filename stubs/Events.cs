// Stand-in for the analyzer's decoder framework (DecodeUtils.Events): a small working replacement
// with only the members that the decoder calls.
namespace DecodeUtils.Events
{
    using System;
    using System.Collections.Generic;
    using DecodeUtils.Enums;

    /// <summary>
    /// A captured frame and what the decoder made of it.
    /// </summary>
    public class CEvent
    {
        /// <summary>
        /// Creates the event of a frame as captured: its sender and bytes, an empty root node and
        /// the base event type.
        /// </summary>
        public CEvent(ESender sender, byte[] valueBytes)
        {
            Direction = sender;
            ValueBytes = valueBytes;
            NBBytes = valueBytes.Length;
            ValueNode = new CEventNode();
            EventType = new CEventType { EventType = CEventType.GetTypeBaseLabel(CEventType.EEventTypeBase.BASE_EVENT) };
        }

        public ESender Direction { get; set; }

        public EProtocol EventProtocol { get; set; }

        /// <summary>
        /// Number of bytes of the frame.
        /// </summary>
        public int NBBytes { get; set; }

        public byte[] ValueBytes { get; set; }

        public CEventType EventType { get; set; }

        /// <summary>
        /// Root of the tree of decoded fields.
        /// </summary>
        public CEventNode ValueNode { get; set; }

        public EErrorCode Status { get; set; }

        /// <summary>
        /// Object linked to the frame during capture.
        /// </summary>
        public object LinkedObject { get; set; }
    }

    /// <summary>
    /// A decoded field and its sub-fields.
    /// </summary>
    public class CEventNode
    {
        private readonly List<CEventNode> m_nodes = new List<CEventNode>();

        public string Value { get; set; }

        /// <summary>
        /// Number of frame bytes the node covers.
        /// </summary>
        public int NBBytes { get; set; }

        public List<CEventNode> Nodes
        {
            get { return m_nodes; }
        }

        public CEventNodeStatus EventNodeStatus { get; set; }

        public CEventNodeType NodeType { get; set; }

        /// <summary>
        /// Appends a child node and returns it.
        /// </summary>
        public CEventNode AddChild(string value, int nbBytes)
        {
            return AddChild(value, null, nbBytes);
        }

        /// <summary>
        /// Appends a child node of the given type and returns it.
        /// </summary>
        public CEventNode AddChild(string value, CEventNodeType type, int nbBytes)
        {
            var child = new CEventNode { Value = value, NodeType = type, NBBytes = nbBytes };
            m_nodes.Add(child);
            return child;
        }
    }

    /// <summary>
    /// Kind of a node.
    /// </summary>
    public class CEventNodeType
    {
        public enum EEventNodeTypeBase
        {
            Data
        }

        public CEventNodeType(EEventNodeTypeBase type)
        {
            Type = type;
        }

        public EEventNodeTypeBase Type { get; private set; }
    }

    /// <summary>
    /// Status that marks a node as faulty.
    /// </summary>
    [Serializable()]
    public class CEventNodeStatus
    {
        /// <summary>
        /// Name of the framework's own status for a wrong CRC.
        /// </summary>
        public const string CrcError = "CRC_ERROR";

        public CEventNodeStatus()
        {
        }

        public string StatusName { get; set; }

        public string StatusDescription { get; set; }

        /// <summary>
        /// Description of one of the framework's own status names, or an empty string.
        /// </summary>
        public string GetBaseDescription(string statusName)
        {
            return statusName == CrcError ? "Invalid CRC: the CRC does not match the frame's bytes" : String.Empty;
        }
    }
}
