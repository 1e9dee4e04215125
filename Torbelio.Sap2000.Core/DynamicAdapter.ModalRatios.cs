namespace Torbelio.Sap2000
{
    public sealed partial class DynamicAdapter : ISapAdapter
    {
        public SapNameList DesignConcreteGetComboStrength()
        {
            return this.Names(() =>
            {
                var numberNamesLocal = 0;
                var nameLocal = new string[] { };
                int returnValue = this.Code(_m.DesignConcrete.GetComboStrength(ref numberNamesLocal, ref nameLocal));
                return new SapNameList
                {
                    ReturnCode = returnValue,
                    Names = nameLocal ?? new string[] { },
                };
            });
        }

        public SapNameList ConstraintDefGetSpecialRigidDiaphragmList()
        {
            return this.Names(() =>
            {
                var numberNamesLocal = 0;
                var nameLocal = new string[] { };
                int returnValue = this.Code(_m.ConstraintDef.GetSpecialRigidDiaphragmList(ref numberNamesLocal, ref nameLocal));
                return new SapNameList
                {
                    ReturnCode = returnValue,
                    Names = nameLocal ?? new string[] { },
                };
            });
        }
        
        public SapModalRatios ResultsModalParticipatingMassRatios()
        {
            var numberResultsLocal = 0;
            var loadCaseLocal = new string[] { };
            var stepTypeLocal = new string[] { };
            var stepNumLocal = new double[] { };
            var periodLocal = new double[] { };
            var uXLocal = new double[] { };
            var uYLocal = new double[] { };
            var uZLocal = new double[] { };
            var sumUXLocal = new double[] { };
            var sumUYLocal = new double[] { };
            var sumUZLocal = new double[] { };
            var rXLocal = new double[] { };
            var rYLocal = new double[] { };
            var rZLocal = new double[] { };
            var sumRXLocal = new double[] { };
            var sumRYLocal = new double[] { };
            var sumRZLocal = new double[] { };
            int returnValue = this.Code(_m.Results.ModalParticipatingMassRatios(ref numberResultsLocal, ref loadCaseLocal, ref stepTypeLocal, ref stepNumLocal, ref periodLocal, ref uXLocal, ref uYLocal, ref uZLocal, ref sumUXLocal, ref sumUYLocal, ref sumUZLocal, ref rXLocal, ref rYLocal, ref rZLocal, ref sumRXLocal, ref sumRYLocal, ref sumRZLocal));
            return new SapModalRatios
            {
                ReturnCode = returnValue,
                Case = loadCaseLocal ?? new string[] { },
                Period = periodLocal ?? new double[] { },
                Ux = uXLocal ?? new double[] { },
                Uy = uYLocal ?? new double[] { },
                Rz = rZLocal ?? new double[] { },
            };
        }

        public int PropMaterialSetMpUniaxial(string name, double e, double alpha) =>
            this.Code(_m.PropMaterial.SetMPUniaxial(name, e, alpha));

        public int PropMaterialSetORebar(string name, double fy, double fu, double efy, double efu) =>
            this.Code(_m.PropMaterial.SetORebar_1(name, fy, fu, efy, efu, 1, 1, 0.02, 0.1, -0.1, false));
    }
}
