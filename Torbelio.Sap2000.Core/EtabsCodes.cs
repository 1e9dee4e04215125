using System;
using System.Collections.Generic;

namespace Torbelio.Sap2000
{
    /// <summary>
    /// Turns the design code names ETABS reports into the names people write them by. A name the
    /// tables do not hold is handed back as it came.
    /// </summary>
    public static class EtabsCodes
    {
        /// <summary>
        /// Keys compare with case ignored, so "aisc360-10" finds the same entry as "AISC360-10".
        /// Surrounding spaces are trimmed by the callers before the lookup.
        /// </summary>
        private static readonly Dictionary<string, string> SteelNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "AISC360-05/IBC2006", "AISC 360-05" },
            { "AISC360-10", "AISC 360-10" },
            { "AISC360-16", "AISC 360-16" },
            { "BS5950 2000", "BS 5950-2000" },
            { "Eurocode 3-2005", "Eurocode 3-2005" },
            { "CSA S16-14", "CSA S16-14" },
            { "Italian NTC 2008", "Italian NTC 2008" }
        };

        private static readonly Dictionary<string, string> ConcreteNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "ACI318-14", "ACI 318-14" },
            { "ACI318-11", "ACI 318-11" },
            { "ACI318-19", "ACI 318-19" },
            { "CSA A23.3-14", "CSA A23.3-14" }
        };

        public static string Steel(string code)
        {
            string name;
            // Null comes back as null. A code the table lacks comes back exactly as passed,
            // untrimmed.
            return code != null && SteelNames.TryGetValue(code.Trim(), out name) ? name : code;
        }

        public static string Concrete(string code)
        {
            string name;
            // This follows the same rule as Steel: null or an unknown code is returned unchanged.
            return code != null && ConcreteNames.TryGetValue(code.Trim(), out name) ? name : code;
        }
    }
}
