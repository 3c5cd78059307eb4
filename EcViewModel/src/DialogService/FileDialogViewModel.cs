/*
 * Base settings shared by the open and save file dialog view models; the wrappers copy these
 * values into the Windows Forms dialogs when they are constructed.
 */
using System;

namespace EcViewModel.DialogService
{
    public abstract class FileDialogViewModel : IFileDialog
    {
        public bool AddExtension
        {
            get;
            set;
        }

        public bool CheckFileExists
        {
            get;
            set;
        }

        public bool CheckPathExists
        {
            get;
            set;
        }

        public string DefaultExt
        {
            get;
            set;
        }

        public string FileName
        {
            get;
            set;
        }

        public string[] FileNames
        {
            get;
            set;
        }

        public string Filter
        {
            get;
            set;
        }

        public string InitialDirectory
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        public bool RestoreDirectory
        {
            get;
            set;
        }

        #region Ctor
        /// <summary>
        /// Defaults suit opening: the file and path must exist, an extension is added, and the
        /// start folder is restored. Strings start empty rather than null, and FileNames holds one
        /// empty string rather than being empty. SaveFileDialogViewModel turns the existence checks
        /// off.
        /// </summary>
        protected FileDialogViewModel()
        {
            AddExtension = true;
            CheckFileExists = true;
            CheckPathExists = true;
            DefaultExt = String.Empty;
            FileName = String.Empty;
            FileNames = new String[] { String.Empty };
            Filter = String.Empty;
            InitialDirectory = String.Empty;
            Title = String.Empty;
            RestoreDirectory = true;
        }
        #endregion Ctor
    }
}
