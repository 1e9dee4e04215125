/*
 * Forwards mass-source and steel and concrete design-combination calls to the model object held in
 * _m, passing each raw result through Code. Array arguments are cloned before being handed over by
 * ref. The strength-combo getter wraps its call in Names and returns a SapNameList.
 */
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
            // Cloning means a ref call that rewrites or replaces the arrays leaves the caller's
            // arrays untouched; a null argument throws here. The count passed is the patterns
            // length, so factors should match it.
            string[] patternsCopy = (string[])patterns.Clone();
            double[] factorsCopy = (double[])factors.Clone();
            return Code(_m.SourceMass.SetMassSource(name, elements, masses, loads, isDefault, patternsCopy.Length, ref patternsCopy, ref factorsCopy));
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
            return Names(() => { int count = 0;
                string[] names = Array.Empty<string>();
                int ret = Code(_m.DesignSteel.GetComboStrength(ref count, ref names));
                // A null names result from the call becomes an empty array, so callers always get
                // a non-null list.
                return new SapNameList { ReturnCode = ret, Names = names ?? Array.Empty<string>() };});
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
