/*
 * Binds one slave's process-image group settings and hot-connect options to the view. Update finds
 * the group whose head slave is this slave and caches it in GroupSettings. Every group-backed
 * property reads and writes that object, and returns a default while it is null or the view model
 * is disposing. Each accepted change goes to Device.GroupUpdate through MarkProcessImageAsModified
 * and then raises a property change, often with an empty name so all bindings re-read. Refresh is
 * lazy: a config update request while the view is inactive only sets a pending flag, which
 * OnActivation consumes.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using EcViewModel.TreeVM;
using EcCore;
using EcResources;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// Implements IDataErrorInfo so the view can flag a hot-connect group that is left with
    /// identification value 0.
    /// </summary>
    public class CfgHcViewModel : ViewModelBase, IDataErrorInfo
    {
        #region -------------------------  Members  ------------------------------

        private readonly MainDialogViewModel _MAIN_DIALOG_VM;
        /// <summary>
        /// Used in this class only to reach the main dialog when deciding whether a config update
        /// can be applied at once.
        /// </summary>
        private readonly DeviceViewModel _DEVICE_VM;
        /// <summary>
        /// Group whose head slave is this slave, set by Update; it is null when the slave heads no
        /// group, so group-backed properties return defaults and ignore writes.
        /// </summary>
        private EcDevice.GroupMember GroupSettings { get; set; }
        /// <summary>
        /// Cached result of Slave.GroupOpHotConnectChangesAllowed from the last Update; it gates
        /// IsHotConnectGroupEnabled.
        /// </summary>
        private bool HotConnectChangesAllowed { get; set; }
        /// <summary>
        /// Set when fresh data must be loaded on the next activation; it starts true so the first
        /// activation runs Update.
        /// </summary>
        private bool n_isRefreshPending;

        #endregion


        /// <summary>
        /// CfgHcViewModel Constructor.
        /// </summary>
        /// <param name="mainDialogVm">ViewModel of the EC-E Main Dialog.</param>
        /// <param name="deviceVm">ViewModel of the Device.</param>
        /// <param name="slave">Device slave instance.</param>
        public CfgHcViewModel(MainDialogViewModel mainDialogVm, DeviceViewModel deviceVm, EcSlave slave)
        {
            // When AssertArgument returns true for any argument, the constructor returns early and
            // the later fields stay unset.
            if (Logger.InternalError.AssertArgument(mainDialogVm != null, "CfgHcViewModel: mainDialogVm is null"))
                return;
            if (Logger.InternalError.AssertArgument(deviceVm != null, "CfgHcViewModel: deviceVm is null"))
                return;
            if (Logger.InternalError.AssertArgument(slave != null, "CfgHcViewModel: slave is null"))
                return;

            this._MAIN_DIALOG_VM = mainDialogVm;
            this._DEVICE_VM = deviceVm;
            this.Slave = slave;
            n_isRefreshPending = true;
        }


        protected override void OnDispose()
        {
            base.OnDispose();
            // Clearing these references makes the group-backed getters fall back to their defaults
            // after disposal.
            this.GroupSettings = null;
            this.Slave = null;
        }


        #region ------------------------- IDataErrorInfo ------------------------------

        public string Error
        {
            // There is no object-level error; validation happens per property in the indexer.
            get { return null; }
        }

        public string this[string propertyName]
        {
            get
            {
                // Only IdentificationValue is validated: a hot-connect group needs a nonzero
                // identification value, and 0 is exactly what HotConnectGroup's setter stores when
                // the group is first enabled.
                if (propertyName.Equals("IdentificationValue"))
                {
                    if (HotConnectGroup && IdentificationValue == 0)
                        return this.LangMan[2314].Text;
                }
                return null;
            }
        }
        #endregion // IDataErrorInfo


        #region ------------------------- Properties ----------------------------

        /// <summary>
        /// Slave
        /// </summary>
        /// <value>Slave</value>
        private EcSlave Slave { get; set; }

        /// <summary>
        /// Input Process Data Offset
        /// </summary>
        private uint? Offset
        {
            // Returns the separate input offset when input and output use separate images, and the
            // shared offset otherwise; it is null without group settings.
            get
            {
                if (isDisposing || (GroupSettings == null))
                    return null;

                if (this.CombinedOffset == false)
                    return GroupSettings.PdiInOffset;

                return GroupSettings.PdiOffset;
            }

            set 
            {
                if (isDisposing || (GroupSettings == null))
                    return;

                if (this.CombinedOffset == false)
                {
                    if (value == GroupSettings.PdiInOffset)
                        return;

                    GroupSettings.PdiInOffset = value;
                }
                else
                {
                    if (value == GroupSettings.PdiOffset)
                        return;

                    // The shared offset is not nullable, so null is stored as 0.
                    GroupSettings.PdiOffset = value != null ? (uint) value : 0;
                }
                this.MarkProcessImageAsModified();
            }
        }

        /// <summary>
        /// Output Process Data Offset
        /// </summary>
        private uint? OutputOffset
        {
            // Unlike Offset, this falls back to 0 rather than null when no group is loaded.
            get
            {
                if (isDisposing || (GroupSettings == null))
                    return 0;
                return GroupSettings.PdiOutOffset;
            }

            set
            {
                if (isDisposing || (GroupSettings == null))
                    return;

                if (value == GroupSettings.PdiOutOffset)
                    return;

                GroupSettings.PdiOutOffset = value;
                this.MarkProcessImageAsModified();
            }
        }

        /// <summary>
        /// Combined Offset
        /// true: Same process image for input and output data ("Offset" used)
        /// false: Separate process image for input and output data ("InOffset" and "OutOffset" used)
        /// </summary>
        public bool CombinedOffset
        {
            get
            {
                if (isDisposing || (GroupSettings == null))
                    return true;

                // The stored flag has the opposite sense, so it is negated on both read and write.
                return !GroupSettings.UseSeperateInOutOffset;
            }

            set
            {
                if (isDisposing || (GroupSettings == null))
                    return;

                if (value == !GroupSettings.UseSeperateInOutOffset)
                    return;

                GroupSettings.UseSeperateInOutOffset = !value;
                this.MarkProcessImageAsModified();
                // Switching mode changes which stored offset Offset reads, so all bindings are
                // refreshed.
                this.OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// PinnedGroup
        /// </summary>
        public bool PinnedGroup
        {
            get
            {
                if (isDisposing || (GroupSettings == null))
                    return false;
                return GroupSettings.PinGroup;
            }

            set
            {
                if (isDisposing || (GroupSettings == null))
                    return;

                if (value == GroupSettings.PinGroup)
                    return;

                GroupSettings.PinGroup = value;
                this.MarkProcessImageAsModified();
                this.OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Change offset are only allowed if input data headers are not activated 
        /// in the process image of the master.
        /// </summary>
        public bool IsPinnedGroupEnabled
        {
            get
            {
                // Reads the master's ProcessImageWithHeaders setting; while it is on, the
                // pinned-group option is disabled.
                if (Slave.Device.Emi.MasterGrp["ProcessImageWithHeaders"].GetAsBoolean(EcEmiProperty.EObject.DeviceItem))
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Checks if the input offset can be changed.
        /// </summary>
        public bool IsPinnedInputOffsetEnabled
        {
            get { return this.IsPinnedOffsetEnabled( true ); }
        }

        /// <summary>
        /// Input Process Data Offset
        /// </summary>
        public uint PinnedInputOffset
        {
            get { return (this.Offset == null) ? (uint)0 : (uint)this.Offset; }

            set
            {
                if (this.PinnedInputOffset != value)
                {
                    // Equal input and output offsets are kept as one shared offset. Example: with
                    // a shared offset of 0x100, setting the input to 0x200 first copies 0x100 into
                    // the output offset while still combined, then switches to separate mode so
                    // Offset writes 0x200 to the input offset. Setting the input to the current
                    // output value instead re-enables combined mode and clears the output offset.
                    if (this.PinnedOutputOffset == value)
                    {
                        this.CombinedOffset = true; // activate combined offset
                        this.Offset          = value; // Set the process image offset to the same value
                        this.OutputOffset = null;             // Clear the output process image offset
                    }
                    else
                    {
                        // PinnedOutputOffset must be read before CombinedOffset is cleared,
                        // because its getter returns the shared offset only while combined.
                        if (this.CombinedOffset)
                            this.OutputOffset = this.PinnedOutputOffset; // Keep the output process image offset
                        this.CombinedOffset = false;
                        // Written after the mode switch, so Offset targets the separate input
                        // offset.
                        this.Offset          = value; // Set the inpu process image offset 
                    }

                    this.OnPropertyChanged("PinnedInputOffset");
                }
            }
        }

        /// <summary>
        /// Checks if the output offset can be changed.
        /// </summary>
        public bool IsPinnedOutputOffsetEnabled
        {
            get { return this.IsPinnedOffsetEnabled( false ); }
        }

        /// <summary>
        /// Ouput Process Data Offset
        /// </summary>
        public uint PinnedOutputOffset
        {
            // In combined mode the output shares the input's offset; any null offset reads as 0.
            get { return ( this.CombinedOffset ) ? ( this.Offset == null ) ? (uint)0 : (uint)this.Offset : ( this.OutputOffset == null ) ? (uint)0 : (uint)this.OutputOffset; }

            set
            {
                if (this.PinnedOutputOffset != value)
                {
                    if (this.PinnedInputOffset == value)
                    {
                        this.CombinedOffset  = true;            // activate combined offset
                        this.Offset          = value;           // Take the same Process Image Offset as the input data
                        this.OutputOffset    = null;            // Clear the output process image offset
                    }
                    else
                    {
                        // The input offset and the mode are captured before the switch, because
                        // afterwards PinnedInputOffset would read the separate input offset
                        // instead of the shared one. Example: with a shared 0x100, setting the
                        // output to 0x300 leaves input 0x100 and output 0x300 in separate mode.
                        uint inputOffset     = this.PinnedInputOffset;
                        bool wasCombined     = this.CombinedOffset;
                        this.CombinedOffset  = false;
                        if (wasCombined)
                            this.Offset      = inputOffset;     // Keep the input process image offset
                        this.OutputOffset    = value;           // Set the output process image offset
                    }

                    this.OnPropertyChanged( "PinnedOutputOffset" );
                }
            }
        }

        /// <summary>
        /// HotConnectGroup
        /// </summary>
        public bool HotConnectGroup
        {
            get
            {
                if (isDisposing || (GroupSettings == null))
                    return false;
                // A group counts as hot-connect exactly when an identification value is stored,
                // even if that value is 0.
                return GroupSettings.HcIdentificationValue.HasValue;
            }
            set
            {
                if (isDisposing || (GroupSettings == null))
                    return;

                if (value == GroupSettings.HcIdentificationValue.HasValue)
                    return;

                // When enabling, IdentificationValue still reads 0 because no value is stored yet,
                // so 0 is stored and the indexer then reports it. When disabling, this writes the
                // current value back unchanged.
                GroupSettings.HcIdentificationValue = (ushort)IdentificationValue;

                if (value == false)
                {
                    // Disabling clears the value first, then calls GroupOpRemoveHcGroup with true
                    // and, only if that returns true, again with false. If the first call returns
                    // false, the previous value is restored and bindings are refreshed without
                    // marking the process image modified.
                    ushort? hcIdentificationValue = GroupSettings.HcIdentificationValue;
                    GroupSettings.HcIdentificationValue = null;

                    if (!Slave.GroupOpRemoveHcGroup(true))
                    {
                        GroupSettings.HcIdentificationValue = hcIdentificationValue;
                        this.OnPropertyChanged(string.Empty);
                        return;
                    }

                    Slave.GroupOpRemoveHcGroup(false);
                }

                this.MarkProcessImageAsModified();
                this.OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// IsHotConnectGroupEnabled
        /// </summary>
        public bool IsHotConnectGroupEnabled
        {
            get
            {
                // Editable only if the last Update allowed hot-connect changes, a slave exists,
                // its input port is not of the EBUS type, and the slave permits a hot-connect
                // group.
                if (HotConnectChangesAllowed == false)
                    return false;

                if ((Slave == null) || Slave.IsInputPortTypeEbus() || (Slave.SlaveOpIsHcGroupAllowed() == false))
                    return false;

                return true;
            }
        }

        /// <summary>
        /// HotConnectOffset
        /// </summary>
        public string IdentificationOffset
        {
            // Formats the identification address as 0x plus four uppercase hex digits; for
            // example, 18 gives "0x0012".
            get { return string.Format("0x{0:X4}", this.Slave.SettingsData.IdentificationAdo); }
        }

        /// <summary>
        /// HotConnectAddress
        /// </summary>
        public uint IdentificationValue
        {
            get
            {
                if (isDisposing || (GroupSettings == null) ||(GroupSettings.HcIdentificationValue.HasValue==false))
                    return 0;
                return (uint)GroupSettings.HcIdentificationValue;
            }
            set
            {
                // Writes are ignored until HotConnectGroup has stored a value. In an unchecked
                // context the cast keeps only the low 16 bits, so 70000 is stored as 4464.
                if (isDisposing || (GroupSettings == null) || (GroupSettings.HcIdentificationValue.HasValue == false))
                    return;

                if (value == GroupSettings.HcIdentificationValue)
                    return;

                GroupSettings.HcIdentificationValue = (ushort)value;
                this.MarkProcessImageAsModified();
                this.OnPropertyChanged("IdentificationValue");
            }
        }

        public bool FixedPosition
        {
            get
            {
                // Not applicable to a slave whose parent is the root slave; any other slave is
                // fixed unless it is a detached hot-connect node.
                if ((Slave == null) || 
                    ((Slave.Parent != null) && Slave.Parent.IsRootSlave))
                    return false;

                return (Slave.GroupOpIsDetachedHcNode() == false);
            }

            set
            {
                if (Slave == null) return;
                if (Slave == null || value == !Slave.GroupOpIsDetachedHcNode())
                    return;

                // Fixing the position removes the hot-connect group with the same two-call pattern
                // as HotConnectGroup. Releasing it moves the group to the end and passes whether
                // this slave's group is hot-connect.
                if (value == true)
                {
                    if (!Slave.GroupOpRemoveHcGroup(true))
                        return;

                    Slave.GroupOpRemoveHcGroup(false);
                }
                else
                {
                    Slave.GroupOpMoveHcGroupToEnd(this.HotConnectGroup);
                }

                this.OnPropertyChanged("FixedPosition");
            }
        }

        public bool IsFixedPositionEnabled
        {
            get
            {
                if ((Slave == null) ||
                    // Not Allowed for 1st slave
                     ((Slave.Parent != null) && (Slave.Parent.IsRootSlave == true)))
                    return false;

                // No history for EBUS Master
                if (Slave.IsInputPortTypeEbus())
                    return false;
                
                return true;
            }
        }
        #endregion


        #region -------------------------  Member Functions  ------------------------------

        public override void OnActivation()
        {
            base.OnActivation();

            // Consumes a refresh that was requested at construction or deferred by
            // OnGenericDeviceNotification.
            if (n_isRefreshPending)
            {
                n_isRefreshPending = false;
                Update();
            }
        }

        /// <summary>
        /// Refresh
        /// </summary>
        public override void OnRefresh()
        {
            Update();
        }

        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            if (code == NotificationCode.CfgUpdateRequest)
            {
                // Only the active view updates immediately; other views defer to their next
                // activation.
                if (_DEVICE_VM.MainDialogVm != null && _DEVICE_VM.MainDialogVm.IsActiveView(this))
                {
                    Update();
                    return;
                }

                n_isRefreshPending = true;
            }
        }

        /// <summary>
        /// Refresh all fields with new information from the model.
        /// </summary>
        public void Update()
        {
            // Update group settings from new group list
            EcSlave slave = this.Slave;
            // A slave that heads no group yields null here.
            this.GroupSettings = this.Slave.Device.Groups.FirstOrDefault(g => g.HeadSlave == slave);

            this.HotConnectChangesAllowed = Slave.GroupOpHotConnectChangesAllowed();
            // An empty property name asks bindings to re-read every property.
            this.OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Mark the Process Image as modified and update all according view models.
        /// </summary>
        private void MarkProcessImageAsModified()
        {
            // Pushes the whole group object back to the device after each change, so one edit of
            // PinnedInputOffset or PinnedOutputOffset can trigger several updates.
            Slave.Device.GroupUpdate(GroupSettings);
        }

        /// <summary>
        /// Check it the offset can be modified.
        /// </summary>
        /// <param name="forInput">true: Check for input offset | false: Check for output offset</param>
        private bool IsPinnedOffsetEnabled(bool forInput)
        {
            // Collects GroupMemberCnt consecutive entries of Device.Slaves, starting at the head
            // slave, and requires GroupSettings to be loaded. Example: a head at index 5 with a
            // count of 3 gives slaves 5, 6 and 7. A count of 0 never matches, so the head and
            // every later slave are collected.
            List<EcSlave> slavesOfGroup = new List<EcSlave>();

            // Find all slaves belonging to the group
            bool groupMember = false;
            foreach (EcSlave slave in this.Slave.Device.Slaves)
            {
                if (groupMember == false)
                {
                    if (this.GroupSettings.HeadSlave != slave)
                        continue;

                    slavesOfGroup.Add(slave);
                    groupMember = true;
                    if (this.GroupSettings.GroupMemberCnt == (uint)slavesOfGroup.Count)
                        break;
                    continue;
                }
                else
                {
                    slavesOfGroup.Add(slave);

                    if (this.GroupSettings.GroupMemberCnt != (uint)slavesOfGroup.Count)
                        continue;

                    break;
                }
            }

            // find a variable that is either input or output
            foreach (EcSlave slave in slavesOfGroup)
            {
                // The offset is editable as soon as any member has a configured variable of the
                // requested direction; the method returns false when none does.
                foreach (EcSlaveVariables.Variable v in slave.VariablesData.CfgVariables)
                {
                    if (v.IsInput == forInput)
                        return true;
                }
            }

            return false;
        }

        #endregion
    }
}
