/*
 * Open-file settings: the shared file-dialog defaults plus Multiselect, which starts false.
 */
namespace EcViewModel.DialogService
{
    public class OpenFileDialogViewModel : FileDialogViewModel, IOpenFileDialog
    {
        #region IOpenFileDialog Members

        public bool Multiselect
        {
            get;
            set;
        }
        #endregion IOpenFileDialog Members
    }
}
