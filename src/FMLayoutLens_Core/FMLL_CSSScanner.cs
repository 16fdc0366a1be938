/*
 * Extracts text between CSS markers and counts declarations.
 */
using System;


namespace FMLayoutLens_Core
{
	class FMLL_CSSScanner
	{

		
		/// <summary>
		/// Takes the first startTag and the first endTag after it, so "a{b}c" with "{" and "}"
		/// gives "b".
		/// </summary>
		public static string scanString(string cssCode, string startTag, string endTag)
		{
		    // Without an endTag after startTag, the scan finds nothing.
		    if (cssCode.IndexOf(startTag) != -1)
		    {
				 int index1 = (cssCode.IndexOf(startTag))+startTag.Length;
				 int index2 = (cssCode.IndexOf(endTag, index1));
				 return index2 == -1 ? "" : cssCode.Substring(index1, index2 - index1);
			 } else {
			 	return "";
			 }


		}

		/// <summary>
		/// Counts semicolons, so a last declaration without one is not counted.
		/// </summary>
		public static int countCSSPropertiesInString(string theString)
		{
			int count = 0;
			foreach(var c in theString) {
		        if (c == ';') { 
		        	count++;
		        }

		    }
		    return count;
		}
	}
}
