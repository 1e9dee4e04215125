/*
 * Reads response combination terms and types, point coordinates and restraints, active degrees of
 * freedom and frame end points from the model object, returning each result with its return code
 * in a small result type.
 */
using System;

namespace Torbelio.Sap2000
{
    public sealed partial class DynamicAdapter : ISapAdapter
    {
        public SapComboTerms RespComboGetCaseList(string name)
        {
            int n = 0; object t = null;
            string[] names = new string[0]; double[] sf = new double[0];
            int rc = Code(_m.RespCombo.GetCaseList(name, ref n, ref t, ref names, ref sf));
            // Null arrays from the call are replaced with empty ones so the length checks below
            // cannot fail.
            names = names ?? new string[0]; sf = sf ?? new double[0];
            // k is the shorter of the two lengths; for example, 3 names and 2 factors give 2
            // flags, while Names and Sf keep their full lengths.
            var arr = t as Array; int k = Math.Min(names.Length, sf.Length);
            var flags = new bool[k];
            // A term is flagged only when its type entry converts to 1; entries beyond the end of
            // t, or every entry when t is not an array, stay false.
            for (int i = 0; i < k && arr != null && i < arr.Length; i++) flags[i] = Number(arr.GetValue(i)) == 1;
            return new SapComboTerms { ReturnCode = rc, Names = names, Sf = sf, IsCombo = flags };
        }

        public SapNumber RespComboGetType(string name)
        {
            int kind = 0;
            int rc = Code(_m.RespCombo.GetTypeOAPI(name, ref kind));
            return new SapNumber { ReturnCode = rc, Value = kind };
        }

        public SapCoords PointObjGetCoordCartesian(string name)
        {
            double x = 0, y = 0, z = 0;
            int rc = Code(_m.PointObj.GetCoordCartesian(name, ref x, ref y, ref z));
            return new SapCoords { ReturnCode = rc, X = x, Y = y, Z = z };
        }

        public SapFlags PointObjGetRestraint(string name)
        {
            bool[] v = new bool[6];
            int rc = Code(_m.PointObj.GetRestraint(name, ref v));
            return new SapFlags { ReturnCode = rc, Values = Six(v) };
        }

        /// <summary>Model active DOFs (UX,UY,UZ,RX,RY,RZ).</summary>
        public SapFlags AnalyzeGetActiveDof()
        {
            bool[] v = new bool[6];
            int rc = Code(_m.Analyze.GetActiveDOF(ref v));
            return new SapFlags { ReturnCode = rc, Values = Six(v) };
        }

        public SapEnds FrameObjGetPoints(string name)
        {
            string a = "", b = "";
            int rc = Code(_m.FrameObj.GetPoints(name, ref a, ref b));
            // Null end names become empty strings.
            return new SapEnds { ReturnCode = rc, I = a ?? "", J = b ?? "" };
        }
    }
}
