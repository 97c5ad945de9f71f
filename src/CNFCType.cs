/*
 * Stores an NFC event's type as a label string and converts between the ENFCType enum and the
 * labels configured in the project settings. The labels are cached in CSettingsWrapper, which
 * every label lookup loads lazily before reading. Because the event type is kept only as a label,
 * IsType and callers such as CNfcIp1Status.IsRelevantError compare strings rather than enum
 * values. Static helpers test whether a string is one of the configured labels and build the lists
 * of initiator-side and target-side labels.
 */
namespace DecoderNFC
{
    using System;
    using DecodeUtils;
    using DecoderNFC.Properties;
    using System.Collections.Generic;
    using DecodeUtils.Events;

    /// <summary>
    /// Serializable event type whose EventType property holds a configured label rather than the
    /// enum value.
    /// </summary>
    [Serializable()]
    public class CNFCType : CEventType
    {
        /// <summary>
        /// Twenty-eight frame kinds grouped as common, T1T and T4A frames. Each member maps to one
        /// settings label in GetNFCTypeLabel.
        /// </summary>
        public enum ENFCType
        {
            // commons
            SENS_REQ, SENS_RES,
            // T1T
             ALL_REQ, SEL_REQ, SDD_REQ, NFCID1, SEL_RES, SLP_REQ,
            // T4A
             ATR_REQ, ATR_RES,
             WUP_REQ, WUP_RES,
             PSL_REQ, PSL_RES,
             DEP_REQ, DEP_REQ_ACK, DEP_REQ_NACK,
             ATTENTION, DEP_REQ_TIMEOUT,
             DEP_RES, DEP_RES_ACK, DEP_RES_NACK,
             TARGET_PRESENT, DEP_RES_TIMEOUT,
             DSL_REQ, DSL_RES,
             RLS_REQ, RLS_RES
        } ;

        /// <summary>
        /// Prefix shared by every event type label in the settings, which IsNFCType uses to pick
        /// those properties out.
        /// </summary>
        private const string PROPERTY_PREFIX = "EventType_";

        /// <summary>
        /// Starts as the generic BASE_EVENT label from the base class until ChangeType or a
        /// specific constructor sets an NFC label.
        /// </summary>
        public CNFCType()
        {
            EventType = CEventType.GetTypeBaseLabel(CEventType.EEventTypeBase.BASE_EVENT);
        }

        /// <summary>
        /// Stores the configured label of the given frame kind. Settings are loaded on first use
        /// inside GetNFCTypeLabel.
        /// </summary>
        public CNFCType(ENFCType type)
        {
            this.EventType = GetNFCTypeLabel(type);
        }

        /// <summary>
        ///  Use this for creating generic event Type like REQUEST, RESPONSE, ERROR, UNKNOWN ...
        /// </summary>
        /// <param name="type"></param>
        public CNFCType(DecodeUtils.CEventType.EEventTypeBase type)
        {
            this.EventType = DecodeUtils.CEventType.GetTypeBaseLabel(type);
        }

        /// <summary>
        /// Overwrites the stored label in place, so the same object can be reclassified after its
        /// frame is decoded further.
        /// </summary>
        public void ChangeType(ENFCType eventType)
        {
            EventType = GetNFCTypeLabel(eventType);
        }

        /// <summary>
        /// Compares labels, not enums. If two settings shared one label, both enum values would
        /// match.
        /// </summary>
        public bool IsType(ENFCType type)
        {
            return this.EventType == GetNFCTypeLabel(type);
        }

        /// <summary>
        /// Maps each enum member to its cached settings label. It loads the cache first, so the
        /// result reflects the settings rather than the initial field values.
        /// </summary>
        public static string GetNFCTypeLabel(CNFCType.ENFCType eventType)
        {
            if (!CSettingsWrapper.IsLoadedFromSettings)
                CSettingsWrapper.LoadPropertiesFromSettings();

            switch (eventType)
            {
                case ENFCType.ALL_REQ: return CSettingsWrapper.EventType_ALL_REQ;
                case ENFCType.ATR_REQ: return CSettingsWrapper.EventType_ATR_REQ;
                case ENFCType.ATR_RES: return CSettingsWrapper.EventType_ATR_RES;
                case ENFCType.DEP_REQ: return CSettingsWrapper.EventType_DEP_REQ;
                case ENFCType.DEP_RES: return CSettingsWrapper.EventType_DEP_RES;
                case ENFCType.DEP_REQ_ACK: return CSettingsWrapper.EventType_DEP_REQ_ACK;
                case ENFCType.DEP_REQ_NACK: return CSettingsWrapper.EventType_DEP_REQ_NACK;
                case ENFCType.DEP_RES_ACK: return CSettingsWrapper.EventType_DEP_RES_ACK;
                case ENFCType.DEP_RES_NACK: return CSettingsWrapper.EventType_DEP_RES_NACK;
                case ENFCType.ATTENTION: return CSettingsWrapper.EventType_ATTENTION;
                case ENFCType.TARGET_PRESENT: return CSettingsWrapper.EventType_TARGET_PRESENT;
                case ENFCType.DEP_REQ_TIMEOUT: return CSettingsWrapper.EventType_DEP_REQ_TIMEOUT;
                case ENFCType.DEP_RES_TIMEOUT: return CSettingsWrapper.EventType_DEP_RES_TIMEOUT;
                case ENFCType.DSL_REQ: return CSettingsWrapper.EventType_DSL_REQ;
                case ENFCType.DSL_RES: return CSettingsWrapper.EventType_DSL_RES;
                case ENFCType.NFCID1: return CSettingsWrapper.EventType_NFCID1;
                case ENFCType.PSL_REQ: return CSettingsWrapper.EventType_PSL_REQ;
                case ENFCType.PSL_RES: return CSettingsWrapper.EventType_PSL_RES;
                // The RLS enum members read the settings entries spelled RSL.
                case ENFCType.RLS_REQ: return CSettingsWrapper.EventType_RSL_REQ;
                case ENFCType.RLS_RES: return CSettingsWrapper.EventType_RSL_RES;
                case ENFCType.SDD_REQ: return CSettingsWrapper.EventType_SDD_REQ;
                case ENFCType.SEL_REQ: return CSettingsWrapper.EventType_SEL_REQ;
                case ENFCType.SEL_RES: return CSettingsWrapper.EventType_SEL_RES;
                case ENFCType.SENS_REQ: return CSettingsWrapper.EventType_SENS_REQ;
                case ENFCType.SENS_RES: return CSettingsWrapper.EventType_SENS_RES;
                case ENFCType.SLP_REQ: return CSettingsWrapper.EventType_SLP_REQ;
                case ENFCType.WUP_REQ: return CSettingsWrapper.EventType_WUP_REQ;
                case ENFCType.WUP_RES: return CSettingsWrapper.EventType_WUP_RES;
                // All 28 members have a case, so only a cast out-of-range value gets String.Empty.
                default: return String.Empty;

            }
        }

        /// <summary>
        /// Scans every settings property whose name has the EventType_ prefix and returns true when
        /// eventType equals its default value. It reads DefaultValue, not the current value cached
        /// in CSettingsWrapper, and it does not load the wrapper.
        /// </summary>
        public static bool IsNFCType(String eventType)
        {
            foreach (System.Configuration.SettingsProperty property in DecoderNFC.Properties.Settings.Default.Properties)
            {
                if (property.Name.StartsWith(PROPERTY_PREFIX))
                {
                    if (eventType == property.DefaultValue.ToString())
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets a list of all type label that are initiator's types.
        /// </summary>
        /// <returns>A list of all type label that are initiator's types.</returns>
        public static List<string> GetReaderNFCTypeLabel()
        {
            if (!CSettingsWrapper.IsLoadedFromSettings)
                CSettingsWrapper.LoadPropertiesFromSettings();

            // Fresh list on each call, so callers may change it freely. It holds the 15 initiator
            // labels plus the literal "Unknown". ATTENTION also appears in the target list.
            var label = new List<String>
            {
                CSettingsWrapper.EventType_ALL_REQ,
                CSettingsWrapper.EventType_ATR_REQ,
                CSettingsWrapper.EventType_DEP_REQ,
                CSettingsWrapper.EventType_DEP_REQ_ACK,
                CSettingsWrapper.EventType_DEP_REQ_NACK,
                CSettingsWrapper.EventType_ATTENTION,
                CSettingsWrapper.EventType_DEP_REQ_TIMEOUT,
                CSettingsWrapper.EventType_DSL_REQ,
                CSettingsWrapper.EventType_PSL_REQ,
                CSettingsWrapper.EventType_RSL_REQ,
                CSettingsWrapper.EventType_SDD_REQ,
                CSettingsWrapper.EventType_SEL_REQ,
                CSettingsWrapper.EventType_SENS_REQ,
                CSettingsWrapper.EventType_SLP_REQ,
                CSettingsWrapper.EventType_WUP_REQ,
                "Unknown"
            };
            return label;
        }

        /// <summary>
        /// Gets a list of all type label that are target's types.
        /// </summary>
        /// <returns>A list of all type label that are target's types.</returns>
        public static List<string> GetCardNFCTypeLabel()
        {
            // Loads the cache on first use, like the other lookups, before reading the labels.
            if (!CSettingsWrapper.IsLoadedFromSettings)
                CSettingsWrapper.LoadPropertiesFromSettings();

            // Fresh list of the 14 target-side labels. Unlike the initiator list, it has no
            // "Unknown" entry.
            var label = new List<String>
            {
                CSettingsWrapper.EventType_ATR_RES,
                CSettingsWrapper.EventType_DEP_RES,
                CSettingsWrapper.EventType_DEP_RES_ACK,
                CSettingsWrapper.EventType_DEP_RES_NACK,
                CSettingsWrapper.EventType_ATTENTION,
                CSettingsWrapper.EventType_TARGET_PRESENT,
                CSettingsWrapper.EventType_DEP_RES_TIMEOUT,
                CSettingsWrapper.EventType_DSL_RES,
                CSettingsWrapper.EventType_NFCID1,
                CSettingsWrapper.EventType_PSL_RES,
                CSettingsWrapper.EventType_RSL_RES,
                CSettingsWrapper.EventType_SEL_RES,
                CSettingsWrapper.EventType_SENS_RES,
                CSettingsWrapper.EventType_WUP_RES
            };
            return label;
        }
    }
}
