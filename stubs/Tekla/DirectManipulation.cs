// Stand-in for Tekla Structures' direct-manipulation host (Tekla.BIM.DirectManipulation): the
// connection a picking tool gets, with point picking, snapping, snap-step rounding and preview
// drawing. Tekla Structures is not on these machines, so FeatureHost plays the host and the user:
// the host's part moves the cursor, picks points, takes the last pick back, ends the pick and sets
// the view, and reads back what the tool drew. The snap step is FeatureHost.SnapStep.
using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Picking;
using Tekla.BIM.DirectManipulation.Services.Snapping;
using Tekla.BIM.DirectManipulation.Services.Toleration;
using Tekla.Common.Geometry;

namespace Tekla.BIM.DirectManipulation.Features
{
    public interface IFeatureConnection
    {
        ITolerationListenerService TolerationListener { get; }

        IGraphicsDrawer GraphicsDrawer { get; }

        IPickerService Picker { get; }
    }

    /// <summary>The host: its services, and the user's actions that the host's part plays.</summary>
    public class FeatureHost : IFeatureConnection, ITolerationListenerService, IGraphicsDrawer, IPickerService, IPickerListener, IPickingSession
    {
        private Action<IPickerListener, PickDeltaEventArgs> picked;
        private Action<IPickerListener, PickerEndingEventArgs> ending;
        private Action<IPickerListener, PickEventArgs> pickUndone;
        private Action<IPickerListener, PickPointResolveEventArgs> resolve;

        public ITolerationListenerService TolerationListener => this;

        public IGraphicsDrawer GraphicsDrawer => this;

        public IPickerService Picker => this;

        public PickingHistory History { get; } = new PickingHistory();

        /// <summary>The snap step that lengths are rounded to (0: no rounding).</summary>
        public double SnapStep { get; set; }

        /// <summary>The view the user looks through; a plan view at first.</summary>
        public ViewInfo View { get; set; } = new ViewInfo(new ViewCoordinateSystem(new Vector3(0, 0, 0), UnitVector3.UnitZ), new Vector3(0, 0, -1));

        /// <summary>The contexts the tool opened, and so what it drew.</summary>
        public List<GraphicsContext> Contexts { get; } = new List<GraphicsContext>();

        public bool IsPicking { get; private set; }

        public void ClearSnappingReferencePoint() { }

        public IGraphicsContext OpenContext()
        {
            GraphicsContext context = new GraphicsContext();
            Contexts.Add(context);
            return context;
        }

        public void StartMultiPick(PickType type, string prompt, Action<IPickerListener, PickDeltaEventArgs> pickedCallback,
            Action<IPickerListener, PickerEndingEventArgs> endingCallback, Action<IPickerListener, PickEventArgs> undoCallback,
            Action<IPickerListener, PickPointResolveEventArgs> resolveCallback)
        {
            picked = pickedCallback;
            ending = endingCallback;
            pickUndone = undoCallback;
            resolve = resolveCallback;
            History.Clear();
            IsPicking = true;
        }

        public void StopPicking()
        {
            if (!IsPicking) return;
            IsPicking = false;
            ending(this, new PickerEndingEventArgs());
        }

        public IPickingSession GetSession() => this;

        /// <summary>
        /// The user moves the cursor to a snapped point, or (null) where nothing snaps; returns the
        /// point the tool resolved.
        /// </summary>
        public Vector3? MoveCursor(Vector3? point) => Resolve(point)?.BehavedPoint.Point;

        /// <summary>The user picks a point: resolved, handed to the tool, then kept in the history.</summary>
        public void PickPoint(Vector3 point)
        {
            SnapPointDescriptor resolved = Resolve(point);
            picked(this, new PickDeltaEventArgs(resolved));
            History.Add(new PickEventArgs(resolved));
        }

        /// <summary>The user takes the last pick back.</summary>
        public void UndoPick()
        {
            PickEventArgs last = History.Last;
            if (last == null) return;
            History.RemoveLast();
            pickUndone(this, last);
        }

        /// <summary>The user ends the pick (Esc), as the tool's own StopPicking does.</summary>
        public void EndPick() => StopPicking();

        private SnapPointDescriptor Resolve(Vector3? point)
        {
            SnapPointDescriptor snapped = point.HasValue ? new SnapPointDescriptor(new SnappedPoint(point.Value, TolerationHitTypes.Snap)) : null;
            PickPointResolveEventArgs e = new PickPointResolveEventArgs(snapped, View, SnapStep);
            resolve(this, e);
            return e.CustomSnappedPoint ?? e.SnappedPoint;
        }
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Toleration
{
    public interface ITolerationListenerService
    {
        void ClearSnappingReferencePoint();
    }

    [Flags]
    public enum TolerationHitTypes
    {
        None = 0,
        Snap = 1,
        Custom = 2
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Snapping
{
    public enum SnapStepType { Absolute, Relative }

    public class SnappedPoint
    {
        public SnappedPoint(Vector3 point, TolerationHitTypes hitTypes) { Point = point; HitTypes = hitTypes; }

        public Vector3 Point { get; }

        public TolerationHitTypes HitTypes { get; }
    }

    public class SnapPointDescriptor
    {
        public SnapPointDescriptor(SnappedPoint point) { SnappedPoint = point; }

        public SnappedPoint SnappedPoint { get; }

        /// <summary>The point as the pick uses it.</summary>
        public SnappedPoint BehavedPoint => SnappedPoint;
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Graphics
{
    public enum CurveType { Line, Preview, XORDashLine }

    public interface IGraphicsDrawer
    {
        IGraphicsContext OpenContext();
    }

    public interface IGraphicsContext
    {
        void DrawLine(Segment3 segment, CurveType type, object appearance, bool onTop);

        void DrawLine(IEnumerable<Vector3> points, CurveType type, object appearance, bool onTop);

        void DrawMeasureWithExtension(Plane3 plane, Vector3 start, Vector3 end, double extension);

        void Clear();
    }

    /// <summary>Keeps what is drawn until it is cleared.</summary>
    public class GraphicsContext : IGraphicsContext
    {
        private readonly List<DrawnLine> lines = new List<DrawnLine>();
        private readonly List<Segment3> measures = new List<Segment3>();

        public List<DrawnLine> Lines { get { lock (lines) return lines.ToList(); } }

        public List<Segment3> Measures { get { lock (lines) return measures.ToList(); } }

        public void DrawLine(Segment3 segment, CurveType type, object appearance, bool onTop) =>
            DrawLine(new[] { segment.Start, segment.End }, type, appearance, onTop);

        public void DrawLine(IEnumerable<Vector3> points, CurveType type, object appearance, bool onTop)
        {
            lock (lines) lines.Add(new DrawnLine(points.ToList(), type));
        }

        public void DrawMeasureWithExtension(Plane3 plane, Vector3 start, Vector3 end, double extension)
        {
            lock (lines) measures.Add(new Segment3(start, end));
        }

        public void Clear()
        {
            lock (lines)
            {
                lines.Clear();
                measures.Clear();
            }
        }
    }

    public class DrawnLine
    {
        public DrawnLine(List<Vector3> points, CurveType type) { Points = points; Type = type; }

        public List<Vector3> Points { get; }

        public CurveType Type { get; }
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Picking
{
    public enum PickType { Point, Line, Polygon }

    public interface IPickerListener
    {
        IPickingSession GetSession();
    }

    public interface IPickingSession
    {
        PickingHistory History { get; }
    }

    public interface IPickerService
    {
        void StartMultiPick(PickType type, string prompt, Action<IPickerListener, PickDeltaEventArgs> picked,
            Action<IPickerListener, PickerEndingEventArgs> ending, Action<IPickerListener, PickEventArgs> undone,
            Action<IPickerListener, PickPointResolveEventArgs> resolve);

        void StopPicking();
    }

    /// <summary>The points picked so far in this pick.</summary>
    public class PickingHistory
    {
        private readonly List<PickEventArgs> picks = new List<PickEventArgs>();

        public int Count => picks.Count;

        public PickEventArgs Last => picks.LastOrDefault();

        internal void Add(PickEventArgs pick) => picks.Add(pick);

        internal void RemoveLast() => picks.RemoveAt(picks.Count - 1);

        internal void Clear() => picks.Clear();
    }

    public class PickEventArgs : EventArgs
    {
        public PickEventArgs(SnapPointDescriptor point) { Point = point; }

        public SnapPointDescriptor Point { get; }
    }

    public class PickDeltaEventArgs : PickEventArgs
    {
        public PickDeltaEventArgs(SnapPointDescriptor point) : base(point) { }
    }

    public class PickerEndingEventArgs : EventArgs { }

    public class ViewCoordinateSystem
    {
        public ViewCoordinateSystem(Vector3 origin, UnitVector3 unitZ) { Origin = origin; UnitZ = unitZ; }

        public Vector3 Origin { get; }

        public UnitVector3 UnitZ { get; }
    }

    public class ViewInfo
    {
        public ViewInfo(ViewCoordinateSystem coordinateSystem, Vector3 cameraDirection)
        {
            CoordinateSystem = coordinateSystem;
            CameraDirection = cameraDirection;
        }

        public ViewCoordinateSystem CoordinateSystem { get; }

        public Vector3 CameraDirection { get; }
    }

    /// <summary>The snapped point under the cursor, which the tool may override.</summary>
    public class PickPointResolveEventArgs : EventArgs
    {
        private readonly double snapStep;

        public PickPointResolveEventArgs(SnapPointDescriptor snappedPoint, ViewInfo viewInfo, double snapStep)
        {
            SnappedPoint = snappedPoint;
            ViewInfo = viewInfo;
            this.snapStep = snapStep;
        }

        public SnapPointDescriptor SnappedPoint { get; }

        public SnapPointDescriptor CustomSnappedPoint { get; private set; }

        public ViewInfo ViewInfo { get; }

        public bool Handled { get; set; }

        /// <summary>The length rounded to the host's snap step.</summary>
        public double RoundValue(double value, Vector3 point, SnapStepType type) =>
            snapStep > 0 ? Math.Round(value / snapStep) * snapStep : value;

        public void OverrideSnappedPoint(SnappedPoint point) => CustomSnappedPoint = new SnapPointDescriptor(point);
    }
}
