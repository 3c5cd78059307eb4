// Stand-in for the engine (EcResources): not the real engine.
// Only its image type is used (as the type of an error argument, whose value picks a text after
// LogMsg.IMAGE_TYPE_STR_START); the stand-in raises no such error, so the type has no named values.
namespace EcResources
{
    public class EcRadioGroup
    {
        public enum ImageType
        {
        }
    }
}
