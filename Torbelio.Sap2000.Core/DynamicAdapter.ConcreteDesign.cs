/*
 * Wraps calls on `_m` that fill arrays through `ref` parameters and returns the outcome as result
 * objects or a plain status code. Each method follows the same path: it prepares output variables,
 * passes them by reference into the `_m` call, and sends the returned status through `Code`. It
 * then copies the outputs into a result type, turning any array left null into an empty one. No
 * state is shared between the methods.
 */
using System;


namespace Torbelio.Sap2000
{
    public sealed partial class DynamicAdapter : ISapAdapter
    {
        public SapConcreteBeams DesignConcreteGetSummaryResultsBeam(string group)
        {
            // Declare output variables
            var numberItems = 0;
            // Each output array starts empty rather than null, so every `ref` argument is a valid
            // array even if the callee never assigns it.
            string[] frame = Array.Empty<string>();
            double[] location = Array.Empty<double>();
            string[] topCombo = Array.Empty<string>();
            double[] topArea = Array.Empty<double>();
            string[] botCombo = Array.Empty<string>();
            double[] botArea = Array.Empty<double>();
            string[] vMajorCombo = Array.Empty<string>();
            double[] vMajorArea = Array.Empty<double>();
            string[] tlCombo = Array.Empty<string>();
            double[] tlArea = Array.Empty<double>();
            string[] ttCombo = Array.Empty<string>();
            double[] ttArea = Array.Empty<double>();
            string[] error = Array.Empty<string>();
            string[] warning = Array.Empty<string>();

            // `numberItems` is filled by the call but never returned; callers work out the row
            // count from the array lengths instead.
            int code = Code(_m.DesignConcrete.GetSummaryResultsBeam(
                group, ref numberItems, ref frame, ref location, ref topCombo, ref topArea, ref botCombo,
                ref botArea, ref vMajorCombo, ref vMajorArea, ref tlCombo, ref tlArea, ref ttCombo, ref ttArea,
                ref error, ref warning, 1));

            // Each `??` swaps a null output for an empty array, so callers can read `.Length` or
            // loop without null checks. For example, a group with no designed beams gives
            // zero-length arrays alongside the status code.
            return new SapConcreteBeams
            {
                ReturnCode = code,
                Frame = frame ?? Array.Empty<string>(),
                Location = location ?? Array.Empty<double>(),
                TopCombo = topCombo ?? Array.Empty<string>(),
                TopArea = topArea ?? Array.Empty<double>(),
                BotCombo = botCombo ?? Array.Empty<string>(),
                BotArea = botArea ?? Array.Empty<double>(),
                VMajorCombo = vMajorCombo ?? Array.Empty<string>(),
                VMajorArea = vMajorArea ?? Array.Empty<double>(),
                TLArea = tlArea ?? Array.Empty<double>(),
                TTArea = ttArea ?? Array.Empty<double>(),
                Error = error ?? Array.Empty<string>(),
                Warning = warning ?? Array.Empty<string>()
            };
        }

        public SapConcreteColumns DesignConcreteGetSummaryResultsColumn(string group)
        {
            // Declare output variables
            var numberItems = 0;
            // The column outputs are set up the same way as the beam ones. `option` is the only
            // integer array, and it is passed through unchanged.
            string[] frame = Array.Empty<string>();
            int[] option = Array.Empty<int>();
            double[] location = Array.Empty<double>();
            string[] pmmCombo = Array.Empty<string>();
            double[] pmmArea = Array.Empty<double>();
            double[] pmmRatio = Array.Empty<double>();
            string[] vMajorCombo = Array.Empty<string>();
            double[] avMajor = Array.Empty<double>();
            string[] vMinorCombo = Array.Empty<string>();
            double[] avMinor = Array.Empty<double>();
            string[] error = Array.Empty<string>();
            string[] warning = Array.Empty<string>();

            // The trailing `1` is passed as is, just as in the beam call.
            int code = Code(_m.DesignConcrete.GetSummaryResultsColumn(
                group, ref numberItems, ref frame, ref option, ref location, ref pmmCombo, ref pmmArea, ref pmmRatio,
                ref vMajorCombo, ref avMajor, ref vMinorCombo, ref avMinor, ref error, ref warning, 1));

            // The same null-to-empty rule applies here. Every array property of the result is
            // non-null, whatever the status code says.
            return new SapConcreteColumns
            {
                ReturnCode = code,
                Frame = frame ?? Array.Empty<string>(),
                Option = option ?? Array.Empty<int>(),
                Location = location ?? Array.Empty<double>(),
                PMMCombo = pmmCombo ?? Array.Empty<string>(),
                PMMArea = pmmArea ?? Array.Empty<double>(),
                PMMRatio = pmmRatio ?? Array.Empty<double>(),
                VMajorCombo = vMajorCombo ?? Array.Empty<string>(),
                AVMajor = avMajor ?? Array.Empty<double>(),
                VMinorCombo = vMinorCombo ?? Array.Empty<string>(),
                AVMinor = avMinor ?? Array.Empty<double>(),
                Error = error ?? Array.Empty<string>(),
                Warning = warning ?? Array.Empty<string>()
            };
        }

        public SapValues FrameObjGetModifiers(string name)
        {
            // Declare output variables
            var values = new double[8];
     
            // `values` starts as an eight-element buffer. Because it is passed by `ref`, the
            // callee may fill it or replace it with a different array. The `??` below covers the
            // case where it becomes null.
            int code = Code(_m.FrameObj.GetModifiers(name, ref values));
            
            return new SapValues()
            {
                ReturnCode = code,
                Values = values ?? Array.Empty<double>()
            };
        }

        /// <summary>
        /// `points` must not be null, because reading `Length` would throw before `_m` is ever
        /// called.
        /// </summary>
        public int AreaObjAddByPoint(string[] points, string name, string property)
        {
            var numberPoints = points.Length;
            // Cloning stops the `ref` call from rebinding or overwriting the caller's array. The
            // copy's length matches the `numberPoints` value passed alongside it.
            var pointsCopy = (string[])points.Clone();
            // The name assigned by the callee is written here but then dropped. Only the status
            // code is returned.
            string actualName = "";
            // The arguments go in the order `property` then `name`, the reverse of this method's
            // own parameter order.
            return Code(_m.AreaObj.AddByPoint(numberPoints, ref pointsCopy, ref actualName, property, name));
        }
    }
}
