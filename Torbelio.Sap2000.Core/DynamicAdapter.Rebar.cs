/*
 * Forwards rebar settings for frame sections, reads and writes of rebar properties, and the start
 * of concrete design to the matching calls on _m. Each member returns what Code makes of that
 * call's result.
 */
namespace Torbelio.Sap2000
{
    public sealed partial class DynamicAdapter : ISapAdapter
    {
        /// <summary>
        /// Arguments pass straight through in the wrapped call's order, so reordering these
        /// parameters changes which value reaches which slot.
        /// </summary>
        public int PropFrameSetRebarColumn(
            string name, string matLong, string matConfine, int pattern, int confineType,
            double cover, int numberCBars, int numberR3Bars, int numberR2Bars,
            string rebarSize, string tieSize, double tieSpacing,
            int number2DirTieBars, int number3DirTieBars, bool toBeDesigned)
            => Code(_m.PropFrame.SetRebarColumn(
                name, matLong, matConfine, pattern, confineType,
                cover, numberCBars, numberR3Bars, numberR2Bars,
                rebarSize, tieSize, tieSpacing,
                number2DirTieBars, number3DirTieBars, toBeDesigned));

        public int PropFrameSetRebarBeam(
            string name, string matLong, string matConfine,
            double coverTop, double coverBot,
            double topLeftArea, double topRightArea, double botLeftArea, double botRightArea)
            => Code(_m.PropFrame.SetRebarBeam(
                name, matLong, matConfine, coverTop, coverBot,
                topLeftArea, topRightArea, botLeftArea, botRightArea));

        public int PropRebarGetRebarProps(string name)
        {
            // Both start at zero because C# requires ref arguments to be assigned; whatever the
            // call writes stays local, and the caller receives only the Code result.
            double area = 0, diameter = 0;
            return Code(_m.PropRebar.GetRebarProps(name, ref area, ref diameter));
        }

        public int PropRebarSetProp(string name, double area, double diameter)
            => Code(_m.PropRebar.SetProp(name, area, diameter));

        public int DesignConcreteStartDesign()
            => Code(_m.DesignConcrete.StartDesign());
    }
}
