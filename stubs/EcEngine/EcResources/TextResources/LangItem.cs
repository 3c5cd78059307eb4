// Stand-in for the engine (EcResources.TextResources, package P1 of shared/gaps/engine.md): not the real engine.
namespace EcResources.TextResources
{
    public enum LangItem
    {
        IDASKUNSAVED,
        IDCONFIGFILE,
        IDEXPIRED,
        IDGOINGEXPIRE,
        IDLOADCFGPROG,
        IDLOADPROJ,
        IDSAVEAS,
        IDTOOSMALLDISPLAY,
        IDTOPOPRINTPROG,
        IDTRIALMSGDATE,
        IDTRIALMSGEND,
        IDUSAGE,
    }
}
