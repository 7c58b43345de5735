/*
 * Tests the grid's and menus' jobs by calling the form's private event handlers through
 * Support.Call on the UI thread, with Dialogs answering the message boxes they raise. Seed writes
 * applications straight into the registry, and Open builds a fresh registry, seeds it and creates
 * the form inside a Dialogs so that prompts raised at load are met. Results are checked in the
 * registry, in grid cells, in form fields and among Application.OpenForms. The Rules region checks
 * helpers on their own: RTF status text, IP address handling, MaxConnRetries repair, array
 * compaction, and PasswordManager key padding and verification.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Syncfusion.Windows.Forms.Grid;
using Xunit;

namespace QBWebConnector.Tests
{
    /// <summary>
    /// The grid's and the menus' own jobs (passwords, remove, last result, selection, notification,
    /// tray and exit, About), through the form's handlers; then the rules behind them.
    /// </summary>
    public class FormJobTests
    {
        #region Helpers

        /// <summary>Registers an application in the registry, with a schedule when asked.</summary>
        private static void Seed(string app, bool scheduled)
        {
            // CreateSubKey opens the key if it already exists, so seeding again overwrites values;
            // Slr and Llr are the short and long last result that the status cell and its window
            // show.
            using (RegistryKey key = Support.ProductKey().CreateSubKey(app))
            {
                key.SetValue("AppName", app);
                key.SetValue("AppURL", "http://localhost:8099/WCWebService.asmx");
                key.SetValue("AppDescription", "Test application");
                key.SetValue("AppSupport", "http://localhost:8099/support");
                key.SetValue("FileID", "{90A44FB5-33D9-4815-AC85-BC87A7E7D1EB}");
                key.SetValue("OwnerID", "{57F3B9B1-86F1-4fcc-B1EE-566DE1813D20}");
                key.SetValue("QBType", "QBFS");
                key.SetValue("UserName", "qbwcuser");
                key.SetValue("Slr", "Short result of " + app);
                key.SetValue("Llr", "Long result of " + app);
            }
            if (!scheduled)
                return;
            // The schedule lives in a separate Scheduler subkey named after the application, which
            // the remove test expects to disappear with it.
            using (RegistryKey key = Support.ProductKey().CreateSubKey("Scheduler\\" + app))
            {
                // Enabled and the interval are stored as strings; 600 seconds is a ten-minute
                // interval.
                key.SetValue("Enabled", "true");
                key.SetValue("IntervalInSeconds", "600");
                // Seconds from noon on 1 January 2000: run last a minute ago, next in an hour.
                long now = (long)(DateTime.Now - new DateTime(2000, 1, 1, 12, 0, 0)).TotalSeconds;
                key.SetValue("LastRun", (now - 60).ToString());
                key.SetValue("NextRun", (now + 3600).ToString());
            }
        }

        /// <summary>
        /// A fresh registry with the given applications (the last one scheduled when asked), and
        /// the form on it; the password prompt each row brings at load is cancelled.
        /// </summary>
        private static QBWebConnector Open(bool lastScheduled, params string[] apps)
        {
            // Only the last application gets a schedule, and only when lastScheduled is true.
            Support.FreshRegistry();
            for (int i = 0; i < apps.Length; i++)
                Seed(apps[i], lastScheduled && i == apps.Length - 1);
            // The Dialogs object is made and disposed on the UI thread but spans NewForm, so any
            // prompt raised while the form loads is met by it with no answers given.
            Dialogs dialogs = null;
            Support.Ui(() => dialogs = new Dialogs());
            // The finally disposes the Dialogs even when the form fails to build.
            try { return Support.NewForm(); }
            finally { Support.Ui(() => dialogs.Dispose()); }
        }

        /// <summary>
        /// Reads a value from the product key; Convert.ToString turns a missing value into an empty
        /// string rather than null.
        /// </summary>
        private static string Product(string name)
        {
            using (RegistryKey key = Support.ProductKey())
                return Convert.ToString(key.GetValue(name));
        }

        private static GridControl Grid(QBWebConnector form) { return Support.Grid(form); }

        /// <summary>
        /// Rows are 1-based and column 2 holds the name as RTF, so it is decoded before comparing;
        /// returns -1 when no row matches.
        /// </summary>
        private static int RowOf(QBWebConnector form, string app)
        {
            for (int r = 1; r <= Grid(form).RowCount; r++)
                if (form.getAppNameFromRTFText(Grid(form)[r, 2].Text) == app)
                    return r;
            return -1;
        }

        /// <summary>Answers the master key dialog with the given key.</summary>
        private static Action<Form> Key(string key)
        {
            // Fills every TextBox placed directly on the dialog with the key and presses OK;
            // nested controls are not visited.
            return f =>
            {
                foreach (Control c in f.Controls)
                    if (c is TextBox) c.Text = key;
                Dialogs.Find(f, "OK").PerformClick();
            };
        }

        /// <summary>
        /// Returns the first open form of type T, or null when none is open.
        /// </summary>
        private static T OpenForm<T>() where T : Form
        {
            foreach (Form f in Application.OpenForms)
                if (f is T) return (T)f;
            return null;
        }

        /// <summary>
        /// Decrypts the stored Password with the given key, so a test can tell which key a password
        /// was encrypted under.
        /// </summary>
        private static string Decrypt(QBWebConnector form, string app, string key)
        {
            return Support.Field<PasswordManager>(form, "pwMgr").decryptWithKey(Support.AppValue(app, false, "Password"), key);
        }

        #endregion

        #region Jobs

        [Fact]
        public void PasswordCellSavesOnYesKeepsItForTheRunOnNoAndClearAllEmptiesThem()
        {
            QBWebConnector form = Open(false, "App1");
            try
            {
                Support.Ui(() =>
                {
                    GridControl grid = Grid(form);
                    PasswordManager pwMgr = Support.Field<PasswordManager>(form, "pwMgr");
                    using (Dialogs d = new Dialogs("Yes"))
                    {
                        // Clicking the password cell (column 6) empties it for typing.
                        Support.Call(form, "gridControl1_CellClicked", grid, new GridCellClickEventArgs(1, 6, null));
                        Assert.Equal("", grid[1, 6].Text);
                        // Setting the text raises the save question; Yes stores the password
                        // encrypted under the current master key and marks saveThisPassword True.
                        grid[1, 6].Text = "secret";
                        Assert.Contains("Do you want to save this password?", d.All);
                    }
                    Assert.Equal("secret", Decrypt(form, "App1", pwMgr.masterKey));
                    Assert.Equal("True", Support.AppValue("App1", false, "saveThisPassword"));
                    Assert.Equal("Password saved.", Support.Field<Label>(form, "lblstatus").Text);

                    // No leaves the stored password as it was and sets saveThisPassword to False,
                    // yet getPassword still returns the new text.
                    using (new Dialogs("No"))
                        grid[1, 6].Text = "other";
                    Assert.Equal("secret", Decrypt(form, "App1", pwMgr.masterKey));
                    Assert.Equal("False", Support.AppValue("App1", false, "saveThisPassword"));
                    Assert.Equal("other", pwMgr.getPassword("App1", false));

                    // Clear-all leaves an empty Password value rather than removing it.
                    Support.Call(form, "menuItem_ClearAllStoredPwds_Click", null, EventArgs.Empty);
                    Assert.Equal("", Support.AppValue("App1", false, "Password"));
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Fact]
        public void ChangeMasterKeyReencryptsStoredPasswordsAndAWrongCurrentKeyChangesNothing()
        {
            QBWebConnector form = Open(false, "App1");
            try
            {
                Support.Ui(() =>
                {
                    PasswordManager pwMgr = Support.Field<PasswordManager>(form, "pwMgr");
                    using (new Dialogs("Yes"))
                        pwMgr.setPassword("App1", "secret");
                    // From the standard key no current key is asked for.
                    using (new Dialogs(Key("first"), "OK"))
                        Support.Call(form, "menuItem_ChangeMK_Click", null, EventArgs.Empty);
                    // Keys are padded to eight characters with asterisks, so "first" becomes
                    // "first***".
                    Assert.Equal("True", Product("HaveMK"));
                    Assert.Equal("secret", Decrypt(form, "App1", "first***"));

                    // RandText is kept so the test can show that a refused change leaves it
                    // untouched.
                    string randText = Product("RandText");
                    // The answers run OK, the wrong current key, then OK for the error; the key in
                    // use stays first***.
                    using (Dialogs d = new Dialogs("OK", Key("wrong"), "OK"))
                    {
                        Support.Call(form, "menuItem_ChangeMK_Click", null, EventArgs.Empty);
                        Assert.Contains("Incorrect master key entered", d.All);
                    }
                    Assert.Equal("first***", pwMgr.masterKey);
                    Assert.Equal(randText, Product("RandText"));
                    // Cancelling the current key or the new one keeps the key in use.
                    using (new Dialogs("OK", "Cancel", "OK"))
                        Support.Call(form, "menuItem_ChangeMK_Click", null, EventArgs.Empty);
                    Assert.Equal("first***", pwMgr.masterKey);
                    // Cancelling the prompt for the new key, even after a correct current key,
                    // changes nothing either.
                    using (new Dialogs("OK", Key("first"), "Cancel"))
                        Support.Call(form, "menuItem_ChangeMK_Click", null, EventArgs.Empty);
                    Assert.Equal("first***", pwMgr.masterKey);

                    // A full change: the current key first, then second, padded to second**; the
                    // password is re-encrypted, so the old key no longer yields it.
                    using (Dialogs d = new Dialogs("OK", Key("first"), Key("second"), "OK"))
                    {
                        Support.Call(form, "menuItem_ChangeMK_Click", null, EventArgs.Empty);
                        Assert.Contains("you must enter your current master key", d.All);
                    }
                    Assert.Equal("secret", Decrypt(form, "App1", "second**"));
                    Assert.NotEqual("secret", Decrypt(form, "App1", "first***"));
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Fact]
        public void AChangeOfMasterKeyThatCannotReencryptEveryPasswordLeavesThemAllUnderTheOldKey()
        {
            QBWebConnector form = Open(false, "App1", "App2");
            try
            {
                Support.Ui(() =>
                {
                    PasswordManager pwMgr = Support.Field<PasswordManager>(form, "pwMgr");
                    using (new Dialogs("Yes"))
                        pwMgr.setPassword("App1", "secret");
                    // App2's password was stored under another key, which the key in use can't read.
                    using (RegistryKey key = Support.ProductKey().CreateSubKey("App2"))
                        key.SetValue("Password", Support.Call(pwMgr, "encryptWithKey", "other", "another*"));
                    // Changing from the standard key to first must re-encrypt both passwords;
                    // App2's cannot be read, so the change is abandoned with a problem message.
                    using (Dialogs d = new Dialogs(Key("first"), "OK"))
                    {
                        Support.Call(form, "menuItem_ChangeMK_Click", null, EventArgs.Empty);
                        Assert.Contains("Problem updating stored passwords", d.All);
                    }
                    // The key in use stays the standard one, App1's password still decrypts under
                    // it, and the master key check still passes.
                    Assert.Equal("*yU5uFF*", pwMgr.masterKey);
                    Assert.Equal("secret", Decrypt(form, "App1", "*yU5uFF*"));
                    Assert.True((bool)Support.Call(pwMgr, "verifyMasterKey"));
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Fact]
        public void RemoveAsksThenDeletesTheApplicationItsScheduleAndItsRow()
        {
            // App2, the last one seeded, is the scheduled one.
            QBWebConnector form = Open(true, "App1", "App2");
            try
            {
                Support.Ui(() =>
                {
                    GridControl grid = Grid(form);
                    using (new Dialogs("No"))
                        Support.Call(form, "gridControl1_CellButtonClicked", grid, new GridCellButtonClickedEventArgs(RowOf(form, "App2"), 7, 0));
                    Assert.Equal(2, grid.RowCount);
                    Assert.NotNull(Support.AppValue("App2", true, "Enabled"));

                    using (Dialogs d = new Dialogs("Yes"))
                    {
                        Support.Call(form, "gridControl1_CellButtonClicked", grid, new GridCellButtonClickedEventArgs(RowOf(form, "App2"), 7, 0));
                        Assert.Contains("Remove this application?", d.All);
                    }
                    // Yes removes the row, the application key and its Scheduler subkey, and App1
                    // moves up to row 1.
                    Assert.Equal(1, grid.RowCount);
                    Assert.Equal(1, RowOf(form, "App1"));
                    Assert.Null(Support.AppValue("App2", false, "AppName"));
                    Assert.Null(Support.AppValue("App2", true, "Enabled"));
                    Assert.Equal("App1", Support.AppValue("App1", false, "AppName"));
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Fact]
        public void StatusCellShowsTheLastResultWhichCopiesToTheClipboardAndCloses()
        {
            QBWebConnector form = Open(false, "App1");
            try
            {
                Support.Ui(() =>
                {
                    // Clicking the status cell (column 5) opens a ShowLastResult window rather
                    // than a message box, so it is looked up among the open forms.
                    Support.Call(form, "gridControl1_CellClicked", Grid(form), new GridCellClickEventArgs(1, 5, null));
                    ShowLastResult shown = OpenForm<ShowLastResult>();
                    Assert.NotNull(shown);
                    string text = Support.Field<TextBox>(shown, "txtBxLastResult").Text;
                    // The text joins the stored Slr and Llr under Message and Description
                    // headings, with CRLF line breaks.
                    Assert.Equal("Message:\r\nShort result of App1\r\n\r\nDescription:\r\nLong result of App1", text);
                    Assert.Equal("http://localhost:8099/support", shown.AppSupportURL);
                    Support.Call(shown, "btnCopyToClipboard_Click", null, EventArgs.Empty);
                    // Copy puts exactly the shown text on the clipboard; Close disposes the
                    // window.
                    Assert.Equal(text, Clipboard.GetText());
                    Support.Call(shown, "btnClose_Click", null, EventArgs.Empty);
                    Assert.True(shown.IsDisposed);
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Fact]
        public void TheApplicationCellsMenuOpensWithNothingOnTheClipboard()
        {
            QBWebConnector form = Open(false, "App1");
            try
            {
                Support.Ui(() =>
                {
                    Clipboard.Clear();
                    // The renderer is fetched by name for the InPlaceRTB cell type, and its popup
                    // handler is called directly.
                    InPlaceRichTextCellRenderer renderer = (InPlaceRichTextCellRenderer)Support.Call(Grid(form), "GetRenderer", "InPlaceRTB");
                    Support.Call(renderer, "contextMenu_Popup", null, EventArgs.Empty);
                    // With nothing on the clipboard the menu's second item is disabled when the
                    // menu pops up.
                    Assert.False(renderer.RtbContextMenu.MenuItems[1].Enabled);
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Fact]
        public void SelectAllAndSelectNoneTickAndUntickEveryRow()
        {
            QBWebConnector form = Open(false, "App1", "App2");
            try
            {
                Support.Ui(() =>
                {
                    GridControl grid = Grid(form);
                    // Column 1 is the selection check box, held as "1" or "0" text, and both
                    // buttons act on every row.
                    Support.Call(form, "btnSelectAll_Click", null, EventArgs.Empty);
                    Assert.Equal("1", grid[1, 1].Text);
                    Assert.Equal("1", grid[2, 1].Text);
                    Support.Call(form, "btnSelectNone_Click", null, EventArgs.Empty);
                    Assert.Equal("0", grid[1, 1].Text);
                    Assert.Equal("0", grid[2, 1].Text);
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Fact]
        public void NotificationFlipsFromTheFileAndTrayMenusAndBothTextsFollowAlsoAfterARestart()
        {
            QBWebConnector form = Open(false);
            QBWebConnector again = null;
            try
            {
                Support.Ui(() =>
                {
                    using (Dialogs d = new Dialogs("OK"))
                    {
                        // In a fresh registry notification is on, so the file menu's handler turns
                        // it off and reports that.
                        Support.Call(form, "menuItem_EnableDisableNotification_Click", null, EventArgs.Empty);
                        Assert.Contains("Notification has been disabled.", d.All);
                    }
                    Assert.Equal("False", Product("NotifyWindowOn"));
                    // The file and tray menu items both change text; the ampersand marks the
                    // access key.
                    Assert.Equal("Enable &Notification", Support.Field<MenuItem>(form, "menuItem_EnableDisableNotification").Text);
                    Assert.Equal("Enable &Notification", Support.Field<MenuItem>(form, "menuItem_TrayEnableDisableNotification").Text);
                });
                // A second form, built after the first changed the setting, reads NotifyWindowOn
                // at start-up and labels its menus to match.
                again = Support.NewForm();
                Support.Ui(() =>
                {
                    Assert.Equal("Enable &Notification", Support.Field<MenuItem>(again, "menuItem_EnableDisableNotification").Text);
                    using (new Dialogs("OK"))
                        Support.Call(again, "menuItem_TrayEnableDisableNotification_Click", null, EventArgs.Empty);
                    // The tray handler flips the setting back on and both texts follow.
                    Assert.Equal("True", Product("NotifyWindowOn"));
                    Assert.Equal("Disable &Notification", Support.Field<MenuItem>(again, "menuItem_EnableDisableNotification").Text);
                    Assert.Equal("Disable &Notification", Support.Field<MenuItem>(again, "menuItem_TrayEnableDisableNotification").Text);
                });
            }
            finally
            {
                Support.Close(form);
                if (again != null) Support.Close(again);
            }
        }

        [Fact]
        public void HideRestoreAndExitWhichAsksFirstWhileARowIsScheduled()
        {
            QBWebConnector form = Open(true, "App1", "App2");
            try
            {
                Support.Ui(() =>
                {
                    // Hiding the window shows the tray icon; restoring brings the window back in
                    // the Normal state, and so does a double-click on the icon.
                    Support.Call(form, "btnHide_Click", null, EventArgs.Empty);
                    Assert.False(form.Visible);
                    Assert.True(Support.Field<NotifyIcon>(form, "notifyIcon1").Visible);
                    Support.Call(form, "menuItem_TrayRestore_Click", null, EventArgs.Empty);
                    Assert.True(form.Visible);
                    Assert.Equal(FormWindowState.Normal, form.WindowState);
                    Support.Call(form, "btnHide_Click", null, EventArgs.Empty);
                    Support.Call(form, "notifyIcon1_DoubleClick", null, EventArgs.Empty);
                    Assert.True(form.Visible);

                    // With a scheduled row both the button and the menu exit ask first; No to each
                    // leaves the form open.
                    using (Dialogs d = new Dialogs("No", "No"))
                    {
                        Support.Call(form, "btnExit_Click", null, EventArgs.Empty);
                        Support.Call(form, "menuItem_Exit_Click", null, EventArgs.Empty);
                        Assert.Equal(2, d.Seen.Count);
                        Assert.Contains("There are scheduled jobs", d.All);
                    }
                    Assert.False(form.IsDisposed);
                    using (new Dialogs("Yes"))
                        Support.Call(form, "menuItem_TrayExit_Click", null, EventArgs.Empty);
                    Assert.True(form.IsDisposed);
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Fact]
        public void ExitAsksFirstAlsoWhileARowRunsInRealTime()
        {
            QBWebConnector form = Open(true, "App1");
            try
            {
                Support.Ui(() =>
                {
                    // What the row shows for a stored interval under a minute.
                    Grid(form)[1, 4].Text = "Real Time";
                    // With the interval cell showing Real Time, both exit handlers still ask
                    // first.
                    using (Dialogs d = new Dialogs("No", "No"))
                    {
                        Support.Call(form, "menuItem_Exit_Click", null, EventArgs.Empty);
                        Support.Call(form, "menuItem_TrayExit_Click", null, EventArgs.Empty);
                        Assert.Equal(2, d.Seen.Count);
                        Assert.Contains("There are scheduled jobs", d.All);
                    }
                    Assert.False(form.IsDisposed);
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Fact]
        public void AboutShowsTheProductNameAndVersion()
        {
            QBWebConnector form = Open(false);
            try
            {
                Support.Ui(() =>
                {
                    // About opens as a separate form carrying the product name and version labels;
                    // its OK disposes it.
                    Support.Call(form, "menuItem_HelpAboutQBWC_Click", null, EventArgs.Empty);
                    AboutQBWC about = OpenForm<AboutQBWC>();
                    Assert.NotNull(about);
                    Assert.Equal("QuickBooks Web Connector", Support.Field<Label>(about, "lblHeader").Text);
                    Assert.Equal("Version 1.5", Support.Field<Label>(about, "lblVersion").Text);
                    Support.Call(about, "buttonOK_Click", null, EventArgs.Empty);
                    Assert.True(about.IsDisposed);
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        #endregion

        #region Rules

        [Fact]
        public void StatusRulesNameFromRtfErrorColourNextRunLineAndTheSeventyCharacterCut()
        {
            QBWebConnector form = Open(false, "App1");
            try
            {
                Support.Ui(() =>
                {
                    GridControl grid = Grid(form);
                    // The name is taken out of the RTF with the surrounding spaces trimmed, as
                    // with "  My App ".
                    Assert.Equal("App1", form.getAppNameFromRTFText(grid[1, 2].Text));
                    Assert.Equal("My App", form.getAppNameFromRTFText(@"{\rtf1\b\f0\fs16  My App \b0\par}"));

                    // setStatusRTF colours the result by kind: the error kinds tried, " err " and
                    // "ERR", give colour 3 and MSG gives colour 2; an empty next run leaves out
                    // the Next run line.
                    form.setStatusRTF(1, "then", "failed", " err ", "");
                    Assert.Contains(@"\cf3 failed", grid[1, 5].Text);
                    Assert.DoesNotContain("Next run", grid[1, 5].Text);
                    form.setStatusRTF(1, "then", "fine", "MSG", "later");
                    Assert.Contains(@"\cf2 fine", grid[1, 5].Text);
                    Assert.Contains("Next run: later", grid[1, 5].Text);

                    // A 100-character result is cut in the cell to its first 70 characters plus
                    // "...", while Slr keeps all 100 and Llr the long text.
                    string longResult = new string('a', 70) + new string('b', 30);
                    form.setLastResult("App1", longResult, "long", "MSG");
                    Assert.Contains(@"\cf2 " + new string('a', 70) + "...", grid[1, 5].Text);
                    Assert.DoesNotContain(new string('a', 70) + "b", grid[1, 5].Text);
                    Assert.Equal(longResult, Support.AppValue("App1", false, "Slr"));
                    Assert.Equal("long", Support.AppValue("App1", false, "Llr"));
                    // Exactly 70 characters are not cut: the text runs straight into \plain.
                    form.setLastResult("App1", new string('c', 70), "long", "ERR");
                    Assert.Contains(@"\cf3 " + new string('c', 70) + @"\plain", grid[1, 5].Text);
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Fact]
        public void NonRoutableAddressesAndMaxConnRetriesRangeRepair()
        {
            QBWebConnector form = Open(false);
            try
            {
                Support.Ui(() =>
                {
                    // Dot2LongIP weighs the four parts by powers of 256: 10×16777216 + 1×65536 +
                    // 2×256 + 3 = 167838211; an empty string gives 0.
                    Assert.Equal(167838211L, form.Dot2LongIP("10.1.2.3"));
                    Assert.Equal(0L, form.Dot2LongIP(""));
                    Assert.True((bool)Support.Call(form, "isNonRoutable", "http://10.0.0.7/ws.asmx"));
                    Assert.True((bool)Support.Call(form, "isNonRoutable", "http://172.31.255.1:8080/ws.asmx"));
                    Assert.True((bool)Support.Call(form, "isNonRoutable", "https://192.168.1.5/ws.asmx"));
                    Assert.False((bool)Support.Call(form, "isNonRoutable", "http://172.32.0.1/ws.asmx"));
                    Assert.False((bool)Support.Call(form, "isNonRoutable", "http://8.8.8.8/ws.asmx"));
                    Assert.False((bool)Support.Call(form, "isNonRoutable", "http://example.com/ws.asmx"));

                    // Each pair is the stored value and the expected result: 0 and 25 are repaired
                    // to 10, which is also written back, while 7 and 10 are kept.
                    foreach (string[] c in new[] { new[] { "0", "10" }, new[] { "25", "10" }, new[] { "7", "7" }, new[] { "10", "10" } })
                    {
                        using (RegistryKey key = Support.ProductKey())
                            key.SetValue("MaxConnRetries", c[0]);
                        Assert.Equal(int.Parse(c[1]), (int)Support.Call(form, "getMaxConnRetries"));
                        Assert.Equal(c[1], Product("MaxConnRetries"));
                    }
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Theory]
        [InlineData(4)]
        [InlineData(3)]
        public void CompactingKeepsTheNamedRowsAlsoWithEmptyColumnsAndWithoutAClosingNullRow(int rows)
        {
            QBWebConnector form = Open(false);
            try
            {
                Support.Ui(() =>
                {
                    // The rows "A", " ", "B" with nothing else set, then a null row when there are four.
                    string[,] input = new string[rows, 7];
                    input[0, 0] = "A"; input[1, 0] = " "; input[2, 0] = "B";
                    // The blank name " " and the unset rows are dropped, leaving A then B followed
                    // by null in both sizes; columns that were never set stay null.
                    string[,] compact = form.compactStringArray(input);
                    Assert.Equal("A", compact[0, 0]);
                    Assert.Equal("B", compact[1, 0]);
                    Assert.Null(compact[2, 0]);
                    Assert.Null(compact[0, 1]);
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Fact]
        public void TheInteractivePageIsLookedForBesideTheProgram()
        {
            QBWebConnector form = Open(false);
            try
            {
                Support.Ui(() =>
                {
                    // goInteractive opens a QBWCInteractive window whose URL is a path under the
                    // program's start-up folder.
                    form.goInteractive();
                    QBWCInteractive page = OpenForm<QBWCInteractive>();
                    Assert.StartsWith(Application.StartupPath + "\\", Support.Field<TextBox>(page, "txtURL").Text);
                    page.Dispose();
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Fact]
        public void MasterKeyCheckAndPadding()
        {
            Support.FreshRegistry();
            Support.Ui(() =>
            {
                // A PasswordManager used on its own, without a form, on the fresh registry.
                PasswordManager manager = new PasswordManager("QBWebConnector", "1.5");
                // padThisKey fills short keys to eight characters with asterisks and leaves an
                // eight-character key as it is.
                Assert.Equal("abc*****", Support.Call(manager, "padThisKey", "abc"));
                Assert.Equal("12345678", Support.Call(manager, "padThisKey", "12345678"));

                // Once every password is re-encrypted from password to mykey***, verifyMasterKey
                // passes only with that key in memory.
                Support.Call(manager, "setAllPasswordsWithNewKey", "password", "mykey***");
                manager.masterKey = "mykey***";
                Assert.True((bool)Support.Call(manager, "verifyMasterKey"));
                manager.masterKey = "other***";
                Assert.False((bool)Support.Call(manager, "verifyMasterKey"));
                // Without a key in memory the standard key is checked.
                manager.masterKey = null;
                // With the data under mykey***, the standard key fails; after re-encrypting under
                // *yU5uFF*, a null key passes, so that string is the standard key.
                Assert.False((bool)Support.Call(manager, "verifyMasterKey"));
                Support.Call(manager, "setAllPasswordsWithNewKey", "mykey***", "*yU5uFF*");
                Assert.True((bool)Support.Call(manager, "verifyMasterKey"));
            });
        }

        #endregion
    }
}
