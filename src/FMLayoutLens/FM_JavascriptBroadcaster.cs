/*
 * Turns backend events and direct calls into JavaScript function calls and runs them in a
 * WKWebView page. Each method builds a call string. Text goes in as a single-quoted literal
 * escaped by escapeForScript, or as JSON text that jsonForScript wraps in JSON.parse. The string
 * is then handed to actuallyBroadcast. OnProgressEvent is the event-driven entry: it switches on
 * the event name and forwards the event's oldNew or message field to the matching method.
 * actuallyBroadcast only queues work on the main dispatch queue, so webView must still be set when
 * each queued block runs.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using WebKit;
using CoreFoundation;
using FMLayoutLens_Core;

namespace FMLayoutLens
{
	public class FM_JavascriptBroadcaster
	{
		/// <summary>
		/// Assigned from outside. It is read only when a queued block runs on the main queue, not
		/// when the call string is built.
		/// </summary>
		public WKWebView webView;

		public event EventHandler<FMC_ProgressEventArgs> ProgressEventHandler;

		public FM_JavascriptBroadcaster ()
		{
		}

		/// <summary>
		/// Queued blocks capture this, so finalization cannot happen while a block is still
		/// pending; clearing the fields here only drops references.
		/// </summary>
		~FM_JavascriptBroadcaster() {
			Console.WriteLine ("Destroying FM_JavascriptBroadcaster");
			webView = null;
			ProgressEventHandler = null;
		}

		/// <summary>
		/// Every event type needs a case here, since the default throws. A new FMC_ProgressEvent
		/// value sent before its case is added raises an exception in the sender's thread.
		/// </summary>
		internal protected void OnProgressEvent(object sender, FMC_ProgressEventArgs e) {
			switch (e.eventName) {
			case FMC_ProgressEvent.ClipboardStringToUI: {
					ClipboardStringToUI(e.oldNew);
					break;
				}
			case FMC_ProgressEvent.ClipboardBoundsRectToUI: {
					ClipboardBoundsRectToUI(e.oldNew);
					break;
				}
			case FMC_ProgressEvent.ClipboardListHierarchicalForTreeToUI: {
					ClipboardListHierarchicalForTreeToUI(e.oldNew);
					break;
				}
			case FMC_ProgressEvent.ClipboardListFlatToUI: {
					ClipboardListFlatToUI(e.oldNew);
					break;
				}
			case FMC_ProgressEvent.ClipboardDictionaryToUI: {
					ClipboardDictionaryToUI(e.oldNew);
					break;
				}
			case FMC_ProgressEvent.RegistrationErrorMessage: {
					RegistrationErrorMessage(e.oldNew);
					break;
				}
			case FMC_ProgressEvent.TextureAtlasToUI: {
				TextureAtlasToUI(e.oldNew);
				break;
			}
			// The event's oldNew field becomes the key and its message field the state.
			case FMC_ProgressEvent.StateChangeToVUE: {
				StateChangeToVUE(e.oldNew, e.message);
				break;
			}
			case FMC_ProgressEvent.FilePickerResponseBroadcast: {
				filePickerResponseBroadcast(e.message);
				break;
			}
			case FMC_ProgressEvent.RegistrationInformationBroadcast: {
				registrationInformationBroadcast(e.message);
				break;
			}
				case FMC_ProgressEvent.VersionListBroadcast: {
					versionBroadcast(e.message);
					break;
				}
				case FMC_ProgressEvent.VersionDownloadProgressUpdate: {
					VersionDownloadProgressUpdate(e.message, e.progressPct);
					break;
				}
				case FMC_ProgressEvent.VersionUpdateResultMessage: {
					VersionUpdateResultMessage(e.oldNew, e.message);
					break;
				}
				case FMC_ProgressEvent.ConfigurationMessageUpdate: {
				// Configuration messages reuse setAlertKey, taking the message field, whereas
				// RegistrationErrorMessage events pass oldNew.
				RegistrationErrorMessage(e.message);
				break;
				}
			default: {
					throw new Exception("Unhandled Progress Event Type");
				}
			}
		}

		public void SetDarkMode(bool data) {
			// A C# bool formats as True or False, so the page receives the string 'True' or
			// 'False', not a JavaScript boolean.
			string javascriptQuery = string.Format("setDarkMode('{0}')", data);
			actuallyBroadcast(javascriptQuery);
		}

		public void SetPlatform(string platform) {
			string javascriptQuery = @"setPlatform('" + escapeForScript(platform) + "')";

			actuallyBroadcast(javascriptQuery);
		}

		public void versionBroadcast(string data) {
			string javascriptQuery = @"versionInformationUpdate('" + escapeForScript(data) + "')";

			actuallyBroadcast (javascriptQuery);
		}

		/// <summary>
		/// With the invariant culture, pct 42.5 is sent as installProgressUpdate('url',42.5), not
		/// 42,5, which would read as two arguments.
		/// </summary>
		public void VersionDownloadProgressUpdate(string url, double pct) {
			// pct is written with a decimal point whatever the current culture.
			string javascriptQuery = string.Format (System.Globalization.CultureInfo.InvariantCulture, "installProgressUpdate('{0}',{1})", escapeForScript(url), pct);
			actuallyBroadcast (javascriptQuery);
		}

		public void VersionUpdateResultMessage(string url, string message) {
			string javascriptQuery = @"installMessageReceived('" + escapeForScript(url) + @"', '" + escapeForScript(message) + "')";
			actuallyBroadcast (javascriptQuery);
		}

		public void registrationInformationBroadcast(string data) {
			string javascriptQuery = @"registrationInformationUpdate('" + escapeForScript(data) + "')";

			actuallyBroadcast(javascriptQuery);
		}

		public void RegistrationErrorMessage(string message) {
			string javascriptQuery = @"setAlertKey('" + escapeForScript(message) + @"')";

			actuallyBroadcast(javascriptQuery);
		}

		public void topLevelNavBroadcast(string category) {
			// The category is not escaped and becomes part of the function name, so "Home" calls
			// TopLevelNav_Home(); it must form a valid identifier.
			string javascriptQuery = @"TopLevelNav_" + category + @"()";

			actuallyBroadcast(javascriptQuery);
		}

		public void filePickerResponseBroadcast(string data) {
			string javascriptQuery = @"filePickerResponse_('" + escapeForScript(data) + @"')";

			actuallyBroadcast(javascriptQuery);
		}

		public void folderPickerResponseBroadcast(string tag, string status, string path) {
			//windows can't pass multiple arguments, so jam it all together
			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict.Add ("tag", tag);
			dict.Add ("status", status);
			dict.Add ("path", path);
			// The page gets a string such as {"tag":"t","status":"ok","path":"/a"} and must parse
			// it itself; null arguments serialize as null.
			string jsonString = JsonConvert.SerializeObject (dict);
			string javascriptQuery = @"folderPickerResponse('" + escapeForScript(jsonString) + @"')";

			actuallyBroadcast(javascriptQuery);
		}

		public void saveFilePickerResponseBroadcast(string tag, string status, string directory, string fileName) {
			//windows can't pass multiple arguments, so jam it all together
			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict.Add ("tag", tag);
			dict.Add ("status", status);
			dict.Add ("directory", directory);
			dict.Add ("fileName", fileName);
			string jsonString = JsonConvert.SerializeObject (dict);
			string javascriptQuery = @"saveFilePickerResponse('" + escapeForScript(jsonString) + @"')";		

			actuallyBroadcast(javascriptQuery);
		}

		public void windowFontSizeChange(int newSize) {
			// The integer is sent as a bare number literal.
			string javascriptQuery = string.Format(@"windowFontSizeChange({0})", newSize);

			actuallyBroadcast(javascriptQuery);
		}

		public void StateChangeToVUE(string key, string state) {
			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict.Add ("key", key);
			dict.Add ("state", state);
			string jsonString = JsonConvert.SerializeObject (dict);
			string javascriptQuery = @"stateChangeToVUE('" + escapeForScript(jsonString) + "')";	

			actuallyBroadcast(javascriptQuery);
		}

		public void RequestDebugData() {
			string javascriptQuery = @"window.requestDebugData()";
			actuallyBroadcast(javascriptQuery);
		}

		public void InvalidMessageSentToBackEnd(string data) {
			string javascriptQuery = @"invalidMessageSentToBackEnd('" + escapeForScript(data) + "')";

			actuallyBroadcast(javascriptQuery);
		}

		public void PreferenceStringRetrieved(string key, string val) {
			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict.Add ("key", key);
			dict.Add ("value", val);
			string jsonString = JsonConvert.SerializeObject (dict);

			string javascriptQuery = @"preferenceStringRetrieved('" + escapeForScript(jsonString) + "')";
			// The full call text is logged before it is queued.
			FMC_Log.WriteLine ("broadcasting - " + javascriptQuery);
			actuallyBroadcast(javascriptQuery);
		}

		public void ClipboardStringToUI(string data) {
			string javascriptQuery = @"ClipboardStringToUI('" + escapeForScript(data) + @"')";

			actuallyBroadcast(javascriptQuery);
			
		}

		public void ClipboardBoundsRectToUI(string data) {
			// Empty or whitespace-only data yields ClipboardBoundsRectToUI() with no argument, so
			// the page function must handle undefined.
			string javascriptQuery = @"ClipboardBoundsRectToUI(" + jsonForScript(data) + @")";

			actuallyBroadcast(javascriptQuery);
		}

		
		public void ClipboardListHierarchicalToUI(string data) {
			string javascriptQuery = @"ClipboardListHierarchicalToUI(" + jsonForScript(data) + @")";

			actuallyBroadcast(javascriptQuery);
			
		}

		public void ClipboardListHierarchicalForTreeToUI(string data) {
			string javascriptQuery = @"ClipboardListHierarchicalForTreeToUI(" + jsonForScript(data) + @")";

			actuallyBroadcast(javascriptQuery);
			
		}

		public void ClipboardListFlatToUI(string data) {
			string javascriptQuery = @"ClipboardListFlatToUI(" + jsonForScript(data) + @")";

			actuallyBroadcast(javascriptQuery);
		}

		public void ClipboardDictionaryToUI(string data) {
			string javascriptQuery = @"ClipboardDictionaryToUI(" + jsonForScript(data) + @")";

			actuallyBroadcast(javascriptQuery);
		}

		public void TextureAtlasToUI(string data) {
			string javascriptQuery = @"TextureAtlasToUI('" + escapeForScript(data) + @"')";

			actuallyBroadcast(javascriptQuery);
		}

		// makes a value safe to place inside a single-quoted script string
		private static string escapeForScript(string value) {
			// Null is returned unchanged; concatenating null in C# adds nothing, so a null value
			// reaches the page as ''.
			if (value == null) {
				return value;
			}
			// Backslashes are doubled first; done later, the backslashes added for quotes and line
			// breaks would be doubled too. For example, a'b becomes a\'b. U+2028 and U+2029 count
			// as line terminators in JavaScript source and would break the literal.
			return value.Replace ("\\", "\\\\").Replace ("'", "\\'").Replace ("\r", "\\r").Replace ("\n", "\\n")
				.Replace ("\u2028", "\\u2028").Replace ("\u2029", "\\u2029");
		}

		// passes JSON text as a string literal that the page parses into an object
		private static string jsonForScript(string json) {
			if (string.IsNullOrWhiteSpace (json)) {
				return "";
			}
			// {"a":1} becomes JSON.parse('{"a":1}'). A JSON escape such as \n is written as \\n,
			// and the literal turns it back into \n for JSON.parse.
			return "JSON.parse('" + escapeForScript(json) + "')";
		}

		private void actuallyBroadcast(string javascriptQuery) {
			// DispatchAsync returns at once, so callers on any thread never wait. Calls run in
			// submission order on the main queue, where WKWebView must be used.
			DispatchQueue.MainQueue.DispatchAsync (() => {
				if (webView == null) {
					// This throws inside the main-queue block, not to the method that asked for
					// the broadcast.
					throw new Exception("WebView is no longer available to send messages to.");
				}
				// With no completion handler, script errors and return values are not reported
				// back.
				webView.EvaluateJavaScript(javascriptQuery, null);
			});
		}

	}
}
