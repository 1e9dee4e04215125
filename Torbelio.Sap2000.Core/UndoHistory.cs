namespace Torbelio.Sap2000;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// The plugin's own undo. Every model the plugin writes is first copied whole to the history's folder.
/// <see cref="UndoState.File"/> remembers where that model belongs on disk, and moving through history means
/// <b>opening the kept copy and saving it back to that path</b>.
///
/// <para>A model without a path of its own is saved under a name first, so that the copy comes from an ordinary
/// save.</para>
/// </summary>
public sealed class UndoHistory
{
  /// <summary>How many plugin-made edits are kept. Going back earlier than this needs the file any longer.</summary>
  public const int MaxSteps = 20;

  /// <summary>
  /// The most the kept copies may take together. One copy of a model at a level might weigh next to nothing; copies of
  /// a model with a couple of hundred thousand joints weigh hundreds of megabytes each, and there are 20 of them.
  /// </summary>
  public const long MaxBytes = 1024L * 1024 * 1024;

  /// <summary>kN·m·C — the units a blank model is made in.</summary>
  const int KnMeterC = 6;

  readonly string _folder;
  readonly List<UndoStep> _steps = new List<UndoStep>();
  UndoState _tip;
  /// <summary>
  /// One counter numbers step ids, kept copies and scratch folders alike, so step ids rise but skip
  /// values.
  /// </summary>
  int _next = 1;

  public UndoHistory(string folder)
  {
    if (string.IsNullOrEmpty(folder)) throw new ArgumentNullException(nameof(folder));
    _folder = folder;
  }

  /// <summary>The edits on record, oldest first.</summary>
  public IReadOnlyList<UndoStep> Steps => _steps;

  /// <summary>How many of <see cref="Steps"/> are in effect; the rest have been undone.</summary>
  public int Done { get; private set; }

  public bool CanUndo => Done > 0;
  /// <summary>
  /// Redo also needs the next state to have been kept: State(Done + 1) is the next step's Before,
  /// or the kept tip once Done + 1 reaches the last step.
  /// </summary>
  public bool CanRedo => Done < _steps.Count && State(Done + 1) != null;

  /// <summary>
  /// The file the open model ought to be. Compared against what ETABS reports (<c>SapSnapshot.Filename</c>) to tell
  /// that the model has been saved from outside the plugin since the last edit — not that it is dirty, which only
  /// says there are unsaved changes in it.
  /// </summary>
  public string ExpectedFile
  {
    get
    {
      // At the latest state with no tip kept, the model should sit where the last edit left it;
      // anywhere else it should be the file the state at Done was kept from.
      if (Done >= _steps.Count && _tip == null) return _steps.Count > 0 ? _steps[_steps.Count - 1].After ?? "" : "";
      return State(Done)?.File ?? "";
    }
  }

  /// <summary>The history changed.</summary>
  public event Action Changed;

  /// <summary>The history could not be kept: the edit went ahead, but nothing can be undone.</summary>
  public event Action<string> Problem;

  /// <summary>
  /// Keeps the current model so that the edit about to be made can be taken back. Sets
  /// <see cref="UndoPending.Failed"/> with the reason when no copy could be kept.
  /// </summary>
  public UndoPending Begin(ISapAdapter sap, string what, string title)
  {
    var pending = new UndoPending();
    try
    {
      pending.Before  = Keep(sap, title, out var savedTo);
      pending.SavedTo = savedTo; // where the model was put, if the caller owes it a save back to that name
      pending.Step    = new UndoStep { Id = _next++, At = DateTime.Now, What = string.IsNullOrWhiteSpace(what) ? "A change" : what.Trim(), Before = pending.Before };
    }
    catch (Exception e)
    {
      // Step stays null, so Finish ignores this pending.
      pending.Failed = "This change cannot be undone: " + e.Message;
      Problem?.Invoke(pending.Failed);
    }
    return pending;
  }

  /// <summary>
  /// Closes the step <see cref="Begin"/> opened. Call it whenever the edit ran, whether or not it was accepted:
  /// a rejected edit leaves the model unchanged, and keeping its step would offer to undo nothing.
  /// </summary>
  public void Finish(UndoPending pending, ISapAdapter sap, bool changed)
  {
    // A failed pending, or one already finished, has no step and is ignored.
    if (pending?.Step == null) return;
    if (!changed)
    {
      // Nothing was changed, so the pre-edit copy is the current model and there is nothing to go back to.
      Delete(pending.Before);
      pending.Step = null;
      return;
    }

    pending.Step.After = CurrentFile(sap);

    // Editing again after an undo abandons the undone steps, since there is no branching.
    for (int i = _steps.Count - 1; i >= Done; i--) { Delete(_steps[i].Before); _steps.RemoveAt(i); }
    Delete(_tip);
    _tip = null;

    _steps.Add(pending.Step);
    Done = _steps.Count;

    // Oldest steps go first, and the byte limit never removes the last step, however large. Done
    // falls with the count and stays equal to it: 21 steps become 20, with Done at 20.
    while (_steps.Count > MaxSteps || (_steps.Count > 1 && Bytes() > MaxBytes))
    {
      Delete(_steps[0].Before);
      _steps.RemoveAt(0);
      Done--;
    }
    Changed?.Invoke();
  }

  /// <summary>
  /// Puts the model back to the state at step <paramref name="target"/> — 0 is the start of the history — keeping the
  /// current one first when moving away from the latest state, so that moving on again is possible.
  /// </summary>
  public UndoMove GoTo(ISapAdapter sap, int target, string title)
  {
    // target == Steps.Count is the latest state, which is the kept tip.
    if (target < 0 || target > _steps.Count || target == Done) return UndoMove.No("There is nothing to go to.");

    var state = State(target);
    if (state == null) return UndoMove.No("That version of the model was not kept, so it cannot be opened again.");

    // The model as it stands — including an edit the plugin did not make — must be kept before it is replaced.
    UndoState tip = null;
    // Only at the latest state is the current model not already among the kept states.
    if (Done == _steps.Count)
    {
      try { tip = Keep(sap, title, out _); }
      catch (Exception e) { return UndoMove.No("Nothing was changed: the model as it is now could not be kept first, and going back without it could not be undone. " + e.Message); }
    }

    var move = Open(sap, state);
    // A failed open leaves Done and the old tip as they were, and drops only the copy just kept.
    if (!move.Ok) { Delete(tip); return move; }

    if (tip != null) { Delete(_tip); _tip = tip; }
    Done = target;
    Changed?.Invoke();
    return move;
  }

  /// <summary>Forgets all of it: used when the model is replaced, since a changed model must not carry old copies around.</summary>
  public void Clear()
  {
    foreach (var s in _steps) Delete(s.Before);
    _steps.Clear();
    Delete(_tip);
    _tip = null;
    Done = 0;
    Changed?.Invoke();
  }

  /// <summary>
  /// Removes copies belonging to other plugin runs. Two instances running against different models at once must not
  /// take one another's away; only a folder whose process has exited goes.
  /// </summary>
  public static void Sweep(string root, Func<int, bool> alive)
  {
    try
    {
      if (!Directory.Exists(root)) return;
      foreach (var dir in Directory.GetDirectories(root))
      {
        var name = Path.GetFileName(dir);
        int dash = name.IndexOf('-');
        // Only folders named "<pid>-…" are considered. Anything else, and any folder whose process
        // alive reports as running, is left alone. Every failure is swallowed, so a sweep never
        // throws.
        if (dash <= 0 || !int.TryParse(name.Substring(0, dash), out var pid) || alive(pid)) continue;
        try { Directory.Delete(dir, true); } catch { }
      }
    }
    catch { }
  }

  /// <summary>Says what a patch did in terms of the model.</summary>
  public static string Describe(SapPatch patch)
  {
    if (patch == null) return "A change";

    var subjects = new List<KeyValuePair<string, int>>();
    foreach (var op in patch.Ops ?? new List<SapPatchOp>())
    {
      // Selecting and saving do not change the model, so they are not counted. The subject is the
      // text before the first dot: "frame.set" counts as "frame".
      if (op?.Kind == null || op.Kind == "select" || op.Kind == "file.save") continue;
      var subject = op.Kind.Split('.')[0];
      var at = subjects.FindIndex(c => c.Key == subject);
      if (at < 0) subjects.Add(new KeyValuePair<string, int>(subject, 1));
      else subjects[at] = new KeyValuePair<string, int>(subject, subjects[at].Value + 1);
    }
    // Subjects keep the order they first appear in. For example, two joint.set and one frame.set
    // give "2 joints, 1 member".
    var counted = string.Join(", ", subjects.Select(c => Counted(c.Key, c.Value)));

    var label = Short(patch.Label);
    if (label.Length > 0 && counted.Length > 0) return "«" + label + "» — " + counted;
    if (label.Length > 0) return "«" + label + "»";
    return counted.Length > 0 ? counted : "A change";
  }

  static string Counted(string subject, int n)
  {
    string one, many;
    switch (subject)
    {
      case "joint":    one = "joint";             many = "joints";              break;
      case "frame":    one = "member";            many = "members";             break;
      case "area":     one = "floor";             many = "floors";              break;
      case "section":  one = "section";           many = "sections";            break;
      case "taper":    one = "tapered section";   many = "tapered sections";    break;
      case "material": one = "material";          many = "materials";           break;
      case "pattern":  one = "load pattern";      many = "load patterns";       break;
      case "case":     one = "load case";         many = "load cases";          break;
      case "combo":    one = "combination";       many = "combinations";        break;
      case "load":     one = "load";              many = "loads";               break;
      case "mass":     one = "mass source";       many = "mass sources";        break;
      case "design":   one = "design setting";    many = "design settings";     break;
      case "constraint": one = "diaphragm";       many = "diaphragms";          break;
      case "analysis": one = "analysis setting";  many = "analysis settings";    break;
      case "story":    one = "story table";       many = "story tables";        break;
      case "pier":     one = "pier label";        many = "pier labels";         break;
      case "spandrel": one = "spandrel label";    many = "spandrel labels";     break;
      case "spectrum": one = "response spectrum"; many = "response spectra";    break;
      case "modal":    one = "modal case";        many = "modal cases";         break;
      default:         one = subject;             many = subject;               break;
    }
    return n + " " + (n == 1 ? one : many);
  }

  static string Short(string text)
  {
    if (string.IsNullOrWhiteSpace(text)) return "";
    var single = string.Join(" ", text.Split(new[] { ' ', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries));
    // Runs of whitespace become single spaces. Past 60 characters the text is cut to 57, trailing
    // spaces are trimmed, and an ellipsis is added.
    return single.Length <= 60 ? single : single.Substring(0, 57).TrimEnd() + "…";
  }

  /// <summary>
  /// i == Steps.Count gives the kept tip, which may be null.
  /// </summary>
  UndoState State(int i) => i < _steps.Count ? _steps[i].Before : _tip;

  long Bytes() => _steps.Sum(s => s.Before?.Bytes ?? 0) + (_tip?.Bytes ?? 0);

  /// <summary>
  /// Copies the model that is open now to a file of its own. A model with a path is saved to it and copied from there;
  /// a model without one is first saved under a name from <see cref="SaveTo"/>. A model with nothing in it is kept as
  /// a blank state with no copy.
  /// </summary>
  UndoState Keep(ISapAdapter sap, string title, out string savedTo)
  {
    savedTo = null;
    var path = CurrentFile(sap);

    // Also empty when the path names a file that no longer exists.
    if (path.Length == 0)
    {
      // An empty model has no path, and nothing in it worth keeping.
      if (Blank(sap)) return new UndoState { Copy = null, File = "", Title = title };

      var named = SaveTo.For(sap, title);
      if (named.Length == 0 || sap.FileSave(named) != 0)
        throw new InvalidOperationException(HostInfo.Of(sap).Name + " would not save the model, so no copy could be kept.");
      path = named;
      savedTo = named;
    }
    else if (sap.FileSave("") != 0)
    {
      throw new InvalidOperationException(HostInfo.Of(sap).Name + " would not save «" + Path.GetFileName(path) + "» (is the file read-only, or open in another program?), so no copy could be kept.");
    }

    Directory.CreateDirectory(_folder);
    // The counter keeps names unique within the folder: 7 gives "0007" plus the host's extension.
    var copy = Path.Combine(_folder, (_next++).ToString("D4") + HostInfo.Of(sap).Extension);
    CopyShared(path, copy);
    return new UndoState { Copy = copy, File = path, Title = title, Bytes = new FileInfo(copy).Length };
  }

  /// <summary>
  /// Opens a kept state from a scratch folder of its own and saves it back under the name it was kept from, so that it
  /// <i>is</i> the model rather than a working copy of it. The blank state opens a new blank model instead.
  /// </summary>
  UndoMove Open(ISapAdapter sap, UndoState state)
  {
    string to;
    if (state.Copy == null)
    {
      // The first state: there was no model before this plugin's first edit, so open a blank one.
      bool blank;
      try { blank = sap.InitializeNewModel(KnMeterC) == 0 && sap.FileNewBlank() == 0; }
      catch { blank = false; }
      if (!blank) return UndoMove.No(HostInfo.Of(sap).Name + " would not make a blank model.");
      Refresh(sap);
      return new UndoMove { Ok = true, Title = state.Title, Message = "Back to a blank model." };
    }

    try
    {
      // The folders left from earlier opens go first, except the one the open model still lives in.
      var current = CurrentFile(sap);
      // The separator is appended so that a folder "open-0003" does not match a model living in
      // "open-00031"; case is ignored.
      foreach (var old in Directory.GetDirectories(_folder, "open-*"))
        if ((current ?? "").StartsWith(old + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) == false)
          try { Directory.Delete(old, true); } catch { }
      var dir = Path.Combine(_folder, "open-" + (_next++).ToString("D4"));
      Directory.CreateDirectory(dir);
      // The file keeps its own name, so the model opens under the name it had.
      var file = state.File.Length > 0 ? Path.GetFileName(state.File) : "model" + HostInfo.Of(sap).Extension;
      to = Path.Combine(dir, file);
      // The model opens from this duplicate, never from the kept copy, so the copy stays as it was
      // for later moves.
      File.Copy(state.Copy, to, true);
    }
    catch (Exception e) { return UndoMove.No("The kept copy could not be prepared: " + e.Message); }

    int opened;
    try { opened = sap.FileOpen(to); } catch { opened = -1; }
    if (opened != 0)
      return UndoMove.No(HostInfo.Of(sap).Name + " would not open the kept copy from inside the plugin. You can open it yourself with File ▸ Open: " + state.Copy);
    try { sap.SetModelIsLocked(false); } catch { }

    var message = "Back to «" + Path.GetFileName(state.File) + "».";

    // Opened from the scratch folder, the model is saved back to where it belongs so that it becomes the model again.
    if (state.File.Length > 0)
    {
      int saved;
      // Saving back to where it belongs makes it the model again. If that fails, the move still
      // counts as done, and the message says it is open from a temporary folder.
      try { saved = sap.FileSave(state.File); } catch { saved = -1; }
      if (saved != 0)
        message = "The model is back, but " + HostInfo.Of(sap).Name + " would not save it as «" + state.File + "». Use File ▸ Save As now — it is open from a temporary folder.";
    }

    Refresh(sap);
    return new UndoMove { Ok = true, Title = state.Title, Message = message };
  }

  /// <summary>Repaints the open views so that the restored model is what they show.</summary>
  static void Refresh(ISapAdapter sap)
  {
    try { sap.ViewRefreshView(0, false); }
    catch { /* a view the plugin cannot refresh is no reason to report the undo as failed */ }
  }

  static string CurrentFile(ISapAdapter sap)
  {
    try
    {
      // "" until the model has a path, and also when the path names a file that is not there.
      var p = sap.GetModelFilename();
      // A missing file is reported as no path, so Keep treats the model as unsaved.
      return !string.IsNullOrWhiteSpace(p) && File.Exists(p) ? p : "";
    }
    catch { return ""; }
  }

  /// <summary>Whether the model has nothing in it: no joints at all.</summary>
  static bool Blank(ISapAdapter sap)
  {
    try
    {
      var list = sap.PointObjGetNameList();
      // A list that cannot be read counts as not blank, so the model is saved and copied rather
      // than taken as empty.
      return list != null && list.ReturnCode == 0 && (list.Names?.Length ?? 0) == 0;
    }
    catch { return false; }
  }

  // Shared, since the host may hold the model's file open while it is copied.
  static void CopyShared(string from, string to)
  {
    // The read allows other writers and deletion, so the host's own handle on the file does not
    // block the copy; the target is overwritten.
    using (var source = new FileStream(from, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
    using (var target = new FileStream(to, FileMode.Create, FileAccess.Write, FileShare.None))
      source.CopyTo(target);
  }

  static void Delete(UndoState state)
  {
    // Blank states have no copy. A failed delete only leaves a file behind.
    if (state == null || state.Copy == null) return;
    try { System.IO.File.Delete(state.Copy); } catch { }
  }
}

/// <summary>One edit, with what it was called and the state of the model before it.</summary>
public sealed class UndoStep
{
  internal UndoState Before;
  public int Id { get; internal set; }
  public DateTime At { get; internal set; }
  public string What { get; internal set; }

  /// <summary>The file the model was at after this edit, for knowing afterwards that it has been saved on from there.</summary>
  public string After { get; internal set; }
}

/// <summary>One state of the model, kept so it can be returned to.</summary>
sealed class UndoState
{
  /// <summary>A copy of the whole model on disk. Null for the blank model, which predates anything being there to keep.</summary>
  public string Copy;

  /// <summary>Where the model was on disk when this state was kept — where the kept copy is saved back to.</summary>
  public string File;
  public string Title;
  public long Bytes;
}

/// <summary>The open half of an edit that has not finished yet.</summary>
public sealed class UndoPending
{
  internal UndoState Before;
  public UndoStep Step { get; internal set; }

  /// <summary>Why no copy could be kept. When this is set everything else on the object is empty.</summary>
  public string Failed { get; internal set; }

  /// <summary>The file the model was saved to for its history, when it had none — so the edit that follows it must go to that file too.</summary>
  public string SavedTo { get; internal set; }
}

/// <summary>What came of moving through the history.</summary>
public sealed class UndoMove
{
  public bool Ok { get; internal set; }
  public string Message { get; internal set; }
  public string Title { get; internal set; }

  internal static UndoMove No(string message) => new UndoMove { Ok = false, Message = message };
}
