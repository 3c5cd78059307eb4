/*
 * Maps a view model type to the window type DialogService should create for it; the abstract
 * contract class only returns null.
 */
using System;

using EcBase.Contract;

namespace EcViewModel.DialogService
{
    [ContractClass(typeof(IWindowViewModelMappingsContract))]
    public interface IWindowViewModelMappings
    {
        /// <summary>
        /// DialogService passes the result straight to Activator.CreateInstance, so it must be a
        /// Window type with a parameterless constructor.
        /// </summary>
        Type GetWindowTypeFromViewModelType(Type viewModelType);
    }

    [ContractClassFor(typeof(IWindowViewModelMappings))]
    public abstract class IWindowViewModelMappingsContract : IWindowViewModelMappings
    {
        public Type GetWindowTypeFromViewModelType(Type viewModelType)
        {
            return default(Type);
        }
    }
}
