using System.Collections.Generic;

namespace Torbelio.Sap2000
{
// A model as the browser sends it. Lengths are in metres and forces in kN.
public sealed class SapExport
{
    // Which degrees of freedom the analysis keeps, in the project's order
    // (x, y, z, rx, ry, rz).
    public bool[] ActiveDof { get; set; }

    /// <summary>
    /// This defaults to empty, as do the lists and nested objects below, so a property never set
    /// reads as empty rather than null. ActiveDof has no default and stays null unless set.
    /// </summary>
    public string Title { get; set; } = "";
    public SapNames Names { get; set; } = new SapNames();
    public SapOptions Options { get; set; } = new SapOptions();
    public List<SapMaterial> Materials { get; set; } = new List<SapMaterial>();
    public List<SapSection> Sections { get; set; } = new List<SapSection>();
    public List<SapTaper> Tapers { get; set; } = new List<SapTaper>();
    public List<SapJoint> Joints { get; set; } = new List<SapJoint>();
    public List<SapFrame> Frames { get; set; } = new List<SapFrame>();
    public List<SapPattern> Patterns { get; set; } = new List<SapPattern>();
    public List<SapCase> Cases { get; set; } = new List<SapCase>();
    public List<SapCombo> Combos { get; set; } = new List<SapCombo>();
    public List<SapJointLoad> JointLoads { get; set; } = new List<SapJointLoad>();
    public List<SapJointDispl> JointDispl { get; set; } = new List<SapJointDispl>();
    public List<SapFrameDistributed> Distributed { get; set; } = new List<SapFrameDistributed>();
    public List<SapFramePoint> PointLoads { get; set; } = new List<SapFramePoint>();
    public List<SapWarning> Warnings { get; set; } = new List<SapWarning>();
}

public sealed class SapNames
{
    // Every named object of each kind, so the browser can check a safe name
    // against the whole of the object's kind and not just against the names
    // one message happened to list in order.
    public Dictionary<string,string> Joints { get; set; } = new Dictionary<string,string>();
    public Dictionary<string,string> Frames { get; set; } = new Dictionary<string,string>();
    public Dictionary<string,string> Cases { get; set; } = new Dictionary<string,string>();
    public Dictionary<string,string> Combos { get; set; } = new Dictionary<string,string>();
}

public sealed class SapOptions
{
    // Design standards the model names, when it names them.
    public string SteelCode { get; set; }
    public string ConcreteCode { get; set; }
    public string Title { get; set; }

    // Where the model is saved on disk.
    public string SavePath { get; set; }

    // Whether the analysis should be run. Absent means nothing was asked for.
    public bool? Run { get; set; }
}

public sealed class SapMaterial
{
    public string Name { get; set; }
    public string Source { get; set; }
    public int Type { get; set; }                 // 1 steel, 2 concrete, 3 no-mass, 4 other
    public string TypeName { get; set; }
    public double E { get; set; }                 // kN/m^2
    public double Nu { get; set; }
    public double Alpha { get; set; }
    public double WeightPerVolume { get; set; }   // KN/m^3
    public double MassPerVolume { get; set; }
    /// <summary>
    /// Null means no value was given, which is kept apart from 0.
    /// </summary>
    public double? Fy { get; set; }               // kN/m^2
    public double? Fu { get; set; }
    public double? Fc { get; set; }
    public double? FyRebar { get; set; }
}

public sealed class SapShapeDims
{
    public double T3 { get; set; }
    public double T2 { get; set; }
    public double? Tf { get; set; }
    public double? Tw { get; set; }
    public double? T2b { get; set; }
    public double? Tfb { get; set; }
}

public sealed class SapSectionProps
{
    /// <summary>
    /// These match the section values PropFrameSetGeneral takes through its SapSectionProps
    /// argument.
    /// </summary>
    public double Area { get; set; }
    public double As2 { get; set; }
    public double As3 { get; set; }
    public double Torsion { get; set; }
    public double I22 { get; set; }
    public double I33 { get; set; }
    public double S22 { get; set; }
    public double S33 { get; set; }
    public double Z22 { get; set; }
    public double Z33 { get; set; }
    public double R22 { get; set; }
    public double R33 { get; set; }
}

public sealed class SapSection
{
    public string Name { get; set; }
    public string Source { get; set; }
    public string Material { get; set; }
    public string Shape { get; set; }             // e.g. "I/Wide Flange"
    public SapShapeDims Dims { get; set; } = new SapShapeDims();
    public SapSectionProps Props { get; set; } = new SapSectionProps();
    /// <summary>
    /// Unlike Dims and Props this has no default, so it stays null unless set.
    /// </summary>
    public SapRebar Rebar { get; set; }
}

public sealed class SapRebar
{
    public string Design { get; set; }
    public string Material { get; set; }
    public double Cover { get; set; }
    public int Bars3 { get; set; }
    public int Bars2 { get; set; }
    public double Bar { get; set; }
    public double Tie { get; set; }
    public double TieSpacing { get; set; }
    public int Legs2 { get; set; }
    public int Legs3 { get; set; }
}

public sealed class SapTaper
{
    public string Name { get; set; }
    public string Source { get; set; }
    /// <summary>
    /// Start and End are the names PropFrameSetNonPrismatic takes as start and end.
    /// </summary>
    public string Start { get; set; }
    public string End { get; set; }
    /// <summary>
    /// Passed as the ei33 and ei22 of PropFrameSetNonPrismatic.
    /// </summary>
    public int Ei33 { get; set; }
    public int Ei22 { get; set; }
}

public sealed class SapJoint
{
    public string Name { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }
    public bool[] Restraint { get; set; }          // 6 booleans
    public double[] Springs { get; set; }          // spring stiffness per DOF, kN/m or kN/rad
}

public sealed class SapFrame
{
    public string Name { get; set; }
    public string I { get; set; }
    public string J { get; set; }
    public string Section { get; set; }
    public double Angle { get; set; }              // degrees
    public bool[] ReleaseI { get; set; }           // 6 booleans
    public bool[] ReleaseJ { get; set; }
    public double[] FixityI { get; set; }          // partial fixity stiffness per release, 0..1
    public double[] FixityJ { get; set; }
    public double OffsetI { get; set; }            // end offsets, m
    public double OffsetJ { get; set; }
    public double Rigid { get; set; }              // rigid-zone factor
    public double StationSize { get; set; }        // along-the-axis stations for diagrams
    // Stiffness modifiers.
    public double[] Modifiers { get; set; }
    /// <summary>
    /// Null means no value was given.
    /// </summary>
    public double? PDelta { get; set; }
}

public sealed class SapPattern
{
    public string Name { get; set; }
    public string Source { get; set; }
    /// <summary>
    /// Type and SelfWeight match the type and selfWeight arguments of LoadPatternsAdd.
    /// </summary>
    public int Type { get; set; }
    public string TypeName { get; set; }
    public double SelfWeight { get; set; }
}

public sealed class SapCaseLoad
{
    public string Pattern { get; set; }
    /// <summary>
    /// The scale factor applied to Pattern.
    /// </summary>
    public double Sf { get; set; }
}

public sealed class SapCase
{
    public string Name { get; set; }
    public string Source { get; set; }
    public List<SapCaseLoad> Loads { get; set; } = new List<SapCaseLoad>();
}

public sealed class SapComboTerm
{
    public string Name { get; set; }
    public double Sf { get; set; }
    public bool Combo { get; set; }   // the term is another combination
}

public sealed class SapCombo
{
    public string Name { get; set; }
    public string Source { get; set; }
    public int Type { get; set; }
    public string TypeName { get; set; }
    public List<SapComboTerm> Terms { get; set; } = new List<SapComboTerm>();
}

public sealed class SapJointLoad
{
    public string Joint { get; set; }
    public string Pattern { get; set; }
    public double[] Values { get; set; }          // F1,F2,F3,M1,M2,M3
}

public sealed class SapJointDispl
{
    public string Joint { get; set; }
    public string Pattern { get; set; }
    public double[] Values { get; set; }
}

public sealed class SapFrameDistributed
{
    public string Frame { get; set; }
    public string Pattern { get; set; }
    public int Dir { get; set; }                 // 1..10
    public double Value { get; set; }            // kN/m or kN/m/m
}

public sealed class SapFramePoint
{
    public string Frame { get; set; }
    public string Pattern { get; set; }
    public int Dir { get; set; }
    /// <summary>
    /// Worked example: a Dist of 0.25 on a Length of 8 m places the load 2 m from I.
    /// </summary>
    public double Dist { get; set; }             // from I, relative to the length
    public double Length { get; set; }           // the frame's own length
    public double Value { get; set; }
}

// An area object is a slab, wall, or deck as drawn: its perimeter points in
// order, and the property that gave it its thickness.
public sealed class SapArea
{
    public string Name { get; set; }
    /// <summary>
    /// These are the points argument of AreaObjAddByPoint. Reordering them changes the perimeter
    /// that is drawn.
    /// </summary>
    public string[] Points { get; set; }
    public string Property { get; set; }
    // The storey the area belongs to, on a host that keeps one.
    public string Story { get; set; }
    // The label the host gives the area.
    public string Label { get; set; }
    // The plane the object lies in. A wall and a slab are checked differently.
    public string Orientation { get; set; }
    /// <summary>
    /// These have no default and stay null unless set.
    /// </summary>
    public string Diaphragm { get; set; }
    public string Pier { get; set; }
    public string Spandrel { get; set; }
}

// A uniform pressure on an area, handed out to the surrounding frames.
public sealed class SapAreaLoad
{
    public string Area { get; set; }
    public string Pattern { get; set; }
    public int Dir { get; set; }                 // area local axes 1..3
    public double Value { get; set; }            // kN/m^2
    /// <summary>
    /// Passed as the dist argument of AreaObjSetLoadUniformToFrame.
    /// </summary>
    public int Dist { get; set; }                // how it is handed to the beams
}

public sealed class SapWarning
{
    public string Subject { get; set; }
    public string Text { get; set; }
}
}
