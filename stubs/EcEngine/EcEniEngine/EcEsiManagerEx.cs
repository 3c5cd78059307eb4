// Stand-in for the engine (EcEniEngine): not the real engine.
// The ESI catalogue as the slave selection dialog queries it: vendors, groups of a vendor, and devices
// filtered by vendor, visibility, port physics and a search text.
using System;
using System.Collections.Generic;
using System.Linq;
using EcBase;
using EcCore;

namespace EcEniEngine
{
    public class EcEsiManagerEx : EcEsiManager
    {
        #region Constructors

        protected EcEsiManagerEx(EcBaseEniEngine eniEngine)
            : base(eniEngine)
        {
        }

        public static new EcEsiManagerEx Create(EcBaseEniEngine eniEngine)
        {
            return new EcEsiManagerEx(eniEngine);
        }

        #endregion

        #region Look-ups

        /// <summary>All vendors, or only the given one (uint.MaxValue or null = all).</summary>
        public IEnumerable<Vendor> GetAllVendors(uint? vendorId)
        {
            var vendors = GetAllVendors();
            if (vendorId.HasValue && vendorId.Value != uint.MaxValue)
            {
                vendors = vendors.Where(v => v.Id == vendorId.Value).ToList();
            }
            return vendors;
        }

        public IEnumerable<DeviceGroup> GetDeviceGroupsOfVendor(uint vendorId)
        {
            return GetGroupsOfVendor(vendorId);
        }

        /// <summary>
        /// Devices of the vendor (uint.MaxValue = all vendors), hidden ones only on request, whose first port
        /// has one of the input physics and whose other ports include one of the output physics (null = any),
        /// and whose type, name or product code contains the search text.
        /// </summary>
        public Device[] GetDevicesBySearchCriterion(uint vendorId, bool showHidden, EcSlave.SlavePort.PortType[] inputPhysics,
            EcSlave.SlavePort.PortType[] outputPhysics, string search)
        {
            return GetAllDevices()
                .Where(d => vendorId == uint.MaxValue || d.VendorId == vendorId)
                .Where(d => showHidden || !d.Hidden)
                .Where(d => MatchesPhysics(d.Physics, inputPhysics, true) && MatchesPhysics(d.Physics, outputPhysics, false))
                .Where(d => Contains(d.Name, search, StringComparison.OrdinalIgnoreCase)
                    || Contains(d.Description, search, StringComparison.OrdinalIgnoreCase)
                    || Contains(string.Format("0x{0:X8}", d.ProductCode), search, StringComparison.OrdinalIgnoreCase))
                .ToArray();
        }

        /// <summary>True when the search text is empty or occurs in the text.</summary>
        public bool Contains(string text, string search, StringComparison comparison)
        {
            if (string.IsNullOrEmpty(search))
            {
                return true;
            }
            return text != null && text.IndexOf(search, comparison) >= 0;
        }

        #endregion

        #region Helpers

        private static char? PhysicsLetter(EcSlave.SlavePort.PortType type)
        {
            // EBUS, Ebus and EtherCAT name one physics (E-Bus), Ethernet and MII the other
            if (type == EcSlave.SlavePort.PortType.EBUS)
            {
                return 'K';
            }
            if (type == EcSlave.SlavePort.PortType.Ethernet)
            {
                return 'Y';
            }
            return null;
        }

        private static bool MatchesPhysics(string physics, EcSlave.SlavePort.PortType[] types, bool inputPort)
        {
            if (types == null || types.Length == 0)
            {
                return true;
            }
            var letters = types.Select(PhysicsLetter).Where(l => l.HasValue).Select(l => l.Value).ToList();
            if (letters.Count == 0)
            {
                return true;
            }
            physics = physics ?? string.Empty;
            if (inputPort)
            {
                return physics.Length > 0 && letters.Contains(char.ToUpperInvariant(physics[0]));
            }
            return physics.Skip(1).Any(c => letters.Contains(char.ToUpperInvariant(c)));
        }

        #endregion
    }
}
