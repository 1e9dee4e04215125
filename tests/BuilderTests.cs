/*
 * Drives Builder against a mock host adapter whose setters answer 0 unless a test sets them up,
 * then checks the exact calls Builder made and the problems and notes it gathered. The tests pin
 * down four behaviours. A refused required call becomes a problem, while a refused or throwing
 * optional call becomes a skipped note. Materials, sections and column rebar become host calls
 * with derived strengths, metres and bar names. Frame extras are sent only when set, and the stock
 * DEAD pattern is removed unless the model names it.
 */
using System.Collections.Generic;
using Moq;
using Torbelio.Sap2000;
using Xunit;

namespace IxraNex.Tests
{
    public class BuilderTests
    {
        /// <summary>
        /// Setters on this mock answer 0 unless a test sets them up, so only the calls a test
        /// arranges are refused.
        /// </summary>
        readonly Mock<ISapAdapter> _sap = Blank.Mock<ISapAdapter>();
        readonly Builder _builder;

        public BuilderTests() { _builder = new Builder(_sap.Object); }

        [Fact]
        public void ARequiredCallRefusedIsAProblemAnOptionalOneANote()
        {
            // SetMaterial answering 3 is a required refusal and lands in Problems. SetOSteel
            // answering 2 is optional and lands in Notes, with its call name and "(skipped)".
            _sap.Setup(s => s.PropMaterialSetMaterial("S", 1)).Returns(3);
            // With Fu unset, fy stands in as fu, and both expected strengths are 1.1 times it.
            _sap.Setup(s => s.PropMaterialSetOSteel("S", 355, 355, 1.1 * 355, 1.1 * 355)).Returns(2);
            _builder.Material(new SapMaterial { Name = "S", Type = 1, Fy = 355 });
            Assert.Equal(new[] { "SetMaterial S -> returned 3" }, _builder.Problems);
            Assert.Equal(new[] { "SetOSteel_1 S -> returned 2 (skipped)" }, _builder.Notes);

            _sap.Setup(s => s.ViewRefreshView(0, false)).Throws(new System.MissingMemberException("no view"));
            _builder.Soft(() => _sap.Object.ViewRefreshView(0, false), "RefreshView");
            // This is index 1 because the SetOSteel note above is Notes[0]. The exception's type
            // and message go into the note.
            Assert.Equal("RefreshView -> MissingMemberException: no view (skipped)", _builder.Notes[1]);
        }

        [Fact]
        public void RebarIsUniaxialAndTakesTheRebarOverwrite()
        {
            _builder.Material(new SapMaterial { Name = "B500", Type = Builder.Rebar, E = 2e8, Alpha = 1e-5, Fy = 500, Fu = 550 });
            _sap.Verify(s => s.PropMaterialSetMpUniaxial("B500", 2e8, 1e-5));
            // A rebar with Fy 500 and Fu 550 expects an efy of about 550 and an efu of about 605.
            _sap.Verify(s => s.PropMaterialSetORebar("B500", 500, 550, 1.1 * 500, 1.1 * 550));
            _sap.Verify(s => s.PropMaterialSetMpIsotropic(It.IsAny<string>(), It.IsAny<double>(), It.IsAny<double>(), It.IsAny<double>()), Times.Never);
        }

        [Fact]
        public void SectionsTakeTheirShapeInMetres()
        {
            _builder.Section(new SapSection { Name = "I", Material = "S", Shape = "I", Dims = new SapShapeDims { T3 = 300, T2 = 150, Tf = 10, Tw = 7 } });
            // Millimetres become metres, and because no bottom-flange dims are given, the bottom
            // repeats the top with 0.15 and 0.01.
            _sap.Verify(s => s.PropFrameSetISection("I", "S", 0.3, 0.15, 0.01, 0.007, 0.15, 0.01));
            _builder.Section(new SapSection { Name = "B", Material = "S", Shape = "box", Dims = new SapShapeDims { T3 = 200, T2 = 100, Tf = 8, Tw = 6 } });
            _sap.Verify(s => s.PropFrameSetTube("B", "S", 0.2, 0.1, 0.008, 0.006));
            var props = new SapSectionProps { Area = 0.01 };
            _builder.Section(new SapSection { Name = "G", Material = "S", Shape = "built-up", Dims = new SapShapeDims { T3 = 400, T2 = 200 }, Props = props });
            _sap.Verify(s => s.PropFrameSetGeneral("G", "S", 0.4, 0.2, props));
        }

        [Fact]
        public void AColumnsBarsAreNamedAndDefinedWhenTheHostLacksThem()
        {
            _sap.Setup(s => s.PropRebarGetRebarProps("20d")).Returns(1);
            _builder.Section(new SapSection { Name = "C", Material = "C30", Shape = "rectangle", Dims = new SapShapeDims { T3 = 400, T2 = 400 },
                Rebar = new SapRebar { Design = "column", Material = "B500", Cover = 0.04, Bars3 = 3, Bars2 = 3, Bar = 20, Tie = 10, TieSpacing = 0.15, Legs2 = 2, Legs3 = 2 } });
            // GetRebarProps answers 1 for 20d, so that bar is defined with diameter 0.02. 10d
            // answers the default 0 and is not defined.
            _sap.Verify(s => s.PropRebarSetProp("20d", It.IsAny<double>(), 0.02));
            _sap.Verify(s => s.PropRebarSetProp("10d", It.IsAny<double>(), It.IsAny<double>()), Times.Never);
            // The cover of 0.04 goes as given, and the confinement material repeats B500.
            _sap.Verify(s => s.PropFrameSetRebarColumn("C", "B500", "B500", 1, 1, 0.04, 0, 3, 3, "20d", "10d", 0.15, 2, 2, true));
        }

        [Fact]
        public void ReleasesOffsetsAndModifiersAreSentOnlyWhenSet()
        {
            // With all modifiers at 1 and no angle, releases or offset, none of the four optional
            // calls is made.
            _builder.Frame(new SapFrame { Name = "F", I = "1", J = "2", Section = "S", Modifiers = new double[] { 1, 1, 1, 1, 1, 1, 1, 1 } });
            _sap.Verify(s => s.FrameObjSetReleases("F", It.IsAny<bool[]>(), It.IsAny<bool[]>(), It.IsAny<double[]>(), It.IsAny<double[]>()), Times.Never);
            _sap.Verify(s => s.FrameObjSetEndLengthOffset("F", It.IsAny<bool>(), It.IsAny<double>(), It.IsAny<double>(), It.IsAny<double>()), Times.Never);
            _sap.Verify(s => s.FrameObjSetModifiers("F", It.IsAny<double[]>()), Times.Never);
            _sap.Verify(s => s.FrameObjSetLocalAxes("F", It.IsAny<double>()), Times.Never);

            var pinned = new[] { false, false, false, false, true, true };
            _builder.Frame(new SapFrame { Name = "G", I = "1", J = "2", Section = "S", Angle = 90, ReleaseJ = pinned, OffsetI = 0.2,
                Modifiers = new double[] { 1, 1, 1, 1, 1, 0.5, 1, 1 } });
            _sap.Verify(s => s.FrameObjSetLocalAxes("G", 90));
            // Only J is pinned, yet both ends and both fixity arrays are sent, with the rest as
            // false and zero.
            _sap.Verify(s => s.FrameObjSetReleases("G", new bool[6], pinned, new double[6], new double[6]));
            _sap.Verify(s => s.FrameObjSetEndLengthOffset("G", false, 0.2, 0, 1));
            _sap.Verify(s => s.FrameObjSetModifiers("G", It.IsAny<double[]>()));
        }

        [Fact]
        public void TheStockDeadPatternGoesUnlessTheModelDeclaresIt()
        {
            _builder.Loading(new SapExport { Patterns = new List<SapPattern> { new SapPattern { Name = "G", Type = 1 } } });
            _sap.Verify(s => s.LoadPatternsDelete("DEAD"), Times.Once);
            _sap.Verify(s => s.LoadCasesDelete(It.IsAny<string>()), Times.Never);

            // This uses a fresh mock, so the Never check cannot see the deletion made by the first
            // builder.
            var declared = Blank.Mock<ISapAdapter>();
            new Builder(declared.Object).Loading(new SapExport { Patterns = new List<SapPattern> { new SapPattern { Name = "DEAD", Type = 1 } } });
            declared.Verify(s => s.LoadPatternsDelete(It.IsAny<string>()), Times.Never);
        }
    }
}
