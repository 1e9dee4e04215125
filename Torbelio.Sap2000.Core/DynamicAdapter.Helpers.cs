/*
 * Reads area loads that are spread uniformly to frames, and turns raw model results into
 * predictable shapes: null arrays become empty ones, a missing member becomes an empty name list,
 * columns become rows, flags become exactly six, and values become doubles.
 */
using System;

namespace Torbelio.Sap2000
{
    public sealed partial class DynamicAdapter : ISapAdapter
    {
        /// <summary>
        /// The call fills the ref arrays; any left null becomes an empty array, and the count and
        /// area names are discarded.
        /// </summary>
        public SapAreaLoads AreaObjGetLoadUniformToFrame(string name) { int n = 0; string[] area = new string[0], p = new string[0], csys = new string[0]; int[] d = new int[0], dist = new int[0]; double[] v = new double[0]; int rc = Code(_m.AreaObj.GetLoadUniformToFrame(name, ref n, ref area, ref p, ref csys, ref d, ref v, ref dist, 0)); return new SapAreaLoads { ReturnCode = rc, Pattern = p ?? new string[0], Csys = csys ?? new string[0], Dir = d ?? new int[0], Value = v ?? new double[0], Dist = dist ?? new int[0] }; }

        private static double[][] Rows(int count, params double[][] columns)
        {
            int n = count;
            // The row count is the smallest of count and every column length, with a null column
            // counting as zero; for example, count 5 with columns of 3 and 4 gives 3 rows.
            foreach (var c in columns) n = Math.Min(n, c != null ? c.Length : 0);
            var rows = new double[Math.Max(n, 0)][];
            for (int i = 0; i < rows.Length; i++)
            {
                rows[i] = new double[columns.Length];
                // Each row holds one value per column, in argument order.
                for (int j = 0; j < columns.Length; j++) rows[i][j] = columns[j][i];
            }
            return rows;
        }

        private SapNameList Names(Func<SapNameList> read)
        {
            // A MissingMemberException becomes ReturnCode 1 with no names; other exceptions still
            // propagate.
            try { return read(); }
            catch (MissingMemberException) { return new SapNameList { ReturnCode = 1, Names = new string[0] }; }
        }

        private static bool[] Six(bool[] values)
        {
            var result = new bool[6];
            if (values == null) return result;
            // Extra entries are dropped, and missing ones stay false.
            for (int i = 0; i < 6 && i < values.Length; i++) result[i] = values[i];
            return result;
        }

        private static double Number(object value)
        {
            if (value == null) return 0;
            // Values that cannot be converted yield 0 instead of throwing.
            try { return Convert.ToDouble(value); }
            catch { return 0; }
        }
    }
}
