/*
 * Reads joint displacements or joint reactions, modal periods and base reactions from the model's
 * results interface by passing empty arrays by ref for it to fill. Each wrapper routes the status
 * through Code and replaces null case or name arrays with empty ones, and the joint and base forms
 * pass six value columns to Rows.
 */
using Microsoft.CSharp.RuntimeBinder;

namespace Torbelio.Sap2000 {
public sealed partial class DynamicAdapter : ISapAdapter {
  private SapJointRows JointRows(bool displacement, string group) {
    int count = 0; string[] obj = new string[0], elm = new string[0], lc = new string[0], sta = new string[0];
    double[] step = new double[0], f1 = new double[0], f2 = new double[0], f3 = new double[0], m1 = new double[0], m2 = new double[0], m3 = new double[0];
    // The flag picks JointDispl or JointReact; both share one argument list, so displacements also
    // land in f1 to f3 and m1 to m3.
    int code = displacement ? Code(_m.Results.JointDispl(group, GroupElm, ref count, ref obj, ref elm, ref lc, ref sta, ref step, ref f1, ref f2, ref f3, ref m1, ref m2, ref m3))
                                : Code(_m.Results.JointReact(group, GroupElm, ref count, ref obj, ref elm, ref lc, ref sta, ref step, ref f1, ref f2, ref f3, ref m1, ref m2, ref m3));
    // Element, step-type and step arrays are dropped.
    SapJointRows r = new SapJointRows() { ReturnCode = code, Count = count, Obj = obj ?? new string[0], Case = lc ?? new string[0] };
    r.Values = Rows(count, f1, f2, f3, m1, m2, m3);
    return r;
  }
  /// <summary>
  /// Frequency and eigenvalue arrays are discarded.
  /// </summary>
  public SapModes ResultsModalPeriod() { int count = 0; string[] lc = new string[0], st = new string[0]; double[] step = new double[0], period = new double[0], freq = new double[0], circ = new double[0], eigen = new double[0]; int code = Code(_m.Results.ModalPeriod(ref count, ref lc, ref st, ref step, ref period, ref freq, ref circ, ref eigen)); return new SapModes() { ReturnCode = code, Case = lc ?? new string[0], Period = period ?? new double[0] }; }
  /// <summary>
  /// The gx, gy and gz outputs are read but not stored.
  /// </summary>
  public SapBaseReactions ResultsBaseReact() { int count = 0; string[] c = new string[0], st = new string[0]; double[] step = new double[0], Fx = new double[0], Fy = new double[0], Fz = new double[0], Mx = new double[0], My = new double[0], Mz = new double[0]; double gx = 0, gy = 0, gz = 0; int code = Code(_m.Results.BaseReact(ref count, ref c, ref st, ref step, ref Fx, ref Fy, ref Fz, ref Mx, ref My, ref Mz, ref gx, ref gy, ref gz)); SapBaseReactions r = new SapBaseReactions(); r.ReturnCode = code; r.Case = c ?? new string[0]; r.Values = Rows(count, Fx, Fy, Fz, Mx, My, Mz); return r; }
}
}
