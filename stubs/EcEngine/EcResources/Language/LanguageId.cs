// Stand-in for the engine (EcResources.Language, package P1 of shared/gaps/engine.md): not the real engine.
namespace EcResources.Language
{
    public enum LanguageId
    {
        L_CONTEXTMENU_COPY_MODULE,
        L_CONTEXTMENU_CUT_MODULE,
        L_CONTEXTMENU_PASTE_APPEND,
        L_CONTEXTMENU_PASTE_INSERT,
        L_CONTEXTMENU_SLAVE_APPEND_MODULE,
        L_CONTEXTMENU_SLAVE_ASSIGN_SLOT,
        L_CONTEXTMENU_SLAVE_INSERT_MODULE,
        L_CONTEXTMENU_SLAVE_REMOVE_MODULE,
        L_MAIN_WND_PROJECT,
        L_PROPERTIES_DESCRIPTION,
        L_PROPERTIES_TYPE,
        L_PROPERTIES_VENDOR,
        L_TREENODE_MODULE,
    }
}
