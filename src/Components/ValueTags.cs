using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using ALNOVIO.GH.Core;

namespace ALNOVIO.GH.Components
{
    /// <summary>
    /// Value Tags — displays labels as real 3D text tags (Rhino text objects)
    /// at given points. Designed for numerical result diagrams (influence
    /// lines, web / moving-load trains). Feed it the text set plus the matching
    /// points; the tags always plot plainly (default black, custom colour
    /// optional) so they never inherit the diagram colouring.
    ///
    /// The optional Load Case and Type inputs are a plain text prefix on
    /// every tag ("LC: no 9, My: 123.4"), typically taken straight from the
    /// diagram's Summary output.
    /// </summary>
    public class ValueTags : GH_Component
    {
        /// <summary>
        /// The fixed GUID identifies this component in saved files; changing it breaks documents
        /// that already use it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A1B2C3D4-E5F6-7890-ABCD-400000000003");
        protected override Bitmap Icon => IconHelper.Get("ValueTags", Color.FromArgb(147, 51, 234));
        public override GH_Exposure Exposure => GH_Exposure.primary;
        private static readonly Color MaxColor = Color.FromArgb(205, 35, 35);
        private static readonly Color MinColor = Color.FromArgb(35, 70, 205);

        /// <summary>Tag orientation relative to the points (Text widget):
        /// 0 = XY, 1 = XZ (ground-plane layouts), 2 = YZ.</summary>
        internal int OrientState = 0;
        /// <summary>Auto-orient: a real 3D text lies in its own plane, so
        /// tags would vanish entirely while edge-on to the viewport — with
        /// this on, every tag faces the camera instead.</summary>
        internal bool AutoOrientState = true;
        /// <summary>Greedy screen-space de-overlap: a tag whose footprint
        /// overlaps an already-drawn one is skipped (extremes always draw).
        /// Overlapping big black numbers read as nonsense.</summary>
        internal bool AvoidOverlapState = true;
        /// <summary>
        /// Cell size in screen pixels; the skip test looks at the 3x3 cells around a point, so two
        /// tags need about one cell of space between them.
        /// </summary>
        private const int OverlapCellPx = 38;   // grid cell ≈ footprint @100% zoom

        public ValueTags() : base("Value Tags", "VTag", "Display labels as 3D text tags at points (numerical diagrams).", "AlnoVio", SubCategories.Visualise) { }

        /// <summary>Highlight the graph's minimum and maximum tags in a
        /// contrasting colour and at 1.5 times the text height (like the
        /// explicit Max / Min points below). Toggled from the
        /// panel like the other options.</summary>
        internal bool HighlightExtremesState = false;

        /// <summary>True while explicit Max/Min points are wired in.</summary>
        private bool _explicitExtremes;

        /// <summary>Index of the label that is the global min / max by
        /// displayed number — or the nearest tag to the wired Max / Min points.</summary>
        private int _minIdx = -1, _maxIdx = -1;

        private readonly List<string> _tags = new List<string>();
        private readonly List<Point3d> _pts = new List<Point3d>();
        private double _size = 1.0;
        private Color _color = Color.Black;
        private BoundingBox _bbox = BoundingBox.Empty;

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetInt32("OrientState", OrientState);
            writer.SetBoolean("AutoOrientState", AutoOrientState);
            writer.SetBoolean("AvoidOverlapState", AvoidOverlapState);
            writer.SetBoolean("HighlightExtremesState", HighlightExtremesState);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // A key missing from an older file leaves the field's default value unchanged.
            int o = 0; bool b = false;
            if (reader.TryGetInt32("OrientState", ref o)) OrientState = o;
            if (reader.TryGetBoolean("AutoOrientState", ref b)) AutoOrientState = b;
            if (reader.TryGetBoolean("AvoidOverlapState", ref b)) AvoidOverlapState = b;
            if (reader.TryGetBoolean("HighlightExtremesState", ref b)) HighlightExtremesState = b;
            return base.Read(reader);
        }

        public override void CreateAttributes() { m_attributes = new ValueTagsAttributes(this); }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Labels", "L", "Text labels to display", GH_ParamAccess.list);
            pManager.AddPointParameter("Points", "Pt", "Tag positions", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Load Case", "LC", "Load case number (prefix only)", GH_ParamAccess.item);
            pManager.AddTextParameter("Type", "T", "Result type label, e.g. My (prefix only)", GH_ParamAccess.item);
            pManager.AddNumberParameter("Size", "S", "Text height (model units)", GH_ParamAccess.item, 0.5);
            pManager.AddColourParameter("Colour", "C", "Text colour", GH_ParamAccess.item, Color.Black);
            pManager.AddPointParameter("Max", "Mx",
                "Point to highlight as the maximum (e.g. Max Loc from a totals summary) — nearest tag is enlarged red", GH_ParamAccess.item);
            pManager.AddPointParameter("Min", "Mn",
                "Point to highlight as the minimum — nearest tag is enlarged blue", GH_ParamAccess.item);
            // Only Labels and Points are required; every other input falls back to a default or to
            // no prefix.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Tags", "T", "Formatted tag text (with prefix)", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var labels = new List<string>();
            var pts = new List<Point3d>();
            DA.GetDataList(0, labels);
            DA.GetDataList(1, pts);

            int lc = 0; bool hasLc = DA.GetData(2, ref lc);
            string type = ""; bool hasType = DA.GetData(3, ref type) && !string.IsNullOrWhiteSpace(type);
            double size = 0.5; DA.GetData(4, ref size);
            Color color = Color.Black; DA.GetData(5, ref color);

            string prefix;
            if (hasLc && hasType) prefix = $"LC: no {lc}, {type}: ";
            else if (hasType) prefix = $"{type}: ";
            else if (hasLc) prefix = $"LC: no {lc}: ";
            else prefix = "";

            _tags.Clear();
            _pts.Clear();
            _bbox = BoundingBox.Empty;
            // A zero or negative Size falls back to 0.5, so text never has a non-positive height.
            _size = size > 0 ? size : 0.5;
            _color = color;

            // Extra labels or points beyond the shorter list are ignored.
            int n = Math.Min(labels.Count, pts.Count);
            var tagText = new List<string>(n);

            _minIdx = -1;
            _maxIdx = -1;
            // Labels that do not parse never touch min/max, so the index stays -1 when no label is
            // numeric.
            double min = double.MaxValue, max = double.MinValue;
            for (int i = 0; i < n; i++)
            {
                string label = labels[i] ?? "";
                _tags.Add(prefix + label);
                _pts.Add(pts[i]);
                _bbox.Union(pts[i]);
                tagText.Add(prefix + label);

                if (TryParseNum(label, out double v))
                {
                    // Strict comparisons keep the first index when several labels have the same
                    // value.
                    if (v < min) { min = v; _minIdx = i; }
                    if (v > max) { max = v; _maxIdx = i; }
                }
            }

            // Explicit extremes (e.g. Max Loc / Min Loc from a totals summary)
            // take precedence: highlight the displayed tag closest to each.
            var mxPt = Point3d.Origin;
            var mnPt = Point3d.Origin;
            bool hasMx = DA.GetData(6, ref mxPt);
            bool hasMn = DA.GetData(7, ref mnPt);
            _explicitExtremes = hasMx || hasMn;
            // Wired points override the parsed min/max, but only for the extreme that is wired;
            // the other one keeps its parsed index.
            if (hasMx) _maxIdx = NearestIndex(mxPt);
            if (hasMn) _minIdx = NearestIndex(mnPt);

            DA.SetDataList(0, tagText);

            Message = $"{n} tags";
        }

        /// <summary>Index of the tag whose point is closest to p (squared
        /// distance); -1 when empty.</summary>
        private int NearestIndex(Point3d p)
        {
            int idx = -1;
            double best = double.MaxValue;
            for (int i = 0; i < _pts.Count; i++)
            {
                double d = _pts[i].DistanceToSquared(p);
                if (d < best) { best = d; idx = i; }
            }
            return idx;
        }

        private static bool TryParseNum(string s, out double v)
        {
            // Thousands separators are not allowed, so the other culture's decimal separator is
            // never read as grouping ("1.5" as 15 under a comma culture, "1,5" as 15 under a dot
            // one).
            var styles = NumberStyles.Any & ~NumberStyles.AllowThousands;
            // The current culture is tried first, then the invariant culture, so under a comma
            // culture both "1,5" and "1.5" style input can parse.
            return double.TryParse(s, styles, CultureInfo.CurrentCulture, out v)
                || double.TryParse(s, styles, CultureInfo.InvariantCulture, out v);
        }

        public override bool IsPreviewCapable => true;

        public override BoundingBox ClippingBox
        {
            get
            {
                if (!_bbox.IsValid) return base.ClippingBox;
                var b = _bbox;
                // Inflated by four text heights so tags at the edge of the points are not clipped.
                b.Inflate(_size * 4.0);
                return b;
            }
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (_pts.Count == 0) return;

            // Auto-orient: each tag's plane is built from the camera frame,
            // so the text always faces the viewer and is never viewed edge-on.
            bool hasFrame = args.Display.Viewport.GetCameraFrame(out var camFrame);

            // Greedy de-overlap: overlap tests are done in SCREEN space
            // (zoom-dependent cells) so a readable spacing in pixels is
            // guaranteed whatever the zoom. A tag whose footprint
            // overlaps an already-drawn one is skipped; the extremes always
            // draw (they carry the story).
            var occupied = AvoidOverlapState ? new HashSet<long>() : null;
            var effectiveXform = args.Display.Viewport.GetTransform(
                CoordinateSystem.World, CoordinateSystem.Screen);

            for (int i = 0; i < _pts.Count; i++)
            {
                // Wired Max/Min points force highlighting even when the panel toggle is off.
                bool showHl = HighlightExtremesState || _explicitExtremes;
                bool isMax = showHl && i == _maxIdx;
                bool isMin = showHl && i == _minIdx;
                bool isExtreme = isMax || isMin;

                // Extremes skip the test and are not recorded, so they always draw and never block
                // other tags.
                if (occupied != null && !isExtreme)
                {
                    var sc = _pts[i];
                    sc.Transform(effectiveXform);
                    long cx = (long)Math.Floor(sc.X / OverlapCellPx);
                    long cy = (long)Math.Floor(sc.Y / OverlapCellPx);

                    bool clash = false;
                    for (long dx = -1; dx <= 1 && !clash; dx++)
                        for (long dy = -1; dy <= 1; dy++)
                            if (occupied.Contains(((cx + dx) << 24) ^ (cy + dy)))
                            { clash = true; break; }
                    if (clash) continue;
                    // Only drawn tags mark their cell, so skipped tags do not block later ones.
                    occupied.Add((cx << 24) ^ cy);
                }

                double h = isExtreme ? _size * 1.5 : _size;
                var col = isMax ? MaxColor : isMin ? MinColor : _color;
                // If the camera frame is not available, the fixed orientation is used even when
                // auto-orient is on.
                var plane = (AutoOrientState && hasFrame)
                    ? new Plane(_pts[i], camFrame.XAxis, camFrame.YAxis)
                    : OrientPlane(_pts[i], OrientState);
                var t = new Text3d(_tags[i], plane, h)
                {
                    HorizontalAlignment = TextHorizontalAlignment.Center,
                    VerticalAlignment = TextVerticalAlignment.Middle,
                };
                args.Display.Draw3dText(t, col);
                // Text3d is created for every tag on each redraw and disposed straight after
                // drawing.
                t.Dispose();
            }
        }

        /// <summary>Text3d plane through point p for the orientation index.</summary>
        private static Plane OrientPlane(Point3d p, int o)
        {
            switch (o)
            {
                case 1: return new Plane(p, Vector3d.XAxis, Vector3d.ZAxis); // XZ
                case 2: return new Plane(p, Vector3d.YAxis, Vector3d.ZAxis); // YZ
                default: return new Plane(p, Vector3d.XAxis, Vector3d.YAxis); // XY
            }
        }
    }
}
