// Stand-in for the engine (EcCore): not the real engine.
// Readable names of core errors.
using System.Text;

namespace EcCore
{
    public class EcCoreErrorHelper
    {
        /// <summary>The error's name in words ("OverMaxNumberOfSlaves" gives "Over max number of slaves").</summary>
        public static string GetName(EcCoreError error)
        {
            string name = error.ToString();
            var text = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (i > 0 && char.IsUpper(c) && char.IsLower(name[i - 1]))
                {
                    text.Append(' ');
                    c = char.ToLowerInvariant(c);
                }
                text.Append(c == '_' ? ' ' : c);
            }
            return text.ToString();
        }
    }
}
