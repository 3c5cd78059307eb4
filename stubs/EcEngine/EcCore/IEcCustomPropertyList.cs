// Stand-in for the engine (EcCore): not the real engine.
// Custom properties (key/value strings) that plugins attach to a device, slave, MDP slot or variable.
namespace EcCore
{
    public interface IEcCustomPropertyList
    {
        string[] Keys { get; }

        /// <summary>The value of the key, null when not set; setting null removes the key.</summary>
        string this[string key] { get; set; }

        bool ContainsKey(string key);

        /// <summary>Number of properties, those of the helpers (variables, slots) included.</summary>
        int CountAll();

        /// <summary>Removes all properties, those of the helpers included.</summary>
        void ClearAll();
    }
}
