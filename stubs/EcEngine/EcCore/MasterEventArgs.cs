// Stand-in for the engine (EcCore): not the real engine.
// Data of a MasterState notification.
namespace EcCore
{
    public class MasterEventArgs
    {
        /// <summary>True when the master's state (or its error status) changed.</summary>
        public bool ErrorStatus { get; set; }
    }
}
