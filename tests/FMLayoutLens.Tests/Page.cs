/*
 * Captures everything written to standard output, where the web view writes each script, and lets
 * tests wait for a script call and decode its string arguments. The module initializer runs before
 * any test. It makes a fresh home folder, points HOME at it for both .NET and the native process
 * environment, and routes Console.Out into a synchronized writer. Clear and Lines lock that
 * writer, so reading the buffer does not interleave with scripts written from other threads. Tests
 * run one at a time because they share this buffer and the home folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using AppKit;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FMLayoutLens.Tests
{
	/// <summary>
	/// What the page receives: the scripts the stand-in web view writes to standard output, one a line.
	/// Every test runs in a home folder of its own making.
	/// </summary>
	static class Page
	{
		static readonly StringWriter output = new StringWriter();
		static TextWriter synchronizedOutput;

		public static string Home { get; private set; }

		[ModuleInitializer]
		internal static void Start()
		{
			Home = Path.Combine(Path.GetTempPath(), "fmlayoutlens-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Home);
			Environment.SetEnvironmentVariable("HOME", Home);
			// The native stand-in reads the process environment, which SetEnvironmentVariable leaves alone.
			setenv("HOME", Home, 1);
			// The folder is removed only when the process exits, so files one test leaves behind
			// are seen by the next.
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(Home, true);
			NSApplication.Init();
			synchronizedOutput = TextWriter.Synchronized(output);
			// Every Console.Out.WriteLine, including the web view's, lands in output through the
			// synchronized wrapper.
			Console.SetOut(synchronizedOutput);
		}

		[DllImport("libc")]
		static extern int setenv(string name, string value, int overwrite);

		/// <summary>
		/// Read again on each access from the Data folder next to the test binaries.
		/// </summary>
		public static string LayoutXml => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "Layout.xml"));

		public static void CopyToClipboard(string type, string data)
		{
			// The whole General folder is deleted first, so it ends up holding only the one type
			// written here.
			var folder = Path.Combine(Home, "Library", "Pasteboards", "General");
			if (Directory.Exists(folder)) {
				Directory.Delete(folder, true);
			}
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, type), data);
		}

		public static void Clear()
		{
			lock (synchronizedOutput) {
				output.GetStringBuilder().Clear();
			}
		}

		public static List<string> Lines()
		{
			lock (synchronizedOutput) {
				// Splits on \n and trims \r, so Windows line endings leave no trailing \r. The
				// last element is empty when the output ends in a newline.
				return output.ToString().Split('\n').Select(line => line.TrimEnd('\r')).ToList();
			}
		}

		/// <summary>The first script call to the function, waiting for it to arrive.</summary>
		public static string Call(string function, int timeoutSeconds = 30)
		{
			var deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);
			while (DateTime.UtcNow < deadline) {
				// The match needs the name followed by '(', so a shorter name is not found inside
				// a longer one. It returns the first match, so a repeated call is only seen after
				// Clear.
				var line = Lines().FirstOrDefault(text => text.StartsWith(function + "(", StringComparison.Ordinal));
				if (line != null) {
					return line;
				}
				Thread.Sleep(20);
			}
			// The last 20 lines go into the message to show what did arrive before the timeout.
			throw new TimeoutException("The page never got " + function + ": " + string.Join("\n", Lines().TakeLast(20)));
		}

		/// <summary>The first single-quoted script string in a call, unescaped.</summary>
		public static string Argument(string call, int which = 0)
		{
			// A quote opens a string and counts it. A backslash takes the next character, reading
			// n and r as line breaks and u as four hex digits. The closing quote returns the text
			// if its count equals which; for example, 'it\'s' yields it's.
			var text = new StringBuilder();
			int found = -1;
			bool inside = false;
			for (int i = 0; i < call.Length; i++) {
				char c = call[i];
				if (!inside) {
					if (c == '\'') {
						inside = true;
						found++;
						text.Clear();
					}
				} else if (c == '\\') {
					char next = call[++i];
					text.Append(next == 'n' ? '\n' : next == 'r' ? '\r' : next == 'u' ? (char)Convert.ToInt32(call.Substring(i + 1, 4), 16) : next);
					i += next == 'u' ? 4 : 0;
				} else if (c == '\'') {
					inside = false;
					if (found == which) {
						return text.ToString();
					}
				} else {
					text.Append(c);
				}
			}
			throw new ArgumentException("No script string " + which + " in " + call);
		}
	}
}
