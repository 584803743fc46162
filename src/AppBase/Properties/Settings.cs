using System;
using System.Configuration;

namespace AppBase.Properties
{
    /// <summary>
    /// User settings of the base library.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Name of the options page shown when the options dialog opens.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string OptionsActiveNode
        {
            get { return (string)this["OptionsActiveNode"]; }
            set { this["OptionsActiveNode"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("2011-01-01")]
        public DateTime LastAppStart
        {
            get { return (DateTime)this["LastAppStart"]; }
            set { this["LastAppStart"] = value; }
        }
    }
}
