using AppKit;

namespace FMLayoutLens
{
	static class MainClass
	{
		static void Main(string[] args)
		{
			NSApplication.Init();

			// What the storyboard does: the window's web view and its view controller.
			var webView = new FM_MAC_KeyboardInterceptingView(null);
			var viewController = new ViewController { webView = webView };
			viewController.ViewDidLoad();

			NSApplication.Main(args);
		}
	}
}
