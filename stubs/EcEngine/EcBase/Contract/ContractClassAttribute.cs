// Stand-in for the engine (EcBase.Contract): not the real engine.
// Marks an interface with the class that holds its contracts; nothing reads it at run time.
using System;

namespace EcBase.Contract
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    public class ContractClassAttribute : Attribute
    {
        public ContractClassAttribute(Type typeContainingContracts)
        {
            TypeContainingContracts = typeContainingContracts;
        }

        public Type TypeContainingContracts { get; private set; }
    }
}
