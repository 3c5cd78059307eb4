// Stand-in for the engine (EcResources.LangItem): not the real engine.
// Text ids (int constants: the tool bar buttons take them as an int LanguageId), numbered by the
// stand-in from 7501.
namespace EcResources.LangItem
{
    /// <summary>
    /// Text ids of the tool bar and the axis number checks.
    /// </summary>
    public static class EcLanguageID
    {
        public const int IE_AXIS_NO_ASSIGNED = 7501;
        public const int IE_AXIS_NO_ASSIGNED_DETAIL = 7502;
        public const int IE_AXIS_NUMBERS = 7503;
        public const int IE_SLAVE_AXES_NUMBERS_ERROR_MATCH_RESOLER = 7504;
        public const int IE_SLAVE_AXES_NUM_DUPLICATION_AXIS_NO = 7505;
        public const int IE_SLAVE_AXES_NUM_ERROR_USE_NO = 7506;
        public const int IE_TOOLBAR_CFG_LABEL = 7507;
        public const int IE_TOOLBAR_DIAG_LABEL = 7508;
        public const int IE_TOOLBAR_ECMAKER_LABEL = 7509;
    }
}
