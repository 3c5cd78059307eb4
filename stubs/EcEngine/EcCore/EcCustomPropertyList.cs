// Stand-in for the engine (EcCore): not the real engine.
// Custom properties of a device or slave in memory. The helpers give the properties of a variable or MDP slot
// as a view on the owner's list (keys with a prefix). Saved in the project file as <CustomProperties>.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace EcCore
{
    public class EcCustomPropertyList : IEcCustomPropertyList
    {
        #region Helper view

        /// <summary>The properties of one variable or slot: the owner's keys that start with a prefix.</summary>
        private class PrefixedList : IEcCustomPropertyList
        {
            private readonly EcCustomPropertyList _OWNER;
            private readonly string _PREFIX;

            internal PrefixedList(EcCustomPropertyList owner, string prefix)
            {
                _OWNER = owner;
                _PREFIX = prefix;
            }

            public string[] Keys
            {
                get
                {
                    return _OWNER._VALUES.Keys.Where(k => k.StartsWith(_PREFIX, StringComparison.Ordinal) && k.IndexOf(_SEPARATOR, _PREFIX.Length) < 0)
                        .Select(k => k.Substring(_PREFIX.Length)).ToArray();
                }
            }

            public string this[string key]
            {
                get { return _OWNER.Get(_PREFIX + key); }
                set { _OWNER.Set(_PREFIX + key, value); }
            }

            public bool ContainsKey(string key)
            {
                return _OWNER._VALUES.ContainsKey(_PREFIX + key);
            }

            public int CountAll()
            {
                return _OWNER._VALUES.Keys.Count(k => k.StartsWith(_PREFIX, StringComparison.Ordinal));
            }

            public void ClearAll()
            {
                foreach (string key in _OWNER._VALUES.Keys.Where(k => k.StartsWith(_PREFIX, StringComparison.Ordinal)).ToList())
                {
                    _OWNER._VALUES.Remove(key);
                }
            }
        }

        #endregion

        private const char _SEPARATOR = '\u241F';
        private readonly SortedDictionary<string, string> _VALUES = new SortedDictionary<string, string>(StringComparer.Ordinal);

        #region Helpers

        /// <summary>The properties of a variable, kept in the slave's list.</summary>
        public static IEcCustomPropertyList CreateVariablesHelper(EcCustomPropertyList slaveProperties, EcSlaveVariables.Variable variable)
        {
            return new PrefixedList(slaveProperties, "V" + _SEPARATOR + variable.Key + _SEPARATOR);
        }

        /// <summary>The properties of a variable, kept in the device's list (older configurations).</summary>
        public static IEcCustomPropertyList CreateDeviceVariablesHelper(EcDevice device, EcSlaveVariables.Variable variable)
        {
            return new PrefixedList(device.CustomProperties,
                "V" + _SEPARATOR + EcXmlHelper.Dec(variable.Parent.Slave.Address) + ":" + variable.Key + _SEPARATOR);
        }

        /// <summary>The properties of an MDP slot, kept in the slave's list.</summary>
        public static IEcCustomPropertyList CreateMdpSlavesHelper(EcCustomPropertyList slaveProperties, uint slotNr)
        {
            return new PrefixedList(slaveProperties, "S" + _SEPARATOR + EcXmlHelper.Dec(slotNr) + _SEPARATOR);
        }

        #endregion

        #region IEcCustomPropertyList

        /// <summary>The list's own keys (not those of the helpers).</summary>
        public string[] Keys
        {
            get { return _VALUES.Keys.Where(k => k.IndexOf(_SEPARATOR) < 0).ToArray(); }
        }

        public string this[string key]
        {
            get { return Get(key); }
            set { Set(key, value); }
        }

        public bool ContainsKey(string key)
        {
            return key != null && _VALUES.ContainsKey(key);
        }

        public int CountAll()
        {
            return _VALUES.Count;
        }

        public void ClearAll()
        {
            _VALUES.Clear();
        }

        #endregion

        #region Internal

        private string Get(string key)
        {
            string value;
            return key != null && _VALUES.TryGetValue(key, out value) ? value : null;
        }

        private void Set(string key, string value)
        {
            if (key == null)
            {
                return;
            }
            if (value == null)
            {
                _VALUES.Remove(key);
            }
            else
            {
                _VALUES[key] = value;
            }
        }

        internal void Save(XElement owner)
        {
            if (_VALUES.Count == 0)
            {
                return;
            }
            owner.Add(new XElement("CustomProperties", _VALUES.Select(kv => new XElement("Property",
                new XAttribute("Key", kv.Key), new XAttribute("Value", kv.Value)))));
        }

        internal void Load(XElement owner)
        {
            _VALUES.Clear();
            foreach (XElement p in EcXmlHelper.All(EcXmlHelper.First(owner, "CustomProperties"), "Property"))
            {
                string key = EcXmlHelper.Attr(p, "Key");
                if (key != null)
                {
                    _VALUES[key] = EcXmlHelper.Attr(p, "Value") ?? string.Empty;
                }
            }
        }

        #endregion
    }
}
