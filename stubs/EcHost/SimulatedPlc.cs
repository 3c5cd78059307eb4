// Stand-in for the host program (stubs/EcHost): not the real host. The PLC that acts as EtherCAT master, as
// the host reaches it: it answers the Delegate* calls of MainDialogViewModel from the simulated master of the
// engine stand-in (its bus file, the state it keeps per bus slave and the device memory of each bus slave),
// so the host and the engine's own device calls see one bus. Results go to files in the upload folder
// (EcFuncs.TEMP_DIRECTORY_UPLOAD_PATH; the name handed back is relative to it), in the forms the reading code
// expects (EcFuncs.cs lists them); writes take the download file the program names and read back.
// Return codes: 0 done, 1 refused or failed (with a message), 3 no slave on the bus (scan). The progress
// flags are not used: nothing here takes long. This part: the session with the PLC (online, diagnosis
// mode, handshake), states (ESM), master information, the ENI and the host's .nad file (its content and the
// host's checks: SimulatedPlc.Project.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using EcCore;
using EcResources;
using EcViewModel;

namespace EcHost
{
    /// <summary>
    /// The simulated PLC master behind the Delegate* properties of the main view model.
    /// </summary>
    internal partial class SimulatedPlc
    {
        #region Constants
        private const int _RESULT_OK = 0;
        private const int _RESULT_ERROR = 1;
        private const int _RESULT_NO_SLAVE = 3;
        #endregion

        #region M_Variables
        private readonly object _LOCK = new object();
        private int n_fileCounter;
        private bool n_online;
        private bool n_diagnosisMode;
        #endregion

        #region Public Methods
        /// <summary>
        /// Hands every device access of the view model to this PLC.
        /// </summary>
        public void Attach(MainDialogViewModel viewModel)
        {
            n_viewModel = viewModel;
            viewModel.DelegateGetSlaveAndCoeFile = GetSlaveAndCoeFile;
            viewModel.DelegateGetOnlySlave = GetOnlySlave;
            viewModel.DelegateMewComOnline = GoOnline;
            viewModel.DelegateMewComClose = GoOffline;
            viewModel.DelegateMewComCloseOnlyStatus = GoOffline;
            viewModel.DelegateCheckIsCommunicatingToolCommForEcDiagnosisMode = CheckIsCommunicating;
            viewModel.DelegateEcDiagnosisModePreCheck = DiagnosisModePreCheck;
            viewModel.DelegateEcDiagnosisModeStart = DiagnosisModeStart;
            viewModel.DelegateEcDiagnosisModeClose = DiagnosisModeClose;
            viewModel.DelegateEcDiagnosisModeHandShakeCheck = DiagnosisModeHandShake;
            viewModel.DelegateEcDiagnosisModeGetEsmNotification = GetEsmNotification;
            viewModel.DelegateGetEcENI = GetEni;
            viewModel.DelegateGetEcCOE = GetCoe;
            viewModel.DelegateGetEcESM = GetEsm;
            viewModel.DelegateGetEcESC = GetEsc;
            viewModel.DelegateGetEcPortStatus = GetPortStatus;
            viewModel.DelegateGetEcEEPROM = GetEeprom;
            viewModel.DelegateGetEcMasterInformation = GetMasterInformation;
            viewModel.DelegateWriteEcCOE = WriteCoe;
            viewModel.DelegateWriteEcESM = WriteEsm;
            viewModel.DelegateWriteEcESC = WriteEsc;
            viewModel.DelegateWriteEcEEPROM = WriteEeprom;
            viewModel.DelegateWriteEcVariablesUm = WriteVariable;
            viewModel.DelegateGetUmValue = GetUmValue;
            viewModel.DelegateGetUmValue2Area = GetUmValue2Area;
            viewModel.DelegateExecuteErrorCounterClear = ClearErrorCounters;
            viewModel.DelegateGetEcExid = GetExplicitDeviceId;
            viewModel.DelegateSaveEcNadFileForEc = SaveNadFile;
            viewModel.DelegateLoadEcNadFileForEc = LoadNadFile;
        }
        #endregion

        #region Session
        /// <summary>Opens the communication with the PLC.</summary>
        public bool GoOnline()
        {
            lock (_LOCK)
            {
                n_online = true;
                return true;
            }
        }

        /// <summary>Closes the communication with the PLC; a diagnosis session ends with it.</summary>
        public bool GoOffline()
        {
            lock (_LOCK)
            {
                n_online = false;
                n_diagnosisMode = false;
                EcSimulatedMaster.HostSessionOpen = false;
                return true;
            }
        }

        /// <summary>
        /// True when another tool holds the communication with the PLC (none does here); goes online on request.
        /// </summary>
        public bool CheckIsCommunicating(ushort retryCount, ushort retryInterval, out int result, out string errorMessage, bool makeOnline)
        {
            lock (_LOCK)
            {
                n_online |= makeOnline;
                result = _RESULT_OK;
                errorMessage = String.Empty;
                return false;
            }
        }

        /// <summary>
        /// Before the diagnosis mode: the callers read the first answer as "no slave on the bus" and the
        /// second as "no axis" (the delegate type names them p_isAnyAxisBusy and p_isInOperationDiagsisMode).
        /// The simulated PLC's axes never move, so none is busy.
        /// </summary>
        public int DiagnosisModePreCheck(out bool noSlave, out bool noAxis, out string errorMessage)
        {
            lock (_LOCK)
            {
                noSlave = EcSimulatedMaster.BusSlaves.Count == 0;
                noAxis = false;
                errorMessage = String.Empty;
                return _RESULT_OK;
            }
        }

        /// <summary>
        /// Starts the diagnosis session (online); refused while the bus is empty. Until it ends the engine's own
        /// device calls reach the same bus.
        /// </summary>
        public int DiagnosisModeStart(out string errorMessage)
        {
            lock (_LOCK)
            {
                if (EcSimulatedMaster.BusSlaves.Count == 0)
                {
                    errorMessage = EcSimulatedMaster.BusInfo;
                    return _RESULT_ERROR;
                }
                n_online = true;
                n_diagnosisMode = true;
                EcSimulatedMaster.HostSessionOpen = true;
                errorMessage = String.Empty;
                return _RESULT_OK;
            }
        }

        /// <summary>Ends the diagnosis session; the communication stays open.</summary>
        public int DiagnosisModeClose(out string errorMessage)
        {
            lock (_LOCK)
            {
                n_diagnosisMode = false;
                EcSimulatedMaster.HostSessionOpen = false;
                errorMessage = String.Empty;
                return _RESULT_OK;
            }
        }

        /// <summary>The diagnosis worker's check that the PLC still answers in diagnosis mode.</summary>
        public int DiagnosisModeHandShake(out int result, out bool isInDiagnosisMode, out string errorMessage)
        {
            lock (_LOCK)
            {
                isInDiagnosisMode = n_online && n_diagnosisMode;
                result = isInDiagnosisMode ? _RESULT_OK : _RESULT_ERROR;
                errorMessage = isInDiagnosisMode ? String.Empty : "The PLC is not in diagnosis mode.";
                return result;
            }
        }
        #endregion

        #region States
        /// <summary>
        /// The states as ESM codes (EcFuncs.EsmOperation): the master's, and per slave at the index of its
        /// station address - 1 (as the callers read it, also for slaves configured later, so the list covers
        /// every station address); no frames are counted.
        /// </summary>
        public int GetEsmNotification(out ushort masterState, out ushort[] slaveStates, out uint sentFrames, out uint receivedFrames, out string errorMessage)
        {
            lock (_LOCK)
            {
                IList<EcSlave> slaves = EcSimulatedMaster.BusSlaves;
                slaveStates = new ushort[UInt16.MaxValue];
                foreach (EcSlave slave in slaves.Where(s => s.Address >= 1 && s.Address <= UInt16.MaxValue))
                {
                    slaveStates[slave.Address - 1] = (ushort)EcSimulatedMaster.GetSlaveState(slave);
                }
                masterState = (ushort)MasterState;
                sentFrames = 0;
                receivedFrames = 0;
                errorMessage = String.Empty;
                return _RESULT_OK;
            }
        }

        /// <summary>The state of a slave (0: the master) as an ESM file.</summary>
        public int GetEsm(ushort address, out string fileName, out string errorMessage, bool withProgress)
        {
            string name = null;
            int result = Call(out errorMessage, () =>
            {
                EcEtherCatState state = MasterState;
                if (address != 0)
                {
                    EcSlave slave = FindBusSlave(address);
                    if (slave == null)
                    {
                        return NoSlaveText(address);
                    }
                    state = EcSimulatedMaster.GetSlaveState(slave);
                }
                name = WriteUpload("Esm", ".xml", EsmDocument((int)state));
                return null;
            });
            fileName = name;
            return result;
        }

        /// <summary>
        /// Carries out an ESM file: a state for one slave, or for every slave when the address is 0 (the
        /// master); stopping the EtherCAT configuration leaves every slave in PreOp (mailbox only), the
        /// parameter upload needs nothing more (the program reads the parameters through CoE).
        /// </summary>
        public int WriteEsm(ushort address, string sourceFile, out string errorMessage, bool withProgress)
        {
            return Call(out errorMessage, () =>
            {
                int code = (int)EcXmlHelper.ParseUInt((string)XDocument.Load(sourceFile).Root.Attribute("Code"), 0);
                List<EcSlave> slaves = address == 0 ? EcSimulatedMaster.BusSlaves.ToList() : new List<EcSlave> { FindBusSlave(address) };
                if (slaves.Contains(null))
                {
                    return NoSlaveText(address);
                }
                EcEtherCatState state;
                if (address == 0 && code == (int)EcFuncs.EsmOperation.ESMOP_PARAM_UPLOAD)
                {
                    return null;
                }
                if (address == 0 && code == (int)EcFuncs.EsmOperation.ESMOP_ECCONFIG_STOP)
                {
                    state = EcEtherCatState.PreOperational;
                }
                else if (!TryGetState(code, out state))
                {
                    return String.Format(CultureInfo.InvariantCulture, "ESM code {0} is no state.", code);
                }
                foreach (EcSlave slave in slaves)
                {
                    EcSimulatedMaster.SetSlaveState(slave, state);
                }
                return null;
            });
        }

        /// <summary>The master's state: the lowest state of its slaves (Init without slaves).</summary>
        private static EcEtherCatState MasterState
        {
            get
            {
                IList<EcSlave> slaves = EcSimulatedMaster.BusSlaves;
                return slaves.Count == 0 ? EcEtherCatState.Init : slaves.Select(EcSimulatedMaster.GetSlaveState).Min();
            }
        }

        private static bool TryGetState(int code, out EcEtherCatState state)
        {
            state = (EcEtherCatState)code;
            return state == EcEtherCatState.Init || state == EcEtherCatState.PreOperational || state == EcEtherCatState.EEcEtherCatStateBootstrap
                || state == EcEtherCatState.SafeOperational || state == EcEtherCatState.Operational;
        }

        private static XDocument EsmDocument(int code)
        {
            return new XDocument(new XElement("Esm",
                new XAttribute("Code", code),
                new XAttribute("Name", ((EcFuncs.EsmOperation)code).ToString())));
        }
        #endregion

        #region Master information and ENI
        /// <summary>The master information file: slaves found, DC slaves and the state of the bus.</summary>
        public int GetMasterInformation(out string fileName, out string errorMessage, bool withProgress)
        {
            string name = null;
            int result = Call(out errorMessage, () =>
            {
                IList<EcSlave> slaves = EcSimulatedMaster.BusSlaves;
                EcEtherCatState master = MasterState;
                int dcSlaves = slaves.Count(s => s.DcData != null && s.DcData.AssignActivate != 0);
                name = WriteUpload("MasterInfo", ".xml", new XDocument(new XElement("MasterInformation",
                    new XAttribute("NumberOfFoundSlaves", slaves.Count),
                    new XAttribute("NumberOfDcSlaves", dcSlaves),
                    new XAttribute("DcInSync", dcSlaves > 0 && master >= EcEtherCatState.SafeOperational),
                    new XAttribute("TopologyOk", slaves.Count > 0),
                    new XAttribute("LinkConnected", slaves.Count > 0),
                    new XAttribute("SlavesInMasterState", slaves.All(s => EcSimulatedMaster.GetSlaveState(s) == master)))));
                return null;
            });
            fileName = name;
            return result;
        }

        /// <summary>The ENI the PLC runs: the bus file of the simulated master.</summary>
        public int GetEni(out string fileName, out string errorMessage, bool withProgress)
        {
            string name = null;
            int result = Call(out errorMessage, () =>
            {
                string busFile = EcSimulatedMaster.BusFileName;
                if (busFile == null || !File.Exists(busFile))
                {
                    return EcSimulatedMaster.BusInfo;
                }
                name = NewUploadName("Eni", ".xml");
                File.Copy(busFile, UploadPath(name), true);
                return null;
            });
            fileName = name;
            return result;
        }
        #endregion

        #region Network information file (.nad)
        /// <summary>
        /// The host takes the configuration: its checks (their messages shown), then the network information of
        /// the project, written whatever the checks found: the bus file it was made with, each slave's axis
        /// number and node-address discrimination, and the PIM file beside it. 1 when a check found an error.
        /// </summary>
        public int SaveNadFile(string path)
        {
            string errorMessage;
            bool taken = CheckConfiguration();
            int result = Call(out errorMessage, () =>
            {
                new XDocument(new XElement("EcHostNetwork", new XAttribute("BusFile", EcSimulatedMaster.BusFileName ?? String.Empty),
                    SlaveElements())).Save(path);
                return n_viewModel.SaveEcPimFile(PimFile(path)) ? null : "The PIM file could not be written: " + PimFile(path);
            });
            return taken ? result : _RESULT_ERROR;
        }

        /// <summary>
        /// Reads the network information of a project (none is fine): while no bus file is set, the one
        /// it names becomes the bus of the simulated master; the slaves get back their axis numbers and
        /// node-address discrimination, and then their PIM from the PIM file beside it.
        /// </summary>
        public int LoadNadFile(string path)
        {
            string errorMessage;
            return Call(out errorMessage, () =>
            {
                if (!File.Exists(path))
                {
                    return null;
                }
                XElement root = XDocument.Load(path).Root;
                string busFile = (string)root.Attribute("BusFile");
                if (EcSimulatedMaster.BusFileName == null && !String.IsNullOrEmpty(busFile) && File.Exists(busFile))
                {
                    Environment.SetEnvironmentVariable(EcSimulatedMaster.BUS_FILE_VARIABLE, busFile);
                }
                ReadSlaveElements(root);
                return !File.Exists(PimFile(path)) || n_viewModel.LoadEcPimFile(PimFile(path)) ? null : "The PIM file could not be read: " + PimFile(path);
            });
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Runs a call under the lock: the action returns null when done, else the error text; file and
        /// XML errors become error texts.
        /// </summary>
        private int Call(out string errorMessage, Func<string> action)
        {
            lock (_LOCK)
            {
                try
                {
                    errorMessage = action() ?? String.Empty;
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is XmlException
                    || ex is ArgumentException || ex is NotSupportedException)
                {
                    errorMessage = ex.Message;
                    EcFuncs.writeErrorLog("EcHost: " + ex.Message);
                    return _RESULT_ERROR;
                }
                return errorMessage.Length == 0 ? _RESULT_OK : _RESULT_ERROR;
            }
        }

        private static EcSlave FindBusSlave(ushort address)
        {
            return EcSimulatedMaster.BusSlaves.FirstOrDefault(s => s.Address == address);
        }

        private static string NoSlaveText(ushort address)
        {
            return String.Format(CultureInfo.InvariantCulture, "No slave at station address {0} on the bus.", address);
        }

        /// <summary>A new file name in the upload folder (the folder is created).</summary>
        private string NewUploadName(string kind, string extension)
        {
            Directory.CreateDirectory(EcFuncs.TEMP_DIRECTORY_UPLOAD_PATH);
            n_fileCounter++;
            return String.Format(CultureInfo.InvariantCulture, "Host{0}_{1:D6}{2}", kind, n_fileCounter, extension);
        }

        private static string UploadPath(string name)
        {
            return Path.Combine(EcFuncs.TEMP_DIRECTORY_UPLOAD_PATH, name);
        }

        private string WriteUpload(string kind, string extension, byte[] data)
        {
            string name = NewUploadName(kind, extension);
            File.WriteAllBytes(UploadPath(name), data);
            return name;
        }

        private string WriteUpload(string kind, string extension, XDocument document)
        {
            string name = NewUploadName(kind, extension);
            document.Save(UploadPath(name));
            return name;
        }
        #endregion
    }
}
