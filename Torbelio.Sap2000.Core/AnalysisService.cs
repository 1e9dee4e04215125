/*
 * Runs an analysis through an ISapAdapter and collects everything it can read back into one
 * SapResults. Run switches the present units to kN · m · C when they can be read, optionally saves
 * and analyses, then reads case status, modal tables, reactions, joint results and frame force
 * envelopes, then the steel and concrete design checks and the ETABS tables when asked. The
 * program's output selection is shared state: Read first selects all cases and combos, then
 * reselects without the modal cases, and that selection is still in force when the design and
 * ETABS steps run. Non-zero return codes become messages in Problems or leave a table empty, and
 * the original units are put back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Torbelio.Sap2000
{
    /// <summary>
    /// Runs a SAP2000 model's analysis and reads the results back.
    /// </summary>
    /// <remarks>
    /// A figure that cannot be read is simply not in the result, and a refusal by the
    /// program is reported as a message in <see cref="SapResults.Problems"/>.
    /// </remarks>
    public static class AnalysisService
    {
        /// <summary>kN · m · C — the units every value crosses the seam in, whatever the
        /// model was drawn in.</summary>
        private const int KnMeterC = 6;

        /// <summary>
        /// Passed as the name argument to each result and design-summary call below that takes one.
        /// </summary>
        private const string All = "ALL";

        /// <summary>Run the analysis and read the outputs.</summary>
        /// <param name="sap">The open SAP2000 application.</param>
        /// <param name="request">What to run and what to read (a null request uses the
        /// defaults).</param>
        /// <exception cref="ArgumentNullException"><paramref name="sap"/> is null.</exception>
        public static SapResults Run(ISapAdapter sap, AnalyzeRequest request)
        {
            if (sap == null) throw new ArgumentNullException("sap");
            request = request ?? new AnalyzeRequest();

            var clock = Stopwatch.StartNew();
            var results = new SapResults();

            // Everything below is in kN · m · C, whatever the drawing was drawn in.
            int units = 0;
            // A failure to read the units leaves 0, which is treated as unknown: the units are
            // then neither switched nor restored.
            try { units = sap.GetPresentUnits(); } catch { units = 0; }
            // Restoring is needed only when the units were known and different; for example, units
            // 4 are switched to 6 and set back to 4 at the end, while units already at 6 are left
            // alone.
            bool restoreUnits = units != 0 && units != KnMeterC;
            if (units != 0) Quietly(() => sap.SetPresentUnits(KnMeterC));

            // The host name prefixes every message added to Problems.
            string host = HostInfo.Of(sap).Name;
            try
            {
                HashSet<string> modal;
                // Without Run, only results already held by the program are read.
                if (request.Run)
                {
                    // Save first; an empty target leaves the model as it is.
                    string target = SaveTo.For(sap, null);
                    if (target.Length > 0)
                    {
                        // Only a zero return code records SavedTo; a refused save becomes a
                        // message, but the analysis is still attempted.
                        int saved = sap.FileSave(target);
                        if (saved == 0) results.SavedTo = target;
                        else results.Problems.Add(host + " would not save the model to " + target
                                                  + " (code " + saved + ").");
                    }

                    // Ran is true only for a zero code, and the attempt is made even when the save
                    // failed.
                    int code = sap.AnalyzeRunAnalysis();
                    results.Ran = code == 0;
                    if (code != 0)
                        results.Problems.Add(host + " would not run the analysis (code " + code + "). "
                                             + "It only analyses a model that has been saved to a file — "
                                             + "save it once, then ask again.");
                }

                Status(sap, results);
                // The modal case names are kept so the ETABS reader can tell them apart.
                modal = Read(sap, results, request.Read);
                // The design steps run after Read and so use the selection Read left behind, with
                // modal cases excluded when there were any.
                if (request.Design) Design(sap, results);
                if (request.Concrete) DesignConcrete(sap, results);

                // ETABS' own tables, read when stories or piers are asked for.
                var etabs = sap as IEtabsAdapter;
                // A null Read list lets Read take every part, but the ETABS tables still need
                // "stories" or "piers" named explicitly.
                if (etabs != null && request.Read != null
                    && (request.Read.Contains("stories") || request.Read.Contains("piers")))
                    results.Etabs = EtabsResultsReader.Read(etabs, request.Read, modal);
            }
            finally
            {
                // Runs even when a read throws, so the model's units come back; the exception
                // itself still reaches the caller.
                if (restoreUnits) Quietly(() => sap.SetPresentUnits(units));
            }

            clock.Stop();
            // Seconds to two places, covering the unit switch, the save, the run and every read;
            // for example, 3.14159 s becomes 3.14.
            results.Elapsed = Math.Round(clock.Elapsed.TotalSeconds, 2);
            return results;
        }

        private static void Status(ISapAdapter sap, SapResults results)
        {
            SapCaseStatus status = sap.AnalyzeGetCaseStatus();
            // A refused status call leaves Status empty.
            if (status.ReturnCode != 0) return;
            // The loop stops at the shorter of the two arrays, so unpaired trailing names or
            // statuses are dropped.
            for (var i = 0; i < status.Names.Length && i < status.Status.Length; i++)
                results.Status.Add(new CaseStatus { Name = status.Names[i], Status = status.Status[i] });
        }

        /// <summary>Reads every requested table and returns the modal cases, which are
        /// deselected before the reactions and forces are read.</summary>
        private static HashSet<string> Read(ISapAdapter sap, SapResults results, List<string> parts)
        {
            var host = HostInfo.Of(sap).Name;
            // Empty and null names are filtered out before they are selected.
            var cases = List(sap.LoadCasesGetNameList());
            var combos = List(sap.RespComboGetNameList());
            // Everything is selected first so the modal tables see every case.
            Select(sap, cases, combos);

            var modal = new HashSet<string>(StringComparer.Ordinal);

            // --- modal: native participating ratios when the version has them, the older
            //     period table otherwise.
            SapModalRatios ratios = null;
            // An exception here is treated like a missing table and sends the read to the older
            // period table.
            try { ratios = sap.ResultsModalParticipatingMassRatios(); }
            catch { ratios = null; }
            // The fallback is also taken for a non-zero return code or an empty period list.
            if (ratios != null && ratios.ReturnCode == 0 && ratios.Period.Length > 0)
            {
                for (var i = 0; i < ratios.Period.Length; i++)
                {
                    // Modes are numbered from 1; ratio arrays shorter than Period read as 0
                    // through At.
                    results.Modes.Add(new ModeRow
                    {
                        Mode = i + 1,
                        Period = ratios.Period[i],
                        Ux = Round(At(ratios.Ux, i)),
                        Uy = Round(At(ratios.Uy, i)),
                        Rz = Round(At(ratios.Rz, i))
                    });
                    // A case is recorded as modal when any mode row names it, so these names drive
                    // the reselection below.
                    if (i < ratios.Case.Length && !string.IsNullOrEmpty(ratios.Case[i]))
                        modal.Add(ratios.Case[i]);
                }
            }
            else
            {
                // The period table has no mass ratios, so Ux, Uy and Rz stay at their defaults.
                SapModes modes = sap.ResultsModalPeriod();
                if (modes.ReturnCode == 0)
                    for (var i = 0; i < modes.Period.Length; i++)
                    {
                        results.Modes.Add(new ModeRow { Mode = i + 1, Period = modes.Period[i] });
                        if (i < modes.Case.Length && !string.IsNullOrEmpty(modes.Case[i]))
                            modal.Add(modes.Case[i]);
                    }
            }

            // The remaining tables are read with the modal cases deselected when there
            // were any; otherwise the selection made up front stands.
            if (modal.Count > 0)
                Select(sap, cases.Where(c => !modal.Contains(c)).ToList(), combos);

            // --- base reactions, largest by component per case ------------------------
            SapBaseReactions reactions = sap.ResultsBaseReact();
            // A refused read is reported here only when joints are not asked for, because the
            // joint section reports its own failure.
            if (reactions.ReturnCode == 0)
            {
                // Rows are grouped by case name, and each component keeps its signed value of
                // largest magnitude.
                foreach (var group in Rows(reactions.Case, reactions.Values).GroupBy(r => r.Name))
                    results.Base.Add(new NamedValues { Name = group.Key, F = Largest(group.Select(r => r.Values)) });
            }
            else if (!Wants(parts, "joints"))
                results.Problems.Add(host + " gave no base reactions — has the analysis been run?");

            // --- joint displacements, per point and case ------------------------------
            if (Wants(parts, "joints"))
            {
                // One JointValues entry is added per (joint, case) pair, holding the largest
                // displacements across that pair's rows.
                SapJointRows displacements = sap.ResultsJointDispl(All);
                if (displacements.ReturnCode == 0)
                    foreach (var group in Keyed(displacements.Obj, displacements.Case, displacements.Values))
                        results.Joints.Add(new JointValues { Joint = group.Key.Item1, Name = group.Key.Item2, U = Largest(group) });
                else
                    results.Problems.Add(host + " gave no joint displacements — has the analysis been run?");
            }

            // --- joint reactions ---------------------------------------------------------
            SapJointRows reacted = Wants(parts, "reactions") ? sap.ResultsJointReactGroup(All) : null;
            // Not asked for, or refused, both leave Reactions empty with no message.
            if (reacted != null && reacted.ReturnCode == 0)
                foreach (var group in Keyed(reacted.Obj, reacted.Case, reacted.Values))
                    results.Reactions.Add(new JointValues { Joint = group.Key.Item1, Name = group.Key.Item2, F = Largest(group) });

            // --- frame forces, enveloped per frame and case ---------------------------
            SapFrameForces forces = Wants(parts, "frames") ? sap.ResultsFrameForce(All) : null;
            if (forces != null && forces.ReturnCode == 0)
            {
                var envelopes = new Dictionary<Tuple<string, string>, FrameEnvelope>();
                // Only Obj, Case, P and M3 bound the loop; shorter V2, V3, T and M2 arrays read as
                // 0 for the missing rows.
                var length = new[] { forces.Obj.Length, forces.Case.Length, forces.P.Length, forces.M3.Length }.Min();
                for (var i = 0; i < length; i++)
                {
                    var key = Tuple.Create(forces.Obj[i] ?? "", forces.Case[i] ?? "");
                    FrameEnvelope envelope;
                    // A new envelope starts at −∞/+∞ so the first row sets both Max and Min.
                    if (!envelopes.TryGetValue(key, out envelope))
                    {
                        envelope = new FrameEnvelope
                        {
                            Frame = key.Item1,
                            Name = key.Item2,
                            Max = Fill(double.NegativeInfinity),
                            Min = Fill(double.PositiveInfinity)
                        };
                        envelopes[key] = envelope;
                    }
                    // Component order is P, V2, V3, T, M2, M3, matching the six slots of Max and
                    // Min.
                    var row = new[] { At(forces.P, i), At(forces.V2, i), At(forces.V3, i),
                                      At(forces.T, i), At(forces.M2, i), At(forces.M3, i) };
                    for (var d = 0; d < 6; d++)
                    {
                        envelope.Max[d] = Math.Max(envelope.Max[d], row[d]);
                        envelope.Min[d] = Math.Min(envelope.Min[d], row[d]);
                    }
                }
                // Every envelope has at least one row, so no infinity is left; a NaN that passed
                // through Math.Max or Math.Min becomes 0 in Round.
                foreach (var envelope in envelopes.Values)
                {
                    for (var d = 0; d < 6; d++)
                    {
                        envelope.Max[d] = Round(envelope.Max[d]);
                        envelope.Min[d] = Round(envelope.Min[d]);
                    }
                    results.Frames.Add(envelope);
                }
            }

            return modal;
        }

        /// <summary>Whether a part is to be read; no list means every part.</summary>
        private static bool Wants(List<string> parts, string part)
        {
            // Matching is case-sensitive, so "Joints" does not match "joints".
            return parts == null || parts.Contains(part);
        }

        // --- steel design check ------------------------------------------------

        /// <summary>
        /// The steel design run and its per-frame summary, appended to
        /// <see cref="SapResults.Design"/>; a refused design is reported in
        /// <see cref="SapResults.Problems"/> (the run itself does not fail on the design's account).
        /// </summary>
        private static void Design(ISapAdapter sap, SapResults results)
        {
            // The list is created before the start call, so a requested design yields an empty
            // list rather than null when it is refused.
            results.Design = new List<DesignRow>();
            var start = sap.DesignSteelStartDesign();
            if (start != 0)
            {
                results.Problems.Add(HostInfo.Of(sap).Name + " would not start the steel design (code "
                    + start + "). It needs the analysis to have run and steel frame sections to design.");
                return;
            }

            SapDesignSummary summary = sap.DesignSteelGetSummaryResults(All);
            // A refused summary leaves the list empty and adds no message.
            if (summary.ReturnCode != 0) return;
            // Frame drives the count; a short RatioType gives 0, and the other arrays give 0 or ""
            // through At.
            for (var i = 0; i < summary.Frame.Length; i++)
                results.Design.Add(new DesignRow
                {
                    Frame = summary.Frame[i],
                    Ratio = Round(At(summary.Ratio, i)),
                    Type = i < summary.RatioType.Length ? summary.RatioType[i] : 0,
                    Combo = At(summary.Combo, i),
                    Error = At(summary.Error, i),
                    Warning = At(summary.Warning, i)
                });
        }

        /// <summary>
        /// The concrete (RC frame) design check — beams and columns, each enveloped over
        /// their stations down to the frame. A section kind whose summary the program does
        /// not return is skipped.
        /// </summary>
        private static void DesignConcrete(ISapAdapter sap, SapResults results)
        {
            // As with steel, Concrete is non-null whenever it was requested, even if the design
            // does not start.
            results.Concrete = new ConcreteDesign();
            var start = sap.DesignConcreteStartDesign();
            if (start != 0)
            {
                results.Problems.Add(HostInfo.Of(sap).Name + " would not start the concrete design (code "
                    + start + "). It needs the analysis to have run and concrete frame sections with "
                    + "rebar data to design.");
                return;
            }

            SapConcreteBeams beams = sap.DesignConcreteGetSummaryResultsBeam(All);
            if (beams.ReturnCode == 0)
            {
                // Station rows are folded into one row per frame, with frames in the order they
                // first appear.
                var by = new Dictionary<string, ConcreteBeamRow>(StringComparer.Ordinal);
                var messages = new Dictionary<string, Messages>(StringComparer.Ordinal);
                for (var i = 0; i < beams.Frame.Length; i++)
                {
                    var frame = beams.Frame[i] ?? "";
                    ConcreteBeamRow row;
                    if (!by.TryGetValue(frame, out row))
                    {
                        row = new ConcreteBeamRow { Frame = frame, TopCombo = "", BottomCombo = "", ShearCombo = "" };
                        by[frame] = row;
                        messages[frame] = new Messages();
                        results.Concrete.Beams.Add(row);
                    }
                    // Each area keeps its maximum and the combo at that station; for stations of
                    // 1.2 (COMB1), 1.8 (COMB2) and 1.5, Top is 1.8 and TopCombo is COMB2. Zero or
                    // negative areas never beat the starting 0, so the combo stays "".
                    if (At(beams.TopArea, i) > row.Top) { row.Top = At(beams.TopArea, i); row.TopCombo = At(beams.TopCombo, i); }
                    if (At(beams.BotArea, i) > row.Bottom) { row.Bottom = At(beams.BotArea, i); row.BottomCombo = At(beams.BotCombo, i); }
                    if (At(beams.VMajorArea, i) > row.Shear) { row.Shear = At(beams.VMajorArea, i); row.ShearCombo = At(beams.VMajorCombo, i); }
                    // Torsion areas keep only the maximum, with no combo.
                    row.TorsionL = Math.Max(row.TorsionL, At(beams.TLArea, i));
                    row.TorsionT = Math.Max(row.TorsionT, At(beams.TTArea, i));
                    messages[frame].Add(At(beams.Error, i), At(beams.Warning, i));
                }
                foreach (var row in results.Concrete.Beams)
                {
                    row.Top = Round(row.Top);
                    row.Bottom = Round(row.Bottom);
                    row.Shear = Round(row.Shear);
                    row.TorsionL = Round(row.TorsionL);
                    row.TorsionT = Round(row.TorsionT);
                    // Lookup by Frame works because every row in Beams was added together with its
                    // Messages entry.
                    row.Error = messages[row.Frame].Errors;
                    row.Warning = messages[row.Frame].Warnings;
                }
            }

            SapConcreteColumns columns = sap.DesignConcreteGetSummaryResultsColumn(All);
            if (columns.ReturnCode == 0)
            {
                var by = new Dictionary<string, ConcreteColumnRow>(StringComparer.Ordinal);
                var messages = new Dictionary<string, Messages>(StringComparer.Ordinal);
                for (var i = 0; i < columns.Frame.Length; i++)
                {
                    var frame = columns.Frame[i] ?? "";
                    ConcreteColumnRow row;
                    if (!by.TryGetValue(frame, out row))
                    {
                        // Option comes from the frame's first station row and decides how the
                        // combo is chosen for all its stations.
                        row = new ConcreteColumnRow { Frame = frame, Option = i < columns.Option.Length ? columns.Option[i] : 0, Combo = "" };
                        by[frame] = row;
                        messages[frame] = new Messages();
                        results.Concrete.Columns.Add(row);
                    }
                    // With option 1 the combo follows the largest ratio, otherwise the
                    // largest area.
                    var area = At(columns.PMMArea, i);
                    var ratio = At(columns.PMMRatio, i);
                    // Compared against the running maximum before it is updated; the strict test
                    // keeps the earlier combo on a tie.
                    if (row.Option == 1 ? ratio > row.Ratio : area > row.Area)
                        row.Combo = At(columns.PMMCombo, i);
                    row.Area = Math.Max(row.Area, area);
                    row.Ratio = Math.Max(row.Ratio, ratio);
                    row.Shear2 = Math.Max(row.Shear2, At(columns.AVMajor, i));
                    row.Shear3 = Math.Max(row.Shear3, At(columns.AVMinor, i));
                    messages[frame].Add(At(columns.Error, i), At(columns.Warning, i));
                }
                foreach (var row in results.Concrete.Columns)
                {
                    row.Area = Round(row.Area);
                    row.Ratio = Round(row.Ratio);
                    row.Shear2 = Round(row.Shear2);
                    row.Shear3 = Round(row.Shear3);
                    row.Error = messages[row.Frame].Errors;
                    row.Warning = messages[row.Frame].Warnings;
                }
            }
        }

        /// <summary>Selects just the given load cases and combos for output.</summary>
        private static void Select(ISapAdapter sap, List<string> cases, List<string> combos)
        {
            // Failures are ignored, so a name the program rejects simply stays unselected.
            Quietly(() => sap.ResultsSetupDeselectAllCasesAndCombos());
            foreach (var c in cases) Quietly(() => sap.ResultsSetupSetCaseSelectedForOutput(c));
            foreach (var c in combos) Quietly(() => sap.ResultsSetupSetComboSelectedForOutput(c));
        }

        /// <summary>Pairs result names with their value rows.</summary>
        private static IEnumerable<Row> Rows(string[] names, double[][] values)
        {
            // A null array counts as empty, and entries beyond the shorter array are dropped.
            var count = Math.Min(names?.Length ?? 0, values?.Length ?? 0);
            for (var i = 0; i < count; i++)
                yield return new Row { Name = names[i] ?? "", Values = values[i] };
        }

        /// <summary>Groups parallel (name, case, values) arrays by (name, case).</summary>
        private static IEnumerable<IGrouping<Tuple<string, string>, double[]>> Keyed(
            string[] obj, string[] cases, double[][] values)
        {
            var count = new[] { obj?.Length ?? 0, cases?.Length ?? 0, values?.Length ?? 0 }.Min();
            // Tuple keys compare both strings by value, and GroupBy yields the groups in the order
            // their first rows appear.
            return Enumerable.Range(0, count)
                .GroupBy(i => Tuple.Create(obj[i] ?? "", cases[i] ?? ""), i => values[i]);
        }

        /// <summary>The largest magnitude per component, sign kept, rounded.</summary>
        private static double[] Largest(IEnumerable<double[]> rows)
        {
            // Starting at zero means a component with no rows, or rows shorter than six, reports
            // 0; for values −5 and 3, −5 is kept with its sign.
            var result = new double[6];
            foreach (var row in rows)
                for (var i = 0; i < 6 && i < row.Length; i++)
                    if (Math.Abs(row[i]) > Math.Abs(result[i])) result[i] = row[i];
            for (var i = 0; i < 6; i++) result[i] = Round(result[i]);
            return result;
        }

        private static double[] Fill(double value)
        {
            return new[] { value, value, value, value, value, value };
        }

        private struct Row
        {
            public string Name;
            public double[] Values;
        }

        private static double Round(double value)
        {
            // Infinities and NaN become 0, and other values are rounded to six places; for
            // example, 1.23456789 becomes 1.234568.
            return double.IsInfinity(value) || double.IsNaN(value) ? 0 : Math.Round(value, 6);
        }

        private static double At(double[] values, int i)
        {
            // A missing array or index reads as 0, which lets parallel arrays of uneven length be
            // read together.
            return values == null || i >= values.Length ? 0.0 : values[i];
        }

        private static string At(string[] values, int i)
        {
            // Missing entries and null strings both read as "".
            return values == null || i >= values.Length ? "" : (values[i] ?? "");
        }

        private static List<string> List(SapNameList names)
        {
            // A null list or null Names gives an empty list.
            return (names?.Names ?? new string[0]).Where(n => !string.IsNullOrEmpty(n)).ToList();
        }

        /// <summary>Runs a selection/units step, ignoring any failure.</summary>
        private static void Quietly(Func<int> call)
        {
            // The returned code is discarded along with any exception.
            try { call(); } catch { }
        }

        /// <summary>
        /// The error and warning strings collected for one frame, deduplicated in the
        /// order the checks reported them and joined with "; ".
        /// </summary>
        private sealed class Messages
        {
            private readonly List<string> _errors = new List<string>();
            private readonly List<string> _warnings = new List<string>();

            public void Add(string error, string warning)
            {
                // Messages are trimmed before the duplicate check, so " x" and "x" count once; the
                // comparison is case-sensitive.
                if (!string.IsNullOrWhiteSpace(error) && !_errors.Contains(error.Trim()))
                    _errors.Add(error.Trim());
                if (!string.IsNullOrWhiteSpace(warning) && !_warnings.Contains(warning.Trim()))
                    _warnings.Add(warning.Trim());
            }

            /// <summary>
            /// With no messages the join gives an empty string rather than null.
            /// </summary>
            public string Errors { get { return string.Join("; ", _errors); } }
            public string Warnings { get { return string.Join("; ", _warnings); } }
        }
    }
}
