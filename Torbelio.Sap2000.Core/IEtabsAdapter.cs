/*
 * Declares the ETABS operations an adapter offers on top of ISapAdapter: stories, labels,
 * diaphragms, area properties and loads, piers and spandrels, database tables, response spectra,
 * design codes and result summaries. Several queries return the same element types as the lists in
 * EtabsModelInfo and EtabsResults, so their results can be stored there directly.
 */
using System.Collections.Generic;

namespace Torbelio.Sap2000
{
    public interface IEtabsAdapter : ISapAdapter
    {
        /// <summary>
        /// Takes only elevations, while SetStories takes a base elevation with separate name and
        /// height arrays.
        /// </summary>
        int EnsureStories(IEnumerable<double> levels);
        EtabsStories ReadStories();
        /// <summary>
        /// Text exposed next to the story calls, separate from their int returns.
        /// </summary>
        string StoryProblem { get; }
        int SetStories(double baseElevation, string[] names, double[] heights);
        EtabsLabels PointLabels();
        EtabsLabels FrameLabels();
        EtabsLabels AreaLabels();
        int FrameDesignOrientation(string name);
        int AreaDesignOrientation(string name);
        string PointDiaphragm(string name);
        string AreaDiaphragm(string name);
        List<EtabsDiaphragm> Diaphragms();
        int AreaSetDiaphragm(string area, string diaphragm);
        List<EtabsAreaProperty> AreaProperties();
        int SetSlabProperty(string name, int slabType, int shellType, string material, double thickness);
        int SetWallProperty(string name, int shellType, string material, double thickness);
        int AreaSetProperty(string area, string property);
        int AreaSetLoadUniform(string area, string pattern, double value, int dir);
        int AreaDeleteLoadUniform(string area, string pattern);
        SapAreaLoads AreaGetLoadUniform(string area);
        string AreaPier(string area);
        string AreaSpandrel(string area);
        string FramePier(string frame);
        int AreaSetPier(string area, string pier);
        int AreaSetSpandrel(string area, string spandrel);
        int FrameSetPier(string frame, string pier);
        int FrameSetSpandrel(string frame, string spandrel);
        List<string> PierNames();
        List<string> SpandrelNames();
        /// <summary>
        /// Returns column data for one table key, optionally limited to listed fields and a group.
        /// TableRequest carries the same key, fields and group values.
        /// </summary>
        EtabsTableData ReadTable(string key, string[] fields, string group);
        List<EtabsTableInfo> Tables();
        /// <summary>
        /// Rows are dictionaries of field name to text. The replaceAll flag chooses between
        /// replacing the table's rows and editing them by the key field.
        /// </summary>
        EtabsTableEdit EditTable(string key, string keyField, List<Dictionary<string, string>> rows, bool replaceAll);
        /// <summary>
        /// Periods and values are passed as separate arrays, together with one damping value.
        /// </summary>
        int SetSpectrumFunction(string name, double[] periods, double[] values, double damping);
        int SetSpectrumCase(string name, string direction, string function, double scale, double eccentricity, string modalCase);
        int SetModalModes(string modalCase, int maxModes, int minModes);
        List<EtabsModalCase> ModalCases();
        string DesignSteelGetCode();
        string DesignConcreteGetCode();
        List<EtabsPierDesign> ShearWallPierSummary();
        List<EtabsStoryDrift> StoryDrifts();
        List<EtabsPierForce> PierForces();
        List<EtabsGridLine> GridLines();
        int SetDisplayCases(IEnumerable<string> names);
        /// <summary>
        /// Maps a bar size given in millimetres to a name string.
        /// </summary>
        string RebarNamed(double mm);
    }
}
