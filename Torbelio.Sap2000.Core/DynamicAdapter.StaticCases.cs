/*
 * Forwards static linear and nonlinear load-case setup to the model's LoadCases API, passing each
 * returned status through Code.
 */
namespace Torbelio.Sap2000
{
    public sealed partial class DynamicAdapter
        : ISapAdapter
    {
        public int StaticLinearSetCase(string name)
            => Code(this._m.LoadCases.StaticLinear.SetCase(
                name));

        public int StaticLinearSetLoads(
            string name, string[] patterns, double[] scaleFactors)
        {
            int n = patterns.Length;
            string[] loadTypes = new string[n];
            // The count comes from patterns, and every entry is tagged "Load"; two patterns give
            // {"Load","Load"}.
            for (int i = 0; i < n; i++) loadTypes[i] = "Load";

            // These are passed as ref parameters so create local variables
            string[] patternsCopy = (string[])patterns.Clone();
            double[] scaleFactorsCopy = (double[])scaleFactors.Clone();

            // Because ref goes to the clones, the caller's patterns and scaleFactors arrays stay
            // as they were, even if SetLoads reassigns them.
            return Code(this._m.LoadCases.StaticLinear.SetLoads(
                name, n, ref loadTypes, ref patternsCopy, ref scaleFactorsCopy));
        }

        public int StaticNonlinearSetCase(string name)
            => Code(this._m.LoadCases.StaticNonlinear.SetCase(
                name));

        public int StaticNonlinearSetGeometricNonlinearity(string name, int type)
            => Code(this._m.LoadCases.StaticNonlinear.SetGeometricNonlinearity(
                name, type));
    }
}
