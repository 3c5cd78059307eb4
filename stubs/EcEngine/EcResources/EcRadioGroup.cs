// Stand-in for the engine (EcResources, package P1 of shared/gaps/engine.md): not the real engine.
namespace EcResources
{
    public class EcRadioGroup
    {
        public enum ImageType
        {
        }
    }
}
