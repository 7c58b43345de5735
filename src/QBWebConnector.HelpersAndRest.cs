using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Globalization;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms.VisualStyles;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
/////////////////////////////////////////////////////////////////////////////
// This is the QuickBooks Web Connector
/////////////////////////////////////////////////////////////////////////////

namespace QBWebConnector
{
	public partial class QBWebConnector : System.Windows.Forms.Form
	{
		public static string productVersion = "1.5";
		public static string productName = "QBWebConnector";
		public static string productLongName = "QuickBooks Web Connector";

		/// <summary>
		/// The assembly's informational version. Mono's Control.ProductVersion looks for an
		/// AssemblyVersion attribute, which compilers don't emit, and always answers 1.0.0.0.
		/// </summary>
		public new string ProductVersion
		{
			get { return ((AssemblyInformationalVersionAttribute)Attribute.GetCustomAttribute(typeof(QBWebConnector).Assembly, typeof(AssemblyInformationalVersionAttribute))).InformationalVersion; }
		}
		#region Static Variables
		private static long classANonRoutable = 0;
		private static long classBNonRoutable = 0;
		private static long classCNonRoutable = 0;
		private static long classANetmask = 0;
		private static long classBNetmask = 0;
		private static long classCNetmask = 0;
		#endregion

		private bool DnsResolved( string hostString )
		{
			IPHostEntry hostEntry;
			IPAddress[] addresses;
			string hostAddress;
			bool returnValue = false;
			string sMessage;

			try 
			{
				hostEntry = Dns.Resolve(hostString);
				addresses = hostEntry.AddressList;
				
				returnValue = false;
							
				for (int i = 0; i < addresses.Length; i++)
				{
					hostAddress = Convert.ToString(addresses[i]);
					if (hostAddress.Equals("127.0.0.1" )) 
					{
						returnValue = true;
						break;
					}
				}
				
				return returnValue;
				
			}
			catch (Exception f)
			{
				sMessage = "QBWC1035: Dns.Resolve(localhost) failed due to Exception -- \n" 
					+ "Source : " + f.Source
					+ "\nMessage : " + f.Message
					+ "\nSource : " + f.Source
					+ "\nMessage : " + f.Message;
				Logger.getLogger().log("DnsResolved()", sMessage);
				return false;
			}
		}

		/// <summary>
		/// Counts matches of strToCount in strSource. After each match the search restarts one
		/// character further on, so overlapping matches count: CharCount("aaa", "aa") is 2.
		/// </summary>
		public static int CharCount(string strSource, string strToCount) 
		{
			int returnValue = 0;

			for(int i = strSource.IndexOf(strToCount); i != -1; i = strSource.IndexOf(strToCount)) 
			{
				returnValue++;
				strSource = strSource.Substring(i + 1);
			}

			return returnValue;
		}

		/// <summary>
		/// Writes only when the user confirms the dialog. Cancelling writes nothing, and an
		/// existing file of the chosen name is overwritten.
		/// </summary>
		private void SaveXML(string xmlstring)
		{
			if(saveFileDialog1.ShowDialog() == DialogResult.OK)
			{
				StreamWriter fs = new StreamWriter(saveFileDialog1.FileName);
				fs.Write(xmlstring);
				fs.Close();
			}
		}

		/// <summary>
		/// Copies rows in order into a fixed 100 x 7 array. The first row whose column 0 is null
		/// ends the copy, and rows whose column 0 is blank after trimming are dropped. Rows ["A"],
		/// [" "], ["B"], [null] give rows A and B, with the rest left null.
		/// </summary>
		public string[,] compactStringArray(string[,] input) {
			string[,] tempArray = new string[100,7];
				
			string output = null;
			int i = 0;

			// Rebuild it into a temporary array without any empty ticks at the bottom
			for (int x = 0; x < input.GetLength(0); x++) {
				if (input[x, 0] == null) {  // no tick, we're done, break out
					break;
				}
				// Only column 0 decides whether a row is kept.
				output = input[x, 0].Trim().ToUpper();
				if (output.Equals("")) {
					
				} else {
					tempArray[i, 0] = input[x, 0];
					tempArray[i, 1] = input[x, 1];
					tempArray[i, 2] = input[x, 2];
					tempArray[i, 3] = input[x, 3];
					tempArray[i, 4] = input[x, 4];
					tempArray[i, 5] = input[x, 5];
					tempArray[i, 6] = input[x, 6];
					i = i + 1;
				}
			}

			return tempArray;
		}

		/// <summary>
		/// Returns the 10 characters right after the first "(", e.g. "failed (0x12345678)" gives
		/// "0x12345678". Without a "(" the first 10 characters come back, and fewer than 10
		/// remaining characters throw.
		/// </summary>
		public string getHRESULT (string baseException)
		{

			return baseException.Substring(baseException.IndexOf("(") + 1, 10);
		} // end of public string getHRESULT (string baseException)

		/// <summary>
		/// Reads row 1 of a two-dimensional array whose indices start at 1, with columns 1 to
		/// Length. The result is zero-based, and null elements become "".
		/// </summary>
		private string[] ConvertToStringArray( System.Array values ) 
		{
  
			// Create a new string array.
			string[] theArray = new string[values.Length];

			// Loop through the array, and add objects to it.
			for(int i= 1; i <= values.Length; i++) 
			{

				// test for nulls
				if (values.GetValue(1, i) == null) 
				{
					theArray[i-1] = "";
				} 
				else 
				{
					theArray[i-1] = values.GetValue(1, i).ToString();
				}
			}

			return theArray;

		}  // end of private string[] ConvertToStringArray( System.Array values )
		
		/// <summary>
		/// Each "on" call makes a new timer and keeps only the latest in Clock2, so each "on" must
		/// be followed by one "off" before the next.
		/// </summary>
		private void toggleBlinkingIcon( bool on)
		{
			if (on) 
			{
				// This Windows Forms timer ticks on the UI thread, so adding the handler just
				// after Start still catches the first tick.
				Clock2 = new System.Windows.Forms.Timer();
				Clock2.Interval = 500;
				Clock2.Start();
				Clock2.Tick += new System.EventHandler(this.blinkingIcon_Tick);
			}
			else 
			{
				Clock2.Stop();
				Clock2.Dispose();
				// Restoring icon1 keeps the tray from staying on the alternate icon if the
				// blinking stops midway.
				notifyIcon1.Icon = icon1;
				notifyIcon1.Visible = true;
			}
		}

		/// <summary>
		/// Swaps icons every 500 ms, one full blink per second.
		/// </summary>
		private void blinkingIcon_Tick(object sender, System.EventArgs e) 
		{
			if (toggleIcon) 
			{
				notifyIcon1.Icon = icon1;
				toggleIcon = false;
			} 
			else 
			{
				notifyIcon1.Icon = icon2;
				toggleIcon = true;
			}
		}

		private void setIcons() 
		{
			// Resource names are the default namespace plus the file name. If either changes, the
			// stream is null and creating the Icon fails.
			System.Reflection.Assembly myAssembly = Assembly.GetExecutingAssembly();
			Stream myStream1 = myAssembly.GetManifestResourceStream("QBWebConnector.QBWebConnector.ico");
			icon1 = new Icon(myStream1);
			Stream myStream2 = myAssembly.GetManifestResourceStream("QBWebConnector.QBWebConnector2.ico");
			icon2 = new Icon(myStream2);
		}

		/// <summary>
		/// Uses NumberStyles.Any with the current culture, so currency symbols, group separators,
		/// parentheses and exponents pass. Under en-US "$1,234.50" is numeric, and null becomes ""
		/// and is not.
		/// </summary>
		private bool IsNumeric(object ValueToCheck)
		{
			double number;

			// attempt to convert the string to a number using the parsing routine
			return System.Double.TryParse(Convert.ToString(ValueToCheck), NumberStyles.Any, null, out number);

		} // end of private bool IsNumeric(object ValueToCheck)

		public delegate void StartQBWCDelegate(string[] args);

		public void goInteractive() 
		{
			// Reuses the open window, and makes a new one only after the old one has been closed
			// and disposed.
			if (qwcIM == null || qwcIM.IsDisposed) 
			{
				qwcIM = new QBWCInteractive();
			}
			qwcIM.loadURL(Application.StartupPath + "\\APPTest\\APPTestSDK.htm");
			qwcIM.Show();
			qwcIM.BringToFront();
		}

		/// <summary>
		/// Calls each service method once in protocol order and shows each result before the next
		/// call.
		/// </summary>
		public void rest_updateWS() 
		{
			// get the client version -------------------------
			string clientVersionRet = this.rest_clientVersion(productVersion);
			MessageBox.Show("1 - clientVersion()" + "\r\n\r\n" + clientVersionRet);
			
			// authenticate -------------------------
			string[] authRet = this.rest_authenticate("username", "password");
			MessageBox.Show("2 - authenticate()" + "\r\n\r\nauthRet[0] = " + authRet[0].ToString() + "\r\nauthRet[1] = " + authRet[1].ToString() + "\r\nauthRet[2] = " + authRet[2].ToString() + "\r\nauthRet[3] = " + authRet[3].ToString());
			
			// The same ticket is passed to every call after authentication.
			string ticket = authRet[0];
			
			// report connectionError -------------------------
			string connectionErrorRet = this.rest_connectionError(ticket, "0x80040401", "Error parsing");
			MessageBox.Show("3 - connectionError()" + "\r\n\r\n" + connectionErrorRet);
				
			// sendRequestXML -------------------------
			string sendRequestXMLRet = this.rest_sendRequestXML(ticket, "HCPResponse", "", "US", 4, 0);
			MessageBox.Show("4 - sendRequestXML()" + "\r\n\r\n" + sendRequestXMLRet);
			
			// receiveResponseXML -------------------------
			int receiveResponseXMLRet = this.rest_receiveResponseXML(ticket, "Response", "", "");
			MessageBox.Show("5 - receiveResponseXML()" + "\r\n\r\n" + receiveResponseXMLRet.ToString());
					
			// getLastError -------------------------
			string getLastErrorRet = this.rest_getLastError(ticket);
			MessageBox.Show("6 - getLastError()" + "\r\n\r\n" + getLastErrorRet);

			// closeConnection -------------------------
			string releaseRet = this.rest_closeConnection(ticket);
			MessageBox.Show("7 - closeConnection()" + "\r\n\r\n" + releaseRet);
		}//end rest_updateWS();

		private string rest_clientVersion(string productVersion)  
		{
			// set the WS url
			string wsURL = "http://localhost/RestWebService/RestWebService.asmx/clientVersion";
			
			// the parameters
			string paramString = "strVersion=" + productVersion;

			// call the webservice
			string resp = this.callTheService(wsURL, "GET", paramString);

			//parse the response
			string[] parsedResp = this.parseRestResponseXML(resp);
			return parsedResp[0];
	
		}//end clientVersion();

		private string[] rest_authenticate(string userName, string password)
		{
			// set the WS url
			string wsURL = "http://localhost/RestWebService/RestWebService.asmx/authenticate"; 
			
			// the parameters
			string paramString = "strUserName=" + userName;
			paramString += "&strPassword=" + password;

			//call the ws
			string resp = this.callTheService(wsURL, "POST", paramString);

			//parse the response
			string[] parsedResp = this.parseRestResponseXML(resp);
			return parsedResp;

		}//end authenticate()

		private string rest_connectionError(string ticket, string hresult, string message)
		{
			// set the WS url
			string wsURL = "http://localhost/RestWebService/RestWebService.asmx/connectionError";

			// Values are joined without URL encoding, so any value containing &, =, + or spaces
			// changes the parameter list.
			string paramString = "ticket=" + ticket + "&hresult=" + hresult + "&message=" + message;

			//call the ws
			string resp = this.callTheService(wsURL, "GET", paramString);

			//parse the response
			string[] parsedResp = this.parseRestResponseXML(resp);
			return parsedResp[0];
		}//end connectionError()

		private string rest_sendRequestXML(string ticket, string strHCPResponse, string strCompanyFileName, string Country, int qbXMLMajorVers, int qbXMLMinorVers)
		{
			// set the WS url
			string wsURL = "http://localhost/RestWebService/RestWebService.asmx/sendRequestXML";

			string paramString = "ticket=" + ticket + "&strHCPResponse=" + strHCPResponse + "&strCompanyFileName=" + strCompanyFileName + "&Country=" + Country + "&qbXMLMajorVers=" + qbXMLMajorVers + "&qbXMLMinorVers=" + qbXMLMinorVers;
			
			//call the ws
			string resp = this.callTheService(wsURL, "POST", paramString);

			//parse the response
			string[] parsedResp = this.parseRestResponseXML(resp);
			return parsedResp[0];
		}//end sendRequestXML()
		
		private int rest_receiveResponseXML(string ticket, string response, string hresult, string message)
		{
			// set the WS url
			string wsURL = "http://localhost/RestWebService/RestWebService.asmx/receiveResponseXML";

			//build paramList
			string paramString = "ticket=" + ticket + "&response=" + response + "&hresult=" + hresult + "&message=" + message;

			//call the ws
			string resp = this.callTheService(wsURL, "POST", paramString);

			//parse the response
			string[] parsedResp = this.parseRestResponseXML(resp);
			// A missing value (null) converts to 0, and non-numeric text throws FormatException.
			return Convert.ToInt32(parsedResp[0]);

		}//end receiveResponseXML()

		private string rest_getLastError(string ticket)
		{
			// set the WS url
			string wsURL = "http://localhost/RestWebService/RestWebService.asmx/getLastError";
			
			// build the paramString
			string paramString = "ticket=" + ticket;

			//call the ws
			string resp = this.callTheService(wsURL, "GET", paramString);

			//parse the response
			string[] parsedResp = this.parseRestResponseXML(resp);
			return parsedResp[0];
		}
		private string rest_closeConnection(string ticket)
		{
			// set the WS url
			string wsURL = "http://localhost/RestWebService/RestWebService.asmx/closeConnection";
			
			// build the paramString
			string paramString = "ticket=" + ticket;

			//call the ws
			string resp = this.callTheService(wsURL, "GET", paramString);

			//parse the response
			string[] parsedResp = this.parseRestResponseXML(resp);
			return parsedResp[0];
			
		}//end closeConnection()

		/// <summary>
		/// The verb is matched without regard to case, and any verb other than GET or POST returns
		/// "". A WebException (including 4xx/5xx replies) is shown to the user and gives "". Other
		/// exceptions reach the caller.
		/// </summary>
		private string callTheService(string serviceURL, string verb, string paramString) 
		{
			string input = "" ;

			if (verb.ToUpper().Equals("GET"))
			{
				HttpWebRequest webReq = null;
				HttpWebResponse webResponse = null;
		
				try {

					// append the parameters to the url
					serviceURL = serviceURL + "?" + paramString;

					// create the web request 
					webReq = (HttpWebRequest) HttpWebRequest.Create( serviceURL );

					//set the method as get
					webReq.Method = verb;

					// get the web response
					webResponse = (HttpWebResponse)webReq.GetResponse();

					// Get HttpStatus response code
					HttpStatusCode httpStatus = webResponse.StatusCode;
					if (httpStatus != HttpStatusCode.OK) 
					{
						input = "";
					} 
					else 
					{
						try 
						{

							StreamReader readStream = new StreamReader(webResponse.GetResponseStream());
							
							while (readStream.Peek() >= 0)
							{
								input += readStream.ReadToEnd();
							}
							readStream.Close();

							//close the stream, web response
							webResponse.Close();

						} 
						finally 
						{
							if (webResponse != null) 
							{
								((IDisposable)webResponse).Dispose();
							}
						}
					}
				} 
				catch (System.Net.WebException ex) 
				{
					MessageBox.Show(this, "WebException:\r\n" + ex.Message, productName);
					input = "";
				}
			}
			if (verb.ToUpper().Equals("POST"))
			{
				try 
				{

					//create a web request
					WebRequest webRequest = WebRequest.Create(serviceURL);

					// set the content type as form encoded
					webRequest.ContentType = "application/x-www-form-urlencoded";

					//Set to POST
					webRequest.Method = "POST"; 

					// convert form params to byte[]
					byte[] postBytes = System.Text.Encoding.ASCII.GetBytes(paramString);
                                
					//Set length of params
					webRequest.ContentLength = postBytes.Length; 
                                
					//Open Request Stream
					Stream requestStream = webRequest.GetRequestStream();         
            
					//Save the Post parameters to request stream
					requestStream.Write( postBytes, 0, postBytes.Length );  

					//close the request stream
					requestStream.Close();

					//get the response
					WebResponse webResponse = webRequest.GetResponse();  

					//process the response
					if (webResponse == null) 
					{
						input = null;
					}

					//get the response
					StreamReader streamReader = new StreamReader(webResponse.GetResponseStream());
					input = streamReader.ReadToEnd().Trim();
					streamReader.Close();
					webResponse.Close();
				
				} 
				catch (System.Net.WebException ex) 
				{
					MessageBox.Show(this, "WebException:\r\n" + ex.Message, productName);
					input = "";
				}
			}
			return input;
		}//end activity of SOAP or REST


		/// <summary>
		/// resp must be a well-formed XML document, so an empty string throws XmlException. DTDs
		/// are rejected and no external resource is resolved.
		/// </summary>
		private string[] parseRestResponseXML(string resp)
		{

			// Holds at most four values. A fifth string or int element throws
			// IndexOutOfRangeException, and unfilled slots stay null.
			string[] returnRes = new string[4];

			StringReader strRd = new StringReader(resp);

			XmlReaderSettings readerSettings = new XmlReaderSettings();
			readerSettings.DtdProcessing = DtdProcessing.Prohibit;
			readerSettings.XmlResolver = null;

			XPathDocument xpd = new XPathDocument(XmlReader.Create(strRd, readerSettings));

			XPathNavigator xpn = xpd.CreateNavigator();
				
			// Moves from the document root to the first top-level node, skipping any leading
			// comments.
			xpn.MoveToFirstChild();
		
			while (xpn.NodeType == XPathNodeType.Comment)
			{
				if (!xpn.MoveToNext())
					break;
			}
			
			bool success = true;
			int retLoc = 0; // to track the location of the values in the returning array

			while (success) 
			{

				while (xpn.NodeType == XPathNodeType.Comment)
				{
					if (!xpn.MoveToNext())
						break;
				}
				
				// <ArrayOfString><string>a</string><string>b</string></ArrayOfString> gives ["a",
				// "b", null, null], and a lone <int>3</int> gives ["3", null, null, null]. Other
				// element names are skipped.
				switch (xpn.LocalName) 
				{
					case "ArrayOfString":
						success = xpn.MoveToFirstChild();
						// Skips the MoveToNext below so that the first child itself is examined.
						// With no children the loop ends.
						continue;
					case "string":
						returnRes[retLoc] = xpn.Value.Trim();
						retLoc++;
						break;
					case "int":
						returnRes[retLoc] = xpn.Value.Trim();
						retLoc++;
						break;
				}

				success = xpn.MoveToNext();
			}

			return returnRes;
		}//end parseRestResponseXML

		/// <summary>
		/// Reports the result only in the status label. Exceptions are not rethrown, and their
		/// message replaces the status text.
		/// </summary>
		private void setPassword(string AppName, string pwd) 
		{
			try 
			{
				if (pwMgr.setPassword(AppName, pwd)) 
				{
					lblstatus.Text = "Password saved.";
				} 
				else 
				{
					lblstatus.Text = "Password was not saved.";
				}
			} 
			catch (System.Exception f) 
			{
				lblstatus.Text = f.Message;
			}

		}

	} // end of public class QBWebConnector : System.Windows.Forms.Form
}
