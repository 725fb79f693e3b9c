/*
 * Drives SigmaPicker through FeatureHost, which plays picks, cursor moves, undo and ending, while
 * Picker queues the part picks and interrupts the tool asks for after the two points. Each test
 * gets a new picker started on profile 200*100 with snap step 100. PickLine picks two points,
 * waits for the model commit, and checks the single component inserted. The other tests check the
 * preview in the host's one graphics context, how it clears on undo, cancel or a failed snap, and
 * how cursor points are rounded and projected onto the view plane.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Tekla.BIM.DirectManipulation.Features;
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Picking;
using Tekla.Common.Geometry;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Xunit;

namespace BranoNor113.Tests
{
    /// <summary>
    /// The picking tool as the host starts it: profile 200*100, a plan view, snap step 100, with
    /// the host stand-in playing the user.
    /// </summary>
    public class SigmaPickerTests
    {
        /// <summary>
        /// With a step of 100, distances from the last pick round to multiples of 100.
        /// </summary>
        private readonly FeatureHost host = new FeatureHost { SnapStep = 100 };
        private readonly SigmaPicker picker = new SigmaPicker("200*100", 0, 0, 0, 0, 0, 0);
        private readonly Beam first = Shapes.Beam();
        private readonly Beam second = Shapes.Beam();

        public SigmaPickerTests()
        {
            // Picking starts in the constructor, so each test begins with no point picked.
            picker.StartPicking(host, "pick");
        }

        /// <summary>
        /// Single asserts that the picker drew into exactly one context.
        /// </summary>
        private GraphicsContext Preview => host.Contexts.Single();

        /// <summary>
        /// Polls every 20 ms for up to 10 s, then asserts once more, so a timeout fails the test
        /// instead of hanging it.
        /// </summary>
        private static void WaitUntil(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        /// <summary>Picks the two points and returns the component inserted after the parts are picked.</summary>
        private Component PickLine()
        {
            // Both counts are taken before the picks, so the new component is found by skipping
            // the objects already there, and the wait knows which commit is new.
            int objects = Model.Objects.Count, commits = Model.CommitCount;
            host.PickPoint(new Vector3(0, 0, 0));
            host.PickPoint(new Vector3(1234.4, 0, 0));
            // Point picking is over after the second point, but parts are picked and the component
            // inserted later, so the commit is awaited rather than checked at once.
            Assert.False(host.IsPicking);
            WaitUntil(() => Model.CommitCount > commits);
            Component component = Model.Objects.Skip(objects).Cast<Component>().Single();
            Assert.Equal(-100000, component.Number);
            Assert.Equal("84343", component.Name);
            // 1234.4 along x rounds to 1200 with the step of 100.
            Assert.Equal("(0, 0, 0) (1200, 0, 0)", string.Join(" ", component.GetComponentInput().Positions));
            Assert.False(SigmaPicker.Interrupted);
            return component;
        }

        [Fact]
        public void InsertsTheComponentOnTwoParts()
        {
            // Part answers are queued before the points and are used in order once the line is
            // picked.
            Picker.QueuePick(first);
            Picker.QueuePick(second);
            Assert.Equal(new ModelObject[] { first, second }, PickLine().GetComponentInput().InputObjects);
        }

        [Fact]
        public void MiddleButtonEndsWithOnePart()
        {
            Picker.QueuePick(first);
            // The middle button ends part picking after one part.
            Picker.QueueMiddleButton();
            Assert.Equal(new ModelObject[] { first }, PickLine().GetComponentInput().InputObjects);
        }

        [Fact]
        public void InterruptedPartPickInsertsNothing()
        {
            // An interrupt queued as the first part answer makes the tool set Interrupted, clear
            // its preview and add nothing to the model.
            Picker.QueueInterrupt();
            int objects = Model.Objects.Count;
            host.PickPoint(new Vector3(0, 0, 0));
            host.PickPoint(new Vector3(1000, 0, 0));
            // Both the queued interrupt and the preview clearing come after the second pick, so
            // the test waits for both.
            WaitUntil(() => Picker.QueuedAnswers == 0 && Preview.Lines.Count == 0);
            Assert.True(SigmaPicker.Interrupted);
            Assert.Equal(objects, Model.Objects.Count);
        }

        [Fact]
        public void PreviewsTheLineTheDimensionAndTheProfile()
        {
            host.MoveCursor(new Vector3(600, 0, 0));
            // A cursor move before the first pick draws nothing.
            Assert.Empty(Preview.Lines);
            host.PickPoint(new Vector3(0, 0, 0));
            // Counted after the first pick to show that the beam drawn for the preview on cursor
            // moves leaves no object behind.
            int objects = Model.Objects.Count;
            host.MoveCursor(new Vector3(700, 0, 0));
            Assert.Equal(CurveType.Preview, Preview.Lines[0].Type);
            Assert.Equal("(0, 0, 0)-(700, 0, 0)", string.Join(",", Preview.Measures.Select(m => m.Start + "-" + m.End)));
            List<DrawnLine> outline = Preview.Lines.Skip(1).ToList();
            Assert.All(outline, line => Assert.Equal(CurveType.XORDashLine, line.Type));
            // The temporary beam's box: x 0..700, y ±50, z ±100, and it is gone from the model.
            IEnumerable<Vector3> corners = outline.SelectMany(line => line.Points);
            Assert.Equal(new[] { 0.0, 700 }, corners.Select(p => Math.Round(p.X)).Distinct().OrderBy(x => x));
            Assert.Equal(new[] { -50.0, 50 }, corners.Select(p => Math.Round(p.Y)).Distinct().OrderBy(y => y));
            Assert.Equal(new[] { -100.0, 100 }, corners.Select(p => Math.Round(p.Z)).Distinct().OrderBy(z => z));
            Assert.Equal(objects, Model.Objects.Count);

            // Turning off the input line and the dimension leaves only the outline: the same count
            // of dashed lines and nothing else.
            picker.DrawInputLine = false;
            picker.DrawDimensions = false;
            host.MoveCursor(new Vector3(800, 0, 0));
            Assert.Empty(Preview.Measures);
            Assert.Equal(outline.Count, Preview.Lines.Count(line => line.Type == CurveType.XORDashLine));
            Assert.Equal(outline.Count, Preview.Lines.Count);
        }

        [Fact]
        public void TakingAPickBackAndCancellingClearTheLine()
        {
            host.PickPoint(new Vector3(0, 0, 0));
            host.MoveCursor(new Vector3(700, 0, 0));
            // Where nothing snaps, the preview falls back to the picks alone.
            Assert.Null(host.MoveCursor(null));
            Assert.Empty(Preview.Lines);
            // Taking back the only pick clears the line, and the next pick starts a new one from
            // (100, 0, 0).
            host.UndoPick();
            Assert.Empty(Preview.Lines);
            host.PickPoint(new Vector3(100, 0, 0));
            host.MoveCursor(new Vector3(600, 0, 0));
            Assert.Equal("(100, 0, 0)-(600, 0, 0)", string.Join(",", Preview.Measures.Select(m => m.Start + "-" + m.End)));

            // Ending the pick clears the preview and sets Interrupted, as an interrupt does.
            host.EndPick();
            Assert.Empty(Preview.Lines);
            Assert.True(SigmaPicker.Interrupted);
        }

        [Fact]
        public void RoundsToTheSnapStepAndProjectsOntoAHeadOnView()
        {
            host.PickPoint(new Vector3(0, 0, 0));
            Assert.Equal("(1200, 0, 0)", host.MoveCursor(new Vector3(1234.4, 0, 0)).ToString());
            // Along the line from the last pick: 995 toward (0.6, 0.8) rounds to 1000.
            Assert.Equal("(600, 800, 0)", host.MoveCursor(new Vector3(597, 796, 0)).ToString());
            // Removes the pick so the next moves have no line to round along.
            host.UndoPick();

            // A view plane at z 500, looked at straight down its normal: the cursor at z 0 lands
            // on the plane at (300, 0, 500).
            host.View = new ViewInfo(new ViewCoordinateSystem(new Vector3(0, 0, 500), UnitVector3.UnitZ), new Vector3(0, 0, -1));
            Assert.Equal("(300, 0, 500)", host.MoveCursor(new Vector3(300, 0, 0)).ToString());
            // When the view direction does not run along the plane normal, the point is kept as it
            // is.
            host.View = new ViewInfo(new ViewCoordinateSystem(new Vector3(0, 0, 500), UnitVector3.UnitZ), new Vector3(0, -0.6, -0.8));
            Assert.Equal("(300, 0, 0)", host.MoveCursor(new Vector3(300, 0, 0)).ToString());
        }
    }
}
