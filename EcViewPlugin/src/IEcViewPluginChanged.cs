/*
 * Declares the host callbacks that plugin base classes forward to when a host is set.
 */
namespace EcViewPlugin
{
    public interface IEcViewPluginChanged
    {
        void SendPluginNotification(object data, string msg);
        string LoadString(int langId);
        string[][] GetProcessImage(EcViewPluginTopologyControl.Device device, bool inputImage);
        object ExecuteCmd(EcCmd cmd, object[] data);
    }
}
