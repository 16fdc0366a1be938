/*
 * Loads a layout snippet as XML text into the shared ClipboardCache, either from the clipboard
 * under one data type or from a prepared file on the desktop, and then derives the layout object
 * structures. These are a hierarchical tree, a flat list with 1-based indexes, an id dictionary,
 * corrected bounds, per-object SVGs and one texture atlas. The steps run in order: reset, read the
 * string, parse the XML, build the structures, then broadcast; the last three run on a background
 * task, so the public populate calls return early. Results, errors, registration rows and update
 * lists all reach the UI as FMC_ProgressEventArgs raised through ProgressEventHandler, mostly as
 * JSON strings. The update methods keep the downloader in a field between download and install.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Formatting = Newtonsoft.Json.Formatting;
using SkiaSharp;
using Svg.Skia;

namespace FMLayoutLens_Core {
	public class FMC_Processor {
		/// <summary>
		/// One cache instance is shared by every step: each stage reads what the stage before it
		/// stored, and the broadcasts read it last.
		/// </summary>
		public FMC_ClipboardCache ClipboardCache = new FMC_ClipboardCache();

		/// <summary>
		/// This is the data type key passed to FMC_Clipboard; when nothing of this type is
		/// retrieved (null), the invalid-type error key is sent instead.
		/// </summary>
		public string kCLIPBOARD_TYPE_DESIRED = "dyn.ah62d4rv4gk8zuxnqgk";

		/// <summary>
		/// The event is raised directly, without a null check, so a subscriber must be attached
		/// before any method here that raises it is called.
		/// </summary>
		public event EventHandler<FMC_ProgressEventArgs> ProgressEventHandler; // we trigger these progress events for communicating back to the UI.

		/// <summary>
		/// DownloadUpdateVersion sets this field and ActuallyPerformInstall uses it, so an install
		/// needs an earlier download on the same instance.
		/// </summary>
		FMC_LorrivikUpdate updater;

		/// <summary>
		/// These flags are static, so they switch debug file output for every processor at once;
		/// files are written only on macOS and only while the flag is true.
		/// </summary>
		public static bool kWRITE_JSON_TO_DESKTOP = false;
		public static bool kWRITE_IMAGES_TO_DESKTOP = false;

		public FMC_Processor()
		{

		}

		// -------------------------------------------------------------------------------------------------
		// ███ PUBLIC FUNCTIONS
		// -------------------------------------------------------------------------------------------------

		// MARK: - Startup Routines

		public void SetupProcessor ()
		{
			ClipboardCache.ResetClipboardCache();
		}

		// MARK: - Push data to class

		/// <summary>
		/// Calls a series of functions to populate the Clipboard Cache
		/// </summary>
		public void PopulateClipboardCache_FromClipboard ()
		{
			var sw = new Stopwatch ();

			Console.WriteLine("ResetClipboardCache - START");
			sw.Start();

			// The reset runs first so the new read starts from a cleared cache.
			ClipboardCache.ResetClipboardCache();

			sw.Stop();
			Console.WriteLine($"ResetClipboardCache - DONE - {sw.ElapsedMilliseconds}ms");



			Console.WriteLine("PopulateClipboardStringFromClipboard - START");
			sw.Restart();

			PopulateClipboardStringFromClipboard ();

			sw.Stop();
			Console.WriteLine($"PopulateClipboardStringFromClipboard - DONE - {sw.ElapsedMilliseconds}ms");


			// Now that we have the Clipboard String, process everything else.
			// MARK: - Background Process 

			// Here because I wanted to broadcast the UI and win the perception war.
			var t = Task.Run(async () => {

				// The task is not awaited, so this method returns as soon as the string is read;
				// parsing, structure building and broadcasting finish later on a pool thread,
				// which reuses the same Stopwatch.
				Console.WriteLine("PopulateClipboardCache_PostProcess - START");
				sw.Restart();

				PopulateClipboardCache_PostProcess ();

				sw.Stop();
				Console.WriteLine($"PopulateClipboardCache_PostProcess - DONE - {sw.ElapsedMilliseconds}ms");


				// Here because we want to wait to broadcast until cache is fully populated.
				Console.WriteLine("BroadcastClipboardCacheResults - START");
				sw.Restart();

				BroadcastClipboardCacheResults ();

				sw.Stop();
				Console.WriteLine($"BroadcastClipboardCacheResults - DONE - {sw.ElapsedMilliseconds}ms");

			});
		}

		/// <summary>
		/// Calls a series of functions to populate the Clipboard Cache — reading the string from Desktop instead.
		/// </summary>
		public void PopulateClipboardCache_FromDesktop ()
		{
			ClipboardCache.ResetClipboardCache();

			// If the desktop file is missing, StreamReader throws here, before any background work
			// starts.
			PopulateClipboardStringFromDesktop ();

			// Now that we have the Clipboard String, process everything else.
			// MARK: - Background Process 
			// Here because I wanted to broadcast the UI and win the perception war.
			var t = Task.Run(async () => {
				// The background work runs in the same order as the clipboard path, but without
				// timing.
				Console.WriteLine("PopulateClipboardCache_PostProcess - START");
				PopulateClipboardCache_PostProcess ();

				// Here because we want to wait to broadcast until cache is fully populated.
				Console.WriteLine("BroadcastClipboardCacheResults - START");
				BroadcastClipboardCacheResults ();
				Console.WriteLine("BroadcastClipboardCacheResults - DONE");
			});
		}




		/// <summary>
		/// Calls a series of functions to populate the Clipboard Cache — and assumes there's a string pre-loaded.
		/// </summary>
		public void PopulateClipboardCache_PostProcess ()
		{
			// The parse step must run first: PopulateComplexClipboardStructures reads
			// ClipboardCache.XmlDoc, which only the parse step assigns, and with no string or
			// invalid XML it is not assigned.
			PopulateXmlDocumentFromClipboardString (ClipboardCache.String);
			PopulateComplexClipboardStructures (ClipboardCache.XmlDoc);
		}

		void OutputStatusOfCache ()
		{
			var stringSize = ClipboardCache.String?.Length;
			var xmldocRef = ClipboardCache.XmlDoc;

			var listHierarchicalSize = ClipboardCache.List_Hierarchical.Count;
			var listFlatSize = ClipboardCache.List_Flat.Count;
			var listDictionarySize = ClipboardCache.Dictionary.Count;
		}


		// MARK: - Clipboard Cache Broadcast functions

		public void BroadcastClipboardCacheResults ()
		{
			// The events go out in a fixed order: string (file output only), bounds, hierarchical
			// list, flat list, dictionary, then texture atlas.
			BroadcastClipboardString ();

			BroadcastClipboardBounds ();

			BroadcastClipboardHierarchical ();

			BroadcastClipboardFlat ();

			BroadcastClipboardDictionary ();

			BroadcastTextureAtlas ();
		}


		public void BroadcastClipboardString ()
		{
			if (ClipboardCache.String != null) {
				// No event is raised here; the string only goes to desktop files, one raw and one
				// reformatted, and t.Result blocks until the formatter finishes.
				if (kWRITE_JSON_TO_DESKTOP && RuntimeInformation.IsOSPlatform (OSPlatform.OSX)) {
					WriteStringToFile (ClipboardCache.String, "ClipboardStringToUI.xml");

					var t = Task.Run(async () => {
						string result = await  FMC_XMLManipulation.XMLReadWriteFormat(ClipboardCache.String);
						return result;
					});

					ClipboardCache.StringFormatted = t.Result;
					WriteStringToFile (ClipboardCache.StringFormatted, "ClipboardStringToUI_Formatted.xml");
				}
			}
		}

		void BroadcastClipboardBounds ()
		{
			if (ClipboardCache.XmlDoc != null) {
				// The enclosing rectangle is sent as indented JSON in the event's string slot,
				// with null in the third slot and -1 as the number, like the other clipboard
				// events.
				var json = JsonConvert.SerializeObject (ClipboardCache.EnclosingRect, Formatting.Indented);
				ProgressEventHandler (this, new FMC_ProgressEventArgs (FMC_ProgressEvent.ClipboardBoundsRectToUI, json, null, -1));

				if (kWRITE_JSON_TO_DESKTOP && RuntimeInformation.IsOSPlatform (OSPlatform.OSX)) {
					WriteStringToFile (json, "ClipboardBoundsRectToUI.json");
				}
			}
		}

		void BroadcastClipboardHierarchical ()
		{
			if (ClipboardCache.XmlDoc != null) {
				var jsonSerializerSettings = new JsonSerializerSettings() {
					ContractResolver = new ElementListContractResolver_Hierarchical() // our custom resolver for the UI display
				};

				// This makes the swath of views flip from front-to-back.
				var json = JsonConvert.SerializeObject (ClipboardCache.List_Hierarchical.AsEnumerable().Reverse().ToList(), Formatting.Indented, jsonSerializerSettings);
				// AsEnumerable makes Reverse the LINQ version, which builds a new sequence;
				// List.Reverse would flip the cached List_Hierarchical in place. Only the top
				// level is reversed; children keep their order.
				ProgressEventHandler(this, new FMC_ProgressEventArgs (FMC_ProgressEvent.ClipboardListHierarchicalForTreeToUI, json, null, -1));

				if (kWRITE_JSON_TO_DESKTOP && RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) {
					WriteStringToFile (json, "ClipboardListHierarchicalForTreeToUI.json");
				}
			}
		}

		void BroadcastClipboardFlat ()
		{
			if (ClipboardCache.XmlDoc != null) {
				var jsonSerializerSettings = new JsonSerializerSettings() {
					ContractResolver = new ElementListContractResolver_Flat() // our custom resolver for the UI display
				};

				// The flat list is sent in its stored order, which matches the 1-based index
				// values assigned when it was built.
				var json = JsonConvert.SerializeObject (ClipboardCache.List_Flat, Formatting.Indented, jsonSerializerSettings);
				ProgressEventHandler(this, new FMC_ProgressEventArgs (FMC_ProgressEvent.ClipboardListFlatToUI, json, null, -1));

				if (kWRITE_JSON_TO_DESKTOP && RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) {
					WriteStringToFile (json, "ClipboardListFlatToUI.json");
				}

				if (kWRITE_IMAGES_TO_DESKTOP && RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) {
					// Each object's SVG is written to "SVGs" as id + ".svg". Label-with-icon SVGs
					// use the same file name in "SVGs_Label", so the two folders keep them apart.
					ClipboardCache.List_Flat.ForEach (obj => {
						if (obj.svg != null) {
							FMC_Toolbox.WriteStringToFile (obj.svg, obj.id + ".svg", "SVGs");
						}
					});
				}

				if (kWRITE_IMAGES_TO_DESKTOP && RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) {
					ClipboardCache.List_Flat.ForEach (obj => {
						if (obj.svg_LabelWithIcon != null) {
							FMC_Toolbox.WriteStringToFile (obj.svg_LabelWithIcon, obj.id + ".svg", "SVGs_Label");
						}
					});
				}
			}
		}

		void BroadcastTextureAtlas ()
		{
			if (ClipboardCache.TextureAtlas != null) {
				// The atlas bytes are sent as a Base64 string because the event carries text; when
				// the render failed, the atlas is null and no event is raised.
				string textureAtlasString = Convert.ToBase64String (ClipboardCache.TextureAtlas);
				ProgressEventHandler(this, new FMC_ProgressEventArgs (FMC_ProgressEvent.TextureAtlasToUI, textureAtlasString, null, -1));
			}


			if (kWRITE_IMAGES_TO_DESKTOP && RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) {
				if (ClipboardCache.TextureAtlas != null) {
					FMC_Toolbox.WriteByteArrayToFile(ClipboardCache.TextureAtlas, "TextureAtlas_x4.png");
				}
			}

		}

		void BroadcastClipboardDictionary ()
		{
			if (ClipboardCache.XmlDoc != null) {
				var jsonSerializerSettings = new JsonSerializerSettings() {
					ContractResolver = new ElementListContractResolver_Dictionary() // our custom resolver for the UI display
				};

				var json = JsonConvert.SerializeObject (ClipboardCache.Dictionary, Formatting.Indented, jsonSerializerSettings);
				ProgressEventHandler(this, new FMC_ProgressEventArgs (FMC_ProgressEvent.ClipboardDictionaryToUI, json, null, -1));
				// No flag check is needed here, because WriteStringToFile checks
				// kWRITE_JSON_TO_DESKTOP and the platform itself.
				WriteStringToFile (json, "ClipboardDictionaryToUI.json");
			}
		}



		// -------------------------------------------------------------------------------------------------
		// ███ PRIVATE FUNCTIONS
		// -------------------------------------------------------------------------------------------------




		// MARK: - Clipboard Operations

		void PopulateClipboardStringFromClipboard ()
		{
			// On null, the cache string keeps whatever it held and only the error key is sent.
			var clipboardString = FMC_Clipboard.RetrieveClipboardDataOfTypeAsString (kCLIPBOARD_TYPE_DESIRED);

			if (clipboardString == null) {
				ProgressEventHandler(this, new FMC_ProgressEventArgs (FMC_ProgressEvent.RegistrationErrorMessage, "___INVALID_CLIPBOARD_TYPE___", null, -1));
			} else {
				ClipboardCache.String = clipboardString;
			}
		}

		void PopulateClipboardStringFromDesktop ()
		{
			string str;
			// The prepared file is read with encoding detection from its byte order mark.
			using (StreamReader reader = new StreamReader (Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Desktop), "ClipboardStringToUI_PREPOPULATED.xml"), true)) {
				str = reader.ReadToEnd();
			}

			if (str == null) {
				ProgressEventHandler(this, new FMC_ProgressEventArgs (FMC_ProgressEvent.RegistrationErrorMessage, "___INVALID_CLIPBOARD_TYPE___", null, -1));
			} else {
				ClipboardCache.String = str;
			}
		}


		// MARK: - Clipboard Cache Populate functions

		/// <summary>
		/// Converts the clipboard string into an XML Document reference;
		/// if there's an error, sends a message to the UI.
		/// </summary>
		/// <param name="clipboardString">String.</param>
		void PopulateXmlDocumentFromClipboardString (string clipboardString)
		{
			if (clipboardString == null) {
				Console.WriteLine("PopulateXmlDocumentFromClipboardString() - Returning early");
				return;
			}

			// MARK: - Parallel

			var t = Task.Run(async () => {
				XmlDocument xmlDoc = await FMC_XMLManipulation.XMLParse(clipboardString);
				return xmlDoc;
			});

			// The call blocks on t.Result until XMLParse finishes. A null result is treated as
			// invalid XML: the invalid-XML key is sent and XmlDoc is not assigned.
			var xmlDoc = t.Result;

			if (xmlDoc == null) {
				Console.WriteLine("PopulateXmlDocumentFromClipboardString() - invalid document");
				ProgressEventHandler(this, new FMC_ProgressEventArgs (FMC_ProgressEvent.RegistrationErrorMessage, "___CLIPBOARD_DOES_NOT_CONTAIN_VALID_XML___", null, -1));
			} else {
				ClipboardCache.XmlDoc = xmlDoc;
			}
		}


		/// <summary>
		/// Takes a valid XML Document object and populates the Clipboard Cache with pub-level structures
		/// </summary>
		/// <param name="xmlDoc">Xml document.</param>
		void PopulateComplexClipboardStructures (XmlDocument xmlDoc)
		{
			Console.WriteLine("PopulateComplexClipboardStructures() – Start");
			if (xmlDoc == null) {
				return;
			}
			// 1 – Process xmlDoc

			Console.WriteLine("-- ParseLayoutEnclosingRect()");
			var layoutBoundingRect = FMC_LayoutObjectParser.ParseLayoutEnclosingRect(xmlDoc);

			Console.WriteLine("-- Generate topLevelLayoutObjectNodeList");
			// Top-level objects are the nodes directly under /fmxmlsnippet/Layout/Object;
			// ParseLayoutObjectList starts from them with an empty string and 0.
			var topLevelLayoutObjectNodeList = xmlDoc.nodeArrayForPath("/fmxmlsnippet/Layout/Object");

			Console.WriteLine("-- ParseLayoutObjectList()");
			var layoutObjectList_Hierarchical = FMC_LayoutObjectParser.ParseLayoutObjectList(topLevelLayoutObjectNodeList, "", 0);

			Console.WriteLine("-- FlattenLayoutObjectList()");
			var layoutObjectList_Flat = FMC_LayoutObjectParser.FlattenLayoutObjectList(layoutObjectList_Hierarchical);
			Console.WriteLine($"-- FlattenLayoutObjectList() - Done - {layoutObjectList_Flat.Count} objects");

			// Indexes are 1-based and follow the flattened order, so a flat list of three objects
			// gets 1, 2 and 3.
			var currentIndex = 1;
			layoutObjectList_Flat.ForEach (layoutObject => {
				layoutObject.index = currentIndex;
				currentIndex++;
			});

			Console.WriteLine("-- Build Dictionary");
			var layoutObjectList_Dictionary = new Dictionary<string, FMC_LayoutObject>();
			layoutObjectList_Flat.ForEach (layoutObject => {
				// Dictionary.Add throws on a repeated id, which ends this method before anything
				// is stored in the cache.
				layoutObjectList_Dictionary.Add(layoutObject.id, layoutObject);
			});

			// The order matters: children lists are fixed first, so the sibling-count pass and the
			// bounds pass walk the final child order.
			RepairHierarchicalOrder(layoutObjectList_Hierarchical);
			PropagateSiblingCount (layoutObjectList_Hierarchical, layoutObjectList_Hierarchical.Count);
			Console.WriteLine("-- CorrectBoundsDataBasedUponParent()");
			// The walk starts with a null parent, so top-level objects keep their bounds.
			CorrectBoundsDataBasedUponParent (layoutObjectList_Hierarchical, null);


			Console.WriteLine("-- Create SVGs");

			// Every svg is set before the atlas render below starts.
			layoutObjectList_Flat.ParallelForEachAsync(async obj => {
				obj.svg = FMC_SVGGenerator.GenerateSVG(obj);
			}, 20).Wait();


			Console.WriteLine("-- RenderTextureAtlas()");
			byte[] textureAtlas = null;
			try {
				// A render failure is sent to the UI as an error event and leaves the atlas null;
				// the other results are still stored below.
				textureAtlas = FMC_SVGGenerator.RenderTextureAtlas_AtOnce (layoutObjectList_Flat);
			}
			catch (Exception expn) {
				Console.WriteLine(expn.Message);
				ProgressEventHandler(this, new FMC_ProgressEventArgs (FMC_ProgressEvent.RegistrationErrorMessage, expn.Message, null, -1));
			}

			Console.WriteLine("-- Store it all in the cache");
			// Store it all in the cache
			ClipboardCache.EnclosingRect = layoutBoundingRect;
			ClipboardCache.List_Hierarchical = layoutObjectList_Hierarchical;
			ClipboardCache.List_Flat = layoutObjectList_Flat;
			ClipboardCache.Dictionary = layoutObjectList_Dictionary;
			ClipboardCache.TextureAtlas = textureAtlas;

			Console.WriteLine("PopulateComplexClipboardStructures() – DONE");
		}

		/// <summary>
		/// For some layout objects, the "Part" definition is actually in reverse order than what we'd want in the hierarchical list.
		/// We just drill through and swap those ones. This is a private function for this function, so it doesn't get too cute.
		/// </summary>
		/// <param name="layoutObjects">Layout objects.</param>
		static void RepairHierarchicalOrder (List <FMC_LayoutObject> layoutObjects)
		{
			foreach (var layoutObject in layoutObjects) {
				switch (layoutObject.typeEnum) {
				case FMC_LayoutObjectType.HeaderPart:
				case FMC_LayoutObjectType.BodyPart:
				case FMC_LayoutObjectType.SlideControl:
					// For these three types the children list is replaced by children_REVERSED;
					// the recursion below then walks the swapped list.
					layoutObject.children = layoutObject.children_REVERSED;
					break;

				default:
					break;
				} // Note: TitleHeader doesn't have parts, so there's no reversal perfomed.

				if (layoutObject.children != null) {
					if (layoutObject.children.Count > 0) {
						RepairHierarchicalOrder (layoutObject.children);
					}
				}
			}
		}

		static void PropagateSiblingCount (List<FMC_LayoutObject> layoutObjects, int siblingCount)
		{
			foreach (var layoutObject in layoutObjects) {
				// Each object gets the size of the list it sits in: with three top-level objects
				// each gets 3, and the two children of one of them each get 2.
				layoutObject.renderDepthSmart_SiblingCount = siblingCount;

				if (layoutObject.children != null) {
					if (layoutObject.children.Count > 0) {
						PropagateSiblingCount (layoutObject.children, (int) layoutObject.children.Count);
					}
				}
			}
		}

		static void CorrectBoundsDataBasedUponParent (List<FMC_LayoutObject> currentLayer, FMC_LayoutObject parentObject)
		{
			currentLayer.ForEach(obj => {
				// Only children of the listed container types are shifted; at the top level
				// parentObject is null, so no case matches and nothing moves.
				switch(parentObject?.typeEnum) {
				case FMC_LayoutObjectType.Part:
				case FMC_LayoutObjectType.TitleHeaderPart:
				case FMC_LayoutObjectType.HeaderPart:
				case FMC_LayoutObjectType.BodyPart:
				case FMC_LayoutObjectType.GroupButton:
				case FMC_LayoutObjectType.CardButton:
				case FMC_LayoutObjectType.PopoverButton:
				case FMC_LayoutObjectType.ExternalButton:
				case FMC_LayoutObjectType.TextRuler:
					// The parent was already shifted in its own layer, so offsets add up down the
					// tree. A part at top 100, left 0 holding a group button at 20, 10 puts the
					// button at 120, 10, and a child at 5, 5 inside that button lands at 125, 15.
					// Bottom and right take the parent's top and left, so width and height stay
					// the same.
					obj.boundsTop += parentObject.boundsTop;
					obj.boundsLeft += parentObject.boundsLeft;
					obj.boundsBottom += parentObject.boundsTop;
					obj.boundsRight += parentObject.boundsLeft;
					break;
				}

				if (obj.children.Count > 0) {
					CorrectBoundsDataBasedUponParent(obj.children, obj);
				}
			});
		}



		// MARK: - Utility Functions

		void WriteStringToFile (string str, string fileNameWithExtension)
		{
			// The write needs both the flag and macOS; otherwise the call does nothing.
			if (kWRITE_JSON_TO_DESKTOP && RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) {
				FMC_Toolbox.WriteStringToFile (str, fileNameWithExtension);
				FMC_Log.WriteLine("WriteStringToFile - " + fileNameWithExtension);
			}
		}

		void WriteSVGToFile (string str, string fileNameWithExtension)
		{
			if (kWRITE_JSON_TO_DESKTOP && RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) {
				FMC_Toolbox.WriteStringToFile (str, fileNameWithExtension);
				FMC_Log.WriteLine("WriteStringToFile - " + fileNameWithExtension);
			}
		}

		// MARK: - AutoUpdate Functions


		public async Task<bool> GetAutoUpdateVersions()
		{
			FMC_Log.WriteLine("GetAutoUpdateVersions");

			var rsparkle = new FMC_LorrivikSparkle();
			var list = await rsparkle.checkForUpdates(true);
			// The version list is sent as compact JSON in the event's third slot, with the string
			// slot null.
			string json = JsonConvert.SerializeObject(list, Formatting.None);

			ProgressEventHandler(this, new FMC_ProgressEventArgs (FMC_ProgressEvent.VersionListBroadcast, null, json, -1));

			FMC_Log.WriteLine("GetAutoUpdateVersions - Complete");

			return true;
		}



		public async Task<List<FMC_SparkleVersion>> GetMoreRecentVersionData()
		{
			FMC_Log.WriteLine("GetAutoUpdateVersions");

			var rsparkle = new FMC_LorrivikSparkle();
			var list = await rsparkle.checkForUpdates(true);
			var currentVersion = FMC_InfoPListReader.getVersionNumber ();
			var currentVersionObj = currentVersion.toVersion ();

			// The installed version and each listed version are parsed with toVersion. If the
			// installed string lacks three parts it parses to null, and since
			// Version.CompareTo(null) returns 1, every listed version is kept.
			var versionsNewerThanInstalled = list.FindAll(ver => ver.version.toVersion().CompareTo(currentVersionObj) > 0);

			FMC_Log.WriteLine("GetAutoUpdateVersions - Complete");

			return versionsNewerThanInstalled;
		}


		public async Task<bool> DownloadUpdateVersion(string url)
		{
			FMC_Log.WriteLine("DownloadUpdateVersion");

			updater = new FMC_LorrivikUpdate(url);

			// += adds the processor's handler delegate as it is at this moment, so subscribers
			// added to the processor later get no download progress.
			updater.ProgressEventHandler += ProgressEventHandler; // attach it and pass it through. This allows the UI to be updates with progress of download

			await updater.performDownload();

			FMC_Log.WriteLine("DownloadUpdateVersion - Complete");

			return true;
		}


		public bool ActuallyPerformInstall(string url)
		{
			FMC_Log.WriteLine("ActuallyPerformInstall");

			// The updater used here is the one from the last DownloadUpdateVersion call.
			var didUpdate = updater.ActuallyPerformInstall(url);

			FMC_Log.WriteLine("ActuallyPerformInstall - Complete");

			return didUpdate;
		}

		// MARK: - Registration Functions


		public bool RegistrationInformation()
		{
			FMC_Log.WriteLine("RegistrationInformation");

			var fileController = new FMC_RegistrationFileController();
			// The rows stored for the current version are sent as compact JSON in the third slot,
			// as a RegistrationInformationBroadcast.
			var rows = fileController.retrieveRowsForVersion(FMC_InfoPListReader.getVersionNumber());
			string json = JsonConvert.SerializeObject(rows, Formatting.None);

			ProgressEventHandler(this, new FMC_ProgressEventArgs (FMC_ProgressEvent.RegistrationInformationBroadcast, null, json, -1));

			FMC_Log.WriteLine("RegistrationInformation - Complete");

			return true;
		}


		public async Task<bool> ActivateLicense(string license)
		{
			FMC_Log.WriteLine("ActivateLicense");

			try {
				var api = new FMC_RegistrationAPIPerformer();
				var fileController = new FMC_RegistrationFileController();
				// Any exception from the checks, the API calls or the file write is caught below
				// and turned into an alert key, so callers see only false.
				var licenseInfo = await api.checkLicense(license);

				// The support period must reach past this version's release.
				if (licenseInfo.isExpired != 0 || !FMC_InfoPListReader.supportExpirationDateStringAfterReleaseDate(licenseInfo.dateExpires)) {
					throw new APIError_ExpiredLicense();
				}
				// A license with zero or fewer free activations is refused before any activation
				// is attempted.
				if (licenseInfo.activationsAvailable <= 0) {
					throw new APIError_NoAvailableActivations();
				}

				await api.activateLicense(license, fileController.machineIdentifer);
				// The local entry, tagged "FULL", is written only after the server activation
				// succeeds, and then the stored rows are broadcast again.
				fileController.addEntryToFile(FMC_InfoPListReader.getVersionNumber(), "FULL", licenseInfo.dateCreated, licenseInfo.dateExpires, license);
				RegistrationInformation();
			}
			catch (Exception error) {
				BroadcastRegistrationError(error);
				return false;
			}

			FMC_Log.WriteLine("ActivateLicense - Complete");

			return true;
		}


		public async Task<bool> DeactivateLicense(string license)
		{
			FMC_Log.WriteLine("DeactivateLicense");

			try {
				var api = new FMC_RegistrationAPIPerformer();
				var fileController = new FMC_RegistrationFileController();

				// The local file is wiped only after the server deactivation returns; if that call
				// throws, the local entry stays.
				await api.deactivateLicense(license, fileController.machineIdentifer);
				fileController.wipeLocalRegistrationFile();
				RegistrationInformation();
			}
			catch (Exception error) {
				BroadcastRegistrationError(error);
				return false;
			}

			FMC_Log.WriteLine("DeactivateLicense - Complete");

			return true;
		}


		public async Task<bool> ActivateTrial()
		{
			FMC_Log.WriteLine("ActivateTrial");

			try {
				var api = new FMC_RegistrationAPIPerformer();
				var fileController = new FMC_RegistrationFileController();
				var trialInfo = await api.activateTrial(fileController.machineIdentifer);

				// Trial entries are tagged "TRIAL" and store the license that came back in the
				// trial response.
				fileController.addEntryToFile(FMC_InfoPListReader.getVersionNumber(), "TRIAL", trialInfo.dateCreated, trialInfo.dateExpires, trialInfo.license);
				RegistrationInformation();
			}
			catch (Exception error) {
				BroadcastRegistrationError(error);
				return false;
			}

			FMC_Log.WriteLine("ActivateTrial - Complete");

			return true;
		}


		public async Task<bool> SearchActivations()
		{
			FMC_Log.WriteLine("SearchActivations");

			// There is no try/catch here, so exceptions from the lookup reach the caller instead
			// of becoming an alert key.
			var api = new FMC_RegistrationAPIPerformer();
			var fileController = new FMC_RegistrationFileController();
			var result = await api.searchActivations(fileController.machineIdentifer);

			// A non-null status is sent as an error message; only a null status lets the
			// collection be broadcast.
			if (result.status != null) {
				ProgressEventHandler(this, new FMC_ProgressEventArgs (FMC_ProgressEvent.RegistrationErrorMessage, result.status, null, -1));
				return false;
			}

			string json = JsonConvert.SerializeObject(result.collection, Formatting.None);
			ProgressEventHandler(this, new FMC_ProgressEventArgs (FMC_ProgressEvent.RegistrationInformationBroadcast, null, json, -1));

			FMC_Log.WriteLine("SearchActivations - Complete");

			return true;
		}


		/// <summary>
		/// The page shows a registration failure by its alert key.
		/// </summary>
		void BroadcastRegistrationError(Exception error)
		{
			string alertKey;

			// APIError_Message passes its own text through as the key, the named error types map
			// to fixed keys, and any other exception falls back to its Message.
			switch (error) {
			case APIError_Message message:
				alertKey = message.Message;
				break;
			case APIError_InvalidLicense _:
				alertKey = "___INVALID_LICENSE___";
				break;
			case APIError_ExpiredLicense _:
				alertKey = "___EXPIRED_LICENSE___";
				break;
			case APIError_NoAvailableActivations _:
				alertKey = "___NO_AVAILABLE_ACTIVATIONS___";
				break;
			case APIError_MissingPage _:
				alertKey = "___MISSING_PAGE___";
				break;
			case APIError_InternetOffline _:
				alertKey = "___INTERNET_OFFLINE___";
				break;
			default:
				alertKey = error.Message;
				break;
			}

			FMC_Log.WriteLine("Registration error - " + alertKey);
			ProgressEventHandler(this, new FMC_ProgressEventArgs (FMC_ProgressEvent.RegistrationErrorMessage, alertKey, null, -1));
		}
	}
}
