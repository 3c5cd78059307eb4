/*
 * Wraps an EcDevice for the GUI and makes sure work reaches the right thread. Device notifications
 * may arrive on any thread, so they are queued as actions in a GUI-access list. A DispatcherTimer
 * empties that list on the dispatcher thread. A separate thread-pool Timer empties a second list
 * of actions that must not touch the GUI, and it does so only while the device is connected. Both
 * timers share one sleep time, and each skips ticks that come too soon after its last finished
 * run. JobMonitor keeps the started and stopped state of named jobs so callers can tell whether a
 * job has been idle long enough.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using EcCore;
using EcResources.Language;
using EcResources.Logger;

namespace EcViewModel
{
    /// <summary>
    /// Represents EtherCAT master and all attached slaves.
    /// This class holds EtherCAT properties to be displayed in GUI.
    /// </summary>
    public class EcGuiDevice : IDisposable
    {
        #region Properties

        public MainDialogViewModel MainDialogVm { get; private set; }

        public EcDevice Device { get; private set; }

        #endregion

        public EcGuiDevice(MainDialogViewModel mainDialogVm, EcDevice device, Dispatcher dispatcher)
        {
            MainDialogVm = mainDialogVm;
            Device = device;
            JobMon = new JobMonitor();
            TreeStyle = ETreeStyle.E2LevelMode;

            Device.GenericNotificationEvent += GenericNotificationHandlerNoGuiAccess;
            // The slave trees are built before the timers start, so SlavesAsFlatView and
            // SlavesAsClassicView are already set when the first tick runs.
            OnUpdateDependencies();
            // This replaces the field's default of 250, so the settings mode alone decides the
            // period.
            n_WorkerSleepTimeMs = Device.SettingsData.Mode == EcDevice.MasterMode.Remote
                ? EcDefaultSettings.MasterUnitRemoteWorkerSleepTimeMs
                : EcDefaultSettings.MasterUnitLocalWorkerSleepTimeMs;

            n_timer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher);
            n_timer.Tick += UpdateOnTimer;
            // Ticks come at half the sleep time, but UpdateOnTimer runs only when more than the
            // full sleep time has passed since its last run finished. For example, with 250 ms the
            // ticks 125 ms and 250 ms after a finish are skipped, so a run comes about every 375
            // ms.
            n_timer.Interval = TimeSpan.FromMilliseconds(n_WorkerSleepTimeMs / 2.0);
            n_timer.Start();

            // Actions scheduled without GUI access (background reads of the diagnosis tabs) run on a
            // thread-pool timer with the same period, so a slow device read never blocks the GUI.
            n_timerWithNoGuiAccess = new Timer(UpdateOnTimerWithNoGuiAccess, null,
                n_WorkerSleepTimeMs / 2, n_WorkerSleepTimeMs / 2);


        }

        public void Dispose()
        {
            // The timers are stopped first so no new ticks start while the views and the device
            // are torn down.
            OnRemoveFromDevice();
            if (SlavesAsFlatView != null)
            {
                SlavesAsFlatView.Dispose();
                SlavesAsFlatView = null;
            }
            if (SlavesAsClassicView != null)
            {
                SlavesAsClassicView.Dispose();
                SlavesAsClassicView = null;
            }
            if (Device != null)
            {
                // The handler is unsubscribed before disposal. Setting Device to null afterwards
                // makes State report Undefined.
                Device.GenericNotificationEvent -= GenericNotificationHandlerNoGuiAccess;
                Device.Dispose();
                Device = null;
            }
        }

        /// <summary>
        /// Each timer is nulled after it stops, so a second call, such as the one Dispose makes
        /// after an earlier direct call, does nothing.
        /// </summary>
        public void OnRemoveFromDevice()
        {
            if (n_timerWithNoGuiAccess != null)
            {
                n_timerWithNoGuiAccess.Dispose();
                n_timerWithNoGuiAccess = null;
            }
            if (n_timer != null)
            {
                n_timer.Stop();
                n_timer = null;
            }

        }

        /// <summary>
        /// Connects the device.
        /// </summary>
        /// <returns>true if successful, false if an error occurred</returns>
        public bool Connect()
        {
            if (!Device.Connect())
            {
                return false;
            }

            return true;
        }

        public void Disconnect()
        {
            Device.Disconnect();
        }

        #region Generic notification system. Used to schedule action into GUI thread and thereby avoid race conditions

        private void GenericNotificationHandlerNoGuiAccess(NotificationCode code, object data, string[] msgs)
        {
            // Notifications are not raised on the calling thread. When they arrive this way,
            // subscribers of GenericNotificationEvent run on the dispatcher thread during
            // UpdateOnTimer.
            RescheduleNotificationIntoGuiThread(code, data, msgs);
        }

        #endregion

        #region Update on Timer

        /// <summary>
        /// This lock guards only the running flag and the last-run timestamp. The queued actions
        /// have their own locks.
        /// </summary>
        private readonly object _LOCK_UPDATE_ON_TIMER = new object();
        private DispatcherTimer n_timer;
        private DateTime n_lastUpdateOnTimer = DateTime.Now;
        private bool n_lastUpdateOnTimerIsRunning = false;
        private Timer n_timerWithNoGuiAccess;

        private DateTime n_lastUpdateOnTimerWithNoGuiAccess = DateTime.Now;
        private bool n_lastUpdateOnTimerWithNoGuiAccessIsRunning = false;

        private void UpdateOnTimer(object sender, EventArgs e)
        {
            // The flag is set under the lock and the work runs outside it, so a tick that comes
            // while a run is in progress returns at once instead of waiting.
            lock (_LOCK_UPDATE_ON_TIMER)
            {
                if (n_lastUpdateOnTimerIsRunning) return;
                if ((DateTime.Now - n_lastUpdateOnTimer).TotalMilliseconds <= n_WorkerSleepTimeMs) return;   // Do nothing, calls are too frequent

                n_lastUpdateOnTimerIsRunning = true;
            }
            // Without lock for best responsiveness
            try
            {
                ProcessPendingActions(forGuiAccess: true);
            }
            catch (Exception exc)
            {
                // Exceptions are caught so the flag below is always reset. If one escaped, the
                // flag would stay true and every later tick would return early.
                Logger.LogException(exc, LogMsg.Internal, exc.Message);
            }
            // Back to lock
            lock (_LOCK_UPDATE_ON_TIMER)
            {
                // The timestamp is taken when the run finishes, so the gap is measured from the
                // end of one run, not from its start.
                n_lastUpdateOnTimer = DateTime.Now;
                n_lastUpdateOnTimerIsRunning = false;
            }
        }

        private readonly object _LOCK_UPDATE_ON_TIMER_WITH_NO_GUI_ACCESS = new object();

        private void UpdateOnTimerWithNoGuiAccess(object state)
        {
            lock (_LOCK_UPDATE_ON_TIMER_WITH_NO_GUI_ACCESS)
            {
                if (n_lastUpdateOnTimerWithNoGuiAccessIsRunning) return;
                if ((DateTime.Now - n_lastUpdateOnTimerWithNoGuiAccess).TotalMilliseconds <= n_WorkerSleepTimeMs) return;   // Do nothing, calls are too frequent

                n_lastUpdateOnTimerWithNoGuiAccessIsRunning = true;
            }
            // Without lock for best responsiveness
            try
            {
                // While the device is disconnected or undefined (including after Dispose), no-GUI
                // actions are not drained. They stay queued until a later tick finds the device
                // connected.
                if (State != EcMasterUnitState.Disconnected && State != EcMasterUnitState.Undefined)
                {
                    ProcessPendingActions(forGuiAccess: false);
                }
            }
            catch (Exception exc)
            {
                Logger.LogException(exc, LogMsg.Internal, exc.Message);
            }
            // Back to lock
            lock (_LOCK_UPDATE_ON_TIMER_WITH_NO_GUI_ACCESS)
            {
                n_lastUpdateOnTimerWithNoGuiAccess = DateTime.Now;
                n_lastUpdateOnTimerWithNoGuiAccessIsRunning = false;
            }
        }

        #endregion

        #region Action scheduling for separation of concerns

        private void ProcessGuiThreadNotification(object[] paramList)
        {
            // The casts depend on the element order [code, data, msgs] that
            // RescheduleNotificationIntoGuiThread builds.
            SendGenericNotification((NotificationCode)paramList[0], paramList[1], (string[])paramList[2]);
        }

        protected void RescheduleNotificationIntoGuiThread(NotificationCode code, object data, string[] msgs)
        {
            // Because paramList is passed as an explicit object array, it becomes the params array
            // itself rather than a single wrapped element.
            ScheduleAction(
                forGuiAccess: true,
                action: ProcessGuiThreadNotification,
                paramList: new object[] { code, data, msgs });
        }

        private readonly object _ACTIONS_LOCK_WITH_GUI_ACCESS = new object();
        public int n_WorkerSleepTimeMs = 250;
        /// <summary>
        /// Each list is swapped out whole by ProcessPendingActions rather than cleared, so a batch
        /// being run is never changed by ScheduleAction.
        /// </summary>
        private List<ActionCache> n_actionsWithGuiAccess = new List<ActionCache>();
        private List<ActionCache> n_actionsWithoutGuiAccess = new List<ActionCache>();

        private readonly object _ACTIONS_LOCK_WITHOUT_GUI_ACCESS = new object();

        /// <summary>
        /// Schedules an action
        /// </summary>
        /// <param name="forGuiAccess">indicates GUI access, otherwise no GUI access</param>
        /// <param name="action">action with parameters</param>
        /// <param name="paramList">parameters</param>
        public void ScheduleAction(bool forGuiAccess, Action<Object[]> action, params Object[] paramList)
        {
            // Each action goes to the list for the thread that will run it. Within one list,
            // actions run in the order they were scheduled.
            if (forGuiAccess)
            {
                lock (_ACTIONS_LOCK_WITH_GUI_ACCESS)
                {
                    n_actionsWithGuiAccess.Add(
                        new ActionCache()
                        {
                            n_Action = action,
                            n_ParamList = paramList,
                        });
                }
            }
            else
            {
                lock (_ACTIONS_LOCK_WITHOUT_GUI_ACCESS)
                {
                    n_actionsWithoutGuiAccess.Add(
                        new ActionCache()
                        {
                            n_Action = action,
                            n_ParamList = paramList,
                        });
                }
            }
        }

        /// <summary>
        /// Executes the processing of the pending actions 
        /// </summary>
        private void ProcessPendingActions(bool forGuiAccess)
        {
            List<ActionCache> actions;
            if (forGuiAccess)
            {
                // Only the swap happens under the lock. The actions run outside it, so other
                // threads can keep scheduling, and anything added during a run waits in the new
                // list for a later tick.
                lock (_ACTIONS_LOCK_WITH_GUI_ACCESS)
                {
                    actions = n_actionsWithGuiAccess;
                    n_actionsWithGuiAccess = new List<ActionCache>();
                }
            }
            else
            {
                lock (_ACTIONS_LOCK_WITHOUT_GUI_ACCESS)
                {
                    actions = n_actionsWithoutGuiAccess;
                    n_actionsWithoutGuiAccess = new List<ActionCache>();
                }
            }

            foreach (var ac in actions)
            {
                try
                {
                    // A failing action is logged, and the rest of the batch still runs.
                    ac.n_Action(ac.n_ParamList);
                }
                catch (Exception exc)
                {
                    Logger.LogException(exc, LogMsg.Internal, exc.Message);
                }
            }
        }
        
        private class ActionCache
        {
            public Action<Object[]> n_Action;
            public Object[] n_ParamList;
        }

        #endregion 

        #region Properties of GuiDevice class

        public EcMasterUnitState State
        {
            get
            {
                // Undefined is what the no-GUI timer treats like Disconnected to skip its work.
                if (Device == null) return EcMasterUnitState.Undefined;

                return Device.State;
            }
        }

        public EcResources.Logger.LogManager Logger
        {
            get
            {
                return MainDialogVm.Logger;
            }
        }

        public JobMonitor JobMon { get; private set; }
        public ETreeStyle TreeStyle { get; set; }

        public EcEmi Emi
        {
            get
            {
                return Device.Emi;
            }
        }

        /// <summary>
        /// Creates the default device.
        /// </summary>
        public static EcDevice CreateDefaultDevice(EcCore.EcAppInstance appInstance, EcEmi emi = null)
        {
            return EcDevice.CreateDefaultDevice(appInstance, emi);
        }

        #endregion

        #region Events

        public event GenericNotificationHandler GenericNotificationEvent;

        public void SendGenericNotification(NotificationCode code, Object data, string[] msgs)
        {
            // When there are no subscribers, the notification is dropped.
            if (GenericNotificationEvent != null)
            {
                GenericNotificationEvent(code, data, msgs);
            }
        }

        #endregion


        #region Convenience properties

        public EcLanguageManager LangMan
        {
            get
            {
                return EcLanguageManager.Instance;
            }
        }


        #endregion

        #region Additional functionality of master

        /// <summary>
        /// Wrapper for EcDevice.GetMasterState()
        /// </summary>
        public EcEtherCatState GetMasterState()
        {
            return Device.GetMasterState();
        }

        public void UpdateDependencies()
        {
            Device.UpdateDependencies();
        }

        public void VerifyUpdateDependencies()
        {
            // The trees are rebuilt on both paths. The device-side verification is only called
            // when the device reports that it is needed.
            if (!Device.UpdateDependenciesNeeded)
            {
                OnUpdateDependencies();
                return;
            }
            Device.VerifyUpdateDependencies();
            OnUpdateDependencies();
        }

        private void OnUpdateDependencies()
        {
            // Both views are replaced with trees freshly built from the device's current slaves.
            SlavesAsFlatView = SlaveTreeNode.CreateFlatView(Device);
            SlavesAsClassicView = SlaveTreeNode.CreateClassicView(Device);
        }

        public SlaveTreeNode SlavesAsFlatView { get; private set; }
        public SlaveTreeNode SlavesAsClassicView { get; private set; }

        #endregion

        #region Diagnosis support

        public class JobMonitor
        {
            #region private fields

            /// <summary>
            /// This lock guards reads and writes of Job fields made through Start, Stop and
            /// IsStopped.
            /// </summary>
            private readonly object _LOCK = new object();

            #endregion


            #region Create Monitored Jobs

            private void Log(string jobName, string msg)
            {
            }

            /// <summary>
            /// The counter is static, so numbering is shared by all monitors. For example, the
            /// first Create("Scan") gives "Scan_0001", and past 9999 the number simply grows to
            /// five digits.
            /// </summary>
            static int n_jobId;

            /// <summary>
            /// Creates a job
            /// </summary>
            /// <param name="name">name of job</param>
            /// <returns>the created job object</returns>
            public static object Create(string name = "Job")
            {
                // The job is returned as object so callers can only hand it back to the monitor.
                // Since Create is static, a handle works with any JobMonitor.
                var job = new Job()
                {
                    Name = name + string.Format("_{0:D4}", ++n_jobId)
                };
                return job;
            }

            #endregion

            #region Monitoring Job Activity

            public void Start(object job)
            {
                lock (_LOCK)
                {
                    Job j = job as Job;
                    // Objects that are not jobs from Create are ignored.
                    if (null == j) return;

                    j.Started = true;
                    this.Log(j.Name, "Started");
                }
            }

            public void Stop(object job)
            {
                lock (_LOCK)
                {
                    Job j = job as Job;
                    if (null == j) return;

                    j.Started = false;
                    // The stop time is what IsStopped measures its minimum idle time from.
                    j.LastStopped = DateTime.Now;
                    this.Log(j.Name, "Stopped");
                }
            }

            private class Job
            {
                public string Name { get; set; }
                public bool Started { get; set; }
                public DateTime? LastStopped { get; set; }
            }

            /// <summary>
            /// Returns false for a non-job handle and for a running job. A job that was never
            /// started counts as stopped at once. Otherwise the job must have been stopped for
            /// strictly more than minSeconds, so a stop at time t with minSeconds 5 returns true
            /// only after t plus 5 seconds.
            /// </summary>
            public bool IsStopped(object job, int minSeconds)
            {
                lock (_LOCK)
                {
                    Job j = job as Job;
                    if (null == j) return false;
                    if (j.Started) return false;
                    if (!j.LastStopped.HasValue) return true;
                    DateTime absoluteStop = j.LastStopped.Value.AddSeconds(minSeconds);
                    if (DateTime.Now > absoluteStop) return true;
                    return false;
                }
            }

            #endregion


        }

        #endregion
    }
}
