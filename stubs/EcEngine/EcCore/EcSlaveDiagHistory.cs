// Stand-in for the engine (EcCore): not the real engine.
// The diagnosis history of a slave (the messages of its CoE object 0x10F3 and the history's settings), as the
// simulated slave's memory keeps it (EcSimulatedSlaveMemory.ReadDiagHistory, ApplyDiagTask).
using System.Collections.Generic;

namespace EcCore
{
    public class EcSlaveDiagHistory
    {
        #region Types

        /// <summary>Changes the program asks of a slave's diagnosis history.</summary>
        public enum ETask
        {
            AcknowledgeAllMessages,
            AcknowledgeMode,
            ModelChangedOrResetCritical,
            None,
            ShowEmergencyMessages,
            ShowErrorMessages,
            ShowInfoMessages,
            ShowWarningMessages,
        }

        public enum EType
        {
            Info,
            Warning,
            Error,
        }

        /// <summary>A diagnosis message.</summary>
        public class Entry
        {
            public ushort MsgId { get; set; }

            public uint DiagCode { get; set; }

            public EType Type { get; set; }

            public string Message { get; set; }

            /// <summary>Time stamp in ns since 2000-01-01 (0 = none).</summary>
            public ulong Time { get; set; }

            public bool Acknowledged { get; set; }
        }

        #endregion

        #region Constructors

        public EcSlaveDiagHistory()
        {
            Entries = new List<Entry>();
            MaximumMessages = 50;
            ShowInfoMessages = true;
            ShowWarningMessages = true;
            ShowErrorMessages = true;
            ShowEmergencyMessages = true;
        }

        #endregion

        #region Properties

        public List<Entry> Entries { get; private set; }

        public int MaximumMessages { get; set; }

        /// <summary>Message id of the newest acknowledged message (0 = none).</summary>
        public int NewestAckMessage { get; set; }

        public bool AcknowledgeMode { get; set; }

        /// <summary>True when more messages came than the history holds.</summary>
        public bool BufferOverrun { get; set; }

        public bool ShowInfoMessages { get; set; }

        public bool ShowWarningMessages { get; set; }

        public bool ShowErrorMessages { get; set; }

        public bool ShowEmergencyMessages { get; set; }

        #endregion
    }
}
