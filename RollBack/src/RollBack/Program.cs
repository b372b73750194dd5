/*
 * Starts the backup desktop application. It configures logging, records the command line, hooks a
 * handler for UI-thread exceptions and runs the main form until it closes. The form is stored in
 * AppUI.m_MainApp before the message loop starts. An exception escaping startup or the loop goes
 * to the console, then to the log and a dialog, and ends the process with exit code -1.
 */
using System;
using System.Windows.Forms;

using System.IO;

using RollBackLib.src;
using RollBackLib.src.utils;
using RollBack.src;
using RollBack.src.ui;
using log4net;

using RollbackLib.src.utils;

namespace RollBack
{
    public static class Program
    {
        private static readonly ILog log = LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [STAThread]
       
        static void Main() 
        {
      
            try
            {
                
                Application.EnableVisualStyles();
                
                string strExeFilePath = Path.GetDirectoryName(Application.ExecutablePath);
                // Logging is configured first so that the startup messages below are written with
                // that configuration.
                configureLogger(strExeFilePath);
                
                // Spit out all the command line arguments
                string strArgs = "";
                // The first element is the executable path. Each element gets a leading space, so
                // the arguments "app.exe /x" log as < app.exe /x>.
                foreach (string arg in Environment.GetCommandLineArgs())
                {
                    strArgs = strArgs + " " + arg;
                }
                log.Info( "Program arguments are <"+strArgs+">");

                // Add global thread exception handler
                Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);

                 
                BackupAppForm form=new BackupAppForm();
                // Set before Run so AppUI can reach the main form once the loop is running.
                AppUI.m_MainApp = form;
                Application.Run(form);

                log.Info("------- Shutting down Backup application\n");
                
            }
            catch (Exception e)
            {
                // Can get exception when installing as an executable before this configured
                Console.WriteLine("Caught an exception "+e.Message);
                if(log!=null)
                {
                    log.Fatal("Caught an exception ", e);
                    AppUI.ShowException(e.Message,e);                                                                                  
                    Environment.Exit(-1);
                }
            }
        }

        /// <summary>
        /// Logs the UI-thread exception as a warning and shows it.
        /// </summary>
        static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            log.Warn( "Got a UI Thread exception", e.Exception);
            AppUI.ShowException("Got a UI error",e.Exception);
           
        }

        /// <summary>
        /// Passes Resources directories to Logger.configureLogger, given relative to both the
        /// working directory and the executable's directory.
        /// </summary>
        public static void configureLogger(string exeParentDir)
        {
            // Configure with an xml file
            string[] probe_paths = new string[] {
                "./Resources/",
                "../../Resources/",
                exeParentDir+"./Resources/",
                exeParentDir+"/../Resources",
                exeParentDir+"/../../Resources"            
            };
            Logger.configureLogger(probe_paths);
            log.Info("------- Starting Rollback.  Version=" + AppUtils.getApplicationVersion() + " Build=" + SVNVersionInfo.Revision + " AppDataPath=" + Application.UserAppDataPath);

        }

    }
}
