// Stand-in for the engine (EcBase): not the real engine.
// Error states of a device configuration (set by the dependency checks and plugins), kept as flags in memory.
namespace EcBase
{
    public class EcBaseConfigDeviceErrorStates
    {
        [System.Flags]
        public enum EErrorState
        {
            NoError = 0,
            Plugin = 1,
        }

        private EErrorState n_states;

        /// <summary>All error states that are set.</summary>
        public EErrorState Get()
        {
            return n_states;
        }

        public bool IsSet(EErrorState state)
        {
            return (n_states & state) == state && state != EErrorState.NoError;
        }

        public void Set(EErrorState state)
        {
            n_states |= state;
        }

        public void Reset(EErrorState state)
        {
            n_states &= ~state;
        }
    }
}
