/*
 * Wraps calls on the dynamically typed model object `_m`, turning each raw result into an int
 * return code through `Code` and copying the values the call fills in into typed result records.
 * Arrays and strings passed by ref start empty, so each has a value before the call fills it.
 * Program info falls back to an older version call when the newer member is missing.
 */
using System;
using System.Dynamic;
using Torbelio.Sap2000;

namespace Torbelio.Sap2000
{
    public sealed partial class DynamicAdapter : ISapAdapter
    {
        public int ResultsSetupSetCaseSelectedForOutput(string name) =>
            Code(_m.Results.Setup.SetCaseSelectedForOutput(name));

        /// <summary>
        /// Gets every reaction result for one joint: six force and moment arrays, one entry per
        /// result, with their count in NumberResults.
        /// </summary>
        public JointReact ResultsJointReact(string joint)
        {
            int n = 0;
            string[] obj = Array.Empty<string>();
            string[] elm = Array.Empty<string>();
            string[] loadCase = Array.Empty<string>();

            string[] stepType = Array.Empty<string>();
            double[] stepNum = Array.Empty<double>();

            double[] f1 = Array.Empty<double>();
            double[] f2 = Array.Empty<double>();
            double[] f3 = Array.Empty<double>();

            double[] m1 = Array.Empty<double>();
            double[] m2 = Array.Empty<double>();
            double[] m3 = Array.Empty<double>();

            // The literal 0 picks the item type named in the inline comment; the call replaces
            // each ref array with its own result array.
            int code = Code(_m.Results.JointReact(
                joint,
                0, // ItemTypeElm.ObjectElm
                ref n,
                ref obj, ref elm, ref loadCase,
                ref stepType, ref stepNum,
                ref f1, ref f2, ref f3,
                ref m1, ref m2, ref m3));

            // Any array the call leaves null becomes empty, so callers can read F1 through M3
            // without null checks.
            return new JointReact
            {
                ReturnCode = code,
                NumberResults = n,
                F1 = f1 ?? Array.Empty<double>(),
                F2 = f2 ?? Array.Empty<double>(),
                F3 = f3 ?? Array.Empty<double>(),
                M1 = m1 ?? Array.Empty<double>(),
                M2 = m2 ?? Array.Empty<double>(),
                M3 = m3 ?? Array.Empty<double>()
            };
        }

        public int GetPresentUnits() =>
            Code(_m.GetPresentUnits());


        public ProgramInfo GetProgramInfo()
        {
            try
            {
                string name = "", version = "", level = "";
                int code = Code(_m.GetProgramInfo(ref name, ref version, ref level));
                return new ProgramInfo { ReturnCode = code, Name = name, Version = version, Level = level };
            }
            catch (MissingMemberException)
            {
                // Fallback for older builds
                string version = "";
                double vNumber = 0;
                // Only the version string is kept, Name is fixed, and Level is left unset.
                int code = Code(_m.GetVersion(ref version, ref vNumber));
                return new ProgramInfo { ReturnCode = code, Name = "SAP2000", Version = version };
            }
        }

        public string GetModelFilename() =>
            _m.GetModelFilename(true) as string; // includes folder path

        public SapNameList PointObjGetNameList()
        {
            // Builds the list inside a delegate that is handed to `Names`.
            return Names(() =>
            {
                int num = 0;
                string[] names = Array.Empty<string>();
                int code = Code(_m.PointObj.GetNameList(ref num, ref names));
                return new SapNameList { ReturnCode = code, Names = names ?? Array.Empty<string>() };
            });
        }
    }
}
