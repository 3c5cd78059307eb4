using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EcCore;
using EcResources;
using EcViewModel;
using EcViewModel.ItemVM;
using Xunit;

namespace EcView.Tests
{
    /// <summary>
    /// Diagnosis. The tab view models do not load under Mono; most of their device access goes
    /// through the host's delegates. What loads is EcGuiDevice: its action queues, which the diagnosis tabs
    /// use to read in the background and show on the GUI thread, and its job monitor.
    /// </summary>
    public class DiagnosisTests : EngineTest
    {
        private EcGuiDevice ConnectedWith(params uint[] productCodes)
        {
            Environment.SetEnvironmentVariable("ECVIEW_BUS_FILE", Sample("SampleBus.xml"));
            EcDevice device = NewMaster();
            foreach (uint productCode in productCodes)
            {
                Append(device, productCode);
            }
            EcGuiDevice gui = Gui(device);
            device.SettingsData.Mode = EcDevice.MasterMode.ELocalBusCoupler;
            Assert.True(gui.Connect());
            return gui;
        }

        /// <summary>CoeOdViewModel.loadFromFile, then saveToFile: a .coe file through the OD of a slave.</summary>
        [Fact]
        public void CoeFileLoadedAndSavedAgainKeepsTheValues()
        {
            EcSlave aio = Append(NewMaster(), AIO2);
            string file = Path.Combine(DataDir, "aio.coe");
            File.WriteAllText(file, "<CoeData>" +
                "<Object Index=\"#x1008\" SubIndex=\"0\" Name=\"Device name\" Type=\"STRING(7)\" Access=\"RO\" Value=\"EV-AIO2\"/>" +
                "<Object Index=\"#x8000\" SubIndex=\"1\" Name=\"Enable filter\" Type=\"BOOL\" Access=\"RW\" Value=\"TRUE\"/>" +
                "<Object Index=\"#x8000\" SubIndex=\"2\" Name=\"Filter time\" Type=\"UINT\" Access=\"RW\" Value=\"50\"/>" +
                "</CoeData>");
            var helper = new CoeOdViewModel.CoeOdHelper(aio, CoeOdViewModel.CoeOdFilter.ENone, null);
            Assert.True(helper.xmlImportCoeOd(file));
            string saved = Path.Combine(DataDir, "saved.coe");
            Assert.True(helper.xmlExportCoeOd(saved));

            ObjectDictionaryList before, after;
            ObjectDictionaryList.xmlImport(file, out before);
            ObjectDictionaryList.xmlImport(saved, out after);
            Assert.Equal(Values(before), Values(after));
        }

        private static IEnumerable<string> Values(ObjectDictionaryList od)
        {
            return od.getTObjectsList().Select(o => string.Format("{0:X4}:{1} {2} {3}", o.index, o.subIndex, o.ecType, o.stringValue));
        }

        [Fact]
        public void DeviceNotificationsReachTheTreeOnTheGuiThread()
        {
            EcGuiDevice gui = ConnectedWith(AIO2);
            var received = new List<NotificationCode>();
            int guiThread = Thread.CurrentThread.ManagedThreadId;
            int thread = -1;
            gui.GenericNotificationEvent += (code, data, msgs) => { received.Add(code); thread = Thread.CurrentThread.ManagedThreadId; };

            new Thread(() => gui.Device.UpdateDependencies()).Start();   // a device event from a worker
            RunDispatcher(() => received.Contains(NotificationCode.CfgUpdateRequest));

            Assert.Contains(NotificationCode.CfgUpdateRequest, received);
            Assert.Equal(guiThread, thread);
        }

        [Fact]
        public void BackgroundReadOfADiagnosisTabRunsWhileConnected()
        {
            EcGuiDevice gui = ConnectedWith(AIO2);
            var done = new ManualResetEvent(false);

            // DiagSlaveEscRegViewModel, EeSlaveEeprom, DiagSlaveDcViewModel, DiagSlaveHistoryViewModel
            gui.ScheduleAction(false, paramList => done.Set(), true);

            Assert.True(done.WaitOne(3000));
            // a master in remote configuration mode (DeviceViewModel.RemoteConnect) is polled at the remote period
            EcDevice remote = NewMaster();
            remote.SettingsData.Mode = EcDevice.MasterMode.ERemoteConfiguration;
            Assert.Equal(EcDefaultSettings.MasterUnitRemoteWorkerSleepTimeMs, Gui(remote).n_WorkerSleepTimeMs);
        }

        [Fact]
        public void JobMonitorHoldsAStoppedJobBackForItsPause()
        {
            // the diagnosis tabs poll again only when their job is stopped for long enough
            var monitor = new EcGuiDevice.JobMonitor();
            object job = EcGuiDevice.JobMonitor.Create("EscReg");
            Assert.True(monitor.IsStopped(job, 60));

            monitor.Start(job);
            Assert.False(monitor.IsStopped(job, 0));

            monitor.Stop(job);
            Assert.False(monitor.IsStopped(job, 60));
            Thread.Sleep(20);
            Assert.True(monitor.IsStopped(job, 0));
        }
    }
}
