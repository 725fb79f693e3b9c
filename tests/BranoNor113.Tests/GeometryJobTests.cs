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
            Assert.True(false);
        }
    }
}
