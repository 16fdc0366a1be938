/*
 * Drives FMC_Processor from a pasteboard folder, a desktop file or a string set directly, and
 * checks what reaches the page or the processor's cache. StartProcessor attaches the broadcaster
 * to the processor's progress events and then clears the captured output, so each test reads only
 * the calls that follow. AssertClipboardCalls is shared with StartTests and waits for each call by
 * name, so the order in which the calls arrive does not matter. The last two tests check a
 * serializer setting and the CSS scanner on their own.
 */
using System;
using System.IO;
using System.Linq;
using FMLayoutLens_Core;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Xunit;

namespace FMLayoutLens.Tests
{
	public class ClipboardTests
	{
		/// <summary>
		/// Pasteboard type that the tests use for layout objects; CopyToClipboard writes the data
		/// to a file of this name.
		/// </summary>
		const string kLayoutObjectsType = "dyn.ah62d4rv4gk8zuxnqgk";

		static FMC_Processor StartProcessor()
		{
			var broadcaster = new FM_JavascriptBroadcaster { webView = new FM_MAC_KeyboardInterceptingView(null) };
			var processor = new FMC_Processor();
			// The broadcaster listens to the processor's progress events, and this is the only
			// link between the two in these tests.
			processor.ProgressEventHandler += broadcaster.OnProgressEvent;
			processor.SetupProcessor();
			// Clearing after SetupProcessor drops anything written before the read, so Call sees
			// only what the read sends.
			Page.Clear();
			return processor;
		}

		/// <summary>
		/// Checks the five calls the page gets after a read of Layout.xml: atlas, bounds, tree,
		/// flat list and dictionary. Each call is waited for with Page.Call and its first quoted
		/// argument is decoded.
		/// </summary>
		internal static void AssertClipboardCalls()
		{
			// The atlas arrives as Base64. It is decoded to image bytes here and checked at the
			// end against the flat list's texture coordinates.
			var atlas = Convert.FromBase64String(Page.Argument(Page.Call("TextureAtlasToUI")));

			var bounds = JObject.Parse(Page.Argument(Page.Call("ClipboardBoundsRectToUI")));
			// Edges are read as Left, Right, Top, Bottom, so 20, 600, 5, 400 means left 20, right
			// 600, top 5, bottom 400.
			Assert.Equal(new[] { 20.0, 600, 5, 400 }, new[] { "Left", "Right", "Top", "Bottom" }.Select(edge => (double)bounds[edge]));

			var tree = JArray.Parse(Page.Argument(Page.Call("ClipboardListHierarchicalForTreeToUI")));
			// There are eight top-level objects. The eighth is a text object whose sorted keys are
			// exactly these five, and the sixth has two children.
			Assert.Equal(8, tree.Count);
			Assert.Equal(new[] { "children", "icon", "key", "label", "type" }, ((JObject)tree[7]).Properties().Select(p => p.Name).OrderBy(n => n));
			Assert.Equal("Text", (string)tree[7]["label"]);
			Assert.Equal("lnir lnir-capital-letter", (string)tree[7]["icon"]);
			Assert.Equal(2, ((JArray)tree[5]["children"]).Count);

			var flat = JArray.Parse(Page.Argument(Page.Call("ClipboardListFlatToUI")));
			// The 18 flat objects are numbered 1 to 18. Every parent comes before its child, which
			// is checked by comparing positions in ids. An empty idParent marks a top-level
			// object.
			Assert.Equal(Enumerable.Range(1, 18), flat.Select(obj => (int)obj["index"]));
			var ids = flat.Select(obj => (string)obj["id"]).ToList();
			Assert.All(flat, obj => Assert.True((string)obj["idParent"] == "" || ids.IndexOf((string)obj["idParent"]) < ids.IndexOf((string)obj["id"])));
			Assert.Equal("Customer Name & <Id>", (string)flat[0]["label"]);
			Assert.Equal(new[] { "EditBox", "Drop-downList", "CheckboxSet" }, new[] { 1, 3, 4 }.Select(i => (string)flat[i]["type"]));
			// The first 17 objects have a region of positive width in the atlas, while the
			// eighteenth's lower-right X is 0.
			Assert.All(flat.Take(17), obj => Assert.True((double)obj["uvCoordinates"]["u2"] > (double)obj["uvCoordinates"]["u1"]));
			Assert.Equal(0.0, (double)flat[17]["textureCoordinates"]["lowerRightX"]);

			var dictionary = JObject.Parse(Page.Argument(Page.Call("ClipboardDictionaryToUI")));
			// The dictionary keys are compared sorted, so only the set of ids has to match.
			Assert.Equal(ids.OrderBy(id => id), dictionary.Properties().Select(p => p.Name).OrderBy(id => id));

			using (var image = SKBitmap.Decode(atlas)) {
				var text = flat[0]["textureCoordinates"];
				// The image must be at least as large as every region's lower-right corner. A
				// pixel 40 in from the first object's upper-left corner must have non-zero alpha.
				Assert.True(image.Width >= flat.Max(obj => (double)obj["textureCoordinates"]["lowerRightX"]));
				Assert.True(image.Height >= flat.Max(obj => (double)obj["textureCoordinates"]["lowerRightY"]));
				Assert.NotEqual(0, image.GetPixel((int)(double)text["upperLeftX"] + 40, (int)(double)text["upperLeftY"] + 40).Alpha);
			}
		}

		[Fact]
		public void LayoutObjectsOnTheClipboardReachThePage()
		{
			Page.CopyToClipboard(kLayoutObjectsType, Page.LayoutXml);
			StartProcessor().PopulateClipboardCache_FromClipboard();
			AssertClipboardCalls();
		}

		[Fact]
		public void ThePreparedDesktopFileReachesThePage()
		{
			// The pasteboard holds only plain text, so layout data can come only from the desktop
			// file.
			var desktop = Directory.CreateDirectory(Path.Combine(Page.Home, "Desktop")).FullName;
			File.WriteAllText(Path.Combine(desktop, "ClipboardStringToUI_PREPOPULATED.xml"), Page.LayoutXml);
			Page.CopyToClipboard("public.utf8-plain-text", "no layout objects");
			StartProcessor().PopulateClipboardCache_FromDesktop();
			AssertClipboardCalls();
		}

		/// <summary>
		/// Plain text gives the invalid-type alert even when it holds XML. The layout type with
		/// unclosed XML gives the invalid-XML alert.
		/// </summary>
		[Theory]
		[InlineData("public.utf8-plain-text", "<fmxmlsnippet/>", "___INVALID_CLIPBOARD_TYPE___")]
		[InlineData(kLayoutObjectsType, "<fmxmlsnippet><Layout>", "___CLIPBOARD_DOES_NOT_CONTAIN_VALID_XML___")]
		public void AClipboardWithoutLayoutXmlGivesItsAlert(string type, string data, string alert)
		{
			Page.CopyToClipboard(type, data);
			StartProcessor().PopulateClipboardCache_FromClipboard();
			Assert.Equal(alert, Page.Argument(Page.Call("setAlertKey")));
		}

		[Fact]
		public void TheProcessorShiftsRelativeChildrenReversesSlidePanelsAndCountsSiblings()
		{
			var processor = new FMC_Processor();
			processor.SetupProcessor();
			// Only the post-processing runs here, on a string set directly, with no broadcaster;
			// the test checks the hierarchy in the cache.
			processor.ClipboardCache.String = Page.LayoutXml;
			processor.PopulateClipboardCache_PostProcess();
			var top = processor.ClipboardCache.List_Hierarchical;

			var groupButtonText = top[3].children[0];
			// The group button's text comes out at top 185, left 23, bottom 205, right 120.
			Assert.Equal(new[] { 185.0, 23, 205, 120 }, new[] { groupButtonText.boundsTop, groupButtonText.boundsLeft, groupButtonText.boundsBottom, groupButtonText.boundsRight });
			var popover = top[5].children[0];
			Assert.Equal(new[] { 355.0, 20, 455, 220 }, new[] { popover.boundsTop, popover.boundsLeft, popover.boundsBottom, popover.boundsRight });
			Assert.Equal(72, top[2].children[0].boundsTop);
			Assert.Equal(250, top[4].children[0].children[0].boundsTop);

			// Slide panels come out in reverse, B before A, while top[4]'s children keep First
			// before Second, with their labels in quotes.
			Assert.Equal(new[] { "Slide B", "Slide A" }, top[6].children.Select(panel => panel.name));
			Assert.Equal(new[] { "\"First\"", "\"Second\"" }, top[4].children.Select(panel => panel.label));

			// The sibling count includes the node itself: 8 at the top level, 2 for the panels,
			// and 1 for an only child.
			Assert.All(top, obj => Assert.Equal(8, obj.renderDepthSmart_SiblingCount));
			Assert.All(top[4].children, panel => Assert.Equal(2, panel.renderDepthSmart_SiblingCount));
			Assert.Equal(1, groupButtonText.renderDepthSmart_SiblingCount);
		}

		[Fact]
		public void AnObjectWithoutObjectDataIsListedWithNullValues()
		{
			// A new FMC_LayoutObject has no object data, and the flat resolver writes
			// isNonPrinting as a JSON null.
			var json = Newtonsoft.Json.JsonConvert.SerializeObject(new FMC_LayoutObject(), new Newtonsoft.Json.JsonSerializerSettings { ContractResolver = new ElementListContractResolver_Flat() });
			Assert.Equal(JTokenType.Null, JObject.Parse(json)["isNonPrinting"].Type);
		}

		[Fact]
		public void ACssScanWithoutTheEndTagFindsNothing()
		{
			// Without the closing brace the scan returns an empty string.
			Assert.Equal("", FMLL_CSSScanner.scanString("self { color: red", "{", "}"));
		}
	}
}
