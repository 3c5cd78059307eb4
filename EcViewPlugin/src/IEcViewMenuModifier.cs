/*
 * Declares how plugins list, name and remove menu items.
 */
namespace EcViewPlugin
{
    public interface IEcViewMenuModifier
    {
        object[] GetItems(object menu);
        string GetName(object menu);
        bool Remove(object menu, object menuToRemove);
    }
}
