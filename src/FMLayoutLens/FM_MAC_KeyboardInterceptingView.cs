/*
 * Registers a WKWebView subclass with the Objective-C runtime so an archived interface can build
 * it through initWithCoder; its finalizer clears the held ViewController reference.
 */
using Foundation;
using WebKit;
using AppKit;

namespace FMLayoutLens
{
	[Register("FM_MAC_KeyboardInterceptingView")]
	public class FM_MAC_KeyboardInterceptingView : WKWebView
	{
		[Export("initWithCoder:")]
		public FM_MAC_KeyboardInterceptingView(NSCoder coder) : base(coder) { }
		#pragma warning disable CS0109
		public new ViewController viewController;
		#pragma warning restore CS0109
		
		~FM_MAC_KeyboardInterceptingView() { viewController = null; }
	}
}
