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
            if (!m_disabled && viewer != null && viewer.IsHandleCreated)
            {
                string line = RenderLoggingEvent(loggingEvent);
                viewer.BeginInvoke((MethodInvoker)delegate { viewer.addLogMessage(line); });
            }
        }
    }
}
