// Stand-in for the engine (EcCore): not the real engine.
// A property group of a master-unit (EMI) file: named properties with the group's visibility and lock flag.
using System.Collections.Generic;
using System.Xml.Linq;

namespace EcCore
{
    public class EcEmiGroup
    {
        #region Constructors

        internal EcEmiGroup(string name)
        {
            Name = name;
            Visible = true;
            Properties = new Dictionary<string, EcEmiProperty>();
        }

        #endregion

        #region Properties

        /// <summary>Name of the group in the EMI file (Master, LocalSystem, RemoteSystem, DC, Features, Params).</summary>
        internal string Name { get; private set; }

        public bool Visible { get; set; }

        public bool Fixed { get; set; }

        public Dictionary<string, EcEmiProperty> Properties { get; private set; }

        /// <summary>
        /// The property of that name; a name the group does not have yet is added as an empty string property,
        /// so that a master unit file of an older layout still answers every name.
        /// </summary>
        public EcEmiProperty this[string name]
        {
            get
            {
                EcEmiProperty property;
                if (!Properties.TryGetValue(name, out property))
                {
                    property = new EcEmiProperty(this, name, EcEmiProperty.EDataType.String, string.Empty);
                    Properties[name] = property;
                }
                return property;
            }
        }

        #endregion

        #region Methods

        public void AddProperty(string name, EcEmiProperty property)
        {
            if (string.IsNullOrEmpty(property.Name))
            {
                property.Name = name;
            }
            Properties[name] = property;
        }

        internal void Define(string name, EcEmiProperty.EDataType dataType, string value)
        {
            Properties[name] = new EcEmiProperty(this, name, dataType, value);
        }

        internal void CopyFrom(EcEmiGroup other)
        {
            Visible = other.Visible;
            Fixed = other.Fixed;
            Properties.Clear();
            foreach (var property in other.Properties)
            {
                Properties[property.Key] = property.Value.Copy(this);
            }
        }

        internal XElement ToXml()
        {
            var element = new XElement("Group",
                new XAttribute("Name", Name),
                new XAttribute("Visible", Visible),
                new XAttribute("Fixed", Fixed));
            foreach (var property in Properties)
            {
                var xml = property.Value.ToXml();
                xml.SetAttributeValue("Name", property.Key);
                element.Add(xml);
            }
            return element;
        }

        internal void FromXml(XElement element)
        {
            if (element.Attribute("Visible") != null)
            {
                Visible = EcEmiProperty.ParseBoolean((string)element.Attribute("Visible"));
            }
            if (element.Attribute("Fixed") != null)
            {
                Fixed = EcEmiProperty.ParseBoolean((string)element.Attribute("Fixed"));
            }
            foreach (var xml in element.Elements("Property"))
            {
                var name = (string)xml.Attribute("Name");
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                this[name].FromXml(xml);
            }
        }

        #endregion
    }
}
