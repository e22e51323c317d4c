/*
 * Typed access to the application settings: one synchronized shared instance exposed through
 * Default, with read-only application-scoped values for timer intervals, the service name and the
 * database connection string, and one writable user-scoped value. Each property reads the
 * underlying settings entry by name and casts it, and a value missing from the config falls back
 * to the default in its attribute.
 */
using System.Configuration;

namespace BelneLia
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed partial class ServiceSettings : global::System.Configuration.ApplicationSettingsBase
    {

        /// <summary>
        /// Wrapped with Synchronized, so every access through Default goes through one synchronized
        /// instance.
        /// </summary>
        private static ServiceSettings defaultInstance = ((ServiceSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new ServiceSettings())));

        public static ServiceSettings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Application-scoped, so there is no setter; a config without this entry yields 300000.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300000")]
        public int ScheduledJobPoolingTimerInterval
        {
            get
            {
                return ((int)(this["ScheduledJobPoolingTimerInterval"]));
            }
        }


        /// <summary>
        /// User-scoped and writable; a change only persists if Save is called on the instance.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string old
        {
            get
            {
                return ((string)(this["old"]));
            }
            set
            {
                this["old"] = value;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SyraVioService")]
        public string ServiceName
        {
            get
            {
                return ((string)(this["ServiceName"]));
            }
        }

        /// <summary>
        /// Marked as a connection string setting; BelneLia and Program both read it through
        /// Default.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        [global::System.Configuration.DefaultSettingValueAttribute(@"Data Source=.\SyraVio;Initial Catalog=SyraVioSMSSender;Persist Security Info=True;User ID=sa;Password=YOUR_PASSWORD")]
        public string dbConnectionString
        {
            get
            {
                return ((string)(this["dbConnectionString"]));
            }
        }

        /// <summary>
        /// Read-only; a config without this entry yields 1000.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int CruiserTimerInterval
        {
            get
            {
                return ((int)(this["CruiserTimerInterval"]));
            }
        }
    }
}
