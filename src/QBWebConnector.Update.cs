/*
 * Runs the update of each application ticked in the grid: btnUpdate_Click reads each selected
 * row's settings from the registry and its password, then calls updateWS, which drives one
 * exchange with that application's web service and returns whether it succeeded. updateWS takes a
 * shared update lock and releases it on every path after taking it, either itself or, when
 * do_authenticate or do_connectionError return null, inside those helpers. The order in updateWS
 * is fixed: clientVersion, authenticate, opening a host session on a company file, then repeated
 * sendRequestXML, host processing and receiveResponseXML, and finally ending the host session and
 * closeConnection. Host state sits in shared fields (qbXMLRP, qbPOSXMLRP, strTicket, cfn) that
 * processRequest and endHostSession read after updateWS sets them.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace QBWebConnector
{
    public partial class QBWebConnector : Form
    {
        /// <summary>
        /// Walks grid rows one application at a time, synchronously on the UI thread; column 1
        /// holds the selection flag, column 2 the name as RTF text, column 6 the password display.
        /// Failures are collected and reported together after the loop.
        /// </summary>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            totalProgStatus.Value = 0;
            setProgBarStatus(0, -1);
            string appName, appId, appUrl, userName, password, qbType;
            string ownerId = null;
            // An empty grid returns before any row is read or counted.
            if (gridControl1.RowCount <= 0)
            {
                lblstatus.Text = "No application to update at this time.";
                lblstatus.Refresh();
                return;
            }
            // appCount is a float so the later percentage is not integer division: with 3
            // selected, after the 1st update 1/3f*100 = 33.33 rounds to 33, after the 2nd 66.67
            // rounds to 67.
            float appCount = countNoOfAppToUpdate();
            if (appCount <= 0f)
            {
                lblstatus.Text = "QBWC1016: No application was selected for update";
                lblstatus.Refresh();
                return;
            }
            bool selected = false;
            int updatedCount = 0;
            string failedApps = "";
            // Rows are read from 1 through RowCount inclusive.
            for (int row = 1; row <= gridControl1.RowCount; row++)
            {
                // The cell text is parsed as an integer and any nonzero value counts as selected;
                // a text that is not an integer makes Convert.ToInt32 throw.
                selected = Convert.ToBoolean(Convert.ToInt32(gridControl1[row, 1].CellValue.ToString()));
                if (!selected)
                {
                    continue;
                }
                // updatedCount counts only selected rows reached so far, which feeds the "n of m"
                // label and the progress percentage.
                updatedCount++;
                appName = getAppNameFromRTFText(gridControl1[row, 2].Text);
                appId = getAppParameterFromRegistry(appName, false, "AppID");
                appUrl = getAppParameterFromRegistry(appName, false, "AppURL");
                userName = getAppParameterFromRegistry(appName, false, "UserName");
                ownerId = getAppParameterFromRegistry(appName, false, "OwnerID");
                qbType = getAppParameterFromRegistry(appName, false, "QBType");
                localhost.WSStyle style = localhost.WSStyle.Document;
                // A missing Style setting means Document; matching ignores case, and a name
                // outside the three cases leaves Document in place.
                string styleName = getAppParameterFromRegistry(appName, false, "Style");
                if (styleName == null)
                {
                    styleName = "Document";
                }
                switch (styleName.ToUpper())
                {
                    case "RPC":
                        style = localhost.WSStyle.RPC;
                        break;
                    case "DOCUMENT":
                        style = localhost.WSStyle.Document;
                        break;
                    case "DOCWRAPPED":
                        style = localhost.WSStyle.DocWrapped;
                        break;
                }
                // cfn is a shared field, not a local, because updateWS reads it as the fallback
                // company file when the application names none.
                cfn = getAppParameterFromRegistry(appName, false, "CompanyFileName");
                if (cfn == null)
                {
                    cfn = "";
                }
                // A failed password lookup does not skip the row: the update still runs with an
                // empty password and the error text goes to the status label.
                try
                {
                    password = pwMgr.getPassword(appName, true);
                    if (password.Length > 0)
                    {
                        // When a password is stored, column 6 shows a fixed placeholder text
                        // instead of the password itself.
                        gridControl1[row, 6].Text = "BOGUSBOO";
                    }
                }
                catch (Exception ex)
                {
                    password = "";
                    lblstatus.Text = ex.Message;
                }
                slog("btnUpdate_Click()", "updateWS() for application = '" + appName + "' has STARTED");
                lblcurrUpd.Text = "Updating " + appName;
                lblcurrUpd.Text = lblcurrUpd.Text + " (" + updatedCount.ToString() + " of " + appCount.ToString() + ")";
                // Refresh forces the label to paint now, since updateWS blocks this thread and no
                // normal repaint would happen until the loop ends.
                lblcurrUpd.Refresh();
                bool success = updateWS(appName, appId, appUrl, userName, password, qbType, style, ownerId);
                // On the last selected row the bar is set to exactly 100 rather than computed, so
                // rounding cannot leave it short.
                if (updatedCount >= appCount)
                {
                    totalProgStatus.Value = 100;
                    totalProgStatus.Refresh();
                    lblcurrUpd.Text = lblcurrUpd.Text + " (" + appCount.ToString() + " of " + appCount.ToString() + ")";
                }
                else
                {
                    // Example: 2 of 4 gives 2/4f*100 = 50.
                    totalProgStatus.Value = Convert.ToInt32(updatedCount / appCount * 100f);
                    totalProgStatus.Refresh();
                }
                if (success)
                {
                    slog("btnUpdate_Click()", "Update completed.");
                    string now = DateTime.Now.ToString();
                    // Only a successful update stamps its row with the current time and a Ready
                    // status; failed rows keep their previous status.
                    setStatusRTF(row, now, "Ready", "MSG", "");
                }
                else
                {
                    slog("btnUpdate_Click()", "Update completed with errors. See log (QWClog.txt) for details.");
                    // Names build up quoted and space separated, e.g. after two failures "'A' 'B'
                    // ", so the blank test after the loop detects any failure.
                    failedApps = failedApps + "'" + appName + "' ";
                }
                slog("btnUpdate_Click()", "updateWS() for application = '" + appName + "' has ENDED");
                // lblstatus is overwritten on each row, so after the loop it holds the last
                // application's message and the summary is appended to that.
                lblstatus.Text = "Update session for application = '" + appName + "' has ended.";
                lblcurrUpd.Text = "";
                lblcurrUpd.Refresh();
            }
            // failedApps names each selected application whose update returned false.
            if (failedApps.Trim().Length > 0)
            {
                // The fixed prefix takes up much of the 100-character limit, so with several
                // failures only the first names reach the label; the dialog and log get the full
                // text.
                failedApps = "QBWC1017: Following applications could not be updated. Applications named " + failedApps;
                if (failedApps.Length >= 100)
                {
                    lblstatus.Text = lblstatus.Text + failedApps.Substring(0, 100) + "...";
                }
                else
                {
                    lblstatus.Text = lblstatus.Text + failedApps;
                }
                lblstatus.Text = lblstatus.Text + "\r\nMake sure password has been set. Also, check log (QWCLog.txt) for more details on updates for each application.";
                Logger.getLogger().log("btnUpdate_Click()", failedApps);
                // The icon blinks only while the modal message box is open, since MessageBox.Show
                // blocks until it is dismissed.
                toggleBlinkingIcon(true);
                MessageBox.Show(this, failedApps + "\r\nMake sure password has been set.", "Loading QBWebConnector " + productVersion, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                toggleBlinkingIcon(false);
            }
            else
            {
                lblstatus.Text = lblstatus.Text + "\r\nUpdate complete.";
                Logger.getLogger().log("btnUpdate_Click()", "Update complete.");
            }
            lblstatus.Refresh();
            // The current cell moves back to the grid origin after the run.
            gridControl1.CurrentCell.MoveTo(0, 0);
        }

        /// <summary>
        /// One exchange with an application's web service: version check, authentication, a host
        /// session on the company file, then sendRequestXML / ProcessRequest / receiveResponseXML
        /// until the application is done. Returns true when the exchange ended without an error.
        /// </summary>
        private bool updateWS(string appName, string appID, string appURL, string userName, string password, string qbType, localhost.WSStyle style, string ownerID)
        {
            logParams(appName, appID, appURL, userName, password, qbType, style, ownerID);
            // A held lock means another session owns it, so this returns without touching it;
            // releasing it here would free the other session's lock.
            if (getUpdateLock())
            {
                slog("updateWS()", "Another update session is running. Application '" + appName + "' was not updated at this time.");
                setLastResult(appName, "Another update is in progress.", "Another update session is running. Try again later.", "MSG");
                return false;
            }
            // From here on each return must release the lock, directly or through a helper that
            // already did.
            setUpdateLock(true);
            setProgBarStatus(0, -1);
            setCurrentWebServiceName(appName);
            // A new proxy is built per call, pointed at the stored URL and SOAP style of this
            // application.
            localhost.WCWebService ws = new localhost.WCWebService();
            ws.Url = appURL;
            ws.Style = style;
            string wcTicket = "";
            // sessionBegun tells the outer catch whether a host session is open and needs ending;
            // it is reset after the normal end so the session is never ended twice.
            bool sessionBegun = false;
            try
            {
                // If the version check refuses, the exchange stops before authenticate is called.
                if (!do_clientVersion(ws, productVersion, appName))
                {
                    setProgBarStatus(100, -1);
                    setUpdateLock(false);
                    return false;
                }
                string[] authRet = do_authenticate(ws, userName, password, appName);
                // do_authenticate has released the lock on each of its null returns.
                if (authRet == null)
                {
                    return false;
                }
                // authRet[0] is the ticket passed to every later web service call; authRet[1] is a
                // company file name or one of the keywords that checkCFNResponse knows.
                wcTicket = authRet[0];
                setCurrentWebServiceSessionTicket(wcTicket);
                // Example: "NVU" or "BUSY" fail the check and return false; "NONE" passes the
                // check but still stops here and returns true, since no data needs exchanging; any
                // other text continues.
                if (!checkCFNResponse(authRet[1], appName) || authRet[1].ToUpper().Trim().Equals("NONE"))
                {
                    setProgBarStatus(100, -1);
                    setUpdateLock(false);
                    return authRet[1].ToUpper().Trim().Equals("NONE");
                }

                // The company file the application named, else the one stored for it.
                string companyFile = (authRet[1].Trim().Length > 0) ? authRet[1] : (cfn == null ? "" : cfn);
                // The outer loop runs until a session opens; each round makes up to maxRetries
                // attempts, and after a failed round the application is asked through
                // connectionError for another company file.
                int maxRetries = getMaxConnRetries();
                while (!sessionBegun)
                {
                    Exception lastError = null;
                    for (int attempt = 1; attempt <= maxRetries && !sessionBegun; attempt++)
                    {
                        try
                        {
                            slog("updateWS()", "Opening a session with the host (attempt " + attempt + " of " + maxRetries + "), company file = '" + companyFile + "'");
                            // The type test ignores case and surrounding spaces, so " qbfs"
                            // selects the same branch as "QBFS".
                            if (qbType.ToUpper().Trim().Equals("QBFS"))
                            {
                                // A new processor is built on each attempt and stored in the
                                // shared field so processRequest and endHostSession use the same
                                // one; setAuthFlags runs after OpenConnection2 and before
                                // BeginSession.
                                qbXMLRP = new Interop.QBXMLRP2.RequestProcessor2Class();
                                qbXMLRP.OpenConnection2(appID, appName, Interop.QBXMLRP2.QBXMLRPConnectionType.localQBD);
                                setAuthFlags(appName, qbXMLRP);
                                strTicket = qbXMLRP.BeginSession(companyFile, Interop.QBXMLRP2.QBFileMode.qbFileOpenDoNotCare);
                            }
                            if (qbType.ToUpper().Trim().Equals("QBPOS"))
                            {
                                qbPOSXMLRP = new Interop.QBPOSXMLRPLIB.RequestProcessor();
                                qbPOSXMLRP.OpenConnection(appID, appName);
                                strTicket = qbPOSXMLRP.BeginSession(companyFile);
                            }
                            // Reached only if opening did not throw; it also ends the attempt loop
                            // through its condition.
                            sessionBegun = true;
                        }
                        catch (Exception ex)
                        {
                            // Only the last attempt's exception is kept, and it is what gets
                            // reported to the application.
                            lastError = ex;
                            Logger.getLogger().log("updateWS()", "Unable to begin a session with the host: " + ex.Message);
                        }
                    }
                    if (!sessionBegun)
                    {
                        // The application receives getHRESULT's result from the last error message
                        // together with the message itself.
                        string tryAgain = do_connectionError(ws, wcTicket, getHRESULT(lastError.Message), lastError.Message, appName);
                        // do_connectionError has released the lock when the call failed.
                        if (tryAgain == null)
                        {
                            return false;
                        }
                        // Example: a reply of "" or "done" ends the update as failed; a reply
                        // "D:\b.qbw" becomes the company file and a new round of up to maxRetries
                        // attempts starts.
                        if (tryAgain.Trim().Length == 0 || tryAgain.ToUpper().Trim().Equals("DONE"))
                        {
                            slog("updateWS()", "Unable to connect to the host: " + lastError.Message);
                            setLastResult(appName, "Unable to connect to the host.", "Unable to connect to the host. " + lastError.Message, "ERR");
                            setProgBarStatus(100, -1);
                            setUpdateLock(false);
                            return false;
                        }
                        companyFile = tryAgain;
                    }
                }
                // Progress is 10 once a session is open and 20 after the host's version has been
                // found.
                setProgBarStatus(10, -1);

                string companyFileName = getCurrentCompanyFileName(qbXMLRP, qbPOSXMLRP, appName, qbType, strTicket);
                qbNationality = getQBNationality(qbXMLRP, qbPOSXMLRP, qbType, strTicket);
                // The country value from the host is stored in the registry for this application
                // as well as in the shared field sent to the application.
                setAppParameterInRegistry(appName, false, "Country", qbNationality);
                string QBVer = getQBVer(qbXMLRP, qbPOSXMLRP, appName, qbType, strTicket);
                // The HCP request is built from the host version and owner ID and processed in the
                // open session; processHCPResponseXML reduces the reply to a major and minor
                // version pair.
                string HCPResponse = processRequest(qbType, buildHCPRequestXML(qbXMLRP, qbPOSXMLRP, qbType, QBVer, ownerID));
                int[] version = processHCPResponseXML(qbXMLRP, qbPOSXMLRP, HCPResponse, qbType, qbNationality);
                qbXMLMajorVers = version[0];
                qbXMLMinorVers = version[1];
                setProgBarStatus(20, -1);

                // The host's HCP response goes with the first request only.
                bool success = true;
                // The HCP response goes out on the first sendRequestXML only; hcp is cleared right
                // after, so later calls send "".
                string hcp = HCPResponse;
                while (true)
                {
                    Logger.getLogger().log("updateWS()", "Calling sendRequestXML() with ticket=\"" + wcTicket + "\", company file=\"" + companyFileName + "\", country=\"" + qbNationality + "\", version " + qbXMLMajorVers + "." + qbXMLMinorVers);
                    string request = ws.sendRequestXML(wcTicket, hcp, companyFileName, qbNationality, qbXMLMajorVers, qbXMLMinorVers);
                    hcp = "";
                    // A null or blank request is the application's signal that it is done, and the
                    // loop ends with success still true.
                    if (request == null || request.Trim().Length == 0)
                    {
                        slog("updateWS()", "Application has no more requests.");
                        break;
                    }
                    string response = "";
                    string hresult = "";
                    string message = "";
                    // A host failure does not abort: an empty response plus the error code and
                    // message go to receiveResponseXML so the application decides what follows.
                    try
                    {
                        response = processRequest(qbType, request);
                    }
                    catch (Exception ex)
                    {
                        hresult = getHRESULT(ex.Message);
                        message = ex.Message;
                        slog("updateWS()", "The host could not process the request: " + message);
                    }
                    // percentDone steers the loop: negative means an error fetched with
                    // getLastError, 0 to 99 asks for another request, 100 or more ends the
                    // exchange.
                    int percentDone = ws.receiveResponseXML(wcTicket, response, hresult, message);
                    setDataExchanged(true);
                    Logger.getLogger().log("updateWS()", "Received from receiveResponseXML() following parameter:<percentDone=\"" + percentDone + "\">");
                    if (percentDone < 0)
                    {
                        string lastError = ws.getLastError(wcTicket);
                        slog("updateWS()", "Application reported an error: " + lastError);
                        setLastResult(appName, lastError, "Application reported an error after receiving the response: " + lastError, "ERR");
                        success = false;
                        break;
                    }
                    // Example: 50 sets the bar to 50 and loops again; 150 sets it to 100 and the
                    // check below stops the loop.
                    setProgBarStatus(Math.Min(percentDone, 100), -1);
                    if (percentDone >= 100)
                    {
                        break;
                    }
                }

                // The host session ends before closeConnection, and sessionBegun is cleared so a
                // throw from closeConnection does not end the session a second time in the catch.
                endHostSession(qbType);
                sessionBegun = false;
                string closeRet = ws.closeConnection(wcTicket);
                slog("updateWS()", "closeConnection() answered: " + closeRet);
                if (success)
                {
                    // On success the last result shows closeConnection's text, or "Ok" when it is
                    // null or blank; on failure the error result set in the loop is kept.
                    setLastResult(appName, closeRet == null || closeRet.Trim().Length == 0 ? "Ok" : closeRet, "Update completed. Application says: " + closeRet, "MSG");
                }
                setProgBarStatus(100, -1);
                setUpdateLock(false);
                return success;
            }
            catch (Exception ex)
            {
                // Any throw from the steps above lands here, including throws from web service
                // calls and host processing outside the inner catches.
                slog("updateWS()", "Error connecting to application: " + ex.Message + "\r\nMore info:\r\nStackTrace = " + ex.StackTrace);
                setLastResult(appName, "Error connecting to application.", "Error connecting to application: " + ex.Message, "ERR");
                if (sessionBegun)
                {
                    // Errors from ending the session are ignored so the lock below is still
                    // released.
                    try { endHostSession(qbType); } catch (Exception) { }
                }
                setProgBarStatus(100, -1);
                setUpdateLock(false);
                return false;
            }
        }

        /// <summary>
        /// Hands a request to the host's processor of this type and returns its answer.
        /// </summary>
        private string processRequest(string qbType, string request)
        {
            // Anything other than QBPOS, with case and surrounding spaces ignored, goes to
            // qbXMLRP, and both use the strTicket from the session updateWS opened.
            if (qbType.ToUpper().Trim().Equals("QBPOS"))
            {
                return qbPOSXMLRP.ProcessRequest(strTicket, request);
            }
            return qbXMLRP.ProcessRequest(strTicket, request);
        }

        /// <summary>
        /// Ends the host session and closes the connection that updateWS opened.
        /// </summary>
        private void endHostSession(string qbType)
        {
            // The same type rule as processRequest picks which processor to end; EndSession comes
            // before CloseConnection.
            if (qbType.ToUpper().Trim().Equals("QBPOS"))
            {
                qbPOSXMLRP.EndSession(strTicket);
                qbPOSXMLRP.CloseConnection();
            }
            else
            {
                qbXMLRP.EndSession(strTicket);
                qbXMLRP.CloseConnection();
            }
            Logger.getLogger().log("updateWS()", "Session ended and connection to the host closed.");
        }

        /// <summary>
        /// Returns whether the update may go on. A null or empty reply allows it; otherwise the
        /// reply must be "K:message" with the colon at index 1, where K of E is an error and any
        /// other letter is treated as a warning. Errors thrown by the call itself also allow it,
        /// except the format errors thrown below.
        /// </summary>
        private bool do_clientVersion(localhost.WCWebService ws, string productVersion, string appName)
        {
            bool allowUpdate = false;
            string versionRet = null;
            try
            {
                Logger.getLogger().log("updateWS()", "Calling clientVersion() with following parameter:<productVersion=\"" + productVersion + "\">");
                versionRet = ws.clientVersion(productVersion);
                Logger.getLogger().log("updateWS()", "Received from clientVersion() following parameter:<clientVersionRet=\"" + versionRet + "\">");
                if (versionRet == null || versionRet.Length == 0)
                {
                    slog("updateWS()", "This application agrees with the current version of QBWebConnector. Allowing update operation.");
                    setLastResult(appName, "Application supports QBWebConnector version.", "This application agrees with the current version of QBWebConnector. Allowing update operation.", "MSG");
                    allowUpdate = true;
                }
                else
                {
                    // These throws are caught by this method's own catch, which picks them out by
                    // their message prefix.
                    if (versionRet.Length < 3)
                    {
                        throw new Exception("Called clientVersion() but application returned following: (" + versionRet + "). This return value is not acceptable because it is less than three characters.");
                    }
                    // Example: "W:Upgrade soon" passes with kind "W" and message "Upgrade soon";
                    // "E" is too short; "ERR:x" has its colon at index 3 and is rejected.
                    if (versionRet.IndexOf(":") != 1)
                    {
                        throw new Exception("Called clientVersion() but application returned following: (" + versionRet + "). This return value is not acceptable because it needs to start with E: or W:");
                    }
                    string kind = versionRet.Substring(0, 1);
                    string message = versionRet.Substring(2);
                    // Only E, ignoring case, is an error; W and any other letter take the warning
                    // branch.
                    if (kind.ToUpper().Trim().Equals("E"))
                    {
                        string dialogText = "QBWC1037: Application sent following error message when checking version of QBWebConnector. Update aborted.\r\n\r\n<" + message + ">";
                        string logText = "QBWC1037: Application sent following error message when checking version of QBWebConnector. Update aborted. <" + message + ">";
                        string downloadHint = "Please download and install the latest QBWebConnector from http://marketplace.example";
                        slog("updateWS()", logText + ". Job ending.");
                        setLastResult(appName, "ERROR from application after version check", logText + ". Job ending.", "ERR");
                        DialogResult answer = MessageBox.Show(this, dialogText + "\r\n\r\n" + downloadHint + "\r\n\r\nWould you like to download now (QBWebConnector will exit)?", productName + " " + productVersion + " - Error message from application", MessageBoxButtons.YesNo, MessageBoxIcon.Hand);
                        // Yes opens the download page with the default handler and disposes the
                        // form; allowUpdate stays false either way, so updateWS stops.
                        if (answer == DialogResult.Yes)
                        {
                            slog("updateWS()", "User chose to go to http://marketplace.example/webconnector/ to update QBWebConnector. Update will not continue at this time. Exiting from QBWebConnector.");
                            Process.Start("http://marketplace.example/webconnector/");
                            base.Dispose();
                        }
                        else
                        {
                            slog("updateWS()", "User chose not to update QBWebConnector. Update will not continue at this time.");
                            allowUpdate = false;
                        }
                    }
                    else
                    {
                        string dialogText = "QBWC1037: Application sent following warning message when checking version of QBWebConnector.\r\n\r\n<" + message + ">";
                        string logText = "QBWC1037: Application sent following warning message when checking version of QBWebConnector. <" + message + ">";
                        string downloadHint = "Please download and install the latest QBWebConnector from http://marketplace.example";
                        slog("updateWS()", logText);
                        setLastResult(appName, "WARNING from application after version check", logText, "MSG");
                        string choices = "Select Yes to continue update operation\r\nSelect No to abort this update and download (QBWebConnector will exit) the latest version\r\nSelect Cancel to just abort this update operation";
                        DialogResult answer = MessageBox.Show(this, dialogText + "\r\n\r\n" + downloadHint + "\r\n\r\n" + choices + "\r\n\r\nDo you want to continue update operation?", productName + " " + productVersion + " - Warning message from application", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation);
                        // Yes continues the update; Cancel only aborts it; No aborts it, opens the
                        // download page and disposes the form.
                        if (answer == DialogResult.Yes)
                        {
                            slog("updateWS()", "User chose Yes to continue update operation. QBWebConnector will continue update process.");
                            allowUpdate = true;
                        }
                        if (answer == DialogResult.Cancel)
                        {
                            slog("updateWS()", "User chose Cancel to just abort the update operation. Update will not continue.");
                            allowUpdate = false;
                            setLastResult(appName, "WARNING from application after version check", logText + ". User chose to abort update operation.", "MSG");
                        }
                        if (answer == DialogResult.No)
                        {
                            slog("updateWS()", "User chose No to abort the update operation and go to http://marketplace.example/webconnector/. Update will not continue. Exiting from QBWebConnector.");
                            allowUpdate = false;
                            Process.Start("http://marketplace.example/webconnector/");
                            base.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string error = ex.Message;
                // The format errors thrown above are recognized only by this message text, so
                // changing that text would send them to the allow branch.
                if (error.IndexOf("Called clientVersion() but application returned following: (") >= 0)
                {
                    slog("updateWS()", "QBWC1046: Application sent incorrect syntax return value for clientVersion(). Error message: <" + ex.Message + ">. Update cannot continue.");
                    setLastResult(appName, "Error encountered during version check.", "QBWC1046: Application sent incorrect syntax return value for clientVersion(). Error message: <" + error + ">. Update cannot continue.", "ERR");
                    allowUpdate = false;
                }
                else
                {
                    // Any other failure of the call is taken to mean the service has no
                    // clientVersion, and the update is allowed.
                    Logger.getLogger().log("updateWS()", "Actual error received from web service for clientVersion call: <" + error + ">. For backward compatibility of all webservers, QBWC will catch all errors under app-not-supporting-clientVersion.");
                    slog("updateWS()", "This application does not contain support for clientVersion. Allowing update operation for backward compatibility.");
                    setLastResult(appName, "Application does not support QBWC versioning.", "This application does not contain support for clientVersion.  Allowing update operation for backward compatibility.", "MSG");
                    allowUpdate = true;
                }
            }
            // Repaints the form after any modal dialog before control returns to updateWS.
            this.Refresh();
            return allowUpdate;
        }

        /// <summary>
        /// Returns the authenticate reply, or null on failure or postponement, releasing the lock
        /// and setting the bar to 100 before each null. Reply positions: 0 is the ticket, 1 the
        /// company file or keyword, optional 2 a postponement in seconds, optional 3 a minimum
        /// update interval in seconds.
        /// </summary>
        private string[] do_authenticate(localhost.WCWebService ws, string userName, string password, string appName)
        {
            slog("updateWS()", "Authenticating to application.");
            slog("updateWS()", "username = " + userName);
            slog("updateWS()", "Authenticating...");
            string[] authRet = null;
            try
            {
                // The password is masked in the log; only the user name is written out.
                Logger.getLogger().log("updateWS()", "Calling authenticate() with following parameters:<userName=\"" + userName + "\"><password=<MaskedForSecurity>");
                authRet = ws.authenticate(userName, password);
                string postponeText = "";
                string minIntervalText = "";
                // Elements 2 and 3 are optional, so their log text stays "" when the reply is
                // shorter.
                if (authRet.Length >= 3)
                {
                    postponeText = authRet[2];
                }
                if (authRet.Length >= 4)
                {
                    minIntervalText = authRet[3];
                }
                Logger.getLogger().log("updateWS()", "Received from authenticate() following parameters:<authRet[0]=\"" + authRet[0].ToString() + "\"><authRet[1]=\"" + authRet[1].ToString() + "\"><authRet[2]=\"" + postponeText + "\"><authRet[3]=\"" + minIntervalText + "\">");
            }
            catch (Exception ex)
            {
                slog("updateWS()", "QBWC1012: Authentication failed due to error message: " + ex.Message + "\r\nMore info:\r\nStackTrace = " + ex.StackTrace + "\r\nSource = " + ex.Source);
                setLastResult(appName, "Authentication failed", "QBWC1012: Authentication failed due to error: " + ex.Message + " See QWCLog for more details. Remember to turn logging on.", "ERR");
                setProgBarStatus(100, -1);
                setUpdateLock(false);
                return null;
            }
            if (authRet == null)
            {
                Logger.getLogger().log("updateWS()", "Application returned null or an unrecognized value in response to authenticate() call.");
                slog("updateWS()", "QBWC1012: Authentication failed because application responded with an unexpected return value.");
                setLastResult(appName, "Authentication failed", "QBWC1012: Authentication failed because application responded with an unexpected return value.", "ERR");
                setProgBarStatus(100, -1);
                setUpdateLock(false);
                return null;
            }
            // Null entries become "" so the Trim and ToUpper calls in updateWS can run; an empty
            // element 1 means the stored company file is used.
            if (authRet[0] == null)
            {
                authRet[0] = "";
            }
            if (authRet[1] == null)
            {
                authRet[1] = "";
            }
            int postponeSeconds = 0;
            if (authRet.Length >= 3)
            {
                // Example: "300" puts a 300-second hold on the scheduled update and returns null,
                // ending this exchange; "0", "-5" or "abc" leave postponeSeconds at zero or below
                // and the update continues.
                if (IsNumeric(authRet[2]))
                {
                    postponeSeconds = Convert.ToInt32(authRet[2]);
                }
                if (postponeSeconds > 0)
                {
                    placeHoldOnScheduledUpdate(appName, postponeSeconds);
                    setLastResult(appName, "Update postponed by application.", "Update has been postponed at " + DateTime.Now + " by '" + appName + "' for next " + postponeSeconds.ToString() + " seconds", "MSG");
                    setProgBarStatus(100, -1);
                    setUpdateLock(false);
                    lblstatus.Text = "Update has been postponed at " + DateTime.Now + " by '" + appName + "' for next " + postponeSeconds.ToString() + " seconds";
                    slog("updateWS()", "Update has been postponed at " + DateTime.Now + " by '" + appName + "' for next " + postponeSeconds.ToString() + " seconds");
                    return null;
                }
            }
            int minIntervalSeconds = 0;
            // A positive minimum interval is stored for the application and the schedule is
            // rechecked against it by validateRunEveryNSeconds, but the update still goes on.
            if (authRet.Length >= 4)
            {
                if (IsNumeric(authRet[3]))
                {
                    minIntervalSeconds = Convert.ToInt32(authRet[3]);
                }
                if (minIntervalSeconds > 0)
                {
                    slog("updateWS()", "Application '" + appName + "' sent a minimum allowable value (in seconds) for update frequency =" + minIntervalSeconds.ToString() + " seconds");
                    setMinIntervalInSeconds(appName, minIntervalSeconds.ToString());
                    validateRunEveryNSeconds(appName, false);
                }
            }
            slog("updateWS()", "Done.");
            setProgBarStatus(-1, 3);
            this.Refresh();
            return authRet;
        }

        /// <summary>
        /// Returns true for "NONE" (no data to exchange) and for any other text, including a file
        /// name or "", and false for "NVU" and "BUSY"; case and surrounding spaces are ignored. The
        /// caller treats NONE as a stop even though it returns true.
        /// </summary>
        private bool checkCFNResponse(string companyFileName, string appName)
        {
            bool proceed = false;
            if (companyFileName.ToUpper().Trim().Equals("NONE"))
            {
                slog("updateWS()", "No data to exchange for this application. Job ending.");
                setLastResult(appName, "No data exchange required", "No data to exchange for this application. Job ending.", "MSG");
                proceed = true;
            }
            else if (companyFileName.ToUpper().Trim().Equals("NVU"))
            {
                slog("updateWS()", appName + ": Not a valid username and password. Job ending.");
                setLastResult(appName, "Invalid username/password", "QBWC1040: Web connector did not provide a valid username and/or password. Job ending.", "ERR");
                proceed = false;
            }
            else if (companyFileName.ToUpper().Trim().Equals("BUSY"))
            {
                slog("updateWS()", "Application is busy to respond. Try again later.");
                setLastResult(appName, "Application is busy. Try again later.", "Application is too busy to respond. Update could not complete. Try again later.", "MSG");
                proceed = false;
            }
            else
            {
                proceed = true;
            }
            return proceed;
        }

        /// <summary>
        /// Reports a failed host connection and returns the application's reply, with null turned
        /// into "", so null comes back only when the call itself throws; in that case the lock is
        /// already released and the bar set to 100, and the caller must simply return.
        /// </summary>
        private string do_connectionError(localhost.WCWebService ws, string wcTicket, string hresult, string connErrorMsg, string appName)
        {
            string tryAgain = null;
            try
            {
                Logger.getLogger().log("updateWS()", "Called connectionError() with following parameters:<wcTicket=\"" + wcTicket + "\"><hresult=\"" + hresult + "\"><message=\"" + connErrorMsg + "\">");
                tryAgain = ws.connectionError(wcTicket, hresult, connErrorMsg);
                Logger.getLogger().log("updateWS()", "Received from connectionError() following parameters:<tryAgain=\"" + tryAgain + "\">");
                if (tryAgain == null)
                {
                    tryAgain = "";
                }
            }
            catch (Exception ex)
            {
                slog("updateWS()", "QBWC1045: Application failed to respond to connectionError call: " + ex.Message + "\r\nMore info:\r\nStackTrace = " + ex.StackTrace + "\r\nSource = " + ex.Source);
                setLastResult(appName, "Application failed to respond to connectionError call", "QBWC1045: Application failed to respond to connectionError call due to error message: " + ex.Message + " See QWCLog for more details. Remember to turn logging on.", "ERR");
                setProgBarStatus(100, -1);
                setUpdateLock(false);
                tryAgain = null;
            }
            return tryAgain;
        }
    }
}
