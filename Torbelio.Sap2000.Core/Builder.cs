using System;
using System.Collections.Generic;

namespace Torbelio.Sap2000
{
    /// <summary>
    /// Builds a SAP2000/ETABS model from an exported Torbelio model.
    /// Every adapter call goes through <see cref="_sap"/>, so the exact same build runs against the real COM object or
    /// any other adapter.
    /// </summary>
    public sealed class Builder
    {
        private readonly ISapAdapter _sap;

        public Builder(ISapAdapter sap) { _sap = sap ?? throw new ArgumentNullException(nameof(sap)); }

        /// Problems found while sending the model — every required call that returned non-zero. Kept apart from
        /// Notes (diagnostics that don't change the result).
        public List<string> Problems { get; } = new List<string>();
        /// Non-fatal observations made while building — optional calls the host rejected or that threw.
        public List<string> Notes { get; } = new List<string>();

        /// Units of the built model: kN-m.
        public const int Units = 6;           //  == eUnits.kN_m_C
        /// The material type number of rebar.
        public const int Rebar = 6;

        /// Check a return code; a non-zero one is recorded as a problem.
        public int Ok(int code, string what)
        {
            // A non-zero code never throws; it is recorded and handed back so the caller can
            // branch on it.
            if (code != 0) Problems.Add($"{what} -> returned {code}");
            return code;
        }

        /// <summary>
        /// An optional call: a non-zero return or an exception is recorded as a note, not a problem, and the build
        /// goes on. Required calls go through <see cref="Ok"/>.
        /// </summary>
        public void Soft(Func<int> call, string what)
        {
            try { var r = call(); if (r != 0) Notes.Add($"{what} -> returned {r} (skipped)"); }
            catch (Exception e) { Notes.Add($"{what} -> {e.GetType().Name}: {e.Message} (skipped)"); }
        }

        // ─────────────────────────────────────────────────────────────────────────────────────────── composite

        /// <summary>The whole model: materials, sections, joints, frames, loads, load cases and combinations.</summary>
        public void Everything(SapExport model)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            // The order matters because each step names what the one before it defined. Sections
            // name materials, tapers name sections, frames name joints and sections, and loads
            // name patterns and frames.
            Start(model);
            Materials(model.Materials);
            Sections(model.Sections);
            Tapers(model.Tapers);
            Joints(model.Joints);
            Frames(model.Frames);
            Loading(model);
            Soft(() => _sap.ViewRefreshView(0, false), "RefreshView");
        }

        // ─────────────────────────────────────────────────────────────────────────────────────────── session

        /// <summary>Blank model in kN-m, our degrees of freedom, and the design-code preferences.</summary>
        public void Start(SapExport model)
        {
            // Release a lock the session may hold on the model; a no-op if it is already free.
            Soft(() => _sap.SetModelIsLocked(false),                  "SetModelIsLocked(false)");
            // The model is unlocked, made fresh in kN-m, and then units are set again for the
            // session. Every length and force sent afterwards is read in these units.
            Ok(_sap.InitializeNewModel(Units), "InitializeNewModel");
            Ok(_sap.FileNewBlank(), "File.NewBlank");
            Ok(_sap.SetPresentUnits(Units), "SetPresentUnits");
            // Any array that is not exactly six long falls back to UX, UZ and RY: the in-plane
            // freedoms of an X-Z frame, and the same F1, F3 and M2 that Reactions compares.
            var dof = model.ActiveDof != null && model.ActiveDof.Length == 6 ? model.ActiveDof
                      : new[] { true, false, true, false, true, false };
            Ok(_sap.SetActiveDof(dof), "SetActiveDOF");
            DesignCodes(model.Options ?? new SapOptions());
        }

        /// <summary>
        /// Push the design-code preferences into the host — only those that are set, and a rejection is only a note.
        /// </summary>
        public void DesignCodes(SapOptions options)
        {
            if (options == null) return;
            if (!string.IsNullOrEmpty(options.SteelCode))    Soft(() => _sap.DesignSteelSetCode(options.SteelCode), "DesignSteel.SetCode");
            if (!string.IsNullOrEmpty(options.ConcreteCode)) Soft(() => _sap.DesignConcreteSetCode(options.ConcreteCode), "DesignConcrete.SetCode");
        }

        // ──────────────────────────────────────────────────────────────────────────────── material / section

        /// Define a set of materials.
        public void Materials(IEnumerable<SapMaterial> rows)
        {
            foreach (var m in rows ?? System.Linq.Enumerable.Empty<SapMaterial>()) Material(m);
        }

        /// <summary>
        /// Define one material and, when strengths are present, the overwrite calls that carry them. Rebar is
        /// uniaxial and takes the rebar overwrite; any other material with a yield strength takes the steel overwrite,
        /// whose rejection is only a note.
        /// </summary>
        public void Material(SapMaterial material)
        {
            string name = material.Name;
            //  A uniaxial (rebar) material carries no Poisson's ratio.
            bool uniaxial = material.Type == Rebar;
            // SetMaterial comes first, because the property calls that follow name a material that
            // must already exist.
            Ok(_sap.PropMaterialSetMaterial(name, material.Type), $"SetMaterial {name}");
            if (uniaxial) Ok(_sap.PropMaterialSetMpUniaxial(name, material.E, material.Alpha), $"SetMPUniaxial {name}");
            else          Ok(_sap.PropMaterialSetMpIsotropic(name, material.E, material.Nu, material.Alpha), $"SetMPIsotropic {name}");
            //  Weight per volume (1) and mass per volume (2) are set separately.
            Ok(_sap.PropMaterialSetWeightAndMass(name, 1, material.WeightPerVolume), $"SetWeightAndMass(weight) {name}");
            Ok(_sap.PropMaterialSetWeightAndMass(name, 2, material.MassPerVolume),   $"SetWeightAndMass(mass) {name}");
            // A null strength reads as 0, and a 0 strength skips its overwrite call entirely.
            double fy = material.Fy ?? 0, fc = material.Fc ?? 0;
            if (fy != 0) {
                // Fu defaults to fy when absent. The expected values are 1.1×, so fy 355 and fu
                // 470 give 390.5 and 517.
                double fu = material.Fu ?? fy;
                if (uniaxial) Ok(_sap.PropMaterialSetORebar(name, fy, fu, 1.1 * fy, 1.1 * fu), $"SetORebar_1 {name}");
                else          Soft(() => _sap.PropMaterialSetOSteel(name, fy, fu, 1.1 * fy, 1.1 * fu), $"SetOSteel_1 {name}");
            }
            if (fc != 0) { Ok(_sap.PropMaterialSetOConcrete(name, fc), $"SetOConcrete_1 {name}"); }
        }

        /// Set a group of sections.
        public void Sections(IEnumerable<SapSection> rows)
        {
            foreach (var s in rows ?? System.Linq.Enumerable.Empty<SapSection>()) Section(s);
        }

        /// <summary>Define a section from its shape name and dimensions (mm, sent in m); a rebar block is applied on top when present.</summary>
        public void Section(SapSection section)
        {
            string name = section.Name, mat = section.Material;
            string what = $"section {name}";
            var d = section.Dims ?? new SapShapeDims();
            // Dimensions arrive in mm and are sent in m: 400 becomes 0.4.
            double t3 = d.T3 / 1000, t2 = d.T2 / 1000;
            double tf = (d.Tf ?? 0) / 1000, tw = (d.Tw ?? 0) / 1000;
            // A bottom width or flange that is null or 0 falls back to the top one, which gives a
            // symmetric section.
            double t2b = (d.T2b == null || d.T2b == 0 ? d.T2 : d.T2b.Value) / 1000;
            double tfb = (d.Tfb == null || d.Tfb == 0 ? (d.Tf ?? 0) : d.Tfb.Value) / 1000;
            switch (section.Shape) {
                case "I":         Ok(_sap.PropFrameSetISection(name, mat, t3, t2, tf, tw, t2b, tfb), what); break;
                case "rectangle": Ok(_sap.PropFrameSetRectangle(name, mat, t3, t2), what); break;
                case "circle":    Ok(_sap.PropFrameSetCircle(name, mat, t3), what); break;
                case "box":       Ok(_sap.PropFrameSetTube(name, mat, t3, t2, tf, tw), what); break;
                case "pipe":      Ok(_sap.PropFrameSetPipe(name, mat, t3, tw), what); break;
                case "channel":   Ok(_sap.PropFrameSetChannel(name, mat, t3, t2, tf, tw), what); break;
                case "angle":     Ok(_sap.PropFrameSetAngle(name, mat, t3, t2, tf, tw), what); break;
                case "tee":       Ok(_sap.PropFrameSetTee(name, mat, t3, t2, tf, tw), what); break;
                // Any other shape name, null included, becomes a general section built from its
                // properties.
                default:          Ok(_sap.PropFrameSetGeneral(name, mat, t3, t2, section.Props ?? new SapSectionProps()), what); break;
            }
            // Rebar is set by section name, so it can only go on after the section exists.
            if (section.Rebar != null) SectionBars(section);
        }

        /// <summary>Rebar layout for a section — beam (top/bottom cover) or column (perimeter bars plus ties).</summary>
        private void SectionBars(SapSection section)
        {
            var rebar = section.Rebar;
            string sec = section.Name, rmat = rebar.Material ?? "";
            // Any design value other than "column" gets the beam layout.
            bool column = rebar.Design == "column";
            if (column) {
                string bar = BarNamed(rebar.Bar), tie = BarNamed(rebar.Tie);
                Ok(_sap.PropFrameSetRebarColumn(sec, rmat, rmat, 1, 1, rebar.Cover, 0,
                      rebar.Bars3, rebar.Bars2, bar, tie, rebar.TieSpacing, rebar.Legs2, rebar.Legs3, true), $"SetRebarColumn {sec}");
            } else {
                // The beam layout uses one cover for both top and bottom.
                Ok(_sap.PropFrameSetRebarBeam(sec, rmat, rmat, rebar.Cover, rebar.Cover, 0, 0, 0, 0), $"SetRebarBeam {sec}");
            }
        }

        /// The host's own name for a round bar this size, when an ETABS adapter can tell it. Otherwise the name is
        /// "<mm>d", defined with its area and diameter when the host doesn't have it yet.
        private string BarNamed(double mm)
        {
            var etabs = _sap as IEtabsAdapter;
            if (etabs != null) {
                string named = null;
                // If the ETABS lookup throws or returns empty, the generic name is used instead.
                try { named = etabs.RebarNamed(mm); } catch { named = null; }
                if (!string.IsNullOrEmpty(named)) return named;
            }
            // Math.Round rounds halves to even, so 16.4 gives "16d", 12.5 gives "12d" and 16.5
            // gives "16d". The area and diameter still use the unrounded mm.
            string name = ((int)Math.Round(mm)).ToString(System.Globalization.CultureInfo.InvariantCulture) + "d";
            int have;
            // A non-zero return means the bar is not defined yet. A lookup that throws is treated
            // the same way, so the bar gets defined.
            try { have = _sap.PropRebarGetRebarProps(name); } catch { have = 1; }
            // Round-bar area is πd²/4: a 16 mm bar is 0.016 m across and has an area of 2.011e-4
            // m².
            if (have != 0) { double d = mm / 1000; Soft(() => _sap.PropRebarSetProp(name, Math.PI * d * d / 4, d), $"PropRebar.SetProp {name}"); }
            return name;
        }

        // ───────────────────────────────────────────────────────────────────────────────────────── non-prismatic

        /// Define a set of tapered (non-prismatic) sections.
        public void Tapers(IEnumerable<SapTaper> rows)
        {
            foreach (var t in rows ?? System.Linq.Enumerable.Empty<SapTaper>()) Taper(t);
        }

        /// Define a tapered section between two existing end sections.
        public void Taper(SapTaper taper)
        {
            // A taper the host refuses is recorded only as a note.
            Soft(() => _sap.PropFrameSetNonPrismatic(taper.Name, taper.Start, taper.End, taper.Ei33, taper.Ei22), $"SetNonPrismatic {taper.Name}");
        }

        // ──────────────────────────────────────────────────────────────────────────────────────────────── joints

        /// <summary>Define a set of joints.</summary>
        public void Joints(IEnumerable<SapJoint> rows)
        {
            // The joints are copied into a list because they are read twice: once for the levels
            // and once to place them.
            var list = new List<SapJoint>(rows ?? System.Linq.Enumerable.Empty<SapJoint>());
            //  Stories first, for all joint elevations at once, before any joint is placed.
            Levels(System.Linq.Enumerable.Select(list, j => j.Z));
            foreach (var j in list) Joint(j);
        }

        /// The model's story levels — once, before any joint exists. Only an ETABS adapter has stories; on any other
        /// host this does nothing.
        public void Levels(IEnumerable<double> elevations)
        {
            var etabs = _sap as IEtabsAdapter;
            if (etabs == null) return;
            var elev = new List<double>(elevations);
            // With no joints, no stories are asked for.
            if (elev.Count == 0) return;
            int r = etabs.EnsureStories(elev);
            //  The problem line names the adapter's own explanation when it has one.
            Ok(r, string.IsNullOrEmpty(etabs.StoryProblem) ? "Story.SetStories_2" : $"Stories: {etabs.StoryProblem}");
        }

        /// Define one joint, its restraints, and its springs.
        public void Joint(SapJoint joint)
        {
            string name = joint.Name;
            Ok(_sap.PointObjAddCartesian(joint.X, joint.Y, joint.Z, name, "GLOBAL"), $"AddCartesian {name}");
            // Restraint is sent only when at least one freedom is fixed. A null or all-false array
            // sends nothing.
            if (joint.Restraint != null && System.Linq.Enumerable.Any(joint.Restraint, v => v))
                Ok(_sap.PointObjSetRestraint(name, joint.Restraint), $"SetRestraint {name}");
            if (joint.Springs != null && joint.Springs.Length > 0)
                Ok(_sap.PointObjSetSpring(name, joint.Springs), $"SetSpring {name}");
        }

        // ─────────────────────────────────────────────────────────────────────────────────────────────────── frames

        /// Define a set of frames.
        public void Frames(IEnumerable<SapFrame> rows)
        {
            foreach (var f in rows ?? System.Linq.Enumerable.Empty<SapFrame>()) Frame(f);
        }

        /// <summary>Define one frame, its orientation, releases, fixities, length offsets, and output stations.</summary>
        public void Frame(SapFrame frame)
        {
            string name = frame.Name;
            // The frame is added between joints by name, so its joints must already exist.
            Ok(_sap.FrameObjAddByPoint(frame.I, frame.J, frame.Section, name), $"AddByPoint {name}");
            // An angle of 0 is not sent.
            if (frame.Angle != 0) Ok(_sap.FrameObjSetLocalAxes(name, frame.Angle), $"SetLocalAxes {name}");
            // Missing release or fixity arrays stand for six unreleased ends with zero fixity.
            // Releases are sent only when some value is set.
            var ri = frame.ReleaseI ?? new bool[6]; var rj = frame.ReleaseJ ?? new bool[6];
            var fi = frame.FixityI ?? new double[6]; var fj = frame.FixityJ ?? new double[6];
            if (System.Linq.Enumerable.Any(ri, v => v) || System.Linq.Enumerable.Any(rj, v => v) || System.Linq.Enumerable.Any(fi, v => v != 0) || System.Linq.Enumerable.Any(fj, v => v != 0))
                Ok(_sap.FrameObjSetReleases(name, ri, rj, fi, fj), $"SetReleases {name}");
            //  End offsets only when present; a rigid-zone factor of 0 is sent as 1.
            if (frame.OffsetI != 0 || frame.OffsetJ != 0)
                Ok(_sap.FrameObjSetEndLengthOffset(name, false, frame.OffsetI, frame.OffsetJ, frame.Rigid == 0 ? 1 : frame.Rigid), $"SetEndLengthOffset {name}");
            //  Output stations by maximum segment size, so the host has stations to report results at.
            Ok(_sap.FrameObjSetOutputStations(name, 1, frame.StationSize, 0, false, false), $"SetOutputStations {name}");
            //  Stiffness modifiers (m1..m8: axial, shear2, shear3, torsion, bending2, bending3, mass, weight).
            if (frame.Modifiers != null && System.Linq.Enumerable.Any(frame.Modifiers, v => v != 1))
                Ok(_sap.FrameObjSetModifiers(name, frame.Modifiers), $"SetModifiers {name}");
        }

        // ────────────────────────────────────────────────────────────────────────────────────────────────── loading

        /// Define the load patterns, cases, combinations, and the loads on joints and frames.
        public void Loading(SapExport model)
        {
            // Names are compared ordinally, case included: declaring "Dead" does not spare a stock
            // "DEAD".
            var patterns = new HashSet<string>(StringComparer.Ordinal);
            // The export's own patterns are added before any stock pattern is removed.
            foreach (var p in model.Patterns ?? new List<SapPattern>()) { Pattern(p); patterns.Add(p.Name); }
            //  A blank model ships default patterns the export may not declare; those are removed. On ETABS a pattern
            //  that won't go on its own takes its stock load case of the same name with it before it is tried again.
            {
                string[] stock = _sap is IEtabsAdapter ? new[] { "Dead", "Live" } : new[] { "DEAD" };
                foreach (var pattern in stock)
                {
                    if (patterns.Contains(pattern)) continue;
                    if (_sap is IEtabsAdapter) {
                        // On ETABS, a first delete that succeeds ends the matter. Only a refusal
                        // leads on to deleting the same-named case and retrying, and only the
                        // retry is recorded.
                        if (_sap.LoadPatternsDelete(pattern) == 0) continue;
                        Soft(() => _sap.LoadCasesDelete(pattern), $"LoadCases.Delete {pattern}");
                    }
                    Soft(() => _sap.LoadPatternsDelete(pattern), $"LoadPatterns.Delete {pattern}");
                }
            }
            // Cases come after patterns and before combos, and the loads come last, because each
            // one names what the earlier steps defined.
            foreach (var c in model.Cases ?? new List<SapCase>()) Case(c);
            foreach (var c in model.Combos ?? new List<SapCombo>()) Combo(c);
            foreach (var l in model.JointLoads ?? new List<SapJointLoad>()) JointLoad(l);
            foreach (var l in model.JointDispl ?? new List<SapJointDispl>()) JointDispl(l);
            foreach (var l in model.Distributed ?? new List<SapFrameDistributed>()) Distributed(l);
            foreach (var l in model.PointLoads ?? new List<SapFramePoint>()) PointLoad(l);
        }

        /// Register one load pattern with the host.
        public void Pattern(SapPattern pattern)
        {
            Ok(_sap.LoadPatternsAdd(pattern.Name, pattern.Type, pattern.SelfWeight, false), $"LoadPatterns.Add {pattern.Name}");
        }

        /// Define one static linear load case and its loads.
        public void Case(SapCase loadCase)
        {
            Ok(_sap.StaticLinearSetCase(loadCase.Name), $"SetCase {loadCase.Name}");
            var loads = loadCase.Loads ?? new List<SapCaseLoad>();
            // A case with no loads gets no SetLoads call.
            if (loads.Count > 0)
                Ok(_sap.StaticLinearSetLoads(loadCase.Name, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(loads, l => l.Pattern)),
                      System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(loads, l => l.Sf))), $"SetLoads {loadCase.Name}");
        }

        /// <summary>Static nonlinear load case with P-Delta geometric nonlinearity, and its loads.</summary>
        public void PDeltaCase(SapCase loadCase)
        {
            Ok(_sap.StaticNonlinearSetCase(loadCase.Name), $"StaticNonlinear.SetCase {loadCase.Name}");
            Ok(_sap.StaticNonlinearSetGeometricNonlinearity(loadCase.Name, 1 /* eCaseNonlinGeomType_PDelta */), $"SetGeometricNonlinearity {loadCase.Name}");
            var loads = loadCase.Loads ?? new List<SapCaseLoad>();
            if (loads.Count > 0)
                Ok(_sap.StaticNonlinearSetLoads(loadCase.Name, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(loads, l => l.Pattern)),
                      System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(loads, l => l.Sf))), $"StaticNonlinear.SetLoads {loadCase.Name}");
        }

        /// Define a drift case and anchor it to the initial case's end state.
        public void DriftCase(SapCase loadCase, string initialCase)
        {
            Case(loadCase);
            // A null initial case is sent as "".
            Ok(_sap.StaticLinearSetInitialCase(loadCase.Name, initialCase ?? ""), $"SetInitialCase {loadCase.Name} <- {initialCase}");
        }

        /// <summary>Combination with its terms, each a load case or another combination.</summary>
        public void Combo(SapCombo combo)
        {
            Ok(_sap.RespComboAdd(combo.Name, combo.Type), $"RespCombo.Add {combo.Name}");
            foreach (var t in combo.Terms ?? new List<SapComboTerm>())
                Ok(_sap.RespComboSetCaseList(combo.Name, t.Combo ? 1 : 0, t.Name, t.Sf), $"SetCaseList {combo.Name} <- {t.Name}");
        }

        /// Assign joint force to a pattern at a point.
        public void JointLoad(SapJointLoad load)
        {
            Ok(_sap.PointObjSetLoadForce(load.Joint, load.Pattern, load.Values, true, "GLOBAL"), $"SetLoadForce {load.Joint}/{load.Pattern}");
        }

        /// Assign a prescribed joint displacement to a pattern at a point.
        public void JointDispl(SapJointDispl load)
        {
            Ok(_sap.PointObjSetLoadDispl(load.Joint, load.Pattern, load.Values, true, "GLOBAL"), $"SetLoadDispl {load.Joint}/{load.Pattern}");
        }

        /// Assign a uniform distributed frame load (kN/m) over the whole length, in its global direction.
        public void Distributed(SapFrameDistributed load)
        {
            // Relative distances from 0 to 1, with the same value at both ends, make the load
            // uniform over the whole length.
            Ok(_sap.FrameObjSetLoadDistributed(load.Frame, load.Pattern, 1 /*Force*/, load.Dir, 0.0, 1.0, load.Value, load.Value, "GLOBAL", true, false), $"SetLoadDistributed {load.Frame}/{load.Pattern}");
        }

        /// Add an area ("shell") object by its points.
        public void Area(SapArea area)
        {
            // An empty property is sent as "None", and null points are sent as an empty list.
            Ok(_sap.AreaObjAddByPoint(area.Points ?? new string[0], area.Name, string.IsNullOrEmpty(area.Property) ? "None" : area.Property), $"AreaObj.AddByPoint {area.Name}");
        }

        /// Assign a uniform area load (kN/m²) distributed to the frames, in its direction.
        public void AreaLoad(SapAreaLoad load)
        {
            // A Dist of 1 is sent as 1; any other value, 0 included, is sent as 2.
            Ok(_sap.AreaObjSetLoadUniformToFrame(load.Area, load.Pattern, load.Value, load.Dir, load.Dist == 1 ? 1 : 2),
              $"SetLoadUniformToFrame {load.Area}/{load.Pattern}");
        }

        /// Assign a concentrated frame load (kN) in its global direction at a relative distance.
        public void PointLoad(SapFramePoint load)
        {
            Ok(_sap.FrameObjSetLoadPoint(load.Frame, load.Pattern, 1 /*Force*/, load.Dir, load.Dist, load.Value, "GLOBAL", true, false), $"SetLoadPoint {load.Frame}/{load.Pattern}");
        }

        // ─────────────────────────────────────────────────────────────────────────────────────────── run / compare

        /// <summary>save the session (to the path given, else a temp file) and run — returns the path actually used</summary>
        public string RunAnalysis(string savePath, string title)
        {
            //  The temp file's extension tracks the host.
            string path = !string.IsNullOrWhiteSpace(savePath) ? savePath
                : System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"{(string.IsNullOrWhiteSpace(title) ? "torbelio" : title)}{HostInfo.Of(_sap).Extension}");
            // Saving comes before running. The path is returned even when either call returns
            // non-zero, which then shows only as a problem.
            Ok(_sap.FileSave(path), "File.Save");
            Ok(_sap.AnalyzeRunAnalysis(), "RunAnalysis");
            return path;
        }

        /// <summary>reaction of each checked joint under the checked case or combo, against ours</summary>
        public List<Comparison> Reactions(SapCheck check)
        {
            // Everything is deselected first, so only the checked case or combo is read back.
            Ok(_sap.ResultsSetupDeselectAllCasesAndCombos(), "DeselectAllCasesAndCombos");
            if (check.Combo) Ok(_sap.ResultsSetupSetComboSelectedForOutput(check.Name), "SetComboSelectedForOutput");
            else             Ok(_sap.ResultsSetupSetCaseSelectedForOutput(check.Name), "SetCaseSelectedForOutput");

            var rows = new List<Comparison>();
            foreach (var r in check.Reactions ?? new List<SapReaction>()) {
                string joint = r.Joint;
                JointReact res = _sap.ResultsJointReact(joint);
                // A joint with no results is listed with Found false and no Diff.
                if (res == null || res.NumberResults <= 0) { rows.Add(new Comparison { Joint = joint, Found = false }); continue; }
                Forces sap = new Forces
                {
                    F1 = Mean(res.F1, res.NumberResults),
                    F3 = Mean(res.F3, res.NumberResults),
                    M2 = Mean(res.M2, res.NumberResults),
                };
                Forces torbelio = new Forces { F1 = r.F1, F3 = r.F3, M2 = r.M2 };
                //  normalise by the larger magnitude (or 1 kN / 1 kN·m), so a joint carrying little of one force isn't
                //  flagged on that ratio
                double diff = 0;
                diff = Math.Max(diff, Relative(sap.F1, torbelio.F1));
                diff = Math.Max(diff, Relative(sap.F3, torbelio.F3));
                diff = Math.Max(diff, Relative(sap.M2, torbelio.M2));
                rows.Add(new Comparison { Joint = joint, Found = true, Sap = sap, Torbelio = torbelio, Diff = diff });
            }
            return rows;
        }

        /// Mean of the first <paramref name="count"/> result values of a joint force.
        private static double Mean(double[] values, int count)
        {
            if (values == null || values.Length == 0 || count <= 0) return 0;
            // A count larger than the array is clipped to the array's length. For example, two
            // results of 10 and 14 kN average to 12.
            int n = Math.Min(count, values.Length);
            double sum = 0;
            for (int i = 0; i < n; i++) sum += values[i];
            return sum / n;
        }

        /// <summary>Relative difference of two force magnitudes, normalised by the larger of them.</summary>
        private static double Relative(double a, double b)
        {
            // The floor of 1 keeps small forces from inflating the ratio. 100 against 98 gives
            // 0.02, but 0.2 against 0.5 gives 0.3 rather than 0.6.
            double scale = Math.Max(Math.Max(Math.Abs(a), Math.Abs(b)), 1.0);
            return Math.Abs(a - b) / scale;
        }

        /// <summary>Joint / frame counts of a built model, for the reply to the UI.</summary>
        public static Dictionary<string, int> Counts(SapExport model)
        {
            // A null list counts as 0.
            return new Dictionary<string, int> {
                ["joints"] = model.Joints?.Count ?? 0,
                ["frames"] = model.Frames?.Count ?? 0,
                ["sections"] = model.Sections?.Count ?? 0,
                ["patterns"] = model.Patterns?.Count ?? 0,
                ["combos"] = model.Combos?.Count ?? 0,
            };
        }
    }
}
