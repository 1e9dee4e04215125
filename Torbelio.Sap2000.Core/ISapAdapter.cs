/*
 * Declares, as one flat set of methods, the host operations that Builder, Reader, PatchService and
 * AnalysisService call, so that tests can hand them a mock instead of a live model. Calls that
 * change the model answer the host's return code. 0 is success, and any other value is a refusal
 * that callers record as a problem or a note. Reads answer small wrapper types such as
 * SapNameList, SapFlags or SapCoords, which hold what came back. The ETABS tests mock members of
 * the same names on IEtabsAdapter and pass it to the same entry points.
 */
namespace Torbelio.Sap2000
{
    /// <summary>
    /// The calls the plugin makes on the host's model, one member per API call, each answering the host's return
    /// code or what it read. <see cref="DynamicAdapter"/> answers them late-bound on the live SapModel.
    /// </summary>
    public interface ISapAdapter
    {
        // model and file
        int InitializeNewModel(int units);
        int FileNewBlank();
        int FileSave(string path);
        int FileOpen(string path);
        string GetModelFilename();
        /// <summary>
        /// Code that needs fixed units sets them through SetPresentUnits and then restores the
        /// value read here. On the ETABS side, the table test reads 3, sets 6 for the read and then
        /// sets 3 back.
        /// </summary>
        int GetPresentUnits();
        int SetPresentUnits(int units);
        ProgramInfo GetProgramInfo();
        int SetModelIsLocked(bool locked);
        bool GetModelIsLocked();
        /// <summary>
        /// BuilderTests runs this refresh through Builder.Soft, so a refusal or an exception from
        /// it is kept as a skipped note, not as a problem.
        /// </summary>
        int ViewRefreshView(int window, bool zoom);

        // analysis
        int SetActiveDof(bool[] dof);
        SapFlags AnalyzeGetActiveDof();
        int AnalyzeRunAnalysis();
        SapCaseStatus AnalyzeGetCaseStatus();

        // design
        int DesignSteelSetCode(string code);
        int DesignConcreteSetCode(string code);
        int DesignSteelStartDesign();
        int DesignConcreteStartDesign();
        SapDesignSummary DesignSteelGetSummaryResults(string group);
        SapConcreteBeams DesignConcreteGetSummaryResultsBeam(string group);
        SapConcreteColumns DesignConcreteGetSummaryResultsColumn(string group);
        int DesignSteelSetComboStrength(string name, bool selected);
        int DesignSteelSetComboAutoGenerate(bool autoGenerate);
        SapNameList DesignSteelGetComboStrength();
        int DesignConcreteSetComboStrength(string name, bool selected);
        int DesignConcreteSetComboAutoGenerate(bool autoGenerate);
        SapNameList DesignConcreteGetComboStrength();

        // materials
        int PropMaterialSetMaterial(string name, int type);
        int PropMaterialSetMpIsotropic(string name, double e, double nu, double alpha);
        /// <summary>
        /// Builder sends rebar materials here instead of to PropMaterialSetMpIsotropic, so they
        /// carry no Poisson ratio.
        /// </summary>
        int PropMaterialSetMpUniaxial(string name, double e, double alpha);
        int PropMaterialSetWeightAndMass(string name, int option, double value);
        /// <summary>
        /// Builder sends the expected yield and ultimate strengths as 1.1 times fy and fu. When a
        /// material gives no fu, it passes fy in its place, so a steel with Fy 355 arrives as 355,
        /// 355, about 390.5 and about 390.5.
        /// </summary>
        int PropMaterialSetOSteel(string name, double fy, double fu, double efy, double efu);
        int PropMaterialSetOConcrete(string name, double fc);
        int PropMaterialSetORebar(string name, double fy, double fu, double efy, double efu);
        SapNameList PropMaterialGetNameList();

        // frame sections and rebar
        int PropFrameSetISection(string name, string material, double t3, double t2, double tf, double tw, double t2b, double tfb);
        int PropFrameSetRectangle(string name, string material, double t3, double t2);
        int PropFrameSetCircle(string name, string material, double t3);
        int PropFrameSetTube(string name, string material, double t3, double t2, double tf, double tw);
        int PropFrameSetPipe(string name, string material, double t3, double tw);
        int PropFrameSetChannel(string name, string material, double t3, double t2, double tf, double tw);
        int PropFrameSetAngle(string name, string material, double t3, double t2, double tf, double tw);
        int PropFrameSetTee(string name, string material, double t3, double t2, double tf, double tw);
        /// <summary>
        /// Builder sends the built-up shape here, with t3 and t2 in metres and the section's
        /// SapSectionProps passed on as the same object.
        /// </summary>
        int PropFrameSetGeneral(string name, string material, double t3, double t2, SapSectionProps p);
        int PropFrameSetNonPrismatic(string name, string start, string end, int ei33, int ei22);
        /// <summary>
        /// For the rectangle column in BuilderTests, Builder sends pattern 1, confineType 1, no
        /// circular bars and R3 and R2 counts of 3. It uses the longitudinal material as the
        /// confinement material too, and builds the bar and tie names from their millimetre sizes,
        /// such as 20d and 10d.
        /// </summary>
        int PropFrameSetRebarColumn(
            string name, string matLong, string matConfine, int pattern, int confineType,
            double cover, int numberCBars, int numberR3Bars, int numberR2Bars,
            string rebarSize, string tieSize, double tieSpacing,
            int number2DirTieBars, int number3DirTieBars, bool toBeDesigned);
        int PropFrameSetRebarBeam(
            string name, string matLong, string matConfine,
            double coverTop, double coverBot,
            double topLeftArea, double topRightArea, double botLeftArea, double botRightArea);
        SapNameList PropFrameGetNameList();
        /// <summary>
        /// Builder asks this before it uses a bar name in a column. A non-zero answer makes it
        /// define the bar with PropRebarSetProp, where a 20 mm bar takes diameter 0.02, while a bar
        /// that answers 0 is left as the host has it.
        /// </summary>
        int PropRebarGetRebarProps(string name);
        int PropRebarSetProp(string name, double area, double diameter);

        // joints
        int PointObjAddCartesian(double x, double y, double z, string name, string csys);
        int PointObjSetRestraint(string name, bool[] restraint);
        int PointObjSetSpring(string name, double[] springs);
        int PointObjDeleteSpecialPoint(string name);
        int PointObjSetSelected(string name, bool selected);
        int PointObjSetConstraint(string joint, string constraint);
        int EditPointMove(string name, double dx, double dy, double dz);
        SapNameList PointObjGetNameList();
        SapCoords PointObjGetCoordCartesian(string name);
        SapFlags PointObjGetRestraint(string name);

        // frames
        int FrameObjAddByPoint(string i, string j, string section, string name);
        int FrameObjDelete(string name);
        int FrameObjSetSection(string name, string section);
        /// <summary>
        /// Builder sends local axes, releases, end offsets and modifiers only when a frame sets
        /// them. A zero angle, no releases, no offset and eight modifiers that are all 1 lead to
        /// none of these four calls.
        /// </summary>
        int FrameObjSetLocalAxes(string name, double angle);
        int FrameObjSetReleases(string name, bool[] releaseI, bool[] releaseJ, double[] fixityI, double[] fixityJ);
        /// <summary>
        /// An OffsetI of 0.2 on its own arrives as autoOffset false, 0.2, 0 and a rigid factor of
        /// 1.
        /// </summary>
        int FrameObjSetEndLengthOffset(string name, bool autoOffset, double offsetI, double offsetJ, double rigid);
        int FrameObjSetOutputStations(string name, int type, double maxSegSize, int minSections, bool noAtEnds, bool noAtPointLoads);
        int FrameObjSetModifiers(string name, double[] modifiers);
        int FrameObjSetSelected(string name, bool selected);
        SapNameList FrameObjGetNameList();
        SapEnds FrameObjGetPoints(string name);
        SapText FrameObjGetSection(string name);
        SapReleases FrameObjGetReleases(string name);
        SapValues FrameObjGetModifiers(string name);

        // areas
        int AreaObjAddByPoint(string[] points, string name, string property);
        int AreaObjDelete(string name);
        int AreaObjSetLoadUniformToFrame(string area, string pattern, double value, int dir, int dist);
        /// <summary>
        /// Patcher deletes an area's load in a pattern before it sets the new one, so a patch
        /// replaces the load rather than adding to it. The ETABS patch test verifies this delete.
        /// </summary>
        int AreaObjDeleteLoadUniformToFrame(string area, string pattern);
        SapNameList AreaObjGetNameList();
        SapNameList AreaObjGetPoints(string name);
        SapText AreaObjGetProperty(string name);
        SapAreaLoads AreaObjGetLoadUniformToFrame(string name);

        // constraints and selection
        int ConstraintDefSetDiaphragm(string name);
        SapNameList ConstraintDefGetSpecialRigidDiaphragmList();
        int SelectObjClearSelection();

        // load patterns, cases and combinations
        int LoadPatternsAdd(string name, int type, double selfWeight, bool addAnalysisCase);
        /// <summary>
        /// Builder deletes the host's stock DEAD pattern when none of the model's patterns is named
        /// DEAD, and it deletes no load case along with it.
        /// </summary>
        int LoadPatternsDelete(string name);
        SapNameList LoadPatternsGetNameList();
        SapNumber LoadPatternsGetLoadType(string name);
        SapNumber LoadPatternsGetSelfWtMultiplier(string name);
        int AutoSeismicSetUserCoefficient(string name, int dir, double ecc, bool userZ, double topZ, double bottomZ, double c, double k);
        SapUserCoefficient AutoSeismicGetUserCoefficient(string name);
        int StaticLinearSetCase(string name);
        int StaticLinearSetLoads(string name, string[] patterns, double[] scaleFactors);
        int StaticLinearSetInitialCase(string name, string initialCase);
        int StaticNonlinearSetCase(string name);
        int StaticNonlinearSetGeometricNonlinearity(string name, int type);
        int StaticNonlinearSetLoads(string name, string[] patterns, double[] scaleFactors);
        int LoadCasesDelete(string name);
        SapNameList LoadCasesGetNameList();
        int RespComboAdd(string name, int type);
        int RespComboSetCaseList(string name, int termType, string termName, double scaleFactor);
        int RespComboDelete(string name);
        int RespComboAddDesignDefaultCombos(bool steel, bool concrete, bool aluminum, bool coldFormed);
        SapNameList RespComboGetNameList();
        SapComboTerms RespComboGetCaseList(string name);
        SapNumber RespComboGetType(string name);
        int SourceMassSetMassSource(string name, bool elements, bool masses, bool loads, bool isDefault, string[] patterns, double[] factors);

        // loads
        int PointObjSetLoadForce(string joint, string pattern, double[] values, bool replace, string csys);
        int PointObjSetLoadDispl(string joint, string pattern, double[] values, bool replace, string csys);
        int PointObjDeleteLoadForce(string joint, string pattern);
        int PointObjDeleteLoadDispl(string joint, string pattern);
        SapJointForces PointObjGetLoadForce(string joint);
        int FrameObjSetLoadDistributed(string frame, string pattern, int type, int dir,
            double start, double end, double startValue, double endValue, string csys,
            bool relativeDistance, bool replace);
        int FrameObjSetLoadPoint(string frame, string pattern, int type, int dir,
            double distance, double value, string csys, bool relativeDistance, bool replace);
        int FrameObjDeleteLoadDistributed(string frame, string pattern);
        int FrameObjDeleteLoadPoint(string frame, string pattern);
        SapDistributedLoads FrameObjGetLoadDistributed(string frame);

        // results
        int ResultsSetupDeselectAllCasesAndCombos();
        int ResultsSetupSetCaseSelectedForOutput(string name);
        int ResultsSetupSetComboSelectedForOutput(string name);
        JointReact ResultsJointReact(string joint);
        /// <summary>
        /// ResultsJointReact reads a single joint, while this call reads a whole group as rows.
        /// ResultsJointDispl also takes a group.
        /// </summary>
        SapJointRows ResultsJointReactGroup(string group);
        SapJointRows ResultsJointDispl(string group);
        SapFrameForces ResultsFrameForce(string group);
        SapBaseReactions ResultsBaseReact();
        SapModes ResultsModalPeriod();
        /// <summary>
        /// SapModalRatios carries parallel Case and Period arrays. The ETABS analysis test answers
        /// a single row: case Modal with period 0.4.
        /// </summary>
        SapModalRatios ResultsModalParticipatingMassRatios();
    }
}
