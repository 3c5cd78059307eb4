// Stand-in for the engine (EcEniEngine): not the real engine.
// Callbacks of EcEsiManager.BuildCache: what it finds while reading the catalogue files.
// (The stand-in follows no references between ESI files, so OnEsiReferenceFound is not raised.)
namespace EcEniEngine
{
    public abstract class EcEsiManagerEsiReferenceHandler
    {
        public virtual void OnEsiReferenceFound(string esiName, string reference)
        {
        }

        /// <summary>A catalogue file is not well-formed XML or not an ESI document.</summary>
        public virtual void OnInvalidEsiFound(string esiName, int line, int pos, string msg)
        {
        }

        /// <summary>Two catalogue files describe a device of the same identity.</summary>
        public virtual void OnDuplicateDeviceFound(string esiName1, string esiName2, uint vendorId, uint productCode, uint revisionNo)
        {
        }

        /// <summary>A device of a catalogue file has no type (and so no identity the program can use).</summary>
        public virtual void OnInvalidDeviceFound(string esiName, uint vendorId, uint productCode, uint revisionNo)
        {
        }
    }
}
