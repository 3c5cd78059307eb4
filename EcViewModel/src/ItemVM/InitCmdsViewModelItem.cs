/*
 * Supplies the shared behaviour of a row in the init command list. This covers display strings
 * filled by the parent's Update, permission flags, and cached relay commands that route to the
 * protocol-specific operations each subclass implements. Most flags are false while the parent's
 * edit mode is off. After a successful move or delete, the row records the action on the parent's
 * selection helper and asks the parent to rebuild. The ListSelectionHelper.IItem members give each
 * row a key and let a rebuilt row's values be copied into an existing one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

using EcCore;
using EcViewModel.DialogService;

using EcResources.Language;
using System.Windows.Input;

namespace EcViewModel.ItemVM
{
    public abstract class InitCmdsViewModelItem : ViewModelBase, ListSelectionHelper.IItem
    {
        public string Protocol { get; set; }
        public string Transition { get; set; }
        public string Index { get; set; }
        public string Data { get; set; }
        public string Comment { get; set; }

        public bool IsEditable { get; set; }
        /// <summary>
        /// The command this row stands for, handed to the subclass operations, which cast it to
        /// their own protocol's type.
        /// </summary>
        public object InitCmdObject { get; set; }

        public virtual IEnumerable EnumValues { get; set; }

        public InitCmdsViewModel Parent { get; set; }

        public string Access
        {
            get
            {
                return IsEditable ? Parent.LangMan[2431].Text : Parent.LangMan[2430].Text;
            }
        }

        public bool CanMoveUp
        {
            get
            {
                if (!Parent.IsInitCommandsEditOn) return false;

                // Step -1 moves up and 1 moves down; the subclass decides whether the slave's list
                // allows it, and rows that are not editable never move.
                return IsEditable && CanMoveItem(InitCmdObject, -1);
            }
        }

        public bool CanMoveDown
        {
            get
            {
                if (!Parent.IsInitCommandsEditOn) return false;

                return IsEditable && CanMoveItem(InitCmdObject, 1);
            }
        }

        public bool CanEdit
        {
            get
            {
                if (!Parent.IsInitCommandsEditOn) return false;

                // Only rows whose Protocol is exactly "CoE" can be edited; the comparison is
                // case-sensitive.
                return IsEditable && Protocol.Equals("CoE");
            }
        }

        public bool CanDelete
        {
            get
            {
                if (!Parent.IsInitCommandsEditOn) return false;

                return IsEditable;
            }
        }

        public bool CanCopy
        {
            get
            {
                if (!Parent.IsInitCommandsEditOn) return false;

                // Copying creates a new CoE command, so it follows the parent's CanNew rather than
                // this row's own flags.
                return Parent.CanNew && Protocol.Equals("CoE");
            }
        }

        public bool CanReturn
        {
            get
            {
                // Unlike the other flags, this one ignores edit mode.
                return IsEditable;
            }
        }

        public virtual bool CanChangeValueToWrite
        {
            get { return CanEdit; }
        }

        public virtual object ValueToWrite
        {
            get { return Data; }
            set
            {
                // Only strings are kept; any other value, including null, sets Data to an empty
                // string. For example, assigning 5 makes Data "".
                if (value is string)
                {
                    Data = (string)value;
                }
                else
                {
                    Data = string.Empty;
                }
            }
        }

        public virtual string DataAsString
        {
            get { return Data; }
        }

        RelayCommand n_moveUpCommand;
        public System.Windows.Input.ICommand MoveUpCommand
        {
            get
            {
                // Each command is created on first access and reused; its can-execute check
                // re-reads the flag every time it is queried.
                return n_moveUpCommand ?? (n_moveUpCommand = new RelayCommand(
                    param => MoveUp(),
                    param => CanMoveUp
                    ));
            }
        }

        RelayCommand n_moveDownCommand;
        public System.Windows.Input.ICommand MoveDownCommand
        {
            get
            {
                return n_moveDownCommand ?? (n_moveDownCommand = new RelayCommand(
                    param => MoveDown(),
                    param => CanMoveDown
                    ));
            }
        }

        RelayCommand n_editCommand;
        public System.Windows.Input.ICommand EditCommand
        {
            get
            {
                return n_editCommand ?? (n_editCommand = new RelayCommand(
                    param => Edit(),
                    param => CanEdit
                    ));
            }
        }

        RelayCommand n_deleteCommand;
        public System.Windows.Input.ICommand DeleteCommand
        {
            get
            {
                return n_deleteCommand ?? (n_deleteCommand = new RelayCommand(
                    param => Delete(),
                    param => CanDelete
                    ));
            }
        }

        RelayCommand n_copyCommand;
        public System.Windows.Input.ICommand CopyCommand
        {
            get
            {
                return n_copyCommand ?? (n_copyCommand = new RelayCommand(
                    param => Copy(),
                    param => CanCopy
                    ));
            }
        }

        RelayCommand n_returnCommand;
        public System.Windows.Input.ICommand ReturnCommand
        {
            get
            {
                return n_returnCommand ?? (n_returnCommand = new RelayCommand(
                    param => Return(),
                    param => CanReturn
                    ));
            }
        }

        public string ToListSelectionItem()
        {
            // Key used to match rows across rebuilds: Protocol, then the literal "this._", then
            // Index. Protocol "CoE" with Index "A" gives "CoEthis._A", so rows with the same
            // protocol and display name share a key.
            return string.Format("{0}this._{1}", Protocol, Index);
        }

        public void UpdateListSelectionItem(ListSelectionHelper.IItem item)
        {
            // Takes over the values of the matching row from a rebuilt list; the empty property
            // name tells bindings that every property may have changed.
            ListSelectionHelper.CopyItemProperties(item, this);
            OnPropertyChanged(string.Empty);
        }

        /*********************************************************************
        *********************** ACTION HANDLERS ******************************
        *********************************************************************/

        // move up
        void MoveUp()
        {
            // Nothing happens unless the parent's selected row is still in Items; the command
            // moved is this row's own, not the selected row's.
            if (FindIndex(Parent.Items, Parent.SelectedItem) == -1) return;

            // LastAction is set and the list rebuilt only when the move succeeded.
            if (MoveItem(InitCmdObject, -1))
            {
                Parent.ListSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EMovedItem;
                Parent.Update();
            }
        }

        // move down
        void MoveDown()
        {
            if (FindIndex(Parent.Items, Parent.SelectedItem) == -1) return;

            if (MoveItem(InitCmdObject, 1))
            {
                Parent.ListSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EMovedItem;
                Parent.Update();
            }
        }

        // edit selected init command
        void Edit()
        {
            EditItem(InitCmdObject);
        }

        // delete selected init command
        void Delete()
        {
            // Only a Yes answer in the confirmation box goes on to delete.
            if (DialogService.ServiceLocator.Resolve<IDialogService>().ShowMessageBox(Parent.MainVm,
                Parent.LangMan[2415].Text, EcDefaultSettings.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if (DeleteItem(InitCmdObject))
                {
                    Parent.ListSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EDeletedItem;
                    Parent.Update();
                }
            }
        }

        // copy
        void Copy()
        {
            // Passes the underlying command; CreateNew copies its fields only when it is a CoE
            // command.
            Parent.CreateNew(InitCmdObject);
        }

        /// <summary>
        /// Returns the position of an object in the list by reference, counting from 0, or -1 when
        /// it is absent; the third element gives 2.
        /// </summary>
        protected int FindIndex(IEnumerable<object> list, object initCmdObject)
        {
            int index = 0;
            foreach (var item in list)
            {
                if (item == initCmdObject) return index;
                index++;
            }

            return -1;
        }

        /*********************************************************************
        ******************* DERIVED CLASSE INTERFACE *************************
        *********************************************************************/

        protected abstract bool EditItem(object initCmdObject);
        /// <summary>
        /// Subclass contract: the bool operations return true when the slave's command data was
        /// changed or, for CanMoveItem, could be changed; Return commits an inline value.
        /// </summary>
        protected abstract bool DeleteItem(object initCmdObject);
        protected abstract bool CanMoveItem(object initCmdObject, int step);
        protected abstract bool MoveItem(object initCmdObject, int step);
        protected abstract void Return();
    }
}
