/*
 * A dialog view model that shows whether something is installed, offers a use-endpoint flag, and
 * shows the IPv4 addresses of a chosen network adapter. Installed drives CanOk and CanDownload.
 * These gate OkCommand and DownloadCommand, so OK works only once Installed is true and Download
 * only while it is false. DialogResult starts as ECancel, and only Ok changes it to EOk before
 * asking to close. Any other close therefore reports cancel.
 */
using System;
using System.Windows.Input;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Diagnostics;

using EcViewModel.DialogService;

namespace EcViewModel.DialogsVM
{
    public class EoeEndpointDialogViewModel : ViewModelBase
    {
        private ICommand n_okCommand;
        private ICommand n_cancelCommand;
        private ICommand n_downloadCommand;

        private bool n_installed;
        private bool n_useEoeEndpoint;
        private EcCore.NetworkAdapterProperties n_assignedNetworkAdapter = null;

        public DialogResult DialogResult { get; private set; }

        public bool CanOk
        {
            get { return this.Installed; }
        }

        public bool CanDownload
        {
            get { return !this.Installed; }
        }

        public bool Installed
        {
            get { return this.n_installed; }
            set
            {
                if (this.n_installed != value)
                {
                    this.n_installed = value;
                    OnPropertyChanged("Installed");
                }
            }
        }

        /// <summary>
        /// Picks one of two language-table texts from Installed.
        /// </summary>
        public string Status
        {
            get
            {
                if (!this.Installed)
                {
                    return LangMan[953].Text;
                }
                return LangMan[952].Text;
            }
        }

        public bool UseEoeEndpoint
        {
            get { return this.n_useEoeEndpoint; }
            set
            {
                if (this.n_useEoeEndpoint != value)
                {
                    this.n_useEoeEndpoint = value;
                    OnPropertyChanged("UseEoeEndpoint");
                }
            }
        }

        public string IpAddress
        {
            get
            {
                if (this.AssignedNetworkAdapter == null)
                {
                    return String.Empty;
                }

                IPInterfaceProperties properties = this.AssignedNetworkAdapter.NetworkAdapter.GetIPProperties();
                if (properties == null)
                {
                    return String.Empty;
                }

                string ips = string.Empty;
                foreach (UnicastIPAddressInformation unicastAddress in properties.UnicastAddresses)
                {
                    if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        // A separator goes in only after the first address, so there is no leading
                        // or trailing comma.
                        if (ips.Length > 0)
                        {
                            ips += ", ";
                        }
                        ips += unicastAddress.Address.ToString();
                    }
                }

                return ips;
            }
        }

        public EcCore.NetworkAdapterProperties AssignedNetworkAdapter
        {
            get { return this.n_assignedNetworkAdapter; }
            set
            {
                // The setter compares references and notifies only on a real change. IpAddress is
                // announced too because it is derived from this adapter, so bound address text
                // refreshes with the selection.
                if (this.n_assignedNetworkAdapter != value)
                {
                    this.n_assignedNetworkAdapter = value;
                    OnPropertyChanged("IpAddress");
                    OnPropertyChanged("AssignedNetworkAdapter");
                }
            }
        }

        /// <summary>
        /// This property raises no change notification, so bindings do not see a list replaced
        /// after binding.
        /// </summary>
        public List<EcCore.NetworkAdapterProperties> NetworkAdapters { get; set; }

        public EoeEndpointDialogViewModel()
        {
            // Cancel and any close not done through Ok leave this default.
            this.DialogResult = DialogResult.ECancel;
        }

        public ICommand OkCommand
        {
            get
            {
                // The command is created once on first read and cached, so every read returns the
                // same instance. Its can-execute reads CanOk each time it is queried.
                return this.n_okCommand ??
                    (this.n_okCommand = new RelayCommand(
                    p =>
                    {
                        this.Ok();
                    },
                    p =>
                    {
                        return this.CanOk;
                    }));
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return this.n_cancelCommand ??
                    (this.n_cancelCommand = new RelayCommand(
                    p =>
                    {
                        this.Cancel();
                    },
                    p =>
                    {
                        // CanClose comes from ViewModelBase.
                        return this.CanClose;
                    }));
            }
        }

        public ICommand DownloadCommand
        {
            get
            {
                return this.n_downloadCommand ??
                    (this.n_downloadCommand = new RelayCommand(
                    p =>
                    {
                        this.Download();
                    },
                    p =>
                    {
                        return this.CanDownload;
                    }));
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            this.n_cancelCommand = null;
        }

        private void Ok()
        {
            // The result is set before the close request, so whatever handles the close already
            // sees EOk.
            DialogResult = DialogResult.EOk;
            this.OnRequestClose();
        }

        private void Cancel()
        {
            this.OnRequestClose();
        }

        private void Download()
        {
            // Opens a download web page through the shell's default handler. CanDownload disables
            // this once Installed is true.
            Process.Start("http://openvpn.net/index.php/download/community-downloads.html");
        }
    }
}
