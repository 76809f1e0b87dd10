// Stand-in for the persistence types library (Ixvera.ctlrsvc.Persist.Types): the stored enums, the attribute
// ids of the tray and sheet resources and the paths the tray module reads and writes.
namespace Ixvera.ctlrsvc.Persist.Types
{
    public enum RemSheetMediaTypeEnum
    {
        SHEET_UNKNOWN, SHEET_NORMAL, SHEET_TAB_INSERT, SHEET_INSERT_CC_INSERT_SHO, SHEET_TAB_TOP_INSERT_CC_TAB_EOC,
        SHEET_TAB_TOP_INSERT_CC_TAB_BMC, SHEET_TAB_INSERT_CC_TAB_BMC, SHEET_TAB_INSERT_CC_TAB_EOC, SHEET_INSERT_CC_INSERT_MID,
        SHEET_TAB, SHEET_NORMAL_CC_INSERT_COP, SHEET_NORMAL_CC_INSERT_CLE, SHEET_NORMAL_CC_INSERT_EOC,
        SHEET_NORMAL_CC_INSERT_BOC, SHEET_NORMAL_CC_INSERT_ITS, SHEET_NORMAL_CC_INSERT_MID, SHEET_NORMAL_CC_INSERT_COS
    }

    public enum RemSheetFeedEdgeEnum { SHEET_FEED_LEADING_EDGE_SIDE, SHEET_FEED_SIDE_EDGE_FIRST, SHEET_FEED_LEADING_EDGE_FIRST, SHEET_FEED_DONT_CARE }

    public enum RemTrayPositionEnum
    {
        TRAY_POSITION_BOTTOM, TRAY_POSITION_TOP, TRAY_POSITION_INTERMEDIATE, TRAY_POSITION_UNDEFINED, TRAY_POSITION_NPT_ON,
        TRAY_POSITION_CALIBRATION, TRAY_POSITION_DEPLETED
    }

    public enum RemTrayStatusEnum { TRAY_STATUS_READY, TRAY_STATUS_PULLOUT, TRAY_STATUS_INITIAL, TRAY_STATUS_EXISTING }

    public static class RemTrayLib
    {
        public const string RES_SHEET = "sheet";
        public const int ATTR_SHEET_DEFINED = 20;
        public const int ATTR_SHEET_NAME = 21;
    }

    public static class RemInputLib
    {
        public const int ATTR_TRAY_ID = 1;
        public const int ATTR_FEED_DIRECTION = 2;
        public const int ATTR_MEDIA_TYPE_ID = 3;
        public const int ATTR_CYCLELENGTH = 4;
        public const int ATTR_MEDIA_DESCRIPTION = 5;
        public const int ATTR_LENGTH = 6;
        public const int ATTR_WIDTH = 7;
        public const int ATTR_MEDIA_COLOR = 8;
        public const int ATTR_ORIENTED = 9;
        public const int ATTR_WEIGHT = 10;
        public const int ATTR_PUNCHCOUNT = 11;
    }

    public static class RemAttributesLib
    {
        public const int AI_INT_VALUE = 30;
    }

    /// <summary>
    /// Paths are resource names separated by '/'; in an attribute path the last part is the attribute id.
    /// The sheet and tray attribute paths are relative to a tray resource.
    /// </summary>
    public static class PersistPaths
    {
        public const string RES_PRINT_ENGINE_RES_LIST_INPUTS = "printEngine/inputs";
        public const string RES_MODULAR_RESOURCE_MODEL_RES_LIST_RESOURCES_RES_RESOURCE_ATTR_ID_STRING_PRINTER_RES_LIST_ENGINE_INFORMATION_ITEMS_RES_ENGINE_INFORMATION_ITEM_ATTR_ID_STRING_INSERT_NFD_TESTCHARTS_AFTER_X_PRINTS_RES_LIST_VALUES_RES_VALUE = "printer/insertNfdTestChartsAfterXPrints";
        public const string RES_MODULAR_RESOURCE_MODEL_RES_LIST_RESOURCES_RES_RESOURCE_ATTR_ID_STRING_PRINTER_RES_LIST_RESOURCES_RES_RESOURCE_ATTR_ID_STRING_EMBEDDEDCONTROL_RES_LIST_ENGINE_INFORMATION_ITEMS_RES_ENGINE_INFORMATION_ITEM_ATTR_ID_STRING_INSERTION_OF_MICRTESTCHARTS_ENABLED_RES_LIST_VALUES_RES_VALUE = "printer/embeddedControl/insertionOfMicrTestchartsEnabled";

        public static readonly string ATTR_SHEET_DEFINED = RemTrayLib.ATTR_SHEET_DEFINED.ToString();
        public static readonly string ATTR_FEED_DIRECTION = RemInputLib.ATTR_FEED_DIRECTION.ToString();
        public static readonly string RES_SHEET_ATTR_NAME = Sheet(RemTrayLib.ATTR_SHEET_NAME);
        public static readonly string RES_SHEET_ATTR_ORIENTED = Sheet(RemInputLib.ATTR_ORIENTED);
        public static readonly string RES_SHEET_ATTR_WEIGHT = Sheet(RemInputLib.ATTR_WEIGHT);
        public static readonly string RES_SHEET_ATTR_PUNCHCOUNT = Sheet(RemInputLib.ATTR_PUNCHCOUNT);
        public static readonly string RES_SHEET_ATTR_CYCLELENGTH = Sheet(RemInputLib.ATTR_CYCLELENGTH);
        public static readonly string RES_SHEET_ATTR_MEDIA_DESCRIPTION = Sheet(RemInputLib.ATTR_MEDIA_DESCRIPTION);
        public static readonly string RES_SHEET_ATTR_MEDIA_TYPE_ID = Sheet(RemInputLib.ATTR_MEDIA_TYPE_ID);
        public static readonly string RES_SHEET_ATTR_MEDIA_COLOR = Sheet(RemInputLib.ATTR_MEDIA_COLOR);
        public static readonly string RES_SHEET_ATTR_WIDTH = Sheet(RemInputLib.ATTR_WIDTH);
        public static readonly string RES_SHEET_ATTR_LENGTH = Sheet(RemInputLib.ATTR_LENGTH);

        private static string Sheet(int attribute) => RemTrayLib.RES_SHEET + "/" + attribute;
    }
}
