/*
 * Collects cross-section properties from a CDB by probing every section number from 1 to 9999 and
 * keeping those the CDB returns. It then attaches one profile curve to each kept section. Polygon
 * profiles come from SectionGeometryReader and are drawn in the world YZ plane. When a section has
 * no profile, or its profile yields no curves, a rectangle sized from the area and Iy is used
 * instead. All six outputs share the index order of Numbers, ascending by section number.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;
using static ALNOVIO.GH.Core.CdbRecords;

namespace ALNOVIO.GH.Components
{
    public class ReadCrossSections : AlnovioCdbComponent
    {
        public ReadCrossSections()
            : base("Read Cross Sections", "XSec", "Read cross-section properties and polygon profiles from a SOFiSTiK CDB file.", SubCategories.Geometry) { }

        public override Guid ComponentGuid => new Guid("F1A2B3C4-D5E6-7890-ABCD-777777777777");
        protected override System.Drawing.Color IconColor => System.Drawing.Color.FromArgb(0x16, 0xA3, 0x4A);

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Numbers", "Nr", "Section numbers", GH_ParamAccess.list);
            pManager.AddNumberParameter("Area", "A", "Cross-section area", GH_ParamAccess.list);
            pManager.AddNumberParameter("Iy", "Iy", "Moment of inertia y-y", GH_ParamAccess.list);
            pManager.AddNumberParameter("Iz", "Iz", "Moment of inertia z-z", GH_ParamAccess.list);
            pManager.AddNumberParameter("It", "It", "Torsional moment of inertia", GH_ParamAccess.list);
            pManager.AddCurveParameter("Profiles", "P", "Section polygon profiles (closed polylines in YZ plane)", GH_ParamAccess.list);
        }

        protected override void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            var numbers = new List<int>();
            var areas = new List<double>();
            var iys = new List<double>();
            var izs = new List<double>();
            var its = new List<double>();
            var props = new List<CSection>();

            // Numbers above 9999 are never probed. A status of 0 from Get is taken as found; any
            // other status skips the number.
            for (int i = 1; i <= 9999; i++)
            {
                var sec = new CSection();
                if (cdb.Get(KwhSections, i, ref sec, 1) == 0)
                {
                    numbers.Add(i);
                    props.Add(sec);
                    areas.Add(sec.A);
                    iys.Add(sec.Iy);
                    izs.Add(sec.Iz);
                    its.Add(sec.It);
                }
            }

            // The plane's X axis is world Y and its Y axis is world Z, so profile coordinates land
            // in the x = 0 plane, matching the rectangles built below.
            var plane = new Plane(Point3d.Origin, Vector3d.YAxis, Vector3d.ZAxis);
            // Profiles are looked up by section number, while props[i] and numbers[i] share the
            // index i, so each curve pairs with the right properties.
            var profiles = SectionGeometryReader.ReadAllProfiles(cdb, numbers);

            var profileCurves = new List<Curve>();
            int realCount = 0;
            for (int i = 0; i < numbers.Count; i++)
            {
                if (profiles.TryGetValue(numbers[i], out var profile))
                {
                    var curves = profile.BoundaryCurves(plane, 1.0);
                    if (curves.Count == 1)
                    {
                        profileCurves.Add(curves[0]);
                    }
                    else if (curves.Count > 1)
                    {
                        // Several boundary pieces are joined at a 1e-6 tolerance. If they do not
                        // close into exactly one curve, only the first piece is kept.
                        var joined = Curve.JoinCurves(curves, 1e-6);
                        profileCurves.Add(joined is { Length: 1 } ? joined[0] : curves[0]);
                    }
                    else
                    {
                        profileCurves.Add(RectFromProps(props[i]));
                    }
                    // Only sections whose profile produced at least one curve count as real in the
                    // message; substituted rectangles do not.
                    if (curves.Count > 0) realCount++;
                }
                else
                {
                    profileCurves.Add(RectFromProps(props[i]));
                }
            }

            DA.SetDataList(0, numbers);
            DA.SetDataList(1, areas);
            DA.SetDataList(2, iys);
            DA.SetDataList(3, izs);
            DA.SetDataList(4, its);
            DA.SetDataList(5, profileCurves);
            Message = $"{numbers.Count} sections ({realCount} real profiles)";
        }

        /// <summary>
        /// Builds the solid rectangle whose area and Iy match the section. From A = b·h and Iy =
        /// b·h³/12, it follows that h = √(12·Iy/A) and b = A/h. Example: A = 0.12 and Iy = 0.0016
        /// give h = √0.16 = 0.4 and b = 0.3. The rectangle is centred on the origin, with its width
        /// along Y and its height along Z. Returns null when A or Iy is too small to size it.
        /// </summary>
        private static Curve RectFromProps(CSection sec)
        {
            if (sec.A > 1e-10 && sec.Iy > 1e-20)
            {
                double h = Math.Sqrt(12.0 * sec.Iy / sec.A);
                double b = sec.A / h;
                var pl = new Polyline(new[]
                {
                    new Point3d(0, -b / 2, -h / 2),
                    new Point3d(0, +b / 2, -h / 2),
                    new Point3d(0, +b / 2, +h / 2),
                    new Point3d(0, -b / 2, +h / 2),
                    new Point3d(0, -b / 2, -h / 2)
                });
                return pl.ToPolylineCurve();
            }
            return null;
        }
    }
}
