/*
 * Forwards material and frame-section property settings to the PropMaterial and PropFrame members
 * of _m, passing caller arguments straight through and returning what Code makes of each call's
 * result.
 */
namespace Torbelio.Sap2000
{
    public sealed partial class DynamicAdapter : ISapAdapter
    {
        public int PropMaterialSetMpIsotropic(string name, double e, double nu, double alpha) =>
            Code(_m.PropMaterial.SetMPIsotropic(name, e, nu, alpha));

        public int PropMaterialSetWeightAndMass(string name, int option, double value) =>
            Code(_m.PropMaterial.SetWeightAndMass(name, option, value));

        /// <summary>
        /// Only the name and four values come from the caller; the six arguments after them are
        /// fixed constants shared by every steel material set here.
        /// </summary>
        public int PropMaterialSetOSteel(string name, double fy, double fu,
                                         double efy, double efu) =>
            Code(_m.PropMaterial.SetOSteel_1(name, fy, fu, efy, efu, 1, 0, 0.02, 0.1, 0.2, -0.1));

        /// <summary>
        /// Only name and fc vary; the ten remaining arguments are fixed, so callers cannot change
        /// them through this method.
        /// </summary>
        public int PropMaterialSetOConcrete(string name, double fc) =>
            Code(_m.PropMaterial.SetOConcrete_1(name, fc, false, 0.0, 2, 2, 0.0022, 0.0052, -0.1, 0.0, 0.0, 0.0));

        public int PropFrameSetISection(string name, string material,
                                        double t3, double t2, double tf, double tw,
                                        double t2b, double tfb) =>
            Code(_m.PropFrame.SetISection(name, material, t3, t2, tf, tw, t2b, tfb));
    }
}
