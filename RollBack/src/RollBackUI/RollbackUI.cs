using System.Configuration;
using System.Drawing;

namespace RollBackUI
{
    /// <summary>
    /// The user's window and start-up settings, kept between runs.
    /// </summary>
    internal sealed class RollbackUI : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized returns a wrapper whose reads and writes are serialized across threads.
        /// </summary>
        private static RollbackUI defaultInstance = ((RollbackUI)(ApplicationSettingsBase.Synchronized(new RollbackUI())));

        public static RollbackUI Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// User-scoped: a changed value is kept for the next run only after Save is called on
        /// Default.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("800, 640")]
        public Size ApplicationSize
        {
            get { return ((Size)(this["ApplicationSize"])); }
            set { this["ApplicationSize"] = value; }
        }

        /// <summary>
        /// Default True matches the welcome page's check box, which starts checked.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowWelcomeTabAsStartTab
        {
            get { return ((bool)(this["ShowWelcomeTabAsStartTab"])); }
            set { this["ShowWelcomeTabAsStartTab"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("270")]
        public int ExplorerAndBackupJobsSplitter2Height
        {
            get { return ((int)(this["ExplorerAndBackupJobsSplitter2Height"])); }
            set { this["ExplorerAndBackupJobsSplitter2Height"] = value; }
        }
    }
}
