// Stand-in for the engine: added for the host stand-in (stubs/EcHost), not part of the engine's surface.
// The host stand-in plays the PLC that acts as EtherCAT master and answers the program's Delegate* calls from
// the same simulated master as the engine's own device calls. It reads and writes that master's internals
// (EcSimulatedMaster, EcSimulatedSlaveMemory.OfBusSlave, EcCoeDataType) directly instead of through new
// public members.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("EcHost")]
