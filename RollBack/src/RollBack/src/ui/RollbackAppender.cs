using System.Windows.Forms;
using log4net.Appender;
using log4net.Core;

namespace RollBack.src.ui
{
    /// <summary>
    /// log4net appender that writes each event to the Message Viewer on the UI thread.
    /// </summary>
    public class RollbackAppender : AppenderSkeleton
    {
        public volatile bool m_disabled;
        public LogMessageViewer m_LogMessageViewer;

        protected override bool RequiresLayout
        {
            get { return true; }
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            LogMessageViewer viewer = m_LogMessageViewer;
            // The viewer's tab may not have been shown yet: the lines go through the first of its
            // parents that has a window handle.
            if (!m_disabled && viewer != null)
            {
                string line = RenderLoggingEvent(loggingEvent);
                viewer.BeginInvoke((MethodInvoker)delegate { viewer.addLogMessage(line); });
            }
        }
    }
}
