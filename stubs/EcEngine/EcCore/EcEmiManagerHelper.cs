// Stand-in for the engine (EcCore): not the real engine.
// Names of the EMI property data types and their parsing.
using System;

namespace EcCore
{
    public static class EcEmiManagerHelper
    {
        public static string GetName(EcEmiProperty.EDataType dataType)
        {
            return dataType.ToString();
        }

        /// <summary>The data type of that name (case ignored), else the given default.</summary>
        public static EcEmiProperty.EDataType Parse(EcEmiProperty.EDataType defaultType, string name)
        {
            EcEmiProperty.EDataType result;
            if (!string.IsNullOrEmpty(name) && Enum.TryParse(name.Trim(), true, out result)
                && Enum.IsDefined(typeof(EcEmiProperty.EDataType), result))
            {
                return result;
            }
            return defaultType;
        }
    }
}
