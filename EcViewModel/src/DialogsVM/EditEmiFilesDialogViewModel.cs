/*
 * Edits a working copy of the EMI files and writes it to disk only on OK. The constructor fills
 * Files from EcEmiManager.Instance.Emis, and the view sets SelectedFiles from the tree. Commands
 * act on that selection: some need exactly one file item, others exactly one entry item. New, Copy
 * and Import open child dialogs through the registered IDialogService and add to Files only. Ok
 * removes every writable EMI from disk, saves every writable file in the list, reloads the manager
 * and closes; Cancel closes and leaves the disk untouched.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using EcCore;
using System.Windows;
using EcViewModel.DialogService;

namespace EcViewModel.DialogsVM
{
	public class EditEmiFilesDialogViewModel : ViewModelBase
	{
		#region Fields  

		#region Commands
		private ICommand n_newCommand;
		private ICommand n_copyCommand;
		private ICommand n_deleteCommand;
		private ICommand n_importCommand;
		private ICommand n_exportCommand;
		private ICommand n_addPropertyCommand;
		private ICommand n_deletePropertyCommand;
		private ICommand n_okCommand;
		private ICommand n_cancelCommand;
		#endregion

		/// <summary>
		/// Passed to every child dialog and message box as the owner, so they open over the window
		/// that shows this dialog.
		/// </summary>
		private readonly object _OWNER_VIEW_MODEL;
		/// <summary>
		/// The working copy the tree shows; until Ok runs, nothing in it reaches EcEmiManager or
		/// the disk.
		/// </summary>
		private ObservableCollection<EditEmiFilesDialogFile> n_files;
		/// <summary>
		/// Holds at most one item, because the view hands over the tree's single selection or an
		/// empty list; it can be a file or an entry.
		/// </summary>
		private IEnumerable n_selectedFiles;
		private string n_fileCount;
		#endregion

		#region Properties
		/// <summary>
		/// Starts as ECancel in the constructor and becomes EOk only in Ok, so the title bar and
		/// Cancel both report ECancel.
		/// </summary>
		public DialogResult DialogResult { get; private set; }
		/// <summary>
		/// Display text built from LangMan[5003] and the number of files, refreshed by RebuildList,
		/// AddFileToList and Delete.
		/// </summary>
		public string FileCount
		{
			get { return n_fileCount; }
			set
			{
				if (n_fileCount != value)
				{
					n_fileCount = value;
					OnPropertyChanged("FileCount");
				}
			}
		}

		public ObservableCollection<EditEmiFilesDialogFile> Files
		{
			get { return n_files; }
			set
			{
				if (n_files != value)
				{
					n_files = value;
					OnPropertyChanged("Files");
				}
			}
		}
		public IEnumerable SelectedFiles
		{
			get { return n_selectedFiles; }
			set
			{
				if (n_selectedFiles != value)
				{
					n_selectedFiles = value;
					OnPropertyChanged("SelectedFiles");
				}
			}
		}

		#endregion

		#region Button commands

		#region Predicates
		protected bool CanNew { get { return true; } }
		protected bool CanCopy
		{
			get
			{
				ObservableCollection<EditEmiFilesDialogFile> things = GetSelectedFilesAsEmi();
				if (things != null && things.Count == 1)
				{
					return true;
				}
				return false;
			}
		}
		/// <summary>
		/// Needs more than one file in the list, so the last file can never be deleted, and the
		/// selected file must not be read-only.
		/// </summary>
		protected bool CanDelete
		{
			get
			{
				if (Files.Count > 1)
				{
					ObservableCollection<EditEmiFilesDialogFile> things = GetSelectedFilesAsEmi();
					if (things != null && things.Count == 1)
					{
						return !things[0].ReadOnly;
					}
				}

				return false;
			}
		}
		protected bool CanImport
		{
			get
			{
				ObservableCollection<EditEmiFilesDialogFile> things = GetSelectedFilesAsEmi();
				if (things != null && things.Count == 1)
				{
					return true;
				}
				return false;
			}
		}
		protected bool CanExport
		{
			get
			{
				ObservableCollection<EditEmiFilesDialogFile> things = GetSelectedFilesAsEmi();
				if (things != null && things.Count == 1)
				{
					return true;
				}
				return false;
			}
		}
		/// <summary>
		/// The selected entry must sit directly under a writable file, and the group must allow
		/// changes; properties are then added as its children.
		/// </summary>
		protected bool CanAddProperty
		{
			get
			{
				ObservableCollection<EditEmiFilesDialogEntry> things = GetSelectedFilesAsGroup();
				if (things != null && things.Count == 1)
				{
					var parent = things[0].Parent as EditEmiFilesDialogFile;
					if (parent != null && !parent.ReadOnly)
					{
						return things[0].GroupIsChangeable;
					}
				}
				return false;
			}
		}
		/// <summary>
		/// Properties are grandchildren of a file: the selected entry's parent must be a group
		/// whose own parent is a writable file, and that group must allow changes.
		/// </summary>
		protected bool CanDeleteProperty
		{
			get
			{
				ObservableCollection<EditEmiFilesDialogEntry> things = GetSelectedFilesAsGroup();
				if (things != null && things.Count == 1)
				{
					var parent = things[0].Parent as EditEmiFilesDialogEntry;
					if (parent != null)
					{
						var grandParent = parent.Parent as EditEmiFilesDialogFile;
						if (grandParent != null && !grandParent.ReadOnly)
						{
							return parent.GroupIsChangeable;
						}
					}
				}
				return false;
			}
		}
		protected bool CanOk { get { return true; } }
		protected bool CanCancel { get { return true; } }
		#endregion
		#endregion

		#region Constructors/destructors
		public EditEmiFilesDialogViewModel(object ownerViewModel)
		{
			_OWNER_VIEW_MODEL = ownerViewModel;
			DialogResult = DialogResult.ECancel;

			RebuildList();
		}
		#endregion

		#region Command methods

		#region Commands
		public ICommand NewCommand
		{
			get
			{
				return this.n_newCommand
					?? (this.n_newCommand = new RelayCommand(
						param => this.New(),
						param => this.CanNew)
					);
			}
		}
		public ICommand CopyCommand
		{
			get
			{
				return this.n_copyCommand
					?? (this.n_copyCommand = new RelayCommand(
						param => this.Copy(),
						param => this.CanCopy)
					);
			}
		}
		public ICommand DeleteCommand
		{
			get
			{
				return this.n_deleteCommand
					?? (this.n_deleteCommand = new RelayCommand(
						param => this.Delete(),
						param => this.CanDelete)
					);
			}
		}
		public ICommand ImportCommand
		{
			get
			{
				return this.n_importCommand
					?? (this.n_importCommand = new RelayCommand(
						param => this.Import(),
						param => this.CanImport)
					);
			}
		}
		public ICommand ExportCommand
		{
			get
			{
				return this.n_exportCommand
					?? (this.n_exportCommand = new RelayCommand(
						param => this.Export(),
						param => this.CanExport)
					);
			}
		}
		public ICommand AddPropertyCommand
		{
			get
			{
				return this.n_addPropertyCommand
					?? (this.n_addPropertyCommand = new RelayCommand(
						param => this.AddProperty(),
						param => this.CanAddProperty)
					);
			}
		}
		public ICommand DeletePropertyCommand
		{
			get
			{
				return this.n_deletePropertyCommand
					?? (this.n_deletePropertyCommand = new RelayCommand(
						param => this.DeleteProperty(),
						param => this.CanDeleteProperty)
					);
			}
		}
		public ICommand OkCommand
		{
			get
			{
				return this.n_okCommand
					?? (this.n_okCommand = new RelayCommand(
						param => this.Ok(),
						param => this.CanOk)
					);
			}
		}
		public ICommand CancelCommand
		{
			get
			{
				return this.n_cancelCommand
					?? (this.n_cancelCommand = new RelayCommand(
						param => this.Cancel(),
						param => this.CanCancel)
					);
			}
		}
		#endregion

		protected override void OnDispose()
		{
			base.OnDispose();

			n_newCommand = null;
			n_copyCommand = null;
			n_deleteCommand = null;
			n_cancelCommand = null;
		}

		/// <summary>
		/// ShowDialog returns only after the child dialog has closed, so its DialogResult can be
		/// read right away; every result other than EOk counts as cancelled.
		/// </summary>
		private bool ShowEditGroupDialog(EditEmiGroupDialogViewModel viewModel)
		{
			DialogService.ServiceLocator.Resolve<IDialogService>().ShowDialog(_OWNER_VIEW_MODEL, viewModel);

			if (viewModel.DialogResult != DialogResult.EOk) { return false; }

			return true;
		}

		private void New()
		{
			// The names and descriptions of all files are passed on, so the child dialog gets
			// every value already in use.
			string caption = LangMan[5505].Text;
			var names = Files.Select(file => file.Name).ToList();
			var descriptions = Files.Select(file => file.Description).ToList();

			var viewModel = new EditEmiGroupDialogViewModel()
			{
				DialogCaption = caption,
				Names = names,
				Descriptions = descriptions
			};

			if (ShowEditGroupDialog(viewModel))
			{
				EcEmi newEmi = new EcEmi();
				newEmi.Name = viewModel.Name;
				newEmi.Description = viewModel.Description;

				// Convert and add to list
				AddFileToList(EditEmiFilesDialogFile.Convert(newEmi));
			}
		}

		private void Copy()
		{
			ObservableCollection<EditEmiFilesDialogFile> emi = GetSelectedFilesAsEmi();

			if (emi == null || emi.Count != 1) { return; }

			// Tries the selected name unchanged first. While another file has the same name
			// (exact, case-sensitive match), it formats the next candidate: the first retry uses
			// text 348 with attempt 1, and later retries use text 349 with attempts 2, 3 and so
			// on. The description follows the same pattern.
			int attempt = 1;
			string newName = emi[0].Name;
			string newDescription = emi[0].Description;
			// Find new unique name
			while (Files.FirstOrDefault(file => { return file.Name.Equals(newName); }) != null)
			{
				newName = string.Format(LangMan[attempt == 1 ? 348 : 349].Text, emi[0].Name, attempt);
				newDescription = string.Format(LangMan[attempt == 1 ? 348 : 349].Text, emi[0].Description, attempt);
				attempt++;
			}

			string caption = LangMan[5506].Text;
			var names = Files.Select(file => file.Name).ToList();
			var descriptions = Files.Select(file => file.Description).ToList();

			var viewModel = new EditEmiGroupDialogViewModel()
			{
				DialogCaption = caption,
				Names = names,
				Descriptions = descriptions,
				Name = newName,
				Description = newDescription
			};

			// The new item is built from the selected item and then given the name and description
			// from the dialog.
			if (ShowEditGroupDialog(viewModel))
			{
				// Copy properties and add to list
				AddFileToList(new EditEmiFilesDialogFile(emi[0])
				{
					Name = viewModel.Name,
					Description = viewModel.Description
				});
			}
		}
		private void Delete()
		{
			ObservableCollection<EditEmiFilesDialogFile> emi = GetSelectedFilesAsEmi();
			if (emi != null && (emi.Count == 1 && DialogService.ServiceLocator.Resolve<IDialogService>()
				.ShowMessageBox(_OWNER_VIEW_MODEL, LangMan[5030].Text, EcDefaultSettings.ProductName, MessageBoxButton.YesNo,
					MessageBoxImage.Question) == MessageBoxResult.Yes))
			{
				// Removes the first file whose name matches the selection. Breaking at once after
				// Remove keeps the foreach from reading the collection after it has changed.
				foreach (var file in Files)
				{
					if (file.Name.Equals(emi[0].Name))
					{
						Files.Remove(file);
						FileCount = string.Format(LangMan[5003].Text, Files.Count());
						break;
					}
				}
			}
		}

		/// <summary>
		/// A file that fails to load shows its exception message and leaves the list unchanged. A
		/// file that loads is only added to the list and is written to disk when Ok runs.
		/// </summary>
		private void Import()
		{
			OpenFileDialogViewModel openFileViewModel = new OpenFileDialogViewModel();
			openFileViewModel.FileName = string.Empty;
			openFileViewModel.Title = LangMan[5031].Text;
			openFileViewModel.Filter = LangMan[5032].Text;
			openFileViewModel.Multiselect = false;
			if (DialogService.ServiceLocator.Resolve<IDialogService>().ShowOpenFileDialog(_OWNER_VIEW_MODEL, openFileViewModel) &&
				!string.IsNullOrEmpty(openFileViewModel.FileName))
			{
				try
				{
					EcEmi emi = new EcEmi();
					emi.Load(openFileViewModel.FileName);

					AddFileToList(EditEmiFilesDialogFile.Convert(emi));
				}
				catch (Exception ex)
				{
					DialogService.ServiceLocator.Resolve<IDialogService>().ShowMessageBox(_OWNER_VIEW_MODEL, ex.Message,
						EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		/// <summary>
		/// Writes the selected item as it stands in the dialog, unsaved edits included, at once and
		/// whether or not the dialog later ends with OK.
		/// </summary>
		private void Export()
		{
			ObservableCollection<EditEmiFilesDialogFile> emi = GetSelectedFilesAsEmi();

			if (emi != null && emi.Count == 1)
			{
				SaveFileDialogViewModel saveFileViewModel = new SaveFileDialogViewModel();
				// The proposed file name is the item's name with ".emi" appended; the user can
				// change it in the picker.
				saveFileViewModel.FileName = emi[0].Name + ".emi";
				saveFileViewModel.Title = LangMan[5033].Text;
				saveFileViewModel.Filter = LangMan[5032].Text;
				if (DialogService.ServiceLocator.Resolve<IDialogService>().ShowSaveFileDialog(_OWNER_VIEW_MODEL, saveFileViewModel) && !string.IsNullOrEmpty(saveFileViewModel.FileName))
				{
					try
					{
						EcEmi block = EditEmiFilesDialogFile.Convert(emi[0]);
						block.Export(saveFileViewModel.FileName);
					}
					catch (Exception ex)
					{
						DialogService.ServiceLocator.Resolve<IDialogService>().ShowMessageBox(_OWNER_VIEW_MODEL, ex.Message,
							EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
					}
				}
			}
		}

		private void AddProperty()
		{
			ObservableCollection<EditEmiFilesDialogEntry> group = GetSelectedFilesAsGroup();

			if (group != null && group.Count == 1)
			{
				EditEmiFilesDialogEntry emiGroup = group[0];

				string caption = LangMan[5500].Text;
				var names = emiGroup.Children.Select(file => file.Name).ToList();
				// Every child of the group is treated as a parameter entry to read its
				// description.
				var descriptions = emiGroup.Children.Select(file => ((EditEmiFilesDialogEntryParamGrp)file).Description).ToList();

				var viewModel = new EditEmiGroupDialogViewModel()
				{
					DialogCaption = caption,
					Names = names,
					Descriptions = descriptions,
					PropertyMode = true
				};

				if (ShowEditGroupDialog(viewModel))
				{
					// A new property starts with an empty value; its name, description, data type
					// and visibility come from the child dialog.
					emiGroup.Children.Add(new EditEmiFilesDialogEntryParamGrp(emiGroup)
					{
						Name = viewModel.Name,
						Description = viewModel.Description,
						DataType = viewModel.DataType,
						Visible = viewModel.Visible,
						Value = string.Empty
					});
				}
			}
		}
		/// <summary>
		/// Removes the selected property from its parent group's children. The return right after
		/// Remove keeps the foreach from going on over the changed collection.
		/// </summary>
		private void DeleteProperty()
		{
			ObservableCollection<EditEmiFilesDialogEntry> group = GetSelectedFilesAsGroup();

			if (group != null && group.Count == 1)
			{
				var parent = group[0].Parent as EditEmiFilesDialogEntry;
				if (parent != null)
				{
					foreach (var child in parent.Children)
					{
						if (child == group[0])
						{
							parent.Children.Remove(child);
							return;
						}
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Filters the selection down to file items; any other item is skipped, so the result can
		/// be empty but never null.
		/// </summary>
		private ObservableCollection<EditEmiFilesDialogFile> GetSelectedFilesAsEmi()
		{
			var emiFiles = new ObservableCollection<EditEmiFilesDialogFile>();

			if (SelectedFiles != null)
			{
				foreach (object record in SelectedFiles)
				{
					var file = record as EditEmiFilesDialogFile;
					if (file != null)
						emiFiles.Add(file);
				}
			}

			return emiFiles;
		}

		/// <summary>
		/// Filters the selection down to entry items (groups or properties); the predicates then
		/// tell the two apart by the type of the parent.
		/// </summary>
		private ObservableCollection<EditEmiFilesDialogEntry> GetSelectedFilesAsGroup()
		{
			var group = new ObservableCollection<EditEmiFilesDialogEntry>();

			if (SelectedFiles != null)
			{
				foreach (object record in SelectedFiles)
				{
					var file = record as EditEmiFilesDialogEntry;
					if (file != null)
						group.Add(file);
				}
			}

			return group;
		}

		/// <summary>
		/// Order matters here. Every writable EMI known to the manager is removed from disk first,
		/// and then each writable file in the list is saved, so files deleted in the dialog are not
		/// saved back. Read-only files are neither removed nor saved.
		/// </summary>
		private void Ok()
		{
			// Delete all files
			foreach (EcEmi emi in EcEmiManager.Instance.Emis)
			{
				if (!emi.ReadOnly)
				{
					EcEmiManager.Instance.IoManager.DeleteEmi(emi.FileName);
				}
			}

			// Add new files
			foreach (EditEmiFilesDialogFile file in Files)
			{
				if (!file.ReadOnly)
				{
					EditEmiFilesDialogFile.Convert(file).Save();
				}
			}

			// Reloads the manager from disk, so the rest of the program sees the saved set of
			// files.
			EcEmiManager.Instance.Load();

			DialogResult = DialogResult.EOk;
			OnRequestClose();
		}

		/// <summary>
		/// Leaves DialogResult at ECancel, and the edits in Files are discarded with this view
		/// model.
		/// </summary>
		private void Cancel()
		{
			OnRequestClose();
		}

		/// <summary>
		/// Replaces the whole collection rather than filling the old one, so the Files setter
		/// raises its change notice and the tree rebinds.
		/// </summary>
		private void RebuildList()
		{
			var list = new ObservableCollection<EditEmiFilesDialogFile>();
			foreach (EcEmi emi in EcEmiManager.Instance.Emis)
			{
				list.Add(EditEmiFilesDialogFile.Convert(emi));
			}
			Files = list;
			FileCount = string.Format(LangMan[5003].Text, Files.Count());

		}

		/// <summary>
		/// The only place besides Delete where Files changes size, so the count text is refreshed
		/// here.
		/// </summary>
		private void AddFileToList(EditEmiFilesDialogFile file)
		{
			Files.Add(file);
			FileCount = string.Format(LangMan[5003].Text, Files.Count());
		}
	}
}
