// The example: the library in use, and the host's part for the picking tool. It puts a few objects
// into the model stand-in, runs each job through the project's own code and prints the results.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BranoNor113;
using pelnovel;
using Tekla.BIM.DirectManipulation.Features;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;

internal static class Program
{
    /// <summary>
    /// Windows Forms controls need a single-threaded apartment, which this attribute gives the main
    /// thread.
    /// </summary>
    [STAThread]
    private static int Main()
    {
        Model model = new Model();
        // A plain beam 1000 long along X; its outline is printed further down.
        Beam beam = new Beam { StartPoint = new Point(0, 0, 0), EndPoint = new Point(1000, 0, 0), Profile = { ProfileString = "200*100" } };
        beam.Insert();
        // The same beam with its end at X 1000 sawn 30 degrees in plan, given as its faces.
        double s = 100 * Math.Tan(Math.PI / 6);
        // Bottom face at Z -100, 100 wide in Y. At the end the +Y corner is pulled back by s =
        // 100·tan 30° ≈ 57.74, so the end edge runs from (1000, -50) to (942.26, 50), 30 degrees
        // off square.
        Point[] bottom = { new Point(0, -50, -100), new Point(1000, -50, -100), new Point(1000 - s, 50, -100), new Point(0, 50, -100) };
        Point[] top = bottom.Select(p => new Point(p.X, p.Y, 100)).ToArray();
        // The top face lists its corners in the opposite order to the bottom's, so the two caps
        // wind opposite ways.
        List<Point[]> faces = new List<Point[]> { bottom, top.Reverse().ToArray() };
        // Side i joins bottom edge i→i+1 to the matching top edge; (i + 1) % 4 wraps side 3 back
        // to corner 0.
        faces.AddRange(Enumerable.Range(0, 4).Select(i => new[] { bottom[i], bottom[(i + 1) % 4], top[(i + 1) % 4], top[i] }));
        Beam sawn = new Beam { StartPoint = new Point(0, 0, 0), EndPoint = new Point(1000, 0, 0), Profile = { ProfileString = "200*100" }, Faces = faces };
        sawn.Insert();
        SingleRebar bar = new SingleRebar();
        // An L bar: 1000 along X, then 500 along Y, with a single bending radius of 20 for its one
        // corner.
        bar.Geometries.Add(new RebarGeometry(new PolyLine { Points = new ArrayList { new Point(0, 0, 0), new Point(1000, 0, 0), new Point(1000, 500, 0) } }, new ArrayList { 20.0 }, 10));
        bar.Insert();

        // A tool dialog with the Filter and Log controls.
        Form form = new Form { Text = "Example", Width = 700 };
        Filter filter = new Filter();
        Log log = new Log { Top = 40, FileName = "example", FilePath = Path.GetTempPath() };
        form.Controls.Add(filter);
        form.Controls.Add(log);
        form.Show();
        log.SetBasicParametersAndEvetns(model, new CSLocalization(""));
        log.SaveLoadProperty = "1;0;0";
        ComboBox filters = (ComboBox)filter.Controls["82741"];
        Console.WriteLine("Filters: " + string.Join(", ", filters.Items.Cast<object>()) + " (chosen: " + filter.SaveLoadProperty + ")");
        log.AddEvent(Log.EventType.INFO, "1", "Example started", "");
        log.AddEvent(Log.EventType.WARNING, "2", "Beam " + sawn.Identifier.ID + " has a sawn end", "");
        log.WriteLogFile();
        // The log is read back from its folder under the name _example.csv and printed.
        Console.WriteLine("Log file " + Path.Combine(log.FilePath, "_example.csv") + ":");
        Console.WriteLine(File.ReadAllText(Path.Combine(log.FilePath, "_example.csv")).TrimEnd());
        form.Close();

        CutAngles angles = new CutAngles();
        angles.GetAllPartCutAngles(sawn);
        // The 0.## format prints up to two decimals and drops trailing zeros, so 30 prints as "30"
        // and 57.735 as "57.74".
        Console.WriteLine("Cut angles of the sawn beam: start top saw {0:0.##}, end top saws {1:0.##}/{2:0.##}, end bottom saws {3:0.##}/{4:0.##}, end bevels {5:0.##}/{6:0.##}",
            angles.StartTopSaw1, angles.EndTopSaw1, angles.EndTopSaw2, angles.EndBottomSaw1, angles.EndBottomSaw2, angles.EndTopBevel1, angles.EndBottomBevel1);

        List<Polygon> outlines = new List<Polygon>();
        GetProjectedShape.GetShape(beam.Identifier, ref outlines);
        Console.WriteLine("Outline of the beam: " + string.Join(" / ", outlines.Select(o => string.Join(" ", o.Points.Cast<Point>()))));

        // Single throws unless exactly one segment comes back, which would end the run with an
        // exception.
        LineSegment unfolded = Unfold.RebarSingle(bar, true, model).Single();
        Console.WriteLine("Unfolded L bar: " + unfolded.Point1 + " to " + unfolded.Point2);

        // The host starts the picking tool; the user picks two points, then the two beams.
        FeatureHost host = new FeatureHost { SnapStep = 100 };
        // The commit count is taken before picking, so the wait below can tell when the picks have
        // led to a commit.
        int commits = Model.CommitCount;
        new SigmaPicker("200*100", 0, 0, 0, 0, 0, 0).StartPicking(host, "Pick two points");
        host.PickPoint(new Vector3(0, 0, 0));
        host.MoveCursor(new Vector3(700, 0, 0));
        host.PickPoint(new Vector3(1234.4, 0, 0));
        Picker.QueuePick(beam);
        Picker.QueuePick(sawn);
        // Polls at most 100 times at 50 ms, about 5 seconds, and stops as soon as the count
        // changes.
        for (int i = 0; i < 100 && Model.CommitCount == commits; i++)
        {
            Thread.Sleep(50);
        }
        // SingleOrDefault gives null when no component exists and throws when there is more than
        // one.
        Component component = Model.Objects.OfType<Component>().SingleOrDefault();
        if (component == null)
        {
            Console.WriteLine("No component was inserted.");
            // A non-zero exit code reports that picking produced nothing.
            return 1;
        }
        // The component's input holds the picked points and the picked parts, printed by their
        // IDs.
        ComponentInput input = component.GetComponentInput();
        Console.WriteLine("Component " + component.Name + " (" + component.Number + "): points " + string.Join(" ", input.Positions) +
            ", parts " + string.Join(" ", input.InputObjects.Select(o => o.Identifier.ID)));
        // Zero reports a component was found and printed.
        return 0;
    }
}
