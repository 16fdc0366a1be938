// Stand-in for Xamarin.Mac's AppKit: the application and its main loop (each line of standard input is one message
// the page posts; end of input is the window closing), the general pasteboard (one file per type in
// ~/Library/Pasteboards/General), the workspace and the view controller.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using CoreFoundation;
using Foundation;
using WebKit;

namespace AppKit
{
	public class NSApplication : NSObject
	{
		public static NSApplication SharedApplication { get; } = new NSApplication();

		static bool resolverAdded;

		internal static string Home => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

		public static void Init()
		{
			Directory.CreateDirectory(Path.Combine(Home, "Library", "Preferences"));
			Directory.CreateDirectory(Path.Combine(Home, "Downloads"));
			if (!resolverAdded) {
				resolverAdded = true;
				AssemblyLoadContext.Default.ResolvingUnmanagedDll += ResolveFramework;
			}
		}

		static IntPtr ResolveFramework(Assembly assembly, string name)
		{
			return name.StartsWith("/System/Library/Frameworks/", StringComparison.Ordinal)
				? NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, "libmacstandin.so"))
				: IntPtr.Zero;
		}

		public static void Main(string[] args)
		{
			string line;
			while ((line = Console.In.ReadLine()) != null) {
				WKWebView.Loaded?.Configuration.UserContentController.Post(line);
			}
			DispatchQueue.MainQueue.WaitUntilEmpty();
		}

		public void Terminate(NSObject sender)
		{
			Console.Out.Flush();
			Environment.Exit(0);
		}
	}

	public class NSPasteboard : NSObject
	{
		public static NSPasteboard GeneralPasteboard { get; } = new NSPasteboard();

		static string Folder => Path.Combine(NSApplication.Home, "Library", "Pasteboards", "General");

		public string[] Types => Directory.Exists(Folder) ? Directory.GetFiles(Folder).Select(Path.GetFileName).ToArray() : new string[0];

		public NSData GetDataForType(string type)
		{
			var path = Path.Combine(Folder, type);
			return File.Exists(path) ? new NSData(File.ReadAllBytes(path)) : null;
		}
	}

	public class NSWorkspace : NSObject
	{
		public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace();

		/// <summary>No installer can run here: true where the file exists.</summary>
		public bool OpenFile(string fullPath) => File.Exists(fullPath);
	}

	public class NSViewController : NSObject
	{
		public virtual void ViewDidLoad() { }
	}
}
