/*
 * Checks three geometry jobs on parts put into the model: CutAngles reads the saw and bevel angles
 * at each end of a beam, GetProjectedShape gives a part's outline as polygons, and Unfold lays
 * bent rebars out straight. The assembly attribute below stops parallel test runs across the whole
 * assembly, since all tests share the current work plane, the model and environment variables.
 * Some tests check by reference that a job leaves the current plane as it found it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using pelnovel;
using Tekla.Structures;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BranoNor113.Tests
{
    public class CutAnglesTests
    {
        /// <summary>
        /// 100 * tan 30°, about 57.74. An edge that moves this far across a 100 wide side leans 30°
        /// off square, so it runs at 120° or 60° to local X.
        /// </summary>
        private static readonly double Shift = 100 * Math.Tan(Math.PI / 6);

        /// <summary>
        /// Reads one end's eight angles, in this fixed order, through the properties named Start or
        /// End plus the name. Rounding to three places lets 59.9999999 compare equal to 60.
        /// </summary>
        private static double[] Angles(Part part, string end)
        {
            CutAngles angles = new CutAngles();
            angles.GetAllPartCutAngles(part);
            return new[] { "TopSaw1", "TopSaw2", "BottomSaw1", "BottomSaw2", "TopBevel1", "TopBevel2", "BottomBevel1", "BottomBevel2" }
                .Select(name => Math.Round((double)typeof(CutAngles).GetProperty(end + name).GetValue(angles), 3)).ToArray();
        }

        [Fact]
        public void SquareEndsAreNinety()
        {
            Beam beam = Shapes.Beam();
            TransformationPlane plane = new Model().GetWorkPlaneHandler().GetCurrentTransformationPlane();
            Assert.All(Angles(beam, "Start").Concat(Angles(beam, "End")), angle => Assert.Equal(90, angle));
            // Checks for the same instance, not merely an equal plane: the job puts back the very
            // plane that was current.
            Assert.Same(plane, new Model().GetWorkPlaneHandler().GetCurrentTransformationPlane());
        }

        [Fact]
        public void SawAtTheEndIsMirrored()
        {
            // The end face runs 120 degrees from local X; the end side is mirrored to 60, in both
            // sets, since the cut spans the whole width. The bottom saws are the supplements.
            Beam beam = Shapes.Beam(Shapes.Prism(new double[,] { { 0, -50 }, { 1000, -50 }, { 1000 - Shift, 50 }, { 0, 50 } }, -100, 100, Shapes.Plan));
            Assert.Equal(new double[] { 60, 60, 120, 120, 90, 90, 90, 90 }, Angles(beam, "End"));
            Assert.All(Angles(beam, "Start"), angle => Assert.Equal(90, angle));
        }

        [Fact]
        public void BevelAtTheStart()
        {
            // Elevation swaps the last two coordinates, so the outline lies in XZ and is swept
            // along Y. The slanted edge runs 2*Shift over the 200 height, 30° again, and shows as
            // bevels: 120 on top and 60 below.
            Beam beam = Shapes.Beam(Shapes.Prism(new double[,] { { 0, -100 }, { 1000, -100 }, { 1000, 100 }, { 2 * Shift, 100 } }, -50, 50, Shapes.Elevation));
            Assert.Equal(new double[] { 90, 90, 90, 90, 120, 120, 60, 60 }, Angles(beam, "Start"));
            Assert.All(Angles(beam, "End"), angle => Assert.Equal(90, angle));
        }
    }

    public class GetProjectedShapeTests
    {
        /// <summary>
        /// Lists the corners in the polygon's own order, each printed by Point as "(x, y, z)".
        /// </summary>
        private static string Corners(Polygon polygon) => string.Join(" ", polygon.Points.Cast<Point>());

        [Fact]
        public void OutlineKeepsTheInnerCornerOfAnLShape()
        {
            ContourPlate plate = new ContourPlate { Faces = Shapes.Prism(new double[,] { { 0, 0 }, { 300, 0 }, { 300, 100 }, { 100, 100 }, { 100, 400 }, { 0, 400 } }, 0, 50, Shapes.Plan) };
            plate.Insert();
            List<Polygon> polygons = new List<Polygon>();
            Assert.True(GetProjectedShape.GetShape(plate.Identifier, ref polygons));
            // The outline starts at the origin, runs clockwise seen from above, and keeps the
            // concave corner (100,100), which ConvexHull drops in GeometryRuleTests.
            Assert.Equal("(0, 0, 0) (0, 400, 0) (100, 400, 0) (100, 100, 0) (300, 100, 0) (300, 0, 0)", Corners(polygons.Single()));
        }

        [Fact]
        public void OutlineInACoordinateSystemComesBackInTheWorkPlane()
        {
            Beam beam = Shapes.Beam();
            List<Polygon> polygons = new List<Polygon>();
            Assert.True(GetProjectedShape.GetShape(beam.Identifier, ref polygons));
            // The 200*100 profile shows here as 100 wide in Y, and in the XZ run below as 200 high
            // in Z.
            Assert.Equal("(0, -50, 0) (0, 50, 0) (1000, 50, 0) (1000, -50, 0)", Corners(polygons.Single()));

            TransformationPlane plane = new Model().GetWorkPlaneHandler().GetCurrentTransformationPlane();
            // Projects onto the global XZ plane. The polygon still comes back in work plane
            // coordinates, so Y is 0 and Z spans ±100.
            CoordinateSystem xz = new CoordinateSystem(new Point(), new Vector(1, 0, 0), new Vector(0, 0, 1));
            Assert.True(GetProjectedShape.GetShape(beam.Identifier, xz, ref polygons));
            Assert.Equal("(0, 0, -100) (0, 0, 100) (1000, 0, 100) (1000, 0, -100)", Corners(polygons.Single()));
            Assert.Same(plane, new Model().GetWorkPlaneHandler().GetCurrentTransformationPlane());
        }

        [Fact]
        public void NoOutlineWithoutAPart()
        {
            Component component = new Component();
            component.Insert();
            List<Polygon> polygons = new List<Polygon>();
            // Uses an ID that no inserted object is expected to hold; the component is not a part.
            // Both give false.
            Assert.False(GetProjectedShape.GetShape(new Identifier(int.MaxValue), ref polygons));
            Assert.False(GetProjectedShape.GetShape(component.Identifier, new CoordinateSystem(), ref polygons));
        }
    }

    public class UnfoldTests
    {
        /// <summary>
        /// The L bar's length: legs of 1000 and 500, less the 25 each leg loses to the bend, plus a
        /// quarter circle of radius 25. That radius is the bending radius 20 plus half the diameter
        /// 10, which gives about 1489.27.
        /// </summary>
        private const double Developed = 1000 + 500 - 2 * 25 + Math.PI * 25 / 2;
        private readonly Model model = new Model();

        /// <summary>
        /// Checks X to one decimal place, since the developed length carries π; Y and Z are checked
        /// to three.
        /// </summary>
        private static void AssertSegment(LineSegment segment, double x1, double x2, double y, double z)
        {
            Assert.Equal(x1, segment.Point1.X, 1);
            Assert.Equal(x2, segment.Point2.X, 1);
            Assert.All(new[] { segment.Point1, segment.Point2 }, p => { Assert.Equal(y, p.Y, 3); Assert.Equal(z, p.Z, 3); });
        }

        [Fact]
        public void SingleBarUnfoldsToItsDevelopedLength()
        {
            SingleRebar bar = new SingleRebar().With(Bars.LBar(0));
            AssertSegment(Unfold.RebarSingle(bar, true, model).Single(), 0, Developed, 0, 0);
            // Unfolding leaves the bar's inserted geometry as it was.
            Assert.Equal("(0, 0, 0) (1000, 0, 0) (1000, 500, 0)", string.Join(" ", bar.Geometries[0].Shape.Points.Cast<Point>()));

            SingleRebar straight = new SingleRebar().With(Bars.Geometry(10, 20, new Point(0, 0, 0), new Point(0, 700, 0)));
            LineSegment same = Unfold.RebarSingle(straight, true, model).Single();
            Assert.Equal("(0, 0, 0) (0, 700, 0)", same.Point1 + " " + same.Point2);
        }

        [Fact]
        public void GroupsUnfoldEachBarInItsPlane()
        {
            RebarGroup group = new RebarGroup().With(Bars.LBar(0), Bars.LBar(100), Bars.LBar(200));
            List<LineSegment> segments = Unfold.RebarGroup(group, model);
            Assert.Equal(3, segments.Count);
            // Each bar keeps the Z of its own plane: 0, 100 and 200.
            for (int i = 0; i < 3; i++) AssertSegment(segments[i], 0, Developed, 0, 100 * i);

            SingleRebar bar = new SingleRebar().With(Bars.LBar(-100));
            List<LineSegment> mixed = Unfold.RebarAuto(new List<Reinforcement> { bar, group }, true, model);
            // RebarAuto follows list order, so the single bar at -100 comes before the group.
            Assert.Equal(new[] { -100.0, 0, 100, 200 }, mixed.Select(s => s.Point1.Z));
            List<LineSegment> groups = Unfold.RebarAuto(new List<Reinforcement> { group, new RebarGroup().With(Bars.LBar(300)) }, true, model);
            Assert.Equal(new[] { 0.0, 100, 200, 300 }, groups.Select(s => Math.Round(s.Point1.Z, 3)));
        }

        [Theory]
        // Bent bars 100 apart: spaced as CrossDistances, so the straight bars take LongitudinalDistances.
        [InlineData(100, 300)]
        // Otherwise the bent bars are taken as longitudinal and the straight bars take CrossDistances.
        [InlineData(150, 150)]
        public void MeshUnfoldsBentBarsAndPlacesStraightBarsAcrossThem(double crossDistance, double spacing)
        {
            Func<double, RebarGeometry> bent = y => Bars.Geometry(10, 20, new Point(0, y, 0), new Point(1000, y, 0), new Point(1000, y, 500));
            Func<double, RebarGeometry> straight = x => Bars.Geometry(8, 0, new Point(x, -50, 9), new Point(x, 250, 9));
            RebarMesh mesh = new RebarMesh { CrossDistances = new ArrayList { crossDistance, crossDistance }, LongitudinalDistances = new ArrayList { 300.0, 300.0 }, LeftOverhangCross = 50 }
                .With(bent(0), bent(100), bent(200), straight(200), straight(500), straight(800));
            List<LineSegment> segments = Unfold.RebarMesh(mesh, true, model);
            Assert.Equal(6, segments.Count);
            // In reverse geometry order: the straight bars, from 200 along the unfolded bars, below
            // them by the clearance 4 + 5 and starting the overhang 50 before the first, then the
            // bent bars.
            for (int i = 0; i < 3; i++)
            {
                // Worked through: spacing 300 gives 800, 500 and 200, the bars' own X values;
                // spacing 150 gives 500, 350 and 200, as set by CrossDistances.
                double x = 200 + spacing * (2 - i);
                Assert.Equal(string.Format("({0}, -50, -9) ({0}, 250, -9)", x), segments[i].Point1 + " " + segments[i].Point2);
            }
            // Segments 3 to 5 are the bent bars at Y 200, 100 and 0, again in reverse.
            for (int i = 3; i < 6; i++) AssertSegment(segments[i], 0, Developed, 100 * (5 - i), 0);
        }
    }
}
