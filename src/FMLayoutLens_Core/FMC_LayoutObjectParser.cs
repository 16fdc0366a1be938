using System;
using System.Collections.Generic;
using System.Xml;

namespace FMLayoutLens_Core
{
	/// <summary>
	/// Builds layout objects from the fmxmlsnippet XML of a layout object list.
	/// </summary>
	public static class FMC_LayoutObjectParser
	{
		public static FMC_BoundingBox ParseLayoutEnclosingRect(XmlDocument xmlDoc)
		{
			var layout = xmlDoc.nodeFirstForPath("/fmxmlsnippet/Layout");

			return new FMC_BoundingBox(
				FMC_Toolbox.TryParseDoubleOrZero(layout.attributeStringForName("enclosingRectLeft")),
				FMC_Toolbox.TryParseDoubleOrZero(layout.attributeStringForName("enclosingRectRight")),
				FMC_Toolbox.TryParseDoubleOrZero(layout.attributeStringForName("enclosingRectTop")),
				FMC_Toolbox.TryParseDoubleOrZero(layout.attributeStringForName("enclosingRectBottom")));
		}

		/// <summary>
		/// One layout object per Object node, in document order; the children of each come from the
		/// Object nodes inside its own typed element (PortalObj, TabControlObj, GroupButtonObj, ...).
		/// </summary>
		public static List<FMC_LayoutObject> ParseLayoutObjectList(List<XmlNode> objectNodes, string idParent, int depth)
		{
			return objectNodes.ConvertAll(node => ParseLayoutObject(node, idParent, depth));
		}

		/// <summary>
		/// Every object once, each parent before its children.
		/// </summary>
		public static List<FMC_LayoutObject> FlattenLayoutObjectList(List<FMC_LayoutObject> layoutObjects)
		{
			var flat = new List<FMC_LayoutObject>();
			layoutObjects.ForEach(layoutObject => {
				flat.Add(layoutObject);
				flat.AddRange(FlattenLayoutObjectList(layoutObject.children));
			});
			return flat;
		}

		static FMC_LayoutObject ParseLayoutObject(XmlNode node, string idParent, int depth)
		{
			var layoutObject = new FMC_LayoutObject();
			var name = node.attributeStringForName("name");

			layoutObject.node = node;
			layoutObject.idParent = idParent;
			layoutObject.containmentDepth = depth;
			layoutObject.type = TypeWithControlStyle(node);
			layoutObject.typeEnum = layoutObject.TypeEnumByLayoutObjectType();
			layoutObject.name = String.IsNullOrEmpty(name) ? layoutObject.type.SplitCamelCase() : name;
			layoutObject.label = VisibleText(node);

			// Bounds are kept as stored; the processor shifts the children of relative parents.
			layoutObject.boundsTop = FMC_Toolbox.TryParseDoubleOrZero(node.stringForPath("./Bounds/@top"));
			layoutObject.boundsLeft = FMC_Toolbox.TryParseDoubleOrZero(node.stringForPath("./Bounds/@left"));
			layoutObject.boundsBottom = FMC_Toolbox.TryParseDoubleOrZero(node.stringForPath("./Bounds/@bottom"));
			layoutObject.boundsRight = FMC_Toolbox.TryParseDoubleOrZero(node.stringForPath("./Bounds/@right"));

			layoutObject.objectData = new FMC_LayoutObject_Object {
				flags = (long)FMC_Toolbox.TryParseDoubleOrZero(node.attributeStringForName("flags")),
				key = node.attributeStringForName("key"),
				objectName = name,
				rotation = node.attributeStringForName("rotation")
			};

			layoutObject.children = ParseLayoutObjectList(node.nodeArrayForPath("./*/Object"), layoutObject.id, depth + 1);

			return layoutObject;
		}

		/// <summary>
		/// A field takes its control style from its displayType, an external object its kind from its typeID.
		/// </summary>
		static string TypeWithControlStyle(XmlNode node)
		{
			var type = node.attributeStringForName("type");

			switch (type) {
			case "Field":
				switch (node.stringForPath("./FieldObj/@displayType")) {
				case "0": return "EditBox";
				case "1": return "Drop-downList";
				case "2": return "PopupMenu";
				case "3": return "CheckboxSet";
				case "4": return "RadioButtonSet";
				case "6": return "Drop-downCalendar";
				default: return type;
				}
			case "ExternalObject":
				switch (node.stringForPath("./ExternalObj/@typeID")) {
				case "WEBV": return "WebViewer";
				case "CHRT": return "Chart";
				default: return type;
				}
			default:
				return type;
			}
		}

		/// <summary>
		/// A text's or button's text runs, a field's TO::Field name, a panel's or popover's title.
		/// </summary>
		static string VisibleText(XmlNode node)
		{
			switch (node.attributeStringForName("type")) {
			case "Text":
			case "Button":
				return node.nodeArrayForPath(".//TextObj//Data").ConvertAll(data => data.InnerText).joinWithSeparator("");
			case "Field":
				return node.stringForPath("./FieldObj/Name");
			default:
				return node.stringForPath("./*/TitleCalc");
			}
		}
	}
}
