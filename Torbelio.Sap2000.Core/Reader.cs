using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torbelio.Sap2000
{
/// <summary>
/// Reads a running model through ISapAdapter into a SapSnapshot. Most failed host calls become
/// Problems or empty, zero or null values, but an exception from a call Walk makes directly ends
/// the read.
/// </summary>
public static class Reader
{
    // The kN_m_C unit code: kN, metres, degrees Celsius.
    private const int KnMeterC = 6;
    public const int MaxJoints = 600;
    public const int MaxFrames = 1200;
    public const int MaxCombos = 500;

    // 5 is a seismic load pattern.
    private const int Quake = 5;

    /// <summary>
    /// Switches the model to kN_m_C for the read. The restore sits in the finally block so that a
    /// read that throws still gets the model's units back.
    /// </summary>
    public static SapSnapshot Run(ISapAdapter sap)
    {
        if(sap == null) throw new ArgumentNullException("sap");

        var before = 0;
        // A units answer of 0, or one that throws, counts as unknown: the units are then neither
        // changed nor restored.
        try { before = sap.GetPresentUnits(); } catch { before = 0; }
        if(before != 0) sap.SetPresentUnits(KnMeterC);

        // Every host's API is the same ISapAdapter surface, so asking a
        // running CSI program who it is is the way the report says the right
        // product: on CSiBridge it has to say so rather than call it SAP2000.
        var snapshot = new SapSnapshot { Program = HostInfo.Of(sap).Name };

        try
        {
            Walk(sap, snapshot, before == 0);
            // ETABS keeps wall, slab, and core objects that SAP2000 does not
            // have; a host that is not ETABS skips this.
            var etabs = sap as IEtabsAdapter;
            if(etabs != null) EtabsReader.Walk(etabs, snapshot);
        }
        finally
        {
            // Nothing is restored when the model was already in kN_m_C, since the switch changed
            // nothing.
            if(before != 0 && before != KnMeterC) Quietly(() => sap.SetPresentUnits(before));
        }
        return snapshot;
    }

    private static void Walk(ISapAdapter sap, SapSnapshot snapshot, bool unitsUnknown)
    {
        var host = HostInfo.Of(sap).Name;
        // A kN_m_C answer for a model the engineer has set to anything else is
        // a wrong number, so when the program will not say which units the
        // numbers below are in, the report says that rather than leaving kN
        // stated as fact.
        if(unitsUnknown) snapshot.Problems.Add("This " + host + " would not say which units the model is in, so the numbers below are in whatever units it is showing rather than in kN and metres.");

        snapshot.Filename = Text(() => sap.GetModelFilename());
        var dof = sap.AnalyzeGetActiveDof();
        // Active degrees of freedom stay unset unless the host answers with code 0.
        if(dof.ReturnCode == 0) snapshot.ActiveDof = dof.Values;

        var joints = sap.PointObjGetNameList();
        var frames = sap.FrameObjGetNameList();
        if(joints.ReturnCode != 0) snapshot.Problems.Add(host + " would not list the joints.");
        if(frames.ReturnCode != 0) snapshot.Problems.Add(host + " would not list the members.");
        // Counts are taken even when listing failed and before the size check, so a truncated
        // snapshot still carries them.
        snapshot.JointCount = joints.Names.Length;
        snapshot.FrameCount = frames.Names.Length;

        snapshot.Sections = List(sap.PropFrameGetNameList());
        snapshot.Materials = List(sap.PropMaterialGetNameList());
        snapshot.Cases = List(sap.LoadCasesGetNameList());
        snapshot.Combos = List(sap.RespComboGetNameList());
        ComboTerms(sap, snapshot);

        foreach(var name in List(sap.LoadPatternsGetNameList()))
        {
            // Number gives 0.0 when the host fails, so an unanswered pattern gets type 0 and no
            // seismic entry; only a rounded type of 5 asks for a coefficient.
            var typeNumber = Number(() => sap.LoadPatternsGetLoadType(name));
            var selfWeight = Number(() => sap.LoadPatternsGetSelfWtMultiplier(name));
            snapshot.Patterns.Add(new SnapPattern
                {
                    Name = name, Type = (int) Math.Round(typeNumber), SelfWeight = selfWeight,
                    Seismic = (int) Math.Round(typeNumber) == Quake ? Seismic(sap, name) : null
                });
        }
        // A host that throws here leaves Diaphragms as it was.
        try { snapshot.Diaphragms = List(sap.ConstraintDefGetSpecialRigidDiaphragmList()); } catch { }

        // A model too large to describe keeps only its headline counts and
        // lists, and is marked as truncated.
        if(snapshot.JointCount > MaxJoints || snapshot.FrameCount > MaxFrames)
        {
            snapshot.Truncated = true;
            return;
        }

        foreach(var name in joints.Names)
        {
            if(string.IsNullOrEmpty(name)) continue;
            var xyz = sap.PointObjGetCoordCartesian(name);
            // A joint without coordinates is skipped whole, loads included.
            if(xyz.ReturnCode != 0) { snapshot.Problems.Add("Joint «" + name + "» would not give its coordinates."); continue; }
            var joint = new SnapJoint { Name = name, X = xyz.X, Y = xyz.Y, Z = xyz.Z };
            var restraint = sap.PointObjGetRestraint(name);
            // An all-free joint leaves Restraint unset, so only supported joints carry one.
            if(restraint.ReturnCode == 0 && Any(restraint.Values)) joint.Restraint = restraint.Values;
            snapshot.Joints.Add(joint);
            Loads(sap, snapshot, name);
        }
        foreach(var name in frames.Names)
        {
            if(string.IsNullOrEmpty(name)) continue;
            var ends = sap.FrameObjGetPoints(name);
            if(ends.ReturnCode != 0) { snapshot.Problems.Add("Member «" + name + "» would not give its ends."); continue; }
            var section = sap.FrameObjGetSection(name);
            // A section the host will not give becomes an empty string rather than dropping the
            // member.
            var frame = new SnapFrame
                {
                    Name = name, I = ends.I, J = ends.J,
                    Section = section.ReturnCode == 0 ? section.Value : ""
                };
            // End releases and modifiers are what turn a frame into a
            // pin-ended column or a cracked beam, so the report has to say
            // they are there.
            try
            {
                // Kept only when at least one end has a release; a host that throws leaves the
                // member without any.
                var releases = sap.FrameObjGetReleases(name);
                if(releases.ReturnCode == 0 && (Any(releases.I) || Any(releases.J)))
                { frame.ReleaseI = releases.I; frame.ReleaseJ = releases.J; }
            }
            catch { }
            try
            {
                var modifiers = sap.FrameObjGetModifiers(name);
                // Kept only as a full set of eight, and only when one differs from 1 by more than
                // 1e-9; eight values of 1.0 leave Modifiers unset.
                if(modifiers.ReturnCode == 0 && modifiers.Values.Length == 8
                   && Array.Exists(modifiers.Values, value => Math.Abs(value - 1.0) > 1e-9))
                    frame.Modifiers = modifiers.Values;
            }
            catch { }
            snapshot.Frames.Add(frame);
            Distributed(sap, snapshot, name);
        }
        // Reached only below the size limits, because the early return skips it.
        Areas(sap, snapshot);
    }

    // Area objects are the slabs: the corner joints, the property that gave
    // the slab its thickness, and the uniform loads handed to the frames.
    private static void Areas(ISapAdapter sap, SapSnapshot snapshot)
    {
        SapNameList names;
        // A host that throws here is treated like one that cannot list.
        try { names = sap.AreaObjGetNameList(); } catch { return; }
        // A host that cannot list area objects is treated as having none.
        if(names == null || names.ReturnCode != 0) return;
        // Areas share the MaxFrames cap: 1201 area objects leave all of them out, with a problem
        // noted.
        if(names.Names.Length > MaxFrames)
        { snapshot.Problems.Add("The model has " + names.Names.Length + " area objects, more than can be described; they are left out."); return; }

        foreach(var name in names.Names)
        {
            if(string.IsNullOrEmpty(name)) continue;
            try
            {
                var points = sap.AreaObjGetPoints(name);
                // An area that gives no corners is dropped without being named in Problems.
                if(points.ReturnCode != 0) continue;
                var property = sap.AreaObjGetProperty(name);
                snapshot.Areas.Add(new SapArea
                    {
                        Name = name, Points = points.Names, Property = property.ReturnCode == 0 ? property.Value : ""
                    });
                // The area is already added, so one whose loads fail is still described.
                var loads = sap.AreaObjGetLoadUniformToFrame(name);
                if(loads.ReturnCode != 0) continue;
                // The Pattern array sets the count; a shorter Dir, Value or Dist array reads 0
                // past its end.
                for(var t = 0; t < loads.Pattern.Length; t++)
                    snapshot.AreaLoads.Add(new SapAreaLoad
                        {
                            Area = name, Pattern = loads.Pattern[t] ?? "", Dir = At(loads.Dir, t), Value = At(loads.Value, t), Dist = At(loads.Dist, t)
                        });
            }
            catch { }
        }
    }

    // A combination's value at a load case is what lets a beam be checked
    // under 1.35 DL + 1.5 LL rather than under the DL and LL on their own.
    private static void ComboTerms(ISapAdapter sap, SapSnapshot snapshot)
    {
        // A model with too many combinations is left out whole. A
        // combination whose terms a host cannot give is left out on its own
        // and named in the problems.
        if(snapshot.Combos.Count > MaxCombos) return;
        var missing = new List<string>();
        foreach(var name in snapshot.Combos)
        {
            try
            {
                var terms = sap.RespComboGetCaseList(name);
                if(terms == null || terms.ReturnCode != 0) { missing.Add(name); continue; }
                var combo = new SnapCombo
                    {
                        Name = name,
                        Type = (int) Math.Round(Number(() => sap.RespComboGetType(name)))
                    };
                // Stops at the shorter of the name and factor arrays, so an unmatched name is
                // dropped.
                for(var t = 0; t < terms.Names.Length && t < terms.Sf.Length; t++)
                    combo.Terms.Add(new SapComboTerm
                        {
                            Name = terms.Names[t] ?? "",
                            Sf = terms.Sf[t],
                            // A combination built inside a combination is not
                            // a load the check can scale out by hand.
                            Combo = terms.IsCombo != null && t < terms.IsCombo.Length && terms.IsCombo[t]
                        });
                snapshot.ComboTerms.Add(combo);
            }
            catch { missing.Add(name); }
        }
        if(missing.Count > 0)
            snapshot.Problems.Add(HostInfo.Of(sap).Name + " would not say what these combinations contain: " + string.Join(", ", missing) + ".");
    }

    // A seismic pattern's user coefficient, or nothing when the host will not
    // give one.
    private static SnapSeismic Seismic(ISapAdapter sap, string pattern)
    {
        try
        {
            var coefficient = sap.AutoSeismicGetUserCoefficient(pattern);
            if(coefficient == null || coefficient.ReturnCode != 0) return null;
            return new SnapSeismic { Dir = coefficient.Dir, Ecc = coefficient.Ecc, C = coefficient.C, K = coefficient.K };
        }
        catch { return null; }
    }

    private static void Loads(ISapAdapter sap, SapSnapshot snapshot, string joint)
    {
        var forces = sap.PointObjGetLoadForce(joint);
        if(forces.ReturnCode != 0) return;
        // Count sets how many loads there are; a short array reads 0 or an empty string past its
        // end. Values keep the order F1, F2, F3, M1, M2, M3.
        for(var t = 0; t < forces.Count; t++)
            snapshot.JointLoads.Add(new SnapJointLoad
                {
                    Joint = joint, Pattern = At(forces.Pattern, t), Csys = At(forces.Csys, t),
                    Values = new[] { At(forces.F1, t), At(forces.F2, t), At(forces.F3, t),
                                     At(forces.M1, t), At(forces.M2, t), At(forces.M3, t) }
                });
    }

    private static void Distributed(ISapAdapter sap, SapSnapshot snapshot, string frame)
    {
        var loads = sap.FrameObjGetLoadDistributed(frame);
        if(loads.ReturnCode != 0) return;
        // Count sets how many loads there are, with short arrays padded by At as for joint loads.
        for(var t = 0; t < loads.Count; t++)
            snapshot.Distributed.Add(new SnapDistributed
                {
                    Frame = frame, Pattern = At(loads.Pattern, t), Type = At(loads.Type, t), Csys = At(loads.Csys, t),
                    Dir = At(loads.Dir, t), Start = At(loads.Rd1, t), End = At(loads.Rd2, t),
                    StartValue = At(loads.Val1, t), EndValue = At(loads.Val2, t)
                });
    }

    /// <summary>
    /// A null array or an index past the end gives 0 or an empty string, so short host arrays
    /// cannot throw here.
    /// </summary>
    private static double At(double[] values, int i) { return values != null && i < values.Length ? values[i] : 0.0; }
    private static int At(int[] values, int i) { return values != null && i < values.Length ? values[i] : 0; }
    private static string At(string[] values, int i) { return values != null && i < values.Length ? values[i] ?? "" : ""; }

    /// <summary>
    /// Null and empty names are dropped, and a null list gives an empty one.
    /// </summary>
    private static List<string> List(SapNameList names)
    {
        var list = new List<string>();
        if(names?.Names == null) return list;
        foreach(var name in names.Names) if(!string.IsNullOrEmpty(name)) list.Add(name);
        return list;
    }
    private static bool Any(bool[] values)
    {
        if(values == null) return false;
        foreach(var v in values) if(v) return true;
        return false;
    }
    private static string Text(Func<string> read) { try { return read() ?? ""; } catch { return ""; } }
    /// <summary>
    /// A throw and a null answer both give 0.0, so a failed read looks like a real zero.
    /// </summary>
    private static double Number(Func<SapNumber> read) { try { return read()?.Value ?? 0.0; } catch { return 0.0; } }
    private static void Quietly(Action work) { try { work(); } catch { } }
}
}
