/*
 * Lets the user pick a two-point line in the Tekla model and shows a live preview of a beam with
 * the configured profile and position settings along it. StartPicking opens a graphics context and
 * starts a multi-point pick. The picker then calls PickPoint, PickPointResolve, UndoPick and
 * PickerEnding, and these callbacks share pickedPoints, pickingFinished and the context. While the
 * user moves the pointer, PickPointResolve rounds and projects the snapped point and Redraw draws
 * the preview. After the second point, PickerEnding asks for one or two parts on a background
 * thread and inserts a component with both points and those parts as input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using pelnovel;
using Tekla.BIM.DirectManipulation.Features;
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Picking;
using Tekla.BIM.DirectManipulation.Services.Snapping;
using Tekla.BIM.DirectManipulation.Services.Toleration;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Point = Tekla.Structures.Geometry3d.Point;

namespace BranoNor113;

/// <summary>
/// StartPicking must run first, because Redraw, UndoPick, PickerEnding and PickPoint use the
/// graphics context and picker service it assigns.
/// </summary>
public class SigmaPicker
{
    protected const double DimExtension = 300.0;
    protected const double DimTolerance = 0.5;

    /// <summary>
    /// Threshold on the absolute dot product of the view's Z axis and the camera direction. Above
    /// 0.999 (about 2.56 degrees or less apart) the view counts as head-on.
    /// </summary>
    private const double ViewAlignmentTolerance = 0.999;

    /// <summary>
    /// Points confirmed by PickPoint. Reaching two ends the pick, and PickerEnding copies the list
    /// before clearing it.
    /// </summary>
    private readonly List<Vector3> pickedPoints = new List<Vector3>();

    private int depth;

    private double planeOffset;

    private IGraphicsContext graphicsContext;

    /// <summary>
    /// Set only by PickPoint on the second point, so PickerEnding can tell a completed pick from a
    /// cancelled one.
    /// </summary>
    private bool pickingFinished;

    private double depthOffset;

    private IPickerService pickerService;

    private int plane;

    private string profile;

    private int rotation;

    private double rotationOffset;

    /// <summary>
    /// Static, so one value is shared by every instance. The constructor resets it, a cancelled
    /// pick sets it, and PickParts ends by writing its failure state.
    /// </summary>
    private static bool interrupted;

    private bool drawDimensions;

    private bool drawInputLine;

    private CSLocalization localization;

    protected IGraphicsContext GraphicsContext => graphicsContext;

    public static bool Interrupted
    {
        get
        {
            return interrupted;
        }
        private set
        {
            interrupted = value;
        }
    }

    public bool DrawDimensions
    {
        get
        {
            return drawDimensions;
        }
        set
        {
            drawDimensions = value;
        }
    }

    public bool DrawInputLine
    {
        get
        {
            return drawInputLine;
        }
        set
        {
            drawInputLine = value;
        }
    }

    public CSLocalization Localization
    {
        get
        {
            return localization;
        }
        private set
        {
            localization = value;
        }
    }

    [System.Runtime.InteropServices.DllImport("USER32.DLL")]
    private static extern short GetAsyncKeyState(System.Windows.Forms.Keys vKey);

    [System.Runtime.InteropServices.DllImport("USER32.DLL")]
    private static extern short GetAsyncKeyState(int vKey);

    /// <summary>
    /// The integer codes are stored as given and only turned into Tekla position enums by GetDepth,
    /// GetPlane and GetRotation when a preview is built. The offsets go straight to the preview
    /// beam's position.
    /// </summary>
    public SigmaPicker(string profile, int onPlane, int rotation, int depth, double onPlaneOffset, double rotationOffset, double depthOffset)
    {
        DrawDimensions = true;
        DrawInputLine = true;
        Interrupted = false;
        this.profile = profile;
        plane = onPlane;
        this.rotation = rotation;
        this.depth = depth;
        planeOffset = onPlaneOffset;
        this.rotationOffset = rotationOffset;
        this.depthOffset = depthOffset;
        Localization = new CSLocalization(ResourceStrings.LookupString(84111));
    }

    /// <summary>
    /// Draws an XOR dashed segment between each pair of consecutive points of every face, giving
    /// Count - 1 segments per face. GetPreviewFaces reads vertices[0] and vertices[1], so at least
    /// two vertices are required, which Redraw checks.
    /// </summary>
    public void OnDrawPreview(List<Vector3> vertices)
    {
        foreach (Face3 item in GetPreviewFaces(vertices))
        {
            for (int i = 1; i < item.Points.Count; i++)
            {
                graphicsContext.DrawLine(new Segment3(item.Points[i - 1], item.Points[i]), CurveType.XORDashLine, null, false);
            }
        }
    }

    /// <summary>
    /// Clears any earlier snapping reference point and picked points, so each call starts a fresh
    /// two-point pick.
    /// </summary>
    public void StartPicking(IFeatureConnection connection, string prompt)
    {
        ITolerationListenerService tolerationListener = connection.TolerationListener;
        tolerationListener.ClearSnappingReferencePoint();
        pickedPoints.Clear();
        graphicsContext = connection.GraphicsDrawer.OpenContext();
        pickerService = connection.Picker;
        pickerService.StartMultiPick(PickType.Line, prompt, PickPoint, PickerEnding, UndoPick, PickPointResolve);
    }

    /// <summary>
    /// The two points become the component's input positions, followed by one or two parts in pick
    /// order. The caller passes this only when selected has at least one item; a second part is
    /// added only when exactly two were picked.
    /// </summary>
    private static void CreateComponent(IGraphicsContext context, List<Vector3> points, List<ModelObject> selected)
    {
        ComponentInput componentInput = new ComponentInput();
        componentInput.AddOneInputPosition(points[0].ToPoint());
        componentInput.AddOneInputPosition(points[1].ToPoint());
        componentInput.AddInputObject(selected[0]);
        if (selected.Count == 2)
        {
            componentInput.AddInputObject(selected[1]);
        }
        Component component = new Component
        {
            Name = ResourceStrings.LookupString(84343),
            Number = -100000
        };
        component.SetComponentInput(componentInput);
        component.Insert();
        new Model().CommitChanges();
    }

    /// <summary>
    /// Clears the context, then draws the polyline through the picked points plus the hover point,
    /// a dimension, and the beam preview. Fewer than two points leaves the view empty.
    /// </summary>
    private void Redraw(Vector3? nextPoint)
    {
        if (graphicsContext == null)
        {
            return;
        }
        graphicsContext.Clear();
        List<Vector3> list = GetPointsWithNext(nextPoint);
        if (list.Count < 2)
        {
            return;
        }
        if (DrawInputLine)
        {
            graphicsContext.DrawLine(list, CurveType.Preview, null, false);
        }
        if (DrawDimensions)
        {
            // The dimension is drawn only for the segment ending at the hover point. With one
            // picked point and an accepted hover point, nextIndex is 1, and the measure runs from
            // list[0] to list[1] in the global XY plane. A hover point rejected by IsNewPoint is
            // not in the list, so nextIndex is -1 and no dimension is drawn.
            int nextIndex = nextPoint.HasValue ? list.IndexOf(nextPoint.Value) : -1;
            if (nextIndex > 0)
            {
                Plane3 plane = new Plane3(UnitVector3.UnitZ, 0.0);
                graphicsContext.DrawMeasureWithExtension(plane, list[nextIndex - 1], list[nextIndex], DimExtension);
            }
        }
        OnDrawPreview(list);
    }

    /// <summary>
    /// Builds the preview by inserting a real beam between the first two points, reading its
    /// solid's faces and deleting the beam again. This runs on every Redraw with two or more
    /// points, and any points after the second are ignored.
    /// </summary>
    private List<Face3> GetPreviewFaces(List<Vector3> points)
    {
        Beam beam = new Beam
        {
            Name = ResourceStrings.LookupString(84068),
            Class = ResourceStrings.LookupString(96375),
            Profile = { ProfileString = profile },
            Position = 
            {
                Depth = GetDepth(depth),
                Plane = GetPlane(plane),
                Rotation = GetRotation(rotation),
                DepthOffset = depthOffset,
                PlaneOffset = planeOffset,
                RotationOffset = rotationOffset
            },
            Material = { MaterialString = ResourceStrings.LookupString(84895) },
            StartPoint = points[0].ToPoint(),
            EndPoint = points[1].ToPoint()
        };
        beam.Insert();
        List<Face3> result = beam.GetSolid().GetFaces().ToList();
        beam.Delete();
        return result;
    }

    /// <summary>
    /// Code 1 gives FRONT and 2 gives BEHIND; 0 and any other value give MIDDLE.
    /// </summary>
    private Position.DepthEnum GetDepth(int config)
    {
        Position.DepthEnum result;
        switch (config)
        {
            case 0:
                result = Position.DepthEnum.MIDDLE;
                break;
            case 1:
                result = Position.DepthEnum.FRONT;
                break;
            case 2:
                result = Position.DepthEnum.BEHIND;
                break;
            default:
                result = Position.DepthEnum.MIDDLE;
                break;
        }
        return result;
    }

    /// <summary>
    /// Works on a copy, so adding the hover point never changes pickedPoints.
    /// </summary>
    private List<Vector3> GetPointsWithNext(Vector3? nextPoint)
    {
        List<Vector3> list = new List<Vector3>(pickedPoints);
        if (nextPoint.HasValue && IsNewPoint(nextPoint.Value))
        {
            list.Add(nextPoint.Value);
        }
        return list;
    }

    /// <summary>
    /// Code 1 gives RIGHT and 2 gives LEFT; 0 and any other value give MIDDLE.
    /// </summary>
    private Position.PlaneEnum GetPlane(int config)
    {
        Position.PlaneEnum result;
        switch (config)
        {
            case 0:
                result = Position.PlaneEnum.MIDDLE;
                break;
            case 1:
                result = Position.PlaneEnum.RIGHT;
                break;
            case 2:
                result = Position.PlaneEnum.LEFT;
                break;
            default:
                result = Position.PlaneEnum.MIDDLE;
                break;
        }
        return result;
    }

    /// <summary>
    /// Only code 1 gives BELOW; every other value gives TOP.
    /// </summary>
    private Position.RotationEnum GetRotation(int config)
    {
        Position.RotationEnum result;
        switch (config)
        {
            case 1:
                result = Position.RotationEnum.BELOW;
                break;
            default:
                result = Position.RotationEnum.TOP;
                break;
        }
        return result;
    }

    private bool IsNewPoint(Vector3 point)
    {
        if (pickedPoints.Count != 0)
        {
            // Only the XY distance counts, so a point within DimTolerance in plan of the last pick
            // is treated as a duplicate and not previewed.
            return (pickedPoints.Last() - point).ToVector2XY().Length > DimTolerance;
        }
        return true;
    }

    /// <summary>
    /// When the pick ended after two points, the work is handed to a background thread that runs
    /// PickParts and then either creates the component or clears the preview when no part was
    /// picked. Any other ending clears the preview and sets Interrupted.
    /// </summary>
    private void PickerEnding(IPickerListener listener, PickerEndingEventArgs e)
    {
        if (pickingFinished)
        {
            try
            {
                pickingFinished = false;
                // The points and context are captured before the thread starts, because
                // pickedPoints is cleared right after Start and the thread may run later.
                List<Vector3> points = new List<Vector3>(pickedPoints);
                IGraphicsContext context = graphicsContext;
                new Thread(() =>
                {
                    Thread.CurrentThread.IsBackground = true;
                    Thread.Sleep(100);
                    List<ModelObject> list = PickParts();
                    if (points.Count == 2 && list.Count > 0)
                    {
                        CreateComponent(context, points, list);
                        return;
                    }
                    context.Clear();
                }).Start();
                pickedPoints.Clear();
            }
            catch
            {
            }
        }
        else
        {
            graphicsContext.Clear();
            Interrupted = true;
        }
    }

    private void PickPointResolve(IPickerListener listener, PickPointResolveEventArgs e)
    {
        // A custom snap takes priority over the regular snap; with neither, point stays null and
        // Redraw gets no hover point.
        SnapPointDescriptor snapPointDescriptor = e.CustomSnappedPoint ?? e.SnappedPoint;
        Vector3? point = snapPointDescriptor?.BehavedPoint.Point;
        IPickingSession session = listener.GetSession();
        TolerationHitTypes hitTypes = e.SnappedPoint?.SnappedPoint.HitTypes ?? TolerationHitTypes.None;
        bool headOnView = Math.Abs(e.ViewInfo.CoordinateSystem.UnitZ.Dot(e.ViewInfo.CameraDirection)) > ViewAlignmentTolerance;
        Plane3 plane = new Plane3(e.ViewInfo.CoordinateSystem.UnitZ, e.ViewInfo.CoordinateSystem.Origin);
        bool rounded = false;
        if (point.HasValue && (hitTypes.HasFlag(TolerationHitTypes.Snap) || hitTypes == TolerationHitTypes.Custom) && session.History != null)
        {
            PickEventArgs pickEventArgs = session.History.Last;
            if (pickEventArgs != null && pickEventArgs.Point != null && session.History.Count > 0)
            {
                // Offset from the last picked point. In a head-on view, the part along the view
                // normal is removed, so only in-plane distance is rounded: (1000.3, 0, 50) with
                // normal Z becomes (1000.3, 0, 0).
                Vector3 offset = point.Value - pickEventArgs.Point.BehavedPoint.Point;
                if (headOnView)
                {
                    offset -= plane.Normal.Dot(offset) * plane.Normal;
                }
                // For example, if the snap step were 10, a length of 1234.7 would round to 1230.
                // The 4.7 difference exceeds DimTolerance, so the point is moved back along the
                // same direction to 1230 from the last point.
                double roundedLength = e.RoundValue(offset.Length, point.Value, SnapStepType.Absolute);
                // The point is only replaced when rounding moves it by more than DimTolerance and
                // the offset is longer than DimTolerance, so zero-length offsets are never
                // normalized.
                if (Math.Abs(roundedLength - offset.Length) > DimTolerance && offset.Length > DimTolerance)
                {
                    Vector3 roundedPoint = pickEventArgs.Point.BehavedPoint.Point + roundedLength * offset.GetNormalized();
                    // The rounded point is projected onto the view plane again in a head-on view,
                    // so it stays in that plane.
                    point = headOnView ? DistancePlane3.ClosestPointTo(plane, roundedPoint) : roundedPoint;
                    e.OverrideSnappedPoint(new SnappedPoint(point.Value, TolerationHitTypes.Snap));
                    e.Handled = true;
                    rounded = true;
                }
            }
        }
        // Unrounded points in a head-on view are still projected onto the view plane, keeping the
        // original hit types instead of forcing Snap.
        if (point.HasValue && headOnView && !rounded)
        {
            point = DistancePlane3.ClosestPointTo(plane, point.Value);
            e.OverrideSnappedPoint(new SnappedPoint(point.Value, hitTypes));
            e.Handled = true;
        }
        Redraw(point);
    }

    /// <summary>
    /// Removes the last confirmed point and redraws without a hover point. Nothing happens when no
    /// point has been picked.
    /// </summary>
    private void UndoPick(IPickerListener listener, PickEventArgs e)
    {
        if (pickedPoints.Count > 0)
        {
            pickedPoints.RemoveAt(pickedPoints.Count - 1);
            Redraw(null);
        }
    }

    /// <summary>
    /// The second point asks the picker service to stop, which leads to PickerEnding with
    /// pickingFinished set.
    /// </summary>
    private void PickPoint(IPickerListener listener, PickDeltaEventArgs e)
    {
        SnappedPoint behavedPoint = e.Point.BehavedPoint;
        pickedPoints.Add(behavedPoint.Point);
        if (pickedPoints.Count == 2)
        {
            pickingFinished = true;
            pickerService.StopPicking();
        }
    }

    /// <summary>
    /// Interrupted is true while parts are picked. The first part is picked on the calling thread.
    /// The second pick runs on its own thread, while a watcher thread polls the middle mouse button
    /// so the user can skip it. Returns zero to two parts in pick order.
    /// </summary>
    private List<ModelObject> PickParts()
    {
        ModelObject firstObject = null;
        ModelObject secondObject = null;
        bool failed = false;
        Interrupted = true;
        try
        {
            Picker picker = new Picker();
            firstObject = picker.PickObject(Picker.PickObjectEnum.PICK_ONE_PART, Localization.GetText(ResourceStrings.LookupString(84888)));
            bool pickPointFinished = false;
            Thread thread = new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                secondObject = picker.PickObject(Picker.PickObjectEnum.PICK_ONE_PART, Localization.GetText(ResourceStrings.LookupString(84926)));
                pickPointFinished = true;
            });
            thread.Start();
            new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                while (!pickPointFinished)
                {
                    // GetAsyncKeyState sets the high bit (0x8000, -32768 as a short) while the key
                    // is down. Pressing the middle button aborts the second pick, so one part is
                    // enough.
                    if (GetAsyncKeyState(System.Windows.Forms.Keys.MButton) == -32768)
                    {
                        try
                        {
                            thread.Abort();
                            pickPointFinished = true;
                        }
                        catch
                        {
                            // Failure also marks the pick finished, so neither waiting loop spins
                            // forever.
                            pickPointFinished = true;
                        }
                    }
                }
            }).Start();
            // Blocks the calling thread, checking every 100 ms, until the second pick ends or is
            // skipped.
            while (!pickPointFinished)
            {
                Thread.Sleep(100);
            }
        }
        catch
        {
            failed = true;
        }
        // Interrupted ends false unless picking threw. A part that was picked before the exception
        // is still returned.
        Interrupted = failed;
        List<ModelObject> list = new List<ModelObject>();
        if (firstObject != null)
        {
            list.Add(firstObject);
        }
        if (secondObject != null)
        {
            list.Add(secondObject);
        }
        return list;
    }
}
