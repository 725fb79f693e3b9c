// Stand-in for Tekla Structures' Open API: a part's Solid (Tekla.Structures.Model) and its face,
// loop and vertex enumerators (Tekla.Structures.Solid). Tekla Structures is not on these machines.
// A solid is read in the work plane current when it is read; each read gives new points.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Solid;

namespace Tekla.Structures.Model
{
    public class Solid
    {
        private const double Tolerance = 1e-6;
        private readonly List<Point[]> globalFaces;

        public enum SolidCreationTypeEnum { NORMAL, RAW }

        internal Solid(List<Point[]> globalFaces)
        {
            this.globalFaces = globalFaces;
        }

        public Point MinimumPoint => Corner(Math.Min);

        public Point MaximumPoint => Corner(Math.Max);

        public FaceEnumerator GetFaceEnumerator() => new FaceEnumerator(LocalFaces());

        /// <summary>
        /// The plane through the three points, cut with every face: for each face it crosses, the
        /// points where it crosses the face's edges. Nothing when the plane does not pass through
        /// the solid's inside (no vertex lies on each side of it).
        /// </summary>
        public IEnumerator IntersectAllFaces(Point point1, Point point2, Point point3)
        {
            GeometricPlane plane = new GeometricPlane(point1, new Vector(point2 - point1), new Vector(point3 - point1));
            List<Point[]> faces = LocalFaces();
            Func<Point, double> side = p => Vector.Dot(plane.Normal, new Vector(p - plane.Origin));
            List<double> sides = faces.SelectMany(face => face).Select(side).ToList();
            List<List<Point>> result = new List<List<Point>>();
            if (sides.Any(d => d > Tolerance) && sides.Any(d => d < -Tolerance))
            {
                foreach (Point[] face in faces)
                {
                    List<Point> crossing = new List<Point>();
                    for (int i = 0; i < face.Length; i++)
                    {
                        Point a = face[i], b = face[(i + 1) % face.Length];
                        double da = side(a), db = side(b);
                        if (Math.Abs(da) <= Tolerance) crossing.Add(new Point(a));
                        else if (Math.Abs(db) > Tolerance && da * db < 0) crossing.Add(a + new Vector(b - a) * (da / (da - db)));
                    }
                    if (crossing.Count > 1) result.Add(crossing);
                }
            }
            return result.GetEnumerator();
        }

        private List<Point[]> LocalFaces()
        {
            Matrix toLocal = TransformationPlane.Current.TransformationMatrixToLocal;
            return globalFaces.Select(face => face.Select(toLocal.Transform).ToArray()).ToList();
        }

        private Point Corner(Func<double, double, double> pick)
        {
            List<Point> points = LocalFaces().SelectMany(face => face).ToList();
            if (points.Count == 0) return new Point();
            return new Point(points.Select(p => p.X).Aggregate(pick), points.Select(p => p.Y).Aggregate(pick), points.Select(p => p.Z).Aggregate(pick));
        }
    }
}

namespace Tekla.Structures.Solid
{
    public class FaceEnumerator
    {
        private readonly List<Point[]> faces;
        private int index = -1;

        internal FaceEnumerator(List<Point[]> faces) { this.faces = faces; }

        public Face Current => new Face(faces[index]);

        public bool MoveNext() => ++index < faces.Count;
    }

    /// <summary>A face with one loop, its outer one.</summary>
    public class Face
    {
        private readonly Point[] outerLoop;

        internal Face(Point[] outerLoop) { this.outerLoop = outerLoop; }

        public LoopEnumerator GetLoopEnumerator() => new LoopEnumerator(outerLoop);
    }

    public class LoopEnumerator
    {
        private readonly Point[] loop;
        private bool done;

        internal LoopEnumerator(Point[] loop) { this.loop = loop; }

        public Loop Current { get; private set; }

        public bool MoveNext()
        {
            if (done) return false;
            done = true;
            Current = new Loop(loop);
            return true;
        }
    }

    public class Loop
    {
        private readonly Point[] vertices;

        internal Loop(Point[] vertices) { this.vertices = vertices; }

        public VertexEnumerator GetVertexEnumerator() => new VertexEnumerator(vertices);
    }

    public class VertexEnumerator
    {
        private readonly Point[] vertices;
        private int index = -1;

        internal VertexEnumerator(Point[] vertices) { this.vertices = vertices; }

        public Point Current => new Point(vertices[index]);

        public bool MoveNext() => ++index < vertices.Length;
    }
}
