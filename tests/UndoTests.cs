/*
 * Tests the undo history kept by a Bridge. Each edit is bracketed by Undo.Begin, which returns a
 * pending record, and Undo.Finish, which records a step only when told the model changed. The
 * tests also cover redo loss, trimming to a step limit, patch descriptions, and sweeping folders
 * left by exited processes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torbelio.Sap2000;
using Xunit;

namespace IxraNex.Tests
{
    public class UndoTests : IDisposable
    {
        readonly Bridge _bridge = new Bridge();

        public void Dispose() => _bridge.Dispose();

        void Edit(string what)
        {
            // Failed is null when Begin succeeds, and only then is the edit finished.
            var pending = _bridge.Undo.Begin(_bridge.Sap, what, "T");
            Assert.Null(pending.Failed);
            _bridge.Undo.Finish(pending, _bridge.Sap, true);
        }

        [Fact]
        public void ANewEditDropsTheUndoneStepsAndTheHistoryKeepsTwenty()
        {
            // The model is saved to a file before any edit; FileSave returns 0 on success.
            Assert.Equal(0, _bridge.Sap.FileSave(Path.Combine(_bridge.Folder, "t.sdb")));
            Edit("first");
            Edit("second");
            // GoTo takes the number of steps to leave done: 1 undoes "second", and the next edit
            // discards it as redo.
            Assert.True(_bridge.Undo.GoTo(_bridge.Sap, 1, "T").Ok);
            Edit("third");
            Assert.Equal(new[] { "first", "third" }, _bridge.Undo.Steps.Select(s => s.What));
            Assert.False(_bridge.Undo.CanRedo);

            // 22 steps are trimmed to MaxSteps, so the two oldest are dropped; edits 0 to 19
            // remain and all 20 are done. GoTo 20, the current position, is refused.
            for (var i = 0; i < 20; i++) Edit("edit " + i);
            Assert.Equal(UndoHistory.MaxSteps, _bridge.Undo.Steps.Count);
            Assert.Equal("edit 0", _bridge.Undo.Steps[0].What);
            Assert.Equal(20, _bridge.Undo.Done);
            Assert.False(_bridge.Undo.GoTo(_bridge.Sap, 20, "T").Ok);
        }

        [Fact]
        public void AnEditThatChangedNothingLeavesNoStep()
        {
            var pending = _bridge.Undo.Begin(_bridge.Sap, "nothing", "T");
            _bridge.Undo.Finish(pending, _bridge.Sap, false);
            Assert.Empty(_bridge.Undo.Steps);
            Assert.False(_bridge.Undo.CanUndo);
        }

        [Fact]
        public void DescribeCountsWhatAPatchChanges()
        {
            SapPatchOp Op(string kind) => new SapPatchOp { Kind = kind };
            // joint.add and joint.move each count as a joint and frame.add as a member. select and
            // file.save are not counted, and a patch with no counted operations is described as "A
            // change".
            var patch = new SapPatch { Ops = new List<SapPatchOp> { Op("joint.add"), Op("joint.move"), Op("frame.add"), Op("select"), Op("file.save") } };
            Assert.Equal("2 joints, 1 member", UndoHistory.Describe(patch));
            // A label has its whitespace collapsed and trimmed. An 80-character label is cut to 57
            // characters plus an ellipsis.
            patch.Label = "  Raise   the\nroof ";
            Assert.Equal("«Raise the roof» — 2 joints, 1 member", UndoHistory.Describe(patch));
            patch.Label = new string('x', 80);
            Assert.Equal("«" + new string('x', 57) + "…» — 2 joints, 1 member", UndoHistory.Describe(patch));
            Assert.Equal("A change", UndoHistory.Describe(new SapPatch { Ops = new List<SapPatchOp> { Op("select") } }));
        }

        [Fact]
        public void SweepRemovesOnlyTheFoldersOfProcessesThatAreGone()
        {
            var root = Path.Combine(_bridge.Folder, "sweep");
            foreach (var name in new[] { "11-20261210", "22-20261210", "mine" }) Directory.CreateDirectory(Path.Combine(root, name));
            // The predicate reports whether a process id is still running. Folder 22 is removed,
            // folder 11 is kept, and "mine" has no id prefix, so it is left alone.
            UndoHistory.Sweep(root, pid => pid == 11);
            Assert.Equal(new[] { "11-20261210", "mine" }, Directory.GetDirectories(root).Select(Path.GetFileName).OrderBy(n => n));
        }
    }
}
