/*
 * Reads the content of the general pasteboard as text for a requested data type. It first checks
 * the list of types on the pasteboard and returns null when the type is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Dynamic;

using System.IO;


using Newtonsoft.Json;

using AppKit;
using CoreFoundation;
using Foundation;

namespace FMLayoutLens_Core
{
	public class FMC_Clipboard
	{
		public static string RetrieveClipboardDataOfTypeAsString(string targetFormat) {

            NSPasteboard generalPasteboard = NSPasteboard.GeneralPasteboard;

            if (InterrogateClipboardTypes().Contains(targetFormat)) {
                // Reads the stream to the end and disposes the reader; bytes are decoded as UTF-8
                // unless a byte-order mark says otherwise.
                using (var reader = new StreamReader(generalPasteboard.GetDataForType(targetFormat).AsStream())) {
                    return reader.ReadToEnd();
                }
            } else {
                return null;
            }

        }

        public static List<string> InterrogateClipboardTypes() {
            // Lists the type identifiers on the pasteboard at the moment of the call; a later copy
            // can change them.
            return NSPasteboard.GeneralPasteboard.Types.ToList();
        }
	}
}
