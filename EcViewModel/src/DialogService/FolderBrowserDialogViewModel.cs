/*
 * Plain settings holder for the folder picker: the wrapper reads all three values before showing
 * the dialog and writes SelectedPath back afterwards.
 */
namespace EcViewModel.DialogService
{
    public class FolderBrowserDialogViewModel : IFolderBrowserDialog
    {
        public string Description
        {
            get;
            set;
        }

        public string SelectedPath
        {
            get;
            set;
        }

        public bool ShowNewFolderButton
        {
            get;
            set;
        }
    }
}
