/*
 * Compile-time constants shared across the program: a troubleshooting address, scheduling and
 * retry defaults, and a font size.
 */
namespace QBWebConnector
{
    public sealed class GlobalConstants
    {
        public const string TROUBLESHOOT_SITE = "http://test.developer.example/QBWC/TroubleshootQBWC/index.aspx";
        public const int DEFAULT_INTERVAL_FOR_SCHED_UPDATE = 60;
        public const int DEFAULT_MAX_CONN_RETRIES = 10;
        public const int EVERYMIN_FONTSIZE = 9;
    }
}
