/*
 * Keeps the connector's per-user settings and registered applications in the registry under
 * HKEY_CURRENT_USER\Software\Intuit\<productName>, and asks the QuickBooks request processors for
 * the company file, qbXML version and country of a session. InitializeRegistry builds the key
 * path, and the plain getters and setters later open that path without creating it, so it has to
 * run before them. openProductKey instead creates the path on demand for the per-application
 * helpers. The qbNationality field is shared state: getQBVer fills it from an application's
 * Country value, and QBXMLRPLatestVersion then reads it to choose the request header and strip the
 * version prefix. Status text goes to the log and to the lblstatus label through slog.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;
using Interop.QBXMLRP2;
using Interop.QBPOSXMLRPLIB;

namespace QBWebConnector
{
	public partial class QBWebConnector : System.Windows.Forms.Form
	{
		#region Registry Management
		/// <summary>
		/// Sets HKEY_CURRENT_USER\Software\Intuit\appName\UpdateLock
		/// </summary>
		/// <param name="Locked">true/false</param>
		private void setUpdateLock(bool locked)
		{
			// Each key along Software\Intuit\productName is opened, not created, so this relies on
			// InitializeRegistry having built the path. A missing key makes OpenSubKey return null
			// and the next call throws. The bool is stored in its ToString form, "True" or
			// "False", and the getters turn it back with Convert.ToBoolean.
			RegistryKey current = Registry.CurrentUser.OpenSubKey("Software",true);
			RegistryKey intuit = current.OpenSubKey("Intuit",true);
			RegistryKey app = intuit.OpenSubKey(productName,true);
			app.SetValue("UpdateLock",locked);
			app.Close();
			intuit.Close();
			current.Close();
			Logger.getLogger().log("setUpdateLock()","HKEY_CURRENT_USER\\Software\\Intuit\\QBWebConnector\\UpdateLock has been set to "+locked);
			if (locked)
				Logger.getLogger().log("setUpdateLock()","********************* Update session locked *********************");
			else
				Logger.getLogger().log("setUpdateLock()","********************* Update session unlocked *********************");
		}
				
		/// <summary>
		/// Reads HKEY_CURRENT_USER\Software\Intuit\appName\UpdateLock
		/// </summary>
		/// <returns>UpdateLock Value</returns>
		private bool getUpdateLock()
		{
			bool updateLock=false;
			// The keys are opened writable even though this method only reads.
			RegistryKey current = Registry.CurrentUser.OpenSubKey("Software",true);
			RegistryKey intuit = current.OpenSubKey("Intuit",true);
			RegistryKey app = intuit.OpenSubKey(productName,true);
			// A missing UpdateLock value reads as null and converts to false, so an unset lock
			// means unlocked. Stored text other than True or False, in any case, makes
			// Convert.ToBoolean throw.
			updateLock = Convert.ToBoolean(app.GetValue("UpdateLock"));
			app.Close();
			intuit.Close();
			current.Close();
			return updateLock;
		}
        
        /// <summary>
        /// Sets HKEY_CURRENT_USER\Software\Intuit\appName\DataExchanged to the boolean value specified
        /// </summary>
        /// <param name="DataExchanged">boolean value which indicates whether the Data Exchange has been started</param>
        private void setDataExchanged(bool DataExchanged)
        {
            // Uses the same open-only path as setUpdateLock, and the flag is stored as the text
            // "True" or "False".
            RegistryKey current = Registry.CurrentUser.OpenSubKey("Software", true);
            RegistryKey intuit = current.OpenSubKey("Intuit", true);
            RegistryKey app = intuit.OpenSubKey(productName, true);
            app.SetValue("DataExchanged", DataExchanged);
            app.Close();
            intuit.Close();
            current.Close();
            Logger.getLogger().log("setDataExchanged", "HKEY_CURRENT_USER\\Software\\Intuit\\QBWebConnector\\DataExchanged has been set to " + DataExchanged);
        }

        /// <summary>
        /// Reads HKEY_CURRENT_USER\Software\Intuit\appName\DataExchanged
        /// </summary>
        /// <returns>indicates whether the Data Exchange has been started</returns>
        private bool getDataExchanged()
        {
            bool DataExchanged = false;
            RegistryKey current = Registry.CurrentUser.OpenSubKey("Software", true);
            RegistryKey intuit = current.OpenSubKey("Intuit", true);
            RegistryKey app = intuit.OpenSubKey(productName, true);
            // An absent value converts to false, so data exchange counts as not started until it
            // is set.
            DataExchanged = Convert.ToBoolean(app.GetValue("DataExchanged"));
            app.Close();
            intuit.Close();
            current.Close();
            return DataExchanged;
        }

        /// <summary>
        /// Sets HKEY_CURRENT_USER\Software\Intuit\appName\NotifyWindowOn to the boolean value specified
        /// </summary>
        /// <param name="NotifyWindowOn">boolean value which indicates whether the Notify window has been opened</param>
        private void setNotifyWindowOn(bool NotifyWindowOn)
        {
            // InitializeRegistry calls this with true when the value is absent, so a fresh profile
            // starts with the window on.
            RegistryKey current = Registry.CurrentUser.OpenSubKey("Software", true);
            RegistryKey intuit = current.OpenSubKey("Intuit", true);
            RegistryKey app = intuit.OpenSubKey(productName, true);
            app.SetValue("NotifyWindowOn", NotifyWindowOn);
            app.Close();
            intuit.Close();
            current.Close();
            Logger.getLogger().log("setNotifyWindowOn", "HKEY_CURRENT_USER\\Software\\Intuit\\QBWebConnector\\NotifyWindowOn has been set to " + NotifyWindowOn);
        }

        /// <summary>
        /// Reads HKEY_CURRENT_USER\Software\Intuit\appName\NotifyWindowOn
        /// </summary>
        /// <returns>indicates the Notify window has been opened</returns>
        private bool getNotifyWindowOn()
        {
            bool NotifyWindowOn = false;
            RegistryKey current = Registry.CurrentUser.OpenSubKey("Software", true);
            RegistryKey intuit = current.OpenSubKey("Intuit", true);
            RegistryKey app = intuit.OpenSubKey(productName, true);
            // An absent value reads as false here, but InitializeRegistry writes true first
            // whenever it is missing.
            NotifyWindowOn = Convert.ToBoolean(app.GetValue("NotifyWindowOn"));
            app.Close();
            intuit.Close();
            current.Close();
            return NotifyWindowOn;
        }

		/// <summary>
		/// Sets HKEY_CURRENT_USER\Software\Intuit\appName\CurrentWebServiceName
		/// </summary>
		/// <param name="appName">Current Webservice App Name</param>
		private void setCurrentWebServiceName(string appName)
		{
			// Stored as a string value; a null name makes SetValue throw ArgumentNullException.
			RegistryKey current = Registry.CurrentUser.OpenSubKey("Software",true);
			RegistryKey intuit = current.OpenSubKey("Intuit",true);
			RegistryKey app = intuit.OpenSubKey(productName,true);
			app.SetValue("CurrentWebServiceName",appName);
			app.Close();
			intuit.Close();
			current.Close();
			Logger.getLogger().log("setCurrentWebServiceName","HKEY_CURRENT_USER\\Software\\Intuit\\QBWebConnector\\CurrentWebServiceName has been set to "+appName);
		}
        
		/// <summary>
		/// Sets HKEY_CURRENT_USER\Software\Intuit\appName\CurrentWebServiceSessionTicket
		/// </summary>
		/// <param name="wcTicket">Current Webservice's Session Ticket</param>
		private void setCurrentWebServiceSessionTicket(string wcTicket)
		{
			// The ticket is written to the registry and also copied into the log in full.
			RegistryKey current = Registry.CurrentUser.OpenSubKey("Software",true);
			RegistryKey intuit = current.OpenSubKey("Intuit",true);
			RegistryKey app = intuit.OpenSubKey(productName,true);
			app.SetValue("CurrentWebServiceSessionTicket",wcTicket);
			app.Close();
			intuit.Close();
			current.Close();
			Logger.getLogger().log("setCurrentWebServiceSessionTicket","HKEY_CURRENT_USER\\Software\\Intuit\\QBWebConnector\\CurrentWebServiceSessionTicket has been set to "+wcTicket);
		}
		
		/// <summary>
		/// Sets HKEY_CURRENT_USER\Software\Intuit\appName\MaxConnRetries
		/// </summary>
		/// <param name="maxCount">Maximum number of connection Retries when QuickBooks is busy</Param>
		private void setMaxConnRetries(int maxCount)
		{
			RegistryKey current = Registry.CurrentUser.OpenSubKey("Software",true);
			RegistryKey intuit = current.OpenSubKey("Intuit",true);
			RegistryKey app = intuit.OpenSubKey(productName,true);
			// Stored as text rather than as a number, so getMaxConnRetries parses it back with
			// Convert.ToInt16.
			app.SetValue("MaxConnRetries",maxCount.ToString());
			app.Close();
			intuit.Close();
			current.Close();
			// Besides the log, the new count is also shown on the form's status label.
			lblstatus.Text = "Maximum connection retries count has been set to "+maxCount;
			Logger.getLogger().log("setMaxConnRetries()","Maximum connection retries count has been set to "+maxCount.ToString());
		}

		/// <summary>
		/// Reads HKEY_CURRENT_USER\Software\Intuit\appName\MaxConnRetries
		/// </summary>
		/// <returns>MaxConnRetries Value</returns>
		private int getMaxConnRetries()
		{
			// The value stays 0 until the registry read below replaces it.
			int maxCount = 0;
			RegistryKey current = Registry.CurrentUser.OpenSubKey("Software",true);
			RegistryKey intuit = current.OpenSubKey("Intuit",true);
			RegistryKey app = intuit.OpenSubKey(productName,true);
			// A missing value gives 0. Text that is not a whole number in Int16 range throws, and
			// the exception leaves this method.
			maxCount = Convert.ToInt16(app.GetValue("MaxConnRetries"));
			app.Close();
			intuit.Close();
			current.Close();
			// Only counts from 1 through 10 are kept. For example, a stored "25" or a missing
			// value (0) is replaced by the default. The default is also written back, so the next
			// read finds a valid count.
			if(maxCount<=0 || maxCount>10)
			{
				maxCount = GlobalConstants.DEFAULT_MAX_CONN_RETRIES;
				setMaxConnRetries(GlobalConstants.DEFAULT_MAX_CONN_RETRIES);
			}
			return maxCount;
		}
		
		/// <summary>
		/// Inititalises MaxConnRetries to 10 if it's not defined
		/// </summary>
		private void InitializeMaxConnRetries()
		{
			// Only checks whether the value name exists. An existing but out-of-range value is
			// left for getMaxConnRetries to correct when it is read.
			RegistryKey current = Registry.CurrentUser.OpenSubKey("Software",true);
			RegistryKey intuit = current.OpenSubKey("Intuit",true);
			RegistryKey app = intuit.OpenSubKey(productName,true);
			
			string[] valueNames = app.GetValueNames();
			bool maxConnRetryIsDefined = false;
			for(int i=0;i<valueNames.Length;i++)
			{
				// The match is exact and case-sensitive, and the loop keeps scanning after a hit,
				// which does not change the result.
				if(valueNames[i].Equals("MaxConnRetries"))
				{
					maxConnRetryIsDefined = true;
				}
			}
			
			app.Close();
			intuit.Close();
			current.Close();
			
			// Writing only when the value is absent keeps a count that was already stored.
			if(!maxConnRetryIsDefined)
			{
				setMaxConnRetries(GlobalConstants.DEFAULT_MAX_CONN_RETRIES);
			}
		}

		/// <summary>
		/// Sets HKEY_CURRENT_USER\Software\Intuit\appName\VersionInfo in the Registry
		/// </summary>
		/// <param name="productLongName">Product LongName</param>
		/// <param name="productName">Product Name (ProductName in Registry will be the same)</param>
		/// <param name="productVersion">Product Version</param>
		private void setQBWCVersionInfoInRegistry(string productLongName, string productName, string productVersion)
		{
			// Software is opened, not created, so it must already exist; InitializeRegistry
			// creates it before calling here.
			RegistryKey rKeySoftware = Registry.CurrentUser.OpenSubKey("Software",true);
			
			// CreateSubKey opens an existing key or makes a new one, so this is the step that
			// first builds Intuit\productName\Version on a new profile.
			RegistryKey rKeyIntuit = rKeySoftware.CreateSubKey("Intuit");

			// This productName is the parameter, which hides the field of the same name, so the
			// key is named after whatever the caller passes.
			RegistryKey rKeyApp = rKeyIntuit.CreateSubKey(productName);
            RegistryKey rKeyVersion = rKeyApp.CreateSubKey("Version");

			// A null argument leaves any earlier value of that name untouched rather than clearing
			// it.
			if(productLongName != null)
				rKeyVersion.SetValue("Product",productLongName);

			if(productName != null)
				rKeyVersion.SetValue("ProductName",productName);
			
			if(productVersion != null)
				rKeyVersion.SetValue("ProductVersion",productVersion);
			
			rKeyVersion.Close();
			rKeyApp.Close();
			rKeyIntuit.Close();
			rKeySoftware.Close();
		}

        /// <summary>
        /// Reads HKEY_CURRENT_USER\Software\Intuit\appName and return values to an array
        /// </summary>
        /// <returns>Multi dimentional array which holds scheduler appname(s) and nextrun(s)</returns>
        private string[,] getSchedDataFromRegistryToArray()
        {
            // Row 0 is never filled because x is raised before each write, so results sit in rows
            // 1 to 99. Unused rows stay null, and a hundredth enabled entry would index past the
            // array and throw.
            string[,] appNextRun = new string[100, 2];
            RegistryKey rKeySoftware = Registry.CurrentUser.OpenSubKey("Software", true);
            RegistryKey rKeyIntuit = rKeySoftware.OpenSubKey("Intuit", true);
            RegistryKey rKeyApp = rKeyIntuit.OpenSubKey(productName, true);
            RegistryKey rKeySched = rKeyApp.OpenSubKey("Scheduler", true);
            string appName = null;

            // With no Scheduler subkeys, the whole array comes back filled with nulls.
            int subKeyCount = rKeySched.SubKeyCount;

            if (subKeyCount > 0)
            {
                // x counts the entries kept so far and is also the row the next one is written to.
                int x = 0;
                for (int i = 0; i < subKeyCount; i++)
                {
                    // The subkey names are read again on every pass and picked by position, so
                    // entries follow the order GetSubKeyNames returns.
                    appName = rKeySched.GetSubKeyNames().GetValue(i).ToString();
                    RegistryKey rKeyAppName = rKeySched.OpenSubKey(appName, true);
                    
                    // Only subkeys whose Enabled value reads "true" in any case are returned. A
                    // subkey with no Enabled value counts as disabled.
                    if (Convert.ToString(rKeyAppName.GetValue("Enabled")).ToUpper().Trim().Equals("TRUE"))
                    {
                        x = x + 1;
                        appNextRun[x, 0] = appName;
                        // An enabled entry needs a NextRun value, because a missing one gives null
                        // and the ToString call throws. Column 0 holds the key name as stored, and
                        // column 1 holds the NextRun text.
                        appNextRun[x, 1] = rKeyAppName.GetValue("NextRun").ToString();
                    }

                    rKeyAppName.Close();
                }
            }
            rKeySched.Close();
            rKeyApp.Close();
            rKeyIntuit.Close();
            rKeySoftware.Close();
            return appNextRun;
        }


		/// <summary>
		/// Creates HKEY_CURRENT_USER\Software\Intuit\appName with its Scheduler key, the Version
		/// key and the NotifyWindowOn value (on unless it was set before)
		/// </summary>
		private void InitializeRegistry()
		{
			// A new Mono registry has no Software key yet; every setter below opens it.
			Registry.CurrentUser.CreateSubKey("Software").Close();
			// Besides writing the version values, this call creates Intuit and the product key,
			// which every open-only accessor in this class depends on.
			setQBWCVersionInfoInRegistry(productLongName, productName, productVersion);
			RegistryKey current = Registry.CurrentUser.OpenSubKey("Software",true);
			RegistryKey intuit = current.OpenSubKey("Intuit",true);
			RegistryKey app = intuit.OpenSubKey(productName,true);
			// Makes sure the Scheduler key exists so that later opens of it find it.
			app.CreateSubKey("Scheduler").Close();
			// Presence is tested rather than the value, so a stored false survives restarts and
			// only a value that was never set gets the default.
			bool notifyWindowIsDefined = app.GetValue("NotifyWindowOn") != null;
			app.Close();
			intuit.Close();
			current.Close();
			if(!notifyWindowIsDefined)
			{
				setNotifyWindowOn(true);
			}
			// Caches the setting in the notifyWindowOn field; later writes to the registry value
			// do not refresh this copy from here.
			notifyWindowOn = getNotifyWindowOn();
			// No update runs before this start; a lock left by a run that ended mid-update goes.
			setUpdateLock(false);
			Logger.getLogger().log("InitializeRegistry()","HKEY_CURRENT_USER\\Software\\Intuit\\QBWebConnector has been initialized");
		}

		/// <summary>
		/// Opens HKEY_CURRENT_USER\Software\Intuit\appName, or its Scheduler key, for writing
		/// </summary>
		private RegistryKey openProductKey(bool scheduler)
		{
			// Unlike the open-only accessors, this creates Intuit and the product key when they
			// are missing, but Software is still only opened. The caller owns the returned key and
			// must Close it; the intermediate keys are closed here.
			RegistryKey current = Registry.CurrentUser.OpenSubKey("Software",true);
			RegistryKey intuit = current.CreateSubKey("Intuit");
			RegistryKey app = intuit.CreateSubKey(productName);
			intuit.Close();
			current.Close();
			if(!scheduler)
				return app;
			// When Scheduler is asked for, the product key is closed and only the Scheduler key is
			// handed back.
			RegistryKey sched = app.CreateSubKey("Scheduler");
			app.Close();
			return sched;
		}

		/// <summary>
		/// Reads the application names: the keys beside Scheduler and Version, or the Scheduler key's subkeys
		/// </summary>
		/// <param name="scheduler">true for the names under the Scheduler key</param>
		private string[] getAppNamesFromRegistry(bool scheduler)
		{
			// Opening through openProductKey may create the product and Scheduler keys as a side
			// effect of a read.
			RegistryKey key = openProductKey(scheduler);
			System.Collections.ArrayList names = new System.Collections.ArrayList();
			foreach(string name in key.GetSubKeyNames())
			{
				// At product level, the Scheduler and Version keys are skipped whatever their
				// case, leaving one key per registered application. Each name, Scheduler subkey
				// names included, is resolved through the AppName value of the same-named key
				// under the product key, not under Scheduler.
				if(scheduler || (!name.ToUpper().Equals("SCHEDULER") && !name.ToUpper().Equals("VERSION")))
					names.Add(getRegisteredAppName(name));
			}
			key.Close();
			return (string[])names.ToArray(typeof(string));
		}

		/// <summary>
		/// Reads every key name under HKEY_CURRENT_USER\Software\Intuit\appName, Scheduler and Version included
		/// </summary>
		private string[] getAllKeyNames()
		{
			// Opening through openProductKey creates the product key if it is missing.
			RegistryKey app = openProductKey(false);
			string[] names = app.GetSubKeyNames();
			app.Close();
			// Nothing is filtered, unlike getAppNamesFromRegistry(false). Scheduler and Version go
			// through getRegisteredAppName too, and keep their own names when they have no AppName
			// value.
			for(int i=0;i<names.Length;i++)
				names[i] = getRegisteredAppName(names[i]);
			return names;
		}

		/// <summary>
		/// The application's name as it was registered (its AppName value), else the key's name.
		/// Mono's registry hands key names back in lower case.
		/// </summary>
		private string getRegisteredAppName(string keyName)
		{
			// Example: a key stored as "myapp" whose AppName value is "MyApp" yields "MyApp". A
			// key with no AppName value, or no key of that name at all, yields the name passed in.
			string appName = getAppParameterFromRegistry(keyName, false, "AppName");
			return appName == null ? keyName : appName;
		}

		/// <summary>
		/// Reads a value of an application's key, or of its Scheduler key
		/// </summary>
		/// <returns>the value as text, null when the key or the value is absent</returns>
		private string getAppParameterFromRegistry(string appName, bool scheduler, string paramName)
		{
			// Reads only from a direct child of the product key or of Scheduler, and opens that
			// application key read-only.
			RegistryKey key = openProductKey(scheduler);
			RegistryKey rApp = key.OpenSubKey(appName,false);
			key.Close();
			if(rApp == null)
				return null;
			object value = rApp.GetValue(paramName);
			rApp.Close();
			// Any value type is turned into text with ToString, so a stored bool comes back as
			// "True" or "False" and an int as its digits.
			return value == null ? null : value.ToString();
		}

		/// <summary>
		/// Sets a value of an application's key, or of its Scheduler key, creating the key when needed
		/// </summary>
		/// <returns>true when the value was written</returns>
		private bool setAppParameterInRegistry(string appName, bool scheduler, string paramName, string paramValue)
		{
			try
			{
				// CreateSubKey makes the application's key if it is missing, so this both adds and
				// updates entries. Every value is stored as a string.
				RegistryKey key = openProductKey(scheduler);
				RegistryKey rApp = key.CreateSubKey(appName);
				rApp.SetValue(paramName,paramValue);
				rApp.Close();
				key.Close();
				return true;
			}
			catch(Exception ex)
			{
				// Any registry failure, such as a null value or a refused write, is logged and
				// reported as false instead of being thrown.
				Logger.getLogger().log("setAppParameterInRegistry()","Unable to set "+paramName+" for "+appName+": "+ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Deletes a value of an application's key, or of its Scheduler key
		/// </summary>
		private void DeleteValueFromRegistry(bool scheduler, string appName, string paramName)
		{
			RegistryKey key = openProductKey(scheduler);
			// A missing application key is skipped without any error.
			RegistryKey rApp = key.OpenSubKey(appName,true);
			if(rApp != null)
			{
				// Passing false means a value that is not there raises no exception.
				rApp.DeleteValue(paramName,false);
				rApp.Close();
			}
			key.Close();
		}

		/// <summary>
		/// Deletes an application's key and its Scheduler key
		/// </summary>
		private void removeAppFromRegistry(string appName)
		{
			RegistryKey app = openProductKey(false);
			// The false flag makes a missing key a no-op, so removing an application that has no
			// Scheduler entry, or no entry at all, does not throw. The product-level key and its
			// Scheduler counterpart are both deleted with all their subkeys.
			app.DeleteSubKeyTree(appName,false);
			app.Close();
			RegistryKey sched = openProductKey(true);
			sched.DeleteSubKeyTree(appName,false);
			sched.Close();
			Logger.getLogger().log("removeAppFromRegistry()","Application "+appName+" has been removed from registry.");
		}

		/// <summary>
		/// Makes sure HKEY_CURRENT_USER\Software\Intuit\appName\Scheduler exists
		/// </summary>
		private bool scheduledKeyCreatedInRegistry()
		{
			// openProductKey creates the Scheduler key if it is absent. The method returns true
			// whenever that call does not throw.
			RegistryKey sched = openProductKey(true);
			sched.Close();
			return true;
		}

		/// <summary>
		/// Counts the registered applications
		/// </summary>
		private int countRowNum()
		{
			// Counts the product-level keys other than Scheduler and Version.
			return getAppNamesFromRegistry(false).Length;
		}

		#endregion       
        
		/// <summary>
		/// Logging Method - Displays the first 300 characters in the lblstatus textbox as well as in the log.
		/// </summary>
		public void slog(string method, string logText)
		{
			// The log always receives the full text; only the label copy is shortened.
			Logger.getLogger().log(method,logText);

			// Display the first 300 characters in the text box.
			if(logText.Length>300)
				logText = logText.Substring(0,300)+"...";
            // Example: a 450-character message shows as its first 300 characters plus "...", 303
            // in all. Refresh repaints the label at once, so the text appears while the calling
            // code is still busy.
            lblstatus.Text = logText;
            lblstatus.Refresh();
		}
		

		private void btnViewLog_Click(object sender, System.EventArgs e)
		{
            // Opening the log is left entirely to the Logger.
            Logger.getLogger().viewLog();
		}
		
		#region Web Connector SDK Methods

		/// <summary>
		/// Sends a HostQueryRq for the current country mode and returns the latest supported qbXML version.
		/// </summary>
		private double QBXMLRPLatestVersion(RequestProcessor2Class qbXMLRP, string strTicket)
		{
            double ver;
			// Stays 0 when nothing is parsed or the query fails early, and the caller then
			// receives that 0.
			double LatestVersion = 0;
			string str = null;
			try
			{
                // Construct the QBXML string to query for supported QBXMLVersions
                string buildRequest = "";

                // The request holds a single HostQueryRq with requestID 1 and stopOnError. It is
                // built without a header so that the country-specific header can be placed in
                // front of it as text.
                XmlDocument inputXMLDoc = new XmlDocument();
                XmlElement qbXMLNode = inputXMLDoc.CreateElement("QBXML");
                inputXMLDoc.AppendChild(qbXMLNode);
                XmlElement qbXMLMsgsRqNode = inputXMLDoc.CreateElement("QBXMLMsgsRq");
                qbXMLNode.AppendChild(qbXMLMsgsRqNode);
                qbXMLMsgsRqNode.SetAttribute("onError", "stopOnError");
                XmlElement hostQueryRqNode = inputXMLDoc.CreateElement("HostQueryRq");
                qbXMLMsgsRqNode.AppendChild(hostQueryRqNode);
                hostQueryRqNode.SetAttribute("requestID", "1");
                buildRequest = inputXMLDoc.OuterXml;
                // The header follows qbNationality: a DOCTYPE line for CA, UK and every other
                // value, and a qbxml processing instruction with OZ2.0 for AU. A null
                // qbNationality throws here and ends in the catch below.
                if (qbNationality.Trim().ToUpper().Equals("CA"))
                    buildRequest = "<!DOCTYPE QBXML PUBLIC '-//INTUIT//DTD QBXML QBD CA2.0//EN' 'http://developer.intuit.com'>" + buildRequest;
                else if (qbNationality.Trim().ToUpper().Equals("UK"))
                    buildRequest = "<!DOCTYPE QBXML PUBLIC '-//INTUIT//DTD QBXML QBD UK2.0//EN' 'http://developer.intuit.com'>" + buildRequest;
                else if (qbNationality.Trim().ToUpper().Equals("AU"))
                    buildRequest = "<?qbxml version=\"OZ2.0\"?>" + buildRequest;
                else
                    buildRequest = "<!DOCTYPE QBXML PUBLIC '-//INTUIT//DTD QBXML QBD 1.0//EN' 'http://developer.intuit.com'>" + buildRequest;
                // The XML declaration is prepended last, so it ends up first in the string.
                buildRequest = "<?xml version=\"1.0\" ?>" + buildRequest;

                string responseXML = "";
                int statusCode = 0;
                XmlNodeList hostResponseList = null;

                // Process the Request
                responseXML = qbXMLRP.ProcessRequest(strTicket, buildRequest);

                // Find out response status for HostQueryRs
                XmlDocument rspXMLDoc = new XmlDocument();
                // LoadXml throws on a malformed response, which lands in the catch below.
                rspXMLDoc.LoadXml(responseXML);
                hostResponseList = rspXMLDoc.GetElementsByTagName("HostQueryRs");

                // The result stays 0 if there is not exactly one HostQueryRs, if its statusCode is
                // non-zero, or if it lacks a single HostRet child.
                if (hostResponseList.Count == 1)
                {
                    XmlAttributeCollection resAttributeList = hostResponseList.Item(0).Attributes;
                    statusCode = Convert.ToInt32(resAttributeList.GetNamedItem("statusCode").Value);
                    string statusSeverity = resAttributeList.GetNamedItem("statusSeverity").Value;
                    string statusMessage = resAttributeList.GetNamedItem("statusMessage").Value;
                    if (statusCode == 0)
                    {
                        XmlNodeList resultnodes = hostResponseList.Item(0).ChildNodes;
                        if (resultnodes.Count == 1)
                        {
                            if (resultnodes.Item(0).Name.Equals("HostRet"))
                            {
                                XmlNodeList resultParameters = resultnodes.Item(0).ChildNodes;
                                string resNode = null;
                                // Every SupportedQBXMLVersion child is compared, so the result is
                                // the highest of them, not the last one listed.
                                foreach (XmlNode re in resultParameters)
                                {
                                    resNode = re.Name.ToUpper().Trim();
                                    if (resNode.Equals("SUPPORTEDQBXMLVERSION"))
                                    {
                                        str = re.InnerText;
                                        int ind = 0;
                                        // The country prefix is cut off before parsing. Example
                                        // for CA: "CA3.0" gives IndexOf 0, plus 2, so "3.0"
                                        // remains and parses as 3.0. For AU, an OZ prefix is
                                        // looked for before AU, so "OZ2.0" gives 2.0. Entries
                                        // under any other country keep their text as it is, such
                                        // as "13.0".
                                        if (qbNationality.Trim().ToUpper().Equals("CA"))
                                        {
                                            ind = str.IndexOf("CA") + 2;
                                            str = str.Substring(ind);
                                        }
                                        else if (qbNationality.Trim().ToUpper().Equals("UK"))
                                        {
                                            ind = str.IndexOf("UK") + 2;
                                            str = str.Substring(ind);
                                        }
                                        else if (qbNationality.Trim().ToUpper().Equals("AU"))
                                        {
                                            if (str.IndexOf("OZ") >= 0)
                                            {
                                                ind = str.IndexOf("OZ") + 2;
                                            }
                                            else if (str.IndexOf("AU") >= 0)
                                            {
                                                ind = str.IndexOf("AU") + 2;
                                            }
                                            str = str.Substring(ind);
                                        }
                                        ver = Convert.ToDouble(str);
                                        // Example: entries 1.0, 2.0 and 13.0 leave 13.
                                        if (ver > LatestVersion)
                                            LatestVersion = ver;
                                    }
                                }
                            }
                        }
                    }
                }
			}
			catch (Exception e)
			{
				// Any failure, including text that does not parse as a number, is logged with its
				// stack trace. toggleBlinkingIcon brackets a QBWC1021 message box, and the method
				// still returns the highest version found before the failure.
				Logger.getLogger().log("QBXMLRPLatestVersion()","An error occured when trying to determine latest version of QBXMLRP:-\r\n"+e.StackTrace);
                toggleBlinkingIcon(true);
                MessageBox.Show(this, "QBWC1021: " + e.Message, QBWebConnector.productName + " " + QBWebConnector.productVersion + " - Error message", MessageBoxButtons.OK, MessageBoxIcon.Error);
                toggleBlinkingIcon(false);
			}
			return LatestVersion;
		}
		
		/// <summary>
		/// Gets the Company File Name
		/// </summary>
		/// <param name="qbXMLRP"></param>
		/// <param name="appName">Web Connector Appname</param>
		/// <param name="qbType">QuickBooks Edition</param>
		/// <param name="strTicket">Session Ticket</param>
		/// <returns>QuickBooks Company File Name</returns>
		private string getCurrentCompanyFileName(RequestProcessor2Class qbXMLRP, RequestProcessor qbPOSXMLRP, string appName, string qbType, string strTicket)
		{
            // Stays null for a qbType other than QBFS or QBPOS, in which case nothing is stored.
            string fileName = null;
            try
            {
                // The type is compared after Trim and ToUpper, so " qbfs " matches too.
                if (qbType.ToUpper().Trim().Equals("QBFS"))
                {
                    fileName = qbXMLRP.GetCurrentCompanyFileName(strTicket);
                }
                if (qbType.ToUpper().Trim().Equals("QBPOS"))
                {
                    // For QBPOS, the processor's answer is prefixed with "Company Data=" before it
                    // is stored and returned.
                    fileName = "Company Data=" + qbPOSXMLRP.GetCurrentCompanyFileName(strTicket);
                }
                // The name is saved as the application's CompanyFileName value, creating its key
                // if needed.
                if (fileName != null)
                    setAppParameterInRegistry(appName, false, "CompanyFileName", fileName);
            }
            catch (Exception e)
            {
                // On failure the message goes to the log and the status label, and null is
                // returned.
                slog("getCurrentCompanyFileName()", "Error message: " + e.Message);
                fileName = null;
            }
            return fileName;
		}
		
		/// <summary>
		/// Gets the QBXMLVersionsFor the current session.
		/// </summary>
		/// <param name="qbXMLRP"></param>
		/// <param name="strTicket"></param>
		/// <returns></returns>
		private string getQBVer(RequestProcessor2Class qbXMLRP, RequestProcessor qbPOSXMLRP, string appName, string qbType, string strTicket)
		{
			string QBVer = null;
			try
			{
                if (qbType.ToUpper().Trim().Equals("QBFS"))
                {
                    // Sets the shared qbNationality field from the application's Country value.
                    // QBXMLRPLatestVersion reads that field, so this step has to come first.
                    qbNationality = getAppParameterFromRegistry(appName, false, "Country");
                    // If QBXMLRPLatestVersion fails, it returns 0 after its own error dialog, and
                    // that becomes "0.0" here.
                    QBVer = Convert.ToString(QBXMLRPLatestVersion(qbXMLRP, strTicket));
                    // A whole version prints without a decimal point, so 13 becomes "13" and is
                    // padded to "13.0".
                    if (QBVer.IndexOf(".") < 0)
                        QBVer = QBVer + ".0";
                    // Example: Country CA and a latest version of 3 give "CA3.0", while US keeps
                    // the bare number. A null Country value throws at this point, and the catch
                    // returns null.
                    if (qbNationality.ToUpper().Trim().Equals("CA"))
                        QBVer = "CA" + QBVer;
                    if (qbNationality.ToUpper().Trim().Equals("UK"))
                        QBVer = "UK" + QBVer;
                    if (qbNationality.ToUpper().Trim().Equals("AU"))
                    {
                        // Only AU version "2.0" is given the older "OZ" prefix, and every other
                        // AU version gets "AU".
                        if (QBVer.Equals("2.0"))
                            QBVer = "OZ" + QBVer;
                        else
                            QBVer = "AU" + QBVer;
                    }
                }
                // QBPOS always gets "1.0", whatever the session supports.
                if (qbType.ToUpper().Trim().Equals("QBPOS"))
                {
                    /// version 1.0 of QWC can only use version 1.0 of the qbposxml
                    QBVer = "1.0"; 
                }
			}
			catch (Exception e)
			{
				// Any failure is reported through slog and null is returned.
				slog("getQBVer()", "Error message: "+e.Message);
                QBVer = null;
			}
			return QBVer;
		}
		
		/// <summary>
		/// Gets the Nationality of QuickBooks.
		/// </summary>
		/// <param name="qbXMLRP"></param>
        /// <param name="qbPOSXMLRPLib"></param>
		/// <param name="qbType">QuickBooks Edition</param>
		/// <param name="strTicket"></param>
		/// <returns></returns>
		private string getQBNationality(RequestProcessor2Class qbXMLRP, RequestProcessor qbPOSXMLRP, string qbType, string strTicket)
		{
			string[] buf=null;
            string qbNatlImpl=null;
			// For QBFS, the version list comes from the QuickBooks request processor; for QBPOS,
			// it comes from the Point of Sale one.
			if (qbType.ToUpper().Trim().Equals("QBFS"))
			{
				buf = qbXMLRP.get_QBXMLVersionsForSession(strTicket);
			}
			// QBPOS always reports US without inspecting its version list. The else below belongs
			// to this test, so every other type runs the loop over buf.
			if (qbType.ToUpper().Trim().Equals("QBPOS"))
			{
				buf = (string[])qbPOSXMLRP.get_QBPOSXMLVersionsForSession(strTicket);
                qbNatlImpl = "US";
            }
            else
            {
                // The first CA2.0, UK2.0, OZ2.0 or AU3.0 entry decides and ends the loop, and
                // entries before it set US. Example: ["1.0","2.0","UK2.0"] goes US, US, then UK. A
                // list with none of these ends as US, and an empty list returns null.
                for (int i = 0; i < buf.Length; i++)
                {
                    if (buf[i].Equals("CA2.0"))
                    {
                        qbNatlImpl = "CA";
                        break;
                    }
                    else if (buf[i].Equals("UK2.0"))
                    {
                        qbNatlImpl = "UK";
                        break;
                    }
                    else if (buf[i].Equals("OZ2.0"))
                    {
                        qbNatlImpl = "AU";
                        break;
                    }
                    else if (buf[i].Equals("AU3.0"))
                    {
                        qbNatlImpl = "AU";
                        break;
                    }
                    else
                    {
                        qbNatlImpl = "US";
                    }
                }
            }
			// The result is US, CA, UK, AU or null.
			return qbNatlImpl;
        }

        /// <summary>
        /// Build Host Query Request XML
        /// </summary>
        /// <param name="qbXMLRP"></param>
        /// <param name="qbPOSXMLRPLib"></param>
        /// <param name="qbType"></param>
        /// <param name="QBVer"></param>
        /// <param name="ownerID"></param>
        /// <returns>Host Query Request XML String</returns>
        private string buildHCPRequestXML(RequestProcessor2Class qbXMLRP, RequestProcessor qbPOSXMLRP, string qbType, string QBVer, string ownerID)
        {
            // Returns an empty string for a type other than QBFS or QBPOS, and null if building
            // fails.
            string HCPRequestXML = "";
            try
            {
                if (qbType.ToUpper().Trim().Equals("QBFS"))
                {
                    XmlDocument inputXMLDoc = new XmlDocument();
                    inputXMLDoc.AppendChild(inputXMLDoc.CreateXmlDeclaration("1.0", null, null));
                    // The qbxml processing instruction carries the version string from the caller,
                    // such as "CA3.0" from getQBVer.
                    inputXMLDoc.AppendChild(inputXMLDoc.CreateProcessingInstruction("qbxml", "version=\"" + QBVer + "\""));
                    XmlElement qbXMLNode = inputXMLDoc.CreateElement("QBXML");
                    inputXMLDoc.AppendChild(qbXMLNode);
                    XmlElement qbXMLMsgsRqNode = inputXMLDoc.CreateElement("QBXMLMsgsRq");
                    qbXMLNode.AppendChild(qbXMLMsgsRqNode);
                    qbXMLMsgsRqNode.SetAttribute("onError", "stopOnError");
                    XmlElement hostQueryRqNode = inputXMLDoc.CreateElement("HostQueryRq");
                    qbXMLMsgsRqNode.AppendChild(hostQueryRqNode);
                    // HostQueryRq (0), CompanyQueryRq (1) with the OwnerID, and PreferencesQueryRq
                    // (2) travel in one message. stopOnError asks QuickBooks to stop at the first
                    // failing request.
                    hostQueryRqNode.SetAttribute("requestID", "0");
                    XmlElement companyQueryRqNode = inputXMLDoc.CreateElement("CompanyQueryRq");
                    qbXMLMsgsRqNode.AppendChild(companyQueryRqNode);
                    companyQueryRqNode.SetAttribute("requestID", "1");
                    // AppendChild returns the new node, so its text can be set straight away.
                    XmlNode ownerIDNode = companyQueryRqNode.AppendChild(inputXMLDoc.CreateElement("OwnerID"));
                    ownerIDNode.InnerText = ownerID;
                    XmlElement PreferencesQueryRqNode = inputXMLDoc.CreateElement("PreferencesQueryRq");
                    qbXMLMsgsRqNode.AppendChild(PreferencesQueryRqNode);
                    PreferencesQueryRqNode.SetAttribute("requestID", "2");
                    HCPRequestXML = inputXMLDoc.OuterXml;
                }
                // QBPOS gets only the CompanyQueryRq with the OwnerID, inside a QBPOSXML envelope.
                if (qbType.ToUpper().Trim().Equals("QBPOS"))
                {
                    XmlDocument inputXMLDoc = new XmlDocument();
                    inputXMLDoc.AppendChild(inputXMLDoc.CreateXmlDeclaration("1.0", null, null));
                    // The processing instruction is named qbposxml and carries the version, which
                    // getQBVer sets to "1.0" for QBPOS.
                    inputXMLDoc.AppendChild(inputXMLDoc.CreateProcessingInstruction("qbposxml", "version=\"" + QBVer + "\""));
                    XmlElement qbXMLNode = inputXMLDoc.CreateElement("QBPOSXML");
                    inputXMLDoc.AppendChild(qbXMLNode);
                    XmlElement qbXMLMsgsRqNode = inputXMLDoc.CreateElement("QBPOSXMLMsgsRq");
                    qbXMLNode.AppendChild(qbXMLMsgsRqNode);
                    qbXMLMsgsRqNode.SetAttribute("onError", "stopOnError");
                    XmlElement companyQueryRqNode = inputXMLDoc.CreateElement("CompanyQueryRq");
                    qbXMLMsgsRqNode.AppendChild(companyQueryRqNode);
                    companyQueryRqNode.SetAttribute("requestID", "1");
                    XmlNode ownerIDNode = companyQueryRqNode.AppendChild(inputXMLDoc.CreateElement("OwnerID"));
                    ownerIDNode.InnerText = ownerID;
                    HCPRequestXML = inputXMLDoc.OuterXml;
                }
            }
            catch (Exception e)
            {
                slog("buildHCPRequestXML()", "Error message: " + e.Message);
                HCPRequestXML = null;
            }
            return HCPRequestXML;
        }

        /// <summary>
        /// Process Host Query Response XML
        /// </summary>
        /// <param name="qbXMLRP"></param>
        /// <param name="qbPOSXMLRP"></param>
        /// <param name="HCPResponseXML"></param>
        /// <param name="qbType"></param>
        /// <returns>Host Query Version Information for QBFS or POS</returns>
        private int[] processHCPResponseXML(RequestProcessor2Class qbXMLRP, RequestProcessor qbPOSXMLRP, string HCPResponseXML, string qbType, string qbNationality)
        {
            // Holds the major and minor version. A type or country not handled below returns {0,
            // 0}, and any exception returns null.
            int[] version = new int[2];
            try
            {
                if (qbType.ToUpper().Trim().Equals("QBFS"))
                {
                    int statusCode = 0;
                    XmlNodeList hostResponseList = null;
                    // Find out response status for HostQueryRs
                    XmlDocument rspXMLDoc = new XmlDocument();
                    rspXMLDoc.LoadXml(HCPResponseXML);
                    hostResponseList = rspXMLDoc.GetElementsByTagName("HostQueryRs");
                    // Without exactly one HostQueryRs, statusCode stays 0 and the lookup below
                    // meets an empty list. That throws and makes the result null.
                    if (hostResponseList.Count == 1)
                    {
                        XmlAttributeCollection resAttributeList = hostResponseList.Item(0).Attributes;
                        statusCode = Convert.ToInt32(resAttributeList.GetNamedItem("statusCode").Value);
                        string statusSeverity = resAttributeList.GetNamedItem("statusSeverity").Value;
                        string statusMessage = resAttributeList.GetNamedItem("statusMessage").Value;
                    }

                    string str = null;
                    if (statusCode == 0)
                    {
                        XmlNodeList resultnodes = hostResponseList.Item(0).ChildNodes;
                        if (resultnodes.Count == 1)
                        {
                            if (resultnodes.Item(0).Name.Equals("HostRet"))
                            {
                                XmlNodeList resultParameters = resultnodes.Item(0).ChildNodes;
                                // If there are several SupportedQBXMLVersion children, the last
                                // one listed wins here, unlike QBXMLRPLatestVersion, which takes
                                // the highest.
                                foreach (XmlNode re in resultParameters)
                                {
                                    if (re.Name.Equals("SupportedQBXMLVersion"))
                                    {
                                        str = re.InnerText;
                                    }
                                }
                            }
                        }

                        // qbNationality here is the parameter, not the field. Major is the text
                        // before the first dot, and minor is only the single character after it.
                        // Example: "13.0" gives {13, 0}.
                        if (qbNationality.ToUpper().Trim().Equals("US"))
                        {
                            version[0] = Convert.ToInt32(str.Substring(0, str.IndexOf(".")));
                            version[1] = Convert.ToInt32(str.Substring(str.IndexOf(".") + 1, 1));
                        }
                        if (qbNationality.ToUpper().Trim().Equals("CA"))
                        {
                            // The two-character country prefix is dropped first, so "CA3.0"
                            // becomes "3.0" and gives {3, 0}. The UK and AU branches do the same,
                            // so "OZ2.0" gives {2, 0}.
                            str = str.Substring(2);
                            version[0] = Convert.ToInt32(str.Substring(0, str.IndexOf(".")));
                            version[1] = Convert.ToInt32(str.Substring(str.IndexOf(".") + 1, 1));
                        }
                        if (qbNationality.ToUpper().Trim().Equals("UK"))
                        {
                            str = str.Substring(2);
                            version[0] = Convert.ToInt32(str.Substring(0, str.IndexOf(".")));
                            version[1] = Convert.ToInt32(str.Substring(str.IndexOf(".") + 1, 1));
                        }
                        if (qbNationality.ToUpper().Trim().Equals("AU"))
                        {
                            str = str.Substring(2);
                            version[0] = Convert.ToInt32(str.Substring(0, str.IndexOf(".")));
                            version[1] = Convert.ToInt32(str.Substring(str.IndexOf(".") + 1, 1));
                        }
                    }
                }
                // QBPOS ignores the response text and takes the last entry of the session's
                // version list. For example, ["1.0","2.0","3.0"] gives "3.0" and so {3, 0}.
                if (qbType.ToUpper().Trim().Equals("QBPOS"))
                {
                    string[] buf = (string[])qbPOSXMLRP.get_QBPOSXMLVersionsForSession(strTicket);
                    int ver = buf.Length - 1;
                    string str = buf[ver].ToString();
                    version[0] = Convert.ToInt32(str.Substring(0, str.IndexOf(".")));
                    version[1] = Convert.ToInt32(str.Substring(str.IndexOf(".") + 1, 1));
                }
            }
            catch (Exception e)
            {
                // The error goes to the log and the status label, and the caller receives null.
                slog("processHCPResponseXML()", "Error message: " + e.Message);
                version = null;
            }
            return version;
        }
		#endregion
		
		/// <summary>
		/// Adds the values that are in the QWC file to the registry
		/// </summary>
		private void setParametersInRegistry(bool keyExists, QWCReader QWC)
		{
			// Opens down to the application's own key without creating anything, so the key named
			// by QWC.AppName has to exist already.
			RegistryKey current    = Registry.CurrentUser.OpenSubKey("Software",true);
			RegistryKey intuit     = current.OpenSubKey("Intuit",true);
			RegistryKey app        = intuit.OpenSubKey(productName,true);
			RegistryKey appNameKey = app.OpenSubKey(QWC.AppName,true);

			// Values are written only when keyExists is true. The log lines, the status label and
			// the progress bar are updated either way.
			if(keyExists)
				appNameKey.SetValue("AppID",QWC.AppID);
			Logger.getLogger().log("AddToRegistry()","Application ID = "+QWC.AppID);
			lblstatus.Text = "Application ID = "+QWC.AppID;
            lblstatus.Refresh();
			// The progress bar advances from 30 to 60 as the fields are reported, and the
			// description and support steps keep it at 35.
			progBarStatus.Value = 30;
				
			if(keyExists)
				appNameKey.SetValue("AppURL",QWC.AppURL);
			Logger.getLogger().log("AddToRegistry()","Application URL = "+QWC.AppURL);
			lblstatus.Text = "Application URL = "+QWC.AppURL;
            lblstatus.Refresh();
			progBarStatus.Value = 35;
			progBarStatus.Refresh();
				
			if(keyExists)
				appNameKey.SetValue("AppDescription",QWC.AppDesc);
			Logger.getLogger().log("AddToRegistry()","Application description = "+QWC.AppDesc);
			lblstatus.Text = "Application description = "+QWC.AppDesc;
            lblstatus.Refresh();
            progBarStatus.Value = 35;
			progBarStatus.Refresh();
				
			if(keyExists)
				appNameKey.SetValue("AppSupport",QWC.AppSupport);
			Logger.getLogger().log("AddToRegistry()","Application support URL = "+QWC.AppSupport);
			lblstatus.Text = "Application support URL = "+QWC.AppSupport;
            lblstatus.Refresh();
			progBarStatus.Value = 35;
			progBarStatus.Refresh();
				
			if(keyExists)
				appNameKey.SetValue("UserName",QWC.Username);
			Logger.getLogger().log("AddToRegistry()","Application username = "+QWC.Username);
			lblstatus.Text = "Application username = "+QWC.Username;
            lblstatus.Refresh();
			progBarStatus.Value = 40;

			if(keyExists)
				appNameKey.SetValue("OwnerID",QWC.OwnerID);
			Logger.getLogger().log("AddToRegistry()","Application ownerid = "+QWC.OwnerID);
			lblstatus.Text = "Application ownerid = "+QWC.OwnerID;
            lblstatus.Refresh();
			progBarStatus.Value = 45;
				
			if(keyExists)
				appNameKey.SetValue("FileID",QWC.FileID);
			Logger.getLogger().log("AddToRegistry()","Application fileid = "+QWC.FileID);
			lblstatus.Text = "Application fileid = "+QWC.FileID;
            lblstatus.Refresh();
			progBarStatus.Value = 50;
			progBarStatus.Refresh();

			if(keyExists)
				appNameKey.SetValue("QBType",QWC.QBType);
			Logger.getLogger().log("AddToRegistry()","Application QB Type = "+QWC.QBType);
			lblstatus.Text = "Application QB Type = "+QWC.QBType;
            lblstatus.Refresh();
			progBarStatus.Value = 60;
			progBarStatus.Refresh();
            	
          	// Style, CertURL and AuthFlags are stored without a log line or a progress step.
          	if(keyExists)
				appNameKey.SetValue("Style",QWC.Style);
								
			if(keyExists)
				appNameKey.SetValue("CertURL",QWC.CertURL);
			
			if(keyExists)
				appNameKey.SetValue("AuthFlags",QWC.AuthFlags);
			
			// Slr and Llr start as "Ready" and as a sentence naming the application.
			string Status="Ready";
			string LowerLvlStatus="Application "+QWC.AppName+" is ready for update.";
			if(keyExists)
			{
				appNameKey.SetValue("Slr",Status);
				appNameKey.SetValue("Llr",LowerLvlStatus);
			}

			// The keys are closed only after all the writes are done.
			intuit.Close();
			app.Close();
			current.Close();
			appNameKey.Close();
		}
	}
}
