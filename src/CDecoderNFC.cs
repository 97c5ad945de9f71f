/*
 * Decodes one captured NFC frame at a time into a typed event with a tree of labelled fields, on
 * top of the ISO 14443-3 decoder it extends. DecodeFrame reduces the capture direction to Coupler
 * or Picc, and corrects it from the command byte when the frame starts with 0xF0 or with the 0xB2
 * 0x4D pair. It then picks one Decode method from the leading bytes, or from the Waiting flags
 * that the previous initiator frame set. Each Decode method sets EventType, stores it in
 * m_previousEvent for the next frame, adds child nodes and marks bad lengths, payloads and CRCs.
 * The packet-number state in _currentPni and _pniAknowledged carries across DEP frames, so frames
 * must be fed in capture order and Init must run before a new capture.
 */
namespace DecoderNFC
{
    using DecodeUtils;
    using DecodeUtils.Enums;
    using DecodeUtils.Events;
    using DecoderContactLess;
    using DecoderFeliCa;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Decoder for NFC frames.
    /// </summary>
    public class CDecoderNFC : DecoderISO14443_3.CDecoderISO14443_3
    {
        #region Protected fields
        /// <summary>
        /// Flag that specifies if we are waiting for a SENS_RES frame.
        /// </summary>
        protected bool WaitingForSensRes;

        /// <summary>
        /// Flag that specifies if we are waiting for a NFCID frame.
        /// </summary>
        protected bool WaitingForNfcid;

        /// <summary>
        /// Flag that specifies if we are waiting for a SEL_RES frame.
        /// </summary>
        protected bool WaitingForSelRes;

        /// <summary>
        /// Flag that specifies if we are waiting for a POLLING_RESP frame.
        /// </summary>
        protected bool WaitingForPollingResp;

        #endregion

        #region Private fields

        /// <summary>
        /// Current PNI to check for each initiator DEP_REQ.
        /// </summary>
        private int _currentPni;

        /// <summary>
        /// Flag that specifies if the current PNI has been acknowledged.
        /// </summary>
        private bool _pniAknowledged;

        #endregion Private fields

        #region Public methods

        /// <summary>
        /// Initializes a new instance of the <see cref="CDecoderNFC"/> class.
        /// </summary>
        public CDecoderNFC()
        {
            // poke member coming from base class
            DecoderProtocol = EProtocol.NFC;
            // Set in the constructor so every instance reports NFC before any frame is decoded.
            TimingAnalysisAvailable = false;
        }

        #endregion Public methods

        #region Protected methods

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Init()
        {
            base.Init();
            // -1 means no DEP_REQ has been seen yet, so CheckPni requires the first initiator
            // information PDU to carry PNI 0.
            _currentPni = -1;
            // Clears any expectation left over from an earlier capture; otherwise the first target
            // frame could be routed to a response decoder such as DecodeSENS_RES.
            ResetWaitingForResponses();
            ResetAllDates();
        }

        /// <summary>
        /// Reset decoder state machine
        /// </summary>
        protected virtual void ResetWaitingForResponses()
        {
            // DecodeFrame calls this on every Coupler frame before dispatching it, so a response
            // flag lasts only until the next initiator frame. The request decoder that handles
            // that frame sets its own flag again afterwards.
            WaitingForSensRes = false;
            WaitingForNfcid = false;
            WaitingForSelRes = false;
            WaitingForPollingResp = false;
        }

        /// <summary>
        /// Call by 'Decode' method of base class.
        /// Eventually decode the current frame.
        /// </summary>
        protected override CEvent DecodeFrame()
        {
            // No frame has been built by the base class, so there is nothing to decode and no
            // event is produced.
            if (m_constructedEvent == null)
            {
                return null;
            }

            // because we cannot discriminate NFC frame and Felica frame
            // there is no need to execute the decoder for them
            var newEvent = m_constructedEvent;
            var sender = newEvent.Direction;

            // Frames from any other sender value produce no event from this decoder.
            if (!IsSenderKnown(sender))
            {
                return null;
            }

            // Reader, Commun and Coupler all count as the initiator; every other known sender (RN,
            // Tag, Picc) counts as the target.
            if (sender == ESender.Reader || sender == ESender.Commun || sender == ESender.Coupler)
            {
                sender = ESender.Coupler;
            }
            else
            {
                sender = ESender.Picc;
            }

            if (sender != ESender.Coupler && sender != ESender.Picc)
            {
                return null;
            }

            newEvent.EventProtocol = DecoderProtocol;

            // Position just before the two command bytes, which are read at 1 + offset and 2 +
            // offset. With a one-byte lead the command sits at indexes 2 and 3, after the lead
            // byte and LEN. With the two-byte 0xB2 0x4D lead it moves to indexes 3 and 4.
            var offset = 1;

            // Frames that start with 0xB2 0x4D carry LEN at index 2 and the first command byte at
            // index 3. 0xD4 or 0x00 there makes the frame the initiator's, and 0xD5 or 0x01 the
            // target's, whatever the capture direction said. Any other value keeps the mapped
            // sender.
            if (newEvent.NBBytes > 4 && newEvent.ValueBytes[0] == 0xB2 && newEvent.ValueBytes[1] == 0x4D)
            {
                if (newEvent.ValueBytes[3] == 0xD4 || newEvent.ValueBytes[3] == 0x00)
                {
                    sender = ESender.Coupler;
                }
                else if (newEvent.ValueBytes[3] == 0xD5 || newEvent.ValueBytes[3] == 0x01)
                {
                    sender = ESender.Picc;
                }

                offset = 2;
            }
            else if (newEvent.NBBytes > 3 && newEvent.ValueBytes[0] == 0xF0)
            {
                if (newEvent.ValueBytes[2] == 0xD4 || newEvent.ValueBytes[2] == 0x00)
                {
                    sender = ESender.Coupler;
                }
                else if (newEvent.ValueBytes[2] == 0xD5 || newEvent.ValueBytes[2] == 0x01)
                {
                    sender = ESender.Picc;
                }
            }

            // Written back so that DecodeDataExchangeProtocol, DecodeDeselect and DecodeRelease,
            // which choose REQ or RES from Direction, see the corrected sender.
            newEvent.Direction = sender;

            // Read without a length check, so this assumes the event holds at least one byte.
            int firstByte = newEvent.ValueBytes[0];
            if (sender == ESender.Coupler)
            {
                // Must run before the dispatch below: the request decoder chosen next sets the one
                // flag that its response needs, and a stale flag from an older exchange must not
                // survive.
                ResetWaitingForResponses();
            }

            // The order of these tests matters. The Waiting checks come before the transport-frame
            // patterns, so a target frame right after SENS_REQ, SDD_REQ or SEL_REQ is decoded as
            // the expected response whatever its bytes are. The short requests need exactly one
            // byte: 0x26 is SENS_REQ and 0x52 is ALL_REQ.
            if (firstByte == 0x26 && sender == ESender.Coupler && newEvent.NBBytes == 1)
            {
                newEvent = DecodeSENS_REQ(newEvent);
            }
            else if (WaitingForSensRes && sender == ESender.Picc)
            {
                newEvent = DecodeSENS_RES(newEvent);
            }
            else if (firstByte == 0x52 && sender == ESender.Coupler && newEvent.NBBytes == 1)
            {
                newEvent = DecodeALL_REQ(newEvent);
            }
            else if ((firstByte == 0x93 || firstByte == 0x95 || firstByte == 0x97) && sender == ESender.Coupler)
            {
                // 0x93, 0x95 and 0x97 from the initiator are decoded as SDD_REQ or SEL_REQ at any
                // length; DecodeSDD_OR_SEL_REQ tells the two apart by the second byte.
                newEvent = DecodeSDD_OR_SEL_REQ(newEvent);
            }
            else if (WaitingForNfcid && sender == ESender.Picc)
            {
                newEvent = DecodeNFCID(newEvent);
            }
            else if (WaitingForSelRes && sender == ESender.Picc)
            {
                newEvent = DecodeSEL_RES(newEvent);
            }
            else if (newEvent.NBBytes == 4 && firstByte == 0x50 && newEvent.ValueBytes[1] == 0x00 && sender == ESender.Coupler)
            {
                newEvent = DecodeSLP_REQ(newEvent);
            }
            else if (newEvent.NBBytes == 10 && newEvent.ValueBytes[3] == 0x00 && newEvent.ValueBytes[4] == 0xFF && newEvent.ValueBytes[5] == 0xFF && sender == ESender.Coupler)
            {
                newEvent = DecodePollingRequest(newEvent);
            }
            else if (WaitingForPollingResp && sender == ESender.Picc && newEvent.NBBytes > 3)
            {
                newEvent = DecodePollingResponse(newEvent);
            }
            // Protocol decoding
            else if (newEvent.NBBytes > 3 + offset && newEvent.ValueBytes[1 + offset] == 0xD4 && newEvent.ValueBytes[2 + offset] == 0x00)
            {
                newEvent = DecodeAttributeRequest(newEvent); // ATR_REQ
            }
            else if (newEvent.NBBytes > 3 + offset && newEvent.ValueBytes[1 + offset] == 0xD5 && newEvent.ValueBytes[2 + offset] == 0x01)
            {
                newEvent = DecodeAttributeResponse(newEvent); // ATR_RES
            }
            else if (newEvent.NBBytes > 3 + offset && newEvent.ValueBytes[1 + offset] == 0xD4 && newEvent.ValueBytes[2 + offset] == 0x02)
            {
                newEvent = DecodeWakeupRequest(newEvent); // WUP_REQ
            }
            else if (newEvent.NBBytes > 3 + offset && newEvent.ValueBytes[1 + offset] == 0xD5 && newEvent.ValueBytes[2 + offset] == 0x03)
            {
                newEvent = DecodeWakeupResponse(newEvent); // WUP_RES
            }
            else if (newEvent.NBBytes > 3 + offset && newEvent.ValueBytes[1 + offset] == 0xD4 && newEvent.ValueBytes[2 + offset] == 0x04)
            {
                newEvent = DecodeParameterSelectionRequest(newEvent); // PSL_REQ
            }
            else if (newEvent.NBBytes > 3 + offset && newEvent.ValueBytes[1 + offset] == 0xD5 && newEvent.ValueBytes[2 + offset] == 0x05)
            {
                newEvent = DecodeParameterSelectionResponse(newEvent); // PSL_RES
            }
            else if (newEvent.NBBytes > 3 + offset && newEvent.ValueBytes[1 + offset] == 0xD4 && newEvent.ValueBytes[2 + offset] == 0x06)
            {
                // DEP_REQ and DEP_RES share one decoder; the PFB byte and Direction decide the
                // final event type.
                newEvent = DecodeDataExchangeProtocol(newEvent);
            }
            else if (newEvent.NBBytes > 4 && newEvent.ValueBytes[1 + offset] == 0xD5 && newEvent.ValueBytes[2 + offset] == 0x07)
            {
                newEvent = DecodeDataExchangeProtocol(newEvent); // DEP_RES
            }
            else if (newEvent.NBBytes > 3 + offset && newEvent.ValueBytes[1 + offset] == 0xD4 && newEvent.ValueBytes[2 + offset] == 0x08)
            {
                newEvent = DecodeDeselect(newEvent); // DSL_REQ
            }
            else if (newEvent.NBBytes > 3 + offset && newEvent.ValueBytes[1 + offset] == 0xD5 && newEvent.ValueBytes[2 + offset] == 0x09)
            {
                newEvent = DecodeDeselect(newEvent); // DSL_RES
            }
            else if (newEvent.NBBytes > 3 + offset && newEvent.ValueBytes[1 + offset] == 0xD4 && newEvent.ValueBytes[2 + offset] == 0x0a)
            {
                newEvent = DecodeRelease(newEvent); // RLS_REQ
            }
            else if (newEvent.NBBytes > 3 + offset && newEvent.ValueBytes[1 + offset] == 0xD5 && newEvent.ValueBytes[2 + offset] == 0x0B)
            {
                newEvent = DecodeRelease(newEvent); // RLS_RES
            }
            else
            {
                // Anything that matches no pattern is handed to the base class's unknown-frame
                // decoding.
                newEvent = Decode_UNKNOW(newEvent);
            }

            // Cleared before the event is returned.
            newEvent.LinkedObject = null; // don't need this object anymore

            return newEvent;
        }

        /// <summary>
        /// Decodes the SENS_REQ.
        /// </summary>
        /// <returns>The altered frame</returns>
        protected CEvent DecodeSENS_REQ(CEvent newEvent)
        {
            newEvent.EventType = new CNFCType(CNFCType.ENFCType.SENS_REQ);
            // DecodeFrame does not read this; DecodeAttributeResponse compares it against ATR_REQ.
            m_previousEvent = newEvent.EventType; // for next frame
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            // DecodeFrame only sends one-byte frames here; the length checks keep the method
            // usable for other lengths.
            if (newEvent.NBBytes > 0)
            {
                var strHexa = "SENS_REQ: " + newEvent.ValueBytes[0].ToString("X2");
                newEvent.ValueNode.AddChild(strHexa, 0);
            }

            // Bytes after the single command byte are marked invalid by CFrameTools.
            if (newEvent.NBBytes > 1)
            {
                CFrameTools.InvalidBytes(newEvent, 1);
            }

            // DecodeFrame has already cleared every flag for this initiator frame, so this is the
            // only expectation left. The next target frame is decoded as SENS_RES.
            WaitingForSensRes = true;
            return newEvent;
        }

        #endregion Protected methods

        #region Internal methods

        /// <summary>
        /// Decodes a SENS_RES.
        /// </summary>
        /// <returns>The altered frame</returns>
        internal CEvent DecodeSENS_RES(CEvent newEvent)
        {
            newEvent.EventType = new CNFCType(CNFCType.ENFCType.SENS_RES);
            m_previousEvent = newEvent.EventType; // for next frame
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            if (newEvent.NBBytes > 1)
            {
                // Byte 1 is printed before byte 0.
                var strHexa = "SENS_RES: " + newEvent.ValueBytes[1].ToString("X2") + " " + newEvent.ValueBytes[0].ToString("X2");
                newEvent.ValueNode.AddChild(strHexa, 0);
            }

            if (newEvent.NBBytes > 0)
            {
                // The low five bits of byte 0 are single-device detection only when exactly one
                // bit is set. For example, 0x44 & 0x1F = 0x04, which is printed as 4. A value of
                // zero or one with several bits set counts as anticollision.
                var tmp = (byte)(newEvent.ValueBytes[0] & 0x1F);
                string strFormatted;
                if (tmp == 0x10 || tmp == 0x08 || tmp == 0x04 || tmp == 0x02 || tmp == 0x01)
                {
                    strFormatted = "Bit frame Single Device Detection: " + tmp;
                }
                else
                {
                    strFormatted = "Bit frame Anticollision: " + tmp;
                }

                // The top two bits give the NFCID1 size. For 0x44, 0x44 & 0xC0 = 0x40, shifted
                // right by 6 gives 1, which is double. The value 3 is RFU.
                tmp = (byte)(newEvent.ValueBytes[0] & 0xC0);
                tmp = (byte)(tmp >> 6);
                string strFormatted2;
                if (tmp == 0x00)
                {
                    strFormatted2 = "NFCID1 size: single";
                }
                else if (tmp == 0x01)
                {
                    strFormatted2 = "NFCID1 size: double";
                }
                else if (tmp == 0x02)
                {
                    strFormatted2 = "NFCID1 size: triple";
                }
                else
                {
                    strFormatted2 = "NFCID1 size: RFU";
                }

                newEvent.ValueNode.AddChild(strFormatted, 0);
                newEvent.ValueNode.AddChild(strFormatted2, 0);
            }

            if (newEvent.NBBytes > 1)
            {
                // Only the low nibble of byte 1 is shown, printed in decimal.
                var strFormatted3 = "Proprietary: " + (newEvent.ValueBytes[1] & 0x0F);
                newEvent.ValueNode.AddChild(strFormatted3, 0);
            }
            else
            {
                // A response of fewer than two bytes is marked too short, even when its first byte
                // was decoded above.
                newEvent.Status = EErrorCode.InvalidLength;
            }

            if (newEvent.NBBytes > 2)
            {
                // Bytes from index 2 onward are marked invalid.
                CFrameTools.InvalidBytes(newEvent, 2);
            }

            // Cleared so that a further target frame is not decoded as SENS_RES again.
            WaitingForSensRes = false;
            return newEvent;
        }

        /// <summary>
        /// Decodes the ALL_REQ.
        /// </summary>
        /// <returns>The altered frame</returns>
        protected CEvent DecodeALL_REQ(CEvent newEvent)
        {
            newEvent.EventType = new CNFCType(CNFCType.ENFCType.ALL_REQ);
            m_previousEvent = newEvent.EventType; // for next frame
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            // Reads byte 0 without a length check; DecodeFrame only sends one-byte frames here.
            var strHexa = "ALL_REQ: " + newEvent.ValueBytes[0].ToString("X2");
            newEvent.ValueNode.AddChild(strHexa, 0);

            if (newEvent.NBBytes > 1)
            {
                CFrameTools.InvalidBytes(newEvent, 1);
            }

            // ALL_REQ uses the same expectation as SENS_REQ, so its answer is decoded by
            // DecodeSENS_RES.
            WaitingForSensRes = true;
            return newEvent;
        }

        /// <summary>
        /// Decodes the SDD_REQ.
        /// </summary>
        /// <returns>The altered frame</returns>
        protected CEvent DecodeSDD_OR_SEL_REQ(CEvent newEvent)
        {
            if (newEvent.NBBytes > 0)
            {
                // The first byte picks cascade level 1, 2 or 3. Any other value adds no SEL_CMD
                // node.
                if (newEvent.ValueBytes[0] == 0x93)
                {
                    var strHexa = "SEL_CMD: " + newEvent.ValueBytes[0].ToString("X2") + " (Select cascade level 1)";
                    newEvent.ValueNode.AddChild(strHexa, 1);
                }
                else if (newEvent.ValueBytes[0] == 0x95)
                {
                    var strHexa = "SEL_CMD: " + newEvent.ValueBytes[0].ToString("X2") + " (Select cascade level 2)";
                    newEvent.ValueNode.AddChild(strHexa, 1);
                }
                else if (newEvent.ValueBytes[0] == 0x97)
                {
                    var strHexa = "SEL_CMD: " + newEvent.ValueBytes[0].ToString("X2") + " (Select cascade level 3)";
                    newEvent.ValueNode.AddChild(strHexa, 1);
                }
            }

            if (newEvent.NBBytes > 1)
            {
                // SEL_PAR splits into a high nibble, the number of whole bytes sent including
                // SEL_CMD and SEL_PAR, and a low nibble, the number of extra bits.
                var selPar = newEvent.ValueBytes[1];
                var byteCount = (byte)(selPar >> 4);
                var bitCount = (byte)(selPar & 0x0F);

                var strHexa = "SEL_PAR: " + selPar.ToString("X2");
                var nodeParity = newEvent.ValueNode.AddChild(strHexa, 1);
                nodeParity.AddChild("Byte count: " + byteCount, 0);
                nodeParity.AddChild("Bit  count: " + bitCount, 0);

                // 0x70 means seven whole bytes and no extra bits, which is a full select. The
                // layout is SEL_CMD, SEL_PAR, four NFCID1 bytes, BCC and two CRC bytes, nine bytes
                // in all.
                if (selPar == 0x70)
                {
                    // SEL_REQ
                    newEvent.EventType = new CNFCType(CNFCType.ENFCType.SEL_REQ);
                    m_previousEvent = newEvent.EventType; // for next frame
                    newEvent.ValueNode.Value = newEvent.EventType.EventType;

                    if (newEvent.NBBytes > 2)
                    {
                        // A first NFCID1 byte of 0x08 is labelled as dynamically generated.
                        if (newEvent.ValueBytes[2] == 0x08)
                        {
                            newEvent.ValueNode.AddChild("NFCID1-0: " + string.Format("{0:X2}", newEvent.ValueBytes[2]) + " (dynamically generated)", 1);
                        }
                        else
                        {
                            newEvent.ValueNode.AddChild("NFCID1-0: " + string.Format("{0:X2}", newEvent.ValueBytes[2]), 1);
                        }
                    }

                    if (newEvent.NBBytes > 3)
                    {
                        newEvent.ValueNode.AddChild("NFCID1-1: " + string.Format("{0:X2}", newEvent.ValueBytes[3]), 1);
                    }

                    if (newEvent.NBBytes > 4)
                    {
                        newEvent.ValueNode.AddChild("NFCID1-2: " + string.Format("{0:X2}", newEvent.ValueBytes[4]), 1);
                    }

                    if (newEvent.NBBytes > 5)
                    {
                        newEvent.ValueNode.AddChild("NFCID1-3: " + string.Format("{0:X2}", newEvent.ValueBytes[5]), 1);
                    }

                    if (newEvent.NBBytes > 6)
                    {
                        newEvent.ValueNode.AddChild("BCC: " + string.Format("{0:X2}", newEvent.ValueBytes[6]), 1);
                    }

                    // The CRC is only added when both CRC bytes, at indexes 7 and 8, are present.
                    if (newEvent.NBBytes > 8)
                    {
                        CCRCTools.AddCrc(newEvent, CCRCTools.ECrcType.Crc16A, 7);
                    }

                    // Exactly nine bytes is valid. Fewer is InvalidLength. More is InvalidPayload,
                    // with bytes from index 9 on marked invalid.
                    if (newEvent.NBBytes < 9)
                    {
                        newEvent.Status = EErrorCode.InvalidLength;
                    }
                    else if (newEvent.NBBytes > 9)
                    {
                        newEvent.Status = EErrorCode.InvalidPayload;
                        CFrameTools.InvalidBytes(newEvent, 9);
                    }

                    // The next target frame is decoded as SEL_RES.
                    WaitingForSelRes = true;
                }
                else
                {
                    // SDD_REQ
                    newEvent.EventType = new CNFCType(CNFCType.ENFCType.SDD_REQ);
                    m_previousEvent = newEvent.EventType; // for next frame
                    newEvent.ValueNode.Value = newEvent.EventType.EventType;

                    // Total bits the initiator sent. For example, SEL_PAR 0x25 gives 2 × 8 + 5 =
                    // 21. Values outside 16 to 56 get BadDateLength.
                    var sizeBits = byteCount * 8 + bitCount;
                    if (sizeBits < 16 || sizeBits > 56)
                    {
                        newEvent.Status = EErrorCode.BadDateLength;
                    }

                    // Partial bits occupy one more byte. For 0x25 the bytes are 2 + 1 = 3, which
                    // is SEL_CMD, SEL_PAR and one partial NFCID byte.
                    int expectedSize = byteCount;
                    if (bitCount > 0)
                    {
                        expectedSize++;
                    }

                    // Limited to the bytes actually captured, so a short frame never reads past
                    // its end.
                    int j = expectedSize;
                    if (newEvent.NBBytes < j)
                    {
                        j = newEvent.NBBytes;
                    }

                    // NVB >= 0x20 (2 bytes minimum for NVB)
                    if (j > 2)
                    {
                        var nodeID = newEvent.ValueNode.AddChild("NFCID bytes (requested)", 0);
                        for (var i2 = 2; i2 < j; i2++)
                        {
                            nodeID.AddChild(newEvent.ValueBytes[i2].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);
                        }
                    }

                    // Any difference between the captured length and the length SEL_PAR announces
                    // gives InvalidPayload. When the frame is longer, the surplus is also marked
                    // invalid.
                    if (newEvent.NBBytes > expectedSize)
                    {
                        CFrameTools.InvalidBytes(newEvent, expectedSize);
                        newEvent.Status = EErrorCode.InvalidPayload;
                    }
                    else if (newEvent.NBBytes < expectedSize)
                    {
                        newEvent.Status = EErrorCode.InvalidPayload;
                    }

                    // The next target frame is decoded as an NFCID by DecodeNFCID.
                    WaitingForNfcid = true;
                }
            }

            // An empty frame sets no event type and is marked too short.
            if (newEvent.NBBytes < 1)
            {
                newEvent.Status = EErrorCode.InvalidLength;
            }

            return newEvent;
        }

        /// <summary>
        /// Decodes the NFCID.
        /// </summary>
        /// <returns>The altered frame</returns>
        protected CEvent DecodeNFCID(CEvent newEvent)
        {
            newEvent.EventType = new CNFCType(CNFCType.ENFCType.NFCID1);
            m_previousEvent = newEvent.EventType; // for next frame
            newEvent.ValueNode.Value = newEvent.EventType.EventType;
            // Up to four NFCID1 bytes followed by BCC are labelled by position. The response is
            // not checked for a CRC here.
            if (newEvent.NBBytes >= 1)
            {
                if (newEvent.ValueBytes[0] == 0x08)
                {
                    newEvent.ValueNode.AddChild("NFCID1-0: " + string.Format("{0:X2}", newEvent.ValueBytes[0]) + " (dynamically generated)", 1);
                }
                else
                {
                    newEvent.ValueNode.AddChild("NFCID1-0: " + string.Format("{0:X2}", newEvent.ValueBytes[0]), 1);
                }
            }

            if (newEvent.NBBytes >= 2)
            {
                newEvent.ValueNode.AddChild("NFCID1-1: " + string.Format("{0:X2}", newEvent.ValueBytes[1]), 1);
            }

            if (newEvent.NBBytes >= 3)
            {
                newEvent.ValueNode.AddChild("NFCID1-2: " + string.Format("{0:X2}", newEvent.ValueBytes[2]), 1);
            }

            if (newEvent.NBBytes >= 4)
            {
                newEvent.ValueNode.AddChild("NFCID1-3: " + string.Format("{0:X2}", newEvent.ValueBytes[3]), 1);
            }

            if (newEvent.NBBytes >= 5)
            {
                newEvent.ValueNode.AddChild("BCC: " + string.Format("{0:X2}", newEvent.ValueBytes[4]), 1);
            }

            // Bytes after the BCC, from index 5 on, are marked invalid.
            if (newEvent.NBBytes > 5)
            {
                CFrameTools.InvalidBytes(newEvent, 5);
            }

            // Cleared so that only the first target frame after SDD_REQ is read as an NFCID.
            WaitingForNfcid = false;
            return newEvent;
        }

        /// <summary>
        /// Decodes the SEL_RES.
        /// </summary>
        /// <returns>The altered frame</returns>
        internal CEvent DecodeSEL_RES(CEvent newEvent)
        {
            newEvent.EventType = new CNFCType(CNFCType.ENFCType.SEL_RES);
            m_previousEvent = newEvent.EventType; // for next frame
            newEvent.ValueNode.Value = newEvent.EventType.EventType;
            // Read without a length check; DecodeFrame sends the first target frame after SEL_REQ
            // here.
            var selRes = newEvent.ValueBytes[0];

            // The child label starts with the node's value, which is the SEL_RES type label set
            // just above.
            newEvent.ValueNode.AddChild((newEvent.ValueNode.Value) + ": " + selRes.ToString("X2"), 1);
            // Bit 0x04 set means another cascade level follows. Only when it is clear is bit 0x40
            // checked.
            if ((selRes & 4) == 0)
            {
                newEvent.ValueNode.AddChild("NFCID1 complete", 0);
                // Bit 0x40 decides NFC transport compliance and sets the base class's
                // m_decoderShouldbeDisplayed. An incomplete NFCID1 leaves that flag as it was.
                if ((selRes & 64) == 0)
                {
                    newEvent.ValueNode.AddChild("Target not compliant with NFC Transport", 0);
                    m_decoderShouldbeDisplayed = false;
                }
                else
                {
                    newEvent.ValueNode.AddChild("Target compliant with NFC Transport", 0);
                    m_decoderShouldbeDisplayed = true;
                }
            }
            else
            {
                newEvent.ValueNode.AddChild("NFCID1 not complete", 0);
            }

            // With more than two bytes, the last two are taken as the CRC. Anything between the
            // SEL_RES byte and the CRC is marked invalid: for a five-byte frame the call passes 1
            // and 2, and indexes 1 and 2 lie between them. A three-byte frame only gets its CRC.
            if (newEvent.NBBytes > 2)
            {
                if (newEvent.NBBytes > 3)
                {
                    // SEL_RES
                    CFrameTools.InvalidBytes(newEvent, 1, newEvent.NBBytes - 2 - 1);
                }

                // SEL_RES
                CCRCTools.AddCrc(newEvent, CCRCTools.ECrcType.Crc16A, newEvent.NBBytes - 2);
            }

            // Cleared so that only one target frame is read as SEL_RES.
            WaitingForSelRes = false;
            return newEvent;
        }

        /// <summary>
        /// Decodes the SLP_REQ.
        /// </summary>
        /// <returns>The altered frame</returns>
        protected CEvent DecodeSLP_REQ(CEvent newEvent)
        {
            newEvent.EventType = new CNFCType(CNFCType.ENFCType.SLP_REQ);
            m_previousEvent = newEvent.EventType; // for next frame
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            // Both bytes are read without a length check; DecodeFrame only sends four-byte frames
            // here.
            var strFormatted = newEvent.ValueBytes[0].ToString("X2") + " " + newEvent.ValueBytes[1].ToString("X2");
            newEvent.ValueNode.AddChild(newEvent.ValueNode.Value + ": " + strFormatted, 2);

            // The CRC is taken from the last two bytes, indexes 2 and 3 of the four-byte frame.
            CCRCTools.AddCrc(newEvent, CCRCTools.ECrcType.Crc16A, newEvent.NBBytes - 2); // CRC

            return newEvent;
        }

        /// <summary>
        /// Decodes the POLLING_REQ.
        /// </summary>
        /// <returns>The altered frame</returns>
        protected CEvent DecodePollingRequest(CEvent newEvent)
        {
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.PollingRequest);
            m_previousEvent = newEvent.EventType; // for next frame
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            // Widens the decoded node's byte span to cover the two lead bytes before LEN.
            newEvent.ValueNode.NBBytes += 2; // preamble

            var lenByte = newEvent.ValueBytes[2];

            // LEN must equal the frame length minus the two lead bytes and the two CRC bytes. For
            // the ten-byte request, LEN must be 6, covering indexes 2 to 7.
            if (lenByte != newEvent.NBBytes - 2 - 2) // preamble and CRC
            {
                newEvent.Status = EErrorCode.InvalidPayload;
            }

            newEvent.ValueNode.AddChild("LEN: " + newEvent.ValueBytes[2].ToString("X2") + " (" + lenByte + " bytes)", 1);

            var nodePayload = newEvent.ValueNode.AddChild("Payload", 0);
            // Fixed indexes are safe only because DecodeFrame requires exactly ten bytes. Indexes
            // 3 to 6 are listed as raw payload and index 7 as TSN.
            nodePayload.AddChild(newEvent.ValueBytes[3].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);
            nodePayload.AddChild(newEvent.ValueBytes[4].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);
            nodePayload.AddChild(newEvent.ValueBytes[5].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);
            nodePayload.AddChild(newEvent.ValueBytes[6].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);
            nodePayload.AddChild("TSN: " + newEvent.ValueBytes[7].ToString("X2"), 1);

            // FeliCa CRC, called with start 2 and end NBBytes - 2, after the two lead bytes.
            CCRCTools.AddCrc(newEvent, CCRCTools.ECrcType.FelicaCrc, 2, newEvent.NBBytes - 2);

            // DecodeFrame has already cleared the other flags for this initiator frame. The next
            // target frame longer than three bytes is decoded as a polling response.
            WaitingForPollingResp = true;

            return newEvent;
        }

        /// <summary>
        ///  Decodes the POLLING_RESP.
        /// </summary>
        /// <returns>The altered frame</returns>
        protected internal CEvent DecodePollingResponse(CEvent newEvent)
        {
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.PollingResponse);
            m_previousEvent = newEvent.EventType; // for next frame
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            newEvent.ValueNode.NBBytes += 2; // preamble

            // The same LEN rule as the request: a 22-byte response must carry LEN 18.
            var lenByte = newEvent.ValueBytes[2];

            if (lenByte != newEvent.NBBytes - 2 - 2) // preamble and CRC
            {
                newEvent.Status = EErrorCode.InvalidPayload;
            }

            newEvent.ValueNode.AddChild("LEN: " + newEvent.ValueBytes[2].ToString("X2") + " (" + lenByte + " bytes)", 1);

            var nodePayload = newEvent.ValueNode.AddChild("Payload", 0);
            // The byte at index 3 is shown as raw payload before NFCID2.
            nodePayload.AddChild(newEvent.ValueBytes[3].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);

            var nodeId = nodePayload.AddChild("NFCID2", 0);
            // Indexes 4 to 11 hold NFCID2 and 12 to 19 the PAD. Both stop at the CRC, and a
            // response that ends before the PAD does is marked too short.
            for (var i = 4; i < 12 && i < newEvent.NBBytes - 2; i++)
            {
                nodeId.AddChild(newEvent.ValueBytes[i].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);
            }

            var nodePad = nodePayload.AddChild("PAD", 0);
            for (var i = 12; i < 20 && i < newEvent.NBBytes - 2; i++)
            {
                nodePad.AddChild(newEvent.ValueBytes[i].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);
            }

            // A full response is 22 bytes: two lead bytes, LEN, one byte at index 3, eight NFCID2
            // bytes, eight PAD bytes and two CRC bytes. Longer frames list indexes 20 up to the
            // CRC as invalid; shorter ones are marked too short.
            if (newEvent.NBBytes > 22)
            {
                newEvent.Status = EErrorCode.InvalidPayload;

                var nodeInvalid = newEvent.ValueNode.AddChild("Invalid bytes", 0);
                for (var j = 20; j < newEvent.NBBytes - 2; j++)
                {
                    nodeInvalid.AddChild(newEvent.ValueBytes[j].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);
                }
            }
            else if (newEvent.NBBytes < 22)
            {
                newEvent.Status = EErrorCode.InvalidLength;
            }

            CCRCTools.AddCrc(newEvent, CCRCTools.ECrcType.FelicaCrc, 2, newEvent.NBBytes - 2);

            // Cleared so that a later target frame is not taken as another polling response.
            WaitingForPollingResp = false;
            return newEvent;
        }

        /// <summary>
        /// Decodes the ATTR_REQ.
        /// </summary>
        /// <returns>The altered frame</returns>
        protected CEvent DecodeAttributeRequest(CEvent newEvent)
        {
            newEvent.EventType = new CNFCType(CNFCType.ENFCType.ATR_REQ);
            m_previousEvent = newEvent.EventType; // for next frame
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            // Index of the first NFCID3i byte when there is one lead byte: the lead byte at 0, LEN
            // at 1, CMD at 2 and 3, data from 4. The 0xB2 0x4D lead shifts all of these by one.
            // The LEN byte always sits at offset - 3.
            byte offset = 4; // Start data offset

            // Parse length
            int lenTransportFrame;

            var gbPresent = false;
            // Widens the node's byte span by one for the lead byte, and by one more below for the
            // second lead byte.
            newEvent.ValueNode.NBBytes += 1; // preamble

            if (newEvent.ValueBytes[0] == 0xB2 && newEvent.ValueBytes[1] == 0x4D)
            {
                offset = 5;
                newEvent.ValueNode.NBBytes += 1; // 2nd byte of preamble

                lenTransportFrame = newEvent.ValueBytes[2];
            }
            else
            {
                lenTransportFrame = newEvent.ValueBytes[1];
            }

            // Len byte
            int offSet = offset;
            newEvent.ValueNode.AddChild("LEN: " + lenTransportFrame.ToString("X2") + " (" + lenTransportFrame + " bytes)", 1);

            // The two command bytes always sit just before the data start.
            newEvent.ValueNode.AddChild("CMD: " + newEvent.ValueBytes[offSet - 2].ToString("X2") + " " + newEvent.ValueBytes[offSet - 1].ToString("X2"), 2);

            var nodeNFCID = newEvent.ValueNode.AddChild("NFCID3i", 0);

            // Reads up to ten NFCID3i bytes but stops before the last two bytes, which are the
            // CRC.
            while (offSet < offset + 10 && offSet < newEvent.NBBytes - 2)
            {
                nodeNFCID.AddChild(newEvent.ValueBytes[offSet].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);
                offSet++;
            }

            // Fewer than ten NFCID3i bytes before the CRC marks the frame too short.
            if (offSet < offset + 10)
            {
                newEvent.Status = EErrorCode.InvalidLength;
            }

            // DIDi, BSi, BRi and PPi follow in that order. Each byte missing before the CRC sets
            // InvalidLength and the later fields are still tried.
            if (offSet < newEvent.NBBytes - 2)
            {
                newEvent.ValueNode.AddChild("DIDi: " + newEvent.ValueBytes[offSet++].ToString("X2"), 1);

                if (offSet < newEvent.NBBytes - 2)
                {
                    var val2Parse = newEvent.ValueBytes[offSet++];
                    var nodeTemp = newEvent.ValueNode.AddChild("DSi: " + val2Parse.ToString("X2"), 1);

                    // Bits 0 to 3 each flag one supported divisor: bit 0 for 8, bit 1 for 16, bit
                    // 2 for 32 and bit 3 for 64. Several may be listed at once. The node is
                    // labelled DSi.
                    if ((val2Parse & 0x01) == 1)
                    {
                        nodeTemp.AddChild("DSi = 8 supported", 0);
                    }

                    if ((val2Parse & 0x02) == 2)
                    {
                        nodeTemp.AddChild("DSi = 16 supported", 0);
                    }

                    if ((val2Parse & 0x04) == 4)
                    {
                        nodeTemp.AddChild("DSi = 32 supported", 0);
                    }

                    if ((val2Parse & 0x08) == 8)
                    {
                        nodeTemp.AddChild("DSi = 64 supported", 0);
                    }
                }
                else
                {
                    newEvent.Status = EErrorCode.InvalidLength;
                }

                if (offSet < newEvent.NBBytes - 2)
                {
                    var val2Parse = newEvent.ValueBytes[offSet++];
                    var nodeTemp = newEvent.ValueNode.AddChild("DRi: " + val2Parse.ToString("X2"), 1);

                    // Same bit layout as the byte before, labelled DRi.
                    if ((val2Parse & 0x01) == 1)
                    {
                        nodeTemp.AddChild("DRi = 8 supported", 0);
                    }

                    if ((val2Parse & 0x02) == 2)
                    {
                        nodeTemp.AddChild("DRi = 16 supported", 0);
                    }

                    if ((val2Parse & 0x04) == 4)
                    {
                        nodeTemp.AddChild("DRi = 32 supported", 0);
                    }

                    if ((val2Parse & 0x08) == 8)
                    {
                        nodeTemp.AddChild("DRi = 64 supported", 0);
                    }
                }
                else
                {
                    newEvent.Status = EErrorCode.InvalidLength;
                }

                if (offSet < newEvent.NBBytes - 2)
                {
                    var val2Parse = newEvent.ValueBytes[offSet++];
                    var nodeTemp = newEvent.ValueNode.AddChild("PPi: " + val2Parse.ToString("X2"), 1);

                    // Bits 4 and 5 give the usable length of the transport data. For example, PPi
                    // 0x12 has 0x12 & 0x30 = 0x10, so bytes 0 to 127 are valid.
                    if ((val2Parse & 0x30) == 0)
                    {
                        nodeTemp.AddChild("LRi: Only Byte 0 to byte 63 is valid in the Transport Data", 0);
                    }
                    else if ((val2Parse & 0x30) == 0x10)
                    {
                        nodeTemp.AddChild("LRi: Only Byte 0 to 127 is valid in the Transport Data", 0);
                    }
                    else if ((val2Parse & 0x30) == 0x20)
                    {
                        nodeTemp.AddChild("LRi: Only Byte 0 to 191 is valid in the Transport Data", 0);
                    }
                    else if ((val2Parse & 0x30) == 0x30)
                    {
                        nodeTemp.AddChild("LRi = Only Byte 0 to 255 is valid in the Transport Data", 0);
                    }

                    // Bit 1 announces general bytes, and only then are remaining bytes decoded as
                    // Gi.
                    if ((val2Parse & 0x02) == 0x02)
                    {
                        gbPresent = true;
                        nodeTemp.AddChild("General bytes are available", 0);
                    }
                    else
                    {
                        nodeTemp.AddChild("General bytes are not available", 0);
                    }

                    // Bit 0 tells whether the initiator uses NAD.
                    nodeTemp.AddChild((val2Parse & 0x01) == 0 ? "Initiator does not use NAD" : "Initiator uses NAD", 0);
                }
                else
                {
                    newEvent.Status = EErrorCode.InvalidLength;
                }

                // Gi runs to the end of what LEN covers, which is indexes below LEN + offset - 3
                // because LEN counts from its own index. Bytes left over before the CRC are listed
                // as invalid. When PPi announced no general bytes, any remaining bytes are not
                // listed; the LEN check below still compares the lengths.
                if (offSet < newEvent.NBBytes - 2)
                {
                    if (gbPresent)
                    {
                        var nodeGi = newEvent.ValueNode.AddChild("Gi", 0);

                        while (offSet < newEvent.NBBytes - 2 && offSet < lenTransportFrame + offset - 3)
                        {
                            nodeGi.AddChild(newEvent.ValueBytes[offSet].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);
                            offSet++;
                        }

                        if (offSet < newEvent.NBBytes - 2)
                        {
                            newEvent.Status = EErrorCode.InvalidPayload;

                            var nodeInvalid = newEvent.ValueNode.AddChild("Invalid bytes", 0);
                            while (offSet < newEvent.NBBytes - 2)
                            {
                                nodeInvalid.AddChild(newEvent.ValueBytes[offSet].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);
                                offSet++;
                            }
                        }
                    }
                }
            }
            else
            {
                // The frame ended before DIDi.
                newEvent.Status = EErrorCode.InvalidLength;
            }

            // LEN must equal the frame length less the CRC and less the lead bytes before LEN. For
            // example, a 20-byte frame with one lead byte needs LEN 17.
            if (lenTransportFrame != newEvent.NBBytes - 2 - (offset - 3))
            {
                // registered bytes +	preamble of transport frame in binding with given length
                newEvent.Status = EErrorCode.InvalidPayload;
            }

            // AddCRCTransportFrame picks the CRC type from the lead byte.
            AddCRCTransportFrame(newEvent);

            return newEvent;
        }

        /// <summary>
        /// Decodes the ATTR_RES.
        /// </summary>
        /// <returns>The altered frame</returns>
        protected internal CEvent DecodeAttributeResponse(CEvent newEvent)
        {
            // m_previousEvent is not updated here but only at the end, because the check against
            // ATR_REQ below needs the type of the frame before this one.
            newEvent.EventType = new CNFCType(CNFCType.ENFCType.ATR_RES);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            byte val2Parse;

            // Same layout as in DecodeAttributeRequest: NFCID3t starts at index 4, or 5 after the
            // 0xB2 0x4D lead.
            byte offset = 4; // Start data offset
            newEvent.ValueNode.NBBytes += 1; // preamble

            // Parse length
            int lenTransportFrame;
            if (newEvent.ValueBytes[0] == 0xB2 && newEvent.ValueBytes[1] == 0x4D)
            {
                offset = 5;
                newEvent.ValueNode.NBBytes += 1; // 2nd byte of preamble

                lenTransportFrame = newEvent.ValueBytes[2];
            }
            else
            {
                lenTransportFrame = newEvent.ValueBytes[1];
            }

            // Len byte
            int offSet = offset;
            newEvent.ValueNode.AddChild("LEN: " + lenTransportFrame.ToString("X2") + " (" + lenTransportFrame + " bytes)", 1);

            // cmd bytes
            newEvent.ValueNode.AddChild("CMD: " + newEvent.ValueBytes[offSet - 2].ToString("X2") + " " + newEvent.ValueBytes[offSet - 1].ToString("X2"), 2);

            // NFCIDt
            var nodeNFCID = newEvent.ValueNode.AddChild("NFCID3t", 0);

            // Up to ten NFCID3t bytes, stopping before the two CRC bytes.
            while (offSet < offset + 10 && offSet < newEvent.NBBytes - 2)
            {
                nodeNFCID.AddChild(newEvent.ValueBytes[offSet].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);
                offSet++;
            }

            if (offSet < offset + 10)
            {
                newEvent.Status = EErrorCode.InvalidLength; // NFCIDt is incomplete
            }

            // DIDt
            if (offSet < newEvent.NBBytes - 2)
            {
                var strDIDt = "DIDt: " + newEvent.ValueBytes[offSet++].ToString("X2");
                newEvent.ValueNode.AddChild(strDIDt, 1);
            }
            else
            {
                newEvent.Status = EErrorCode.InvalidLength; // 5th byte is missing
            }

            // Parse BSt
            if (offSet < newEvent.NBBytes - 2)
            {
                val2Parse = newEvent.ValueBytes[offSet++];
                var nodeBSt = newEvent.ValueNode.AddChild("BSt: " + val2Parse.ToString("X2"), 1);

                // The if/else chain reports only the lowest set bit among bits 0 to 3. Bit 0 is
                // labelled 64, bit 1 32, bit 2 16 and bit 3 8. A byte with none of these bits gets
                // no child node.
                if ((val2Parse & 0x1) == 1)
                {
                    nodeBSt.AddChild("DSt = 64 supported", 0);
                }
                else if ((val2Parse & 0x2) == 2)
                {
                    nodeBSt.AddChild("DSt = 32 supported", 0);
                }
                else if ((val2Parse & 0x4) == 4)
                {
                    nodeBSt.AddChild("DSt = 16 supported", 0);
                }
                else if ((val2Parse & 0x8) == 8)
                {
                    nodeBSt.AddChild("DSt = 8 supported", 0);
                }
            }
            else
            {
                newEvent.Status = EErrorCode.InvalidLength; // 7th byte is missing
            }

            // Parse BRt
            if (offSet < newEvent.NBBytes - 2)
            {
                val2Parse = newEvent.ValueBytes[offSet++];
                var nodeBRt = newEvent.ValueNode.AddChild("BRt: " + val2Parse.ToString("X2"), 1);

                // Same lowest-bit-first mapping as BSt, labelled DRt.
                if ((val2Parse & 0x01) == 1)
                {
                    nodeBRt.AddChild("DRt = 64 supported", 0);
                }
                else if ((val2Parse & 0x02) == 2)
                {
                    nodeBRt.AddChild("DRt = 32 supported", 0);
                }
                else if ((val2Parse & 0x04) == 4)
                {
                    nodeBRt.AddChild("DRt = 16 supported", 0);
                }
                else if ((val2Parse & 0x08) == 8)
                {
                    nodeBRt.AddChild("DRt = 8 supported", 0);
                }
            }
            else
            {
                newEvent.Status = EErrorCode.InvalidLength; // 9th byte is missing
            }

            // TO
            if (offSet < newEvent.NBBytes - 2)
            {
                var strUnit = " µs)";
                val2Parse = newEvent.ValueBytes[offSet++];
                double val;
                // TO becomes a response waiting time in microseconds. 0 gives 302, 14 and above
                // are capped at 4949000, and in between the value is 302.06489... × 2^TO. For
                // example, TO = 8 gives about 77328.61.
                if (val2Parse == 0)
                {
                    val = 302;
                }
                else if (val2Parse >= 14)
                {
                    val = 4949000;
                }
                else
                {
                    val = 302.06489675516224d * Math.Pow(2, val2Parse);
                }

                // val is positive in every branch, so the value is always shown in milliseconds.
                // The TO = 8 example reads 77.329 ms after rounding to three decimals, and TO = 0
                // reads 0.302 ms.
                if (val / 1000 > 0)
                {
                    val /= 1000; // We will use ms
                    strUnit = " ms)";
                }

                val = Math.Round(val, 3);
                newEvent.ValueNode.AddChild("TO: " + val2Parse.ToString("X2") + " (RWT = " + val + strUnit, 1);
            }
            else
            {
                newEvent.Status = EErrorCode.InvalidLength; // 10th byte is missing
            }

            // PP
            if (offSet < newEvent.NBBytes - 2)
            {
                val2Parse = newEvent.ValueBytes[offSet++];
                var nodeTemp = newEvent.ValueNode.AddChild("PPt: " + val2Parse.ToString("X2"), 1);

                // Same LR and flag bits as PPi in the request: bits 4 and 5 for LR, bit 1 for
                // general bytes, bit 0 for NAD.
                if ((val2Parse & 0x30) == 0)
                {
                    nodeTemp.AddChild("LRt: Only Byte 0 to byte 63 is valid in the Transport Data", 0);
                }
                else if ((val2Parse & 0x30) == 0x10)
                {
                    nodeTemp.AddChild("LRt: Only Byte 0 to 127 is valid in the Transport Data", 0);
                }
                else if ((val2Parse & 0x30) == 0x20)
                {
                    nodeTemp.AddChild("LRt: Only Byte 0 to 191 is valid in the Transport Data", 0);
                }
                else if ((val2Parse & 0x30) == 0x30)
                {
                    nodeTemp.AddChild("LRt = Only Byte 0 to 255 is valid in the Transport Data", 0);
                }

                nodeTemp.AddChild((val2Parse & 0x02) == 0x02 ? "General bytes are available" : "General bytes are not available", 0);

                nodeTemp.AddChild((val2Parse & 0x01) == 0 ? "Initiator does not use NAD" : "Initiator uses NAD", 0);
            }
            else
            {
                newEvent.Status = EErrorCode.InvalidLength; // second to last byte is missing
            }

            // Gt
            if (offSet < newEvent.NBBytes - 2)
            {
                var nodeGt = newEvent.ValueNode.AddChild("Gt", 0);
                while (offSet < newEvent.NBBytes - 2 && offSet < lenTransportFrame + offset - 3)
                {
                    nodeGt.AddChild(newEvent.ValueBytes[offSet].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);
                    offSet++;
                }

                if (offSet < newEvent.NBBytes - 2)
                {
                    newEvent.Status = EErrorCode.InvalidPayload;

                    var nodeInvalid = newEvent.ValueNode.AddChild("Invalid bytes", 0);
                    while (offSet < newEvent.NBBytes - 2)
                    {
                        nodeInvalid.AddChild(newEvent.ValueBytes[offSet].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);
                        offSet++;
                    }
                }
            }

            // LEN must equal the frame length less the CRC and less the lead bytes before LEN, the
            // same rule as in DecodeAttributeRequest.
            if (lenTransportFrame != newEvent.NBBytes - 2 - (offset - 3))
            {
                // registered bytes +	preamble of transport frame in binding with given length
                newEvent.Status = EErrorCode.InvalidPayload;
            }

            AddCRCTransportFrame(newEvent);

            // An ATR_RES that answers an ATR_REQ resets the PNI tracking, so the first DEP_REQ
            // after it must carry PNI 0 again. An ATR_RES without a preceding ATR_REQ keeps the
            // current state.
            if (m_previousEvent != null)
            {
                if (m_previousEvent.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.ATR_REQ)))
                {
                    _currentPni = -1;
                }
            }

            m_previousEvent = newEvent.EventType; // for next frame
            return newEvent;
        }

        /// <summary>
        /// Decodes the WUP_REQ.
        /// </summary>
        /// <returns>The altered frame</returns>
        protected CEvent DecodeWakeupRequest(CEvent newEvent)
        {
            // Uses the same lead-byte, LEN and CMD layout as the ATR frames.
            newEvent.EventType = new CNFCType(CNFCType.ENFCType.WUP_REQ);
            m_previousEvent = newEvent.EventType; // for next frame
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            byte offset = 4; // Start data offset
            newEvent.ValueNode.NBBytes += 1; // preamble

            // Parse length
            int lenTransportFrame;
            if (newEvent.ValueBytes[0] == 0xB2 && newEvent.ValueBytes[1] == 0x4D)
            {
                offset = 5;
                newEvent.ValueNode.NBBytes += 1; // 2nd byte of preamble

                lenTransportFrame = newEvent.ValueBytes[2];
            }
            else
            {
                lenTransportFrame = newEvent.ValueBytes[1];
            }

            // Len byte
            int offSet = offset;
            newEvent.ValueNode.AddChild("LEN: " + lenTransportFrame.ToString("X2") + " (" + lenTransportFrame + " bytes)", 1);

            // cmd bytes
            newEvent.ValueNode.AddChild("CMD: " + newEvent.ValueBytes[offSet - 2].ToString("X2") + " " + newEvent.ValueBytes[offSet - 1].ToString("X2"), 2);

            // NFCID3t
            var nodeNFCID = newEvent.ValueNode.AddChild("NFCID3t", 0);

            // Up to ten NFCID3 bytes before the CRC. A shorter run is not marked as too short
            // here.
            while (offSet < offset + 10 && offSet < newEvent.NBBytes - 2)
            {
                nodeNFCID.AddChild(newEvent.ValueBytes[offSet].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);
                offSet++;
            }

            // An optional DID byte follows; anything after it before the CRC makes the payload
            // invalid.
            if (offSet < newEvent.NBBytes - 2)
            {
                newEvent.ValueNode.AddChild("DID: " + newEvent.ValueBytes[offSet++].ToString("X2"), 1);
            }

            if (offSet < newEvent.NBBytes - 2)
            {
                newEvent.Status = EErrorCode.InvalidPayload;

                var nodeInvalid = newEvent.ValueNode.AddChild("Invalid bytes", 0);
                while (offSet < newEvent.NBBytes - 2)
                {
                    nodeInvalid.AddChild(newEvent.ValueBytes[offSet].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);
                    offSet++;
                }
            }

            // The same LEN rule as the other transport frames: LEN equals the frame length minus
            // the CRC and minus the lead bytes before LEN.
            if (lenTransportFrame != newEvent.NBBytes - 2 - (offset - 3))
            {
                // registered bytes +	preamble of transport frame in binding with given length
                newEvent.Status = EErrorCode.InvalidPayload;
            }

            AddCRCTransportFrame(newEvent);

            return newEvent;
        }

        /// <summary>
        /// Decodes the WUP_RES.
        /// </summary>
        /// <returns>The altered frame</returns>
        protected CEvent DecodeWakeupResponse(CEvent newEvent)
        {
            // The target's answer carries only an optional DID after the command bytes.
            newEvent.EventType = new CNFCType(CNFCType.ENFCType.WUP_RES);
            m_previousEvent = newEvent.EventType; // for next frame
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            byte offset = 4; // Start data offset
            newEvent.ValueNode.NBBytes += 1; // preamble

            // Parse length
            int lenTransportFrame;
            if (newEvent.ValueBytes[0] == 0xB2 && newEvent.ValueBytes[1] == 0x4D)
            {
                offset = 5;
                newEvent.ValueNode.NBBytes += 1; // 2nd byte of preamble

                lenTransportFrame = newEvent.ValueBytes[2];
            }
            else
            {
                lenTransportFrame = newEvent.ValueBytes[1];
            }

            // Len byte
            int offSet = offset;
            newEvent.ValueNode.AddChild("LEN: " + lenTransportFrame.ToString("X2") + " (" + lenTransportFrame + " bytes)", 1);

            // cmd bytes
            newEvent.ValueNode.AddChild("CMD: " + newEvent.ValueBytes[offSet - 2].ToString("X2") + " " + newEvent.ValueBytes[offSet - 1].ToString("X2"), 2);

            // A frame holding only the command and the CRC adds no DID node and is not flagged by
            // this step.
            if (offSet < newEvent.NBBytes - 2)
            {
                newEvent.ValueNode.AddChild("DID: " + newEvent.ValueBytes[offSet++].ToString("X2"), 1);
            }

            if (offSet < newEvent.NBBytes - 2)
            {
                newEvent.Status = EErrorCode.InvalidPayload;
                var nodeInvalid = newEvent.ValueNode.AddChild("Invalid bytes", 0);
                while (offSet < newEvent.NBBytes - 2)
                {
                    nodeInvalid.AddChild(newEvent.ValueBytes[offSet].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);
                    offSet++;
                }
            }

            // The same LEN rule as the other transport frames.
            if (lenTransportFrame != newEvent.NBBytes - 2 - (offset - 3))
            {
                // registered bytes +	preamble of transport frame in binding with given length
                newEvent.Status = EErrorCode.InvalidPayload;
            }

            AddCRCTransportFrame(newEvent);

            return newEvent;
        }

        /// <summary>
        /// Decodes the PSL_REQ.
        /// </summary>
        /// <returns>The altered frame</returns>
        protected CEvent DecodeParameterSelectionRequest(CEvent newEvent)
        {
            newEvent.EventType = new CNFCType(CNFCType.ENFCType.PSL_REQ);
            m_previousEvent = newEvent.EventType; // for next frame
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            byte offset = 4; // Start data offset
            newEvent.ValueNode.NBBytes += 1; // preamble

            // Parse length
            int lenTransportFrame;
            if (newEvent.ValueBytes[0] == 0xB2 && newEvent.ValueBytes[1] == 0x4D)
            {
                offset = 5;
                newEvent.ValueNode.NBBytes += 1; // 2nd byte of preamble

                lenTransportFrame = newEvent.ValueBytes[2];
            }
            else
            {
                lenTransportFrame = newEvent.ValueBytes[1];
            }

            // Len byte
            int offSet = offset;
            newEvent.ValueNode.AddChild("LEN: " + lenTransportFrame.ToString("X2") + " (" + lenTransportFrame + " bytes)", 1);

            // cmd bytes
            newEvent.ValueNode.AddChild("CMD: " + newEvent.ValueBytes[offSet - 2].ToString("X2") + " " + newEvent.ValueBytes[offSet - 1].ToString("X2"), 2);

            if (offSet < newEvent.NBBytes - 2)
            {
                // An optional DID byte is followed by BRS and FSL, each only if bytes remain
                // before the CRC.
                newEvent.ValueNode.AddChild("DID: " + newEvent.ValueBytes[offSet++].ToString("X2"), 1);
            }

            if (offSet < newEvent.NBBytes - 2)
            {
                var val2Parse = newEvent.ValueBytes[offSet++];
                var nodeBRS = newEvent.ValueNode.AddChild("BRS: " + val2Parse.ToString("X2"), 1);

                // BRS carries DSI in bits 3 to 5 and DRI in bits 0 to 2. The divisor is 2 raised
                // to the value for 0 to 6, and 7 is RFU. For example, 0x12 gives DSI (0x10 >> 3) =
                // 2, divisor 4, and DRI 2, divisor 4.
                byte DSIval = (byte)((val2Parse & 0x38) >> 3);
                byte DRIval = (byte)((val2Parse & 0x07));

                string DataVAL = DSIval + " (Divisor = ";

                if (DSIval == 0)
                {
                    DataVAL += "1";
                }
                else if (DSIval == 1)
                {
                    DataVAL += "2";
                }
                else if (DSIval == 2)
                {
                    DataVAL += "4";
                }
                else if (DSIval == 3)
                {
                    DataVAL += "8";
                }
                else if (DSIval == 4)
                {
                    DataVAL += "16";
                }
                else if (DSIval == 5)
                {
                    DataVAL += "32";
                }
                else if (DSIval == 6)
                {
                    DataVAL += "64";
                }
                else
                {
                    DataVAL += "RFU";
                }

                DataVAL += ")";
                nodeBRS.AddChild("DSI: " + DataVAL, 0);

                DataVAL = DRIval + " (Divisor = ";

                if (DRIval == 0)
                {
                    DataVAL += "1";
                }
                else if (DRIval == 1)
                {
                    DataVAL += "2";
                }
                else if (DRIval == 2)
                {
                    DataVAL += "4";
                }
                else if (DRIval == 3)
                {
                    DataVAL += "8";
                }
                else if (DRIval == 4)
                {
                    DataVAL += "16";
                }
                else if (DRIval == 5)
                {
                    DataVAL += "32";
                }
                else if (DRIval == 6)
                {
                    DataVAL += "64";
                }
                else
                {
                    DataVAL += "RFU";
                }

                DataVAL += ")";
                nodeBRS.AddChild("DRI: " + DataVAL, 0);
            }

            if (offSet < newEvent.NBBytes - 2)
            {
                var val2Parse = newEvent.ValueBytes[offSet++];
                var nodeFSL = newEvent.ValueNode.AddChild("FSL: " + val2Parse.ToString("X2"), 1);

                string LRVal;

                // The low two bits of FSL choose the usable transport-data length: 0 gives 63, 1
                // gives 127, 2 gives 191 and 3 gives 255.
                if ((val2Parse & 0x03) == 0)
                {
                    LRVal = "Only Byte 0 to Byte 63 is valid in the Transport Data";
                }
                else if ((val2Parse & 0x03) == 1)
                {
                    LRVal = "Only Byte 0 to Byte 127 is valid in the Transport Data";
                }
                else if ((val2Parse & 0x03) == 2)
                {
                    LRVal = "Only Byte 0 to Byte 191 is valid in the Transport Data";
                }
                else
                {
                    LRVal = "Only Byte 0 to Byte 255 is valid in the Transport Data";
                }

                nodeFSL.AddChild("LR: " + LRVal, 0);
            }

            // Bytes after FSL and before the CRC make the payload invalid.
            if (offSet < newEvent.NBBytes - 2)
            {
                newEvent.Status = EErrorCode.InvalidPayload;
                var nodeInvalid = newEvent.ValueNode.AddChild("Invalid bytes", 0);
                while (offSet < newEvent.NBBytes - 2)
                {
                    nodeInvalid.AddChild(newEvent.ValueBytes[offSet].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);
                    offSet++;
                }
            }

            // The same LEN rule as the other transport frames.
            if (lenTransportFrame != newEvent.NBBytes - 2 - (offset - 3))
            {
                // registered bytes +	preamble of transport frame in binding with given length
                newEvent.Status = EErrorCode.InvalidPayload;
            }

            AddCRCTransportFrame(newEvent);

            return newEvent;
        }

        /// <summary>
        /// Decodes the PSL_RES.
        /// </summary>
        /// <returns>The altered frame</returns>
        protected CEvent DecodeParameterSelectionResponse(CEvent newEvent)
        {
            // The target's answer carries only an optional DID after the command bytes.
            newEvent.EventType = new CNFCType(CNFCType.ENFCType.PSL_RES);
            m_previousEvent = newEvent.EventType; // for next frame
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            byte offset = 4; // Start data offset
            newEvent.ValueNode.NBBytes += 1; // preamble

            // Parse length
            int lenTransportFrame;
            if (newEvent.ValueBytes[0] == 0xB2 && newEvent.ValueBytes[1] == 0x4D)
            {
                offset = 5;
                newEvent.ValueNode.NBBytes += 1; // 2nd byte of preamble

                lenTransportFrame = newEvent.ValueBytes[2];
            }
            else
            {
                lenTransportFrame = newEvent.ValueBytes[1];
            }

            // Len byte
            int offSet = offset;
            newEvent.ValueNode.AddChild("LEN: " + lenTransportFrame.ToString("X2") + " (" + lenTransportFrame + " bytes)", 1);

            // cmd bytes
            newEvent.ValueNode.AddChild("CMD: " + newEvent.ValueBytes[offSet - 2].ToString("X2") + " " + newEvent.ValueBytes[offSet - 1].ToString("X2"), 2);

            if (offSet < newEvent.NBBytes - 2)
            {
                newEvent.ValueNode.AddChild("DID: " + newEvent.ValueBytes[offSet++].ToString("X2"), 1);
            }

            // Anything after DID and before the CRC makes the payload invalid.
            if (offSet < newEvent.NBBytes - 2)
            {
                newEvent.Status = EErrorCode.InvalidPayload;
                var nodeInvalid = newEvent.ValueNode.AddChild("Invalid bytes", 0);
                while (offSet < newEvent.NBBytes - 2)
                {
                    nodeInvalid.AddChild(newEvent.ValueBytes[offSet].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);
                    offSet++;
                }
            }

            // The same LEN rule as the other transport frames.
            if (lenTransportFrame != newEvent.NBBytes - 2 - (offset - 3))
            {
                // registered bytes +	preamble of transport frame in binding with given length
                newEvent.Status = EErrorCode.InvalidPayload;
            }

            AddCRCTransportFrame(newEvent);

            return newEvent;
        }

        /// <summary>
        /// Decodes the DEP_REQ and DEP_RES.
        /// </summary>
        /// <returns>The altered frame</returns>
        protected internal CEvent DecodeDataExchangeProtocol(CEvent newEvent)
        {
            // Data starts at index 4, or 5 after the 0xB2 0x4D lead. The flags below record which
            // optional fields the PFB announces, and they are read in the order DID, NAD, RTOX.
            var offset = 4; // Start data offset
            bool hasNad = false;
            bool hasDid = false;
            bool hasTo = false;
            bool hasData = false;
            bool chainingTx = false;

            // The number of lead bytes before LEN: 1, or 2 with the 0xB2 0x4D lead. It is used in
            // the LEN check below.
            var toAdd = 1;
            newEvent.ValueNode.NBBytes += 1; // preamble

            // Parse length
            int lenTransportFrame;
            if (newEvent.ValueBytes[0] == 0xB2 && newEvent.ValueBytes[1] == 0x4D)
            {
                offset = 5;
                newEvent.ValueNode.NBBytes += 1; // 2nd byte of preamble

                lenTransportFrame = newEvent.ValueBytes[2];
                toAdd++;
            }
            else
            {
                lenTransportFrame = newEvent.ValueBytes[1];
            }

            // Len byte
            var offSet = offset;
            var nodeTransportFrameLen = newEvent.ValueNode.AddChild("LEN: " + lenTransportFrame.ToString("X2") + " (" + lenTransportFrame + " bytes)", 1);

            // LEN must equal the frame length minus the two CRC bytes and the lead bytes. A
            // mismatch only marks the LEN node and leaves the event's Status unchanged.
            if (newEvent.NBBytes - 2 - toAdd != lenTransportFrame)
            {
                nodeTransportFrameLen.EventNodeStatus = new CNfcIp1Status(CNfcIp1Status.ENfcIp1Status.InvalidLenByte);
            }

            // cmd bytes
            newEvent.ValueNode.AddChild("CMD: " + newEvent.ValueBytes[offSet - 2].ToString("X2") + " " + newEvent.ValueBytes[offSet - 1].ToString("X2"), 2);

            if (offSet < newEvent.NBBytes - 2)
            {
                // PFB
                byte dataByte = newEvent.ValueBytes[offSet++];
                var nodePFB = newEvent.ValueNode.AddChild("PFB: " + dataByte.ToString("X2"), 1);

                // The top three PFB bits select the PDU kind: 000 information, 010 ACK or NACK,
                // 100 supervisory. Other values set no event type here.
                if ((dataByte & 0xE0) == 0)
                {
                    // information transmission PDU
                    hasData = true;

                    // Direction has already been corrected by DecodeFrame from the command byte.
                    newEvent.EventType = newEvent.Direction == ESender.Coupler ? new CNFCType(CNFCType.ENFCType.DEP_REQ) : new CNFCType(CNFCType.ENFCType.DEP_RES);

                    // Bit 4 is the chaining bit. chainingTx keeps the sending side's previous
                    // chaining state, and the base class's ChainingPicc or ChainingPcd is then set
                    // to this frame's state. DecodeDataBlock receives both values.
                    if ((dataByte & 0x10) == 0)
                    {
                        nodePFB.AddChild("Multiple information chaining not activated", 0);
                        if (EventTechnology.IsCard(newEvent.Direction))
                        {
                            chainingTx = ChainingPicc;
                            ChainingPicc = false;
                        }
                        else
                        {
                            chainingTx = ChainingPcd;
                            ChainingPcd = false;
                        }
                    }
                    else
                    {
                        nodePFB.AddChild("Multiple information chaining activated", 0);

                        if (EventTechnology.IsCard(newEvent.Direction))
                        {
                            chainingTx = ChainingPicc;
                            ChainingPicc = true;
                        }
                        else
                        {
                            chainingTx = ChainingPcd;
                            ChainingPcd = true;
                        }
                    }

                    // Bit 3 announces NAD, bit 2 announces DID, and bits 0 and 1 hold the PNI.
                    if ((dataByte & 0x08) == 0)
                    {
                        nodePFB.AddChild("NAD not available", 0);
                    }
                    else
                    {
                        nodePFB.AddChild("NAD available", 0);
                        hasNad = true;
                    }

                    if ((dataByte & 0x04) == 0)
                    {
                        nodePFB.AddChild("DID not available", 0);
                    }
                    else
                    {
                        nodePFB.AddChild("DID available", 0);
                        hasDid = true;
                    }

                    var nodePNI = nodePFB.AddChild("PNI: " + (dataByte & 0x03), 0);
                    // CheckPni checks this PNI against the packet-number state and may update that
                    // state.
                    CheckPni(nodePNI, dataByte & 0x03, newEvent.EventType, newEvent.Direction);
                }
                else if ((dataByte & 0xE0) == 0x40)
                {
                    // acknowledge transmission PDU
                    if ((dataByte & 0x10) == 0)
                    {
                        nodePFB.AddChild("ACK", 0);
                        newEvent.EventType = newEvent.Direction == ESender.Coupler ? new CNFCType(CNFCType.ENFCType.DEP_REQ_ACK) : new CNFCType(CNFCType.ENFCType.DEP_RES_ACK);
                    }
                    else
                    {
                        nodePFB.AddChild("NACK", 0);
                        newEvent.EventType = newEvent.Direction == ESender.Coupler ? new CNFCType(CNFCType.ENFCType.DEP_REQ_NACK) : new CNFCType(CNFCType.ENFCType.DEP_RES_NACK);
                    }

                    if ((dataByte & 0x08) == 0)
                    {
                        nodePFB.AddChild("NAD not available", 0);
                    }
                    else
                    {
                        nodePFB.AddChild("NAD available", 0);
                        hasNad = true;
                    }

                    if ((dataByte & 0x04) == 0)
                    {
                        nodePFB.AddChild("DID not available", 0);
                    }
                    else
                    {
                        nodePFB.AddChild("DID available", 0);
                        hasDid = true;
                    }

                    var nodePNI = nodePFB.AddChild("PNI: " + (dataByte & 0x03), 0);
                    // ACK and NACK numbers are checked against the same state; only the NACK from
                    // the initiator can raise an error, while ACKs only annotate or advance.
                    CheckPni(nodePNI, dataByte & 0x03, newEvent.EventType, newEvent.Direction);
                }
                else if ((dataByte & 0xE0) == 0x80)
                {
                    // Supervisory PDUs: with bit 4 clear the initiator sends ATTENTION and the
                    // target answers TARGET PRESENT. With bit 4 set it is a timeout extension,
                    // which carries one extra RTOX byte.
                    if ((dataByte & 0x10) == 0)
                    {
                        if (newEvent.Direction == ESender.Coupler)
                        {
                            newEvent.EventType = new CNFCType(CNFCType.ENFCType.ATTENTION);
                            nodePFB.AddChild("ATTENTION", 0);
                        }
                        else
                        {
                            newEvent.EventType = new CNFCType(CNFCType.ENFCType.TARGET_PRESENT);
                            nodePFB.AddChild("TARGET PRESENT", 0);
                        }
                    }
                    else
                    {
                        nodePFB.AddChild("TIME-OUT EXTENSION", 0);
                        newEvent.EventType = newEvent.Direction == ESender.Coupler ? new CNFCType(CNFCType.ENFCType.DEP_REQ_TIMEOUT) : new CNFCType(CNFCType.ENFCType.DEP_RES_TIMEOUT);
                        hasTo = true;
                    }

                    if ((dataByte & 0x08) == 0)
                    {
                        nodePFB.AddChild("NAD not available", 0);
                    }
                    else
                    {
                        nodePFB.AddChild("NAD available", 0);
                        hasNad = true;
                    }

                    if ((dataByte & 0x04) == 0)
                    {
                        nodePFB.AddChild("DID not available", 0);
                    }
                    else
                    {
                        nodePFB.AddChild("DID available", 0);
                        hasDid = true;
                    }
                }
            }

            // Each announced field that is missing before the CRC marks the frame too short. The
            // next field is still tried at the same position.
            if (hasDid)
            {
                if (offSet < newEvent.NBBytes - 2)
                {
                    newEvent.ValueNode.AddChild("DID: " + newEvent.ValueBytes[offSet++].ToString("X2"), 1);
                }
                else
                {
                    newEvent.Status = EErrorCode.InvalidLength;
                }
            }

            if (hasNad)
            {
                if (offSet < newEvent.NBBytes - 2)
                {
                    newEvent.ValueNode.AddChild("NAD: " + newEvent.ValueBytes[offSet++].ToString("X2"), 1);
                }
                else
                {
                    newEvent.Status = EErrorCode.InvalidLength;
                }
            }

            if (hasTo)
            {
                if (offSet < newEvent.NBBytes - 2)
                {
                    // The RTOX byte is shown in decimal.
                    newEvent.ValueNode.AddChild("RTOX: " + (newEvent.ValueBytes[offSet++]), 0);
                }
                else
                {
                    newEvent.Status = EErrorCode.InvalidLength;
                }
            }

            if (offSet < newEvent.NBBytes - 2)
            {
                var nodeData = newEvent.ValueNode.AddChild("Data", 0);

                // Information PDUs hand the data to the base class's DecodeDataBlock, which
                // returns the offset after the bytes it consumed. Its node count is appended to
                // the label as the byte count.
                if (hasData)
                {
                    var chaining = EventTechnology.IsCard(newEvent.Direction) ? ChainingPicc : ChainingPcd;

                    offSet = DecodeDataBlock(newEvent, nodeData, offSet, chainingTx, chaining);

                    nodeData.Value = nodeData.Value + " (" + nodeData.Nodes.Count + " bytes)";

                    // The data limit is 251 bytes, less one each for a DID or NAD byte, so 249
                    // when both are present. A larger count marks only the data node.
                    var remaining = 251;
                    if (hasDid)
                    {
                        remaining--;
                    }

                    if (hasNad)
                    {
                        remaining--;
                    }

                    if (nodeData.Nodes.Count > remaining)
                    {
                        nodeData.EventNodeStatus = new CNfcIp1Status(CNfcIp1Status.ENfcIp1Status.InvalidDataLength);
                    }
                }
                else
                {
                    // Other PDU kinds list raw bytes up to the end covered by LEN, below LEN +
                    // offset - 3.
                    while (offSet < newEvent.NBBytes - 2 && offSet < lenTransportFrame + offset - 3)
                    {
                        nodeData.AddChild(newEvent.ValueBytes[offSet].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);
                        offSet++;
                    }
                }
            }

            // Bytes left before the CRC are listed as invalid without changing the event's Status.
            if (offSet < newEvent.NBBytes - 2)
            {
                var nodeInvalid = newEvent.ValueNode.AddChild("Invalid bytes", 0);
                while (offSet < newEvent.NBBytes - 2)
                {
                    nodeInvalid.AddChild(newEvent.ValueBytes[offSet].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);
                    offSet++;
                }
            }

            AddCRCTransportFrame(newEvent);

            // Set only at the end because the event type depends on the PFB.
            m_previousEvent = newEvent.EventType;
            newEvent.ValueNode.Value = newEvent.EventType.EventType;
            return newEvent;
        }

        /// <summary>
        /// Decodes the DSL_REQ and DSL_RES.
        /// </summary>
        /// <returns>The altered frame</returns>
        protected CEvent DecodeDeselect(CEvent newEvent)
        {
            // Data starts at index 4, or 5 after the 0xB2 0x4D lead.
            var offset = 4; // Start data offset

            // REQ or RES follows Direction, which DecodeFrame set from the command byte for 0xF0
            // and 0xB2 0x4D frames.
            if (newEvent.Direction == ESender.Coupler)
            {
                newEvent.EventType = new CNFCType(CNFCType.ENFCType.DSL_REQ);
                m_previousEvent = newEvent.EventType; // for next frame
                newEvent.ValueNode.Value = newEvent.EventType.EventType;
            }
            else
            {
                newEvent.EventType = new CNFCType(CNFCType.ENFCType.DSL_RES);
                m_previousEvent = newEvent.EventType; // for next frame
                newEvent.ValueNode.Value = newEvent.EventType.EventType;
            }

            newEvent.ValueNode.NBBytes += 1; // preamble

            // Parse length
            int lenTransportFrame;

            if (newEvent.ValueBytes[0] == 0xB2 && newEvent.ValueBytes[1] == 0x4D)
            {
                offset = 5;
                newEvent.ValueNode.NBBytes += 1; // 2nd byte of preamble

                lenTransportFrame = newEvent.ValueBytes[2];
            }
            else
            {
                lenTransportFrame = newEvent.ValueBytes[1];
            }

            // Len byte
            var offSet = offset;
            newEvent.ValueNode.AddChild("LEN: " + lenTransportFrame.ToString("X2") + " (" + lenTransportFrame + " bytes)", 1);

            // cmd bytes
            newEvent.ValueNode.AddChild("CMD: " + newEvent.ValueBytes[offSet - 2].ToString("X2") + " " + newEvent.ValueBytes[offSet - 1].ToString("X2"), 2);

            // An optional DID byte follows the command; anything after it before the CRC makes the
            // payload invalid.
            if (offSet < newEvent.NBBytes - 2)
            {
                newEvent.ValueNode.AddChild("DID: " + newEvent.ValueBytes[offSet++].ToString("X2"), 1);
            }

            if (offSet < newEvent.NBBytes - 2)
            {
                newEvent.Status = EErrorCode.InvalidPayload;

                var nodeInvalid = newEvent.ValueNode.AddChild("Invalid bytes", 0);
                while (offSet < newEvent.NBBytes - 2)
                {
                    nodeInvalid.AddChild(newEvent.ValueBytes[offSet].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);
                    offSet++;
                }
            }

            // The same LEN rule as the other transport frames: LEN equals the frame length minus
            // the CRC and minus the lead bytes before LEN.
            if (lenTransportFrame != newEvent.NBBytes - 2 - (offset - 3))
            {
                // registered bytes +	preamble of transport frame in binding with given length
                newEvent.Status = EErrorCode.InvalidPayload;
            }

            AddCRCTransportFrame(newEvent);

            return newEvent;
        }

        /// <summary>
        /// Decodes the RLS_REQ and RLS_RES.
        /// </summary>
        /// <returns>The altered frame</returns>
        protected CEvent DecodeRelease(CEvent newEvent)
        {
            // Same layout as DecodeDeselect, but the LEN and CMD labels use "=" rather than ":".
            var offset = 4; // Start data offset

            if (newEvent.Direction == ESender.Coupler)
            {
                newEvent.EventType = new CNFCType(CNFCType.ENFCType.RLS_REQ);
                m_previousEvent = newEvent.EventType; // for next frame
                newEvent.ValueNode.Value = newEvent.EventType.EventType;
            }
            else
            {
                newEvent.EventType = new CNFCType(CNFCType.ENFCType.RLS_RES);
                m_previousEvent = newEvent.EventType; // for next frame
                newEvent.ValueNode.Value = newEvent.EventType.EventType;
            }

            newEvent.ValueNode.NBBytes += 1; // preamble

            // Parse length
            int lenTransportFrame;

            if (newEvent.ValueBytes[0] == 0xB2 && newEvent.ValueBytes[1] == 0x4D)
            {
                offset = 5;
                newEvent.ValueNode.NBBytes += 1; // 2nd byte of preamble

                lenTransportFrame = newEvent.ValueBytes[2];
            }
            else
            {
                lenTransportFrame = newEvent.ValueBytes[1];
            }

            // Len byte
            var offSet = offset;
            newEvent.ValueNode.AddChild("LEN = " + lenTransportFrame.ToString("X2") + " (" + lenTransportFrame + " bytes)", 1);

            // cmd bytes
            newEvent.ValueNode.AddChild("CMD = " + newEvent.ValueBytes[offSet - 2].ToString("X2") + " " + newEvent.ValueBytes[offSet - 1].ToString("X2"), 2);

            // An optional DID byte follows the command; anything after it before the CRC makes the
            // payload invalid.
            if (offSet < newEvent.NBBytes - 2)
            {
                newEvent.ValueNode.AddChild("DID: " + newEvent.ValueBytes[offSet++].ToString("X2"), 1);
            }

            if (offSet < newEvent.NBBytes - 2)
            {
                newEvent.Status = EErrorCode.InvalidPayload;

                var nodeInvalid = newEvent.ValueNode.AddChild("Invalid bytes", 0);
                while (offSet < newEvent.NBBytes - 2)
                {
                    nodeInvalid.AddChild(newEvent.ValueBytes[offSet].ToString("X2"), new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Data), 1);

                    offSet++;
                }
            }

            // The same LEN rule as the other transport frames.
            if (lenTransportFrame != newEvent.NBBytes - 2 - (offset - 3))
            {
                // registered bytes +	preamble of transport frame in binding with given length
                newEvent.Status = EErrorCode.InvalidPayload;
            }

            AddCRCTransportFrame(newEvent);

            return newEvent;
        }

        #endregion Internal methods

        #region Private methods

        /// <summary>
        /// Checks if event type NFC is logged
        /// </summary>
        /// <param name="cEventType">event type of the frame</param>
        /// <param name="eNFCEventType">type of interest</param>
        /// <returns>true if the frame type is NFC</returns>
        protected bool CheckTypeNFC(CEventType cEventType, CNFCType.ENFCType eNFCEventType)
        {
            // Compares the event type's label string with the label CNFCType gives for the enum
            // value.
            return cEventType.EventType == CNFCType.GetNFCTypeLabel(eNFCEventType);
        }

        /// <summary>
        /// Checks if event type Felica is logged
        /// </summary>
        /// <param name="cEventType">event type of the frame</param>
        /// <param name="eFelicaEventType">type of interest</param>
        /// <returns>true if the frame type is Felica</returns>
        protected bool CheckTypeFelica(CEventType cEventType, CFelicaType.EFelicaType eFelicaEventType)
        {
            // Compares the event type's label string with the label CFelicaType gives for the enum
            // value.
            return cEventType.EventType == CFelicaType.GetFelicaTypeLabel(eFelicaEventType);
        }

        /// <summary>
        /// Check if senders are known.
        ///   Note : this function exists because the frame are the same for NFC and Felica.
        ///   Example : log a NFC frame with a sender of 13 (1F) and you will see that this frame will be decoded by the Felica decoder.
        /// </summary>
        protected bool IsSenderKnown(ESender sender)
        {
            // Six sender values count as known. DecodeFrame returns no event for any other value.
            return sender == ESender.Reader || sender == ESender.Commun || sender == ESender.RN || sender == ESender.Tag || sender == ESender.Coupler || sender == ESender.Picc;
        }

        /// <summary>
        /// Add CRC for transport frame according to the start bytes
        /// </summary>
        /// <param name="newEvent"></param>
        private void AddCRCTransportFrame(CEvent newEvent)
        {
            // A 0xF0 lead uses a Crc16A check on the last two bytes. Every other lead byte,
            // including 0xB2 0x4D, uses the FeliCa CRC called with start 2 and end NBBytes - 2.
            if (newEvent.ValueBytes[0] == 0xF0)
            {
                CCRCTools.AddCrc(newEvent, CCRCTools.ECrcType.Crc16A, newEvent.NBBytes - 2); // CRC
            }
            else
            {
                CCRCTools.AddCrc(newEvent, CCRCTools.ECrcType.FelicaCrc, 2, newEvent.NBBytes - 2); // CRC
            }
        }

        /// <summary>
        /// Check that byte received in parameter is correct according to
        /// _currentPni.
        /// </summary>
        /// <param name="pniNode">Node of the PNI byte</param>
        /// <param name="pniReceived">byte received</param>
        /// <param name="eventType">the event type of the event being constructed</param>
        /// <param name="sender">the sender of the event being constructed</param>
        private void CheckPni(CEventNode pniNode, int pniReceived, CEventType eventType, ESender sender)
        {
            // Only DEP_REQ, DEP_RES, DEP_REQ_NACK and the two ACK types are checked; for any other
            // type this method does nothing. The PNI cycles 0, 1, 2, 3, 0. _currentPni holds the
            // next number the initiator should send, and _pniAknowledged tells whether the target
            // has answered the last one.
            if (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.DEP_REQ)))
            {
                // First DEP_REQ after Init or after an ATR_REQ/ATR_RES pair. It must carry PNI 0;
                // IncreasePni then moves -1 to 1, so the target's answer must carry 0 and the next
                // new request 1.
                if (_currentPni == -1)
                {
                    // this is a DEP_REQ and it's the first one.

                    if (pniReceived != 0x00)
                    {
                        pniNode.EventNodeStatus = new CNfcIp1Status(CNfcIp1Status.ENfcIp1Status.InvalidPniInitiator);
                        pniNode.EventNodeStatus.StatusDescription += CNfcIp1Status.InvalidPniInitiatorStartDesc;
                    }
                    else
                    {
                        IncreasePni();
                    }
                }
                else
                {
                    // Once the last number is acknowledged, the next request must carry exactly
                    // _currentPni, which then advances. Before acknowledgement, reusing
                    // _currentPni is an error. Any other number leaves the state unchanged and is
                    // not flagged.
                    if (_pniAknowledged == true && _currentPni != pniReceived)
                    {
                        pniNode.EventNodeStatus = new CNfcIp1Status(CNfcIp1Status.ENfcIp1Status.InvalidPniInitiator);
                        pniNode.EventNodeStatus.StatusDescription += CNfcIp1Status.InvalidPniInitiatorAckDesc;
                    }
                    else if (_pniAknowledged == false && _currentPni == pniReceived)
                    {
                        pniNode.EventNodeStatus = new CNfcIp1Status(CNfcIp1Status.ENfcIp1Status.InvalidPniInitiator);
                        pniNode.EventNodeStatus.StatusDescription += CNfcIp1Status.InvalidPniInitiatorNackDesc;
                    }
                    else if (_pniAknowledged == true)
                    {
                        IncreasePni();
                    }
                }
            }
            else if (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.DEP_RES)))
            {
                // The target must echo the number of the request it answers, which is one below
                // _currentPni. With _currentPni 1 that is 0, and with 0 it wraps to 3.
                if (pniReceived != PreviousPni())
                {
                    pniNode.EventNodeStatus = new CNfcIp1Status(CNfcIp1Status.ENfcIp1Status.InvalidPniTarget);
                }
                else
                {
                    _pniAknowledged = true;
                }
            }
            else if (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.DEP_REQ_NACK)))
            {
                // A NACK from the initiator must carry the number of the last request,
                // PreviousPni.
                if (pniReceived != PreviousPni())
                {
                    pniNode.EventNodeStatus = new CNfcIp1Status(CNfcIp1Status.ENfcIp1Status.InvalidPniInitiator);
                    pniNode.EventNodeStatus.StatusDescription += CNfcIp1Status.InvalidPniInititatorNackPduDesc;
                }
            }
            else if (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.DEP_REQ_ACK)) ||
                     eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.DEP_RES_ACK)))
            {
                // From Coupler or Card, an ACK carrying _currentPni advances the number and any
                // other value is annotated as a request for re-transmission. From other senders
                // the meaning flips: a value other than _currentPni marks the number acknowledged,
                // and _currentPni itself is annotated.
                if (sender == ESender.Coupler || sender == ESender.Card)
                {
                    if (pniReceived != _currentPni)
                    {
                        pniNode.Value += " (Ask for re-transmission)";
                    }
                    else
                    {
                        IncreasePni();
                    }
                }
                else
                {
                    if (pniReceived != _currentPni)
                    {
                        _pniAknowledged = true;
                    }
                    else
                    {
                        pniNode.Value += " (Ask for re-transmission)";
                    }
                }
            }
        }

        /// <summary>
        /// Return previous PNI valid value.
        /// </summary>
        /// <returns></returns>
        private int PreviousPni()
        {
            // Steps back one number modulo 4, so 0 gives 3. With _currentPni still at -1 the
            // result is also 3.
            var ret = _currentPni - 1;
            if (ret < 0)
            {
                ret = 3;
            }

            return ret;
        }

        /// <summary>
        /// Increase PNI.
        /// </summary>
        private void IncreasePni()
        {
            // Steps forward modulo 4, except that the starting -1 jumps straight to 1. For
            // example, 3 becomes 0 and 0 becomes 1.
            _currentPni++;
            if (_currentPni == 0)
            {
                _currentPni = 1;
            }
            else if (_currentPni == 4)
            {
                _currentPni = 0;
            }

            // Every new number starts unacknowledged until a matching DEP_RES or target ACK
            // arrives.
            _pniAknowledged = false;
        }

        #endregion Private methods

        /// <summary>
        /// Gets the reader frames.
        /// </summary>
        /// <returns>The reader frames.</returns>
        public override List<string> GetReaderFrames()
        {
            // The labels come from CNFCType's list of initiator frame types.
            return CNFCType.GetReaderNFCTypeLabel();
        }

        /// <summary>
        /// Gets the card frames.
        /// </summary>
        /// <returns>The card frames.</returns>
        public override List<string> GetCardFrames()
        {
            // The labels come from CNFCType's list of target frame types.
            return CNFCType.GetCardNFCTypeLabel();
        }
    }
}
