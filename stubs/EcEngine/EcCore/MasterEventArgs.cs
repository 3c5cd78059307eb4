// Stand-in for the engine (EcCore, package P2 of shared/gaps/engine.md): not the real engine.
// Data of a MasterState notification.
namespace EcCore
{
    public class MasterEventArgs
    {
        /// <summary>True when the master's state (or its error status) changed.</summary>
        public bool ErrorStatus { get; set; }
    }
}
