/*
 * Runs python3 as a server on a loopback port for the tests of one class and kills it on Dispose.
 * The constructor starts it, and Start can be called again after Dispose to bring it back.
 * LicensingServer and UpdateServer each set a URL environment variable to their port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace FMLayoutLens.Tests
{
	/// <summary>
	/// A server of stubs/ started on loopback for the tests of one class, and stopped after them.
	/// </summary>
	public abstract class StandInServer : IDisposable
	{
		readonly string arguments;
		readonly int port;
		Process process;

		protected StandInServer(string arguments, int port)
		{
			this.arguments = arguments;
			this.port = port;
			Start();
		}

		public void Start()
		{
			var stubs = AppContext.BaseDirectory;
			// Walks up from the test binaries until a parent folder holds stubs/updates, then runs
			// python3 in stubs.
			while (!Directory.Exists(Path.Combine(stubs, "stubs", "updates"))) {
				stubs = Path.GetDirectoryName(stubs.TrimEnd('/'));
			}
			process = Process.Start(new ProcessStartInfo("python3", arguments) { WorkingDirectory = Path.Combine(stubs, "stubs"), RedirectStandardError = true, RedirectStandardOutput = true });
			// Reading both redirected streams asynchronously keeps the process from blocking on a
			// full pipe.
			process.BeginErrorReadLine();
			process.BeginOutputReadLine();
			// Tries up to 100 times, 100 ms apart (about 10 seconds), for the port to accept a
			// connection, and returns even if it never does.
			for (var tries = 0; tries < 100 && !Listening(); tries++) {
				Thread.Sleep(100);
			}
		}

		/// <summary>
		/// A successful connection means the server is listening. A refused one throws
		/// SocketException and gives false.
		/// </summary>
		bool Listening()
		{
			try {
				using (var client = new TcpClient("127.0.0.1", port)) {
					return true;
				}
			} catch (SocketException) {
				return false;
			}
		}

		public void Dispose()
		{
			// Kills only a running process and waits for it to exit, so the port is free before a
			// restart.
			if (!process.HasExited) {
				process.Kill();
				process.WaitForExit();
			}
		}
	}

	public class LicensingServer : StandInServer
	{
		public LicensingServer() : base("licensing_server.py", 8632)
		{
			Environment.SetEnvironmentVariable("FMLAYOUTLENS_LICENSING_URL", "http://127.0.0.1:8632/api/v1/licensing/actions");
		}
	}

	public class UpdateServer : StandInServer
	{
		public UpdateServer() : base("-m http.server 8631 --bind 127.0.0.1 --directory updates", 8631)
		{
			Environment.SetEnvironmentVariable("FMLAYOUTLENS_APPCAST_URL", "http://127.0.0.1:8631/FMLayoutLens_Appcast.xml");
		}
	}
}
