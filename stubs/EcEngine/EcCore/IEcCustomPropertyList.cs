// Stand-in for the engine (EcCore, package P3 of shared/gaps/engine.md): not the real engine.
namespace EcCore
{
    public interface IEcCustomPropertyList
    {
    }
}
