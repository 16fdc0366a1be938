/*
 * Model for one layout object and for the type-specific sections attached to it, kept as public
 * fields and getters that Json.NET writes as they stand. A node carries an id, a parent id, depth
 * counters, bounds and a child list, plus one nullable data section per kind of object. Getter
 * properties read through to those sections with null-conditional access, so an object without a
 * given section reports null or a fallback value. TypeEnumByLayoutObjectType maps the type string
 * to an enum value but does not store it. The icon getter and the child and stacking checks read
 * only typeEnum, so typeEnum has to be assigned after type for them to give matching answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml;

using Newtonsoft.Json;

namespace FMLayoutLens_Core
{
    public class FMC_LayoutObject
    {
        // fixed property values
        public String id = System.Guid.NewGuid().ToString();
        /// <summary>
        /// Defaults to 0; nothing in this class assigns or checks it.
        /// </summary>
        public long index;

        public String idParent;
        /// <summary>
        /// Computed from typeEnum on every read rather than stored; because it is public it is
        /// written to JSON, and the hierarchical resolver keeps it.
        /// </summary>
        public String icon
        {
            get {return IconNameByLayoutObjectType(); }
        }

        public String name;
        public String svgLabel;
        public String label;

        /// <summary>
        /// Raw type text; TypeEnumByLayoutObjectType reads it but does not write typeEnum.
        /// </summary>
        public String type;
        /// <summary>
        /// This class does not keep it in sync with type; icon, IsChildCapable,
        /// CanHaveChildrenThatStack and IsStackable all read this value.
        /// </summary>
        public FMC_LayoutObjectType typeEnum;

        /// <summary>
        /// May be null; elementCount reads it with null-conditional access and gives null in that
        /// case.
        /// </summary>
        public List<FMC_LayoutObject> children;
        public List<FMC_LayoutObject> children_REVERSED
        {
            // Builds a new list in reverse order on every read and leaves children unchanged; e.g.
            // [A, B, C] gives [C, B, A].
            get { return children.AsEnumerable().Reverse().ToList(); }
        }

        public int containmentDepth;                // defined by original stacking order
        public int renderDepth;                     // maintained as recursion evaluates - reflects actual stacking depth

        public int containmentDepthSmart;           // defined by original stacking order

        public int renderDepthSmart;                // applied during recursion - reflects actual stacking depth
        public int renderDepthSmart_SiblingCount;   // applied during recursion - reflects actual stacking depth

        public bool containerShouldShowChildren;    // derived: i.e. if parent is wrapped w/ IsText() and would show this instance in Browse or Find mode, for instance      

        // bounds
        [JsonIgnore]
        public XmlNode node;

        /// <summary>
        /// Width and height below are plain differences of these edges, so they come out positive
        /// only when bottom exceeds top and right exceeds left.
        /// </summary>
        public double boundsTop;
        public double boundsLeft;
        public double boundsBottom;
        public double boundsRight;

        public double boundsWidth
        {
            // e.g. left 10 and right 110 give 100.
            get { return boundsRight - boundsLeft; }
        }

        public double boundsHeight
        {
            // Measured downward: top 20 and bottom 50 give 30.
            get { return boundsBottom - boundsTop; }
        }


        // conditional formatting
        public bool? hasConditionalFormatting;
        /// <summary>
        /// Kept apart from the nullable hasConditionalFormatting flag above; nothing here sets one
        /// from the other.
        /// </summary>
        public List<FMC_LayoutObject_ConditionalFormatting> conditionalFormatting;

        // script triggers
        public bool? hasScriptTriggers;
        /// <summary>
        /// As with conditional formatting, the nullable flag and the list are filled independently.
        /// </summary>
        public List<FMC_LayoutObject_ScriptTriggers> scriptTriggers;

        // CSS styling
        public bool hasLocalCSS = false;
        /// <summary>
        /// hasLocalCSS and localCSSNodeCount start as false and 0, and nothing here derives them
        /// from this string.
        /// </summary>
        public String localCSS;
        public int localCSSNodeCount = 0;

        // label
        public bool hasCalculatedLabel;
        /// <summary>
        /// hasCalculatedLabel and calculatedLabelCount sit beside it but are filled independently.
        /// </summary>
        public String calculatedLabel;
        public int calculatedLabelCount;

        // object-specific data

        [JsonConverter(typeof(CustomBase64Converter))]
        public String svg;
        /// <summary>
        /// Unlike svg above, this has no Base64 converter and is written as plain text; the flat
        /// and dictionary resolvers leave out both.
        /// </summary>
        public String svg_LabelWithIcon;

        /// <summary>
        /// Each section stays null unless filled; the getters below read them with null-conditional
        /// access, so a missing section gives null instead of throwing.
        /// </summary>
        public FMC_LayoutObject_Object objectData;
        public FMC_LayoutObject_Portal portalData;
        public FMC_LayoutObject_ButtonBar buttonbarData;
        public FMC_LayoutObject_Text textData;
        public FMC_LayoutObject_Button buttonData;
        public FMC_LayoutObject_GraphicObject graphicData;
        public FMC_LayoutObject_Picture pictureData;
        public FMC_LayoutObject_WebView webViewData;

        public FMC_LayoutObject_PopoverButton popoverButtonData;
        public FMC_LayoutObject_Popover popoverData;

        public FMC_LayoutObject_Field fieldData;

        public FMC_LayoutObject_TabControl tabControlData;
        public FMC_LayoutObject_SlideControl slideControlData;
        public FMC_LayoutObject_TabPanel tabPanelData;
        public FMC_LayoutObject_SlidePanel slidePanelData;

        public FMC_LayoutObject_GroupButton groupButtonData;
        public FMC_LayoutObject_Chart chartData;


        // convenience pass-through properties
        public String objectName
        {
            get { return objectData?.objectName; }
        }

        public String hideCondition
        {
            get { return objectData?.hideConditionCalc; }
        }

        public bool? hideCondition_WorksInFindMode
        {
            // Reads hasHideCondition_FindMode, so null here means there is no object section, not
            // false.
            get { return objectData?.hasHideCondition_FindMode; }
        }

        public String tooltipCalculation
        {
            get { return objectData?.tooltipCalc; }
        }
        public bool hasTooltip
        {
            // False for both a null and an empty calculation; the hasTooltip flag stored in
            // objectData is not consulted.
            get { return (String.IsNullOrEmpty(tooltipCalculation) ? false : true); }
        }

        public String placeholderCalculation
        {
            get { return fieldData?.placeholderCalc; }
        }

        public bool? placeholderCalculation_WorksInFindMode
        {
            get { return fieldData?.placeholderInFindMode; }
        }

        public bool hasPlaceholder
        {
            // Checks placeholderCalc directly, which gives the same result as
            // placeholderCalculation: false when fieldData is null or the text is empty.
            get { return (String.IsNullOrEmpty(fieldData?.placeholderCalc) ? false : true); }
        }

        // theme, style, css
        public String theme
        {
            // The first non-empty theme wins, searched in the order portal, text, picture, web
            // view, field, tab control, slide control, object; e.g. a text theme of "" and a field
            // theme of "A" give "A". With none set the result is "", never null.
            get
            {
                if (!String.IsNullOrEmpty(portalData?.theme)) { return portalData?.theme; }
                else if (!String.IsNullOrEmpty(textData?.theme)) { return textData?.theme; }
                else if (!String.IsNullOrEmpty(pictureData?.theme)) { return pictureData?.theme; }
                else if (!String.IsNullOrEmpty(webViewData?.theme)) { return webViewData?.theme; }
                else if (!String.IsNullOrEmpty(fieldData?.theme)) { return fieldData?.theme; }
                else if (!String.IsNullOrEmpty(tabControlData?.theme)) { return tabControlData?.theme; }
                else if (!String.IsNullOrEmpty(slideControlData?.theme)) { return slideControlData?.theme; }
                else if (!String.IsNullOrEmpty(objectData?.theme)) { return objectData?.theme; }
                else { return ""; }
            }
        }

        public String styleName
        {
            get
            {
                // Uses the same search order as theme but falls back to "Default" instead of an
                // empty string.
                if (!String.IsNullOrEmpty(portalData?.style)) { return portalData?.style; }
                else if (!String.IsNullOrEmpty(textData?.style)) { return textData?.style; }
                else if (!String.IsNullOrEmpty(pictureData?.style)) { return pictureData?.style; }
                else if (!String.IsNullOrEmpty(webViewData?.style)) { return webViewData?.style; }
                else if (!String.IsNullOrEmpty(fieldData?.style)) { return fieldData?.style; }
                else if (!String.IsNullOrEmpty(tabControlData?.style)) { return tabControlData?.style; }
                else if (!String.IsNullOrEmpty(slideControlData?.style)) { return slideControlData?.style; }
                else if (!String.IsNullOrEmpty(objectData?.style)) { return objectData?.style; }
                else { return "Default"; }
            }
        }

        public String cssFull
        {
            get
            {
                // Uses the same order as theme, with an empty fallback; the cssLocal values are
                // not consulted.
                if (!String.IsNullOrEmpty(portalData?.cssFull)) { return portalData?.cssFull; }
                else if (!String.IsNullOrEmpty(textData?.cssFull)) { return textData?.cssFull; }
                else if (!String.IsNullOrEmpty(pictureData?.cssFull)) { return pictureData?.cssFull; }
                else if (!String.IsNullOrEmpty(webViewData?.cssFull)) { return webViewData?.cssFull; }
                else if (!String.IsNullOrEmpty(fieldData?.cssFull)) { return fieldData?.cssFull; }
                else if (!String.IsNullOrEmpty(tabControlData?.cssFull)) { return tabControlData?.cssFull; }
                else if (!String.IsNullOrEmpty(slideControlData?.cssFull)) { return slideControlData?.cssFull; }
                else if (!String.IsNullOrEmpty(objectData?.cssFull)) { return objectData?.cssFull; }
                else { return ""; }
            }
        }

        // portal / fields
        public String tableOccurrenceName
        {
            get {
                // Chosen by which section exists, not by which value is set: a portal section with
                // a null tableAliasKey gives null even when a field section holds a name.
                if (portalData != null) {
                    return portalData?.tableAliasKey;
                } else if (fieldData != null) {
                    return fieldData?.tableOccurenceName;
                }
                return null;
            }
        }

        public String fieldName
        {
            get { return fieldData?.fieldName; }
        }

        public String displayType
        {
            get
            { 
                return fieldData?.displayType;
            }
        }

        public String valueList 
        {
            get
            {
                return fieldData?.valueList;
            }
        }

        public bool? hasPortalSort
        {
            get { return portalData?.applySort; }
        }

        public bool? hasPortalFilter
        {
            get { return portalData?.applyFilter; }
        }

        public bool? quickFind
        {
            get { return fieldData?.quickFind; }
        }

        public int? elementCount
        {
            // Counts direct children only: null when the list is null and 0 when it is empty.
            get { return children?.Count; }
        }

        public bool? isNonPrinting
        {
            // Null when there is no object section; otherwise the dontPrint flag.
            get { return objectData?.dontPrint; }
        }

        // data entry for anything but portal
        public bool? isEnterableBrowse
        {
            // Null when there is no field section; otherwise entryInBrowse, which defaults to
            // false.
            get { return fieldData?.entryInBrowse; }
        }

        public bool? isEnterableFind
        {
            get { return fieldData?.entryInFind; }
        }

        // image
        public FMC_LayoutObject_AtlasCoordinates textureCoordinates = new FMC_LayoutObject_AtlasCoordinates();
        /// <summary>
        /// Both coordinate sets start as all-zero instances, so neither is null on a new object.
        /// </summary>
        public FMC_LayoutObject_UVCoordinates uvCoordinates = new FMC_LayoutObject_UVCoordinates();

        // type enum stuff
        public bool IsChildCapable()
        {
            // True for nine container kinds; GroupButton, ButtonBar and every other type,
            // including UNDEFINED, give false.
            switch (typeEnum)
            {
                case FMC_LayoutObjectType.TabControl:
                case FMC_LayoutObjectType.SlideControl:
                case FMC_LayoutObjectType.Portal:
                case FMC_LayoutObjectType.TabPanel:
                case FMC_LayoutObjectType.SlidePanel:
                case FMC_LayoutObjectType.Chart:
                case FMC_LayoutObjectType.WebViewer:
                case FMC_LayoutObjectType.Group:
                case FMC_LayoutObjectType.Popover:
                    {
                        return true;
                    }
                default:
                    {
                        return false;
                    }
            }
        }

        /// <summary>
        /// True only for tab and slide controls; this pairs with IsStackable, which is true for
        /// exactly their two panel kinds.
        /// </summary>
        public bool CanHaveChildrenThatStack()
        {
            switch (typeEnum)
            {
                case FMC_LayoutObjectType.TabControl:
                case FMC_LayoutObjectType.SlideControl:
                    {
                        return true;
                    }
                default:
                    {
                        return false;
                    }
            }
        }

        public bool IsStackable()
        {
            // True only for TabPanel and SlidePanel.
            switch (typeEnum)
            {
                case FMC_LayoutObjectType.TabPanel:
                case FMC_LayoutObjectType.SlidePanel:
                    {
                        return true;
                    }
                default:
                    {
                        return false;
                    }
            }
        }


        private String IconNameByLayoutObjectType() {

            // Returns a space-separated class string per type. Some types share a string: Group
            // and GroupButton, Field and EditBox, and Rect with both panel kinds.
            switch (typeEnum)
            {
                case FMC_LayoutObjectType.Text:
                    {
                        return "lnir lnir-capital-letter";
                    }
                case FMC_LayoutObjectType.Graphic:
                    {
                        return "lnir lnir-image";
                    }
                case FMC_LayoutObjectType.Line:
                    {
                        return "lnir lnir-minus";
                    }
                case FMC_LayoutObjectType.Rect:
                    {
                        return "lnir lnir-stop";
                    }
                case FMC_LayoutObjectType.RRect:
                    {
                        return "pi pi-stop";
                    }
                case FMC_LayoutObjectType.Oval:
                    {
                        return "pi pi-circle";
                    }
                case FMC_LayoutObjectType.Field:
                    {
                        return "lnir lnir-font";
                    }
                case FMC_LayoutObjectType.Button:
                    {
                        return "lnir lnir-pointer-up";
                    }
                case FMC_LayoutObjectType.GroupButton:
                    {
                        return "lnir lnir-layers-alt";
                    }
                case FMC_LayoutObjectType.Group:
                    {
                        return "lnir lnir-layers-alt";
                    }
                case FMC_LayoutObjectType.PopoverButton:
                    {
                        return "lnir lnir-scaling";
                    }
                case FMC_LayoutObjectType.Popover:
                    {
                        return "lnir lnir-popup";
                    }
                case FMC_LayoutObjectType.ButtonBar:
                    {
                        return "lnir lnir-swatches";
                    }
                case FMC_LayoutObjectType.TabControl:
                    {
                        return "lnir lnir-folder";
                    }
                case FMC_LayoutObjectType.TabPanel:
                    {
                        return "lnir lnir-stop";
                    }
                case FMC_LayoutObjectType.SlideControl:
                    {
                        return "lnir lnir-tab";
                    }
                case FMC_LayoutObjectType.SlidePanel:
                    {
                        return "lnir lnir-stop";
                    }
                case FMC_LayoutObjectType.Portal:
                    {
                        return "lnir lnir-list-alt-1";
                    }
                case FMC_LayoutObjectType.Chart:
                    {
                        return "lnir lnir-graph-alt-2";
                    }
                case FMC_LayoutObjectType.WebViewer:
                    {
                        return "lnir lnir-website-rank";
                    }
                case FMC_LayoutObjectType.EditBox:
                    {
                        return "lnir lnir-font";
                    }
                case FMC_LayoutObjectType.DropDownList:
                    {
                        return "lnir lnir-layout-alt";
                    }
                case FMC_LayoutObjectType.PopupMenu:
                    {
                        return "lnir lnir-agenda";
                    }
                case FMC_LayoutObjectType.CheckboxSet:
                    {
                        return "lnir lnir-round-box-check";
                    }
                case FMC_LayoutObjectType.RadioButtonSet:
                    {
                        return "lnir lnir-radio-button";
                    }
                case FMC_LayoutObjectType.DropDownCalendar:
                    {
                        return "lnir lnir-calendar";
                    }
                case FMC_LayoutObjectType.ConcealedEditBox:
                    {
                        return "lnir lnir-more-alt";
                    }
                // UNDEFINED and any value not listed give the same string.
                case FMC_LayoutObjectType.UNDEFINED:
                    {
                        return "lnir lnir-question-circle";
                    }                    
                default:
                    {
                        return "lnir lnir-question-circle";
                    }
            }
        }

        public FMC_LayoutObjectType TypeEnumByLayoutObjectType() {

            // Exact, case-sensitive match on type. The hyphenated "Drop-downList" and
            // "Drop-downCalendar" map to enum names without the hyphen, and null or any text not
            // listed gives UNDEFINED.
            switch (type)
            {
                case "Text":
                    {
                        return FMC_LayoutObjectType.Text;
                    }
                case "Line":
                    {
                        return FMC_LayoutObjectType.Line;
                    }
                case "Rect":
                    {
                        return FMC_LayoutObjectType.Rect;
                    }
                case "RRect":
                    {
                        return FMC_LayoutObjectType.RRect;
                    }
                case "Oval":
                    {
                        return FMC_LayoutObjectType.Oval;
                    }
                case "Graphic":
                    {
                        return FMC_LayoutObjectType.Graphic;
                    }
                case "Field":
                    {
                        return FMC_LayoutObjectType.Field;
                    }
                case "Button":
                    {
                        return FMC_LayoutObjectType.Button;
                    }
                case "GroupButton":
                    {
                        return FMC_LayoutObjectType.GroupButton;
                    }
                case "Group":
                    {
                        return FMC_LayoutObjectType.Group;
                    }
                case "PopoverButton":
                    {
                        return FMC_LayoutObjectType.PopoverButton;
                    }
                case "Popover":
                    {
                        return FMC_LayoutObjectType.Popover;
                    }
                case "ButtonBar":
                    {
                        return FMC_LayoutObjectType.ButtonBar;
                    }
                case "TabControl":
                    {
                        return FMC_LayoutObjectType.TabControl;
                    }
                case "TabPanel":
                    {
                        return FMC_LayoutObjectType.TabPanel;
                    }
                case "SlideControl":
                    {
                        return FMC_LayoutObjectType.SlideControl;
                    }
                case "SlidePanel":
                    {
                        return FMC_LayoutObjectType.SlidePanel;
                    }
                case "Portal":
                    {
                        return FMC_LayoutObjectType.Portal;
                    }
                case "Chart":
                    {
                        return FMC_LayoutObjectType.Chart;
                    }
                case "WebViewer":
                    {
                        return FMC_LayoutObjectType.WebViewer;
                    }
                case "EditBox":
                    {
                        return FMC_LayoutObjectType.EditBox;
                    }
                case "Drop-downList":
                    {
                        return FMC_LayoutObjectType.DropDownList;
                    }
                case "PopupMenu":
                    {
                        return FMC_LayoutObjectType.PopupMenu;
                    }
                case "CheckboxSet":
                    {
                        return FMC_LayoutObjectType.CheckboxSet;
                    }
                case "RadioButtonSet":
                    {
                        return FMC_LayoutObjectType.RadioButtonSet;
                    }
                case "Drop-downCalendar":
                    {
                        return FMC_LayoutObjectType.DropDownCalendar;
                    }
                case "ConcealedEditBox":
                    {
                        return FMC_LayoutObjectType.ConcealedEditBox;
                    }
                default:
                    {
                        return FMC_LayoutObjectType.UNDEFINED;
                    }
            
            }
        }


    }


    /// <summary>
    /// One entry of the conditionalFormatting list: condition text, css text and a nullable active
    /// flag.
    /// </summary>
    public class FMC_LayoutObject_ConditionalFormatting
    {
        public bool? isActive;
        public String condition;
        public String css;
    }

    /// <summary>
    /// One entry of scriptTriggers; all four values are kept as text, including the flags.
    /// </summary>
    public class FMC_LayoutObject_ScriptTriggers
    {
        public String triggerEvent;
        public String triggerFlags;
        public String scriptName;
        public String parameter;
    }

    /// <summary>
    /// Upper-left and lower-right corners; all four values start at 0.
    /// </summary>
    public class FMC_LayoutObject_AtlasCoordinates
    {
        public double upperLeftX = 0;
        public double upperLeftY = 0;
        public double lowerRightX = 0;
        public double lowerRightY = 0;
    }

    /// <summary>
    /// Two corner pairs, (u1, v1) and (u2, v2), all starting at 0.
    /// </summary>
    public class FMC_LayoutObject_UVCoordinates
    {
        public double u1 = 0;
        public double v1= 0;
        public double u2= 0;
        public double v2= 0;
    }

    /// <summary>
    /// Holds the raw flags value beside bools named for single flags, as the trailing comments
    /// note. Nothing in this class derives one from the other, so whatever fills the section must
    /// keep them consistent.
    /// </summary>
    public class FMC_LayoutObject_Object
    {
        public long flags;
        public String key;
        /// <summary>
        /// objectName, hideConditionCalc and tooltipCalc are read by pass-through getters on
        /// FMC_LayoutObject.
        /// </summary>
        public String objectName;
        public String hideConditionCalc;
        public String tooltipCalc;
        public String theme;
        public String style;
        public String cssLocal;
        public String cssFull;
        public String rotation;
        public bool hasLinkedLabel; // flag 2 -> indicates whether this object contains linked text
        public bool hasConditionalFormatting;
        public bool isLocked; // flag 5
        public bool hasHideCondition;
        public bool slideUp;
        public bool slideLeft;
        public bool allObjectsAbove;
        public bool onlyObjectsDirectlyAbove;
        public bool resizeEnclosingPart; // flag 11
        public bool hasHideCondition_FindMode;
        public bool dontPrint;
        public bool hasTooltip;
        public bool showHandOverButton; // flag 20
        public bool anchorLeft; // flag 22
        public bool anchorTop;
        public bool anchorRight;
        public bool anchorBottom; // flag 25
    }

    /// <summary>
    /// tableAliasKey feeds tableOccurrenceName on the owning object, and applySort and applyFilter
    /// feed hasPortalSort and hasPortalFilter.
    /// </summary>
    public class FMC_LayoutObject_Portal
    {
        public String tableAliasKey;
        /// <summary>
        /// Ordered list of sort keys, each a name and a direction.
        /// </summary>
        public List<FMC_LayoutObject_SortItem> sortOrder;
        public String filterCalc;
        public int numRows;
        public int intialRow;
        public long flags;
        public String theme;
        public String style;
        public String cssLocal;
        public String cssFull;
        public bool allowScrolling; // portal flag 1
        public bool showScrollBarOnlyWhenScrolling;
        public bool allowDeletion;
        public bool applySort; // portal flag 4
        public bool resetScrollBarWhenExiting;
        public bool increaseRowHeightWhenAutoSizing;
        public bool rightToLeftPortalElements;
        public bool applyFilter; // portal flag 10
    }

    /// <summary>
    /// activeSegmentIndex is nullable, so an unset index stays distinct from index 0.
    /// </summary>
    public class FMC_LayoutObject_ButtonBar
    {
        public String orientation;
        public int numButtons;
        public String activeSegmentCalc;
        public int? activeSegmentIndex;
        public long flags;
        public bool useActiveSegmentCalc; // radio-button flag 0
    }

    /// <summary>
    /// Second in the search order for theme, style and cssFull, after the portal section.
    /// </summary>
    public class FMC_LayoutObject_Text
    {
        public String label;
        public long flags;
        public bool mixedStyles; // text flag 1
        public String theme;
        public String style;
        public String cssLocal;
        public String cssFull;
        public bool mergeFieldOrSymbol; // text flag 33
        public bool layoutCalculation; // text flag 35
    }

    /// <summary>
    /// The script fields match those in FMC_LayoutObject_GroupButton, and the label and pointer
    /// flags match those in FMC_LayoutObject_PopoverButton.
    /// </summary>
    public class FMC_LayoutObject_Button
    {
        public long flags;
        public int iconSize; // btn flag 13
        public String displayType;
        public String function;
        public String stepText;
        public String scriptName;
        public String scriptParameterCalc;
        public String behavior;
        public String labelCalc;
        public bool singleStep; // btn flag 7
        public bool labelIsStringLiteral_BB; // btn flag 8
        public bool labelIsCalculated_BB; // btn flag 9
        public bool pointerToHand; // btn flag 14
    }

    public class FMC_LayoutObject_GraphicObject
    {
        public int renderType;
    }

    public class FMC_LayoutObject_Picture
    {
        // bitwise flags: **pDat
        //           --> bit 1: file type, 0 = unknown, 1 = .PNG, 2 = .GIF, 4 = .JPG

        public int pictFormatFlags; // bitwise flags: **pDat
        public String pictFormat; // .pict_format
        public String mixColor; // .mixcolor -- MIXCOLORTINTS_RGB_
        public String theme;
        public String style;
        public String cssLocal;
        public String cssFull;
        /// <summary>
        /// One text field for each of the formats named in the pictFormatFlags comment: PNG, GIF
        /// and JPG.
        /// </summary>
        public String pngData;
        public String gifData;
        public String jpgData;
        public bool maintainOriginalProportions; // picture flag 1
        public bool alignLeft;
        public bool alignRight;
        public bool alignTop;
        public bool alignBottom; // picture flag 4
        public bool alignCenterHorizontal;
        public bool alignCenterVertical;
        public String alignmentHorizontal;
        public String alignmentVertical;
    }

    /// <summary>
    /// By the trailing xtflags comments, each bool is one bit valued 1 to 64; e.g. xtflags 66 = 64
    /// + 2 sets only allowJavaScript and displayInFindMode.
    /// </summary>
    public class FMC_LayoutObject_WebView
    {
        public int typeIndex;

        public long externalFlagSet;

        public String calc;
        public String theme;
        public String style;
        public String cssLocal;
        public String cssFull;
        public bool allowInteraction; // xtflags  1
        public bool displayInFindMode; // xtflags  2 [b00000010] --> "1" = show in find-mode      
        public bool showProgress; // xtflags  4
        public bool showStatus; // xtflags  8
        public bool customWebAddress; // xtflags 16
        public bool automaticallyEncodeURL; // xtflags 32
        public bool allowJavaScript; // xtflags 64            
        public bool UNDETERMINED;
    }

    /// <summary>
    /// Has the same label and pointer fields as the button section, without its script fields.
    /// </summary>
    public class FMC_LayoutObject_PopoverButton
    {
        public long flags;
        public int iconSize; // btn flag 13
        public String displayType;
        public String labelCalc;
        public bool labelIsStringLiteral_BB; // btn flag 8
        public bool labelIsCalculated_BB; // btn flag 9
        public bool pointerToHand; // btn flag 14
    }

    public class FMC_LayoutObject_Popover
    {
        public long flags;
        public String position;
        public String titleCalc;
        public bool showTitleBar;
    }

    /// <summary>
    /// Most bools are set to false explicitly, while the nullable ones start as null, so a flag
    /// that was never read stays distinct from false; repetitionAnnotation starts as "" rather than
    /// null.
    /// </summary>
    public class FMC_LayoutObject_Field
    {
        public long flags;
        public String nameCombo;
        public int numberOfRepetitions;
        public String orientation;
        public String inputMode;
        public String keyboardType;
        public String displayType;
        public String pictFormat; // field flag 15?
        public String repetitionAnnotation = "";

        public bool addOptionOther = false; // flag 15
        public bool selectAll = false; // flag 16
        public bool entryInBrowse = false; // flag 17
        public bool addOptionEdit = false; // flag 18
        public bool entryInFind = false; // flag 19
        public bool exitFieldOnTab = false; // flag 20
        public bool exitFieldOnReturn = false; // flag 21
        public bool exitFieldOnEnter = false; // field flag 22                
        public bool showScrollBarVertical = false; // flag 23
        public bool showScrollBarHorizontal = false; // flag 24
        public bool includeIconPopDrop = false; // flag 25
        public bool autocompleteUsingList = false; // flag 26
        public bool disableVisualSpellCheck = false; // flag 27
        public bool includeForQuickFind = false; // flag 28

        /// <summary>
        /// Separate from includeForQuickFind above; only this one is read by the owning object's
        /// quickFind getter.
        /// </summary>
        public bool quickFind; // flag 29
        public bool? tableViewVisibility;
        public bool? webContainer; // field flag 30
        public bool? autoPlay; // field flag 31
        public bool? scrollBarVisibility; //field flag 32
        /// <summary>
        /// Read by hasPlaceholder and placeholderCalculation; an empty string counts as no
        /// placeholder.
        /// </summary>
        public String placeholderCalc;
        public bool? placeholderInFindMode;

        public bool UNKNOWN_FLAG_01;

        public String valueList; // FIELD_LIST
        public String fieldName; // FIELD_NAME
        /// <summary>
        /// Read by tableOccurrenceName only when the owning object has no portal section.
        /// </summary>
        public String tableOccurenceName; // FIELD_OCCURRENCE_NAME
        public int repetitionStarting; // FIELD_REP_START
        public int repetitionMaximum; // FIELD_REP_MAX
        public String theme; // .theme                 
        public String style; // .style = style name
        public String cssLocal; // .tiCSS                
        public String cssFull; // .tiCSSFULL = Fully styled css:   "font-family:Helvetica;font-size:12px;..."
        public bool maintainOriginalProportions; // flag 1
        public bool alignLeft;
        public bool alignRight;
        public bool alignTop;
        public bool alignBottom; // flag 4
        public bool alignCenterHorizontal;
        public bool alignCenterVertical;
        public String alignmentHorizontal;
        public String alignmentVertical;
    }

    /// <summary>
    /// The panel choice is stored twice, as a key and as an index, for both the visible panel and
    /// the default panel; the tabWidth bools sit beside the tabWidthRule text.
    /// </summary>
    public class FMC_LayoutObject_TabControl
    {
        public long flags;
        public int tabHeight;
        public int visPanelKey;
        public int defaultVisPanelKey;
        public int visPanelIndex;
        public int defaultVisPanelIndex;
        public String tabWidthRule;
        public int tabWidthModifier;
        public String tabJustification;
        public int tabCount;
        public String theme;
        public String style;
        public String cssLocal;
        public String cssFull;
        public bool tabsShareSingleStyle; // flag 3
        public bool tabWidthOffsetUnit_Points; // flag 6
        public bool tabWidthOffsetUnit_CM; // flag 7
        public bool tabWidthOffsetUnit_Inches; // flag 8
        public bool tabWidth_Label; // flag 10
        public bool tabWidth_LabelPlusMargin; // flag 9
        public bool tabWidth_WidestLabel; // flag 11
        public bool tabWidth_MinimumOf; // flag 12
        public bool tabWidth_FixedWidth; // flag 13
    }

    /// <summary>
    /// dotSize is nullable, so a missing size stays distinct from 0.
    /// </summary>
    public class FMC_LayoutObject_SlideControl
    {
        public long flags;
        public int? dotSize;
        public int visPanelKey;
        public int visPanelIndex;
        public int panelCount;
        public String theme;
        public String style;
        public String cssLocal;
        public String cssFull;
        public bool enableSwipeGestures; // flag 1
        public bool showNavigationDots; // flag 2
    }

    /// <summary>
    /// Holds the tab's left edge and width as whole numbers, beside the raw flags.
    /// </summary>
    public class FMC_LayoutObject_TabPanel
    {
        public long flags;
        public int tabLeftEdge;
        public int tabWidth;

        public bool UNKNOWN_FLAG_01;
    }

    /// <summary>
    /// Holds only raw flags; IsStackable on the owner is what marks a slide panel as stackable.
    /// </summary>
    public class FMC_LayoutObject_SlidePanel
    {
        public long flags;
    }

    /// <summary>
    /// numOfObjs is a plain count; nothing checks it against the owner's children list.
    /// </summary>
    public class FMC_LayoutObject_GroupButton
    {
        public int numOfObjs;
        public String function;
        public String stepText;
        public String scriptName;
        public String scriptParameterCalc;
        public String behavior;
        public bool singleStep;
    }

    /// <summary>
    /// Chart settings: title and visual text settings plus four series lists; the pie options are
    /// nullable, so they can stay unset.
    /// </summary>
    public class FMC_LayoutObject_Chart
{
    public long flags;

    public long typeIndex;
    public String titleCalc;
    public String visualType; 
    public String visualStyle; 
    public String visualAppearance; 
    public String visualScheme; 
    public String visualBackgroundStyle; 
    public List<String> visualBackgroundColors; 
    public bool showDataPoints; 
    public bool? pieShowPercent;
    public bool? pieShowActual;
    public String source; // tableOccurrence or layoutObject
    public String sourceTable;
    public String showRecordGroupDataWhenSorted; // none, data range, subgroup
    public List<FMC_LayoutObject_ChartSeries> xSeriesList; 
    public List<FMC_LayoutObject_ChartSeries> ySeriesList; 
    public List<FMC_LayoutObject_ChartSeries> wSeriesList; 
    public List<FMC_LayoutObject_ChartSeries> zSeriesList;

    /*
    x,y = h,v or independent,dependent pairs, respectively
    w, z define "high" "low" in high-low charts
    */
}

    /// <summary>
    /// One series: title and value calculations plus a data symbol name.
    /// </summary>
    public class FMC_LayoutObject_ChartSeries
    {
        public String titleCalc;
        public String valueCalc;
        public String dataSymbol;
    }

    /// <summary>
    /// One sort key in a portal's sortOrder: a name and a direction, both stored as text.
    /// </summary>
    public class FMC_LayoutObject_SortItem
    {
        public String name;
        public String direction;
    }
}
