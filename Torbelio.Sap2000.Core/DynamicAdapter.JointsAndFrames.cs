/*
 * Forwards joint restraint, joint spring, frame creation, frame local-axis and frame end-release
 * calls to the model's point and frame objects, passing each returned value through Code.
 */
namespace Torbelio.Sap2000
{
    public sealed partial class DynamicAdapter : ISapAdapter
    {
        /// <summary>
        /// The array is cloned because it is passed by ref, so anything the callee writes back
        /// never reaches the caller's array.
        /// </summary>
        public int PointObjSetRestraint(string name, bool[] restraint) { var restraintCopy = (bool[])restraint.Clone(); return Code(_m.PointObj.SetRestraint(name, ref restraintCopy)); }
        public int PointObjSetSpring(string name, double[] springs) { var springsCopy = (double[])springs.Clone(); return Code(_m.PointObj.SetSpring(name, ref springsCopy)); }
        /// <summary>
        /// The name the model actually assigns is written into actualName and then dropped.
        /// </summary>
        public int FrameObjAddByPoint(string i, string j, string section, string name) { var actualName = ""; return Code(_m.FrameObj.AddByPoint(i, j, ref actualName, section, name)); }
        public int FrameObjSetLocalAxes(string name, double angle) => Code(_m.FrameObj.SetLocalAxes(name, angle));
        /// <summary>
        /// All four arrays are cloned for the same by-ref reason.
        /// </summary>
        public int FrameObjSetReleases(string name, bool[] releaseI, bool[] releaseJ, double[] fixityI, double[] fixityJ) { var releaseICopy = (bool[])releaseI.Clone(); var releaseJCopy = (bool[])releaseJ.Clone(); var fixityICopy = (double[])fixityI.Clone(); var fixityJCopy = (double[])fixityJ.Clone(); return Code(_m.FrameObj.SetReleases(name, ref releaseICopy, ref releaseJCopy, ref fixityICopy, ref fixityJCopy)); }
    }
}
