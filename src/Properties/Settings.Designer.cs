//------------------------------------------------------------------------------
// The decoder's settings: the label of each NFC frame type, application-scoped, with its
// protocol name as default.
//------------------------------------------------------------------------------

namespace DecoderNFC.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ALL_REQ")]
        public string EventType_ALL_REQ
        {
            get
            {
                return ((string)(this["EventType_ALL_REQ"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ATR_REQ")]
        public string EventType_ATR_REQ
        {
            get
            {
                return ((string)(this["EventType_ATR_REQ"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ATR_RES")]
        public string EventType_ATR_RES
        {
            get
            {
                return ((string)(this["EventType_ATR_RES"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DEP_REQ")]
        public string EventType_DEP_REQ
        {
            get
            {
                return ((string)(this["EventType_DEP_REQ"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DEP_RES")]
        public string EventType_DEP_RES
        {
            get
            {
                return ((string)(this["EventType_DEP_RES"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DSL_REQ")]
        public string EventType_DSL_REQ
        {
            get
            {
                return ((string)(this["EventType_DSL_REQ"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DSL_RES")]
        public string EventType_DSL_RES
        {
            get
            {
                return ((string)(this["EventType_DSL_RES"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("NFCID1")]
        public string EventType_NFCID1
        {
            get
            {
                return ((string)(this["EventType_NFCID1"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("PSL_REQ")]
        public string EventType_PSL_REQ
        {
            get
            {
                return ((string)(this["EventType_PSL_REQ"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("PSL_RES")]
        public string EventType_PSL_RES
        {
            get
            {
                return ((string)(this["EventType_PSL_RES"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("RLS_REQ")]
        public string EventType_RSL_REQ
        {
            get
            {
                return ((string)(this["EventType_RSL_REQ"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("RLS_RES")]
        public string EventType_RSL_RES
        {
            get
            {
                return ((string)(this["EventType_RSL_RES"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SDD_REQ")]
        public string EventType_SDD_REQ
        {
            get
            {
                return ((string)(this["EventType_SDD_REQ"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SEL_REQ")]
        public string EventType_SEL_REQ
        {
            get
            {
                return ((string)(this["EventType_SEL_REQ"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SEL_RES")]
        public string EventType_SEL_RES
        {
            get
            {
                return ((string)(this["EventType_SEL_RES"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SENS_REQ")]
        public string EventType_SENS_REQ
        {
            get
            {
                return ((string)(this["EventType_SENS_REQ"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SENS_RES")]
        public string EventType_SENS_RES
        {
            get
            {
                return ((string)(this["EventType_SENS_RES"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SLP_REQ")]
        public string EventType_SLP_REQ
        {
            get
            {
                return ((string)(this["EventType_SLP_REQ"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("WUP_REQ")]
        public string EventType_WUP_REQ
        {
            get
            {
                return ((string)(this["EventType_WUP_REQ"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("WUP_RES")]
        public string EventType_WUP_RES
        {
            get
            {
                return ((string)(this["EventType_WUP_RES"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DEP_REQ_ACK")]
        public string EventType_DEP_REQ_ACK
        {
            get
            {
                return ((string)(this["EventType_DEP_REQ_ACK"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DEP_REQ_NACK")]
        public string EventType_DEP_REQ_NACK
        {
            get
            {
                return ((string)(this["EventType_DEP_REQ_NACK"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DEP_RES_ACK")]
        public string EventType_DEP_RES_ACK
        {
            get
            {
                return ((string)(this["EventType_DEP_RES_ACK"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DEP_RES_NACK")]
        public string EventType_DEP_RES_NACK
        {
            get
            {
                return ((string)(this["EventType_DEP_RES_NACK"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ATTENTION")]
        public string EventType_ATTENTION
        {
            get
            {
                return ((string)(this["EventType_ATTENTION"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("TARGET_PRESENT")]
        public string EventType_TARGET_PRESENT
        {
            get
            {
                return ((string)(this["EventType_TARGET_PRESENT"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DEP_REQ_TIMEOUT")]
        public string EventType_DEP_REQ_TIMEOUT
        {
            get
            {
                return ((string)(this["EventType_DEP_REQ_TIMEOUT"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DEP_RES_TIMEOUT")]
        public string EventType_DEP_RES_TIMEOUT
        {
            get
            {
                return ((string)(this["EventType_DEP_RES_TIMEOUT"]));
            }
        }
    }
}
