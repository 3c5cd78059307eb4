// Stand-in for the engine (EcCore): not the real engine.
// Results of the host's master functions (the Delegate* calls of the view model return int): constants, so
// that int results compare with them.
namespace EcCore
{
    public static class EC_FUNC_RESULT
    {
        public const int EC_FUNC_RESULT_NO_ERROR = 0;

        /// <summary>The function failed (any other value is an error too).</summary>
        public const int EC_FUNC_RESULT_ERROR = 1;
    }
}
