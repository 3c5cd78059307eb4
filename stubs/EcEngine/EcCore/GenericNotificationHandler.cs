// Stand-in for the engine (EcCore, package P2 of shared/gaps/engine.md): not the real engine.
// Notifications a device sends to the views (code, optional data and message texts).
namespace EcCore
{
    public delegate void GenericNotificationHandler(NotificationCode code, object data, string[] msgs);
}
