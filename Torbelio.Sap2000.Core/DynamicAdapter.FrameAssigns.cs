/*
 * Forwards frame end-offset, output-station and modifier assignments, plus load-pattern add and
 * delete calls, to the model object _m, and passes each raw return value through Code to get the
 * int result.
 */
namespace Torbelio.Sap2000
{
    public sealed partial class DynamicAdapter : ISapAdapter
    {
        public int FrameObjSetEndLengthOffset(string name, bool autoOffset, double offsetI, double offsetJ, double rigid)
        {
            return Code(_m.FrameObj.SetEndLengthOffset(name, autoOffset, offsetI, offsetJ, rigid));
        }

        public int FrameObjSetOutputStations(string name, int type, double maxSegSize, int minSections, bool noAtEnds, bool noAtPointLoads)
        {
            return Code(_m.FrameObj.SetOutputStations(name, type, maxSegSize, minSections, noAtEnds, noAtPointLoads));
        }

        public int FrameObjSetModifiers(string name, double[] modifiers)
        {
            // SetModifiers takes the array by ref, so any values it writes back go into this clone
            // and the caller's array stays unchanged.
            double[] modifiersCopy = (double[])modifiers.Clone();
            return Code(_m.FrameObj.SetModifiers(name, ref modifiersCopy));
        }

        public int LoadPatternsAdd(string name, int type, double selfWeight, bool addAnalysisCase)
        {
            return Code(_m.LoadPatterns.Add(name, type, selfWeight, addAnalysisCase));
        }

        public int LoadPatternsDelete(string name)
        {
            return Code(_m.LoadPatterns.Delete(name));
        }
    }
}
