// Stand-in for RhinoCommon, the geometry library of the Rhino CAD system, which no registry serves and
// which is not rebuilt here. A Brep or Mesh keeps the box it was made from; a boolean difference keeps
// the boxes it cuts away, so a user can read the result.
using System.Collections.Generic;
using System.Linq;

namespace Rhino
{
    public class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; } = new RhinoDoc();

        public double ModelAbsoluteTolerance { get; set; } = 0.001;
    }
}

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public override string ToString() => $"{X},{Y},{Z}";
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    /// <summary>A plane through a point; every plane here is normal to Z, with world X and Y as its axes.</summary>
    public struct Plane
    {
        public Plane(Point3d origin, Vector3d normal)
        {
            Origin = origin;
            Normal = normal;
        }

        public static Plane WorldXY => new Plane(new Point3d(0, 0, 0), Vector3d.ZAxis);
        public Point3d Origin { get; }
        public Vector3d Normal { get; }
    }

    public struct Interval
    {
        public Interval(double t0, double t1)
        {
            T0 = t0;
            T1 = t1;
        }

        public double T0 { get; }
        public double T1 { get; }
        public double Length => T1 - T0;

        /// <summary>Whether the two intervals, each moved by its offset, share more than the tolerance.</summary>
        internal static bool Overlap(Interval a, double offsetA, Interval b, double offsetB, double tolerance) =>
            System.Math.Min(a.T1 + offsetA, b.T1 + offsetB) - System.Math.Max(a.T0 + offsetA, b.T0 + offsetB) > tolerance;
    }

    public struct Box
    {
        public Box(Plane plane, Interval x, Interval y, Interval z)
        {
            Plane = plane;
            X = x;
            Y = y;
            Z = z;
        }

        public Plane Plane { get; }
        public Interval X { get; }
        public Interval Y { get; }
        public Interval Z { get; }

        internal bool Overlaps(Box other, double tolerance) =>
            Interval.Overlap(X, Plane.Origin.X, other.X, other.Plane.Origin.X, tolerance) &&
            Interval.Overlap(Y, Plane.Origin.Y, other.Y, other.Plane.Origin.Y, tolerance) &&
            Interval.Overlap(Z, Plane.Origin.Z, other.Z, other.Plane.Origin.Z, tolerance);

        public override string ToString() => $"{X.Length} x {Y.Length} x {Z.Length}";
    }

    /// <summary>A solid made from a box, with the boxes cut out of it.</summary>
    public abstract class GeometryBase
    {
        protected GeometryBase(Box box) => Box = box;

        public Box Box { get; }
        public List<Box> CutOuts { get; } = new List<Box>();

        /// <summary>Each solid, copied, with the cutters that overlap it kept as cut-outs.</summary>
        protected static T[] Difference<T>(IEnumerable<T> solids, IEnumerable<T> cutters, double tolerance, System.Func<T, T> copy) where T : GeometryBase =>
            solids.Select(solid =>
            {
                var result = copy(solid);
                result.CutOuts.AddRange(solid.CutOuts);
                result.CutOuts.AddRange(cutters.Where(c => solid.Box.Overlaps(c.Box, tolerance)).Select(c => c.Box));
                return result;
            }).ToArray();
    }

    public class Brep : GeometryBase
    {
        private Brep(Box box) : base(box) { }

        public static Brep CreateFromBox(Box box) => new Brep(box);

        public static Brep[] CreateBooleanDifference(IEnumerable<Brep> firstSet, IEnumerable<Brep> secondSet, double tolerance, bool manifoldOnly) =>
            Difference(firstSet, secondSet, tolerance, b => new Brep(b.Box));

        public override string ToString() => $"Brep {Box} with {CutOuts.Count} cut-outs";
    }

    public class MeshBooleanOptions
    {
        public double Tolerance { get; set; }
    }

    public class Mesh : GeometryBase
    {
        private Mesh(Box box, int u, int v, int w) : base(box)
        {
            U = u;
            V = v;
            W = w;
        }

        public int U { get; }
        public int V { get; }
        public int W { get; }

        public static Mesh CreateFromBox(Box box, int xCount, int yCount, int zCount) => new Mesh(box, xCount, yCount, zCount);

        /// <param name="cut">Whether any cutter met a solid.</param>
        public static Mesh[] CreateBooleanDifference(IEnumerable<Mesh> firstSet, IEnumerable<Mesh> secondSet, MeshBooleanOptions options, out bool cut)
        {
            var result = Difference(firstSet, secondSet, options.Tolerance, m => new Mesh(m.Box, m.U, m.V, m.W));
            cut = result.Any(m => m.CutOuts.Count > 0);
            return result;
        }

        public override string ToString() => $"Mesh {Box} ({U} x {V} x {W} faces) with {CutOuts.Count} cut-outs";
    }
}
