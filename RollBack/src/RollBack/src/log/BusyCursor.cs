using System;
using System.Windows.Forms;

namespace RollBack.src.log
{
    /// <summary>
    /// Shows the wait cursor on a control until disposed.
    /// </summary>
    public class BusyCursor : IDisposable
    {
        private readonly Control m_control;
        private readonly Cursor m_previousCursor;

        public BusyCursor(Control control)
        {
            m_control = control;
            m_previousCursor = control.Cursor;
            control.Cursor = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            m_control.Cursor = m_previousCursor;
        }
    }
}
