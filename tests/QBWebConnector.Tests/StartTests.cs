/*
 * Checks what starting the connector does: the registry values it writes, the window it shows with
 * and without registered applications, a start that gives up when its log cannot be created, and
 * how a stored password depends on the master key. Each test first empties the product registry
 * key so nothing from an earlier test carries over.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace QBWebConnector.Tests
{
    /// <summary>
    /// The start, and the master key that guards stored passwords.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void StartBuildsTheFormInitialisesTheRegistryAndShowsTheEmptyList()
        {
            // HaveMK is set to false here, so the start does not ask for a master key.
            Support.FreshRegistry();
            QBWebConnector form = Support.NewForm();
            try
            {
                // The start itself writes the product version and the notification setting, and
                // creates the Scheduler subkey.
                Assert.Equal("1.5", Support.AppValue("Version", false, "ProductVersion"));
                using (RegistryKey key = Support.ProductKey())
                {
                    Assert.NotNull(key.OpenSubKey("Scheduler"));
                    Assert.Equal("True", key.GetValue("NotifyWindowOn").ToString());
                }
                Support.Ui(() =>
                {
                    Assert.Equal("QuickBooks Web Connector 1.5", form.Text);
                    // With no application registered, the form shows the message label and the
                    // picture box instead of the grid.
                    Assert.StartsWith("No application currently registered", Support.Field<Label>(form, "lblNoApp").Text);
                    Assert.True(Support.Field<PictureBox>(form, "picBox").Visible);
                    Assert.False(Support.Grid(form).Visible);
                });
            }
            finally
            {
                // Close stops the scheduler clock as well, which would otherwise keep ticking
                // after the form is gone.
                Support.Close(form);
            }
        }

        [Fact]
        public void AStartShowsOnlyTheApplicationsWhoseAddressMayBeUsedInRowsFromOneOn()
        {
            Support.FreshRegistry();
            // Name/URL pairs; only https addresses and http on the host localhost are expected in
            // the grid. "https" inside an http path does not count, and neither does a host that
            // merely begins with "localhost".
            string[] apps = { "Plain Https Path", "http://www.example.com/https/ws.asmx", "Secure", "https://www.example.com/ws.asmx",
                "Local", "http://localhost:1/ws.asmx", "Localhost Prefix", "http://localhost.example.com/ws.asmx", "Refused", "http://www.example.com/ws.asmx",
                "Numbered Path", "https://www.example.com/1.0.0.1/ws.asmx" };
            // Every application value except AppName gets the URL, including AppSupport.
            for (int i = 0; i < apps.Length; i += 2)
                using (RegistryKey key = Support.ProductKey().CreateSubKey(apps[i]))
                    foreach (string name in new[] { "AppName", "AppURL", "AppDescription", "AppSupport" })
                        key.SetValue(name, name == "AppName" ? apps[i] : apps[i + 1]);
            // The start asks for the passwords no application has stored yet: Cancel.
            Dialogs cancel = null;
            // Created on the UI thread because its timer ticks only on that thread's message loop;
            // with no answers queued, each dialog gets "Cancel".
            Support.Ui(() => cancel = new Dialogs());
            QBWebConnector form = Support.NewForm();
            Support.Ui(() => cancel.Dispose());
            try
            {
                Support.Ui(() =>
                {
                    Syncfusion.Windows.Forms.Grid.GridControl grid = Support.Grid(form);
                    // Three rows, from 1 to 3, for the three accepted applications out of six.
                    Assert.Equal(3, grid.RowCount);
                    string[] shown = { form.getAppNameFromRTFText(grid[1, 2].Text), form.getAppNameFromRTFText(grid[2, 2].Text), form.getAppNameFromRTFText(grid[3, 2].Text) };
                    // Sorted because the order of the rows is not part of what is checked.
                    Array.Sort(shown);
                    Assert.Equal(new[] { "Local", "Numbered Path", "Secure" }, shown);
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Fact]
        public void AStartWhoseLogCannotBeCreatedEndsWithoutBuildingTheMainWindow()
        {
            Support.FreshRegistry();
            string logFile = FrmMain.logFileName;
            // The folder is a new GUID that is never created, so the log file cannot be opened.
            FrmMain.logFileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "QWCLog.txt");
            // Starts as a non-null marker, so the final assertion fails if the thread never
            // reaches the assignment.
            object mainForm = "not reached";
            // On a thread of its own, as the refusal ends its thread's message loop.
            Thread start = new Thread(() =>
            {
                FrmMain host = new FrmMain();
                host.StartUp(null, new StartUpEventArgs(true, new string[0]));
                mainForm = Support.Field<QBWebConnector>(host, "m_MainForm");
            });
            start.IsBackground = true;
            // Forms need a single-threaded apartment; as a background thread, a hung start cannot
            // keep the test process alive.
            start.SetApartmentState(ApartmentState.STA);
            start.Start();
            try
            {
                Assert.True(start.Join(TimeSpan.FromSeconds(60)), "The start did not end");
                Assert.Null(mainForm);
            }
            finally
            {
                // logFileName is static, so it is restored for the tests that follow.
                FrmMain.logFileName = logFile;
            }
        }

        [Theory]
        [InlineData("secret")]
        [InlineData("s\u00e9cret")]
        public void APasswordStoredUnderTheMasterKeyReadsBackWithItAndNotWithAnother(string password)
        {
            Support.FreshRegistry();
            Support.ProductKey().CreateSubKey("App").Close();
            Support.Ui(() =>
            {
                PasswordManager manager = new PasswordManager("QBWebConnector", "1.5");
                manager.masterKey = "mykey***";
                // setPassword asks for a confirmation while it stores the password, and "Yes"
                // answers it.
                using (new Dialogs("Yes"))
                {
                    Assert.True(manager.setPassword("App", password));
                }
                // The registry holds an encoded value, not the plain password.
                Assert.NotEqual(password, Support.AppValue("App", false, "Password"));
                Assert.Equal(password, new PasswordManager("QBWebConnector", "1.5") { masterKey = "mykey***" }.getPassword("App", false));
                // A different master key must not recover the original text.
                Assert.NotEqual(password, new PasswordManager("QBWebConnector", "1.5") { masterKey = "other***" }.getPassword("App", false));
            });
        }
    }
}
