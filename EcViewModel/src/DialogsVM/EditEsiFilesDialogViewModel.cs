/*
 * View model for a dialog that lists the installed ESI files grouped by vendor. It lets the user
 * add files one by one, from a whole folder or from inside zip archives, delete the selected
 * files, or export one of them. Every change goes through the EcEsiManager created in the
 * constructor. After adding or deleting, RebuildCache rebuilds the manager's cache and RebuildList
 * regenerates the vendor, file and device tree together with the file count. Long steps run inside
 * ProgressDialogViewModelHelper.Show. Dialogs are resolved through ServiceLocator and owned by the
 * given owner view model, or by this one when no owner is given.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Input;
using EcBase;
using EcCore;
using EcResources.Language;
using EcResources.Logger;
using EcViewModel.DialogService;
using EcEniEngine;
using System.Windows;

namespace EcViewModel.DialogsVM
{
    public class EditEsiFilesDialogViewModel : ViewModelBase
    {
        #region Constructor.

        public EditEsiFilesDialogViewModel(EcBaseEniEngine eniEngine, object ownerViewModel = null)
        {
            _ESI_MANAGER = EcEsiManager.Create(eniEngine);
            // Every dialog and progress window opened by this class uses this owner; without an
            // owner argument, the dialog itself is the owner.
            _OWNER_VIEW_MODEL = ownerViewModel == null ? this : ownerViewModel;

            // The list is filled right away; if the manager has no Devices, RebuildList returns
            // early and Vendors stays null.
            RebuildList();
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            n_addCommand = null;
            n_addFolderCommand = null;
            n_deleteCommand = null;
            n_cancelCommand = null;
        }

        #endregion

        #region Properties.

        private string n_fileCount;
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

        private IEnumerable<EditEsiFilesDialogVendor> n_vendors;
        public IEnumerable<EditEsiFilesDialogVendor> Vendors
        {
            get { return n_vendors; }
            set
            {
                if (n_vendors != value)
                {
                    n_vendors = value;
                    OnPropertyChanged("Vendors");
                }
            }
        }

        /// <summary>
        /// The value is untyped because it holds whatever the view's selection contains;
        /// GetSelectedFilesAsEsi later keeps only the EditEsiFilesDialogFile items.
        /// </summary>
        private System.Collections.IEnumerable n_selectedFiles;
        public System.Collections.IEnumerable SelectedFiles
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

        #region Commands.

        private ICommand n_addCommand;
        public ICommand AddCommand
        {
            get
            {
                return n_addCommand ?? (n_addCommand = new RelayCommand(
                       param => Add(),
                       param => CanAdd));
            }
        }

        private ICommand n_addFolderCommand;
        public ICommand AddFolderCommand
        {
            get
            {
                return n_addFolderCommand ?? (n_addFolderCommand = new RelayCommand(
                       param => AddFolder(),
                       param => CanAddFolder));
            }
        }

        private ICommand n_deleteCommand;
        public ICommand DeleteCommand
        {
            get
            {
                return n_deleteCommand ?? (n_deleteCommand = new RelayCommand(
                       param => Delete(),
                       param => CanDelete));
            }
        }

        private ICommand n_exportCommand;
        public ICommand ExportCommand
        {
            get
            {
                return n_exportCommand ?? (n_exportCommand = new RelayCommand(
                       param => Export(),
                       param => CanExport));
            }
        }

        private ICommand n_cancelCommand;
        public ICommand CancelCommand
        {
            get
            {
                return n_cancelCommand ?? (n_cancelCommand = new RelayCommand(
                       param => Cancel(),
                       param => CanClose));
            }
        }

        #endregion

        #region Commands check.

        protected bool CanAdd
        {
            get { return true; }
        }

        protected bool CanAddFolder
        {
            get { return true; }
        }

        /// <summary>
        /// Builds a fresh filtered collection on each query, so the result always follows the
        /// current SelectedFiles.
        /// </summary>
        protected bool CanDelete
        {
            get
            {
                var selectedFiles = GetSelectedFilesAsEsi();
                if (selectedFiles != null && selectedFiles.Count > 0)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Export writes a single target file, so it is enabled only when exactly one file is
        /// selected.
        /// </summary>
        protected bool CanExport
        {
            get
            {
                var selectedFiles = GetSelectedFilesAsEsi();
                if (selectedFiles != null && selectedFiles.Count == 1)
                    return true;
                return false;
            }
        }

        #endregion

        #region Commands actions.

        private void AddFolder()
        {
            IFolderBrowserDialog folderBrowserDialog = new FolderBrowserDialogViewModel();
            folderBrowserDialog.Description = LangMan[828].Text;

            if (ServiceLocator.Resolve<IDialogService>().ShowFolderBrowserDialog(_OWNER_VIEW_MODEL, folderBrowserDialog))
            {
                string[] files = null;
                // The recursive file search runs inside the progress dialog and fills the captured
                // files array. AddFiles runs only if Show returns true and at least one file was
                // found.
                if (ProgressDialogViewModelHelper.Show(_OWNER_VIEW_MODEL, LangMan[844].Text, () =>
                {
                    files = System.IO.Directory.EnumerateFiles(folderBrowserDialog.SelectedPath, "*.*",
                            SearchOption.AllDirectories).ToArray();
                }) && files != null && files.Any())
                {
                    AddFiles(files);
                }
            }
        }

        private void Add()
        {
            IOpenFileDialog openFileDialog = new OpenFileDialogViewModel();
            openFileDialog.FileName = string.Empty;
            openFileDialog.Title = LangMan[821].Text;
            openFileDialog.Filter = LangMan[822].Text;
            openFileDialog.Multiselect = true;

            if (ServiceLocator.Resolve<IDialogService>().ShowOpenFileDialog(_OWNER_VIEW_MODEL, openFileDialog))
            {
                if (openFileDialog.FileNames == null || openFileDialog.FileNames.Length == 0)
                    return;

                AddFiles(openFileDialog.FileNames);
            }
        }

        /// <summary>
        /// The folder name joins the system temp path with the current file time, giving
        /// "&lt;temp&gt;\EC-Engineer_&lt;number&gt;\". The trailing backslash lets callers append a
        /// file name directly, as AddEsiFiles does for its backups.
        /// </summary>
        private static string CreateTempPath()
        {
            var path = string.Format("{0}\\EC-Engineer_{1}\\", Path.GetTempPath().TrimEnd('\\'), DateTime.Now.ToFileTime());
            System.IO.Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// The delete is recursive, so it also removes archive contents extracted below this
        /// folder.
        /// </summary>
        private static void DeleteTempPath(string tempPath)
        {
            System.IO.Directory.Delete(tempPath, true);
        }

        private void AddFiles(IEnumerable<string> files)
        {
            // Extracted XML paths point into tempPath, so AddEsiFiles must finish before the
            // folder is deleted. The folder is deleted whether or not Show returned true.
            var tempPath = CreateTempPath();
            List<string> esiFiles = new List<string>();
            if (ProgressDialogViewModelHelper.Show(_OWNER_VIEW_MODEL, LangMan[843].Text, () => EnumerateEsiFiles(files, tempPath, esiFiles)))
                AddEsiFiles(esiFiles.ToArray());

            DeleteTempPath(tempPath);
        }

        /// <summary>
        /// Zip files are unpacked and their contents scanned again by recursion, so archives nested
        /// inside archives are handled as well. Only .xml files that EcEsiManager.IsEsiFile accepts
        /// are collected; every other file is ignored. Extensions are compared in lower case, so
        /// ".ZIP" matches too.
        /// </summary>
        private void EnumerateEsiFiles(IEnumerable<string> files, string tempFolder, ICollection<string> esiFiles)
        {
            foreach (string file in files)
            {
                FileInfo fi = new FileInfo(file);
                if (fi.Extension.ToLower().Equals(".zip"))
                {
                    string tempPath;
                    int number = 0;
                    // Finds the first free numbered subfolder: if "0" and "1" already exist, the
                    // loop tries 0, then 1, then 2 and stops at "\2".
                    do
                    {
                        tempPath = string.Format("{0}\\{1}", tempFolder.TrimEnd('\\'), number++);
                    } while (Directory.Exists(tempPath));
                
                    ZipHelper.UnZipFile(file, tempPath);
                    // The recursion passes the outer tempFolder rather than tempPath, so a nested
                    // archive gets its own numbered folder beside this one.
                    EnumerateEsiFiles(System.IO.Directory.EnumerateFiles(tempPath, "*.*",
                        SearchOption.AllDirectories).ToArray(), tempFolder, esiFiles);
                }
                else if (fi.Extension.ToLower().Equals(".xml") && EcEsiManager.IsEsiFile(file))
                {
                    esiFiles.Add(file);
                }
            }
        }

        public static class ZipHelper
        {
            /// <summary>
            /// The script always goes to the same file name in the temp folder, replacing any
            /// earlier copy. The call blocks until cscript exits.
            /// </summary>
            private static void RunWScript(string sLines)
            {
                string sTempFileName;

                sTempFileName = Path.GetTempPath();
                sTempFileName = sTempFileName + "ecengineer.installer.vbs";
                if (File.Exists(sTempFileName))
                    File.Delete(sTempFileName);

                // Write the script to a file in the temp folder.
                StreamWriter writer = new StreamWriter(sTempFileName);
                writer.Write(sLines);
                writer.Close();

                // Execute the text file and wait.
                Process process = new Process();
                process.StartInfo.FileName = "cscript";
                // //B runs the script in batch mode and //Nologo hides the banner. The script path
                // is quoted so spaces in the temp path survive.
                process.StartInfo.Arguments = "//B //Nologo \"" + sTempFileName + "\"";
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.Start();
                process.WaitForExit();

                process.Close();
            }

            /// <summary>
            /// Recursion clears subfolders first, then this folder's files. The appended backslash
            /// makes sure the path is treated as a directory.
            /// </summary>
            private static void RemoveReadOnlyFlag(string path)
            {
                path = path.TrimEnd('\\') + "\\";
                foreach (string dir in Directory.GetDirectories(path))
                    RemoveReadOnlyFlag(dir);

                foreach (string file in Directory.GetFiles(path))
                {
                    FileInfo fileInfo = new FileInfo(file);
                    if (fileInfo.IsReadOnly)
                        fileInfo.IsReadOnly = false;
                }
            }

            public static void UnZipFile(string zipFile, string folder)
            {
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
                // Double quotes in both paths are doubled, which escapes them inside the VBScript
                // string literals. A null path becomes an empty string.
                string script = string.Format("set sa = CreateObject(\"Shell.Application\")\r\nset filesInzip=sa.NameSpace(\"{0}\").items\r\nsa.NameSpace(\"{1}\").CopyHere filesInzip, 4",
                    (zipFile ?? string.Empty).Replace("\"", "\"\""), (folder ?? string.Empty).Replace("\"", "\"\""));
                RunWScript(script);
                // Extracted files can be read-only; clearing the flag lets the recursive
                // Directory.Delete in DeleteTempPath remove them.
                RemoveReadOnlyFlag(folder);
            }
        }

        private void AddEsiFiles(string[] files)
        {
            bool overwrite = false;
            string tempPath;

            // Only one question is asked: the first file the manager already knows triggers a
            // Yes/No/Cancel prompt, and the loop stops there. Yes overwrites every existing file,
            // No skips them all, and Cancel returns before anything has changed. If no file is
            // known yet, nobody is asked.
            foreach (var file in files)
            {
                if (_ESI_MANAGER.FindEsi(file) != null)
                {
                    MessageBoxResult result =
                        ServiceLocator
                            .Resolve<IDialogService>()
                            .ShowMessageBox(
                _OWNER_VIEW_MODEL,
                LangMan[823].Text, 
                EcDefaultSettings.ProductName,
                                MessageBoxButton.YesNoCancel, MessageBoxImage.Question);


                    if (result == MessageBoxResult.Yes)
                    {
                        overwrite = true;
                        break;
                    }
                    if (result == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                    break;
                }
            }

            tempPath = CreateTempPath();
            List<string> updatedFiles = new List<string>();
            // When overwriting, each installed ESI with a matching name is first exported into the
            // temp folder under the new file's name. This backup is what the restore step below
            // reads. Without overwrite, already known files are dropped from the list.
            foreach (var file in files)
            {
                if(overwrite)
                {
                    if (_ESI_MANAGER.FindEsi(file) != null)
                    {
                        string existingEsi = _ESI_MANAGER.FindEsi(file);
                        _ESI_MANAGER.ExportEsi(existingEsi, tempPath + Path.GetFileName(file));
                    }
                }
                else if (_ESI_MANAGER.FindEsi(file) != null)
                {
                    continue;
                }

                updatedFiles.Add(file);
            }

            EcEsiManager.AddEsiResult addEsiResult = null;
            ProgressDialogViewModelHelper.Show(_OWNER_VIEW_MODEL, LangMan[841].Text, () =>
                {
                    addEsiResult = _ESI_MANAGER.AddEsiWithReferences(updatedFiles.ToArray(), LangMan.ActiveLanguageKey.Key.ToString());
                });
            // A null result, whether from the manager or because the progress action did not run,
            // ends the method here, before the temp folder is deleted and before the list is
            // rebuilt.
            if (addEsiResult == null)
                return;

            int failedAddedEsi = 0;
            List<string> restore = new List<string>();

            // A file counts as failed at its first entry whose type is neither TEsiError nor
            // TDeviceNameDifferent. A name or product-code conflict shows a message first. The
            // newly added ESI is then deleted, any backup is queued for restore, and the break
            // ensures each file is counted once.
            foreach (EcEsiManager.AddEsiResult.File result in addEsiResult.Files)
            {
                if (result.Enties.Count != 0)
                {
                    foreach (EcEsiManager.AddEsiResult.Entry entryElement in result.Enties)
                    {
                        if (entryElement.Type != EcEsiManager.AddEsiResult.EType.TEsiError &&
                            entryElement.Type != EcEsiManager.AddEsiResult.EType.TDeviceNameDifferent)
                        {
                            if (entryElement.Type == EcEsiManager.AddEsiResult.EType.TDeviceNameConflict)
                            {
                                // The message text depends on ArgList positions 0 to 2; the
                                // product-code message below also uses position 3 as a path.
                                ServiceLocator
                        .Resolve<IDialogService>()
                        .ShowMessageBox(
                            _OWNER_VIEW_MODEL,                                    
                                String.Format(LangMan[825].Text,
                                    Path.GetFileName(result.Name), entryElement.ArgList[0],
                                    entryElement.ArgList[1],
                                    entryElement.ArgList[2]), EcDefaultSettings.ProductName,
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }

                            if (entryElement.Type == EcEsiManager.AddEsiResult.EType.TProductCodeConflict)
                            {
                                String localization = String.Format(LangMan[826].Text,
                                    Path.GetFileName(result.Name), entryElement.ArgList[0], entryElement.ArgList[1],
                                    entryElement.ArgList[2], Path.GetFileName((string)entryElement.ArgList[3]));

                                ServiceLocator
                        .Resolve<IDialogService>()
                        .ShowMessageBox(
                            _OWNER_VIEW_MODEL,  
                            localization, EcDefaultSettings.ProductName,
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                               
                            }

                            string path = _ESI_MANAGER.FindEsi(result.Name);

                            _ESI_MANAGER.DeleteEsi(path);
                            // A backup exists only when the overwrite branch exported an earlier
                            // version under this file name.
                            if (File.Exists(tempPath + Path.GetFileName(result.Name)))
                            {
                                restore.Add(tempPath + Path.GetFileName(result.Name));
                            }

                            ++failedAddedEsi;
                            break;
                        }
                    }
                }
            }

            // If any file failed, the saved backups are added back. When there are no backups, the
            // cache is rebuilt here, and it is rebuilt again further down.
            if (failedAddedEsi > 0)
            {
                if (restore.Count > 0)
                {
                    ProgressDialogViewModelHelper.Show(_OWNER_VIEW_MODEL, LangMan[841].Text, () =>
                    {
                        _ESI_MANAGER.AddEsiWithReferences(restore.ToArray(), LangMan.ActiveLanguageKey.Key.ToString());
                    });
                }
                else
                {
                    RebuildCache();
                }
            }

            // This happens only after the restore, because the restore reads the backups from this
            // folder.
            DeleteTempPath(tempPath);

            RebuildCache();
            RebuildList();
        }

        private void Delete()
        {
            var selectedFiles = GetSelectedFilesAsEsi();
            if (selectedFiles != null && selectedFiles.Count > 0)
            {
                MessageBoxResult dialogResult =
                ServiceLocator
                            .Resolve<IDialogService>()
                            .ShowMessageBox(
                                _OWNER_VIEW_MODEL,
                                LangMan[831].Text, EcDefaultSettings.ProductName,
                                MessageBoxButton.YesNo, MessageBoxImage.Question);
                // The && means nothing is deleted unless the user answered Yes. The predicate
                // Count calls DeleteEsi for every selected file, and the cache and list are
                // rebuilt only if at least one delete returned true.
                if (dialogResult == MessageBoxResult.Yes && selectedFiles.Count(esiFile => _ESI_MANAGER.DeleteEsi(esiFile.Path)) > 0)
                {
                    RebuildCache();
                    RebuildList();
                }
            }
        }

        /// <summary>
        /// Never returns null; with no selection the collection is empty, so the callers' null
        /// checks always pass.
        /// </summary>
        private ObservableCollection<EditEsiFilesDialogFile> GetSelectedFilesAsEsi()
        {
            var selectedFiles = new ObservableCollection<EditEsiFilesDialogFile>();
            if (SelectedFiles != null)
            {
                foreach (var obj in SelectedFiles)
                {
                    EditEsiFilesDialogFile esiFile = obj as EditEsiFilesDialogFile;
                    if (esiFile != null)
                        selectedFiles.Add(esiFile);
                }
            }
            return selectedFiles;
        }

        private void Export()
        {
            var selectedFiles = GetSelectedFilesAsEsi();
            if (selectedFiles != null && selectedFiles.Count == 1)
            {
                ISaveFileDialog saveFileDialog = new SaveFileDialogViewModel();
                saveFileDialog.FileName = selectedFiles[0].FileName;
                saveFileDialog.Title = LangMan[824].Text;
                saveFileDialog.Filter = LangMan[822].Text;

                // Export runs only when the save dialog was confirmed and a file name was given.
                if (ServiceLocator.Resolve<IDialogService>().ShowSaveFileDialog(_OWNER_VIEW_MODEL, saveFileDialog)
                    && !string.IsNullOrEmpty(saveFileDialog.FileName))
                {

                    _ESI_MANAGER.ExportEsi(selectedFiles[0].Path, saveFileDialog.FileName);
                }
            }
        }

        private void Cancel()
        {
            ProgressDialogViewModelHelper.Show(_OWNER_VIEW_MODEL, LangMan[841].Text, () =>
            {
                // The cache is reloaded for the active language before the dialog closes.
                _ESI_MANAGER.LoadCache(LangMan.ActiveLanguageKey.Key.ToString(), false);
            });
            OnRequestClose();
        }

        #endregion

        #region Methods.

        /// <summary>
        /// Passing this handler to BuildCache means no reference, invalid ESI, duplicate device or
        /// invalid device findings are reported during the rebuild.
        /// </summary>
        public class EmptyReferenceHandler : EcEsiManagerEsiReferenceHandler
        {
            public override void OnEsiReferenceFound(string esiName, string reference)
            {
            }
       
            public override void OnInvalidEsiFound(string esiName, int line, int pos, string msg)
            {
            }

            public override void OnDuplicateDeviceFound(string esiName1, string esiName2, uint vendorId, uint productCode, uint revisionNo)
            {
            }

            public override void OnInvalidDeviceFound(string esiName, uint vendorId, uint productCode, uint revisionNo)
            {
            }
        }

        private void RebuildCache()
        {
            ProgressDialogViewModelHelper.Show(_OWNER_VIEW_MODEL, LangMan[841].Text, () =>
                    {
                        _ESI_MANAGER.BuildCache(LangMan.ActiveLanguageKey.Key.ToString(),
                            new EmptyReferenceHandler());
                    });
        }

        private void RebuildList()
        {
            if (_ESI_MANAGER.Devices == null)
                return;

            // Each vendor wrapper queries its own files and devices in its constructor. ToList
            // fixes the result, so the Sum below and the view see the same objects without
            // querying again.
            Vendors = _ESI_MANAGER.GetAllVendors().Select(vendor => new EditEsiFilesDialogVendor(_ESI_MANAGER, vendor.Id)
                                                     {
                                                         Icon = EcUtility.ArrayToImage(vendor.ImageData),
                                                         Name = vendor.Name
                                                     }).ToList();

            // The count is the total number of files across all vendors; for example, two vendors
            // with 3 and 4 files give 7.
            FileCount = String.Format(LangMan[816].Text, Vendors.Sum(vendor => vendor.Files.Count));
        }

        #endregion

        #region Data.

        /// <summary>
        /// Created once in the constructor and used by every add, delete, export and cache step.
        /// </summary>
        private readonly EcEsiManager _ESI_MANAGER;
        private readonly object _OWNER_VIEW_MODEL;

        #endregion
    }
}
