/*
 * Forwards area-object operations to `_m.AreaObj` and passes each raw result through `Code`. The
 * query methods pass initialized ref variables into the call. They then pack the return code and
 * the filled value into a result object, using an empty array or string when the call leaves null.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using Binder = Microsoft.CSharp.RuntimeBinder.Binder;

namespace Torbelio.Sap2000
{
    public sealed partial class DynamicAdapter : ISapAdapter
    {
        public int AreaObjDelete(string name)
            => Code(_m.AreaObj.Delete(name, 0));

        /// <summary>
        /// Only `area`, `pattern`, `value`, `dir` and `dist` come from the caller; the last three
        /// arguments are fixed here.
        /// </summary>
        public int AreaObjSetLoadUniformToFrame(string area, string pattern, double value, int dir, int dist)
            => Code(_m.AreaObj.SetLoadUniformToFrame(area, pattern, value, dir, dist, true, "Global", 0));

        public int AreaObjDeleteLoadUniformToFrame(string area, string pattern)
            => Code(_m.AreaObj.DeleteLoadUniformToFrame(area, pattern, 0));

        // ----- ref/out conversions -----
        public SapNameList AreaObjGetNameList()
        {
            // Unlike `AreaObjGetPoints`, this query runs inside the `Names` wrapper.
            return Names(() =>
            {
                int n = 0; string[] names = Array.Empty<string>();
                // The count written into `n` is dropped; only the array is kept.
                int rc = Code(_m.AreaObj.GetNameList(ref n, ref names));
                return new SapNameList { ReturnCode = rc, Names = names ?? Array.Empty<string>() };
            });
        }

        public SapNameList AreaObjGetPoints(string name)
        {
            int n = 0; string[] pts = Array.Empty<string>();
            int rc = Code(_m.AreaObj.GetPoints(name, ref n, ref pts));
            return new SapNameList { ReturnCode = rc, Names = pts ?? Array.Empty<string>() };
        }

        public SapText AreaObjGetProperty(string name)
        {
            string prop = "";
            int rc = Code(_m.AreaObj.GetProperty(name, ref prop));
            return new SapText { ReturnCode = rc, Value = prop ?? "" };
        }
    }
}
