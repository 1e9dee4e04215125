/*
 * Plain carriers for what a SAP2000 read hands back: each pairs the call's return code with its
 * answer, and every string and array starts out empty rather than null. A default instance
 * therefore reads as "nothing answered", and code that loops over one walks no items instead of
 * meeting a null.
 */
namespace Torbelio.Sap2000
{
    /// <summary>
    /// What a read off SAP2000 carries back beside its return code — plain data.
    /// </summary>
    public sealed class SapNameList
    {
        public int ReturnCode { get; set; }
        /// <summary>
        /// EtabsResultsReader.Names reads only this array, treating a null list or null Names as
        /// empty and dropping null or empty entries, so a default instance adds no case names to
        /// the tables' selection.
        /// </summary>
        public string[] Names { get; set; } = new string[0];
    }

    public sealed class SapCoords
    {
        public int ReturnCode { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public sealed class SapFlags
    {
        public int ReturnCode { get; set; }
        /// <summary>
        /// Starts as six false flags, so an instance the read never filled reports none of the six
        /// set.
        /// </summary>
        public bool[] Values { get; set; } = new bool[6];
    }

    public sealed class SapEnds
    {
        public int ReturnCode { get; set; }
        /// <summary>
        /// Both ends start as empty strings, not null, so an unanswered read yields empty joint
        /// names that string code can still handle.
        /// </summary>
        public string I { get; set; } = "";
        public string J { get; set; } = "";
    }

    /// <summary>A string answer beside its return code.</summary>
    public sealed class SapText
    {
        public int ReturnCode { get; set; }
        /// <summary>
        /// Empty by default, so a failed read still gives a string rather than null.
        /// </summary>
        public string Value { get; set; } = "";
    }

    public sealed class SapComboTerms
    {
        public int ReturnCode { get; set; }
        /// <summary>
        /// Names, Sf and IsCombo each start empty, so a default instance holds no terms.
        /// </summary>
        public string[] Names { get; set; } = new string[0];
        public double[] Sf { get; set; } = new double[0];
        public bool[] IsCombo { get; set; } = new bool[0];
    }

    /// <summary>
    /// One figure off SAP2000 beside its return code.
    /// </summary>
    public sealed class SapNumber
    {
        public int ReturnCode { get; set; }
        public double Value { get; set; }
    }

    public sealed class SapDistributedLoads
    {
        public int ReturnCode { get; set; }
        public int Count { get; set; }
        /// <summary>
        /// Every array here starts empty, so a default instance holds no loads.
        /// </summary>
        public string[] Pattern { get; set; } = new string[0];
        public int[] Type { get; set; } = new int[0];
        public string[] Csys { get; set; } = new string[0];
        public int[] Dir { get; set; } = new int[0];

        public double[] Rd1 { get; set; } = new double[0];
        public double[] Rd2 { get; set; } = new double[0];
        public double[] Val1 { get; set; } = new double[0];
        public double[] Val2 { get; set; } = new double[0];
    }

    /// <summary>Six releases at end I and six at end J.</summary>
    public sealed class SapReleases
    {
        public int ReturnCode { get; set; }
        /// <summary>
        /// Each end starts with six false releases, so a default instance reads as no releases at
        /// either end.
        /// </summary>
        public bool[] I { get; set; } = new bool[6];
        public bool[] J { get; set; } = new bool[6];
    }

    public sealed class SapCaseStatus
    {
        public int ReturnCode { get; set; }
        public string[] Names { get; set; } = new string[0];

        public int[] Status { get; set; } = new int[0];
    }

    /// <summary>
    /// Frame forces over stations and cases.
    /// </summary>
    public sealed class SapFrameForces
    {
        public int ReturnCode { get; set; }
        public int Count { get; set; }
        public string[] Obj { get; set; } = new string[0];
        public string[] Case { get; set; } = new string[0];
        public double[] P { get; set; } = new double[0];
        public double[] V2 { get; set; } = new double[0];
        public double[] V3 { get; set; } = new double[0];
        public double[] T { get; set; } = new double[0];
        public double[] M2 { get; set; } = new double[0];
        public double[] M3 { get; set; } = new double[0];
    }

    /// <summary>
    /// A joint's rows as the program returns them; the same shape serves displacements and reactions.
    /// </summary>
    public sealed class SapJointRows
    {
        public int ReturnCode { get; set; }
        public int Count { get; set; }
        public string[] Obj { get; set; } = new string[0];
        public string[] Case { get; set; } = new string[0];
        /// <summary>
        /// Jagged, with one inner array per row; the default outer array is empty, so there are no
        /// rows to index.
        /// </summary>
        public double[][] Values { get; set; } = new double[0][];
    }

    /// <summary>Modal periods by case.</summary>
    public sealed class SapModes
    {
        public int ReturnCode { get; set; }
        public string[] Case { get; set; } = new string[0];
        public double[] Period { get; set; } = new double[0];
    }

    /// <summary>
    /// Base reactions by case.
    /// </summary>
    public sealed class SapBaseReactions
    {
        public int ReturnCode { get; set; }
        public string[] Case { get; set; } = new string[0];
        /// <summary>
        /// Like the joint rows: one inner array per entry, and no entries by default.
        /// </summary>
        public double[][] Values { get; set; } = new double[0][];
    }

}
