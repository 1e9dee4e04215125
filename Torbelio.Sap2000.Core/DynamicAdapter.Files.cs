/*
 * Forwards saving, opening, analysis runs and output selection to calls on `_m`, passing each
 * returned value through `Code` to give the int result.
 */
namespace Torbelio.Sap2000
{
    public sealed partial class DynamicAdapter : ISapAdapter
    {
        public int FileSave(string path)
        {
            // A null or empty path is not passed on; it falls through to the parameterless `Save`
            // call instead.
            if (!string.IsNullOrEmpty(path)) { return Code(_m.File.Save(path)); }
            return Code(_m.File.Save());
        }

        public int FileOpen(string path) => Code(_m.File.OpenFile(path));
        public int AnalyzeRunAnalysis() => Code(_m.Analyze.RunAnalysis());
        public int ResultsSetupDeselectAllCasesAndCombos() => Code(_m.Results.Setup.DeselectAllCasesAndCombosForOutput());
        public int ResultsSetupSetComboSelectedForOutput(string name) => Code(_m.Results.Setup.SetComboSelectedForOutput(name));
    }
}
