/*
 * Builds the list of initialization commands shown for one slave by turning the slave's CoE, SoE,
 * EoE and AoE command lists into item view models, each holding a back reference to this object as
 * Parent. Update rebuilds the whole list into a new collection and lets ListSelectionHelper decide
 * whether it replaces Items and which entry stays selected. The items call Update again after
 * their own add, move or delete succeeds. A refresh requested while the view is inactive is only
 * flagged and runs on the next activation. Edit permission comes from MainVm, and new commands are
 * always created as CoE.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using EcCore;

using EcResources.Language;

using EcViewModel.DialogsVM;
using EcViewModel.DialogService;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    public class InitCmdsViewModel : ViewModelBase
    {
        public MainDialogViewModel MainVm { get; set; }
        public DeviceViewModel DeviceVm { get; set; }
        public EcSlave Slave { get; set; }

        /// <summary>
        /// True while the list is out of date: set in the constructor and when a refresh
        /// notification arrives for an inactive view, cleared by OnActivation just before it runs
        /// Update.
        /// </summary>
        bool n_isRefreshPending;

        ObservableCollection<InitCmdsViewModelItem> n_items;
        public ObservableCollection<InitCmdsViewModelItem> Items
        {
            get { return n_items; }
            set
            {
                if (n_items != value)
                {
                    n_items = value;
                    OnPropertyChanged("Items");

                    // Assigning a different, non-empty collection selects its first entry; Update
                    // overrides that afterwards with the helper's choice.
                    if (n_items != null && n_items.Count > 0)
                    {
                        SelectedItem = n_items[0];
                    }
                }
            }
        }

        public ListSelectionHelper ListSelectionHelper { get; private set; }

        InitCmdsViewModelItem n_selectedItem;
        public InitCmdsViewModelItem SelectedItem
        {
            get { return n_selectedItem; }
            set
            {
                if (n_selectedItem != value)
                {
                    n_selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        public bool CanNew
        {
            get
            {
                // New commands need edit mode on and the slave's EInitCmds feature; both are read
                // fresh on every query.
                if (!IsInitCommandsEditOn) return false;

                return Slave.IsSupported(EcSlave.EFeature.EInitCmds);
            }
        }

        public bool IsInitCommandsEditOn
        {
            get { return MainVm.IsInitCommandsEditOn; }
            // The value lives on MainVm; this setter stores nothing and only raises change
            // notifications so that bindings re-read this flag, SelectedItem and CanNew.
            set
            {
                OnPropertyChanged("IsInitCommandsEditOn");
                OnPropertyChanged("SelectedItem");
                OnPropertyChanged("CanNew");
            }
        }

        /// <summary>
        /// Written by the CoE edit dialog flow when an existing command is opened and after each
        /// confirmed edit; a nonzero index makes the next dialog preselect that object entry.
        /// </summary>
        public uint LastModifiedIndex { get; set; }
        public uint LastModifiedSubIndex { get; set; }

        public List<string> BoolEnumValues { get; set; }

        /// <summary>
        /// Created on the first Update with read-only and write-only filters, then refreshed on
        /// every later Update before the command rows are built.
        /// </summary>
        public CoeOdViewModel DictionaryUpload { get; set; }
        public CoeOdViewModel DictionaryDownload { get; set; }

        // Constructor
        public InitCmdsViewModel(DeviceViewModel deviceVm, EcSlave slave, MainDialogViewModel mainVm)
        {
            ListSelectionHelper = new ListSelectionHelper() { SupportUpdateListSelection = true };
            BoolEnumValues = new List<string>() { LangMan[20015].Text, LangMan[20016].Text };

            DeviceVm = deviceVm;
            Slave = slave;
            MainVm = mainVm;
            // Forces the first OnActivation to populate the list, since the constructor does not
            // call Update itself.
            n_isRefreshPending = true;
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            // Drops the slave and main view references and the cached New command, so NewCommand
            // would build a fresh RelayCommand if it were read again.
            Slave = null;
            MainVm = null;

            n_newCommand = null;
        }

        public override void OnActivation()
        {
            // Runs a deferred refresh once; later activations with no new notification keep the
            // current list.
            if (n_isRefreshPending)
            {
                n_isRefreshPending = false;
                Update();
            }
        }

        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            if (code == NotificationCode.ERefreshInitCmds)
            {
                // Only the active view rebuilds at once; otherwise the refresh waits for
                // OnActivation, so lists that are not being shown are not rebuilt.
                if (MainVm.IsActiveView(this))
                {
                    Update();
                }
                else
                {
                    n_isRefreshPending = true;
                }
            }
        }

        // update data
        public void Update()
        {
            // Each call builds a complete new collection from the slave data, which is then
            // compared against the current Items.
            var newItems = new ObservableCollection<InitCmdsViewModelItem>();

            Slave.Device.VerifyUpdateDependencies();

            if (DictionaryUpload == null)
            {
                DictionaryUpload = new CoeOdViewModel(null, null, Slave, null, CoeOdViewModel.CoeOdFilter.EReadOnly);
            }
            DictionaryUpload.UpdateOds(true);

            if (DictionaryDownload == null)
            {
                DictionaryDownload = new CoeOdViewModel(null, null, Slave, null, CoeOdViewModel.CoeOdFilter.EWriteOnly);
            }
            DictionaryDownload.UpdateOds(true);

            // add CoE commands to the list

            foreach (var cmd in Slave.CoeData.InitCmds)
            {
                // CoE commands are listed without a feature check, unlike the other protocols.
                // Each CoE row also gets a pre-filled edit dialog view model that backs the inline
                // value editor. Its access mode flag is whether Ccs equals 0x02, and its five
                // transition flags mirror the command's transition list.
                var item = new InitCmdsViewModelCoeItem()
                {
                    Parent = this,

                    Transition = TransitionListToString(cmd.Transition),
                    Protocol = "CoE",
                    Index = cmd.DisplayName,
                    Data = EcSlaveCoe.OdTypeHelper.ConvertByteArrayToString(cmd.Data),
                    Comment = cmd.Comment,
                    IsEditable = !cmd.Fixed,

                    InitCmdObject = cmd,
                    InfoCommands = Slave.CoeData.InitCmds,

                    InitCmdToWrite = new InitCmdEditDialogViewModel(this, cmd, cmd.Ccs == 0x02)
                    {
                        Index = cmd.Index,
                        SubIndex = cmd.SubIndex,
                        Comment = cmd.Comment,
                        CompleteAccess = cmd.CompleteAccess,

                        InitCmdValueAsString = EcSlaveCoe.OdTypeHelper.ConvertByteArrayToString(cmd.Data),

                        TransitionItoP = cmd.Transition.Any(transitionType => transitionType == EcSlaveInitCmd.ETransition.EIToP),
                        TransitionPtoS = cmd.Transition.Any(transitionType => transitionType == EcSlaveInitCmd.ETransition.EPToS),
                        TransitionStoO = cmd.Transition.Any(transitionType => transitionType == EcSlaveInitCmd.ETransition.ESToO),
                        TransitionStoP = cmd.Transition.Any(transitionType => transitionType == EcSlaveInitCmd.ETransition.ESToP),
                        TransitionOtoS = cmd.Transition.Any(transitionType => transitionType == EcSlaveInitCmd.ETransition.EOToS),

                        EditMode = true
                    }
                };
                // Seeds the inline editor with the value the dialog view model derived from the
                // command's data, so Return starts from the stored value.
                item.ValueToWrite = item.InitCmdToWrite.InitCmdValue;
                newItems.Add(item);
            }

            // add SoE commands to the list

            if (Slave.IsSupported(EcSlave.EFeature.ESoeInitCmds))
            {
                // SoE rows are always read-only, whatever the command's Fixed flag.
                foreach (var cmd in Slave.SoeData.InitCmds)
                {
                    newItems.Add(new InitCmdsViewModelSoeItem()
                    {
                        Parent = this,

                        Transition = TransitionListToString(cmd.Transition),
                        Protocol = "SoE",
                        Index = cmd.DisplayName,
                        Data = EcSlaveCoe.OdTypeHelper.ConvertByteArrayToString(cmd.Data),
                        Comment = cmd.Comment,
                        IsEditable = false,

                        InitCmdObject = cmd,
                        InfoCommands = Slave.SoeData.InitCmds
                    });
                }
            }

            // add EoE commands to the list

            if (Slave.IsSupported(EcSlave.EFeature.EEoeInitCmds))
            {
                // EoE and AoE rows are editable when the command is not Fixed, but their item
                // classes refuse edit, delete and move.
                foreach (var cmd in Slave.EoeData.InitCmds)
                {
                    newItems.Add(new InitCmdsViewModelEoeItem()
                    {
                        Parent = this,

                        Transition = TransitionListToString(cmd.Transition),
                        Protocol = "Eoe",
                        Index = cmd.DisplayName,
                        Data = EcSlaveCoe.OdTypeHelper.ConvertByteArrayToString(cmd.Data),
                        Comment = cmd.Comment,
                        IsEditable = !cmd.Fixed,

                        InitCmdObject = cmd,
                        InfoCommands = Slave.EoeData.InitCmds
                    });
                }
            }

            // add AoE commands to the list

            if (Slave.IsSupported(EcSlave.EFeature.EAoeInitCmds))
            {
                foreach (var cmd in Slave.AoeData.InitCmds)
                {
                    newItems.Add(new InitCmdsViewModelAoeItem()
                    {
                        Parent = this,

                        Transition = TransitionListToString(cmd.Transition),
                        Protocol = "AoE",
                        Index = cmd.DisplayName,
                        Data = EcSlaveCoe.OdTypeHelper.ConvertByteArrayToString(cmd.Data),
                        Comment = cmd.Comment,
                        IsEditable = !cmd.Fixed,

                        InitCmdObject = cmd,
                        InfoCommands = Slave.AoeData.InitCmds
                    });
                }
            }

            // Returns true when the displayed list has to be replaced. Items is assigned first
            // because its setter selects the first entry; the helper's selection is applied
            // afterwards so that it wins.
            if (ListSelectionHelper.Update(Items, newItems, SelectedItem))
            {
                // force screen update

                Items = newItems;
                SelectedItem = ListSelectionHelper.SelectedItem as InitCmdsViewModelItem;
            }

            // Sent after every rebuild, whether or not Items was replaced.
            Slave.Device.SendGenericNotification(NotificationCode.EUpdatedInitCmds);
        }

        // convert transition list to string
        static string TransitionListToString(IEnumerable<EcSlaveInitCmd.ETransition> transition)
        {
            // Joins the readable names with ", " and skips ENotApplicable; the text id is 2439
            // plus the enum's integer value. An empty list, or one holding only ENotApplicable,
            // yields an empty string; two transitions A and B yield "A, B".
            var transitionString = string.Empty;

            foreach (var transitionType in transition)
            {
                // don't display the none transition type

                if (transitionType == EcSlaveInitCmd.ETransition.ENotApplicable) continue;

                // display separator between strings

                if (transitionString.Length > 0)
                {
                    transitionString += ", ";
                }

                transitionString += EcLanguageManager.Instance[2439 + (int)transitionType].Text;
            }

            return transitionString;
        }

        /*********************************************************************
        ******************************** COMMANDS ****************************
        *********************************************************************/

        ///////////////////////// New /////////////////////////
        RelayCommand n_newCommand;
        public System.Windows.Input.ICommand NewCommand
        {
            get
            {
                // Created once and cached; the can-execute check re-reads CanNew on each query.
                return n_newCommand ?? (n_newCommand = new RelayCommand(
                    param => New(),
                    param => CanNew
                    ));
            }
        }

        // add new init command
        void New()
        {
            // Null starts an empty command; Copy passes an existing command instead.
            CreateNew(null);
        }

        public void CreateNew(object itemToCopy)
        {
            // This item only hosts the add flow and is never put into Items; after a successful
            // add, Update rebuilds the list from the slave data.
            var newItem = new InitCmdsViewModelCoeItem();

            newItem.Parent = this;
            // Recorded before the dialog opens, because New calls Update itself once the command
            // is added; on cancel the action stays recorded.
            ListSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EAddedItem;
            newItem.New(itemToCopy);
        }
    }
}
