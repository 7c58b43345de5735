/*
 * Registers a web-service application described by a parsed QWC file. AddToRegistry first writes
 * the application's settings to the registry. It then calls setQBNationality, which opens a
 * QuickBooks or point-of-sale session and records the company file name and country. Next it asks
 * findFileIDinQB whether the owner ID is already defined in the company file, and registers it
 * when it is absent. The request processors, the ticket strTicket, the flag booSessionBegun and
 * the file name cfn are form fields shared by these methods, so setQBNationality must succeed and
 * leave its session open before findFileIDinQB runs. When the country lookup fails or an exception
 * escapes, the application entry is removed from the registry again.
 */
using System;
using System.Text;
using System.Web.Services.Protocols;
using System.Security;
using System.Security.Cryptography;
using Syncfusion.Windows.Forms.Tools;
using Interop.QBXMLRP2;
using Interop.QBPOSXMLRPLIB;
using System.Xml;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Windows.Forms;

namespace QBWebConnector
{
    public partial class QBWebConnector : System.Windows.Forms.Form
    {
        // function to add the property to registry
        public bool AddToRegistry(QWCReader QWC)
        {
            // Returns true only when the country lookup succeeds and every later step finishes
            // without throwing. The catch path always returns false, because retVal becomes true
            // only just before the success return.
            this.Refresh();
            bool retVal = false;

            try
            {
                Logger.getLogger().log("AddToRegistry(string fileName)", "Opened application QWC file.");
                lblstatus.Text = "Opened application QWC file.";
                // Each status change is followed by Refresh so the label repaints while this
                // method runs its long synchronous work on the form's thread.
                lblstatus.Refresh();

                // increment current progress
                progBarStatus.Value = 20;
                progBarStatus.Refresh();

                // check if the registry key for this web service exists
                // if yes it updates it
                string[] apps = getAppNamesFromRegistry(false);
                // Both branches below write AppName and end with foundApp set to true, so an
                // existing entry of the same name is overwritten rather than duplicated, and
                // setParametersInRegistry always receives true.
                bool foundApp = false;
                // Names are compared with Equals, so the match is exact and case-sensitive; for
                // example, "MyApp" and "myapp" count as different applications.
                for (int i = 0; i < apps.Length; i++)
                {
                    if (apps[i].Equals(QWC.AppName))
                    {
                        Logger.getLogger().log("AddToRegistry()", "This webservice exists in registry. Overwriting with app data from QWC.");
                        lblstatus.Text = "This webservice exists in registry. Overwriting with app data from QWC.";
                        lblstatus.Refresh();

                        setAppParameterInRegistry(QWC.AppName, false, "AppName", QWC.AppName);
                        foundApp = true;
                        break;
                    }
                }

                // if not creates a key for it
                if (foundApp == false)
                {
                    Logger.getLogger().log("AddToRegistry()", "Creating registry key for application " + QWC.AppName);
                    lblstatus.Text = "Creating registry key for application " + QWC.AppName;
                    lblstatus.Refresh();

                    setAppParameterInRegistry(QWC.AppName, false, "AppName", QWC.AppName);
                    foundApp = true;
                }

                Logger.getLogger().log("AddToRegistry()", "Application name = " + QWC.AppName);
                lblstatus.Text = "Application name = " + QWC.AppName;
                lblstatus.Refresh();

                // increment current progress
                progBarStatus.Value = 25;
                this.Refresh();

                // set the values in the registry
                setParametersInRegistry(foundApp, QWC);
                this.Refresh();

                // add default company file for second run onwards
                cfn = "";
                // cfn is the shared field that setQBNationality overwrites with the company file
                // name read back from its session. On success that session is also left open for
                // findFileIDinQB, which uses the same ticket.
                bool nationality = setQBNationality(QWC.AppName, QWC.AppID, QWC.QBType, cfn);
                this.Refresh();

                // False means no connection or session could be made, even after the one retry
                // offered to the user, so the else branch drops the registry entry and nothing is
                // queried in the company file.
                if (nationality == true)
                {
                    // check if the FileID and OwnerID exist
                    int fileIDexists = 1;

                    Logger.getLogger().log("AddToRegistry()", "Querying company file to find if owner/file id exists.");
                    lblstatus.Text = "Querying company file to find if owner/file id exists.";
                    lblstatus.Refresh();

                    // findFileIDinQB returns 0 when the owner ID is already defined, 1 when it is
                    // absent, and -1 for any other status or an exception. Only 1 leads to
                    // registration, so -1 is handled like 0 and the add still goes on to report
                    // success.
                    fileIDexists = findFileIDinQB(QWC.AppID, QWC.AppName, QWC.OwnerID, QWC.FileID, cfn, QWC.QBType);
                    this.Refresh();

                    if (fileIDexists == 1)
                    {
                        Logger.getLogger().log("AddToRegistry()", "Owner/file id did not exist. Creating new id in company file");
                        lblstatus.Text = "Owner/file id did not exist. Creating new id in company file";
                        lblstatus.Refresh();

                        // register the file id & owner id
                        bool regisFileIDretVal = registerFileIDinQB(QWC.AppID, QWC.AppName, QWC.OwnerID, QWC.FileID, cfn, QWC.QBType);
                        this.Refresh();
                        // A failed registration is only logged and shown; it neither changes
                        // retVal nor removes the application from the registry.
                        if (regisFileIDretVal == false)
                        {
                            Logger.getLogger().log("AddToRegistry()", "Unable to add OwnerID and FileID to company file for this Application");
                            lblstatus.Text = "Unable to add OwnerID and FileID to company file for this Application";
                            lblstatus.Refresh();
                        }
                        else
                        {
                            Logger.getLogger().log("AddToRegistry()", "Registered the owner and file ID to company file successfully.");
                            lblstatus.Text = "Registered the owner and file ID to company file successfully.";
                            lblstatus.Refresh();
                        }
                    }

                    // This runs whether or not an owner ID was registered, and before any polling
                    // values are written below.
                    scheduledKeyCreatedInRegistry();

                    // if runEvery is defined, configure polling for the QWC
                    if (QWC.RunEvery != null)
                    {
                        // RunEvery is treated as seconds and added to the epoch-second clock; a
                        // non-numeric value throws here and the outer catch removes the
                        // application. Example: RunEvery "600" at currentTime 1000000 stores
                        // LastRun 1000000, NextRun 1000600, and 600 as both IntervalInSeconds and
                        // DefaultInterval.
                        int interval = Convert.ToInt32(QWC.RunEvery);
                        int currentTime = secondSinceEpoc(DateTime.Now);
                        int nextTime = currentTime + interval;

                        // set registry parameters
                        setAppParameterInRegistry(QWC.AppName, true, "LastRun", currentTime.ToString());
                        // These polling values are written with true as the second argument,
                        // unlike the AppName, CompanyFileName and Country writes, which pass
                        // false.
                        setAppParameterInRegistry(QWC.AppName, true, "NextRun", nextTime.ToString());
                        setAppParameterInRegistry(QWC.AppName, true, "IntervalInSeconds", interval.ToString());
                        setAppParameterInRegistry(QWC.AppName, true, "DefaultInterval", interval.ToString());
                        setAppParameterInRegistry(QWC.AppName, true, "Enabled", "true");
                    }

                    // increment current progress
                    progBarStatus.Value = 85;
                    progBarStatus.Refresh();
                    this.Refresh();

                    lblcurrUpd.Text = "";
                    lblcurrUpd.Refresh();

                    Logger.getLogger().log("AddToRegistry()", "Application " + QWC.AppName + " has been added to registry.");
                    lblstatus.Text = "Application " + QWC.AppName + " has been added to registry.";
                    lblstatus.Refresh();

                    // increment current progress
                    progBarStatus.Value = 100;

                    Logger.getLogger().log("AddToRegistry()", "Application " + QWC.AppName + " has been added.");

                    // reset progress
                    progBarStatus.Value = 0;
                    retVal = true;
                }
                else
                {
                    // The entry created at the start of this method is removed again through
                    // removeAppFromRegistry before false is returned.
                    string st = "Application " + QWC.AppName + " was not registered. Could not determine country version of the QuickBooks. Please make sure QuickBooks is running.";
                    Logger.getLogger().log("AddToRegistry()", st);
                    lblstatus.Text = st;
                    lblstatus.Refresh();

                    // since the application did not get registered, remove it from registry
                    removeAppFromRegistry(QWC.AppName);

                    // reset progress
                    progBarStatus.Value = 0;
                    progBarStatus.Refresh();                    

                    retVal = false;
                }

                return retVal;
            }
            catch (System.Exception exc)
            {
                // Exceptions from the registry, session, parsing or RunEvery steps all end here;
                // the user sees QBWC1039, the entry is removed and false is returned.
                Logger.getLogger().log("AddToRegistry()", "QBWC1039: There was a problem adding the application to registry. Check QWCLog.txt for details." + exc.Message + Environment.NewLine + exc.StackTrace);

                // The icon blinks only while the modal message box is open, since Show blocks
                // until the user closes it.
                toggleBlinkingIcon(true);
                MessageBox.Show(this, "QBWC1039: There was a problem adding the application. Check QWCLog.txt for details. If you do not have QuickBooks installed on this system, you would need to install it before running web connector.", productName + " " + productVersion + " - Error message", MessageBoxButtons.OK, MessageBoxIcon.Error);
                toggleBlinkingIcon(false);

                // since the application did not get registered, remove it from registry
                removeAppFromRegistry(QWC.AppName);

                // reset progress
                progBarStatus.Value = 0;
                progBarStatus.Refresh();
                return retVal;
            }
        }

        // function that sets the country (nationality) version for QuickBooks
        public bool setQBNationality(string appName, string appID, string qbType, string cfname)
        {
            // initialize class
            if (qbType.ToUpper().Trim().Equals("QBFS"))
            {
                // Each call replaces the shared processor field for its type. qbType is trimmed
                // and upper-cased at every test, so " qbfs" selects the same branch as "QBFS".
                qbXMLRP = new Interop.QBXMLRP2.RequestProcessor2Class();
            }
            if (qbType.ToUpper().Trim().Equals("QBPOS"))
            {
                qbPOSXMLRP = new Interop.QBPOSXMLRPLIB.RequestProcessor();
            }            

            // connOpened and sessionBegun record how far the first attempt got. The retry below
            // repeats only the steps not yet done, and the failure cleanup ends or closes only
            // what was actually begun or opened. On success the connection and session stay open,
            // leaving strTicket and booSessionBegun for findFileIDinQB and cfn for AddToRegistry.
            bool connOpened = false;
            bool sessionBegun = false;
            try
            {
                // open the QB connection
                if (qbType.ToUpper().Trim().Equals("QBFS"))
                {
                    qbXMLRP.OpenConnection2(appID, appName, Interop.QBXMLRP2.QBXMLRPConnectionType.localQBD);
                }
                if (qbType.ToUpper().Trim().Equals("QBPOS"))
                {
                    qbPOSXMLRP.OpenConnection(appID, appName);
                }
                // The flag is set only after the open call returns, so an exception from
                // OpenConnection2 or OpenConnection leaves it false and the retry opens again.
                connOpened = true;

                Logger.getLogger().log("setQBNationality()", "Opened connection to QuickBooks.");
                lblstatus.Text = "Opennd connection to QuickBooks.";

                // begin a session (ticket)
                if (qbType.ToUpper().Trim().Equals("QBFS"))
                {
                    // setAuthFlags runs before every QBFS BeginSession, both here and in the
                    // retry.
                    setAuthFlags(appName, qbXMLRP);
                    strTicket = qbXMLRP.BeginSession(cfname, Interop.QBXMLRP2.QBFileMode.qbFileOpenDoNotCare);
                }
                if (qbType.ToUpper().Trim().Equals("QBPOS"))
                {
                    strTicket = qbPOSXMLRP.BeginSession(cfname);
                }
                // booSessionBegun is the shared flag that findFileIDinQB's catch checks before
                // ending a session; sessionBegun is the local copy that drives this method's retry
                // and cleanup.
                booSessionBegun = true;
                sessionBegun = true;
                Logger.getLogger().log("setQBNationality()", "Session to QuickBooks has started.");
                lblstatus.Text = "Session to QuickBooks has started.";
                lblstatus.Refresh();

                // get the current company file name
                cfname = getCurrentCompanyFileName(qbXMLRP, qbPOSXMLRP, appName, qbType, strTicket);
                setAppParameterInRegistry(appName, false, "CompanyFileName", cfname);
                cfn = cfname;

                // get the current qb nationality
                qbNationality = getQBNationality(qbXMLRP, qbPOSXMLRP, qbType, strTicket);
                setAppParameterInRegistry(appName, false, "Country", qbNationality);

                return (true);
            }
            catch (System.Exception exc)
            {
                // Two known session messages are matched by substring and replaced with short
                // hints; any other message is shown unchanged.
                string message = exc.Message;
                if (message.IndexOf("If QuickBooks is not running, a call to the \"BeginSession\" method must include the name of the QuickBooks company data file.") >= 0)
                {
                    message = "QuickBooks is not running, please start it.";
                }
                else if (message.IndexOf("If the QuickBooks company data file is not open, a call to the \"BeginSession\" method must include the name of the data file.") >= 0)
                {
                    message = "Please make sure a company file is open and no modal dialog box is open.";
                }
                // Retry leads to exactly one more attempt, because a second failure ends in the
                // inner catch; Cancel goes to the else branch below.
                DialogResult result = MessageBox.Show(this, "QBWC1007: An error occured when connecting to QuickBooks." + Environment.NewLine + Environment.NewLine + message + Environment.NewLine + Environment.NewLine + "Please fix the problem and click Retry to try again.", productName + " " + productVersion + " - Error message", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                lblstatus.Text = "QBWC1007: An error occured when connecting to QuickBooks." + Environment.NewLine + message + Environment.NewLine + "Please fix the problem and click Retry to try again.";
                lblstatus.Refresh();
                if (result == DialogResult.Retry)
                {
                    try
                    {
                        Logger.getLogger().log("setQBNationality()", "Trying to begin session again");
                        lblstatus.Text = "Trying to begin session again";
                        lblstatus.Refresh();

                        // A first failure at opening the connection leaves none to begin on.
                        if (!connOpened && qbType.ToUpper().Trim().Equals("QBFS"))
                            qbXMLRP.OpenConnection2(appID, appName, Interop.QBXMLRP2.QBXMLRPConnectionType.localQBD);
                        if (!connOpened && qbType.ToUpper().Trim().Equals("QBPOS"))
                            qbPOSXMLRP.OpenConnection(appID, appName);
                        // After this point the flag is true, so if a later step of the retry
                        // fails, the inner cleanup closes the connection.
                        connOpened = true;

                        // A session begun before the first failure is used again, not begun twice.
                        if (!sessionBegun && qbType.ToUpper().Trim().Equals("QBFS"))
                        {
                            setAuthFlags(appName, qbXMLRP);
                            strTicket = qbXMLRP.BeginSession(cfn, Interop.QBXMLRP2.QBFileMode.qbFileOpenDoNotCare);
                        }
                        if (!sessionBegun && qbType.ToUpper().Trim().Equals("QBPOS"))
                        {
                            strTicket = qbPOSXMLRP.BeginSession(cfname);
                        }

                        // Example: if the first attempt failed inside getCurrentCompanyFileName,
                        // both flags are already true, so the retry skips the open and begin steps
                        // and only repeats the two queries on the existing ticket.
                        booSessionBegun = true;
                        sessionBegun = true;

                        // get the current company file name
                        cfname = getCurrentCompanyFileName(qbXMLRP, qbPOSXMLRP, appName, qbType, strTicket);
                        setAppParameterInRegistry(appName, false, "CompanyFileName", cfname);
                        cfn = cfname;
                        
                        // get the current qb nationality
                        qbNationality = getQBNationality(qbXMLRP, qbPOSXMLRP, qbType, strTicket);
                        setAppParameterInRegistry(appName, false, "Country", qbNationality);

                        return (true);
                    }
                    catch (System.Exception comexc)
                    {
                        // A second failure is mapped to the same hints, then reported as QBWC1008
                        // in the log, the label and a warning box.
                        string msg = comexc.Message;
                        if (msg.IndexOf("If QuickBooks is not running, a call to the \"BeginSession\" method must include the name of the QuickBooks company data file.") >= 0)
                        {
                            msg = "QuickBooks is not running, please start it.";
                        }
                        else if (msg.IndexOf("If the QuickBooks company data file is not open, a call to the \"BeginSession\" method must include the name of the data file.") >= 0)
                        {
                            msg = "Please make sure a company file is open and no modal dialog box is open.";
                        }

                        Logger.getLogger().log("setQBNationality()", "QBWC1008: Unable to connect to QuickBooks. Task could not be completed." + Environment.NewLine + Environment.NewLine + "Reason:" + Environment.NewLine + msg);
                        lblstatus.Text = "QBWC1008: Unable to connect to QuickBooks. Task could not be completed. Reason:" + Environment.NewLine + msg;
                        lblstatus.Refresh();
                        MessageBox.Show(this, "QBWC1008: Unable to connect to QuickBooks. Task could not be completed." + Environment.NewLine + Environment.NewLine + "Reason:" + Environment.NewLine + msg, productName + " " + productVersion + " - Error message", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        cfn = cfname; // resets cfn which was set to the real cmpfile name if running for the second time
                        // The session is ended before the connection is closed, and each happens
                        // only when its flag shows it was begun or opened.
                        if (sessionBegun && qbType.ToUpper().Trim().Equals("QBFS"))
                            qbXMLRP.EndSession(strTicket);
                        if (sessionBegun && qbType.ToUpper().Trim().Equals("QBPOS"))
                            qbPOSXMLRP.EndSession(strTicket);
                        if (connOpened && qbType.ToUpper().Trim().Equals("QBFS"))
                            qbXMLRP.CloseConnection();
                        if (connOpened && qbType.ToUpper().Trim().Equals("QBPOS"))
                            qbPOSXMLRP.CloseConnection();
                        return (false);
                    }
                }
                else
                {
                    // Cancel takes the same cleanup as a failed retry, is reported as QBWC1009,
                    // and also returns false.
                    Logger.getLogger().log("setQBNationality()", "QBWC1009: Unable to connect to QuickBooks. Task could not be completed." + Environment.NewLine + Environment.NewLine + "Reason:" + Environment.NewLine + message);
                lblstatus.Text = "QBWC1009: Unable to connect to QuickBooks. Task could not be completed. Reason:" + Environment.NewLine + message;
                lblstatus.Refresh();
                MessageBox.Show(this, "QBWC1009: Unable to connect to QuickBooks. Task could not be completed." + Environment.NewLine + Environment.NewLine + "Reason:" + Environment.NewLine + message, productName + " " + productVersion + " - Error message", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                cfn = cfname; // resets cfn which was set to the real cmpfile name if running for the second time
                if (sessionBegun && qbType.ToUpper().Trim().Equals("QBFS"))
                    qbXMLRP.EndSession(strTicket);
                if (sessionBegun && qbType.ToUpper().Trim().Equals("QBPOS"))
                    qbPOSXMLRP.EndSession(strTicket);
                if (connOpened && qbType.ToUpper().Trim().Equals("QBFS"))
                    qbXMLRP.CloseConnection();
                if (connOpened && qbType.ToUpper().Trim().Equals("QBPOS"))
                    qbPOSXMLRP.CloseConnection();
                return (false);
                }
            }                       
        }

        private string BuildDataExtDefQueryRqXML(string qbType, string QBVer, string ownerID)
        {
            // Builds a DataExtDefQueryRq asking for the definitions owned by ownerID. For QBFS
            // with QBVer "CA7.0" and owner X the result is <?xml version="1.0"?><?qbxml
            // version="CA7.0"?><QBXML><QBXMLMsgsRq onError="stopOnError"><DataExtDefQueryRq
            // requestID="1"><OwnerID>X</OwnerID></DataExtDefQueryRq></QBXMLMsgsRq></QBXML>. Any
            // other qbType returns an empty string.
            string xmlOUT = "";

            if (qbType.ToUpper().Trim().Equals("QBFS"))
            {
                XmlDocument myDoc = new XmlDocument();

                // XmlDocument accepts a declaration only as its first node, so it is appended
                // before the instruction and the root.
                XmlNode declarationNode = myDoc.CreateXmlDeclaration("1.0", null, null);
                myDoc.AppendChild(declarationNode);
                // The quote characters are concatenated around QBVer, giving the instruction text
                // version="CA7.0".
                XmlNode instructionNode = myDoc.CreateProcessingInstruction("qbxml", "version=" + '\"' + QBVer + '\"');
                myDoc.AppendChild(instructionNode);

                System.Xml.XmlElement qbXML = myDoc.CreateElement("QBXML");
                myDoc.AppendChild(qbXML);
                System.Xml.XmlElement qbXMLMsgsRq = myDoc.CreateElement("QBXMLMsgsRq");
                qbXML.AppendChild(qbXMLMsgsRq);
                qbXMLMsgsRq.SetAttribute("onError", "stopOnError");

                System.Xml.XmlElement dataExtDefQueryRq = myDoc.CreateElement("DataExtDefQueryRq");
                qbXMLMsgsRq.AppendChild(dataExtDefQueryRq);
                dataExtDefQueryRq.SetAttribute("requestID", "1");

                System.Xml.XmlElement xmlownerID = myDoc.CreateElement("OwnerID");
                // InnerText escapes markup characters, so an ownerID containing < or & stays plain
                // text in the request.
                dataExtDefQueryRq.AppendChild(xmlownerID).InnerText = ownerID;

                xmlOUT = myDoc.OuterXml;
            }

            if (qbType.ToUpper().Trim().Equals("QBPOS"))
            {
                XmlDocument myDoc = new XmlDocument();

                XmlNode declarationNode = myDoc.CreateXmlDeclaration("1.0", null, null);
                myDoc.AppendChild(declarationNode);
                // The POS branch differs only in its qbposxml instruction and in the QBPOSXML and
                // QBPOSXMLMsgsRq element names.
                XmlNode instructionNode = myDoc.CreateProcessingInstruction("qbposxml", "version=" + '\"' + QBVer + '\"');
                myDoc.AppendChild(instructionNode);

                System.Xml.XmlElement qbPOSXML = myDoc.CreateElement("QBPOSXML");
                myDoc.AppendChild(qbPOSXML);
                System.Xml.XmlElement qbPOSXMLMsgsRq = myDoc.CreateElement("QBPOSXMLMsgsRq");
                qbPOSXML.AppendChild(qbPOSXMLMsgsRq);
                qbPOSXMLMsgsRq.SetAttribute("onError", "stopOnError");

                System.Xml.XmlElement dataExtDefQueryRq = myDoc.CreateElement("DataExtDefQueryRq");
                qbPOSXMLMsgsRq.AppendChild(dataExtDefQueryRq);
                dataExtDefQueryRq.SetAttribute("requestID", "1");

                System.Xml.XmlElement xmlownerID = myDoc.CreateElement("OwnerID");
                dataExtDefQueryRq.AppendChild(xmlownerID).InnerText = ownerID;

                xmlOUT = myDoc.OuterXml;
            }

            return (xmlOUT);
        }

        private string BuildDataExtDelRqXML(string qbType, string QBVer, string ownerID)
        {
            // Builds a DataExtDelRq naming the data extension FileID under ownerID, with OwnerID
            // and DataExtName wrapped in a DataExtDel element. Headers, version text and the empty
            // result for other qbType values are the same as in the query builder.
            string xmlOUT = "";

            if (qbType.ToUpper().Trim().Equals("QBFS"))
            {
                XmlDocument myDoc = new XmlDocument();

                XmlNode declarationNode = myDoc.CreateXmlDeclaration("1.0", null, null);
                myDoc.AppendChild(declarationNode);
                XmlNode instructionNode = myDoc.CreateProcessingInstruction("qbxml", "version=" + '\"' + QBVer + '\"');
                myDoc.AppendChild(instructionNode);

                System.Xml.XmlElement qbXML = myDoc.CreateElement("QBXML");
                myDoc.AppendChild(qbXML);
                System.Xml.XmlElement qbXMLMsgsRq = myDoc.CreateElement("QBXMLMsgsRq");
                qbXML.AppendChild(qbXMLMsgsRq);
                qbXMLMsgsRq.SetAttribute("onError", "stopOnError");

                System.Xml.XmlElement dataExtDelRq = myDoc.CreateElement("DataExtDelRq");
                qbXMLMsgsRq.AppendChild(dataExtDelRq);
                System.Xml.XmlElement dataExtDel = myDoc.CreateElement("DataExtDel");
                dataExtDelRq.AppendChild(dataExtDel);
                // Setting the attribute after appending the child still yields <DataExtDelRq
                // requestID="1"><DataExtDel>..., because attributes and children are kept apart.
                dataExtDelRq.SetAttribute("requestID", "1");

                System.Xml.XmlElement xmlownerID = myDoc.CreateElement("OwnerID");
                dataExtDel.AppendChild(xmlownerID).InnerText = ownerID;
                System.Xml.XmlElement dataExtName = myDoc.CreateElement("DataExtName");
                dataExtDel.AppendChild(dataExtName).InnerText = "FileID";

                xmlOUT = myDoc.OuterXml;
            }

            if (qbType.ToUpper().Trim().Equals("QBPOS"))
            {
                XmlDocument myDoc = new XmlDocument();

                XmlNode declarationNode = myDoc.CreateXmlDeclaration("1.0", null, null);
                myDoc.AppendChild(declarationNode);
                XmlNode instructionNode = myDoc.CreateProcessingInstruction("qbposxml", "version=" + '\"' + QBVer + '\"');
                myDoc.AppendChild(instructionNode);

                System.Xml.XmlElement qbPOSXML = myDoc.CreateElement("QBPOSXML");
                myDoc.AppendChild(qbPOSXML);
                System.Xml.XmlElement qbPOSXMLMsgsRq = myDoc.CreateElement("QBPOSXMLMsgsRq");
                qbPOSXML.AppendChild(qbPOSXMLMsgsRq);
                qbPOSXMLMsgsRq.SetAttribute("onError", "stopOnError");

                System.Xml.XmlElement dataExtDelRq = myDoc.CreateElement("DataExtDelRq");
                qbPOSXMLMsgsRq.AppendChild(dataExtDelRq);
                System.Xml.XmlElement dataExtDel = myDoc.CreateElement("DataExtDel");
                dataExtDelRq.AppendChild(dataExtDel);
                dataExtDelRq.SetAttribute("requestID", "1");

                System.Xml.XmlElement xmlownerID = myDoc.CreateElement("OwnerID");
                dataExtDel.AppendChild(xmlownerID).InnerText = ownerID;
                System.Xml.XmlElement dataExtName = myDoc.CreateElement("DataExtName");
                dataExtDel.AppendChild(dataExtName).InnerText = "FileID";

                xmlOUT = myDoc.OuterXml;
            }

            return (xmlOUT);
        }

        private string[] ParseDataExtDefQueryRsXMLGetStatusCode(string qbType, string output)
        {
            // Slots 0 to 2 hold statusCode, statusSeverity and statusMessage. They stay null
            // unless exactly one DataExtDefQueryRs element is found, and an unknown qbType returns
            // all nulls without parsing.
            string[] arrOut = new string[3];

            XmlNodeList DataExtDefQueryRsNodeList = null;

            if (qbType.ToUpper().Trim().Equals("QBFS"))
            {
                XmlDocument outputXMLDoc = new XmlDocument();
                // A null XmlResolver keeps LoadXml from fetching any external DTD or entity the
                // response refers to.
                outputXMLDoc.XmlResolver = null;
                // Malformed response text makes LoadXml throw, and that exception reaches
                // findFileIDinQB's catch.
                outputXMLDoc.LoadXml(output);

                DataExtDefQueryRsNodeList = outputXMLDoc.GetElementsByTagName("DataExtDefQueryRs");

                if (DataExtDefQueryRsNodeList.Count == 1)
                {
                    System.Xml.XmlAttributeCollection rsAttributes = DataExtDefQueryRsNodeList.Item(0).Attributes;
                    // GetNamedItem returns null for a missing attribute, so a response that lacks
                    // any of the three attributes throws here.
                    arrOut[0] = rsAttributes.GetNamedItem("statusCode").Value;
                    arrOut[1] = rsAttributes.GetNamedItem("statusSeverity").Value;
                    arrOut[2] = rsAttributes.GetNamedItem("statusMessage").Value;
                }
            }

            if (qbType.ToUpper().Trim().Equals("QBPOS"))
            {
                XmlDocument outputXMLDoc = new XmlDocument();
                outputXMLDoc.XmlResolver = null;
                outputXMLDoc.LoadXml(output);

                DataExtDefQueryRsNodeList = outputXMLDoc.GetElementsByTagName("DataExtDefQueryRs");

                if (DataExtDefQueryRsNodeList.Count == 1)
                {
                    System.Xml.XmlAttributeCollection rsAttributes = DataExtDefQueryRsNodeList.Item(0).Attributes;
                    arrOut[0] = rsAttributes.GetNamedItem("statusCode").Value;
                    arrOut[1] = rsAttributes.GetNamedItem("statusSeverity").Value;
                    arrOut[2] = rsAttributes.GetNamedItem("statusMessage").Value;
                }
            }

            return (arrOut);
        }

        private int ParseDataExtDefQueryRsXMLCheckOwnerID(string qbType, string output, string ownerID)
        {
            // Returns 0 when the first DataExtDefRet has an OwnerID equal to ownerID ignoring
            // case, after ending the session and closing the connection. It returns 1 otherwise,
            // and -1 only for a qbType that is neither QBFS nor QBPOS.
            int retVal = -1;

            if (qbType.ToUpper().Trim().Equals("QBFS"))
            {
                XmlNodeList DataExtDefQueryRsNodeList = null;

                // check if the owner IDs match. if it does not return
                XmlDocument outputXMLDoc = new XmlDocument();
                outputXMLDoc.XmlResolver = null;
                outputXMLDoc.LoadXml(output);

                DataExtDefQueryRsNodeList = outputXMLDoc.GetElementsByTagName("DataExtDefQueryRs");
                // Item(0) is null when the response has no DataExtDefQueryRs element, so reading
                // ChildNodes throws; findFileIDinQB's catch turns that into -1.
                XmlNodeList DataExtDefRetNodeList = DataExtDefQueryRsNodeList.Item(0).ChildNodes;

                // Only the first child is inspected, and only when its name is exactly
                // DataExtDefRet; an OwnerID in a later DataExtDefRet is never compared.
                if (DataExtDefRetNodeList.Count >= 1 && DataExtDefRetNodeList.Item(0).Name.Equals("DataExtDefRet"))
                {
                    // loop though nodes and compare values
                    XmlNodeList dataExtDefRetChildren = DataExtDefRetNodeList.Item(0).ChildNodes;
                    string node = null;
                    foreach (XmlNode nd in dataExtDefRetChildren)
                    {
                        node = nd.Name.ToUpper().Trim(); //gets the name of the node
                        if (node.Equals("OWNERID"))
                        {
                            string foundOwnerID = nd.InnerText;
                            // Both sides are upper-cased, so "ab12" and "AB12" count as the same
                            // owner.
                            if ((foundOwnerID.ToUpper()).Equals(ownerID.ToUpper()))
                            {
                                // The session ends before the connection closes, and
                                // booSessionBegun is cleared so that findFileIDinQB's catch does
                                // not end it again.
                                qbXMLRP.EndSession(strTicket);
                                booSessionBegun = false;
                                qbXMLRP.CloseConnection();
                                Logger.getLogger().log("findFileIDinQB()", "Session ended and connection to QuickBooks closed.");
                                lblstatus.Text = "Session ended and connection to QuickBooks closed.";
                                lblstatus.Refresh();
                                return (0);
                            }
                        }
                    }

                    // Status 0 but no matching OwnerID child under the first definition counts
                    // as "not found". This returns 1 with the session left open.
                    return (1);
                }
                else
                {
                    return (1);
                }
            }

            // The POS branch runs the same checks and cleanup against qbPOSXMLRP.
            if (qbType.ToUpper().Trim().Equals("QBPOS"))
            {
                XmlNodeList DataExtDefQueryRsNodeList = null;

                // check if the owner IDs match. if it does not return
                XmlDocument outputXMLDoc = new XmlDocument();
                outputXMLDoc.XmlResolver = null;
                outputXMLDoc.LoadXml(output);

                DataExtDefQueryRsNodeList = outputXMLDoc.GetElementsByTagName("DataExtDefQueryRs");
                XmlNodeList DataExtDefRetNodeList = DataExtDefQueryRsNodeList.Item(0).ChildNodes;

                if (DataExtDefRetNodeList.Count >= 1 && DataExtDefRetNodeList.Item(0).Name.Equals("DataExtDefRet"))
                {
                    // loop though nodes and compare values
                    XmlNodeList dataExtDefRetChildren = DataExtDefRetNodeList.Item(0).ChildNodes;
                    string node = null;
                    foreach (XmlNode nd in dataExtDefRetChildren)
                    {
                        node = nd.Name.ToUpper().Trim(); //gets the name of the node
                        if (node.Equals("OWNERID"))
                        {
                            string foundOwnerID = nd.InnerText;
                            if ((foundOwnerID.ToUpper()).Equals(ownerID.ToUpper()))
                            {
                                qbPOSXMLRP.EndSession(strTicket);
                                booSessionBegun = false;
                                qbPOSXMLRP.CloseConnection();
                                Logger.getLogger().log("findFileIDinQB()", "Session ended and connection to QuickBooks closed.");
                                lblstatus.Text = "Session ended and connection to QuickBooks closed.";
                                lblstatus.Refresh();
                                return (0);
                            }
                        }
                    }

                    return (1);
                }
                else
                {
                    return (1);
                }
            }

            return (retVal);
        }

        // function that returns the existance of the owner/file ID in quickbooks
        public int findFileIDinQB(string appID, string appName, string ownerID, string fileID, string cfn, string qbType)
        {
            // Works on the session that setQBNationality left open, through the shared strTicket
            // and processors. The result is 0 when the owner ID is defined and 1 when no matching
            // object or owner is found; in both of those cases any other outcome, -1, is produced
            // on a non-match status or an exception. The session stays open on 1 and is ended on
            // the other paths while it is recorded as begun.
            try
            {
                string QBVer = "";            
                
                if (qbType.ToUpper().Trim().Equals("QBFS"))
                {
                    // get the QB SDK version
                    QBVer = Convert.ToString(QBXMLRPLatestVersion(qbXMLRP, strTicket));
                    if (QBVer.IndexOf(".") < 0)
                    {
                        QBVer = QBVer + ".0";
                    }
                    // Country was written by setQBNationality earlier in the same add. CA and UK
                    // simply prefix the version, so "ca" with "7.0" gives "CA7.0", and any other
                    // country leaves the version unprefixed.
                    string country = getAppParameterFromRegistry(appName, false, "Country");
                    if (country.ToUpper().Trim().Equals("CA"))
                    {
                        QBVer = "CA" + QBVer;
                    }
                    if (country.ToUpper().Trim().Equals("UK"))
                    {
                        QBVer = "UK" + QBVer;
                    }
                    // For Australian files the prefix depends on the version string: "2.0"
                    // gets "OZ", and everything else gets "AU". For example, "3.0" becomes
                    // "AU3.0" and "12.0" becomes "AU12.0".
                    if (country.ToUpper().Trim().Equals("AU"))
                    {
                        if (QBVer.Equals("2.0"))
                        {
                            QBVer = "OZ" + QBVer;
                        }
                        else
                        {
                            QBVer = "AU" + QBVer;
                        }
                    }
                }

                if (qbType.ToUpper().Trim().Equals("QBPOS"))
                {
                    // Point-of-sale requests always use version 1.0 with no country prefix.
                    QBVer = "1.0";
                }

                // build the XML
                Logger.getLogger().log("findFileIDinQB()", "Latest QBXML version supported = v" + QBVer);
                lblstatus.Text = "Latest QBXML version supported = v" + QBVer;
                lblstatus.Refresh();

                string xmlIN = BuildDataExtDefQueryRqXML(qbType, QBVer, ownerID);

                Logger.getLogger().log("findFileIDinQB()", "Querying QuickBooks for existance of owner/file id");
                lblstatus.Text = "Querying QuickBooks for existance of owner/file id";
                lblstatus.Refresh();

                // extract the output from the response
                string output = "";
                if (qbType.ToUpper().Trim().Equals("QBFS"))
                {
                    output = qbXMLRP.ProcessRequest(strTicket, xmlIN);
                }
                if (qbType.ToUpper().Trim().Equals("QBPOS"))
                {
                    output = qbPOSXMLRP.ProcessRequest(strTicket, xmlIN);
                }

                int statusCode = 0;
                string statusMessage = null;
                string[] arrOut = ParseDataExtDefQueryRsXMLGetStatusCode(qbType, output);
                // Convert.ToInt32 maps a null slot to 0, so a response without exactly one
                // DataExtDefQueryRs element goes on to the owner check as if it had succeeded.
                statusCode = Convert.ToInt32(arrOut[0]);
                statusMessage = arrOut[2];

                if (statusCode == 0)
                {
                    int checkOwnerID = ParseDataExtDefQueryRsXMLCheckOwnerID(qbType, output, ownerID);
                    // The owner check gives -1 only for an unrecognised qbType, so for QBFS and
                    // QBPOS a status of 0 always returns here.
                    if (checkOwnerID > -1)
                    {
                        return (checkOwnerID);
                    }
                }

                // statusMessage is read only when statusCode is 1, which means the attributes were
                // parsed. IndexOf must be greater than zero, so the phrase has to appear after the
                // first character of the trimmed, upper-cased message.
                if (statusCode == 1 && statusMessage.ToUpper().Trim().IndexOf("DID NOT FIND A MATCHING OBJECT") > 0)
                {
                    Logger.getLogger().log("findFileIDinQB()", "Status message: " + statusMessage);
                    lblstatus.Text = "Status message: " + statusMessage;
                    lblstatus.Refresh();
                    // This path returns without ending the session or closing the connection.
                    return (1);
                }

                // close the connection and end the session
                if (qbType.ToUpper().Trim().Equals("QBFS"))
                {
                    qbXMLRP.EndSession(strTicket);
                }
                if (qbType.ToUpper().Trim().Equals("QBPOS"))
                {
                    qbPOSXMLRP.EndSession(strTicket);
                }                
                booSessionBegun = false;
                if (qbType.ToUpper().Trim().Equals("QBFS"))
                {
                    qbXMLRP.CloseConnection();
                }
                if (qbType.ToUpper().Trim().Equals("QBPOS"))
                {
                    qbPOSXMLRP.CloseConnection();
                }                

                return (-1);
            }
            catch (System.Exception exc)
            {
                // Exceptions from the version lookup, the request or the parsing land here and
                // give -1.
                Logger.getLogger().log("findFileIDinQB()", "QBWC1025: " + exc.Message + "\nExiting the application");
                lblstatus.Text = "QBWC1025: " + exc.Message + "\nExiting the application";
                lblstatus.Refresh();
                

                // close the connection and end the session
                if (booSessionBegun == true)
                {
                    if (qbType.ToUpper().Trim().Equals("QBFS"))
                    {
                        qbXMLRP.EndSession(strTicket);
                    }
                    if (qbType.ToUpper().Trim().Equals("QBPOS"))
                    {
                        qbPOSXMLRP.EndSession(strTicket);
                    }
                    
                    if (qbType.ToUpper().Trim().Equals("QBFS"))
                    {
                        qbXMLRP.CloseConnection();
                    }
                    if (qbType.ToUpper().Trim().Equals("QBPOS"))
                    {
                        qbPOSXMLRP.CloseConnection();
                    }                    
                    
                    Logger.getLogger().log("findFileIDinQB()", "Session ended and connection to QuickBooks closed.");
                    lblstatus.Text = "Session ended and connection to QuickBooks closed.";
                    lblstatus.Refresh();

                    return (-1);
                }

                // With no session recorded as begun, nothing is ended or closed here, and -1 is
                // returned directly.
                return (-1);
            }
        }
    }
}
