// Stand-in for the analyzer's decoder framework (DecoderContactLess): a small working replacement
// with only the members that the decoder calls.
namespace DecoderContactLess
{
    using DecodeUtils.Enums;
    using DecodeUtils.Events;

    /// <summary>
    /// Checks the CRC at the end of a frame and adds its node.
    /// </summary>
    public static class CCRCTools
    {
        public enum ECrcType
        {
            /// <summary>
            /// CRC_A of ISO/IEC 14443-3, low byte first.
            /// </summary>
            Crc16A,

            /// <summary>
            /// FeliCa CRC (CRC-16/CCITT, preset 0), high byte first.
            /// </summary>
            FelicaCrc
        }

        /// <summary>
        /// Checks the CRC of bytes [0, crcIndex) against the two bytes at crcIndex.
        /// </summary>
        public static void AddCrc(CEvent ev, ECrcType type, int crcIndex)
        {
            AddCrc(ev, type, 0, crcIndex);
        }

        /// <summary>
        /// Checks the CRC of bytes [start, crcIndex) against the two bytes at crcIndex, adds a
        /// "CRC" node and marks it and the event on a mismatch.
        /// </summary>
        public static void AddCrc(CEvent ev, ECrcType type, int start, int crcIndex)
        {
            var crc = type == ECrcType.Crc16A ? 0x6363 : 0x0000;
            for (var i = start; i < crcIndex; i++)
            {
                if (type == ECrcType.Crc16A)
                {
                    crc ^= ev.ValueBytes[i];
                    for (var bit = 0; bit < 8; bit++)
                    {
                        crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1;
                    }
                }
                else
                {
                    crc ^= ev.ValueBytes[i] << 8;
                    for (var bit = 0; bit < 8; bit++)
                    {
                        crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
                    }
                }
            }

            var first = type == ECrcType.Crc16A ? crc & 0xFF : crc >> 8;
            var second = type == ECrcType.Crc16A ? crc >> 8 : crc & 0xFF;
            var node = ev.ValueNode.AddChild("CRC: " + ev.ValueBytes[crcIndex].ToString("X2") + " " + ev.ValueBytes[crcIndex + 1].ToString("X2"), 2);
            if (ev.ValueBytes[crcIndex] != first || ev.ValueBytes[crcIndex + 1] != second)
            {
                node.EventNodeStatus = new CEventNodeStatus { StatusName = CEventNodeStatus.CrcError };
                node.EventNodeStatus.StatusDescription = node.EventNodeStatus.GetBaseDescription(CEventNodeStatus.CrcError);
                ev.Status = EErrorCode.CrcError;
            }
        }
    }

    /// <summary>
    /// Helpers for frame bytes that the decoder does not expect.
    /// </summary>
    public static class CFrameTools
    {
        /// <summary>
        /// Lists the bytes from start to the end of the frame as invalid.
        /// </summary>
        public static void InvalidBytes(CEvent ev, int start)
        {
            InvalidBytes(ev, start, ev.NBBytes - start);
        }

        /// <summary>
        /// Lists count bytes from start as invalid and marks the event's payload as invalid.
        /// </summary>
        public static void InvalidBytes(CEvent ev, int start, int count)
        {
            var node = ev.ValueNode.AddChild("Invalid bytes", 0);
            for (var i = start; i < start + count; i++)
            {
                node.AddChild(ev.ValueBytes[i].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);
            }

            ev.Status = EErrorCode.InvalidPayload;
        }
    }

    /// <summary>
    /// Tells the two sides of a contactless exchange apart.
    /// </summary>
    public static class EventTechnology
    {
        /// <summary>
        /// True for a sender on the target side.
        /// </summary>
        public static bool IsCard(ESender sender)
        {
            return sender == ESender.Picc || sender == ESender.Tag || sender == ESender.RN || sender == ESender.Card;
        }
    }
}
