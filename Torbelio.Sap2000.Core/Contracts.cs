/*
 * Plain data contracts for a SAP2000/ETABS bridge: model snapshots, analysis requests and results,
 * table queries, health replies and refusals. The types hold only auto-properties and have no
 * behaviour. Most collection properties start as empty lists or zero-filled arrays, so callers can
 * add to them or read them without a null check. A few properties have no initializer and stay
 * null until assigned, so consumers must test those before use.
 */
using System;
using System.Collections.Generic;

namespace Torbelio.Sap2000
{
    /// <summary>
    /// ETABS model summary. Every list starts empty, but BaseElevation starts at 0 and the two
    /// design code strings stay null until set. ShellLoads uses the SapAreaLoad type, which lives
    /// outside this file, rather than an ETABS-specific type.
    /// </summary>
    public sealed class EtabsModelInfo
    {
        public double BaseElevation { get; set; }
        public List<EtabsStory> Stories { get; set; } = new List<EtabsStory>();
        public string SteelCode { get; set; }
        public string ConcreteCode { get; set; }
        public List<EtabsDiaphragm> Diaphragms { get; set; } = new List<EtabsDiaphragm>();
        public List<EtabsAreaProperty> AreaProperties { get; set; } = new List<EtabsAreaProperty>();
        public List<string> Piers { get; set; } = new List<string>();
        public List<string> Spandrels { get; set; } = new List<string>();
        public List<EtabsModalCase> ModalCases { get; set; } = new List<EtabsModalCase>();
        public List<EtabsGridLine> Grid { get; set; } = new List<EtabsGridLine>();
        public List<SapAreaLoad> ShellLoads { get; set; } = new List<SapAreaLoad>();
    }

    public sealed class SnapCombo
    {
        public string Name { get; set; }
        public int Type { get; set; }
        /// <summary>
        /// Starts empty, so a combination built without terms has an empty list, not null.
        /// </summary>
        public List<SapComboTerm> Terms { get; set; } = new List<SapComboTerm>();
    }

    public sealed class SnapJoint
    {
        public string Name { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        /// <summary>
        /// Has no initializer and no fixed length here, so a joint whose restraints were never set
        /// holds null.
        /// </summary>
        public bool[] Restraint { get; set; }
        public string Story { get; set; }
        public string Label { get; set; }
        public string Diaphragm { get; set; }
    }

    public sealed class SnapFrame
    {
        public string Name { get; set; }
        public string I { get; set; }
        public string J { get; set; }
        public string Section { get; set; }
        /// <summary>
        /// ReleaseI, ReleaseJ and Modifiers have no initializer and default to null, unlike the
        /// zero-filled arrays in other contracts.
        /// </summary>
        public bool[] ReleaseI { get; set; }
        public bool[] ReleaseJ { get; set; }
        public double[] Modifiers { get; set; }
        public string Story { get; set; }
        public string Label { get; set; }
        public string Orientation { get; set; }
        public string Pier { get; set; }
    }

    /// <summary>
    /// Frame and Pattern are stored as names. Start/End and StartValue/EndValue are paired, so a
    /// uniform load has equal start and end values.
    /// </summary>
    public sealed class SnapDistributed
    {
        public string Frame { get; set; }
        public string Pattern { get; set; }
        public int Type { get; set; }
        public string Csys { get; set; }
        public int Dir { get; set; }
        public double Start { get; set; }
        public double End { get; set; }
        public double StartValue { get; set; }
        public double EndValue { get; set; }
    }

    public sealed class SnapJointLoad
    {
        public string Joint { get; set; }
        public string Pattern { get; set; }
        public string Csys { get; set; }
        /// <summary>
        /// Starts as six zeros, so a joint load with nothing set reads as zeros rather than null.
        /// </summary>
        public double[] Values { get; set; } = new double[6];
    }

    public sealed class SnapPattern
    {
        public string Name { get; set; }
        public int Type { get; set; }
        public double SelfWeight { get; set; }
        /// <summary>
        /// Null when the pattern carries no seismic data, so readers must check it before reading
        /// Dir, Ecc, C or K.
        /// </summary>
        public SnapSeismic Seismic { get; set; }
    }

    public sealed class SnapSeismic
    {
        public int Dir { get; set; }
        public double Ecc { get; set; }
        public double C { get; set; }
        public double K { get; set; }
    }

    /// <summary>
    /// Run defaults to true while Design and Concrete default to false. An empty request therefore
    /// asks only to run. Read has no initializer and stays null.
    /// </summary>
    public sealed class AnalyzeRequest
    {
        public bool Run { get; set; } = true;
        public bool Design { get; set; }
        public bool Concrete { get; set; }
        public List<string> Read { get; set; }
    }

    /// <summary>
    /// Design, Concrete, SavedTo and Etabs default to null while the other lists start empty. Null
    /// here is the only way to tell those parts were never filled.
    /// </summary>
    public sealed class SapResults
    {
        /// <summary>
        /// Defaults to false, so a result object that was never populated reports that nothing ran.
        /// </summary>
        public bool Ran { get; set; }
        public double Elapsed { get; set; }
        public List<CaseStatus> Status { get; set; } = new List<CaseStatus>();
        public List<ModeRow> Modes { get; set; } = new List<ModeRow>();
        public List<NamedValues> Base { get; set; } = new List<NamedValues>();
        public List<JointValues> Joints { get; set; } = new List<JointValues>();
        public List<JointValues> Reactions { get; set; } = new List<JointValues>();
        public List<FrameEnvelope> Frames { get; set; } = new List<FrameEnvelope>();
        public List<DesignRow> Design { get; set; }
        public ConcreteDesign Concrete { get; set; }
        public string SavedTo { get; set; }
        public EtabsResults Etabs { get; set; }
        /// <summary>
        /// Separate from EtabsResults.Problems. Messages added to one do not appear in the other.
        /// </summary>
        public List<string> Problems { get; set; } = new List<string>();
    }

    /// <summary>
    /// ETABS-only result sets, reached through SapResults.Etabs. Every list starts empty, so an
    /// attached instance can be filled directly.
    /// </summary>
    public sealed class EtabsResults
    {
        public List<EtabsStoryDrift> Drifts { get; set; } = new List<EtabsStoryDrift>();
        public List<EtabsTorsionRow> Torsion { get; set; } = new List<EtabsTorsionRow>();
        public List<EtabsCentersRow> Centers { get; set; } = new List<EtabsCentersRow>();
        public List<EtabsStoryForce> Forces { get; set; } = new List<EtabsStoryForce>();
        public List<EtabsStiffnessRow> Stiffness { get; set; } = new List<EtabsStiffnessRow>();
        public List<EtabsPierForce> Piers { get; set; } = new List<EtabsPierForce>();
        public List<EtabsPierDesign> Walls { get; set; } = new List<EtabsPierDesign>();
        public List<string> Problems { get; set; } = new List<string>();
    }

    public sealed class EtabsTorsionRow
    {
        public string Story { get; set; }
        public string Case { get; set; }
        public string Direction { get; set; }
        public double Max { get; set; }
        public double Avg { get; set; }
        public double Ratio { get; set; }
    }

    public sealed class EtabsCentersRow
    {
        public string Story { get; set; }
        public string Diaphragm { get; set; }
        public double MassX { get; set; }
        public double MassY { get; set; }
        public double XCM { get; set; }
        public double YCM { get; set; }
        public double XCR { get; set; }
        public double YCR { get; set; }
    }

    public sealed class EtabsStoryForce
    {
        public string Story { get; set; }
        public string Case { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// Six zero slots, the same fixed shape as NamedValues.F.
        /// </summary>
        public double[] F { get; set; } = new double[6];
    }

    public sealed class EtabsStiffnessRow
    {
        public string Story { get; set; }
        public string Case { get; set; }
        public double StiffX { get; set; }
        public double StiffY { get; set; }
    }

    /// <summary>
    /// Limit defaults to 200. Fields, Group, Cases and Find default to null, which a consumer must
    /// treat as not given.
    /// </summary>
    public sealed class TableRequest
    {
        public string Key { get; set; }
        public int Limit { get; set; } = 200;
        public List<string> Fields { get; set; }
        public string Group { get; set; }
        public List<string> Cases { get; set; }
        public string Find { get; set; }
    }

    public sealed class TableReply
    {
        public string Key { get; set; }
        public int Total { get; set; }
        /// <summary>
        /// An empty array rather than null, so a reply with no columns still serializes a Fields
        /// array.
        /// </summary>
        public string[] Fields { get; set; } = new string[0];
        public List<string[]> Rows { get; set; } = new List<string[]>();
        /// <summary>
        /// Defaults to the text "kN, m, C" unless a caller sets another value.
        /// </summary>
        public string Units { get; set; } = "kN, m, C";
        public List<string> Problems { get; set; } = new List<string>();
    }

    public sealed class TablesReply
    {
        public List<EtabsTableInfo> Tables { get; set; } = new List<EtabsTableInfo>();
    }

    /// <summary>
    /// Beam and column rows are kept in separate lists, and both start empty.
    /// </summary>
    public sealed class ConcreteDesign
    {
        public List<ConcreteBeamRow> Beams { get; set; } = new List<ConcreteBeamRow>();
        public List<ConcreteColumnRow> Columns { get; set; } = new List<ConcreteColumnRow>();
    }

    public sealed class ConcreteBeamRow
    {
        public string Frame { get; set; }
        public double Top { get; set; }
        public string TopCombo { get; set; }
        public double Bottom { get; set; }
        public string BottomCombo { get; set; }
        public double Shear { get; set; }
        public string ShearCombo { get; set; }
        public double TorsionL { get; set; }
        public double TorsionT { get; set; }
        public string Error { get; set; }
        /// <summary>
        /// Error and Warning are free text and stay null when nothing was reported.
        /// </summary>
        public string Warning { get; set; }
    }

    public sealed class ConcreteColumnRow
    {
        public string Frame { get; set; }
        /// <summary>
        /// Option is an int copied as given. Its meaning is not defined in these contracts.
        /// </summary>
        public int Option { get; set; }
        public double Area { get; set; }
        public double Ratio { get; set; }
        public string Combo { get; set; }
        public double Shear2 { get; set; }
        public double Shear3 { get; set; }
        public string Error { get; set; }
        public string Warning { get; set; }
    }

    public sealed class CaseStatus
    {
        public string Name { get; set; }
        public int Status { get; set; }
    }

    public sealed class ModeRow
    {
        public int Mode { get; set; }
        public double Period { get; set; }
        /// <summary>
        /// Nullable, so an absent participation value stays null and is not confused with 0.
        /// </summary>
        public double? Ux { get; set; }
        public double? Uy { get; set; }
        public double? Rz { get; set; }
    }

    public sealed class NamedValues
    {
        public string Name { get; set; }
        public double[] F { get; set; } = new double[6];
    }

    public sealed class JointValues
    {
        public string Joint { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Neither U nor F has an initializer, so either may be null when only one kind of value
        /// was filled.
        /// </summary>
        public double[] U { get; set; }
        public double[] F { get; set; }
    }

    public sealed class FrameEnvelope
    {
        public string Frame { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Max and Min each start as six zeros, so an envelope with no data reads as all zeros.
        /// </summary>
        public double[] Max { get; set; } = new double[6];
        public double[] Min { get; set; } = new double[6];
    }

    public sealed class DesignRow
    {
        public string Frame { get; set; }
        public double Ratio { get; set; }
        public int Type { get; set; }
        public string Combo { get; set; }
        public string Error { get; set; }
        public string Warning { get; set; }
    }

    /// <summary>
    /// A new Health already reports Ok true, with a default Name and Kind and an attached
    /// HealthSap. Only Version and Program start null.
    /// </summary>
    public sealed class Health
    {
        public string Name { get; set; } = "torbelio-bridge";
        public string Kind { get; set; } = "plugin";
        public string Version { get; set; }
        public string Program { get; set; }
        public bool Ok { get; set; } = true;
        public HealthSap Sap { get; set; } = new HealthSap();
    }

    /// <summary>
    /// Defaults describe the attached case: Attached is true and How holds a fixed text. Reason and
    /// the version and file fields stay null unless set.
    /// </summary>
    public sealed class HealthSap
    {
        public bool Attached { get; set; } = true;
        public string How { get; set; } = "running inside SAP2000";
        public string Version { get; set; }
        public string ModelFilename { get; set; }
        public string Reason { get; set; }
    }

    /// <summary>
    /// The string constants are the codes meant for Error. Ok is never set by either constructor,
    /// so every Refusal has Ok false unless a caller changes it.
    /// </summary>
    public sealed class Refusal
    {
        public const string Origin = "origin";
        public const string PairingCode = "pairing-code";
        public const string Confirm = "confirm";
        public const string Body = "body";
        public const string Sap2000 = "sap2000";
        public const string Build = "build";
        public const string Patch = "patch";
        public const string Read = "read";
        public const string NotFound = "not-found";
        public bool Ok { get; set; }
        public string Error { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// No initializer, so a refusal without listed problems carries null here.
        /// </summary>
        public List<string> Problems { get; set; }

        public Refusal() { }
        /// <summary>
        /// Sets only Error and Message. Problems stays null and Ok stays false.
        /// </summary>
        public Refusal(string error, string message) { Error = error; Message = message; }
    }
}
