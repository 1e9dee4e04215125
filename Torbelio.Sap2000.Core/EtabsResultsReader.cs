using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Torbelio.Sap2000
{
    /// <summary>
    /// Reads the results of an ETABS analysis: they live in tables, read through the adapter as "table, fields,
    /// rows" and folded to one row per story, case and direction or location. A table that fails is
    /// noted as a problem and the rest are still read.
    /// </summary>
    public static class EtabsResultsReader
    {
        /// <summary>
        /// A null parts list means read everything. Otherwise only "stories" and "piers" are looked
        /// for with List.Contains, so the match is exact and case-sensitive. A null modal set
        /// leaves no case out.
        /// </summary>
        public static EtabsResults Read(IEtabsAdapter etabs, List<string> parts, ISet<string> modal)
        {
            var results = new EtabsResults();

            // The tables show every load case that is not modal, and every combination.
            try
            {
                // Null or empty names are dropped first. Combinations are never checked against
                // modal.
                var cases = Names(etabs.LoadCasesGetNameList()).Where(n => modal == null || !modal.Contains(n))
                    .Concat(Names(etabs.RespComboGetNameList()));
                // If this fails, the failure is recorded and the tables are still read.
                etabs.SetDisplayCases(cases);
            }
            catch (Exception e) { results.Problems.Add("ETABS would not select the cases for its tables (" + e.GetType().Name + ")."); }

            // Story results, asked only when the stories are wanted (or no parts are named).
            if (parts == null || parts.Contains("stories"))
            {
                Drifts(etabs, results);
                Torsion(etabs, results);
                Centers(etabs, results);
                Forces(etabs, results);
                Stiffness(etabs, results);
            }
            // Pier results, likewise only when the piers are wanted.
            if (parts == null || parts.Contains("piers"))
            {
                // FoldPiers runs inside Try, so a failure while folding is recorded like a failure
                // to read. In that case Piers keeps its earlier value.
                Try(results, "pier forces", () => results.Piers = FoldPiers(etabs.PierForces()));
                Try(results, "shear wall design", () => results.Walls = etabs.ShearWallPierSummary());
            }
            return results;
        }

        private static void Drifts(IEtabsAdapter etabs, EtabsResults results)
        {
            Try(results, "story drifts", () =>
            {
                // The fold compares magnitudes, so a drift of -0.004 beats 0.003 and the kept row
                // keeps its sign. On a tie the first row stays.
                var all = etabs.StoryDrifts();
                // One line a story, a case, a direction — the largest found.
                var folded = new Dictionary<(string, string, string), EtabsStoryDrift>();
                foreach (var drift in all)
                {
                    // A null part of the key reads as empty text, so a null story and an empty one
                    // fold together.
                    var key = (drift.Story ?? "", drift.Case ?? "", drift.Direction ?? "");
                    EtabsStoryDrift best;
                    if (!folded.TryGetValue(key, out best) || Math.Abs(drift.Drift) > Math.Abs(best.Drift))
                        folded[key] = drift;
                }
                results.Drifts = folded.Values.ToList();
            });
        }

        private static void Torsion(IEtabsAdapter etabs, EtabsResults results)
        {
            // One line a story, a case, a direction: the largest ratio found
            Try(results, "story max over average drifts", () =>
            {
                var table = etabs.ReadTable("Story Max Over Avg Drifts", null, "");
                // A missing table or a non-zero code leaves Torsion unset without recording a
                // problem. Only a thrown exception is recorded.
                if (table == null || table.ReturnCode != 0) return;
                var folded = new Dictionary<(string, string, string), EtabsTorsionRow>();
                foreach (var row in table.Rows)
                {
                    var item = new EtabsTorsionRow
                    {
                        Story = table.Get(row, "Story") ?? "",
                        Case = table.Get(row, "OutputCase") ?? "",
                        Direction = table.Get(row, "Direction") ?? "",
                        Max = Num(table.Get(row, "Max Drift")),
                        Avg = Num(table.Get(row, "Avg Drift")),
                        Ratio = Num(table.Get(row, "Ratio"))
                    };
                    var key = (item.Story, item.Case, item.Direction);
                    EtabsTorsionRow best;
                    // The ratio is compared as a signed value, not as a magnitude. On a tie the
                    // first row stays.
                    if (!folded.TryGetValue(key, out best) || item.Ratio > best.Ratio) folded[key] = item;
                }
                results.Torsion = folded.Values.ToList();
            });
        }

        private static void Centers(IEtabsAdapter etabs, EtabsResults results)
        {
            Try(results, "centres of mass and rigidity", () =>
            {
                var table = etabs.ReadTable("Centers Of Mass And Rigidity", null, "");
                if (table == null || table.ReturnCode != 0) return;
                // Rows are kept one for one, with no folding.
                results.Centers = table.Rows.Select(row => new EtabsCentersRow
                {
                    Story = table.Get(row, "Story") ?? "",
                    Diaphragm = table.Get(row, "Diaphragm") ?? "",
                    MassX = Num(table.Get(row, "MassX")),
                    MassY = Num(table.Get(row, "MassY")),
                    XCM = Num(table.Get(row, "XCM")),
                    YCM = Num(table.Get(row, "YCM")),
                    XCR = Num(table.Get(row, "XCR")),
                    YCR = Num(table.Get(row, "YCR"))
                }).ToList();
            });
        }

        private static void Forces(IEtabsAdapter etabs, EtabsResults results)
        {
            // One row a story and a case, at the bottom of the story only; each force keeps the
            // largest magnitude found.
            Try(results, "story forces", () =>
            {
                var table = etabs.ReadTable("Story Forces", null, "");
                if (table == null || table.ReturnCode != 0) return;
                var folded = new Dictionary<(string, string, string), EtabsStoryForce>();
                foreach (var row in table.Rows)
                {
                    var location = table.Get(row, "Location") ?? "";
                    // Only bottom rows count. The test ignores case, but the key keeps the text as
                    // written, so "Bottom" and "BOTTOM" become separate rows.
                    if (!location.Equals("Bottom", StringComparison.OrdinalIgnoreCase)) continue;
                    var key = (table.Get(row, "Story") ?? "", table.Get(row, "OutputCase") ?? "", location);
                    // This order fixes the indexes of F. A missing or unreadable field reads as 0
                    // through Num.
                    var forces = new[] { "P", "VX", "VY", "T", "MX", "MY" }.Select(k => Num(table.Get(row, k))).ToArray();
                    EtabsStoryForce folding;
                    if (!folded.TryGetValue(key, out folding))
                        folded[key] = new EtabsStoryForce { Story = key.Item1, Case = key.Item2, Location = location, F = forces };
                    else
                        for (var i = 0; i < 6; i++) if (Math.Abs(forces[i]) > Math.Abs(folding.F[i])) folding.F[i] = forces[i];
                }
                results.Forces = folded.Values.ToList();
            });
        }

        private static void Stiffness(IEtabsAdapter etabs, EtabsResults results)
        {
            Try(results, "story stiffness", () =>
            {
                var table = etabs.ReadTable("Story Stiffness", null, "");
                if (table == null || table.ReturnCode != 0) return;
                var folded = new Dictionary<(string, string), EtabsStiffnessRow>();
                foreach (var row in table.Rows)
                {
                    var key = (table.Get(row, "Story") ?? "", table.Get(row, "OutputCase") ?? "");
                    var item = new EtabsStiffnessRow
                    {
                        Story = key.Item1,
                        Case = key.Item2,
                        StiffX = Num(table.Get(row, "StiffX")),
                        StiffY = Num(table.Get(row, "StiffY"))
                    };
                    EtabsStiffnessRow folding;
                    // The first row's object is stored, and later rows raise its values in place.
                    if (!folded.TryGetValue(key, out folding)) folded[key] = item;
                    else
                    {
                        // Each direction takes its signed maximum on its own, so X and Y may come
                        // from different rows.
                        folding.StiffX = Math.Max(folding.StiffX, item.StiffX);
                        folding.StiffY = Math.Max(folding.StiffY, item.StiffY);
                    }
                }
                results.Stiffness = folded.Values.ToList();
            });
        }

        /// <summary>
        /// One row a story, a pier, a case and a location; each of the forces keeps the largest
        /// magnitude found among the rows folded into it.
        /// </summary>
        private static List<EtabsPierForce> FoldPiers(List<EtabsPierForce> rows)
        {
            var folded = new Dictionary<(string, string, string, string), EtabsPierForce>();
            // A null list folds to an empty result.
            foreach (var row in rows ?? new List<EtabsPierForce>())
            {
                var key = (row.Story ?? "", row.Pier ?? "", row.Case ?? "", row.Location ?? "");
                EtabsPierForce folding;
                if (!folded.TryGetValue(key, out folding))
                    folded[key] = new EtabsPierForce
                    {
                        Story = key.Item1, Pier = key.Item2, Case = key.Item3, Location = key.Item4,
                        F = (double[])row.F.Clone()
                    };
                else
                    for (var i = 0; i < 6 && i < row.F.Length; i++)
                        if (Math.Abs(row.F[i]) > Math.Abs(folding.F[i])) folding.F[i] = row.F[i];
            }
            return folded.Values.ToList();
        }

        private static IEnumerable<string> Names(SapNameList list)
        {
            // A null list or null Names gives no names. Null and empty entries are skipped.
            return (list?.Names ?? new string[0]).Where(n => !string.IsNullOrEmpty(n));
        }

        /// <summary>
        /// A number as ETABS writes it into a table: read with a decimal point first; where the text
        /// holds no point, a decimal comma is read as one. Anything else reads as 0.
        /// </summary>
        public static double Num(string text)
        {
            // Worked examples: "2.5" gives 2.5 and "2,5" gives 2.5. "1.2E-3" gives 0.0012. "1,234"
            // holds no point, so it reads as 1.234. "1,234.5" fails both reads and gives 0,
            // because NumberStyles.Float allows no group separator.
            if (string.IsNullOrWhiteSpace(text)) return 0;
            var value = text.Trim();
            double number;
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) return number;
            if (value.IndexOf('.') < 0 && double.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out number)) return number;
            return 0;
        }

        /// <summary>
        /// The message names the part, the exception type and its message. Nothing is rethrown, so
        /// one failing table never stops the others.
        /// </summary>
        private static void Try(EtabsResults results, string what, Action read)
        {
            try { read(); }
            catch (Exception e) { results.Problems.Add("ETABS would not give the " + what + " (" + e.GetType().Name + ": " + e.Message + ")."); }
        }
    }
}
