using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace QBWebConnector
{
	public delegate void StartUpEventArgsHandler(Object sender, StartUpEventArgs e);

	/// <summary>
	/// Carries the program arguments, and whether this launch is the first one.
	/// </summary>
	public class StartUpEventArgs : EventArgs
	{
		public bool NewInstance;
		public string[] Args;

		public StartUpEventArgs(bool newInstance, string[] args)
		{
			NewInstance = newInstance;
			Args = args;
		}
	}

	/// <summary>
	/// Keeps one running QBWebConnector. The first launch binds a loopback port and raises
	/// StartUpEvent with NewInstance true; a later launch finds the port taken, hands its
	/// arguments to the running one over it and ends. The running one raises StartUpEvent with
	/// NewInstance false for them. The port is the QBWC_INSTANCE_PORT environment variable's, or
	/// 48127.
	/// </summary>
	public class SingleInstanceHandler
	{
		public event StartUpEventArgsHandler StartUpEvent;
		private TcpListener listener;

		public static int getInstancePort()
		{
			string port = Environment.GetEnvironmentVariable("QBWC_INSTANCE_PORT");
			return (port == null || port.Trim() == "") ? 48127 : Convert.ToInt32(port);
		}

		public void Run(string[] args)
		{
			listener = new TcpListener(IPAddress.Loopback, getInstancePort());
			listener.ExclusiveAddressUse = true;
			try
			{
				listener.Start();
			}
			catch (SocketException)
			{
				// Already running: the arguments go to that instance, one per line.
				using (TcpClient client = new TcpClient("127.0.0.1", getInstancePort()))
				using (StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.UTF8))
				{
					foreach (string arg in args)
						writer.WriteLine(arg);
				}
				return;
			}
			Thread acceptor = new Thread(new ThreadStart(acceptLaunches));
			acceptor.IsBackground = true;
			acceptor.Start();
			try
			{
				StartUpEvent(this, new StartUpEventArgs(true, args));
			}
			finally
			{
				listener.Stop();
			}
		}

		/// <summary>
		/// Reads each later launch's arguments and raises StartUpEvent for them.
		/// </summary>
		private void acceptLaunches()
		{
			while (true)
			{
				string[] args;
				try
				{
					using (TcpClient client = listener.AcceptTcpClient())
					using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8))
					{
						args = reader.ReadToEnd().Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
					}
				}
				catch (Exception)
				{
					// The listener was stopped: the program is ending.
					return;
				}
				try
				{
					StartUpEvent(this, new StartUpEventArgs(false, args));
				}
				catch (Exception ex)
				{
					Logger.getLogger().log("SingleInstanceHandler", "A later launch could not be handed on: " + ex.Message);
				}
			}
		}
	}
}
