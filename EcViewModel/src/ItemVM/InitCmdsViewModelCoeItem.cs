/*
 * Carries out the list operations for each protocol's rows. The CoE row edits commands through a
 * modal dialog. EditItem copies the command into a dialog view model, shows it, and writes the
 * fields back into the command only on OK, after which the slave's CoE data is told to add or edit
 * it. Return and UpdateValueToWrite commit an inline value change without the dialog. The SoE, EoE
 * and AoE rows reject every operation, so their commands can only be viewed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using EcCore;

using EcViewModel.DialogsVM;
using EcViewModel.DialogService;

namespace EcViewModel.ItemVM
{
    public class InitCmdsViewModelCoeItem : InitCmdsViewModelItem
    {
        public ReadOnlyCollection<EcSlaveCoe.InitCmd> InfoCommands { get; set; }
        /// <summary>
        /// Dialog view model prepared by Update for this row's command; it backs the inline value
        /// editor, its enum choices and DataAsString. It is null for rows created by CreateNew.
        /// </summary>
        public InitCmdEditDialogViewModel InitCmdToWrite { get; set; }

        public override string DataAsString
        {
            get
            {
                // Prefers the dialog view model's text, falling back to the raw Data string when
                // there is no dialog model or it has no text.
                return (InitCmdToWrite != null && InitCmdToWrite.DataAsString != null) ? InitCmdToWrite.DataAsString : Data;
            }
        }

        public override IEnumerable EnumValues
        {
            get { return InitCmdToWrite != null ? InitCmdToWrite.InitCmdEnumValues : null; }
        }

        public override bool CanChangeValueToWrite
        {
            get
            {
                // Inline changes need CanEdit, a dialog view model, and a CoE command that already
                // has data; a command stored without a value cannot gain one here.
                if (CanEdit && InitCmdToWrite != null)
                {
                    var cmd = InitCmdObject as EcSlaveCoe.InitCmd;
                    if (cmd != null)
                    {
                        return cmd.Data != null;
                    }
                }

                return false;
            }
        }

        object n_valueToWrite;
        public override object ValueToWrite
        {
            get
            {
                return n_valueToWrite;
            }
            set
            {
                // Compared by reference, so a new boxed value equal to the old one is still
                // stored.
                if (n_valueToWrite == value) return;
                n_valueToWrite = value;
            }
        }

        public void New(object itemToCopy)
        {
            // A new command starts empty. When itemToCopy is a CoE command, its index, subindex,
            // data, comment, transitions and complete-access flag are taken over; any other object
            // is ignored.
            var cmd = new EcSlaveCoe.InitCmd();

            if (itemToCopy != null)
            {
                var copy = itemToCopy as EcSlaveCoe.InitCmd;
                if (copy != null)
                {
                    cmd.Index = copy.Index;
                    cmd.SubIndex = copy.SubIndex;

                    cmd.Data = copy.Data;
                    cmd.Comment = copy.Comment;
                    cmd.Transition.Clear();
                    // Transitions are copied entry by entry into the new command's own list.
                    foreach (var transition in copy.Transition) cmd.Transition.Add(transition);
                    cmd.CompleteAccess = copy.CompleteAccess;
                }
            }

            // A copy opens the dialog in edit mode, so it skips the P-to-S default and records the
            // source's index as the last modified one. The command is stored only on OK and when
            // AddInitCmd accepts it, and only then is the list rebuilt.
            if (EditItem(cmd, itemToCopy != null))
            {
                if (Parent.Slave.CoeData.AddInitCmd(cmd))
                {
                    Parent.Update();
                }
            }
        }

        /*********************************************************************
        ***************** INITIALIZATION COMMAND PROTOCOL IMPEMENTATION ******
        *********************************************************************/

        protected override bool EditItem(object initCmdObject)
        {
            // Marks the action as an update before handing the changed command to the slave data.
            // The result reports whether EditInitCmd accepted it; a non-CoE object or a cancelled
            // dialog yields false.
            var cmd = initCmdObject as EcSlaveCoe.InitCmd;
            if (cmd != null)
            {
                if (EditItem(cmd, true))
                {
                    Parent.ListSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EUpdatedItem;
                    return Parent.Slave.CoeData.EditInitCmd(cmd);
                }
            }

            return false;
        }

        bool EditItem(EcSlaveCoe.InitCmd coeObject, bool editMode)
        {
            // Every field is copied into the dialog view model, so the command itself stays
            // unchanged until the dialog closes with OK. Validate is set only for commands with
            // Ccs 0x02 that already carry data.
            var initCmdToWrite = new InitCmdEditDialogViewModel(Parent, coeObject, coeObject.Ccs == 0x02)
            {
                Index = coeObject.Index,
                SubIndex = coeObject.SubIndex,
                Comment = coeObject.Comment,
                CompleteAccess = coeObject.CompleteAccess,

                InitCmdValueAsString = EcSlaveCoe.OdTypeHelper.ConvertByteArrayToString(coeObject.Data),

                TransitionItoP = coeObject.Transition.Any(transitionType => transitionType == EcSlaveInitCmd.ETransition.EIToP),
                TransitionPtoS = coeObject.Transition.Any(transitionType => transitionType == EcSlaveInitCmd.ETransition.EPToS),
                TransitionStoO = coeObject.Transition.Any(transitionType => transitionType == EcSlaveInitCmd.ETransition.ESToO),
                TransitionStoP = coeObject.Transition.Any(transitionType => transitionType == EcSlaveInitCmd.ETransition.ESToP),
                TransitionOtoS = coeObject.Transition.Any(transitionType => transitionType == EcSlaveInitCmd.ETransition.EOToS),

                Validate = coeObject.Ccs == 0x02 && coeObject.Data != null,
                EditMode = editMode
            };
            // Ccs 0x02 selects the first access mode and any other value selects the second. On OK
            // the reverse mapping writes 0x02 or 0x01, so any other Ccs value comes back as 0x01.
            initCmdToWrite.SelectedAccessMode = (coeObject.Ccs == 0x02) ? initCmdToWrite.AccessMode[0] : initCmdToWrite.AccessMode[1];

            if (!editMode)
            {
                initCmdToWrite.TransitionPtoS = true;
            }

            if (editMode)
            {
                // An existing command makes the dialog preselect its own object entry; for a fresh
                // command, the entry from the previous edit is reused.
                Parent.LastModifiedIndex = coeObject.Index;
                Parent.LastModifiedSubIndex = coeObject.SubIndex;
            }

            // Index 0 counts as nothing remembered, so no entry is preselected.
            if (Parent.LastModifiedIndex > 0)
            {
                initCmdToWrite.PreSelectItem(Parent.LastModifiedIndex, Parent.LastModifiedSubIndex);
            }

            DialogService.ServiceLocator.Resolve<IDialogService>().ShowDialog(Parent.MainVm, initCmdToWrite);

            // Any result other than OK leaves the command untouched.
            if (initCmdToWrite.DialogResult != DialogService.DialogResult.EOk)
                return false;

            // When the value field is disabled, the command is stored without data (null).
            coeObject.Data = initCmdToWrite.IsValueEnabled ? EcSlaveCoe.OdTypeHelper.ConvertStringToByteArray(initCmdToWrite.InitCmdValueAsString) : null;
            coeObject.Index = initCmdToWrite.Index;
            coeObject.SubIndex = initCmdToWrite.SubIndex;
            coeObject.Comment = initCmdToWrite.Comment;
            coeObject.CompleteAccess = initCmdToWrite.CompleteAccess;

            // Transitions are rebuilt in the fixed order EIToP, EPToS, ESToO, ESToP, EOToS,
            // whatever order the command held before.
            coeObject.Transition.Clear();
            if (initCmdToWrite.TransitionItoP) coeObject.Transition.Add(EcSlaveInitCmd.ETransition.EIToP);
            if (initCmdToWrite.TransitionPtoS) coeObject.Transition.Add(EcSlaveInitCmd.ETransition.EPToS);
            if (initCmdToWrite.TransitionStoO) coeObject.Transition.Add(EcSlaveInitCmd.ETransition.ESToO);
            if (initCmdToWrite.TransitionStoP) coeObject.Transition.Add(EcSlaveInitCmd.ETransition.ESToP);
            if (initCmdToWrite.TransitionOtoS) coeObject.Transition.Add(EcSlaveInitCmd.ETransition.EOToS);

            coeObject.Ccs = initCmdToWrite.SelectedAccessMode == initCmdToWrite.AccessMode[0] ? 0x02u : 0x01u;

            Parent.LastModifiedIndex = coeObject.Index;
            Parent.LastModifiedSubIndex = coeObject.SubIndex;

            return true;
        }

        protected override bool DeleteItem(object initCmdObject)
        {
            // Each of these operations rejects non-CoE objects and returns whatever the slave's
            // CoE data reports.
            var cmd = initCmdObject as EcSlaveCoe.InitCmd;
            if (cmd == null) return false;

            return Parent.Slave.CoeData.RemoveInitCmd(cmd);
        }

        protected override bool MoveItem(object initCmdObject, int step)
        {
            var cmd = initCmdObject as EcSlaveCoe.InitCmd;
            if (cmd == null) return false;

            return Parent.Slave.CoeData.MoveInitCmd(cmd, step);
        }

        protected override bool CanMoveItem(object initCmdObject, int step)
        {
            var cmd = initCmdObject as EcSlaveCoe.InitCmd;
            if (cmd == null) return false;

            return Parent.Slave.CoeData.CanMoveInitCmd(cmd, step);
        }

        protected override void Return()
        {
            // Rows without a dialog view model have nothing to commit.
            if (InitCmdToWrite == null) return;
            // The value is pushed into the dialog view model first so that its string form can be
            // converted to bytes and stored. ValueToWrite is then read back from the dialog model,
            // taking whatever form that model gives the value.
            InitCmdToWrite.InitCmdValue = ValueToWrite;

            var coeObject = InitCmdObject as EcSlaveCoe.InitCmd;
            if (coeObject != null)
            {
                coeObject.Data = EcSlaveCoe.OdTypeHelper.ConvertStringToByteArray(InitCmdToWrite.InitCmdValueAsString);
                Parent.ListSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EUpdatedItem;
                Parent.Slave.CoeData.EditInitCmd(coeObject);
                ValueToWrite = InitCmdToWrite.InitCmdValue;
            }
        }

        /// <summary>
        /// Sets and commits in one step, for callers that change the value outside the Return
        /// command.
        /// </summary>
        public void UpdateValueToWrite(object value)
        {
            ValueToWrite = value;
            Return();
        }
    }

    /// <summary>
    /// SoE rows are view-only: edit, delete and move all return false, and Return does nothing.
    /// </summary>
    public class InitCmdsViewModelSoeItem : InitCmdsViewModelItem
    {
        public ReadOnlyCollection<EcSlaveSoe.InitCmd> InfoCommands { get; set; }

        /*********************************************************************
        ********************* INITIALIZATION COMMAND ***************************
        *********************************************************************/

        protected override bool EditItem(object initCmdObject)
        {
            return false;
        }

        protected override bool DeleteItem(object initCmdObject)
        {
            return false;
        }

        protected override bool MoveItem(object initCmdObject, int step)
        {
            // not supported
            return false;
        }

        protected override bool CanMoveItem(object initCmdObject, int step)
        {
            return false;
        }

        protected override void Return()
        {
        }
    }

    /// <summary>
    /// EoE rows reject every operation, like SoE rows. CanDelete can still be true for a non-Fixed
    /// command, but DeleteItem returns false, so the base Delete flow neither records a deletion
    /// nor refreshes the list.
    /// </summary>
    public class InitCmdsViewModelEoeItem : InitCmdsViewModelItem
    {
        public ReadOnlyCollection<EcSlaveEoe.InitCmd> InfoCommands { get; set; }

        /*********************************************************************
        ********************* INITIALIZATION COMMAND ***************************
        *********************************************************************/

        protected override bool EditItem(object initCmdObject)
        {
            return false;
        }

        protected override bool DeleteItem(object initCmdObject)
        {
            return false;
        }

        protected override bool MoveItem(object initCmdObject, int step)
        {
            // not supported
            return false;
        }

        protected override bool CanMoveItem(object initCmdObject, int step)
        {
            return false;
        }

        protected override void Return()
        {
        }
    }

    /// <summary>
    /// AoE rows behave like EoE rows: every operation returns false, and Return does nothing.
    /// </summary>
    public class InitCmdsViewModelAoeItem : InitCmdsViewModelItem
    {
        public ReadOnlyCollection<EcSlaveAoe.InitCmd> InfoCommands { get; set; }

        /*********************************************************************
        ********************* INITIALIZATION COMMAND ***************************
        *********************************************************************/

        protected override bool EditItem(object initCmdObject)
        {
            return false;
        }

        protected override bool DeleteItem(object initCmdObject)
        {
            return false;
        }

        protected override bool MoveItem(object initCmdObject, int step)
        {
            // not supported
            return false;
        }

        protected override bool CanMoveItem(object initCmdObject, int step)
        {
            return false;
        }

        protected override void Return()
        {
        }
    }
}
