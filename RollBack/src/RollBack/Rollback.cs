/*
 * Declares a sealed class whose constructor and two handlers, matching the SettingChanging and
 * SettingsSaving event signatures, have empty bodies.
 */
using System.Configuration;
using System.ComponentModel;
using System.Windows.Forms;

namespace RollBack
{
    sealed class Rollback
    {
        public Rollback()
        {
        }

        private void SettingChangingEventHandler(object sender, SettingChangingEventArgs e) 
        {
        }

        private void SettingsSavingEventHandler(object sender, CancelEventArgs e) 
        {
        }
    }
}
