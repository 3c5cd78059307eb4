// Stand-in for the engine (EcCore): not the real engine.
// Notifications a device sends to the views (code, optional data and message texts).
namespace EcCore
{
    public delegate void GenericNotificationHandler(NotificationCode code, object data, string[] msgs);
}
