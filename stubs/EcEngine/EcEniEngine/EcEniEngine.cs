// Stand-in for the engine (EcEniEngine): not the real engine.
// The licence restrictions of the ENI engine. The stand-in is not licensed and has none.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EcEniEngine
{
    public static class EcEniEngine
    {
        #region Types

        public class Restriction
        {
            public enum EType
            {
                ConfigExpire,
            }

            public Restriction(EType type, object data)
            {
                Type = type;
                Data = data;
            }

            public EType Type { get; private set; }

            /// <summary>The restriction's argument (for ConfigExpire the DateTime the configuration expires).</summary>
            public object Data { get; private set; }
        }

        #endregion

        #region Properties

        private static readonly ReadOnlyCollection<Restriction> _RESTRICTIONS =
            new ReadOnlyCollection<Restriction>(new List<Restriction>());

        /// <summary>The restrictions in force: none in the stand-in.</summary>
        public static ReadOnlyCollection<Restriction> Restrictions
        {
            get { return _RESTRICTIONS; }
        }

        #endregion
    }
}
