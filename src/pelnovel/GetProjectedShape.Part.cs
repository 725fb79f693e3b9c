using System.Collections.Generic;
using Tekla.Structures.Geometry3d;

namespace pelnovel
{
    using Tekla.Structures.Model;

    public static partial class GetProjectedShape
    {
        /// <summary>
        /// The outlines of the part's projection on the XY plane of the current work plane.
        /// </summary>
        /// <param name="part">The part</param>
        /// <param name="resultShapePolygons">The outline polygons</param>
        /// <returns>True when every outline could be traced</returns>
        public static bool GetShape(Part part, ref List<Polygon> resultShapePolygons)
        {
            return GetShape(EdgeUtilities.GetSolidFacePolygons(part.GetSolid()), ref resultShapePolygons);
        }

        /// <summary>
        /// The outlines of the part's projection on the XY plane of the coordinate system, given in
        /// the current work plane. The polygons come back in the coordinates of the current work
        /// plane, which is current again afterwards.
        /// </summary>
        /// <param name="part">The part</param>
        /// <param name="coordinateSystem">The coordinate system of the projection</param>
        /// <param name="resultShapePolygons">The outline polygons</param>
        /// <returns>True when every outline could be traced</returns>
        public static bool GetShape(Part part, CoordinateSystem coordinateSystem, ref List<Polygon> resultShapePolygons)
        {
            // The tracing works in XY, so the coordinate system is the work plane while it runs.
            SetPlane setPlane = new SetPlane(new Model());
            setPlane.Begin(coordinateSystem);
            bool result = GetShape(EdgeUtilities.ProjectSolidToPlane(part.GetSolid(), new GeometricPlane()), ref resultShapePolygons);
            setPlane.Add(resultShapePolygons.ToArray());
            setPlane.End();
            return result;
        }
    }
}
