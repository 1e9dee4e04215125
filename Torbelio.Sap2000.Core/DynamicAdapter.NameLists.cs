/*
 * Six methods fetch name lists for frame objects, frame properties, materials, load patterns, load
 * cases and response combinations, all in the same steps. Each one seeds a count and an empty
 * array, passes both by reference to the matching GetNameList call on _m, routes the call's return
 * value through Code, and wraps the result in a SapNameList. Each body runs inside a lambda handed
 * to Names.
 */
using System;
using Microsoft.CSharp.RuntimeBinder;
using Binder = Microsoft.CSharp.RuntimeBinder.Binder;

namespace Torbelio.Sap2000
{
    public sealed partial class DynamicAdapter : ISapAdapter
    {
        // Object and property name lists
        public SapNameList FrameObjGetNameList() => Names(() =>
        {
            // C# requires ref arguments to be definitely assigned, so both get starting values
            // even though the callee may overwrite them.
            int count = 0;
            string[] names = System.Array.Empty<string>();
            // The callee may replace names with a new array; only the array is kept in the result.
            int ret = Code(_m.FrameObj.GetNameList(ref count, ref names));
            // The null fallback means callers get an empty array in Names, never null.
            return new SapNameList { ReturnCode = ret, Names = names ?? System.Array.Empty<string>() };
        });

        public SapNameList PropFrameGetNameList() => Names(() =>
        {
            int count = 0;
            string[] names = System.Array.Empty<string>();
            int ret = Code(_m.PropFrame.GetNameList(ref count, ref names));
            return new SapNameList { ReturnCode = ret, Names = names ?? System.Array.Empty<string>() };
        });

        public SapNameList PropMaterialGetNameList() => Names(() =>
        {
            int count = 0;
            string[] names = System.Array.Empty<string>();
            int ret = Code(_m.PropMaterial.GetNameList(ref count, ref names));
            // As in every list here, a null names array from the callee becomes empty.
            return new SapNameList { ReturnCode = ret, Names = names ?? System.Array.Empty<string>() };
        });

        // Load Patterns API
        public SapNameList LoadPatternsGetNameList() => Names(() =>
        {
            int count = 0;
            string[] names = System.Array.Empty<string>();
            int ret = Code(_m.LoadPatterns.GetNameList(ref count, ref names));
            return new SapNameList { ReturnCode = ret, Names = names ?? System.Array.Empty<string>() };
        });

        // Load Cases API
        public SapNameList LoadCasesGetNameList() => Names(() =>
        {
            int count = 0;
            string[] names = System.Array.Empty<string>();
            int ret = Code(_m.LoadCases.GetNameList(ref count, ref names));
            return new SapNameList { ReturnCode = ret, Names = names ?? System.Array.Empty<string>() };
        });

        // Response Combinations API
        public SapNameList RespComboGetNameList() => Names(() =>
        {
            int count = 0;
            string[] names = System.Array.Empty<string>();
            int ret = Code(_m.RespCombo.GetNameList(ref count, ref names));
            // Returned as for the other lists, with Code's result as ReturnCode.
            return new SapNameList { ReturnCode = ret, Names = names ?? System.Array.Empty<string>() };
        });
    }
}
