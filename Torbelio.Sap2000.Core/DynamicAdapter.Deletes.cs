/*
 * Removes point and frame loads for a named pattern, as well as load cases and response
 * combinations, by forwarding each name to the matching member of _m and returning the result
 * passed through Code.
 */
namespace Torbelio.Sap2000
{
    public sealed partial class DynamicAdapter : ISapAdapter
    {
        public int FrameObjDeleteLoadPoint(string frame, string pattern)
        {
            // The third argument is fixed at 0 in all three load deletes, so callers cannot choose
            // it.
            return Code(_m.FrameObj.DeleteLoadPoint(frame, pattern, 0));
        }

        public int PointObjDeleteLoadForce(string joint, string pattern)
        {
            return Code(_m.PointObj.DeleteLoadForce(joint, pattern, 0));
        }

        public int PointObjDeleteLoadDispl(string joint, string pattern)
        {
            return Code(_m.PointObj.DeleteLoadDispl(joint, pattern, 0));
        }

        public int LoadCasesDelete(string name)
        {
            return Code(_m.LoadCases.Delete(name));
        }

        public int RespComboDelete(string name)
        {
            return Code(_m.RespCombo.Delete(name));
        }
    }
}
