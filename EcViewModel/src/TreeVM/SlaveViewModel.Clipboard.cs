using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;

using EcCore;

namespace EcViewModel.TreeVM
{
    public partial class SlaveViewModel
    {
        /// <summary>
        /// Cut, copy and paste of slaves through the clipboard, the way MdpSlotViewModel.EcClipboard
        /// does it for MDP slots. A copy carries the configuration it was taken from, so it can be
        /// pasted after that configuration changed or was closed. A cut only moves slaves inside the
        /// running configuration; loading or importing a configuration drops it (ClearCutClipboard).
        /// </summary>
        public class EcClipboard
        {
            #region Data

            public enum EOperation : int
            {
                EUnknown = 0,
                ECut,
                ECopy
            }

            /// <summary>
            /// Where the slaves of the clipboard go, seen from the selected slave.
            /// </summary>
            public enum EPasteMode
            {
                /// <summary>Behind the slave, at a free output port.</summary>
                EAppend,

                /// <summary>In front of the slave, between it and its predecessor.</summary>
                EInsertBefore
            }

            [Serializable]
            public class SlaveData
            {
                public DateTime Time { get; set; }
                public int Device { get; set; }

                /// <summary>
                /// Addresses of the slaves, in bus order; the first is the one the operation
                /// was started on.
                /// </summary>
                public List<uint> Addresses { get; set; }

                public EOperation Operation { get; set; }
                public byte[] ConfigFile { get; set; }
            }

            #endregion Data

            #region Helper

            const string _SLAVE_DATA_FORMAT = "EcEngineer_{D193368D-5252-42A3-9A83-1BE32CEAA060}";
            static SlaveData n_lastSlaveData = null;
            static readonly XmlSerializer n_slaveDataSerializer = new XmlSerializer(typeof(SlaveData));

            /// <summary>
            /// Puts slaves of the given node's device on the clipboard.
            /// </summary>
            /// <param name="mainDialogVm">The main view model (for the configuration of a copy).</param>
            /// <param name="slaveVm">The node the operation was started on.</param>
            /// <param name="slaves">The slaves, in bus order.</param>
            /// <param name="op">Cut or copy.</param>
            public static void SetSlaves(MainDialogViewModel mainDialogVm, SlaveViewModel slaveVm, IList<EcSlave> slaves, EOperation op)
            {
                if (mainDialogVm == null || slaveVm == null || slaveVm.Slave == null || slaves == null || slaves.Count == 0)
                    return;

                Mouse.OverrideCursor = Cursors.Wait;
                try
                {
                    // Allow only one cut slave flagged
                    ResetPendingCutSlave(mainDialogVm);

                    var slaveData = new SlaveData()
                    {
                        Time = DateTime.Now,
                        Device = IndexOfDevice(slaveVm.Slave.Device),
                        Addresses = slaves.Select(slave => slave.Address).ToList(),
                        Operation = op,
                        // A cut is pasted inside this configuration, so only a copy takes it along.
                        ConfigFile = (op == EOperation.ECopy) ?
                            mainDialogVm.IoDevicesVm.SaveConfigurationToMemoryStream().ToArray() : null
                    };
                    n_lastSlaveData = slaveData;

                    using (StringWriter writer = new StringWriter())
                    {
                        n_slaveDataSerializer.Serialize(writer, slaveData);
                        WriteSystemClipboard(writer.ToString());
                    }
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
            }

            /// <summary>
            /// Drops a pending cut: its slaves belong to the configuration that is being replaced.
            /// A copy stays on the clipboard.
            /// </summary>
            public static void ClearCutClipboard()
            {
                if (n_lastSlaveData != null && n_lastSlaveData.Operation == EOperation.ECut)
                    n_lastSlaveData = null;

                string xmlData;
                if (!TryReadSystemClipboard(out xmlData) || xmlData == null)
                    return;

                SlaveData slaveData = Deserialize(xmlData);
                if (slaveData != null && slaveData.Operation == EOperation.ECut)
                    ClearSystemClipboard();
            }

            /// <summary>
            /// Gets whether the node's slave waits for a paste after a cut (the node is shown grey).
            /// </summary>
            internal static bool IsPendingCut(SlaveViewModel slaveVm)
            {
                SlaveData slaveData = n_lastSlaveData;
                if (slaveData == null || slaveData.Operation != EOperation.ECut || slaveData.Addresses == null)
                    return false;

                if (slaveVm == null || slaveVm.Slave == null || slaveVm.IsRootSlave || slaveVm.Slave.Device == null)
                    return false;

                return slaveData.Device == IndexOfDevice(slaveVm.Slave.Device) &&
                    slaveData.Addresses.Contains(slaveVm.Slave.Address);
            }

            /// <summary>
            /// Pastes the clipboard at the given node, or only checks whether that is possible.
            /// </summary>
            /// <param name="targetVm">The selected slave node.</param>
            /// <param name="mode">Behind the slave or in front of it.</param>
            /// <param name="tryOnly">True: only check, change nothing.</param>
            public static bool Execute(SlaveViewModel targetVm, EPasteMode mode, bool tryOnly)
            {
                if (targetVm == null || targetVm.Slave == null || targetVm.Slave.Device == null)
                    return false;

                SlaveData slaveData = GetSlaveData();
                if (slaveData == null || slaveData.Addresses == null || slaveData.Addresses.Count == 0)
                    return false;

                EcSlave targetSlave = targetVm.Slave;
                EcDevice device = targetSlave.Device;

                // Where the slaves go: behind appendTarget, or behind insertPort of insertParent
                EcSlave appendTarget = null;
                EcSlave insertParent = null;
                EcSlave.SlavePort insertPort = null;

                if (mode == EPasteMode.EAppend)
                {
                    appendTarget = targetVm.GetAppendTarget();
                    if (appendTarget == null)
                        return false;
                }
                else
                {
                    if (targetVm.IsRootSlave || targetSlave.Parent == null)
                        return false;

                    insertParent = targetSlave.Parent;
                    insertPort = insertParent.Ports.FirstOrDefault(port => port.ConnectedSlave == targetSlave);
                    if (insertPort == null)
                        return false;
                }

                if (slaveData.Operation == EOperation.ECut)
                {
                    // a cut and paste to another device is not supported
                    if (slaveData.Device != IndexOfDevice(device))
                        return false;

                    EcSlave cutSlave = FindSlave(device, slaveData.Addresses[0]);
                    if (cutSlave == null)
                        return false;

                    // a slave cannot go behind or in front of itself
                    if (cutSlave == appendTarget || cutSlave == targetSlave || cutSlave == insertParent)
                        return false;

                    if (tryOnly)
                        return true;

                    ResetPendingCutSlave(targetVm.MainDialogVm);
                    ClearSystemClipboard();

                    return targetVm.ApplyStructureChange(() => (mode == EPasteMode.EAppend) ?
                            cutSlave.MoveSlave(appendTarget, false) :
                            cutSlave.MoveSlave(insertParent, true),
                        cutSlave, false);
                }

                if (slaveData.Operation != EOperation.ECopy || slaveData.ConfigFile == null)
                    return false;

                if (tryOnly)
                    return true;

                List<EcSlave> sourceSlaves = LoadSourceSlaves(slaveData);
                if (sourceSlaves == null || sourceSlaves.Count == 0)
                    return false;

                if (!targetVm.DeviceVm.CheckMaxSlaveCount(sourceSlaves.Count))
                    return false;

                List<EcSlave> newSlaves = CreateCopies(device, sourceSlaves);
                if (newSlaves == null)
                    return false;

                return targetVm.ApplyStructureChange(() =>
                    {
                        if (mode == EPasteMode.EAppend)
                        {
                            var port = EcDevice.GetFirstCompatibleAndFreePort(appendTarget, newSlaves[0]);
                            if (port == null)
                                return false;

                            appendTarget.InsertAfterSlaves(newSlaves, port.Name);
                        }
                        else
                        {
                            insertParent.InsertAfterSlaves(newSlaves, insertPort.Name);
                        }
                        return true;
                    }, newSlaves[0], true);
            }

            /// <summary>
            /// Loads the configuration of a copy and takes the copied slaves from it.
            /// </summary>
            private static List<EcSlave> LoadSourceSlaves(SlaveData slaveData)
            {
                EcAppInstance appInstance = new EcAppInstance();
                if (appInstance.IoDevices.Load(new MemoryStream(slaveData.ConfigFile), String.Empty) == false)
                    return null;

                if (slaveData.Device < 0 || slaveData.Device >= appInstance.IoDevices.Devices.Count)
                    return null;

                EcDevice sourceDevice = appInstance.IoDevices.Devices[slaveData.Device];

                // we have to find the slaves by their address
                var result = new List<EcSlave>();
                foreach (uint address in slaveData.Addresses)
                {
                    EcSlave slave = FindSlave(sourceDevice, address);
                    if (slave != null)
                        result.Add(slave);
                }

                return result;
            }

            /// <summary>
            /// Creates new slaves of the device with the configuration of the copied ones; they get
            /// the next free names and addresses, as slaves from the catalogue do.
            /// </summary>
            private static List<EcSlave> CreateCopies(EcDevice device, List<EcSlave> sourceSlaves)
            {
                var names = new List<string>();
                var addresses = new List<uint>();
                foreach (EcSlave slave in device.Slaves)
                {
                    names.Add(slave.Name);
                    addresses.Add(slave.Address);
                }

                var result = new List<EcSlave>();
                foreach (EcSlave sourceSlave in sourceSlaves)
                {
                    EcSlave newSlave = device.CopySlave(sourceSlave);
                    if (newSlave == null)
                        return null;

                    MainDialogViewModel.OutNewSlaveName(names, addresses, ref newSlave);
                    names.Add(newSlave.Name);
                    addresses.Add(newSlave.Address);

                    result.Add(newSlave);
                }

                return result;
            }

            /// <summary>
            /// Shows the slaves of a pending cut in their normal colour again and forgets the cut.
            /// </summary>
            private static void ResetPendingCutSlave(MainDialogViewModel mainDialogVm)
            {
                SlaveData slaveData = n_lastSlaveData;
                if (slaveData == null || slaveData.Operation != EOperation.ECut)
                    return;

                n_lastSlaveData = null;

                if (mainDialogVm == null || mainDialogVm.TreeViewModelCollection == null || slaveData.Addresses == null)
                    return;

                foreach (TreeViewSubItemViewModel node in mainDialogVm.TreeViewModelCollection)
                {
                    var deviceVm = node as DeviceViewModel;
                    if (deviceVm == null || deviceVm.Device == null || deviceVm.Device.Device == null)
                        continue;

                    if (IndexOfDevice(deviceVm.Device.Device) != slaveData.Device)
                        continue;

                    foreach (uint address in slaveData.Addresses)
                    {
                        EcSlave slave = FindSlave(deviceVm.Device.Device, address);
                        SlaveViewModel slaveVm = (slave != null) ? deviceVm.FindViewModel(slave) : null;
                        if (slaveVm != null)
                            slaveVm.ApplyStateIcon();
                    }
                }
            }

            private static SlaveData GetSlaveData()
            {
                string xmlData;

                // The clipboard can be held by another program for a moment; then this
                // instance's last operation still counts.
                if (!TryReadSystemClipboard(out xmlData))
                    return n_lastSlaveData;

                if (xmlData == null)
                    return null;

                SlaveData slaveData = Deserialize(xmlData);
                if (slaveData == null)
                    return null;

                if (n_lastSlaveData != null && n_lastSlaveData.Time == slaveData.Time)
                    return n_lastSlaveData;

                n_lastSlaveData = slaveData;
                return slaveData;
            }

            private static SlaveData Deserialize(string xmlData)
            {
                try
                {
                    using (StringReader reader = new StringReader(xmlData))
                    using (XmlReader xmlReader = XmlReader.Create(reader))
                        return n_slaveDataSerializer.Deserialize(xmlReader) as SlaveData;
                }
                catch (InvalidOperationException)
                {
                    return null;
                }
                catch (XmlException)
                {
                    return null;
                }
            }

            private static bool TryReadSystemClipboard(out string xmlData)
            {
                xmlData = null;
                try
                {
                    if (Clipboard.ContainsData(_SLAVE_DATA_FORMAT))
                        xmlData = Clipboard.GetData(_SLAVE_DATA_FORMAT) as string;

                    return true;
                }
                catch (ExternalException)
                {
                    return false;
                }
            }

            private static void WriteSystemClipboard(string xmlData)
            {
                try
                {
                    Clipboard.SetData(_SLAVE_DATA_FORMAT, xmlData);
                }
                catch (ExternalException)
                {
                    // n_lastSlaveData still serves this instance.
                }
            }

            private static void ClearSystemClipboard()
            {
                try
                {
                    if (Clipboard.ContainsData(_SLAVE_DATA_FORMAT))
                        Clipboard.Clear();
                }
                catch (ExternalException)
                {
                }
            }

            private static int IndexOfDevice(EcDevice device)
            {
                if (device == null || device.AppInstance == null)
                    return -1;

                return device.AppInstance.IoDevices.Devices.IndexOf(device);
            }

            private static EcSlave FindSlave(EcDevice device, uint address)
            {
                foreach (EcSlave slave in device.Slaves)
                {
                    if (slave.Address == address)
                        return slave;
                }

                return null;
            }

            #endregion Helper
        }
    }
}
