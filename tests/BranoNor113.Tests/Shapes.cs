using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace BranoNor113.Tests
{
    /// <summary>The host's part: parts put into the model stand-in.</summary>
    internal static class Shapes
    {
        /// <summary>A beam from (0,0,0) to (1000,0,0), profile 200*100, optionally with faces given.</summary>
        internal static Beam Beam(List<Point[]> faces = null)
        {
            Beam beam = new Beam { StartPoint = new Point(0, 0, 0), EndPoint = new Point(1000, 0, 0), Profile = { ProfileString = "200*100" }, Faces = faces };
            beam.Insert();
            return beam;
        }

        /// <summary>
        /// The faces of a prism: the outline (a, b) swept from c0 to c1, placed by map(a, b, c).
        /// </summary>
        internal static List<Point[]> Prism(double[,] outline, double c0, double c1, Func<double, double, double, Point> map)
        {
            int n = outline.GetLength(0);
            Func<int, double, Point> at = (i, c) => map(outline[i % n, 0], outline[i % n, 1], c);
            List<Point[]> faces = new List<Point[]>
            {
                Enumerable.Range(0, n).Select(i => at(i, c0)).ToArray(),
                Enumerable.Range(0, n).Select(i => at(n - 1 - i, c1)).ToArray()
            };
            for (int i = 0; i < n; i++)
            {
                faces.Add(new[] { at(i, c0), at(i + 1, c0), at(i + 1, c1), at(i, c1) });
            }
            return faces;
        }

        internal static Point Plan(double x, double y, double z) => new Point(x, y, z);

        internal static Point Elevation(double x, double z, double y) => new Point(x, y, z);
    }
}
namespace BranoNor113.Tests
{
    internal static class Bars
    {
        internal static RebarGeometry Geometry(double diameter, double radius, params Point[] points) =>
            new RebarGeometry(new PolyLine { Points = new System.Collections.ArrayList(points) }, new System.Collections.ArrayList { radius }, diameter);

        /// <summary>An L bar (0,0,z) (1000,0,z) (1000,500,z), bending radius 20, diameter 10.</summary>
        internal static RebarGeometry LBar(double z) => Geometry(10, 20, new Point(0, 0, z), new Point(1000, 0, z), new Point(1000, 500, z));

        internal static T With<T>(this T reinforcement, params RebarGeometry[] geometries) where T : Reinforcement
        {
            reinforcement.Geometries.AddRange(geometries);
            reinforcement.Insert();
            return reinforcement;
        }
    }
}
