namespace Torbelio.Sap2000
{
    public sealed partial class DynamicAdapter : ISapAdapter
    {
        /// <summary>Sets the load patterns and scale factors of a nonlinear static load case.</summary>
        public int StaticNonlinearSetLoads(string name, string[] patterns, double[] scaleFactors)
        {
            // Every pattern is sent with load type "Load". The count comes from patterns, so
            // scaleFactors needs at least as many entries.
            var n = patterns.Length;
            var loadTypes = new string[n];
            for (int i = 0; i < n; i++) loadTypes[i] = "Load";
            // The arrays go to the API by ref, so clones are passed and the caller's arrays stay
            // as given.
            var patternsCopy = (string[])patterns.Clone();
            var scaleFactorsCopy = (double[])scaleFactors.Clone();
            return Code(_m.LoadCases.StaticNonlinear.SetLoads(name, n, ref loadTypes, ref patternsCopy, ref scaleFactorsCopy));
        }

        /// <summary>Sets the initial case for a linear static load case.</summary>
        public int StaticLinearSetInitialCase(string name, string initialCase)
        {
            return Code(_m.LoadCases.StaticLinear.SetInitialCase(name, initialCase));
        }

        /// <summary>Adds a new response combination.</summary>
        public int RespComboAdd(string name, int type)
        {
            return Code(_m.RespCombo.Add(name, type));
        }

        /// <summary>Defines a case-list term for a response combination.</summary>
        public int RespComboSetCaseList(string name, int termType, string termName, double scaleFactor)
        {
            // termType goes by ref, so any value the API writes back lands in the local parameter
            // and is not returned.
            return Code(_m.RespCombo.SetCaseList(name, ref termType, termName, scaleFactor));
        }

        /// <summary>Applies a force load to a point object.</summary>
        public int PointObjSetLoadForce(string joint, string pattern, double[] values, bool replace, string csys)
        {
            var valuesCopy = (double[])values.Clone();
            return Code(_m.PointObj.SetLoadForce(joint, pattern, ref valuesCopy, replace, csys));
        }
    }
}
