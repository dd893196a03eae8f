/*
 * 用户设置（保存在用户配置文件中）。
 */
using System.Configuration;

namespace Cyleto.Properties
{
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single shared instance so that reads and writes from several
        /// threads are serialized.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// 是否为试用
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsTrial
        {
            // Reads true until the user value changes, and a change persists only after Save is
            // called.
            get { return (bool)this["IsTrial"]; }
            set { this["IsTrial"] = value; }
        }
    }
}
