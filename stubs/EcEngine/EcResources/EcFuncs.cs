// Stand-in for the engine (EcResources, package P6 of shared/gaps/engine.md): not the real engine.
namespace EcResources
{
    public static class EcFuncs
    {
        public enum EsmOperation
        {
            ESMOP_ECCONFIG_STOP,
            ESMOP_PARAM_UPLOAD,
            O_INIT,
            O_NONE,
            O_OP,
            O_PREOP,
            O_SAFEOP,
            cESM_INIT,
            cESM_OPERATION,
            cESM_PRE_OPERATION,
            cESM_SAFE_OPERATION,
        }

        public enum PIM_DataType
        {
            I16,
            I32,
            I64,
            I8,
            U16,
            U32,
            U64,
            U8,
            Unknown,
        }

        public enum PIM_MappingFlag
        {
            Disable,
            ForceInvalid,
            Inherit,
            PMF_NA,
            Rewrite,
        }

        public enum PIM_PdoSdoFlag
        {
            None,
            RxPdo,
            Sdo,
            TxPdo,
        }

        public enum PIM_ReadWriteFlag
        {
            ReadOnly,
            ReadWrite,
            WriteOnly,
        }

        public class TDIAGNOSIS_HISTORY
        {
        }

        public class TDIAGNOSIS_HISTORY_DIGAMESSAGE
        {
        }

        public class TEEPROMData
        {
        }

        public class TEscRegisterData
        {
        }

        public class TEscTableData
        {
        }

        public class TMasterInformationData
        {
        }

        public struct TPIM_DATA
        {
        }

        public struct TPIM_MAPPING_DATA
        {
        }

        public struct TPortStatusData
        {
        }
    }
}
