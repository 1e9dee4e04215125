// Stand-in for SAP2000's SapModel object, the live model SAP2000 hands a plugin's Main. SAP2000 is a
// Windows CAD host and cannot run here, so this plain in-memory model (Model.cs) answers the calls
// that DynamicAdapter makes and no other, with the members those calls name, so that LateBound
// binds them. A setter stores, a getter answers from what was stored, a delete removes, each
// answering 0; a call that names something the model does not have, or adds a name already taken,
// answers 1. There is no solver: RunAnalysis marks the cases finished, base reactions balance the
// joint forces, and the joint, frame, modal and design tables answer no rows.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Sap2000
{
    /// <summary>
    /// Each API property gets one group object, built once in the constructor. Every group is a
    /// Part over this same SapModel and reads Data afresh through D, so Replace, reached from
    /// InitializeNewModel, File.NewBlank and File.OpenFile, swaps the model under all groups at
    /// once and also clears the lock, the analysis flag and the output selection. Deleting a joint,
    /// frame, area, pattern, case or combination also removes the loads, case loads, combination
    /// terms, mass-source entries or design selections named after it. Results, StartDesign and
    /// design summaries answer 1 until RunAnalysis sets Analysed, and unlocking clears it again.
    /// Output selection lives on SapModel rather than in ModelData, so Save does not write it.
    /// </summary>
    public sealed class SapModel
    {
        internal ModelData Data = new ModelData();
        internal string FileName = "";
        internal bool Locked, Analysed;
        internal readonly HashSet<string> OutputCases = new HashSet<string>();
        internal readonly HashSet<string> OutputCombos = new HashSet<string>();

        public SapModel()
        {
            File = new FileCalls(this);
            Analyze = new AnalyzeCalls(this);
            PointObj = new PointCalls(this);
            EditPoint = new EditPointCalls(this);
            FrameObj = new FrameCalls(this);
            AreaObj = new AreaCalls(this);
            PropMaterial = new MaterialCalls(this);
            PropFrame = new SectionCalls(this);
            PropRebar = new RebarCalls(this);
            LoadPatterns = new PatternCalls(this);
            LoadCases = new CaseCalls(this);
            RespCombo = new ComboCalls(this);
            ConstraintDef = new ConstraintCalls(this);
            SelectObj = new SelectCalls(this);
            SourceMass = new MassCalls(this);
            DesignSteel = new SteelDesignCalls(this);
            DesignConcrete = new ConcreteDesignCalls(this);
            Results = new ResultCalls(this);
            View = new ViewCalls(this);
        }

        public FileCalls File { get; }
        public AnalyzeCalls Analyze { get; }
        public PointCalls PointObj { get; }
        public EditPointCalls EditPoint { get; }
        public FrameCalls FrameObj { get; }
        public AreaCalls AreaObj { get; }
        public MaterialCalls PropMaterial { get; }
        public SectionCalls PropFrame { get; }
        public RebarCalls PropRebar { get; }
        public PatternCalls LoadPatterns { get; }
        public CaseCalls LoadCases { get; }
        public ComboCalls RespCombo { get; }
        public ConstraintCalls ConstraintDef { get; }
        public SelectCalls SelectObj { get; }
        public MassCalls SourceMass { get; }
        public SteelDesignCalls DesignSteel { get; }
        public ConcreteDesignCalls DesignConcrete { get; }
        public ResultCalls Results { get; }
        public ViewCalls View { get; }

        public int InitializeNewModel(int units)
        {
            Replace(new ModelData { Units = units }, "");
            return 0;
        }

        public string GetModelFilename(bool includePath) => includePath ? FileName : System.IO.Path.GetFileName(FileName);

        public bool GetModelIsLocked() => Locked;

        /// <summary>Unlocking drops the analysis results.</summary>
        public int SetModelIsLocked(bool locked)
        {
            Locked = locked;
            if (!locked) Analysed = false;
            return 0;
        }

        public int GetPresentUnits() => Data.Units;

        public int SetPresentUnits(int units)
        {
            Data.Units = units;
            return 0;
        }

        public int GetProgramInfo(ref string programName, ref string programVersion, ref string programLevel)
        {
            programName = "SAP2000";
            // These strings are fixed, whereas SAP2000 reports its own program name, version and
            // licence level here.
            programVersion = "stand-in 1.0 (stubs/Sap2000)";
            programLevel = "stand-in";
            return 0;
        }

        internal void Replace(ModelData data, string fileName)
        {
            Data = data;
            FileName = fileName;
            Locked = Analysed = false;
            OutputCases.Clear();
            OutputCombos.Clear();
        }
    }

    /// <summary>What every group of calls shares: the model, and the rules for names.</summary>
    public abstract class Part
    {
        internal readonly SapModel Model;
        internal Part(SapModel model) { Model = model; }
        internal ModelData D => Model.Data;

        internal static int Code(bool ok) => ok ? 0 : 1;

        internal static int List<T>(Dictionary<string, T> items, ref int count, ref string[] names)
        {
            names = items.Keys.ToArray();
            count = names.Length;
            return 0;
        }

        /// <summary>The name asked for when it is free, else the first free number; false when it is taken.</summary>
        internal static bool NewName<T>(Dictionary<string, T> items, string wanted, out string name)
        {
            name = wanted ?? "";
            if (name.Length > 0) return !items.ContainsKey(name);
            for (var i = items.Count + 1; ; i++)
                if (!items.ContainsKey(name = i.ToString())) return true;
        }

        internal static T[] Column<TRow, T>(List<TRow> rows, Func<TRow, T> pick) => rows.Select(pick).ToArray();
    }

    public sealed class FileCalls : Part
    {
        internal FileCalls(SapModel model) : base(model) { }

        static readonly JsonSerializerSettings Json = new JsonSerializerSettings
            { ObjectCreationHandling = ObjectCreationHandling.Replace, Formatting = Formatting.Indented };

        /// <summary>A blank model: only the load pattern DEAD and its linear static case, and no file name.</summary>
        public int NewBlank()
        {
            var data = new ModelData { Units = D.Units };
            data.Patterns["DEAD"] = new Pattern { Type = 1, SelfWeight = 1 };
            data.Cases["DEAD"] = new LoadCase();
            data.Cases["DEAD"].Loads.Add(new CaseLoad { Type = "Load", Name = "DEAD", Sf = 1 });
            Model.Replace(data, "");
            return 0;
        }

        /// <summary>Writes the whole model to the path, which becomes its name; no path saves to its own file.</summary>
        public int Save(string fileName = "")
        {
            var path = string.IsNullOrEmpty(fileName) ? Model.FileName : fileName;
            if (string.IsNullOrEmpty(path)) return 1;
            try
            {
                path = System.IO.Path.GetFullPath(path);
                System.IO.File.WriteAllText(path, JsonConvert.SerializeObject(D, Json));
            }
            catch { return 1; }
            Model.FileName = path;
            return 0;
        }

        public int OpenFile(string fileName)
        {
            ModelData data;
            try { data = JsonConvert.DeserializeObject<ModelData>(System.IO.File.ReadAllText(fileName), Json); }
            catch { return 1; }
            if (data == null) return 1;
            Model.Replace(data, System.IO.Path.GetFullPath(fileName));
            return 0;
        }
    }

    public sealed class AnalyzeCalls : Part
    {
        internal AnalyzeCalls(SapModel model) : base(model) { }

        public int GetActiveDOF(ref bool[] dof)
        {
            dof = (bool[])D.Dof.Clone();
            return 0;
        }

        public int SetActiveDOF(ref bool[] dof)
        {
            if (dof == null || dof.Length != 6) return 1;
            D.Dof = (bool[])dof.Clone();
            return 0;
        }

        /// <summary>SAP2000 analyses only a model saved to a file. Every case is then finished and the model locked.</summary>
        public int RunAnalysis()
        {
            if (Model.FileName.Length == 0) return 1;
            Model.Analysed = Model.Locked = true;
            return 0;
        }

        /// <summary>4 for a finished case, 1 for one not run.</summary>
        public int GetCaseStatus(ref int numberItems, ref string[] caseName, ref int[] status)
        {
            caseName = D.Cases.Keys.ToArray();
            status = caseName.Select(c => Model.Analysed ? 4 : 1).ToArray();
            numberItems = caseName.Length;
            return 0;
        }
    }

    public sealed class PointCalls : Part
    {
        internal PointCalls(SapModel model) : base(model) { }

        /// <summary>
        /// cSys is ignored and the coordinates are stored as given, whereas SAP2000 reads them in
        /// the named coordinate system and converts them to global ones.
        /// </summary>
        public int AddCartesian(double x, double y, double z, ref string name, string userName, string cSys)
        {
            if (!NewName(D.Joints, userName, out name)) return 1;
            D.Joints[name] = new Joint { X = x, Y = y, Z = z };
            return 0;
        }

        /// <summary>Only a point that no frame or area uses can go.</summary>
        public int DeleteSpecialPoint(string name, int itemType)
        {
            if (!D.Joints.ContainsKey(name) || D.Frames.Values.Any(f => f.I == name || f.J == name)
                || D.Areas.Values.Any(a => a.Points.Contains(name))) return 1;
            D.Joints.Remove(name);
            D.JointForces.RemoveAll(l => l.Joint == name);
            D.JointDispls.RemoveAll(l => l.Joint == name);
            return 0;
        }

        public int GetNameList(ref int numberNames, ref string[] myName) => List(D.Joints, ref numberNames, ref myName);

        public int GetCoordCartesian(string name, ref double x, ref double y, ref double z)
        {
            if (!D.Joints.TryGetValue(name, out var joint)) return 1;
            x = joint.X;
            y = joint.Y;
            z = joint.Z;
            return 0;
        }

        public int GetRestraint(string name, ref bool[] value)
        {
            if (!D.Joints.TryGetValue(name, out var joint)) return 1;
            value = (bool[])joint.Restraint.Clone();
            return 0;
        }

        public int SetRestraint(string name, ref bool[] value)
        {
            if (!D.Joints.TryGetValue(name, out var joint) || value == null || value.Length != 6) return 1;
            joint.Restraint = (bool[])value.Clone();
            return 0;
        }

        public int SetSpring(string name, ref double[] k)
        {
            if (!D.Joints.TryGetValue(name, out var joint) || k == null || k.Length != 6) return 1;
            joint.Springs = (double[])k.Clone();
            return 0;
        }

        /// <summary>
        /// itemType is ignored here, so only the object named changes. In SAP2000, eItemType also
        /// lets the name be a group, or lets the call act on every selected object; the same holds
        /// for the other itemType arguments in these calls.
        /// </summary>
        public int SetSelected(string name, bool selected, int itemType)
        {
            if (!D.Joints.TryGetValue(name, out var joint)) return 1;
            joint.Selected = selected;
            return 0;
        }

        /// <summary>
        /// A joint holds a single constraint here and replace is ignored, whereas in SAP2000 a
        /// joint can carry several constraints and replace false adds to those it already has.
        /// </summary>
        public int SetConstraint(string name, string constraintName, int itemType, bool replace)
        {
            if (!D.Joints.TryGetValue(name, out var joint) || !D.Diaphragms.ContainsKey(constraintName)) return 1;
            joint.Constraint = constraintName;
            return 0;
        }

        public int SetLoadForce(string name, string loadPat, ref double[] value, bool replace, string cSys)
            => SetLoad(D.JointForces, name, loadPat, value, replace, cSys);

        public int SetLoadDispl(string name, string loadPat, ref double[] value, bool replace, string cSys)
            => SetLoad(D.JointDispls, name, loadPat, value, replace, cSys);

        public int DeleteLoadForce(string name, string loadPat, int itemType) => DeleteLoad(D.JointForces, name, loadPat);

        public int DeleteLoadDispl(string name, string loadPat, int itemType) => DeleteLoad(D.JointDispls, name, loadPat);

        public int GetLoadForce(string name, ref int numberItems, ref string[] pointName, ref string[] loadPat, ref int[] lcStep,
            ref string[] cSys, ref double[] f1, ref double[] f2, ref double[] f3, ref double[] m1, ref double[] m2, ref double[] m3, int itemType)
        {
            if (!D.Joints.ContainsKey(name)) return 1;
            var rows = D.JointForces.Where(l => l.Joint == name).ToList();
            numberItems = rows.Count;
            pointName = Column(rows, l => l.Joint);
            loadPat = Column(rows, l => l.Pattern);
            lcStep = new int[rows.Count];
            cSys = Column(rows, l => l.Csys);
            f1 = Column(rows, l => l.Values[0]);
            f2 = Column(rows, l => l.Values[1]);
            f3 = Column(rows, l => l.Values[2]);
            m1 = Column(rows, l => l.Values[3]);
            m2 = Column(rows, l => l.Values[4]);
            m3 = Column(rows, l => l.Values[5]);
            return 0;
        }

        /// <summary>Replacing drops the joint's loads of that pattern; otherwise the values add to one in the same system.</summary>
        int SetLoad(List<JointLoad> loads, string name, string pattern, double[] value, bool replace, string csys)
        {
            if (!D.Joints.ContainsKey(name) || !D.Patterns.ContainsKey(pattern) || value == null || value.Length != 6) return 1;
            if (replace) loads.RemoveAll(l => l.Joint == name && l.Pattern == pattern);
            var same = loads.Find(l => l.Joint == name && l.Pattern == pattern && l.Csys == csys);
            if (same == null) loads.Add(new JointLoad { Joint = name, Pattern = pattern, Csys = csys, Values = (double[])value.Clone() });
            else for (var i = 0; i < 6; i++) same.Values[i] += value[i];
            return 0;
        }

        int DeleteLoad(List<JointLoad> loads, string name, string pattern)
        {
            if (!D.Joints.ContainsKey(name)) return 1;
            loads.RemoveAll(l => l.Joint == name && l.Pattern == pattern);
            return 0;
        }
    }

    public sealed class EditPointCalls : Part
    {
        internal EditPointCalls(SapModel model) : base(model) { }

        public int ChangeCoordinates(string name, double x, double y, double z)
        {
            if (!D.Joints.TryGetValue(name, out var joint)) return 1;
            joint.X = x;
            joint.Y = y;
            joint.Z = z;
            return 0;
        }
    }

    public sealed class FrameCalls : Part
    {
        internal FrameCalls(SapModel model) : base(model) { }

        public int AddByPoint(string point1, string point2, ref string name, string propName, string userName)
        {
            if (!D.Joints.ContainsKey(point1) || !D.Joints.ContainsKey(point2) || point1 == point2
                || !D.Sections.ContainsKey(propName) || !NewName(D.Frames, userName, out name)) return 1;
            D.Frames[name] = new Frame { I = point1, J = point2, Section = propName };
            return 0;
        }

        public int Delete(string name, int itemType)
        {
            if (!D.Frames.Remove(name)) return 1;
            D.Distributed.RemoveAll(l => l.Frame == name);
            D.PointLoads.RemoveAll(l => l.Frame == name);
            return 0;
        }

        public int GetNameList(ref int numberNames, ref string[] myName) => List(D.Frames, ref numberNames, ref myName);

        public int GetPoints(string name, ref string point1, ref string point2)
        {
            if (!D.Frames.TryGetValue(name, out var frame)) return 1;
            point1 = frame.I;
            point2 = frame.J;
            return 0;
        }

        public int GetSection(string name, ref string propName, ref string sAuto)
        {
            if (!D.Frames.TryGetValue(name, out var frame)) return 1;
            propName = frame.Section;
            sAuto = "";
            return 0;
        }

        public int SetSection(string name, string propName, int itemType)
        {
            if (!D.Frames.TryGetValue(name, out var frame) || !D.Sections.ContainsKey(propName)) return 1;
            frame.Section = propName;
            return 0;
        }

        public int SetLocalAxes(string name, double ang) => Set(name, f => f.Angle = ang);

        public int SetReleases(string name, ref bool[] ii, ref bool[] jj, ref double[] startValue, ref double[] endValue)
        {
            bool[] i = ii, j = jj;
            double[] si = startValue, sj = endValue;
            if (new object[] { i, j, si, sj }.Any(v => v == null || ((Array)v).Length != 6)) return 1;
            return Set(name, f => { f.ReleaseI = i; f.ReleaseJ = j; f.FixityI = si; f.FixityJ = sj; });
        }

        public int GetReleases(string name, ref bool[] ii, ref bool[] jj, ref double[] startValue, ref double[] endValue)
        {
            if (!D.Frames.TryGetValue(name, out var frame)) return 1;
            ii = (bool[])frame.ReleaseI.Clone();
            jj = (bool[])frame.ReleaseJ.Clone();
            startValue = (double[])frame.FixityI.Clone();
            endValue = (double[])frame.FixityJ.Clone();
            return 0;
        }

        public int SetEndLengthOffset(string name, bool autoOffset, double length1, double length2, double rz)
            => Set(name, f => { f.AutoOffset = autoOffset; f.OffsetI = length1; f.OffsetJ = length2; f.Rigid = rz; });

        public int SetOutputStations(string name, int myType, double maxSegSize, int minSections,
            bool noOutPutAndDesignAtElementEnds, bool noOutPutAndDesignAtPointLoads)
            => Set(name, f =>
            {
                f.StationType = myType;
                f.MaxSegment = maxSegSize;
                f.MinSections = minSections;
                f.NoAtEnds = noOutPutAndDesignAtElementEnds;
                f.NoAtPointLoads = noOutPutAndDesignAtPointLoads;
            });

        public int SetModifiers(string name, ref double[] value)
        {
            var values = value;
            if (values == null || values.Length != 8) return 1;
            return Set(name, f => f.Modifiers = (double[])values.Clone());
        }

        public int GetModifiers(string name, ref double[] value)
        {
            if (!D.Frames.TryGetValue(name, out var frame)) return 1;
            value = (double[])frame.Modifiers.Clone();
            return 0;
        }

        public int SetSelected(string name, bool selected, int itemType) => Set(name, f => f.Selected = selected);

        /// <summary>Distances are relative to the length (0 to 1) or absolute (0 to the length); kept absolute.</summary>
        public int SetLoadDistributed(string name, string loadPat, int myType, int dir, double dist1, double dist2,
            double val1, double val2, string cSys, bool relDist, bool replace)
        {
            if (!D.Frames.ContainsKey(name) || !D.Patterns.ContainsKey(loadPat)) return 1;
            var length = Length(name);
            var scale = relDist ? length : 1;
            if (dist1 < 0 || dist1 > dist2 || dist2 * scale > length + 1e-9) return 1;
            if (replace) D.Distributed.RemoveAll(l => l.Frame == name && l.Pattern == loadPat);
            D.Distributed.Add(new FrameLoad { Frame = name, Pattern = loadPat, Type = myType, Dir = dir, Csys = cSys,
                Start = dist1 * scale, End = dist2 * scale, StartValue = val1, EndValue = val2 });
            return 0;
        }

        public int SetLoadPoint(string name, string loadPat, int myType, int dir, double dist, double val, string cSys,
            bool relDist, bool replace)
        {
            if (!D.Frames.ContainsKey(name) || !D.Patterns.ContainsKey(loadPat)) return 1;
            var at = relDist ? dist * Length(name) : dist;
            if (dist < 0 || at > Length(name) + 1e-9) return 1;
            if (replace) D.PointLoads.RemoveAll(l => l.Frame == name && l.Pattern == loadPat);
            D.PointLoads.Add(new FrameLoad { Frame = name, Pattern = loadPat, Type = myType, Dir = dir, Csys = cSys,
                Start = at, End = at, StartValue = val, EndValue = val });
            return 0;
        }

        public int DeleteLoadDistributed(string name, string loadPat, int itemType) => DeleteLoad(D.Distributed, name, loadPat);

        public int DeleteLoadPoint(string name, string loadPat, int itemType) => DeleteLoad(D.PointLoads, name, loadPat);

        public int GetLoadDistributed(string name, ref int numberItems, ref string[] frameName, ref string[] loadPat,
            ref int[] myType, ref string[] cSys, ref int[] dir, ref double[] rd1, ref double[] rd2, ref double[] dist1,
            ref double[] dist2, ref double[] val1, ref double[] val2, int itemType)
        {
            if (!D.Frames.ContainsKey(name)) return 1;
            var rows = D.Distributed.Where(l => l.Frame == name).ToList();
            var length = Length(name);
            numberItems = rows.Count;
            frameName = Column(rows, l => l.Frame);
            loadPat = Column(rows, l => l.Pattern);
            myType = Column(rows, l => l.Type);
            cSys = Column(rows, l => l.Csys);
            dir = Column(rows, l => l.Dir);
            rd1 = Column(rows, l => length > 0 ? l.Start / length : 0);
            rd2 = Column(rows, l => length > 0 ? l.End / length : 0);
            dist1 = Column(rows, l => l.Start);
            dist2 = Column(rows, l => l.End);
            val1 = Column(rows, l => l.StartValue);
            val2 = Column(rows, l => l.EndValue);
            return 0;
        }

        int Set(string name, Action<Frame> change)
        {
            if (!D.Frames.TryGetValue(name, out var frame)) return 1;
            change(frame);
            return 0;
        }

        int DeleteLoad(List<FrameLoad> loads, string name, string pattern)
        {
            if (!D.Frames.ContainsKey(name)) return 1;
            loads.RemoveAll(l => l.Frame == name && l.Pattern == pattern);
            return 0;
        }

        double Length(string name)
        {
            var frame = D.Frames[name];
            Joint i = D.Joints[frame.I], j = D.Joints[frame.J];
            return Math.Sqrt((j.X - i.X) * (j.X - i.X) + (j.Y - i.Y) * (j.Y - i.Y) + (j.Z - i.Z) * (j.Z - i.Z));
        }
    }

    public sealed class AreaCalls : Part
    {
        internal AreaCalls(SapModel model) : base(model) { }

        public int AddByPoint(int numberPoints, ref string[] point, ref string name, string propName, string userName)
        {
            if (point == null || numberPoints < 3 || point.Length < numberPoints
                || point.Take(numberPoints).Any(p => !D.Joints.ContainsKey(p)) || !NewName(D.Areas, userName, out name)) return 1;
            D.Areas[name] = new Area { Points = point.Take(numberPoints).ToArray(), Property = propName };
            return 0;
        }

        public int Delete(string name, int itemType)
        {
            if (!D.Areas.Remove(name)) return 1;
            D.AreaLoads.RemoveAll(l => l.Area == name);
            return 0;
        }

        public int GetNameList(ref int numberNames, ref string[] myName) => List(D.Areas, ref numberNames, ref myName);

        public int GetPoints(string name, ref int numberPoints, ref string[] point)
        {
            if (!D.Areas.TryGetValue(name, out var area)) return 1;
            point = (string[])area.Points.Clone();
            numberPoints = point.Length;
            return 0;
        }

        public int GetProperty(string name, ref string propName)
        {
            if (!D.Areas.TryGetValue(name, out var area)) return 1;
            propName = area.Property;
            return 0;
        }

        public int SetLoadUniformToFrame(string name, string loadPat, double value, int dir, int distType, bool replace,
            string cSys, int itemType)
        {
            if (!D.Areas.ContainsKey(name) || !D.Patterns.ContainsKey(loadPat)) return 1;
            if (replace) D.AreaLoads.RemoveAll(l => l.Area == name && l.Pattern == loadPat);
            D.AreaLoads.Add(new AreaLoad { Area = name, Pattern = loadPat, Value = value, Dir = dir, Dist = distType, Csys = cSys });
            return 0;
        }

        public int DeleteLoadUniformToFrame(string name, string loadPat, int itemType)
        {
            if (!D.Areas.ContainsKey(name)) return 1;
            D.AreaLoads.RemoveAll(l => l.Area == name && l.Pattern == loadPat);
            return 0;
        }

        public int GetLoadUniformToFrame(string name, ref int numberItems, ref string[] areaName, ref string[] loadPat,
            ref string[] cSys, ref int[] dir, ref double[] value, ref int[] distType, int itemType)
        {
            if (!D.Areas.ContainsKey(name)) return 1;
            var rows = D.AreaLoads.Where(l => l.Area == name).ToList();
            numberItems = rows.Count;
            areaName = Column(rows, l => l.Area);
            loadPat = Column(rows, l => l.Pattern);
            cSys = Column(rows, l => l.Csys);
            dir = Column(rows, l => l.Dir);
            value = Column(rows, l => l.Value);
            distType = Column(rows, l => l.Dist);
            return 0;
        }
    }

    public sealed class MaterialCalls : Part
    {
        internal MaterialCalls(SapModel model) : base(model) { }

        public int GetNameList(ref int numberNames, ref string[] myName) => List(D.Materials, ref numberNames, ref myName);

        public int SetMaterial(string name, int matType)
        {
            if (string.IsNullOrEmpty(name)) return 1;
            if (D.Materials.TryGetValue(name, out var material)) material.Type = matType;
            else D.Materials[name] = new Material { Type = matType };
            return 0;
        }

        public int SetMPIsotropic(string name, double e, double u, double a) => Set(name, m => { m.E = e; m.Nu = u; m.Alpha = a; });

        public int SetMPUniaxial(string name, double e, double a) => Set(name, m => { m.E = e; m.Nu = 0; m.Alpha = a; });

        /// <summary>Option 1 sets the weight per volume, 2 the mass per volume.</summary>
        public int SetWeightAndMass(string name, int myOption, double value)
        {
            if (myOption != 1 && myOption != 2) return 1;
            return Set(name, m => { if (myOption == 1) m.Weight = value; else m.Mass = value; });
        }

        public int SetOSteel_1(string name, double fy, double fu, double eFy, double eFu, int ssType, int ssHysType,
            double strainAtHardening, double strainAtMaxStress, double strainAtRupture, double finalSlope)
            => Set(name, m => m.Steel = new[] { fy, fu, eFy, eFu, ssType, ssHysType, strainAtHardening, strainAtMaxStress, strainAtRupture, finalSlope });

        public int SetOConcrete_1(string name, double fc, bool isLightweight, double fcsFactor, int ssType, int ssHysType,
            double strainAtFc, double strainUltimate, double finalSlope, double frictionAngle, double dilatationalAngle, double temp)
            => Set(name, m => m.Concrete = new[] { fc, isLightweight ? 1 : 0, fcsFactor, ssType, ssHysType, strainAtFc,
                strainUltimate, finalSlope, frictionAngle, dilatationalAngle, temp });

        public int SetORebar_1(string name, double fy, double fu, double eFy, double eFu, int ssType, int ssHysType,
            double strainAtHardening, double strainUltimate, double finalSlope, bool useCaltransSSDefaults)
            => Set(name, m => m.Rebar = new[] { fy, fu, eFy, eFu, ssType, ssHysType, strainAtHardening, strainUltimate,
                finalSlope, useCaltransSSDefaults ? 1 : 0 });

        int Set(string name, Action<Material> change)
        {
            if (!D.Materials.TryGetValue(name, out var material)) return 1;
            change(material);
            return 0;
        }
    }

    public sealed class SectionCalls : Part
    {
        internal SectionCalls(SapModel model) : base(model) { }

        public int GetNameList(ref int numberNames, ref string[] myName) => List(D.Sections, ref numberNames, ref myName);

        public int SetRectangle(string name, string matProp, double t3, double t2) => Shape(name, "Rectangular", matProp, t3, t2);
        public int SetCircle(string name, string matProp, double t3) => Shape(name, "Circle", matProp, t3);
        public int SetPipe(string name, string matProp, double t3, double tw) => Shape(name, "Pipe", matProp, t3, tw);
        public int SetTube(string name, string matProp, double t3, double t2, double tf, double tw) => Shape(name, "Box", matProp, t3, t2, tf, tw);
        public int SetChannel(string name, string matProp, double t3, double t2, double tf, double tw) => Shape(name, "Channel", matProp, t3, t2, tf, tw);
        public int SetAngle(string name, string matProp, double t3, double t2, double tf, double tw) => Shape(name, "Angle", matProp, t3, t2, tf, tw);
        public int SetTee(string name, string matProp, double t3, double t2, double tf, double tw) => Shape(name, "Tee", matProp, t3, t2, tf, tw);

        public int SetISection(string name, string matProp, double t3, double t2, double tf, double tw, double t2b, double tfb)
            => Shape(name, "I", matProp, t3, t2, tf, tw, t2b, tfb);

        public int SetGeneral(string name, string matProp, double t3, double t2, double area, double as2, double as3, double torsion,
            double i22, double i33, double s22, double s33, double z22, double z33, double r22, double r33)
            => Shape(name, "General", matProp, t3, t2, area, as2, as3, torsion, i22, i33, s22, s33, z22, z33, r22, r33);

        /// <summary>A tapered section of one segment between two sections the model has.</summary>
        public int SetNonPrismatic(string name, int numberItems, ref string[] startSec, ref string[] endSec, ref double[] myLength,
            ref int[] myType, ref int[] eI33, ref int[] eI22)
        {
            // myLength and myType are ignored and only one segment is accepted, whereas SAP2000
            // takes numberItems segments, each with its own length and length type.
            if (string.IsNullOrEmpty(name) || numberItems != 1 || startSec?.Length != 1 || endSec?.Length != 1
                || eI33?.Length != 1 || eI22?.Length != 1
                || !D.Sections.ContainsKey(startSec[0]) || !D.Sections.ContainsKey(endSec[0])) return 1;
            D.Sections[name] = new Section { Shape = "Nonprismatic", Taper = new[] { startSec[0], endSec[0] },
                TaperEi = new[] { eI33[0], eI22[0] } };
            return 0;
        }

        public int SetRebarBeam(string name, string matPropLong, string matPropConfine, double coverTop, double coverBot,
            double topLeftArea, double topRightArea, double botLeftArea, double botRightArea)
            => Rebar(name, matPropLong, matPropConfine, null,
                coverTop, coverBot, topLeftArea, topRightArea, botLeftArea, botRightArea);

        public int SetRebarColumn(string name, string matPropLong, string matPropConfine, int pattern, int confineType, double cover,
            int numberCBars, int numberR3Bars, int numberR2Bars, string rebarSize, string tieSize, double tieSpacing,
            int number2DirTieBars, int number3DirTieBars, bool toBeDesigned)
        {
            if (!D.Rebars.ContainsKey(rebarSize) || !D.Rebars.ContainsKey(tieSize)) return 1;
            return Rebar(name, matPropLong, matPropConfine, new[] { rebarSize, tieSize }, pattern, confineType, cover,
                numberCBars, numberR3Bars, numberR2Bars, tieSpacing, number2DirTieBars, number3DirTieBars, toBeDesigned ? 1 : 0);
        }

        int Shape(string name, string shape, string material, params double[] dims)
        {
            if (string.IsNullOrEmpty(name) || !D.Materials.ContainsKey(material)) return 1;
            D.Sections[name] = new Section { Shape = shape, Material = material, Dims = dims };
            return 0;
        }

        int Rebar(string name, string longitudinal, string confinement, string[] sizes, params double[] numbers)
        {
            if (!D.Sections.TryGetValue(name, out var section)
                || !D.Materials.ContainsKey(longitudinal) || !D.Materials.ContainsKey(confinement)) return 1;
            section.RebarMaterials = new[] { longitudinal, confinement };
            section.RebarSizes = sizes;
            section.Rebar = numbers;
            return 0;
        }
    }

    public sealed class RebarCalls : Part
    {
        internal RebarCalls(SapModel model) : base(model) { }

        public int GetRebarProps(string name, ref double area, ref double diameter)
        {
            if (!D.Rebars.TryGetValue(name, out var bar)) return 1;
            area = bar[0];
            diameter = bar[1];
            return 0;
        }

        public int SetProp(string name, double area, double diameter)
        {
            if (string.IsNullOrEmpty(name) || area <= 0 || diameter <= 0) return 1;
            D.Rebars[name] = new[] { area, diameter };
            return 0;
        }
    }

    public sealed class PatternCalls : Part
    {
        internal PatternCalls(SapModel model) : base(model) { AutoSeismic = new SeismicCalls(model); }

        public SeismicCalls AutoSeismic { get; }

        /// <summary>With addAnalysisCase, a linear static case of the same name carrying the pattern, when there is none.</summary>
        public int Add(string name, int myType, double selfWTMultiplier, bool addAnalysisCase)
        {
            if (string.IsNullOrEmpty(name) || D.Patterns.ContainsKey(name)) return 1;
            D.Patterns[name] = new Pattern { Type = myType, SelfWeight = selfWTMultiplier };
            if (addAnalysisCase && !D.Cases.ContainsKey(name))
            {
                D.Cases[name] = new LoadCase();
                D.Cases[name].Loads.Add(new CaseLoad { Type = "Load", Name = name, Sf = 1 });
            }
            return 0;
        }

        /// <summary>The pattern goes with its loads, and out of the cases and mass sources that used it.</summary>
        public int Delete(string name)
        {
            if (!D.Patterns.Remove(name)) return 1;
            D.JointForces.RemoveAll(l => l.Pattern == name);
            D.JointDispls.RemoveAll(l => l.Pattern == name);
            D.Distributed.RemoveAll(l => l.Pattern == name);
            D.PointLoads.RemoveAll(l => l.Pattern == name);
            D.AreaLoads.RemoveAll(l => l.Pattern == name);
            foreach (var c in D.Cases.Values) c.Loads.RemoveAll(l => l.Type == "Load" && l.Name == name);
            foreach (var m in D.MassSources.Values)
            {
                var kept = Enumerable.Range(0, m.Patterns.Length).Where(i => m.Patterns[i] != name).ToArray();
                m.Patterns = kept.Select(i => m.Patterns[i]).ToArray();
                m.Factors = kept.Select(i => m.Factors[i]).ToArray();
            }
            return 0;
        }

        public int GetNameList(ref int numberNames, ref string[] myName) => List(D.Patterns, ref numberNames, ref myName);

        public int GetLoadType(string name, ref int myType)
        {
            if (!D.Patterns.TryGetValue(name, out var pattern)) return 1;
            myType = pattern.Type;
            return 0;
        }

        public int GetSelfWtMultiplier(string name, ref double selfWTMultiplier)
        {
            if (!D.Patterns.TryGetValue(name, out var pattern)) return 1;
            selfWTMultiplier = pattern.SelfWeight;
            return 0;
        }
    }

    public sealed class SeismicCalls : Part
    {
        internal SeismicCalls(SapModel model) : base(model) { }

        /// <summary>Only a quake pattern (type 5) takes a coefficient.</summary>
        public int SetUserCoefficient(string name, int dir, double eccen, bool userZ, double topZ, double bottomZ, double c, double k)
        {
            if (!D.Patterns.TryGetValue(name, out var pattern) || pattern.Type != 5) return 1;
            pattern.Seismic = new[] { dir, eccen, userZ ? 1 : 0, topZ, bottomZ, c, k };
            return 0;
        }

        public int GetUserCoefficient(string name, ref int dir, ref double eccen, ref bool userZ, ref double topZ,
            ref double bottomZ, ref double c, ref double k)
        {
            if (!D.Patterns.TryGetValue(name, out var pattern) || pattern.Seismic == null) return 1;
            var s = pattern.Seismic;
            dir = (int)s[0];
            eccen = s[1];
            userZ = s[2] != 0;
            topZ = s[3];
            bottomZ = s[4];
            c = s[5];
            k = s[6];
            return 0;
        }
    }

    public sealed class CaseCalls : Part
    {
        internal CaseCalls(SapModel model) : base(model)
        {
            StaticLinear = new LinearCaseCalls(model);
            StaticNonlinear = new NonlinearCaseCalls(model);
        }

        public LinearCaseCalls StaticLinear { get; }
        public NonlinearCaseCalls StaticNonlinear { get; }

        public int Delete(string name)
        {
            if (!D.Cases.Remove(name)) return 1;
            foreach (var combo in D.Combos.Values) combo.Terms.RemoveAll(t => t.Kind == 0 && t.Name == name);
            return 0;
        }

        public int GetNameList(ref int numberNames, ref string[] myName) => List(D.Cases, ref numberNames, ref myName);
    }

    /// <summary>A linear or a nonlinear static case; a SetCase on a name in use starts it afresh.</summary>
    public abstract class StaticCaseCalls : Part
    {
        readonly bool _nonlinear;
        internal StaticCaseCalls(SapModel model, bool nonlinear) : base(model) { _nonlinear = nonlinear; }

        public int SetCase(string name)
        {
            if (string.IsNullOrEmpty(name)) return 1;
            D.Cases[name] = new LoadCase { Nonlinear = _nonlinear };
            return 0;
        }

        public int SetLoads(string name, int numberLoads, ref string[] loadType, ref string[] loadName, ref double[] sf)
        {
            if (!Own(name, out var loadCase) || numberLoads < 0 || loadType == null || loadName == null || sf == null
                || loadType.Length < numberLoads || loadName.Length < numberLoads || sf.Length < numberLoads) return 1;
            var loads = new List<CaseLoad>();
            for (var i = 0; i < numberLoads; i++)
            {
                if (loadType[i] != "Load" || !D.Patterns.ContainsKey(loadName[i])) return 1;
                loads.Add(new CaseLoad { Type = loadType[i], Name = loadName[i], Sf = sf[i] });
            }
            loadCase.Loads = loads;
            return 0;
        }

        internal bool Own(string name, out LoadCase loadCase) => D.Cases.TryGetValue(name, out loadCase) && loadCase.Nonlinear == _nonlinear;
    }

    public sealed class LinearCaseCalls : StaticCaseCalls
    {
        internal LinearCaseCalls(SapModel model) : base(model, false) { }

        /// <summary>The case starts from the end of another case, or from zero with "".</summary>
        public int SetInitialCase(string name, string initialCase)
        {
            if (!Own(name, out var loadCase) || initialCase == name
                || (!string.IsNullOrEmpty(initialCase) && !D.Cases.ContainsKey(initialCase))) return 1;
            loadCase.Initial = initialCase ?? "";
            return 0;
        }
    }

    public sealed class NonlinearCaseCalls : StaticCaseCalls
    {
        internal NonlinearCaseCalls(SapModel model) : base(model, true) { }

        /// <summary>0 none, 1 P-delta, 2 P-delta with large displacements.</summary>
        public int SetGeometricNonlinearity(string name, int nlGeomType)
        {
            if (!Own(name, out var loadCase) || nlGeomType < 0 || nlGeomType > 2) return 1;
            loadCase.Geometric = nlGeomType;
            return 0;
        }
    }

    public sealed class ComboCalls : Part
    {
        internal ComboCalls(SapModel model) : base(model) { }

        public int Add(string name, int comboType)
        {
            if (string.IsNullOrEmpty(name) || D.Combos.ContainsKey(name)) return 1;
            D.Combos[name] = new Combo { Type = comboType };
            return 0;
        }

        public int Delete(string name)
        {
            if (!D.Combos.Remove(name)) return 1;
            foreach (var combo in D.Combos.Values) combo.Terms.RemoveAll(t => t.Kind == 1 && t.Name == name);
            D.Steel.Combos.Remove(name);
            D.Concrete.Combos.Remove(name);
            return 0;
        }

        public int GetNameList(ref int numberNames, ref string[] myName) => List(D.Combos, ref numberNames, ref myName);

        public int GetTypeOAPI(string name, ref int comboType)
        {
            if (!D.Combos.TryGetValue(name, out var combo)) return 1;
            comboType = combo.Type;
            return 0;
        }

        public int GetCaseList(string name, ref int numberItems, ref int[] cNameType, ref string[] cName, ref double[] sf)
        {
            if (!D.Combos.TryGetValue(name, out var combo)) return 1;
            numberItems = combo.Terms.Count;
            cNameType = Column(combo.Terms, t => t.Kind);
            cName = Column(combo.Terms, t => t.Name);
            sf = Column(combo.Terms, t => t.Sf);
            return 0;
        }

        /// <summary>A term is a load case (0) or another combination (1); a term already there takes the new factor.</summary>
        public int SetCaseList(string name, ref int cNameType, string cName, double sf)
        {
            var kind = cNameType;
            if (!D.Combos.TryGetValue(name, out var combo) || cName == name
                || !(kind == 0 ? D.Cases.ContainsKey(cName) : kind == 1 && D.Combos.ContainsKey(cName))) return 1;
            var term = combo.Terms.Find(t => t.Kind == kind && t.Name == cName);
            if (term == null) combo.Terms.Add(new ComboTerm { Kind = kind, Name = cName, Sf = sf });
            else term.Sf = sf;
            return 0;
        }

        /// <summary>
        /// For each design asked for, the strength combinations 1.4 D and 1.2 D + 1.6 L over the load cases whose
        /// patterns are all dead (1, 2) or all live (3) loads, made the design's combinations.
        /// </summary>
        public int AddDesignDefaultCombos(bool designSteel, bool designConcrete, bool designAluminum, bool designColdFormed)
        {
            // The factors are fixed and SetCode has no effect on them, whereas SAP2000 generates
            // the combinations that the selected design code calls for.
            var dead = CasesOf(1, 2);
            var live = CasesOf(3);
            var asked = new[] { designSteel, designConcrete, designAluminum, designColdFormed };
            var prefixes = new[] { "DSTL", "DCON", "DALU", "DCFM" };
            for (var d = 0; d < asked.Length; d++)
            {
                if (!asked[d] || dead.Count == 0) continue;
                var made = new List<string>
                {
                    Default(prefixes[d], dead.Select(c => Tuple.Create(c, 1.4))),
                };
                if (live.Count > 0)
                    made.Add(Default(prefixes[d], dead.Select(c => Tuple.Create(c, 1.2)).Concat(live.Select(c => Tuple.Create(c, 1.6)))));
                var design = d == 0 ? D.Steel : d == 1 ? D.Concrete : null;
                design?.Combos.AddRange(made);
            }
            return 0;
        }

        List<string> CasesOf(params int[] types) => D.Cases
            .Where(c => c.Value.Loads.Count > 0 && c.Value.Loads.All(l => D.Patterns.TryGetValue(l.Name, out var p) && types.Contains(p.Type)))
            .Select(c => c.Key).ToList();

        string Default(string prefix, IEnumerable<Tuple<string, double>> terms)
        {
            var number = 1;
            while (D.Combos.ContainsKey(prefix + number)) number++;
            var name = prefix + number;
            var combo = new Combo { Type = 0 };
            combo.Terms.AddRange(terms.Select(t => new ComboTerm { Kind = 0, Name = t.Item1, Sf = t.Item2 }));
            D.Combos[name] = combo;
            return name;
        }
    }

    public sealed class ConstraintCalls : Part
    {
        internal ConstraintCalls(SapModel model) : base(model) { }

        public int SetDiaphragm(string name, int axis, string cSys)
        {
            if (string.IsNullOrEmpty(name)) return 1;
            D.Diaphragms[name] = axis;
            return 0;
        }

        public int GetSpecialRigidDiaphragmList(ref int numberItems, ref string[] myName) => List(D.Diaphragms, ref numberItems, ref myName);
    }

    public sealed class SelectCalls : Part
    {
        internal SelectCalls(SapModel model) : base(model) { }

        public int ClearSelection()
        {
            foreach (var joint in D.Joints.Values) joint.Selected = false;
            foreach (var frame in D.Frames.Values) frame.Selected = false;
            return 0;
        }
    }

    public sealed class MassCalls : Part
    {
        internal MassCalls(SapModel model) : base(model) { }

        public int SetMassSource(string name, bool massFromElements, bool massFromMasses, bool massFromLoads, bool isDefault,
            int numberLoads, ref string[] loadPat, ref double[] sf)
        {
            if (string.IsNullOrEmpty(name) || numberLoads < 0 || loadPat == null || sf == null
                || loadPat.Length < numberLoads || sf.Length < numberLoads
                || (massFromLoads && loadPat.Take(numberLoads).Any(p => !D.Patterns.ContainsKey(p)))) return 1;
            if (isDefault) foreach (var other in D.MassSources.Values) other.IsDefault = false;
            D.MassSources[name] = new MassSource { Elements = massFromElements, Masses = massFromMasses, Loads = massFromLoads,
                IsDefault = isDefault, Patterns = loadPat.Take(numberLoads).ToArray(), Factors = sf.Take(numberLoads).ToArray() };
            return 0;
        }
    }

    /// <summary>What the steel and the concrete design share: the code, and the strength combinations.</summary>
    public abstract class DesignCalls : Part
    {
        internal DesignCalls(SapModel model) : base(model) { }
        internal abstract Design Own { get; }

        public int SetCode(string codeName)
        {
            if (string.IsNullOrWhiteSpace(codeName)) return 1;
            Own.Code = codeName;
            return 0;
        }

        public int SetComboAutoGenerate(bool autoGenerate)
        {
            Own.AutoGenerate = autoGenerate;
            return 0;
        }

        public int SetComboStrength(string name, bool selected)
        {
            if (!D.Combos.ContainsKey(name)) return 1;
            Own.Combos.Remove(name);
            if (selected) Own.Combos.Add(name);
            return 0;
        }

        public int GetComboStrength(ref int numberItems, ref string[] myName)
        {
            myName = Own.Combos.ToArray();
            numberItems = myName.Length;
            return 0;
        }

        /// <summary>The design needs the analysis; a summary then has no rows, since nothing here designs.</summary>
        public int StartDesign() => Code(Model.Analysed);

        internal int NoRows(ref int numberItems)
        {
            numberItems = 0;
            return Code(Model.Analysed);
        }
    }

    public sealed class SteelDesignCalls : DesignCalls
    {
        internal SteelDesignCalls(SapModel model) : base(model) { }
        internal override Design Own => D.Steel;

        public int GetSummaryResults(string name, ref int numberItems, ref string[] frameName, ref double[] ratio, ref int[] ratioType,
            ref double[] location, ref string[] comboName, ref string[] errorSummary, ref string[] warningSummary, int itemType)
            => NoRows(ref numberItems);
    }

    public sealed class ConcreteDesignCalls : DesignCalls
    {
        internal ConcreteDesignCalls(SapModel model) : base(model) { }
        internal override Design Own => D.Concrete;

        public int GetSummaryResultsBeam(string name, ref int numberItems, ref string[] frameName, ref double[] location,
            ref string[] topCombo, ref double[] topArea, ref string[] botCombo, ref double[] botArea, ref string[] vMajorCombo,
            ref double[] vMajorArea, ref string[] tlCombo, ref double[] tlArea, ref string[] ttCombo, ref double[] ttArea,
            ref string[] errorSummary, ref string[] warningSummary, int itemType)
            => NoRows(ref numberItems);

        public int GetSummaryResultsColumn(string name, ref int numberItems, ref string[] frameName, ref int[] myOption,
            ref double[] location, ref string[] pmmCombo, ref double[] pmmArea, ref double[] pmmRatio, ref string[] vMajorCombo,
            ref double[] avMajor, ref string[] vMinorCombo, ref double[] avMinor, ref string[] errorSummary,
            ref string[] warningSummary, int itemType)
            => NoRows(ref numberItems);
    }

    public sealed class ResultCalls : Part
    {
        internal ResultCalls(SapModel model) : base(model) { Setup = new OutputCalls(model); }

        public OutputCalls Setup { get; }

        /// <summary>
        /// For each load case selected for output, the reaction that balances the joint forces of its patterns times
        /// their scale factors: F = -ΣF, M = -Σ(M + r × F) about the origin.
        /// </summary>
        public int BaseReact(ref int numberResults, ref string[] loadCase, ref string[] stepType, ref double[] stepNum,
            ref double[] fx, ref double[] fy, ref double[] fz, ref double[] mx, ref double[] my, ref double[] mz,
            ref double gx, ref double gy, ref double gz)
        {
            // Only joint forces enter the sum, and they are taken as global whatever their Csys.
            // Self weight, frame, area and displacement loads are left out, and so are
            // combinations selected for output. SAP2000 instead reports reactions from its
            // analysis for every case and combination selected.
            if (!Model.Analysed) return 1;
            var rows = new List<double[]>();
            var names = new List<string>();
            foreach (var c in D.Cases.Where(c => Model.OutputCases.Contains(c.Key)))
            {
                var r = new double[6];
                foreach (var load in c.Value.Loads)
                    foreach (var force in D.JointForces.Where(f => f.Pattern == load.Name))
                    {
                        var at = D.Joints[force.Joint];
                        var v = force.Values.Select(x => x * load.Sf).ToArray();
                        r[0] -= v[0];
                        r[1] -= v[1];
                        r[2] -= v[2];
                        r[3] -= v[3] + at.Y * v[2] - at.Z * v[1];
                        r[4] -= v[4] + at.Z * v[0] - at.X * v[2];
                        r[5] -= v[5] + at.X * v[1] - at.Y * v[0];
                    }
                names.Add(c.Key);
                rows.Add(r);
            }
            numberResults = rows.Count;
            loadCase = names.ToArray();
            stepType = names.Select(n => "").ToArray();
            stepNum = new double[rows.Count];
            fx = Column(rows, r => r[0]);
            fy = Column(rows, r => r[1]);
            fz = Column(rows, r => r[2]);
            mx = Column(rows, r => r[3]);
            my = Column(rows, r => r[4]);
            mz = Column(rows, r => r[5]);
            gx = gy = gz = 0;
            return 0;
        }

        public int JointDispl(string name, int itemTypeElm, ref int numberResults, ref string[] obj, ref string[] elm,
            ref string[] loadCase, ref string[] stepType, ref double[] stepNum, ref double[] u1, ref double[] u2, ref double[] u3,
            ref double[] r1, ref double[] r2, ref double[] r3)
            => NoRows(ref numberResults);

        public int JointReact(string name, int itemTypeElm, ref int numberResults, ref string[] obj, ref string[] elm,
            ref string[] loadCase, ref string[] stepType, ref double[] stepNum, ref double[] f1, ref double[] f2, ref double[] f3,
            ref double[] m1, ref double[] m2, ref double[] m3)
            => NoRows(ref numberResults);

        public int FrameForce(string name, int itemTypeElm, ref int numberResults, ref string[] obj, ref double[] objSta,
            ref string[] elm, ref double[] elmSta, ref string[] loadCase, ref string[] stepType, ref double[] stepNum,
            ref double[] p, ref double[] v2, ref double[] v3, ref double[] t, ref double[] m2, ref double[] m3)
            => NoRows(ref numberResults);

        public int ModalPeriod(ref int numberResults, ref string[] loadCase, ref string[] stepType, ref double[] stepNum,
            ref double[] period, ref double[] frequency, ref double[] circFreq, ref double[] eigenValue)
            => NoRows(ref numberResults);

        public int ModalParticipatingMassRatios(ref int numberResults, ref string[] loadCase, ref string[] stepType,
            ref double[] stepNum, ref double[] period, ref double[] ux, ref double[] uy, ref double[] uz, ref double[] sumUx,
            ref double[] sumUy, ref double[] sumUz, ref double[] rx, ref double[] ry, ref double[] rz, ref double[] sumRx,
            ref double[] sumRy, ref double[] sumRz)
            => NoRows(ref numberResults);

        int NoRows(ref int numberResults)
        {
            numberResults = 0;
            return Code(Model.Analysed);
        }
    }

    public sealed class OutputCalls : Part
    {
        internal OutputCalls(SapModel model) : base(model) { }

        public int DeselectAllCasesAndCombosForOutput()
        {
            Model.OutputCases.Clear();
            Model.OutputCombos.Clear();
            return 0;
        }

        public int SetCaseSelectedForOutput(string name)
        {
            if (!D.Cases.ContainsKey(name)) return 1;
            Model.OutputCases.Add(name);
            return 0;
        }

        public int SetComboSelectedForOutput(string name)
        {
            if (!D.Combos.ContainsKey(name)) return 1;
            Model.OutputCombos.Add(name);
            return 0;
        }
    }

    public sealed class ViewCalls : Part
    {
        internal ViewCalls(SapModel model) : base(model) { }

        /// <summary>
        /// Does nothing but answer 0, whereas SAP2000 redraws its windows here.
        /// </summary>
        public int RefreshView(int window, bool zoom) => 0;
    }
}
