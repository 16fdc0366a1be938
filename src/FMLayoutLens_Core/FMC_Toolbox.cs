/*
 * Static helpers for hashing, in-memory streams, hex text and number parsing, and for saving text
 * or bytes to an export folder on the desktop. Both desktop writers build the path
 * Desktop/FMLayoutLens_Exports/parentFolderName/fileName, create missing folders through
 * EnsurePathIsValid, then overwrite the file.
 */
using System;
using System.IO;
using EasyEncryption;

namespace FMLayoutLens_Core
{
	public class FMC_Toolbox  {

		public FMC_Toolbox ()
		{
		}

		public static string MyHash(string text) {
		    return MD5.ComputeMD5Hash(text);
		}

		public static Stream GenerateStreamFromString(string s)
		{
		    var stream = new MemoryStream();
		    var writer = new StreamWriter(stream);
		    writer.Write(s);
		    // The writer is flushed but not disposed, since disposing it would close the stream;
		    // Position goes back to 0 so the caller reads from the start.
		    writer.Flush();
		    stream.Position = 0;
		    return stream;
		}

		public static void EnsurePathIsValid(string path)
		{
			var dirPath = Path.GetDirectoryName(path);
	        Directory.CreateDirectory(dirPath);
		}

		static string kDESKTOP_SUBFOLDER_NAME = "FMLayoutLens_Exports";
	    /// <summary>
	    /// With parentFolderName null or empty the file goes straight into the export folder, e.g.
	    /// "a.txt" gives Desktop/FMLayoutLens_Exports/a.txt.
	    /// </summary>
	    public static void WriteStringToFile( string text, string fileName, string parentFolderName = null) {

			string debugPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);

			if (!String.IsNullOrEmpty(kDESKTOP_SUBFOLDER_NAME))
			{
	        	debugPath = Path.Combine(debugPath, kDESKTOP_SUBFOLDER_NAME);
			}

			if (!String.IsNullOrEmpty(parentFolderName))
			{
	        	debugPath = Path.Combine(debugPath, parentFolderName);
			}

			string path = Path.Combine(debugPath, fileName);
		    
		    EnsurePathIsValid(path);

		    File.WriteAllText(path, text);
	    }

	    public static void WriteByteArrayToFile(byte[] content, string fileName, string parentFolderName = null) {

			string debugPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);

			if (!String.IsNullOrEmpty(kDESKTOP_SUBFOLDER_NAME))
			{
	        	debugPath = Path.Combine(debugPath, kDESKTOP_SUBFOLDER_NAME);
			}

			if (!String.IsNullOrEmpty(parentFolderName))
			{
	        	debugPath = Path.Combine(debugPath, parentFolderName);
			}

			string path = Path.Combine(debugPath, fileName);
		    
		    EnsurePathIsValid(path);

		    using (var writer = new BinaryWriter(File.Create(path)))
		    {
		        writer.Write(content);
		    }
	    }


	    public static void WriteStringToPath( string text, string filePath) {
		    File.WriteAllText(filePath, text);
	    }

		/// <summary>
		/// Each two hex digits become one character, so "4142" gives "AB"; an odd length, a non-hex
		/// digit or null input throws inside the loop, and the catch prints the message and returns
		/// an empty string.
		/// </summary>
		public static string hex2ascii(string hexString)
		{
			try {
				string ascii = string.Empty;
				for (int i = 0; i < hexString.Length; i += 2) {
					char character = Convert.ToChar(Convert.ToUInt32(hexString.Substring(i, 2), 16));
					ascii += character;

				}
	     
				return ascii;
			} catch (Exception ex) {
				Console.WriteLine (ex.Message);
			}
			return String.Empty;
		}

		/// <summary>
		/// Parses with the current culture; null or unparsable text gives 0, which callers can't
		/// tell apart from a real zero.
		/// </summary>
		public static double TryParseDoubleOrZero(string text) {
	        double result;
	        if (double.TryParse(text, out result)) {
	            return result;
	        } else {
	            return 0;
	        }
	    }
	}
}
