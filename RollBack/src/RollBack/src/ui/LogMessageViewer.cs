/*
 * Holds log text in a read-only, unwrapped text box with both scroll bars. addLogMessage appends
 * to it and clearLogMessages empties it.
 */
using System.Windows.Forms;

namespace RollBack.src.ui
{
    /// <summary>
    /// The log lines of the running program.
    /// </summary>
    public class LogMessageViewer : UserControl
    {
        private TextBox m_messages = new TextBox();

        public LogMessageViewer()
        {
            m_messages.Multiline = true;
            m_messages.ReadOnly = true;
            m_messages.ScrollBars = ScrollBars.Both;
            m_messages.WordWrap = false;
            m_messages.Dock = DockStyle.Fill;
            Controls.Add(m_messages);
        }

        public void addLogMessage(string line)
        {
            // AppendText adds no line break, so each line passed in must carry its own.
            m_messages.AppendText(line);
        }

        public void clearLogMessages()
        {
            m_messages.Clear();
        }
    }
}
