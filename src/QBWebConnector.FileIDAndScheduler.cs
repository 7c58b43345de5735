/*
 * Defines a FileID data extension and stores a value in it for QuickBooks (QBFS) or QuickBooks POS
 * (QBPOS), sets qbXML authorization flags from the registry, and drives scheduled web-service
 * updates. Scheduling state lives in the current user's registry under
 * Software\Intuit\<productName>\Scheduler, with one subkey per application holding Enabled,
 * IntervalInSeconds, LastRun and NextRun. Run times are stored as whole seconds since noon on 1
 * January 2000. A one-second Clock timer calls Scheduler_Tick, which makes sure the Scheduler key
 * exists and calls runScheduler whenever an application is enabled. updateThisSchedWS reads one
 * application's settings and password from the registry and hands them to updateWS.
 * registerFileIDinQB works on the existing strTicket session through the qbXMLRP or qbPOSXMLRP
 * processor, and it ends that session itself on its QBFS and QBPOS exits.
 */
using System;
using System.Text;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Web.Services.Protocols;
using Microsoft.Win32;
using System.Threading;
using QBWebConnector;
using Interop.QBXMLRP2;
using Interop.QBPOSXMLRPLIB;

using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;

namespace QBWebConnector
{ 
	public partial class QBWebConnector : System.Windows.Forms.Form
    {
        /// <summary>
        /// Sends two requests in order on the current session. The first, DataExtDefAdd, defines a
        /// 255-character string extension named FileID on the Company object under ownerID. The
        /// second, DataExtAdd, stores fileID in that extension and is sent only if the first
        /// reports statusCode 0. qbType selects the qbXML or qbPOSXML dialect and processor; it is
        /// compared after trimming and upper-casing, so " qbfs" also matches. Returns true only
        /// when both requests report statusCode 0.
        /// </summary>
        public bool registerFileIDinQB(
            String appID, 
            String appName, 
            String ownerID, 
            String fileID, 
            String cfn,
            String qbType) 
        {
            try 
            {

                String strVersion = "";

                // The version returned here goes into the processing instruction of both requests
                // this method builds, so they share one qbXML or qbPOSXML version.
                strVersion = getQBVer(qbXMLRP, qbPOSXMLRP, appName, qbType, strTicket);

                // strAdd stays empty when qbType is neither QBFS nor QBPOS. In that case no
                // request is sent, statusCode stays 0, and control falls to the else branch at the
                // end, which returns false.
                String strAdd = "";

                if (qbType.ToUpper().Trim().Equals("QBFS"))
                {
                    // Builds QBXML > QBXMLMsgsRq (onError=stopOnError) > DataExtDefAddRq
                    // (requestID 1) > DataExtDefAdd with OwnerID, DataExtName FileID, DataExtType
                    // STR255TYPE and AssignToObject Company.
                    XmlDocument doc = new XmlDocument();
                    doc.AppendChild(doc.CreateXmlDeclaration("1.0", null, null));
                    doc.AppendChild(doc.CreateProcessingInstruction("qbxml", "version=\"" + strVersion + "\""));
                    XmlElement outerXmlElement = doc.CreateElement("QBXML");
                    doc.AppendChild(outerXmlElement);
                    XmlElement QBXMLMsgsRqElement = doc.CreateElement("QBXMLMsgsRq");
                    outerXmlElement.AppendChild(QBXMLMsgsRqElement);
                    QBXMLMsgsRqElement.SetAttribute("onError", "stopOnError");
                    XmlElement DataExtDefAddRqElement = doc.CreateElement("DataExtDefAddRq");
                    QBXMLMsgsRqElement.AppendChild(DataExtDefAddRqElement);
                    DataExtDefAddRqElement.SetAttribute("requestID", "1");
                    XmlElement DataExtDefAddElement = doc.CreateElement("DataExtDefAdd");
                    DataExtDefAddRqElement.AppendChild(DataExtDefAddElement);
                    DataExtDefAddElement.AppendChild(doc.CreateElement("OwnerID")).InnerText = ownerID;
                    DataExtDefAddElement.AppendChild(doc.CreateElement("DataExtName")).InnerText = "FileID";
                    DataExtDefAddElement.AppendChild(doc.CreateElement("DataExtType")).InnerText = "STR255TYPE";
                    DataExtDefAddElement.AppendChild(doc.CreateElement("AssignToObject")).InnerText = "Company";

                    strAdd = doc.OuterXml;
                }

                if (qbType.ToUpper().Trim().Equals("QBPOS"))
                {
                    // Same definition request in the POS dialect. Only the processing-instruction
                    // name and the root and message-set element names differ from the QBFS block
                    // above.
                    XmlDocument doc = new XmlDocument();
                    doc.AppendChild(doc.CreateXmlDeclaration("1.0", null, null));
                    doc.AppendChild(doc.CreateProcessingInstruction("qbposxml", "version=\"" + strVersion + "\""));
                    XmlElement outerXmlElement = doc.CreateElement("QBPOSXML");
                    doc.AppendChild(outerXmlElement);
                    XmlElement QBPOSXMLMsgsRqElement = doc.CreateElement("QBPOSXMLMsgsRq");
                    outerXmlElement.AppendChild(QBPOSXMLMsgsRqElement);
                    QBPOSXMLMsgsRqElement.SetAttribute("onError", "stopOnError");
                    XmlElement DataExtDefAddRqElement = doc.CreateElement("DataExtDefAddRq");
                    QBPOSXMLMsgsRqElement.AppendChild(DataExtDefAddRqElement);
                    DataExtDefAddRqElement.SetAttribute("requestID", "1");
                    XmlElement DataExtDefAddElement = doc.CreateElement("DataExtDefAdd");
                    DataExtDefAddRqElement.AppendChild(DataExtDefAddElement);
                    DataExtDefAddElement.AppendChild(doc.CreateElement("OwnerID")).InnerText = ownerID;
                    DataExtDefAddElement.AppendChild(doc.CreateElement("DataExtName")).InnerText = "FileID";
                    DataExtDefAddElement.AppendChild(doc.CreateElement("DataExtType")).InnerText = "STR255TYPE";
                    DataExtDefAddElement.AppendChild(doc.CreateElement("AssignToObject")).InnerText = "Company";

                    strAdd = doc.OuterXml;
                }
                String strResp = "";

                    // statusCode starts at 0 and is overwritten only when the response holds
                    // exactly one DataExtDefAddRs element. Its value then decides whether the
                    // second request is sent.
                    int statusCode = 0;
                    XmlNodeList oNodes = null;

                if (qbType.ToUpper().Trim().Equals("QBFS"))
                {
                    // ProcessRequest sends the XML over the session named by strTicket and returns
                    // the response as an XML string, which is loaded here to read the status
                    // attributes.
                    strResp = qbXMLRP.ProcessRequest(strTicket, strAdd);

                        XmlDocument docAdd = new XmlDocument();
                        docAdd.LoadXml(strResp);

                        oNodes = docAdd.GetElementsByTagName("DataExtDefAddRs");

                        if (oNodes.Count == 1) {
                            XmlAttributeCollection attrColl = oNodes.Item(0).Attributes;
                            // GetNamedItem returns null for a missing attribute, and
                            // Convert.ToInt32 throws on non-numeric text, so a malformed status
                            // ends up in the catch block below.
                            statusCode = Convert.ToInt32(attrColl.GetNamedItem("statusCode").Value);
                            string statusSeverity = attrColl.GetNamedItem("statusSeverity").Value;
                            string statusMessage = attrColl.GetNamedItem("statusMessage").Value;
                        }
                    }

                if (qbType.ToUpper().Trim().Equals("QBPOS"))
                {
                    strResp = qbPOSXMLRP.ProcessRequest(strTicket, strAdd);

                    XmlDocument docAdd = new XmlDocument();
                    docAdd.LoadXml(strResp);

                    oNodes = docAdd.GetElementsByTagName("DataExtDefAddRs");

                    if (oNodes.Count == 1)
                    {
                        XmlAttributeCollection attrColl = oNodes.Item(0).Attributes;
                        statusCode = Convert.ToInt32(attrColl.GetNamedItem("statusCode").Value);
                        string statusSeverity = attrColl.GetNamedItem("statusSeverity").Value;
                        string statusMessage = attrColl.GetNamedItem("statusMessage").Value;
                    }
                }
                    // Both strings are cleared so the second request is built and its response
                    // read from scratch.
                    strAdd = "";
                    strResp = "";

                // QBFS path, reached only when the definition request returned statusCode 0.
                // Builds DataExtAddRq with the same OwnerID and the FileID name, OtherDataExtType
                // Company and fileID as DataExtValue.
                if (qbType.ToUpper().Trim().Equals("QBFS") && statusCode == 0) 
                {
                    Logger.getLogger().log("registerFileIDinQB()", "Data extension has been created in QuickBooks for owner id.");

                    lblstatus.Text = "Data extension has been created in QuickBooks for owner id.";
                    lblstatus.Refresh();

                    XmlDocument doc = new XmlDocument();
                    doc.AppendChild(doc.CreateXmlDeclaration("1.0", null, null));
                    doc.AppendChild(doc.CreateProcessingInstruction("qbxml", "version=\"" + strVersion + "\""));
                    XmlElement outerXmlElement = doc.CreateElement("QBXML");
                    doc.AppendChild(outerXmlElement);
                    XmlElement QBXMLMsgsRqElement = doc.CreateElement("QBXMLMsgsRq");
                    outerXmlElement.AppendChild(QBXMLMsgsRqElement);
                    QBXMLMsgsRqElement.SetAttribute("onError", "stopOnError");
                    XmlElement DataExtAddRqElement = doc.CreateElement("DataExtAddRq");
                    QBXMLMsgsRqElement.AppendChild(DataExtAddRqElement);
                    DataExtAddRqElement.SetAttribute("requestID", "1");
                    XmlElement DataExtAddElement = doc.CreateElement("DataExtAdd");
                    DataExtAddRqElement.AppendChild(DataExtAddElement);
                    DataExtAddElement.AppendChild(doc.CreateElement("OwnerID")).InnerText = ownerID;
                    DataExtAddElement.AppendChild(doc.CreateElement("DataExtName")).InnerText = "FileID";
                    DataExtAddElement.AppendChild(doc.CreateElement("OtherDataExtType")).InnerText = "Company";
                    DataExtAddElement.AppendChild(doc.CreateElement("DataExtValue")).InnerText = fileID;

                    strAdd = doc.OuterXml;

                    // Reset so the result reflects DataExtAddRs only. As before, it stays 0 unless
                    // exactly one such element comes back.
                    statusCode = 0;
                    oNodes = null;

                    strResp = qbXMLRP.ProcessRequest(strTicket, strAdd);

                    XmlDocument docAdd = new XmlDocument();
                    docAdd.LoadXml(strResp);

                    oNodes = docAdd.GetElementsByTagName("DataExtAddRs");

                    if (oNodes.Count == 1)
                    {
                        XmlAttributeCollection attrColl = oNodes.Item(0).Attributes;
                        statusCode = Convert.ToInt32(attrColl.GetNamedItem("statusCode").Value);
                        string statusSeverity = attrColl.GetNamedItem("statusSeverity").Value;
                        string statusMessage = attrColl.GetNamedItem("statusMessage").Value;
                    }

                    // End the QB session & close the connection
                    qbXMLRP.EndSession(strTicket);
                    qbXMLRP.CloseConnection();

                    // The session has already been ended and the connection closed at this point,
                    // whatever the result, so a later request needs a new session.
                    if (statusCode == 0)
                    {
                        Logger.getLogger().log("registerFileIDinQB()", "Data extension has been created in QuickBooks for file id.");

                        lblstatus.Text = "Data extension has been created in QuickBooks for file id.";
                        lblstatus.Refresh();

                        return true;
                    }
                    else
                    {
                        Logger.getLogger().log("registerFileIDinQB()", "There was some problem adding file id.");

                        lblstatus.Text = "There was some problem adding file id.";
                        lblstatus.Refresh();

                        return false;
                    }
                } //end if (statusCode == 0)
                // POS counterpart of the block above, sending the value request through
                // qbPOSXMLRP. Its else branch is the exit for every other case: QBFS or QBPOS
                // whose definition request failed, and any unrecognized qbType.
                if (qbType.ToUpper().Trim().Equals("QBPOS") && statusCode == 0)
                {
                    Logger.getLogger().log("registerFileIDinQB()", "Data extension has been created in QuickBooks for owner id.");

                    lblstatus.Text = "Data extension has been created in QuickBooks for owner id.";
                    lblstatus.Refresh();

                    XmlDocument doc = new XmlDocument();
                    doc.AppendChild(doc.CreateXmlDeclaration("1.0", null, null));
                    doc.AppendChild(doc.CreateProcessingInstruction("qbposxml", "version=\"" + strVersion + "\""));
                    XmlElement outerXmlElement = doc.CreateElement("QBPOSXML");
                    doc.AppendChild(outerXmlElement);
                    XmlElement QBPOSXMLMsgsRqElement = doc.CreateElement("QBPOSXMLMsgsRq");
                    outerXmlElement.AppendChild(QBPOSXMLMsgsRqElement);
                    QBPOSXMLMsgsRqElement.SetAttribute("onError", "stopOnError");
                    XmlElement DataExtAddRqElement = doc.CreateElement("DataExtAddRq");
                    QBPOSXMLMsgsRqElement.AppendChild(DataExtAddRqElement);
                    DataExtAddRqElement.SetAttribute("requestID", "1");
                    XmlElement DataExtAddElement = doc.CreateElement("DataExtAdd");
                    DataExtAddRqElement.AppendChild(DataExtAddElement);
                    DataExtAddElement.AppendChild(doc.CreateElement("OwnerID")).InnerText = ownerID;
                    DataExtAddElement.AppendChild(doc.CreateElement("DataExtName")).InnerText = "FileID";
                    DataExtAddElement.AppendChild(doc.CreateElement("OtherDataExtType")).InnerText = "Company";
                    DataExtAddElement.AppendChild(doc.CreateElement("DataExtValue")).InnerText = fileID;

                    strAdd = doc.OuterXml;

                    statusCode = 0;
                    oNodes = null;

                    strResp = qbPOSXMLRP.ProcessRequest(strTicket, strAdd);

                    XmlDocument docAdd = new XmlDocument();
                    docAdd.LoadXml(strResp);

                    oNodes = docAdd.GetElementsByTagName("DataExtAddRs");

                    if (oNodes.Count == 1)
                    {
                        XmlAttributeCollection attrColl = oNodes.Item(0).Attributes;
                        statusCode = Convert.ToInt32(attrColl.GetNamedItem("statusCode").Value);
                        string statusSeverity = attrColl.GetNamedItem("statusSeverity").Value;
                        string statusMessage = attrColl.GetNamedItem("statusMessage").Value;
                    }

                    // End the QB session & close the connection
                    qbPOSXMLRP.EndSession(strTicket);
                    qbPOSXMLRP.CloseConnection();

                    if (statusCode == 0)
                    {
                        Logger.getLogger().log("registerFileIDinQB()", "Data extension has been created in QuickBooks for file id.");

                        lblstatus.Text = "Data extension has been created in QuickBooks for file id.";
                        lblstatus.Refresh();

                        return true;
                    }
                    else
                    {
                        Logger.getLogger().log("registerFileIDinQB()", "QBWC1026: There was some problem adding file id.");

                        lblstatus.Text = "QBWC1026: There was some problem adding file id.";
                        lblstatus.Refresh();

                        return false;
                    }
                } //end if (statusCode == 0)
                else
                {
                    //End the QB session & close the connection
                    booSessionBegun = false;

                    // booSessionBegun is cleared first. The qbType checks make sure only the
                    // matching processor ends its session and closes. For an unrecognized type
                    // neither does, and only the log and label are updated.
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

                    Logger.getLogger().log("registerFileIDinQB()", "Session ended and connection to QuickBooks closed.");

                    lblstatus.Text = "Session ended and connection to QuickBooks closed.";
                    lblstatus.Refresh();

                    return false;
                }
            }
            catch (Exception qbe) 
            {
                // Any exception from the version lookup, request building, sending or parsing
                // lands here. The session is ended and the connection closed only while
                // booSessionBegun is still set; false is returned on both paths.
                Logger.getLogger().log("registerFileIDinQB()", "QBWC1027: " + qbe.Message + "\nExiting the application");

                lblstatus.Text = "QBWC1027: " + qbe.Message + "\nExiting the application";

                if (booSessionBegun)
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

                    Logger.getLogger().log("registerFileIDinQB()", "Session ended and connection to QuickBooks closed.");

                    lblstatus.Text = "Session ended and connection to QuickBooks closed.";
                    lblstatus.Refresh();

                    return false;
                } //end if (booSessionBegun)
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads the application's AuthFlags registry value as a hexadecimal string and passes it
        /// to the processor's AuthPreferences through PutAuthFlags; for example, "1F" becomes 31.
        /// The qbXMLRP parameter hides the field of the same name, so the flags go to whichever
        /// processor the caller passes. Returns true only if every step completes.
        /// </summary>
        public bool setAuthFlags(string appName, RequestProcessor2Class qbXMLRP) {
            bool setFlagSuccess = false;
            try 
            { 
                string strAuthFlags = getAppParameterFromRegistry(appName, false, "AuthFlags");
                // The as cast yields null when the object is not an AuthPreferences. PutAuthFlags
                // then throws, and the catch reports it.
                Interop.QBXMLRP2.AuthPreferences qbPrefs = qbXMLRP.AuthPreferences as Interop.QBXMLRP2.AuthPreferences;

                uint flags;

                // Convert & get the uint & int value of strAuthFlags
                flags = Convert.ToUInt32(strAuthFlags, 16);
                // Convert.ToInt32 on a uint throws OverflowException for values above 0x7FFFFFFF.
                // Such flags are reported as QBWC1034 and false is returned.
                Int32 intAuthFlags = Convert.ToInt32(flags);

                qbPrefs.PutAuthFlags(intAuthFlags);
                setFlagSuccess = true;
            } 
            catch(Exception fe) 
            {
                setFlagSuccess = false;
                slog("setAuthFlags()", "QBWC1034: Error setting AuthFlags - " + fe.Message + "\r\n" + fe.StackTrace);
             }

            return setFlagSuccess;
        }

        /// <summary>
        /// Runs one scheduled update for the application registered as wsName. It resets the
        /// progress bar, confirms the name is registered (ignoring case), loads the settings and
        /// password, calls updateWS, and reports the outcome through the status label, notify and
        /// the log. Without a stored password nothing is sent, and the last result is set to a
        /// password prompt instead.
        /// </summary>
        private void updateThisSchedWS(string wsName) {
				this.totalProgStatus.Value = 0;
				string msg="";
                lblcurrUpd.Text = "Running scheduled update: " + wsName;
                lblcurrUpd.Refresh(); 

				// Linear search that ignores case. Only the found flag is kept, and the settings
				// below are read under wsName as passed.
				string [] appList = getAppNamesFromRegistry(false);
				bool found = false;
				for(int i=0; i < appList.Length; i++){
					if(appList.GetValue(i).ToString().ToUpper().Equals(wsName.ToUpper())){
						found = true;
						break;
					}
				}
				if(found){

					string appID = getAppParameterFromRegistry(wsName,false,"AppID");
					string appName = getAppParameterFromRegistry(wsName,false,"AppName");
					string appURL = getAppParameterFromRegistry(wsName,false,"AppURL");
					string userName = getAppParameterFromRegistry(wsName,false,"UserName");
					string qbType = getAppParameterFromRegistry(wsName, false, "QBType");
					string OwnerID = getAppParameterFromRegistry(wsName, false, "OwnerID");

					// Style defaults to Document. Any stored value other than RPC, DOCUMENT or
					// DOCWRAPPED (in any case) leaves that default.
					localhost.WSStyle style = localhost.WSStyle.Document;
                    string strStyle = getAppParameterFromRegistry(wsName, false, "Style");
					switch (strStyle.ToUpper())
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

					Logger.getLogger().log("updateThisSchedWS()", "----------------------------- Password management - Started -----------------------------");
					string appPassword = null;
					// A failing password lookup only shows its message in the status label.
					// appPassword stays null and is treated as a missing password below.
					try{appPassword = pwMgr.getPassword(wsName,false);}catch(Exception e) 
                        {lblstatus.Text = e.Message;lblstatus.Refresh();}
					// Null and the empty string both count as no password.
					bool passwordExists = (appPassword != null && appPassword != "");
					if(!passwordExists)
                    {
                        lblstatus.Text = "QBWC1030: Password is not available for application named '" + appName + "'. Please set password for this application.";
						lblstatus.Refresh();

                        Logger.getLogger().log("updateThisSchedWS()", "QBWC1030: Password is not available for application named '" + appName + "'. Please set password for this application.");
						setLastResult(appName,"Password required","QBWC1030: Please enter password","MSG");
					} 
					Logger.getLogger().log("updateThisSchedWS()", "----------------------------- Password management - Ended -----------------------------");
						
					if(passwordExists){		//Only Run Update If Password Exists					
						Logger.getLogger().log("UpdateThisSchedWS()", "Performing SCHEDULED UPDATE for application = " + wsName);
						// cfn is a field, set to this application's company file before updateWS
						// is called.
						this.cfn = getAppParameterFromRegistry(wsName,false,"CompanyFileName");

						bool done = updateWS(appName,appID, appURL, userName, appPassword, qbType, style, OwnerID);
						if(done){
							// The next run uses the same second count as secondSinceEpoc. For an
							// interval of 3600 and a current time of 10:15:00, nextRunSS is one
							// hour past now; adding it to noon on 1 January 2000 gives 11:15:00,
							// and ToLongTimeString shows only the time. getInterval is keyed by
							// the AppName value, not wsName.
							int intervalInSec = getInterval(appName);	//  Interval in seconds
							int lastRun = secondSinceEpoc(System.DateTime.Now);
							int nextRunSS = lastRun + intervalInSec;
							System.DateTime dt1 = new System.DateTime(2000, 1, 1, 12,0,0,0);
							System.DateTime nextRunDT = dt1.AddSeconds(nextRunSS);
							string nextrunts = nextRunDT.ToLongTimeString();
                            msg = DateTime.Now.ToString() + " - Application '" + appName + "' has just exchanged data with QuickBooks successfully.  Next update at " + nextrunts;

                            lblstatus.Text = msg;
                            lblstatus.Refresh();

							// Notify Application
							notify(msg);
							Logger.getLogger().log("UpdateThisSchedWS()", msg);
						}else{    // update not successful
                            // On failure, QBWC1031 goes only to notify and the log. The status
                            // label gets a session-ended message instead.
                            msg = "QBWC1031: Operation completed with some error. Application has been notified of the error accordingly. See local log for further information.";
							notify(msg);
							Logger.getLogger().log("UpdateThisSchedWS()", msg);

                            lblstatus.Text = "Update session with application '" + appName + "' has ended.";
						}
					}
				}else { // app ID not found in system
                    // An unregistered wsName is only notified and logged. lblcurrUpd still shows
                    // the running-update text set above.
                    msg = "QBWC1032: Could not find application " + wsName + " in registry to complete scheduled update.";
					notify(msg);
					Logger.getLogger().log("UpdateThisSchedWS()", msg);
				}
		}


        /// <summary>
        /// Moves each application from the old Interval value, held in minutes, to
        /// IntervalInSeconds: a stored 5 becomes 300. Applications whose Interval reads as null are
        /// skipped. A non-numeric Interval throws out of the method, leaving later applications
        /// unconverted.
        /// </summary>
        private void TransferFromIntervalToIntervalInSeconds()
        {
            // start - this method address the issue of IntervalInSeconds replacing Interval ---------------
            string[] appNames = getAppNamesFromRegistry(true);
            String appName = null;
            String interval = null;
            for (int i = 0; i < appNames.Length; i++)
            {
                appName = appNames[i];
                interval = getAppParameterFromRegistry(appName, true, "Interval");
                if (interval != null)
                {
                    // IntervalInSeconds is written before Interval is deleted, so an interruption
                    // between the two steps leaves both values rather than neither.
                    setAppParameterInRegistry(appName, true, "IntervalInSeconds", Convert.ToString(Convert.ToInt32(interval) * 60));
                    DeleteValueFromRegistry(true, appName, "Interval");
                }
            }
            // end - this method address the issue of IntervalInSeconds replacing Interval ---------------

        }

        private int getInterval(string AppName)
        {
            int interval = 0;
            // Convert.ToInt32 turns a null string into 0 and throws on non-numeric text.
            interval = Convert.ToInt32(getAppParameterFromRegistry(AppName, true, "IntervalInSeconds"));
            return interval;
        }

        /// <summary>
        /// strInterval is either the text Real Time (any case), which means the stored
        /// IntervalInSeconds is used unchanged, or a number of minutes converted to seconds: "15"
        /// gives 900.
        /// </summary>
        private int getActualInterval(string appName, string strInterval)
        {
            int actualInterval = 0;

            if (strInterval.ToUpper().Equals("REAL TIME"))
            {
                actualInterval = getInterval(appName);
            }
            else
            {
                actualInterval = (Convert.ToInt32(strInterval) * 60);
            }

            return actualInterval;
        }

        /// <summary>
        /// Display conversion: strInterval is in seconds and is shown as whole minutes, rounded
        /// down. Anything under 60 seconds shows as Real Time, so "45" gives Real Time, "90" gives
        /// 1 and "300" gives 5. getActualInterval maps Real Time back to the stored seconds.
        /// </summary>
        private string intervalToShow(String strInterval)
        {
            string intervalToShow = null;

            int interval = Convert.ToInt32(strInterval);
            interval = interval / 60;
            if (interval < 1)
            {
                intervalToShow = "Real Time";
            }
            else
            {
                intervalToShow = Convert.ToString(interval);
            }
            return intervalToShow;
        }

		/// <summary>
		/// Starts the one-second Clock timer that drives Scheduler_Tick. A
		/// System.Windows.Forms.Timer raises Tick on the UI thread through the message loop, so
		/// attaching the handler just after Start still catches the first tick when this runs on
		/// the UI thread.
		/// </summary>
		private void InitializeScheduler() 
		{
				// create a new timer
				Clock = new System.Windows.Forms.Timer();
				Clock.Interval = 1000;  
				Clock.Start();
				Clock.Tick += new EventHandler(this.Scheduler_Tick);
		}

        // Ascending sorting
        private string[,] sortArrayAscByNextRun(string[,] myArray)
        {
            // In-place bubble sort on column 1 read as an integer; only columns 0 and 1 are
            // swapped, and the same array is returned. Rows (A,300),(B,120) become
            // (B,120),(A,300). Equal values keep their order, since only strictly greater ones
            // move. A moved value passes through int, so "007" comes back as "7", and a null entry
            // compares as 0.
            int m = myArray.GetLength(0);
            for (int n = m - 1; n >= 0; n--)
            {
                for (int i = 1; i <= n; i++)
                {
                    if (Convert.ToInt32(myArray[i - 1, 1]) > Convert.ToInt32(myArray[i, 1]))
                    {
                        int tmp = Convert.ToInt32(myArray[i - 1, 1]);
                        String tmp1 = myArray[i - 1, 0].ToString();
                        myArray[i - 1, 1] = myArray[i, 1];
                        myArray[i - 1, 0] = myArray[i, 0];
                        myArray[i, 1] = tmp.ToString();
                        myArray[i, 0] = tmp1;
                    }
                }
            }
            return myArray;
        }

        // This method receives an array with basically a lot of null values after a certain position
        // The method will create a new smaller array without the nulls and the received one
        // And populate the smaller one
        private string[,] getRidofNullsFromArray(string[,] m)
        {
            // Columns are total elements divided by rows, so a 5 by 3 array gives 15 / 5 = 3. An
            // array with no rows divides by zero and throws.
            int numCol = m.Length / m.GetLength(0); // get num. of columns

            // First pass counts rows whose column 0 is non-null. Only column 0 is checked, so a
            // row with a null there is dropped even if later columns hold data.
            int n = 0;
            int i;
            for (i = 0; i < m.GetLength(0); i++)
            {
                if (m.GetValue(i, 0) != null)
                {
                    n = n + 1;
                }
            }
            string[,] m2 = new string[n, numCol];
            int k = -1;
            // Second pass copies kept rows in their original order. k is the last filled row of
            // m2, so rows 0 and 3 of m land in rows 0 and 1.
            for (int j = 0; j < m.GetLength(0); j++)
            {
                if (m.GetValue(j, 0) != null)
                {
                    k++;
                    for (int l = 0; l < numCol; l++)
                    {
                        m2[k, l] = m[j, l];
                    }
                }
            }
            return m2;
        }


        /// <summary>
        /// c is clamped to at least one minute, then converted to milliseconds: 5 gives 300000, and
        /// 0 or a negative value gives 60000. This sets the Scheduler timer, not the one-second
        /// Clock.
        /// </summary>
        private void setNextWakeupTime(int c) {
			// c is in minutes
			if(c <= 0) {
				c = 1;
			}
			Scheduler.Interval = (c * 60) * 1000;
		}

		public int minuteSinceEpoc(DateTime dt1) {
			// Counts minutes from noon on 1 January 2000 in local, unspecified time.
			// Convert.ToInt32 rounds fractional minutes to the nearest whole number, and earlier
			// dates give negative values.
			DateTime dt = new DateTime(2000, 1, 1, 12, 0, 0, 0);
			return Convert.ToInt32(dt1.Subtract(dt).TotalMinutes);
		}

		public int secondSinceEpoc(DateTime dt1) {
			// Same reference point in seconds, the unit stored as LastRun and NextRun and turned
			// back into dates with AddSeconds. An int holds about 68 years of seconds past the
			// reference; later dates make Convert.ToInt32 throw OverflowException.
			DateTime dt = new DateTime(2000, 1, 1, 12, 0, 0, 0);
			return Convert.ToInt32(dt1.Subtract(dt).TotalSeconds);
		}
        
        //================================================================
		// This method sets up the scheduling for an application
		//================================================================
		public void setNewScheduling(string appName,string interval, DateTime nextRunDT) {
			// Converts now and nextRunDT to seconds, writes them under the application's Scheduler
			// subkey, and redraws that application's status cell in the grid. Enabled and
			// IntervalInSeconds are written only when getSecondsToWait returns 0 or less. LastRun
			// and NextRun are written on every call.
			string realnextrun="";
			string realLastRun="";
			string result="";
			int lastRunSeconds = secondSinceEpoc(System.DateTime.Now);
			int nextRunSeconds = secondSinceEpoc(nextRunDT);
			
			// Each key in the path is opened with write access. CreateSubKey opens the
			// application's subkey if it already exists, so a repeat call overwrites its values
			// rather than adding a key.
			RegistryKey swKey = Registry.CurrentUser.OpenSubKey("Software",true);
			RegistryKey intuitKey = swKey.OpenSubKey("Intuit",true);
			RegistryKey appKey = intuitKey.OpenSubKey(productName,true);
			RegistryKey schedKey = appKey.OpenSubKey("Scheduler",true);
			RegistryKey newSchedKey = schedKey.CreateSubKey(appName);
			// Called before this call writes LastRun and NextRun below.
			int secondsToWait = getSecondsToWait(appName);

			if(secondsToWait <= 0) {
				newSchedKey.SetValue("Enabled","true");
				newSchedKey.SetValue("IntervalInSeconds",interval);
			}
			newSchedKey.SetValue("LastRun",lastRunSeconds.ToString());
			newSchedKey.SetValue("NextRun",nextRunSeconds.ToString());

			// Get LastRun , NextRun and Result
			for(int i = 1; i <= gridControl1.RowCount; i++){
				// Grid rows start at 1. Column 2 holds the application name inside RTF text, and
				// column 5 receives the run information. Only the first matching row is updated.
				string appname = getAppNameFromRTFText(gridControl1[i,2].Text);
				if(appname.ToUpper().Trim().Equals(appName.ToUpper().Trim())){
                    // A NextRun of 0 or less blanks both times. Otherwise both second counts are
                    // turned back into dates from the reference point, so any fraction of a second
                    // in nextRunDT has been rounded away.
                    if (nextRunSeconds > 0)
                    {
                        System.DateTime dt1 = new System.DateTime(2000, 1, 1, 12, 0, 0, 0);
                        System.DateTime lastrunDT = dt1.AddSeconds(lastRunSeconds);
                        System.DateTime _nextRunDT = dt1.AddSeconds(nextRunSeconds);
                        realLastRun = lastrunDT.ToString();
                        realnextrun = _nextRunDT.ToString();
                    }
                    else
                    {
                        realLastRun = "";
                        realnextrun = "";
                    }
					
					result = "Ready";
					string runInfo = null;
					// With no next run known, the Next run line is left out of the cell. Color 2
					// of the table (green) shows the result, and color 1 (blue) shows the
					// underlined link text.
					if(realnextrun.Trim().Equals("")) {
						runInfo = @"{\rtf1\ansi{\fonttbl\f0\fswiss Arial;}{\colortbl\red0\green0\blue0;\red0\green0\blue255;\red0\green150\blue0;\red255\green0\blue0;}\f0\ql\fs15 Last run: " 
							  + @realLastRun
							  + @"\plain\par\f0\ql\fs15 Last result: \plain\f0\ql\fs15\cf2 "
							  + @result
							  + @"\plain\par\f0\ql\ul\fs15\cf1 Click for more information\plain\par}";
					}else {
						runInfo = @"{\rtf1\ansi{\fonttbl\f0\fswiss Arial;}{\colortbl\red0\green0\blue0;\red0\green0\blue255;\red0\green150\blue0;\red255\green0\blue0;}\f0\ql\fs15 Last run: " 
							  + @realLastRun
							  + @"\plain\par\f0\ql\fs15 Last result: \plain\f0\ql\fs15\cf2 "
							  + @result
							  + @"\plain\par\f0\ql\fs15 Next run: " 
							  + @realnextrun
							  + @"\plain\par\f0\ql\ul\fs15\cf1 Click for more information\plain\par}";
					}

					gridControl1[i,5].Text = runInfo;
					break;
				}
			}	
			newSchedKey.Close();
			schedKey.Close();
			appKey.Close();
			intuitKey.Close();
			swKey.Close();

            lblstatus.Text = "Scheduling has been enabled for application: '" + appName + "'. Last and next run time will be updated after the next automatic update.";
			lblstatus.Refresh();
		}

        // Executes on "every tick" determined by the Interval property of the timer. 
        // If at least one app is "Enabled" and "Ready", run the next job. 
        // Otherwise, do nothing
        private void Scheduler_Tick(Object sender, EventArgs e)
        {
            // Creates the Intuit key if it is missing, reopens the path with write access, and
            // makes sure a Scheduler subkey exists under the product key. This is needed because
            // anyAppScheduled opens Scheduler and reads it without a null check.
            RegistryKey swKey = Registry.CurrentUser.OpenSubKey("Software", true);
            swKey.CreateSubKey("Intuit").Close();
            RegistryKey softwareKey = Registry.CurrentUser.OpenSubKey("Software", true);
            RegistryKey intKey = softwareKey.OpenSubKey("Intuit", true);
            RegistryKey appKey = intKey.OpenSubKey(productName, true);
            string[] subkeynames = appKey.GetSubKeyNames();
            bool schedulerFound = false;
            RegistryKey schedKey = null;
            for (int i = 0; i < subkeynames.Length; i++)
            {
                // The last-index test runs before the name test. So when Scheduler is the last
                // subkey, it is reached through CreateSubKey, which opens an existing key instead
                // of replacing it, and the result is the same. Registry names ignore case, so the
                // SCHEDULER spelling matches however the key was created.
                if (i == subkeynames.Length - 1 && !schedulerFound)
                {
                    schedKey = appKey.CreateSubKey("Scheduler");
                    schedulerFound = true;
                    break;
                }
                else if (subkeynames[i].ToUpper().Equals("SCHEDULER"))
                {
                    schedKey = appKey.OpenSubKey("SCHEDULER", true);
                    schedulerFound = true;
                    break;
                }
            }
            // With no subkeys under the product key the loop never runs.
            if (schedKey == null)
            {
                schedKey = appKey.CreateSubKey("Scheduler");
            }
            // The key only has to exist here. It is closed at once and reopened by
            // anyAppScheduled.
            schedKey.Close();
            appKey.Close();
            intKey.Close();
            softwareKey.Close();
            swKey.Close();

            // The registry check runs on every one-second tick. runScheduler is called only when
            // some application has Enabled set to true.
            if (anyAppScheduled())
            {
                runScheduler();
            }
           

        }

        /// <summary>
        /// Returns true as soon as any subkey of Scheduler has an Enabled value equal to true after
        /// trimming and ignoring case, so "True " counts. A missing Enabled value makes GetValue
        /// return null; the exception from ToString is caught and the scan moves on to the next
        /// application. With no subkeys the result is false.
        /// </summary>
        private bool anyAppScheduled() 
        {
            bool anyEnabled = false;
            RegistryKey swKey = Registry.CurrentUser.OpenSubKey("Software", true);
            RegistryKey intKey = swKey.OpenSubKey("Intuit", true);
            RegistryKey appKey = intKey.OpenSubKey(productName, true);
            RegistryKey schedKey = appKey.OpenSubKey("Scheduler", true);
            string name = null;
            int subKeyCount = schedKey.SubKeyCount;
            if (subKeyCount > 0)
            {
                for (int x = 0; x < subKeyCount; x++)
                {
                    name = schedKey.GetSubKeyNames().GetValue(x).ToString();
                    RegistryKey appSchedKey = schedKey.OpenSubKey(name, true);
                    try
                    {
                        if (appSchedKey.GetValue("Enabled").ToString().ToUpper().Trim().Equals("TRUE"))
                        {
                            anyEnabled = true;
                            break;
                        }
                    }
                    catch
                    {
                        anyEnabled = false;
                    }
                    finally
                    {
                        // finally also runs on break, so the enabled application's key is closed
                        // before the loop exits.
                        if (appSchedKey != null)
                            appSchedKey.Close();
                    }
                }
            }
            schedKey.Close();
            appKey.Close();
            intKey.Close();
            swKey.Close();
            return anyEnabled;
        }


    }	//End QBWebConnector Class
}	//End namespace
