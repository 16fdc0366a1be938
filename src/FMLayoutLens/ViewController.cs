using AppKit;

namespace FMLayoutLens
{
	public class ViewController : NSViewController
	{
		public FM_MAC_KeyboardInterceptingView webView;
	}
}
