/*
 * Tests that an application added from a .qwc file ends up in the registry, in the stub company
 * file and in the grid, and that bad files, bad addresses or a missing company file add nothing.
 * Each form test starts from Support.FreshRegistry, points the stub at a company file, builds a
 * form with Support.NewForm and closes it in finally. WithDialogs runs the action on the UI thread
 * inside a Dialogs object that answers message boxes with the given answers and returns the texts
 * it saw. Private members such as processArgs are reached through Support.Call. The reader cases
 * run QWCReader on a thread of their own with a time limit.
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
    /// Adding an application from its .qwc file (processArgs, QWCReader, QWCOpenDialog,
    /// AddToRegistry, the owner/file id in the company file, the grid row).
    /// </summary>
    public class AddTests
    {
        /// <summary>
        /// The OwnerID the company file is expected to carry after an application is registered in
        /// it.
        /// </summary>
        const string Owner = "{57F3B9B1-86F1-4fcc-B1EE-566DE1813D20}";
        const string FileA = "{90A44FB5-33D9-4815-AC85-BC87A7E7D1EB}";
        /// <summary>
        /// A second FileID, so the same application name can arrive with a different file.
        /// </summary>
        const string FileB = "{11111111-2222-3333-4444-555555555555}";
        const string Url = "http://localhost:8080/WCWebService.asmx";
        /// <summary>
        /// A service URL with a long first host label, used by the reader cases that compare its
        /// domain with a support or certificate URL.
        /// </summary>
        const string LongLabel = "https://aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa.example.com/ws";

        /// <summary>Runs action on the UI thread with the dialogs answered; returns their texts.</summary>
        static string WithDialogs(Action action, params object[] answers)
        {
            // Assigned inside the UI-thread callback and read after Support.Ui returns, so the
            // dialog texts are taken before the Dialogs object is disposed.
            string seen = null;
            Support.Ui(() => { using (Dialogs d = new Dialogs(answers)) { action(); seen = d.All; } });
            return seen;
        }

        /// <summary>
        /// Drives the private processArgs as if the program had been started with the .qwc path,
        /// and returns whether it reports the application added.
        /// </summary>
        static bool Add(QBWebConnector form, string qwc, out string seen, params object[] answers)
        {
            bool added = false;
            // The cast to object makes the string array a single argument of Support.Call's params
            // list; without it C# would pass the array itself as the params array, and processArgs
            // would receive a lone string.
            seen = WithDialogs(() => added = (bool)Support.Call(form, "processArgs", (object)new[] { qwc }), answers);
            return added;
        }

        [Fact]
        public void AnApplicationAddedFromItsQwcIsInTheRegistryTheCompanyFileAndTheGrid()
        {
            Support.FreshRegistry();
            string company = Support.OpenCompany("us-company.xml");
            string qwc = Support.Qwc("Added App", Url, FileA, "Document", "<Scheduler><RunEveryNMinutes>5</RunEveryNMinutes></Scheduler>\n");
            QBWebConnector form = Support.NewForm();
            try
            {
                // A later launch hands its argument to the running window's StartQBWC.
                string seen = WithDialogs(() => form.StartQBWC(new[] { qwc }), "OK", "Cancel");
                Assert.Contains("Authorize New Web Service", seen);
                // The application key (false selects it rather than the Scheduler subkey) holds
                // the FileID from the .qwc and the country read from the company file.
                Assert.Equal(FileA, Support.AppValue("Added App", false, "FileID"));
                Assert.Equal("US", Support.AppValue("Added App", false, "Country"));
                // RunEveryNMinutes of 5 is stored in the Scheduler subkey as 5 × 60 = 300 seconds,
                // while the grid's interval column shows the minutes.
                Assert.Equal("300", Support.AppValue("Added App", true, "IntervalInSeconds"));
                string file = File.ReadAllText(company);
                // Registration writes into the stub company XML itself: the FileID as a data
                // extension value and the fixed owner id.
                Assert.Contains("<DataExtValue>" + FileA + "</DataExtValue>", file);
                Assert.Contains("<OwnerID>" + Owner + "</OwnerID>", file);
                Support.Ui(() =>
                {
                    Assert.True(Support.Grid(form).Visible);
                    Assert.Equal(1, Support.Grid(form).RowCount);
                    // Grid rows and columns are 1-based and cells hold RTF; column 2 is the name
                    // and column 4 the interval.
                    Assert.Equal("Added App", form.getAppNameFromRTFText(Support.Grid(form)[1, 2].Text));
                    Assert.Equal("5", Support.Grid(form)[1, 4].CellValue.ToString());
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Fact]
        public void TheSameNameIsRefusedWithTheSameFileIdAndReplacedOrDuplicatedWithAnother()
        {
            Support.FreshRegistry();
            Support.OpenCompany("us-company.xml");
            QBWebConnector form = Support.NewForm();
            try
            {
                string seen;
                // The first load of Dup succeeds; loading it again with the same FileID is refused
                // outright, before any authorization prompt.
                Assert.True(Add(form, Support.Qwc("Dup", Url, FileA, "Document", ""), out seen, "OK"));
                Assert.False(Add(form, Support.Qwc("Dup", Url, FileA, "Document", ""), out seen, "OK"));
                Assert.Contains("already loaded with the same FileID", seen);
                Assert.DoesNotContain("Authorize", seen);

                // With another FileID the clash becomes a question: Yes replaces the existing Dup
                // in place, so Dup takes the new FileID and no Dup-1 appears.
                Assert.True(Add(form, Support.Qwc("Dup", Url, FileB, "Document", ""), out seen, "Yes", "OK"));
                Assert.Equal(FileB, Support.AppValue("Dup", false, "FileID"));
                Assert.Null(Support.AppValue("Dup-1", false, "AppName"));

                // No keeps Dup as it is and loads the new file under the numbered name Dup-1,
                // which becomes the form's current QWC.
                Assert.True(Add(form, Support.Qwc("Dup", Url, FileA, "Document", ""), out seen, "No", "OK"));
                Assert.Equal("Dup-1", form.QWC.AppName);
                Assert.Equal(FileA, Support.AppValue("Dup-1", false, "FileID"));
                Assert.Equal(FileB, Support.AppValue("Dup", false, "FileID"));
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Fact]
        public void ALaterLaunchWithASameNameQwcAnsweredNoShowsTheDuplicateAndStoresItsPassword()
        {
            Support.FreshRegistry();
            Support.OpenCompany("us-company.xml");
            QBWebConnector form = Support.NewForm();
            try
            {
                // The first launch adds Dup; the second brings the same name with FileB and is
                // answered No, so a duplicate is made.
                WithDialogs(() => form.StartQBWC(new[] { Support.Qwc("Dup", Url, FileA, "Document", "") }), "OK", "Cancel");
                // The password prompt is answered by filling its txtPassword box and clicking OK
                // rather than by a button label.
                Action<Form> password = f => { Support.Field<TextBox>(f, "txtPassword").Text = "secret"; Dialogs.Find(f, "OK").PerformClick(); };
                string seen = WithDialogs(() => form.StartQBWC(new[] { Support.Qwc("Dup", Url, FileB, "Document", "") }), "No", "OK", password, "Yes");
                // The prompt names the duplicate, and the password is stored under Dup-1 only.
                Assert.Contains("Enter password for \"Dup-1\"", seen);
                Assert.NotNull(Support.AppValue("Dup-1", false, "Password"));
                Assert.Null(Support.AppValue("Dup", false, "Password"));
                Support.Ui(() =>
                {
                    Assert.Equal(2, Support.Grid(form).RowCount);
                    // The duplicate is appended as the second row.
                    Assert.Equal("Dup-1", form.getAppNameFromRTFText(Support.Grid(form)[2, 2].Text));
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Fact]
        public void ADuplicateNameTakesTheNumberAfterTheHighestInUse()
        {
            Support.FreshRegistry();
            // The keys are written after the form is built, so createDuplicateAppName has to read
            // the registry when called rather than rely on what the form loaded.
            QBWebConnector form = Support.NewForm();
            foreach (string name in new[] { "App", "App-2", "App-5", "Other-9" })
                using (RegistryKey key = Support.ProductKey().CreateSubKey(name))
                    key.SetValue("AppName", name);
            try
            {
                Support.Ui(() =>
                {
                    // Only App-n names count: the highest in use is 5, so App-6 follows; Other-9
                    // has another base and is ignored, and a name with no numbered copies starts
                    // at New-1.
                    Assert.Equal("App-6", Support.Call(form, "createDuplicateAppName", "App"));
                    Assert.Equal("New-1", Support.Call(form, "createDuplicateAppName", "New"));
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        /// <summary>A refused file, or no company file to register in, adds nothing.</summary>
        [Theory]
        [InlineData("http://www.example.com/ws", "us-company.xml", "OK", "not on a secure (https) server")]
        [InlineData(Url, "no-such-company.xml", "Cancel", "QBWC1009: Unable to connect to QuickBooks")]
        [InlineData(Url, null, "Retry", "QBWC1008: Unable to connect to QuickBooks")]
        public void ARefusedFileOrAMissingCompanyFileAddsNothing(string url, string company, string answer, string expected)
        {
            Support.FreshRegistry();
            QBWebConnector form = Support.NewForm();
            try
            {
                // Only the first case opens a real company; the others point QBSTUB_COMPANY_FILE
                // at a file that does not exist, or clear it, so no company file can be reached.
                if (company == "us-company.xml")
                    Support.OpenCompany(company);
                else
                    Environment.SetEnvironmentVariable("QBSTUB_COMPANY_FILE", company == null ? null : Path.Combine(Path.GetTempPath(), company));
                string seen;
                // For the local URL the first dialog gets OK and the case's answer goes to the
                // connection error; for the insecure URL every early answer is OK.
                Assert.False(Add(form, Support.Qwc("Refused", url, FileA, "Document", ""), out seen, url == Url ? "OK" : answer, answer, "OK"));
                Assert.Contains(expected, seen);
                // Both connection failures also report QBWC1007 alongside the case's own code.
                if (url == Url)
                    Assert.Contains("QBWC1007", seen);
                // No application key is left behind.
                Assert.Null(Support.AppValue("Refused", false, "AppName"));
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Theory]
        [InlineData(Url, "QBWCXML", "NotQBWC", "Unexpected root doc: NotQBWC")]
        [InlineData(Url, "OwnerID>", "Owner>", "missing OwnerID field")]
        [InlineData(Url, "FileID>", "File>", "missing FileID field")]
        [InlineData(Url, null, null, "valid")]
        [InlineData("http://192.168.1.20/ws", null, null, "valid")]
        [InlineData("http://8.8.8.8/ws", null, null, "QBWC1001: The application App's service URL is a routable IP Address")]
        [InlineData("http://www.example.com/ws", null, null, "The application App's Service URL is not on a secure (https) server")]
        [InlineData("http://www.example.com/https/ws", null, null, "The application App's Service URL is not on a secure (https) server")]
        [InlineData("https://server/ws", "https://server/support", "https://other/support", "QBWC1000: The host names for App's service and support URLs do no match")]
        [InlineData("https://www.example.com/ws", "www.example.com/support", "www.other.com/support", "QBWC1000: The domain names for App's service and support URLs do not match")]
        [InlineData(Url, "</QBWCXML>", "<!-- the last child is a comment --></QBWCXML>", "valid")]
        [InlineData(LongLabel, "example.com/support", "example.org/support", "QBWC1000: The domain names for App's service and support URLs do not match")]
        [InlineData(LongLabel, "</QBWCXML>", "<CertURL>https://www.example.org/cert</CertURL></QBWCXML>", "QBWC1000: The domain names for App's service and ssl certificate URLs do not match")]
        public void TheReaderRefusesABadFileOrAnAddressItMayNotUse(string url, string from, string to, string expected)
        {
            string qwc = Support.Qwc("App", url, FileA, "Document", "");
            // Each from/to pair edits the written file: renaming the root or the OwnerID or FileID
            // tags, changing the support URL's host or domain, or adding a comment or a CertURL
            // before the closing tag.
            if (from != null)
                File.WriteAllText(qwc, File.ReadAllText(qwc).Replace(from, to));
            string result = null;
            // The reader runs on its own thread joined with a 20 second limit, so a hang fails the
            // test instead of stalling the run; as a background thread it cannot keep the process
            // alive.
            Thread read = new Thread(() =>
            {
                try
                {
                    QWCReader reader = new QWCReader(qwc);
                    // A file the reader cannot accept may surface as a false Validate with
                    // ValidateMsg or as an exception, and both end up as the compared text.
                    result = reader.Validate() ? "valid" : reader.ValidateMsg;
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                }
            });
            read.IsBackground = true;
            read.Start();
            Assert.True(read.Join(TimeSpan.FromSeconds(20)), "The reader did not end");
            // valid must match exactly, while refusals only need to contain the expected message.
            if (expected == "valid")
                Assert.Equal(expected, result);
            else
                Assert.Contains(expected, result);
        }

        /// <summary>
        /// The country from the session's versions, the latest version with its prefix, and the
        /// host query's version, as AddToRegistry and updateWS read them.
        /// </summary>
        [Theory]
        [InlineData("US", "1.0 2.0 13.0", "13.0", 13)]
        [InlineData("CA", "CA2.0 CA3.0", "CA3.0", 3)]
        [InlineData("UK", "UK2.0 UK3.0", "UK3.0", 3)]
        [InlineData("AU", "OZ2.0 AU3.0", "AU3.0", 3)]
        public void TheCountryAndVersionAreReadFromTheCompanyFile(string country, string versions, string qbVer, int major)
        {
            Support.FreshRegistry();
            // A company file holding only a name, the country and the version list, written to a
            // fresh temp path and handed to the stub.
            string company = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(company, "<Company><CompanyName>" + country + " Co</CompanyName><Country>" + country + "</Country><Versions>" + versions + "</Versions></Company>");
            Environment.SetEnvironmentVariable("QBSTUB_COMPANY_FILE", company);
            QBWebConnector form = Support.NewForm();
            try
            {
                Support.Ui(() =>
                {
                    // setQBNationality stores the country read from the company file under the
                    // application's key.
                    Assert.True(form.setQBNationality("App", "", "QBFS", ""));
                    Assert.Equal(country, Support.AppValue("App", false, "Country"));
                    // getQBVer returns one version with its prefix: "1.0 2.0 13.0" gives "13.0"
                    // and "OZ2.0 AU3.0" gives "AU3.0".
                    Assert.Equal(qbVer, Support.Call(form, "getQBVer", form.qbXMLRP, null, "App", "QBFS", form.strTicket));
                    string request = (string)Support.Call(form, "buildHCPRequestXML", form.qbXMLRP, null, "QBFS", qbVer, Owner);
                    // The host query is built for that version and its response parsed into major
                    // and minor numbers, so "CA3.0" comes back as {3, 0}.
                    int[] version = (int[])Support.Call(form, "processHCPResponseXML", form.qbXMLRP, null, form.qbXMLRP.ProcessRequest(form.strTicket, request), "QBFS", country);
                    Assert.Equal(new[] { major, 0 }, version);
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Fact]
        public void TheOwnerIdIsFoundNotFoundOrTheQueryFails()
        {
            Support.FreshRegistry();
            string company = Support.OpenCompany("us-company.xml");
            QBWebConnector form = Support.NewForm();
            try
            {
                string seen = WithDialogs(() =>
                {
                    Assert.True(form.setQBNationality("App", "", "QBFS", ""));
                    // Before registration the lookup returns 1, after registerFileIDinQB it
                    // returns 0, and in an ended session -1.
                    Assert.Equal(1, form.findFileIDinQB("", "App", Owner, FileA, company, "QBFS"));
                    Assert.True(form.registerFileIDinQB("", "App", Owner, FileA, company, "QBFS"));
                    Assert.True(form.setQBNationality("App", "", "QBFS", ""));
                    Assert.Equal(0, form.findFileIDinQB("", "App", Owner, FileA, company, "QBFS"));
                    // In a session that has ended the version query fails (QBWC1021), then the owner query.
                    Assert.True(form.setQBNationality("App", "", "QBFS", ""));
                    // The failure that follows is reported in the dialog answered OK, and that
                    // text carries QBWC1021.
                    form.qbXMLRP.EndSession(form.strTicket);
                    Assert.Equal(-1, form.findFileIDinQB("", "App", Owner, FileA, company, "QBFS"));
                }, "OK");
                Assert.Contains("QBWC1021", seen);
            }
            finally
            {
                Support.Close(form);
            }
        }
    }
}
