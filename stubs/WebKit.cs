// Stand-in for Xamarin.Mac's WebKit: the web view writes each script it is asked to run to standard output as one
// line (what the page receives), and hands the page's messages to the handlers registered on it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreFoundation;
using Foundation;

namespace WebKit
{
	public delegate void WKJavascriptEvaluationResult(NSObject result, NSObject error);

	public interface IWKScriptMessageHandler
	{
		void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message);
	}

	public class WKScriptMessage : NSObject
	{
		internal WKScriptMessage(NSObject body, string name) { Body = body; Name = name; }

		public NSObject Body { get; }
		public string Name { get; }
	}

	public class WKUserContentController : NSObject
	{
		readonly List<(IWKScriptMessageHandler handler, string name)> handlers = new List<(IWKScriptMessageHandler, string)>();

		public void AddScriptMessageHandler(IWKScriptMessageHandler handler, string name)
		{
			handlers.Add((handler, name));
		}

		/// <summary>The page posts a message: each handler gets it on the main queue.</summary>
		public void Post(string body)
		{
			foreach (var (handler, name) in handlers.ToList()) {
				DispatchQueue.MainQueue.DispatchAsync(() => handler.DidReceiveScriptMessage(this, new WKScriptMessage(new NSString(body), name)));
			}
		}
	}

	public class WKWebViewConfiguration : NSObject
	{
		public WKUserContentController UserContentController { get; } = new WKUserContentController();
	}

	public class WKWebView : NSObject
	{
		/// <summary>The web view whose page was loaded last: the one the main loop hands messages to.</summary>
		internal static WKWebView Loaded;

		public WKWebView(NSCoder coder) { }

		public WKWebViewConfiguration Configuration { get; } = new WKWebViewConfiguration();

		public void LoadFileUrl(NSUrl url, NSUrl readAccessUrl)
		{
			if (!File.Exists(url.RelativePath)) {
				throw new FileNotFoundException("The page is missing", url.RelativePath);
			}
			Loaded = this;
		}

		public void EvaluateJavaScript(string javascript, WKJavascriptEvaluationResult completionHandler)
		{
			Console.Out.WriteLine(javascript);
		}
	}
}
