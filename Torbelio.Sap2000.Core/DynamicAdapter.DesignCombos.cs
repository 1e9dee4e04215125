namespace Torbelio.Sap2000
{
    using System;

    public sealed partial class DynamicAdapter : ISapAdapter
    {
        public int SourceMassSetMassSource(
            string name,
            bool elements,
            bool masses,
            bool loads,
            bool isDefault,
            string[] patterns,
            double[] factors)
        {
            string[] tmp0 = ((string[])(patterns.Clone()));
            double[] tmp1 = ((double[])(factors.Clone()));
            return Code(_m.SourceMass.SetMassSource(name, elements, masses, loads, isDefault, tmp0.Length, ref tmp0, ref tmp1));
        }

        public int DesignSteelSetComboStrength(
            string name,
            bool selected)
        {
            return Code(_m.DesignSteel.SetComboStrength(name, selected));
        }

        public int DesignSteelSetComboAutoGenerate(
            bool autoGenerate)
        {
            return Code(_m.DesignSteel.SetComboAutoGenerate(autoGenerate));
        }

        public SapNameList DesignSteelGetComboStrength()
        {
            return Names(() => { int __ret = 0;
                string[] names = Array.Empty<string>();
                int tmpRet = Code(_m.DesignSteel.GetComboStrength(ref __ret, ref names));
                return new SapNameList { ReturnCode = tmpRet, Names = (names ?? Array.Empty<string>()) };});
        }

        public int DesignConcreteSetComboStrength(
            string name,
            bool selected)
        {
            return Code(_m.DesignConcrete.SetComboStrength(name, selected));
        }

        public int DesignConcreteSetComboAutoGenerate(
            bool autoGenerate)
        {
            return Code(_m.DesignConcrete.SetComboAutoGenerate(autoGenerate));
        }
    }
}
