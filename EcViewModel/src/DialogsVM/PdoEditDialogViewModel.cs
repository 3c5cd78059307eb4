/*
 * Edits one PDO of a slave in a dialog and keeps the edited entry list in PdoEntries2. A caller
 * sets Pdo, PdoList, EditMode, Excluded and IsOutput, then calls Init. Init copies the PDO's
 * entries into PdoEntries2, proposes an index when adding, builds the exclude checkboxes and picks
 * a sync manager. Add, Edit, Delete, MoveUp and MoveDown change only PdoEntries2, either through a
 * nested entry dialog or through the slave's PdosData. Each of them then calls Update to rebuild
 * the displayed rows. ApplyChanges and Cancel only set DialogResult and request closing, and
 * nothing here writes the edits back into Pdo.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using EcCore;
using EcResources;
using EcViewModel.DialogService;

namespace EcViewModel.DialogsVM
{
  public class PdoEditDialogViewModel : ViewModelBase
  {
    /// <summary>
    /// Owner passed to the dialog service for the confirmation box and the nested entry dialog.
    /// </summary>
    private readonly MainDialogViewModel _MAIN_DIALOG_VM;
    /// <summary>
    /// Supplies PdosData, which moves entries and lists the sync managers of the PDO.
    /// </summary>
    private readonly EcSlave             _SLAVE;
    private string n_name;
    private UInt32 n_index;
    private ObservableCollection<Exclude> n_excludes;
    private Nullable<Boolean> n_mandatory;
    private Boolean n_fixed;
    private Boolean n_virtualEnabled;
    private Nullable<Boolean> n_virtual;
    /// <summary>
    /// Kept apart from n_virtual; only Update sets it, from whether any entries exist.
    /// </summary>
    private Boolean n_virtualForGui;
    /// <summary>
    /// Display rows rebuilt from PdoEntries2 by Update; they are never edited directly.
    /// </summary>
    private ObservableCollection<PdoEditDialogViewModelPdoEntryVm> n_pdoEntries;
    private PdoEditDialogViewModelPdoEntryVm n_selectedPdoEntry;
    private String n_selectedSyncManager;
    private List<String> n_syncManagers;
    private Visibility n_showSyncManager;
    private Boolean n_isTx;
    private Boolean n_isRx;
    private ICommand n_applyChangesCommand;
    private ICommand n_cancelCommand;
    private ICommand n_addCommand;
    private ICommand n_editCommand;
    private ICommand n_deleteCommand;
    private ICommand n_moveUpCommand;
    private ICommand n_moveDownCommand;


    /// <summary>
    /// One checkbox row per other PDO of the list, identified by its index.
    /// </summary>
    public class Exclude
    {
      public UInt32 Index { get; set; }
      public Boolean IsChecked { get; set; }
      public String DisplayName
      {
        // Four upper-case hex digits, e.g. Index 6656 gives "1A00".
        get { return String.Format("{0:X4}", this.Index); }
      }
      public override String ToString()
      {
        return this.DisplayName;
      }
    }


    #region Initialization
    /// <summary>
    /// DialogResult starts as ECancel, so closing the dialog any way other than ApplyChanges counts
    /// as a cancel. The collections are created empty so bindings and Update have a list to work on
    /// before Init. n_excludes is set through the field, so no change notification is raised.
    /// </summary>
    public PdoEditDialogViewModel(MainDialogViewModel mainDialogVm, EcSlave slave)
    {
      this._MAIN_DIALOG_VM = mainDialogVm;
      this._SLAVE          = slave;

      this.DialogResult     = DialogResult.ECancel;
      this.PdoEntries       = new ObservableCollection<PdoEditDialogViewModelPdoEntryVm>();
      this.n_excludes    = new ObservableCollection<Exclude>();
      this.SyncManagers     = new List<String>();
      this.PdoEntries2       = new List<EcSlavePdo.PdoEntry>();
    }
    #endregion


    #region Commands
    #region ApplyChanges
    public ICommand ApplyChangesCommand
    {
      get
      {
        // Created on first read and then reused; CanApplyChanges always returns true, so the
        // command is always enabled.
        return this.n_applyChangesCommand ?? (this.n_applyChangesCommand = new RelayCommand(
          param => { this.ApplyChanges(); },
          param => { return CanApplyChanges; }
        ));
      }
    }
    #endregion // ApplyChanges

    #region Close
    public ICommand CancelCommand
    {
      get
      {
        return this.n_cancelCommand ?? (this.n_cancelCommand = new RelayCommand(
          param => { this.Cancel(); },
          param => { return CanClose; }
        ));
      }
    }
    #endregion // Close

    #region Add
    public ICommand AddCommand
    {
      get
      {
        return this.n_addCommand ?? (this.n_addCommand = new RelayCommand(
          param => { this.Add(); },
          param => { return this.CanAdd; }
        ));
      }
    }
    #endregion // Add

    #region Edit
    public ICommand EditCommand
    {
      get
      {
        return this.n_editCommand ?? (this.n_editCommand = new RelayCommand(
          param => { this.Edit(); },
          param => { return this.CanEdit; }
        ));
      }
    }
    #endregion // Edit

    #region Delete
    public ICommand DeleteCommand
    {
      get
      {
        return this.n_deleteCommand ?? (this.n_deleteCommand = new RelayCommand(
          param => { this.Delete(); },
          param => { return this.CanDelete; }
        ));
      }
    }
    #endregion // Delete

    #region MoveUp
    public ICommand MoveUpCommand
    {
      get
      {
        return this.n_moveUpCommand ?? (this.n_moveUpCommand = new RelayCommand(
          param => { this.MoveUp(); },
          param => { return this.CanMoveUp; }
        ));
      }
    }
    #endregion // MoveUp

    #region MoveDown
    public ICommand MoveDownCommand
    {
      get
      {
        return this.n_moveDownCommand ?? (this.n_moveDownCommand = new RelayCommand(
          param => { this.MoveDown(); },
          param => { return this.CanMoveDown; }
        ));
      }
    }
    #endregion // MoveDown
    #endregion // Commands


    #region Properties
    public String DialogCaption
    {
      // Chooses between the localized editing and overview captions by EditMode.
      get { return this.EditMode ? base.LangMan[(Int32)EiK.PdoEditDialogViewModelEditingPdo].Text : base.LangMan[(Int32)EiK.PdoEditDialogViewModelOverview].Text; }
    }

    #region Name
    public String Name
    {
      get { return this.n_name; }
      set
      {
        if (this.n_name != value)
        {
          this.n_name = value;
          base.OnPropertyChanged("Name");
        }
      }
    }
    #endregion

    #region Index
    public UInt32 Index
    {
      get { return this.n_index; }
      set
      {
        if (this.n_index != value)
        {
          this.n_index = value;
          base.OnPropertyChanged("Index");
        }
      }
    }
    #endregion

    #region Excludes
    public ObservableCollection<Exclude> Excludes
    {
      get { return this.n_excludes; }
      set
      {
        if (this.n_excludes != value)
        {
          this.n_excludes = value;
          base.OnPropertyChanged("Excludes");
        }
      }
    }
    #endregion

    #region Mandatory
    public Nullable<Boolean> Mandatory
    {
      get { return this.n_mandatory; }
      set
      {
        if (this.n_mandatory != value)
        {
          this.n_mandatory = value;
          base.OnPropertyChanged("Mandatory");
        }
      }
    }

    /// <summary>
    /// Maps a null Mandatory to false so a two-state checkbox can bind to it. Setting it always
    /// writes a non-null value into Mandatory, and it raises its own notification even when nothing
    /// changed.
    /// </summary>
    public Boolean MandatoryForGui
    {
      get
      {
        Nullable<Boolean> val = this.Mandatory;
        return (!val.HasValue) ? false : val.GetValueOrDefault();
      }
      set
      {
        this.Mandatory = value;
        base.OnPropertyChanged("MandatoryForGui");
      }
    }
    #endregion

    #region Fixed
    public Boolean Fixed
    {
      get { return this.n_fixed; }
      set
      {
        if (this.n_fixed != value)
        {
          this.n_fixed = value;
          base.OnPropertyChanged("Fixed");
        }
      }
    }
    #endregion

    #region VirtualEnabled
    public Boolean VirtualEnabled
    {
      get { return this.n_virtualEnabled; }
      set
      {
        if (this.n_virtualEnabled != value)
        {
          this.n_virtualEnabled = value;
          base.OnPropertyChanged("VirtualEnabled");
        }
      }
    }
    #endregion

    #region Virtual
    public Nullable<Boolean> Virtual
    {
      get { return this.n_virtual; }
      set
      {
        if (this.n_virtual != value)
        {
          this.n_virtual = value;
          base.OnPropertyChanged("Virtual");
        }
      }
    }

    public Boolean VirtualForGui
    {
      get { return this.n_virtualForGui; }
      set
      {
        if (this.n_virtualForGui != value)
        {
          this.n_virtualForGui = value;
          base.OnPropertyChanged("VirtualForGui");
        }
      }
    }
    #endregion

    #region PdoEntries
    public ObservableCollection<PdoEditDialogViewModelPdoEntryVm> PdoEntries
    {
      get { return this.n_pdoEntries; }
      set
      {
        if (this.n_pdoEntries != value)
        {
          this.n_pdoEntries = value;
          base.OnPropertyChanged("PdoEntries");
        }
      }
    }
    #endregion

    #region SelectedPdoEntry
    public PdoEditDialogViewModelPdoEntryVm SelectedPdoEntry
    {
      get { return this.n_selectedPdoEntry; }
      set
      {
        if (this.n_selectedPdoEntry != value)
        {
          this.n_selectedPdoEntry = value;
          base.OnPropertyChanged("SelectedPdoEntry");
        }
      }
    }
    #endregion

    #region ShowSyncManager
    public Visibility ShowSyncManager
    {
      get { return this.n_showSyncManager; }
      set
      {
        if (this.n_showSyncManager != value)
        {
          this.n_showSyncManager = value;
          base.OnPropertyChanged("ShowSyncManager");
        }
      }
    }
    #endregion

    #region SyncManagers
    public List<String> SyncManagers
    {
      get { return this.n_syncManagers; }
      set
      {
        if (this.n_syncManagers != value)
        {
          this.n_syncManagers = value;
          base.OnPropertyChanged("SyncManagers");
        }
      }
    }
    #endregion

    #region SelectedSyncManager
    public String SelectedSyncManager
    {
      get { return this.n_selectedSyncManager; }
      set
      {
        if (this.n_selectedSyncManager != value)
        {
          this.n_selectedSyncManager = value;
          base.OnPropertyChanged("SelectedSyncManager");
        }
      }
    }
    #endregion

    #region IsTx
    /// <summary>
    /// Changing the direction rebuilds the sync manager choice before notifying, and this needs Pdo
    /// to be set.
    /// </summary>
    public Boolean IsTx
    {
      get { return this.n_isTx; }
      set
      {
        if (this.n_isTx != value)
        {
          this.n_isTx = value;
          this.UpdateSyncManager();
          base.OnPropertyChanged("IsTx");
        }
      }
    }
    #endregion

    #region IsRx
    public Boolean IsRx
    {
      get { return this.n_isRx; }
      set
      {
        if (this.n_isRx != value)
        {
          this.n_isRx = value;
          this.UpdateSyncManager();
          base.OnPropertyChanged("IsRx");
        }
      }
    }
    #endregion

    public Boolean EditMode { get; set; }
    public Boolean CanApplyChanges { get { return true;  } }
    /// <summary>
    /// A Fixed PDO allows no adding or deleting, and because both move checks start from CanDelete
    /// it allows no reordering either; editing needs only a selection.
    /// </summary>
    public Boolean CanAdd          { get { return !this.Fixed; } }
    public Boolean CanEdit         { get { return this.SelectedPdoEntry != null; } }
    public Boolean CanDelete       { get { return this.CanEdit && !this.Fixed; } }

    /// <summary>
    /// Enabled only when deleting is allowed and MovePdoEntry, called with step -1 and last
    /// argument true, returns true; MoveUp makes the same call with false.
    /// </summary>
    public Boolean CanMoveUp
    {
      get
      {
        if (!this.CanDelete)
        {
          return false;
        }

        return (this.SelectedPdoEntry != null) && this._SLAVE.PdosData.MovePdoEntry(this.PdoEntries2, this.SelectedPdoEntry.PdoEntry, -1, true);
      }
    }

    /// <summary>
    /// Same rule as CanMoveUp with step +1.
    /// </summary>
    public Boolean CanMoveDown
    {
      get
      {
        if (!this.CanDelete)
        {
          return false;
        }

        return (this.SelectedPdoEntry != null) && this._SLAVE.PdosData.MovePdoEntry(this.PdoEntries2, this.SelectedPdoEntry.PdoEntry, 1, true);
      }
    }

    /// <summary>
    /// Caller-supplied inputs that Init reads; PdoList and Pdo must be set before Init runs.
    /// </summary>
    public ReadOnlyCollection<EcSlavePdo.Pdo> PdoList { get; set; }
    public Boolean IsOutput { get; set; }
    public Boolean DirectionInputEnabled { get; set; }
    /// <summary>
    /// Indices to show as already checked in the exclude list.
    /// </summary>
    public ReadOnlyCollection<UInt32> Excluded { get; set; }
    public EcSlavePdo.Pdo Pdo { get; set; }
    public DialogResult DialogResult { get; private set; }
    /// <summary>
    /// Working copy of the entries that all editing commands change and Update displays.
    /// </summary>
    public List<EcSlavePdo.PdoEntry> PdoEntries2 { get; set; }
    #endregion // Properties


    #region PdoEdit methods
    private void ApplyChanges()
    {
      this.DialogResult = DialogResult.EOk;
      this.OnRequestClose();
    }

    private void Cancel()
    {
      this.DialogResult = DialogResult.ECancel;
      this.OnRequestClose();
    }

    /// <summary>
    /// Asks a yes/no question owned by the main dialog and removes the selected entry only on Yes.
    /// The model entry is removed from PdoEntries2, and Update then rebuilds the rows.
    /// </summary>
    private void Delete()
    {
      if (this.SelectedPdoEntry == null)
      {
        return;
      }

      if (!this.CanEdit)
      {
        return;
      }

      if (ServiceLocator.Resolve<IDialogService>().ShowMessageBox(this._MAIN_DIALOG_VM, base.LangMan[(Int32)EiK.QuestionDeletePdoEntry].Text, EcDefaultSettings.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
      {
        return;
      }

      this.PdoEntries2.Remove(this.SelectedPdoEntry.PdoEntry);

      // update
      this.Update();
    }

    /// <summary>
    /// The new entry joins PdoEntries2 only if the entry dialog ends with OK; on cancel it is
    /// dropped.
    /// </summary>
    private void Add()
    {
      EcSlavePdo.PdoEntry locNewPdoEntry = new EcSlavePdo.PdoEntry();
      if (this.CallEditPdoEntryDialog(locNewPdoEntry, false))
      {
        this.PdoEntries2.Add(locNewPdoEntry);

        // update outside
        this.Update();
      }
    }

    private void Edit()
    {
      if (this.SelectedPdoEntry == null)
      {
        return;
      }

      if (this.CallEditPdoEntryDialog(this.SelectedPdoEntry.PdoEntry, true))
      {
        // update outside
        this.Update();
      }
    }

    /// <summary>
    /// Seeds the nested dialog from the entry and shows a null Subindex as 0. It also passes the
    /// slave, the direction and the current entry list to the dialog's Init. The method returns
    /// false without touching the entry unless the dialog ends with OK. On OK it writes the values
    /// back into the same entry object, so for Edit the entry already in PdoEntries2 changes in
    /// place.
    /// </summary>
    private Boolean CallEditPdoEntryDialog(EcSlavePdo.PdoEntry pdoEntry, Boolean editMode)
    {
      PdoEntryEditDialogViewModel locEditPdoEntryDialog = new PdoEntryEditDialogViewModel
      {
        PdoEntry = pdoEntry,
        EditMode = editMode,
        Name     = pdoEntry.Name,
        Index    = pdoEntry.Index,
        SubIndex = pdoEntry.Subindex ?? 0,
        Comment  = pdoEntry.Comment
      };

      locEditPdoEntryDialog.Init(this._SLAVE, this.IsOutput, this.PdoEntries2.AsReadOnly());

      // show edit dialog
      ServiceLocator.Resolve<IDialogService>().ShowDialog(this._MAIN_DIALOG_VM, locEditPdoEntryDialog);

      // process result
      if (locEditPdoEntryDialog.DialogResult != DialogResult.EOk)
      {
        return false;
      }

      pdoEntry.Name      = locEditPdoEntryDialog.Name;
      pdoEntry.Index     = locEditPdoEntryDialog.Index;
      pdoEntry.Subindex  = locEditPdoEntryDialog.SubIndex;
      pdoEntry.BitLen    = locEditPdoEntryDialog.BitLen;
      pdoEntry.Comment   = locEditPdoEntryDialog.Comment;
      // Without a selected datatype the entry gets an empty datatype name.
      pdoEntry.Datatype  = locEditPdoEntryDialog.SelectedDatatype != null ? locEditPdoEntryDialog.SelectedDatatype.Name : String.Empty;
      // The position of the selected swap type in Swaptypes is cast to the enum, so both must list
      // their values in the same order.
      pdoEntry.SwapData  = (EcSlavePdo.ESwapDataType)locEditPdoEntryDialog.Swaptypes.IndexOf(locEditPdoEntryDialog.SelectedSwaptype);

      return true;
    }

    private void MoveUp()
    {
      if (this.SelectedPdoEntry == null)
      {
        return;
      }

      // Update replaces every row object, so the moved entry is remembered to select its new row
      // afterwards.
      PdoEditDialogViewModelPdoEntryVm locPdoEntryVm = this.SelectedPdoEntry;
      if (!this._SLAVE.PdosData.MovePdoEntry(this.PdoEntries2, this.SelectedPdoEntry.PdoEntry, -1, false))
      {
        return;
      }

      // update the outside
      this.Update();

      // update this
      this.SelectedPdoEntry = this.PdoEntries.FirstOrDefault(e => e.PdoEntry == locPdoEntryVm.PdoEntry);
    }

    private void MoveDown()
    {
      if (this.SelectedPdoEntry == null)
      {
        return;
      }

      // Same pattern as MoveUp with step +1.
      PdoEditDialogViewModelPdoEntryVm locPdoEntryVm = this.SelectedPdoEntry;
      if (!this._SLAVE.PdosData.MovePdoEntry(this.PdoEntries2, this.SelectedPdoEntry.PdoEntry, 1, false))
      {
        return;
      }

      // update the outside
      this.Update();

      // update this
      this.SelectedPdoEntry = this.PdoEntries.FirstOrDefault(e => e.PdoEntry == locPdoEntryVm.PdoEntry);
    }
    #endregion


    #region Methods
    public void Init()
    {
      // A new list, so adding, deleting and reordering do not change Pdo.PdoEntries.
      this.PdoEntries2   = new List<EcSlavePdo.PdoEntry>(this.Pdo.PdoEntries.ToArray());

      // determine the next free index
      if (this.EditMode == false)
      {
        // Proposes the largest index in PdoList plus one, e.g. 0x1600 and 0x1601 give 0x1602, and
        // an empty PdoList gives 1. This runs before BuildPossibleExcludeList, which skips the PDO
        // whose index equals Index.
        UInt32 locMaximum = this.PdoList.Aggregate<EcSlavePdo.Pdo, UInt32>(0, (current, locPdo) => Math.Max(current, locPdo.Index));
        this.Index = locMaximum + 1;
      }

      this.BuildPossibleExcludeList();
      this.Update();
      this.UpdateSyncManager();
      // The direction can be chosen only when adding a PDO.
      this.DirectionInputEnabled = !this.EditMode;
    }

    /// <summary>
    /// Adds one row per PDO in PdoList except the one with this dialog's Index, then checks the
    /// rows listed in Excluded. Excluded indices with no matching row are ignored. If PdoList holds
    /// an index twice, two rows appear and only the first one is checked because of the break.
    /// </summary>
    private void BuildPossibleExcludeList()
    {
      this.n_excludes.Clear();

      foreach (EcSlavePdo.Pdo locPdo in this.PdoList)
      {
        if (locPdo.Index == this.Index)
        {
          continue;
        }
        Exclude locExclude = new Exclude
        {
          Index = locPdo.Index,
        };
        this.n_excludes.Add(locExclude);
      }

      if (this.Excluded != null)
      {
        foreach (UInt32 locExcludedPdoIndex in this.Excluded)
        {
          foreach (Exclude exclude in this.n_excludes)
          {
            if (exclude.Index != locExcludedPdoIndex)
            {
              continue;
            }

            exclude.IsChecked = true;
            break;
          }
        }
      }
    }

    /// <summary>
    /// Rows whose entry has no datatype show "---" for name, index and comment but still show the
    /// bit length. HexIndex is formatted as hex index plus two-digit subindex, e.g. index 0x6000
    /// and subindex 1 give "0x6000:01", and a null subindex leaves nothing after the colon.
    /// </summary>
    private void Update()
    {
      this.PdoEntries.Clear();
      foreach (EcSlavePdo.PdoEntry locPdoEntry in this.PdoEntries2)
      {
        this.PdoEntries.Add(new PdoEditDialogViewModelPdoEntryVm
        {
          PdoEntry = locPdoEntry,
          Name     = (locPdoEntry.Datatype != null) ? locPdoEntry.Name : "---",
          HexIndex = (locPdoEntry.Datatype != null) ? String.Format("0x{0:X4}:{1:00}", locPdoEntry.Index, locPdoEntry.Subindex) : "---",
          BitLen   = locPdoEntry.BitLen.ToString(),
          Comment  = (locPdoEntry.Datatype != null) ? locPdoEntry.Comment : "---",
        });
      }

      // VirtualForGui is true exactly when the PDO has no entries.
      this.VirtualForGui = (this.PdoEntries.Count == 0);
    }

    /// <summary>
    /// The list always starts with an empty string as the no-choice option, followed by each sync
    /// manager PdosData gives for the PDO, as decimal text. The method selects the item equal to
    /// Pdo.Sm and falls back to the empty option. If Pdo has no Sm and exactly one candidate
    /// exists, that candidate is chosen. Example: candidates 2 and 3 with Sm 3 give ["", "2", "3"]
    /// with "3" selected and the box shown. Sm null with only candidate 2 gives ["", "2"] with "2"
    /// selected and the box collapsed.
    /// </summary>
    private void UpdateSyncManager()
    {
      // The list is changed in place, so only SelectedSyncManager and ShowSyncManager raise
      // notifications.
      this.SyncManagers.Clear();
      this.SyncManagers.Add(String.Empty);
      foreach (UInt32 val in this._SLAVE.PdosData.GetSyncManagersOfPdo(this.Pdo))
      { 
        this.SyncManagers.Add(val.ToString());
      }

      String locSyncManager = null;

      if (this.Pdo.Sm.HasValue && this.SyncManagers.Count > 0)
      {
        foreach (String val in this.SyncManagers)
        {
          if (val.Equals(Pdo.Sm.Value.ToString()))
          {
            locSyncManager = val;
            break;
          }
        }
      }

      this.SelectedSyncManager = locSyncManager ?? this.SyncManagers[0];

      if (!this.Pdo.Sm.HasValue && this.SyncManagers.Count == 2)
      {
        this.SelectedSyncManager = this.SyncManagers[1];
      }

      // The chooser is shown only when more than one real sync manager exists.
      this.ShowSyncManager = this.SyncManagers.Count > 2 ? Visibility.Visible : Visibility.Collapsed;
    }
    #endregion // Methods
  }

  /// <summary>
  /// Display row for one entry, with preformatted strings. Its properties raise no notifications,
  /// so Update replaces rows instead of changing them.
  /// </summary>
  public class PdoEditDialogViewModelPdoEntryVm : ViewModelBase
  {
    public EcSlavePdo.PdoEntry PdoEntry { get; set; }
    public String Name { get; set; }
    public String HexIndex { get; set; }
    public String BitLen { get; set; }
    public String Comment { get; set; }
  }
}
