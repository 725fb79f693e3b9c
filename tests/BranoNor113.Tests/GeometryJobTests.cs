using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using pelnovel;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BranoNor113.Tests
{
    public class Scratch
    {
        private readonly ITestOutputHelper output;
        public Scratch(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void Explore()
        {
            var beam = new Beam { StartPoint = new Point(0, 0, 0), EndPoint = new Point(1000, 0, 0), Profile = { ProfileString = "200*100" } };
            beam.Insert();
            var list = new List<Polygon>();
            output.WriteLine("GetShape " + GetProjectedShape.GetShape(beam.Identifier, ref list));
            foreach (var p in list) output.WriteLine(string.Join(" ", p.Points.Cast<Point>()));
            list = new List<Polygon>();
            output.WriteLine("GetShape cs " + GetProjectedShape.GetShape(beam.Identifier, new CoordinateSystem(new Point(), new Vector(1, 0, 0), new Vector(0, 0, 1)), ref list));
            foreach (var p in list) output.WriteLine(string.Join(" ", p.Points.Cast<Point>()));
            double t = 100 * Math.Tan(Math.PI / 6);
            var parts = new Dictionary<string, Beam> {
              {"square", beam},
              {"sawEnd", Shapes.Beam(Shapes.Prism(new double[,]{{0,-50},{1000,-50},{1000-t,50},{0,50}}, -100, 100, Shapes.Plan))},
              {"bevelEnd", Shapes.Beam(Shapes.Prism(new double[,]{{0,-100},{1000,-100},{1000-2*t,100},{0,100}}, -50, 50, Shapes.Elevation))},
              {"sawStart", Shapes.Beam(Shapes.Prism(new double[,]{{0,-50},{1000,-50},{1000,50},{t,50}}, -100, 100, Shapes.Plan))},
              {"bevelStart", Shapes.Beam(Shapes.Prism(new double[,]{{0,-100},{1000,-100},{1000,100},{2*t,100}}, -50, 50, Shapes.Elevation))},
            };
            foreach (var kv in parts) {
            var c = new CutAngles();
            c.GetAllPartCutAngles(kv.Value);
            output.WriteLine(kv.Key + ": " + string.Join(" ", typeof(CutAngles).GetProperties().Select(pp => pp.Name + "=" + ((double)pp.GetValue(c)).ToString("0.##"))));
            }
            var l = new ContourPlate { Faces = Shapes.Prism(new double[,]{{0,0},{300,0},{300,100},{100,100},{100,400},{0,400}}, 0, 50, Shapes.Plan) };
            l.Insert();
            list = new List<Polygon>();
            output.WriteLine("GetShape L " + GetProjectedShape.GetShape(l.Identifier, ref list));
            foreach (var p in list) output.WriteLine(string.Join(" ", p.Points.Cast<Point>()));
            var model = new Model();
            Action<string, List<LineSegment>> show = (n, ls) => output.WriteLine(n + ": " + string.Join(" | ", ls.Select(x => x.Point1 + "-" + x.Point2 + " L=" + Geo.GetDistanceBeetveenTwoPoints3D(x.Point1, x.Point2).ToString("0.##"))));
            var single = new SingleRebar().With(Bars.LBar(0));
            show("single", Unfold.RebarSingle(single, true, model));
            show("single not longest", Unfold.RebarSingle(single, false, model));
            show("two", Unfold.RebarSingle(new SingleRebar().With(Bars.Geometry(10, 20, new Point(0,0,0), new Point(0,700,0))), true, model));
            var group = new RebarGroup().With(Bars.LBar(0), Bars.LBar(100), Bars.LBar(200));
            show("group", Unfold.RebarGroup(group, model));
            show("auto", Unfold.RebarAuto(new List<Reinforcement>{single, group}, true, model));
            show("auto groups", Unfold.RebarAuto(new List<Reinforcement>{group, new RebarGroup().With(Bars.LBar(300))}, true, model));
            Func<double, RebarGeometry> bent = y => Bars.Geometry(10, 20, new Point(0, y, 0), new Point(1000, y, 0), new Point(1000, y, 500));
            Func<double, double, RebarGeometry> straight = (x, z) => Bars.Geometry(8, 0, new Point(x, -50, z), new Point(x, 250, z));
            foreach (var cross in new[]{ 100.0, 150.0 }) {
              var mesh = new RebarMesh { CrossDistances = new ArrayList{cross, cross}, LongitudinalDistances = new ArrayList{300.0, 300.0}, LeftOverhangCross = 50 }
                .With(bent(0), bent(100), bent(200), straight(200, 9), straight(500, 9), straight(800, 9));
              show("mesh " + cross, Unfold.RebarMesh(mesh, true, model));
              show("mesh nl " + cross, Unfold.RebarMesh(mesh, false, model));
            }
            Assert.True(false);
        }
    }
}
