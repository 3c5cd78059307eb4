// Stand-in for the engine (EcCore): not the real engine.
// The process variables of a slave: one per entry of each assigned PDO, with the bit offset the device computes
// for it in the input or output process image (slaves in bus order, PDOs in sync manager order, entries in order;
// a pinned group starts at its configured offset). Custom names and comments are kept per entry and saved.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace EcCore
{
    public class EcSlaveVariables
    {
        #region Nested types

        public class Variable
        {
            internal Variable(EcSlaveVariables parent, string key)
            {
                Parent = parent;
                Key = key;
            }

            internal string Key { get; private set; }

            public EcSlaveVariables Parent { get; private set; }

            public EcSlavePdo.Pdo Pdo { get; internal set; }

            public EcSlavePdo.PdoEntry PdoEntry { get; internal set; }

            /// <summary>True for an output variable (entry of an Rx PDO).</summary>
            public bool IsRxPdo { get; internal set; }

            /// <summary>True for an input variable (entry of a Tx PDO).</summary>
            public bool IsTxPdo
            {
                get { return !IsRxPdo; }
            }

            public bool IsInput
            {
                get { return !IsRxPdo; }
            }

            /// <summary>A gap entry (index 0) that only aligns the following entries.</summary>
            public bool IsAlignmentEntry
            {
                get { return PdoEntry != null && PdoEntry.Index == 0; }
            }

            /// <summary>Bit offset in the process image of its direction.</summary>
            public uint BitOffset { get; internal set; }

            public uint BitSize
            {
                get { return PdoEntry != null ? PdoEntry.BitLen : 0; }
            }

            public string Datatype
            {
                get { return PdoEntry != null ? PdoEntry.Datatype : null; }
            }

            /// <summary>Size in whole bytes.</summary>
            public long? ByteSize()
            {
                return (BitSize + 7) / 8;
            }

            /// <summary>Name set by the user, null when the default name applies.</summary>
            public string CustomName
            {
                get
                {
                    string name;
                    return Parent._NAMES.TryGetValue(Key, out name) ? name : null;
                }
            }

            internal bool HasCompleteCustomName
            {
                get { return Parent._COMPLETE.Contains(Key); }
            }

            public string Name
            {
                get
                {
                    string custom = CustomName;
                    if (custom != null)
                    {
                        return custom;
                    }
                    return PdoEntry != null && !string.IsNullOrEmpty(PdoEntry.Name) ? PdoEntry.Name : "Entry";
                }
            }

            /// <summary>Path in front of the name: "slave.PDO." (empty when a complete name was set).</summary>
            public string Path
            {
                get
                {
                    if (HasCompleteCustomName)
                    {
                        return string.Empty;
                    }
                    return string.Format("{0}.{1}.", Parent.Slave.Name, Pdo != null ? Pdo.Name : string.Empty);
                }
            }

            public string FullName
            {
                get { return Path + Name; }
            }

            public string Comment
            {
                get
                {
                    string comment;
                    return Parent._COMMENTS.TryGetValue(Key, out comment) ? comment : (PdoEntry != null ? PdoEntry.Comment : null);
                }
            }

            public override string ToString()
            {
                return FullName;
            }
        }

        /// <summary>The bits a slave occupies in one process image.</summary>
        internal struct ImageRange
        {
            internal uint BitStart;
            internal uint BitLength;
        }

        #endregion

        #region Fields

        private readonly EcSlave _SLAVE;
        private readonly Dictionary<string, string> _NAMES = new Dictionary<string, string>();
        private readonly HashSet<string> _COMPLETE = new HashSet<string>();
        private readonly Dictionary<string, string> _COMMENTS = new Dictionary<string, string>();
        private List<Variable> n_variables = new List<Variable>();
        private ImageRange n_inRange;
        private ImageRange n_outRange;

        #endregion

        internal EcSlaveVariables(EcSlave slave)
        {
            _SLAVE = slave;
        }

        #region Public

        public EcSlave Slave
        {
            get { return _SLAVE; }
        }

        /// <summary>The variables of the configuration, with their process image offsets.</summary>
        public List<Variable> CfgVariables
        {
            get
            {
                if (_SLAVE.Device != null && !_SLAVE.IsRootSlave && _SLAVE.Device.Slaves.Contains(_SLAVE))
                {
                    _SLAVE.Device.EnsureProcessImage();
                }
                else
                {
                    uint inBits = 0;
                    uint outBits = 0;
                    Rebuild(ref inBits, ref outBits);
                }
                return n_variables;
            }
        }

        /// <summary>The variables in diagnosis mode: the configured ones (the simulated master runs the configuration).</summary>
        public List<Variable> DiagVariables
        {
            get { return CfgVariables; }
        }

        /// <summary>Sets a variable's name; completeName = true takes the name as the whole name, without the path.</summary>
        public void WriteName(Variable variable, string name, bool completeName, bool skipUpdateDependencies)
        {
            if (variable == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(name))
            {
                _NAMES.Remove(variable.Key);
                _COMPLETE.Remove(variable.Key);
            }
            else
            {
                _NAMES[variable.Key] = name;
                if (completeName)
                {
                    _COMPLETE.Add(variable.Key);
                }
                else
                {
                    _COMPLETE.Remove(variable.Key);
                }
            }
            Changed(!skipUpdateDependencies);
        }

        public void WriteComment(Variable variable, string comment)
        {
            if (variable == null)
            {
                return;
            }
            if (comment == null)
            {
                _COMMENTS.Remove(variable.Key);
            }
            else
            {
                _COMMENTS[variable.Key] = comment;
            }
            Changed(true);
        }

        #endregion

        #region Internal

        internal ImageRange GetRange(bool outputs)
        {
            List<Variable> unused = CfgVariables;
            return outputs ? n_outRange : n_inRange;
        }

        /// <summary>Builds the variables from the assigned PDOs, placing them at the given bit offsets (advanced past them).</summary>
        internal void Rebuild(ref uint inBitOffset, ref uint outBitOffset)
        {
            Dictionary<string, Variable> former = n_variables.GroupBy(v => v.Key).ToDictionary(g => g.Key, g => g.First());
            var variables = new List<Variable>();
            n_outRange = Place(true, ref outBitOffset, former, variables);
            n_inRange = Place(false, ref inBitOffset, former, variables);
            n_variables = variables;
        }

        private ImageRange Place(bool rx, ref uint bitOffset, Dictionary<string, Variable> former, List<Variable> variables)
        {
            var range = new ImageRange { BitStart = bitOffset };
            foreach (EcSlavePdo.Pdo pdo in _SLAVE.PdosData.AssignedPdos(rx))
            {
                // An entry is known by its index and subindex; the count of earlier entries with the same ones in
                // the PDO (gaps) tells them apart, so moving an entry within the PDO keeps its name and comment.
                var seen = new Dictionary<string, int>();
                foreach (EcSlavePdo.PdoEntry entry in pdo.PdoEntries)
                {
                    string id = string.Format("{0:X4}:{1}", entry.Index, entry.Subindex ?? 0);
                    int occurrence;
                    seen.TryGetValue(id, out occurrence);
                    seen[id] = occurrence + 1;
                    string key = string.Format("{0}:{1:X4}:{2}:{3}:{4}", rx ? "O" : "I", pdo.Index,
                        pdo.SlotNr.HasValue ? pdo.SlotNr.Value.ToString() : "-", id, occurrence);
                    Variable variable;
                    if (!former.TryGetValue(key, out variable))
                    {
                        variable = new Variable(this, key);
                    }
                    variable.Pdo = pdo;
                    variable.PdoEntry = entry;
                    variable.IsRxPdo = rx;
                    variable.BitOffset = bitOffset;
                    bitOffset += entry.BitLen;
                    variables.Add(variable);
                }
            }
            range.BitLength = bitOffset - range.BitStart;
            return range;
        }

        /// <summary>
        /// Takes the name and comment an ENI gives a variable (import): a name that does not start with the
        /// variable's path is taken as a complete name.
        /// </summary>
        internal void TakeEniName(Variable variable, string fullName, string comment)
        {
            if (!string.IsNullOrEmpty(fullName) && fullName != variable.FullName)
            {
                string path = variable.Path;
                bool complete = path.Length == 0 || fullName.Length <= path.Length || !fullName.StartsWith(path, StringComparison.Ordinal);
                _NAMES[variable.Key] = complete ? fullName : fullName.Substring(path.Length);
                if (complete)
                {
                    _COMPLETE.Add(variable.Key);
                }
                else
                {
                    _COMPLETE.Remove(variable.Key);
                }
            }
            if (comment != null && comment != variable.Comment)
            {
                _COMMENTS[variable.Key] = comment;
            }
        }

        private void Changed(bool notify)
        {
            if (_SLAVE.Device != null)
            {
                _SLAVE.Device.OnConfigurationChanged();
                if (notify)
                {
                    _SLAVE.Device.SendGenericNotification(NotificationCode.CfgUpdateRequest);
                }
            }
        }

        /// <summary>Writes the custom names and comments (project file).</summary>
        internal void Save(XElement slaveElement)
        {
            if (_NAMES.Count == 0 && _COMMENTS.Count == 0)
            {
                return;
            }
            var element = new XElement("Variables");
            foreach (string key in _NAMES.Keys.Union(_COMMENTS.Keys).OrderBy(k => k, StringComparer.Ordinal))
            {
                var variable = new XElement("Variable", new XAttribute("Key", key));
                string value;
                if (_NAMES.TryGetValue(key, out value))
                {
                    variable.Add(new XAttribute("Name", value));
                    if (_COMPLETE.Contains(key))
                    {
                        variable.Add(new XAttribute("Complete", "1"));
                    }
                }
                if (_COMMENTS.TryGetValue(key, out value))
                {
                    variable.Add(new XAttribute("Comment", value));
                }
                element.Add(variable);
            }
            slaveElement.Add(element);
        }

        internal void Load(XElement slaveElement)
        {
            _NAMES.Clear();
            _COMPLETE.Clear();
            _COMMENTS.Clear();
            foreach (XElement variable in EcXmlHelper.All(EcXmlHelper.First(slaveElement, "Variables"), "Variable"))
            {
                string key = EcXmlHelper.Attr(variable, "Key");
                if (key == null)
                {
                    continue;
                }
                string name = EcXmlHelper.Attr(variable, "Name");
                if (name != null)
                {
                    _NAMES[key] = name;
                    if (EcXmlHelper.ParseBool(EcXmlHelper.Attr(variable, "Complete")))
                    {
                        _COMPLETE.Add(key);
                    }
                }
                string comment = EcXmlHelper.Attr(variable, "Comment");
                if (comment != null)
                {
                    _COMMENTS[key] = comment;
                }
            }
        }

        #endregion
    }
}
