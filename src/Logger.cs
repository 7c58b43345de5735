using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;

namespace QBWebConnector
{
    /// <summary>
    /// Summary description for Logger.
    /// </summary>
    public class Logger
    {
        private String myProductName;
        private String myProductVersion;
        /// <summary>
        /// The file is shared by all users of the machine, while level and size are stored per
        /// user.
        /// </summary>
        private String logFileName = Application.CommonAppDataPath + "\\QWCLog.txt";
        /// <summary>
        /// 100 * 1024 = 102400 bytes. This is written to the registry on first run, and later runs
        /// replace it with the stored value.
        /// </summary>
        private int maxLogFileSize = 100/*KB*/ * 1024;
        private StreamWriter SW;
        private String level = "Debug";
        private static Logger myLogger = null;

        // Public properties of the Logger class
        // Log level options
        // DEBUG - logging on
        // NONE - no logging
        public String Level
        {
            get
            {
                return level;
            }
            set
            {
                level = value;
                setLevel(level);
            }
        }

        /// <summary>
        /// Logger
        /// </summary>
        /// <param name="productName"> Product Name</param>
        /// <param name="productVersion">Product Version</param>
        public Logger(String productName, String productVersion)
        {
            myProductName = productName;
            myProductVersion = productVersion;
            InitializeLog();
        }

        public static Logger getLogger()
        {
            // Only the first call creates the instance. Later calls, including the overload below,
            // ignore their product name.
            if(myLogger == null)
            {
                myLogger = new Logger( QBWebConnector.productName, QBWebConnector.productVersion);
            }
            return myLogger;
        }

        public static Logger getLogger( String productName )
        {
            if(myLogger == null)
            {
                myLogger = new Logger( productName, QBWebConnector.productVersion );
            }
            return myLogger;
        }

        public void clearLog()
        {
            // Truncates an existing log to zero length without writing a header. A missing log is
            // left missing.
            if(File.Exists(logFileName))
            {
                SW = File.CreateText(logFileName);
                SW.Close();
            }
        }

        public void viewLog()
        {
            try
            {
                // Opens the file with the shell's default program for .txt files.
                System.Diagnostics.Process.Start(logFileName);
            }
            catch(Exception e)
            {
                // If the file is missing, it is created with a header and opened again. Other
                // failures are swallowed.
                if( e is System.ComponentModel.Win32Exception && ((System.ComponentModel.Win32Exception)e).NativeErrorCode == 2 )
                {
                    try
                    {
                        StreamWriter logFile = File.CreateText(logFileName);
                        logFile.WriteLine("QBWebConnector Log");
                        logFile.WriteLine("------------------");
                        logFile.Close();
                        InitializeLog();
                        System.Diagnostics.Process.Start(logFileName);
                    }
                    catch{}
                }
            }
        }

        /// <summary>
        /// log
        /// </summary>
        /// <param name="logText"> logText can be a string or a larget string buffer like an XML message. It'll be written to a log file if the first
        //                           target is enabled</param>
        public void log(String logText)
        {
            log("", logText);
        }

        /// <summary>
        /// log
        /// </summary>
        /// <param name="logText"> logText can be a string or a larget string buffer like an XML message. It'll be written to a log file if the first
        //                           target is enabled</param>
        public void log(String method, String logText)
        {
            // Only the exact string "NONE" turns logging off. getLevel returns upper case, but the
            // Level setter stores its value as given.
            if (!level.Equals("NONE"))
            {
                try
                {
                    // Can throw FileNotFoundException when the log is missing. The catch below
                    // then recreates the file with a header, and the current message is lost.
                    checkLogFileSize();

                    SW = File.AppendText(logFileName);
                    SW.WriteLine(now() + ": " + method + " : " + logText);
                    SW.Close();
                    }
                catch (Exception e)
                {
                    // Only the missing-file case recreates the log. All other failures are
                    // ignored.
                    if( e is FileNotFoundException )
                    {
                        try
                        {
                            StreamWriter logFile = File.CreateText(logFileName);
                            logFile.WriteLine("QBWebConnector Log");
                            logFile.WriteLine("------------------");
                            logFile.Close();
                            InitializeLog();
                        }
                        catch{}
                    }
               }
            }
        }

        //- logFirstN -//
        /// <summary>
        /// logFirstN
        /// </summary>
        /// <param name="logText"> logText can be a string or a larget string buffer like an XML message. The first
        //                           n characters of which will be written to a log file if the first target is enabled</param>
        public void logFirstN(String method, String logText, int n)
        {
            String temp = logText;
            // When the text is longer than n, the first n characters are kept and "..." is added.
            // For example, with n = 10, a 25-character text becomes 13 characters.
            if(temp.Length <= 0)
            {
                temp = "";
            }
            else if(temp.Length > n)
            {
                temp = temp.Substring(0,n) + "...";
            }
            log( method, temp );
        }


    //-- P r i v a t e   M e t h o d s --//


    //- now -  used when logger is writing to a file -//
    private String now() 
    {

        String yearPath = null;
        String monthPath = null;
        String dayPath = null;
        String hour = null;
        String minute = null;
        String second = null;

        DateTime now = DateTime.Now;
        // Converted to UTC so that it matches the format described in the header InitializeLog writes.
        now = now.ToUniversalTime();
        yearPath = now.Year.ToString();

        monthPath = now.Month.ToString();
        // Zero-padding keeps fields fixed-width. For example, month 3 becomes "03".
        if (monthPath.Length < 2) monthPath = "0" + monthPath;

        dayPath = now.Day.ToString();
        if (dayPath.Length < 2) dayPath = "0" + dayPath;

        hour = now.Hour.ToString();
        if (hour.Length < 2) hour = "0" + hour;

        minute = now.Minute.ToString();
        if (minute.Length < 2) minute = "0" + minute;

        second = now.Second.ToString();
        if (second.Length < 2) second = "0" + second;

        String timestamp = yearPath + monthPath + dayPath + "."
               + hour + ":" + minute + ":" + second + " UTC" + "\t";
        return timestamp;
    }

    //- nowLong -  used when logger is writing and dumping the log to a file -//

    private String nowLong() 
    {
        DateTime now = DateTime.Now.ToUniversalTime();
        // The long date uses the current culture's format.
        return now.ToLongDateString() + " - " + now.ToShortTimeString() + " UTC  ";
    }

    private void checkLogFileSize()
    {
        // Find the size of the log
        FileInfo f = new FileInfo(logFileName);
        long l = f.Length;

        // Find the user preferences for max log file size and logging
        int myMaxLogSize = getLogFileSize();
        // A registry size of 0, or an unreadable registry key (getLogFileSize returns 0), turns
        // logging off. The change is written to the registry only, so the level field keeps its
        // value until InitializeLog reads it again.
        if (myMaxLogSize == 0)
        {
            if (!level.Equals("NONE")) setLevel("NONE");
            return;
        }
        // A negative size skips rotation entirely.
        if (myMaxLogSize < 0)
        {
            if (!level.Equals("DEBUG")) setLevel("DEBUG");
            return;
        }
        // Compares against the field that InitializeLog loads from the registry, not against
        // myMaxLogSize.
        if (l > maxLogFileSize)
        {
            try
            {
                string destFile = Application.CommonAppDataPath + "\\QWCLogOld.txt";
                // The old backup is deleted first because File.Move throws if the destination
                // exists. Each step has its own try so that one failure does not stop the rest.
                File.Delete(destFile);
            }
            catch
            { }

            try
            {
                File.Move(logFileName, Application.CommonAppDataPath + "\\QWCLogOld.txt");
            }
            catch
            { }

            try
            {
                // The log was moved away, so this creates a new file that starts with the header.
                InitializeLog();
            }
            catch
            { }

        }

    }

    private void InitializeLog()
    {
        if (File.Exists(logFileName)) SW = File.AppendText(logFileName);
        else SW = File.CreateText(logFileName);

        SW.WriteLine("\r\n\r\nLog file initialized at " + nowLong());
        SW.WriteLine("Timestamp format used: YYYYMMDD.HH:MM:SS UTC");
        String str = "";
        // Overwrites the level field with the registry value in upper case. A missing key gives
        // "DEBUG".
        level = getLevel();
        if (level.Equals("DEBUG"))
        {
            str = "Use file menu - disable logging or right click on the QBWebConnector system tray icon to disable logging.";
        }
        else
        {
            str = "Use file menu - enable logging or right click on the QBWebConnector system tray icon to enable logging.";
        }
        SW.WriteLine(myProductName + " " + myProductVersion+ " has been initialized with its logging status to level = " + level + ".\n" + str);
        SW.WriteLine("");
        SW.Close();

        bool foundMaximumLogFileSize = checkForLogFileSize();
        int l = getLogFileSize();
        if (!foundMaximumLogFileSize)
        {
            l = maxLogFileSize;
            // The value is stored before setLogFileSize calls log, so the checkLogFileSize inside
            // that call reads the new limit rather than 0.
            setLogFileSize(maxLogFileSize);
        }

        if (l == 0) 
        {
            setLogFileSize(0);
            if (!level.Equals("NONE"))
            {
                // Logged while the level is not yet NONE, so this message still reaches the file.
                log("checkLogFileSize()", "Log file size = 0 bytes. Setting level=NONE for no logging.");
                setLevel("NONE");
            }
        }
        else
        {
            // For example, a stored "204800" raises the rotation threshold from 102400 to 204800
            // bytes.
            maxLogFileSize = l;
            if (!level.Equals("DEBUG")) setLevel("DEBUG");
        }   
    }

    //- checkForLogFileSize -----------------------------------------------//
    /// <summary>
    /// checkForLogFileSize  
    /// This method checks to see if the LogFileSize was already set or whether not at all
    /// </summary>
    private bool checkForLogFileSize()
    {
        try
        {
            bool foundIt = false;
            Microsoft.Win32.RegistryKey qbFolder;
            Microsoft.Win32.RegistryKey intuitFolder;
            Microsoft.Win32.RegistryKey softwareFolder;

            // Key path is HKCU\Software\Intuit\<product name>. If any level is missing, OpenSubKey
            // returns null and the catch returns false.
            softwareFolder = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software", true);
            intuitFolder = softwareFolder.OpenSubKey("Intuit", true);
            qbFolder = intuitFolder.OpenSubKey( myProductName, true);

            // Did you find it - it won't exist if this is the first time the logger has been started by any Intuit WebConnector product
            string[] qbValueNames = qbFolder.GetValueNames();
            foreach (string keyName in qbValueNames)
            {
                // The comparison ignores case and surrounding spaces.
                if (keyName.ToUpper().Trim().Equals("LOGFILESIZE"))
                {
                    foundIt = true;
                    break;
                }
            }
            qbFolder.Close();
            intuitFolder.Close();
            softwareFolder.Close();
            return foundIt;
        }
        catch
        {
            return false;
        }
    }
    //- setLogFileSize ----------------------------------------------------//
    /// <summary>
    /// setLogFileSize  
    /// This method sets the Maximum Log File Size. The intent of setting this value is so that 
    /// when the logger starts, it will check for the size does not exceed a max value. 
    /// This should minimize log file rotations while in Productions
    /// </summary>
    private bool setLogFileSize(int fileSize)
    {
        try
        {
            Microsoft.Win32.RegistryKey qbFolder;
            Microsoft.Win32.RegistryKey intuitFolder;
            Microsoft.Win32.RegistryKey softwareFolder;

            softwareFolder = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software", true);
            intuitFolder = softwareFolder.OpenSubKey("Intuit", true);
            qbFolder = intuitFolder.OpenSubKey(myProductName, true);

            // Stored as a string. getLogFileSize converts it back, and a non-numeric value ends in
            // its catch, returning 0.
            qbFolder.SetValue("LogFileSize", fileSize.ToString());
            // This log call runs checkLogFileSize, which may rotate the log and re-enter
            // InitializeLog.
            log("setLogFileSize()", "Log file size has been set to " + fileSize.ToString() + " bytes");

            qbFolder.Close();
            intuitFolder.Close();
            softwareFolder.Close();
            return true;
        }
        catch
        {
            return false;
        }
    }

    //- getLogFileSize ----------------------------------------------------//
    /// <summary>
    /// getLogFileSize  - gets the maximum log file size from the registry
    /// </summary>
    private int getLogFileSize()
    {
        try
        {

            int logSize = 0;
            Microsoft.Win32.RegistryKey qbFolder;
            Microsoft.Win32.RegistryKey intuitFolder;
            Microsoft.Win32.RegistryKey softwareFolder;

            softwareFolder = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software", true);
            intuitFolder = softwareFolder.OpenSubKey("Intuit", true);
            qbFolder = intuitFolder.OpenSubKey(myProductName, true);
            logSize = Convert.ToInt32(qbFolder.GetValue("LogFileSize"));

            qbFolder.Close();
            intuitFolder.Close();
            softwareFolder.Close();
            return logSize;
        }
        catch
        {
            return 0;
        }
    }

    //- setLevel ----------------------------------------------------------------//
    /// <summary>
    /// setLevel  - writes Level to the registry
    /// </summary>
    private bool setLevel( String val )
    {
        try
        {
            Microsoft.Win32.RegistryKey qbFolder;
            Microsoft.Win32.RegistryKey intuitFolder;
            Microsoft.Win32.RegistryKey softwareFolder;

            softwareFolder = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software", true);
            intuitFolder = softwareFolder.OpenSubKey("Intuit", true);
            qbFolder = intuitFolder.OpenSubKey(myProductName, true);
            qbFolder.SetValue("Level", val);
            qbFolder.Close();
            intuitFolder.Close();
            softwareFolder.Close();
            return true;
        }
        catch
        {
            return false;
        }
    }

    //- getLevel ----------------------------------------------------------------//
    /// <summary>
    /// getLevel  - get Level from the registry
    /// </summary>
    private String getLevel()
    {
        try
        {
            String lvl=null;
            Microsoft.Win32.RegistryKey qbFolder;
            Microsoft.Win32.RegistryKey intuitFolder;
            Microsoft.Win32.RegistryKey softwareFolder;

            softwareFolder = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software", true);
            intuitFolder = softwareFolder.OpenSubKey("Intuit", true);
            qbFolder = intuitFolder.OpenSubKey(myProductName, true);
            // A missing Level value reads as "Debug".
            lvl = qbFolder.GetValue("Level", "Debug").ToString();
            if(lvl==null)
            {
                lvl="Debug";
            }
            qbFolder.Close();
            intuitFolder.Close();
            softwareFolder.Close();
            return lvl.Trim().ToUpper();
        }
        catch
        {
            return "DEBUG";
        }
    }



   }


}
