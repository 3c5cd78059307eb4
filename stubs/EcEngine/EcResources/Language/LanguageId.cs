// Stand-in for the engine (EcResources.Language): not the real engine.
// Text ids (int constants: the program assigns them to int LanguageId properties and indexes
// EcLanguageManager with them), numbered by the stand-in from 7401.
namespace EcResources.Language
{
    /// <summary>
    /// Text ids of the tree and its context menus.
    /// </summary>
    public static class LanguageId
    {
        public const int L_CONTEXTMENU_COPY_MODULE = 7401;
        public const int L_CONTEXTMENU_CUT_MODULE = 7402;
        public const int L_CONTEXTMENU_PASTE_APPEND = 7403;
        public const int L_CONTEXTMENU_PASTE_INSERT = 7404;
        public const int L_CONTEXTMENU_SLAVE_APPEND_MODULE = 7405;
        public const int L_CONTEXTMENU_SLAVE_ASSIGN_SLOT = 7406;
        public const int L_CONTEXTMENU_SLAVE_INSERT_MODULE = 7407;
        public const int L_CONTEXTMENU_SLAVE_REMOVE_MODULE = 7408;
        public const int L_MAIN_WND_PROJECT = 7409;
        public const int L_PROPERTIES_DESCRIPTION = 7410;
        public const int L_PROPERTIES_TYPE = 7411;
        public const int L_PROPERTIES_VENDOR = 7412;
        public const int L_TREENODE_MODULE = 7413;
    }
}
