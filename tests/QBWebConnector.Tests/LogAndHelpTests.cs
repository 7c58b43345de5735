/*
 * Exercises the shared Logger and the main form's log and help commands, reaching private members
 * through Support's reflection helpers. Start writes LogFileSize and Level into a fresh registry
 * and reruns InitializeLog. KeepLogger snapshots the Logger's private level and maxLogFileSize so
 * each log test can put them back in its finally block, because every test uses the same Logger
 * instance. The help test puts the programs under stubs/desktop first on PATH and names a temp
 * file in QBWC_STUB_RECORD where the command lines of the started programs are expected to appear.
 * Record then waits for and reads those lines.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace QBWebConnector.Tests
{
    /// <summary>
    /// The log (Clear Log, the Logger's level and size rules), and Help,
    /// Troubleshoot and Contact Application Support reaching the desktop stand-ins.
    /// </summary>
    public class LogAndHelpTests
    {
        /// <summary>
        /// Read by reflection from the live Logger on each use, so it follows whatever path
        /// InitializeLog has set.
        /// </summary>
        private static string LogFile { get { return Support.Field<string>(Logger.getLogger(), "logFileName"); } }

        /// <summary>
        /// Stores the logging settings in a fresh registry and runs the Logger's start-up again.
        /// </summary>
        private static void Start(string size, string level)
        {
            // Clearing the registry first keeps values left by earlier tests out of the Logger's
            // start-up.
            Support.FreshRegistry();
            using (var key = Support.ProductKey())
            {
                key.SetValue("LogFileSize", size);
                key.SetValue("Level", level);
            }
            // InitializeLog is not public, so it is invoked by reflection, and it reads the two
            // values just stored.
            Support.Call(Logger.getLogger(), "InitializeLog");
        }

        /// <summary>
        /// Gives back a restore of the singleton Logger's level and size limit.
        /// </summary>
        private static Action KeepLogger()
        {
            Logger logger = Logger.getLogger();
            // The int is boxed into an object too, so the closure can pass both values straight to
            // FieldInfo.SetValue.
            object level = Support.Field<string>(logger, "level"), size = Support.Field<int>(logger, "maxLogFileSize");
            // Only these two fields come back; the log file and the registry stay as the test left
            // them.
            return () =>
            {
                typeof(Logger).GetField("level", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(logger, level);
                typeof(Logger).GetField("maxLogFileSize", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(logger, size);
            };
        }

        [Fact]
        public void TheLogIsRecreatedWithItsHeaderAndClearLogFromTheFileMenuAndTheTrayEmptiesIt()
        {
            Action restore = KeepLogger();
            // A 102400-byte limit keeps this test's few entries far from a move, and DEBUG lets
            // "test" entries through.
            Start("102400", "DEBUG");
            QBWebConnector form = null;
            try
            {
                // With the file gone, the next log call has to recreate it.
                File.Delete(LogFile);
                // This call triggers the recreation; the checks below look only at the header and
                // at the entry that follows.
                Logger.getLogger().log("test", "lost while the log is recreated");
                Logger.getLogger().log("test", "first line");
                string text = File.ReadAllText(LogFile);
                // The recreated file must open with the header and its initialization line before
                // any entry.
                Assert.StartsWith("QBWebConnector Log", text);
                Assert.Contains("Log file initialized at", text);
                Assert.Contains("test : first line", text);

                // Building the form logs its start, which the first check inside the UI block
                // depends on.
                form = Support.NewForm();
                Support.Ui(() =>
                {
                    Assert.Contains("has started", File.ReadAllText(LogFile));
                    Support.Field<MenuItem>(form, "menuItem_ClearLog").PerformClick();
                    // Clear Log leaves a zero-byte file and does not rewrite the header.
                    Assert.Equal(0, new FileInfo(LogFile).Length);
                    Assert.Equal("Log file has been cleared.", Support.Field<Label>(form, "lblstatus").Text);
                    // A new entry makes the file non-empty again, so the tray item below has
                    // something to clear.
                    Logger.getLogger().log("test", "second line");
                    Assert.NotEqual(0, new FileInfo(LogFile).Length);
                    // The tray icon's menu can't be opened without a system tray, so its item is
                    // clicked from here.
                    Support.Field<MenuItem>(form, "menuItem_TrayClearLog").PerformClick();
                    Assert.Equal(0, new FileInfo(LogFile).Length);
                });
            }
            finally
            {
                // form is still null if a check before NewForm failed, and then only the Logger is
                // restored.
                if (form != null) Support.Close(form);
                restore();
            }
        }

        [Fact]
        public void LevelNoneWritesNothingTheSizeLimitMovesTheLogAndASizeOfZeroTurnsLoggingOff()
        {
            Logger logger = Logger.getLogger();
            // The moved log is expected beside the current one, with QWCLog.txt replaced by
            // QWCLogOld.txt in the path.
            string old = LogFile.Replace("QWCLog.txt", "QWCLogOld.txt");
            Action restore = KeepLogger();
            // Deleting the file first means Start creates a fresh one, with a limit of 1000 bytes.
            File.Delete(LogFile);
            Start("1000", "DEBUG");
            try
            {
                // With level NONE set through the property, a log call must leave the file length
                // unchanged.
                logger.Level = "NONE";
                long length = new FileInfo(LogFile).Length;
                logger.log("test", "not written");
                Assert.Equal(length, new FileInfo(LogFile).Length);

                logger.Level = "DEBUG";
                // Removing any earlier moved log means the content check below can only pass if
                // this run did the move.
                File.Delete(old);
                // Fills the file until it passes 1000 bytes; the next call, at 1001 bytes or more,
                // has to move it.
                while (new FileInfo(LogFile).Length <= 1000)
                    logger.log("test", "filling the log");
                logger.log("test", "after the move");
                // After the move, the old entries exist only in the moved file, and the new file
                // holds its initialization line and the latest entry.
                Assert.Contains("filling the log", File.ReadAllText(old));
                string text = File.ReadAllText(LogFile);
                Assert.DoesNotContain("filling the log", text);
                Assert.Contains("Log file initialized at", text);
                Assert.Contains("after the move", text);

                // The first start with a size of 0 says so and stores level NONE; from the next
                // start on nothing is written.
                Start("0", "DEBUG");
                Assert.Contains("Log file size = 0 bytes. Setting level=NONE", File.ReadAllText(LogFile));
                using (var key = Support.ProductKey())
                    Assert.Equal("NONE", key.GetValue("Level"));
                // This second start reads the stored NONE, so the entry below must leave the
                // length unchanged.
                Support.Call(logger, "InitializeLog");
                length = new FileInfo(LogFile).Length;
                logger.log("test", "not written");
                Assert.Equal(length, new FileInfo(LogFile).Length);
            }
            finally
            {
                restore();
            }
        }

        [Fact]
        public void HelpTroubleshootAndContactApplicationSupportStartTheirDesktopPrograms()
        {
            // A fresh file name means lines from any other run can't be counted.
            string record = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".log");
            string path = Environment.GetEnvironmentVariable("PATH");
            // ':' is the Unix PATH separator; putting the stub directory first makes its programs
            // the ones that are found.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Support.Repo, "stubs", "desktop") + ":" + path);
            // The expected record for each help launch starts with this same viewer name.
            Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", "helpviewer");
            Environment.SetEnvironmentVariable("QBWC_STUB_RECORD", record);
            Support.FreshRegistry();
            QBWebConnector form = Support.NewForm();
            try
            {
                string help = null;
                Support.Ui(() =>
                {
                    // The expected line uses forward slashes in the help file path.
                    help = "helpviewer " + form.helpFileName.Replace('\\', '/');
                    Support.Field<Button>(form, "btnHelp").PerformClick();
                    Support.Field<MenuItem>(form, "menuItem_HelpOnQBWC").PerformClick();
                    Support.Field<MenuItem>(form, "menuItem_TrayHelp").PerformClick();
                    // F1 reaches help through the form's OnKeyUp, which makes four launches in
                    // all: the button, the Help menu, the tray menu and the key.
                    Support.Call(form, "OnKeyUp", new KeyEventArgs(Keys.F1));
                });
                // Record waits for four lines and then a little longer, so an unexpected fifth
                // launch would fail the equality.
                Assert.Equal(new[] { help, help, help, help }, Record(record, 4));

                Support.Ui(() =>
                {
                    // The answers go in order to the dialogs shown, Cancel and then OK; the single
                    // troubleshooting record expected below shows that only one of the two clicks
                    // launched a program.
                    using (Dialogs dialogs = new Dialogs("Cancel", "OK"))
                    {
                        Support.Field<Button>(form, "btnTroubleShoot").PerformClick();
                        Support.Field<Button>(form, "btnTroubleShoot").PerformClick();
                        Assert.Contains("Troubleshooting", dialogs.All);
                    }
                    ShowLastResult result = new ShowLastResult(form);
                    result.set_lastResultWindow("App", "", "Ready", "ready");
                    result.Show();
                    using (Dialogs dialogs = new Dialogs("OK"))
                    {
                        // With no support URL set yet, the click shows the message and starts
                        // nothing.
                        Support.Field<Button>(result, "btnContactApplicationSupport").PerformClick();
                        Assert.Contains("No support url available", dialogs.All);
                    }
                    // Once a URL is set, the same button launches it with iexplore, which becomes
                    // the sixth record.
                    result.AppSupportURL = "http://localhost/support";
                    Support.Field<Button>(result, "btnContactApplicationSupport").PerformClick();
                    result.Dispose();
                });
                Assert.Equal(new[] { help, help, help, help, "iexplore http://support.example/QBWC/TroubleshootQBWC/index.aspx",
                    "iexplore http://localhost/support" }, Record(record, 6));
            }
            finally
            {
                Support.Close(form);
                // PATH is restored and both variables are cleared, so later tests don't start the
                // stub programs.
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", null);
                Environment.SetEnvironmentVariable("QBWC_STUB_RECORD", null);
            }
        }

        /// <summary>
        /// The stand-ins' record once it has the given number of lines, read again a little later
        /// so that a line too many shows.
        /// </summary>
        private static string[] Record(string file, int lines)
        {
            // Polls every 100 ms for at most 100 tries, about 10 seconds, until the file exists
            // and holds the wanted number of lines.
            for (int i = 0; i < 100 && (!File.Exists(file) || File.ReadAllLines(file).Length < lines); i++)
                Thread.Sleep(100);
            // The extra half second gives a surplus launch time to land before the final read.
            Thread.Sleep(500);
            // If the file was never written, the result is an empty array, so the caller's
            // comparison fails and shows nothing was recorded.
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }
    }
}
