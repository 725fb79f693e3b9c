// Stand-in for Tekla Structures' Open API, namespace Tekla.Structures.Model: the model, its work
// plane, parts, components and reinforcement. Tekla Structures (a CAD host) is not on these
// machines: the model is one in-memory list shared by every `new Model()`, and the host's part
// (the example, a test) puts objects into it with Insert(). The model folder is the setting
// TEKLA_MODEL_PATH (the current folder when it is unset).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    public class Model
    {
        private static readonly Dictionary<int, ModelObject> objects = new Dictionary<int, ModelObject>();
        private static readonly WorkPlaneHandler workPlaneHandler = new WorkPlaneHandler();
        private static int lastId;

        public bool GetConnectionStatus() => true;

        public ModelInfo GetInfo() => new ModelInfo
        {
            ModelPath = Environment.GetEnvironmentVariable("TEKLA_MODEL_PATH") ?? Environment.CurrentDirectory
        };

        public ModelObject SelectModelObject(Identifier id)
        {
            lock (objects)
            {
                return objects.TryGetValue(id.ID, out ModelObject found) ? found : null;
            }
        }

        public bool CommitChanges()
        {
            lock (objects)
            {
                CommitCount++;
            }
            return true;
        }

        public WorkPlaneHandler GetWorkPlaneHandler() => workPlaneHandler;

        /// <summary>The host's part: every object in the model, in the order inserted.</summary>
        public static List<ModelObject> Objects
        {
            get { lock (objects) { return objects.OrderBy(pair => pair.Key).Select(pair => pair.Value).ToList(); } }
        }

        /// <summary>The host's part: how many times CommitChanges was called.</summary>
        public static int CommitCount { get; private set; }

        internal static void Add(ModelObject modelObject)
        {
            lock (objects)
            {
                modelObject.Identifier = new Identifier(++lastId);
                objects[lastId] = modelObject;
            }
        }

        internal static bool Remove(ModelObject modelObject)
        {
            lock (objects)
            {
                return objects.Remove(modelObject.Identifier.ID);
            }
        }
    }

    public class ModelInfo
    {
        public string ModelPath { get; set; }
    }

    /// <summary>The current work plane; it starts global.</summary>
    public class WorkPlaneHandler
    {
        private TransformationPlane current = new TransformationPlane();

        public TransformationPlane GetCurrentTransformationPlane() => current;

        public bool SetCurrentTransformationPlane(TransformationPlane plane)
        {
            current = plane;
            return true;
        }
    }

    /// <summary>
    /// A work plane given by a coordinate system in global coordinates. Its Y axis is made square
    /// to X, and Z is X cross Y.
    /// </summary>
    public class TransformationPlane
    {
        public TransformationPlane() : this(new CoordinateSystem()) { }

        public TransformationPlane(CoordinateSystem coordinateSystem)
        {
            Vector x = coordinateSystem.AxisX.GetNormal();
            Vector y = new Vector(coordinateSystem.AxisY - x * Vector.Dot(coordinateSystem.AxisY, x)).GetNormal();
            Vector z = x.Cross(y);
            Point o = coordinateSystem.Origin;
            TransformationMatrixToGlobal = new Matrix(new Vector(x.X, y.X, z.X), new Vector(x.Y, y.Y, z.Y), new Vector(x.Z, y.Z, z.Z), o);
            TransformationMatrixToLocal = new Matrix(x, y, z, new Point(-Vector.Dot(x, new Vector(o)), -Vector.Dot(y, new Vector(o)), -Vector.Dot(z, new Vector(o))));
        }

        public Matrix TransformationMatrixToGlobal { get; }

        public Matrix TransformationMatrixToLocal { get; }

        internal static TransformationPlane Current => new Model().GetWorkPlaneHandler().GetCurrentTransformationPlane();
    }

    public abstract class ModelObject
    {
        public Identifier Identifier { get; internal set; } = new Identifier();

        /// <summary>Puts the object into the model and gives it an identifier.</summary>
        public virtual bool Insert()
        {
            Model.Add(this);
            return true;
        }

        public virtual bool Delete() => Model.Remove(this);
    }

    public abstract class Part : ModelObject
    {
        /// <summary>
        /// The host's part: the outer loops of the part's faces in global coordinates, for a cut or
        /// shaped part. When unset, a part has the solid of its own shape.
        /// </summary>
        public List<Point[]> Faces { get; set; }

        public Solid GetSolid() => new Solid(Faces ?? GetShapeFaces());

        public Solid GetSolid(Solid.SolidCreationTypeEnum type) => GetSolid();

        /// <summary>The part's coordinate system in the current work plane.</summary>
        public CoordinateSystem GetCoordinateSystem()
        {
            CoordinateSystem global = GetGlobalCoordinateSystem();
            Matrix toLocal = TransformationPlane.Current.TransformationMatrixToLocal;
            Point origin = toLocal.Transform(global.Origin);
            return new CoordinateSystem(origin,
                new Vector(toLocal.Transform(global.Origin + global.AxisX) - origin),
                new Vector(toLocal.Transform(global.Origin + global.AxisY) - origin));
        }

        protected virtual CoordinateSystem GetGlobalCoordinateSystem() => new CoordinateSystem();

        protected virtual List<Point[]> GetShapeFaces() => new List<Point[]>();
    }

    /// <summary>
    /// A beam: its coordinate system has its origin at StartPoint, X toward EndPoint and Y the
    /// global Z made square to X (global Y for a vertical beam). Its solid is a box along the axis
    /// whose section comes from the numbers of the profile string: height along Y, width along Z,
    /// centred on the axis ("200*100"; one number gives a square).
    /// </summary>
    public class Beam : Part
    {
        public Point StartPoint { get; set; } = new Point();

        public Point EndPoint { get; set; } = new Point();

        public string Name { get; set; } = string.Empty;

        public string Class { get; set; } = string.Empty;

        public Profile Profile { get; set; } = new Profile();

        public Material Material { get; set; } = new Material();

        public Position Position { get; set; } = new Position();

        protected override CoordinateSystem GetGlobalCoordinateSystem()
        {
            Vector x = new Vector(EndPoint - StartPoint).GetNormal();
            Vector up = Math.Abs(x.Z) > 0.999999 ? new Vector(0, 1, 0) : new Vector(0, 0, 1);
            Vector y = new Vector(up - x * Vector.Dot(up, x)).GetNormal();
            return new CoordinateSystem(new Point(StartPoint), x, y);
        }

        protected override List<Point[]> GetShapeFaces()
        {
            double[] numbers = (Profile.ProfileString ?? string.Empty)
                .Split(new[] { '*', 'X', 'x', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(text => double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double n) ? n : double.NaN)
                .Where(n => !double.IsNaN(n)).ToArray();
            double height = numbers.Length > 0 ? numbers[0] : 0;
            double width = numbers.Length > 1 ? numbers[1] : height;
            CoordinateSystem cs = GetGlobalCoordinateSystem();
            Vector z = cs.AxisX.Cross(cs.AxisY);
            double length = new Vector(EndPoint - StartPoint).GetLength();
            Func<double, double, double, Point> corner = (x, y, zz) => cs.Origin + cs.AxisX * x + cs.AxisY * y + z * zz;
            Point[] c = new Point[8];
            for (int i = 0; i < 8; i++)
            {
                c[i] = corner((i & 1) == 0 ? 0 : length, (i & 2) == 0 ? -height / 2 : height / 2, (i & 4) == 0 ? -width / 2 : width / 2);
            }
            return new List<Point[]>
            {
                new[] { c[0], c[2], c[6], c[4] }, new[] { c[1], c[5], c[7], c[3] },
                new[] { c[0], c[4], c[5], c[1] }, new[] { c[2], c[3], c[7], c[6] },
                new[] { c[0], c[1], c[3], c[2] }, new[] { c[4], c[6], c[7], c[5] }
            };
        }
    }

    public class ContourPlate : Part { }

    public class Assembly : ModelObject { }

    public class BoltGroup : ModelObject { }

    public class Profile
    {
        public string ProfileString { get; set; } = string.Empty;
    }

    public class Material
    {
        public string MaterialString { get; set; } = string.Empty;
    }

    /// <summary>A beam's position settings; the stand-in keeps them and does not move the solid.</summary>
    public class Position
    {
        public enum DepthEnum { MIDDLE, FRONT, BEHIND }

        public enum PlaneEnum { MIDDLE, LEFT, RIGHT }

        public enum RotationEnum { FRONT, TOP, BACK, BELOW }

        public DepthEnum Depth { get; set; }

        public PlaneEnum Plane { get; set; }

        public RotationEnum Rotation { get; set; }

        public double DepthOffset { get; set; }

        public double PlaneOffset { get; set; }

        public double RotationOffset { get; set; }
    }

    public class Component : ModelObject
    {
        private ComponentInput input = new ComponentInput();

        public string Name { get; set; } = string.Empty;

        public int Number { get; set; }

        public bool SetComponentInput(ComponentInput componentInput)
        {
            input = componentInput;
            return true;
        }

        /// <summary>The host's part: the input the component was given.</summary>
        public ComponentInput GetComponentInput() => input;
    }

    public class ComponentInput
    {
        /// <summary>The host's part: the positions given, in order.</summary>
        public List<Point> Positions { get; } = new List<Point>();

        /// <summary>The host's part: the objects given, in order.</summary>
        public List<ModelObject> InputObjects { get; } = new List<ModelObject>();

        public bool AddOneInputPosition(Point point)
        {
            Positions.Add(point);
            return true;
        }

        public bool AddInputObject(ModelObject modelObject)
        {
            InputObjects.Add(modelObject);
            return true;
        }
    }

    public class Polygon
    {
        public ArrayList Points { get; set; } = new ArrayList();
    }

    public class PolyLine
    {
        public ArrayList Points { get; set; } = new ArrayList();
    }

    /// <summary>One bar's centre line with its bending radiuses and diameter.</summary>
    public class RebarGeometry
    {
        public RebarGeometry(PolyLine shape, ArrayList bendingRadiuses, double diameter)
        {
            Shape = shape;
            BendingRadiuses = bendingRadiuses;
            Diameter = diameter;
        }

        public PolyLine Shape { get; set; }

        public ArrayList BendingRadiuses { get; set; }

        public double Diameter { get; set; }

        internal RebarGeometry Copy(Matrix transform) => new RebarGeometry(
            new PolyLine { Points = new ArrayList(Shape.Points.Cast<Point>().Select(transform.Transform).ToList()) },
            new ArrayList(BendingRadiuses), Diameter);
    }

    public abstract class Reinforcement : ModelObject
    {
        /// <summary>The host's part: the bars' geometries in global coordinates, as Tekla would compute them.</summary>
        public List<RebarGeometry> Geometries { get; } = new List<RebarGeometry>();

        /// <summary>New copies of the geometries on every call, in the current work plane.</summary>
        public ArrayList GetRebarGeometries(bool withHooks) =>
            new ArrayList(Geometries.Select(g => g.Copy(TransformationPlane.Current.TransformationMatrixToLocal)).ToList());
    }

    public class SingleRebar : Reinforcement { }

    public class RebarGroup : Reinforcement { }

    public class RebarMesh : Reinforcement
    {
        public enum RebarMeshCrossBarLocationEnum { LOCATION_TYPE_ABOVE, LOCATION_TYPE_BELOW }

        public ArrayList CrossDistances { get; set; } = new ArrayList();

        public ArrayList LongitudinalDistances { get; set; } = new ArrayList();

        public double LeftOverhangCross { get; set; }

        public RebarMeshCrossBarLocationEnum CrossBarLocation { get; set; }
    }
}
