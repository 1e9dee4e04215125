/*
 * Forwards calls for frame end releases, frame and point selection, a diaphragm constraint
 * definition and joint constraint assignment to the matching members of _m, returning each call's
 * result after passing it through Code.
 */
namespace Torbelio.Sap2000
{
    public sealed partial class DynamicAdapter : ISapAdapter
    {
        public SapReleases FrameObjGetReleases(string name)
        {
            // Each end gets six flags and six values, allocated here because the call fills them
            // through ref parameters.
            var ii = new bool[6]; var jj = new bool[6];
            var sii = new double[6]; var sjj = new double[6];
            int ret = Code(_m.FrameObj.GetReleases(name, ref ii, ref jj, ref sii, ref sjj));
            // Only the flag arrays are copied into the result, each converted by Six.
            return new SapReleases { ReturnCode = ret, I = Six(ii), J = Six(jj) };
        }

        public int SelectObjClearSelection() { return Code(_m.SelectObj.ClearSelection()); }
        public int FrameObjSetSelected(string name, bool selected) { return Code(_m.FrameObj.SetSelected(name, selected, 0)); }
        public int PointObjSetSelected(string name, bool selected) { return Code(_m.PointObj.SetSelected(name, selected, 0)); }
        /// <summary>
        /// The diaphragm is always defined with the fixed arguments 3 and "Global"; callers supply
        /// only the name.
        /// </summary>
        public int ConstraintDefSetDiaphragm(string name) { return Code(_m.ConstraintDef.SetDiaphragm(name, 3, "Global")); }
        public int PointObjSetConstraint(string joint, string constraint) { return Code(_m.PointObj.SetConstraint(joint, constraint, 0, true)); }
    }
}
