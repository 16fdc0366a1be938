/*
 * Turns the fmxmlsnippet XML of a layout into a tree of FMC_LayoutObject values.
 * ParseLayoutObjectList maps each Object node through ParseLayoutObject, which sets the common
 * fields and bounds, then calls ParseObjectData for what every object carries and ParseTypedData
 * for the data of its typed child element. It then recurses into the nested Object nodes, passing
 * depth + 1 and its own id as the children's parent. FlattenLayoutObjectList turns the finished
 * tree back into one ordered list. Numeric attributes go through the Long and Int helpers, and
 * Styles picks the first non-empty style value across the given elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace FMLayoutLens_Core
{
	/// <summary>
	/// Builds layout objects from the fmxmlsnippet XML of a layout object list.
	/// </summary>
	public static class FMC_LayoutObjectParser
	{
		/// <summary>
		/// The four values are passed as left, right, top, bottom, so this order must match the
		/// FMC_BoundingBox constructor.
		/// </summary>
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
			// ConvertAll keeps document order and count; an empty node list gives an empty list,
			// which is what ends the recursion through ParseLayoutObject.
			return objectNodes.ConvertAll(node => ParseLayoutObject(node, idParent, depth));
		}

		/// <summary>
		/// Every object once, each parent before its children.
		/// </summary>
		public static List<FMC_LayoutObject> FlattenLayoutObjectList(List<FMC_LayoutObject> layoutObjects)
		{
			// Pre-order walk: a tree A(B(C)), D becomes A, B, C, D, and the recursion goes as deep
			// as the nesting.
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

			// ParseObjectData gets the raw name attribute, not the fallback, so objectName stays
			// the attribute's own value for unnamed objects. ParseTypedData runs after typeEnum is
			// set because its web viewer and chart branches test it.
			ParseObjectData(layoutObject, node, name);
			ParseTypedData(layoutObject, node);

			layoutObject.children = ParseLayoutObjectList(node.nodeArrayForPath("./*/Object"), layoutObject.id, depth + 1);

			return layoutObject;
		}

		/// <summary>
		/// A field takes its control style from its displayType, an external object its kind from its typeID.
		/// </summary>
		static string TypeWithControlStyle(XmlNode node)
		{
			// A Field with displayType "5", or any value not listed, keeps the plain type "Field".
			// For example, displayType "2" gives "PopupMenu".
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
				// Only the typeIDs WEBV and CHRT are renamed; any other external object keeps
				// "ExternalObject".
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
				// Every Data node under TextObj, at any depth, is joined with no separator, so
				// runs "Hello " and "World" give "Hello World".
				return node.nodeArrayForPath(".//TextObj//Data").ConvertAll(data => data.InnerText).joinWithSeparator("");
			case "Field":
				return node.stringForPath("./FieldObj/Name");
			default:
				// Any other type reads TitleCalc from one of its direct child elements, such as a
				// panel's or popover's typed element.
				return node.stringForPath("./*/TitleCalc");
			}
		}
			/// <summary>
		/// What every object states: its flags, key, name, rotation, styles, hide condition, tooltip,
		/// conditional formatting and script triggers.
		/// </summary>
		static void ParseObjectData(FMC_LayoutObject layoutObject, XmlNode node, string name)
		{
			var objectData = new FMC_LayoutObject_Object {
				flags = Long(node, "./@flags"),
				key = node.attributeStringForName("key"),
				objectName = name,
				rotation = node.attributeStringForName("rotation"),
				hideConditionCalc = node.stringForPath("./HideCondition"),
				hasHideCondition_FindMode = node.stringForPath("./HideCondition/@findMode").TrueFalseStringToBoolean(),
				tooltipCalc = node.stringForPath("./ToolTip")
			};
			// A hide condition or tooltip counts as present exactly when its text is not the empty
			// string.
			objectData.hasHideCondition = objectData.hideConditionCalc != "";
			objectData.hasTooltip = objectData.tooltipCalc != "";
			(objectData.theme, objectData.style, objectData.cssLocal, objectData.cssFull) = Styles(node.nodeArrayForPath("./Styles | ./*/Styles"));

			layoutObject.conditionalFormatting = node.nodeArrayForPath("./ConditionalFormatting/Item").ConvertAll(item => new FMC_LayoutObject_ConditionalFormatting {
				isActive = Bit(Long(item, "./@flags"), 0),
				condition = item.stringForPath("./Condition/Calculation"),
				css = item.stringForPath(".//LocalCSS")
			});
			// The same count test is stored both on the object and in its objectData.
			layoutObject.hasConditionalFormatting = objectData.hasConditionalFormatting = layoutObject.conditionalFormatting.Count > 0;

			layoutObject.scriptTriggers = node.nodeArrayForPath("./ScriptTriggers/Trigger").ConvertAll(trigger => new FMC_LayoutObject_ScriptTriggers {
				triggerEvent = trigger.attributeStringForName("event"),
				triggerFlags = trigger.attributeStringForName("triggerFlags"),
				scriptName = trigger.stringForPath("./Script/@name"),
				parameter = trigger.stringForPath("./Calculation")
			});
			layoutObject.hasScriptTriggers = layoutObject.scriptTriggers.Count > 0;

			layoutObject.localCSS = objectData.cssLocal;
			layoutObject.hasLocalCSS = layoutObject.localCSS != "";
			// The count is taken from the local CSS chosen by Styles, so it is 0-based on whatever
			// the first non-empty LocalCSS was.
			layoutObject.localCSSNodeCount = FMLL_CSSScanner.countCSSPropertiesInString(layoutObject.localCSS);
			layoutObject.objectData = objectData;
		}

		/// <summary>
		/// The data of the object's own typed element, as its attributes and element text state it.
		/// </summary>
		static void ParseTypedData(FMC_LayoutObject layoutObject, XmlNode node)
		{
			var text = node.nodeFirstForPath("./TextObj");
			if (text != null) {
				// This label reads only the Data nodes under this node's own TextObj, while
				// VisibleText searches every TextObj below the object.
				var textData = layoutObject.textData = new FMC_LayoutObject_Text {
					label = text.nodeArrayForPath(".//Data").ConvertAll(data => data.InnerText).joinWithSeparator(""),
					flags = Long(text, "./@flags")
				};
				(textData.theme, textData.style, textData.cssLocal, textData.cssFull) = Styles(text.nodeArrayForPath("./Styles"));
			}

			var field = node.nodeFirstForPath("./FieldObj");
			if (field != null) {
				var nameCombo = field.stringForPath("./Name");
				var fieldData = layoutObject.fieldData = new FMC_LayoutObject_Field {
					flags = Long(field, "./@flags"),
					nameCombo = nameCombo,
					fieldName = field.stringForPath("./DDRInfo/Field/@name"),
					tableOccurenceName = field.stringForPath("./DDRInfo/Field/@table"),
					numberOfRepetitions = Int(field, "./@numOfReps"),
					displayType = field.attributeStringForName("displayType"),
					inputMode = field.attributeStringForName("inputMode"),
					keyboardType = field.attributeStringForName("keyboardType"),
					valueList = field.stringForPath("./DDRInfo/ValueList/@name"),
					placeholderCalc = field.stringForPath("./PlaceholderText"),
					placeholderInFindMode = field.stringForPath("./PlaceholderText/@findMode").TrueFalseStringToBoolean(),
					quickFind = field.attributeStringForName("quickFind") == "1"
				};
				// Without DDRInfo the table and field come from the TO::Field name.
				if (fieldData.tableOccurenceName == "" && nameCombo.Contains("::")) {
					fieldData.tableOccurenceName = nameCombo.GetUntilOrEmpty("::");
					fieldData.fieldName = nameCombo.Substring(nameCombo.IndexOf("::", StringComparison.Ordinal) + 2);
				}
				(fieldData.theme, fieldData.style, fieldData.cssLocal, fieldData.cssFull) = Styles(field.nodeArrayForPath("./Styles"));
			}

			var portal = node.nodeFirstForPath("./PortalObj");
			if (portal != null) {
				var portalData = layoutObject.portalData = new FMC_LayoutObject_Portal {
					tableAliasKey = portal.stringForPath("./TableAliasKey"),
					numRows = Int(portal, "./@numOfRows"),
					intialRow = Int(portal, "./@initialRow"),
					flags = Long(portal, "./@portalFlags"),
					sortOrder = portal.nodeArrayForPath("./SortList/Sort").ConvertAll(sort => new FMC_LayoutObject_SortItem {
						name = sort.stringForPath("./Name"),
						direction = sort.attributeStringForName("type")
					}),
					filterCalc = portal.stringForPath("./FilterCalc")
				};
				// Each flag is one bit of portalFlags: a value of 9 (binary 1001) turns on
				// scrolling and sorting, and leaves deletion and filtering off.
				portalData.allowScrolling = Bit(portalData.flags, 0);
				portalData.allowDeletion = Bit(portalData.flags, 2);
				portalData.applySort = Bit(portalData.flags, 3);
				portalData.applyFilter = Bit(portalData.flags, 7);
				(portalData.theme, portalData.style, portalData.cssLocal, portalData.cssFull) = Styles(portal.nodeArrayForPath("./Styles"));
			}

			var button = node.nodeFirstForPath("./ButtonObj");
			if (button != null) {
				layoutObject.buttonData = new FMC_LayoutObject_Button {
					flags = Long(button, "./@flags"),
					iconSize = Int(button, "./@iconSize"),
					displayType = button.attributeStringForName("displayType"),
					function = button.stringForPath("./Step/@name"),
					stepText = button.stringForPath("./Step/@name"),
					scriptName = button.stringForPath("./Step/Script/@name"),
					scriptParameterCalc = button.stringForPath("./Step/Calculation")
				};
			}

			var groupButton = node.nodeFirstForPath("./GroupButtonObj");
			if (groupButton != null) {
				layoutObject.groupButtonData = new FMC_LayoutObject_GroupButton {
					numOfObjs = Int(groupButton, "./@numOfObjs"),
					function = groupButton.stringForPath("./Step/@name"),
					stepText = groupButton.stringForPath("./Step/@name"),
					scriptName = groupButton.stringForPath("./Step/Script/@name"),
					scriptParameterCalc = groupButton.stringForPath("./Step/Calculation")
				};
			}

			var popoverButton = node.nodeFirstForPath("./PopoverButtonObj");
			if (popoverButton != null) {
				layoutObject.popoverButtonData = new FMC_LayoutObject_PopoverButton {
					flags = Long(popoverButton, "./@flags"),
					iconSize = Int(popoverButton, "./@iconSize"),
					displayType = popoverButton.attributeStringForName("displayType")
				};
			}

			var popover = node.nodeFirstForPath("./PopoverObj");
			if (popover != null) {
				layoutObject.popoverData = new FMC_LayoutObject_Popover {
					flags = Long(popover, "./@flags"),
					titleCalc = popover.stringForPath("./TitleCalc")
				};
			}

			var buttonBar = node.nodeFirstForPath("./ButtonBarObj");
			if (buttonBar != null) {
				layoutObject.buttonbarData = new FMC_LayoutObject_ButtonBar {
					flags = Long(buttonBar, "./@flags"),
					numButtons = Int(buttonBar, "./@numButtons")
				};
			}

			var tabControl = node.nodeFirstForPath("./TabControlObj");
			if (tabControl != null) {
				var tabControlData = layoutObject.tabControlData = new FMC_LayoutObject_TabControl {
					flags = Long(tabControl, "./@flags"),
					tabHeight = Int(tabControl, "./@tabHeight"),
					visPanelKey = Int(tabControl, "./@visPanelKey"),
					defaultVisPanelKey = Int(tabControl, "./@defaultVisPanelKey"),
					visPanelIndex = Int(tabControl, "./@visPanelIndex"),
					defaultVisPanelIndex = Int(tabControl, "./@defaultVisPanelIndex"),
					tabWidthRule = tabControl.attributeStringForName("tabWidthRule"),
					tabWidthModifier = Int(tabControl, "./@tabWidthModifier"),
					tabJustification = tabControl.attributeStringForName("tabJustification"),
					tabCount = tabControl.nodeArrayForPath("./Object").Count
				};
				(tabControlData.theme, tabControlData.style, tabControlData.cssLocal, tabControlData.cssFull) = Styles(tabControl.nodeArrayForPath("./Styles"));
			}

			var tabPanel = node.nodeFirstForPath("./TabPanelObj");
			if (tabPanel != null) {
				layoutObject.tabPanelData = new FMC_LayoutObject_TabPanel {
					flags = Long(tabPanel, "./@flags"),
					tabLeftEdge = Int(tabPanel, "./@tabLeftEdge"),
					tabWidth = Int(tabPanel, "./@tabWidth")
				};
			}

			var slideControl = node.nodeFirstForPath("./SlideControlObj");
			if (slideControl != null) {
				var slideControlData = layoutObject.slideControlData = new FMC_LayoutObject_SlideControl {
					flags = Long(slideControl, "./@slideFlagSet"),
					visPanelKey = Int(slideControl, "./@visPanelKey"),
					visPanelIndex = Int(slideControl, "./@visPanelIndex"),
					dotSize = slideControl.stringForPath("./@dotSize").integerStringToInteger(),
					panelCount = slideControl.nodeArrayForPath("./Object").Count
				};
				// Bit 0 set means the dots are hidden: slideFlagSet 1 gives false, while 0 or a
				// missing attribute gives true.
				slideControlData.showNavigationDots = !Bit(slideControlData.flags, 0);
				(slideControlData.theme, slideControlData.style, slideControlData.cssLocal, slideControlData.cssFull) = Styles(slideControl.nodeArrayForPath("./Styles"));
			}

			var external = node.nodeFirstForPath("./ExternalObj");
			// One ExternalObj yields web viewer data only for WEBV and chart data only for CHRT.
			// Any other typeID gets neither.
			if (external != null && layoutObject.typeEnum == FMC_LayoutObjectType.WebViewer) {
				var webViewData = layoutObject.webViewData = new FMC_LayoutObject_WebView {
					typeIndex = Int(external, "./@typeIndex"),
					externalFlagSet = Long(external, "./@externalFlagSet"),
					calc = external.stringForPath("./Calculation")
				};
				(webViewData.theme, webViewData.style, webViewData.cssLocal, webViewData.cssFull) = Styles(external.nodeArrayForPath("./Styles"));
			}
			if (external != null && layoutObject.typeEnum == FMC_LayoutObjectType.Chart) {
				layoutObject.chartData = new FMC_LayoutObject_Chart {
					typeIndex = Long(external, "./@typeIndex")
				};
			}

			// Only the first RenderFormat found under any direct child element is used.
			var renderFormat = node.nodeFirstForPath("./*/RenderFormat");
			if (renderFormat != null) {
				layoutObject.graphicData = new FMC_LayoutObject_GraphicObject {
					renderType = Int(renderFormat, "./@renderType")
				};
			}
		}

		/// <summary>
		/// Theme, style name, local and full CSS: the first found among the Styles elements given.
		/// </summary>
		static (string theme, string style, string cssLocal, string cssFull) Styles(List<XmlNode> styles)
		{
			// Each part is searched separately, so the parts can come from different elements. For
			// example, the theme may come from the object's own Styles while LocalCSS comes from
			// FieldObj/Styles. When no element has a value, the result is "".
			string First(string path) => styles.Select(style => style.stringForPath(path)).FirstOrDefault(value => value != "") ?? "";

			return (First("./ThemeName"), First("./CustomStyles/Name"), First("./LocalCSS"), First("./FullCSS"));
		}

		static long Long(XmlNode node, string path)
		{
			// The value passes through a double, and the cast drops the fraction toward zero, so
			// "12.7" gives 12.
			return (long)FMC_Toolbox.TryParseDoubleOrZero(node.stringForPath(path));
		}

		static int Int(XmlNode node, string path)
		{
			// A missing or non-integer attribute gives null from integerStringToInteger, which
			// becomes 0.
			return node.stringForPath(path).integerStringToInteger() ?? 0;
		}

		static bool Bit(long flags, int bit)
		{
			// Shifts the wanted bit to position 0: for flags 6, bit 1 gives (6 >> 1) & 1 = 1, so
			// true, and bit 0 gives false.
			return ((flags >> bit) & 1) == 1;
		}
	}
}
