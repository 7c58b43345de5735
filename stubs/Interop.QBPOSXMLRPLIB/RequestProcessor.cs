// A plain stand-in for the accounting host's point-of-sale request processor (the host program
// can't run here): only the members the connector calls. The work is done by the StandInHost.cs
// linked in from ../Interop.QBXMLRP2.
namespace Interop.QBPOSXMLRPLIB
{
    public class RequestProcessor
    {
        readonly QBStandIn.Host host = new QBStandIn.Host(true);
        public void OpenConnection(string appID, string appName) { host.Open(); }
        public string BeginSession(string connectionString) { return host.Begin(connectionString); }
        public void EndSession(string ticket) { host.End(ticket); }
        public void CloseConnection() { host.Close(); }
        public string GetCurrentCompanyFileName(string ticket) { return host.FileName(ticket); }
        public object get_QBPOSXMLVersionsForSession(string ticket) { return host.Versions(ticket); }
        public string ProcessRequest(string ticket, string inputRequest) { return host.Process(ticket, inputRequest); }
    }
}
