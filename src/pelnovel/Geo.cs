using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace pelnovel
{
    /// <summary>
    /// Geometry helpers. Comparisons use the tolerance of Compare; "2D" helpers work in the XY
    /// plane of the current coordinates and ignore Z.
    /// </summary>
    public static class Geo
    {
        /// <summary>
        /// Arcs are drawn as chords of at most this angle, so a path's length is its developed
        /// length within a few hundredths.
        /// </summary>
        private const double ARC_STEP = Math.PI / 90;

        #region Distances

        public static double GetDistanceBeetveenTwoPoints3D(Point p1, Point p2)
        {
            return new Vector(p2 - p1).GetLength();
        }

        public static double GetDistanceBeetveenTwoPoints2D(Point p1, Point p2)
        {
            return Math.Sqrt((p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y));
        }

        /// <summary>
        /// The shortest distance between a1-a2 and b1-b2. With extendToLines true they are taken as
        /// infinite lines, otherwise as segments.
        /// </summary>
        public static double GetDistanceBetweenTwoLineSegments3D(Point a1, Point a2, Point b1, Point b2, bool extendToLines)
        {
            Point[] closest = GetClosestPointsBetweenTwoLineSegments3D(a1, a2, b1, b2, extendToLines);
            return GetDistanceBeetveenTwoPoints3D(closest[0], closest[1]);
        }

        /// <summary>
        /// The two nearest points of a1-a2 and b1-b2, [0] on the first and [1] on the second. With
        /// extendToLines true they are taken as infinite lines, otherwise as segments. For parallel
        /// lines the first point is a1.
        /// </summary>
        public static Point[] GetClosestPointsBetweenTwoLineSegments3D(Point a1, Point a2, Point b1, Point b2, bool extendToLines)
        {
            Vector d1 = new Vector(a2 - a1);
            Vector d2 = new Vector(b2 - b1);
            Vector r = new Vector(a1 - b1);
            double a = Vector.Dot(d1, d1), e = Vector.Dot(d2, d2), f = Vector.Dot(d2, r);
            double c = Vector.Dot(d1, r), b = Vector.Dot(d1, d2);
            double denominator = a * e - b * b;
            double s = 0, t;
            if (a > 0 && (denominator > 1e-9 * a * e || e == 0))
            {
                // A second segment of no length is a point: s projects it onto the first.
                s = e > 0 ? (b * f - c * e) / denominator : -c / a;
                if (!extendToLines)
                {
                    s = Clamp(s);
                }
            }
            t = e > 0 ? (b * s + f) / e : 0;
            if (!extendToLines && (t < 0 || t > 1))
            {
                t = Clamp(t);
                s = a > 0 ? Clamp((t * b - c) / a) : 0;
            }
            return new Point[] { a1 + d1 * s, b1 + d2 * t };
        }

        /// <summary>
        /// The point of a-b nearest to the point. With extendToLine true a-b is an infinite line,
        /// otherwise a segment.
        /// </summary>
        public static Point GetClosestPointBetweenPointAndLineSegment3D(Point point, Point a, Point b, bool extendToLine)
        {
            Vector direction = new Vector(b - a);
            double lengthSquared = Vector.Dot(direction, direction);
            double t = lengthSquared > 0 ? Vector.Dot(new Vector(point - a), direction) / lengthSquared : 0;
            if (!extendToLine)
            {
                t = Clamp(t);
            }
            return a + direction * t;
        }

        #endregion

        #region Comparisons

        public static bool CompareTwoPoints2D(Point p1, Point p2)
        {
            return Compare.EQ(p1.X, p2.X) && Compare.EQ(p1.Y, p2.Y);
        }

        public static bool CompareTwoPoints3D(Point p1, Point p2)
        {
            return CompareTwoPoints2D(p1, p2) && Compare.EQ(p1.Z, p2.Z);
        }

        /// <summary>
        /// True when the segments have the same two ends in XY, in either order.
        /// </summary>
        public static bool CompareTwoLinesSegment2D(LineSegment s1, LineSegment s2)
        {
            return (CompareTwoPoints2D(s1.Point1, s2.Point1) && CompareTwoPoints2D(s1.Point2, s2.Point2)) ||
                   (CompareTwoPoints2D(s1.Point1, s2.Point2) && CompareTwoPoints2D(s1.Point2, s2.Point1));
        }

        #endregion

        #region Vectors and planes

        /// <summary>
        /// The angle in radians between a1→a2 and b1→b2; with a1 = b1 at a corner, its inner angle.
        /// </summary>
        public static double VectorAngle(Point a1, Point a2, Point b1, Point b2)
        {
            return new Vector(a2 - a1).GetAngleBetween(new Vector(b2 - b1));
        }

        /// <summary>
        /// The part of w at right angles to v: a vector in the plane of v and w, normal to v.
        /// </summary>
        public static Vector GetNormalVectorInPlane(Vector v, Vector w)
        {
            Vector unit = v.GetNormal();
            return new Vector(w - unit * Vector.Dot(w, unit));
        }

        /// <summary>
        /// A coordinate system with its origin at the first point, X toward the second and Y in the
        /// polygon's plane, toward the first point not on the line of the first two.
        /// </summary>
        public static CoordinateSystem GetCoordinateSystemFromPolygon(List<Point> points)
        {
            Vector axisX = new Vector(points[1] - points[0]);
            Vector axisY = new Vector(0, 0, 0);
            for (int i = 2; i < points.Count && Compare.ZR(axisY.GetLength()); i++)
            {
                axisY = GetNormalVectorInPlane(axisX, new Vector(points[i] - points[0]));
            }
            if (Compare.ZR(axisY.GetLength()))
            {
                // A straight polygon has no plane of its own: any Y square to X will do.
                axisY = axisX.Cross(Compare.ZR(axisX.X) && Compare.ZR(axisX.Y) ? new Vector(1, 0, 0) : new Vector(0, 0, 1));
            }
            return new CoordinateSystem(new Point(points[0]), axisX, axisY);
        }

        public static List<Point> ConvertPolygon(Polygon polygon)
        {
            return polygon.Points.Cast<Point>().ToList();
        }

        #endregion

        #region Polygons and paths

        /// <summary>
        /// True when the point lies inside the polygon in XY. A point on the boundary counts as
        /// inside when boundaryIsInside is true.
        /// </summary>
        public static bool IsPointInsidePolygon2D(Polygon polygon, Point point, bool boundaryIsInside)
        {
            List<Point> points = ConvertPolygon(polygon);
            bool inside = false;
            for (int i = 0, j = points.Count - 1; i < points.Count; j = i++)
            {
                Point a = points[j], b = points[i];
                LineSegment edge = new LineSegment(new Point(a.X, a.Y, 0), new Point(b.X, b.Y, 0));
                if (Compare.ZR(Distance.PointToLineSegment(new Point(point.X, point.Y, 0), edge)))
                {
                    return boundaryIsInside;
                }
                if ((a.Y > point.Y) != (b.Y > point.Y) && point.X < a.X + (point.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y))
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>
        /// Replaces the points by their convex hull in XY, clockwise from the leftmost (then lowest)
        /// point, so that walking it the inside is on the right. Points on a hull edge are kept
        /// only when keepCollinear is true.
        /// </summary>
        public static void ConvexHull(ref List<Point> points, bool keepCollinear)
        {
            List<Point> sorted = points.OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            if (sorted.Count < 3)
            {
                points = sorted;
                return;
            }
            // Andrew's monotone chain: the lower then the upper chain, counterclockwise.
            List<Point> hull = new List<Point>();
            for (int pass = 0; pass < 2; pass++)
            {
                int start = hull.Count;
                foreach (Point p in sorted)
                {
                    while (hull.Count >= start + 2 && !IsLeftTurn(hull[hull.Count - 2], hull[hull.Count - 1], p, keepCollinear))
                    {
                        hull.RemoveAt(hull.Count - 1);
                    }
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
                sorted.Reverse();
            }
            hull.Reverse();
            // Reversed, the hull ends at the leftmost point: move it to the front.
            hull.Insert(0, hull[hull.Count - 1]);
            hull.RemoveAt(hull.Count - 1);
            points = hull;
        }

        private static bool IsLeftTurn(Point a, Point b, Point c, bool keepCollinear)
        {
            double cross = (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
            return keepCollinear ? cross >= -Compare.TOLERANCE : cross > Compare.TOLERANCE;
        }

        /// <summary>
        /// The path in XY with each inner corner replaced by an arc of radius bending radius +
        /// diameter / 2 tangent to both legs, given as points along it, so that the path's length
        /// is the bar's developed length. Corner i (from 1) takes bending radius i - 1, or the last
        /// one when there are fewer.
        /// </summary>
        public static List<Point> RoundPath2D(List<Point> points, ArrayList bendingRadiuses, double diameter)
        {
            List<Point> result = new List<Point> { new Point(points[0].X, points[0].Y, 0) };
            for (int i = 1; i < points.Count - 1; i++)
            {
                double radius = (bendingRadiuses.Count == 0 ? 0 : Convert.ToDouble(bendingRadiuses[Math.Min(i - 1, bendingRadiuses.Count - 1)])) + diameter / 2;
                Vector corner = new Vector(points[i].X, points[i].Y, 0);
                Vector u1 = new Vector(points[i - 1].X - corner.X, points[i - 1].Y - corner.Y, 0);
                Vector u2 = new Vector(points[i + 1].X - corner.X, points[i + 1].Y - corner.Y, 0);
                double angle = u1.GetAngleBetween(u2);
                if (Compare.ZR(radius) || Compare.EQ(angle, Math.PI) || Compare.ZR(angle))
                {
                    result.Add(new Point(corner));
                    continue;
                }
                u1.Normalize();
                u2.Normalize();
                Vector bisector = new Vector(u1 + u2).GetNormal();
                Point center = corner + bisector * (radius / Math.Sin(angle / 2));
                Point tangent1 = corner + u1 * (radius / Math.Tan(angle / 2));
                Point tangent2 = corner + u2 * (radius / Math.Tan(angle / 2));
                double start = Math.Atan2(tangent1.Y - center.Y, tangent1.X - center.X);
                double sweep = Math.Atan2(tangent2.Y - center.Y, tangent2.X - center.X) - start;
                sweep = Math.Atan2(Math.Sin(sweep), Math.Cos(sweep));
                int steps = Math.Max(1, (int)Math.Ceiling(Math.Abs(sweep) / ARC_STEP));
                for (int step = 0; step <= steps; step++)
                {
                    double a = start + sweep * step / steps;
                    result.Add(new Point(center.X + radius * Math.Cos(a), center.Y + radius * Math.Sin(a), 0));
                }
            }
            result.Add(new Point(points[points.Count - 1].X, points[points.Count - 1].Y, 0));
            return result;
        }

        #endregion

        private static double Clamp(double value)
        {
            return Math.Max(0, Math.Min(1, value));
        }
    }
}
