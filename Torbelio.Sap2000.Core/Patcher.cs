/*
 * Applies each operation of a patch in turn to the model already open in the host, handing most of
 * the work to a Builder that shares the same adapter and whose Problems and Notes lists this class
 * exposes as its own. Everything unlocks the model, starts a blank model when none seems open, and
 * switches to kN, m, C units, restoring the earlier units afterwards. It gives the Builder every
 * added joint's elevation, then runs each operation through One and counts those that add neither
 * a problem nor a note. After five problem-raising operations in a row it asks once why, and stops
 * if there is a reason. Building-model kinds go through Etabs and EtabsAreaLoad when the adapter
 * also implements IEtabsAdapter, and a lazily loaded set of combination names is kept in step by
 * combo.set and combo.remove.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torbelio.Sap2000 {
    /// <summary>Applies a <see cref="SapPatch"/> to the model that is already open in SAP2000.</summary>
    public sealed class Patcher {
        /// <summary>
        /// The adapter is shared with the Builder, so calls made here and calls made by the Builder
        /// act on the same model.
        /// </summary>
        readonly ISapAdapter _sap;
        readonly Builder _builder;
        /// <summary>
        /// Set from the patch at the start of Everything and used only by file.save to work out the
        /// save path.
        /// </summary>
        string _title;
        /// <summary>
        /// The number of consecutive operations that each add at least one problem before
        /// Everything asks WhyRefused for a cause; it asks at most once per run.
        /// </summary>
        const int RefusedInARow=5;
        /// <summary>
        /// The unit code passed to InitializeNewModel and SetPresentUnits, and compared with the
        /// units read at the start to decide whether they must be restored.
        /// </summary>
        const int KnMeterC=6;
        /// <summary>
        /// The load pattern type given to a newly added seismic pattern; an existing pattern must
        /// have this type before an earthquake load is put on it.
        /// </summary>
        const int Quake=5;
        /// <summary>
        /// The mass source name used when a mass.source operation arrives without a name of its
        /// own.
        /// </summary>
        const string DefaultMassSource="MSSSRC1";

        /// <summary>What went wrong, in a form a person can read.</summary>
        public List<string> Problems => _builder.Problems;

        /// <summary>Things that were skipped (kinds the plugin does not know yet).</summary>
        public List<string> Notes => _builder.Notes;

        /// <summary>How many items of the patch were carried out.</summary>
        public int Applied { get; private set; }

        /// <summary>Why the whole patch was refused (null when it ran).</summary>
        public string Reason { get; private set; }

        /// <summary>Whether the run was stopped before it had finished.</summary>
        public bool Stopped { get; private set; }

        /// <summary>Whether a blank model had to be started before the patch ran.</summary>
        public bool NewModel { get; private set; }

        /// <summary>Where the model was saved, when the patch saved it.</summary>
        public string SavedTo { get; private set; }

        /// <summary>
        /// Problems and Notes belong to the Builder made here, so anything the Builder records
        /// counts in the Applied and stuck bookkeeping in Everything.
        /// </summary>
        public Patcher(ISapAdapter sap) { _sap=sap??throw new ArgumentNullException(nameof(sap)); _builder=new Builder(sap); }

        /// <summary>Apply every change in the patch, in order.</summary>
        public void Everything(SapPatch patch) {
            if(patch==null) throw new ArgumentNullException(nameof(patch));
            // Kept for the file.save operation, which passes it to SaveTo.For to get the path.
            _title=patch.Title;
            // The model is unlocked before anything else so the later changes are not turned away;
            // it goes through Soft like the other best-effort calls.
            _builder.Soft(()=>_sap.SetModelIsLocked(false),"SetModelIsLocked(false)");
            // NoModelOpen is true only when both name lists are read successfully and are empty,
            // and NewModel is set only when both blank-model calls return 0.
            if(NoModelOpen()) MakeBlankModel();
            // A failed read leaves units at 0, which means the units are neither switched nor
            // restored.
            int units=0; try{units=_sap.GetPresentUnits();}catch{units=0;}
            // For example, a read of 3 leads to a switch to 6 and back to 3 in the finally block,
            // while a read of 6 leads to no restore.
            bool restoreUnits=units!=0 && units!=KnMeterC;
            if(units!=0) _builder.Soft(()=>_sap.SetPresentUnits(KnMeterC),"SetPresentUnits(kN,m,C)");
            try{
                // The Z of every joint.add is passed before any operation runs, so the Builder
                // sees all the patch's elevations up front; operations with no joint are left out.
                _builder.Levels((patch.Ops??new List<SapPatchOp>()).Where(o=>o!=null&&o.Kind=="joint.add"&&o.Joint!=null).Select(o=>o.Joint.Z));
                int stuck=0; bool refusedAlready=false;
                foreach(var op in patch.Ops??new List<SapPatchOp>()) {
                    if(op==null) continue;
                    // The counts are taken before and after each operation, and the difference
                    // decides both Applied and the stuck streak.
                    int problemsBefore=Problems.Count;
                    int notesBefore=Notes.Count;
                    One(op);
                    // An operation that was skipped with a note, or that worked but still left a
                    // note, is not counted as applied.
                    if(Problems.Count==problemsBefore&&Notes.Count==notesBefore) Applied++;
                    // The streak resets on any operation that adds no new problem. For example,
                    // five failing operations in a row bring it to 5, but four failures followed
                    // by one success reset it to 0.
                    stuck=Problems.Count>problemsBefore?stuck+1:0;
                    // refusedAlready is set even when WhyRefused finds nothing, so the check is
                    // never repeated and the loop simply carries on.
                    if(stuck>=RefusedInARow&&!refusedAlready){
                        refusedAlready=true;
                        Reason=WhyRefused();
                        // The reason goes to the head of the problem list. The break skips the
                        // rest of the operations, but the finally block still restores the units.
                        if(Reason!=null){ Problems.Insert(0,Reason); Stopped=true; break; }
                    }
                }
            } finally { if(restoreUnits) _builder.Soft(()=>_sap.SetPresentUnits(units),"SetPresentUnits(back)"); }
            // The view is refreshed only after the units have been put back.
            _builder.Soft(()=>_sap.ViewRefreshView(0,false),"RefreshView");
        }

        /// <summary>Whether no model is open: the host reports no load patterns and no joints.</summary>
        bool NoModelOpen() {
            // Any exception, missing reply or nonzero return code counts as a model being open, so
            // a blank model is started only on a clear reading.
            try {
                var loads=_sap.LoadPatternsGetNameList();
                // A model with at least one load pattern is taken as open without looking at its
                // joints.
                if(loads==null||loads.ReturnCode!=0||(loads.Names?.Length??0)>0) return false;
                var joints=_sap.PointObjGetNameList();
                return joints!=null&&joints.ReturnCode==0&&(joints.Names?.Length??0)==0;
            } catch { return false; }
        }

        /// <summary>Start a new blank model in kN, m, C.</summary>
        void MakeBlankModel() {
            try {
                // Each step must return 0 before the next one runs; a failure or an exception
                // leaves NewModel false and the existing state as it is.
                if(_sap.InitializeNewModel(KnMeterC)!=0) return;
                if(_sap.FileNewBlank()!=0) return;
                NewModel=true;
            } catch { }
        }

        /// <summary>A reason the whole patch was refused, when there is one worth saying.</summary>
        string WhyRefused() {
            // The lock is checked before the empty-model case, and each check ignores its own
            // exceptions and falls through to the next.
            var host=HostInfo.Of(_sap);
            try { if(_sap.GetModelIsLocked()) return $"The {host.Name} model is locked (it holds analysis results) and could not be unlocked. Click the lock icon in {host.Name} to unlock it, then ask again."; } catch { }
            // An empty load pattern list is read as no model being open, which would explain every
            // change being refused.
            try { var loads=_sap.LoadPatternsGetNameList(); if(loads!=null&&loads.ReturnCode==0&&(loads.Names?.Length??0)==0) return $"No model is open in {host.Name}, so it refused every change. Make one first ({host.NewModelMenu}, units kN, m, C), then ask again."; } catch { }
            // With no cause found, Everything leaves Reason null and keeps going.
            return null;
        }

        /// <summary>
        /// Sends one operation to the call that carries it out. Remove and clear kinds use Soft,
        /// while setters pass their return code to Ok. A missing payload becomes a note through
        /// Missing, so it is not counted as applied and does not extend the stuck streak.
        /// </summary>
        void One(SapPatchOp op) {
            // A missing name becomes an empty string for every kind that uses it.
            string name=op.Name??"";
            switch(op.Kind) {
                case "design.codes":
                    _builder.DesignCodes(new SapOptions{SteelCode=op.SteelCode,ConcreteCode=op.ConcreteCode});
                    break;
                case "material.set":
                    if(op.Material==null) { Missing(op.Kind,"material"); break; }
                    _builder.Material(op.Material);
                    break;
                case "section.set":
                    if(op.Section==null) { Missing(op.Kind,"section"); break; }
                    _builder.Section(op.Section);
                    break;
                case "taper.set":
                    if(op.Taper==null) { Missing(op.Kind,"taper"); break; }
                    _builder.Taper(op.Taper);
                    break;
                case "frame.remove":
                    _builder.Soft(()=>_sap.FrameObjDelete(name),"FrameObj.Delete "+name);
                    break;
                case "joint.remove":
                    _builder.Soft(()=>_sap.PointObjDeleteSpecialPoint(name),"PointObj.DeleteSpecialPoint "+name);
                    break;
                case "pattern.remove":
                    _builder.Soft(()=>_sap.LoadPatternsDelete(name),"LoadPatterns.Delete "+name);
                    break;
                case "case.remove":
                    _builder.Soft(()=>_sap.LoadCasesDelete(name),"LoadCases.Delete "+name);
                    break;
                case "combo.remove":
                    _builder.Soft(()=>_sap.RespComboDelete(name),"RespCombo.Delete "+name);
                    // The cache is updated only once it has been loaded, so a later combo.set in
                    // the same patch does not try to delete this combination again.
                    _combos?.Remove(name);
                    break;
                case "joint.add":
                    if(op.Joint==null) { Missing(op.Kind,"joint"); break; }
                    _builder.Joint(op.Joint);
                    break;
                case "frame.add":
                    if(op.Frame==null) { Missing(op.Kind,"frame"); break; }
                    _builder.Frame(op.Frame);
                    break;
                case "pattern.add":
                    if(op.Pattern==null) { Missing(op.Kind,"pattern"); break; }
                    _builder.Pattern(op.Pattern);
                    break;
                case "joint.move":
                    double[] moved=op.Deltas;
                    if(moved==null||moved.Length<3) { Missing(op.Kind,"deltas"); break; }
                    // Only the first three deltas are used, and any extra entries are ignored.
                    _builder.Ok(_sap.EditPointMove(name,moved[0],moved[1],moved[2]),"EditPoint.Move "+name);
                    break;
                case "joint.restraint":
                    // A null restraint array becomes six false values, and null springs below
                    // become six zeros.
                    _builder.Ok(_sap.PointObjSetRestraint(name,op.Restraint??new bool[6]),"SetRestraint "+name);
                    break;
                case "joint.springs":
                    _builder.Ok(_sap.PointObjSetSpring(name,op.Springs??new double[6]),"SetSpring "+name);
                    break;
                case "frame.section":
                    _builder.Ok(_sap.FrameObjSetSection(name,op.SectionName??""),"FrameObj.SetSection "+name);
                    break;
                case "frame.axes":
                    _builder.Ok(_sap.FrameObjSetLocalAxes(name,op.Angle),"SetLocalAxes "+name);
                    break;
                case "frame.releases":
                    _builder.Ok(_sap.FrameObjSetReleases(name,op.ReleaseI??new bool[6],op.ReleaseJ??new bool[6],op.FixityI??new double[6],op.FixityJ??new double[6]),"SetReleases "+name);
                    break;
                case "frame.offsets":
                    // A Rigid value of 0 is sent as 1, while the offsets are passed as they
                    // arrive.
                    _builder.Ok(_sap.FrameObjSetEndLengthOffset(name,false,op.OffsetI,op.OffsetJ,op.Rigid==0?1:op.Rigid),"SetEndLengthOffset "+name);
                    break;
                case "frame.stations":
                    // The station size is sent with type argument 1.
                    _builder.Ok(_sap.FrameObjSetOutputStations(name,1,op.StationSize,0,false,false),"SetOutputStations "+name);
                    break;
                case "frame.modifiers":
                    // When the operation has no modifiers, eight factors of 1 are sent.
                    _builder.Ok(_sap.FrameObjSetModifiers(name,op.Modifiers??Ones()),"SetModifiers "+name);
                    break;
                case "case.set":
                    if(op.LoadCase==null) { Missing(op.Kind,"loadCase"); break; }
                    _builder.Case(op.LoadCase);
                    break;
                case "case.pdelta":
                    if(op.LoadCase==null) { Missing(op.Kind,"loadCase"); break; }
                    _builder.PDeltaCase(op.LoadCase);
                    break;
                case "case.drift":
                    if(op.LoadCase==null) { Missing(op.Kind,"loadCase"); break; }
                    if(string.IsNullOrEmpty(op.Initial)) { Missing(op.Kind,"initial"); break; }
                    _builder.DriftCase(op.LoadCase,op.Initial);
                    break;
                case "combo.set":
                    if(op.Combo==null) { Missing(op.Kind,"combo"); break; }
                    // SAP2000 adds a combination to the model rather than replacing one
                    // of the same name, so a re-send must take the old one out first.
                    if(ComboExists(op.Combo.Name)) _builder.Soft(()=>_sap.RespComboDelete(op.Combo.Name),"RespCombo.Delete "+op.Combo.Name);
                    // ComboExists also answers true when the list cannot be read, so a delete is
                    // tried in that case too.
                    _builder.Combo(op.Combo);
                    // The new name goes into the cache only if the cache has already been loaded.
                    _combos?.Add(op.Combo.Name);
                    break;
                case "combo.factor":
                    if(op.Combo==null) { Missing(op.Kind,"combo"); break; }
                    // Each term's Combo flag is sent as 1 when the term is itself a combination
                    // and as 0 otherwise, with its scale factor.
                    foreach(var term in op.Combo.Terms??new List<SapComboTerm>())
                        _builder.Ok(_sap.RespComboSetCaseList(op.Combo.Name,term.Combo?1:0,term.Name,term.Sf),"RespCombo.SetCaseList "+op.Combo.Name+" "+term.Name);
                    break;
                case "load.joint":
                    if(op.Load==null) { Missing(op.Kind,"load"); break; }
                    _builder.JointLoad(op.Load);
                    break;
                case "load.displ":
                    if(op.Displ==null) { Missing(op.Kind,"displ"); break; }
                    _builder.JointDispl(op.Displ);
                    break;
                case "load.distributed":
                    if(op.Distributed==null) { Missing(op.Kind,"distributed"); break; }
                    _builder.Distributed(op.Distributed);
                    break;
                case "load.point":
                    if(op.PointLoad==null) { Missing(op.Kind,"pointLoad"); break; }
                    _builder.PointLoad(op.PointLoad);
                    break;
                case "load.joint.clear":
                    // A missing pattern is sent as an empty string, as in the other clear kinds
                    // below.
                    _builder.Soft(()=>_sap.PointObjDeleteLoadForce(name,op.Pat??""),"DeleteLoadForce "+name+"/"+op.Pat);
                    break;
                case "load.displ.clear":
                    _builder.Soft(()=>_sap.PointObjDeleteLoadDispl(name,op.Pat??""),"DeleteLoadDispl "+name+"/"+op.Pat);
                    break;
                case "load.distributed.clear":
                    _builder.Soft(()=>_sap.FrameObjDeleteLoadDistributed(name,op.Pat??""),"DeleteLoadDistributed "+name+"/"+op.Pat);
                    break;
                case "load.point.clear":
                    _builder.Soft(()=>_sap.FrameObjDeleteLoadPoint(name,op.Pat??""),"DeleteLoadPoint "+name+"/"+op.Pat);
                    break;
                case "analysis.dof":
                    // Exactly six active degree-of-freedom flags are required.
                    if(op.Dof==null||op.Dof.Length!=6) { Missing(op.Kind,"dof"); break; }
                    _builder.Ok(_sap.SetActiveDof(op.Dof),"SetActiveDOF");
                    break;
                case "constraint.diaphragm":
                    // A diaphragm is a constraint, not a joint: it is defined once under its
                    // name and each joint is then told to be governed by it.
                    if(op.Names==null||op.Names.Count==0) { Missing(op.Kind,"names"); break; }
                    // The diaphragm is defined under the operation's own name, and each listed
                    // joint is then given that constraint name.
                    _builder.Ok(_sap.ConstraintDefSetDiaphragm(name),"SetDiaphragm "+name);
                    foreach(var joint in op.Names)
                        _builder.Ok(_sap.PointObjSetConstraint(joint,name),"SetConstraint "+joint);
                    break;
                case "select":
                    // The current selection is cleared first, so only the listed frames and then
                    // the listed points end up selected.
                    _builder.Soft(()=>_sap.SelectObjClearSelection(),"ClearSelection");
                    foreach(var frame in op.Names??new List<string>()) _builder.Soft(()=>_sap.FrameObjSetSelected(frame,true),"SetSelected "+frame);
                    foreach(var point in op.Points??new List<string>()) _builder.Soft(()=>_sap.PointObjSetSelected(point,true),"SetSelected "+point);
                    break;
                case "combo.defaults":
                    // The Steel and Concrete flags pass straight through, and the last two
                    // arguments are always false.
                    _builder.Ok(_sap.RespComboAddDesignDefaultCombos(op.Steel,op.Concrete,false,false),"AddDesignDefaultCombos");
                    break;
                case "file.save":
                    string path=SaveTo.For(_sap,_title);
                    // SavedTo is set only when the save returns 0 and the path is not empty.
                    if(_builder.Ok(_sap.FileSave(path),"File.Save "+path)==0&&path.Length>0) SavedTo=path;
                    break;
                case "pattern.seismic":
                    // A seismic operation with no pattern name is skipped with a note.
                    if(op.Seismic==null||string.IsNullOrEmpty(op.Seismic.Name)) { Missing(op.Kind,"seismic"); break; }
                    Seismic(op.Seismic);
                    break;
                case "mass.source":
                    var mass=op.Mass;
                    if(mass==null) { Missing(op.Kind,"mass"); break; }
                    var massLoads=mass.Loads??new List<SapCaseLoad>();
                    // An empty name falls back to DefaultMassSource.
                    string massName=string.IsNullOrEmpty(mass.Name)?DefaultMassSource:mass.Name;
                    // The loads flag is true only when there are loads, and the pattern and factor
                    // arrays are built from the same list so their entries line up.
                    _builder.Ok(_sap.SourceMassSetMassSource(massName,mass.Elements,mass.Masses,massLoads.Count>0,true,massLoads.Select(l=>l.Pattern).ToArray(),massLoads.Select(l=>l.Sf).ToArray()),"SourceMass.SetMassSource "+massName);
                    break;
                case "design.combos":
                    var designNamed=op.Names??new List<string>();
                    if(designNamed.Count==0) { Missing(op.Kind,"names"); break; }
                    // Steel and concrete are handled independently, so one operation can set both,
                    // either or neither.
                    if(op.Steel) DesignCombos("DesignSteel",designNamed,_sap.DesignSteelSetComboAutoGenerate,_sap.DesignSteelGetComboStrength,_sap.DesignSteelSetComboStrength);
                    if(op.Concrete) DesignCombos("DesignConcrete",designNamed,_sap.DesignConcreteSetComboAutoGenerate,_sap.DesignConcreteGetComboStrength,_sap.DesignConcreteSetComboStrength);
                    break;
                case "area.add":
                    // An area needs at least three corner points.
                    if(op.Area==null||op.Area.Points==null||op.Area.Points.Length<3) { Missing(op.Kind,"area"); break; }
                    _builder.Area(op.Area);
                    break;
                case "area.remove":
                    _builder.Soft(()=>_sap.AreaObjDelete(name),"AreaObj.Delete "+name);
                    break;
                case "load.area":
                    if(op.AreaLoad==null) { Missing(op.Kind,"areaLoad"); break; }
                    // A building model chooses between loading the area and spreading the load to
                    // frames; otherwise the Builder handles it.
                    if(_sap is IEtabsAdapter etabsArea) EtabsAreaLoad(etabsArea,op.AreaLoad); else _builder.AreaLoad(op.AreaLoad);
                    break;
                case "load.area.clear":
                    _builder.Soft(()=>_sap.AreaObjDeleteLoadUniformToFrame(name,op.Pat??""),"DeleteLoadUniformToFrame "+name+"/"+op.Pat);
                    // The frame-spread form is always cleared, and on a building model the form
                    // kept on the area is cleared as well.
                    if(_sap is IEtabsAdapter etabsClear) _builder.Soft(()=>etabsClear.AreaDeleteLoadUniform(name,op.Pat??""),"DeleteLoadUniform "+name+"/"+op.Pat);
                    break;
                case "story.set":
                case "area.property.set":
                case "area.property":
                case "area.diaphragm":
                case "pier.set":
                case "spandrel.set":
                case "spectrum.function":
                case "case.spectrum":
                case "modal.modes":
                    // These kinds are carried out only on a building model; anywhere else they
                    // become a note and are not counted as applied.
                    if(_sap is IEtabsAdapter etabsMore) { Etabs(etabsMore,op); break; }
                    Notes.Add("«"+op.Kind+"» is an ETABS change and SAP2000 has no such thing (skipped)");
                    break;

                default:
                    // A kind the plugin does not know yet: skip it, do not fail the whole patch.
                    Notes.Add("«"+(op.Kind??"?")+"» is not something this version of the plugin knows how to do — update the plugin (skipped)");
                    break;
            }
        }

        /// <summary>On a building model a uniform area load is either kept on the area or spread to
        /// the frames; the other form is removed first so the two are never both applied.</summary>
        void EtabsAreaLoad(IEtabsAdapter etabs,SapAreaLoad load) {
            // A null area or pattern becomes an empty string before either branch runs.
            string area=load.Area??"", pattern=load.Pattern??"";
            // A Dist of 0 keeps the load on the area. For example, with Dir 0, the frame-spread
            // form is removed and SetLoadUniform is then sent with direction 6.
            if(load.Dist==0) {
                _builder.Soft(()=>_sap.AreaObjDeleteLoadUniformToFrame(area,pattern),"DeleteLoadUniformToFrame "+area+"/"+pattern);
                _builder.Ok(etabs.AreaSetLoadUniform(area,pattern,load.Value,load.Dir==0?6:load.Dir),"AreaObj.SetLoadUniform "+area+"/"+pattern);
            } else {
                // Any other Dist removes the form kept on the area and hands the load to the
                // Builder to spread to frames.
                _builder.Soft(()=>etabs.AreaDeleteLoadUniform(area,pattern),"DeleteLoadUniform "+area+"/"+pattern);
                _builder.AreaLoad(load);
            }
        }

        /// <summary>Everything that talks to a building model's own interface rather than the shared one.</summary>
        void Etabs(IEtabsAdapter etabs,SapPatchOp op) {
            // Reached only for the building-model kinds listed in One, so the switch has no
            // default.
            string name=op.Name??"";
            switch(op.Kind) {
                case "story.set":
                    // SetStories_2 replaces the whole list, so an absent base is taken from
                    // the model as it stands.
                    var names=op.StoryNames; var heights=op.StoryHeights;
                    // The names and heights must both be present, not empty and of equal length.
                    if(names==null||heights==null||names.Length==0||names.Length!=heights.Length) { Missing(op.Kind,"storyNames and storyHeights of one length"); break; }
                    // The base comes from the operation, then from the model's current stories,
                    // and otherwise defaults to 0.
                    double baseElevation=op.BaseElevation??(etabs.ReadStories()?.Base??0);
                    int storyCode=etabs.SetStories(baseElevation,names,heights);
                    // When the adapter reports a story problem, it becomes the label in place of
                    // the call name.
                    _builder.Ok(storyCode,string.IsNullOrEmpty(etabs.StoryProblem)?"Story.SetStories_2":"Stories: "+etabs.StoryProblem);
                    break;
                case "area.property.set":
                    var property=op.AreaProperty;
                    if(property==null||string.IsNullOrEmpty(property.Name)) { Missing(op.Kind,"areaProperty"); break; }
                    // A Shell of 0 becomes 1 for a wall and 3 for any other kind.
                    int shell=property.Shell==0?(property.Kind=="wall"?1:3):property.Shell;
                    // Only the kind "wall" makes a wall; every other kind, including a missing
                    // one, makes a slab.
                    if(property.Kind=="wall") _builder.Ok(etabs.SetWallProperty(property.Name,shell,property.Material??"",property.Thickness),"PropArea.SetWall "+property.Name);
                    else _builder.Ok(etabs.SetSlabProperty(property.Name,0,shell,property.Material??"",property.Thickness),"PropArea.SetSlab "+property.Name);
                    break;
                case "area.property":
                    _builder.Ok(etabs.AreaSetProperty(name,op.Value??""),"AreaObj.SetProperty "+name);
                    break;
                case "area.diaphragm":
                    // An empty value is sent as "None".
                    _builder.Ok(etabs.AreaSetDiaphragm(name,string.IsNullOrEmpty(op.Value)?"None":op.Value),"AreaObj.SetDiaphragm "+name);
                    break;
                case "pier.set":
                    // Only On equal to "frame" targets a frame object; anything else targets an
                    // area.
                    _builder.Ok(op.On=="frame"?etabs.FrameSetPier(name,op.Value??""):etabs.AreaSetPier(name,op.Value??""),"SetPier "+name+" "+op.Value);
                    break;
                case "spandrel.set":
                    _builder.Ok(op.On=="frame"?etabs.FrameSetSpandrel(name,op.Value??""):etabs.AreaSetSpandrel(name,op.Value??""),"SetSpandrel "+name+" "+op.Value);
                    break;
                case "spectrum.function":
                    var spectrum=op.Spectrum;
                    if(spectrum==null||string.IsNullOrEmpty(spectrum.Name)||spectrum.Periods==null||spectrum.Values==null) { Missing(op.Kind,"spectrum"); break; }
                    // A damping of 0 or less is sent as 0.05.
                    _builder.Ok(etabs.SetSpectrumFunction(spectrum.Name,spectrum.Periods,spectrum.Values,spectrum.Damping<=0?0.05:spectrum.Damping),"Response spectrum function "+spectrum.Name);
                    break;
                case "case.spectrum":
                    var quake=op.SpectrumCase;
                    if(quake==null||string.IsNullOrEmpty(quake.Name)||string.IsNullOrEmpty(quake.Function)) { Missing(op.Kind,"spectrumCase"); break; }
                    // A missing direction defaults to "X" and a missing modal case to an empty
                    // string.
                    _builder.Ok(etabs.SetSpectrumCase(quake.Name,quake.Direction??"X",quake.Function,quake.Scale,quake.Eccentricity,quake.ModalCase??""),"LoadCases.ResponseSpectrum "+quake.Name);
                    break;
                case "modal.modes":
                    var modal=op.Modal;
                    if(modal==null||string.IsNullOrEmpty(modal.Name)||modal.MaxModes<=0) { Missing(op.Kind,"modal"); break; }
                    // The minimum is clamped to between 1 and the maximum. For example, with 12
                    // maximum modes, a minimum of 0 is sent as 1 and a minimum of 20 as 12.
                    _builder.Ok(etabs.SetModalModes(modal.Name,modal.MaxModes,Math.Max(1,Math.Min(modal.MinModes,modal.MaxModes))),"SetNumberModes "+modal.Name);
                    break;
            }
        }

        /// <summary>Put a user-coefficient earthquake load on a pattern, adding the pattern only when
        /// it does not exist, and read the coefficient back to check that it held.</summary>
        void Seismic(SapSeismic s) {
            // A read that throws is treated the same as one with a nonzero return code.
            SapNumber type=null;
            try { type=_sap.LoadPatternsGetLoadType(s.Name); } catch { type=null; }
            // The pattern is added as type Quake only when its type cannot be read, and the method
            // stops if that add fails.
            if(type==null||type.ReturnCode!=0) { if(_builder.Ok(_sap.LoadPatternsAdd(s.Name,Quake,0,true),"LoadPatterns.Add "+s.Name)!=0) return; }
            // Never build an earthquake on a pattern that is some other kind of load.
            else if((int)Math.Round(type.Value)!=Quake) { Problems.Add("«"+s.Name+"» is a load pattern of another type ("+N(type.Value)+"), so no earthquake load was put on it"); return; }
            // When the coefficient cannot be set, there is nothing to read back.
            if(_builder.Ok(_sap.AutoSeismicSetUserCoefficient(s.Name,s.Dir,s.Ecc,false,0,0,s.C,s.K),"AutoSeismic.SetUserCoefficient "+s.Name)!=0) return;
            // Read the coefficient back to make sure it was kept as sent.
            SapUserCoefficient kept;
            // A failed read-back is only a note, because the coefficient was already accepted.
            try { kept=_sap.AutoSeismicGetUserCoefficient(s.Name); } catch(Exception e) { Notes.Add("AutoSeismic.GetUserCoefficient "+s.Name+" -> "+e.GetType().Name+" (set, but not read back)"); return; }
            if(kept==null||kept.ReturnCode!=0) { Notes.Add("AutoSeismic.GetUserCoefficient "+s.Name+" (set, but not read back)"); return; }
            // The direction must match exactly, while eccentricity, C and K are compared through
            // Far, so tiny rounding by the host is not reported.
            if(kept.Dir!=s.Dir||Far(kept.Ecc,s.Ecc)||Far(kept.C,s.C)||Far(kept.K,s.K)) Problems.Add(HostInfo.Of(_sap).Name+" holds «"+s.Name+"» as direction "+kept.Dir+", eccentricity "+N(kept.Ecc)+", C "+N(kept.C)+", K "+N(kept.K)+" — it was sent direction "+s.Dir+", eccentricity "+N(s.Ecc)+", C "+N(s.C)+", K "+N(s.K)+". Check it under Define ▸ Load Patterns");
        }

        /// <summary>
        /// The tolerance is relative above 1 and absolute below it. For example, b = 0.12 allows a
        /// difference of 1e-6, and b = 2500 allows 0.0025.
        /// </summary>
        static bool Far(double a,double b) => Math.Abs(a-b)>1e-6*Math.Max(1,Math.Abs(b));

        /// <summary>
        /// Formats up to six decimals with invariant digits. For example, 0.1234567 becomes
        /// "0.123457" and 2.0 becomes "2".
        /// </summary>
        static string N(double value) => value.ToString("0.######",System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>Make the named combinations the design strength combinations: auto generation is
        /// switched off, combinations that are not named are taken out, and auto generation is switched
        /// back on when any of the named ones could not be set.</summary>
        void DesignCombos(string design,List<string> names,Func<bool,int> autoGenerate,Func<SapNameList> selected,Func<string,bool,int> select) {
            // Auto generation is switched off before anything else, so the selection made below is
            // not regenerated.
            _builder.Soft(()=>autoGenerate(false),design+".SetComboAutoGenerate(false)");
            SapNameList before=null;
            // When the current selection cannot be read, nothing is deselected and only the named
            // combinations are switched on.
            try { before=selected(); } catch { before=null; }
            var named=new HashSet<string>(names,StringComparer.Ordinal);
            // Only names not in the named set are switched off, compared ordinally, and each
            // deselect call gets its own copy of the name.
            foreach(var name in before?.Names??new string[0]) if(!string.IsNullOrEmpty(name)&&!named.Contains(name)) { var untied=name; _builder.Soft(()=>select(untied,false),design+".SetComboStrength "+untied+" off"); }
            int refused=0;
            // Every named combination is switched on and each nonzero return is counted.
            foreach(var name in names) if(_builder.Ok(select(name,true),design+".SetComboStrength "+name)!=0) refused++;
            // Even one refusal puts auto generation back on, so design is not left with a partial
            // set.
            if(refused>0) _builder.Soft(()=>autoGenerate(true),design+".SetComboAutoGenerate(true)");
        }

        /// <summary>
        /// Null until ComboExists first reads the model; names are then compared ignoring case.
        /// </summary>
        HashSet<string> _combos;

        bool ComboExists(string name) {
            if(_combos==null) {
                SapNameList names=null;
                try { names=_sap.RespComboGetNameList(); } catch { names=null; }
                // An unreadable list answers true and leaves the cache null, so the next call
                // tries the read again.
                if(names==null||names.ReturnCode!=0) return true;
                _combos=new HashSet<string>(names.Names??new string[0],StringComparer.OrdinalIgnoreCase);
            }
            return _combos.Contains(name);
        }

        /// <summary>
        /// The kind becomes "?" when missing, and the note means the operation counts neither as
        /// applied nor toward the stuck streak.
        /// </summary>
        void Missing(string kind,string field) => Notes.Add("«"+(kind??"?")+"» arrived without its "+field+" (skipped)");

        /// <summary>
        /// The eight frame modifiers used when an operation supplies none, each left at 1.
        /// </summary>
        static double[] Ones() => new double[]{1,1,1,1,1,1,1,1};
    }
}
