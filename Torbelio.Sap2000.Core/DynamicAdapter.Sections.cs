/*
 * Frame-section definitions and point creation are forwarded to the PropFrame and PointObj members
 * of _m, and each call's result is passed through Code before it is returned. The general-section
 * method spreads a SapSectionProps into the long positional argument list.
 */
namespace Torbelio.Sap2000
{
    public sealed partial class DynamicAdapter : ISapAdapter
    {
        public int PropFrameSetAngle(string name, string material, double t3, double t2, double tf, double tw)
            => Code(_m.PropFrame.SetAngle(name, material, t3, t2, tf, tw));

        public int PropFrameSetTee(string name, string material, double t3, double t2, double tf, double tw)
            => Code(_m.PropFrame.SetTee(name, material, t3, t2, tf, tw));

        public int PropFrameSetGeneral(
            string name, string material,
            double t3, double t2,
            SapSectionProps p)
            => Code(_m.PropFrame.SetGeneral(name, material, t3, t2,
                p.Area, p.As2, p.As3, p.Torsion,
                p.I22, p.I33, p.S22, p.S33, p.Z22, p.Z33, p.R22, p.R33));

        public int PropFrameSetNonPrismatic(
            string name, string start, string end,
            int ei33, int ei22)
        {
            // Each array holds one element, describing a single segment from the start section to
            // the end section; the count of 1 passed below must match these lengths.
            string[] sp = { start };
            string[] ep = { end };
            double[] scev = { 1.0 };
            int[] sff = { 1 };
            int[] ei33v = { ei33 };
            int[] ei22v = { ei22 };
            return Code(_m.PropFrame.SetNonPrismatic(name, 1, ref sp, ref ep, ref scev, ref sff, ref ei33v, ref ei22v));
        }

        public int PointObjAddCartesian(double x, double y, double z, string name, string csys)
        {
            // The ref name is discarded after the call, so the caller only receives Code's result.
            string actualName = "";
            return Code(_m.PointObj.AddCartesian(x, y, z, ref actualName, name, csys));
        }
    }
}
