// A plain stand-in for the accounting host's side of its request processors (the host program
// can't run here). Compiled into both Interop.QBXMLRP2 and Interop.QBPOSXMLRPLIB. The "host" is a
// small XML company file (see stubs/company/): QBSTUB_COMPANY_FILE names the one that is open;
// unset means the host is not running, a value that is not an existing file means it runs with no
// company file open. Data extension adds are written back into that file.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Xml;

namespace QBStandIn
{
    internal class Host
    {
        readonly bool pos;
        readonly string root;
        bool connected;
        string ticket, file;
        XmlDocument co;

        internal Host(bool pos) { this.pos = pos; root = pos ? "QBPOSXML" : "QBXML"; }

        // The stand-in's own HRESULTs (customer bit set), and the statusCode of every request it refuses.
        const uint NotConnected = 0xA0040001, NotRunning = 0xA0040002, NoFileOpen = 0xA0040003, BadFile = 0xA0040004, BadTicket = 0xA0040005;
        const int Refused = -1;

        // The message ends with the HRESULT in parentheses, e.g. "... (0xA0040001)", the only "(" in it.
        static COMException Err(uint hr, string text)
        {
            return new COMException(text.Replace('(', '[').Replace(')', ']') + " (0x" + hr.ToString("X8") + ")", unchecked((int)hr));
        }

        internal void Open() { connected = true; }
        internal void Close() { connected = false; ticket = null; }
        internal void End(string t) { if (t == ticket) ticket = null; }

        internal string Begin(string name)
        {
            if (!connected) throw Err(NotConnected, "The stand-in host has no open connection: OpenConnection comes before BeginSession.");
            if (pos && name != null && name.Contains("Company Data="))
                name = name.Substring(name.IndexOf("Company Data=") + 13).Split(';')[0];
            string open = Environment.GetEnvironmentVariable("QBSTUB_COMPANY_FILE");
            if (string.IsNullOrEmpty(name))
            {
                if (open == null)
                    throw Err(NotRunning, "The stand-in host is not running: QBSTUB_COMPANY_FILE is unset and BeginSession named no company file.");
                if (!File.Exists(open))
                    throw Err(NoFileOpen, "The stand-in host has no company file open and BeginSession named none.");
                name = open;
            }
            else if (!File.Exists(name))
                throw Err(BadFile, "The company file \"" + name + "\" could not be found.");
            co = new XmlDocument();
            try { co.Load(name); }
            catch (XmlException e) { throw Err(BadFile, "The company file \"" + name + "\" is not valid XML: " + e.Message); }
            file = Path.GetFullPath(name);
            return ticket = "{" + Guid.NewGuid().ToString() + "}";
        }

        void Check(string t)
        {
            if (!connected || ticket == null || t != ticket)
                throw Err(BadTicket, "The stand-in host has no session open with this ticket.");
        }

        string Text(string name) { XmlNode n = co.DocumentElement.SelectSingleNode(name); return n == null ? null : n.InnerText.Trim(); }
        internal string FileName(string t) { Check(t); return file; }
        internal string[] Versions(string t)
        {
            Check(t);
            // The versions come from the company file, or are the single version 1.0 when it lists
            // none. The real host reports the versions it actually supports.
            return (Text(pos ? "POSVersions" : "Versions") ?? "1.0").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        }

        static string E(string s) { return SecurityElement.Escape(s ?? ""); }
        static string Val(XmlNode n, string child) { XmlNode c = n == null ? null : n.SelectSingleNode(child); return c == null ? "" : c.InnerText.Trim(); }
        static bool Same(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
        static string El(string name, string v) { return "<" + name + ">" + E(v) + "</" + name + ">"; }

        // Stored definitions/values of an owner (and name, when given).
        XmlNode[] Stored(string kind, string owner, string name)
        {
            return co.DocumentElement.SelectNodes(kind).Cast<XmlNode>()
                .Where(n => (owner == null || Same(Val(n, "OwnerID"), owner)) && (name == null || Same(Val(n, "DataExtName"), name))).ToArray();
        }

        string ExtRet(XmlNode x)
        {
            XmlNode[] def = Stored("DataExtDef", Val(x, "OwnerID"), Val(x, "DataExtName"));
            return "<DataExtRet>" + El("OwnerID", Val(x, "OwnerID")) + El("DataExtName", Val(x, "DataExtName"))
                + El("DataExtType", def.Length > 0 ? Val(def[0], "DataExtType") : "STR255TYPE") + El("DataExtValue", Val(x, "DataExtValue")) + "</DataExtRet>";
        }

        void Store(string kind, XmlNode from)
        {
            XmlElement e = co.CreateElement(kind);
            e.InnerXml = from.InnerXml;
            co.DocumentElement.AppendChild(e);
            co.Save(file);
        }

        internal string Process(string t, string xml)
        {
            Check(t);
            string head = "<?xml version=\"1.0\" ?><" + root + "><" + root + "MsgsRs";
            XmlNode msgs = null;
            try
            {
                XmlDocument rq = new XmlDocument { XmlResolver = null };
                rq.LoadXml(xml);
                msgs = rq.DocumentElement.SelectSingleNode(root + "MsgsRq");
                if (rq.DocumentElement.Name != root || msgs == null) throw new XmlException("the request has no " + root + "/" + root + "MsgsRq element.");
            }
            catch (Exception e)
            {
                return head + " statusCode=\"" + Refused + "\" statusSeverity=\"Error\" statusMessage=\"" + E("The request could not be parsed: " + e.Message) + "\" /></" + root + ">";
            }
            co.Load(file);
            bool stop = msgs.Attributes["onError"]?.Value == "stopOnError";
            StringBuilder sb = new StringBuilder(head + ">");
            foreach (XmlElement r in msgs.ChildNodes.OfType<XmlElement>().Where(r => r.Name.EndsWith("Rq")))
                if (Answer(r, sb) && stop) break;
            return sb.Append("</" + root + "MsgsRs></" + root + ">").ToString();
        }

        // Appends the ...Rs for one ...Rq; true when it is an error.
        bool Answer(XmlElement r, StringBuilder sb)
        {
            string n = r.Name.Substring(0, r.Name.Length - 2), owner = Val(r, "OwnerID"), body = "", msg = "Done.";
            int code = 0;
            XmlNode add = r.SelectSingleNode(n);
            string extOwner = Val(add, "OwnerID"), extName = Val(add, "DataExtName");
            try
            {
                switch (n)
                {
                    case "HostQuery":
                        body = "<HostRet><ProductName>Stand-in host</ProductName>" + El("Country", Text("Country") ?? "US")
                            + string.Concat(Versions(ticket).Select(v => El("SupportedQBXMLVersion", v))) + "</HostRet>";
                        break;
                    case "CompanyQuery":
                        body = "<CompanyRet>" + El("CompanyName", Text("CompanyName")) + string.Concat(r.SelectNodes("OwnerID").Cast<XmlNode>()
                            .SelectMany(o => Stored("DataExt", o.InnerText.Trim(), null)).Select(ExtRet)) + "</CompanyRet>";
                        break;
                    case "PreferencesQuery":
                        XmlNode p = co.DocumentElement.SelectSingleNode("Preferences");
                        body = "<PreferencesRet>" + (p == null ? "" : p.InnerXml) + "</PreferencesRet>";
                        break;
                    case "DataExtDefQuery":
                        body = string.Concat(Stored("DataExtDef", owner == "" ? null : owner, null).Select(d => "<DataExtDefRet>" + d.InnerXml + "</DataExtDefRet>"));
                        if (body == "") { code = 1; msg = "The stand-in host did not find a matching object for this query."; }
                        break;
                    case "DataExtDefAdd":
                        // A second definition with the same owner and name is refused with
                        // statusCode -1 rather than with one of the host's numbered error codes.
                        if (Stored("DataExtDef", extOwner, extName).Length > 0) { code = Refused; msg = "OwnerID " + extOwner + " already defines \"" + extName + "\"."; }
                        else { Store("DataExtDef", add); body = "<DataExtDefRet>" + add.InnerXml + "</DataExtDefRet>"; }
                        break;
                    case "DataExtAdd":
                        if (Stored("DataExtDef", extOwner, extName).Length == 0) { code = Refused; msg = "OwnerID " + extOwner + " defines no \"" + extName + "\"."; break; }
                        foreach (XmlNode old in Stored("DataExt", extOwner, extName)) co.DocumentElement.RemoveChild(old);
                        Store("DataExt", add);
                        body = ExtRet(add);
                        break;
                    case "DataExtDel":
                        XmlNode[] gone = Stored("DataExt", extOwner, extName);
                        if (gone.Length == 0) { code = Refused; msg = "OwnerID " + extOwner + " has no stored \"" + extName + "\"."; break; }
                        foreach (XmlNode old in gone) co.DocumentElement.RemoveChild(old);
                        co.Save(file);
                        body = "<DataExtDelRet>" + El("OwnerID", extOwner) + El("DataExtName", extName) + "</DataExtDelRet>";
                        break;
                    default:
                        code = Refused; msg = "The stand-in host does not handle " + r.Name + ".";
                        break;
                }
            }
            catch (Exception e) { code = Refused; body = ""; msg = "The stand-in host failed on " + r.Name + ": " + e.Message; }
            XmlAttribute id = r.Attributes["requestID"];
            sb.Append("<" + n + "Rs" + (id == null ? "" : " requestID=\"" + E(id.Value) + "\"") + " statusCode=\"" + code
                + "\" statusSeverity=\"" + (code == Refused ? "Error" : "Info") + "\" statusMessage=\"" + E(msg) + "\">" + body + "</" + n + "Rs>");
            return code == Refused;
        }
    }
}
