/*
 * Bundles the delegates a backup job tab wires to its controls, so callers can build them once and
 * pass them around as one object.
 */
using System;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using RollBackLib.src;

namespace RollBack.src
{
    public class BackupJobTabEventHandlers
    {
        public EventHandler m_startButtonClickHandler;
        /// <summary>
        /// The constructor takes no stop handler, so this field stays null until a caller assigns
        /// it directly.
        /// </summary>
        public EventHandler m_stopButtonClickHandler;
        public EventHandler m_pauseButtonClickHandler;
        public EventHandler m_advancedButtonClickHandler;
        public EventHandler m_dragDropHandler;

        public BackupJobTabEventHandlers(EventHandler startButton, EventHandler pauseButton, EventHandler advancedButtonClickHandler, EventHandler dragDropHandler)
        {
            this.m_startButtonClickHandler = startButton;
            this.m_pauseButtonClickHandler = pauseButton;
            this.m_advancedButtonClickHandler = advancedButtonClickHandler;
            this.m_dragDropHandler = dragDropHandler;
        }
    }

}
