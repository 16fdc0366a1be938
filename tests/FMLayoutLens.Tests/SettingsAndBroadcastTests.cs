/*
 * Checks the preferences written on a first run, read straight from the plist file, and the repair
 * of a stored details set. Also checks the escaping FM_JavascriptBroadcaster applies when it puts
 * strings into script calls.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Foundation;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FMLayoutLens.Tests
{
	public class SettingsAndBroadcastTests
	{
		[Fact]
		public void AFirstRunWritesTheDefaultsAndAStoredDetailsSetIsRepaired()
		{
			var preferences = Path.Combine(Page.Home, "Library", "Preferences", "FMLayoutLens.plist");
			// Deleting the plist and resetting the defaults makes the next
			// PrepPreferencesAsNecessary behave as on a first run.
			File.Delete(preferences);
			NSUserDefaults.ResetStandardUserDefaults();

			Settings.PrepPreferencesAsNecessary();

			var stored = XDocument.Load(preferences).Root.Element("dict").Elements().ToList();
			// The plist dict alternates key and value elements, so element 2i is a key and element
			// 2i+1 is its value.
			var written = Enumerable.Range(0, stored.Count / 2).ToDictionary(i => stored[2 * i].Value, i => stored[2 * i + 1].Value);
			Assert.Equal("16", written["fontSizeKey"]);
			Assert.Equal("Application Default", written["settingCategoryPresetKey"]);
			Assert.Equal("Sequential", written["settingLinkingPresetKey"]);
			Assert.Equal("Application Default", written["settingChangesPresetKey"]);
			Assert.All(new[] { "settingCategoryDetailsKey", "settingLinkingDetailsKey", "settingChangesDetailsKey" }, key => Assert.Equal("UNDEFINED", written[key]));

			// The stored set has one known key and one unknown key. After the second prep, retired
			// is gone, id stays true, missing keys such as uuid are added as false, and
			// Settings.LinkingDetails equals the compact JSON.
			NSUserDefaults.StandardUserDefaults.SetString("{\"id\": true, \"retired\": true}", "settingLinkingDetailsKey");
			Settings.PrepPreferencesAsNecessary();

			var repaired = JObject.Parse(NSUserDefaults.StandardUserDefaults.StringForKey("settingLinkingDetailsKey"));
			Assert.Equal(new[] { "exact", "id", "id_uuid", "name", "name_id", "name_id_uuid", "name_uuid", "uuid" }, repaired.Properties().Select(p => p.Name).OrderBy(n => n));
			Assert.True((bool)repaired["id"]);
			Assert.False((bool)repaired["uuid"]);
			Assert.Equal(Settings.LinkingDetails, repaired.ToString(Newtonsoft.Json.Formatting.None));
		}

		[Fact]
		public void TheBroadcasterEscapesQuotesBackslashesAndLineBreaks()
		{
			var broadcaster = new FM_JavascriptBroadcaster { webView = new FM_MAC_KeyboardInterceptingView(null) };
			Page.Clear();

			broadcaster.RegistrationErrorMessage("it's C:\\dir\r\nnext\u2028");
			broadcaster.ClipboardListFlatToUI("[{\"a\":\"it's\"}]");

			Assert.Equal(@"setAlertKey('it\'s C:\\dir\r\nnext\u2028')", Page.Call("setAlertKey"));
			Assert.Equal(@"ClipboardListFlatToUI(JSON.parse('[{""a"":""it\'s""}]'))", Page.Call("ClipboardListFlatToUI"));
		}
	}
}
