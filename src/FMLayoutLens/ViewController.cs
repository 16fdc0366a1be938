/*
 * Sets up logging and settings, then joins the processor to the page in the web view. The
 * processor's progress events go to a broadcaster, which pushes them into the web view. The
 * controller registers itself as the page's "backEnd" message handler, loads the bundled
 * index.html, and sends the page its starting platform, dark mode and font size. After that, each
 * message the page posts comes through DidReceiveScriptMessage, which maps its action to one
 * processor or Settings call.
 */
using System;
using System.IO;
using AppKit;
using Foundation;
using WebKit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FMLayoutLens_Core;

namespace FMLayoutLens
{
	/// <summary>
	/// The window's controller: joins the page in the web view to the processor and the settings.
	/// </summary>
	public class ViewController : NSViewController, IWKScriptMessageHandler
	{
		public FM_MAC_KeyboardInterceptingView webView;

		FM_JavascriptBroadcaster broadcaster;
		FMC_Processor processor;

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			FMC_LogPreferences.Instance.Prepare();
			Settings.PrepPreferencesAsNecessary();

			broadcaster = new FM_JavascriptBroadcaster();
			broadcaster.webView = webView;

			processor = new FMC_Processor();
			// The handler is subscribed before SetupProcessor runs, so any progress event raised
			// during setup already has a listener.
			processor.ProgressEventHandler += broadcaster.OnProgressEvent;
			processor.SetupProcessor();

			webView.viewController = this;
			// The page reaches this handler through window.webkit.messageHandlers.backEnd, so the
			// name must match the page's script.
			webView.Configuration.UserContentController.AddScriptMessageHandler(this, "backEnd");

			string page = Path.Combine(AppContext.BaseDirectory, "Resources", "index.html");
			// The second URL grants the web view read access to the whole Resources folder, so the
			// page can load the files next to it.
			webView.LoadFileUrl(NSUrl.FromFilename(page), NSUrl.FromFilename(Path.GetDirectoryName(page)));

			broadcaster.SetPlatform("mac");
			// AppleInterfaceStyle is "Dark" only in dark mode; in light mode the key is absent,
			// which gives null and so false.
			broadcaster.SetDarkMode(NSUserDefaults.StandardUserDefaults.StringForKey("AppleInterfaceStyle") == "Dark");
			broadcaster.windowFontSizeChange(Settings.FontSize);
		}

		/// <summary>
		/// The page posts a JSMessage as JSON; each action runs its job, anything else is sent back as invalid.
		/// </summary>
		[Export("userContentController:didReceiveScriptMessage:")]
		public void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
		{
			string body = message.Body.ToString();
			JSMessage jsMessage = null;

			try {
				jsMessage = JsonConvert.DeserializeObject<JSMessage>(body);
			}
			catch (JsonException) {
			}

			// Body text that is not JSON, or the JSON null, leaves jsMessage null, so the action
			// is null and falls to the default branch, which echoes the raw body.
			switch (jsMessage?.action) {
			case "clipboardRead":
				processor.PopulateClipboardCache_FromClipboard();
				break;
			case "clipboardReadFromDesktop":
				processor.PopulateClipboardCache_FromDesktop();
				break;
			case "preferenceStore":
				// Here parameters is itself a JSON string, for example
				// {"key":"theme","value":"dark"}, which is parsed a second time.
				JObject preference = JObject.Parse(jsMessage.parameters);
				Settings.Preferences_StoreUIString((string)preference["key"], (string)preference["value"]);
				break;
			case "preferenceRetrieve":
				broadcaster.PreferenceStringRetrieved(jsMessage.parameters, Settings.Preferences_RetrieveUIString(jsMessage.parameters));
				break;
			case "fontSize":
				// A parameters value of "14" becomes 14, and the page is then sent the size read
				// back from Settings rather than the raw value.
				Settings.PreferenceUpdate_FontSize(Convert.ToInt32(jsMessage.parameters));
				broadcaster.windowFontSizeChange(Settings.FontSize);
				break;
			case "versionsGet":
				processor.GetAutoUpdateVersions();
				break;
			case "versionDownload":
				processor.DownloadUpdateVersion(jsMessage.parameters);
				break;
			case "versionInstall":
				processor.ActuallyPerformInstall(jsMessage.parameters);
				break;
			case "registrationInformation":
				processor.RegistrationInformation();
				break;
			case "licenseActivate":
				processor.ActivateLicense(jsMessage.parameters);
				break;
			case "licenseDeactivate":
				processor.DeactivateLicense(jsMessage.parameters);
				break;
			case "trialActivate":
				processor.ActivateTrial();
				break;
			case "activationsSearch":
				processor.SearchActivations();
				break;
			default:
				broadcaster.InvalidMessageSentToBackEnd(body);
				break;
			}
		}
	}
}
