/*
 * Drives the main form's auto-run scheduling, calling its private members through reflection. Form
 * registers one application, App, under the product key. When a schedule is given, it also adds a
 * Scheduler entry with defaults for Enabled, LastRun and NextRun that the test's name/value pairs
 * override. It then builds the form while a Dialogs scope cancels the password prompt. Registry
 * times are whole seconds since Base, as Now computes them, and the grid's "Next run" text is Base
 * plus those seconds. Row 1 of the grid is App, with the auto-run check box in column 3, Every _
 * Min in column 4 and the next run in column 5.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace QBWebConnector.Tests
{
    /// <summary>
    /// Auto-run. The Clock timer's Scheduler_Tick runs runScheduler, which exchanges each due
    /// application, sets its next run and notifies; the interval rules behind Every _ Min.
    /// </summary>
    public class ScheduleTests
    {
        const string App = "Sched App";
        /// <summary>
        /// Registry times count seconds from this instant; for example, 3600 stands for 13:00 on
        /// the same day.
        /// </summary>
        static readonly DateTime Base = new DateTime(2000, 1, 1, 12, 0, 0);

        /// <summary>
        /// Convert.ToInt32 rounds the fractional seconds to a whole number; since time passes
        /// between calls, stored times are checked against a range.
        /// </summary>
        static int Now() { return Convert.ToInt32((DateTime.Now - Base).TotalSeconds); }

        /// <summary>
        /// Returns null when the value is absent, as the check on the removed Interval value relies
        /// on.
        /// </summary>
        static string Sched(string name) { return Support.AppValue(App, true, name); }

        /// <summary>Registers App for url with these Scheduler values (name, value...; null: none) and builds the main form.</summary>
        static QBWebConnector Form(string url, params string[] schedule)
        {
            Support.FreshRegistry();
            using (RegistryKey key = Support.ProductKey().CreateSubKey(App))
            {
                // The names and values are laid out flat in pairs, and the loop below steps
                // through them by two.
                string[] values = { "AppName", App, "AppID", "", "AppURL", url, "AppDescription", "Test", "AppSupport", url, "UserName", "qbwcuser",
                    "OwnerID", "{57F3B9B1-86F1-4fcc-B1EE-566DE1813D20}", "FileID", "{90A44FB5-33D9-4815-AC85-BC87A7E7D1EB}", "QBType", "QBFS",
                    "Style", "Document", "Slr", "Ready", "Llr", "" };
                for (int i = 0; i < values.Length; i += 2)
                    key.SetValue(values[i], values[i + 1]);
            }
            if (schedule != null)
            {
                using (RegistryKey key = Support.ProductKey().CreateSubKey("Scheduler\\" + App))
                {
                    // The defaults are enabled, last run now and next run an hour ahead, so
                    // nothing is due until a test moves NextRun.
                    string[] values = { "Enabled", "true", "LastRun", Now().ToString(), "NextRun", (Now() + 3600).ToString() };
                    // The defaults are written first so the test's pairs override them; a null
                    // value deletes the name, so Enabled=null leaves an entry without Enabled.
                    foreach (string[] pairs in new[] { values, schedule })
                        for (int i = 0; i < pairs.Length; i += 2)
                            if (pairs[i + 1] == null)
                                key.DeleteValue(pairs[i]);
                            else
                                key.SetValue(pairs[i], pairs[i + 1]);
                }
            }
            // The start asks for the password no application has stored yet: Cancel.
            Dialogs cancel = null;
            // Dialogs is created on the UI thread so it catches the prompt shown during the form's
            // start, and it is disposed there whether NewForm returns or throws.
            Support.Ui(() => cancel = new Dialogs());
            try { return Support.NewForm(); }
            finally { Support.Ui(() => cancel.Dispose()); }
        }

        /// <summary>Stops the form's Clock, which outlives the form, then closes it.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ADueApplicationBesideAnEntryWithoutEnabledIsExchangedOnTheClockThenShowsItsLastAndNextRunAndPopsUpWhenNotificationIsOn(bool notification)
        {
            Support.OpenCompany("us-company.xml");
            // The service is set up with a CompanyQuery request, and the response it records must
            // name the opened company.
            string request = File.ReadAllText(Path.Combine(Support.Repo, "stubs", "WCWebService", "example", "requests", "01-CompanyQuery.xml"));
            using (WebService ws = new WebService("CompanyFile=\n", request))
            {
                // With an interval of 60 seconds, the new NextRun must come out as LastRun + 60.
                QBWebConnector form = Form(ws.Url, "IntervalInSeconds", "60");
                try
                {
                    bool popup = false;
                    Support.Ui(() =>
                    {
                        using (new Dialogs("Yes"))
                            Support.Field<PasswordManager>(form, "pwMgr").setPassword(App, "secret");
                        Support.ProductKey().SetValue("NotifyWindowOn", notification.ToString());
                        // Moving NextRun one second into the past makes App due at the tick.
                        Support.ProductKey().CreateSubKey("Scheduler\\" + App).SetValue("NextRun", (Now() - 1).ToString());
                        // A postponed update leaves a Scheduler entry with no Enabled value.
                        using (RegistryKey postponed = Support.ProductKey().CreateSubKey("Scheduler\\Postponed App"))
                            foreach (string name in new[] { "LastRun", "NextRun", "SecondsToWait" })
                                postponed.SetValue(name, (Now() - 1).ToString());
                        // The Clock's tick, called here so no earlier test's form can take the run.
                        Support.Call(form, "Scheduler_Tick", null, EventArgs.Empty);
                        Form[] popups = Application.OpenForms.Cast().Where(f => f is Notification).ToArray();
                        popup = popups.Length > 0;
                        foreach (Form f in popups)
                            f.Close();
                    });
                    // Assert.Single requires exactly one recorded response, so only App's exchange
                    // reached the service.
                    Assert.Contains("<CompanyName>Example Company US</CompanyName>", File.ReadAllText(Assert.Single(ws.Responses())));
                    int last = int.Parse(Sched("LastRun"));
                    // LastRun must lie within 15 seconds of now, and NextRun exactly 60 later; for
                    // example, a LastRun of 100000 gives 100060.
                    Assert.InRange(last, Now() - 15, Now());
                    Assert.Equal(last + 60, int.Parse(Sched("NextRun")));
                    Support.Ui(() => Assert.Contains("Next run: " + Base.AddSeconds(last + 60), Support.Grid(form)[1, 5].Text));
                    // A Notification form must appear exactly when NotifyWindowOn is true.
                    Assert.Equal(notification, popup);
                }
                finally
                {
                    Support.Close(form);
                }
            }
        }

        [Fact]
        public void TheClockCreatesTheSchedulerKeyWhenTheProductKeyHasNoSubkeys()
        {
            Support.FreshRegistry();
            QBWebConnector form = Support.NewForm();
            try
            {
                // With Scheduler and Version removed, the product key has no subkeys, and the tick
                // must still leave a Scheduler key behind.
                Support.ProductKey().DeleteSubKeyTree("Scheduler");
                Support.ProductKey().DeleteSubKeyTree("Version");
                Support.Ui(() => Support.Call(form, "Scheduler_Tick", null, EventArgs.Empty));
                Assert.NotNull(Support.ProductKey().OpenSubKey("Scheduler"));
            }
            finally
            {
                Support.Close(form);
            }
        }

        /// <summary>
        /// The cases are: with no schedule, the grid shows 1 and 60 is stored; a disabled
        /// 180-second schedule shows 3 and keeps 180; an entry without Enabled but with
        /// SecondsToWait shows 1 and stores 60.
        /// </summary>
        [Theory]
        [InlineData(null, "1", "60")]
        [InlineData(new[] { "Enabled", "false", "IntervalInSeconds", "180" }, "3", "180")]
        [InlineData(new[] { "Enabled", null, "SecondsToWait", "300" }, "1", "60")]
        public void TickingAutoRunSchedulesANewApplicationEveryMinuteOrTurnsAStoredOrPostponedScheduleOnAndUntickingTurnsItOff(string[] schedule, string shown, string interval)
        {
            QBWebConnector form = Form("http://localhost:1/x", schedule);
            try
            {
                Support.Ui(() =>
                {
                    Syncfusion.Windows.Forms.Grid.GridControl grid = Support.Grid(form);
                    // The same arguments click App's auto-run box twice, ticking it and then
                    // unticking it.
                    var click = new Syncfusion.Windows.Forms.Grid.GridCellClickEventArgs(1, 3, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                    // A schedule with no interval is refused below a minute, then set to one.
                    using (new Dialogs("OK"))
                        Support.Call(form, "gridControl1_CheckBoxClicked", grid, click);
                    Assert.Equal(shown, grid[1, 4].Text);
                    Assert.Contains("Next run: ", grid[1, 5].Text);
                    Assert.Equal("true", Sched("Enabled"));
                    Assert.Equal(interval, Sched("IntervalInSeconds"));
                    // The second click unticks the box: the shown interval clears and Enabled
                    // becomes false.
                    Support.Call(form, "gridControl1_CheckBoxClicked", grid, click);
                    Assert.Equal("", grid[1, 4].Text);
                    Assert.Equal("false", Sched("Enabled"));
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Fact]
        public void StoredSecondsShowAsWholeMinutesAndTypedMinutesBecomeSeconds()
        {
            QBWebConnector form = Form("http://localhost:1/x", "IntervalInSeconds", "90");
            try
            {
                Support.Ui(() =>
                {
                    // Seconds are divided by 60 and truncated, so 300 gives 5 and 119 gives 1;
                    // anything below 60, such as 59, shows Real Time.
                    Assert.Equal("5", Support.Call(form, "intervalToShow", "300"));
                    Assert.Equal("1", Support.Call(form, "intervalToShow", "119"));
                    Assert.Equal("Real Time", Support.Call(form, "intervalToShow", "59"));
                    // Typed minutes are multiplied by 60, so 15 gives 900; Real Time returns the
                    // stored IntervalInSeconds, here 90.
                    Assert.Equal(900, Support.Call(form, "getActualInterval", App, "15"));
                    Assert.Equal(90, Support.Call(form, "getActualInterval", App, "Real Time"));
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Fact]
        public void TheScheduleListIsSortedByNextRunWithItsEmptyRowsRemovedAndItsFirstEntryWaitedFor()
        {
            // Both the interval and NextRun are 43200 seconds, or 12 hours, so the only entry is
            // due 720 minutes from now.
            QBWebConnector form = Form("http://localhost:1/x", "IntervalInSeconds", "43200", "NextRun", (Now() + 43200).ToString());
            try
            {
                Support.Ui(() =>
                {
                    Support.Call(form, "runScheduler");
                    // runScheduler sets the timer to wait until the earliest NextRun: 720 minutes
                    // in milliseconds, with a minute's slack for the time already elapsed.
                    Assert.InRange(Support.Field<Timer>(form, "Scheduler").Interval, 719 * 60000, 720 * 60000);
                    // Rows 0 and 3 stay null, and the two helpers must sort the rest ascending by
                    // next run and drop the empty rows, leaving a, c, b.
                    string[,] list = new string[5, 2];
                    list[1, 0] = "b"; list[1, 1] = "300";
                    list[2, 0] = "a"; list[2, 1] = "100";
                    list[4, 0] = "c"; list[4, 1] = "200";
                    list = (string[,])Support.Call(form, "getRidofNullsFromArray", Support.Call(form, "sortArrayAscByNextRun", list));
                    Assert.Equal(new[,] { { "a", "100" }, { "c", "200" }, { "b", "300" } }, list);
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Theory]
        [InlineData("0", 120)]
        [InlineData("300", 300)]
        public void TheNextRunIsTheIntervalAwayOrOnceAPendingPostponement(string secondsToWait, int wait)
        {
            // In the first case the next run is the 120-second interval away; in the second, a
            // SecondsToWait of 300 is used once instead; both cases must end with SecondsToWait at
            // 0.
            QBWebConnector form = Form("http://localhost:1/x", "IntervalInSeconds", "120", "SecondsToWait", secondsToWait);
            try
            {
                Support.Ui(() =>
                {
                    // The cell is given "02" so the check below shows that setNextRunTime writes
                    // it back as 2.
                    Support.Grid(form)[1, 4].Text = "02";
                    Support.Call(form, "setNextRunTime", App);
                });
                int last = int.Parse(Sched("LastRun"));
                Assert.InRange(last, Now() - 5, Now());
                Assert.Equal(last + wait, int.Parse(Sched("NextRun")));
                Assert.Equal("0", Sched("SecondsToWait"));
                Support.Ui(() =>
                {
                    Assert.Contains("Next run: " + Base.AddSeconds(last + wait), Support.Grid(form)[1, 5].Text);
                    Assert.Equal("2", Support.Grid(form)[1, 4].Text);
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Theory]
        [InlineData("300", "300", "5")]
        [InlineData("30", "60", "1")]
        [InlineData("0", "60", "1")]
        public void AMinimumIntervalFromTheApplicationRaisesAShorterInterval(string minimum, string interval, string shown)
        {
            // The cases are: a 300-second minimum raises the 60-second interval to 300 (5 minutes)
            // with a message, while minimums of 30 and 0 are below 60 and leave it unchanged
            // without one.
            QBWebConnector form = Form("http://localhost:1/x", "IntervalInSeconds", "60", "MinIntervalInSeconds", minimum);
            try
            {
                string seen = null;
                Support.Ui(() =>
                {
                    using (Dialogs dialogs = new Dialogs("OK"))
                    {
                        Support.Call(form, "validateRunEveryNSeconds", App, true);
                        seen = dialogs.All;
                    }
                    Assert.Equal(shown, Support.Grid(form)[1, 4].Text);
                });
                Assert.Equal(interval, Sched("IntervalInSeconds"));
                // The message must appear exactly when the interval changed, which is only in the
                // 300 case.
                Assert.Equal(interval != "60", seen.Contains("does not allow update interval less than every 300 seconds"));
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Fact]
        public void AnOldPerMinuteIntervalIsMovedIntoIntervalInSecondsAtStart()
        {
            // An old Interval of 10 minutes must become IntervalInSeconds 600 at start, with the
            // old value deleted, while the grid still shows 10.
            QBWebConnector form = Form("http://localhost:1/x", "Interval", "10");
            try
            {
                Assert.Equal("600", Sched("IntervalInSeconds"));
                Assert.Null(Sched("Interval"));
                Support.Ui(() => Assert.Equal("10", Support.Grid(form)[1, 4].Text));
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Fact]
        public void ALetterTypedIntoEveryMinIsRefusedAndTheRowsIntervalRestored()
        {
            QBWebConnector form = Form("http://localhost:1/x", "IntervalInSeconds", "120");
            try
            {
                string seen = null;
                Support.Ui(() =>
                {
                    Syncfusion.Windows.Forms.Grid.GridControl grid = Support.Grid(form);
                    // The key is sent to the grid itself while Every _ Min is current, as a key
                    // typed before editing starts would be.
                    grid.CurrentCell.MoveTo(1, 4);
                    using (Dialogs dialogs = new Dialogs("OK"))
                    {
                        Support.Call(grid, "OnKeyPress", new KeyPressEventArgs('a'));
                        seen = dialogs.All;
                    }
                    // The letter is refused: editing stops, the cell shows 2 again from the stored
                    // 120 seconds, and the registry keeps 120.
                    Assert.False(grid.CurrentCell.IsEditing);
                    Assert.Equal("2", grid[1, 4].Text);
                });
                Assert.Contains("Only number is allowed for Every _ Min value.", seen);
                Assert.Equal("120", Sched("IntervalInSeconds"));
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Fact]
        public void BackspaceWhileEditingEveryMinIsNoError()
        {
            QBWebConnector form = Form("http://localhost:1/x", "IntervalInSeconds", "120");
            try
            {
                Support.Ui(() =>
                {
                    Syncfusion.Windows.Forms.Grid.GridControl grid = Support.Grid(form);
                    grid.CurrentCell.MoveTo(1, 4);
                    using (Dialogs dialogs = new Dialogs("OK"))
                    {
                        // The digit starts the edit, so the backspace below goes to the edited
                        // cell's text box.
                        Support.Call(grid, "OnKeyPress", new KeyPressEventArgs('3'));
                        // The key goes on to the edited cell's text box, as a typed one does.
                        Support.Call(((Syncfusion.Windows.Forms.Grid.GridTextBoxCellRenderer)grid.CurrentCell.Renderer).TextBox, "OnKeyPress", new KeyPressEventArgs('\b'));
                        // An empty Seen means no message box appeared for the backspace.
                        Assert.Empty(dialogs.Seen);
                    }
                    Assert.True(grid.CurrentCell.IsEditing);
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Fact]
        public void TheUpSpinOnAnEmptiedEveryMinCellBringsBackTheStoredMinutes()
        {
            QBWebConnector form = Form("http://localhost:1/x", "IntervalInSeconds", "300");
            try
            {
                Support.Ui(() =>
                {
                    Syncfusion.Windows.Forms.Grid.GridControl grid = Support.Grid(form);
                    // Emptying the cell first shows that the spin restores the stored minutes and
                    // does not count up from an empty value.
                    grid[1, 4].Text = "";
                    // The up button: the upper half of the 15-pixel strip inside the cell's margins.
                    System.Drawing.Rectangle cell = (System.Drawing.Rectangle)Support.Call(grid, "CellRect", 1, 4);
                    // This point, 18 pixels in from the right edge and 25 below the top, lies on
                    // the up button that the comment above describes.
                    MouseEventArgs up = new MouseEventArgs(MouseButtons.Left, 1, cell.Right - 18, cell.Top + 25, 0);
                    Support.Call(grid, "OnMouseDown", up);
                    Support.Call(grid, "OnMouseUp", up);
                    // The stored 300 seconds come back as 5 minutes, and the registry value is
                    // left unchanged.
                    Assert.Equal("5", grid[1, 4].Text);
                });
                Assert.Equal("300", Sched("IntervalInSeconds"));
            }
            finally
            {
                Support.Close(form);
            }
        }
    }
}
