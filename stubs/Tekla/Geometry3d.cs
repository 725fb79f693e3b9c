// Stand-in for Tekla Structures' Open API, namespace Tekla.Structures.Geometry3d: points, vectors,
// lines, planes, coordinate systems and the intersections, projections and distances between them.
// Tekla Structures is not on these machines; this is real math, with only the members the project calls.
using System;

namespace Tekla.Structures.Geometry3d
{
    /// <summary>A point; two points are equal when their coordinates are.</summary>
    public class Point
    {
        public double X;
        public double Y;
        public double Z;

        public Point() { }

        public Point(double x, double y, double z) { X = x; Y = y; Z = z; }

        public Point(Point point) : this(point.X, point.Y, point.Z) { }

        public static Point operator +(Point a, Point b) => new Point(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Point operator -(Point a, Point b) => new Point(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public override bool Equals(object obj) => obj is Point p && p.X == X && p.Y == Y && p.Z == Z;

        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);

        public override string ToString() => string.Format("({0:0.###}, {1:0.###}, {2:0.###})", X, Y, Z);
    }

    /// <summary>A direction; its operations leave the vector unchanged unless they say otherwise.</summary>
    public class Vector : Point
    {
        public Vector() { }

        public Vector(double x, double y, double z) : base(x, y, z) { }

        public Vector(Point point) : base(point) { }

        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>Makes this vector one long and returns its former length.</summary>
        public double Normalize()
        {
            double length = GetLength();
            X /= length; Y /= length; Z /= length;
            return length;
        }

        public Vector GetNormal()
        {
            Vector normal = new Vector(this);
            normal.Normalize();
            return normal;
        }

        public Vector Cross(Vector other) =>
            new Vector(Y * other.Z - Z * other.Y, Z * other.X - X * other.Z, X * other.Y - Y * other.X);

        public double Dot(Vector other) => Dot(this, other);

        public static double Dot(Vector a, Vector b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        /// <summary>The angle to the other vector in radians, 0 to pi.</summary>
        public double GetAngleBetween(Vector other)
        {
            double cos = Dot(this, other) / (GetLength() * other.GetLength());
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, cos)));
        }

        public static Vector operator *(Vector v, double d) => new Vector(v.X * d, v.Y * d, v.Z * d);

        public static Vector operator *(double d, Vector v) => v * d;
    }

    public class LineSegment
    {
        public LineSegment() : this(new Point(), new Point()) { }

        public LineSegment(Point point1, Point point2) { Point1 = point1; Point2 = point2; }

        public Point Point1 { get; set; }

        public Point Point2 { get; set; }
    }

    /// <summary>An infinite line through Origin along Direction.</summary>
    public class Line
    {
        public Line(Point origin, Vector direction) { Origin = origin; Direction = direction; }

        public Point Origin { get; set; }

        public Vector Direction { get; set; }
    }

    public class GeometricPlane
    {
        /// <summary>The XY plane through the origin.</summary>
        public GeometricPlane() : this(new Point(), new Vector(1, 0, 0), new Vector(0, 1, 0)) { }

        /// <summary>
        /// This stub takes a plane only from two in-plane axes and keeps just the origin and the
        /// unit normal of their cross product. Tekla's GeometricPlane can also be built straight
        /// from an origin and a normal vector.
        /// </summary>
        public GeometricPlane(Point origin, Vector axisX, Vector axisY)
        {
            Origin = new Point(origin);
            Normal = axisX.Cross(axisY).GetNormal();
        }

        public Point Origin { get; set; }

        public Vector Normal { get; set; }
    }

    public class CoordinateSystem
    {
        public CoordinateSystem() : this(new Point(), new Vector(1, 0, 0), new Vector(0, 1, 0)) { }

        public CoordinateSystem(Point origin, Vector axisX, Vector axisY) { Origin = origin; AxisX = axisX; AxisY = axisY; }

        public Point Origin { get; set; }

        public Vector AxisX { get; set; }

        public Vector AxisY { get; set; }
    }

    /// <summary>An affine transformation: a 3 x 3 rotation and a translation.</summary>
    public class Matrix
    {
        private readonly double[,] m = new double[3, 4];

        /// <summary>
        /// This stub builds a matrix only through this internal constructor and offers only
        /// Transform. Tekla's Matrix has a public constructor and an indexer for reading and
        /// setting entries.
        /// </summary>
        internal Matrix(Vector row0, Vector row1, Vector row2, Point translation)
        {
            Vector[] rows = { row0, row1, row2 };
            for (int i = 0; i < 3; i++)
            {
                m[i, 0] = rows[i].X; m[i, 1] = rows[i].Y; m[i, 2] = rows[i].Z;
            }
            m[0, 3] = translation.X; m[1, 3] = translation.Y; m[2, 3] = translation.Z;
        }

        public Point Transform(Point p) => new Point(
            m[0, 0] * p.X + m[0, 1] * p.Y + m[0, 2] * p.Z + m[0, 3],
            m[1, 0] * p.X + m[1, 1] * p.Y + m[1, 2] * p.Z + m[1, 3],
            m[2, 0] * p.X + m[2, 1] * p.Y + m[2, 2] * p.Z + m[2, 3]);
    }

    internal static class Tolerance
    {
        internal const double Length = 1e-6;
        internal const double Parallel = 1e-9;
    }

    public static class Intersection
    {
        /// <summary>The line where the planes meet; null when they are parallel.</summary>
        public static Line PlaneToPlane(GeometricPlane a, GeometricPlane b)
        {
            Vector direction = a.Normal.Cross(b.Normal);
            if (direction.GetLength() < Tolerance.Parallel) return null;
            // The point of the line nearest to a's origin lies where both plane equations hold.
            Vector n1 = a.Normal.GetNormal(), n2 = b.Normal.GetNormal();
            direction = n1.Cross(n2);
            double da = Vector.Dot(n1, new Vector(a.Origin)), db = Vector.Dot(n2, new Vector(b.Origin));
            double d2 = Vector.Dot(direction, direction);
            Vector p = new Vector(da * n2.Cross(direction) + db * direction.Cross(n1)) * (1.0 / d2);
            return new Line(p, direction.GetNormal());
        }

        /// <summary>The point where the line meets the plane; null when they are parallel.</summary>
        public static Point LineToPlane(Line line, GeometricPlane plane)
        {
            double denominator = Vector.Dot(plane.Normal, line.Direction.GetNormal());
            if (Math.Abs(denominator) < Tolerance.Parallel) return null;
            double t = Vector.Dot(plane.Normal, new Vector(plane.Origin - line.Origin)) / denominator;
            return line.Origin + line.Direction.GetNormal() * t;
        }

        /// <summary>The point where the segment meets the plane; null when it does not reach it.</summary>
        public static Point LineSegmentToPlane(LineSegment segment, GeometricPlane plane)
        {
            double d1 = Distance.SignedToPlane(segment.Point1, plane), d2 = Distance.SignedToPlane(segment.Point2, plane);
            if (Math.Abs(d1) < Tolerance.Length) return new Point(segment.Point1);
            if (Math.Abs(d2) < Tolerance.Length) return new Point(segment.Point2);
            if (d1 * d2 > 0) return null;
            double t = d1 / (d1 - d2);
            return segment.Point1 + new Vector(segment.Point2 - segment.Point1) * t;
        }
    }

    public static class Projection
    {
        public static Point PointToPlane(Point point, GeometricPlane plane) =>
            point - plane.Normal.GetNormal() * Distance.SignedToPlane(point, plane);
    }

    public static class Distance
    {
        internal static double SignedToPlane(Point point, GeometricPlane plane) =>
            Vector.Dot(plane.Normal, new Vector(point - plane.Origin)) / plane.Normal.GetLength();

        public static double PointToPlane(Point point, GeometricPlane plane) => Math.Abs(SignedToPlane(point, plane));

        public static double PointToLineSegment(Point point, LineSegment segment)
        {
            Vector direction = new Vector(segment.Point2 - segment.Point1);
            double lengthSquared = Vector.Dot(direction, direction);
            double t = lengthSquared == 0 ? 0 : Math.Max(0, Math.Min(1, Vector.Dot(new Vector(point - segment.Point1), direction) / lengthSquared));
            return new Vector(point - (segment.Point1 + direction * t)).GetLength();
        }
    }

    public static class Parallel
    {
        public static bool PlaneToPlane(GeometricPlane a, GeometricPlane b) =>
            a.Normal.GetNormal().Cross(b.Normal.GetNormal()).GetLength() < Tolerance.Length;

        public static bool LineToPlane(Line line, GeometricPlane plane) =>
            Math.Abs(Vector.Dot(line.Direction.GetNormal(), plane.Normal.GetNormal())) < Tolerance.Length;
    }
}
