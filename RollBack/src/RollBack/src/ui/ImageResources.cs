using System.Drawing;
using System.Windows.Forms;
using RollBackUI.Properties;

namespace RollBack.src.ui
{
    /// <summary>
    /// The one image list that tabs, trees and lists share; Indexes names the place of each image.
    /// </summary>
    public class ImageResources
    {
        public static readonly ImageResources m_resources = new ImageResources();

        public ImageList m_imageList = new ImageList();

        public static class Indexes
        {
            public const int m_playButtonImage = 0;
            public const int m_pauseButtonImage = 2;
            public const int m_playButtonDisabledImage = 3;
            public const int m_restoreBackupImage = 4;
            public const int m_saveButtonImage = 6;
            public const int m_saveMultipleButtonImage = 7;
            public const int m_historicalGraphImage = 9;
            public const int m_logMessageImage = 10;
            public const int m_folderIconClosed = 11;
        }

        /// <summary>
        /// The order follows Indexes; the backup, settings and stop images stand at 1, 5 and 8,
        /// the image indexes that the designers set.
        /// </summary>
        private ImageResources()
        {
            m_imageList.Images.AddRange(new Image[] {
                Resources.PlayButtonImage, Resources.BackupImage, Resources.PauseButtonImage,
                Resources.PlayButtonDisabledImage, Resources.RestoreBackupImage, Resources.SettingsButtonImage,
                Resources.SaveButtonImage, Resources.SaveMultipleButtonImage, Resources.StopButtonImage,
                Resources.HistoricalGraphImage, Resources.LogMessages, new Bitmap(16, 16) });
        }
    }
}
