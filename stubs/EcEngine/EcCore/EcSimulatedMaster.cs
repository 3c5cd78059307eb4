// Stand-in for the engine (EcCore): not the real engine.
// The simulated EtherCAT master behind every device call of the stand-in. Its bus is read from the bus file
// named by the environment variable ECVIEW_BUS_FILE (an ENI in the format EcDevice.GenerateEni writes): each
// <Slave> becomes a bus slave (an EcSlave of a hidden bus device) at its physical address, linked through its
// <PreviousPort>. Without the variable, or when the file is missing or unreadable, the bus is empty. The bus is
// read once per file name; the values kept per bus slave (states, FoE files, and the device memory keyed on
// the bus slaves) therefore survive disconnect and connect. While the host's diagnosis session is open the engine's
// own device calls reach the bus without the device being connected (the host holds the bus then). No timing, no
// frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace EcCore
{
    internal static class EcSimulatedMaster
    {
        #region Types

        /// <summary>What the simulated master keeps per bus slave.</summary>
        private class BusSlaveState
        {
            internal EcEtherCatState State = EcEtherCatState.Init;
            internal EcEtherCatState RequestedState = EcEtherCatState.Init;
            internal readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            internal readonly Dictionary<string, uint> Passwords = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        }

        #endregion

        #region Fields

        internal const string BUS_FILE_VARIABLE = "ECVIEW_BUS_FILE";

        private static readonly object _LOCK = new object();
        private static readonly Dictionary<EcSlave, BusSlaveState> _STATES = new Dictionary<EcSlave, BusSlaveState>();
        private static string n_loadedFile;
        private static EcDevice n_bus;
        private static string n_busInfo = string.Empty;

        /// <summary>
        /// ESC error counters: invalid frame and RX error per port (0x0300), forwarded RX error (0x0308), ECAT
        /// processing unit (0x030C), PDI (0x030D), lost link (0x0310).
        /// </summary>
        private const ushort _ESC_ERROR_COUNTERS = 0x0300;
        private const int _ESC_ERROR_COUNTER_BYTES = 0x14;

        #endregion

        #region Bus

        /// <summary>The bus file named by ECVIEW_BUS_FILE (null when the variable is not set).</summary>
        internal static string BusFileName
        {
            get
            {
                string name = Environment.GetEnvironmentVariable(BUS_FILE_VARIABLE);
                return string.IsNullOrEmpty(name) ? null : name;
            }
        }

        /// <summary>The hidden device that holds the bus slaves (read from the bus file on first use).</summary>
        internal static EcDevice Bus
        {
            get
            {
                lock (_LOCK)
                {
                    string file = BusFileName ?? string.Empty;
                    if (n_bus == null || n_loadedFile != file)
                    {
                        LoadBus(file);
                    }
                    return n_bus;
                }
            }
        }

        /// <summary>The slaves on the simulated bus in bus order.</summary>
        internal static IList<EcSlave> BusSlaves
        {
            get { return Bus.Slaves; }
        }

        /// <summary>
        /// True while the host's diagnosis session is open (set by the host): the engine's own device calls then
        /// reach the bus although the device is not connected, and they change no slave state.
        /// </summary>
        internal static bool HostSessionOpen { get; set; }

        /// <summary>Why the bus is as it is: the file it was read from, or why it is empty.</summary>
        internal static string BusInfo
        {
            get
            {
                EcDevice unused = Bus;
                return n_busInfo;
            }
        }

        private static void LoadBus(string file)
        {
            _STATES.Clear();
            n_loadedFile = file;
            n_bus = new EcDevice(new EcAppInstance(), null) { Name = "Simulated bus" };
            if (file.Length == 0)
            {
                n_busInfo = "No bus file: the environment variable " + BUS_FILE_VARIABLE + " is not set, the bus is empty.";
                return;
            }
            if (!File.Exists(file))
            {
                n_busInfo = "Bus file " + file + " (" + BUS_FILE_VARIABLE + ") not found, the bus is empty.";
                return;
            }
            try
            {
                n_bus.ReadEni(XDocument.Load(file), false);
                n_busInfo = string.Format("Bus file {0}: {1} slave(s).", file, n_bus.Slaves.Count);
            }
            catch (Exception exc)
            {
                n_bus = new EcDevice(new EcAppInstance(), null) { Name = "Simulated bus" };
                n_busInfo = "Bus file " + file + " could not be read (" + exc.Message + "), the bus is empty.";
            }
        }

        /// <summary>The bus slave at the configured slave's physical address while its device is connected or the host's session is open, else null.</summary>
        internal static EcSlave FindBusSlave(EcSlave configured)
        {
            if (configured == null || configured.IsRootSlave || configured.Device == null)
            {
                return null;
            }
            return FindBusSlave(configured.Device, configured.Address);
        }

        /// <summary>The bus slave at the physical address while the device is connected or the host's session is open, else null.</summary>
        internal static EcSlave FindBusSlave(EcDevice device, uint address)
        {
            if (device == null || !(device.IsConnected || HostSessionOpen))
            {
                return null;
            }
            return BusSlaves.FirstOrDefault(s => s.Address == address);
        }

        #endregion

        #region States

        private static BusSlaveState StateOf(EcSlave busSlave)
        {
            lock (_LOCK)
            {
                BusSlaveState state;
                if (!_STATES.TryGetValue(busSlave, out state))
                {
                    state = new BusSlaveState();
                    _STATES[busSlave] = state;
                }
                return state;
            }
        }

        internal static EcEtherCatState GetSlaveState(EcSlave busSlave)
        {
            return StateOf(busSlave).State;
        }

        internal static EcEtherCatState GetRequestedSlaveState(EcSlave busSlave)
        {
            return StateOf(busSlave).RequestedState;
        }

        internal static void SetSlaveState(EcSlave busSlave, EcEtherCatState state)
        {
            BusSlaveState s = StateOf(busSlave);
            s.RequestedState = state;
            s.State = state;
        }

        /// <summary>Error counters of a bus slave, read from its ESC registers 0x0300-0x0313.</summary>
        internal static EcMasterUnit.SlaveErr GetSlaveErr(EcSlave busSlave)
        {
            byte[] data;
            EcSimulatedSlaveMemory.OfBusSlave(busSlave).ReadEsc(_ESC_ERROR_COUNTERS, _ESC_ERROR_COUNTER_BYTES, out data);
            return new EcMasterUnit.SlaveErr
            {
                ErrCode = 0,
                ProcUnitErrCntr = data[0x0C],
                PdiErrorCntr = data[0x0D],
                InvalidFrameCntr = new[] { data[0x00], data[0x02], data[0x04], data[0x06] },
                RxErrCntr = new[] { data[0x01], data[0x03], data[0x05], data[0x07] },
                FwdRxErrCntr = data.Skip(0x08).Take(4).ToArray(),
                LostLinkCntr = data.Skip(0x10).Take(4).ToArray(),
            };
        }

        #endregion

        #region FoE

        internal static void FoeWrite(EcSlave busSlave, string fileName, uint password, byte[] data)
        {
            BusSlaveState s = StateOf(busSlave);
            lock (_LOCK)
            {
                s.Files[fileName ?? string.Empty] = (byte[])data.Clone();
                s.Passwords[fileName ?? string.Empty] = password;
            }
        }

        /// <summary>The file as written before with the same password, else null.</summary>
        internal static byte[] FoeRead(EcSlave busSlave, string fileName, uint password)
        {
            BusSlaveState s = StateOf(busSlave);
            lock (_LOCK)
            {
                byte[] data;
                uint expected;
                if (!s.Files.TryGetValue(fileName ?? string.Empty, out data) ||
                    (s.Passwords.TryGetValue(fileName ?? string.Empty, out expected) && expected != password))
                {
                    return null;
                }
                return (byte[])data.Clone();
            }
        }

        #endregion
    }
}
