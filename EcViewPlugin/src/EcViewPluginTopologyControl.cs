/*
 * Provides a WPF control base that shows a bus topology built from a tree of Device objects, plus
 * enums for bus states, cable quality and ports. Each Device links to its Parent and Children,
 * maps each port name to a port type, and carries a Diag snapshot of state and cable quality.
 * Setting RootDevice, or making the control Visible, calls the overridable BuildTopology, where a
 * subclass redraws. A host callback set through SetPluginNotify supplies strings, commands and
 * process images, with a fallback result when it is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace EcViewPlugin
{
    public class EcViewPluginTopologyControl : UserControl
    {
        public enum EtherCatState
        {
            EUnknown,
            EInit,
            EBootstrap,
            EPreop,
            ESafeop,
            EOp
        };

        public enum CableQuality
        {
            EUnknown,
            EGood,
            EConstricted,
            EBad
        }

        public enum PortName
        {
            EUnknown,
            EPortA,
            EPortB,
            EPortC,
            EPortD,
            EPortBackplane
        }

        public enum PortType
        {
            EUnknown,
            EEbus,
            EEthernet,
            EBackplane
        }

        public class Device
        {
            public class Diag
            {
                public Diag()
                {
                }

                /// <summary>
                /// Copy constructor; the three values are enums, so later changes to the source do
                /// not reach this copy.
                /// </summary>
                public Diag(Diag diag)
                {
                    this.DeviceState = diag.DeviceState;
                    this.CableQualityIn = diag.CableQualityIn;
                    this.CableQualityOut = diag.CableQualityOut;
                }

                /// <summary>
                /// Compares only the three diagnostic values. This overloads object.Equals rather
                /// than overriding it, so it is chosen only for a Diag-typed argument, and a null
                /// argument throws NullReferenceException on the first property read.
                /// </summary>
                public bool Equals(Diag diag)
                {
                    if (this.DeviceState != diag.DeviceState)
                    {
                        return false;
                    }

                    if (this.CableQualityIn != diag.CableQualityIn)
                    {
                        return false;
                    }

                    if (this.CableQualityOut != diag.CableQualityOut)
                    {
                        return false;
                    }

                    return true;
                }

                public EtherCatState DeviceState { get; set; }
                public CableQuality CableQualityIn { get; set; }
                public CableQuality CableQualityOut { get; set; }
            }

            /// <summary>
            /// The collections and Diag are created here and have private setters, so they are
            /// never null and callers fill them in place rather than replace them.
            /// </summary>
            public Device()
            {
                this.Children = new List<Device>();
                this.Ports = new Dictionary<PortName, PortType>();
                this.DiagData = new Diag();
            }

            public string Name { get; set; }
            public string Address { get; set; }
            public string Type { get; set; }
            public BitmapImage Icon { get; set; }

            /// <summary>
            /// Nothing here keeps Parent and Children in step; adding a device to Children does not
            /// set that device's Parent.
            /// </summary>
            public Device Parent { get; set; }
            public List<Device> Children { get; private set; }

            public PortName PortNameToParent { get; set; }
            public bool IsMaster { get; set; }
            public bool IsHotConnect { get; set; }

            /// <summary>
            /// Keyed by port name, so each port appears at most once; the count properties below
            /// all read this map.
            /// </summary>
            public Dictionary<PortName, PortType> Ports { get; private set; }

            public Diag DiagData { get; private set; }

            /// <summary>
            /// Example: Ports {EPortA: EEthernet, EPortB: EEbus, EPortC: EEbus} gives MiiPortCount
            /// 1, EbusPortCount 2, MdpPortCount 0 and PortCount 3.
            /// </summary>
            public int MiiPortCount
            {
                get
                {
                    return this.CountPortsByType(PortType.EEthernet);
                }
            }

            public int EbusPortCount
            {
                get
                {
                    return this.CountPortsByType(PortType.EEbus);
                }
            }

            public int MdpPortCount
            {
                get
                {
                    return this.CountPortsByType(PortType.EBackplane);
                }
            }

            public int PortCount
            {
                get
                {
                    return this.Ports.Count;
                }
            }

            private int CountPortsByType(PortType portType)
            {
                // Scans every entry on each call; ports of type EUnknown count only toward
                // PortCount.
                return this.Ports.Count((port) => { return port.Value == portType; });
            }
        }

        /// <summary>
        /// Registered without metadata, so both properties default to null and have no change
        /// callback; changes are handled in OnPropertyChanged instead.
        /// </summary>
        public static readonly DependencyProperty RootDeviceProperty = DependencyProperty.Register("RootDevice", typeof(Device), typeof(EcViewPluginTopologyControl));
        public static readonly DependencyProperty SelectedDeviceProperty = DependencyProperty.Register("SelectedDevice", typeof(Device), typeof(EcViewPluginTopologyControl));

        IEcViewPluginChanged n_notifyObject = null;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The base call runs first so that WPF's own property handling is kept.
            base.OnPropertyChanged(e);
            // The two checks are independent. A RootDevice change rebuilds even while hidden,
            // including when the new value is null. Switching to Visible rebuilds even if
            // RootDevice is unchanged. Hiding or collapsing the control does not rebuild.
            if (e.Property == RootDeviceProperty)
            {
                this.BuildTopology();
            }
            if (e.Property == VisibilityProperty && this.Visibility == Visibility.Visible)
            {
                this.BuildTopology();
            }
        }

        public Device RootDevice
        {
            get { return (Device)GetValue(RootDeviceProperty); }
            set { SetValue(RootDeviceProperty, value); }
        }

        /// <summary>
        /// Changing the selection triggers nothing in this class.
        /// </summary>
        public Device SelectedDevice
        {
            get { return (Device)GetValue(SelectedDeviceProperty); }
            set { SetValue(SelectedDeviceProperty, value); }
        }

        /// <summary>
        /// Both flags stay false unless a subclass sets them, since only derived classes can write
        /// them.
        /// </summary>
        public bool HasPrintSupport { get; protected set; }
        public bool HasPreparePrintSupport { get; protected set; }

        public void SetPluginNotify(IEcViewPluginChanged notifyObject)
        {
            n_notifyObject = notifyObject;
        }

        public string LoadString(int langId)
        {
            if (n_notifyObject == null)
            {
                return ("Text(" + langId + ")");
            }
            return (n_notifyObject.LoadString(langId));
        }

        public object ExecuteCmd(EcCmd cmd, object[] data)
        {
            // Returns a boxed false without a host, as the plugin base class does.
            if (n_notifyObject == null)
            {
                return (false);
            }
            return (n_notifyObject.ExecuteCmd(cmd, data));
        }

        public string[][] GetProcessImage(Device device, bool inputImage)
        {
            // Without a host the result is null, so callers must check for null before indexing
            // the jagged array.
            if (n_notifyObject == null)
            {
                return null;
            }
            return n_notifyObject.GetProcessImage(device, inputImage);
        }

        /// <summary>
        /// The empty default ignores triggers; an override must cope with RootDevice being null.
        /// </summary>
        protected virtual void BuildTopology()
        {
        }

        /// <summary>
        /// The default prepares nothing and returns null.
        /// </summary>
        public virtual object PreparePrinting(Device device, string projectFile, string programVersion)
        {
            return null;
        }

        public virtual void PrintTopology(object prepared, string projectFile, string programVersion)
        {
        }

        public virtual void OnTopoNodeChanged(Device device)
        {
        }
    }
}
