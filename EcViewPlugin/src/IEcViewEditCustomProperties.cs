/*
 * Declares the host's editable view of one custom-property entry. Per the IsCustomPropertyOf
 * queries, the entry belongs to a device, slave, MDP slot or variable, and it exposes that
 * variable's names, comment and string key/value properties.
 */
namespace EcViewPlugin
{
    public interface IEcViewEditCustomProperties
    {
        bool IsCustomPropertyOfDevice();
        bool IsCustomPropertyOfSlave();
        bool IsCustomPropertyOfMdpSlot();
        bool IsCustomPropertyOfVariable();
        bool IsAlignmentEntry();

        string GetSlaveName();
        string GetSlotName();

        string GetVariablePath();
        string GetVariableName();
        string GetVariableCustomName();
        string GetVariableDefaultName();
        /// <summary>
        /// When the optional flag is omitted it is false.
        /// </summary>
        void SetVariableCustomName(string variableName, bool skipUpdateDependencies = false);
        string GetVariableComment();
        void SetVariableComment(string variableComment);

        bool ContainsCustomPropertyKey(string id);
        string[] GetCustomPropertiesKeys();
        string GetCustomProperty(string key);
        /// <summary>
        /// Keys and values are both plain strings.
        /// </summary>
        void SetCustomProperty(string key, string val);

        void OnPropertyChanged(string propertyName);
    }
}
