using System.Collections;
using System.Collections.Generic;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace pelnovel
{
    public static class Intersect
    {
        /// <summary>
        /// The solid's intersections with the plane through the three points, one list of points a
        /// face it crosses. Empty when the plane does not pass through the solid's inside.
        /// </summary>
        public static List<List<Point>> IntersectAllFaces(Solid solid, Point p1, Point p2, Point p3)
        {
            List<List<Point>> result = new List<List<Point>>();
            IEnumerator intersections = solid.IntersectAllFaces(p1, p2, p3);
            while (intersections.MoveNext())
            {
                result.Add((List<Point>)intersections.Current);
            }
            return result;
        }

        /// <summary>
        /// The point of the line a1-a2 nearest to the line b1-b2. With extendToLines false the two
        /// are taken as segments.
        /// </summary>
        public static Point IntersectionPointBetweenTwoLinesegments3D(Point a1, Point a2, Point b1, Point b2, bool extendToLines)
        {
            return Geo.GetClosestPointsBetweenTwoLineSegments3D(a1, a2, b1, b2, extendToLines)[0];
        }

        /// <summary>
        /// True when the two segments meet in XY. The list is replaced by the crossing point, or by
        /// the two ends of a collinear overlap in the direction of s1. With includeEnds false, a
        /// meeting at an end of either segment does not count.
        /// </summary>
        public static bool IntersectLineSegmentToLineSegment2D(LineSegment s1, LineSegment s2, ref List<Point> points, bool includeEnds)
        {
            points = new List<Point>();
            double dx1 = s1.Point2.X - s1.Point1.X, dy1 = s1.Point2.Y - s1.Point1.Y;
            double dx2 = s2.Point2.X - s2.Point1.X, dy2 = s2.Point2.Y - s2.Point1.Y;
            double length1 = Geo.GetDistanceBeetveenTwoPoints2D(s1.Point1, s1.Point2);
            double length2 = Geo.GetDistanceBeetveenTwoPoints2D(s2.Point1, s2.Point2);
            if (Compare.ZR(length1) || Compare.ZR(length2))
            {
                return false;
            }
            double cross = dx1 * dy2 - dy1 * dx2;
            double ox = s2.Point1.X - s1.Point1.X, oy = s2.Point1.Y - s1.Point1.Y;
            if (Compare.ZR(cross / length2))
            {
                // Parallel: they meet only when collinear, over the overlap of their ranges along s1.
                if (Compare.NZ((ox * dy1 - oy * dx1) / length1))
                {
                    return false;
                }
                double t1 = (ox * dx1 + oy * dy1) / (length1 * length1);
                double t2 = ((s2.Point2.X - s1.Point1.X) * dx1 + (s2.Point2.Y - s1.Point1.Y) * dy1) / (length1 * length1);
                double from = System.Math.Max(0, System.Math.Min(t1, t2));
                double to = System.Math.Min(1, System.Math.Max(t1, t2));
                if (Compare.LT(to * length1, from * length1))
                {
                    return false;
                }
                points.Add(PointAt(s1, from));
                if (Compare.GT(to * length1, from * length1))
                {
                    points.Add(PointAt(s1, to));
                }
            }
            else
            {
                double t = (ox * dy2 - oy * dx2) / cross;
                double u = (ox * dy1 - oy * dx1) / cross;
                if (Compare.LT(t * length1, 0) || Compare.GT(t * length1, length1) || Compare.LT(u * length2, 0) || Compare.GT(u * length2, length2))
                {
                    return false;
                }
                points.Add(PointAt(s1, t));
            }
            if (!includeEnds)
            {
                points.RemoveAll(p => Geo.CompareTwoPoints2D(p, s1.Point1) || Geo.CompareTwoPoints2D(p, s1.Point2) ||
                                      Geo.CompareTwoPoints2D(p, s2.Point1) || Geo.CompareTwoPoints2D(p, s2.Point2));
            }
            return points.Count > 0;
        }

        private static Point PointAt(LineSegment segment, double t)
        {
            return segment.Point1 + new Vector(segment.Point2 - segment.Point1) * t;
        }
    }
}
