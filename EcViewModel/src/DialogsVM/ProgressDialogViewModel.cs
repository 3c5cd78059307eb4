/*
 * Runs a DoWork handler on a BackgroundWorker while a modal progress dialog is open. Show builds
 * the view model, whose constructor starts the worker at once, and then shows the dialog through
 * IDialogService. When the work ends, WorkerCompleted logs any exception and sets CloseSignal so
 * the view can close. The worker subclass keeps a reference to the dialog so the work can set the
 * text and the bar. Cancelling only sets a flag the work must poll, and Show returns false when it
 * was pressed.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using EcBase;
using EcResources;
using EcResources.Logger;
using EcViewModel.DialogService;

namespace EcViewModel.DialogsVM
{
  [DesignerCategory("")]
  public class ProgressDialogViewModelWorker : BackgroundWorker
  {
    private ProgressDialogViewModel n_dialog;
    public Boolean CancelPressed { get; set; }

    public ProgressDialogViewModelWorker(ProgressDialogViewModel dialog)
    {
      this.n_dialog = dialog;
    }

    /// <summary>
    /// Releases the reference to the dialog view model.
    /// </summary>
    protected override void Dispose(Boolean disposing)
    {
      this.n_dialog = null;
    }

    public void UpdateText(String text)
    {
      this.n_dialog.Text = text;
    }

    /// <summary>
    /// Switches from the indeterminate bar to a bounded one; Value is left as it was.
    /// </summary>
    public void UseProgressBar(Int32 start, Int32 end)
    {
      this.n_dialog.IsIndeterminate = false;
      this.n_dialog.Minimum         = start;
      this.n_dialog.Maximum         = end;
    }

    public void SetProgressBar(Int32 value)
    {
      this.n_dialog.Value = value;
    }

    public void UpdateProgress()
    {
      // Steps by one but stops at Maximum, e.g. with Maximum 10 a Value of 10 stays 10.
      if (this.n_dialog.Value < this.n_dialog.Maximum)
      {
        this.n_dialog.Value++;
      }
    }
  }

  public class ProgressDialogViewModel : ViewModelBase
  {
    private ProgressDialogViewModelWorker n_worker;
    private ICommand n_cancelCommand;
    private String   n_text;
    private Boolean  n_closeSignal;
    private Boolean  n_isIndeterminate;
    private Int32    n_value;
    private Int32    n_minimum;
    private Int32    n_maximum;


    #region Initialization
    /// <summary>
    /// The worker starts inside the constructor, so DoWork may run before the dialog is shown.
    /// </summary>
    private ProgressDialogViewModel(DoWorkEventHandler doWork, Boolean supportsCancellation)
    {
      this.IsIndeterminate = true;
      this.Text = base.LangMan[(Int32)EiK.PleaseWait].Text;

      this.n_worker = new ProgressDialogViewModelWorker(this)
      {
        WorkerSupportsCancellation = supportsCancellation,
      };

      this.n_worker.DoWork             += doWork;
      this.n_worker.RunWorkerCompleted += this.WorkerCompleted;
      this.n_worker.RunWorkerAsync();

    }
    #endregion // Initialization


    #region Properties
    #region Text
    public String Text
    {
      get { return this.n_text; }
      set
      {
        this.n_text = value;
        base.OnPropertyChanged("Text");
      }
    }
    #endregion

    #region Value
    public Int32 Value
    {
      get { return this.n_value; }
      set
      {
        this.n_value = value;
        base.OnPropertyChanged("Value");
      }
    }
    #endregion

    #region IsIndeterminate
    public Boolean IsIndeterminate
    {
      get { return this.n_isIndeterminate; }
      set
      {
        this.n_isIndeterminate = value;
        base.OnPropertyChanged("IsIndeterminate");
      }
    }
    #endregion

    #region Minimum
    public Int32 Minimum
    {
      get { return this.n_minimum; }
      set
      {
        this.n_minimum = value;
        base.OnPropertyChanged("Minimum");
      }
    }
    #endregion

    #region Maximum
    public Int32 Maximum
    {
      get { return this.n_maximum; }
      set
      {
        this.n_maximum = value;
        base.OnPropertyChanged("Maximum");
      }
    }
    #endregion

    #region CloseSignal
    public Boolean CloseSignal
    {
      get { return this.n_closeSignal; }
      set
      {
        this.n_closeSignal = value;
        base.OnPropertyChanged("CloseSignal");
      }
    }
    #endregion

    public Boolean CanCancel
    {
      // Disabled while disposing, when the worker does not support cancelling, or once cancel has
      // been pressed.
      get { return !this.isDisposing && this.n_worker.WorkerSupportsCancellation && !this.n_worker.CancelPressed; }
    }

    public Boolean CancelPressed
    {
      get { return this.n_worker.CancelPressed; }
    }
    #endregion // Properties


    #region Commands
    public ICommand CancelCommand
    {
      get
      {
        return this.n_cancelCommand ?? (this.n_cancelCommand = new RelayCommand(
          param => { this.Cancel(); },
          param => { return this.CanCancel; }
        ));
      }
    }
    #endregion // Commands


    /// <summary>
    /// Any exception from the work is logged here and not rethrown, and the dialog is told to close
    /// either way.
    /// </summary>
    private void WorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
    {
      if (e.Error != null)
      {
        LogManager.GlobalLogger.LogException(e.Error, LogMsg.Internal, e.Error.Message);
      }
      this.CloseSignal = true;
    }

    protected override void OnDispose()
    {
      base.OnDispose();

      this.n_worker        = null;
      this.n_cancelCommand = null;
    }

    /// <summary>
    /// Only shows the cancelled text and sets the flag; the work stops only if it checks
    /// CancelPressed.
    /// </summary>
    private void Cancel()
    {
      this.Text = base.LangMan[(Int32)EiK.ProgressCancelled].Text;
      this.n_worker.CancelPressed = true;
    }

    /// <summary>
    /// Blocks until the dialog closes and then disposes the view model. It returns false only if
    /// cancel was pressed, so a failed work still returns true.
    /// </summary>
    public static Boolean Show(Object ownerViewModel, DoWorkEventHandler doWork, Boolean supportsCancellation)
    {
      using (var dialogVm = new ProgressDialogViewModel(doWork, supportsCancellation))
      {
        ServiceLocator.Resolve<IDialogService>().ShowDialog(ownerViewModel, dialogVm);

        return dialogVm.CancelPressed ? false : true;
      }
    }
  }
}
