using System;
using System.Linq;
using System.Threading;
using Tekla.BIM.DirectManipulation.Features;
using Tekla.Common.Geometry;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Xunit;
using Xunit.Abstractions;

namespace BranoNor113.Tests
{
    public class PickerScratch
    {
        private readonly ITestOutputHelper output;
        public PickerScratch(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void Explore()
        {
            var b1 = Shapes.Beam(); var b2 = Shapes.Beam();
            foreach (int mode in new[]{0,1,2})
            {
            var host = new FeatureHost { SnapStep = 100 };
            var picker = new SigmaPicker("200*100", 0, 0, 0, 0, 0, 0);
            int before = Model.Objects.Count;
            picker.StartPicking(host, "pick");
            host.MoveCursor(new Vector3(600, 0, 0));
            output.WriteLine("lines " + host.Contexts[0].Lines.Count);
            host.PickPoint(new Vector3(0, 0, 0));
            host.MoveCursor(new Vector3(700, 0, 0));
            output.WriteLine("lines " + host.Contexts[0].Lines.Count + " measures " + string.Join(",", host.Contexts[0].Measures.Select(m => m.Start + "-" + m.End)) + " types " + string.Join(",", host.Contexts[0].Lines.Select(l => l.Type + ":" + l.Points.Count)));
            if (mode == 0) { Picker.QueuePick(b1); Picker.QueuePick(b2); }
            if (mode == 1) { Picker.QueuePick(b1); Picker.QueueMiddleButton(); }
            if (mode == 2) { Picker.QueueInterrupt(); }
            host.PickPoint(new Vector3(1234.4, 0, 0));
            output.WriteLine("picking " + host.IsPicking);
            for (int i = 0; i < 50 && (Model.Objects.Count == before || Picker.QueuedAnswers > 0); i++) Thread.Sleep(100);
            Thread.Sleep(300);
            var comps = Model.Objects.Skip(before).OfType<Component>().ToList();
            output.WriteLine("mode " + mode + " comps " + comps.Count + " objects " + (Model.Objects.Count - before) + " commits " + Model.CommitCount + " interrupted " + SigmaPicker.Interrupted + " lines " + host.Contexts[0].Lines.Count);
            foreach (var c in comps) output.WriteLine(c.Name + " " + c.Number + " " + string.Join(",", c.GetComponentInput().Positions) + " " + string.Join(",", c.GetComponentInput().InputObjects.Select(o => o.Identifier.ID)));
            }
            Assert.True(false);
        }
    }
}
