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

        // The message ends with the HRESULT in parentheses, e.g. "... (0x80040410)", the only "(" in it.
        static COMException Err(uint hr, string text)
        {
            return new COMException(text.Replace('(', '[').Replace(')', ']') + " (0x" + hr.ToString("X8") + ")", unchecked((int)hr));
        }

        internal void Open() { connected = true; }
        internal void Close() { connected = false; ticket = null; }
        internal void End(string t) { if (t == ticket) ticket = null; }

        internal string Begin(string name)
        {
            if (!connected) throw Err(0x80040413, "The connection has not been opened; call OpenConnection first.");
            if (pos && name != null && name.Contains("Company Data="))
                name = name.Substring(name.IndexOf("Company Data=") + 13).Split(';')[0];
            string open = Environment.GetEnvironmentVariable("QBSTUB_COMPANY_FILE");
            if (string.IsNullOrEmpty(name))
            {
                if (open == null)
                    throw Err(0x80040410, "Could not start QuickBooks. If QuickBooks is not running, a call to the \"BeginSession\" method must include the name of the QuickBooks company data file.");
                if (!File.Exists(open))
                    throw Err(0x80040411, "No company data file is open. If the QuickBooks company data file is not open, a call to the \"BeginSession\" method must include the name of the data file.");
                name = open;
            }
            else if (!File.Exists(name))
                throw Err(0x80040412, "The company data file \"" + name + "\" could not be found.");
            co = new XmlDocument();
            try { co.Load(name); }
            catch (XmlException e) { throw Err(0x80040412, "The company data file \"" + name + "\" is not valid: " + e.Message); }
            file = Path.GetFullPath(name);
            return ticket = "{" + Guid.NewGuid().ToString() + "}";
        }

        void Check(string t)
        {
            if (!connected || ticket == null || t != ticket)
                throw Err(0x80040414, "The ticket parameter is invalid or the session has ended.");
        }

        string Text(string name) { XmlNode n = co.DocumentElement.SelectSingleNode(name); return n == null ? null : n.InnerText.Trim(); }
        internal string FileName(string t) { Check(t); return file; }
        internal string[] Versions(string t)
        {
            Check(t);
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
                return head + " statusCode=\"-1\" statusSeverity=\"Error\" statusMessage=\"" + E("The request could not be parsed: " + e.Message) + "\" /></" + root + ">";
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
            string n = r.Name.Substring(0, r.Name.Length - 2), owner = Val(r, "OwnerID"), body = "", msg = "Status OK";
            int code = 0;
            XmlNode add = r.SelectSingleNode(n);
            string extOwner = Val(add, "OwnerID"), extName = Val(add, "DataExtName");
            try
            {
                switch (n)
                {
                    case "HostQuery":
                        body = "<HostRet><ProductName>QuickBooks stand-in</ProductName>" + El("Country", Text("Country") ?? "US")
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
                        if (body == "") { code = 1; msg = "The query did not find a matching object in the company file."; }
                        break;
                    case "DataExtDefAdd":
                        if (Stored("DataExtDef", extOwner, extName).Length > 0) { code = 3100; msg = "The data extension name \"" + extName + "\" is already in use for OwnerID " + extOwner + "."; }
                        else { Store("DataExtDef", add); body = "<DataExtDefRet>" + add.InnerXml + "</DataExtDefRet>"; }
                        break;
                    case "DataExtAdd":
                        if (Stored("DataExtDef", extOwner, extName).Length == 0) { code = 3120; msg = "There is no data extension definition \"" + extName + "\" for OwnerID " + extOwner + "."; break; }
                        foreach (XmlNode old in Stored("DataExt", extOwner, extName)) co.DocumentElement.RemoveChild(old);
                        Store("DataExt", add);
                        body = ExtRet(add);
                        break;
                    case "DataExtDel":
                        XmlNode[] gone = Stored("DataExt", extOwner, extName);
                        if (gone.Length == 0) { code = 3120; msg = "There is no data extension \"" + extName + "\" for OwnerID " + extOwner + "."; break; }
                        foreach (XmlNode old in gone) co.DocumentElement.RemoveChild(old);
                        co.Save(file);
                        body = "<DataExtDelRet>" + El("OwnerID", extOwner) + El("DataExtName", extName) + "</DataExtDelRet>";
                        break;
                }
            }
            catch (Exception e) { code = 3000; body = ""; msg = "The request could not be handled: " + e.Message; }
            XmlAttribute id = r.Attributes["requestID"];
            sb.Append("<" + n + "Rs" + (id == null ? "" : " requestID=\"" + E(id.Value) + "\"") + " statusCode=\"" + code
                + "\" statusSeverity=\"" + (code > 1 ? "Error" : "Info") + "\" statusMessage=\"" + E(msg) + "\">" + body + "</" + n + "Rs>");
            return code > 1;
        }
    }
}
