/*
 * Runs the program the way a launch does and feeds it page messages, checking the script calls it
 * sends back. Start resets the user defaults and the captured output before ViewDidLoad, so only
 * that start's calls are in the buffer. Post hands a message to the registered handlers, which run
 * it on the main queue.
 */
using System.IO;
using Foundation;
using Xunit;

namespace FMLayoutLens.Tests
{
	public class StartTests
	{
		/// <summary>What a new start does: the web view, its controller, ViewDidLoad.</summary>
		internal static ViewController Start()
		{
			NSUserDefaults.ResetStandardUserDefaults();
			Page.Clear();
			var viewController = new ViewController { webView = new FM_MAC_KeyboardInterceptingView(null) };
			viewController.ViewDidLoad();
			return viewController;
		}

		/// <summary>What the main loop does with a line of standard input.</summary>
		internal static void Post(ViewController viewController, string body)
		{
			viewController.webView.Configuration.UserContentController.Post(body);
		}

		[Fact]
		public void TheStartedProgramAnswersThePagesMessages()
		{
			// With no preferences file, the start sends platform mac, dark mode off and the
			// default font size 16.
			File.Delete(Path.Combine(Page.Home, "Library", "Preferences", "FMLayoutLens.plist"));
			Page.CopyToClipboard("dyn.ah62d4rv4gk8zuxnqgk", Page.LayoutXml);
			var viewController = Start();
			Assert.Equal("setPlatform('mac')", Page.Call("setPlatform"));
			Assert.Equal("setDarkMode('False')", Page.Call("setDarkMode"));
			Assert.Equal("windowFontSizeChange(16)", Page.Call("windowFontSizeChange"));

			// A clipboard read sends the same calls that ClipboardTests checks.
			Post(viewController, "{\"action\":\"clipboardRead\"}");
			ClipboardTests.AssertClipboardCalls();

			// Answers come in the order of the messages, so once the last is in, so are the others.
			Post(viewController, "{\"action\":\"fontSize\",\"parameters\":\"20\"}");
			// An unknown action is sent back whole, and text that is not JSON is sent back as is.
			Post(viewController, "{\"action\":\"unknown\"}");
			Post(viewController, "not json");
			// The stored value holds an apostrophe, which must survive both storing and the quoted
			// script argument.
			Post(viewController, "{\"action\":\"preferenceStore\",\"parameters\":\"{\\\"key\\\":\\\"panel\\\",\\\"value\\\":\\\"it's open\\\"}\"}");
			Post(viewController, "{\"action\":\"preferenceRetrieve\",\"parameters\":\"panel\"}");
			Assert.Equal("{\"key\":\"panel\",\"value\":\"it's open\"}", Page.Argument(Page.Call("preferenceStringRetrieved")));
			Assert.Equal("{\"action\":\"unknown\"}", Page.Argument(Page.Call("invalidMessageSentToBackEnd")));
			Assert.Contains("invalidMessageSentToBackEnd('not json')", Page.Lines());
			Assert.Contains("windowFontSizeChange(20)", Page.Lines());

			// A second start uses the stored font size, 20, instead of the default.
			Start();
			Assert.Equal("windowFontSizeChange(20)", Page.Call("windowFontSizeChange"));
		}
	}
}
