/*
 * Holds the results of reads as plain settable classes that carry no behaviour of their own. Each
 * class pairs an integer ReturnCode with either arrays or single values, and whatever fills an
 * instance sets these through the public setters. Every array property starts as an empty array,
 * so an instance that was never filled reads as zero-length rather than null. No class checks the
 * lengths of its arrays against each other or against any count.
 */
namespace Torbelio.Sap2000
{
    /// <summary>Design summary per frame.</summary>
    public sealed class SapDesignSummary
    {
        /// <summary>
        /// Nothing here sets this, so it stays 0 until whoever fills the object assigns it.
        /// </summary>
        public int ReturnCode { get; set; }
        /// <summary>
        /// An empty array is the starting value, but the setter accepts any array, including null,
        /// so code that reads these must allow for null if a filler can assign it.
        /// </summary>
        public string[] Frame { get; set; } = new string[0];
        /// <summary>Demand/capacity ratio.</summary>
        public double[] Ratio { get; set; } = new double[0];
        /// <summary>
        /// Holds integers as given, and nothing here maps them to meanings.
        /// </summary>
        public int[] RatioType { get; set; } = new int[0];
        public string[] Combo { get; set; } = new string[0];
        public string[] Error { get; set; } = new string[0];
        public string[] Warning { get; set; } = new string[0];
    }

    /// <summary>User coefficient settings.</summary>
    public sealed class SapUserCoefficient
    {
        /// <summary>
        /// Unlike the array classes, this one holds single values, so each property below starts at
        /// 0 and not at an empty array.
        /// </summary>
        public int ReturnCode { get; set; }
        public int Dir { get; set; }
        public double Ecc { get; set; }
        public double C { get; set; }
        public double K { get; set; }
    }

    /// <summary>Per-mode participation ratios.</summary>
    public sealed class SapModalRatios
    {
        public int ReturnCode { get; set; }
        /// <summary>
        /// The five arrays each start empty and are set independently, so nothing here keeps their
        /// lengths equal.
        /// </summary>
        public string[] Case { get; set; } = new string[0];
        public double[] Period { get; set; } = new double[0];
        public double[] Ux { get; set; } = new double[0];
        public double[] Uy { get; set; } = new double[0];
        public double[] Rz { get; set; } = new double[0];
    }

    /// <summary>Required concrete beam steel.</summary>
    public sealed class SapConcreteBeams
    {
        public int ReturnCode { get; set; }
        public string[] Frame { get; set; } = new string[0];
        /// <summary>Location along the frame.</summary>
        public double[] Location { get; set; } = new double[0];
        public string[] TopCombo { get; set; } = new string[0];
        /// <summary>Required top longitudinal steel.</summary>
        public double[] TopArea { get; set; } = new double[0];
        public string[] BotCombo { get; set; } = new string[0];
        public double[] BotArea { get; set; } = new double[0];
        public string[] VMajorCombo { get; set; } = new string[0];
        public double[] VMajorArea { get; set; } = new double[0];
        public double[] TLArea { get; set; } = new double[0];
        public double[] TTArea { get; set; } = new double[0];
        public string[] Error { get; set; } = new string[0];
        public string[] Warning { get; set; } = new string[0];
    }

    /// <summary>Required concrete column steel.</summary>
    public sealed class SapConcreteColumns
    {
        public int ReturnCode { get; set; }
        public string[] Frame { get; set; } = new string[0];
        /// <summary>
        /// Holds integers, so any choice this records is kept as a bare number, with no enum or
        /// checks.
        /// </summary>
        public int[] Option { get; set; } = new int[0];
        public double[] Location { get; set; } = new double[0];
        public string[] PMMCombo { get; set; } = new string[0];
        /// <summary>Required steel for combined axial + biaxial bending.</summary>
        public double[] PMMArea { get; set; } = new double[0];
        public double[] PMMRatio { get; set; } = new double[0];
        public string[] VMajorCombo { get; set; } = new string[0];
        public double[] AVMajor { get; set; } = new double[0];
        public string[] VMinorCombo { get; set; } = new string[0];
        public double[] AVMinor { get; set; } = new double[0];
        public string[] Error { get; set; } = new string[0];
        public string[] Warning { get; set; } = new string[0];
    }

    /// <summary>Area (slab / wall) loads.</summary>
    public sealed class SapAreaLoads
    {
        public int ReturnCode { get; set; }
        public string[] Pattern { get; set; } = new string[0];
        public string[] Csys { get; set; } = new string[0];
        public int[] Dir { get; set; } = new int[0];
        /// <summary>Load magnitude.</summary>
        public double[] Value { get; set; } = new double[0];
        /// <summary>
        /// Integers like Dir, stored with no range check, so any int a filler supplies is kept.
        /// </summary>
        public int[] Dist { get; set; } = new int[0];
    }

    /// <summary>A return code with one array of values.</summary>
    public sealed class SapValues
    {
        public int ReturnCode { get; set; }
        /// <summary>
        /// The only payload is this one array, so a read that yields just a code and a list of
        /// doubles can share this class.
        /// </summary>
        public double[] Values { get; set; } = new double[0];
    }

    /// <summary>Joint forces and moments.</summary>
    public sealed class SapJointForces
    {
        public int ReturnCode { get; set; }
        /// <summary>
        /// Count has its own setter and is not derived from the array lengths, so it can differ
        /// from them if only one side is assigned.
        /// </summary>
        public int Count { get; set; }
        public string[] Pattern { get; set; } = new string[0];
        public string[] Csys { get; set; } = new string[0];
        public double[] F1 { get; set; } = new double[0];
        public double[] F2 { get; set; } = new double[0];
        public double[] F3 { get; set; } = new double[0];
        public double[] M1 { get; set; } = new double[0];
        public double[] M2 { get; set; } = new double[0];
        public double[] M3 { get; set; } = new double[0];
    }
}
