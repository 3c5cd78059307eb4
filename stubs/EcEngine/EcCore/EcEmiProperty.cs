// Stand-in for the engine (EcCore): not the real engine.
// One property of a master-unit (EMI) group: a string value with its data type, description,
// visibility and lock flag, plus optional named flags (EObject) read by GetAsBoolean.
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace EcCore
{
    public class EcEmiProperty
    {
        #region Types

        public enum EDataType
        {
            Boolean,
            Integer,
            Number,
            String,
        }

        /// <summary>
        /// The part of a property GetAsBoolean reads: its value, or one of the flags an EMI file may
        /// give a property as attributes of the same name (a flag that is not given falls back to the value).
        /// </summary>
        public enum EObject
        {
            Value,
            Custom,
            DeviceItem,
            Selection,
            SupportUpDownloadMode,
        }

        #endregion

        #region Fields

        private readonly Dictionary<EObject, string> _FLAGS = new Dictionary<EObject, string>();

        #endregion

        #region Constructors

        public EcEmiProperty(EcEmiGroup group)
        {
            Group = group;
            Name = string.Empty;
            Value = string.Empty;
            Description = string.Empty;
            DataType = EDataType.String;
            Visible = true;
        }

        internal EcEmiProperty(EcEmiGroup group, string name, EDataType dataType, string value)
            : this(group)
        {
            Name = name;
            DataType = dataType;
            Value = value;
        }

        #endregion

        #region Properties

        internal EcEmiGroup Group { get; private set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public EDataType DataType { get; set; }

        public string Description { get; set; }

        public bool Visible { get; set; }

        public bool Fixed { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the value (or the named flag) as a boolean: "true"/"false", "1"/"0", "yes"/"no";
        /// anything else is false.
        /// </summary>
        public bool GetAsBoolean(EObject part)
        {
            string text;
            if (part == EObject.Value || !_FLAGS.TryGetValue(part, out text))
            {
                text = Value;
            }
            return ParseBoolean(text);
        }

        internal static bool ParseBoolean(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            text = text.Trim();
            bool result;
            if (bool.TryParse(text, out result))
            {
                return result;
            }
            long number;
            if (long.TryParse(text, out number))
            {
                return number != 0;
            }
            return text.Equals("yes", StringComparison.OrdinalIgnoreCase)
                || text.Equals("on", StringComparison.OrdinalIgnoreCase);
        }

        internal EcEmiProperty Copy(EcEmiGroup group)
        {
            var copy = new EcEmiProperty(group, Name, DataType, Value)
            {
                Description = Description,
                Visible = Visible,
                Fixed = Fixed,
            };
            foreach (var flag in _FLAGS)
            {
                copy._FLAGS[flag.Key] = flag.Value;
            }
            return copy;
        }

        internal XElement ToXml()
        {
            var element = new XElement("Property",
                new XAttribute("Name", Name ?? string.Empty),
                new XAttribute("DataType", DataType.ToString()),
                new XAttribute("Visible", Visible),
                new XAttribute("Fixed", Fixed));
            if (!string.IsNullOrEmpty(Description))
            {
                element.Add(new XAttribute("Description", Description));
            }
            foreach (var flag in _FLAGS)
            {
                element.Add(new XAttribute(flag.Key.ToString(), flag.Value));
            }
            element.Value = Value ?? string.Empty;
            return element;
        }

        internal void FromXml(XElement element)
        {
            Name = (string)element.Attribute("Name") ?? Name;
            DataType = EcEmiManagerHelper.Parse(DataType, (string)element.Attribute("DataType"));
            Description = (string)element.Attribute("Description") ?? Description;
            Visible = element.Attribute("Visible") != null ? ParseBoolean((string)element.Attribute("Visible")) : Visible;
            Fixed = element.Attribute("Fixed") != null ? ParseBoolean((string)element.Attribute("Fixed")) : Fixed;
            Value = element.Value;
            foreach (EObject part in Enum.GetValues(typeof(EObject)))
            {
                var attribute = element.Attribute(part.ToString());
                if (part != EObject.Value && attribute != null)
                {
                    _FLAGS[part] = attribute.Value;
                }
            }
        }

        #endregion
    }
}
