/*
 * Checks Reader.Run, which builds a snapshot of the host's model, and AnalysisService.Run, which
 * can run the analysis and reads the requested result tables. Each test sets only the host answers
 * it needs on a fresh Moq mock, and all other calls give the mock's defaults. The tests cover the
 * size limits, putting units back, per-item failures kept as problems, and how result rows are
 * folded into one row per case or frame.
 */
using System.Collections.Generic;
using System.Linq;
using Moq;
using Torbelio.Sap2000;
using Xunit;

namespace IxraNex.Tests
{
    /// <summary>Reader and AnalysisService on a host whose answers the test sets.</summary>
    public class ReadTests
    {
        readonly Mock<ISapAdapter> _sap = Blank.Mock<ISapAdapter>();

        [Fact]
        public void AModelPastTheLimitsKeepsOnlyItsCountsAndLists()
        {
            // One joint more than MaxJoints marks the snapshot as truncated: counts and name lists
            // are kept, no joint coordinates are read, and the blank section name is dropped.
            _sap.Setup(s => s.PointObjGetNameList()).Returns(Blank.Names(Enumerable.Range(1, Reader.MaxJoints + 1).Select(i => i.ToString()).ToArray()));
            _sap.Setup(s => s.FrameObjGetNameList()).Returns(Blank.Names("F1"));
            _sap.Setup(s => s.PropFrameGetNameList()).Returns(Blank.Names("IPE300", ""));
            var snapshot = Reader.Run(_sap.Object);
            Assert.True(snapshot.Truncated);
            Assert.Equal(Reader.MaxJoints + 1, snapshot.JointCount);
            Assert.Equal(1, snapshot.FrameCount);
            Assert.Empty(snapshot.Joints);
            Assert.Equal(new[] { "IPE300" }, snapshot.Sections);
            _sap.Verify(s => s.PointObjGetCoordCartesian(It.IsAny<string>()), Times.Never);
        }

        [Fact]
        public void TheModelsUnitsArePutBackAndUnknownUnitsAreSaid()
        {
            // Reader works in units 6 and puts the model's units 3 back afterwards, without adding
            // a problem.
            _sap.Setup(s => s.GetPresentUnits()).Returns(3);
            Assert.Empty(Reader.Run(_sap.Object).Problems);
            _sap.Verify(s => s.SetPresentUnits(6));
            _sap.Verify(s => s.SetPresentUnits(3));

            // A mock with no units answer set gives a problem, and Reader then changes no units.
            var unknown = Blank.Mock<ISapAdapter>();
            Assert.Contains("would not say which units", Reader.Run(unknown.Object).Problems.Single());
            unknown.Verify(s => s.SetPresentUnits(It.IsAny<int>()), Times.Never);
        }

        [Fact]
        public void AJointOrFrameThatWillNotAnswerIsNamedAndReleasesAndModifiersAreKept()
        {
            _sap.Setup(s => s.PointObjGetNameList()).Returns(Blank.Names("1", "2"));
            // Joint "2" returns code 1, so it is left out of Joints and named in Problems, and the
            // failing combination case list is named the same way.
            _sap.Setup(s => s.PointObjGetCoordCartesian("2")).Returns(new SapCoords { ReturnCode = 1 });
            _sap.Setup(s => s.FrameObjGetNameList()).Returns(Blank.Names("F1"));
            _sap.Setup(s => s.FrameObjGetReleases("F1")).Returns(new SapReleases { J = new[] { false, false, false, false, true, true } });
            _sap.Setup(s => s.FrameObjGetModifiers("F1")).Returns(new SapValues { Values = new double[] { 1, 1, 1, 1, 1, 0.7, 1, 1 } });
            _sap.Setup(s => s.RespComboGetNameList()).Returns(Blank.Names("ULS"));
            _sap.Setup(s => s.RespComboGetCaseList("ULS")).Returns(new SapComboTerms { ReturnCode = 1 });
            var snapshot = Reader.Run(_sap.Object);
            Assert.Equal(new[] { "1" }, snapshot.Joints.Select(j => j.Name));
            Assert.Contains("Joint «2» would not give its coordinates.", snapshot.Problems);
            Assert.Contains("SAP2000 would not say what these combinations contain: ULS.", snapshot.Problems);
            // Modifier and release values are kept at their own indexes, so index 5 holds 0.7 and
            // true.
            Assert.Equal(0.7, snapshot.Frames.Single().Modifiers[5]);
            Assert.True(snapshot.Frames.Single().ReleaseJ[5]);
        }

        [Fact]
        public void BaseReactionsKeepTheLargestMagnitudeWithItsSignPerCase()
        {
            // For case A, component 0 has 1 and -3, so -3 is kept as the larger magnitude with its
            // sign. Component 1 gives -5 over 2, and the last component gives 1 over 0. Case B has
            // a single row.
            _sap.Setup(s => s.ResultsBaseReact()).Returns(new SapBaseReactions
            {
                Case = new[] { "A", "A", "B" },
                Values = new[] { new double[] { 1, -5, 0, 0, 0, 0 }, new double[] { -3, 2, 0, 0, 0, 1 }, new double[] { 4, 0, 0, 0, 0, 0 } },
            });
            // Run false reads results without analysing, and base reactions are read although Read
            // is not given.
            var results = AnalysisService.Run(_sap.Object, new AnalyzeRequest { Run = false });
            Assert.Equal(new double[] { -3, -5, 0, 0, 0, 1 }, results.Base.Single(b => b.Name == "A").F);
            Assert.Equal(4, results.Base.Single(b => b.Name == "B").F[0]);
            Assert.False(results.Ran);
            _sap.Verify(s => s.AnalyzeRunAnalysis(), Times.Never);
        }

        [Fact]
        public void FrameForcesAreEnvelopedPerFrameAndCase()
        {
            // For case A, P has 1 and -2, so Max is 1 and Min is -2, and M3 has 3 and 7, so Max is
            // 7 and Min is 3. Case B's single row makes 5 both its Max and its Min.
            _sap.Setup(s => s.ResultsFrameForce("ALL")).Returns(new SapFrameForces
            {
                Obj = new[] { "F1", "F1", "F1" }, Case = new[] { "A", "A", "B" },
                P = new double[] { 1, -2, 5 }, V2 = new double[3], V3 = new double[3], T = new double[3], M2 = new double[3], M3 = new double[] { 3, 7, -1 },
            });
            var frames = AnalysisService.Run(_sap.Object, new AnalyzeRequest { Run = false, Read = new List<string> { "frames" } }).Frames;
            var a = frames.Single(f => f.Name == "A");
            Assert.Equal(new[] { 1.0, 7 }, new[] { a.Max[0], a.Max[5] });
            Assert.Equal(new[] { -2.0, 3 }, new[] { a.Min[0], a.Min[5] });
            Assert.Equal(5, frames.Single(f => f.Name == "B").Min[0]);
        }

        [Fact]
        public void ModalCasesAreDeselectedBeforeTheOtherTables()
        {
            // Two modal rows give modes 1 and 2 in row order. The second row has no Ux value and
            // reads as 0, and periods come from the ratio table, so ResultsModalPeriod is never
            // called.
            _sap.Setup(s => s.LoadCasesGetNameList()).Returns(Blank.Names("DEAD", "MODAL"));
            _sap.Setup(s => s.ResultsModalParticipatingMassRatios()).Returns(new SapModalRatios
                { Case = new[] { "MODAL", "MODAL" }, Period = new[] { 0.5, 0.2 }, Ux = new[] { 0.8 } });
            var results = AnalysisService.Run(_sap.Object, new AnalyzeRequest { Run = false });
            Assert.Equal(new[] { 1, 2 }, results.Modes.Select(m => m.Mode));
            Assert.Equal(new double?[] { 0.8, 0 }, results.Modes.Select(m => m.Ux));
            // "MODAL" is selected once, while "DEAD" is selected twice, consistent with the modal
            // case being deselected again before the other tables are read.
            _sap.Verify(s => s.ResultsSetupSetCaseSelectedForOutput("MODAL"), Times.Once);
            _sap.Verify(s => s.ResultsSetupSetCaseSelectedForOutput("DEAD"), Times.Exactly(2));
            _sap.Verify(s => s.ResultsModalPeriod(), Times.Never);
        }

        [Fact]
        public void DesignRowsJoinTheirErrorsAndWarnings()
        {
            // The steel design start returns 1, which gives one problem and an empty Design list,
            // and the concrete beam rows are then merged per frame.
            _sap.Setup(s => s.DesignSteelStartDesign()).Returns(1);
            _sap.Setup(s => s.DesignConcreteGetSummaryResultsBeam("ALL")).Returns(new SapConcreteBeams
            {
                Frame = new[] { "B1", "B1", "B1" }, TopArea = new[] { 0.001, 0.003, 0.002 }, TopCombo = new[] { "C1", "C2", "C3" },
                Error = new[] { "E1", " E1 ", "E2" }, Warning = new[] { "", "W1", null },
            });
            var results = AnalysisService.Run(_sap.Object, new AnalyzeRequest { Run = false, Design = true, Concrete = true });
            Assert.Contains("would not start the steel design (code 1)", results.Problems.Single());
            Assert.Empty(results.Design);
            var beam = results.Concrete.Beams.Single();
            // The largest top area, 0.003, is kept together with its own combination, C2.
            Assert.Equal(0.003, beam.Top);
            Assert.Equal("C2", beam.TopCombo);
            // Errors are trimmed and repeats are dropped before joining with "; ", and empty or
            // null warnings are left out.
            Assert.Equal("E1; E2", beam.Error);
            Assert.Equal("W1", beam.Warning);
        }

        [Fact]
        public void ASavedModelRunsAsItIsAndARefusedRunIsSaid()
        {
            // The model already has a file on disk, so it is not saved again before running. The
            // run returns code 2, which leaves Ran false and adds a problem naming the code.
            var folder = Temp.Folder();
            try
            {
                var file = System.IO.Path.Combine(folder, "m.sdb");
                System.IO.File.WriteAllText(file, "");
                _sap.Setup(s => s.GetModelFilename()).Returns(file);
                _sap.Setup(s => s.AnalyzeRunAnalysis()).Returns(2);
                var results = AnalysisService.Run(_sap.Object, new AnalyzeRequest());
                _sap.Verify(s => s.FileSave(It.IsAny<string>()), Times.Never);
                Assert.False(results.Ran);
                Assert.Contains("would not run the analysis (code 2)", results.Problems[0]);
            }
            finally { Temp.Remove(folder); }
        }
    }
}
