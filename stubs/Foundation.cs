// Stand-in for Xamarin.Mac's Foundation: objects, strings, property-list arrays and dictionaries, user defaults
// (kept in ~/Library/Preferences/FMLayoutLens.plist), the file manager and the Interface Builder attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Foundation
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name) { }
	}

	[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property)]
	public sealed class ExportAttribute : Attribute
	{
		/// <summary>
		/// This stub drops the selector, unlike Xamarin.Mac, which uses it to expose the method to
		/// Objective-C.
		/// </summary>
		public ExportAttribute(string selector) { }
	}

	public class NSCoder { }

	public class NSObject
	{
		public static NSObject FromObject(object value)
		{
			// Any value that is not a string becomes an integer NSNumber here, with
			// Convert.ToInt64 rounding a double. Xamarin.Mac instead keeps doubles and booleans as
			// such in the NSNumber.
			return value is string text ? new NSString(text) : new NSNumber(Convert.ToInt64(value));
		}

		internal virtual object ToPlist() { throw new NotSupportedException(GetType().Name); }

		internal static NSObject FromPlist(object value)
		{
			switch (value) {
			case List<object> list:
				var array = new NSMutableArray();
				list.ForEach(item => array.Add(FromPlist(item)));
				return array;
			case Dictionary<string, object> pairs:
				var dictionary = new NSMutableDictionary();
				foreach (var pair in pairs) {
					dictionary.SetValueForKey(FromPlist(pair.Value), new NSString(pair.Key));
				}
				return dictionary;
			default:
				return FromObject(value);
			}
		}
	}

	public class NSString : NSObject
	{
		readonly string value;
		IntPtr handle;

		public NSString(string value) { this.value = value; }

		public static explicit operator NSString(string value) => new NSString(value);

		/// <summary>The text as a UTF-8 C string, for native calls.</summary>
		public IntPtr Handle => handle != IntPtr.Zero ? handle : (handle = Marshal.StringToCoTaskMemUTF8(value));

		public static string FromHandle(IntPtr handle) => Marshal.PtrToStringUTF8(handle);

		public override string ToString() => value;
		public override bool Equals(object other) => other is NSString text && text.value == value;
		public override int GetHashCode() => value.GetHashCode();
		internal override object ToPlist() => value;
	}

	public class NSNumber : NSObject
	{
		internal readonly long value;

		internal NSNumber(long value) { this.value = value; }

		public override string ToString() => value.ToString();
		internal override object ToPlist() => value;
	}

	public class NSData : NSObject
	{
		readonly byte[] bytes;

		internal NSData(byte[] bytes) { this.bytes = bytes; }

		public Stream AsStream() => new MemoryStream(bytes, false);
	}

	public class NSDictionary : NSObject
	{
		internal readonly Dictionary<NSObject, NSObject> pairs = new Dictionary<NSObject, NSObject>();

		public NSDictionary() { }

		public NSDictionary(object key, object value, params object[] keysAndValues)
		{
			pairs[FromObject(key)] = FromObject(value);
			for (int i = 0; i + 1 < keysAndValues.Length; i += 2) {
				pairs[FromObject(keysAndValues[i])] = FromObject(keysAndValues[i + 1]);
			}
		}

		public NSObject this[NSObject key] => pairs.TryGetValue(key, out var value) ? value : null;

		internal override object ToPlist() => pairs.ToDictionary(pair => pair.Key.ToString(), pair => pair.Value.ToPlist());
	}

	public class NSMutableDictionary : NSDictionary
	{
		public void SetValueForKey(NSObject value, NSString key) { pairs[key] = value; }
	}

	public class NSArray : NSObject
	{
		internal readonly List<NSObject> items = new List<NSObject>();

		public nuint Count => (nuint)(ulong)items.Count;

		public T GetItem<T>(nuint index) where T : NSObject => (T)items[(int)(ulong)index];

		/// <summary>A property-list file holding an array; null where it is missing or unreadable.</summary>
		public static NSArray FromFile(string path)
		{
			try {
				return PropertyList.Read(path) as NSArray;
			} catch (Exception) {
				return null;
			}
		}

		/// <summary>The native side hands back one path as a UTF-8 C string.</summary>
		public static string[] StringArrayFromHandle(IntPtr handle)
		{
			return handle == IntPtr.Zero ? new string[0] : new[] { NSString.FromHandle(handle) };
		}

		internal override object ToPlist() => items.Select(item => item.ToPlist()).ToList();
	}

	public class NSMutableArray : NSArray
	{
		public void Add(NSObject item) { items.Add(item); }

		public bool WriteToFile(string path, bool atomically)
		{
			// This stub ignores atomically and always returns true, unlike Foundation, which
			// returns false when the write fails.
			PropertyList.Write(path, this);
			return true;
		}
	}

	/// <summary>XML property lists of strings, integers, arrays and dictionaries.</summary>
	static class PropertyList
	{
		public static NSObject Read(string path) => NSObject.FromPlist(ReadValues(path));

		public static object ReadValues(string path) => FromElement(XDocument.Load(path).Root.Elements().First());

		public static void Write(string path, NSObject root)
		{
			new XDocument(new XElement("plist", new XAttribute("version", "1.0"), ToElement(root.ToPlist()))).Save(path);
		}

		static XElement ToElement(object value)
		{
			switch (value) {
			case string text: return new XElement("string", text);
			case long number: return new XElement("integer", number);
			case Dictionary<string, object> pairs:
				return new XElement("dict", pairs.SelectMany(pair => new[] { new XElement("key", pair.Key), ToElement(pair.Value) }));
			default: return new XElement("array", ((List<object>)value).Select(ToElement));
			}
		}

		static object FromElement(XElement element)
		{
			switch (element.Name.LocalName) {
			case "string": return element.Value;
			case "integer": return long.Parse(element.Value);
			case "array": return element.Elements().Select(FromElement).ToList();
			case "dict":
				var pairs = new Dictionary<string, object>();
				var children = element.Elements().ToList();
				for (int i = 0; i + 1 < children.Count; i += 2) {
					pairs[children[i].Value] = FromElement(children[i + 1]);
				}
				return pairs;
			default: throw new InvalidDataException(element.Name.LocalName);
			}
		}
	}

	public class NSUserDefaults : NSObject
	{
		public static NSUserDefaults StandardUserDefaults { get; private set; } = new NSUserDefaults();

		/// <summary>Drops the registered fallback values, as a new start of the program does.</summary>
		public static void ResetStandardUserDefaults() { StandardUserDefaults = new NSUserDefaults(); }

		readonly Dictionary<string, object> registered = new Dictionary<string, object>();
		readonly object fileLock = new object();

		static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Preferences", "FMLayoutLens.plist");

		Dictionary<string, object> Stored()
		{
			return File.Exists(FilePath) ? (Dictionary<string, object>)PropertyList.ReadValues(FilePath) : new Dictionary<string, object>();
		}

		object Value(string key)
		{
			lock (fileLock) {
				return Stored().TryGetValue(key, out var value) || registered.TryGetValue(key, out value) ? value : null;
			}
		}

		void Set(string key, object value)
		{
			lock (fileLock) {
				var stored = Stored();
				stored[key] = value;
				Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
				PropertyList.Write(FilePath, NSObject.FromPlist(stored));
			}
		}

		public void SetString(string value, string key) => Set(key, value);
		public void SetInt(long value, string key) => Set(key, value);
		public string StringForKey(string key) => Value(key)?.ToString();
		/// <summary>
		/// A value stored as a string gives 0 in this stub, unlike Foundation, whose integerForKey
		/// converts a numeric string such as "5" to 5.
		/// </summary>
		public long IntForKey(string key) => Value(key) is long number ? number : 0;

		/// <summary>Fallback values for this run; never written.</summary>
		public void RegisterDefaults(NSDictionary defaults)
		{
			foreach (var pair in defaults.pairs) {
				registered[pair.Key.ToString()] = pair.Value.ToPlist();
			}
		}

		public bool Synchronize() => true;
	}

	public enum NSSearchPathDirectory : ulong
	{
		LibraryDirectory = 5,
		DownloadsDirectory = 15,
	}

	public enum NSSearchPathDomain : ulong
	{
		User = 1,
	}

	public class NSUrl : NSObject
	{
		internal NSUrl(string path) { RelativePath = path; }

		public string RelativePath { get; }

		public static NSUrl FromFilename(string path) => new NSUrl(path);
	}

	public class NSFileManager : NSObject
	{
		public static NSFileManager DefaultManager { get; } = new NSFileManager();

		public NSUrl[] GetUrls(NSSearchPathDirectory directory, NSSearchPathDomain domains)
		{
			var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			// Only the Downloads folder is answered here: LibraryDirectory gives an empty array,
			// unlike Foundation, which returns the user's Library folder.
			return directory == NSSearchPathDirectory.DownloadsDirectory ? new[] { new NSUrl(Path.Combine(home, "Downloads")) } : new NSUrl[0];
		}
	}
}
