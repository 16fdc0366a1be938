/*
 * Keeps the app's preferences as static properties mirrored into the standard NSUserDefaults
 * store. PrepPreferencesAsNecessary must run first. It reads every stored value into the
 * properties, repairs the three details strings, and then seeds defaults when the font size reads
 * 0 or the category preset is missing. Each PreferenceUpdate_ method sets its property and writes
 * the same key, so memory and store stay in step. The repair routines call back into those
 * updaters whenever they change a string. Details values are either the marker "UNDEFINED" or
 * compact JSON objects that hold only their fixed key set.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Foundation;

namespace FMLayoutLens
{
	public class Settings
	{
		public Settings() { }

		/// <summary>
		/// Font size seeded on first run, when the stored font size reads 0.
		/// </summary>
		private static int kINITIAL_FONT_SIZE = 16;
		
		/// <summary>
		/// These are the NSUserDefaults keys. Renaming one leaves the old value stranded, so the
		/// new key reads as missing and gets re-seeded.
		/// </summary>
		private static string fontSizeKey				= "fontSizeKey";
		private static string settingCategoryPresetKey	= "settingCategoryPresetKey";
		private static string settingLinkingPresetKey	= "settingLinkingPresetKey";
		private static string settingChangesPresetKey	= "settingChangesPresetKey";
		private static string settingCategoryDetailsKey	= "settingCategoryDetailsKey";
		private static string settingLinkingDetailsKey	= "settingLinkingDetailsKey";
		private static string settingChangesDetailsKey	= "settingChangesDetailsKey";

		/// <summary>
		/// The setters are private, so changes go through the PreferenceUpdate_ methods, which also
		/// persist the value.
		/// </summary>
		public static int FontSize
		{
			get;
			private set;
		}
		
		public static string CategoryPreset
		{
			get;
			private set;
		}
		
		public static string LinkingPreset
		{
			get;
			private set;
		}
		
		public static string ChangesPreset
		{
			get;
			private set;
		}
	
		public static string CategoryDetails
		{
			get;
			private set;
		}
		
		public static string LinkingDetails
		{
			get;
			private set;
		}
		
		public static string ChangesDetails
		{
			get;
			private set;
		}
	
		//  PREFERENCES ////////////////////////////////////////////////////////////////////////
		
		public static void Preferences_StoreUIString(String key, String val)
		{
			// Stores a UI string under any key the caller chooses; no property here mirrors it.
			FMLayoutLens_Core.FMC_Log.WriteLine("Preferences_StoreUIString(key: " + key + ", string: " + val + ")");
			Foundation.NSUserDefaults.StandardUserDefaults.SetString(val, key);
		}
		
		public static String Preferences_RetrieveUIString(String key)
		{
			FMLayoutLens_Core.FMC_Log.WriteLine("Preferences_RetrieveUIString(key: " + key + ")");
			// Yields null for a key that has never been stored.
			return Foundation.NSUserDefaults.StandardUserDefaults.StringForKey(key);
		}	
	
		//  UPDATE INDIVIDUAL PREFERENCES  ////////////////////////////////////////////////////
		
		public static void PreferenceUpdate_FontSize(int newSize)
		{
			FMLayoutLens_Core.FMC_Log.WriteLine(String.Format("Settings.PreferenceUpdate_FontSize({0})", newSize));
			// The property is set before the write, so the store and later reads see the same
			// value.
			FontSize = newSize;
			NSUserDefaults.StandardUserDefaults.SetInt(FontSize, fontSizeKey);
		}
		
		/// <summary>
		/// The six updaters share one pattern: set the property, write its key, log the new value.
		/// </summary>
		public static void PreferenceUpdate_CategoryPreset(string val)
		{
			FMLayoutLens_Core.FMC_Log.WriteLine("Settings.PreferenceUpdate_CategoryPreset(" + val + ")");
			CategoryPreset = val;
			NSUserDefaults.StandardUserDefaults.SetString(val, settingCategoryPresetKey);
			FMLayoutLens_Core.FMC_LogPreferences.WriteLine("*** PREFERENCE UPDATED ***");
			FMLayoutLens_Core.FMC_LogPreferences.WriteLine("-- Category Preset - " + CategoryPreset);	
		}
	
		public static void PreferenceUpdate_LinkingPreset(string val)
		{
			FMLayoutLens_Core.FMC_Log.WriteLine("Settings.PreferenceUpdate_LinkingPreset(" + val + ")");
			LinkingPreset = val;
			NSUserDefaults.StandardUserDefaults.SetString(val, settingLinkingPresetKey);
			FMLayoutLens_Core.FMC_LogPreferences.WriteLine("*** PREFERENCE UPDATED ***");
			FMLayoutLens_Core.FMC_LogPreferences.WriteLine("-- Linking Preset - " + LinkingPreset);
		}
	
		public static void PreferenceUpdate_ChangesPreset(string val)
		{
			FMLayoutLens_Core.FMC_Log.WriteLine("Settings.PreferenceUpdate_ChangesPreset(" + val + ")");
			ChangesPreset = val;
			NSUserDefaults.StandardUserDefaults.SetString(val, settingChangesPresetKey);
			FMLayoutLens_Core.FMC_LogPreferences.WriteLine("*** PREFERENCE UPDATED ***");
			FMLayoutLens_Core.FMC_LogPreferences.WriteLine("-- Changes Preset - " + ChangesPreset);
		}
	
		/// <summary>
		/// Also called by the repair routines to write back compacted JSON.
		/// </summary>
		public static void PreferenceUpdate_CategoryDetails(string val)
		{
			FMLayoutLens_Core.FMC_Log.WriteLine("Settings.PreferenceUpdate_CategoryDetails(" + val + ")");
			CategoryDetails = val;
			NSUserDefaults.StandardUserDefaults.SetString(val, settingCategoryDetailsKey);
			FMLayoutLens_Core.FMC_LogPreferences.WriteLine("••• PREFERENCE UPDATED •••");
			FMLayoutLens_Core.FMC_LogPreferences.WriteLine("-- Category Details - " + CategoryDetails);
		}
		
		public static void PreferenceUpdate_LinkingDetails(string val)
		{
			FMLayoutLens_Core.FMC_Log.WriteLine("Settings.PreferenceUpdate_LinkingDetails (" + val + ")");
			LinkingDetails = val;
			NSUserDefaults.StandardUserDefaults.SetString(val, settingLinkingDetailsKey);
			FMLayoutLens_Core.FMC_LogPreferences.WriteLine("••• PREFERENCE UPDATED •••");
			FMLayoutLens_Core.FMC_LogPreferences.WriteLine("-- Linking Details - " + LinkingDetails);
		}
		
		public static void PreferenceUpdate_ChangesDetails(string val)
		{
			FMLayoutLens_Core.FMC_Log.WriteLine("Settings.PreferenceUpdate_ChangesDetails(" + val + ")");
			ChangesDetails = val;
			NSUserDefaults.StandardUserDefaults.SetString(val, settingChangesDetailsKey);
			FMLayoutLens_Core.FMC_LogPreferences.WriteLine("••• PREFERENCE UPDATED •••");
			FMLayoutLens_Core.FMC_LogPreferences.WriteLine("-- Changes Details - " + ChangesDetails);
		}
		
		//  PREFERENCE INITIALIZE / SETUP ROUTINES  ///////////////////////////////////////////

		public static void PrepPreferencesAsNecessary()
		{
			// Until this runs, FontSize is 0 and every string property is null.
			FMLayoutLens_Core.FMC_Log.WriteLine("Settings.PrepPreferencesAsNecessary()");
			LoadDefaultValues();
			FMLayoutLens_Core.FMC_Log.WriteLine("Settings.PrepPreferencesAsNecessary() - DONE");
		}
		
		//  Load preferences from disk  -- prep default values if needed

		static void LoadDefaultValues()
		{
			FMLayoutLens_Core.FMC_Log.WriteLine("Settings.LoadDefaultValues()");
			// Loads the stored values first, so the checks below see them; this step also runs the
			// details repairs.
			SetupByPreferences();
			
			Settings _settings = new Settings();

			// IntForKey returns 0 for a missing key, so a first launch lands here and the font
			// size becomes 16; a stored 0 is re-seeded the same way.
			if(FontSize == 0)
			{
				FMLayoutLens_Core.FMC_Log.WriteLine(" -- Initial preferences creation");
				NSDictionary dictPrefDefaults = new NSDictionary(fontSizeKey, kINITIAL_FONT_SIZE);
				// Registered defaults only act as an in-memory fallback; the update call below
				// writes 16 to the persistent store.
				NSUserDefaults.StandardUserDefaults.RegisterDefaults(dictPrefDefaults);
				NSUserDefaults.StandardUserDefaults.Synchronize();
				PreferenceUpdate_FontSize(kINITIAL_FONT_SIZE);
			}
			
			// Only the category preset is checked, but when it is missing all six configuration
			// values are overwritten. "UNDEFINED" matches the marker that RepairJSON passes
			// through.
			if(CategoryPreset == null)
			{
				//  Settings - Configuration panel defaults.
				FMLayoutLens_Core.FMC_Log.WriteLine(" -- Configuration settings preferences creation");
				PreferenceUpdate_CategoryPreset("Application Default");
				PreferenceUpdate_LinkingPreset("Sequential");
				PreferenceUpdate_ChangesPreset("Application Default");
				PreferenceUpdate_CategoryDetails("UNDEFINED");
				PreferenceUpdate_LinkingDetails("UNDEFINED");
				PreferenceUpdate_ChangesDetails("UNDEFINED");
				NSUserDefaults.StandardUserDefaults.Synchronize();
			}
			
			// Logs the property next to the stored value so persistence can be confirmed.
			FMLayoutLens_Core.FMC_Log.WriteLine(String.Format("Settings.LoadDefaultValues() - DONE - {0} - {1}", FontSize, (int)NSUserDefaults.StandardUserDefaults.IntForKey(fontSizeKey)));
		}
		
		//  Restores current settings state based on preferences obj

		static void SetupByPreferences()
		{		
			// Missing keys read as 0 or null, and those values drive the seeding in
			// LoadDefaultValues.
			FontSize			= (int)NSUserDefaults.StandardUserDefaults.IntForKey(fontSizeKey);
			CategoryPreset		= NSUserDefaults.StandardUserDefaults.StringForKey(settingCategoryPresetKey);
			LinkingPreset		= NSUserDefaults.StandardUserDefaults.StringForKey(settingLinkingPresetKey);
			ChangesPreset		= NSUserDefaults.StandardUserDefaults.StringForKey(settingChangesPresetKey);
			CategoryDetails		= NSUserDefaults.StandardUserDefaults.StringForKey(settingCategoryDetailsKey);
			// The repair runs on every load. Example: a null value becomes "UNDEFINED", which
			// differs from the input, so it is written back to the store.
			CategoryDetails		= PreferenceRepair_CategoriesList(CategoryDetails);
			LinkingDetails		= NSUserDefaults.StandardUserDefaults.StringForKey(settingLinkingDetailsKey);
			LinkingDetails		= PreferenceRepair_LinkingDetails(LinkingDetails);
			ChangesDetails		= NSUserDefaults.StandardUserDefaults.StringForKey(settingChangesDetailsKey);
			ChangesDetails		= PreferenceRepair_RelevantChanges(ChangesDetails);
		}
	
		//  Preference Validation and Repair  /////////////////////////////////////////////////
	
		static string PreferenceRepair_LinkingDetails(string json)
		{
			FMLayoutLens_Core.FMC_Log.WriteLine("PreferenceRepair_LinkingDetails - " + json);			
			// Linking keys that are missing are added as false, while the other two repairs add
			// true.
			HashSet<string> requiredProperties = new HashSet<string>();
			requiredProperties.Add("exact");
			requiredProperties.Add("name_id_uuid");
			requiredProperties.Add("name_id");
			requiredProperties.Add("name_uuid");
			requiredProperties.Add("name");
			requiredProperties.Add("id_uuid");
			requiredProperties.Add("id");
			requiredProperties.Add("uuid");
			string answer = RepairJSON(json, requiredProperties, false);
			// String comparison: a stored value that is already compact and complete comes back
			// equal, so nothing is written; any change, such as added or dropped keys or removed
			// spaces, is persisted.
			if(answer != json) { PreferenceUpdate_LinkingDetails(answer); }
			return answer;
		}

		static string PreferenceRepair_RelevantChanges(string json)
		{
			FMLayoutLens_Core.FMC_Log.WriteLine("PreferenceRepair_RelevantChanges - " + json);			
			HashSet<string> requiredProperties = new HashSet<string>();
			requiredProperties.Add("uuid");
			requiredProperties.Add("id");
			requiredProperties.Add("meta_mod_count");
			requiredProperties.Add("meta_mod_timestamp");
			requiredProperties.Add("meta_mod_user");
			requiredProperties.Add("meta_mod_account");
			requiredProperties.Add("script_comment");
			requiredProperties.Add("script_whitespace");
			requiredProperties.Add("script_break");
			requiredProperties.Add("annotation_addon");
			requiredProperties.Add("annotation_rebuild");
			requiredProperties.Add("rel_drag_direction");
			requiredProperties.Add("serial_change");
			// Missing change keys are added as true.
			string answer = RepairJSON(json, requiredProperties, true);
			if(answer != json) { PreferenceUpdate_ChangesDetails(answer); }
			return answer;
		}
	
		static string PreferenceRepair_CategoriesList(string json)
		{
			FMLayoutLens_Core.FMC_Log.WriteLine("PreferenceRepair_Categories - " + json);			
			HashSet<string> requiredProperties = new HashSet<string>();
			requiredProperties.Add("catOverviewHead");
			requiredProperties.Add("catTablesFieldsHead");
			requiredProperties.Add("catRelationshipGraphHead");
			requiredProperties.Add("catScriptsHead");
			requiredProperties.Add("catLayoutsHead");
			requiredProperties.Add("catCustomFunctionsHead");
			requiredProperties.Add("catValueListsHead");
			requiredProperties.Add("catAccountsHead");
			requiredProperties.Add("catCustomMenusHead");
			requiredProperties.Add("catOtherHead");
			// Missing category keys are added as true.
			string answer = RepairJSON(json, requiredProperties, true);
			if(answer != json) { PreferenceUpdate_CategoryDetails(answer); }
			return answer;
		}
		
		//  Repair Code  //////////////////////////////////////////////////////////////////////

		static string RepairJSON(string json, HashSet<string> requiredProperties, bool valueForAddedProperties)
		{				
			// Null and empty input both collapse to the "UNDEFINED" marker.
			if(json == null || json == "") { FMLayoutLens_Core.FMC_Log.WriteLine("-- NULL CONVERTED"); return "UNDEFINED"; }
			// The marker is returned untouched, so it never reaches the parser.
			if(json == "UNDEFINED") { FMLayoutLens_Core.FMC_Log.WriteLine("-- UNCONVERTED PASSTHROUGH"); return json; }
			FMLayoutLens_Core.FMC_Log.WriteLine("-- INPUTSTRING = " + json);			
			// Text that is not a JSON object makes JObject.Parse throw, and nothing in this class
			// catches it.
			JObject parsedJSON = JObject.Parse(json);
			foreach (string name in requiredProperties) {
				if( parsedJSON[name] == null ) {
					// Missing keys are appended after the existing ones, carrying the caller's
					// boolean.
					parsedJSON.Add(name, valueForAddedProperties);
				}
			}
			JObject savedJSON = new JObject();
			// The second pass keeps only required keys in their current order. Example:
			// {"id":true,"old":false} in the linking repair keeps "id", drops "old", and ends with
			// the seven other linking keys set to false.
			foreach(JProperty property in parsedJSON.Properties()) {
				string propertyName = property.Name;
				if(requiredProperties.Contains(propertyName)) {
					savedJSON.Add(property);
				}
			}
			string answer = savedJSON.ToString();
			// Strips CR, LF and every space to make the string compact, including spaces inside
			// string values. A compact stored value therefore compares equal on the next load and
			// is not rewritten.
			answer = answer.Replace("\r", "").Replace("\n", "").Replace(" ", "");
			FMLayoutLens_Core.FMC_Log.WriteLine("-- OUTPUTSTRING = " + answer);			
			return answer;
		}
	}
}
