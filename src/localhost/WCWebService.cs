using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;

namespace QBWebConnector.localhost
{
	/// <summary>
	/// SOAP form of the calls to an application's web service, from the .qwc Style field.
	/// </summary>
	public enum WSStyle { RPC, Document, DocWrapped }

	/// <summary>
	/// Client for the seven calls the connector makes to an application's web service at Url,
	/// each sent in the form that Style names. The envelopes are written and read here instead of
	/// through attributed methods and Invoke, because Mono generates XmlSerializer code for those at
	/// run time and cannot without the mcs compiler; Url, Timeout, Proxy, Credentials, UserAgent
	/// and cookies still come from SoapHttpClientProtocol, which requires the binding attribute.
	/// </summary>
	[WebServiceBinding(Name = "WCWebServiceSoap", Namespace = NS)]
	public class WCWebService : SoapHttpClientProtocol
	{
		private const string NS = "http://developer.intuit.com/";
		private const string SoapNS = "http://schemas.xmlsoap.org/soap/envelope/";
		private const string EncNS = "http://schemas.xmlsoap.org/soap/encoding/";
		private const string XsiNS = "http://www.w3.org/2001/XMLSchema-instance";

		/// <summary>
		/// RPC is rpc/encoded: an element named after the operation holds unqualified, xsi:typed
		/// parameters. Document and DocWrapped are document/literal with parameters in NS; DocWrapped
		/// wraps them in an element named after the operation (as ASMX services expect), Document
		/// puts each one directly in the Body and names the operation only by SOAPAction.
		/// Document unless set.
		/// </summary>
		public WSStyle Style { get; set; } = WSStyle.Document;

		public WCWebService() : this("http://localhost/WCWebService/WCWebService.asmx", WSStyle.Document) { }

		public WCWebService(string url, WSStyle style)
		{
			Url = url;
			Style = style;
		}

		#region Calls
		public string clientVersion(string strVersion)
		{
			return Text(Call("clientVersion", "strVersion", strVersion));
		}

		public string[] authenticate(string strUserName, string strPassword)
		{
			XmlElement ret = Call("authenticate", "strUserName", strUserName, "strPassword", strPassword);
			if (Text(ret) == null)
				return null;
			List<string> items = new List<string>();
			foreach (XmlNode item in ret.ChildNodes)
				if (item is XmlElement)
					items.Add(Text(Deref((XmlElement)item)));
			return items.ToArray();
		}

		public string sendRequestXML(string ticket, string strHCPResponse, string strCompanyFileName, string qbXMLCountry, int qbXMLMajorVers, int qbXMLMinorVers)
		{
			return Text(Call("sendRequestXML", "ticket", ticket, "strHCPResponse", strHCPResponse, "strCompanyFileName", strCompanyFileName,
				"qbXMLCountry", qbXMLCountry, "qbXMLMajorVers", qbXMLMajorVers, "qbXMLMinorVers", qbXMLMinorVers));
		}

		/// <summary>A missing or nil result gives 0, as a generated proxy would.</summary>
		public int receiveResponseXML(string ticket, string response, string hresult, string message)
		{
			string ret = Text(Call("receiveResponseXML", "ticket", ticket, "response", response, "hresult", hresult, "message", message));
			return Convert.ToInt32(ret == null ? null : ret.Trim(), CultureInfo.InvariantCulture);
		}

		public string connectionError(string ticket, string hresult, string message)
		{
			return Text(Call("connectionError", "ticket", ticket, "hresult", hresult, "message", message));
		}

		public string getLastError(string ticket)
		{
			return Text(Call("getLastError", "ticket", ticket));
		}

		public string closeConnection(string ticket)
		{
			return Text(Call("closeConnection", "ticket", ticket));
		}
		#endregion

		#region SOAP
		/// <summary>
		/// Posts operation with its (name, value) parameter pairs and returns the result element:
		/// the first child of the "operationResponse" element, or for a bare answer the first Body
		/// element itself; null when there is none. A SOAP Fault is thrown as SoapException.
		/// </summary>
		private XmlElement Call(string operation, params object[] nameValues)
		{
			WebRequest request = GetWebRequest(new Uri(Url));
			request.Method = "POST";
			request.ContentType = "text/xml; charset=utf-8";
			request.Headers["SOAPAction"] = "\"" + NS + operation + "\"";
			using (Stream stream = request.GetRequestStream())
				WriteEnvelope(stream, operation, nameValues);

			XmlDocument doc = new XmlDocument();
			try
			{
				using (WebResponse response = GetWebResponse(request))
				using (Stream stream = response.GetResponseStream())
					doc.Load(stream);
			}
			catch (WebException we) when (we.Response != null && we.Response.ContentType != null && we.Response.ContentType.Contains("xml"))
			{
				// A fault arrives with HTTP status 500; its envelope is read below.
				using (Stream stream = we.Response.GetResponseStream())
					doc.Load(stream);
				if (doc.GetElementsByTagName("Fault", SoapNS).Count == 0)
					throw;
			}
			XmlElement body = FirstElement(doc.DocumentElement, "Body");
			XmlElement first = FirstElement(body, null);
			if (first == null)
				return null;
			if (first.LocalName == "Fault" && first.NamespaceURI == SoapNS)
			{
				XmlElement code = FirstElement(first, "faultcode"), text = FirstElement(first, "faultstring");
				throw new SoapException(text == null ? "SOAP Fault" : text.InnerText,
					new XmlQualifiedName(code == null ? "Server" : code.InnerText.Substring(code.InnerText.IndexOf(':') + 1), SoapNS));
			}
			return Deref(first.LocalName == operation + "Response" ? FirstElement(first, null) : first);
		}

		private void WriteEnvelope(Stream stream, string operation, object[] nameValues)
		{
			bool rpc = Style == WSStyle.RPC;
			using (XmlWriter w = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
			{
				w.WriteStartElement("soap", "Envelope", SoapNS);
				w.WriteAttributeString("xmlns", "xsi", null, XsiNS);
				w.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
				w.WriteStartElement("soap", "Body", SoapNS);
				if (Style != WSStyle.Document)
					w.WriteStartElement(rpc ? "tns" : "", operation, NS);
				if (rpc)
					w.WriteAttributeString("soap", "encodingStyle", SoapNS, EncNS);
				for (int i = 0; i < nameValues.Length; i += 2)
				{
					object value = nameValues[i + 1];
					w.WriteStartElement((string)nameValues[i], rpc ? "" : NS);
					if (rpc)
						w.WriteAttributeString("xsi", "type", XsiNS, value is int ? "xsd:int" : "xsd:string");
					if (value == null)
						w.WriteAttributeString("xsi", "nil", XsiNS, "true");
					else
						w.WriteString(Convert.ToString(value, CultureInfo.InvariantCulture));
					w.WriteEndElement();
				}
				w.WriteEndDocument();
			}
		}

		/// <summary>First child element of parent with that local name (any name when null).</summary>
		private static XmlElement FirstElement(XmlElement parent, string localName)
		{
			if (parent != null)
				foreach (XmlNode node in parent.ChildNodes)
					if (node is XmlElement && (localName == null || node.LocalName == localName))
						return (XmlElement)node;
			return null;
		}

		/// <summary>Follows an rpc/encoded href="#id" to the multiRef element it points at.</summary>
		private static XmlElement Deref(XmlElement e)
		{
			string href = e == null ? "" : e.GetAttribute("href");
			if (!href.StartsWith("#"))
				return e;
			foreach (XmlElement target in e.OwnerDocument.GetElementsByTagName("*"))
				if (target.GetAttribute("id") == href.Substring(1))
					return target;
			return null;
		}

		/// <summary>Text of a result element; null when it is missing or xsi:nil.</summary>
		private static string Text(XmlElement e)
		{
			if (e == null || e.GetAttribute("nil", XsiNS) == "true" || e.GetAttribute("nil", XsiNS) == "1")
				return null;
			return e.InnerText;
		}
		#endregion
	}
}
