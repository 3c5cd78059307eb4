// Stand-in for the engine (EcCore): not the real engine.
// Text of an ENI-engine error (the name is spelt as the program spells it).
namespace EcCore
{
    public static class EcEniEngineErrorelper
    {
        /// <summary>The error's name (it holds no format placeholders, so formatting it with any arguments is safe).</summary>
        public static string GetName(EcEniEngineError error)
        {
            return error.ToString();
        }
    }
}
