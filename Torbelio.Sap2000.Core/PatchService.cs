using System;
using System.Diagnostics;

namespace Torbelio.Sap2000 {
    /// <summary>Runs an update against a running SAP2000 and reports how it went.</summary>
    public static class PatchService {
        /// <summary>Apply the patch to the running model — but only the model it was built for.</summary>
        public static UpdateReply Run(ISapAdapter sap,UpdateRequest request,string openTitle,UndoHistory undo=null) {
            if(sap==null) throw new ArgumentNullException(nameof(sap));
            if(request?.Patch==null) throw new ArgumentNullException(nameof(request));
            var patch=request.Patch;
            // A change meant for a different model is refused rather than patched into the open one.
            if(!string.IsNullOrEmpty(openTitle)&&!string.IsNullOrEmpty(patch.Title)&&!string.Equals(openTitle,patch.Title,StringComparison.Ordinal))
                throw new PatchRefused("This change is for a model called «"+patch.Title+"», and the model built here is «"+openTitle+"». Send the whole model again before making live changes to it.");
            var clock=Stopwatch.StartNew();
            // With no undo history, step stays null and every undo call is skipped.
            UndoPending step=undo?.Begin(sap,UndoHistory.Describe(patch),openTitle);
            var patcher=new Patcher(sap);
            // On a throw, Finish always gets true whatever Applied reached, since edits made
            // before the failure may already be in the model; Problems gathered so far travel with
            // the exception.
            try { patcher.Everything(patch); } catch(Exception failure) { undo?.Finish(step,sap,true); throw new PatchFailed(failure.GetType().Name+": "+failure.Message,patcher.Problems); }
            // Here the step counts as a change only if something was applied or a new model was
            // made.
            undo?.Finish(step,sap,patcher.Applied>0||patcher.NewModel);
            var notes=patcher.Notes;
            // An undo failure goes first so it is read before the patch's own notes.
            if(step?.Failed!=null) notes.Insert(0,step.Failed);
            clock.Stop();
            // SavedTo prefers the patcher's path; Elapsed keeps two decimals, so 1.236 s becomes
            // 1.24.
            return new UpdateReply{
                Ok=patcher.Problems.Count==0,
                Problems=patcher.Problems,
                Notes=notes,
                Applied=patcher.Applied,
                Reason=patcher.Reason,
                Stopped=patcher.Stopped,
                NewModel=patcher.NewModel,
                SavedTo=patcher.SavedTo??step?.SavedTo,Undo=step?.Step?.Id,
                Elapsed=Math.Round(clock.Elapsed.TotalSeconds,2)
            };
        }
    }

    /// <summary>The whole patch was turned away before any of it ran (wrong model open, model locked…).</summary>
    public sealed class PatchRefused:Exception { public PatchRefused(string message):base(message) {} }

    /// <summary>SAP2000 is busy and did not take the request.</summary>
    public sealed class SapBusy:Exception { public SapBusy(string message):base(message) {} }

    /// <summary>The patch failed part-way; <see cref="Problems"/> holds what went wrong so far.</summary>
    public sealed class PatchFailed:Exception {
        public System.Collections.Generic.List<string> Problems { get; }
        /// <summary>
        /// Problems is never null.
        /// </summary>
        public PatchFailed(string message,System.Collections.Generic.List<string> problems):base(message) { Problems=problems??new System.Collections.Generic.List<string>(); }
    }
}
