// Stand-in for the engine (EcCore): not the real engine.
// The ESI description of an MDP module: its type name, ident, class and name (from <Module><Type>, <Name>).
namespace EcCore
{
    public class EcModuleEntry
    {
        /// <summary>Type data of a module (the ESI &lt;Type&gt; element and the module's &lt;Name&gt;).</summary>
        public class EcModuleType
        {
            /// <summary>Module name, e.g. "4 digital inputs".</summary>
            public string Name { get; internal set; }

            /// <summary>Module type, e.g. "EV-M-DI4".</summary>
            public string Type { get; internal set; }

            public string ModuleClass { get; internal set; }

            public uint ModuleIdent { get; internal set; }
        }

        internal EcModuleEntry(EcModuleType moduleType)
        {
            ModuleType = moduleType;
        }

        public EcModuleType ModuleType { get; private set; }
    }
}
