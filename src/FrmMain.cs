/*
 * Main creates a hidden FrmMain and passes its StartUp method to a SingleInstanceHandler, which
 * raises StartUpEvent with the command-line arguments. When the event reports a new instance,
 * StartUp prepares the log file under the common application-data folder. It then runs the
 * QBWebConnector form as the message loop. Otherwise it hands the arguments to the running form's
 * StartQBWC through Invoke. initLogFile shows its own error and returns false when the log can't
 * be used, and StartUp then ends the thread. FrmMain is never meant to be seen.
 */
using System;
using System.Drawing;
using System.ComponentModel; 
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace QBWebConnector
{
    public class FrmMain : System.Windows.Forms.Form
    {
        private QBWebConnector m_MainForm;
        /// <summary>
        /// It is static so other code can reach the same log path; the folder comes from
        /// Application.CommonAppDataPath.
        /// </summary>
        public static string logFileName = Application.CommonAppDataPath
                                                + "\\QWCLog.txt";
        public static string productName = "QBWebConnector";

        public FrmMain()
        {
            InitializeComponent();
            // The form sits off-screen at (-1000, -1000) and is invisible. InitializeComponent
            // also makes it fully transparent and keeps it off the taskbar, so it never shows.
            this.SetBounds(-1000, -1000, 100, 100);
            this.Visible = false;
        }

        public void StartUp(Object sender, StartUpEventArgs event_args)
        {
            if (event_args.NewInstance)
            {
                // Only ONE instance of QBWebConnector is needed
                try
                {
                    // A false result means initLogFile has already shown a message, so the thread
                    // ends with no further dialog.
                    if (!initLogFile())
                    {
                        Application.ExitThread();
                        return;
                    }
                }
                catch
                {
                    // This also catches exceptions thrown while initLogFile writes its trace
                    // inside its own catch blocks; the thread then exits silently.
                    Application.ExitThread();
                    return;
                }

                try
                {
                    // The else branch below needs m_MainForm, and this is the only place it is
                    // set.
                    m_MainForm = new QBWebConnector (event_args.Args);
                    // Application.Run blocks here until the main form closes or throws.
                    Application.Run(m_MainForm);
                }
                catch (Exception e0)
                {
                    // A failure whose message contains the disposed-object text ends the thread
                    // with no dialog. Any other failure builds a QBWC1033 message. The check
                    // matches the text of the message, so it depends on that exact wording.
                    if (e0.Message.IndexOf("Cannot access a disposed object named ") < 0)
                    {
                        string errMsg = "QBWC1033: QuickBooks Web Connector was unable to load.";
                        errMsg += "\r\n\r\nException: " + e0.Message;

                        // The Event Viewer steps are added only when the message mentions a full
                        // event log.
                        if (e0.Message.IndexOf("The event log file is full") >= 0)
                        {
                            errMsg += "\r\n\r\nTry the following steps";
                            errMsg += "\r\n1) Start -- Settings -- Control Panel";
                            errMsg += "\r\n2) Administrative Tools -- Event Viewer";
                            errMsg += "\r\n3) Right click on Application -- Select Clear all events";
                            errMsg += "\r\n4) Try restarting QBWC again";
                        }

                        // The stack trace is added only for null-reference messages.
                        if (e0.Message.IndexOf("Object reference not set to an instance of an object") >= 0)
                        {
                            errMsg += "\r\n\r\ne0.StackTrace = " + e0.StackTrace;
                        }

                        MessageBox.Show(errMsg);
                    }
                    // The thread ends after every failure, shown or silent.
                    Application.ExitThread();
                }
            }
            else
            {
                // Called 'n'th time when Application.Run(m_MainForm) is called
                // hence call 'm_MainForm.StartQBWC(event_args.Args);'
                // Invoke spreads an object array into separate arguments, so the string array is
                // wrapped as one element to reach StartQBWC as a single parameter.
                object[] args_to_method = { event_args.Args };
                // Invoke runs StartQBWC on the thread that owns m_MainForm and waits until it
                // returns.
                m_MainForm.Invoke(new QBWebConnector.StartQBWCDelegate(m_MainForm.StartQBWC), args_to_method);
            }
        }
        /// <summary>
        /// Windows Forms dialogs and the clipboard need a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            FrmMain self = new FrmMain();
            SingleInstanceHandler si = new SingleInstanceHandler();
            si.StartUpEvent += new StartUpEventArgsHandler(self.StartUp);
            // Run never calls StartUp directly; StartUp is reached only through StartUpEvent.
            si.Run(args);
        }

        /// <summary>
        /// Returns true when the log exists and is writable, or when it was just created with a
        /// two-line header. Otherwise it shows an error and returns false.
        /// </summary>
        private bool initLogFile()
        {
            string msg00;

            // Initialize the log file
            try
            {
                System.IO.FileInfo logFile = new FileInfo(logFileName);
                // The read-only test applies only to an existing file; a missing file falls
                // through to creation.
                if (System.IO.File.Exists(logFileName) && ((logFile.Attributes & FileAttributes.ReadOnly) != 0))
                {
                    MessageBox.Show("QBWC1033: QBWebConnector failed to initialize QWCLog.txt file and will not run. " +
                    "Please make sure QWCLog.txt file is writable and then try again.", productName + " - Error message", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                else
                {
                    if (!System.IO.File.Exists(logFileName))
                    {
                        // CreateText is called only when the file is absent, so an existing log
                        // keeps its contents.
                        System.IO.StreamWriter logWriter = System.IO.File.CreateText(logFileName);
                        logWriter.WriteLine("QBWebConnector Log");
                        logWriter.WriteLine("------------------");
                        logWriter.Close();
                    }
                    return true;
                }
            }
            catch (FileNotFoundException e)
            {
                string errMsg01 = null;
                errMsg01 = "QBWC1005: QuickBooks Web Connector failed to run. Some trace information was captured during the failure:\n\n\n";
                errMsg01 = errMsg01 + "Trace dump date/time: " + DateTime.Now.ToLongDateString() + " - " + DateTime.Now.ToShortTimeString() + "\n\n";
                errMsg01 = errMsg01 + "StackTrace:" + ("\n" + e.StackTrace + "\n\n");
                errMsg01 = errMsg01 + "Message (description of the exception):" + ("\n" + e.Message + "\n\n");
                errMsg01 = errMsg01 + "Source (name of application or object that caused the exception):" + ("\n" + e.Source + "\n\n");
                errMsg01 = errMsg01 + "TargetSite (method that threw the exception):" + ("\n" + e.TargetSite + "\n\n");
                errMsg01 = errMsg01 + "InnerException:" + ("\n" + e.InnerException + "\n\n");

                // Write the exception to a log file
                System.IO.StreamWriter logWriter = System.IO.File.CreateText(logFileName);
                logWriter.WriteLine(errMsg01);
                logWriter.Close();

                MessageBox.Show("QBWC1005: QuickBooks Web Connector failed to run. Some trace information was captured during the failure. " +
                    "Please see QWCLog.txt file for trace information.", productName + " - Error message", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            catch (Exception e)
            {
                msg00 = null;
                msg00 = "QBWC1006: QuickBooks Web Connector failed to run. Some trace information was captured during the failure:\n\n\n";
                msg00 = msg00 + "StackTrace:" + ("\n" + e.StackTrace + "\n\n");
                msg00 = msg00 + "Message (description of the exception):" + ("\n" + e.Message + "\n\n");
                msg00 = msg00 + "Source (name of application or object that caused the exception):" + ("\n" + e.Source + "\n\n");
                msg00 = msg00 + "TargetSite (method that threw the exception):" + ("\n" + e.TargetSite + "\n\n");
                msg00 = msg00 + "InnerException:" + ("\n" + e.InnerException + "\n\n");

                // Write the exception to a log file
                System.IO.StreamWriter logWriter = System.IO.File.CreateText(logFileName);
                logWriter.WriteLine(msg00);
                logWriter.Close();

                MessageBox.Show("QBWC1006: QuickBooks Web Connector failed to run. Some trace information was captured during the failure. " +
                    "Please see QWCLog.txt file for trace information.", productName + " - Error message", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        /// <summary>
        /// Zero opacity and no taskbar button keep the host form invisible even if it is shown.
        /// </summary>
        private void InitializeComponent()
        {
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Name = "FrmMain";
			this.Opacity = 0;
			this.ShowInTaskbar = false;
			this.Text = "FrmMain";

        }
    }
}
