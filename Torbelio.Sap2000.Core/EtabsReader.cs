using System;
using System.Collections.Generic;
using System.Linq;

namespace Torbelio.Sap2000
{
    /// <summary>
    /// Reads what only ETABS has into a snapshot: stories, diaphragms, slab and wall properties, pier
    /// and spandrel labels, modal cases, grid lines, design codes, the labels of every point, frame and
    /// area, and the uniform shell loads. A read that fails is noted as a problem and the walk goes on.
    /// </summary>
    public static class EtabsReader
    {
        /// <summary>
        /// The model-wide reads come first and the per-object label reads after. Mass points are
        /// dropped last, because the point labels step sets the joint diaphragms they depend on.
        /// </summary>
        public static void Walk(IEtabsAdapter etabs, SapSnapshot snapshot)
        {
            var info = new EtabsModelInfo();
            snapshot.Etabs = info; // present once asked, whether or not there is anything to say

            Try(snapshot, "stories", () =>
            {
                var stories = etabs.ReadStories();
                if (stories == null) return; // nothing answered at all

                info.BaseElevation = stories.Base;
                info.Stories = stories.Stories;
            });

            Try(snapshot, "diaphragms", () => info.Diaphragms = etabs.Diaphragms());
            Try(snapshot, "slab and wall properties", () => info.AreaProperties = etabs.AreaProperties());
            Try(snapshot, "pier labels", () => info.Piers = etabs.PierNames());
            Try(snapshot, "spandrel labels", () => info.Spandrels = etabs.SpandrelNames());
            Try(snapshot, "modal cases", () => info.ModalCases = etabs.ModalCases());
            Try(snapshot, "grid lines", () => info.Grid = etabs.GridLines());
            Try(snapshot, "design codes", () =>
            {
                // Each read stands alone. If the concrete read throws, the steel code already read
                // is kept.
                info.SteelCode = etabs.DesignSteelGetCode();
                info.ConcreteCode = etabs.DesignConcreteGetCode();
            });

            // Returning here also skips DropMassPoints, so a truncated snapshot keeps its mass
            // points and its joint count.
            if (snapshot.Truncated) return; // a truncated snapshot is sent without the object labels

            // The point labels, listed once and matched to the joints by name.
            Try(snapshot, "point labels", () =>
            {
                // An unanswered list gives an empty map. Joints then keep their labels, but each
                // joint is still asked for its diaphragm.
                var labels = Map(etabs.PointLabels());
                foreach (var joint in snapshot.Joints)
                {
                    Labelled hit;
                    if (labels.TryGetValue(joint.Name, out hit))
                    {
                        joint.Story = hit.Story;
                        joint.Label = hit.Label;
                    }
                    // This asks once per joint. A throw here ends the whole loop, so the joints
                    // after it get neither label nor diaphragm, and only one problem is noted.
                    var diaphragm = etabs.PointDiaphragm(joint.Name);
                    if (!string.IsNullOrEmpty(diaphragm)) joint.Diaphragm = diaphragm;
                }
            });

            Try(snapshot, "frame labels", () =>
            {
                var labels = Map(etabs.FrameLabels());
                foreach (var frame in snapshot.Frames)
                {
                    Labelled hit;
                    if (labels.TryGetValue(frame.Name, out hit))
                    {
                        frame.Story = hit.Story;
                        frame.Label = hit.Label;
                    }
                    // Unknown codes map to "other", so the orientation is overwritten on every
                    // frame the loop reaches.
                    frame.Orientation = FrameOrientation(etabs.FrameDesignOrientation(frame.Name));
                    // An empty answer says "no pier".
                    var pier = etabs.FramePier(frame.Name);
                    if (!string.IsNullOrEmpty(pier)) frame.Pier = pier;
                }
            });

            Try(snapshot, "area labels", () =>
            {
                var labels = Map(etabs.AreaLabels());
                foreach (var area in snapshot.Areas)
                {
                    Labelled hit;
                    if (labels.TryGetValue(area.Name, out hit))
                    {
                        area.Story = hit.Story;
                        area.Label = hit.Label;
                    }
                    area.Orientation = AreaOrientation(etabs.AreaDesignOrientation(area.Name));
                    // Empty answers leave the area as it is.
                    var diaphragm = etabs.AreaDiaphragm(area.Name);
                    if (!string.IsNullOrEmpty(diaphragm)) area.Diaphragm = diaphragm;
                    var pier = etabs.AreaPier(area.Name);
                    if (!string.IsNullOrEmpty(pier)) area.Pier = pier;
                    var spandrel = etabs.AreaSpandrel(area.Name);
                    if (!string.IsNullOrEmpty(spandrel)) area.Spandrel = spandrel;
                }
            });

            // Uniform shell loads, one question per area, kept only where it was answered.
            Try(snapshot, "shell loads", () =>
            {
                foreach (var area in snapshot.Areas)
                {
                    var loads = etabs.AreaGetLoadUniform(area.Name);
                    // A failed or missing answer adds nothing for that area, and the other areas
                    // are still asked.
                    if (loads == null || loads.ReturnCode != 0) continue;
                    // Pattern sets the count. A shorter Dir or Value array reads as 0, so 3
                    // patterns with 2 values give the third a value of 0.
                    for (var i = 0; i < loads.Pattern.Length; i++)
                        info.ShellLoads.Add(new SapAreaLoad
                        {
                            Area = area.Name,
                            Pattern = loads.Pattern[i] ?? "",
                            Dir = i < loads.Dir.Length ? loads.Dir[i] : 0,
                            Value = i < loads.Value.Length ? loads.Value[i] : 0,
                            Dist = 0
                        });
                }
            });

            // This must follow the point labels step, since a joint counts as a mass point only
            // once its Diaphragm is set.
            DropMassPoints(snapshot);
        }

        /// <summary>
        /// Drops the joints that sit in a diaphragm but belong to no frame or area, carry no joint load
        /// and no restraint, and counts them off the snapshot's joint count.
        /// </summary>
        public static void DropMassPoints(SapSnapshot snapshot)
        {
            var used = new HashSet<string>(StringComparer.Ordinal);
            foreach (var frame in snapshot.Frames)
            {
                used.Add(frame.I);
                used.Add(frame.J);
            }
            foreach (var area in snapshot.Areas)
                foreach (var point in area.Points ?? new string[0]) used.Add(point);

            var loaded = new HashSet<string>(snapshot.JointLoads.Select(l => l.Joint), StringComparer.Ordinal);
            // Any true restraint keeps a joint, and a null restraint counts as none. With 120
            // joints and 4 dropped, JointCount goes to 116.
            var removed = snapshot.Joints.RemoveAll(j =>
                !string.IsNullOrEmpty(j.Diaphragm) && !used.Contains(j.Name) && !loaded.Contains(j.Name) &&
                (j.Restraint == null || !j.Restraint.Any(r => r)));
            snapshot.JointCount -= removed;
        }

        private static Dictionary<string, Labelled> Map(EtabsLabels labels)
        {
            var map = new Dictionary<string, Labelled>(StringComparer.Ordinal);
            // On a null or nonzero answer no object gets a label or story.
            if (labels == null || labels.ReturnCode != 0) return map; // unanswered
            // Names drives the loop and empty names are skipped. A repeated name keeps the last
            // entry, and a missing or null label or story reads as "".
            for (var i = 0; i < labels.Names.Length; i++)
            {
                var name = labels.Names[i];
                if (!string.IsNullOrEmpty(name))
                    map[name] = new Labelled
                    {
                        Label = i < labels.Labels.Length ? labels.Labels[i] ?? "" : "",
                        Story = i < labels.Stories.Length ? labels.Stories[i] ?? "" : ""
                    };
            }
            return map;
        }

        private struct Labelled { public string Label, Story; }

        // The design orientation codes ETABS hands on; any other code reads as "other".
        public static string FrameOrientation(int value)
        {
            switch (value)
            {
                case 1: return "column";
                case 2: return "beam";
                case 3: return "brace";
                // This returns the word "null", not a null reference.
                case 4: return "null";
                default: return "other";
            }
        }

        public static string AreaOrientation(int value)
        {
            switch (value)
            {
                // Code 3 is not listed here, so it reads as "other".
                case 1: return "wall";
                case 2: return "floor";
                case 4: return "null";
                default: return "other";
            }
        }

        /// <summary>
        /// Any exception is caught and noted by its type name only; the message is dropped.
        /// Whatever the read set before the throw stays.
        /// </summary>
        private static void Try(SapSnapshot snapshot, string what, Action read)
        {
            try { read(); }
            catch (Exception e) { snapshot.Problems.Add("ETABS would not give the " + what + " (" + e.GetType().Name + ")."); }
        }
    }
}
