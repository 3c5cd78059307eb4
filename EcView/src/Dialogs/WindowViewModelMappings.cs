/*
 * Maps each dialog view-model type to the window type that shows it, through
 * IWindowViewModelMappings, so a dialog service can pick the window for a given view model. The
 * table is filled once in the constructor and only read afterwards.
 */
using System;
using System.Collections.Generic;
using EcViewModel.DialogService;
using EcViewModel.DialogsVM;

namespace EcView.Dialogs
{
    public class WindowViewModelMappings : IWindowViewModelMappings
    {
        /// <summary>
        /// Keys are view-model types and values are window types; lookups use exact Type equality,
        /// so a subclass of a listed view model has no entry of its own.
        /// </summary>
        private readonly IDictionary<Type, Type> _MAPPINGS;

        public WindowViewModelMappings()
        {
            _MAPPINGS = new Dictionary<Type, Type>
            {
                { typeof(SlaveSelectDialogViewModel), typeof(SlaveSelectDialog) },
                { typeof(GroupSelectDialogViewModel), typeof(GroupSelectDialog) },
                { typeof(PdoEditDialogViewModel), typeof(PdoEditDialog) },
                { typeof(PdoEntryEditDialogViewModel), typeof(PdoEntryEditDialog) },
                { typeof(AboutDialogViewModel), typeof(AboutDialog) },
                { typeof(ProgressDialogViewModel), typeof(ProgressDialog) },
                { typeof(EditEsiFilesDialogViewModel), typeof(EditEsiFilesDialog) },
                { typeof(EditEmiFilesDialogViewModel), typeof(EditEmiFilesDialog)},
                { typeof(EditEmiGroupDialogViewModel), typeof(EditEmiGroupDialog) },
                { typeof(MasterDiffDialogViewModel), typeof(MasterDiffDialog) },
                { typeof(DeleteDialogViewModel), typeof(DeleteDialog) },
                { typeof(SelectMasterUnitDialogViewModel), typeof(SelectMasterUnitDialog) },
                { typeof(InitCmdEditDialogViewModel), typeof(InitCmdEditDialog) },
                { typeof(VariableEditDialogViewModel), typeof(VariableEditDialog) },
                { typeof(ExportVariablesDialogViewModel), typeof(ExportVariablesDialog) },
                { typeof(EoeEndpointDialogViewModel), typeof(EoeEndpointDialog) },
                { typeof(SettingPimDialogViewModel), typeof(SettingPimDialog) }
            };
        }

        public Type GetWindowTypeFromViewModelType(Type viewModelType)
        {
            // A null type gives null, but a non-null type missing from the table makes the
            // dictionary indexer throw KeyNotFoundException instead of returning null.
            return viewModelType != null ? _MAPPINGS[viewModelType] : null;
        }
    }
}
