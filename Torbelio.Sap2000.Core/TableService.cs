using System;
using System.Collections.Generic;
using System.Linq;

namespace Torbelio.Sap2000;

/// <summary>
/// Reads ETABS tables — the results of the analysis and the checks you run in it — and lists the ones there are.
/// </summary>
public static class TableService
{
  /// <summary>kN·m·C — the metric system every table is read in.</summary>
  const int KnMeterC = 6;

  /// <summary>The largest batch a request may ask for.</summary>
  public const int MaxLimit = 2000;

  /// <summary>
  /// Reads one table. Restores the model's units afterwards: ETABS must find the model as it was left, or the next
  /// edit measures itself against somebody else's units.
  /// </summary>
  public static TableReply Read(IEtabsAdapter etabs, TableRequest request)
  {
    if (etabs == null) throw new ArgumentNullException(nameof(etabs));
    request = request ?? new TableRequest();

    var reply = new TableReply { Key = request.Key };

    int units = 0;
    try { units = etabs.GetPresentUnits(); } catch { units = 0; /* unknown: leave them be */ }

    // The units are restored only when they were known and were not already kN·m·C.
    bool changed = units != 0 && units != KnMeterC;
    // When the present units could not be read, nothing is set, and the table comes back in
    // whatever units the model already has.
    if (units != 0) Quietly(() => etabs.SetPresentUnits(KnMeterC));
    try
    {
      // Response cases answer with nothing until something is selected for display, and a
      // key that reads empty is indistinguishable from one this model does not have.
      try
      {
        // No cases asked for means every load case and every combination.
        var cases = request.Cases != null && request.Cases.Count > 0
          ? request.Cases
          : Names(etabs.LoadCasesGetNameList()).Concat(Names(etabs.RespComboGetNameList())).ToList();
        etabs.SetDisplayCases(cases);
      }
      catch
      {
        reply.Problems.Add("ETABS would not select the load cases for display; a results table may be empty.");
      }

      var fields = request.Fields != null && request.Fields.Count > 0 ? request.Fields.ToArray() : null;
      var data = etabs.ReadTable(request.Key, fields, request.Group ?? "");
      if (data == null || data.ReturnCode != 0)
      {
        reply.Problems.Add("ETABS has no table «" + request.Key + "» for this model, or it is empty now (a results table needs the analysis to have run). GET /tables lists the ones there are.");
        return reply;
      }

      reply.Fields = data.Fields;
      var find = (request.Find ?? "").Trim();
      // A row is kept when any of its cells contains the text, ignoring case; null cells never
      // match.
      var rows = find.Length == 0 ? data.Rows : data.Rows.Where(r => r.Any(v => v != null && v.IndexOf(find, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
      // Total counts every matching row before the limit, so it can be larger than Rows.Count.
      reply.Total  = rows.Count;
      // Zero or negative gives 200; anything above MaxLimit is cut to it, so 5000 reads 2000.
      var limit    = request.Limit <= 0 ? 200 : Math.Min(request.Limit, MaxLimit);
      reply.Rows   = rows.Take(limit).ToList();
      return reply;
    }
    finally
    {
      // Runs on the early return for a missing table as well.
      if (changed) Quietly(() => etabs.SetPresentUnits(units));
    }
  }

  /// <summary>Lists the tables one can read, optionally narrowed to names that mention <paramref name="filter"/>.</summary>
  public static TablesReply List(IEtabsAdapter etabs, string filter)
  {
    var found = etabs.Tables() ?? new List<EtabsTableInfo>();
    var words = (filter ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
    // Every word must appear in the key or the name; an empty filter keeps every table.
    var kept  = found.Where(t => words.All(w => (t.Key ?? "").IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0
                                              || (t.Name ?? "").IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0));
    // The empty ones last: they are a table you can name, not yet one you can read.
    return new TablesReply { Tables = kept.OrderBy(t => t.Empty).ThenBy(t => t.Key, StringComparer.Ordinal).ToList() };
  }

  static IEnumerable<string> Names(SapNameList list) => (list?.Names ?? new string[0]).Where(n => !string.IsNullOrEmpty(n));

  static void Quietly(Func<int> call)
  {
    try { call(); }
    catch { /* restoring a display preference is not worth failing the read over */ }
  }
}
