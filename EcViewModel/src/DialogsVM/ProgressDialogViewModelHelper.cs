/*
 * Wraps a plain Action so it runs as the DoWork of the progress dialog, showing the given text
 * first. While the action runs, the static EcBaseProgress.Current holds a Progress adapter over
 * the worker. Code deeper in the call stack can use it to report progress and check for cancel
 * without extra parameters. Current is reset in a finally block, so it is cleared even if the
 * action throws. An array of actions is combined into one delegate that runs them in order.
 */
using System;
using EcBase;
using EcResources;

namespace EcViewModel.DialogsVM
{
  public class ProgressDialogViewModelHelper
  {
    private readonly Action _ACTION;
    private readonly String _TEXT;


    #region Initialization
    public static Boolean Show(Object ownerViewModel, String text, Action action, Boolean supportsCancellation = false)
    {
      ProgressDialogViewModelHelper locProgressDialogVmHelper = new ProgressDialogViewModelHelper(text, action);
      return locProgressDialogVmHelper.Show(ownerViewModel, supportsCancellation);
    }

    public static Boolean Show(Object ownerViewModel, String text, Action[] action, Boolean supportsCancellation = false)
    {
      // Delegate.Combine makes one multicast delegate that calls the actions in array order.
      ProgressDialogViewModelHelper locProgressDialogVmHelper = new ProgressDialogViewModelHelper(text, (Action)Delegate.Combine(action));
      return locProgressDialogVmHelper.Show(ownerViewModel, supportsCancellation);
    }

    private ProgressDialogViewModelHelper(String text, Action action)
    {
      this._ACTION = action;
      this._TEXT   = text;
    }
    #endregion // Initialization


    private Boolean Show(Object ownerViewModel, Boolean supportsCancellation)
    {
      return ProgressDialogViewModel.Show(ownerViewModel, this.DoWork, supportsCancellation);
    }

    private void DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
    {
      // DoWork is raised by the worker itself, so sender is the worker; for any other sender
      // nothing runs.
      ProgressDialogViewModelWorker locBgWorker = sender as ProgressDialogViewModelWorker;
      if (locBgWorker != null)
      {
        locBgWorker.UpdateText(this._TEXT);
        EcBaseProgress.Current = new Progress(locBgWorker);
        try
        {
          this._ACTION.Invoke();
        }
        finally
        {
          EcBaseProgress.Current = null;
        }
      }
    }

    /// <summary>
    /// Adapts EcBaseProgress calls to the worker. With no worker each call does nothing and reports
    /// that work can continue.
    /// </summary>
    public class Progress : EcBaseProgress
    {
      private readonly ProgressDialogViewModelWorker _WORKER;

      public Progress(ProgressDialogViewModelWorker worker)
      {
        this._WORKER = worker;
      }

      public override void UseProgress(Int32 start, Int32 end)
      {
        if (this._WORKER != null)
        {
          this._WORKER.UseProgressBar(start, end);
        }
      }

      /// <summary>
      /// Returns false once cancel has been pressed, so the caller can stop; otherwise it returns
      /// true.
      /// </summary>
      public override Boolean SetProgress(Int32 value)
      {
        if (this._WORKER != null)
        {
          this._WORKER.SetProgressBar(value);

          if (this._WORKER.CancelPressed)
          {
            return false;
          }
        }

        return true;
      }

      public override Boolean UpdateProgress()
      {
        if (this._WORKER != null)
        {
          this._WORKER.UpdateProgress();

          if (this._WORKER.CancelPressed)
          {
            return false;
          }
        }

        return true;
      }

      public override Boolean CancelPressed()
      {
        if ((this._WORKER != null) && this._WORKER.CancelPressed)
        {
          return true;
        }

        return false;
      }
    }
  }
}
