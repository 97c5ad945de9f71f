/*
 * Caches the event type labels from the project settings in static fields, so that label lookups
 * do not read the settings object each time. LoadPropertiesFromSettings copies each of the 28
 * labels from Settings.Default into its matching field and raises IsLoadedFromSettings. Callers
 * such as CNFCType check that flag and call the load on first use. Until then every field keeps
 * its String.Empty initial value, so code that reads the fields directly must make sure a load has
 * happened first.
 */
using DecoderNFC.Properties;

namespace DecoderNFC
{
    using System;
    using DecodeUtils;

    /// <summary>
    /// Static holder shared by the whole process. One load serves every caller after it, and the
    /// fields are public and writable.
    /// </summary>
    public static class CSettingsWrapper
    {
        /// <summary>
        /// Copies the current value of each event type setting into its field, one to one. Calling
        /// it again re-reads the settings and overwrites any value assigned to the fields since.
        /// </summary>
        public static void LoadPropertiesFromSettings()
        {
            // The flag is raised before the copies, so from this point on the lazy checks in
            // CNFCType skip loading.
            IsLoadedFromSettings = true;

            EventType_ALL_REQ = DecoderNFC.Properties.Settings.Default.EventType_ALL_REQ;
            EventType_ATR_REQ = DecoderNFC.Properties.Settings.Default.EventType_ATR_REQ;
            EventType_ATR_RES = DecoderNFC.Properties.Settings.Default.EventType_ATR_RES;
            EventType_DEP_REQ = DecoderNFC.Properties.Settings.Default.EventType_DEP_REQ;
            EventType_DEP_RES = DecoderNFC.Properties.Settings.Default.EventType_DEP_RES;
            EventType_DSL_REQ = DecoderNFC.Properties.Settings.Default.EventType_DSL_REQ;
            EventType_DSL_RES = DecoderNFC.Properties.Settings.Default.EventType_DSL_RES;
            EventType_NFCID1 = DecoderNFC.Properties.Settings.Default.EventType_NFCID1;
            EventType_PSL_REQ = DecoderNFC.Properties.Settings.Default.EventType_PSL_REQ;
            EventType_PSL_RES = DecoderNFC.Properties.Settings.Default.EventType_PSL_RES;
            EventType_RSL_REQ = DecoderNFC.Properties.Settings.Default.EventType_RSL_REQ;
            EventType_RSL_RES = DecoderNFC.Properties.Settings.Default.EventType_RSL_RES;
            EventType_SDD_REQ = DecoderNFC.Properties.Settings.Default.EventType_SDD_REQ;
            EventType_SEL_REQ = DecoderNFC.Properties.Settings.Default.EventType_SEL_REQ;
            EventType_SEL_RES = DecoderNFC.Properties.Settings.Default.EventType_SEL_RES;
            EventType_SENS_REQ = DecoderNFC.Properties.Settings.Default.EventType_SENS_REQ;
            EventType_SENS_RES = DecoderNFC.Properties.Settings.Default.EventType_SENS_RES;
            EventType_SLP_REQ = DecoderNFC.Properties.Settings.Default.EventType_SLP_REQ;
            EventType_WUP_REQ = DecoderNFC.Properties.Settings.Default.EventType_WUP_REQ;
            EventType_WUP_RES = DecoderNFC.Properties.Settings.Default.EventType_WUP_RES;
            EventType_DEP_REQ_ACK = DecoderNFC.Properties.Settings.Default.EventType_DEP_REQ_ACK;
            EventType_DEP_REQ_NACK = DecoderNFC.Properties.Settings.Default.EventType_DEP_REQ_NACK;
            EventType_DEP_RES_ACK = DecoderNFC.Properties.Settings.Default.EventType_DEP_RES_ACK;
            EventType_DEP_RES_NACK = DecoderNFC.Properties.Settings.Default.EventType_DEP_RES_NACK;
            EventType_ATTENTION = DecoderNFC.Properties.Settings.Default.EventType_ATTENTION;
            EventType_TARGET_PRESENT = DecoderNFC.Properties.Settings.Default.EventType_TARGET_PRESENT;
            EventType_DEP_REQ_TIMEOUT = DecoderNFC.Properties.Settings.Default.EventType_DEP_REQ_TIMEOUT;
            EventType_DEP_RES_TIMEOUT = DecoderNFC.Properties.Settings.Default.EventType_DEP_RES_TIMEOUT;
        }

        // Commons
        public static string EventType_ALL_REQ = String.Empty;
        /// <summary>
        /// Initial values only. Each field is replaced by LoadPropertiesFromSettings, whose
        /// assignments cover all 28 of them.
        /// </summary>
        public static string EventType_ATR_REQ = String.Empty;
        public static string EventType_ATR_RES = String.Empty;
        public static string EventType_DEP_REQ = String.Empty;
        public static string EventType_DEP_REQ_ACK = String.Empty;
        public static string EventType_DEP_REQ_NACK = String.Empty;
        public static string EventType_DEP_RES = String.Empty;
        public static string EventType_DEP_RES_ACK = String.Empty;
        public static string EventType_DEP_RES_NACK = String.Empty;
        public static string EventType_DSL_REQ = String.Empty;
        public static string EventType_DSL_RES = String.Empty;
        public static string EventType_NFCID1 = String.Empty;
        public static string EventType_PSL_REQ = String.Empty;
        public static string EventType_PSL_RES = String.Empty;
        public static string EventType_RSL_REQ = String.Empty;
        public static string EventType_RSL_RES = String.Empty;
        public static string EventType_SDD_REQ = String.Empty;
        public static string EventType_SEL_REQ = String.Empty;
        public static string EventType_SEL_RES = String.Empty;
        public static string EventType_SENS_REQ = String.Empty;
        public static string EventType_SENS_RES = String.Empty;
        public static string EventType_SLP_REQ = String.Empty;
        public static string EventType_WUP_REQ = String.Empty;
        public static string EventType_WUP_RES = String.Empty;
        public static string EventType_ATTENTION = String.Empty;
        public static string EventType_TARGET_PRESENT = String.Empty;
        public static string EventType_DEP_REQ_TIMEOUT = String.Empty;
        public static string EventType_DEP_RES_TIMEOUT = String.Empty;

        /// <summary>
        /// Set only by LoadPropertiesFromSettings. Readers test it to decide whether a load is
        /// still needed.
        /// </summary>
        public static Boolean IsLoadedFromSettings = false;
    }
}
