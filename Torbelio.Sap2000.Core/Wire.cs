using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Torbelio.Sap2000;

/// <summary>
/// The JSON settings of the wire, in one place, so the camelCase mapping lives in one line.
/// </summary>
public static class Wire
{
  /// <summary>
  /// Names go out and come in as camelCase. Unknown members in incoming JSON are skipped. Nulls are
  /// written out, and a null read from JSON replaces a property's default. Date-like strings stay
  /// strings, and floating-point numbers read as double.
  /// </summary>
  public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
  {
    ContractResolver    = new Newtonsoft.Json.Serialization.DefaultContractResolver
                          {
                            NamingStrategy = new Newtonsoft.Json.Serialization.CamelCaseNamingStrategy()
                          },
    MissingMemberHandling = MissingMemberHandling.Ignore,
    NullValueHandling     = NullValueHandling.Include,
    DateParseHandling     = DateParseHandling.None,
    FloatParseHandling   = FloatParseHandling.Double
  };

  /// <summary>
  /// The JSON text "null" gives null rather than an empty object.
  /// </summary>
  public static T Read<T>(string json)                => JsonConvert.DeserializeObject<T>(json, Settings);
  public static string Write(object value)            => JsonConvert.SerializeObject(value, Settings);
}

/// <summary>
/// POST /build. Builds a model on the open one.
/// </summary>
public sealed class BuildRequest
{
  /// <summary>
  /// Anything left out of the request reads as null, false or 0.
  /// </summary>
  public SapExport        Model   { get; set; }
  public bool             Confirm { get; set; }
  public bool             Run     { get; set; }
  public SapCheck         Check   { get; set; }

  /// <summary>Where the built model is saved.</summary>
  public string SavePath  { get; set; }
}

/// <summary>What the plugin's model must be judged by.</summary>
public sealed class SapCheck
{
  public string            Name      { get; set; }
  public bool              Combo     { get; set; }
  public string            Source    { get; set; }
  /// <summary>
  /// A "reactions": null in the JSON replaces this empty list with null.
  /// </summary>
  public List<SapReaction> Reactions { get; set; } = new List<SapReaction>();
}

/// <summary>One joint's reactions.</summary>
public sealed class SapReaction
{
  public string Joint { get; set; }
  public double F1 { get; set; }
  public double F3 { get; set; }
  public double M2 { get; set; }
}

/// <summary>
/// POST /build's reply. <see cref="Problems"/> says what went wrong.
/// </summary>
public sealed class BuildReply
{
  public bool               Ok   { get; set; }
  public string             Saved { get; set; }
  /// <summary>
  /// The lists start empty, so a reply with nothing to say writes [] rather than null.
  /// </summary>
  public List<string>       Problems { get; set; } = new List<string>();
  /// <summary>How many of each kind of thing were set.</summary>
  public Dictionary<string,int> Counts { get; set; } = new Dictionary<string,int>();
  public List<string>       Notes { get; set; } = new List<string>();
  public List<Comparison>   Comparison { get; set; }

  /// <summary>The plugin's undo for this build. Null when nothing on the model changed.</summary>
  public int?               Undo  { get; set; }

  /// <summary>Seconds this build took.</summary>
  public double             Elapsed { get; set; }
}

/// <summary>One joint's reaction, as the plugin's model has it and as the check does.</summary>
public sealed class Comparison
{
  public string Joint { get; set; }
  public bool   Found { get; set; }
  public Forces Sap { get; set; }
  public Forces Torbelio { get; set; }
  public double? Diff { get; set; }
}

public sealed class Forces
{
  public double F1 { get; set; }
  public double F3 { get; set; }
  public double M2 { get; set; }
}

/// <summary>
/// POST /update. Applies a patch (<see cref="SapPatch"/>) to the current model.
/// </summary>
public sealed class UpdateRequest
{
  public SapPatch Patch { get; set; }
}

/// <summary>A set of operations to apply to the open model, with a title and a label.</summary>
public sealed class SapPatch
{
  public string Title { get; set; }
  public string Label { get; set; }
  /// <summary>
  /// A null "ops" in the JSON leaves this null; Describe treats a null list as no ops.
  /// </summary>
  public List<SapPatchOp> Ops { get; set; } = new List<SapPatchOp>();
}

/// <summary>
/// One operation of a patch. <c>Kind</c> names what is applied, such as material.set, joint.set or frame.set.
/// The rest of the fields are each op's own subject.
/// </summary>
public sealed class SapPatchOp
{
  /// <summary>
  /// Describe groups ops by the text before the first dot, and leaves "select" and "file.save" out.
  /// </summary>
  public string Kind { get; set; }
  public string Name { get; set; }
  public SapMaterial Material { get; set; }
  public SapSection Section { get; set; }
  public SapTaper Taper { get; set; }
  public SapJoint Joint { get; set; }
  public SapFrame Frame { get; set; }
  public SapPattern Pattern { get; set; }
  public SapCase LoadCase { get; set; }
  public SapCombo Combo { get; set; }
  public SapJointLoad Load { get; set; }
  public SapJointDispl Displ { get; set; }
  public SapFrameDistributed Distributed { get; set; }
  public SapFramePoint PointLoad { get; set; }
  /// <summary>
  /// Arrays and lists read as null when absent.
  /// </summary>
  public double[] Deltas { get; set; }
  public bool[] Restraint { get; set; }
  public double[] Springs { get; set; }
  public bool[] ReleaseI { get; set; }
  public bool[] ReleaseJ { get; set; }
  public double[] FixityI { get; set; }
  public double[] FixityJ { get; set; }
  public double[] Modifiers { get; set; }
  /// <summary>
  /// Plain doubles read as 0 when absent, so an absent offset cannot be told from a zero one.
  /// </summary>
  public double  OffsetI { get; set; }
  public double  OffsetJ { get; set; }
  public double  Rigid { get; set; }
  public double  StationSize { get; set; }
  public double  Angle { get; set; }
  public string  SectionName { get; set; }
  public string  SteelCode { get; set; }
  public string  ConcreteCode { get; set; }
  public string  Pat { get; set; }
  public bool[]  Dof { get; set; }
  public List<string> Names { get; set; }
  public List<string> Points { get; set; }
  public bool    Steel { get; set; }
  public bool    Concrete { get; set; }
  public SapSeismic       Seismic { get; set; }
  public SapMassSource    Mass { get; set; }
  public SapArea          Area { get; set; }
  public SapAreaLoad      AreaLoad { get; set; }
  public string           Initial  { get; set; }
  public string[] StoryNames { get; set; }
  public double[] StoryHeights { get; set; }
  /// <summary>
  /// Nullable, so an absent base elevation differs from one given as 0.
  /// </summary>
  public double?  BaseElevation { get; set; }
  public SapAreaProperty    AreaProperty { get; set; }
  public string Value { get; set; }
  public string On    { get; set; }
  public SapSpectrum     Spectrum { get; set; }
  public SapSpectrumCase SpectrumCase { get; set; }
  public SapModal        Modal { get; set; }
}

/// <summary>A floor section.</summary>
public sealed class SapAreaProperty {
  public string Name { get; set; }
  public string Kind { get; set; }
  public string Material { get; set; }
  public double Thickness { get; set; }
  public int Shell { get; set; }
}

/// <summary>A spectrum function: name, periods (s), values, damping ratio.</summary>
public sealed class SapSpectrum { public string Name { get; set; } public double[] Periods { get; set; } public double[] Values { get; set; } public double Damping { get; set; } = 0.05; }

/// <summary>A response spectrum case: Function = the spectrum name, direction, scale, eccentricity,
/// ModalCase = the modal case name.</summary>
public sealed class SapSpectrumCase { public string Name { get; set; } public string Direction { get; set; } public string Function { get; set; } public double Scale { get; set; } public double Eccentricity { get; set; } public string ModalCase { get; set; } }

/// <summary>A modal analysis case with the most and the fewest modes.</summary>
public sealed class SapModal { public string Name { get; set; } public int MaxModes { get; set; } public int MinModes { get; set; } = 1; }

/// <summary>A seismic load: direction, eccentricity, coefficient and exponent.</summary>
public sealed class SapSeismic { public string Name { get; set; } public int Dir { get; set; } public double Ecc { get; set; } public double C { get; set; } public double K { get; set; } }

/// <summary>Mass source: load patterns with multipliers, and whether element self-mass and added masses are included.</summary>
public sealed class SapMassSource { public string Name { get; set; } public bool Elements { get; set; } public bool Masses { get; set; } public List<SapCaseLoad> Loads { get; set; } = new List<SapCaseLoad>(); }

/// <summary>
/// POST /update's reply. <see cref="Reason"/> is what blocked the update when it did not go through;
/// <see cref="Stopped"/> is set when /update declined to run at all.
/// </summary>
public sealed class UpdateReply
{
  public bool       Ok { get; set; }
  public int        Applied { get; set; }
  public string     Reason { get; set; }
  public bool       Stopped { get; set; }
  /// <summary>
  /// The lists start empty, so a reply with nothing to report writes [] rather than null.
  /// </summary>
  public List<string> Problems { get; set; } = new List<string>();
  public List<string> Notes { get; set; } = new List<string>();
  /// <summary>The plugin's undo for this apply. Null when nothing here changed.</summary>
  public int?       Undo { get; set; }

  /// <summary>True when the update started from a fresh model.</summary>
  public bool NewModel { get; set; }

  /// <summary>Where the model was saved for this apply, when it was. Empty otherwise.</summary>
  public string SavedTo { get; set; }

  /// <summary>Seconds this apply took.</summary>
  public double     Elapsed { get; set; }
}

/// <summary>
/// A survey of the open model: where it is and what it holds.
/// </summary>
public sealed class SapSnapshot
{
  public string             Title { get; set; }
  /// <summary>
  /// Compared with UndoHistory.ExpectedFile to tell that the model was saved from outside the
  /// plugin since its last edit.
  /// </summary>
  public string             Filename { get; set; }
  public List<SnapJoint>    Joints { get; set; } = new List<SnapJoint>();
  public List<SnapFrame>    Frames { get; set; } = new List<SnapFrame>();
  public bool[]             ActiveDof { get; set; }
  public List<SnapDistributed> Distributed { get; set; } = new List<SnapDistributed>();
  public List<SnapJointLoad> JointLoads { get; set; } = new List<SnapJointLoad>();
  public List<SapArea>      Areas     { get; set; } = new List<SapArea>();
  public List<SapAreaLoad>  AreaLoads { get; set; } = new List<SapAreaLoad>();
  public List<SnapPattern>  Patterns { get; set; } = new List<SnapPattern>();
  public List<string>       Sections { get; set; } = new List<string>();
  public List<string>       Materials { get; set; } = new List<string>();
  public List<string>       Cases { get; set; } = new List<string>();
  public List<string>       Combos { get; set; } = new List<string>();
  public List<SnapCombo>    ComboTerms { get; set; } = new List<SnapCombo>();
  public List<string>       Diaphragms { get; set; } = new List<string>();
  public int                JointCount { get; set; }
  public int                FrameCount { get; set; }
  public bool               Truncated { get; set; }
  public List<string>       Problems { get; set; } = new List<string>();
  public string             Program { get; set; }

  /// <summary>The ETABS model behind the snapshot.</summary>
  public EtabsModelInfo     Etabs { get; set; }
}
