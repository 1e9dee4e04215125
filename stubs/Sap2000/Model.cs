// Stand-in for SAP2000 (stubs/Sap2000): what the stand-in model holds. SAP2000 itself cannot run off
// Windows, so SapModel.cs answers the plugin's calls on this plain in-memory model, and File.Save
// writes it whole as JSON. Values are kept as sent, without unit conversion.
using System.Collections.Generic;

namespace Sap2000
{
    /// <summary>
    /// Plain classes with public fields hold the model. Each named object sits in a dictionary
    /// under its name, and loads sit in lists whose rows carry their joint, frame or area name and
    /// their pattern name, so SapModel's call groups find, filter and cascade-delete them by those
    /// names. File.OpenFile rebuilds this same graph from the JSON that File.Save writes.
    /// </summary>
    public sealed class ModelData
    {
        public int Units;
        public bool[] Dof = { true, true, true, true, true, true };
        public Dictionary<string, Material> Materials = new Dictionary<string, Material>();
        public Dictionary<string, Section> Sections = new Dictionary<string, Section>();
        public Dictionary<string, double[]> Rebars = new Dictionary<string, double[]>();   // area, diameter
        public Dictionary<string, Joint> Joints = new Dictionary<string, Joint>();
        public Dictionary<string, Frame> Frames = new Dictionary<string, Frame>();
        public Dictionary<string, Area> Areas = new Dictionary<string, Area>();
        public Dictionary<string, Pattern> Patterns = new Dictionary<string, Pattern>();
        public Dictionary<string, LoadCase> Cases = new Dictionary<string, LoadCase>();
        public Dictionary<string, Combo> Combos = new Dictionary<string, Combo>();
        public List<JointLoad> JointForces = new List<JointLoad>();
        public List<JointLoad> JointDispls = new List<JointLoad>();
        public List<FrameLoad> Distributed = new List<FrameLoad>();
        public List<FrameLoad> PointLoads = new List<FrameLoad>();
        public List<AreaLoad> AreaLoads = new List<AreaLoad>();
        public Dictionary<string, int> Diaphragms = new Dictionary<string, int>();          // axis
        public Dictionary<string, MassSource> MassSources = new Dictionary<string, MassSource>();
        public Design Steel = new Design();
        public Design Concrete = new Design();
    }

    public sealed class Material
    {
        public int Type;
        public double E, Nu, Alpha, Weight, Mass;
        public double[] Steel, Concrete, Rebar;     // the overwrite calls' values, as sent
    }

    public sealed class Section
    {
        public string Shape, Material;
        public double[] Dims;
        public string[] Taper;                      // start, end
        public int[] TaperEi;                       // EI33, EI22 variation
        public string[] RebarMaterials;             // longitudinal, confinement
        public string[] RebarSizes;                 // a column's bar and tie
        public double[] Rebar;                      // the rebar call's numbers, as sent
    }

    public sealed class Joint
    {
        public double X, Y, Z;
        public bool[] Restraint = new bool[6];
        public double[] Springs = new double[6];
        public string Constraint;
        public bool Selected;
    }

    public sealed class Frame
    {
        public string I, J, Section;
        public double Angle;
        public bool[] ReleaseI = new bool[6], ReleaseJ = new bool[6];
        public double[] FixityI = new double[6], FixityJ = new double[6];
        public bool AutoOffset;
        public double OffsetI, OffsetJ, Rigid;
        public int StationType, MinSections;
        public double MaxSegment;
        public bool NoAtEnds, NoAtPointLoads;
        public double[] Modifiers = { 1, 1, 1, 1, 1, 1, 1, 1 };
        public bool Selected;
    }

    public sealed class Area
    {
        public string[] Points;
        public string Property;
    }

    public sealed class Pattern
    {
        public int Type;
        public double SelfWeight;
        public double[] Seismic;                    // dir, eccentricity, userZ, top, bottom, C, K
    }

    public sealed class LoadCase
    {
        public bool Nonlinear;
        public int Geometric;                       // 0 none, 1 P-delta
        public string Initial = "";
        public List<CaseLoad> Loads = new List<CaseLoad>();
    }

    public sealed class CaseLoad
    {
        public string Type, Name;
        public double Sf;
    }

    public sealed class Combo
    {
        public int Type;
        public List<ComboTerm> Terms = new List<ComboTerm>();
    }

    public sealed class ComboTerm
    {
        public int Kind;                            // 0 a load case, 1 a combination
        public string Name;
        public double Sf;
    }

    public sealed class JointLoad
    {
        public string Joint, Pattern, Csys;
        public double[] Values;
    }

    public sealed class FrameLoad
    {
        public string Frame, Pattern, Csys;
        public int Type, Dir;
        public double Start, End, StartValue, EndValue;     // distances from I, absolute
    }

    public sealed class AreaLoad
    {
        public string Area, Pattern, Csys;
        public int Dir, Dist;
        public double Value;
    }

    public sealed class MassSource
    {
        public bool Elements, Masses, Loads, IsDefault;
        public string[] Patterns;
        public double[] Factors;
    }

    public sealed class Design
    {
        public string Code = "";
        public bool AutoGenerate = true;
        public List<string> Combos = new List<string>();
    }
}
