// Stand-in for the engine (EcResources.LangItem, package P1 of shared/gaps/engine.md): not the real engine.
namespace EcResources.LangItem
{
    public enum EcLanguageID
    {
        IE_AXIS_NO_ASSIGNED,
        IE_AXIS_NO_ASSIGNED_DETAIL,
        IE_AXIS_NUMBERS,
        IE_SLAVE_AXES_NUMBERS_ERROR_MATCH_RESOLER,
        IE_SLAVE_AXES_NUM_DUPLICATION_AXIS_NO,
        IE_SLAVE_AXES_NUM_ERROR_USE_NO,
        IE_TOOLBAR_CFG_LABEL,
        IE_TOOLBAR_DIAG_LABEL,
        IE_TOOLBAR_ECMAKER_LABEL,
    }
}
