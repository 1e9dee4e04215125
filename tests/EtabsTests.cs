/*
 * Exercises the library's ETABS paths by handing a mock IEtabsAdapter to TableService, Reader,
 * EtabsReader, AnalysisService, Patcher and Builder, and by calling EtabsResultsReader.Num and
 * EtabsCodes directly. Each test sets up replies on the mock, runs one entry point, and checks
 * both its answer and the calls it made on the host, such as which cases were made visible and
 * which units were set and restored. In the cases shown, a host refusal or throw becomes a problem
 * message and the rest of the work goes on. The patch and level tests repeat their calls on a
 * SAP2000 mock to show those ETABS operations are skipped there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Moq;
using Torbelio.Sap2000;
using Xunit;

namespace IxraNex.Tests
{
    /// <summary>The library's calls for an ETABS caller, which hands in its own IEtabsAdapter.</summary>
    public class EtabsTests
    {
        readonly Mock<IEtabsAdapter> _etabs = Blank.Mock<IEtabsAdapter>();

        /// <summary>
        /// Builds a table reply from field names and rows, with one string per field in each row.
        /// </summary>
        static EtabsTableData Table(string[] fields, params string[][] rows) => new EtabsTableData { Fields = fields, Rows = rows.ToList() };

        [Fact]
        public void Job16_TablesAreReadFoundAndListed()
        {
            _etabs.Setup(e => e.GetPresentUnits()).Returns(3);
            _etabs.Setup(e => e.LoadCasesGetNameList()).Returns(Blank.Names("Dead", ""));
            _etabs.Setup(e => e.RespComboGetNameList()).Returns(Blank.Names("C1"));
            _etabs.Setup(e => e.ReadTable("Story Drifts", null, "")).Returns(Table(new[] { "Story", "Drift" },
                new[] { "S1", "0.01" }, new[] { "S2", "0.02" }, new[] { "Roof", "0.03" }));
            // Find "s" matches S1 and S2 but not Roof, so Total is 2, while Limit 1 keeps only the
            // first match.
            var reply = TableService.Read(_etabs.Object, new TableRequest { Key = "Story Drifts", Find = "s", Limit = 1 });
            Assert.Equal(2, reply.Total);
            Assert.Equal(new[] { "S1", "0.01" }, reply.Rows.Single());
            // The empty case name is dropped from the cases made visible. Units go from the 3 that
            // was read to 6 for the read, and then back to 3.
            _etabs.Verify(e => e.SetDisplayCases(new[] { "Dead", "C1" }));
            _etabs.Verify(e => e.SetPresentUnits(6));
            _etabs.Verify(e => e.SetPresentUnits(3));

            _etabs.Setup(e => e.ReadTable("Nothing", null, "")).Returns(new EtabsTableData { ReturnCode = 1 });
            // A table read answering ReturnCode 1 comes back as a single problem that names the
            // endpoint.
            Assert.Contains("GET /tables", TableService.Read(_etabs.Object, new TableRequest { Key = "Nothing" }).Problems.Single());

            _etabs.Setup(e => e.Tables()).Returns(new List<EtabsTableInfo>
            {
                new EtabsTableInfo { Key = "Story Drifts", Empty = true }, new EtabsTableInfo { Key = "Base Reactions" },
                new EtabsTableInfo { Key = "Joint Displacements", Name = "Drifts at joints" },
            });
            // DRIFT matches Story Drifts by its key even though it is empty, and Joint
            // Displacements by its name, but not Base Reactions. The expected order differs from
            // the setup's order.
            Assert.Equal(new[] { "Joint Displacements", "Story Drifts" }, TableService.List(_etabs.Object, "DRIFT").Tables.Select(t => t.Key));
        }

        [Fact]
        public void Job17_ReaderWalksWhatOnlyEtabsHas()
        {
            _etabs.Setup(e => e.PointObjGetNameList()).Returns(Blank.Names("1", "2", "M"));
            _etabs.Setup(e => e.FrameObjGetNameList()).Returns(Blank.Names("F1"));
            _etabs.Setup(e => e.FrameObjGetPoints("F1")).Returns(new SapEnds { I = "1", J = "2" });
            _etabs.Setup(e => e.PointLabels()).Returns(new EtabsLabels { Names = new[] { "1" }, Labels = new[] { "L1" }, Stories = new[] { "Story1" } });
            _etabs.Setup(e => e.PointDiaphragm("M")).Returns("D1");
            _etabs.Setup(e => e.FrameDesignOrientation("F1")).Returns(2);
            _etabs.Setup(e => e.ReadStories()).Throws(new InvalidOperationException());
            // Joint M lies on diaphragm D1 and nothing uses it, so it is dropped and JointCount
            // falls to 2. Frame orientation 2 is expected to read as beam.
            var snapshot = Reader.Run(_etabs.Object);
            Assert.Equal("ETABS", snapshot.Program);
            Assert.Equal(new[] { "1", "2" }, snapshot.Joints.Select(j => j.Name));
            Assert.Equal(2, snapshot.JointCount);
            Assert.Equal(new[] { "Story1", "L1" }, new[] { snapshot.Joints[0].Story, snapshot.Joints[0].Label });
            Assert.Equal("beam", snapshot.Frames.Single().Orientation);
            // A throw from ReadStories becomes a problem naming the exception type, and the rest
            // of the snapshot is still read.
            Assert.Contains("ETABS would not give the stories (InvalidOperationException).", snapshot.Problems);
        }

        [Fact]
        public void OnlyLooseMassPointsAreDropped()
        {
            SnapJoint Joint(string name, bool held = false) => new SnapJoint { Name = name, Diaphragm = "D1", Restraint = held ? new[] { true } : null };
            var snapshot = new SapSnapshot { JointCount = 6 };
            snapshot.Joints.AddRange(new[] { Joint("used"), Joint("loose"), Joint("held", true), Joint("loaded"), Joint("corner"),
                new SnapJoint { Name = "free" } });
            snapshot.Frames.Add(new SnapFrame { I = "used", J = "free" });
            snapshot.Areas.Add(new SapArea { Points = new[] { "corner" } });
            snapshot.JointLoads.Add(new SnapJointLoad { Joint = "loaded" });
            // Only loose is dropped, because it sits on a diaphragm and is not restrained, a frame
            // end, an area point or loaded. Each other joint has at least one of those uses, and
            // free also has no diaphragm.
            EtabsReader.DropMassPoints(snapshot);
            Assert.Equal(new[] { "used", "held", "loaded", "corner", "free" }, snapshot.Joints.Select(j => j.Name));
            Assert.Equal(5, snapshot.JointCount);
        }

        [Fact]
        public void Job18_AnalysisReadsEtabsTablesFoldedToOneRowEach()
        {
            _etabs.Setup(e => e.LoadCasesGetNameList()).Returns(Blank.Names("Dead", "Modal"));
            _etabs.Setup(e => e.ResultsModalParticipatingMassRatios()).Returns(new SapModalRatios { Case = new[] { "Modal" }, Period = new[] { 0.4 } });
            _etabs.Setup(e => e.StoryDrifts()).Returns(new List<EtabsStoryDrift>
            {
                new EtabsStoryDrift { Story = "S1", Case = "Dead", Direction = "X", Drift = 0.001 },
                new EtabsStoryDrift { Story = "S1", Case = "Dead", Direction = "X", Drift = -0.004 },
                new EtabsStoryDrift { Story = "S1", Case = "Dead", Direction = "Y", Drift = 0.002 },
            });
            _etabs.Setup(e => e.ReadTable("Story Forces", null, "")).Returns(Table(new[] { "Story", "OutputCase", "Location", "P", "VX" },
                new[] { "S1", "Dead", "Top", "-99", "0" }, new[] { "S1", "Dead", "Bottom", "-5", "1" }, new[] { "S1", "Dead", "Bottom", "-7", "-0,5" }));
            _etabs.Setup(e => e.PierForces()).Returns(new List<EtabsPierForce>
            {
                new EtabsPierForce { Story = "S1", Pier = "P1", Case = "Dead", Location = "Top", F = new double[] { 1, -8, 0, 0, 0, 0 } },
                new EtabsPierForce { Story = "S1", Pier = "P1", Case = "Dead", Location = "Top", F = new double[] { -3, 2, 0, 0, 0, 0 } },
            });
            _etabs.Setup(e => e.ShearWallPierSummary()).Throws(new InvalidOperationException("not designed"));

            var results = AnalysisService.Run(_etabs.Object, new AnalyzeRequest { Run = false, Read = new List<string> { "stories", "piers" } }).Etabs;
            // Only Dead is made visible. Modal, the case the modal ratios name, is left out.
            _etabs.Verify(e => e.SetDisplayCases(new[] { "Dead" }));
            // Drift rows fold per story, case and direction to the value of largest magnitude,
            // keeping its sign, so X's 0.001 and -0.004 give -0.004.
            Assert.Equal(new[] { -0.004, 0.002 }, results.Drifts.Select(d => d.Drift));
            var force = results.Forces.Single();
            // Only the two Bottom rows count. P folds -5 and -7 to -7, and VX folds 1 and -0,5 (a
            // comma decimal) to 1, while the Top row's -99 is not taken.
            Assert.Equal(new[] { -7, 1.0 }, force.F.Take(2));
            // Pier rows fold component by component in the same way: 1 and -3 give -3, and -8 and
            // 2 give -8.
            Assert.Equal(new double[] { -3, -8, 0, 0, 0, 0 }, results.Piers.Single().F);
            // The throwing shear wall summary is the only problem, and the other reads still
            // answer.
            Assert.Equal("ETABS would not give the shear wall design (InvalidOperationException: not designed).", results.Problems.Single());
        }

        [Fact]
        public void NumReadsAPointFirstAndACommaOnlyWithoutOne()
        {
            Assert.Equal(2500, EtabsResultsReader.Num(" 2.5E3 "));
            Assert.Equal(-0.5, EtabsResultsReader.Num("-0,5"));
            // A point anywhere makes a comma invalid rather than a thousands separator, so 1,234.5
            // reads as 0. So does any text that will not parse, and null.
            Assert.Equal(0, EtabsResultsReader.Num("1,234.5"));
            Assert.Equal(0, EtabsResultsReader.Num("n/a"));
            Assert.Equal(0, EtabsResultsReader.Num(null));
        }

        [Fact]
        public void Job19_EtabsOpsGoThroughItsOwnInterfaceAndAreSkippedOnSap2000()
        {
            _etabs.Setup(e => e.ReadStories()).Returns(new EtabsStories { Base = 1.5 });
            var ops = new List<SapPatchOp>
            {
                new SapPatchOp { Kind = "story.set", StoryNames = new[] { "S1", "S2" }, StoryHeights = new[] { 3.0, 3.0 } },
                new SapPatchOp { Kind = "area.property.set", AreaProperty = new SapAreaProperty { Name = "W200", Kind = "wall", Material = "C30", Thickness = 0.2 } },
                new SapPatchOp { Kind = "area.diaphragm", Name = "A1" },
                new SapPatchOp { Kind = "pier.set", Name = "F1", On = "frame", Value = "P1" },
                new SapPatchOp { Kind = "spectrum.function", Spectrum = new SapSpectrum { Name = "RS", Periods = new[] { 0.0 }, Values = new[] { 1.0 }, Damping = 0 } },
                new SapPatchOp { Kind = "case.spectrum", SpectrumCase = new SapSpectrumCase { Name = "EX", Function = "RS", Scale = 9.81 } },
                new SapPatchOp { Kind = "modal.modes", Modal = new SapModal { Name = "Modal", MaxModes = 12, MinModes = 20 } },
                new SapPatchOp { Kind = "load.area", AreaLoad = new SapAreaLoad { Area = "A1", Pattern = "Live", Value = 2 } },
            };
            var patcher = new Patcher(_etabs.Object);
            patcher.Everything(new SapPatch { Ops = ops });
            Assert.Equal(ops.Count, patcher.Applied);
            // The stories keep the base elevation of 1.5 that ReadStories answered.
            _etabs.Verify(e => e.SetStories(1.5, new[] { "S1", "S2" }, new[] { 3.0, 3.0 }));
            _etabs.Verify(e => e.SetWallProperty("W200", 1, "C30", 0.2));
            // An area.diaphragm op with no Value sends None.
            _etabs.Verify(e => e.AreaSetDiaphragm("A1", "None"));
            _etabs.Verify(e => e.FrameSetPier("F1", "P1"));
            // A damping of 0 is sent as 0.05.
            _etabs.Verify(e => e.SetSpectrumFunction("RS", new[] { 0.0 }, new[] { 1.0 }, 0.05));
            // With no direction given, the spectrum case goes as X, with 0 and an empty string for
            // the remaining values.
            _etabs.Verify(e => e.SetSpectrumCase("EX", "X", "RS", 9.81, 0, ""));
            // MinModes 20 is above MaxModes 12, so 12 is sent for both.
            _etabs.Verify(e => e.SetModalModes("Modal", 12, 12));
            _etabs.Verify(e => e.AreaObjDeleteLoadUniformToFrame("A1", "Live"));
            _etabs.Verify(e => e.AreaSetLoadUniform("A1", "Live", 2, 6));

            var sap = Blank.Mock<ISapAdapter>();
            var skipped = new Patcher(sap.Object);
            skipped.Everything(new SapPatch { Ops = ops.Take(2).ToList() });
            // On a SAP2000 adapter, each ETABS op is noted as skipped and none counts as applied.
            Assert.Equal("«story.set» is an ETABS change and SAP2000 has no such thing (skipped)", skipped.Notes[0]);
            Assert.Equal(0, skipped.Applied);
        }

        [Fact]
        public void LevelsAreAskedOnceForEveryElevationAndARefusalSaysWhy()
        {
            _etabs.Setup(e => e.EnsureStories(It.IsAny<IEnumerable<double>>())).Returns(1);
            _etabs.Setup(e => e.StoryProblem).Returns("two levels 1 mm apart");
            var builder = new Builder(_etabs.Object);
            builder.Joints(new[] { new SapJoint { Name = "1", Z = 0 }, new SapJoint { Name = "2", Z = 3 } });
            // Every joint elevation goes in a single EnsureStories call, and a non-zero answer
            // becomes a problem quoting StoryProblem.
            _etabs.Verify(e => e.EnsureStories(new[] { 0.0, 3.0 }), Times.Once);
            Assert.Equal("Stories: two levels 1 mm apart -> returned 1", builder.Problems.Single());

            var sap = Blank.Mock<ISapAdapter>();
            new Builder(sap.Object).Levels(new[] { 0.0 });
            // On a SAP2000 adapter, Levels makes no call at all.
            Assert.Empty(sap.Invocations);
        }

        [Fact]
        public void Job20_DesignCodesAreNamedAsPeopleWriteThem()
        {
            // Code names are trimmed, upper-cased and spaced between letters and digits. A name
            // already written that way stays as it is, and null answers null.
            Assert.Equal("AISC 360-16", EtabsCodes.Steel(" aisc360-16 "));
            Assert.Equal("ACI 318-19", EtabsCodes.Concrete("ACI318-19"));
            Assert.Equal("NZS 3101", EtabsCodes.Concrete("NZS 3101"));
            Assert.Null(EtabsCodes.Steel(null));
        }
    }
}
