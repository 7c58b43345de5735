/*
 * Loads a web connector description (.qwc XML) into fields, enforces its required entries, and on
 * request checks whether the described service may be loaded. The constructor parses the file
 * once. Validate then runs private checks in a fixed order, and failing checks mostly record their
 * reason in validateMsg, which callers read through ValidateMsg after a false result. The
 * certificate check briefly swaps the process-wide ServicePointManager certificate policy for a
 * myCertPolicy, whose captured subject, issuer and expiry become CertName, CertIssuer and
 * CertExpires. Range constants for the private-address test live in static fields shared by all
 * instances.
 */
using System;
using System.IO;
using System.Net;
using System.Xml.XPath;
using System.Text.RegularExpressions;
using System.Security.Cryptography.X509Certificates;

namespace QBWebConnector
{
	public class QWCReader
	{
		
		/// <summary>
		/// Trimmed text of the matching XML elements; null means the element was absent, which the
		/// constructor turns into an exception for the required ones.
		/// </summary>
		private string mAppName;
		private string mAppID;
		private string mAppURL;
		private string mAppDesc;
		private string mAppSupport;
		private string mUsername;
		private string mOwnerID;
		private string mFileID;
		private string mQBType;
		private string mStyle;
		private string mCertURL;
		/// <summary>
		/// Run interval in seconds as a string, taken from the Scheduler element; stays null when
		/// there is no scheduler.
		/// </summary>
		private string mRunEvery;
		private string mAuthFlags;
		/// <summary>
		/// Reason for the latest failed check; empty until a check fails, and cleared again by the
		/// host/domain checks when they pass.
		/// </summary>
		private string validateMsg;
		
		/// <summary>
		/// Filled only after the certificate probe in CheckCertURL succeeds; empty otherwise.
		/// </summary>
		private string certName;
		private string certIssuer;
		private string certExpires;
		
		/// <summary>
		/// Parses eagerly: XPathDocument throws on unreadable or malformed XML, and a wrong root or
		/// a missing required element throws a plain Exception, so a constructed instance always
		/// has every required field set.
		/// </summary>
		public QWCReader(string filename)
		{
			mAppName = null;
			mAppID = null;
			mAppURL = null;
			mAppDesc = null;
			mAppSupport = null;
			mUsername = null;
			mOwnerID = null;
			mFileID = null;
			mQBType = null;
			mStyle = null;
			mCertURL = null;
			mRunEvery = null;
			mAuthFlags = "0xF"; //default to "don't know state"
			validateMsg = "";
			certName = "";
			certIssuer = "";
			certExpires = "";
			XPathDocument xpathDoc = new XPathDocument(filename);
			XPathNavigator nav = xpathDoc.CreateNavigator();
			nav.MoveToFirstChild(); // go down to root
			// Comments before the root element are its siblings, so step over them to reach
			// QBWCXML.
			while(nav.NodeType==XPathNodeType.Comment)
				nav.MoveToNext();
			
			if (nav.LocalName != "QBWCXML")
				throw new Exception("Unexpected root doc: "+nav.LocalName);
			
			
			if(!nav.MoveToFirstChild())	// go down to data
				throw new Exception("QWC XML has no inner data!");
			// Elements are read in document order; a repeated element overwrites the earlier
			// value, and unknown names are ignored.
			do
			{
				// If trailing comments end the sibling list, the loop stops on a comment whose
				// empty LocalName falls to the default case.
				while (nav.NodeType==XPathNodeType.Comment)
					if (!nav.MoveToNext())
						break;
				string elemName = nav.LocalName;
				switch(elemName)
				{
					case "AppName":
						mAppName = nav.Value.Trim();
						break;
					case "AppID":
						mAppID = nav.Value.Trim();
						break;
					case "AppURL":
						mAppURL = nav.Value.Trim();
						break;
					case "AppDescription":
						mAppDesc = nav.Value.Trim();
						break;
					case "AppSupport":
						mAppSupport = nav.Value.Trim();
						break;
					case "UserName":
						mUsername = nav.Value.Trim();
						break;
					case "OwnerID":
						mOwnerID = nav.Value.Trim();
						break;
					case "FileID":
						mFileID = nav.Value.Trim();
						break;
					case "QBType":
						mQBType = nav.Value.Trim();
						break;
					case "Style":
						mStyle = nav.Value.Trim();
						break;
					case "CertURL":
						mCertURL = nav.Value.Trim();
						break;
					case "AuthFlags":
						mAuthFlags = nav.Value.Trim();
						break;
					case "Scheduler":
						// Only the first child of Scheduler is read. Minutes are converted to
						// seconds, e.g. RunEveryNMinutes 5 becomes "300", and a non-integer value
						// throws from Convert.ToInt32.
						if(nav.MoveToFirstChild())	// go down
						{
							if( nav.LocalName == "RunEveryNMinutes" )
							{ 
								mRunEvery = System.Convert.ToString( System.Convert.ToInt32(nav.Value.Trim())*60 );
							}
							if( nav.LocalName == "RunEveryNSeconds" )
							{
								mRunEvery = nav.Value.Trim();
							}
							// Returning to Scheduler lets the outer MoveToNext continue with its
							// siblings.
							nav.MoveToParent();
						}
						break;
					
					default:
						break;
				}
			}while(nav.MoveToNext());
			
			// Style and CertURL are optional and get defaults below, AuthFlags keeps its preset,
			// and RunEvery may stay null.
			if(mAppName==null)
				throw new Exception("Web Service Description is missing AppName field");
			if(mAppID==null)
				throw new Exception("Web Service Description is missing AppID field");
			if(mAppURL==null)
				throw new Exception("Web Service Description is missing AppURL field");
			if(mAppDesc==null)
				throw new Exception("Web Service Description is missing AppDesc field");
			if(mAppSupport==null)
				throw new Exception("Web Service Description is missing AppSupport field");
			if(mUsername==null)
				throw new Exception("Web Service Description is missing Username field");
			if(mOwnerID==null)
				throw new Exception("Web Service Description is missing OwnerID field");
			if(mFileID==null)
				throw new Exception("Web Service Description is missing FileID field");
			if(mQBType==null)
				throw new Exception("Web Service Description is missing QBType field");
			if(mStyle==null)
				mStyle = "Document";
			if(mCertURL==null)
				mCertURL = "";
		}

		
		/// <summary>
		/// Localhost URLs and private IPv4 service addresses pass without any https or network
		/// check. Anything else must use https, share host or domain with the support URL, pass the
		/// certificate probe on CertURL, and have a reachable support page. Each step returns at
		/// its first failure.
		/// </summary>
		public bool Validate()
		{
			if(! isLocalhost() )
			{
				if( ! isNonRoutable() )
				{
					// isNonRoutable also returns false for plain host names; only the routable-IP
					// message, which follows a code prefix and so sits at a positive index, means
					// rejection here rather than further checks.
					if( validateMsg.IndexOf("is a routable IP Address") > 0 ) // isNonRoutable() == false and validateMsg is set
						return false;

					if ( ! CheckHttps() )
						return false;
					
					if ( ! CheckDomains() )
						return false;
					
					// An empty CertURL is replaced by AppURL, so after validation the CertURL
					// property reports the address that was probed.
					if (mCertURL == null || mCertURL.Length == 0)
						mCertURL = mAppURL;

					if ( ! CheckCertURL() )
						return false;
					
					if (! CheckSupportURL())
						return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// True when AppURL is an absolute http or https URL whose host is localhost, in any letter
		/// case, and that name resolves to 127.0.0.1. A resolution failure leaves a message in
		/// validateMsg and returns false.
		/// </summary>
		private bool isLocalhost()
		{
			Uri appUri;
			if( Uri.TryCreate(AppURL, UriKind.Absolute, out appUri)
				&& (appUri.Scheme == Uri.UriSchemeHttp || appUri.Scheme == Uri.UriSchemeHttps)
				&& string.Equals(appUri.Host, "localhost", StringComparison.OrdinalIgnoreCase) )
			{
				if( DnsResolved("localhost") )
					return true;
			}
			return false;
		}
		
		/// <summary>
		/// True only when AppURL is an absolute URL whose scheme is https.
		/// </summary>
		private bool CheckHttps()
		{
			Uri appUri;
			if( !Uri.TryCreate(AppURL, UriKind.Absolute, out appUri) || appUri.Scheme != Uri.UriSchemeHttps )
			{
				validateMsg = "The application " + AppName + "'s Service URL is not on a secure (https) server";
				return false;
			}
			return true;
		}

		/// <summary>
		/// True only when AppURL has an IPv4 literal host inside a private range. A routable
		/// literal in AppURL or AppSupport sets the rejection message; a named host in AppURL leads
		/// to the support check and then false either way.
		/// </summary>
		private bool isNonRoutable()
		{
			string appIP = GetIPv4Host(AppURL);
			if( appIP != null )
			{
				if ( IsThisNonRoutable( appIP ) )
				{
					 return true;
				}else
				{
					validateMsg = "QBWC1001: The application " + AppName + 
						"'s service URL is a routable IP Address, it will not be loaded";
					return false;
				}
			}
			// Reached only when AppURL has no IPv4 literal host.
			string supportIP = GetIPv4Host(AppSupport);
			if( supportIP != null )
			{
				if ( ! IsThisNonRoutable( supportIP ) )
				{
					validateMsg = "QBWC1001: The application " + AppName + 
						"'s support URL is a routable IP Address, it will not be loaded";
					return false;
				}
			}
			return false;
		}

		private static string GetIPv4Host( string url )
		{
			Uri uri;
			if( url != null && Uri.TryCreate(url, UriKind.Absolute, out uri)
				&& uri.HostNameType == UriHostNameType.IPv4 )
				return uri.Host;
			return null;
		}

		private string getIP( string host )
		{
			int pos = host.IndexOf( "//" );
			if( pos >= 0 )
			{
				host = host.Substring( pos + 2 );
			}
			pos = host.IndexOf( "/" );
			if( pos >= 0 )
			{
				host = host.Substring(0, pos);
			}
			// get it before the port
			pos = host.IndexOf( ":" );
			if( pos >= 0 )
			{
				host = host.Substring(0, pos);
			}

			return host;

		}
		
		private bool IsThisNonRoutable( string ip )
		{
			classANonRoutable = Dot2LongIP("10.0.0.0");
			classBNonRoutable = Dot2LongIP("172.16.0.0");
			classCNonRoutable = Dot2LongIP("192.168.0.0");
			classANetmask = Dot2LongIP("255.0.0.0");
			classBNetmask = Dot2LongIP("255.240.0.0");
			classCNetmask = Dot2LongIP("255.255.0.0");

			bool result = false;
			long ipnum = Dot2LongIP(ip);			
			
			if( (ipnum & classANetmask) == classANonRoutable )
			{
				result = true;
			}else if( (ipnum & classBNetmask) == classBNonRoutable )
			{
				result = true;
			}else if( (ipnum & classCNetmask) == classCNonRoutable )
			{
				result = true;
			}else
			{
				result = false;
			}
			return result;
		}

		private bool CheckDomains()
		{
			bool retVal;
			retVal = false;
			Regex urlParse = new Regex(@"^(?<proto>\w+)://(?<host>[\w\-]*)(?<port>:\d+)?(/.*)?$", RegexOptions.IgnoreCase);
			string aUrlHost = "";
			string sUrlHost = "";
			Match aUrlMatch = urlParse.Match(AppURL);
			Match sUrlMatch = urlParse.Match(AppSupport);
			
			if( aUrlMatch.Success && sUrlMatch.Success )
			{
				aUrlHost = aUrlMatch.Result( "${host}" );
				sUrlHost = sUrlMatch.Result( "${host}" );
				if( aUrlHost == sUrlHost )
				{
					validateMsg = "";
					retVal = true;
				}else
				{
					validateMsg = "QBWC1000: The host names for " + AppName + 
						"'s service and support URLs do no match";
					retVal = false;
				}
			}else
			{
				urlParse = new Regex(@"^(?<proto>\w+)://(?<host>[\w\-]+\.)*(?<domain>[\w\-]+\.[\w\-]+)(?<port>:\d+)?(/.*)?$", RegexOptions.IgnoreCase);
				aUrlHost = "";
				sUrlHost = "";
				aUrlMatch = urlParse.Match(AppURL);
				sUrlMatch = urlParse.Match(AppSupport);
				// The mismatch text is set up front so every failure in this branch, including a
				// URL that does not parse, reports it; a match clears it.
				validateMsg = "QBWC1000: The domain names for " + AppName + 
					"'s service and support URLs do not match";
				if( aUrlMatch.Success && sUrlMatch.Success )
				{
					aUrlHost = aUrlMatch.Result( "${domain}" );
					sUrlHost = sUrlMatch.Result( "${domain}" );
					if( aUrlHost == sUrlHost )
					{
						validateMsg = "";
						retVal = true;
					}else
					{
						retVal = false;
					}
				}
			}
			return retVal;
		}
			
		/// <summary>
		/// Sends a GET to AppSupport: 200 and 202 pass, and any other status fails with QBWC1003.
		/// HttpWebRequest throws WebException for error statuses, so the protocol-error branch
		/// reads the code and description from the attached response.
		/// </summary>
		private bool CheckSupportURL()
		{
			try 
			{
				HttpWebRequest  httpRequest = (HttpWebRequest)WebRequest.Create(AppSupport);
				HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse();
				HttpStatusCode  statusCode = httpResponse.StatusCode;						
				httpResponse.Close();
				switch (statusCode)
				{ 
					case HttpStatusCode.OK:
					case HttpStatusCode.Accepted:
						return true;
					default:
						validateMsg = "QBWC1003: The application " + AppName + "'s " +
							"support URL (" + AppSupport + ") could not be reached";
						return false;
				}
			}
			catch (WebException we) 
			{
				if (we.Status == WebExceptionStatus.ProtocolError) 
				{
					validateMsg = "QBWC1004: The application " + AppName + "'s " +
						"support URL (" + AppSupport + ") could not be reached" +
						"\r\n\r\nPossible problem:\r\nStatus Code : " +
						((HttpWebResponse)we.Response).StatusCode;
					validateMsg = validateMsg + "\r\nStatus Description : " +
						((HttpWebResponse)we.Response).StatusDescription;
				}
				else {
					validateMsg = "QBWC1004: The application " + AppName + "'s " +
						"support URL (" + AppSupport + ") could not be reached";
				}
				return false;
			}
			catch
			{
				// Any other failure, e.g. a malformed URL, gets the same message without details.
				validateMsg = "QBWC1004: The application " + AppName + "'s " +
					"support URL (" + AppSupport + ") could not be reached";
				return false;
			}
		}

		private bool DnsResolved( string hostString )
		{
			try
			{
				System.Net.IPHostEntry hostEntry = System.Net.Dns.Resolve(hostString);
				System.Net.IPAddress[] iparray = hostEntry.AddressList;
				bool bfound = false;
				string chk;

				for( int a = 0; a < iparray.Length; a++ )
				{
					chk = Convert.ToString(iparray[a]);
					if ( chk.Equals("127.0.0.1") )
					{
						bfound = true;
						break;
					}
				}
				return bfound;
			}
			catch (System.Net.Sockets.SocketException se )
			{
				validateMsg = "The application " + AppName + "'s Service URL contains localhost. However, Dns.Resolve() failed due to SocketException --\nSource : " + se.Source + "\nMessage : " + se.Message;
			}
			catch (ArgumentNullException ane )
			{
				validateMsg = "The application " + AppName + "'s Service URL contains localhost. However, Dns.Resolve() failed due to ArgumentNullException\nSource : " + ane.Source + "\nMessage : " + ane.Message;
			}
			catch (NullReferenceException nre )
			{
				validateMsg = "The application " + AppName + "'s Service URL contains localhost. However, Dns.Resolve() failed due to NullReferenceException\nSource : " + nre.Source + "\nMessage : " + nre.Message;
			}
			catch (Exception e)
			{
				validateMsg = "The application " + AppName + "'s Service URL contains localhost. However, Dns.Resolve() failed due to Exception -- \nSource : " + e.Source + "\nMessage : " + e.Message + "\nSource : " + e.Source + "\nMessage : " + e.Message;
			}
			return false;
		}

		public long Dot2LongIP( string DottedIP)
		{
			if( DottedIP == "" )
			{
				return 0;
			}

			int i;
			string[] arrDec;
			long intResult;
			intResult = 0;
			arrDec = DottedIP.Split( '.' );

			for( i = 0; i < arrDec.Length; i++ )
			{
				intResult <<= 8;
				intResult += (long.Parse(arrDec[i]) % 256);
			}
			return intResult;
		}

		/// <summary>
		/// Written on every IsThisNonRoutable call and shared by all instances; zero until the
		/// first call.
		/// </summary>
		private static long classANonRoutable = 0;
		private static long classBNonRoutable = 0;
		private static long classCNonRoutable = 0;
		private static long classANetmask = 0;
		private static long classBNetmask = 0;
		private static long classCNetmask = 0;

		/// <summary>
		/// Compares AppURL and CertURL by host or domain the same way CheckDomains compares the
		/// support URL. Only on a match does it fetch CertURL so that the certificate policy sees
		/// the server certificate.
		/// </summary>
		private bool CheckCertURL()
		{
			bool retVal;
			retVal = false;
			Regex urlParse = new Regex(@"^(?<proto>\w+)://(?<host>[\w\-]*)(?<port>:\d+)?(/.*)?$", RegexOptions.IgnoreCase);
			string aUrlHost = "";
			string cUrlHost = "";
			Match aUrlMatch = urlParse.Match(AppURL);
			Match cUrlMatch = urlParse.Match(CertURL);
			
			if( aUrlMatch.Success && cUrlMatch.Success )
			{
				aUrlHost = aUrlMatch.Result( "${host}" );
				cUrlHost = cUrlMatch.Result( "${host}" );
				if( aUrlHost == cUrlHost )
				{
					validateMsg = "";
					retVal = true;
				}else
				{
					validateMsg = "QBWC1000: The host names for " + AppName + 
						"'s service and ssl certificate URLs do no match";
					retVal = false;
				}
			}else
			{
				urlParse = new Regex(@"^(?<proto>\w+)://(?<host>[\w\-]+\.)*(?<domain>[\w\-]+\.[\w\-]+)(?<port>:\d+)?(/.*)?$", RegexOptions.IgnoreCase);
				aUrlHost = "";
				cUrlHost = "";
				aUrlMatch = urlParse.Match(AppURL);
				cUrlMatch = urlParse.Match(CertURL);
				validateMsg = "QBWC1000: The domain names for " + AppName + 
					"'s service and ssl certificate URLs do not match";
				if( aUrlMatch.Success && cUrlMatch.Success )
				{
					aUrlHost = aUrlMatch.Result( "${domain}" );
					cUrlHost = cUrlMatch.Result( "${domain}" );
					if( aUrlHost == cUrlHost )
					{
						validateMsg = "";
						retVal = true;
					}else
					{
						retVal = false;
					}
				}
			}
			//If any of the above checks fail, then just retVal == false.
			//If we have a cert, we'll have to know about it.
			if (retVal == true)
			{
				//check for a valid cert using this very clunky mess
				try {
					//The order in which we do the following is VERY IMPORTANT!!
					myCertPolicy myPolicy = new myCertPolicy();
					// ServicePointManager.CertificatePolicy is process-wide, so the previous
					// policy is kept and put back after a successful probe.
					System.Net.ICertificatePolicy oldPolicy = ServicePointManager.CertificatePolicy;
					ServicePointManager.CertificatePolicy = myPolicy; //Replace the policy.
					string url = CertURL;
					
					HttpWebRequest  request = (HttpWebRequest)WebRequest.Create(url);
					// When myPolicy rejects the certificate, GetResponse throws and the catch
					// below handles it.
					HttpWebResponse response = (HttpWebResponse)request.GetResponse(); //This triggers the certification validation.
					response.Close();
					
					//Save the contents of myPolicy for later, then restore the old policy.
					certName = myPolicy.certName;
					certIssuer = myPolicy.certIssuer;
					certExpires = myPolicy.certExpires;
					ServicePointManager.CertificatePolicy = oldPolicy;
				}
				catch(Exception e)
				{
					// The failure is logged in full with stack trace and inner exception, while
					// validateMsg stays as the match above cleared it.
					string error = null;
					error = "QBWC1048: QuickBooks Web Connector could not verify the web application server certificate:\n\n\n";
					error += "StackTrace:\n" + e.StackTrace + "\n\n";
					error += "Message (description of the exception):\n" + e.Message + "\n\n";
					error += "Source (name of application or object that caused the exception):\n" + e.Source + "\n\n";
					error += "TargetSite (method that threw the exception):\n" + e.TargetSite + "\n\n";
					error += "InnerException:\n" + e.InnerException + "\n\n";
					
					// A 405 reply suggests AppURL refuses GET requests, so a hint about a separate
					// CertURL is appended.
					if (e.Message.IndexOf("(405) Method Not Allowed") >= 0)
						error += "\r\n\r\nNote: One possible solution is to either make AppURL handle " +
							"GETs, or (more likely) add a <CertURL> specification in the .qwc file " +
							"pointing to a sibling URL that can handle GET's and whose certificate " +
							"can be verified.";
					
					Logger.getLogger().log(error);

					retVal = false;
				}
			}
			return retVal;
		}

		public string ValidateMsg
		{
			get { return validateMsg; }
		}

		/// <summary>
		/// The only settable description field.
		/// </summary>
		public string AppName
		{
			get { return mAppName; }
			set { mAppName = value; }
		}
		public string AppID
		{
			get { return mAppID; }
		}
		public string AppURL
		{
			get { return mAppURL; }
		}
		public string AppDesc
		{
			get { return mAppDesc; }
		}
		public string AppSupport
		{
			get { return mAppSupport; }
		}
		public string Username
		{
			get { return mUsername; }
		}
		public string OwnerID
		{
			get { return mOwnerID; }
		}
		public string FileID
		{
			get { return mFileID; }
		}
		public string QBType
		{
			get { return mQBType; }
		}
		public string Style
		{
			get { return mStyle; }
		}
		
		public string CertURL
		{
			get { return mCertURL; }
		}
		
		public string AuthFlags
		{
			get { return mAuthFlags; }
		}
		
		public string RunEvery
		{
			get { return mRunEvery; }
		}

		public string CertName
		{
			get { return certName; }
		}

		public string CertIssuer
		{
			get { return certIssuer; }
		}

		public string CertExpires
		{
			get { return certExpires; }
		}

	}
	
	
	#region Cert Policy Class
	/// <summary>
	/// Rejects any certificate with a reported problem. For an accepted one, it records the text
	/// after CN= in the subject and issuer, plus the expiry string, in its public fields.
	/// </summary>
	class myCertPolicy : ICertificatePolicy
	{
		
		public string certName = "";
		public string certIssuer = "";
		public string certExpires = "";
		
		public bool CheckValidationResult(System.Net.ServicePoint srvPoint, X509Certificate cert,
		                                  System.Net.WebRequest request, int certificateProblem)
		{
			
			// A nonzero problem code makes the probing GetResponse fail, and the name fields stay
			// empty.
			if (certificateProblem != 0)
			{
				return false;
			}
			
			//Do some parsing of the certificate names
			string certTemp = cert.GetName();
			
			// Skips the three characters of CN= and stops at the next comma, e.g. CN=svc.host,
			// O=Org gives svc.host; without CN the whole name is kept.
			int cindex = certTemp.IndexOf("CN");
			if (cindex >= 0)
			{
				int findex = certTemp.IndexOf(",", cindex);
				if (findex >= 0)
					certName = certTemp.Substring(cindex+3, findex-(cindex+3));
				else
					certName = certTemp.Substring(cindex+3);
			}
			else
				certName = certTemp;
			
			
			// The issuer is parsed the same way as the subject.
			certTemp = cert.GetIssuerName();
			cindex = certTemp.IndexOf("CN");
			if (cindex >= 0)
			{
				int findex = certTemp.IndexOf(",", cindex);
				if (findex >= 0)
					certIssuer = certTemp.Substring(cindex+3, findex-(cindex+3));
				else
					certIssuer = certTemp.Substring(cindex+3);
			}
			else
				certIssuer = certTemp;
			
			certExpires = cert.GetExpirationDateString();
			
			return true;
		}
	}
	#endregion
}
