using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace pelnovel
{
    public static class PolygonOperation
    {
        /// <summary>
        /// Drops, in place, points that repeat the point before them and points lying on the line
        /// between their neighbours; the polygon is taken as closed.
        /// </summary>
        public static void RemoveUnnecessaryPolygonPoints(Polygon polygon)
        {
            bool removed = true;
            while (removed && polygon.Points.Count > 2)
            {
                removed = false;
                for (int i = 0; i < polygon.Points.Count && polygon.Points.Count > 2; i++)
                {
                    Point previous = (Point)polygon.Points[(i + polygon.Points.Count - 1) % polygon.Points.Count];
                    Point current = (Point)polygon.Points[i];
                    Point next = (Point)polygon.Points[(i + 1) % polygon.Points.Count];
                    if (Geo.CompareTwoPoints3D(previous, current) ||
                        Compare.ZR(Distance.PointToLineSegment(current, new LineSegment(previous, next))))
                    {
                        polygon.Points.RemoveAt(i);
                        removed = true;
                        i--;
                    }
                }
            }
        }
    }
}
