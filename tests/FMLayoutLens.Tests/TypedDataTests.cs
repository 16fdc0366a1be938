/*
 * Checks that the typed parts of the layout objects in TypedData.xml reach the flat list the page
 * gets. These parts are field, portal, text, button and web viewer data, styles, triggers and
 * conditional formatting. The first test reads through the pasteboard and the broadcaster. The
 * second parses the XML nodes directly and checks the fallbacks of objects that lack those parts.
 */
using System;
using System.Linq;
using FMLayoutLens_Core;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FMLayoutLens.Tests
{
	public class TypedDataTests
	{
		[Fact]
		public void EachObjectsTypedDataReachesTheFlatList()
		{
			// TypedData.xml goes on the pasteboard under the layout-objects type.
			Page.CopyToClipboard("dyn.ah62d4rv4gk8zuxnqgk", System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "Data", "TypedData.xml")));
			var broadcaster = new FM_JavascriptBroadcaster { webView = new FM_MAC_KeyboardInterceptingView(null) };
			var processor = new FMC_Processor();
			processor.ProgressEventHandler += broadcaster.OnProgressEvent;
			Page.Clear();
			processor.PopulateClipboardCache_FromClipboard();
			// The atlas is the last answer; waiting for it keeps this read's calls out of the next test.
			Page.Call("TextureAtlasToUI");
			var flat = JArray.Parse(Page.Argument(Page.Call("ClipboardListFlatToUI")));

			var field = flat[0];
			Assert.Equal(new[] { "Status", "Orders", "2", "Statuses", "Orders::Status" },
				new[] { "fieldName", "tableOccurrenceName", "displayType", "valueList", "fieldData.nameCombo" }.Select(key => (string)field.SelectToken(key)));
			Assert.Equal(2, (int)field["fieldData"]["numberOfRepetitions"]);
			Assert.True((bool)field["quickFind"]);
			Assert.Equal("IsEmpty ( Orders::Id )", (string)field["hideCondition"]);
			Assert.True((bool)field["hideCondition_WorksInFindMode"]);
			// Calculations keep their own quotes, so the tooltip is "Order status" with the double
			// quotes included.
			Assert.Equal("\"Order status\"", (string)field["tooltipCalculation"]);
			Assert.True((bool)field["hasTooltip"]);
			Assert.Equal("\"Pick one\"", (string)field["placeholderCalculation"]);
			Assert.True((bool)field["placeholderCalculation_WorksInFindMode"]);
			Assert.Equal(new[] { "com.example.theme.plain", "Field Bold", "self { font-weight: bold; }" },
				new[] { "theme", "styleName", "cssFull" }.Select(key => (string)field[key]));
			Assert.True((bool)field["hasScriptTriggers"]);
			// The trigger's flags are compared as the string 7, and its parameter keeps its
			// quotes.
			Assert.Equal(new[] { "OnObjectModify", "7", "Status Changed", "\"now\"" },
				new[] { "triggerEvent", "triggerFlags", "scriptName", "parameter" }.Select(key => (string)field["scriptTriggers"][0][key]));
			Assert.True((bool)field["hasConditionalFormatting"]);
			// isActive must be a JSON boolean true, not the string "true".
			Assert.Equal(new JValue(true), field["conditionalFormatting"][0]["isActive"]);
			Assert.Equal("Orders::Status = \"Late\"", (string)field["conditionalFormatting"][0]["condition"]);
			Assert.Equal("self { color: red; }", (string)field["conditionalFormatting"][0]["css"]);

			var portal = flat[1];
			Assert.Equal("Order Lines", (string)portal["tableOccurrenceName"]);
			Assert.True((bool)portal["hasPortalSort"]);
			Assert.True((bool)portal["hasPortalFilter"]);
			// The portal shows 5 rows from row 2, scrolls but does not delete, filters on
			// Lines::Qty > 0 and sorts by Lines::Qty descending.
			Assert.Equal(new object[] { 5, 2, true, false, "Lines::Qty > 0", "Lines::Qty", "Descending" },
				new object[] { (int)portal["portalData"]["numRows"], (int)portal["portalData"]["intialRow"], (bool)portal["portalData"]["allowScrolling"], (bool)portal["portalData"]["allowDeletion"],
					(string)portal["portalData"]["filterCalc"], (string)portal["portalData"]["sortOrder"][0]["name"], (string)portal["portalData"]["sortOrder"][0]["direction"] });

			var text = flat[2];
			Assert.True((bool)text["hasLocalCSS"]);
			Assert.Equal("self { color: blue; font-size: 14pt; }", (string)text["localCSS"]);
			// The count is 2 for this local CSS, which has two declarations.
			Assert.Equal(2, (int)text["localCSSNodeCount"]);
			Assert.Equal("Orders", (string)text["textData"]["label"]);

			var button = flat[3]["buttonData"];
			Assert.Equal(new[] { "Perform Script", "Ship Order", "\"fast\"", "1" },
				new[] { "function", "scriptName", "scriptParameterCalc", "displayType" }.Select(key => (string)button[key]));
			// The button's fields are compared as strings, with displayType 1, while iconSize is
			// read as the number 16.
			Assert.Equal(16, (int)button["iconSize"]);

			var webViewer = flat[4];
			Assert.Equal("WebViewer", (string)webViewer["type"]);
			// externalFlagSet is read as a long, 9.
			Assert.Equal(new object[] { 1, 9L, "\"https://example.com\"" },
				new object[] { (int)webViewer["webViewData"]["typeIndex"], (long)webViewer["webViewData"]["externalFlagSet"], (string)webViewer["webViewData"]["calc"] });
		}

		[Fact]
		public void MissingTypedElementsStylesAndFieldInfoFallBack()
		{
			var xml = System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "Data", "TypedData.xml"));
			// Parses the Object nodes under /fmxmlsnippet/Layout directly with the arguments ""
			// and 0, with no pasteboard or broadcaster. .Result waits for the parse to finish.
			var objects = FMC_LayoutObjectParser.ParseLayoutObjectList(FMC_XMLManipulation.XMLParse(xml).Result.nodeArrayForPath("/fmxmlsnippet/Layout/Object"), "", 0);

			// objects[5] has object data but no typed parts. Theme and CSS are empty, the style
			// name is Default, and fieldData and textData stay null.
			var rect = objects[5];
			Assert.NotNull(rect.objectData);
			Assert.Equal(new[] { "", "Default", "" }, new[] { rect.theme, rect.styleName, rect.cssFull });
			Assert.False(rect.hasLocalCSS);
			Assert.False(rect.hasScriptTriggers);
			Assert.False(rect.hasConditionalFormatting);
			Assert.Null(rect.fieldData);
			Assert.Null(rect.textData);
			Assert.False(rect.isNonPrinting);

			// objects[6] still gets its table occurrence and field name, Customers and City.
			Assert.Equal(new[] { "Customers", "City" }, new[] { objects[6].tableOccurrenceName, objects[6].fieldName });

			// The button's theme is com.example.theme.button, unlike the field's plain theme.
			Assert.Equal("com.example.theme.button", objects[3].theme);
		}
	}
}
