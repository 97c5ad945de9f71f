/*
 * Names, describes, labels and filters NFC-IP1 protocol errors found while decoding a trace. A
 * status can be built from the nested ENfcIp1Status enum, and the constructor fills the inherited
 * StatusName and StatusDescription from the name and description lookups. The string overloads of
 * GetDescription and GetErrorLabel take a name constant and route it back to the matching enum
 * value, so each status's wording is set in one switch. IsRelevantError is static and decides
 * whether a status counts as an error for a given event type. It compares that event's label
 * against the configured labels from CNFCType.GetNFCTypeLabel.
 */
using DecodeUtils.Events;
using System;
using DecodeUtils;
using DecodeUtils.Enums;

namespace DecoderNFC
{
    /// <summary>
    /// Serializable status node that adds four NFC-IP1 specific statuses on top of the general
    /// statuses of CEventNodeStatus.
    /// </summary>
    [Serializable()]
    public class CNfcIp1Status : CEventNodeStatus
    {
        /// <summary>
        /// Leaves StatusName and StatusDescription to whatever the base constructor sets.
        /// </summary>
        public CNfcIp1Status() : base() { }

        /// <summary>
        /// Name and description come from the same enum value, so the two always agree; a value
        /// outside the four members gives "Unknown error" for both.
        /// </summary>
        public CNfcIp1Status(ENfcIp1Status status) : base()
        {
           this.StatusName = GetNameString(status);
           this.StatusDescription = GetDescription(status);
        }

        /// <summary>
        /// Returns the description constant paired with the status in this switch.
        /// </summary>
        public string GetDescription(ENfcIp1Status status) 
        {
            switch(status)
            {
                case ENfcIp1Status.InvalidPniInitiator:
                    return InvalidPniInitiatorDesc;

                case ENfcIp1Status.InvalidPniTarget:
                    return InvalidPniTargetDesc;

                case ENfcIp1Status.InvalidLenByte:
                    return InvalidLenByteDesc;

                case ENfcIp1Status.InvalidDataLength:
                    return InvalidDataLengthDesc;

                // Reached only by an integer cast to ENfcIp1Status that matches none of the four
                // members.
                default:
                    return "Unknown error";
            }
        }

        /// <summary>
        /// Maps a status name string to its description. statusName must not be null, because
        /// Equals is called on it directly. For example, "INVALID_LEN_BYTE" matches InvalidLenByte
        /// and returns InvalidLenByteDesc.
        /// </summary>
        public string GetDescription(String statusName)
        {
            if(statusName.Equals(InvalidPniInitiator))
            {
                return GetDescription(ENfcIp1Status.InvalidPniInitiator);
            }
            else if(statusName.Equals(InvalidPniTarget))
            {
                return GetDescription(ENfcIp1Status.InvalidPniTarget);
            }
            else if(statusName.Equals(InvalidLenByte))
            {
                return GetDescription(ENfcIp1Status.InvalidLenByte);
            }
            else if(statusName.Equals(InvalidDataLength))
            {
                return GetDescription(ENfcIp1Status.InvalidDataLength);
            }

            // Any name that is not one of the four constants, such as a status defined by the base
            // class, is resolved by the base class's GetBaseDescription.
            return this.GetBaseDescription(statusName);
        }

        /// <summary>
        /// Inverse of the name constants: it returns the string form of an enum value, which the
        /// string overloads in this class switch on.
        /// </summary>
        public string GetNameString(ENfcIp1Status status)
        {
            switch (status)
            {
                case ENfcIp1Status.InvalidPniTarget:
                    return InvalidPniTarget;

                case ENfcIp1Status.InvalidPniInitiator:
                    return InvalidPniInitiator;

                case ENfcIp1Status.InvalidLenByte:
                    return InvalidLenByte;

                case ENfcIp1Status.InvalidDataLength:
                    return InvalidDataLength;

            }

            // The switch has no default, so out-of-range values fall through to here.
            return "Unknown error";
        }

        /// <summary>
        /// Returns a category label shared by related statuses. Both PNI statuses give "PNI
        /// validity", so a caller grouping by label merges initiator and target PNI errors.
        /// </summary>
        public static string GetErrorLabel(ENfcIp1Status status)
        {
            switch (status)
            {
                case ENfcIp1Status.InvalidPniInitiator:
                case ENfcIp1Status.InvalidPniTarget:
                    return "PNI validity";

                case ENfcIp1Status.InvalidLenByte:
                    return "LEN byte validity";

                case ENfcIp1Status.InvalidDataLength:
                    return "Data payload length validity";

            }
            // This overload returns "Unknown" for an unmatched value, while the string overload
            // returns String.Empty.
            return "Unknown";
        }

        /// <summary>
        /// Works because the name fields are const, which lets them serve as case labels. A null or
        /// unrecognised name matches no case and returns String.Empty rather than throwing.
        /// </summary>
        public static string GetErrorLabel(string status)
        {
            switch (status)
            {
                case InvalidPniInitiator:
                    return GetErrorLabel(ENfcIp1Status.InvalidPniInitiator);

                case InvalidPniTarget:
                    return GetErrorLabel(ENfcIp1Status.InvalidPniTarget);

                case InvalidLenByte:
                    return GetErrorLabel(ENfcIp1Status.InvalidLenByte);

                case InvalidDataLength:
                    return GetErrorLabel(ENfcIp1Status.InvalidDataLength);
            }
            return String.Empty;
        }

        /// <summary>
        /// Returns ERelevantError.error only when the status belongs to one of the event types
        /// listed under its case, and none for any other pair. This includes a status missing from
        /// the switch and a null status. Both eventType and its EventType must be non-null for the
        /// listed statuses, because Equals is called on EventType.
        /// </summary>
        public static ERelevantError IsRelevantError(string status, CEventType eventType)
        {
            // Stays none unless a case below matches both the status and the event type.
            ERelevantError error = ERelevantError.none;

            switch(status)
            {
                // Initiator PNI errors count only on the three initiator DEP frames: DEP_REQ,
                // DEP_REQ_ACK and DEP_REQ_NACK.
                case InvalidPniInitiator:
                    // relevant only if on X_REQ_XXX or X_RES_XXX
                    if( (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.DEP_REQ))) || 
                        (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.DEP_REQ_ACK))) ||
                        (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.DEP_REQ_NACK))) )
                    {
                        error = ERelevantError.error;
                    }
                    break;

                // A target PNI error counts only on DEP_RES or DEP_RES_ACK events.
                case InvalidPniTarget:
                    // relevant only if on X_REQ_XXX or X_RES_XXX
                    if((eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.DEP_RES))) || 
                        (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.DEP_RES_ACK))))
                    {
                        error = ERelevantError.error;
                    }
                    break;
                // These two literal status names are not constants of this class. They share the
                // relevance list of InvalidLenByte through case fall-through.
                case "FRAME_NOT_COMPLETE":
                case "CRC_ERROR":
                case InvalidLenByte:
                   // Twenty event types qualify: ATR, WUP, PSL, DSL and RLS in both directions,
                   // plus every DEP variant, ATTENTION and TARGET_PRESENT. Anticollision frames
                   // such as SENS_REQ or SEL_RES are not listed. For example, "CRC_ERROR" on
                   // DEP_REQ gives error, while "CRC_ERROR" on SENS_REQ gives none.
                   if( (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.ATR_REQ))) || 
                        (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.ATR_RES))) || 
                        (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.DEP_REQ))) ||
                        (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.DEP_RES))) ||
                        (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.DEP_REQ_ACK))) ||
                        (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.DEP_RES_ACK))) ||
                        (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.DEP_REQ_NACK))) ||
                        (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.DEP_RES_NACK))) ||
                        (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.DEP_REQ_TIMEOUT))) ||
                        (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.DEP_RES_TIMEOUT))) ||
                        (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.ATTENTION))) ||
                        (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.TARGET_PRESENT))) ||
                        (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.PSL_REQ))) ||
                        (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.PSL_RES))) ||
                        (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.DSL_REQ))) ||
                        (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.DSL_RES))) ||
                        (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.RLS_REQ))) ||
                        (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.RLS_RES))) ||
                        (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.WUP_REQ))) ||
                       (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.WUP_RES))))
                    {
                        error = ERelevantError.error;
                    }
                    break;

                // Both operands of the condition test DEP_RES, so in effect only a DEP_RES event
                // marks this status as an error.
                case InvalidDataLength:
                    // relevant if on any response
                    if( (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.DEP_RES))) || 
                        (eventType.EventType.Equals(CNFCType.GetNFCTypeLabel(CNFCType.ENFCType.DEP_RES))))
                    {
                        error = ERelevantError.error;
                    }
                    break;
            }
            return error;
        }

        /// <summary>
        /// Status name strings. They are const so the switches can use them as case labels, and
        /// they are the values held in StatusName.
        /// </summary>
        public const string InvalidPniInitiator = "INVALID_PNI_INITIATOR";
        public const string InvalidPniTarget = "INVALID_PNI_TARGET";
        public const string InvalidLenByte = "INVALID_LEN_BYTE";
        public const string InvalidDataLength = "INVALID_DATA_LENGTH";

        /// <summary>
        /// GetDescription returns only this prefix for initiator PNI errors. The more specific
        /// initiator texts below are separate constants that GetDescription does not return.
        /// </summary>
        public const string InvalidPniInitiatorDesc ="Invalid PNI: ";
        /// <summary>
        /// Alternative initiator PNI explanations for the start, ACK, NACK and NACK PDU cases.
        /// </summary>
        public const string InvalidPniInitiatorStartDesc = "First DEP_REQ must have a PNI = 0";
        public const string InvalidPniInitiatorAckDesc = "PNI must have been incremented";
        public const string InvalidPniInitiatorNackDesc = 
            "DEP_REQ not aknowledged by Target, the PNI must have been current PNI minus 1";
        public const string InvalidPniInititatorNackPduDesc = "PNI of the NACK_PDU must be current PNI minus 1";
        public const string InvalidPniTargetDesc = "Invalid PNI: PNI must be the same than previous POLLER frame";
        /// <summary>
        /// States the rule LEN = payload bytes + 1, with LEN from 2 to 255. A 4-byte payload, for
        /// example, needs LEN = 5.
        /// </summary>
        public const string InvalidLenByteDesc =
                "Invalid LEN byte: the LEN byte must be the number of bytes to be transmitted in the payload plus 1. " +
                "The range of the Length must be 2 to 255.";
        public const string InvalidDataLengthDesc= 
            "Invalid data length: too many bytes in data payload sent.";

    	/// <summary>
    	/// Nested inside the class, so code outside it names the type as
    	/// CNfcIp1Status.ENfcIp1Status.
    	/// </summary>
    	public enum ENfcIp1Status
		{
			InvalidPniInitiator,
			InvalidPniTarget,
			InvalidLenByte,
			InvalidDataLength
		}
    }
}
