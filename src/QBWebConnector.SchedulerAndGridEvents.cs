/*
 * Runs the scheduled web services when they are due and handles the events of the application
 * grid. runScheduler reads each app's Scheduler entry, which holds a NextRun time in seconds. It
 * runs every overdue entry, has setNextRunTime write that entry's new LastRun and NextRun, and
 * then sets the next wake-up from the earliest NextRun that remains. The per-app registry keys
 * under Software\Intuit\<product> are the shared state: the interval, the minimum interval, a
 * one-shot SecondsToWait hold and the run times live there. Each grid row mirrors one app and is
 * matched to it by the name parsed from column 2's RTF. The grid handlers check the minutes
 * column, store passwords, show the last result and remove apps from both the registry and the
 * grid.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Drawing;
using Syncfusion.Windows.Forms.Tools;
namespace QBWebConnector
{
	public partial class QBWebConnector : System.Windows.Forms.Form
	{
        //**************************************************
        // SCHEDULING
        private void runScheduler()
        {
            // wsListForSched is a form field, so the array built here is also what later code on
            // the form sees. Each row holds an app name in column 0 and its NextRun seconds in
            // column 1, sorted ascending with null rows removed.
            wsListForSched = this.initScheduler();
            int i;
            for (i = 0; i < wsListForSched.GetLength(0); i++)
            {
                if (wsListForSched.GetValue(i, 0) != null)
                {
                    int nextRun = 0;
                    nextRun = System.Convert.ToInt32(wsListForSched.GetValue(i, 1));
                    // The array is sorted by NextRun, so the first entry still in the future ends
                    // the loop, and every later entry is in the future too. For example, with
                    // NextRun values 100, 200 and 900 and now at 500, the first two run and the
                    // loop stops at 900.
                    if (nextRun > this.secondSinceEpoc(System.DateTime.Now))
                    {
                        break;
                    }
                    // The overdue app runs before its next run time is recorded, and the status
                    // label is refreshed last so it can show the NextRun just written.
                    this.updateThisSchedWS(wsListForSched[i, 0]);
                    this.setNextRunTime(wsListForSched[i, 0]);
                    this.refreshlblstatus(wsListForSched[i, 0]);
                }
            }
            // The registry is read again because setNextRunTime has just moved the NextRun of each
            // app that ran, so the old order no longer holds.
            wsListForSched = this.getSchedDataFromRegistryToArray();
            bool sched = false;
            for (int j = 0; j < wsListForSched.GetLength(0); j++)
            {
                if (wsListForSched.GetValue(j, 0) != null)
                {
                    sched = true;
                    break;
                }
            }
            // No wake-up is set when no app has a Scheduler entry.
            if (sched)
            {
                wsListForSched = this.sortArrayAscByNextRun(wsListForSched);
                wsListForSched = this.getRidofNullsFromArray(wsListForSched);
                // The wake-up delay is relative and passed in minutes, as setNextWakeupTime takes
                // them. For example, a NextRun of 1000 with now at 940 gives 1 minute. If an entry
                // is already overdue, the value passed is zero or negative.
                this.setNextWakeupTime((System.Convert.ToInt32(wsListForSched[0, 1]) - this.secondSinceEpoc(System.DateTime.Now)) / 60);
            }
        }
        private string[,] initScheduler()
        {
            // Clears the form's first-run flag on every call; runScheduler is the caller shown
            // here.
            firstSchedulerRun = false;
            // The 100-by-2 array is replaced on the next line by the one the registry helper
            // returns.
            string[,] wsList = new string[100, 2];
            wsList = this.getSchedDataFromRegistryToArray();
            wsList = this.sortArrayAscByNextRun(wsList);
            wsList = this.getRidofNullsFromArray(wsList);
            return wsList;
        }
        private void setNextRunTime(string wsName)
        {
            string lastRunTime;
            string longLastResult;
            // Read before the keys below are opened: the helper closes its own handles on them,
            // which under Mono's registry ends these too.
            int secsToWait = this.getSecondsToWait(wsName);
            Microsoft.Win32.RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;
            Microsoft.Win32.RegistryKey software = hkcu.OpenSubKey("Software", true);
            Microsoft.Win32.RegistryKey intuit = software.OpenSubKey("Intuit", true);
            Microsoft.Win32.RegistryKey qbwc = intuit.OpenSubKey(QBWebConnector.productName, true);
            Microsoft.Win32.RegistryKey schedulerKey = qbwc.OpenSubKey("Scheduler", true);
            Microsoft.Win32.RegistryKey currappkey = schedulerKey.OpenSubKey(wsName, true);
            // IntervalInSeconds must exist in the app's Scheduler key; GetValue returns null for a
            // missing value, and the ToString call then throws.
            int intervalInSec = System.Convert.ToInt32(currappkey.GetValue("IntervalInSeconds").ToString());
            int currsec = this.secondSinceEpoc(System.DateTime.Now);
            int next = 0;
            // A pending hold wins over the normal interval. For example, with now at 5000 and an
            // interval of 600, NextRun becomes 5600; if SecondsToWait is 120, NextRun becomes 5120
            // instead.
            if (secsToWait > 0)
            {
                next = currsec + secsToWait;
            }
            else
            {
                next = currsec + intervalInSec;
            }
            // Both values are stored as decimal strings of seconds, the form that runScheduler and
            // refreshlblstatus read back.
            currappkey.SetValue("LastRun", currsec.ToString());
            currappkey.SetValue("NextRun", next.ToString());
            lastRunTime = "";
            longLastResult = "";
            string shortLastResult = "";
            string nextRunTime = "";
            // Grid rows start at 1 because row 0 is the header. Only the first row whose app name
            // matches, ignoring case and surrounding spaces, is updated.
            for (int i = 1; i <= gridControl1.RowCount; i++)
            {
                string appName = this.getAppNameFromRTFText(gridControl1[i, 2].Text);
                if (appName.ToUpper().Trim().Equals(wsName.ToUpper().Trim()))
                {
                    if (next > 0)
                    {
                        DateTime baseTime;
                        DateTime lastRunDT;
                        DateTime nextRunDT;
                        // The stored seconds become a readable time by adding them to a fixed base
                        // moment. placeHoldOnScheduledUpdate and refreshlblstatus use the same
                        // base.
                        baseTime = new System.DateTime(2000, 1, 1, 12, 0, 0, 0);
                        lastRunDT = baseTime.AddSeconds(currsec);
                        nextRunDT = baseTime.AddSeconds(next);
                        lastRunTime = lastRunDT.ToString();
                        nextRunTime = nextRunDT.ToString();
                    }
                    else
                    {
                        lastRunTime = "";
                        nextRunTime = "";
                    }
                    // The spin button in the Every _ Min cell is shown only when a next run time
                    // exists to display.
                    if (nextRunTime.Trim().Equals(""))
                    {
                        gridControl1[i, 4].ShowButtons = GridShowButtons.Hide;
                    }
                    else
                    {
                        gridControl1[i, 4].ShowButtons = GridShowButtons.Show;
                    }
                    // The cell value comes from intervalToShow, which is given the interval in
                    // seconds as a string.
                    gridControl1[i, 4].CellValue = this.intervalToShow(intervalInSec.ToString());
                    // A changed cell runs the CellsChanged handler, whose setInterval closes its own
                    // handles on these keys, which under Mono's registry ends qbwc too: open afresh.
                    Microsoft.Win32.RegistryKey appkey = openProductKey(false).OpenSubKey(wsName, true);
                    // Llr and Slr must exist in the app's key, or the ToString call throws.
                    longLastResult = appkey.GetValue("Llr").ToString();
                    shortLastResult = appkey.GetValue("Slr").ToString();
                    appkey.Close();
                    string type = "MSG";
                    // A long last result containing a "QBWC1" code is shown as an error; any other
                    // message is shown as a plain message.
                    if (longLastResult.ToUpper().IndexOf("QBWC1") >= 0)
                    {
                        type = "ERR";
                    }
                    // This writes the status cell of the same row from the last run, the short
                    // result, the message type and the next run.
                    this.setStatusRTF(i, lastRunTime, shortLastResult, type, nextRunTime);
                    break;
                }
            }
            // The keys are closed in the reverse order of opening, each child before its parent.
            currappkey.Close();
            schedulerKey.Close();
            qbwc.Close();
            intuit.Close();
            software.Close();
            // Resets the one-shot hold after the key handles are closed. Without this reset, every
            // later run would be timed by SecondsToWait rather than by the interval.
            setSecondsToWait(wsName, "0");
        }
        private void notify(string msg)
        {
            // The single & reads both flags. A popup appears only when notifications are on and
            // data has been exchanged since the last popup.
            if (getNotifyWindowOn() & getDataExchanged())
            {
                // The flag is cleared before showing, so one exchange gives at most one popup.
                this.setDataExchanged(false);
                Notification popup = new Notification(
                        "     " + QBWebConnector.productLongName, msg);
                popup.SetDimensions(210, 130);
                popup.TitleFont = new Font("Tahoma", 7.5F, FontStyle.Bold);
                popup.Font = new Font("Tahoma", 7.5F);
                popup.WaitTime = 5000;
                popup.BackgroundStyle = Notification.BackgroundStyles.VerticalGradient;
                popup.ClockState = Notification.ClockStates.None;
                popup.BackColor = Color.White;
                popup.GradientColor = System.Drawing.SystemColors.Highlight;
                popup.TitleColor = Color.Black;
                popup.TextColor = Color.Black;
                popup.Notify();
            }
            // Both progress bars are reset whether or not a popup was shown.
            this.totalProgStatus.Value = 0;
            this.progBarStatus.Value = 0;
        }
        public bool setInterval(string AppName, string interval)
        {
            bool retbool = false;
            bool appinreg = false;
            // valueChanged starts as true and becomes false only when the stored interval already
            // equals the new one. It controls only whether the change is reported, since the value
            // is written in either case.
            bool valueChanged = true;
            Microsoft.Win32.RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;
            Microsoft.Win32.RegistryKey software = hkcu.OpenSubKey("Software", true);
            Microsoft.Win32.RegistryKey intuit = software.OpenSubKey("Intuit", true);
            Microsoft.Win32.RegistryKey qbwc = intuit.OpenSubKey(QBWebConnector.productName, true);
            Microsoft.Win32.RegistryKey schedulerKey = qbwc.OpenSubKey("Scheduler", true);
            string[] subkeys = schedulerKey.GetSubKeyNames();
            foreach (string subkey in subkeys)
            {
                // Subkey names are compared ignoring case and surrounding spaces, and the key is
                // then opened by the name that was passed in.
                if (subkey.ToUpper().Trim().Equals(AppName.ToUpper().Trim()))
                {
                    appinreg = true;
                    Microsoft.Win32.RegistryKey appSchedKey = schedulerKey.OpenSubKey(AppName, true);
                    // The compare is on text, so "600" and " 600" count as equal after Trim, but
                    // "0600" and "600" do not.
                    if (interval.Equals(Convert.ToString(appSchedKey.GetValue("IntervalInSeconds")).Trim()))
                    {
                        valueChanged = false;
                    }
                    appSchedKey.SetValue("IntervalInSeconds", interval);
                    appSchedKey.Close();
                    break;
                }
            }
            // Success means only that the app has a Scheduler entry. Apps without one are not
            // given an entry here, and the caller gets false.
            if (appinreg)
            {
                if (valueChanged)
                {
                    lblstatus.Text = "New interval has been set for '" + AppName + "'";
                    lblstatus.Refresh();
                    Logger.getLogger().log("setInterval()",
                        "New interval has been set for '" + AppName + "'");
                }
                retbool = true;
            }
            else
            {
                lblstatus.Text = "New interval cannot be set for '" + AppName
                    + "' because the application does not have scheduling enabled. Click set to enable scheduling.";
                lblstatus.Refresh();
                retbool = false;
            }
            schedulerKey.Close();
            qbwc.Close();
            intuit.Close();
            software.Close();
            return retbool;
        }
        public bool setMinIntervalInSeconds(string AppName, string minIntervalInSeconds)
        {
            bool retbool = false;
            // Stores the minimum under the app's key through the shared parameter helper, and logs
            // whether the store worked.
            retbool = setAppParameterInRegistry(AppName, true, "MinIntervalInSeconds", minIntervalInSeconds);
            if (retbool)
            {
                Logger.getLogger().log("setMinIntervalInSeconds()",
                    "MinIntervalInSeconds has been set for '"
                    + AppName
                    + "' to = " + minIntervalInSeconds);
            }
            else
            {
                Logger.getLogger().log("setMinIntervalInSeconds()",
                    "MinIntervalInSeconds cannot be set for '" + AppName + "'");
            }
            return retbool;
        }
        private int getMinIntervalInSeconds(string AppName)
        {
            int retint = 0;
            // The registry string is parsed with Convert.ToInt32. A null string gives 0, which
            // validateRunEveryNSeconds treats as having no minimum.
            retint = System.Convert.ToInt32(getAppParameterFromRegistry(AppName, true, "MinIntervalInSeconds"));
            return retint;
        }
        private void validateRunEveryNSeconds(string AppName, bool interactive)
        {
            int minIntervalInSeconds = getMinIntervalInSeconds(AppName);
            // A minimum of zero or less means the app sets no lower bound.
            if (minIntervalInSeconds <= 0)
            {
                return;
            }
            int existingInterval = getInterval(AppName);
            // For example, with a minimum of 900 and a stored interval of 300, the interval is
            // raised to 900 and the grid cell shows 15.
            if (existingInterval < minIntervalInSeconds)
            {
                // The message box appears only when a user edit caused the check. The correction,
                // the log entry and the status text happen in both cases.
                if (interactive)
                {
                    System.Windows.Forms.MessageBox.Show(this,
                        "The application '" + AppName + "' does not allow update interval less than every "
                        + minIntervalInSeconds.ToString() + " seconds.\r\n"
                        + "Interval is set to lowest allowable value.",
                        QBWebConnector.productName + " " + QBWebConnector.productVersion,
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Warning);
                }
                this.setInterval(AppName, minIntervalInSeconds.ToString());
                // The grid is given the same value in seconds, and setEveryMinInUI converts it to
                // minutes.
                this.setEveryMinInUI(AppName, minIntervalInSeconds);
                Logger.getLogger().log(
                    "The application '" + AppName + "' does not allow update interval less than every "
                    + minIntervalInSeconds.ToString() + " seconds. "
                    + "Interval is set to lowest allowable value.");
                lblstatus.Text = "Interval is set to lowest allowable value set by this application = "
                    + minIntervalInSeconds + " seconds.";
            }
        }
        private void placeHoldOnScheduledUpdate(string AppName, int secondsToWait)
        {
            // LastRun is set to now and NextRun to now plus the hold. SecondsToWait is stored so
            // that the next setNextRunTime uses the hold once before resetting it to 0.
            int lastrun = this.secondSinceEpoc(System.DateTime.Now);
            int next = lastrun + secondsToWait;
            this.setAppParameterInRegistry(AppName, true, "LastRun", lastrun.ToString());
            this.setAppParameterInRegistry(AppName, true, "NextRun", next.ToString());
            this.setAppParameterInRegistry(AppName, true, "SecondsToWait", secondsToWait.ToString());
            System.DateTime basedt;
            basedt = new System.DateTime(2000, 1, 1, 12, 0, 0, 0);
            System.DateTime nexdt = basedt.AddSeconds(next);
            // setNewScheduling is given the hold in seconds and the next run as a DateTime on the
            // same base that setNextRunTime uses for display.
            this.setNewScheduling(AppName, secondsToWait.ToString(), nexdt);
        }
        private void setEveryMinInUI(string appName, int interval)
        {
            for (int i = 1; i <= this.gridControl1.RowCount; i++)
            {
                string row_appName = this.getAppNameFromRTFText(this.gridControl1[i, 2].Text);
                if (row_appName.ToUpper().Trim().Equals(appName.ToUpper().Trim()))
                {
                    // Seconds become whole minutes by integer division, so 900 gives 15 and 90
                    // gives 1.
                    interval = interval / 60;
                    this.gridControl1[i, 4].Text = interval.ToString();
                    break;
                }
            }
        }
        public bool setSecondsToWait(string AppName, string secondsToWait)
        {
            bool retbool = false;
            retbool = setAppParameterInRegistry(AppName, true, "SecondsToWait", secondsToWait);
            if (retbool)
            {
                // secondsToWait must be numeric text, or Convert.ToInt32 throws after the value is
                // already stored. A value above zero is logged as set, and zero or less is logged
                // as reset.
                if (System.Convert.ToInt32(secondsToWait) > 0)
                {
                    Logger.getLogger().log("setSecondsToWait()",
                        "SecondsToWait has been set for '"
                        + AppName
                        + "' to = " + secondsToWait);
                }
                else
                {
                    Logger.getLogger().log("setSecondsToWait()",
                        "SecondsToWait has been reset for '"
                        + AppName
                        + "' to = " + secondsToWait);
                }
            }
            else
            {
                Logger.getLogger().log("setSecondsToWait()",
                    "SecondsToWait could not be set for '" + AppName + "'");
            }
            return retbool;
        }
        private int getSecondsToWait(string AppName)
        {
            int retint = 0;
            // The registry text is parsed the same way as the minimum interval. setNextRunTime
            // treats a result of zero or less as no hold.
            retint = System.Convert.ToInt32(getAppParameterFromRegistry(AppName, true, "SecondsToWait"));
            return retint;
        }
        private void refreshlblstatus(string appName)
        {
            // The "Next update at" text is added only when it is absent, so repeated calls do not
            // stack up several next-run times on the label.
            if (lblstatus.Text.IndexOf("Next update at") < 0)
            {
                DateTime basedt;
                basedt = new System.DateTime(2000, 1, 1, 12, 0, 0, 0);
                string nextrun_str = getAppParameterFromRegistry(appName, true, "NextRun");
                // NextRun must be numeric text, because the seconds are converted to a double and
                // added to the fixed base.
                DateTime d_nextrun = basedt.AddSeconds(System.Convert.ToDouble(nextrun_str.ToString()));
                string s_nextrun = d_nextrun.ToString();
                lblstatus.Text = lblstatus.Text + " Next update at " + s_nextrun;
            }
        }
        #region Passwords
        private void menuItem_ClearAllStoredPwds_Click(object sender, System.EventArgs e)
        {
            // This clears the stored passwords through pwMgr and only reports the result; the
            // grid's password cells are not touched here.
            pwMgr.clearAllStoredPasswords();
            lblstatus.Text = "Cleared all stored Passwords";
        }
        #endregion
        #region UI Settings
        private void presetMenuItems()
        {
            // The tray menu and the main menu show the same toggle text, so both follow
            // notifyWindowOn.
            if (notifyWindowOn)
            {
                menuItem_TrayEnableDisableNotification.Text = "Disable &Notification";
                menuItem_EnableDisableNotification.Text = "Disable &Notification";
            }
            else
            {
                menuItem_TrayEnableDisableNotification.Text = "Enable &Notification";
                menuItem_EnableDisableNotification.Text = "Enable &Notification";
            }
        }
        #endregion
        #region Grid
        private void gridControl1_CurrentCellKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            GridCurrentCell gcc = gridControl1.CurrentCell;
            //Editing a cell
            if(gcc.Renderer is GridOriginalTextBoxCellRenderer)
            {
                GridTextBoxCellRenderer c = gcc.Renderer as GridOriginalTextBoxCellRenderer;
                // Escape or Tab while editing writes the BOGUSBOO marker into the row's password
                // cell. The CellsChanged handler skips that exact text, so the marker is never
                // stored as a password.
                if(e.KeyChar == Convert.ToChar(Keys.Escape) || e.KeyChar == Convert.ToChar(Keys.Tab))
                {
                    int rowindex = gcc.RowIndex;
                    gridControl1[rowindex, 6].Text = "BOGUSBOO";
                }
                // Any key other than Backspace with nothing selected selects the next character.
                // The typed key then replaces it, which makes the editor overwrite rather than
                // insert.
                if(e.KeyChar != Convert.ToChar(Keys.Back) && c.TextBox.SelectionLength == 0)
                {
                    c.TextBox.SelectionLength = 1;
                }
		}
            //numeric only cell
            if(gcc.ColIndex == 4)
            {
			double result;
			// Each keystroke is checked alone, so a non-digit key other than Backspace in the
			// Every _ Min column triggers the error and the edited row's cell is restored from
			// its stored interval in minutes.
			if(e.KeyChar != Convert.ToChar(Keys.Back) && !double.TryParse(e.KeyChar.ToString(), System.Globalization.NumberStyles.Any, null, out result))
			{
				MessageBox.Show(this, "Only number is allowed for Every _ Min value.",
					QBWebConnector.productName + " " + QBWebConnector.productVersion,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
                            // The row's app name is parsed from its RTF so its stored interval can
                            // be read back.
                            string st_appName = this.getAppNameFromRTFText(gridControl1[gcc.RowIndex,2].Text);
                            // The interval in seconds is shown as whole minutes; for example, 600
                            // becomes 10.
                            gridControl1[gcc.RowIndex, 4].Text = Convert.ToString(getInterval(st_appName)/60);
			}
		}
        }
        private void gridControl1_CellMouseHoverEntered(object sender, GridCellMouseEventArgs e)
        {
            int colindex = e.ColIndex;
            // Hovering over the Application column stops a click there from making it the current,
            // editable cell.
            if (colindex == 2)
            {
                gridControl1.ActivateCurrentCellBehavior = GridCellActivateAction.None;
            }
        }
        private void gridControl1_CellClicked(object sender, GridCellClickEventArgs e)
        {
            int rowindex = e.RowIndex;
            int colindex = e.ColIndex;
            // Clicking the password column empties the cell and lets it become current, so typing
            // starts from a blank. An empty cell is ignored by the CellsChanged handler, so this
            // clearing stores nothing.
            if (colindex == 6)
            {
                //QB password field
                string st_appName = this.getAppNameFromRTFText(gridControl1[rowindex, 2].Text);
                gridControl1[rowindex, 6].Text = "";
                gridControl1.ActivateCurrentCellBehavior = GridCellActivateAction.SetCurrent;
            }
            else
            {
                gridControl1.ActivateCurrentCellBehavior = GridCellActivateAction.None;
            }
            // Clicking the Status column opens the last-result window for that row's app.
            if (colindex == 5)
            {
                string appName = this.getAppNameFromRTFText(gridControl1[rowindex, 2].Text);
                string lastResult = null;
                string longLastResult = null;
                string appSupport = null;
                Microsoft.Win32.RegistryKey hkcuKey = Microsoft.Win32.Registry.CurrentUser;
                Microsoft.Win32.RegistryKey softkey = hkcuKey.OpenSubKey("Software", true);
                // CreateSubKey makes sure the Intuit key exists. A separate writable handle is
                // then opened for the walk, and both are closed below.
                Microsoft.Win32.RegistryKey intkey = softkey.CreateSubKey("Intuit");
                Microsoft.Win32.RegistryKey intuitKey = softkey.OpenSubKey("Intuit", true);
                Microsoft.Win32.RegistryKey productKey = intuitKey.OpenSubKey(QBWebConnector.productName, true);
                Microsoft.Win32.RegistryKey appKey = null;
                string[] reg_apps = productKey.GetSubKeyNames();
                for (int i = 0; i < reg_apps.Length; i++)
                {
                    // The Scheduler and Version subkeys sit beside the app keys and are never
                    // taken as apps. The names are matched ignoring case.
                    if (!reg_apps[i].ToUpper().Equals("SCHEDULER")
                        && !reg_apps[i].ToUpper().Equals("VERSION")
                        && reg_apps[i].ToUpper().Equals(appName.ToUpper()))
                    {
                        appKey = productKey.OpenSubKey(appName, true);
                        // Slr, Llr and AppSupport must all exist in the app's key, or ToString
                        // throws. If no key matches, all three stay null when the window is
                        // filled.
                        lastResult = appKey.GetValue("Slr").ToString();
                        longLastResult = appKey.GetValue("Llr").ToString();
                        appSupport = appKey.GetValue("AppSupport").ToString();
                        appKey.Close();
                        break;
                    }
                }
                productKey.Close();
                intuitKey.Close();
                intkey.Close();
                softkey.Close();
                ShowLastResult showlr = new ShowLastResult(this);
                showlr.set_lastResultWindow(appName, appSupport, lastResult, longLastResult);
                showlr.Show();
            }
        }
        private void gridControl1_TextBox_CellsChanged(object sender, GridCellsChangedEventArgs e)
        {
            string qbpwd = null;
            string appName = null;
            int runeveryNsecs = 0;
            // Only a single-cell change is handled, so changes to several cells at once are
            // ignored.
            if (!e.Range.IsEmpty && e.Range.Height == 1 && e.Range.Width == 1)
            {
                //QB password field
                if (e.Range.Left == 6)
                {
                    // An empty password cell is left alone. This covers the blank written when the
                    // cell is clicked.
                    if (gridControl1[e.Range.Top, e.Range.Left].Text == "")
                    {
                        return;
                    }
                    if (gridControl1[e.Range.Top, e.Range.Left].Text != "BOGUSBOO")
                    {
                        qbpwd = gridControl1[e.Range.Top, e.Range.Left].Text;
                        appName = this.getAppNameFromRTFText(gridControl1[e.Range.Top, 2].Text);
                        // The length check stops an empty value from ever reaching setPassword.
                        if (qbpwd.Length > 0)
                        {
                            setPassword(appName, qbpwd);
                        }
                    }
                }
                //Every _ Min field
                if (e.Range.Left == 4)
                {
                    // The cell is blanked when scheduling is turned off and below when no Scheduler
                    // entry exists; a blank holds no interval to read.
                    if (gridControl1[e.Range.Top, e.Range.Left].Text == "")
                    {
                        return;
                    }
                    appName = this.getAppNameFromRTFText(gridControl1[e.Range.Top, 2].Text);
                    // getActualInterval turns the cell text into seconds for this app. A result of
                    // zero or less is rejected.
                    runeveryNsecs = this.getActualInterval(appName, gridControl1[e.Range.Top, 4].Text);
                    if (runeveryNsecs <= 0)
                    {
                        MessageBox.Show(this, "Unable to set value of Every _ Min below 1 minute.",
                            QBWebConnector.productName + " " + QBWebConnector.productVersion,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // Writing "1" changes the cell again, which runs this handler once more
                        // with a valid value.
                        gridControl1[e.Range.Top, 4].Text = "1";
                    }
                    if (runeveryNsecs > 0)
                    {
                        // The stored interval is checked against the app's minimum only after it
                        // has been saved, so the minimum can raise it again at once.
                        bool ret = setInterval(appName, Convert.ToString(runeveryNsecs));
                        if (ret)
                        {
                            validateRunEveryNSeconds(appName, true);
                        }
                        else
                        {
                            // A failed store blanks the cell, and the change event this causes
                            // returns at the empty-text check above.
                            gridControl1[e.Range.Top, 4].Text = "";
                        }
                    }
                }
            }
        }
        private void grid_PrepareViewStyleInfo(object sender, GridPrepareViewStyleInfoEventArgs e)
        {
            // Row 0 is the header row. Each column from 1 to 7 gets its caption here each time its
            // header cell is drawn.
            if (e.ColIndex == 1 && e.RowIndex == 0)
            {
                e.Style.Text = " ";
            }
            if (e.ColIndex == 2 && e.RowIndex == 0)
            {
                e.Style.Text = "Application";
            }
            if (e.ColIndex == 3 && e.RowIndex == 0)
            {
                e.Style.Text = "Auto-Run";
            }
            if (e.ColIndex == 4 && e.RowIndex == 0)
            {
                e.Style.Text = "Every _ Min";
            }
            if (e.ColIndex == 5 && e.RowIndex == 0)
            {
                e.Style.Text = "Status";
            }
            if (e.ColIndex == 6 && e.RowIndex == 0)
            {
                e.Style.Text = "Password";
            }
            if (e.ColIndex == 7 && e.RowIndex == 0)
            {
                e.Style.Text = "Remove";
            }
        }
        private void gridControl1_CellButtonClicked(object sender, GridCellButtonClickedEventArgs e)
        {
            // Column 4's spin button is handled here, with extra steps only for a "Real Time" cell
            // or an empty one.
            if (e.ColIndex == 4)
            {
                int rowindex = e.RowIndex;
                int colindex = e.ColIndex;
                string st_appName = this.getAppNameFromRTFText(gridControl1[rowindex, 2].Text);
                // A cell reading "Real Time", in any case, is turned into 0 so that the spin can
                // go on from a number.
                if(gridControl1[rowindex,4].Text.ToUpper().Equals("REAL TIME"))
                {
                    gridControl1[rowindex, 4].CellValue=0;
                }
                else
                {
                    if (gridControl1[rowindex, colindex].Text.Trim().Equals(""))
                    {
                        int ret_int = 0;
                        Microsoft.Win32.RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;
                        Microsoft.Win32.RegistryKey software = hkcu.OpenSubKey("Software", true);
                        Microsoft.Win32.RegistryKey intuit = software.OpenSubKey("Intuit", true);
                        Microsoft.Win32.RegistryKey qbwc = intuit.OpenSubKey(QBWebConnector.productName, true);
                        Microsoft.Win32.RegistryKey schedulerKey = qbwc.OpenSubKey("Scheduler", true);
                        string[] subkeys = schedulerKey.GetSubKeyNames();
                        Microsoft.Win32.RegistryKey appSchedKey = null;
                        for (int i = 0; i < subkeys.Length; i++)
                        {
                            // Scheduler subkeys are matched to the row's app name ignoring case
                            // and surrounding spaces. When no entry matches, ret_int stays 0.
                            if (subkeys[i].ToUpper().Trim().Equals(st_appName.ToUpper().Trim()))
                            {
                                appSchedKey = schedulerKey.OpenSubKey(st_appName, true);
                                ret_int = System.Convert.ToInt32(appSchedKey.GetValue("IntervalInSeconds").ToString());
                                lblstatus.Text = "Fetched last stored interval for " + st_appName;
                                lblstatus.Refresh();
                                break;
                            }
                        }
                        if (ret_int > 0)
                        {
                            // The stored value is an interval in seconds and the cell shows minutes:
                            // one less than its minutes is put into the cell, and the up spin that
                            // follows the click steps it back to them.
                            gridControl1[rowindex, colindex].CellValue = ret_int / 60 - 1;
                        }
                        else
                        {
                            gridControl1[rowindex, colindex].CellValue = 0;
                        }
                        // appSchedKey is opened only when a Scheduler entry matched, so it is
                        // closed only in that case.
                        if (appSchedKey != null)
                        {
                            appSchedKey.Close();
                        }
                        schedulerKey.Close();
                        qbwc.Close();
                        intuit.Close();
                        software.Close();
                    }
                }
            }
            else if (e.ColIndex == 7) //REMOVE an App from the list
            {
                int rowindex = e.RowIndex;
                string st_appName = this.getAppNameFromRTFText(gridControl1[rowindex, 2].Text);
                string st_alert = null;
                st_alert = "QBWebConnector will remove this application. It will no longer exchange data with QuickBooks.";
                st_alert += "\r\n\r\n";
                st_alert += "Remove this application?";
                st_alert += "\r\n\r\n";
                DialogResult result;
                result = MessageBox.Show(this, st_alert,QBWebConnector.productLongName,MessageBoxButtons.YesNo,MessageBoxIcon.Question);
                // Nothing is removed unless the user confirms with Yes.
                if (result == DialogResult.Yes)
                {
                    Microsoft.Win32.RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;
                    Microsoft.Win32.RegistryKey software = hkcu.OpenSubKey("Software", true);
                    Microsoft.Win32.RegistryKey intuit = software.OpenSubKey("Intuit", true);
                    Microsoft.Win32.RegistryKey qbwc = intuit.OpenSubKey(QBWebConnector.productName, true);
                    string[] subkeys = qbwc.GetSubKeyNames();
                    bool found = false;
                    for (int i = 0; i < subkeys.Length; i++)
                    {
                        // The app's own key tree and its Scheduler entry are both deleted, so
                        // runScheduler no longer finds the app.
                        if (subkeys[i].ToUpper().Equals(st_appName.ToUpper()))
                        {
                            qbwc.DeleteSubKeyTree(st_appName);
                            Microsoft.Win32.RegistryKey schedulerKey = qbwc.OpenSubKey("SCHEDULER", true);
                            subkeys = schedulerKey.GetSubKeyNames();
                            for (int j = 0; j < subkeys.Length; j++)
                            {
                                if (subkeys[j].ToUpper().Equals(st_appName.ToUpper()))
                                {
                                    schedulerKey.DeleteSubKeyTree(st_appName);
                                }
                            }
                            // RemoveRange is given the same index as start and end, so only the
                            // clicked row is removed.
                            this.gridControl1.Rows.RemoveRange(rowindex, rowindex);
                            Logger.getLogger().log("gridCntrol1_CellButtonClicked()", 
                                "Application " + 
                                st_appName + 
                                " has been removed.");
                            lblstatus.Text = "Application " + st_appName + " has been removed.";
                            lblstatus.Refresh();
                            found = true;
                            schedulerKey.Close();
                            break;
                        }
                    }
                    // When the row names an app that has no registry key, nothing is deleted and
                    // the QBWC1011 message is logged and shown instead.
                    if (!found)
                    {
                        Logger.getLogger().log("gridCntrol1_CellButtonClicked()",
                            "QBWC1011: " + "Application named '" +
                            st_appName + "' does not exist in registry." +
                            " It is possible that the view and registry is out of sync." +
                            " Restart QuickBooks WebConnector"
                            );
                        lblstatus.Text = "QBWC1011: " + "Application named '" +
                            st_appName + "' does not exist in registry." +
                            " It is possible that the view and registry is out of sync." +
                            " Restart QuickBooks WebConnector";
                        lblstatus.Refresh();
                    }
                    qbwc.Close();
                    intuit.Close();
                    software.Close();
                }
            }
        }
        public string getAppNameFromRTFText(string RTFText)
        {
            // The app name sits between the \fs16 control word with its trailing space and the
            // next \b0. For example, "...\fs16 Payroll Sync\b0..." gives "Payroll Sync". Both
            // markers must be present, with \fs16 first; otherwise the length is negative and
            // Substring throws.
            int appname_fontend = RTFText.IndexOf(@"\fs16") + 6;
            int appname_colorstart = RTFText.IndexOf(@"\b0");
            int appname_len = appname_colorstart - appname_fontend;
            return RTFText.Substring(appname_fontend, appname_len).Trim();
        }
        #endregion
    }
}
