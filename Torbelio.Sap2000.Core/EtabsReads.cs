using System.Collections.Generic;

namespace Torbelio.Sap2000
{
    /// <summary>The base elevation and the stories above it.</summary>
    public sealed class EtabsStories
    {
        public double Base { get; set; }
        public bool Blank { get; set; }
        /// <summary>
        /// This starts empty rather than null.
        /// </summary>
        public List<EtabsStory> Stories { get; set; } = new List<EtabsStory>();
    }

    public sealed class EtabsStory
    {
        public string Name { get; set; }

        public double Elevation { get; set; }
        public double Height { get; set; }
        public bool Master { get; set; }

        /// <summary>The story this one is similar to.</summary>
        public string SimilarTo { get; set; }
    }

    /// <summary>One label and story per object, in the order ETABS listed them.</summary>
    public sealed class EtabsLabels
    {
        /// <summary>
        /// In the reader, any code but zero discards the whole answer.
        /// </summary>
        public int ReturnCode { get; set; }
        /// <summary>
        /// These arrays are parallel by index. Names sets the count, and a shorter Labels or
        /// Stories array reads as "" for the missing entries.
        /// </summary>
        public string[] Names { get; set; } = new string[0];
        public string[] Labels { get; set; } = new string[0];
        public string[] Stories { get; set; } = new string[0];
    }

    public sealed class EtabsDiaphragm
    {
        public string Name { get; set; }
        public bool SemiRigid { get; set; }
    }

    public sealed class EtabsAreaProperty
    {
        public string Name { get; set; }

        /// <summary>"Slab" or "Wall".</summary>
        public string Kind { get; set; }

        public string Material { get; set; }

        public double Thickness { get; set; }

        /// <summary>The shell type, as the number ETABS gives it.</summary>
        public int Shell { get; set; }
    }

    public sealed class EtabsTableData
    {
        public int ReturnCode { get; set; }
        public string Key { get; set; }
        public int Version { get; set; }
        public string[] Fields { get; set; } = new string[0];
        /// <summary>
        /// Each row is parallel to Fields, so a cell is found by the index of its field name.
        /// </summary>
        public List<string[]> Rows { get; set; } = new List<string[]>();

        /// <summary>One cell of a row by its field name, case ignored; null where the field or the cell is missing.</summary>
        public string Get(string[] row, string field)
        {
            // The field is searched on every call. If two fields differ only in case, the first
            // one wins.
            var index = System.Array.FindIndex(Fields, f => string.Equals(f, field, System.StringComparison.OrdinalIgnoreCase));
            // The result is null when the field is absent, the row is null, or the row is too
            // short. With 5 fields and a 3-cell row, a field at index 4 gives null.
            return index >= 0 && row != null && index < row.Length ? row[index] : null;
        }
    }

    public sealed class EtabsTableInfo
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public int Import { get; set; }
        public bool Empty { get; set; }
    }

    /// <summary>What an edit of a table reported back.</summary>
    public sealed class EtabsTableEdit
    {
        public int ReturnCode { get; set; }
        public int Fatal { get; set; }
        public int Errors { get; set; }
        public int Warnings { get; set; }
        public string Log { get; set; }
    }

    /// <summary>One modal case.</summary>
    public sealed class EtabsModalCase
    {
        public string Name { get; set; }

        public string Kind { get; set; }

        public int MaxModes { get; set; }
        public int MinModes { get; set; }
    }

    /// <summary>One story drift under a case, in one direction, with the point it was found at.</summary>
    public sealed class EtabsStoryDrift
    {
        public string Story { get; set; }
        public string Case { get; set; }
        public string Step { get; set; }
        public string Direction { get; set; }
        public double Drift { get; set; }
        public string Label { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    /// <summary>One force row at a wall pier.</summary>
    public sealed class EtabsPierForce
    {
        public string Story { get; set; }
        public string Pier { get; set; }
        public string Case { get; set; }
        public string Location { get; set; }

        /// <summary>The six forces of the row, in ETABS's own signs.</summary>
        public double[] F { get; set; } = new double[6];
    }

    /// <summary>One wall pier's design summary.</summary>
    public sealed class EtabsPierDesign
    {
        public string Story { get; set; }
        public string Pier { get; set; }
        public string Station { get; set; }

        public string DesignType { get; set; }

        public double ReinfPercent { get; set; }

        /// <summary>Demand over capacity.</summary>
        public double DCRatio { get; set; }

        // Messages, in ETABS's own wording.
        public string Warning { get; set; }
        public string Error { get; set; }
    }

    /// <summary>One grid line.</summary>
    public sealed class EtabsGridLine
    {
        public string Axis { get; set; }
        public string Id { get; set; }
        public double Ordinate { get; set; }
    }

    /// <summary>Joint reactions, one entry per result row.</summary>
    public sealed class JointReact
    {
        public int ReturnCode { get; set; }
        public int NumberResults { get; set; }
        /// <summary>
        /// These arrays are parallel by index and start empty, not null.
        /// </summary>
        public double[] F1 { get; set; } = new double[0];
        public double[] F2 { get; set; } = new double[0];
        public double[] F3 { get; set; } = new double[0];
        public double[] M1 { get; set; } = new double[0];
        public double[] M2 { get; set; } = new double[0];
        public double[] M3 { get; set; } = new double[0];
    }

    /// <summary>The program's name, version and level.</summary>
    public sealed class ProgramInfo
    {
        public int ReturnCode { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Level { get; set; }
    }
}
