// Stand-in for the engine (EcResources.Language, package P1 of shared/gaps/engine.md): not the real engine.
namespace EcResources.Language
{
    public class EcLanguageTextItem
    {
    }
}
