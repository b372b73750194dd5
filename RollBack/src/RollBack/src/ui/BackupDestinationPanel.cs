/*
 * Shows the progress of one backup or restore run: a read-only status line, a RunStatsView of
 * statistics, a progress bar and Start, Stop and Settings buttons. The host passes its click
 * callbacks to setButtonHandlers, and each button's Click event forwards to the matching callback.
 * While a run is in progress the host calls updateStatus over and over. That call sets the status
 * text, switches button labels and the progress-bar style when the run status changes, and feeds
 * statistics to the stats view and steps to the bar at a throttled rate.
 */
namespace RollBack.src.ui {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using RollBackLib.src.core;
    using RollBackLib.src.utils;
    
    
    public class BackupDestinationPanel : System.Windows.Forms.UserControl {
        
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        
        private System.Windows.Forms.TextBox m_statusText;
        
        /// <summary>
        /// Starts at construction time, so a progress step that arrives within about 30 ms of
        /// building the panel is dropped.
        /// </summary>
        private DateTime m_progressIndicatorLastUpdate = System.DateTime.Now;
        
        /// <summary>
        /// The three callbacks stay null until setButtonHandlers is called, and until then clicks
        /// do nothing.
        /// </summary>
        private EventHandler m_startButtonClickHandler;
        
        private EventHandler m_pauseButtonClickHandler;
        
        private EventHandler m_advancedButtonClickHandler;
        
        public System.Windows.Forms.Button m_startButton;
        
        public System.Windows.Forms.Button m_stopButton;
        
        public System.Windows.Forms.Button m_advancedButton;
        
        private System.Windows.Forms.TextBox m_status_text2;
        
        private System.Windows.Forms.ProgressBar m_progressIndicator;
        
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        
        private System.Windows.Forms.Label Progress;
        
        private System.Windows.Forms.Panel panel1;
        
        private System.Windows.Forms.Panel panel2;
        
        /// <summary>
        /// Each throttled call to updateDestinationPanelStats passes it a statistics object through
        /// addToJobRunStats.
        /// </summary>
        private RunStatsView m_runStatsView;

        /// <summary>
        /// Holds DateTime.MinValue until first set, so the first stats update is never throttled.
        /// </summary>
        private DateTime m_lastUpdateTime;
        
        private System.Windows.Forms.ToolTip t1;
        
        private System.Windows.Forms.ToolTip t2;
        
        private System.Windows.Forms.ToolTip t3;
        
        public BackupDestinationPanel() {
            this.InitializeComponent();
            // Has to come after InitializeComponent, which is what creates m_runStatsView.
            this.m_runStatsView.reduceHeaderFontSize();
        }
        

        private void StartButtonClick(object sender, EventArgs e) {
            // Reads the field once, so a later setButtonHandlers call cannot change it between the
            // null test and the call.
            EventHandler temp = this.m_startButtonClickHandler;
            if (temp != null) {
                temp(sender, e);
            }
        }
        
        /// <summary>
        /// The Stop button raises the second callback, pauseButton. The Start button keeps the
        /// first callback whether it reads Start, Pause or Resume, so that callback must check the
        /// run state itself.
        /// </summary>
        public void setButtonHandlers(EventHandler startButton, EventHandler pauseButton, 
                EventHandler advancedButtonClickHandler) {
            this.m_startButtonClickHandler = startButton;
            this.m_pauseButtonClickHandler = pauseButton;
            this.m_advancedButtonClickHandler = advancedButtonClickHandler;
        }
        
       
        
        /// <summary>
        /// updateStatus(): Updates the "Status" panel with the current status and statistics, as well as the progress.
        /// </summary>
        /// <param name="status">Status string.  Typically the current file being copied or "Finished".</param>
        /// <param name="binfo">BackupInfo object with the current backup info.</param>
        /// <param name="progressIndicatorStep">Amount (in [%]) the progress bar should be changed.</param>
        /// <param name="runStatusChanged"> True if new RunStatus value is different from that of the previous call to this function.  We use this parameter signal when the operation has begun or
        /// has ended.</param>
        public void updateStatus(string status, BackupInfo binfo, 
                int progressIndicatorStep, bool runStatusChanged) 
        {
             this.m_statusText.Text = status;
             // Clears any selection and puts the caret at position 0, so the start of the status
             // text stays visible.
             this.m_statusText.Select(0, 0);
             
             if (binfo != null)
             {
                 // While destination sizes are being computed, only the status text changes. A
                 // run-status change reported during that phase leaves the buttons as they are.
                 if (binfo.m_Statistics.m_operation != CurrentOperation.ComputingDestinationSizes)
                 {
                     // Ticks are 100 ns, so this counts in units of 0.1 ms, and a value over 300
                     // means more than 30 ms have passed.
                     long usec = (System.DateTime.Now.Ticks - this.m_progressIndicatorLastUpdate.Ticks) 
                             / 1000L;
                     if (runStatusChanged)
                     {
                         this.changeButtonStates(binfo.m_Job.m_RunningStatus);
                     }
                     
                     updateDestinationPanelStats(status, binfo);
                     
                     if (progressIndicatorStep > 0 && usec > 300) 
                     {
                          this.m_progressIndicatorLastUpdate = System.DateTime.Now;
                         int step = this.m_progressIndicator.Value + progressIndicatorStep;
                         // Wraps instead of clamping. With Maximum 100, Value 98 and step 5, the
                         // sum 103 is over 100, so Value goes back to Minimum. Minimum is 1 after
                         // stopProgressIndicator has run, because startProgressIndicator does not
                         // reset it.
                         if (step > this.m_progressIndicator.Maximum) 
                         {
                             step = this.m_progressIndicator.Minimum;
                         }
                           this.m_progressIndicator.Value = step;
                     }
                 }
             }
             else 
             {
                 // With no backup info there is no running job, so the panel shows its idle state.
                 this.changeButtonStates(BackupInfo.RunStatus.NotRunning);
             }
        }
        
        private void startProgressIndicator() 
        {
              this.m_progressIndicator.ForeColor = System.Drawing.Color.Green;
              this.m_progressIndicator.Style = ProgressBarStyle.Marquee;
             this.m_progressIndicator.Maximum = 100;
             this.m_progressIndicator.Step = 1;
             this.m_progressIndicator.Visible = true;
             // Runs on every change to Running, so a resumed run also restarts at 40 of 100.
             this.m_progressIndicator.Value = 40;
        }
        
        private void updateDestinationPanelStats(string status, RollBackLib.src.core.BackupInfo binfo)
        {
             long now = System.DateTime.Now.Ticks;
             long msec = (now - this.m_lastUpdateTime.Ticks) / TimeSpan.TicksPerMillisecond;
             // Calls spaced less than 200 ms apart are skipped. For example, calls at 0, 150 and
             // 250 ms update only at 0 and 250.
             if (msec > 200) 
             {
                 this.m_lastUpdateTime = DateTime.Now;
                 this.m_statusText.Text = status;
                 BackupStatistics s = binfo.m_Statistics;
                 // this is used in the run stats View:
                 this.m_runStatsView.addToJobRunStats(s);
              }
        }
        
        private void stopProgressIndicator() 
        {
             // Minimum, Maximum and Value are all 1, so in Blocks style the bar shows as full.
             this.m_progressIndicator.Minimum = 1;
             this.m_progressIndicator.Maximum = 1;
             this.m_progressIndicator.Value = 1;
             this.m_progressIndicator.Style = System.Windows.Forms.ProgressBarStyle.Blocks;
             this.m_progressIndicator.Visible = true;
        }

        private void changeButtonStates(BackupInfo.RunStatus status)
        {         
            // Other status values leave every control unchanged.
            switch (status)
            {
               case BackupInfo.RunStatus.NotRunning:

                  this.m_startButton.Text = " Start ";
                  this.m_stopButton.Enabled = false;
                  this.m_advancedButton.Enabled = true;
                  this.m_startButton.ImageIndex = RollBack.src.ui.ImageResources.Indexes.m_playButtonImage;
                  // Set the progress bar to full.
                  stopProgressIndicator();
                   break;
                 
                case BackupInfo.RunStatus.Paused:
                   // Settings is not changed here, so after Running to Paused it stays disabled,
                   // and only NotRunning enables it again.
                   this.m_stopButton.Enabled = true;
                   m_startButton.Text = " Resume ";
                   this.m_startButton.ImageIndex = RollBack.src.ui.ImageResources.Indexes.m_playButtonImage;
                   pauseProgressIndicator();
                   break;
               
               case BackupInfo.RunStatus.Running:
                   m_startButton.Text = " Pause ";
                   this.m_stopButton.Enabled = true;
                   this.m_advancedButton.Enabled = false;
                   this.m_startButton.ImageIndex = RollBack.src.ui.ImageResources.Indexes.m_pauseButtonImage;
                   startProgressIndicator();
                   break;

               default:
                   break;
             }
             
        }
        
        private void pauseProgressIndicator() 
        {
             this.m_progressIndicator.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
             this.m_progressIndicator.BackColor = System.Drawing.Color.Orange;
             this.m_progressIndicator.ForeColor = System.Drawing.Color.Orange;
        }

        /// <summary>
        /// components owns the three ToolTips, which are disposed along with it.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.m_statusText = new System.Windows.Forms.TextBox();
            this.m_status_text2 = new System.Windows.Forms.TextBox();
            this.m_progressIndicator = new System.Windows.Forms.ProgressBar();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_runStatsView = new RunStatsView();
            this.panel1 = new System.Windows.Forms.Panel();
            this.Progress = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.m_startButton = new System.Windows.Forms.Button();
            this.m_advancedButton = new System.Windows.Forms.Button();
            this.m_stopButton = new System.Windows.Forms.Button();
            this.t1 = new System.Windows.Forms.ToolTip(this.components);
            this.t2 = new System.Windows.Forms.ToolTip(this.components);
            this.t3 = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_statusText
            // 
            this.m_statusText.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_statusText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_statusText.Location = new System.Drawing.Point(3, 3);
            this.m_statusText.Multiline = true;
            this.m_statusText.Name = "m_statusText";
            this.m_statusText.ReadOnly = true;
            this.m_statusText.Size = new System.Drawing.Size(833, 46);
            this.m_statusText.TabIndex = 10;
            this.m_statusText.Text = "Not Running";
            // 
            // m_status_text2
            // 
            this.m_status_text2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_status_text2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_status_text2.Location = new System.Drawing.Point(4, 122);
            this.m_status_text2.Margin = new System.Windows.Forms.Padding(4);
            this.m_status_text2.Multiline = true;
            this.m_status_text2.Name = "m_status_text2";
            this.m_status_text2.ReadOnly = true;
            this.m_status_text2.Size = new System.Drawing.Size(579, 39);
            this.m_status_text2.TabIndex = 15;
            // 
            // m_progressIndicator
            // 
            this.m_progressIndicator.Location = new System.Drawing.Point(306, 20);
            this.m_progressIndicator.Maximum = 1;
            this.m_progressIndicator.Name = "m_progressIndicator";
            this.m_progressIndicator.Size = new System.Drawing.Size(124, 17);
            this.m_progressIndicator.TabIndex = 16;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.m_statusText, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_runStatsView, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 58);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(440, 134);
            this.tableLayoutPanel1.TabIndex = 17;
            // 
            // m_runStatsView
            // 
            this.m_runStatsView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_runStatsView.Location = new System.Drawing.Point(4, 56);
            this.m_runStatsView.Margin = new System.Windows.Forms.Padding(4);
            this.m_runStatsView.Name = "m_runStatsView";
            this.m_runStatsView.Size = new System.Drawing.Size(831, 138);
            this.m_runStatsView.TabIndex = 11;
            // 
            // panel1
            // 
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(581, 20);
            this.panel1.TabIndex = 19;
            // 
            // Progress
            // 
            this.Progress.AutoSize = true;
            this.Progress.Location = new System.Drawing.Point(304, 2);
            this.Progress.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.Progress.Name = "Progress";
            this.Progress.Size = new System.Drawing.Size(48, 13);
            this.Progress.TabIndex = 18;
            this.Progress.Text = "Progress";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.Progress);
            this.panel2.Controls.Add(this.m_progressIndicator);
            this.panel2.Controls.Add(this.m_startButton);
            this.panel2.Controls.Add(this.m_advancedButton);
            this.panel2.Controls.Add(this.m_stopButton);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Margin = new System.Windows.Forms.Padding(2);
            this.panel2.MinimumSize = new System.Drawing.Size(0, 24);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(440, 58);
            this.panel2.TabIndex = 18;
            // 
            // m_startButton
            // 
            this.m_startButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_startButton.ImageIndex = 0;
            this.m_startButton.Location = new System.Drawing.Point(8, 6);
            this.m_startButton.Name = "m_startButton";
            this.m_startButton.Size = new System.Drawing.Size(76, 31);
            this.m_startButton.TabIndex = 3;
            this.m_startButton.Text = " Start";
            this.m_startButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.t1.SetToolTip(this.m_startButton, "Starts the Backup/Restore operation");
            this.m_startButton.UseVisualStyleBackColor = true;
            this.m_startButton.Click += new System.EventHandler(this.StartButtonClick);
            // 
            // m_advancedButton
            // 
            this.m_advancedButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_advancedButton.ImageIndex = 5;
            this.m_advancedButton.Location = new System.Drawing.Point(209, 6);
            this.m_advancedButton.Name = "m_advancedButton";
            this.m_advancedButton.Size = new System.Drawing.Size(76, 31);
            this.m_advancedButton.TabIndex = 13;
            this.m_advancedButton.Text = " Settings";
            this.m_advancedButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.t2.SetToolTip(this.m_advancedButton, "Opens the Advanced settings dialog for this job.");
            this.m_advancedButton.UseVisualStyleBackColor = true;
            this.m_advancedButton.Click += new System.EventHandler(this.m_advancedButton_Click);
            // 
            // m_stopButton
            // 
            this.m_stopButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_stopButton.ImageIndex = 8;
            this.m_stopButton.Location = new System.Drawing.Point(91, 6);
            this.m_stopButton.Name = "m_stopButton";
            this.m_stopButton.Size = new System.Drawing.Size(76, 31);
            this.m_stopButton.TabIndex = 5;
            this.m_stopButton.Text = "  Stop";
            this.m_stopButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.t1.SetToolTip(this.m_stopButton, "Stops the current Backup/Restore operation");
            this.m_stopButton.UseVisualStyleBackColor = true;
            this.m_stopButton.Click += new System.EventHandler(this.pauseButton_Click);
            // 
            // BackupDestinationPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "BackupDestinationPanel";
            this.Size = new System.Drawing.Size(440, 192);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
        
        /// <summary>
        /// Forwards Settings clicks to the third callback given to setButtonHandlers. If none was
        /// set, the click is ignored.
        /// </summary>
        private void m_advancedButton_Click(object sender, EventArgs e) 
        {
             EventHandler tmp = this.m_advancedButtonClickHandler;
             if (tmp != null)
             {
                 tmp(sender, e);
             }
        }
        
        /// <summary>
        /// Wired to the Stop button's Click, and forwards to the pause callback.
        /// </summary>
        private void pauseButton_Click(object sender, EventArgs e) 
        {
              EventHandler temp = this.m_pauseButtonClickHandler;
             if (temp != null)
             {
                 temp(sender, e);
             }
        }
    }
}
