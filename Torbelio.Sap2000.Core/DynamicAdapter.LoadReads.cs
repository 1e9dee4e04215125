/*
 * Reads frame section names, load pattern types and self-weight multipliers, and the distributed
 * and joint force loads assigned to objects, by late-bound calls on the model object `_m`. Each
 * method passes local variables by ref, converts the call's status through `Code`, and copies the
 * filled values into a result object. Null strings or arrays left by a call are replaced with
 * empty ones.
 */
using System;
using Microsoft.CSharp.RuntimeBinder;

namespace Torbelio.Sap2000
{
    public sealed partial class DynamicAdapter : ISapAdapter
    {
        public SapText FrameObjGetSection(string name)
        {
            string s = "";
            // The call fills a second string that is discarded; only `s` reaches the result.
            string m = "";
            return new SapText{ReturnCode = Code(_m.FrameObj.GetSection(name, ref s, ref m)), Value = s ?? ""};
        }
        public SapNumber LoadPatternsGetLoadType(string name)
        {
            // Declared as object so the late-bound call may write whatever type it returns;
            // `Number` turns that into the result's value.
            object v = 0;
            return new SapNumber{ReturnCode = Code(_m.LoadPatterns.GetLoadType(name, ref v)), Value = Number(v)};
        }
        public SapNumber LoadPatternsGetSelfWtMultiplier(string name)
        {
            double v = 0;
            return new SapNumber{ReturnCode = Code(_m.LoadPatterns.GetSelfWtMultiplier(name, ref v)), Value = v};
        }
        public SapDistributedLoads FrameObjGetLoadDistributed(string frame)
        {
            int n = 0;
            string[] frames=new string[0];
            string[] pat=new string[0];
            int[] typ=new int[0];
            string[] cs=new string[0];
            int[] dir=new int[0];
            double[] r1=new double[0];
            double[] r2=new double[0];
            double[] d1=new double[0];
            double[] d2=new double[0];
            double[] v1=new double[0];
            double[] v2=new double[0];
            // Each empty array is replaced through its ref by the call, with `n` set to the load
            // count; `rc` is kept so callers can check success.
            int rc = Code(_m.FrameObj.GetLoadDistributed(frame, ref n, ref frames, ref pat, ref typ, ref cs, ref dir, ref r1, ref r2, ref d1, ref d2, ref v1, ref v2, 0));
            // Any array the call leaves null becomes empty, so the result fields are non-null even
            // when the call fails.
            return new SapDistributedLoads{ReturnCode = rc, Count = n, Pattern = pat ?? new string[0], Type = typ ?? new int[0], Csys = cs ?? new string[0], Dir = dir ?? new int[0], Rd1 = r1 ?? new double[0], Rd2 = r2 ?? new double[0], Val1 = v1 ?? new double[0], Val2 = v2 ?? new double[0]};
        }
        public SapJointForces PointObjGetLoadForce(string joint)
        {
            int n = 0;
            string[] names=new string[0];
            string[] pat=new string[0];
            int[] lc=new int[0];
            string[] cs=new string[0];
            double[] f1=new double[0];
            double[] f2=new double[0];
            double[] f3=new double[0];
            double[] m1=new double[0];
            double[] m2=new double[0];
            double[] m3=new double[0];
            int rc = Code(_m.PointObj.GetLoadForce(joint, ref n, ref names, ref pat, ref lc, ref cs, ref f1, ref f2, ref f3, ref m1, ref m2, ref m3, 0));
            // As with distributed loads, null arrays become empty ones.
            return new SapJointForces{ReturnCode = rc, Count = n, Pattern = pat ?? new string[0], Csys = cs ?? new string[0], F1 = f1 ?? new double[0], F2 = f2 ?? new double[0], F3 = f3 ?? new double[0], M1 = m1 ?? new double[0], M2 = m2 ?? new double[0], M3 = m3 ?? new double[0]};
        }
    }
}
