/*
 * Keeps a process-wide table from key values to PelroZoKeyFunction values. The table starts empty,
 * is filled through SetKeyFunction and is read through GetKeyFunction.
 */
using System.Collections.Generic;
using Garvelix.PelroZo;
using System.Windows.Forms;

namespace Garvelix.PelroZo
{
    internal static class HardwareKeyFunctions
    {
        private static Dictionary<Keys, PelroZoKeyFunction> keyMapping;

        static HardwareKeyFunctions()
        {
            keyMapping = new Dictionary<Keys, PelroZoKeyFunction>();
        }

        /// <summary>
        /// Keys with no mapping give PelroZoKeyFunction.None rather than throwing.
        /// </summary>
        public static PelroZoKeyFunction GetKeyFunction(Keys keys)
        {
            PelroZoKeyFunction keyFunction;

            if (keyMapping.TryGetValue(keys, out keyFunction))
            {
                return keyFunction;
            }

            return PelroZoKeyFunction.None;
        }

        /// <summary>
        /// Overwrites any existing mapping for the same key; Keys values that include modifier
        /// flags are separate entries from the bare key.
        /// </summary>
        public static void SetKeyFunction(Keys keys, PelroZoKeyFunction function)
        {
            keyMapping[keys] = function;
        }
    }
}
