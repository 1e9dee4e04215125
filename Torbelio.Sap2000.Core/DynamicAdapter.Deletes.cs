namespace Torbelio.Sap2000
{
    /// <summary>
    /// Adapter that forwards calls to a dynamically bound model object.
    /// </summary>
    public sealed partial class DynamicAdapter : ISapAdapter
    {
        public int FrameObjDeleteLoadPoint(string frame, string pattern)
        {
            int ret = 0;
            ret = Code(_m.FrameObj.DeleteLoadPoint(frame, pattern, 0));
            return ret;
        }

        public int PointObjDeleteLoadForce(string joint, string pattern)
        {
            int ret = 0;
            ret = Code(_m.PointObj.DeleteLoadForce(joint, pattern, 0));
            return ret;
        }

        public int PointObjDeleteLoadDispl(string joint, string pattern)
        {
            int ret = 0;
            ret = Code(_m.PointObj.DeleteLoadDispl(joint, pattern, 0));
            return ret;
        }

        public int LoadCasesDelete(string name)
        {
            int ret = 0;
            ret = Code(_m.LoadCases.Delete(name));
            return ret;
        }

        public int RespComboDelete(string name)
        {
            int ret = 0;
            ret = Code(_m.RespCombo.Delete(name));
            return ret;
        }
    }
}
