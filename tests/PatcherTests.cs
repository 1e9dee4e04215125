/*
 * Checks Patcher against a Moq mock of ISapAdapter, where only the calls a test sets up give
 * anything other than the mock's defaults. Apply wraps the given ops in a patch titled "T" and
 * runs Everything on it. Each test then reads Notes, Problems, Applied, Stopped, Reason and
 * NewModel and verifies which host calls were made. xUnit builds a new class instance for each
 * test, so the mock and the Patcher start fresh every time.
 */
using System.Collections.Generic;
using System.Linq;
using Moq;
using Torbelio.Sap2000;
using Xunit;

namespace IxraNex.Tests
{
    public class PatcherTests
    {
        readonly Mock<ISapAdapter> _sap = Blank.Mock<ISapAdapter>();
        readonly Patcher _patcher;

        /// <summary>
        /// The Patcher gets the mock's object, so every host call it makes can be set up and
        /// verified on _sap.
        /// </summary>
        public PatcherTests() { _patcher = new Patcher(_sap.Object); }

        void Apply(params SapPatchOp[] ops) => _patcher.Everything(new SapPatch { Title = "T", Ops = ops.ToList() });

        [Fact]
        public void AnUnknownKindOrAMissingFieldIsANoteAndTheRestStillRuns()
        {
            // Sends four ops: an unknown kind, material.set with no material, joint.move whose
            // one-element Deltas counts as missing, and a frame.section that is valid.
            Apply(new SapPatchOp { Kind = "roof.paint" }, new SapPatchOp { Kind = "material.set" },
                new SapPatchOp { Kind = "joint.move", Name = "3", Deltas = new[] { 1.0 } },
                new SapPatchOp { Kind = "frame.section", Name = "B1", SectionName = "HEB" });
            Assert.Equal(new[]
            {
                "«roof.paint» is not something this version of the plugin knows how to do — update the plugin (skipped)",
                "«material.set» arrived without its material (skipped)",
                "«joint.move» arrived without its deltas (skipped)",
            }, _patcher.Notes);
            // The three skipped ops become notes, not problems; they neither stop the run nor
            // count as applied.
            Assert.Equal(1, _patcher.Applied);
            Assert.True(_patcher.Problems.Count == 0 && !_patcher.Stopped);
            _sap.Verify(s => s.FrameObjSetSection("B1", "HEB"));
        }

        [Fact]
        public void FiveRefusalsInARowStopItWithTheReason()
        {
            // Every set-section call returns 1, a refusal, and the model reports itself locked.
            _sap.Setup(s => s.FrameObjSetSection(It.IsAny<string>(), It.IsAny<string>())).Returns(1);
            _sap.Setup(s => s.GetModelIsLocked()).Returns(true);
            Apply(Enumerable.Range(1, 7).Select(i => new SapPatchOp { Kind = "frame.section", Name = "F" + i, SectionName = "S" }).ToArray());
            Assert.True(_patcher.Stopped);
            Assert.StartsWith("The SAP2000 model is locked", _patcher.Reason);
            Assert.Equal(_patcher.Reason, _patcher.Problems[0]);
            Assert.Equal(0, _patcher.Applied);
            // After five refusals in a row the Patcher stops, so two of the seven ops never reach
            // the host. The lock message becomes the Reason and the first problem, and Applied
            // stays 0.
            _sap.Verify(s => s.FrameObjSetSection(It.IsAny<string>(), "S"), Times.Exactly(5));
        }

        [Fact]
        public void FiveRefusalsWithNoReasonToGiveDoNotStopIt()
        {
            // The same refusals, with the model not locked and the pattern list answering, give no
            // reason to stop, so all seven run and each adds a problem.
            _sap.Setup(s => s.FrameObjSetSection(It.IsAny<string>(), It.IsAny<string>())).Returns(1);
            _sap.Setup(s => s.LoadPatternsGetNameList()).Returns(new SapNameList { Names = new[] { "DEAD" } });
            Apply(Enumerable.Range(1, 7).Select(i => new SapPatchOp { Kind = "frame.section", Name = "F" + i, SectionName = "S" }).ToArray());
            Assert.False(_patcher.Stopped);
            Assert.Equal(7, _patcher.Problems.Count);
        }

        [Fact]
        public void AComboSentAgainIsDeletedFirst()
        {
            // The host already holds "ULS", and sending "uls" matches it without regard to case,
            // so it is deleted first. The first "NEW" is not on the host's list, but the second
            // one is deleted once before it is set again.
            _sap.Setup(s => s.RespComboGetNameList()).Returns(new SapNameList { Names = new[] { "ULS" } });
            var terms = new List<SapComboTerm> { new SapComboTerm { Name = "G", Sf = 1.35 }, new SapComboTerm { Name = "SLS", Sf = 1, Combo = true } };
            Apply(new SapPatchOp { Kind = "combo.set", Combo = new SapCombo { Name = "uls", Terms = terms } },
                new SapPatchOp { Kind = "combo.set", Combo = new SapCombo { Name = "NEW" } },
                new SapPatchOp { Kind = "combo.set", Combo = new SapCombo { Name = "NEW" } });
            _sap.Verify(s => s.RespComboDelete("uls"), Times.Once);
            _sap.Verify(s => s.RespComboDelete("NEW"), Times.Once);
            _sap.Verify(s => s.RespComboSetCaseList("uls", 0, "G", 1.35));
            // Terms are set in list order with indexes 0 and 1, and a term flagged Combo is sent
            // the same way.
            _sap.Verify(s => s.RespComboSetCaseList("uls", 1, "SLS", 1));
        }

        [Fact]
        public void ASeismicCoefficientReadBackDifferentlyIsAProblem()
        {
            // Reading the type fails with return code 1, so the pattern is added before its
            // coefficient is set. The coefficient read back has C 0.1 where 0.12 was sent, which
            // gives one problem quoting both sets of values.
            _sap.Setup(s => s.LoadPatternsGetLoadType("EQX")).Returns(new SapNumber { ReturnCode = 1 });
            _sap.Setup(s => s.AutoSeismicGetUserCoefficient("EQX")).Returns(new SapUserCoefficient { Dir = 1, Ecc = 0.05, C = 0.1, K = 1 });
            Apply(new SapPatchOp { Kind = "pattern.seismic", Seismic = new SapSeismic { Name = "EQX", Dir = 1, Ecc = 0.05, C = 0.12, K = 1 } });
            _sap.Verify(s => s.LoadPatternsAdd("EQX", 5, 0, true));
            _sap.Verify(s => s.AutoSeismicSetUserCoefficient("EQX", 1, 0.05, false, 0, 0, 0.12, 1));
            Assert.StartsWith("SAP2000 holds «EQX» as direction 1, eccentricity 0.05, C 0.1, K 1 — it was sent direction 1, eccentricity 0.05, C 0.12", _patcher.Problems.Single());
        }

        [Fact]
        public void NoEarthquakeGoesOnAPatternOfAnotherType()
        {
            // "G" already exists with load type 1, so the earthquake is refused with a problem and
            // no coefficient is ever written.
            _sap.Setup(s => s.LoadPatternsGetLoadType("G")).Returns(new SapNumber { Value = 1 });
            Apply(new SapPatchOp { Kind = "pattern.seismic", Seismic = new SapSeismic { Name = "G", C = 0.1 } });
            Assert.Contains("another type (1)", _patcher.Problems.Single());
            _sap.Verify(s => s.AutoSeismicSetUserCoefficient(It.IsAny<string>(), It.IsAny<int>(), It.IsAny<double>(), It.IsAny<bool>(),
                It.IsAny<double>(), It.IsAny<double>(), It.IsAny<double>(), It.IsAny<double>()), Times.Never);
        }

        [Fact]
        public void DesignCombosSwitchAutoGenerationBackOnWhenANameIsRefused()
        {
            // The host holds "OLD" and "A", and the request asks for "A" and "B". Auto generation
            // is switched off, "OLD" is cleared, "A" is left as it is, and because "B" is refused
            // auto generation is switched back on. Concrete is untouched because only Steel is
            // set.
            _sap.Setup(s => s.DesignSteelGetComboStrength()).Returns(new SapNameList { Names = new[] { "OLD", "A" } });
            _sap.Setup(s => s.DesignSteelSetComboStrength("B", true)).Returns(1);
            Apply(new SapPatchOp { Kind = "design.combos", Steel = true, Names = new List<string> { "A", "B" } });
            _sap.Verify(s => s.DesignSteelSetComboAutoGenerate(false));
            _sap.Verify(s => s.DesignSteelSetComboStrength("OLD", false));
            _sap.Verify(s => s.DesignSteelSetComboStrength("A", false), Times.Never);
            _sap.Verify(s => s.DesignSteelSetComboAutoGenerate(true));
            _sap.Verify(s => s.DesignConcreteSetComboAutoGenerate(It.IsAny<bool>()), Times.Never);
            Assert.Equal(new[] { "DesignSteel.SetComboStrength B -> returned 1" }, _patcher.Problems);
        }

        [Fact]
        public void ABlankHostGetsANewModelAndItsUnitsBack()
        {
            // A blank host gets a new model in units 6, works in units 6, and then gets its own
            // units 3 back.
            _sap.Setup(s => s.GetPresentUnits()).Returns(3);
            Apply(new SapPatchOp { Kind = "joint.add", Joint = new SapJoint { Name = "1" } });
            Assert.True(_patcher.NewModel);
            _sap.Verify(s => s.InitializeNewModel(6));
            _sap.Verify(s => s.SetPresentUnits(6));
            _sap.Verify(s => s.SetPresentUnits(3));
        }
    }
}
