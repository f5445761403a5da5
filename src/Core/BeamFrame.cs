using System;
using Rhino.Geometry;

namespace ALNOVIO.GH.Core
{
    /// <summary>
    /// LAGE frame of a beam: local x along the element (p0 → p1), local y/z from
    /// the 1×9 LAGE row-major matrix (Rx' = Tx·x + Ty·y + Tz·z → FrameX = (T1,T2,T3),
    /// FrameY = (T4,T5,T6), FrameZ = (T7,T8,T9)). Falls back to an up vector when
    /// the matrix is absent or its first row does not follow the beam axis.
    /// </summary>
    public static class BeamFrame
    {
        /// <summary>
        /// LAGE frame of a beam: local x along the element (p0 → p1), local y/z
        /// from the 1×9 LAGE row-major matrix (Rx' = Tx·x + Ty·y + Tz·z →
        /// FrameX = (T1,T2,T3), FrameY = (T4,T5,T6), FrameZ = (T7,T8,T9)). Falls
        /// back to an up vector when the matrix is absent or its first row does
        /// not follow the beam axis.
        /// </summary>
        public static unsafe Plane Build(Point3d origin, Point3d p0, Point3d p1, float* t)
        {
            var m = new float[9];
            // A null pointer leaves all nine entries zero, which sends Build to the up-vector
            // fallback.
            if (t != null) for (int i = 0; i < 9; i++) m[i] = t[i];
            return Build(origin, p0, p1, m);
        }

        public static Plane Build(Point3d origin, Point3d p0, Point3d p1, float[] t)
        {
            Vector3d axis = p1 - p0;
            // Coincident end points would give no direction, so global X is used.
            if (axis.Length < 1e-12) axis = Vector3d.XAxis;
            axis.Unitize();

            if (!TryFromMatrix(t, axis, out Vector3d yv, out Vector3d zv))
            {
                // Fallback: local y is horizontal, perpendicular to global Z and the axis; for a
                // vertical beam that product vanishes, so global X is used instead.
                yv = Vector3d.CrossProduct(Vector3d.ZAxis, axis);
                if (yv.Length < 1e-6) yv = Vector3d.CrossProduct(Vector3d.XAxis, axis);
                yv.Unitize();
                zv = Vector3d.CrossProduct(axis, yv);
                zv.Unitize();
            }
            // The plane's X is local y and its Y is local z, so the plane normal runs along the
            // beam axis.
            return new Plane(origin, yv, zv);
        }

        /// <summary>
        /// Translation + rotation vector of a translation-rotation deformation,
        /// magnified uniformly by <paramref name="scale"/>; rotation is applied
        /// about the displaced origin so the section stays attached to its node.
        /// </summary>
        public static Plane Deform(Plane plane, SectionResultReader.NodeDisp d, double scale)
        {
            var src = plane;
            src.Origin += new Vector3d(d.Ux, d.Uy, d.Uz) * scale;
            // Rotations are scaled by the same factor as translations; the vector's length is the
            // angle and its direction the axis.
            Vector3d rv = new Vector3d(d.Rx, d.Ry, d.Rz) * scale;
            double ang = rv.Length;
            // Tiny rotations are skipped because the axis cannot be unitized.
            if (ang > 1e-9)
            {
                Vector3d axis = rv; axis.Unitize();
                src.Rotate(ang, axis, src.Origin);
            }
            return src;
        }

        static bool TryFromMatrix(float[] t, Vector3d axis,
            out Vector3d localY, out Vector3d localZ)
        {
            localY = Vector3d.Zero; localZ = Vector3d.Zero;
            if (t == null || t.Length < 9) return false;
            var r1 = new Vector3d(t[0], t[1], t[2]);
            var r2 = new Vector3d(t[3], t[4], t[5]);
            var r3 = new Vector3d(t[6], t[7], t[8]);
            if (r1.Length < 1e-6 || r2.Length < 1e-6 || r3.Length < 1e-6) return false;
            // The first row must lie within about 45° of the beam axis in either sense (|cos| ≥
            // 0.7); otherwise the matrix is not trusted.
            if (Math.Abs(Unit(r1) * axis) < 0.7) return false; // local x must follow the axis
            localY = Unit(r2);
            localZ = Unit(r3);
            return localY.Length > 1e-6 && localZ.Length > 1e-6;
        }

        static Vector3d Unit(Vector3d v) { v.Unitize(); return v; }
    }
}
