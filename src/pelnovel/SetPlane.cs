using System.Collections;
using System.Collections.Generic;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace pelnovel
{
    /// <summary>
    /// Works in a temporary work plane and moves registered points with it. Begin keeps the
    /// current work plane and sets a new one, given in the coordinates of the current one, and
    /// moves the points added so far into it. End moves every registered point back into the
    /// coordinates of the plane that was current at Begin and makes that plane current again. A
    /// point is moved in place, once for each time it was added.
    /// </summary>
    public class SetPlane
    {
        private readonly Model model;
        private readonly List<Point> points = new List<Point>();
        private TransformationPlane previousPlane;
        private TransformationPlane plane;

        public SetPlane(Model model)
        {
            this.model = model;
        }

        public void Add(Point[] newPoints)
        {
            points.AddRange(newPoints);
        }

        public void Add(List<Point> newPoints)
        {
            points.AddRange(newPoints);
        }

        public void Add(ArrayList newPoints)
        {
            foreach (Point point in newPoints)
            {
                points.Add(point);
            }
        }

        public void Add(Polygon[] polygons)
        {
            foreach (Polygon polygon in polygons)
            {
                Add(polygon.Points);
            }
        }

        /// <summary>
        /// Forgets the registered points; they stay where they are.
        /// </summary>
        public void RemoveAllPoints()
        {
            points.Clear();
        }

        /// <summary>
        /// Makes the coordinate system, given in the current work plane, the work plane.
        /// </summary>
        public void Begin(CoordinateSystem coordinateSystem)
        {
            WorkPlaneHandler handler = model.GetWorkPlaneHandler();
            previousPlane = handler.GetCurrentTransformationPlane();
            Matrix toGlobal = previousPlane.TransformationMatrixToGlobal;
            Point origin = toGlobal.Transform(coordinateSystem.Origin);
            plane = new TransformationPlane(new CoordinateSystem(origin,
                new Vector(toGlobal.Transform(coordinateSystem.Origin + coordinateSystem.AxisX) - origin),
                new Vector(toGlobal.Transform(coordinateSystem.Origin + coordinateSystem.AxisY) - origin)));
            handler.SetCurrentTransformationPlane(plane);
            Move(previousPlane, plane);
        }

        /// <summary>
        /// Makes the work plane the one with its origin at origin, X toward pointOnX and
        /// pointInXY in its XY plane, all given in the current work plane.
        /// </summary>
        public void Begin(Point origin, Point pointOnX, Point pointInXY)
        {
            Begin(new CoordinateSystem(new Point(origin), new Vector(pointOnX - origin), new Vector(pointInXY - origin)));
        }

        public void End()
        {
            Move(plane, previousPlane);
            model.GetWorkPlaneHandler().SetCurrentTransformationPlane(previousPlane);
        }

        private void Move(TransformationPlane from, TransformationPlane to)
        {
            foreach (Point point in points)
            {
                Point moved = to.TransformationMatrixToLocal.Transform(from.TransformationMatrixToGlobal.Transform(point));
                point.X = moved.X;
                point.Y = moved.Y;
                point.Z = moved.Z;
            }
        }
    }
}
