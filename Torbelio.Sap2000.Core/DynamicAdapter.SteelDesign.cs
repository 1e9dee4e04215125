/*
 * Forwards steel design and automatic seismic user-coefficient calls to the model object _m,
 * passing each raw result through Code. The setters return that code directly. The getters seed
 * local variables, pass them by ref so the model can fill them, and copy them into result objects
 * along with the code. The steel summary getter also replaces any null arrays with empty ones, so
 * callers can read lengths without null checks.
 */
using Microsoft.CSharp.RuntimeBinder;

namespace Torbelio.Sap2000
{
    public sealed partial class DynamicAdapter : ISapAdapter
    {
        // ------------------------------
        // DesignSteel
        // ------------------------------
        public int DesignSteelStartDesign() => Code(_m.DesignSteel.StartDesign());

        public SapDesignSummary DesignSteelGetSummaryResults(string group)
        {
            // Every output starts empty or zero so each by-ref argument holds a valid value before
            // the call. If the model leaves them untouched, the summary reports empty arrays.
            int n = 0;
            string[] frame = new string[0];
            string[] combo = new string[0];
            string[] error = new string[0];
            string[] warning = new string[0];
            double[] ratio = new double[0];
            double[] location = new double[0];
            int[] ratioType = new int[0];

            // Arguments bind by position, so this order (ratio before ratioType, location before
            // combo) must stay as shown. Swapping two arguments of the same type would fill the
            // wrong field without any error.
            int r = Code(_m.DesignSteel.GetSummaryResults(group,
                                                          ref n,
                                                          ref frame,
                                                          ref ratio,
                                                          ref ratioType,
                                                          ref location,
                                                          ref combo,
                                                          ref error,
                                                          ref warning,
                                                          1));

            // The null-coalescing guards mean a model that sets an array to null still yields an
            // empty one, so a null combo becomes a zero-length Combo.
            return new SapDesignSummary
            {
                ReturnCode = r,
                Frame = frame ?? new string[0],
                Ratio = ratio ?? new double[0],
                RatioType = ratioType ?? new int[0],
                Combo = combo ?? new string[0],
                Error = error ?? new string[0],
                Warning = warning ?? new string[0]
            };
        }

        // ------------------------------
        // AutoSeismic
        // ------------------------------
        public int AutoSeismicSetUserCoefficient(string name,
                                                 int dir,
                                                 double ecc,
                                                 bool userZ,
                                                 double topZ,
                                                 double bottomZ,
                                                 double c,
                                                 double k)
        {
            // The eight arguments are passed in the order they arrive, and the result is Code's
            // value for the call rather than a flag computed here.
            return Code(_m.LoadPatterns.AutoSeismic.SetUserCoefficient(name,
                                                          dir,
                                                          ecc,
                                                          userZ,
                                                          topZ,
                                                          bottomZ,
                                                          c,
                                                          k));
        }

        public SapUserCoefficient AutoSeismicGetUserCoefficient(string name)
        {
            // These defaults are what the returned object carries when the model does not
            // overwrite them, for example Dir = 0 and C = 0.
            int dir = 0;
            double ecc = 0;
            bool userZ = false;
            double topZ = 0;
            double bottomZ = 0;
            double c = 0;
            double k = 0;

            int r = Code(_m.LoadPatterns.AutoSeismic.GetUserCoefficient(name,
                                                           ref dir,
                                                           ref ecc,
                                                           ref userZ,
                                                           ref topZ,
                                                           ref bottomZ,
                                                           ref c,
                                                           ref k));

            // Only the code, direction, eccentricity and the c and k coefficients are copied out,
            // while the Z values filled by the call stay local.
            return new SapUserCoefficient
            {
                ReturnCode = r,
                Dir = dir,
                Ecc = ecc,
                C = c,
                K = k
            };
        }
    }
}
