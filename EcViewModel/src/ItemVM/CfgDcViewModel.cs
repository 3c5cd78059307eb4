/*
 * Exposes one slave's distributed-clock settings to the view as bindable properties. Each getter
 * reads _SLAVE.DcData.Settings directly. Each setter that changes a value stores it, calls
 * DcData.Write(false) and raises a change for every property, because one setting can alter
 * derived values such as the millisecond texts. Multiplier values are shown as labels like "/ 8"
 * or "x 16" and converted to and from doubles through MultiplicatorList. Refreshes caused by
 * DC-change notifications are deferred while this view is inactive and run on its next activation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using EcCore;
using EcViewModel.TreeVM;
using EcResources;

namespace EcViewModel.ItemVM
{
    public class CfgDcViewModel : ViewModelBase
    {
        #region helper classes      

        /// <summary>
        /// Holds multiplier labels. The first character is '/' for division, the second is a
        /// separator, and the rest is a decimal integer.
        /// </summary>
        public class MultiplicatorList : List<string>
        {
            /// <summary>
            /// Returns the label whose parsed value equals elem exactly; values produced by
            /// ElemToDouble match because the same division yields the same double. With no match
            /// it falls back to the first label, so the list must not be empty.
            /// </summary>
            public string DoubleToElem(double elem)
            {
                foreach(var item in this)
                {
                    if (ElemToDouble(item) == elem)
                    {
                        return item;
                    }
                }
                return this[0];
            }

            /// <summary>
            /// Parses a label: "x 16" gives 16.0 and "/ 8" gives 1.0 / 8 = 0.125. Null, or a string
            /// of two characters or fewer, gives 0.0.
            /// </summary>
            public double ElemToDouble(string factor)
            {
                var result = 0.0;
                var div = false;                
                if ((factor != null) && (factor.Length > 2))
                {
                    if (factor[0] == '/')
                    {
                        div = true;
                    }                    
                    try
                    {
                        StringBuilder b = new StringBuilder(factor);
                        // Drops the sign character and the separator so only the digits reach
                        // Convert.ToInt32.
                        b.Remove(0, 2);
                        result = Convert.ToInt32(b.ToString(), 10);
                    }
                    catch
                    {
                        // Digits that cannot be parsed give 0.0 instead of propagating the
                        // exception.
                        result = 0.0;
                    }                    
                    if (div)
                    {
                        result = 1.0 / result;
                    }
                }
                return result;
            }   
        }

        #endregion

        private readonly DeviceViewModel _DEVICE_VM;
        private readonly EcSlave _SLAVE;
        /// <summary>
        /// Set when the view must re-read its data on its next activation. It starts true so that
        /// the first activation always refreshes.
        /// </summary>
        private bool _isRefreshPending;

        public MultiplicatorList CycleTime0SyncUnitMultiplicators { get; private set; }
        public MultiplicatorList CycleTime1SyncUnitMultiplicators { get; private set; }
        public MultiplicatorList CycleTime1SyncUnit0Multiplicators { get; private set; }

        public CfgDcViewModel(DeviceViewModel deviceVm, EcSlave slave)
        {
            // When either check call returns true, the constructor returns at once and leaves the
            // fields and multiplier lists unset.
            if (Logger.InternalError.AssertArgument(deviceVm != null, "CfgDcViewModel: deviceVm is null"))
            {
                return;
            }
            if (Logger.InternalError.AssertArgument(slave != null, "CfgDcViewModel: slave is null"))
            {
                return;
            }

            _DEVICE_VM = deviceVm;
            _SLAVE = slave;
            _isRefreshPending = true;

            CycleTime0SyncUnitMultiplicators = new MultiplicatorList();
            // Divisors and multipliers for cycle time 0. Because DoubleToElem falls back to the
            // first entry, a stored value that matches no entry is shown as "/ 100".
            CycleTime0SyncUnitMultiplicators.AddRange(new string[] {
                "/ 100", "/ 50", "/ 40", "/ 30", "/ 25", "/ 20", "/ 16", "/ 10", "/ 8", "/ 5", "/ 4", "/ 3", "/ 2", 
                "x 1", "x 2", "x 3", "x 4", "x 5", "x 8", "x 10", "x 16", "x 20", "x 25", "x 30", "x 40", "x 50", "x 100" });

            // Builds "x 1" through "x 1024" for cycle time 1; i starts at 1, so index i - 1 fills
            // slots 0 to 1023.
            var tempMuls = new string[1024];
            for (int i = 1; i <= 1024; i++)
            {
                tempMuls[i - 1] = String.Format("x {0}", i);
            }
            CycleTime1SyncUnitMultiplicators = new MultiplicatorList();
            CycleTime1SyncUnitMultiplicators.AddRange(tempMuls);
            // Sync unit 0 shares the same list instance, so both selectors offer identical choices
            // and fall back to "x 1".
            CycleTime1SyncUnit0Multiplicators = CycleTime1SyncUnitMultiplicators;
        }

        #region properties      

        public ReadOnlyCollection<EcSlaveDc.OpModeEntry> OpModes
        {
            get
            {
                return _SLAVE.DcData.OpModes;
            }
        }

        public EcSlaveDc.OpModeEntry SelectedOpMode
        {
            get
            {
                return _SLAVE.DcData.Settings.OpMode;
            }
            set
            {
                if (_SLAVE.DcData.Settings.OpMode != value)
                {
                    _SLAVE.DcData.Settings.OpMode = value;
                    // The changed settings are written back immediately, once per changed
                    // property.
                    _SLAVE.DcData.Write(false);
                    // An empty property name tells WPF bindings that all properties changed, so
                    // dependent values such as the millisecond texts are read again.
                    OnPropertyChanged(string.Empty);
                }
            }
        }



        public uint CycleTime
        {
            get
            {
                return _SLAVE.Device.SettingsData.CycleTimeUs;
            }
        }

        public bool UseSyncUnits
        {
            get
            {
                return _SLAVE.DcData.Settings.UseSyncUnits;
            }
            set
            {
                if (_SLAVE.DcData.Settings.UseSyncUnits != value)
                {
                    _SLAVE.DcData.Settings.UseSyncUnits = value;
                    _SLAVE.DcData.Write(false);
                    OnPropertyChanged(string.Empty);
                }
            }
        }

        public bool UseSyncUnit0
        {
            get
            {
                return _SLAVE.DcData.Settings.UseSyncUnit0;
            }
            set
            {
                if (_SLAVE.DcData.Settings.UseSyncUnit0 != value)
                {
                    _SLAVE.DcData.Settings.UseSyncUnit0 = value;
                    _SLAVE.DcData.Write(false);
                    OnPropertyChanged(string.Empty);
                }
            }
        }

        public bool UseSyncUnit1
        {
            get
            {
                return _SLAVE.DcData.Settings.UseSyncUnit1;
            }
            set
            {
                if (_SLAVE.DcData.Settings.UseSyncUnit1 != value)
                {
                    _SLAVE.DcData.Settings.UseSyncUnit1 = value;
                    _SLAVE.DcData.Write(false);
                    OnPropertyChanged(string.Empty);
                }
            }
        }

        public EcSlaveDc.CycleTimeMode CycleTime0Mode
        {
            get
            {
                return _SLAVE.DcData.Settings.CycleTime0Mode;
            }
            set
            {
                if (_SLAVE.DcData.Settings.CycleTime0Mode != value)
                {
                    _SLAVE.DcData.Settings.CycleTime0Mode = value;
                    _SLAVE.DcData.Write(false);
                    OnPropertyChanged(string.Empty);
                }
            }
        }

        /// <summary>
        /// Maps between the stored double and its label, so the view binds to strings while the
        /// settings keep numbers.
        /// </summary>
        public string CycleTime0SyncUnitSelectedMultiplicator
        {
            get
            {
                var tmp = CycleTime0SyncUnitMultiplicators.DoubleToElem(_SLAVE.DcData.Settings.CycleTime0SyncUnitMultiplicator);
                return tmp;
            }
            set
            {
                // An unparsable label becomes 0.0 and is stored if it differs from the current
                // value.
                var tmp = CycleTime0SyncUnitMultiplicators.ElemToDouble(value);
                if (_SLAVE.DcData.Settings.CycleTime0SyncUnitMultiplicator != tmp)
                {
                    _SLAVE.DcData.Settings.CycleTime0SyncUnitMultiplicator = tmp;
                    _SLAVE.DcData.Write(false);
                    OnPropertyChanged(string.Empty);
                }
            }
        }

        public string CycleTime0SyncUnitInMs
        {
            get
            {
                // Formats the millisecond value computed by the settings through a localized
                // format string.
                return string.Format(LangMan[2515].Text, _SLAVE.DcData.Settings.CycleTime0SyncUnitInMs);
            }
        }

        public uint CycleTime0UserDef
        {
            get
            {
                return _SLAVE.DcData.Settings.CycleTime0UserDef;
            }
            set
            {
                if (_SLAVE.DcData.Settings.CycleTime0UserDef != value)
                {
                    _SLAVE.DcData.Settings.CycleTime0UserDef = value;
                    _SLAVE.DcData.Write(false);
                    OnPropertyChanged(string.Empty);
                }
            }
        }

        public int ShiftTime0
        {
            get
            {
                return _SLAVE.DcData.Settings.ShiftTime0;
            }
            set
            {
                if (_SLAVE.DcData.Settings.ShiftTime0 != value)
                {
                    _SLAVE.DcData.Settings.ShiftTime0 = value;
                    _SLAVE.DcData.Write(false);
                    OnPropertyChanged(string.Empty);
                }
            }
        }

        public EcSlaveDc.CycleTimeMode CycleTime1Mode
        {
            get
            {
                return _SLAVE.DcData.Settings.CycleTime1Mode;
            }
            set
            {
                if (_SLAVE.DcData.Settings.CycleTime1Mode != value)
                {
                    _SLAVE.DcData.Settings.CycleTime1Mode = value;
                    _SLAVE.DcData.Write(false);
                    OnPropertyChanged(string.Empty);
                }
            }
        }

        public string CycleTime1SyncUnitSelectedMultiplicator
        {
            get
            {
                // A stored value outside 1 to 1024 shows as "x 1", the first entry.
                var result = CycleTime1SyncUnitMultiplicators.DoubleToElem(_SLAVE.DcData.Settings.CycleTime1SyncUnitMultiplicator);
                return result;
            }
            set
            {
                var result = CycleTime1SyncUnitMultiplicators.ElemToDouble(value);
                if (_SLAVE.DcData.Settings.CycleTime1SyncUnitMultiplicator != result)
                {
                    _SLAVE.DcData.Settings.CycleTime1SyncUnitMultiplicator = result;
                    _SLAVE.DcData.Write(false);
                    OnPropertyChanged(string.Empty);
                }
            }
        }

        public string CycleTime1SyncUnitInMs
        {
            get
            {
                return string.Format(LangMan[2526].Text, _SLAVE.DcData.Settings.CycleTime1SyncUnitInMs);
            }
        }

        public string CycleTime1SyncUnit0SelectedMultiplicator
        {
            get
            {
                var result = CycleTime1SyncUnit0Multiplicators.DoubleToElem(_SLAVE.DcData.Settings.CycleTime1SyncUnit0Multiplicator);
                return result;
            }
            set
            {
                var result = CycleTime1SyncUnit0Multiplicators.ElemToDouble(value);
                if (_SLAVE.DcData.Settings.CycleTime1SyncUnit0Multiplicator != result)
                {
                    _SLAVE.DcData.Settings.CycleTime1SyncUnit0Multiplicator = result;
                    _SLAVE.DcData.Write(false);
                    OnPropertyChanged(string.Empty);
                }
            }
        }

        public string CycleTime1SyncUnit0InMs
        {
            get
            {
                // Uses the same localized format string as the cycle time 1 text.
                return string.Format(LangMan[2526].Text, _SLAVE.DcData.Settings.CycleTime1SyncUnit0InMs);
            }
        }

        public uint CycleTime1UserDef
        {
            get
            {
                return _SLAVE.DcData.Settings.CycleTime1UserDef;
            }
            set
            {
                if (_SLAVE.DcData.Settings.CycleTime1UserDef != value)
                {
                    _SLAVE.DcData.Settings.CycleTime1UserDef = value;
                    _SLAVE.DcData.Write(false);
                    OnPropertyChanged(string.Empty);
                }
            }
        }

        public int ShiftTime1
        {
            get
            {
                return _SLAVE.DcData.Settings.ShiftTime1;
            }
            set
            {
                if (_SLAVE.DcData.Settings.ShiftTime1 != value)
                {
                    _SLAVE.DcData.Settings.ShiftTime1 = value;
                    _SLAVE.DcData.Write(false);
                    OnPropertyChanged(string.Empty);
                }
            }
        }

        public Visibility IsEnablePIDSX_ENG_Visibility
        {
            get 
            {
                // Collapsed removes the element from layout rather than only hiding it.
                return (_DEVICE_VM.MainDialogVm.IsEnablePIDSX_ENG) ? Visibility.Visible : Visibility.Collapsed; 
            }
        }


        #endregion
        
        #region Overrides

        /// <summary>
        /// Consumes the pending flag so that deferred DC changes trigger exactly one refresh when
        /// the view is shown.
        /// </summary>
        public override void OnActivation()
        {
            base.OnActivation();
            if (_isRefreshPending)
            {
                _isRefreshPending = false;
                Update();
            }
        }

        public override void OnRefresh()
        {
            Update();
        }

        /// <summary>
        /// A DC change updates at once only when this is the active view; otherwise the flag defers
        /// the work to OnActivation, so hidden pages are not refreshed.
        /// </summary>
        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            if (code == NotificationCode.EC_NOTIFY_DC_CHANGED)
            {
                if (_DEVICE_VM.MainDialogVm != null && _DEVICE_VM.MainDialogVm.IsActiveView(this))
                {                    
                    Update();
                }
                else
                {                                
                    _isRefreshPending = true;
                }                
             }        
        }
        #endregion


        #region REFRESH
        /// <summary>
        /// Lets the device recompute dependent settings before every binding is read again, so
        /// derived values are current.
        /// </summary>
        public void Update()
        {
            _SLAVE.Device.VerifyUpdateDependencies();
            OnPropertyChanged(string.Empty);
        }
        #endregion
    }
}
