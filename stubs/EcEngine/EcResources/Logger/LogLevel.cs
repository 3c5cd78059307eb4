// Stand-in for the engine (EcResources.Logger): not the real engine.
// Severity of a log entry. The four levels of the level menu and of plugin messages come first in that
// order (Info 0, Warn 1, Error 2, Alarm 3: MainDialogViewModel.EditingAndMenus.cs builds the menu from
// LOG_LEVEL_STR_START + 0..3, PluginManager casts the plugin's type 0..3); the upper-case names are
// aliases of the same values.
namespace EcResources.Logger
{
    /// <summary>
    /// Severity of a log entry; LogManager passes an entry on when its level is at least the level set.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>Diagnostic detail, passed on only when the level is set to DEBUG.</summary>
        DEBUG = -1,
        Info = 0,
        INFO = Info,
        Warn = 1,
        WARN = Warn,
        Error = 2,
        EError = Error,
        Alarm = 3,
        EFatal = 4,
        /// <summary>Always passed on, whatever level is set.</summary>
        IMPORTANT = 5,
    }
}
