/*
 * Pins down three helpers the geometry jobs use: SetPlane, which carries registered points into a
 * work plane and back as planes nest; the point order of Geo.ConvexHull; and the length of a path
 * rounded by Geo.RoundPath2D.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using pelnovel;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Xunit;

namespace BranoNor113.Tests
{
    /// <summary>Rules the geometry jobs rest on that their own tests do not pin down.</summary>
    public class GeometryRuleTests
    {
        [Fact]
        public void NestedPlanesRestoreBothPlanesAndThePoints()
        {
            WorkPlaneHandler handler = new Model().GetWorkPlaneHandler();
            TransformationPlane global = handler.GetCurrentTransformationPlane();
            Point before = new Point(100, 0, 0);
            SetPlane outer = new SetPlane(new Model());
            outer.Add(new[] { before });
            // Origin (0,0,0), X along global Y: the point added before Begin moves into the plane.
            outer.Begin(new CoordinateSystem(new Point(), new Vector(0, 1, 0), new Vector(-1, 0, 0)));
            // Global (100,0,0) dotted with local X (0,1,0) gives 0, and dotted with local Y
            // (-1,0,0) gives -100. The Point object itself changes.
            Assert.Equal("(0, -100, 0)", before.ToString());
            TransformationPlane outerPlane = handler.GetCurrentTransformationPlane();

            // Given in the outer plane's coordinates: its origin lies at global (-10, 0, 0).
            SetPlane inner = new SetPlane(new Model());
            inner.Begin(new CoordinateSystem(new Point(0, 10, 0), new Vector(1, 0, 0), new Vector(0, 1, 0)));
            Point after = new Point(5, 0, 0);
            // The point is created in inner coordinates and added to both planes; each End then
            // moves it one level out.
            inner.Add(new List<Point> { after });
            outer.Add(new ArrayList { after });
            inner.End();
            Assert.Same(outerPlane, handler.GetCurrentTransformationPlane());
            // inner.End adds the inner origin: (5,0,0) + (0,10,0).
            Assert.Equal("(5, 10, 0)", after.ToString());
            outer.End();
            Assert.Same(global, handler.GetCurrentTransformationPlane());
            Assert.Equal("(100, 0, 0)", before.ToString());
            // outer.End maps (5,10,0) to 5 along global Y plus 10 along global -X, which is
            // (-10,5,0).
            Assert.Equal("(-10, 5, 0)", after.ToString());
        }

        [Fact]
        public void HullRunsClockwiseFromTheLeftmostPoint()
        {
            List<Point> points = new List<Point>
            {
                new Point(0, 0, 0), new Point(300, 0, 0), new Point(300, 100, 0), new Point(100, 100, 0),
                new Point(100, 400, 0), new Point(0, 400, 0), new Point(0, 200, 0)
            };
            Geo.ConvexHull(ref points, false);
            // (100,100) lies inside the hull and (0,200) lies on its left edge, so both drop out.
            Assert.Equal("(0, 0, 0) (0, 400, 0) (100, 400, 0) (300, 100, 0) (300, 0, 0)", string.Join(" ", points));
        }

        [Fact]
        public void RoundedPathHasTheDevelopedLength()
        {
            List<Point> path = Geo.RoundPath2D(new List<Point> { new Point(0, 0, 0), new Point(1000, 0, 0), new Point(1000, 500, 0) }, new ArrayList { 20.0 }, 10);
            double length = Enumerable.Range(1, path.Count - 1).Sum(i => Geo.GetDistanceBeetveenTwoPoints3D(path[i - 1], path[i]));
            // The same 1489.27 as an unfolded L bar. Each corner is cut back 25 on both legs, as
            // the next two points show.
            Assert.Equal(1489.27, length, 1);
            Assert.Equal("(975, 0, 0)", path[1].ToString());
            Assert.Equal("(1000, 25, 0)", path[path.Count - 2].ToString());
        }
    }
}
