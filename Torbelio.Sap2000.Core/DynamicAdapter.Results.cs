/*
 * Forwards analysis and result queries to the model object _m and passes each return value through
 * Code. The array queries start with empty arrays that the call fills by ref. Their outputs are
 * packed into result objects, with null arrays replaced by empty ones.
 */
namespace Torbelio.Sap2000
{
    public sealed partial class DynamicAdapter : ISapAdapter
    {
        public int RespComboAddDesignDefaultCombos(bool steel, bool concrete, bool aluminum, bool coldFormed)
        {
            return Code(_m.RespCombo.AddDesignDefaultCombos(steel, concrete, aluminum, coldFormed));
        }

        public SapCaseStatus AnalyzeGetCaseStatus()
        {
            var names = new string[0]; var status = new int[0]; int num = 0;
            int code = Code(_m.Analyze.GetCaseStatus(ref num, ref names, ref status));
            // A null array from the call becomes an empty array, so callers can index without null
            // checks.
            return new SapCaseStatus { ReturnCode = code, Names = names ?? new string[0], Status = status ?? new int[0] };
        }

        public SapFrameForces ResultsFrameForce(string group)
        {
            var objs = new string[0]; var elm = new string[0]; var cases = new string[0]; var objSta = new double[0]; var elmSta = new double[0]; var stepType = new string[0]; var step = new double[0];
            var p = new double[0]; var v2 = new double[0]; var v3 = new double[0]; var t = new double[0]; var m2 = new double[0]; var m3 = new double[0];
            int num = 0;
            int code = Code(_m.Results.FrameForce(group, GroupElm, ref num, ref objs, ref objSta, ref elm, ref elmSta, ref cases, ref stepType, ref step, ref p, ref v2, ref v3, ref t, ref m2, ref m3));
            // Count comes from num, not array length. Element names, stations and step data are
            // read but dropped.
            return new SapFrameForces { ReturnCode = code, Count = num, Obj = objs ?? new string[0], Case = cases ?? new string[0], P = p ?? new double[0], V2 = v2 ?? new double[0], V3 = v3 ?? new double[0], T = t ?? new double[0], M2 = m2 ?? new double[0], M3 = m3 ?? new double[0] };
        }

        /// <summary>
        /// Both share JointRows, and the flag selects displacements (true) or reactions (false).
        /// </summary>
        public SapJointRows ResultsJointDispl(string group) { return JointRows(true, group); }
        public SapJointRows ResultsJointReactGroup(string group) { return JointRows(false, group); }
    }
}
