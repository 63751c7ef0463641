/*
 * Default is a single synchronized instance. HeaderVisibility and ReadOnly are user-scoped
 * booleans stored by name through the base indexer, with defaults True and False.
 */
using System.Configuration;

namespace BririFen.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool HeaderVisibility
        {
            get { return (bool)this["HeaderVisibility"]; }
            set { this["HeaderVisibility"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ReadOnly
        {
            get { return (bool)this["ReadOnly"]; }
            set { this["ReadOnly"] = value; }
        }
    }
}
