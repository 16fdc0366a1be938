/*
 * Static extension helpers for the rest of the code: string parsing and reshaping (versions,
 * booleans, dates, integers, case, splitting), XPath literal quoting, XML text escaping, a
 * partitioned async parallel loop, and XmlNode queries that tolerate nulls. The XPath readers
 * build on one another: attributeStringForName forms a "./@name" path for stringForPath, which
 * returns the first match's inner text. The query helpers turn a null node or a null result into
 * an empty list, an empty string or null rather than throwing, so callers can chain lookups on
 * nodes that may be missing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;

namespace FMLayoutLens_Core
{
	public static class FMC_Extensions
	{
		/// <summary>
		/// Generates a reversed boolean value.
		/// </summary>
		/// <param name="tf">boolean</param>
		/// <returns>A boolean value</returns>
		public static bool ToBooleanReverse (this bool tf)
		{
			return !tf;
		}

		/// <summary>
		/// Generates a Version object from a text string.
		/// </summary>
		/// <param name="text"></param>
		/// <returns>A Version object</returns>
		public static Version toVersion (this string text)
		{
			var parts = text.componentsSeparatedByString (".");

			if (parts.Count () != 3) {
				return null;
			}

			return new Version (Convert.ToInt32 (parts [0]), Convert.ToInt32 (parts [1]), Convert.ToInt32 (parts [2]));
		}


		/// <summary>
		/// Convers a "True" or "False" string into a boolean value.
		/// </summary>
		/// <param name="str"></param>
		public static bool TrueFalseStringToBoolean (this string str)
		{
			// The match is ordinal and case-sensitive, so only "True" gives true; "true", "TRUE"
			// and null all give false.
			return str == "True" ? true : false;
		}

		/// <summary>
		/// Finds the text in a text string that appears until the designated location. Returns empty string if there's nothing there.
		/// </summary>
		/// <param name="text"></param>
		/// <returns>The first characters of text until the stopAt string.</returns>
		public static string GetUntilOrEmpty (this string text, string stopAt)
		{
			if (!String.IsNullOrWhiteSpace (text)) {
				int charLocation = text.IndexOf (stopAt, StringComparison.Ordinal);

				// The test is greater than zero, so a stopAt found at index 0 also yields an empty
				// string: "key=value" with "=" gives "key", but "=value" gives "".
				if (charLocation > 0) {
					return text.Substring (0, charLocation);
				}
			}

			return String.Empty;
		}



		/// <summary>
		/// Splits a camelcase or lowercase text string into multiple words with spaces between them
		/// </summary>
		/// <param name="str"></param>
		/// <returns>A string with words split out versusconcatenated.</returns>
		public static string SplitCamelCase (this String str)
		{
			// The inner pass splits a run of capitals from a following capitalised word
			// ("XMLParser" becomes "XML Parser"). The outer pass splits a lowercase letter from
			// the next non-lowercase character ("layoutObject" becomes "layout Object").
			return Regex.Replace (
				Regex.Replace (
					str,
					@"(\P{Ll})(\P{Ll}\p{Ll})",
					"$1 $2"
				),
				@"(\p{Ll})(\P{Ll})",
				"$1 $2"
			);
		}

		/// <summary>
		/// Converts each word in the text string to be CamelCase in English.
		/// </summary>
		/// <param name="str"></param>
		/// <returns>A CamelCased text string.</returns>
		public static string ToTitleCase (this String str)
		{
			// The en-US TextInfo raises each word's first letter and lowers the rest, but it
			// leaves all-capital words as they are, so "hello WORLD" becomes "Hello WORLD".
			var myTI = new CultureInfo ("en-US", false).TextInfo;
			return myTI.ToTitleCase (str);
		}





		public static DateTime dateStringToNSDate (this string self)
		{
			CultureInfo us = new CultureInfo ("en-US", false);
			// A time of one second past midnight is appended and the text is parsed with en-US
			// rules, so a numeric date is read month first; text that already holds a time, or is
			// not a date, makes Convert.ToDateTime throw.
			return Convert.ToDateTime (self + " 0:00:01.0", us);
		}

		public static string [] componentsSeparatedByString (this string text, string separator)
		{
			// StringSplitOptions.None keeps empty parts, so "1..2" split on "." gives three parts:
			// "1", "" and "2".
			return text.Split (new string [] { separator }, StringSplitOptions.None);
		}

		public static string returnlessString (this string text)
		{
			return text.Replace ("\r", String.Empty).Replace ("\n", String.Empty);
		}

		public static string sanitizedXPath (this string text)
		{
			// The result is an XPath string literal. Text with no quotes is just wrapped in
			// apostrophes; otherwise it becomes a concat() in which each quote stands alone inside
			// the other quote kind: a'b gives concat('a',"'",'b') and a"b gives
			// concat('a','"','b').
			if (text.Contains ("\"") || text.Contains ("'")) {
				var str = text;
				// Double quotes are parked under a placeholder first, because the apostrophe
				// replacement inserts double quotes of its own, and a double-quote pass run
				// afterwards would rewrite those as well.
				str = str.Replace ("\"", "XXX_DOUBLE_XXX");
				str = str.Replace ("'", "',\"'\",'");
				str = str.Replace ("XXX_DOUBLE_XXX", "','\"','");

				str = "concat('" + (string)str + "')";
				return str;
			}
			else {
				return "'" + text + "'";
			}
		}

		public static string sanitizedForXMLString (this string text)
		{
			// "&" must be replaced first; otherwise the "&" inside "&lt;" and "&gt;" would be
			// escaped a second time. Quote characters are left as they are.
			return text.Replace ("&", "&amp;").Replace ("<", "&lt;").Replace (">", "&gt;");
		}


		public static Task ParallelForEachAsync<T> (this IEnumerable<T> source, Func<T, Task> funcBody, int maxDoP = 4)
		{
			// GetPartitions(maxDoP) splits the source into maxDoP partitions. Each partition is
			// drained by one async lambda that awaits funcBody one item at a time, so at most
			// maxDoP bodies run at once. WhenAll completes when every partition is done and faults
			// if any body throws.
			Task eng = Task.WhenAll(
				Partitioner.Create<T>(source)
					.GetPartitions(maxDoP)
					.AsParallel()
					.Select(async partition => {
						using (partition) {
							while (partition.MoveNext()) {
								await funcBody(partition.Current);
							}
						}
					})
			);
			return eng;
		}


		public static string joinWithSeparator (this List <string> list, string separator)
		{
			return String.Join(separator, list);
		}

		public static List<T> Merge <T> (this List <T> list1, List <T> list2)
		{
			// No copy is made: list2's items are appended to list1 itself, and that same list is
			// returned.
			List<T> results = list1;

			foreach (T item in list2) {
				results.Add (item);
			}

			return results;
		}

		public static void Each<T> (this IEnumerable<T> ie, Action<T, int> action)
		{
			var i = 0;
			foreach (var e in ie) {
				action.Invoke(e, i++);
			}
		}





		public static string attributeStringForName (this XmlNode node, string attributeName)
		{
			return stringForPath (node, "./@" + attributeName);
		}

		public static List<XmlNode> nodeArrayForPath (this XmlNode node, string xPath)
		{
			if (node == null) {
				return new List<XmlNode>();
			}

			var nodes = node.SelectNodes(xPath);

			if (nodes == null) {
				return new List<XmlNode>();
			}

			return new List<XmlNode>(
				nodes.Cast<XmlNode>()
			);
		}

		public static List<XmlElement> elementArrayForPath (this XmlNode node, string xPath)
		{
			if (node == null) {
				return new List<XmlElement>();
			}

			var nodes = node.SelectNodes(xPath);

			if (nodes == null) {
				return new List<XmlElement>();
			}

			// Cast runs while the list fills, so a path that selects attributes or text nodes
			// throws InvalidCastException here; the path must select elements only.
			return new List<XmlElement>(
				nodes.Cast<XmlElement>()
			);
		}

		public static XmlNode nodeFirstForPath (this XmlNode node, string xPath)
		{
			if (node == null) {
				return null;
			}

			var found = node.SelectSingleNode(xPath);
			if (found == null) {
				return null;
			}

			return found;
		}

		public static string stringForPath (this XmlNode node, string xPath)
		{
			if (node == null) {
				return "";
			}

			XmlNodeList results = node.SelectNodes (xPath);

			if (results == null) {
				return "";
			}

			List<XmlNode> nodes = new List<XmlNode>(
				results.Cast<XmlNode>()
			);

			// Only the first match is used, and no match yields "".
			if (nodes.Count > 0) {
				return nodes [0].GetInnerText ();
			}

			return "";
		}

		static string GetInnerText(this XmlNode node)
		{
			if (node == null) {
				return string.Empty;
			}

			return node.InnerText;
		}

		public static List <XmlNode> attributes (this XmlNode node)
		{
			return new List<XmlNode>(
				node.Attributes.Cast<XmlNode>()
			);
		}





		public static bool isGreaterThanOrEqualToDate (this DateTime self, DateTime dateToCompare)
		{
			bool returnResult = false;

			// DateTime.Compare looks only at ticks and ignores Kind, so a UTC value and a local
			// value with equal ticks compare as equal.
			if (DateTime.Compare (self, dateToCompare) >= 0) {
				returnResult = true;
			}

			return returnResult;
		}

		public static bool isLessThanOrEqualToDate (this DateTime self, DateTime dateToCompare)
		{
			bool returnResult = false;

			if (DateTime.Compare (self, dateToCompare) <= 0) {
				returnResult = true;
			}

			return returnResult;
		}

		public static bool isGreaterThanDate (this DateTime self, DateTime dateToCompare)
		{
			bool returnResult = false;

			if (DateTime.Compare (self, dateToCompare) > 0) {
				returnResult = true;
			}

			return returnResult;
		}

		public static bool isLessThanDate (this DateTime self, DateTime dateToCompare)
		{
			bool returnResult = false;

			if (DateTime.Compare (self, dateToCompare) < 0) {
				returnResult = true;
			}

			return returnResult;
		}

		public static bool equalToDate (this DateTime self, DateTime dateToCompare)
		{
			bool returnResult = false;

			if (DateTime.Compare (self, dateToCompare) == 0) {
				returnResult = true;
			}

			return returnResult;
		}

		public static DateTime addDays (this DateTime self, int daysToAdd)
		{
			return self.AddDays (Convert.ToDouble (daysToAdd));
		}

		public static DateTime addHours (this DateTime self, int hoursToAdd)
		{
			return self.AddHours (Convert.ToDouble (hoursToAdd));
		}



		public static int? integerStringToInteger (this string self)
		{
			try {
				// Convert.ToInt32 returns 0 for a null string, while text such as "12a" or a
				// number outside the int range throws and is turned into null.
				return Convert.ToInt32 (self);
			}
			catch {
				return null;
			}
		}
	}
}
