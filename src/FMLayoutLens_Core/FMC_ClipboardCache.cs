/*
 * Holds one clipboard read in several forms: raw and formatted text, parsed XML, the objects as a
 * tree, as a flat list and as a string-keyed lookup, their enclosing bounds, and an atlas image as
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Newtonsoft.Json;

namespace FMLayoutLens_Core
{
	public class FMC_ClipboardCache
	{

        public String String;

        public String StringFormatted;

        public XmlDocument XmlDoc;

        public List<FMC_LayoutObject> List_Hierarchical;

        public List<FMC_LayoutObject> List_Flat;

        public Dictionary<String, FMC_LayoutObject> Dictionary;

        public FMC_BoundingBox EnclosingRect = new FMC_BoundingBox();

        public Byte[] TextureAtlas;

        /// <summary>
        /// Sets the text, the XML and the atlas back to null, replaces the three collections with
        /// new empty instances and resets the bounds to zero. Until this first runs the collections
        /// are null, because only EnclosingRect has an initialiser.
        /// </summary>
        public void ResetClipboardCache()
        {
            String = null;
            StringFormatted = null;
            XmlDoc = null;    
            List_Hierarchical = new List<FMC_LayoutObject>();
            List_Flat = new List<FMC_LayoutObject>();
            Dictionary = new Dictionary<String, FMC_LayoutObject>();
            EnclosingRect = new FMC_BoundingBox();
            TextureAtlas = null;
        }

    }
}
