// Stand-in for the engine (EcResources): not the real engine.
// Text ids (int constants, used as LangMan[LangRes.x]), numbered by the stand-in from 7301.
namespace EcResources
{
    /// <summary>
    /// Text ids of the expert settings page.
    /// </summary>
    public static class LangRes
    {
        public const int Cmd_MainExpert_Info_Applied = 7301;
        public const int Cnc_38 = 7302;
    }
}
