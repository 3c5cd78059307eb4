// Stand-in for the engine (EcResources.TextResources): not the real engine.
// Resource texts; each value is the text id EcLanguageManager.LookupText answers for, numbered by
// the stand-in from 7601.
namespace EcResources.TextResources
{
    /// <summary>
    /// Resource texts, answered by EcLanguageManager.LookupText.
    /// </summary>
    public enum LangItem
    {
        IDASKUNSAVED = 7601,
        IDCONFIGFILE = 7602,
        IDEXPIRED = 7603,
        IDGOINGEXPIRE = 7604,
        IDLOADCFGPROG = 7605,
        IDLOADPROJ = 7606,
        IDSAVEAS = 7607,
        IDTOOSMALLDISPLAY = 7608,
        IDTOPOPRINTPROG = 7609,
        IDTRIALMSGDATE = 7610,
        IDTRIALMSGEND = 7611,
        IDUSAGE = 7612,
    }
}
