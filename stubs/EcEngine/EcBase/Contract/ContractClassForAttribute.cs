// Stand-in for the engine (EcBase.Contract): not the real engine.
// Marks a contract class with the interface it holds the contracts of; nothing reads it at run time.
using System;

namespace EcBase.Contract
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class ContractClassForAttribute : Attribute
    {
        public ContractClassForAttribute(Type typeContractsAreFor)
        {
            TypeContractsAreFor = typeContractsAreFor;
        }

        public Type TypeContractsAreFor { get; private set; }
    }
}
