/*
 * Builds the text for an about dialog and offers two commands: one closes the dialog, the other
 * opens a mail link. The product name comes from a language resource. When the engine has a
 * configuration-expiry restriction, its date is appended to that name. The version line formats
 * the executable's version string into another localized text.
 */
using EcResources.Language;
using EcBase;
using EcEniEngine;
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace EcViewModel.DialogsVM {
    public class AboutDialogViewModel : ViewModelBase {

        #region Constructor.

        public AboutDialogViewModel() {
            ProductName = LangMan[601].Text;

            // Only the first ConfigExpire restriction counts, because of the break. Its Data is
            // cast straight to DateTime, so any other object stored there would throw
            // InvalidCastException.
            foreach (EcEniEngine.EcEniEngine.Restriction restrict in EcEniEngine.EcEniEngine.Restrictions) {
                if (restrict.Type.Equals(EcEniEngine.EcEniEngine.Restriction.EType.ConfigExpire))
                {
                    System.DateTime result = (DateTime)restrict.Data;
                    // Day and month are zero-padded to two digits and the year to four, so day 5
                    // of month 3 starts as "05.03." followed by the year.
                    string dateString = string.Format("{0:D2}.{1:D2}.{2:D4}", result.Day, result.Month, result.Year);

                    ProductName += " " + string.Format(
                        LangMan[611].Text, dateString);
                    break;
                }
            }
 
            Version = String.Format(LangMan[602].Text,
                   EcBaseDefaultSettings.ExecutableVersionString);
        }

        /// <summary>
        /// Nulling the cached commands means their getters would build new RelayCommand instances
        /// if they were read again after disposal.
        /// </summary>
        protected override void OnDispose() {
            base.OnDispose();
            n_cancelCommand = null;
            n_sendMailCommand = null;
        }

        #endregion

        #region Properties.

        public string Version { get; set; }

        public string ProductName { get; set; }

        #endregion

        #region Commands.

        private ICommand n_cancelCommand;
        public ICommand CancelCommand {
            get {
                // The command is created on first access and then reused; CanClose comes from the
                // base class.
                return n_cancelCommand ?? (n_cancelCommand = new RelayCommand(
                       param => Cancel(),
                       param => CanClose));
            }
        }

        private ICommand n_sendMailCommand;
        public ICommand SendMailCommand {
            get {
                return n_sendMailCommand ?? (n_sendMailCommand = new RelayCommand(
                       param => SendMail(),
                       param => CanSendMail));
            }
        }

        #endregion

        #region Commands check.

        protected bool CanSendMail {
            get {
                return true;
            }
        }

        #endregion

        #region Commands action.

        private void Cancel() {
            OnRequestClose();
        }

        private void SendMail() {
            // The localized address becomes a mailto URI, and Process.Start passes it to the
            // shell, which opens whatever handles that scheme.
            string mailTo = "mailTo:" + LangMan[608].Text;
            Process.Start(mailTo);
        }


        #endregion
    }
}
