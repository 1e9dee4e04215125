/*
 * Wraps calls on the model object _m as adapter results. Name-list queries run inside this.Names,
 * and each raw return code passes through this.Code before it is stored as ReturnCode. When a call
 * leaves a by-reference array null, an empty array takes its place, so callers never get a null
 * array.
 */
namespace Torbelio.Sap2000
{
    public sealed partial class DynamicAdapter : ISapAdapter
    {
        public SapNameList DesignConcreteGetComboStrength()
        {
            return this.Names(() =>
            {
                // The count filled by reference is never kept, so callers read Names.Length
                // instead.
                var numberNames = 0;
                var names = new string[] { };
                int returnValue = this.Code(_m.DesignConcrete.GetComboStrength(ref numberNames, ref names));
                return new SapNameList
                {
                    ReturnCode = returnValue,
                    Names = names ?? new string[] { },
                };
            });
        }

        public SapNameList ConstraintDefGetSpecialRigidDiaphragmList()
        {
            // Follows the same pattern as the concrete combo query, reading the special rigid
            // diaphragm list.
            return this.Names(() =>
            {
                var numberNames = 0;
                var names = new string[] { };
                int returnValue = this.Code(_m.ConstraintDef.GetSpecialRigidDiaphragmList(ref numberNames, ref names));
                return new SapNameList
                {
                    ReturnCode = returnValue,
                    Names = names ?? new string[] { },
                };
            });
        }
        
        public SapModalRatios ResultsModalParticipatingMassRatios()
        {
            // Each array starts empty and is replaced through its ref parameter by the results
            // call.
            var numberResults = 0;
            var loadCase = new string[] { };
            var stepType = new string[] { };
            var stepNum = new double[] { };
            var period = new double[] { };
            var uX = new double[] { };
            var uY = new double[] { };
            var uZ = new double[] { };
            var sumUX = new double[] { };
            var sumUY = new double[] { };
            var sumUZ = new double[] { };
            var rX = new double[] { };
            var rY = new double[] { };
            var rZ = new double[] { };
            var sumRX = new double[] { };
            var sumRY = new double[] { };
            var sumRZ = new double[] { };
            int returnValue = this.Code(_m.Results.ModalParticipatingMassRatios(ref numberResults, ref loadCase, ref stepType, ref stepNum, ref period, ref uX, ref uY, ref uZ, ref sumUX, ref sumUY, ref sumUZ, ref rX, ref rY, ref rZ, ref sumRX, ref sumRY, ref sumRZ));
            // Only five of the sixteen filled arrays reach the result: case, period, Ux, Uy and
            // Rz; the step columns, Uz, Rx, Ry and every cumulative sum are dropped.
            return new SapModalRatios
            {
                ReturnCode = returnValue,
                Case = loadCase ?? new string[] { },
                Period = period ?? new double[] { },
                Ux = uX ?? new double[] { },
                Uy = uY ?? new double[] { },
                Rz = rZ ?? new double[] { },
            };
        }

        /// <summary>
        /// Forwards name, e and alpha unchanged and returns what this.Code yields for the call.
        /// </summary>
        public int PropMaterialSetMpUniaxial(string name, double e, double alpha) =>
            this.Code(_m.PropMaterial.SetMPUniaxial(name, e, alpha));

        /// <summary>
        /// Only the four arguments after name come from the caller; the rest are fixed constants
        /// sent on every call.
        /// </summary>
        public int PropMaterialSetORebar(string name, double fy, double fu, double efy, double efu) =>
            this.Code(_m.PropMaterial.SetORebar_1(name, fy, fu, efy, efu, 1, 1, 0.02, 0.1, -0.1, false));
    }
}
