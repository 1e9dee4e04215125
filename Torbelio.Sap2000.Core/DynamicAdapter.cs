namespace Torbelio.Sap2000
{
    /// <summary>
    /// Implements <see cref="ISapAdapter"/> by late-binding to a SAP2000
    /// model COM object at runtime. No compile-time reference to any SAP
    /// assembly is needed: every member is resolved on the live object, and
    /// each result is normalized to an integer return code.
    /// </summary>
    public sealed partial class DynamicAdapter : ISapAdapter
    {
        /// <summary>
        /// Members are resolved only when called. A misspelt or missing member therefore fails at
        /// that call, not at compile time.
        /// </summary>
        private readonly dynamic _m;

        /// <summary>
        /// Passed as the item-type argument of Results.FrameForce.
        /// </summary>
        private const int GroupElm = 2;

        public DynamicAdapter(object sapModel)
        {
            if (sapModel == null) throw new System.ArgumentNullException("sapModel");
            _m = LateBound.For(sapModel);
        }

        /// <summary>
        /// Normalises whatever a late-bound call returned. An int passes as is and another numeric
        /// value is converted, so 3L gives 3. Null, or anything that will not convert (such as
        /// "abc"), reads as 0, so no conversion failure leaves this method.
        /// </summary>
        private int Code(object value)
        {
            if (value == null) return 0;
            if (value is int) return (int)value;
            try { return System.Convert.ToInt32(value); } catch { return 0; }
        }

        public int InitializeNewModel(int units)            => Code(_m.InitializeNewModel(units));
        public int FileNewBlank() => Code(_m.File.NewBlank());
        public int SetPresentUnits(int units) => Code(_m.SetPresentUnits(units));

        public int SetActiveDof(bool[] dof)
        {
            // Copy before the late-bound call so the by-ref argument cannot
            // change the caller's array.
            bool[] dofCopy = (bool[])dof.Clone();
            return Code(_m.Analyze.SetActiveDOF(ref dofCopy));
        }

        public int DesignSteelSetCode(string code)
            => Code(_m.DesignSteel.SetCode(code));

        public int DesignConcreteSetCode(string code)
            => Code(_m.DesignConcrete.SetCode(code));

        public int PropMaterialSetMaterial(string name, int type)
            => Code(_m.PropMaterial.SetMaterial(name, type));
    }
}
