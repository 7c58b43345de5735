using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QBWebConnector.Tests
{
    /// <summary>
    /// What the jobs' tests share: one thread for all Windows Forms work, a fresh registry, the
    /// main form built the way the program builds it, private members called by name, modal
    /// dialogs answered, and the stand-ins (company file, web service) set up.
    /// </summary>
    public static class Support
    {
        public static readonly string Root = Path.GetDirectoryName(new Uri(typeof(Support).Assembly.CodeBase).LocalPath);
        public static readonly string Repo = Path.GetFullPath(Path.Combine(Root, "..", "..", "..", "..", ".."));

        #region UI thread

        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private static Thread uiThread;

        /// <summary>
        /// Runs the action on the one thread that owns every form of the tests, and rethrows what
        /// it throws.
        /// </summary>
        public static void Ui(Action action)
        {
            lock (work)
            {
                if (uiThread == null)
                {
                    uiThread = new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); });
                    uiThread.IsBackground = true;
                    uiThread.SetApartmentState(ApartmentState.STA);
                    uiThread.Start();
                }
            }
            Exception error = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                });
                if (!done.WaitOne(TimeSpan.FromMinutes(3)))
                    throw new TimeoutException("The UI thread did not finish in time");
            }
            if (error != null)
                throw new Exception(error.Message, error);
        }

        /// <summary>
        /// Lets the form's timers and pending messages run for a while on the UI thread.
        /// </summary>
        public static void Pump(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        #endregion

        #region Registry and form

        public static RegistryKey ProductKey()
        {
            return Registry.CurrentUser.CreateSubKey("Software\\Intuit\\QBWebConnector");
        }

        /// <summary>
        /// Empties the program's registry and settles the master key on the standard one, so no
        /// start asks for it.
        /// </summary>
        public static void FreshRegistry()
        {
            Registry.CurrentUser.CreateSubKey("Software").DeleteSubKeyTree("Intuit", false);
            using (RegistryKey key = ProductKey())
            {
                key.SetValue("HaveMK", false);
            }
        }

        public static string AppValue(string app, bool scheduler, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Intuit\\QBWebConnector\\" + (scheduler ? "Scheduler\\" : "") + app))
            {
                object value = key == null ? null : key.GetValue(name);
                return value == null ? null : value.ToString();
            }
        }

        /// <summary>
        /// Builds the main form the way FrmMain.StartUp does, on the UI thread, and shows it.
        /// </summary>
        public static QBWebConnector NewForm(params string[] args)
        {
            QBWebConnector form = null;
            Ui(() =>
            {
                form = new QBWebConnector(args);
                form.Show();
                Pump(100);
            });
            return form;
        }

        public static void Close(QBWebConnector form)
        {
            // The scheduler's clock is no component of the form: it would go on ticking.
            Ui(() => { if (form.Clock != null) form.Clock.Stop(); if (!form.IsDisposed) form.Dispose(); });
        }

        public static object Call(object target, string method, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            foreach (MethodInfo m in type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (m.Name == method && m.GetParameters().Length == args.Length)
                {
                    try { return m.Invoke(target is Type ? null : target, args); }
                    catch (TargetInvocationException ex) { throw ex.InnerException; }
                }
            }
            throw new MissingMethodException(type.Name, method);
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        public static Syncfusion.Windows.Forms.Grid.GridControl Grid(QBWebConnector form)
        {
            return Field<Syncfusion.Windows.Forms.Grid.GridControl>(form, "gridControl1");
        }

        #endregion

        #region Stand-ins

        /// <summary>
        /// Copies an example company file of the host stand-in and opens it in the "host".
        /// </summary>
        public static string OpenCompany(string example)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "-" + example);
            File.Copy(Path.Combine(Repo, "stubs", "company", example), file);
            Environment.SetEnvironmentVariable("QBSTUB_COMPANY_FILE", file);
            return file;
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Writes a .qwc file for the web-service stand-in (or any URL) and returns its path.
        /// </summary>
        public static string Qwc(string appName, string url, string fileId, string style, string extra)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".qwc");
            File.WriteAllText(file, "<?xml version=\"1.0\"?>\n<QBWCXML>\n  <AppName>" + appName + "</AppName>\n  <AppID></AppID>\n" +
                "  <AppURL>" + url + "</AppURL>\n  <AppDescription>Test application</AppDescription>\n" +
                "  <AppSupport>" + url.Substring(0, url.LastIndexOf('/')) + "/support</AppSupport>\n  <UserName>qbwcuser</UserName>\n" +
                "  <OwnerID>{57F3B9B1-86F1-4fcc-B1EE-566DE1813D20}</OwnerID>\n  <FileID>" + fileId + "</FileID>\n" +
                "  <QBType>QBFS</QBType>\n  <Style>" + style + "</Style>\n" + extra + "</QBWCXML>\n");
            return file;
        }

        #endregion
    }

    /// <summary>
    /// The web-service stand-in, started on a free port with its own settings and request folder.
    /// </summary>
    public sealed class WebService : IDisposable
    {
        public readonly int Port = Support.FreePort();
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private Process process;

        public WebService(string settings, params string[] requests)
        {
            Directory.CreateDirectory(Path.Combine(Folder, "requests"));
            Directory.CreateDirectory(Path.Combine(Folder, "responses"));
            for (int i = 0; i < requests.Length; i++)
                File.WriteAllText(Path.Combine(Folder, "requests", i.ToString("00") + ".xml"), requests[i]);
            File.WriteAllText(Path.Combine(Folder, "settings.txt"),
                "UserName=qbwcuser\nPassword=secret\nRequestFolder=requests\nResponseFolder=responses\n" + settings);
            process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Support.Root, "WCWebService.exe") + "\" " + Port + " \"" + Path.Combine(Folder, "settings.txt") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", Port)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new Exception("The web-service stand-in did not start");
        }

        public string Url { get { return "http://localhost:" + Port + "/WCWebService.asmx"; } }

        public string[] Responses()
        {
            return Directory.GetFiles(Path.Combine(Folder, "responses"));
        }

        public void Dispose()
        {
            try { process.Kill(); } catch (Exception) { }
        }
    }

    /// <summary>
    /// Answers the modal dialogs that appear while it lives, in order: each answer is a button's
    /// caption ("Yes", "OK", ...) or an action on the dialog. Every dialog's caption and text are
    /// kept in Seen.
    /// </summary>
    public sealed class Dialogs : IDisposable
    {
        public readonly List<string> Seen = new List<string>();
        private readonly Queue<object> answers;
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        private readonly HashSet<Form> answered = new HashSet<Form>();

        public Dialogs(params object[] answers)
        {
            this.answers = new Queue<object>(answers);
            timer.Interval = 50;
            timer.Tick += tick;
            timer.Start();
        }

        private void tick(object sender, EventArgs e)
        {
            foreach (Form form in new List<Form>(Application.OpenForms.Cast()))
            {
                if (!form.Visible || !form.Modal || answered.Contains(form))
                    continue;
                answered.Add(form);
                Seen.Add(form.Text + ": " + Texts(form));
                object answer = answers.Count > 0 ? answers.Dequeue() : "Cancel";
                Action<Form> act = answer as Action<Form>;
                if (act != null)
                {
                    act(form);
                    continue;
                }
                Button button = Find(form, (string)answer);
                if (button == null)
                    throw new Exception("No button '" + answer + "' on the dialog " + Seen[Seen.Count - 1]);
                button.PerformClick();
            }
        }

        public static string Texts(Control control)
        {
            // Mono's message box draws its text itself, from this field.
            FieldInfo message = control.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            string text = message == null ? "" : message.GetValue(control) + " ";
            foreach (Control child in control.Controls)
                text += (child is Label || child is TextBox ? child.Text + " " : "") + Texts(child);
            return text;
        }

        public static Button Find(Control control, string caption)
        {
            foreach (Control child in control.Controls)
            {
                Button button = child as Button;
                if (button != null && button.Text.Replace("&", "") == caption)
                    return button;
                Button inner = Find(child, caption);
                if (inner != null)
                    return inner;
            }
            return null;
        }

        public string All { get { return string.Join("\n", Seen.ToArray()); } }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }
    }

    internal static class FormCollectionExtensions
    {
        public static IEnumerable<Form> Cast(this FormCollection forms)
        {
            foreach (Form form in forms)
                yield return form;
        }
    }
}
