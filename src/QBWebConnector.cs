/*
 * Builds the main form's grid of registered web service applications from registry data.
 * LoadFromRegistry fills every row at startup, and LoadOneWSFromRegistry appends one row after a
 * .QWC argument has been processed. Both go through LoadThisWS, which checks the stored URL with
 * validateAppURL and then has AttachWSToGrid fill the seven columns through one set_ method each.
 * The grid's event handlers are subscribed in set_GridProperties. The password column needs pwMgr,
 * so LoadFromRegistry must run before any row is loaded.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Encryption;
using QBWebConnector.localhost;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms.Tools;


namespace QBWebConnector
{
	public partial class QBWebConnector : System.Windows.Forms.Form
	{
		#region QWTC private data members

		// FORM OBJECTS
		private System.Windows.Forms.Label lblcurrUpd;
		private System.Windows.Forms.Label lblstatus;
		public System.Windows.Forms.Timer Clock;
		public System.Windows.Forms.Timer Clock2;
		private Syncfusion.Windows.Forms.Grid.GridControl gridControl1;
		private Syncfusion.Windows.Forms.ButtonAdv btnExit;
		private Syncfusion.Windows.Forms.ButtonAdv btnHide;
		private Syncfusion.Windows.Forms.ButtonAdv btnSelectAll;
		private Syncfusion.Windows.Forms.ButtonAdv btnSelectNone;
		private Syncfusion.Windows.Forms.ButtonAdv btnUpdate;
		private Syncfusion.Windows.Forms.Tools.ProgressBarAdv progBarStatus;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem_TrayRestore;
		private System.Windows.Forms.MenuItem menuItem_TrayExit;
		private System.Windows.Forms.MenuItem menuItem_TrayEnableDisableNotification;
		private System.Windows.Forms.MenuItem menuItem_TrayHelp;
		private System.Windows.Forms.MenuItem menuItem_TrayClearLog;
		private System.Windows.Forms.MenuItem menuItem_File;
		private System.Windows.Forms.MenuItem menuItem_AddAnApp;
		private System.Windows.Forms.MenuItem menuItem_EnableDisableNotification;
		private System.Windows.Forms.MenuItem menuItem_ClearLog;
		private System.Windows.Forms.MenuItem menuItem_Exit;
		private System.Windows.Forms.MenuItem menuItem_Help;
		private System.Windows.Forms.Timer Scheduler;
		private System.Windows.Forms.NotifyIcon notifyIcon1;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private bool toggleIcon;		
        private System.Drawing.Icon icon1;
        private System.Drawing.Icon icon2;
		private System.Windows.Forms.Label lblProgress;
		private System.Windows.Forms.Label lblNoApp;
		private System.Windows.Forms.MenuItem menuItem_HelpOnQBWC;
		private System.Windows.Forms.MenuItem menuItem_HelpAboutQBWC;
		private System.Windows.Forms.Label lblTotalProgStatus;
		private Syncfusion.Windows.Forms.Tools.ProgressBarAdv totalProgStatus;
		private System.Windows.Forms.PictureBox picBox;
		private Syncfusion.Windows.Forms.ButtonAdv btnLoad;
		private Syncfusion.Windows.Forms.ButtonAdv btnHelp;
		private Syncfusion.Windows.Forms.ButtonAdv btnTroubleShoot;
		private Syncfusion.Windows.Forms.ButtonAdv btnViewLog;
		private System.Windows.Forms.MenuItem menuItem_ChangeMK;
		private System.Windows.Forms.MenuItem menuItem_ClearAllStoredPwds;

		#endregion

		#region QWTC private members

		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Holds the array given to the constructor, which passes it to processArgs.
		/// </summary>
		private string[] inArgs;
		
		
		
		/// <summary>
		/// Public flag with no reader in this file.
		/// </summary>
		public bool firstSchedulerRun = true;
		/// <summary>
		/// Resolved against the application's startup folder when the form is created.
		/// </summary>
		public string helpFileName = Application.StartupPath + "\\qbwc.chm";
		
		/// <summary>
		/// Set by processArgs; StartQBWC reads its AppName to load the application that a .QWC file
		/// just registered.
		/// </summary>
		public QWCReader QWC;
		public bool showingSampleDataInGrid = false;
		/// <summary>
		/// Null until LoadFromRegistry creates it. set_PasswordTextBox dereferences it, so no row
		/// can be built before that call.
		/// </summary>
		private PasswordManager pwMgr;
		public string cfn = null;
		public StreamWriter SW;
		public bool useHTTPS = true;
		public bool notifyWindowOn = true;
		

		//Set row height
		public int gridRowHeight = 80;
		//Padding between textbox and rows
		public int passwordBorderMargin = 30;
		//Padding between remove button and rows
		public int removeBorderMargin = 25;

		
		public int qbXMLMajorVers = 0;
		public int qbXMLMinorVers = 0;
        

		/// <summary>
		/// The row parameters of the grid methods below hide this field; none of them reads or
		/// writes it.
		/// </summary>
		public int col = 0;
		public int row = 0;
		public int count = 0;

		public string qbNationality = "";
		public string qbType = "";


		/// <summary>
		/// Default service address; nothing in this file reads it.
		/// </summary>
		public string url = "http://localhost/WCWebService/WCWebService.asmx";
		public string qwcFileName = null;
		
		// Contains the list of web services... unmutable
		public string[,] wsList = new string[100, 9];
		public string[,] wsListForSched = new string[100, 2];
		/// <summary>
		/// Background colour for even-numbered grid rows (row % 2 == 0). Every set_ column method
		/// applies it, so rows 2, 4, 6 … are shaded and odd rows keep the default colour.
		/// </summary>
		public Color qColor = Color.Ivory;
		public Color gradientEndColor = Color.OliveDrab;

        /// <summary>
        /// Stays null in this file.
        /// </summary>
        private QBWCInteractive qwcIM = null;


		public bool booSessionBegun = false;
		public string strTicket = null;
       

		public Interop.QBXMLRP2.RequestProcessor2Class qbXMLRP = null;
		public Interop.QBPOSXMLRPLIB.RequestProcessor qbPOSXMLRP = null;


		#endregion

		#region QBWebConnector constructor() NEW
		/// <summary>
		/// Setup order matters. Registry setup and the interval conversion run before the controls
		/// exist. InitializeComponent must come before anything that touches gridControl1 or the
		/// labels. processArgs runs before LoadFromRegistry so that an application registered by a
		/// .QWC argument is already in the registry when the grid is filled.
		/// </summary>
		public QBWebConnector(string[] args)
		{
			setIcons();
			
			if (productVersion.IndexOf("Debug") >= 0)
			{
				productVersion = this.ProductVersion + "_Debug";
			}
			else
			{
				productVersion = this.ProductVersion;
			}
			  
			// Kept so the arguments stay reachable after construction.
			inArgs = args;

			InitializeRegistry();

            TransferFromIntervalToIntervalInSeconds();

			InitializeComponent();
			// The return value is ignored here; LoadFromRegistry below loads every registered
			// application, including one processArgs just added.
			processArgs(inArgs);
			// Also creates pwMgr, which the password cells need.
			LoadFromRegistry();
			presetMenuItems();
			InitializeScheduler();
			InitializeMaxConnRetries();

            
			// The window title combines the long product name and the version string chosen above.
			this.Text = productLongName + " " + productVersion;



			// The same start message goes both to the log and to the status label.
			String strMessage = this.Text + " has started.";
			strMessage += "\n" + System.DateTime.Now.ToLongDateString() + " at " + System.DateTime.Now.ToLongTimeString();

			Logger.getLogger().log("Constructor - QBWebConnector(string[] args)", "\n" + strMessage);
			lblstatus.Text = strMessage;
			lblstatus.Refresh();
				
			// A minimized window is restored so the startup message and grid are visible.
			if(this.WindowState == FormWindowState.Minimized)
				this.WindowState = FormWindowState.Normal;

			this.BringToFront();

		}
		#endregion

        #region LoadFromRegistry(), LoadOneWsFromRegistry() and LoadThisWs()

        /// <summary>
        /// Entry point for later launches that carry arguments. processArgs runs only when the
        /// array is non-empty. Only when it returns true is a single new row appended for
        /// QWC.AppName. The rest of the grid is left as it is.
        /// </summary>
        public void StartQBWC(String[] args)
        {
            //If a *.QWC file was passed in, process it first and then
            //load the application it registered from the registry.

            if ((args.Length > 0) && (processArgs(args)))
            {
                // Appends one row rather than reloading the whole grid, so rows already shown keep
                // their state.
                LoadOneWSFromRegistry(QWC.AppName);

            }

            // Show() comes before setting the state, so a window hidden to the tray comes back as
            // a normal window.
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.Show();
                this.WindowState = FormWindowState.Normal;
            }

        }
        /// <summary>
        /// Adds one application row and returns LoadThisWS's result. With a count of one or less,
        /// the empty-grid UI is rebuilt and the grid is cut to row 1. Otherwise RowCount grows by
        /// one and the new row is filled. When the URL is rejected, validateAppURL takes the row
        /// off again. For example, RowCount 3 becomes 4 and then 3 again.
        /// </summary>
        public bool LoadOneWSFromRegistry(string AppName)
        {

            this.Refresh();

            bool boolLoadNewApp = false;

            // countRowNum is the only input that picks between the two branches below.
            int RowNum = countRowNum();


            int rowN;
            // This branch treats the grid as empty, whatever rows it held, and rebuilds its look
            // before loading row 1.
            if (RowNum <= 1)
            {
                //If no app currently exists under the current user,
                //Unhide some controls, then count the app

                this.btnSelectAll.BringToFront();
                this.btnSelectNone.BringToFront();

                this.lblNoApp.Hide();
                this.picBox.Visible = false;
                this.picBox.Hide();
                this.gridControl1.Hide();

                repeatSomeUIMagicFromInitializeComponents();

                this.Refresh();

                this.btnSelectAll.BringToFront();
                this.btnSelectNone.BringToFront();

                this.lblNoApp.Hide();
                this.picBox.Visible = false;
                this.picBox.Hide();

                // Subscribes the grid's event handlers and registers the RTF cell model, so a grid
                // that was hidden at startup gets them before its first row is built.
                set_GridProperties();


                // Row 0 is the header row, so the first application goes in row 1.
                rowN = 1;

                gridControl1.RowCount = rowN;

                this.Refresh();

            }
            else
            {
                //If there is already at least one app registered under the current user, than countRow++

                rowN = gridControl1.RowCount + 1;

                // The new application takes the row just added at the bottom.
                gridControl1.RowCount = rowN;

                // Unsubscribes the change handler while the new cells are written, so filling the
                // row in code is not handled as user edits. It is subscribed again after the load.
                gridControl1.CellsChanged -= new Syncfusion.Windows.Forms.Grid.GridCellsChangedEventHandler(this.gridControl1_TextBox_CellsChanged);


                this.Refresh();


            }

            // On false, validateAppURL has already shown the error and shrunk RowCount.
            boolLoadNewApp = LoadThisWS(AppName, rowN);

            // Runs after both branches, so editing is watched again once the row is built.
            gridControl1.CellsChanged += new Syncfusion.Windows.Forms.Grid.GridCellsChangedEventHandler(this.gridControl1_TextBox_CellsChanged);
            // set_NameNDesc leaves the new row's column 2 current and in edit mode; this moves the
            // current cell back to the corner.
            gridControl1.CurrentCell.MoveTo(0, 0);

            this.Refresh();

            return boolLoadNewApp;
        }

        /// <summary>
        /// Builds the whole grid at startup. With at least one registered application it sizes the
        /// grid, then loads each name in registry order. With none, it hides the grid and its
        /// buttons and labels and shows the picture and the "no application" text instead.
        /// </summary>
        public void LoadFromRegistry()
        {
            // Must exist before LoadThisWS runs, because set_PasswordTextBox reads pwMgr.masterKey
            // for every row.
            pwMgr = new PasswordManager(productName, productVersion);
            int RowNum = countRowNum();

            // Zero or a negative count takes the empty-grid branch.
            if (RowNum > 0)
            {
                this.btnSelectAll.BringToFront();
                this.btnSelectNone.BringToFront();

                this.lblNoApp.Hide();
                this.picBox.Visible = false;
                this.picBox.Hide();

                set_GridProperties();
                // The rows are sized before loading. A rejected URL takes one row off the count,
                // so the next app goes into the row it would have used.
                gridControl1.RowCount = RowNum;
                // false asks for application names, while LoadThisWS asks with true for the
                // scheduler names.
                string[] allAppNames = getAppNamesFromRegistry(false);
                int rowN = 1;
                for (int i=0; i< allAppNames.Length; i++)
                {
                    // rowN only advances on success, so a rejected application leaves no gap. With
                    // names A, B and C where B is rejected, A lands in row 1 and C in row 2.
                    if (LoadThisWS(allAppNames[i], rowN))
                    {
                        rowN++;
                    }
                }

                // Subscribed only after all rows are filled, so the loading writes are not handled
                // as edits.
                gridControl1.CellsChanged += new Syncfusion.Windows.Forms.Grid.GridCellsChangedEventHandler(this.gridControl1_TextBox_CellsChanged);
                gridControl1.CurrentCell.MoveTo(0, 0);
            }
            else
            {
                //Hide gridControl1 and the buttons

                gridControl1.Hide();
                // In the empty case the update, progress and selection controls are hidden,
                // because they have no rows to act on.
                this.btnSelectAll.Hide();
                this.btnSelectNone.Hide();
                this.lblcurrUpd.Hide();
                this.lblProgress.Hide();
                this.lblstatus.Hide();
                this.lblTotalProgStatus.Hide();
                this.totalProgStatus.Hide();
                this.progBarStatus.Hide();
                this.btnUpdate.Hide();



                this.picBox.BringToFront();
                this.picBox.Show();
                this.picBox.Refresh();
                // The text is set on lblNoApp, but lblstatus is what gets refreshed.
                this.lblNoApp.Text = "No application currently registered with QuickBooks Web Connector. Use the add button if you would like to add an application.";
                this.lblstatus.Refresh();
            }

            //Take focus to front
            this.BringToFront();

        }

        /// <summary>
        /// Reads one application's stored description, support link and URL, and returns false at
        /// once if the URL fails validation. No cell is touched in that case. Otherwise it reads
        /// schedule values when a scheduler entry with the same name exists, fills the row, and
        /// returns true. Without a scheduler entry, Enabled is "false" and the interval and run
        /// times stay null.
        /// </summary>
        private bool LoadThisWS(String AppName, int row)
        {
            string AppDescription = null;
            string AppSupport = null;
            string AppURL = null;
            string IntervalInSeconds = null;
            string LastRun = null;
            string NextRun = null;
            string Enabled = "false";
            //read registry
            AppDescription = getAppParameterFromRegistry(AppName, false, "AppDescription");
            AppSupport = getAppParameterFromRegistry(AppName, false, "AppSupport");
            AppURL = getAppParameterFromRegistry(AppName, false, "AppURL");
			//Validate AppURL
			bool appURLIsValid = validateAppURL(AppName, AppURL);

			// Returns before any cell of this row is styled; the caller decides which row the next
			// application uses.
			if(!appURLIsValid){
				return false;
			}				

            // Every application row is gridRowHeight tall; the margins in the password and remove
            // columns are measured against it.
            gridControl1.RowHeights[row] = gridRowHeight;
            // Column 0 is shrunk to 1 so the row header is almost hidden.
            gridControl1.ColWidths[0] = 1;

            bool boolSchedulerExists = false;
            // true asks for the names under the scheduler part of the registry.
            string[] allAppNames = getAppNamesFromRegistry(true);
            if (allAppNames.Length > 0)
            {
                for (int j = 0; j < allAppNames.Length; j++)
                {
                    // Case-insensitive, so a scheduler entry "MYAPP" matches the application
                    // "MyApp".
                    if (allAppNames[j].ToUpper().Equals(AppName.ToUpper()))
                    {
                        boolSchedulerExists = true;
                        break;
                    }
                }
            }
            // Enabled must end up non-null, because the column methods call ToUpper on it.
            if (boolSchedulerExists)
            {
                Enabled = "false";//default
                IntervalInSeconds = getAppParameterFromRegistry(AppName, true, "IntervalInSeconds");
                LastRun = getAppParameterFromRegistry(AppName, true, "LastRun");
                NextRun = getAppParameterFromRegistry(AppName, true, "NextRun");
                Enabled = getAppParameterFromRegistry(AppName, true, "Enabled");
                // A scheduler entry without an Enabled value counts as not scheduled.
                if (Enabled == null)
                {
                    Enabled = "false";
                }
            }



            // With no scheduler entry, Enabled "false" keeps the interval and status columns from
            // parsing the null strings.
            AttachWSToGrid(row, AppName, AppDescription, AppSupport, Enabled, IntervalInSeconds, LastRun, NextRun);

			return true;
        }

        /// <summary>
        /// Fills one row in a fixed column layout. Column 1 is the update checkbox, 2 the name and
        /// description, 3 the schedule checkbox, 4 the interval spinner, 5 the status text, 6 the
        /// password and 7 the remove button. The handlers and countNoOfAppToUpdate rely on these
        /// column numbers.
        /// </summary>
        private void AttachWSToGrid(int row, string AppName, string AppDescription, string AppSupport, string enabled, string interval, string lastrun, string nextrun)
        {
            //---Load---

            //Update checkbox - Column 1

            #region column 1 stuff

            set_UpdateCheckBox(row);

            #endregion



            //Add Name and Description - Column 2
            #region column 2 stuff

            set_NameNDesc(row, AppName, AppDescription, AppSupport);

            #endregion
            //Schedule checkbox -  Column 3
            #region column 3 stuff
            set_SetScheduleCheckBox(row, enabled);
            #endregion


            //Run everything xx period
            #region column 4 stuff
            set_RunEveryNumericUpDown(row, enabled, interval);

            #endregion

            //Add status Window - Column 5
            #region column 5 stuff

            set_StatusWindow(row, enabled, lastrun, nextrun);

            #endregion


            //Add password Window - Column 6
            #region column 6 stuff

            set_PasswordTextBox(row, AppName);

            #endregion

            //Add remove button - Column 7
            #region column 7 stuff

            set_RemoveButton(row);
            #endregion
            //---End of Load---

        }

        /// <summary>
        /// Every row starts unchecked, so no application is picked for update when loaded.
        /// </summary>
        private void set_UpdateCheckBox(int row)
        {
            gridControl1[row, 1].CellType = "CheckBox";
            gridControl1[row, 1].TriState = false;
            gridControl1[row, 1].Description = " ";
            // CellValue and Text are both set to 0; countNoOfAppToUpdate reads CellValue as an
            // integer.
            gridControl1[row, 1].CellValue = 0;
            gridControl1[row, 1].Text = "0";
            gridControl1[row, 1].VerticalAlignment = GridVerticalAlignment.Middle;
            gridControl1[row, 1].HorizontalAlignment = GridHorizontalAlignment.Center;
            gridControl1[row, 1].CellAppearance = GridCellAppearance.Flat;
            gridControl1.ColWidths[1] = 23;
            // Even rows take qColor; the same test is repeated in each column method.
            if (row % 2 == 0)
            {
                gridControl1[row, 1].BackColor = qColor;
            }
            // Top and bottom margins of 17 in an 80-high row leave a 46-high middle area for the
            // checkbox.
            gridControl1[row, 1].BorderMargins.Left = 5;
            gridControl1[row, 1].BorderMargins.Right = 5;
            gridControl1[row, 1].BorderMargins.Top = 17;
            gridControl1[row, 1].BorderMargins.Bottom = 17;
        }

        // Backslashes and braces in text put into an RTF cell, so they show as text and are not
        // read as RTF markup. Null stays null.
        private static string escapeRTFText(string text)
        {
            // Backslashes must be doubled first. If braces were escaped first, the backslashes
            // added for them would be doubled too. For example, a\{b} becomes a\\\{b\} in this
            // order.
            return text == null ? null : text.Replace("\\", "\\\\").Replace("{", "\\{").Replace("}", "\\}");
        }

        /// <summary>
        /// Builds an RTF document with the name in bold, the description in italics, and the
        /// support address as a hyperlink field whose shown text is "For support: " plus the
        /// address. It is put in the "InPlaceRTB" cell model registered by set_GridProperties. The
        /// cell is read-only but is left current and in edit mode.
        /// </summary>
        private void set_NameNDesc(int row, string AppName, string AppDescription, string AppSupport)
        {
            // Backslashes and braces are escaped so the RTF shows them as text. The name is not,
            // because getAppNameFromRTFText reads it back from this text as it stands.
            AppDescription = escapeRTFText(AppDescription);
            AppSupport = escapeRTFText(AppSupport);
            // AppSupport is placed twice, as the link target inside the field instruction and as
            // the visible underlined text.
            string theText = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deftab709{\\fonttbl{\\f0\\farial\\fprq2\\fcharset0 Arial;}}"
                + "{\\colortbl ;\\red0\\green0\\blue255;\\red0\\green0\\blue128;}{\\*\\generator Msftedit 5.41.15.1507;}\\viewkind4\\uc1\\pard"
                + "\\lang1033\\b\\f0\\fs16 " + AppName + "\\b0\\par\\i " +
                AppDescription + "\\i0\\par{\\field{\\*\\fldinst{HYPERLINK '" + AppSupport + "' }}{\\fldrslt{\\cf2 For support: "
                + "\\cf2\\ul " + AppSupport + " }}}\\cf0\\ulnone\\f0\\fs15\\par}";



            // The style object is taken once and then changed, so the type and text below apply to
            // this cell.
            GridStyleInfo StyleInfo = gridControl1[row, 2];

            StyleInfo.CellType = "InPlaceRTB";
            StyleInfo.Text = theText;


            gridControl1.ColWidths[2] = 220;
            if (row % 2 == 0)
            {
                gridControl1[row, 2].BackColor = qColor;
            }
            // Read-only keeps the user from changing the name that is read back from this text.
            gridControl1[row, 2].ReadOnly = true;
            // This leaves the cell current and editing; the loaders move the current cell back to
            // (0,0) afterwards.
            gridControl1.CurrentCell.MoveTo(row, 2);
            gridControl1.CurrentCell.BeginEdit();
        }
        /// <summary>
        /// Checked only when enabled, trimmed and upper-cased, equals "TRUE". So " true " checks
        /// the box, and any other value leaves it at 0. enabled must not be null.
        /// </summary>
        private void set_SetScheduleCheckBox(int row, string enabled)
        {
            gridControl1[row, 3].CellType = "CheckBox";
            gridControl1[row, 3].TriState = false;
            gridControl1[row, 3].Description = " ";
            gridControl1[row, 3].CellValue = 0;
            gridControl1[row, 3].Text = "0";
            gridControl1[row, 3].VerticalAlignment = GridVerticalAlignment.Middle;
            gridControl1[row, 3].HorizontalAlignment = GridHorizontalAlignment.Center;
            gridControl1[row, 3].CellAppearance = GridCellAppearance.Flat;
            gridControl1.ColWidths[3] = 70;
            if (row % 2 == 0)
            {
                gridControl1[row, 3].BackColor = qColor;
            }
            gridControl1[row, 3].BorderMargins.Left = 25;
            gridControl1[row, 3].BorderMargins.Right = 25;
            gridControl1[row, 3].BorderMargins.Top = 20;
            gridControl1[row, 3].BorderMargins.Bottom = 20;

            // ToUpper and Trim make the test ignore case and surrounding spaces.
            if (enabled.ToUpper().Trim().Equals("TRUE"))
            {
                gridControl1[row, 3].CellValue = 1;
                gridControl1[row, 3].Text = "1";
            }

        }

        /// <summary>
        /// The interval cell stays disabled and plain unless scheduling is on and the stored
        /// interval is positive. Only then does it become a numeric spinner showing
        /// intervalToShow(interval), and the schedule checkbox is also set to 1.
        /// </summary>
        private void set_RunEveryNumericUpDown(int row, string enabled, string interval)
        {
            gridControl1.ColWidths[4] = 70;
            // Disabled by default, so an unscheduled row shows no usable spinner.
            gridControl1[row, 4].Enabled = false;
            if (row % 2 == 0)
            {
                gridControl1[row, 4].BackColor = qColor;
            }
            // && short-circuits, so a null interval is only converted when enabled is "TRUE".
            // Convert.ToInt32 needs a numeric string there, and an interval of 0 or less leaves
            // the cell disabled.
            if ((enabled.ToUpper().Trim().Equals("TRUE")) && (Convert.ToInt32(interval) > 0))
            {
                gridControl1[row, 4].CellType = "NumericUpDown";
                gridControl1[row, 4].CellAppearance = GridCellAppearance.Floating;
                gridControl1[row, 4].BorderMargins.Left = 10;
                gridControl1[row, 4].BorderMargins.Right = 10;
                gridControl1[row, 4].BorderMargins.Top = 15;
                gridControl1[row, 4].BorderMargins.Bottom = 15;
                gridControl1[row, 4].VerticalAlignment = GridVerticalAlignment.Middle;
                gridControl1[row, 4].HorizontalAlignment = GridHorizontalAlignment.Center;
                gridControl1[row, 4].Font.Size = GlobalConstants.EVERYMIN_FONTSIZE;
                gridControl1[row, 4].Font.Bold = false;
                // The stored value is passed through intervalToShow rather than shown as stored.
                gridControl1[row, 4].CellValue = intervalToShow(interval);
                gridControl1[row, 4].Enabled = true;
                gridControl1[row, 4].ShowButtons = GridShowButtons.Show;
                // Re-checks column 3, so it agrees with a spinner that is shown.
                gridControl1[row, 3].CellValue = 1;
                gridControl1[row, 3].Text = "1";
            }
        }
        /// <summary>
        /// Shows an RTF status with "Last run", "Last result: Ready" and a "Click for more
        /// information" line. "Next run" is added only when the scheduler has a positive next-run
        /// value and the row is enabled. lastrun and nextrun are counts of seconds added to a fixed
        /// base time. For example, 3600 shows as one hour past that base.
        /// </summary>
        private void set_StatusWindow(int row, string enabled, string lastrun, string nextrun)
        {
            gridControl1.ColWidths[5] = 225;
            gridControl1[row, 5].CellAppearance = GridCellAppearance.Flat;
            gridControl1[row, 5].CellType = "RichText";
            gridControl1[row, 5].WrapText = true;
            gridControl1[row, 5].VerticalScrollbar = true;
            gridControl1[row, 5].ShowButtons = GridShowButtons.Hide;
            if (row % 2 == 0)
            {
                gridControl1[row, 5].BackColor = qColor;
            }
            String lastRunDateTime = "";
            String lastResult = "";
            String nextRunDateTime = "";
            if (Convert.ToDouble(nextrun) > 0)
            {
                // Both stored times are offsets in seconds from this base; a disabled row computes
                // them but does not show them.
                DateTime baseTime = new DateTime(2000, 1, 1, 12, 0, 0, 0);
                DateTime lastRunTime = baseTime.AddSeconds(Convert.ToDouble(lastrun.ToString()));
                DateTime nextRunTime = baseTime.AddSeconds(Convert.ToDouble(nextrun.ToString()));
                if (enabled.ToUpper().Trim().Equals("TRUE"))
                {
                    lastRunDateTime = lastRunTime.ToString();
                    nextRunDateTime = nextRunTime.ToString();
                    nextrun = "0";
                }
                else
                {
                    lastRunDateTime = "";
                    nextRunDateTime = "";
                }
            }
            else
            {
                lastRunDateTime = "";
                nextRunDateTime = "";
            }
            // The result line always starts as "Ready" when loaded, whatever the last run
            // returned.
            lastResult = "Ready";

            string theText = null;
            // An empty next-run time picks the shorter text without the "Next run" line.
            if (nextRunDateTime.Trim().Equals(""))
            {
                theText = "{\\rtf1\\ansi{\\fonttbl\\f0\\fswiss Arial;}{\\colortbl\\red0\\green0\\blue0;\\red0\\green0\\blue255;\\red0\\green150\\blue0;\\red255\\green0\\blue0;}\\f0\\ql\\fs15 Last run: " +
                    lastRunDateTime + "\\plain\\par\\f0\\ql\\fs15 Last result: \\plain" +
                    "\\f0\\ql\\fs15\\cf2 " + lastResult + "\\plain\\par\\f0\\ql\\ul\\fs15\\cf1 Click for more information\\plain\\par}";
            }
            else
            {
                theText = "{\\rtf1\\ansi{\\fonttbl\\f0\\fswiss Arial;}{\\colortbl\\red0\\green0\\blue0;\\red0\\green0\\blue255;\\red0\\green150\\blue0;\\red255\\green0\\blue0;}\\f0\\ql\\fs15 Last run: " +
                    lastRunDateTime + "\\plain\\par\\f0\\ql\\fs15 Last result: \\plain" +
                    "\\f0\\ql\\fs15\\cf2 " + lastResult + "\\plain\\par\\f0\\ql\\fs15 Next run: " + nextRunDateTime + "\\plain\\par\\f0\\ql\\ul\\fs15\\cf1 Click for more information\\plain\\par}";
            }

            gridControl1[row, 5].Text = theText;
        }

        /// <summary>
        /// Masks the cell with '*'. When a master key exists and a non-empty password is stored for
        /// AppName, a fixed placeholder is shown in its place. The stored password itself is never
        /// put in the cell. If reading the password fails, the exception message goes to the status
        /// label and the cell stays empty.
        /// </summary>
        private void set_PasswordTextBox(int row, string AppName)
        {
            gridControl1[row, 6].PasswordChar = '*';
            gridControl1[row, 6].CellType = "OriginalTextBox";
            gridControl1[row, 6].VerticalAlignment = GridVerticalAlignment.Middle;
            gridControl1[row, 6].HorizontalAlignment = GridHorizontalAlignment.Center;
            gridControl1[row, 6].CellAppearance = GridCellAppearance.Floating;
            gridControl1.ColWidths[6] = 70;
            gridControl1[row, 6].WrapText = false;
            gridControl1[row, 6].BorderMargins.Left = 5;
            gridControl1[row, 6].BorderMargins.Right = 5;
            // With the row at 80 and 30 above and below, the text box gets 20 of the row's height.
            gridControl1[row, 6].BorderMargins.Top = passwordBorderMargin;
            gridControl1[row, 6].BorderMargins.Bottom = passwordBorderMargin;
            if (row % 2 == 0)
            {
                gridControl1[row, 6].BackColor = qColor;
            }

            string thePassword = null;
            try
            {
                // Without a master key no lookup is made, so the cell stays empty even when a
                // password is stored.
                if (pwMgr.masterKey != null)
                {
                    thePassword = pwMgr.getPassword(AppName, true);
                }
                if (thePassword != null && thePassword.Length > 0)
                {
                    // The masked cell shows eight '*' that stand for the stored password's
                    // presence, not for its length.
                    gridControl1[row, 6].Text = "BOGUSBOO";
                }
            }
            catch (Exception ex2)
            {
                // Any failure in the lookup or the check above ends here; the message replaces the
                // status text.
                thePassword = "";
                lblstatus.Text = ex2.Message;
            }

        }

        /// <summary>
        /// A flat "Remove" push button; clicks reach gridControl1_CellButtonClicked, which
        /// set_GridProperties subscribes.
        /// </summary>
        private void set_RemoveButton(int row)
        {
            gridControl1[row, 7].CellType = "PushButton";
            gridControl1[row, 7].Description = "Remove";
            gridControl1[row, 7].CellAppearance = GridCellAppearance.Flat;
            gridControl1.ColWidths[7] = 65;
            gridControl1[row, 7].Font.Size = 7;
            gridControl1[row, 7].Font.Bold = false;
            gridControl1[row, 7].BorderMargins.Left = 10;
            gridControl1[row, 7].BorderMargins.Right = 10;
            // Margins of 25 top and bottom in an 80-high row leave the button 30 high.
            gridControl1[row, 7].BorderMargins.Top = removeBorderMargin;
            gridControl1[row, 7].BorderMargins.Bottom = removeBorderMargin;

            if (row % 2 == 0)
            {
                gridControl1[row, 7].BackColor = qColor;
            }
        }

        /// <summary>
        /// Registers the "InPlaceRTB" cell model used by column 2 and subscribes all grid event
        /// handlers. It also makes the headers static with solid borders and turns off horizontal
        /// scrolling. Each call adds the handlers again, so it is only called on the first-row path
        /// and at startup.
        /// </summary>
        private void set_GridProperties()
        {
            // Must come before set_NameNDesc sets any cell to "InPlaceRTB".
            gridControl1.CellModels.Add("InPlaceRTB", new InPlaceRichTextCellModel(gridControl1.Model));

            // Each += adds a new subscription, so calling this method twice would deliver each
            // event twice.
            gridControl1.PrepareViewStyleInfo +=new GridPrepareViewStyleInfoEventHandler(this.grid_PrepareViewStyleInfo);
            gridControl1.CellButtonClicked += new Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventHandler(this.gridControl1_CellButtonClicked);
            gridControl1.CellClick += new Syncfusion.Windows.Forms.Grid.GridCellClickEventHandler(this.gridControl1_CellClicked);
            gridControl1.CellMouseHoverEnter += new Syncfusion.Windows.Forms.Grid.GridCellMouseEventHandler(this.gridControl1_CellMouseHoverEntered);
            gridControl1.CheckBoxClick += new Syncfusion.Windows.Forms.Grid.GridCellClickEventHandler(this.gridControl1_CheckBoxClicked);
            gridControl1.DrawCell += new Syncfusion.Windows.Forms.Grid.GridDrawCellEventHandler(this.gridControl1_DrawCell);
            gridControl1.CurrentCellKeyPress += new System.Windows.Forms.KeyPressEventHandler(this.gridControl1_CurrentCellKeyPress);
            gridControl1.CurrentCellInitializeControlText += new GridCurrentCellInitializeControlTextEventHandler(this.gridControl1_CurrentCellInitializeControlText);

            gridControl1.ThemesEnabled = true;

            gridControl1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;

            // Static headers are only drawn, so header cells cannot be edited.
            gridControl1.BaseStylesMap["Header"].StyleInfo.CellType = "Static";
            gridControl1.BaseStylesMap["Column Header"].StyleInfo.CellType = "Static";

            gridControl1.BaseStylesMap["Column Header"].StyleInfo.BackColor = SystemColors.ScrollBar;



            gridControl1.BaseStylesMap["Row Header"].StyleInfo.CellType = "Static";



            // One style with solid bottom and right borders, applied to both header styles and
            // overriding what they had.
            GridStyleInfo StyleInfo = new GridStyleInfo();
            GridBorder MyBorder = new GridBorder(GridBorderStyle.Solid, SystemColors.ControlDark);

            StyleInfo.Borders.Bottom = MyBorder;
            StyleInfo.Borders.Right = MyBorder;


            gridControl1.BaseStylesMap["Header"].StyleInfo.ModifyStyle(
            StyleInfo,
            Syncfusion.Styles.StyleModifyType.Override);


            gridControl1.BaseStylesMap["Row Header"].StyleInfo.ModifyStyle(
                StyleInfo,
                Syncfusion.Styles.StyleModifyType.Override);



            gridControl1.Model.Options.DefaultGridBorderStyle = GridBorderStyle.Solid;

            gridControl1.Model.Options.ShowCurrentCellBorderBehavior = GridShowCurrentCellBorder.GrayWhenLostFocus;

            // Disabling the behaviour alone leaves the bar; HScroll = false also hides it.
            gridControl1.HScrollBehavior = GridScrollbarMode.Disabled;

            gridControl1.HScroll = false;

        }
        //validate the URL for this web service app
        private bool validateAppURL(string AppName, string AppURL)
        {
            // The scheme and host are read from the parsed URL, not found anywhere in its text.
            Uri appUri;
            // On failure appUri stays null, and the checks below treat the URL as non-local.
            Uri.TryCreate(AppURL, UriKind.Absolute, out appUri);
            //If is localhost
            if (appUri != null && appUri.Scheme == Uri.UriSchemeHttp && appUri.Host.Equals("localhost", StringComparison.OrdinalIgnoreCase))
            {
                //Check if the DNS has been resolved properly
                if (!DnsResolved("localhost"))
                {
                    // Local case: plain http to the host "localhost", any case, is allowed only if
                    // that name resolves. A host that just begins with "localhost" is not local.
                    string errorMessage = "QBWC1035: Application '" + AppName +
                        "' cannot be added. Dns.Resolve(localhost) failed due to Exception. Please see QWCLog.txt for details.";
                    Logger.getLogger().log("AttachWSToGrid()", errorMessage);
                    lblstatus.Text = errorMessage;
                    lblstatus.Refresh();
                    // Takes off the row the caller added for this application, so the grid does
                    // not keep an empty row.
                    gridControl1.RowCount = gridControl1.RowCount - 1;
                    return false;
                }
            }
            else
            {
                //the URL is non-local... check for non-routable numbers
                if (isNonRoutable(AppURL))
                {
                    // A non-routable address is accepted whatever its scheme, and only a log line
                    // records it.
                    string errorMessage1 = "AppURL ='" + AppURL +
                        "' uses non-routable IP address. QBWebConnector will allow access.";
                    Logger.getLogger().log("AttachWSToGrid()", errorMessage1);
                }
                else
                {
                    //the URL is non-local and is routable... may not have SSL however
                    if (appUri == null || appUri.Scheme != Uri.UriSchemeHttps)
                    {
                        //the URL has no SSL
                        string errorMessage2 = "QBWC1010: Application '" + AppName +
                            "' cannot be added. For security reasons only SSL (https) based applications are allowed.";
                        Logger.getLogger().log("QBWebConnector(string[] args)", errorMessage2);
                        lblstatus.Text = errorMessage2;
                        lblstatus.Refresh();
                        gridControl1.RowCount = gridControl1.RowCount - 1;
                        return false;
                    }
                }
            }
            // Reached by local http that resolves, non-routable addresses, and routable https
            // URLs.
            return true;

        }
        //create duplicate app name incase of the app if renamed
        private string createDuplicateAppName(string pOldAppName)
        {
            //Retrieve AppName from the registry
            string[] allAppNames = getAllKeyNames();
            // Returns the old name plus "-" and one more than the highest counter found. For
            // example, existing keys "App" and "App-2" give "App-3", and no matching key gives
            // "App-1".
            string newAppName = "";
            int max_num = 0;
            // Escaped so characters in the name match literally. The pattern is anchored only at
            // the start, so a key like "AppTwo" also matches for "App" and counts as 0.
            string regexStr2Build = "^" + Regex.Escape(pOldAppName) + "(-(?<counter>\\d+))?";

            Regex r = new Regex(regexStr2Build);


            string keyName = "";

            for (int i = 0; i < allAppNames.Length; i++)
            {

                keyName = allAppNames[i];
                // The "SCHEDULER" and "VERSION" keys are skipped in any case.
                if (!keyName.ToUpper().Equals("SCHEDULER") && !keyName.ToUpper().Equals("VERSION"))
                {
                    Match match = r.Match(keyName);

                    if (match.Success)
                    {
                        // An absent counter group yields an empty string, which counts as 0 below.
                        string strNum = match.Result("${counter}");

                        if (strNum.Equals("")) strNum = "0";

                        if (max_num < Convert.ToInt32(strNum))
                        {
                            max_num = Convert.ToInt32(strNum);
                        }
                    }
                }

            }

            // The counter is always at least 1, even if the old name itself is not among the keys.
            max_num++;

            newAppName = pOldAppName + "-" + max_num.ToString();

            return newAppName;
        }


        #endregion
        #region Utility Functions
        /// <summary>
        /// Counts rows 1 through RowCount whose update checkbox CellValue converts to a non-zero
        /// integer; a checked value of 1 counts once.
        /// </summary>
        private float countNoOfAppToUpdate()
        {
            float count = 0;
            for (int i = 1; i <= gridControl1.RowCount; i++)
            {
                // Every row needs a numeric CellValue in column 1, as set_UpdateCheckBox gives it.
                if(Convert.ToBoolean(Convert.ToInt32(gridControl1[i, 1].CellValue.ToString())))
                {
                    count++;
                }
            }
            return count;
        }
        /// <summary>
        /// A negative argument skips that part. For example, (-1, 10) leaves Value and steps the
        /// bar by 10, and (0, -1) only resets it to 0.
        /// </summary>
        private void setProgBarStatus(int valueForProgBarStatus, int stepForProgBarStatus)
        {
            if (valueForProgBarStatus >= 0)
            {
                progBarStatus.Value = valueForProgBarStatus;
            }

            if (stepForProgBarStatus >= 0)
            {
                progBarStatus.Step = stepForProgBarStatus;
                // Increment moves the bar by the Step just set.
                progBarStatus.Increment();
            }
        }
        /// <summary>
        /// Writes one block of update parameters to the log between dashed lines. The password
        /// argument is never written; a fixed masked text is logged in its place.
        /// </summary>
        private void logParams(string appName,
            string appID,
            string appURL,
            string userName,
            string password,
            string qbType,
            WSStyle SOAPStyle,
            string ownerID)
        {
            Logger.getLogger().log("updateWS()", "Here are the update parameters for this app: -");
            Logger.getLogger().log("updateWS()", "----------------------------------------------");
            Logger.getLogger().log("updateWS()", "AppName\t\t= " + appName);
            Logger.getLogger().log("updateWS()", "AppID\t\t= " + appID);
            Logger.getLogger().log("updateWS()", "AppURL\t\t= " + appURL);
            Logger.getLogger().log("updateWS()", "UserName\t\t= " + userName);
            // The password parameter is accepted but deliberately left out of the log.
            Logger.getLogger().log("updateWS()", "Password\t\t= <Masked_For_Security>");
            Logger.getLogger().log("updateWS()", "QbType\t\t= " + qbType);
            Logger.getLogger().log("updateWS()", "SOAPStyle\t= " + SOAPStyle.ToString());
            Logger.getLogger().log("updateWS()", "OwnerID\t\t= " + ownerID);
            Logger.getLogger().log("updateWS()", "----------------------------------------------");
        }
		#endregion

	}
}
