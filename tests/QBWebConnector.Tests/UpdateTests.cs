/*
 * Drives updateWS, both through the Update Selected button and by calling it directly, against a
 * local web service that hands out qbXML requests, and checks what comes back. Form registers one
 * application in the registry the way registration leaves it, stores its password and builds the
 * main form. Update then runs the exchange on the UI thread with chosen dialog answers. The tests
 * read the outcome from the application's Slr, Llr and Scheduler values and from the response
 * files the service writes. The schedule field must be set before Form runs to seed a Scheduler
 * key.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace QBWebConnector.Tests
{
    /// <summary>
    /// Update Selected, the exchange updateWS runs with an application's web service, relaying
    /// its requests to the host.
    /// </summary>
    public class UpdateTests
    {
        /// <summary>
        /// Registry subkey name and AppName of the single application every test registers.
        /// </summary>
        const string App = "Update App";
        const string Owner = "{57F3B9B1-86F1-4fcc-B1EE-566DE1813D20}";
        /// <summary>
        /// A company query with stopOnError; other tests derive a second request from it by
        /// replacing the element name.
        /// </summary>
        const string Request = "<?xml version=\"1.0\"?><?qbxml version=\"13.0\"?><QBXML><QBXMLMsgsRq onError=\"stopOnError\"><CompanyQueryRq requestID=\"1\"/></QBXMLMsgsRq></QBXML>";

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets a fresh copy of the
        /// company file, and the environment variable points at it.
        /// </summary>
        readonly string company = Support.OpenCompany("us-company.xml");
        /// <summary>
        /// Empty by default; if pairs are present, Form writes them as values of Scheduler\App
        /// before building the form.
        /// </summary>
        string[] schedule = { };

        /// <summary>
        /// Registers App for url as AddToRegistry leaves it, with the password "secret" stored, and
        /// builds the main form. schedule holds name/value pairs of its Scheduler key, if any.
        /// </summary>
        QBWebConnector Form(string url, string style)
        {
            Support.FreshRegistry();
            using (RegistryKey key = Support.ProductKey().CreateSubKey(App))
            {
                // Pairs of name and value. Slr and Llr start as "Ready" and empty, so the tests
                // can tell what the exchange wrote.
                string[] values = { "AppName", App, "AppID", "", "AppURL", url, "AppDescription", "Test", "AppSupport", url, "UserName", "qbwcuser",
                    "OwnerID", Owner, "FileID", "{90A44FB5-33D9-4815-AC85-BC87A7E7D1EB}", "QBType", "QBFS", "Style", style, "AuthFlags", "0xF", "Slr", "Ready", "Llr", "" };
                for (int i = 0; i < values.Length; i += 2)
                    key.SetValue(values[i], values[i + 1]);
            }
            // Reopens the Scheduler key for each pair; with the default empty schedule no key is
            // created.
            for (int i = 0; i < schedule.Length; i += 2)
                using (RegistryKey key = Support.ProductKey().CreateSubKey("Scheduler\\" + App))
                    key.SetValue(schedule[i], schedule[i + 1]);
            // The password is stored before the form is built, so the start finds it in the
            // registry, and "Yes" answers the confirmation.
            Support.Ui(() => { using (new Dialogs("Yes")) new PasswordManager("QBWebConnector", "1.5").setPassword(App, "secret"); });
            return Support.NewForm();
        }

        /// <summary>updateWS for App at url, the dialogs answered in order; their texts go to seen.</summary>
        bool Update(string url, string style, string password, out string seen, params object[] answers)
        {
            QBWebConnector form = Form(url, style);
            try
            {
                bool result = false;
                string texts = null;
                Support.Ui(() =>
                {
                    // The dialog answerer is created on the UI thread so that its timer ticks
                    // inside the message loops of the modal dialogs updateWS opens.
                    using (Dialogs dialogs = new Dialogs(answers))
                    {
                        // updateWS is not public and is invoked by name. The style string is
                        // parsed into the enum, so an unknown style fails here before any
                        // exchange.
                        result = (bool)Support.Call(form, "updateWS", App, "", url, "qbwcuser", password, "QBFS", Enum.Parse(typeof(localhost.WSStyle), style), Owner);
                        // The texts are read before Dispose, while every dialog shown has been
                        // recorded.
                        texts = dialogs.All;
                    }
                });
                seen = texts;
                return result;
            }
            finally
            {
                // The form is closed whether the exchange succeeded or threw.
                Support.Close(form);
            }
        }

        bool Update(WebService ws)
        {
            string seen;
            // The common case: the Document style and the correct password, with any dialog
            // cancelled.
            return Update(ws.Url, "Document", "secret", out seen);
        }

        [Fact]
        public void UpdateSelectedRelaysBothRequestsWithTheStoredPasswordAndShowsTheResult()
        {
            // Two requests, a company query and a preferences query, so one exchange must carry
            // both.
            using (WebService ws = new WebService("", Request, Request.Replace("CompanyQueryRq", "PreferencesQueryRq")))
            {
                QBWebConnector form = Form(ws.Url, "Document");
                try
                {
                    Support.Ui(() =>
                    {
                        using (Dialogs dialogs = new Dialogs())
                        {
                            // Setting column 1 of row 1 marks the only application as selected for
                            // Update Selected.
                            Support.Grid(form)[1, 1].CellValue = 1;
                            Support.Call(form, "btnUpdate_Click", null, EventArgs.Empty);
                            // No answers are queued, so any dialog would be recorded; an empty
                            // record means none appeared.
                            Assert.Equal("", dialogs.All);
                        }
                        Assert.Matches("Last run: [0-9]", Support.Grid(form)[1, 5].Text);
                        Assert.EndsWith("Update complete.", Support.Field<System.Windows.Forms.Label>(form, "lblstatus").Text);
                    });
                    // One response file per relayed request.
                    Assert.Equal(2, ws.Responses().Length);
                    Assert.Contains(ws.Responses(), f => File.ReadAllText(f).Contains("<CompanyName>Example Company US</CompanyName>"));
                    Assert.Contains(ws.Responses(), f => File.ReadAllText(f).Contains("<IsUsingAccountNumbers>false</IsUsingAccountNumbers>"));
                    // Llr keeps the closing message the web service sent.
                    Assert.Equal("Update completed. Application says: OK", Support.AppValue(App, false, "Llr"));
                }
                finally
                {
                    Support.Close(form);
                }
            }
        }

        [Fact]
        public void UpdateSelectedNamesAnApplicationThatCouldNotBeUpdatedAndDoesNotReportItComplete()
        {
            // No web service listens on this port.
            QBWebConnector form = Form("http://localhost:" + Support.FreePort() + "/WCWebService.asmx", "Document");
            try
            {
                Support.Ui(() =>
                {
                    using (Dialogs dialogs = new Dialogs("OK"))
                    {
                        Support.Grid(form)[1, 1].CellValue = 1;
                        Support.Call(form, "btnUpdate_Click", null, EventArgs.Empty);
                        // "OK" closes this message, which names each application that failed.
                        Assert.Contains("QBWC1017: Following applications could not be updated. Applications named '" + App + "'", dialogs.All);
                    }
                    Assert.DoesNotContain("Update complete.", Support.Field<System.Windows.Forms.Label>(form, "lblstatus").Text);
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Theory]
        [InlineData("", "wrong", "Invalid username/password", false)]
        [InlineData("CompanyFile=BUSY", "secret", "Application is busy. Try again later.", false)]
        [InlineData("NONE", "secret", "No data exchange required", true)]
        [InlineData("CompanyFile={file}", "secret", "OK", true)]
        public void TheCompanyFileAnswerOfAuthenticateDecidesTheExchange(string settings, string password, string lastResult, bool result)
        {
            // NONE starts a service with no requests at all. {file} becomes the copied company
            // path, so only that case names a file that exists.
            using (WebService ws = settings == "NONE" ? new WebService("") : new WebService(settings.Replace("{file}", company), Request))
            {
                // A named company file is opened even when the host has none open.
                Environment.SetEnvironmentVariable("QBSTUB_COMPANY_FILE", "/nonexistent");
                string seen;
                Assert.Equal(result, Update(ws.Url, "Document", password, out seen));
                Assert.Equal(lastResult, Support.AppValue(App, false, "Slr"));
                // Only an exchange that went through leaves a response file.
                Assert.Equal(lastResult == "OK" ? 1 : 0, ws.Responses().Length);
            }
        }

        [Theory]
        [InlineData("W", "Yes", "OK", true)]
        [InlineData("W", "Cancel", "WARNING from application after version check", false)]
        [InlineData("E", "No", "ERROR from application after version check", false)]
        public void AWarningOrErrorFromClientVersionIsShownAndAsked(string kind, string answer, string lastResult, bool result)
        {
            // The service requires client version 9.0, above this connector's 1.5, and answers
            // with a warning (W) or an error (E).
            using (WebService ws = new WebService("MinClientVersion=9.0\nBelowMinVersion=" + kind, Request))
            {
                string seen;
                // The dialog answer decides: "Yes" goes on after a warning, while "Cancel" or "No"
                // stops the update.
                Assert.Equal(result, Update(ws.Url, "Document", "secret", out seen, answer));
                Assert.Contains("QBWC1037: Application sent following " + (kind == "E" ? "error" : "warning"), seen);
                Assert.Contains("<QBWebConnector 1.5 is", seen);
                Assert.Equal(lastResult, Support.AppValue(App, false, "Slr"));
                Assert.Equal(result ? 1 : 0, ws.Responses().Length);
            }
        }

        [Theory]
        [InlineData("X")]
        [InlineData("Version 9.0 required")]
        public void AClientVersionAnswerOfBadSyntaxStopsTheUpdate(string answer)
        {
            // A web service that answers every call with this text.
            int port = Support.FreePort();
            // A bare HTTP listener that returns the given clientVersion text, to test answers that
            // fit neither the warning nor the error form.
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            // BeginGetContext is called once, so only the first call is answered; the version
            // check comes before any other call.
            listener.BeginGetContext(ar =>
            {
                HttpListenerContext ctx = listener.EndGetContext(ar);
                byte[] body = Encoding.UTF8.GetBytes("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><clientVersionResult xmlns=\"http://developer.intuit.com/\">"
                    + answer + "</clientVersionResult></soap:Body></soap:Envelope>");
                ctx.Response.ContentType = "text/xml";
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }, null);
            try
            {
                string seen;
                Assert.False(Update("http://localhost:" + port + "/ws.asmx", "Document", "secret", out seen));
                // Both texts are checked: Slr gets the short reason and Llr the message code.
                Assert.Equal("Error encountered during version check.", Support.AppValue(App, false, "Slr"));
                Assert.StartsWith("QBWC1046", Support.AppValue(App, false, "Llr"));
            }
            finally
            {
                // The listener is closed even when an assertion fails, which frees the port.
                listener.Close();
            }
        }

        [Fact]
        public void AuthenticatePostponesTheUpdateOrSetsTheMinimumInterval()
        {
            using (WebService ws = new WebService("Postpone=600", Request))
            {
                // A postponement ends the update without any exchange and stores the delay under
                // the Scheduler key.
                Assert.False(Update(ws));
                Assert.Equal("Update postponed by application.", Support.AppValue(App, false, "Slr"));
                Assert.Equal("600", Support.AppValue(App, true, "SecondsToWait"));
                Assert.Empty(ws.Responses());
            }
            // An enabled schedule every 60 seconds, so the second part can show a minimum of 900
            // raising it.
            schedule = new[] { "Enabled", "true", "IntervalInSeconds", "60", "LastRun", "0", "NextRun", "60" };
            using (WebService ws = new WebService("MinInterval=900", Request))
            {
                Assert.True(Update(ws));
                Assert.Equal("900", Support.AppValue(App, true, "MinIntervalInSeconds"));
                // Both the minimum and the interval itself become 900, because 60 is below it.
                Assert.Equal("900", Support.AppValue(App, true, "IntervalInSeconds"));
                Assert.Single(ws.Responses());
            }
        }

        [Fact]
        public void ANegativeReceiveResponseXMLFetchesTheLastError()
        {
            // The first request cannot be parsed and the second is valid, so the error stops the
            // update before a second response file appears.
            using (WebService ws = new WebService("", "not a qbXML request", Request))
            {
                Assert.False(Update(ws));
                Assert.StartsWith("QBXMLMsgsRs statusCode -1: The request could not be parsed", Support.AppValue(App, false, "Slr"));
                Assert.Single(ws.Responses());
            }
        }

        [Fact]
        public void AHostSessionThatCannotBeginIsReportedThroughConnectionError()
        {
            // The named file does not exist, so the host session cannot begin, and nothing is
            // exchanged.
            using (WebService ws = new WebService("CompanyFile=/nonexistent/company.xml", Request))
            {
                Assert.False(Update(ws));
                Assert.Equal("Unable to connect to the host.", Support.AppValue(App, false, "Slr"));
                // Llr carries the host's message, including its code, while Slr gets the short
                // text.
                Assert.Contains("could not be found. (0xA0040004)", Support.AppValue(App, false, "Llr"));
                Assert.Empty(ws.Responses());
            }
        }

        [Theory]
        [InlineData("RPC")]
        [InlineData("Document")]
        [InlineData("DocWrapped")]
        public void EachStyleExchanges(string style)
        {
            // One company query for each style; all three must produce a CompanyQueryRs response.
            using (WebService ws = new WebService("", Request))
            {
                string seen;
                Assert.True(Update(ws.Url, style, "secret", out seen));
                Assert.Contains("<CompanyQueryRs", File.ReadAllText(ws.Responses()[0]));
            }
        }
    }
}
