// Stand-in for the engine (EcCore, package P3 of shared/gaps/engine.md): not the real engine.
namespace EcCore
{
    public class EcSlaveSettings
    {
        public enum CheckType
        {
            Disabled,
            ECheckAll,
            ECheckMajorOnly,
            ECheckMinorOnly,
            ECheckOff,
            Enabled_Equal,
            Enabled_GreaterEqual,
            Enabled_LesserEqual,
        }
    }
}
