// A plain stand-in for the accounting host's desktop request processor (the host program can't run
// here): only the members the connector calls. The work is done by StandInHost.cs.
namespace Interop.QBXMLRP2
{
    public enum QBXMLRPConnectionType { localQBD = 1 }

    public enum QBFileMode { qbFileOpenDoNotCare = 2 }

    public class AuthPreferences
    {
        public int AuthFlags { get; private set; }
        public void PutAuthFlags(int flags) { AuthFlags = flags; }
    }

    public class RequestProcessor2Class
    {
        readonly QBStandIn.Host host = new QBStandIn.Host(false);
        public AuthPreferences AuthPreferences { get; } = new AuthPreferences();
        public void OpenConnection2(string appID, string appName, QBXMLRPConnectionType connType) { host.Open(); }
        public string BeginSession(string qbFileName, QBFileMode reqFileMode) { return host.Begin(qbFileName); }
        public void EndSession(string ticket) { host.End(ticket); }
        public void CloseConnection() { host.Close(); }
        public string GetCurrentCompanyFileName(string ticket) { return host.FileName(ticket); }
        public string[] get_QBXMLVersionsForSession(string ticket) { return host.Versions(ticket); }
        public string ProcessRequest(string ticket, string inputRequest) { return host.Process(ticket, inputRequest); }
    }
}
