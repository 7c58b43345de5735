// Stand-in for an application's web service (the real one cannot be had here): a small SOAP
// server that answers the connector's seven calls in rpc/encoded, document/literal (bare) and
// document/literal wrapped form, hands out qbXML requests from a folder and saves the responses.
// Run under Mono: mono WCWebService.exe <port> <settings file>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;

namespace WCWebService
{
	/// <summary>
	/// Answers on http://localhost:&lt;port&gt;/ (any path). POSTs are SOAP calls; a GET gets a small
	/// page, so the address also serves as the .qwc AppSupport URL. Settings are key=value lines
	/// ('#' starts a comment); relative folders are taken from the settings file's folder.
	/// </summary>
	class Program
	{
		const string NS = "http://developer.intuit.com/";
		const string SoapNS = "http://schemas.xmlsoap.org/soap/envelope/";
		const string EncNS = "http://schemas.xmlsoap.org/soap/encoding/";
		const string XsiNS = "http://www.w3.org/2001/XMLSchema-instance";
		static readonly string[] Operations = { "clientVersion", "authenticate", "sendRequestXML", "receiveResponseXML", "connectionError", "getLastError", "closeConnection" };

		/// <summary>One authenticated exchange: the request files it hands out and how far it got.</summary>
		class Session { public List<string> Files; public int Sent; public string LastError = ""; }

		/// <summary>A fault caused by the caller (faultcode soap:Client).</summary>
		class ClientFault : Exception { public ClientFault(string message) : base(message) { } }

		static readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
		static string baseDir;

		static int Main(string[] args)
		{
			int port;
			if (args.Length != 2 || !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("usage: mono WCWebService.exe <port> <settings file>");
				return 2;
			}
			baseDir = Path.GetDirectoryName(Path.GetFullPath(args[1]));
			foreach (string raw in File.ReadAllLines(args[1]))
			{
				string line = raw.Trim();
				int eq = line.IndexOf('=');
				if (!line.StartsWith("#") && eq > 0)
					settings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
			}
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://localhost:" + port + "/");
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("WCWebService stand-in listening on http://localhost:" + port + "/, requests from " + Folder("RequestFolder"));
			while (true)
				Serve(listener.GetContext());
		}

		static string Setting(string key)
		{
			string value;
			return settings.TryGetValue(key, out value) ? value : "";
		}

		static string Folder(string key)
		{
			return Path.Combine(baseDir, Setting(key));
		}

		static void Serve(HttpListenerContext ctx)
		{
			string reply, contentType = "text/xml; charset=utf-8";
			int status = 200;
			try
			{
				if (ctx.Request.HttpMethod == "POST")
					reply = Call(ctx.Request);
				else
				{
					reply = "<html><body>Stand-in for an application's web service (QBWebConnector).</body></html>";
					contentType = "text/html; charset=utf-8";
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("  fault: " + e.Message);
				status = 500;
				reply = Envelope(w =>
				{
					w.WriteStartElement("soap", "Fault", SoapNS);
					w.WriteElementString("faultcode", e is ClientFault || e is XmlException ? "soap:Client" : "soap:Server");
					w.WriteElementString("faultstring", e.Message);
					w.WriteEndElement();
				});
			}
			byte[] bytes = new UTF8Encoding(false).GetBytes(reply);
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = contentType;
			ctx.Response.ContentLength64 = bytes.Length;
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
			ctx.Response.Close();
		}

		#region SOAP
		/// <summary>
		/// The operation is the Body's first element when it names one (RPC if an encodingStyle is
		/// declared on it or above, else DocWrapped); otherwise the parameters sit directly in the
		/// Body (Document) and SOAPAction names the operation. Parameters are taken by local name.
		/// </summary>
		static string Call(HttpListenerRequest request)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(request.InputStream);
			XmlElement body = Child(doc.DocumentElement, "Body");
			if (body == null)
				throw new ClientFault("No SOAP Body");
			XmlElement first = Child(body, null);
			string op, style = "Document";
			XmlElement parent = body;
			if (first != null && Operations.Contains(first.LocalName))
			{
				op = first.LocalName;
				parent = first;
				style = "DocWrapped";
				for (XmlElement e = first; e != null; e = e.ParentNode as XmlElement)
					if (e.HasAttribute("encodingStyle", SoapNS))
						style = "RPC";
			}
			else
			{
				op = (request.Headers["SOAPAction"] ?? "").Trim().Trim('"');
				op = op.Substring(op.LastIndexOf('/') + 1);
			}
			Dictionary<string, string> p = new Dictionary<string, string>();
			foreach (XmlNode node in parent.ChildNodes)
				if (node is XmlElement)
					p[node.LocalName] = ((XmlElement)node).GetAttribute("nil", XsiNS) == "true" ? null : node.InnerText;
			Func<string, string> arg = name => p.ContainsKey(name) ? p[name] : null;
			object result = Dispatch(op, arg);
			string shown = (result is string[] ? string.Join(", ", (string[])result) : Convert.ToString(result)).Replace("\r", "").Replace("\n", " ");
			Console.WriteLine("{0:HH:mm:ss} {1} ({2}) -> {3}", DateTime.Now, op, style, shown.Length > 60 ? shown.Substring(0, 60) + "..." : shown);
			return Answer(op, style, result);
		}

		/// <summary>rpc/encoded: typed, unqualified result; literal: result and items in NS.</summary>
		static string Answer(string op, string style, object result)
		{
			bool rpc = style == "RPC";
			string ns = rpc ? "" : NS;
			return Envelope(w =>
			{
				if (style != "Document")
					w.WriteStartElement(rpc ? "tns" : "", op + "Response", NS);
				if (rpc)
					w.WriteAttributeString("soap", "encodingStyle", SoapNS, EncNS);
				w.WriteStartElement(op + "Result", ns);
				string[] items = result as string[];
				if (rpc)
					w.WriteAttributeString("xsi", "type", XsiNS, items != null ? "soapenc:Array" : result is int ? "xsd:int" : "xsd:string");
				if (items != null)
				{
					if (rpc)
						w.WriteAttributeString("soapenc", "arrayType", EncNS, "xsd:string[" + items.Length + "]");
					foreach (string item in items)
					{
						w.WriteStartElement(rpc ? "item" : "string", ns);
						if (rpc)
							w.WriteAttributeString("xsi", "type", XsiNS, "xsd:string");
						w.WriteString(item);
						w.WriteEndElement();
					}
				}
				else if (result == null)
					w.WriteAttributeString("xsi", "nil", XsiNS, "true");
				else
					w.WriteString(result.ToString());
			});
		}

		static string Envelope(Action<XmlWriter> writeBody)
		{
			StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			using (XmlWriter w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				w.WriteStartElement("soap", "Envelope", SoapNS);
				w.WriteAttributeString("xmlns", "xsi", null, XsiNS);
				w.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
				w.WriteAttributeString("xmlns", "soapenc", null, EncNS);
				w.WriteStartElement("soap", "Body", SoapNS);
				writeBody(w);
				w.WriteEndDocument();
			}
			return sb.ToString();
		}

		static XmlElement Child(XmlElement parent, string localName)
		{
			if (parent != null)
				foreach (XmlNode node in parent.ChildNodes)
					if (node is XmlElement && (localName == null || node.LocalName == localName))
						return (XmlElement)node;
			return null;
		}
		#endregion

		#region Operations
		static object Dispatch(string op, Func<string, string> arg)
		{
			string ticket = arg("ticket") ?? "";
			Session session;
			switch (op)
			{
				case "clientVersion":
					return ClientVersion(arg("strVersion"));
				case "authenticate":
					return Authenticate(arg("strUserName"), arg("strPassword"));
				case "sendRequestXML":
					session = Find(ticket);
					return session.Sent < session.Files.Count ? File.ReadAllText(session.Files[session.Sent++]) : "";
				case "receiveResponseXML":
					return Receive(Find(ticket), arg("response"), arg("hresult"), arg("message"));
				case "connectionError":
					Console.WriteLine("  connection error " + arg("hresult") + ": " + arg("message"));
					sessions.Remove(ticket);
					return "done";
				case "getLastError":
					return sessions.TryGetValue(ticket, out session) ? session.LastError : "";
				case "closeConnection":
					sessions.Remove(ticket);
					return "OK";
			}
			throw new ClientFault("Unknown operation '" + op + "'");
		}

		static Session Find(string ticket)
		{
			Session session;
			if (!sessions.TryGetValue(ticket, out session))
				throw new ClientFault("Unknown ticket '" + ticket + "'");
			return session;
		}

		/// <summary>"" when the client is at least MinClientVersion, else "W:..." or "E:..." (BelowMinVersion).</summary>
		static string ClientVersion(string version)
		{
			Version have, need;
			if (!Version.TryParse(Setting("MinClientVersion"), out need) || !Version.TryParse(version ?? "", out have) || have >= need)
				return "";
			return Setting("BelowMinVersion").ToUpper() == "E"
				? "E:QBWebConnector " + version + " is too old; version " + need + " or later is required."
				: "W:QBWebConnector " + version + " is older than " + need + "; please update it.";
		}

		/// <summary>
		/// [ticket, NVU | NONE (no request files) | CompanyFile ("" = the open one, or e.g. BUSY)],
		/// then Postpone and MinInterval when set.
		/// </summary>
		static string[] Authenticate(string user, string password)
		{
			string ticket = Guid.NewGuid().ToString();
			List<string> ret = new List<string> { ticket };
			string folder = Folder("RequestFolder");
			List<string> files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal).ToList() : new List<string>();
			if (user != Setting("UserName") || password != Setting("Password"))
				ret.Add("NVU");
			else if (files.Count == 0)
				ret.Add("NONE");
			else
			{
				ret.Add(Setting("CompanyFile"));
				sessions[ticket] = new Session { Files = files };
			}
			if (Setting("Postpone") != "" || Setting("MinInterval") != "")
				ret.Add(Setting("Postpone"));
			if (Setting("MinInterval") != "")
				ret.Add(Setting("MinInterval"));
			return ret.ToArray();
		}

		/// <summary>
		/// Saves the response and answers the percent done, or -1 (the reason kept for getLastError)
		/// for an hresult or a status with statusSeverity="Error" (or a non-zero code without severity).
		/// </summary>
		static int Receive(Session session, string response, string hresult, string message)
		{
			string name = session.Sent > 0 ? Path.GetFileNameWithoutExtension(session.Files[session.Sent - 1]) : "response";
			string error = null;
			if (!string.IsNullOrEmpty(response))
			{
				Directory.CreateDirectory(Folder("ResponseFolder"));
				File.WriteAllText(Path.Combine(Folder("ResponseFolder"), DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + name + "-response.xml"), response);
			}
			if (!string.IsNullOrEmpty(hresult))
				error = "Host error " + hresult + ": " + message;
			else
			{
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(response ?? "");
					foreach (XmlElement rs in doc.SelectNodes("//*[@statusCode]"))
					{
						string severity = rs.GetAttribute("statusSeverity"), code = rs.GetAttribute("statusCode");
						if (error == null && (severity.Equals("Error", StringComparison.OrdinalIgnoreCase) || (severity == "" && code != "0")))
							error = rs.LocalName + " statusCode " + code + ": " + rs.GetAttribute("statusMessage");
					}
				}
				catch (XmlException e)
				{
					error = "Response is not XML: " + e.Message;
				}
			}
			if (error != null)
			{
				session.LastError = error;
				return -1;
			}
			return Math.Min(100, session.Sent * 100 / session.Files.Count);
		}
		#endregion
	}
}
