/*
 * Measures the saw and bevel angles of a part's skewed end cuts in the part's own axes and stores
 * them in degrees in sixteen properties. GetAllPartCutAngles first resets every angle. It then
 * reads the face polygons of the part solid, drops faces that lie on its bounding box or that run
 * parallel to X without cutting the solid, and merges neighbouring coplanar faces. It keeps lone
 * faces and, from groups of three joined faces, those that reach an X end of the bounding box. For
 * each kept face it moves the work plane onto that face, classifies the face with
 * GetCoordinateFloor and lets ComputeXZBevelSaw write the Start or End group. Work planes are
 * nested through SetPlane, so each Begin is paired with an End in reverse order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Solid;

namespace pelnovel
{
    public class CutAngles
    {
        /// <summary>
        /// GetCoordinateFloor returns TopFlange (2) or BottomFlange (1), while ComputeXZBevelSaw
        /// and IdentifyStartOrEnd test the same number against TopWeb (1) and BottomWeb (2), so a 1
        /// from GetCoordinateFloor is handled as TopWeb and a 2 as BottomWeb.
        /// </summary>
        private const int TopFlange = 2;
        private const int BottomFlange = 1;
        private const int TopWeb = 1;
        private const int BottomWeb = 2;

        /// <summary>
        /// Start values are written only for faces classified 2. Saw angles are degrees from the X
        /// axis in the range 0 to 180, bevels range from 0 to 360, and each Bottom value is 180
        /// minus its Top partner.
        /// </summary>
        public double StartTopSaw1 { get; private set; }
        public double StartTopSaw2 { get; private set; }
        public double StartTopBevel1 { get; private set; }
        public double StartTopBevel2 { get; private set; }

        public double StartBottomSaw1 { get; private set; }
        public double StartBottomSaw2 { get; private set; }
        public double StartBottomBevel1 { get; private set; }
        public double StartBottomBevel2 { get; private set; }

        /// <summary>
        /// End values come from faces classified 1, whose saw angle is mirrored to 180 minus the
        /// raw angle before it is stored.
        /// </summary>
        public double EndTopSaw1 { get; private set; }
        public double EndTopSaw2 { get; private set; }
        public double EndTopBevel1 { get; private set; }
        public double EndTopBevel2 { get; private set; }

        public double EndBottomSaw1 { get; private set; }
        public double EndBottomSaw2 { get; private set; }
        public double EndBottomBevel1 { get; private set; }
        public double EndBottomBevel2 { get; private set; }

        /// <summary>
        /// Results are read from the properties after the call; each call clears them first, so
        /// only the last part's angles remain.
        /// </summary>
        public void GetAllPartCutAngles(Part selectedPart)
        {
            // Ninety is kept by every slot that no face writes, and it also clears values left
            // from a previous part.
            EndTopSaw1 = EndBottomBevel1 = EndBottomSaw2 = EndTopBevel2 = EndTopSaw2 = EndTopBevel1 = EndBottomBevel2 = EndBottomSaw1 =
            StartTopSaw1 = StartTopBevel1 = StartBottomSaw1 = StartBottomBevel1 = StartTopSaw2 = StartTopBevel2 = StartBottomSaw2 = StartBottomBevel2 = 90;

            // The part's coordinate system becomes the work plane before the solid is read, so the
            // extremes and face vertices below are in part-local axes; setPlane.End at the end of
            // the method restores the caller's plane.
            var setPlane = new SetPlane(new Model());
            setPlane.Begin(selectedPart.GetCoordinateSystem());
            var solid = selectedPart.GetSolid();
            // These extremes of the default solid define the bounding box sides and the Z range
            // used by SpansFullDepth; the RAW solid read later supplies different origins.
            var solidMaximumPoint = new Point(solid.MaximumPoint);
            var solidMinimumPoint = new Point(solid.MinimumPoint);
            // Six rectangles, one per side of the axis-aligned bounding box, used only to
            // recognise faces that lie flat on the box.
            var bboxFloors = CreateBBoxFloors(solidMinimumPoint, solidMaximumPoint);
            var solidPolygons = GetSolidFacePolygons(solid.GetFaceEnumerator(), bboxFloors);
            var polygons = FilterNormalAndOutsideOfBBoxPolygons(solidPolygons, bboxFloors, selectedPart);
            var boundedRemovedPolygons = RemoveBoundary(polygons);
            // The faces passed on here are the candidate cut faces; each of them may write angles
            // in the loop below, so a later face overwrites slots already set by an earlier one.
            var normalPolygons = GetPolygonsNormalToXAxis(boundedRemovedPolygons, solidMinimumPoint, solidMaximumPoint);

            // The RAW solid's extremes become the two corner origins for the plane intersections
            // in ComputeXZBevelSaw; solid is reassigned, so the default solid is not used again
            // after this point.
            solid = selectedPart.GetSolid(Solid.SolidCreationTypeEnum.RAW);
            var globalOrigin = solid.MaximumPoint;
            var secondaryOrigin = solid.MinimumPoint;
            foreach (var normalPolygon in normalPolygons)
            {
                // Evaluated before tempSetPlane begins, while the polygon's points are still in
                // part coordinates, so they can be compared with the Z values of solidMinimumPoint
                // and solidMaximumPoint.
                bool fullDepth = SpansFullDepth(normalPolygon, solidMaximumPoint, solidMinimumPoint);
                var tempSetPlane = new SetPlane(new Model());
                // Both origins are registered so that Begin expresses them in the face's
                // coordinates and End turns them back into part coordinates; without the End the
                // next face would start from shifted origins.
                tempSetPlane.Add(new Point[] { globalOrigin, secondaryOrigin });
                // The face's own coordinate system, built by GetPlane from its first three points,
                // becomes the current plane; GetCoordinateFloor and ComputeXZBevelSaw both depend
                // on being called inside it.
                tempSetPlane.Begin(GetPlane(Geo.ConvertPolygon(normalPolygon)));
                int coordinateFloor = GetCoordinateFloor(selectedPart);
                ComputeXZBevelSaw(selectedPart, coordinateFloor, globalOrigin, secondaryOrigin, fullDepth);
                tempSetPlane.End();
            }
            setPlane.End();
        }

        /// <summary>
        /// Works in two frames. The current face plane supplies three points that define the face,
        /// and the part plane is then begun so that these points and both origins are read in part
        /// coordinates. The face's traces on the two constant-Y planes through the origins give
        /// corner points p1 to p4. From these come the saw angle against X and a bevel angle,
        /// stored in the End group for floor 1 and in the Start group otherwise.
        /// </summary>
        private void ComputeXZBevelSaw(Part part, int coordinateFloor, Point globalOrigin, Point secondaryOrigin, bool fullDepth)
        {
            var faceOrigin = new Point();
            var faceXPoint = new Point(100, 0, 0);
            var faceYPoint = new Point(0, 100, 0);
            var partPlane = new SetPlane(new Model());
            // Adding the points lets Begin rewrite them into part coordinates, so faceOrigin,
            // faceXPoint and faceYPoint then describe the face plane in the part's axes;
            // partPlane.End at the end of the method turns all five back.
            partPlane.Add(new Point[] { faceOrigin, faceXPoint, faceYPoint, secondaryOrigin, globalOrigin });
            partPlane.Begin(part.GetCoordinateSystem());
            var faceXAxis = new Vector(faceXPoint - faceOrigin);
            var faceYAxis = new Vector(faceYPoint - faceOrigin);
            var facePlane = new GeometricPlane(faceOrigin, faceXAxis, faceYAxis);
            var planeNormal = facePlane.Normal;
            planeNormal.Normalize();
            var solid = part.GetSolid();
            // Planes shifted by one unit along the normal to each side of the face; at least one
            // hit from Intersect.IntersectAllFaces on either side is required before any angle is
            // written.
            var intersectionsAbove = Intersect.IntersectAllFaces(solid, faceOrigin + planeNormal, faceXPoint + planeNormal, faceYPoint + planeNormal);
            var intersectionsBelow = Intersect.IntersectAllFaces(solid, faceOrigin - planeNormal, faceXPoint - planeNormal, faceYPoint - planeNormal);
            if (intersectionsAbove.Count > 0 || intersectionsBelow.Count > 0)
            {
                Point p1 = null, p2 = null, p3 = null, p4 = null;
                var xDirection = new Vector(100, 0, 0);
                var yDirection = new Vector(0, 100, 0);
                var zDirection = new Vector(0, 0, 100);
                // Planes of constant Y through the RAW maximum and minimum; intersecting the face
                // plane with them gives the face's traces at the two Y extremes of the part.
                GeometricPlane xzPlane1 = new GeometricPlane(globalOrigin, xDirection, zDirection);
                GeometricPlane xzPlane2 = new GeometricPlane(secondaryOrigin, xDirection, zDirection);

                Line xzPlaneIntersection = Intersection.PlaneToPlane(facePlane, xzPlane1);
                Line xzPlaneIntersection2 = Intersection.PlaneToPlane(facePlane, xzPlane2);
                if (xzPlaneIntersection != null && xzPlaneIntersection2 != null)
                {
                    // An exception in this block ends the search, keeping the points found so far
                    // and null for the rest, so the check below then skips the face when p1, p2 or
                    // p4 is missing.
                    try
                    {
                        // plane1 and plane2 are constant-Z planes at the maximum and minimum,
                        // plane3 and plane4 are constant-X planes at the minimum and maximum. p1
                        // and p2 lie on the maximum-Y trace at top and bottom Z, and p4 and p3 lie
                        // on the minimum-Y trace at top and bottom Z.
                        GeometricPlane plane1 = new GeometricPlane(globalOrigin, xDirection, yDirection);
                        GeometricPlane plane2 = new GeometricPlane(secondaryOrigin, xDirection, yDirection);
                        GeometricPlane plane3 = new GeometricPlane(secondaryOrigin, zDirection, yDirection);
                        GeometricPlane plane4 = new GeometricPlane(globalOrigin, zDirection, yDirection);

                        p1 = Intersection.LineToPlane(xzPlaneIntersection, plane1);
                        p2 = Intersection.LineToPlane(xzPlaneIntersection, plane2);
                        p3 = Intersection.LineToPlane(xzPlaneIntersection2, plane2);
                        p4 = Intersection.LineToPlane(xzPlaneIntersection2, plane1);

                        // A null result means the trace does not meet that Z plane, so a
                        // constant-X plane is tried instead: p1 and p4 fall back to the minimum X,
                        // and p2 and p3 to the maximum X.
                        if (p1 == null)
                        {
                            p1 = Intersection.LineToPlane(xzPlaneIntersection, plane3);
                        }
                        if (p2 == null)
                        {
                            p2 = Intersection.LineToPlane(xzPlaneIntersection, plane4);
                        }
                        if (p3 == null)
                        {
                            p3 = Intersection.LineToPlane(xzPlaneIntersection2, plane4);
                        }
                        if (p4 == null)
                        {
                            p4 = Intersection.LineToPlane(xzPlaneIntersection2, plane3);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Only p1, p2 and p4 feed the angles; p3 is used only by IdentifyStartOrEnd.
                if (p1 != null && p2 != null && p4 != null)
                {
                    // cutVector runs along the face's maximum-Y trace from p1 to p2, and its angle
                    // to the X axis becomes the saw angle.
                    var cutVector = new Vector(p2 - p1);
                    var cutHypotenuseInZPlane = new Vector(100, 0, 100);
                    var cutLegInPlane = Geo.GetNormalVectorInPlane(cutVector, cutHypotenuseInZPlane);

                    // cutLegInPlane is derived from cutVector and the fixed direction (100, 0,
                    // 100), cutLeg90Degrees from cutVector and the face's direction across Y from
                    // p1 to p4; the bevel is the angle between these two results.
                    var hypotenuseInCutProjectionToYPlane = new Vector(p4 - p1).GetNormal();
                    var cutLeg90Degrees = Geo.GetNormalVectorInPlane(cutVector, hypotenuseInCutProjectionToYPlane);

                    // Flips cutLegInPlane so its X component is not positive for floor 1 and not
                    // negative for floor 2; an X component within Compare's tolerance of zero is
                    // left as it is.
                    if (Compare.GT(cutLegInPlane.X, 0) && coordinateFloor == TopWeb)
                    {
                        cutLegInPlane *= -1;
                    }
                    else if (Compare.LT(cutLegInPlane.X, 0) && coordinateFloor == BottomWeb)
                    {
                        cutLegInPlane *= -1;
                    }

                    var saw = RadiansToDegrees(xDirection.GetAngleBetween(cutVector));
                    double bevel = AngleBetweenVectorsXY(cutLeg90Degrees, cutLegInPlane);

                    if (coordinateFloor == TopWeb)
                    {
                        // Floor 1 faces mirror the saw angle: a raw angle of 60 is stored as 120
                        // in the Top values, and the Bottom values, computed as 180 minus that,
                        // return to 60.
                        saw = 180 - saw;
                        // IdentifyStartOrEnd picks slot 1 or 2; a face that reaches both Z
                        // extremes also fills the other slot with the same values. For example, a
                        // bevel of 30 is stored as 30 on top and 150 on the bottom.
                        if (IdentifyStartOrEnd(p1, p2, p3, coordinateFloor) == 1)
                        {
                            EndTopSaw1 = saw;
                            EndTopBevel1 = bevel;
                            EndBottomSaw1 = 180 - saw;
                            EndBottomBevel1 = 180 - bevel;
                            if (fullDepth)
                            {
                                EndTopSaw2 = saw;
                                EndTopBevel2 = bevel;
                                EndBottomSaw2 = 180 - saw;
                                EndBottomBevel2 = 180 - bevel;
                            }
                        }
                        else
                        {
                            EndTopSaw2 = saw;
                            EndTopBevel2 = bevel;
                            EndBottomSaw2 = 180 - saw;
                            EndBottomBevel2 = 180 - bevel;
                            if (fullDepth)
                            {
                                EndTopSaw1 = saw;
                                EndTopBevel1 = bevel;
                                EndBottomSaw1 = 180 - saw;
                                EndBottomBevel1 = 180 - bevel;
                            }
                        }
                    }
                    else
                    {
                        // Classification 2, the only other value GetCoordinateFloor returns, lands
                        // here in the Start group without the saw mirroring.
                        if (IdentifyStartOrEnd(p1, p2, p3, coordinateFloor) == 1)
                        {
                            StartTopSaw1 = saw;
                            StartTopBevel1 = bevel;
                            StartBottomSaw1 = 180 - saw;
                            StartBottomBevel1 = 180 - bevel;
                            if (fullDepth)
                            {
                                StartTopSaw2 = saw;
                                StartTopBevel2 = bevel;
                                StartBottomSaw2 = 180 - saw;
                                StartBottomBevel2 = 180 - bevel;
                            }
                        }
                        else
                        {
                            StartTopSaw2 = saw;
                            StartTopBevel2 = bevel;
                            StartBottomSaw2 = 180 - saw;
                            StartBottomBevel2 = 180 - bevel;
                            if (fullDepth)
                            {
                                StartTopSaw1 = saw;
                                StartTopBevel1 = bevel;
                                StartBottomSaw1 = 180 - saw;
                                StartBottomBevel1 = 180 - bevel;
                            }
                        }
                    }
                }
            }
            partPlane.End();
        }

        /// <summary>
        /// Groups faces that share vertices lying strictly inside the part's X range and decides
        /// which of them go on as cut faces. A face with no such neighbour is kept as it is. A
        /// group of three keeps only the members that have a vertex at the minimum or maximum X. A
        /// pair that cannot grow to three is dropped entirely.
        /// </summary>
        private List<Polygon> GetPolygonsNormalToXAxis(List<Polygon> polygonList, Point mins, Point maxes)
        {
            var temporaryPolys = new List<Polygon>();
            temporaryPolys.AddRange(polygonList);
            var resultingPolygons = new List<Polygon>();
            // Each pass removes at least the seed face from temporaryPolys, so the loop ends, and
            // faces pulled into a group are not seeded again.
            while (temporaryPolys.Count > 0)
            {
                var contiguousPolygons = new List<Polygon>();
                var firstPolygon = temporaryPolys[0];
                contiguousPolygons.Add(firstPolygon);
                temporaryPolys.RemoveAt(0);
                MoveOneContiguousPolygon(ref contiguousPolygons, ref temporaryPolys, mins, maxes);
                if (contiguousPolygons.Count > 1)
                {
                    MoveOneContiguousPolygon(ref contiguousPolygons, ref temporaryPolys, mins, maxes);
                    // A group never exceeds three members, because MoveOneContiguousPolygon runs
                    // at most twice per seed.
                    if (contiguousPolygons.Count == 3)
                    {
                        for (int j = 0; j < contiguousPolygons.Count; j++)
                        {
                            Polygon polyCompare = contiguousPolygons[j];
                            foreach (Point p in polyCompare.Points)
                            {
                                // Compare.EQ applies its tolerance, so a vertex close to an X side
                                // of the box counts as reaching the end; j-- keeps the index on
                                // the next member after the removal.
                                if (Compare.EQ(p.X, mins.X) || Compare.EQ(p.X, maxes.X))
                                {
                                    resultingPolygons.Add(polyCompare);
                                    contiguousPolygons.RemoveAt(j);
                                    j--;
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    resultingPolygons.AddRange(contiguousPolygons);
                }
            }
            return resultingPolygons;
        }

        /// <summary>
        /// Moves at most one face from remaining into the group, namely the first that shares an
        /// interior point with a group member. Stops after one move because remaining has then
        /// been changed.
        /// </summary>
        private void MoveOneContiguousPolygon(ref List<Polygon> contiguousPolygons, ref List<Polygon> remaining, Point mins, Point maxes)
        {
            bool compareResult = false;
            // remaining is scanned in list order, so when several faces touch the group, the
            // earliest one in the list is taken.
            for (int i = 0; i < remaining.Count; i++)
            {
                for (int j = 0; j < contiguousPolygons.Count; j++)
                {
                    bool compare = IsPolygonBounded(contiguousPolygons[j], remaining[i], mins, maxes);
                    if (compare)
                    {
                        contiguousPolygons.Add(remaining[i]);
                        remaining.RemoveAt(i);
                        compareResult = true;
                        break;
                    }
                }
                if (compareResult)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Corners p1 to p4 lie at minimum Z and p5 to p8 at maximum Z. The rectangles are, in
        /// order, the bottom, top, minimum-Y, maximum-Y, minimum-X and maximum-X sides. Each lists
        /// its corners around the rectangle, so its first three points span the side for
        /// GetPlaneFromPolygon.
        /// </summary>
        private List<Polygon> CreateBBoxFloors(Point mins, Point maxes)
        {
            var floors = new List<Polygon>();
            Polygon tempPolygon;

            Point p1 = new Point(mins);
            Point p2 = new Point(mins.X, maxes.Y, mins.Z);
            Point p3 = new Point(maxes.X, maxes.Y, mins.Z);
            Point p4 = new Point(maxes.X, mins.Y, mins.Z);
            Point p5 = new Point(mins.X, mins.Y, maxes.Z);
            Point p6 = new Point(mins.X, maxes.Y, maxes.Z);
            Point p7 = new Point(maxes.X, maxes.Y, maxes.Z);
            Point p8 = new Point(maxes.X, mins.Y, maxes.Z);

            tempPolygon = new Polygon();
            tempPolygon.Points.Add(p1);
            tempPolygon.Points.Add(p2);
            tempPolygon.Points.Add(p3);
            tempPolygon.Points.Add(p4);
            floors.Add(tempPolygon);

            tempPolygon = new Polygon();
            tempPolygon.Points.Add(p5);
            tempPolygon.Points.Add(p6);
            tempPolygon.Points.Add(p7);
            tempPolygon.Points.Add(p8);
            floors.Add(tempPolygon);

            tempPolygon = new Polygon();
            tempPolygon.Points.Add(p1);
            tempPolygon.Points.Add(p4);
            tempPolygon.Points.Add(p8);
            tempPolygon.Points.Add(p5);
            floors.Add(tempPolygon);

            tempPolygon = new Polygon();
            tempPolygon.Points.Add(p2);
            tempPolygon.Points.Add(p3);
            tempPolygon.Points.Add(p7);
            tempPolygon.Points.Add(p6);
            floors.Add(tempPolygon);

            tempPolygon = new Polygon();
            tempPolygon.Points.Add(p1);
            tempPolygon.Points.Add(p2);
            tempPolygon.Points.Add(p6);
            tempPolygon.Points.Add(p5);
            floors.Add(tempPolygon);

            tempPolygon = new Polygon();
            tempPolygon.Points.Add(p4);
            tempPolygon.Points.Add(p3);
            tempPolygon.Points.Add(p7);
            tempPolygon.Points.Add(p8);
            floors.Add(tempPolygon);

            return floors;
        }

        /// <summary>
        /// Only the first loop of each face is read; any further loops of a face are ignored.
        /// </summary>
        private List<Polygon> GetSolidFacePolygons(FaceEnumerator faceEnumerator, List<Polygon> bf)
        {
            var resultList = new List<Polygon>();
            while (faceEnumerator.MoveNext())
            {
                var loopEnumerator = faceEnumerator.Current.GetLoopEnumerator();
                if (loopEnumerator.MoveNext())
                {
                    var vertexEnumerator = loopEnumerator.Current.GetVertexEnumerator();
                    var polyAppend = new Polygon();
                    while (vertexEnumerator.MoveNext())
                    {
                        polyAppend.Points.Add(vertexEnumerator.Current);
                    }
                    // Faces with two or fewer vertices cannot give the plane that the later steps
                    // build from three points, so they are skipped.
                    if (polyAppend.Points.Count <= 2)
                    {
                        continue;
                    }
                    resultList.Add(polyAppend);
                }
            }
            return resultList;
        }

        /// <summary>
        /// Drops two kinds of face: those lying in the plane of a bounding-box side, and those
        /// parallel to the X axis unless Intersect.IntersectAllFaces reports a hit for their plane.
        /// Faces not parallel to X pass whenever they are off the box sides.
        /// </summary>
        private List<Polygon> FilterNormalAndOutsideOfBBoxPolygons(List<Polygon> solidPolygons, List<Polygon> bboxFloors, Part selectedPart)
        {
            var resultingPolys = new List<Polygon>();
            foreach (Polygon polygon in solidPolygons)
            {
                bool sameAsRoof = false;
                var plane0 = GetPlaneFromPolygon(polygon);
                for (int i = 0; i < bboxFloors.Count; i++)
                {
                    var floorPlane = GetPlaneFromPolygon(bboxFloors[i]);
                    // Being parallel is not enough on its own: the first vertex must also lie on
                    // the side's plane, within Compare.ZR's tolerance.
                    if (Parallel.PlaneToPlane(plane0, floorPlane) && Compare.ZR(Distance.PointToPlane(polygon.Points[0] as Point, floorPlane)))
                    {
                        sameAsRoof = true;
                    }
                }
                if (sameAsRoof)
                {
                    continue;
                }
                // A line along X that is parallel to the face plane means the face's normal has no
                // X component.
                if (Parallel.LineToPlane(new Line(new Point(), new Vector(100, 0, 0)), plane0))
                {
                    if (!PlaneCutsSolid(polygon, selectedPart))
                    {
                        continue;
                    }
                }

                resultingPolys.Add(polygon);
            }
            return resultingPolys;
        }

        /// <summary>
        /// The plane passes through the third vertex and is spanned by the directions from it to
        /// the first and second vertices; it is null when there are fewer than three vertices.
        /// </summary>
        private GeometricPlane GetPlaneFromPolygon(Polygon p)
        {
            GeometricPlane g = null;
            if (p.Points.Count > 2)
            {
                var p1 = p.Points[0] as Point;
                var p2 = p.Points[1] as Point;
                var p3 = p.Points[2] as Point;
                var v1 = new Vector(p1 - p3);
                var v2 = new Vector(p2 - p3);
                g = new GeometricPlane(p3, v1, v2);
            }
            return g;
        }

        /// <summary>
        /// Only the first three vertices are used, so the test concerns the face's whole plane
        /// rather than its outline.
        /// </summary>
        private bool PlaneCutsSolid(Polygon polygon, Part selectedPart)
        {
            bool result = false;
            var p1 = polygon.Points[0] as Point;
            var p2 = polygon.Points[1] as Point;
            var p3 = polygon.Points[2] as Point;
            if (Intersect.IntersectAllFaces(selectedPart.GetSolid(), p1, p2, p3).Count > 0)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Walks the faces in list order and merges each one with the next when the two are
        /// coplanar and share a vertex, wrapping from the last face to the first. Example: for
        /// faces A, B and C where only C and A qualify, A and B are added alone, then the joined
        /// C+A is added and the entry for A removed, giving B and C+A.
        /// </summary>
        private List<Polygon> RemoveBoundary(List<Polygon> p)
        {
            var resultList = new List<Polygon>();
            for (int i = 0; i < p.Count; i++)
            {
                int next = (i + 1) % p.Count;
                // A single face has no neighbour to join with.
                bool coplanar = next != i && IsCoplanar(p[next], p[i]);
                if (coplanar && SharesVertex(p[i], p[next]))
                {
                    var joined = new Polygon();
                    joined.Points.AddRange(p[i].Points);
                    joined.Points.AddRange(p[next].Points);
                    RemovePointsOnSameSegment(joined);
                    resultList.Add(joined);
                    // Skips the next face, whose points are now part of the joined polygon.
                    i++;
                    // When the last face joins with the first, the entry created for index 0 is
                    // removed, because that face's points are now inside the joined polygon.
                    if (next == 0)
                    {
                        resultList.RemoveAt(0);
                    }
                }
                else
                {
                    resultList.Add(p[i]);
                }
            }
            return resultList;
        }

        /// <summary>
        /// Removes each point that lies on the straight segment between its neighbours, within
        /// Compare.ZR's tolerance, wrapping around the end. A point equal to its predecessor also
        /// has zero distance and is removed, which clears duplicate vertices from a join when they
        /// are adjacent. Example: (0,0,0), (5,0,0), (10,0,0), (10,10,0) loses (5,0,0) at i = 0.
        /// </summary>
        private void RemovePointsOnSameSegment(Polygon p)
        {
            for (int i = 0; i < p.Points.Count; i++)
            {
                int nextOne = (i + 1) % p.Points.Count;
                int checkNext = (i + 2) % p.Points.Count;
                Point p1 = p.Points[i] as Point;
                Point p2 = p.Points[nextOne] as Point;
                Point p3 = p.Points[checkNext] as Point;
                var l1 = new LineSegment(p1, p3);
                if (Compare.ZR(Distance.PointToLineSegment(p2, l1)))
                {
                    // The list shrinks, and the modulo indices of later passes use the new count;
                    // the point that moves into position i + 1 is not tested against point i
                    // again.
                    p.Points.RemoveAt(nextOne);
                }
            }
        }

        /// <summary>
        /// True when the two polygons share at least one exact vertex.
        /// </summary>
        private bool SharesVertex(Polygon p1, Polygon p2)
        {
            bool result = false;
            foreach (Point p in p2.Points)
            {
                if (p1.Points.Contains(p))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// True only when p2 shares at least one vertex with p1, as found by Points.Contains, and
        /// every shared vertex checked lies strictly between mins.X and maxes.X. The first shared
        /// vertex at or beyond either end stops the loop with false, so faces that meet only at the
        /// part's X ends are not joined.
        /// </summary>
        private bool IsPolygonBounded(Polygon p1, Polygon p2, Point mins, Point maxes)
        {
            bool result = false;
            foreach (Point p in p2.Points)
            {
                if (p1.Points.Contains(p))
                {
                    result = Compare.GT(p.X, mins.X) && Compare.LT(p.X, maxes.X);
                    if (!result)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Moves the work plane onto p2 and checks that every vertex of p1 lies within one unit of
        /// that plane's Z = 0. Both polygons are registered, so their points are expressed in that
        /// plane during the test and turned back by End.
        /// </summary>
        private bool IsCoplanar(Polygon p1, Polygon p2)
        {
            bool result = true;
            SetPlane plane = new SetPlane(new Model());
            plane.Add(new Polygon[] { p1, p2 });
            plane.Begin(GetPlane(Geo.ConvertPolygon(p2)));
            foreach (Point p in p1.Points)
            {
                if (Compare.GT(Math.Abs(p.Z), 1))
                {
                    result = false;
                    break;
                }
            }
            plane.End();
            return result;
        }

        /// <summary>
        /// The coordinate system has its origin at the second point, its X axis toward the first
        /// and its Y axis toward the third; null is returned for fewer than three points.
        /// </summary>
        private CoordinateSystem GetPlane(List<Point> points)
        {
            CoordinateSystem cs = null;
            if (points.Count > 2)
            {
                var a = points[1];
                var x = new Vector(points[0] - points[1]);
                var y = new Vector(points[2] - points[1]);
                cs = new CoordinateSystem(a, x, y);
            }
            return cs;
        }

        /// <summary>
        /// Builds the plane through p1, p2 and p3 and turns its normal toward +X for floor 1 and
        /// toward -X for floor 2. It returns 2 when the normal then points down in Z, and 1
        /// otherwise. A normal whose X is within tolerance of zero is not turned, and any other
        /// foundSide keeps the normal as computed.
        /// </summary>
        private int IdentifyStartOrEnd(Point p1, Point p2, Point p3, int foundSide)
        {
            int result = 1;
            var v1 = new Vector(p2 - p1);
            var v2 = new Vector(p3 - p1);
            var xlPlane = new GeometricPlane(p1, v1, v2);

            switch (foundSide)
            {
                case TopWeb:
                    if (Compare.LT(xlPlane.Normal.X, 0))
                    {
                        xlPlane.Normal *= -1;
                    }
                    break;
                case BottomWeb:
                    if (Compare.GT(xlPlane.Normal.X, 0))
                    {
                        xlPlane.Normal *= -1;
                    }
                    break;
            }
            if (Compare.LT(xlPlane.Normal.Z, 0))
            {
                result = 2;
            }
            return result;
        }

        /// <summary>
        /// Returns the angle between the vectors in degrees over a full 360: the 0 to 180 result of
        /// GetAngleBetween is replaced by 360 minus it when the normalized cross product points
        /// toward +Y. Example: 30 degrees with a +Y cross product gives 330.
        /// </summary>
        private double AngleBetweenVectorsXY(Vector vectorStart, Vector vectorEnd)
        {
            double angle = RadiansToDegrees(vectorStart.GetAngleBetween(vectorEnd));
            if (Compare.GT(vectorStart.GetNormal().Cross(vectorEnd.GetNormal()).GetNormal().Y, 0))
            {
                angle = 360 - angle;
            }
            return angle;
        }

        private double RadiansToDegrees(double angle)
        {
            return angle * Constants.RAD_TO_DEG;
        }

        /// <summary>
        /// Tests the part's edges along Z and along Y that start at its minimum corner. It returns
        /// TopFlange (2) when either edge crosses or touches the current face plane, and
        /// BottomFlange (1) otherwise. It must be called while the face's coordinate system is the
        /// current work plane.
        /// </summary>
        private int GetCoordinateFloor(Part part)
        {
            // The XY plane of the current work plane is the face itself, because the caller began
            // the face's coordinate system.
            var xyPlane = new GeometricPlane(new Point(), new Vector(100, 0, 0), new Vector(0, 100, 0));
            var partPlane = new SetPlane(new Model());
            partPlane.Begin(part.GetCoordinateSystem());
            // Read while partPlane is active, so these extremes are in part coordinates.
            var minimumPoint = part.GetSolid().MinimumPoint;
            var maximumPoint = part.GetSolid().MaximumPoint;
            var zEdge = new LineSegment(new Point(minimumPoint), new Point(minimumPoint.X, minimumPoint.Y, maximumPoint.Z));
            var yEdge = new LineSegment(new Point(minimumPoint), new Point(minimumPoint.X, maximumPoint.Y, minimumPoint.Z));
            // The corner lines are defined in part coordinates and then mapped back to the current
            // work plane when partPlane ends, so the tests below are made in the face's plane.
            partPlane.Add(new Point[]{ zEdge.Point1, zEdge.Point2, yEdge.Point1, yEdge.Point2 });
            partPlane.End();

            int result = BottomFlange;
            // An endpoint whose Z is within tolerance of zero also counts, so an edge that ends on
            // the face gives TopFlange as well.
            if (Intersection.LineSegmentToPlane(yEdge, xyPlane) != null ||
                Intersection.LineSegmentToPlane(zEdge, xyPlane) != null ||
                Compare.ZR(zEdge.Point1.Z) || Compare.ZR(zEdge.Point2.Z) || Compare.ZR(yEdge.Point1.Z) || Compare.ZR(yEdge.Point2.Z))
            {
                result = TopFlange;
            }
            return result;
        }

        /// <summary>
        /// True when the polygon has a vertex at the maximum Z and one at the minimum Z, each
        /// within Compare.EQ's tolerance; the polygon's points must be in the same coordinates as
        /// maximum and minimum.
        /// </summary>
        private bool SpansFullDepth(Polygon polygon, Point maximum, Point minimum)
        {
            bool fullDepth = false;
            bool reachesMaximumZ = false;
            bool reachesMinimumZ = false;
            foreach (Point p in polygon.Points)
            {
                if (Compare.EQ(p.Z, maximum.Z))
                {
                    reachesMaximumZ = true;
                }
                if (Compare.EQ(p.Z, minimum.Z))
                {
                    reachesMinimumZ = true;
                }
            }

            if (reachesMaximumZ && reachesMinimumZ)
            {
                fullDepth = true;
            }
            return fullDepth;
        }
    }
}
