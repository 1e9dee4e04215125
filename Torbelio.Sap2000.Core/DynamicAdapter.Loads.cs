/*
 * Forwards point and frame load assignments, a view refresh and the model lock flag to the
 * underlying model object `_m`, passing each integer result through `Code`. Each method is a
 * single independent call with no state shared between them.
 */
using System;

namespace Torbelio.Sap2000
{
    public sealed partial class DynamicAdapter : ISapAdapter
    {
        public int PointObjSetLoadDispl(string joint, string pattern, double[] values, bool replace, string csys)
        {
            // The array is handed over by ref, so the callee may write into it; cloning keeps the
            // caller's array unchanged. `values` must not be null.
            double[] valuesCopy = (double[])values.Clone();
            return Code(_m.PointObj.SetLoadDispl(joint, pattern, ref valuesCopy, replace, csys));
        }

        public int FrameObjSetLoadDistributed(string frame, string pattern, int type, int dir,
            double start, double end, double startValue, double endValue, string csys,
            bool relativeDistance, bool replace)
            => Code(_m.FrameObj.SetLoadDistributed(frame, pattern, type, dir, start, end, startValue, endValue,
                csys, relativeDistance, replace));

        public int FrameObjSetLoadPoint(string frame, string pattern, int type, int dir,
            double distance, double value, string csys, bool relativeDistance, bool replace)
            => Code(_m.FrameObj.SetLoadPoint(frame, pattern, type, dir, distance, value, csys, relativeDistance, replace));

        public int ViewRefreshView(int window, bool zoom)
            => Code(_m.View.RefreshView(window, zoom));

        public int SetModelIsLocked(bool locked)
            => Code(_m.SetModelIsLocked(locked));

        public bool GetModelIsLocked()
        {
            object result = _m.GetModelIsLocked();
            // A boxed bool is used directly; any other value is converted, so an int 1 gives true
            // and null gives false.
            return result is bool isLocked ? isLocked : Convert.ToBoolean(result);
        }
    }
}
