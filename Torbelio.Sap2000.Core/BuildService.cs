using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Torbelio.Sap2000
{
    /// <summary>
    /// One operation: build a model from an export payload, optionally analyse it and compare the host's reactions
    /// against our own. No marshalling types in here — the UI's handler and the tests call this directly.
    /// </summary>
    public static class BuildService
    {
        /// <summary>
        /// Run a build request against <paramref name="sap"/>.
        /// </summary>
        /// <param name="sap">Host adapter to build against.</param>
        /// <param name="request">Build request carrying the model and the optional analysis/check.</param>
        /// <param name="undo">Session history to top up; <c>null</c> if the caller handles its own history.</param>
        /// <param name="openTitle">
        /// Title of the open document; <c>null</c> for a headless caller, who has none.
        /// </param>
        /// <returns>
        /// Problems, notes, counts, comparison, and the undo id of the recorded step.
        /// </returns>
        /// <remarks>
        /// The undo step opens before the first edit and closes after the last, which includes the run when one is
        /// requested. A build that throws closes the step and is reported as <see cref="BuildFailed"/>.
        /// </remarks>
        public static BuildReply Run(ISapAdapter sap, BuildRequest request, UndoHistory undo = null, string openTitle = null)
        {
            if (sap == null) throw new ArgumentNullException(nameof(sap));
            if (request?.Model == null) throw new ArgumentNullException(nameof(request));
            // Elapsed covers the whole run, analysis and comparison included, rounded to two
            // places (3.14159 s becomes 3.14).
            var clock = Stopwatch.StartNew();
            var builder = new Builder(sap);
            var model = request.Model;

            // Null when no history is given; every later use of step tolerates that.
            var step = undo?.Begin(sap,
                $"Sent «{(string.IsNullOrWhiteSpace(model.Title) ? "untitled" : model.Title.Trim())}» to {HostInfo.Of(sap).Name} — the whole model", openTitle);

            // On a throw the step is closed first, so the history is not left open. The problems
            // gathered up to the throw travel with BuildFailed.
            try { builder.Everything(model); }
            catch (Exception e) { undo?.Finish(step, sap, true); throw new BuildFailed($"{e.GetType().Name}: {e.Message}", builder.Problems); }

            string saved = null;
            List<Comparison> comparison = null;
            // Analysis and comparison failures become notes, not problems, so Ok can stay true
            // when only they fail.
            if (request.Run) {
                try { saved = builder.RunAnalysis(request.SavePath, model.Title); }
                catch (Exception e) { builder.Notes.Add($"analysis -> {e.Message} (skipped)"); }
                // The comparison runs only after an analysis that returned a path.
                if (request.Check != null && saved != null) {
                    try { comparison = builder.Reactions(request.Check); }
                    catch (Exception e) { builder.Notes.Add($"comparison -> {e.Message} (skipped)"); }
                }
            }

            undo?.Finish(step, sap, true);
            // A step that could not be recorded must say so, first among the notes.
            if (step?.Failed != null) builder.Notes.Insert(0, step.Failed);

            clock.Stop();
            return new BuildReply
            {
                Ok = builder.Problems.Count == 0,
                Undo = step?.Step?.Id,
                Problems = builder.Problems, Notes = builder.Notes,
                Saved = saved,
                Comparison = comparison,
                Counts = Builder.Counts(model),
                Elapsed = Math.Round(clock.Elapsed.TotalSeconds, 2),
            };
        }
    }
}
