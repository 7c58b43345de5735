/*
 * Builds the main window and handles its commands. InitializeComponent creates the grid and the
 * main controls, calls initializeMenusAndTrayIcon for the menus, the tray icon and three of the
 * buttons, lays everything out, and ends with initializeForm, which adds the controls to the form
 * and finishes the suspended layout. Button, menu and tray handlers share helpers. The exit
 * helpers check for scheduled jobs before disposing the form, and the notification toggle flips a
 * registry flag. Adding an application goes from a file dialog through processArgs and
 * ValidateAndLoadQWC into the registry. Per-application results are stored in the registry and
 * rendered as RTF in grid column 5, and a few helpers test whether a URL's literal IPv4 host is in
 * a private range.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Net.Mail;
using System.Resources;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Text.RegularExpressions;
using System.Timers;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using Microsoft.Win32;

namespace QBWebConnector
{
    public partial class QBWebConnector : System.Windows.Forms.Form
    {        
        /// <summary>
        /// Creates and lays out the grid, the buttons, the labels, the progress bars and the picture,
        /// then lets initializeMenusAndTrayIcon (menus, tray icon, help buttons) and initializeForm
        /// (the form itself) finish the job.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.gridControl1 = new Syncfusion.Windows.Forms.Grid.GridControl();
            this.btnExit = new Syncfusion.Windows.Forms.ButtonAdv();
            this.btnHide = new Syncfusion.Windows.Forms.ButtonAdv();
            this.btnSelectAll = new Syncfusion.Windows.Forms.ButtonAdv();
            this.btnSelectNone = new Syncfusion.Windows.Forms.ButtonAdv();
            this.btnUpdate = new Syncfusion.Windows.Forms.ButtonAdv();
            this.btnLoad = new Syncfusion.Windows.Forms.ButtonAdv();
            this.lblcurrUpd = new System.Windows.Forms.Label();
            this.lblstatus = new System.Windows.Forms.Label();
            this.lblProgress = new System.Windows.Forms.Label();
            this.lblNoApp = new System.Windows.Forms.Label();
            this.lblTotalProgStatus = new System.Windows.Forms.Label();
            this.progBarStatus = new Syncfusion.Windows.Forms.Tools.ProgressBarAdv();
            this.totalProgStatus = new Syncfusion.Windows.Forms.Tools.ProgressBarAdv();
            this.picBox = new System.Windows.Forms.PictureBox();
            this.Scheduler = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.progBarStatus)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.totalProgStatus)).BeginInit();
            this.SuspendLayout();
            initializeMenusAndTrayIcon();
            // 
            // gridControl1
            // 
            this.gridControl1.ColCount = 7;
            this.gridControl1.RowCount = 0;
            this.gridControl1.DefaultRowHeight = 20;
            this.gridControl1.Location = new System.Drawing.Point(4, 4);
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(749, 282);
            this.gridControl1.TabIndex = 0;
            // 
            // picBox
            // 
            this.picBox.BackColor = System.Drawing.Color.White;
            this.picBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picBox.Location = new System.Drawing.Point(60, 110);
            this.picBox.Name = "picBox";
            this.picBox.Size = new System.Drawing.Size(48, 48);
            this.picBox.TabStop = false;
            // 
            // lblNoApp
            // 
            this.lblNoApp.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
            this.lblNoApp.Location = new System.Drawing.Point(120, 104);
            this.lblNoApp.Name = "lblNoApp";
            this.lblNoApp.Size = new System.Drawing.Size(560, 60);
            this.lblNoApp.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblcurrUpd
            // 
            this.lblcurrUpd.Location = new System.Drawing.Point(8, 292);
            this.lblcurrUpd.Name = "lblcurrUpd";
            this.lblcurrUpd.Size = new System.Drawing.Size(360, 16);
            // 
            // lblProgress
            // 
            this.lblProgress.Location = new System.Drawing.Point(8, 312);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new System.Drawing.Size(90, 16);
            this.lblProgress.Text = "Progress";
            // 
            // progBarStatus
            // 
            this.progBarStatus.Location = new System.Drawing.Point(100, 312);
            this.progBarStatus.Maximum = 100;
            this.progBarStatus.Minimum = 0;
            this.progBarStatus.Name = "progBarStatus";
            this.progBarStatus.Size = new System.Drawing.Size(268, 16);
            this.progBarStatus.Value = 0;
            // 
            // lblTotalProgStatus
            // 
            this.lblTotalProgStatus.Location = new System.Drawing.Point(8, 334);
            this.lblTotalProgStatus.Name = "lblTotalProgStatus";
            this.lblTotalProgStatus.Size = new System.Drawing.Size(90, 16);
            this.lblTotalProgStatus.Text = "Total progress";
            // 
            // totalProgStatus
            // 
            this.totalProgStatus.Location = new System.Drawing.Point(100, 334);
            this.totalProgStatus.Maximum = 100;
            this.totalProgStatus.Minimum = 0;
            this.totalProgStatus.Name = "totalProgStatus";
            this.totalProgStatus.Size = new System.Drawing.Size(268, 16);
            this.totalProgStatus.Value = 0;
            // 
            // lblstatus
            // 
            this.lblstatus.Location = new System.Drawing.Point(380, 292);
            this.lblstatus.Name = "lblstatus";
            this.lblstatus.Size = new System.Drawing.Size(372, 62);
            // 
            // btnSelectAll
            // 
            this.btnSelectAll.Location = new System.Drawing.Point(4, 362);
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.Size = new System.Drawing.Size(76, 24);
            this.btnSelectAll.TabIndex = 1;
            this.btnSelectAll.Text = "Select All";
            this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
            // 
            // btnSelectNone
            // 
            this.btnSelectNone.Location = new System.Drawing.Point(84, 362);
            this.btnSelectNone.Name = "btnSelectNone";
            this.btnSelectNone.Size = new System.Drawing.Size(76, 24);
            this.btnSelectNone.TabIndex = 2;
            this.btnSelectNone.Text = "Select None";
            this.btnSelectNone.Click += new System.EventHandler(this.btnSelectNone_Click);
            // 
            // btnUpdate
            // 
            this.btnUpdate.Location = new System.Drawing.Point(164, 362);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(100, 24);
            this.btnUpdate.TabIndex = 3;
            this.btnUpdate.Text = "Update Selected";
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // btnLoad
            // 
            this.btnLoad.Location = new System.Drawing.Point(268, 362);
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.Size = new System.Drawing.Size(110, 24);
            this.btnLoad.TabIndex = 4;
            this.btnLoad.Text = "Add an application";
            this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
            // 
            // btnHelp
            // 
            this.btnHelp.Location = new System.Drawing.Point(382, 362);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(60, 24);
            this.btnHelp.TabIndex = 5;
            this.btnHelp.Text = "Help";
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // btnTroubleShoot
            // 
            this.btnTroubleShoot.Location = new System.Drawing.Point(446, 362);
            this.btnTroubleShoot.Name = "btnTroubleShoot";
            this.btnTroubleShoot.Size = new System.Drawing.Size(84, 24);
            this.btnTroubleShoot.TabIndex = 6;
            this.btnTroubleShoot.Text = "Troubleshoot";
            this.btnTroubleShoot.Click += new System.EventHandler(this.btnTroubleShoot_Click);
            // 
            // btnViewLog
            // 
            this.btnViewLog.Location = new System.Drawing.Point(534, 362);
            this.btnViewLog.Name = "btnViewLog";
            this.btnViewLog.Size = new System.Drawing.Size(70, 24);
            this.btnViewLog.TabIndex = 7;
            this.btnViewLog.Text = "View Log";
            this.btnViewLog.Click += new System.EventHandler(this.btnViewLog_Click);
            // 
            // btnHide
            // 
            this.btnHide.Location = new System.Drawing.Point(608, 362);
            this.btnHide.Name = "btnHide";
            this.btnHide.Size = new System.Drawing.Size(70, 24);
            this.btnHide.TabIndex = 8;
            this.btnHide.Text = "Hide";
            this.btnHide.Click += new System.EventHandler(this.btnHide_Click);
            // 
            // btnExit
            // 
            this.btnExit.Location = new System.Drawing.Point(682, 362);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(70, 24);
            this.btnExit.TabIndex = 9;
            this.btnExit.Text = "Exit";
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            initializeForm();
        }

        /// <summary>
        /// Shows again what LoadFromRegistry hid while no application was registered.
        /// </summary>
        private void repeatSomeUIMagicFromInitializeComponents()
        {
            // Only the grid, the selection and update buttons, and the progress and status labels
            // are shown again here; the Add, Help, Troubleshoot, View Log, Hide and Exit buttons,
            // lblNoApp and picBox keep whatever visibility they already have.
            this.gridControl1.Show();
            this.btnSelectAll.Show();
            this.btnSelectNone.Show();
            this.lblcurrUpd.Show();
            this.lblProgress.Show();
            this.lblstatus.Show();
            this.lblTotalProgStatus.Show();
            this.totalProgStatus.Show();
            this.progBarStatus.Show();
            this.btnUpdate.Show();
        }

        /// <summary>
        /// InitializeComponent calls this before it sets the position, text and click handler of
        /// btnHelp, btnTroubleShoot and btnViewLog, which are created here; calling it any later
        /// would leave those fields null when they are configured.
        /// </summary>
        public void initializeMenusAndTrayIcon()
        {
            // Reads the form type's embedded resources; the tray icon below is loaded from it by
            // the key "notifyIcon1.Icon".
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(QBWebConnector));
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.menuItem_TrayEnableDisableNotification = new System.Windows.Forms.MenuItem();
            this.menuItem_TrayRestore = new System.Windows.Forms.MenuItem();
            this.menuItem_TrayExit = new System.Windows.Forms.MenuItem();
            this.menuItem_TrayHelp = new System.Windows.Forms.MenuItem();
            this.menuItem_TrayClearLog = new System.Windows.Forms.MenuItem();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.btnHelp = new Syncfusion.Windows.Forms.ButtonAdv();
            this.btnTroubleShoot = new Syncfusion.Windows.Forms.ButtonAdv();
            this.btnViewLog = new Syncfusion.Windows.Forms.ButtonAdv();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem_File = new System.Windows.Forms.MenuItem();
            this.menuItem_AddAnApp = new System.Windows.Forms.MenuItem();
            this.menuItem_EnableDisableNotification = new System.Windows.Forms.MenuItem();
            this.menuItem_ChangeMK = new System.Windows.Forms.MenuItem();
            this.menuItem_ClearLog = new System.Windows.Forms.MenuItem();
            this.menuItem_Exit = new System.Windows.Forms.MenuItem();
            this.menuItem_Help = new System.Windows.Forms.MenuItem();
            this.menuItem_HelpOnQBWC = new System.Windows.Forms.MenuItem();
            this.menuItem_HelpAboutQBWC = new System.Windows.Forms.MenuItem();
            this.menuItem_ClearAllStoredPwds = new System.Windows.Forms.MenuItem();

            // The tray menu gets five items, and the Index values set below repeat their order in
            // this array.
            this.contextMenu1.MenuItems.AddRange(
                       new System.Windows.Forms.MenuItem[] { this.menuItem_TrayEnableDisableNotification,
            this.menuItem_TrayRestore,
            this.menuItem_TrayExit,
            this.menuItem_TrayHelp,
            this.menuItem_TrayClearLog});
            // 
            // menuItem_TrayEnableDisableNotification
            // 
            this.menuItem_TrayEnableDisableNotification.Index = 0;
            // The starting text offers to disable; enableDisableNotification later rewrites this
            // text and the File menu text from the flag stored in the registry.
            this.menuItem_TrayEnableDisableNotification.Text = "Disable Notification";
            this.menuItem_TrayEnableDisableNotification.Click += new System.EventHandler(this.menuItem_TrayEnableDisableNotification_Click);
            // 
            // menuItem_TrayRestore
            // 
            this.menuItem_TrayRestore.Index = 1;
            this.menuItem_TrayRestore.Text = "Restore";
            this.menuItem_TrayRestore.Click += new System.EventHandler(this.menuItem_TrayRestore_Click);
            // 
            // menuItem_TrayExit
            // 
            this.menuItem_TrayExit.Index = 2;
            this.menuItem_TrayExit.Text = "Exit";
            this.menuItem_TrayExit.Click += new System.EventHandler(this.menuItem_TrayExit_Click);
            // 
            // menuItem_TrayHelp
            // 
            this.menuItem_TrayHelp.Index = 3;
            this.menuItem_TrayHelp.Text = "Help";
            this.menuItem_TrayHelp.Click += new System.EventHandler(this.menuItem_TrayHelp_Click);
            // 
            // menuItem_TrayClearLog
            // 
            this.menuItem_TrayClearLog.Index = 4;
            this.menuItem_TrayClearLog.Text = "Clear Log";
            this.menuItem_TrayClearLog.Click += new System.EventHandler(this.menuItem_TrayClearLog_Click);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenu = this.contextMenu1;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "QuickBooks Web Connector";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.DoubleClick += new System.EventHandler(this.notifyIcon1_DoubleClick);

            this.mainMenu1.MenuItems.AddRange(
                       new System.Windows.Forms.MenuItem[] { this.menuItem_File,
            this.menuItem_Help});
            // 
            // menuItem_File
            // 
            this.menuItem_File.Index = 0;
            // Setting Index on an item that is already in a menu moves it to that position, so
            // Clear Log (Index 3) ends up above Clear All Stored Passwords (Index 4), even though
            // this array lists them the other way round.
            this.menuItem_File.MenuItems.AddRange(
                new System.Windows.Forms.MenuItem[] { this.menuItem_AddAnApp,
            this.menuItem_EnableDisableNotification,
            this.menuItem_ChangeMK,
            this.menuItem_ClearAllStoredPwds,
            this.menuItem_ClearLog,
            this.menuItem_Exit});
            this.menuItem_File.Text = "&File";
            // 
            // menuItem_AddAnApp
            // 
            this.menuItem_AddAnApp.Index = 0;
            // Each shortcut fires the item's Click handler, which runs the same helper as the
            // matching button or tray item.
            this.menuItem_AddAnApp.Shortcut = ((System.Windows.Forms.Shortcut)(System.Windows.Forms.Shortcut.CtrlD));
            this.menuItem_AddAnApp.Text = "A&dd an Application...";
            this.menuItem_AddAnApp.Click += new System.EventHandler(this.menuItem_AddAnApp_Click);
            // 
            // menuItem_EnableDisableNotification
            // 
            this.menuItem_EnableDisableNotification.Index = 1;
            this.menuItem_EnableDisableNotification.Shortcut = ((System.Windows.Forms.Shortcut)(System.Windows.Forms.Shortcut.CtrlN));
            this.menuItem_EnableDisableNotification.Text = "Disable &Notification";
            this.menuItem_EnableDisableNotification.Click += new System.EventHandler(this.menuItem_EnableDisableNotification_Click);
            // 
            // menuItem_ChangeMK
            // 
            this.menuItem_ChangeMK.Index = 2;
            this.menuItem_ChangeMK.Shortcut = ((System.Windows.Forms.Shortcut)(System.Windows.Forms.Shortcut.CtrlM));
            this.menuItem_ChangeMK.Text = "Change &Master Key...";
            this.menuItem_ChangeMK.Click += new System.EventHandler(this.menuItem_ChangeMK_Click);
            // 
            // menuItem_ClearLog
            // 
            this.menuItem_ClearLog.Index = 3;
            this.menuItem_ClearLog.Shortcut = ((System.Windows.Forms.Shortcut)(System.Windows.Forms.Shortcut.CtrlC));
            this.menuItem_ClearLog.Text = "&Clear Log";
            this.menuItem_ClearLog.Click += new System.EventHandler(this.menuItem_ClearLog_Click);
            // 
            // menuItem_ClearAllStoredPwds
            // 
            this.menuItem_ClearAllStoredPwds.Index = 4;

            // Unlike its neighbours, this item has no keyboard shortcut.
            this.menuItem_ClearAllStoredPwds.Text = "Clear All Stored Passwords";
            this.menuItem_ClearAllStoredPwds.Click += new System.EventHandler(this.menuItem_ClearAllStoredPwds_Click);
            // 
            // menuItem_Exit
            // 
            this.menuItem_Exit.Index = 5;
            this.menuItem_Exit.Shortcut = ((System.Windows.Forms.Shortcut)(System.Windows.Forms.Shortcut.CtrlX));
            this.menuItem_Exit.Text = "E&xit";
            this.menuItem_Exit.Click += new System.EventHandler(this.menuItem_Exit_Click);
            // 
            // menuItem_Help
            // 
            this.menuItem_Help.Index = 1;
            this.menuItem_Help.MenuItems.AddRange(
                new System.Windows.Forms.MenuItem[] { this.menuItem_HelpOnQBWC,
            this.menuItem_HelpAboutQBWC});
            this.menuItem_Help.Text = "&Help";
            // 
            // menuItem_HelpOnQBWC
            // 
            this.menuItem_HelpOnQBWC.Index = 0;
            this.menuItem_HelpOnQBWC.Shortcut = ((System.Windows.Forms.Shortcut)(System.Windows.Forms.Shortcut.CtrlH));
            this.menuItem_HelpOnQBWC.Text = "&Help on QuickBooks Web Connector";
            this.menuItem_HelpOnQBWC.Click += new System.EventHandler(this.menuItem_HelpOnQBWC_Click);
            // 
            // menuItem_HelpAboutQBWC
            // 
            this.menuItem_HelpAboutQBWC.Index = 1;
            this.menuItem_HelpAboutQBWC.Shortcut = ((System.Windows.Forms.Shortcut)(System.Windows.Forms.Shortcut.CtrlA));
            this.menuItem_HelpAboutQBWC.Text = "&About QuickBooks Web Connector";
            this.menuItem_HelpAboutQBWC.Click += new System.EventHandler(this.menuItem_HelpAboutQBWC_Click);
        }

        /// <summary>
        /// Must be the last step of InitializeComponent, because it closes the BeginInit and
        /// SuspendLayout calls made there once every control has been created and placed.
        /// </summary>
        public void initializeForm()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(QBWebConnector));

            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(757, 417);
            this.Controls.Add(this.btnViewLog);
            this.Controls.Add(this.btnTroubleShoot);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.btnLoad);
            this.Controls.Add(this.totalProgStatus);
            this.Controls.Add(this.lblTotalProgStatus);
            this.Controls.Add(this.lblNoApp);
            this.Controls.Add(this.picBox);
            this.Controls.Add(this.progBarStatus);
            this.Controls.Add(this.btnUpdate);
            this.Controls.Add(this.btnSelectNone);
            this.Controls.Add(this.btnSelectAll);
            this.Controls.Add(this.btnHide);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.lblcurrUpd);
            this.Controls.Add(this.lblstatus);
            this.Controls.Add(this.lblProgress);
            this.Controls.Add(this.gridControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            // Loads the window icon from the same embedded resources under the key "$this.Icon".
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            // With KeyPreview on, the form's KeyUp handler sees F1 even while the grid or a button
            // has focus.
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.Menu = this.mainMenu1;
            this.Name = "QBWebConnector";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "QuickBooks Web Connector";
            // The Resize handler hides the form when it is minimized, so a minimized window is
            // left only as the tray icon.
            this.Resize += new System.EventHandler(this.QBWebConnector_Resize);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.QBWebConnector_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.progBarStatus)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.totalProgStatus)).EndInit();
            // Passing false resumes layout without forcing an immediate layout pass, since the
            // EndInit calls above have already completed the controls.
            this.ResumeLayout(false);
        }
        #region Public & Private Methods
        /// <summary>
        /// Finds the grid row whose column-2 application name matches appName, ignoring case and
        /// surrounding spaces, stores both result texts in that application's registry subkey as
        /// Slr and Llr, and redraws the row's status cell. Row 0 is the header, so the scan runs
        /// from 1 to RowCount. If no row matches, nothing is written.
        /// </summary>
        public void setLastResult(string appName, string short_lastResult, string long_lastResult, string status)
        {
            for (int j = 1; j <= (gridControl1.RowCount); j++)
            {
                string strAppName = getAppNameFromRTFText(gridControl1[j, 2].Text);

                if (strAppName.ToUpper().Trim().Equals(appName.ToUpper().Trim()))
                {
                    // CreateSubKey opens the vendor subkey if it already exists, so this only
                    // makes sure it is present before it is opened for writing below.
                    RegistryKey rVendor = Registry.CurrentUser.OpenSubKey("Software", true);
                    rVendor.CreateSubKey("Intuit").Close();
                    rVendor.Close();
                    RegistryKey rSoftware = Registry.CurrentUser.OpenSubKey("Software", true);
                    RegistryKey rIntuit = rSoftware.OpenSubKey("Intuit", true);
                    RegistryKey rQBWC = rIntuit.OpenSubKey(productName, true);
                    RegistryKey rApp = null;
                    string[] sub = rQBWC.GetSubKeyNames();
                    for (int i = 0; i < sub.Length; i++)
                    {
                        // The SCHEDULER and VERSION subkeys hold settings rather than
                        // applications, so they are never taken as an application entry.
                        if (sub[i].ToUpper().Equals("SCHEDULER") == false && sub[i].ToUpper().Equals("VERSION") == false)
                        {
                            if (sub[i].ToUpper().Equals(appName.ToUpper()))
                            {
                                // The key name comparison above ignores case; registry key names
                                // are case-insensitive, so opening by appName reaches the same
                                // key.
                                rApp = rQBWC.OpenSubKey(appName, true);
                                rApp.SetValue("Slr", short_lastResult);
                                rApp.SetValue("Llr", long_lastResult);
                                rApp.Close();
                                break;
                            }
                        }
                    }
                    rQBWC.Close();
                    rIntuit.Close();
                    rSoftware.Close();

                    string lastRun = "";
                    string lastRes = short_lastResult;
                    // For example, a 100-character result shows as its first 70 characters plus
                    // "...", 73 in all; the full text stays in the registry as Slr.
                    if (lastRes.Trim().Length > 70)
                    {
                        lastRes = lastRes.Substring(0, 70) + "...";
                    }
                    // An empty next-run value makes setStatusRTF choose its three-line layout, and
                    // the last-run line is left blank.
                    string nextRun = "";
                    setStatusRTF(j, lastRun, lastRes, status, nextRun);
                    break;
                }
            }
        }

        /// <summary>
        /// Builds an RTF block and places it in column 5 of the given row. The colour table has
        /// four entries, numbered from zero: black, blue, green (0,150,0) and red, and each \cfN
        /// picks one by index.
        /// </summary>
        public void setStatusRTF(int row, string strLastRun, string strLastResult, string status, string strNextRun)
        {
            string cfstatus = null;
            // Only "ERR", in any case and with any surrounding spaces, shows the result in red
            // (\cf3); every other status shows it in green (\cf2).
            if (status.ToUpper().Trim().Equals("ERR"))
            {
                cfstatus = "\\cf3 ";
            }
            else
            {
                cfstatus = "\\cf2 ";
            }
            string statusRTF = null;
            // Escaping once here covers both layouts below.
            strLastResult = escapeRTFText(strLastResult);
            // A next-run value that is blank or only spaces drops the "Next run" line.
            if (strNextRun.Trim().Equals(""))
            {
                // A backslash or brace in the result text is escaped so it shows as text and is
                // not read as RTF markup.
                statusRTF = "{\\rtf1\\ansi"
                + "{\\fonttbl\\f0\\fswiss Arial;}"
                + "{\\colortbl\\red0\\green0\\blue0;\\red0\\green0\\blue255;\\red0\\green150\\blue0;\\red255\\green0\\blue0;}"
                + @"\f0\ql\fs15 Last run: " + strLastRun
                + @"\plain\par"
                + @"\f0\ql\fs15 Last result: \plain\f0\ql\fs15"
                + cfstatus
                + strLastResult
                + @"\plain\par"
                + @"\f0\ql\ul\fs15\cf1 Click for more information"
                + @"\plain\par}";
            }
            else
            {
                // Four lines: last run, last result, next run, and the blue underlined link line.
                // \fs15 gives 7.5 point text, since RTF font sizes are in half-points.
                statusRTF = "{\\rtf1\\ansi"
                + "{\\fonttbl\\f0\\fswiss Arial;}"
                + "{\\colortbl\\red0\\green0\\blue0;\\red0\\green0\\blue255;\\red0\\green150\\blue0;\\red255\\green0\\blue0;}"
                + @"\f0\ql\fs15 Last run: " + strLastRun
                + @"\plain\par"
                + @"\f0\ql\fs15 Last result: \plain\f0\ql\fs15"
                + cfstatus
                + strLastResult
                + @"\plain\par"
                + @"\f0\ql\fs15 Next run: " + strNextRun
                + @"\plain\par"
                + @"\f0\ql\ul\fs15\cf1 Click for more information"
                + @"\plain\par}";
            }

            // Column 5 holds the RTF status of each application row.
            gridControl1[row, 5].Text = statusRTF;
        }

        /// <summary>
        /// Ticks the checkbox in column 1 of every data row by setting it to 1; an empty grid gets
        /// status message QBWC1018 instead.
        /// </summary>
        private void btnSelectAll_Click(object sender, System.EventArgs e)
        {
            int cnt = gridControl1.RowCount;
            if (cnt > 0)
            {
                for (int i = 1; i <= cnt; i++)
                {
                    gridControl1[i, 1].CellValue = 1;
                }
            }
            else
            {
                lblstatus.Text = "QBWC1018: No application available to select at this time.";
                lblstatus.Refresh();
            }

            // In both branches, the current cell moves to the top-left header cell, off the data
            // rows.
            gridControl1.CurrentCell.MoveTo(0, 0);
        }

        /// <summary>
        /// The mirror of btnSelectAll_Click: it writes 0 to column 1 of every row, or reports
        /// QBWC1019 when the grid is empty.
        /// </summary>
        private void btnSelectNone_Click(object sender, System.EventArgs e)
        {
            int cnt = gridControl1.RowCount;
            if (cnt > 0)
            {
                for (int i = 1; i <= cnt; i++)
                {
                    gridControl1[i, 1].CellValue = 0;
                }
            }
            else
            {
                lblstatus.Text = "QBWC1019: No application available to un-select at this time.";
                lblstatus.Refresh();
            }
            gridControl1.CurrentCell.MoveTo(0, 0);
        }

        private void btnHide_Click(object sender, System.EventArgs e)
        {
            // Minimizing already fires QBWebConnector_Resize, which hides the form; the explicit
            // Hide makes sure the window is gone either way.
            this.WindowState = FormWindowState.Minimized;
            this.Hide();
        }
        /// <summary>
        /// Counts a row as a scheduled job when its column-3 text is exactly "1". The first such
        /// row triggers a Yes/No prompt. Yes, or finding no such row, disposes the form, while No
        /// keeps it running.
        /// </summary>
        private void doExit()
        {
            bool scheduledJobs = false;
            for (int i = 1; i <= gridControl1.RowCount; i++)
            {
                if (gridControl1[i, 3].Text.Equals("1") == true)
                {
                    scheduledJobs = true;
                    break;
                }
            }
            if (scheduledJobs)
            {
                string msg;
                msg = "There are scheduled jobs. Web Connector will not be able to run these jobs if you exit (Error code QBWC1020). Do you still want to exit?";
                DialogResult res = MessageBox.Show(this, msg, productLongName, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (res == DialogResult.Yes)
                {
                    // Disposing the form closes the window and ends its message loop.
                    this.Dispose();
                }
            }
            else
            {
                this.Dispose();
            }
        }
        private void btnExit_Click(object sender, System.EventArgs e)
        {
            doExit();
        }

        private void QBWebConnector_Resize(object sender, System.EventArgs e)
        {
            // Hides the window when it is minimized, so it comes back only through the tray icon
            // or the tray Restore item.
            if (FormWindowState.Minimized == this.WindowState)
            {
                this.Hide();
            }
        }
        private void menuItem_TrayRestore_Click(object sender, System.EventArgs e)
        {
            this.Show();
            this.WindowState = FormWindowState.Normal;
            this.BringToFront();
            // SetTopLevel(true) together with BringToFront puts the restored window above other
            // windows.
            this.SetTopLevel(true);
        }

        private void menuItem_TrayExit_Click(object sender, System.EventArgs e)
        {
            exitFromQBWC();
        }
        /// <summary>
        /// Used by the File and tray Exit items, while the Exit button uses doExit. This helper
        /// judges scheduled jobs by the interval in column 4, converted by getActualInterval,
        /// instead of by the column-3 flag.
        /// </summary>
        private void exitFromQBWC()
        {
            bool scheduledJobs = false;
            double intervalSeconds = 0;
            for (int i = 1; i <= gridControl1.RowCount; i++)
            {
                if (gridControl1[i, 4].Text.Equals("") == false)
                {
                    // The cell shows minutes or "Real Time"; getActualInterval reads both.
                    intervalSeconds = getActualInterval(getAppNameFromRTFText(gridControl1[i, 2].Text), gridControl1[i, 4].Text.Trim());
                }
                // The first positive interval ends the scan and causes the confirmation prompt.
                if (intervalSeconds > 0)
                {
                    scheduledJobs = true;
                    break;
                }
            }
            if (scheduledJobs)
            {
                string msg;
                msg = "There are scheduled jobs. Web Connector will not be able to run these jobs if you exit (Error code QBWC1020). Do you still want to exit?";
                DialogResult res = MessageBox.Show(this, msg, productLongName, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (res == DialogResult.Yes)
                {
                    this.Dispose();
                }
            }
            else
            {
                this.Dispose();
            }        
        }

        private void menuItem_TrayEnableDisableNotification_Click(object sender, System.EventArgs e)
        {
            enableDisableNotification();
        }
        /// <summary>
        /// Reads NotifyWindowOn as text through Convert.ToBoolean, which accepts "True" or "False"
        /// in any case, flips it, writes it back with bool.ToString, and sets both menu texts to
        /// offer the opposite action. If the value is missing, GetValue returns null and the
        /// ToString call throws.
        /// </summary>
        private void enableDisableNotification()
        {
            string value = "";
            RegistryKey rSoftware = Registry.CurrentUser.OpenSubKey("Software", true);
            RegistryKey rIntuit = rSoftware.OpenSubKey("Intuit", true);
            RegistryKey rQBWC = rIntuit.OpenSubKey(productName, true);
            notifyWindowOn = Convert.ToBoolean(rQBWC.GetValue("NotifyWindowOn").ToString());
            if (notifyWindowOn)
            {
                notifyWindowOn = false;
                value = "disabled";
                this.menuItem_TrayEnableDisableNotification.Text = "Enable &Notification";
                this.menuItem_EnableDisableNotification.Text = "Enable &Notification";
            }
            else
            {
                notifyWindowOn = true;
                value = "enabled";
                this.menuItem_TrayEnableDisableNotification.Text = "Disable &Notification";
                this.menuItem_EnableDisableNotification.Text = "Disable &Notification";
            }
            rQBWC.SetValue("NotifyWindowOn", notifyWindowOn.ToString());
            rQBWC.Close();
            rIntuit.Close();
            rSoftware.Close();
            // The message reports the new state, taken from value, which was set in the branch
            // above.
            MessageBox.Show(this, "Notification has been " + value + ".", productName + " " + productVersion, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        private void menuItem_TrayHelp_Click(object sender, System.EventArgs e)
        {
            showHelp();
        }

        private void menuItem_TrayClearLog_Click(object sender, System.EventArgs e)
        {
            // Same action as the File menu's Clear Log: clears the log and confirms it in the
            // status label.
            Logger.getLogger().clearLog();
            lblstatus.Text = "Log file has been cleared.";
        }
        private void notifyIcon1_DoubleClick(object sender, System.EventArgs e)
        {
            // Unlike the tray Restore item, a double-click does not bring the window to the front.
            this.Show();
            this.WindowState = FormWindowState.Normal;
        }

        private void btnLoad_Click(object sender, System.EventArgs e)
        {
            manualLoadOfWS();
        }
        /// <summary>
        /// Wraps the chosen path in a one-element array, so a file picked here goes through the
        /// same processArgs path as a file given on the command line.
        /// </summary>
        private void manualLoadOfWS()
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();

            openFileDialog1.Title = "Select a .QWC file";
            openFileDialog1.InitialDirectory = "c:\\";
            openFileDialog1.Filter = "All qwc files (*.qwc)|*.qwc|All qwc files (*.qwc)|*.qwc";
            // FilterIndex counts from 1, so 2 selects the second filter entry; both entries use
            // the same *.qwc pattern.
            openFileDialog1.FilterIndex = 2;
            // RestoreDirectory puts the process's current directory back after the dialog closes.
            openFileDialog1.RestoreDirectory = true;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                string[] args = new string[1];
                args[0] = openFileDialog1.FileName;

                // processArgs also returns true when the user cancels the name-clash prompt, so in
                // that case the application already registered under the name is reloaded here.
                if (processArgs(args))
                {
                    // QWC.AppName may have been changed by createDuplicateAppName in processArgs,
                    // so the row that is loaded is the one just written.
                    LoadOneWSFromRegistry(QWC.AppName);
                    this.Text = productLongName + " " + productVersion;
                    Logger.getLogger().log("Constructor - QBWebConnector(string[] args)", this.Text + " initialized.");
                    lblstatus.Text = this.Text + " initialized.";
                    // This overwrites the text set on the line above, so the label ends with the
                    // window title and the current date and time.
                    lblstatus.Text = this.Text + "\n" + DateTime.Now.ToLongDateString() + " - " + DateTime.Now.ToLongTimeString();
                    lblstatus.Refresh();
                }
            }
        }

        private void btnHelp_Click(object sender, System.EventArgs e)
        {
            showHelp();
        }
        private void showHelp()
        {
            // Opens the file named by helpFileName; the Help button, the tray and menu Help items,
            // and F1 all come here.
            Help.ShowHelp(this, helpFileName);
        }

        private void QBWebConnector_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Thanks to KeyPreview, F1 works whichever control has focus.
            if (e.KeyCode == Keys.F1)
            {
                showHelp();
            }
        }

        /// <summary>
        /// The browser starts only when the user clicks OK; Cancel does nothing.
        /// </summary>
        private void troubleShoot()
        {
            string msg = "QuickBooks Web Connector will now open a new browser window and bring you to a troubleshooting site hosted by Intuit.";
            DialogResult dr = MessageBox.Show(this, msg, productName + " " + productVersion + " - Troubleshooting", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            if (dr == DialogResult.OK)
            {
                Process proc = new Process();
                // The browser is started by program name rather than by full path, so the shell
                // must be able to find it.
                proc.StartInfo.FileName = "iexplore";
                proc.StartInfo.Arguments = "http://support.example/QBWC/TroubleshootQBWC/index.aspx";
                proc.Start();
            }
        }
        private void btnTroubleShoot_Click(object sender, System.EventArgs e)
        {
            troubleShoot();
        }

        private void menuItem_AddAnApp_Click(object sender, System.EventArgs e)
        {
            manualLoadOfWS();
        }

        private void menuItem_EnableDisableNotification_Click(object sender, System.EventArgs e)
        {
            enableDisableNotification();
        }

        private void menuItem_ClearLog_Click(object sender, System.EventArgs e)
        {
            Logger.getLogger().clearLog();
            lblstatus.Text = "Log file has been cleared.";
        }

        private void menuItem_Exit_Click(object sender, System.EventArgs e)
        {
            exitFromQBWC();
        }

        private void menuItem_HelpOnQBWC_Click(object sender, System.EventArgs e)
        {
            showHelp();
        }

        private void menuItem_HelpAboutQBWC_Click(object sender, System.EventArgs e)
        {
            // The About window is modeless, and every click opens a new instance.
            AboutQBWC frm = new AboutQBWC();
            frm.Show();
        }

        private void menuItem_ChangeMK_Click(object sender, EventArgs e)
        {
            // Any exception from changing the master key is shown in the status label rather than
            // passed on.
            try
            {
                pwMgr.changeMK();
            }
            catch (Exception ex)
            {
                lblstatus.Text = ex.Message;
            }
        }

       

		#endregion

        private void gridControl1_CurrentCellInitializeControlText(Object sender, GridCurrentCellInitializeControlTextEventArgs e)
        {
            // For cells of type "OriginalTextBox", the editor starts from the raw cell value
            // turned into a string.
            if (e.Style.CellType == "OriginalTextBox")
            {
                e.ControlText = e.CellValue.ToString();
            }
        }

        /// <summary>
        /// While a cell is being edited, shifts the top text margin of column-4 data cells that
        /// hold a non-negative whole number.
        /// </summary>
        private void gridControl1_DrawCell(System.Object sender, GridDrawCellEventArgs e)
        {
            try
            {
                //Only handle if cell(4,row#  ... Last job in column 4. 
                GridCurrentCell current = gridControl1.CurrentCell;
                // Only column 4, only data rows (row 0 is the header), and only while the current
                // cell is in edit mode; every other cell is drawn unchanged.
                if ((e.ColIndex == 4) && (e.RowIndex != 0) && current.IsEditing)
                {
                    String value = e.Style.CellValue.ToString();
                    if (value.Length > 0)
                    {
                        // Text that is not a whole number throws a FormatException here, which the
                        // catch below ignores for this column.
                        int iValue = int.Parse(value);
                        if (iValue >= 0)
                        {
                            //set the cell text margin based on the cell height
                            //Which we are padding with 32 px
                            Size size = e.Bounds.Size;
                            // Integer division is used: a 20-pixel cell adds 20/2 - 32 = -22 to
                            // the top margin, and an 80-pixel cell adds +8.
                            e.Style.TextMargins.Top += (size.Height / 2 - 32);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Format errors from column-4 data cells are recognised by their message text and
                // ignored; any other drawing error is reported as QBWC1049.
                if (e.ColIndex != 4 || e.RowIndex == 0 || ex.Message.IndexOf("Input string was not in a correct format.") < 0)
                {
                    string message = "QBWC1049: Error drawing grid cell at (" + e.ColIndex + " , " + e.RowIndex + ")\r\n\r\n" + ex.Message;

                    MessageBox.Show(message, productName + " " + productVersion, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
        }
        private bool isNonRoutable(string AppURL)
        {
            //Regexes are Expensive, so we want to match parts before extracting IP
            // Only a literal IP in the host place counts; getIP reads the host.
            Regex matchIPv4 = new Regex(@"^\w+://\d+\.\d+\.\d+\.\d+", RegexOptions.Compiled);
            if (matchIPv4.IsMatch(AppURL))
            {
                if (IsThisNonRoutable(getIP(AppURL)))
                {
                    return true;
                }
                return false;
            }
            return false;
        }
        private string getIP(string url)
        {
            //Cutting off protocol
            int iIndex = url.IndexOf("//");
            if (iIndex >= 0)
            {
                url = url.Substring(iIndex + 2);
            }

            //Cutting off host path 
            iIndex = url.IndexOf("/");
            if (iIndex >= 0)
            {
                url = url.Substring(0, iIndex);
            }

            //Cutting off port
            iIndex = url.IndexOf(":");
            if (iIndex >= 0)
            {
                url = url.Substring(0, iIndex);
            }

            //Now I should have just the IP
            return url;
        }

        public long Dot2LongIP(string DottedIP)
        {
            int i;
            string[] arrDec;
            long num = 0;
            if (DottedIP == "")
            {
                return 0;
            }
            else
            {
                arrDec = DottedIP.Split('.');
                for (i = 0; i < arrDec.Length; i++)
                {
                    num <<= 8;
                    num += Convert.ToInt64(arrDec[i]) % 256;
                }
            }
            return num;
        }

        private bool IsThisNonRoutable(string ip)
        {
            classANonRoutable = Dot2LongIP("10.0.0.0");
            classBNonRoutable = Dot2LongIP("172.16.0.0");
            classCNonRoutable = Dot2LongIP("192.168.0.0");

            classANetmask = Dot2LongIP("255.0.0.0");
            classBNetmask = Dot2LongIP("255.240.0.0");
            classCNetmask = Dot2LongIP("255.255.0.0");

            bool non_routable = false;

            long theip = Dot2LongIP(ip);

            if ((theip & classANetmask) == classANonRoutable)
            {
                non_routable = true;
            }
            else if ((theip & classBNetmask) == classBNonRoutable)
            {
                non_routable = true;
            }
            else if ((theip & classCNetmask) == classCNonRoutable)
            {
                non_routable = true;
            }
            else
            {
                non_routable = false;
            }
            return non_routable;
        }
        /// <summary>
        /// Returns true when there is no argument or the path is empty, when the application was
        /// added, or when the user cancels the name-clash prompt. Returns false when the same
        /// FileID is already loaded, when the open dialog is declined, or when any step throws.
        /// </summary>
        public bool processArgs(string[] args)
        {
            if (args != null && args.Length > 0)
            {
                string strQWCFilePath = args[0];
                if (!(strQWCFilePath == null || strQWCFilePath == ""))
                {

                    try
                    {
                        Logger.getLogger().log("QBWebConnector(string[] args)", "Parsing application configuration xml file to load its content to variables");
                        lblstatus.Text = "Parsing application configuration xml file to load its content to variables";
                        lblstatus.Refresh();
                        // Errors from reading or parsing the file are thrown here and end in the
                        // catch below.
                        QWC = new QWCReader(strQWCFilePath);

                        RegistryKey rSoftware = Registry.CurrentUser.OpenSubKey("Software", true);
                        RegistryKey rIntuit = rSoftware.OpenSubKey("Intuit", true);
                        RegistryKey rQBWC = rIntuit.OpenSubKey(productName, true);
                        string[] sub = rQBWC.GetSubKeyNames();

                        RegistryKey rApp = null;
                        bool appExists = false;
                        // The loop does not stop at the first match; appExists only records
                        // whether any subkey has the application's name.
                        for (int i = 0; i < sub.Length; i++)
                        {
                            // Key names are compared ignoring case, as the registry itself
                            // does (Mono's hands them back in lower case).
                            if (sub[i].ToUpper().Equals(QWC.AppName.ToUpper()))
                            {
                                appExists = true;
                            }
                        }
                        bool bSkipReg = false;
                        if (appExists)
                        {
                            rApp = rQBWC.OpenSubKey(QWC.AppName);

                            // If the stored FileID value is missing, ToString on null throws, and
                            // the catch below reports it as a failed add.
                            if (rApp.GetValue("FileID").ToString().Equals(QWC.FileID))
                            {
                                // TopMost stays on while the message box is shown, so the window
                                // comes above others, and is turned off again afterwards.
                                this.TopMost = true;
                                string msg = "An application is already loaded with the same FileID. No need to add an application that is already loaded to the Web Connector.";
                                slog("processArgs()", msg);
                                MessageBox.Show(this, msg, productName + " " + productVersion, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                if (this.WindowState == FormWindowState.Minimized)
                                {
                                    this.Show();
                                    this.WindowState = FormWindowState.Normal;
                                }
                                this.BringToFront();
                                this.TopMost = false;
                                rApp.Close();
                                rQBWC.Close();
                                rIntuit.Close();
                                rSoftware.Close();
                                return false;
                            }
                            else
                            {
                                DialogResult dr = MessageBox.Show(this, "The application that you are trying to load from web connector configuration (.qwc) file, matches the name of a application already registered with the QBWebConnector.  " +
                                    "However, the application you are trying to load contains a different file id than existing application.\r\n\r\n" +
                                    "What do you want to do?\r\n\r\n" +
                                    "Click Yes to replace existing application.\r\n" +
                                    "Click No to create a duplicate application.\r\n" +
                                    "Click Cancel to skip this operation and run QBWebConnector.", productName + " " + productVersion, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                                // Yes registers the file's data under the existing name, and
                                // bSkipReg stops a second registration further down.
                                if (dr == DialogResult.Yes)
                                {
                                    slog("processArgs()", "User chose to replace existing app with information from .qwc file.");
                                    if (ValidateAndLoadQWC(QWC))
                                    {
                                        bSkipReg = true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else if (dr == DialogResult.No)
                                {
                                    slog("processArgs()", "User chose to create a duplicate app with information from .qwc file.");
                                    // No renames the application before validating, so it is
                                    // registered under its own new key.
                                    QWC.AppName = createDuplicateAppName(QWC.AppName);
                                    if (ValidateAndLoadQWC(QWC))
                                    {
                                        bSkipReg = true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    // Cancel adds nothing but still leads to a true result.
                                    bSkipReg = true;
                                }
                            }
                            // The subkey was opened read-only. The keys are closed here and on
                            // the same-FileID return; the other early returns above leave them open.
                            rApp.Close();
                        }
                        rQBWC.Close();
                        rIntuit.Close();
                        rSoftware.Close();

                        // Registration here happens only when no registered application had the
                        // file's name.
                        if (!bSkipReg)
                        {
                            if (!ValidateAndLoadQWC(QWC))
                            {

                                return false;
                            }
                        }
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // When the form has already been disposed, the error box is skipped, but
                        // the status label is still set.
                        if(ex.Message.IndexOf("Cannot access a disposed object named") < 0)
                        {
                            // The tray icon blinks while the error box is open.
                            toggleBlinkingIcon(true);
                            MessageBox.Show(this, ex.Message + "\r\n\r\nThe new application was not added", productName + " " + productVersion + " - Error message", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            toggleBlinkingIcon(false);
                        }
                        lblstatus.Text = "The new application was not added.";
                        return false;
                    }
                }

                return true;
            }
            return true;

        }
        /// <summary>
        /// A failed Validate throws with the reader's message instead of returning false, so
        /// processArgs shows it in its catch. After the confirmation dialog, OK returns the result
        /// of AddToRegistry, and any other answer returns false without touching the registry.
        /// </summary>
        private bool ValidateAndLoadQWC(QWCReader QWC)
        {
            this.Refresh();

            if (!QWC.Validate())
            {

                throw new Exception(QWC.ValidateMsg);

            }

            QWCOpenDialog frmOpenDialog = new QWCOpenDialog(QWC);

            if (frmOpenDialog.ShowDialog() == DialogResult.OK)
            {
                // The dialog is disposed before the registry write, and the wait cursor is shown
                // during the write.
                frmOpenDialog.Dispose();
                this.Cursor = Cursors.WaitCursor;
                if (AddToRegistry(QWC))
                {
                    this.Refresh();
                    this.Cursor = Cursors.Default;
                    this.BringToFront();
                    return true;
                }
                else
                {
                    this.Refresh();
                    this.Cursor = Cursors.Default;
                    this.BringToFront();
                    return false;
                }
            }
            // The user declined the dialog, so nothing is written.
            frmOpenDialog.Dispose();
            this.BringToFront();
            return false;
        }      
    }
}
