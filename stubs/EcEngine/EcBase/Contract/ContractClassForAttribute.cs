// Stand-in for the engine (EcBase.Contract, package P1 of shared/gaps/engine.md): not the real engine.
namespace EcBase.Contract
{
    public class ContractClassForAttribute : System.Attribute
    {
    }
}
