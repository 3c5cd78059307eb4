/*
 * Lets a WPF window own a Windows Forms dialog: the Forms ShowDialog takes an IWin32Window, and
 * this wrapper hands it the window's handle.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace EcViewModel.DialogService
{
    /// <summary>
    /// A WPF window seen as a Windows Forms owner window.
    /// </summary>
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        #region M_Variables
        private readonly IntPtr _HANDLE;
        #endregion

        /// <summary>
        /// Wraps the given window. Its handle is read now, so the window must have been shown.
        /// </summary>
        /// <param name="owner">The owner window.</param>
        public WindowWrapper(Window owner)
        {
            _HANDLE = (owner != null) ? new WindowInteropHelper(owner).Handle : IntPtr.Zero;
        }

        /// <summary>
        /// The window handle of the owner.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                return _HANDLE;
            }
        }
    }
}
