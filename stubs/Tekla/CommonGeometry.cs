// Stand-in for Tekla's geometry library (Tekla.Common.Geometry) and the Tekla.BIM.Geometry
// extensions that the picking tool calls. Tekla Structures is not on these machines; this is real math.
using System;
using System.Collections.Generic;
using Tekla.Common.Geometry;
using Tekla.Structures.Solid;

namespace Tekla.Common.Geometry
{
    public struct Vector3
    {
        public Vector3(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static Vector3 operator *(double d, Vector3 v) => new Vector3(d * v.X, d * v.Y, d * v.Z);

        public override string ToString() => string.Format("({0:0.###}, {1:0.###}, {2:0.###})", X, Y, Z);
    }

    /// <summary>A vector one long.</summary>
    public struct UnitVector3
    {
        public UnitVector3(double x, double y, double z)
        {
            double length = Math.Sqrt(x * x + y * y + z * z);
            X = x / length; Y = y / length; Z = z / length;
        }

        public static UnitVector3 UnitZ => new UnitVector3(0, 0, 1);

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public static implicit operator Vector3(UnitVector3 u) => new Vector3(u.X, u.Y, u.Z);

        public static Vector3 operator *(double d, UnitVector3 u) => new Vector3(d * u.X, d * u.Y, d * u.Z);
    }

    public struct Vector2
    {
        public Vector2(double x, double y) { X = x; Y = y; }

        public double X { get; }

        public double Y { get; }

        public double Length => Math.Sqrt(X * X + Y * Y);
    }

    public class Segment3
    {
        public Segment3(Vector3 start, Vector3 end) { Start = start; End = end; }

        public Vector3 Start { get; }

        public Vector3 End { get; }
    }

    public class Face3
    {
        public Face3(List<Vector3> points) { Points = points; }

        public List<Vector3> Points { get; }
    }

    /// <summary>The plane of points p with Normal · p = Distance.</summary>
    public class Plane3
    {
        public Plane3(UnitVector3 normal, double distance) { Normal = normal; Distance = distance; }

        public Plane3(UnitVector3 normal, Vector3 origin) : this(normal, normal.X * origin.X + normal.Y * origin.Y + normal.Z * origin.Z) { }

        public UnitVector3 Normal { get; }

        public double Distance { get; }
    }

    public static class DistancePlane3
    {
        public static Vector3 ClosestPointTo(Plane3 plane, Vector3 point)
        {
            Vector3 normal = plane.Normal;
            double offset = normal.X * point.X + normal.Y * point.Y + normal.Z * point.Z - plane.Distance;
            return point - offset * normal;
        }
    }
}

namespace Tekla.BIM.Geometry
{
    public static class GeometryExtensions
    {
        public static Tekla.Structures.Geometry3d.Point ToPoint(this Vector3 v) => new Tekla.Structures.Geometry3d.Point(v.X, v.Y, v.Z);

        public static Vector2 ToVector2XY(this Vector3 v) => new Vector2(v.X, v.Y);

        public static Vector3 GetNormalized(this Vector3 v) => (1.0 / v.Length) * v;

        public static double Dot(this Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public static double Dot(this UnitVector3 a, Vector3 b) => ((Vector3)a).Dot(b);

        /// <summary>The outer loop of each face of the solid, in the current work plane.</summary>
        public static IEnumerable<Face3> GetFaces(this Tekla.Structures.Model.Solid solid)
        {
            FaceEnumerator faces = solid.GetFaceEnumerator();
            while (faces.MoveNext())
            {
                LoopEnumerator loops = faces.Current.GetLoopEnumerator();
                if (!loops.MoveNext()) continue;
                List<Vector3> points = new List<Vector3>();
                VertexEnumerator vertices = loops.Current.GetVertexEnumerator();
                while (vertices.MoveNext())
                {
                    points.Add(new Vector3(vertices.Current.X, vertices.Current.Y, vertices.Current.Z));
                }
                yield return new Face3(points);
            }
        }
    }
}
