/*
 * Flattens Tekla reinforcement bars into straight line segments, each as long as the developed
 * length of the bar it stands for. RebarAuto sends each input by type. Single bars become one
 * segment. Group bars are unfolded one at a time, each anchored at its segment nearest an already
 * unfolded bar. A mesh unfolds its bent bars side by side and lays its two-point bars across them
 * at spacings taken from the mesh distance lists. Shared helpers measure rounded path length, the
 * developed length before a chosen segment and the longest segment, and SetPlane instances are
 * always filled, begun and ended around the coordinate work.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace pelnovel
{
    /// <summary>
    /// Contains functions for unfolding Reinforcement and creating a layout from the unfolded reinforcement.
    /// </summary>
    public static class Unfold
    {
        /// <summary>
        /// Unfolds the reinforcement bars.
        /// </summary>
        /// <param name="reinforcements">List of Reinforcement objects.</param>
        /// <param name="unfoldByLongest">if set to <c>true</c>, unfolds the rebars starting from the longest geometry.</param>
        /// <param name="model">Tekla model to use.</param>
        /// <returns>Returns a List of LineSegments that represent the unfolded reinforcements.</returns>
        public static List<LineSegment> RebarAuto(List<Reinforcement> reinforcements, bool unfoldByLongest, Model model)
        {
            // preventive typecast in order to try to optimize things.
            if (reinforcements.First() is RebarGroup)
            {
                // An empty input list makes First throw before this point. If any item is not a
                // RebarGroup, or group unfolding throws, the catch lets control fall through to
                // the per-item switch below. That switch also unfolds each group on its own, with
                // no anchoring across groups.
                try
                {
                    var list = new List<RebarGroup>();
                    // The explicit loop type casts every element, so a mixed list throws
                    // InvalidCastException here before any unfolding starts.
                    foreach (RebarGroup rebarGroup in reinforcements)
                        list.Add(rebarGroup);
                    // All groups go into one call so bars of later groups can be anchored to bars
                    // already unfolded from earlier groups. The unfoldByLongest flag is not used
                    // on this path.
                    return RebarGroupList(list, model);
                }
                catch { }
            }

            var retVals = new List<LineSegment>();
            foreach (Reinforcement reinforcement in reinforcements)
            {
                // Type patterns are tested in order. A reinforcement matching none of the three
                // cases adds nothing to the result.
                switch (reinforcement)
                {
                    case RebarMesh rebarMesh:
                        retVals.AddRange(RebarMesh(rebarMesh, unfoldByLongest, model));
                        continue;
                    case SingleRebar singleRebar:
                        retVals.AddRange(RebarSingle(singleRebar, unfoldByLongest, model));
                        continue;
                    case RebarGroup rebarGroup:
                        retVals.AddRange(RebarGroup(rebarGroup, model));
                        continue;
                }
            }

            return retVals;
        }

        /// <summary>
        /// Unfolds the rebars of a RebarGroup. 
        /// HOX! Only works with group where rebars are all flat rebars (e.g. one-way bend)!
        /// </summary>
        /// <param name="rebarGroup">RebarGroup</param>
        /// <param name="model">Tekla model to use.</param>
        /// <returns>Returns a List of LineSegments that represent the unfolded reinforcements.</returns>
        public static List<LineSegment> RebarGroup(RebarGroup rebarGroup, Model model)
        {
            // Wrapping the group in a one-element list reuses the multi-group logic, so bars are
            // anchored only to other bars of this group.
            return RebarGroupList((new List<RebarGroup> {rebarGroup}), model);
        }

        /// <summary>
        /// Unfolds RebarGroup of RebarGroups.
        /// HOX! Only works with group where rebars are all flat rebars (e.g. one-way bend)!
        /// </summary>
        /// <param name="rebarGroupList">List of RebarGroups.</param>
        /// <param name="model">Tekla model to use.</param>
        /// <returns>Returns a List of LineSegments that represent the unfolded reinforcements.</returns>
        public static List<LineSegment> RebarGroupList(List<RebarGroup> rebarGroupList, Model model)
        {
            var retVals = new List<LineSegment>();

            foreach (RebarGroup reinforcement in rebarGroupList)
            {
                var rebarGeometries = reinforcement.GetRebarGeometries(true);
                for (var j = 0; j < rebarGeometries.Count; j++)
                {
                    // Start with the first bar of the first group.
                    if (retVals.Count == 0)
                    {
                        // Only the first iteration of the first group gets here. It unfolds that
                        // group's first bar from its longest segment, and that segment becomes the
                        // reference for the order test below.
                        retVals.Add(RebarGeometry((RebarGeometry)rebarGroupList[0].GetRebarGeometries(true)[0], model, true));
                        continue;
                    }

                    var points = ((RebarGeometry) rebarGeometries[j]).Shape.Points;

                    // insertPoint keeps the end index (k + 1) of the chosen segment. This is the
                    // same convention RebarGeometry and GetEdgeBendLength use, where segment n
                    // runs from point n-1 to point n.
                    var distance = double.MaxValue;
                    var insertPoint = -1;
                    // Find the closest line segment to the previous bar.
                    for (var k = 0; k < points.Count - 1; k++)
                    {
                        var mPoint1 = (Point)points[k];
                        var mPoint2 = (Point)points[k + 1];

                        // A segment is taken only if it is strictly nearer to the last unfolded
                        // segment than the best so far. It must also pass IsOrderCorrect against
                        // the first unfolded segment, meaning both its ends are equally far from
                        // that segment. For example, ends at 50 and 50 pass, while 50 and 80 are
                        // skipped.
                        var mDistance = Geo.GetDistanceBetweenTwoLineSegments3D(mPoint1, mPoint2,
                            retVals[retVals.Count - 1].Point1, retVals[retVals.Count - 1].Point2, false);
                        if (mDistance >= distance ||
                            !IsOrderCorrect(mPoint1, mPoint2, retVals[0].Point1, retVals[0].Point2)) continue;

                        distance = mDistance;
                        insertPoint = k + 1;
                    }

                    // No suitable segment found, compare against all unfolded bars.
                    if (insertPoint == -1)
                    {
                        // distance is still double.MaxValue here, because it only changes together
                        // with insertPoint. This pass drops the order test and keeps the smallest
                        // distance to any unfolded segment.
                        for (var k = 0; k < points.Count - 1; k++)
                        {
                            foreach (LineSegment lineSegment in retVals)
                            {
                                var mDistance = Geo.GetDistanceBetweenTwoLineSegments3D((Point)points[k],
                                    (Point)points[k + 1], lineSegment.Point1, lineSegment.Point2, false);

                                if (mDistance >= distance) continue;

                                distance = mDistance;
                                insertPoint = k + 1;
                            }
                        }
                    }

                    // The bar is unfolded with the chosen segment as its anchor instead of its
                    // longest one. This keeps neighbouring unfolded bars aligned on the segment
                    // where they sit closest.
                    if (insertPoint != -1)
                    {
                        retVals.Add(RebarGeometry((RebarGeometry)rebarGeometries[j], model, false, insertPoint));
                        continue;
                    }

                    // All else fails, unfold from the longest segment.
                    retVals.Add(RebarGeometry((RebarGeometry)rebarGeometries[j], model, true));
                }
            }

            return retVals;
        }

        /// <summary>
        /// Unfolds RebarMesh.
        /// </summary>
        /// <param name="rebarMesh">RebarMesh</param>
        /// <param name="unfoldByLongest">if set to <c>true</c> unfolds the rebars starting from the longest geometry</param>
        /// <param name="model">Tekla model to use.</param>
        /// <returns>Returns a List of LineSegments that represent the unfolded reinforcements.</returns>
        public static List<LineSegment> RebarMesh(RebarMesh rebarMesh, bool unfoldByLongest, Model model)
        {
            // Stores line segments and geometry index.
            var lines = new List<object[]>();

            // The first two entries of the unrounded geometry list serve as the longitudinal and
            // cross reference bars. They are used only to define the plane of planeCross.
            var longitudinal = (RebarGeometry)rebarMesh.GetRebarGeometries(false)[0];
            var cross = (RebarGeometry)rebarMesh.GetRebarGeometries(false)[1];
            
            // Calculate the closest intersection between the unfolded bars and polygon.
            var ixIndex = 1;
            double offset = 0;
            var ixMinDistance = double.MaxValue;
            double ix1Distance = 0, ix2Distance = 0;
            // leftSpace becomes the negative start X of every straight bar in its own plane, so
            // each such bar begins that far before its reference point.
            var leftSpace = rebarMesh.LeftOverhangCross;

            var geometryList = rebarMesh.GetRebarGeometries(true);

            var flatRebars = new List<int>();
            var curvedRebars = new List<int>();
            var geometryBendingRadiuses = new List<ArrayList>();
            var geometryDiameters = new List<double>();
            // Geometries with exactly two points count as flat and all others as curved. The
            // vertex, radius and diameter lists are indexed by geometry index, so both index lists
            // can address them.
            var flatShapeVertices = FormDataStructures(geometryList, ref curvedRebars, ref flatRebars,
                ref geometryBendingRadiuses, ref geometryDiameters);

            // A mesh with fewer than two bent bars gives no segments at all.
            if (curvedRebars.Count < 2)
            {
                return new List<LineSegment>();
            }

            var firstGeometry = (RebarGeometry)geometryList[0];
            var plane = new SetPlane(model);
            var points = new List<Point>();

            for (var i = 0; i < firstGeometry.Shape.Points.Count; i++)
                points.Add((Point)firstGeometry.Shape.Points[i]);

            plane.Add(points);
            // RoundPath2D is called while the plane is begun, and its rounded points replace the
            // raw ones before End. The result is the first bent bar with its corners replaced by
            // arcs.
            plane.Begin(Geo.GetCoordinateSystemFromPolygon(points));
            var curvedPoints = Geo.RoundPath2D(points, firstGeometry.BendingRadiuses, firstGeometry.Diameter);
            plane.RemoveAllPoints();
            plane.Add(curvedPoints);
            plane.End();

            // Every bent bar in the mesh is unfolded with this one length, taken from the first
            // geometry's rounded path.
            var rebarLength = RebarLength(curvedPoints);

            // This is the centre distance at which a flat bar and a bent bar touch. For example,
            // diameters of 8 and 10 give 4 + 5 = 9. It is the minimum distance Distance accepts.
            var spaceDistance = (geometryDiameters[flatRebars[0]] / 2) + (geometryDiameters[curvedRebars[0]] / 2);

            // Distance returns the length along the rounded first bar up to its point nearest the
            // first flat bar, and the same for the last flat bar below. It also returns a gap
            // value through ix1Distance and ix2Distance.
            var distanceTemp1Max = Distance(curvedPoints.ToArray(), flatShapeVertices[flatRebars[0]][0],
                flatShapeVertices[flatRebars[0]][1], out ix1Distance, spaceDistance);
            var distanceTemp2Max = Distance(curvedPoints.ToArray(),
                flatShapeVertices[flatRebars[flatRebars.Count - 1]][0],
                flatShapeVertices[flatRebars[flatRebars.Count - 1]][1], out ix2Distance, spaceDistance);

            // The shorter of the two path lengths is where the first flat bar is placed along the
            // unfolded bent bar.
            var distance = Math.Min(distanceTemp1Max, distanceTemp2Max);
            // Each gap is raised to at least spaceDistance, and then the one with the smaller
            // magnitude is kept as the Z offset of the flat bars. For example, gaps 6 and 12 with
            // spaceDistance 9 become 9 and 12, giving 9.
            ixMinDistance = MinDistance(Math.Max(ix1Distance, spaceDistance), Math.Max(ix2Distance, spaceDistance));

            // When cross bars lie above, the flat bars are moved to the other side of the bent
            // bars by flipping the offset sign.
            if (rebarMesh.CrossBarLocation == Tekla.Structures.Model.RebarMesh.RebarMeshCrossBarLocationEnum.LOCATION_TYPE_ABOVE)
                ixMinDistance *= -1;

            var planeCross = new SetPlane(model);
            var planeSingle = new SetPlane(model);

            planeCross.Add(cross.Shape.Points);
            // planeCross is defined by the first longitudinal segment and the first cross point.
            // Every unfolded segment below is added to it, so its End acts on the whole mesh
            // result.
            planeCross.Begin((Point) longitudinal.Shape.Points[0], (Point) longitudinal.Shape.Points[1],
                (Point) cross.Shape.Points[0]);

            geometryList = rebarMesh.GetRebarGeometries(true);
            Point longP1 = (Point) ((RebarGeometry) geometryList[0]).Shape.Points[0];
            Point longP2 = (Point) ((RebarGeometry) geometryList[0]).Shape.Points[1];
            // With index 1 GetEdgeBendLength returns 0, because its loop and final bend block both
            // need selectedIndex of at least 2. No bent length lies before the first segment.
            var bendLength = GetEdgeBendLength((RebarGeometry) geometryList[0], 1);


            if (unfoldByLongest)
            {
                // The anchor becomes the longest segment of the first geometry. planeSingle is
                // begun only in this branch, from that segment and the matching point of the
                // second geometry, and is ended only under the same flag.
                ixIndex = LongestPointOfPolyline(((RebarGeometry) geometryList[0]).Shape);
                longP1 = (Point) ((RebarGeometry) geometryList[0]).Shape.Points[ixIndex - 1];
                longP2 = (Point) ((RebarGeometry) geometryList[0]).Shape.Points[ixIndex];
                bendLength = GetEdgeBendLength((RebarGeometry) geometryList[0], ixIndex);

                planeSingle.Begin(longP1, longP2, (Point) ((RebarGeometry) geometryList[1]).Shape.Points[ixIndex - 1]);
                geometryList = rebarMesh.GetRebarGeometries(true);
            }

            // Both are cleared so the first unfolded bent bar below becomes the reference line for
            // placing the flat bars.
            longP1 = null;
            longP2 = null;

            foreach (int i in curvedRebars)
            {
                var line = new LineSegment();
                // Each bent bar starts at its anchor point moved back by bendLength in X and runs
                // rebarLength forward. For example, anchor X 1000, bendLength 300 and rebarLength
                // 2000 give X 700 to 2700.
                line.Point1 = (Point) ((RebarGeometry) geometryList[i]).Shape.Points[ixIndex - 1];
                line.Point1.X -= bendLength;
                line.Point2 = new Point(line.Point1.X + rebarLength, line.Point1.Y, line.Point1.Z);

                if (longP1 == null)
                {
                    longP1 = line.Point1;
                    longP2 = line.Point2;
                }

                if (unfoldByLongest)
                    planeSingle.Add(new[] { line.Point1, line.Point2 });
                else
                {
                    // Without the longest-segment plane, the unfolded bent bars are laid at Z 0.
                    line.Point1.Z = 0;
                    line.Point2.Z = 0;
                }

                planeCross.Add(new[] { line.Point1, line.Point2 });
                // The geometry index is kept with each line so the final list can be sorted by it.
                lines.Add(new object[] { line, i });
            }

            var crossRebarDistancesIndex = 0;
            var distancesCalculated = rebarMesh.CrossDistances.Count - 1;
            var distances = rebarMesh.CrossDistances;
            var crossRebarDistances = new List<double>();
            // reverse starts true when CrossDistances and LongitudinalDistances have different
            // lengths. In that case the comparison loops below are skipped, and the check further
            // down settles it.
            var reverse = distancesCalculated != rebarMesh.LongitudinalDistances.Count - 1;

            // These are the measured spacings between start points of consecutive unfolded bent
            // bars.
            for (var i = 0; i < lines.Count - 1 && !reverse; i++)
            {
                var p1 = ((LineSegment) lines[i][0]).Point1;
                var p2 = ((LineSegment) lines[i + 1][0]).Point1;
                crossRebarDistances.Add(Geo.GetDistanceBeetveenTwoPoints3D(p1, p2));
            }

            // If any measured spacing differs from the matching CrossDistances entry, the bent
            // bars are not spaced by cross distances.
            for (var i = 0; i < crossRebarDistances.Count && !reverse && i < distancesCalculated; i++)
            {
                if (!Compare.EQ(crossRebarDistances[i], (double) rebarMesh.CrossDistances[i]))
                    reverse = true;
            }

            // With unequal list lengths the choice rests on bar count, since n spacings give n + 1
            // bars. For example, 4 longitudinal distances and 5 bent bars set reverse to true, so
            // the flat bars use CrossDistances.
            if (distancesCalculated != rebarMesh.LongitudinalDistances.Count - 1)
                reverse = rebarMesh.LongitudinalDistances.Count + 1 == lines.Count;

            // When not reversed, the bent bars match the cross spacings, so the flat bars step by
            // the longitudinal distances.
            if (!reverse)
            {
                distancesCalculated = rebarMesh.LongitudinalDistances.Count - 1;
                distances = rebarMesh.LongitudinalDistances;
            }

            foreach (int i in flatRebars)
            {
                var s1 = (Point) ((RebarGeometry) geometryList[i]).Shape.Points[0];
                var s2 = (Point) ((RebarGeometry) geometryList[i]).Shape.Points[1];
                // The flat bar's line is intersected with the reference unfolded line. diff is the
                // X offset from the reference start to the flat bar's point nearest that
                // intersection.
                var intersect = Intersect.IntersectionPointBetweenTwoLinesegments3D(s1, s2, longP1, longP2, true);
                var diff = ClosestPoint(s1, s2, intersect).X - longP1.X;

                var line = new LineSegment();
                // This provisional line sets the flat bar at the running offset past distance, at
                // height ixMinDistance. It is used only to find the closest points that define
                // setPlane2.
                line.Point1.X = (s1.X - diff) + offset + distance;
                line.Point2.X = (s2.X - diff) + offset + distance;
                line.Point1.Z = ixMinDistance;
                line.Point2.Z = ixMinDistance;
                line.Point1.Y = s1.Y;
                line.Point2.Y = s2.Y;
                var dist = Geo.GetDistanceBeetveenTwoPoints3D(s1, s2);

                var closestPoints = Geo.GetClosestPointsBetweenTwoLineSegments3D(line.Point1, line.Point2, longP1, longP2,
                    false);
                var setPlane2 = new SetPlane(model);
                line.Point2.Y += 1;
                setPlane2.Begin(closestPoints[0], line.Point2, closestPoints[1]);

                // In setPlane2 the bar runs along local X from -leftSpace for its real length
                // dist. These same point objects are passed to End and then become the line.
                var newPoint1 = new Point(-leftSpace, 0.0, 0.0);
                var newPoint2 = new Point(dist + newPoint1.X, 0.0, 0.0);
                setPlane2.Add(new[] { newPoint1, newPoint2 });
                setPlane2.End();

                line.Point1 = newPoint1;
                line.Point2 = newPoint2;

                // After each flat bar the offset grows by the next spacing. Index clamps to the
                // last entry, so with 3 spacings the fifth bar still uses entry 2.
                offset += (double) distances[Index(0, distancesCalculated, crossRebarDistancesIndex++)];

                if (unfoldByLongest)
                    planeSingle.Add(new[] { line.Point1, line.Point2 });

                planeCross.Add(new[] { line.Point1, line.Point2 });
                lines.Add(new object[] { line, i });
            }

            // planeSingle is ended before planeCross, in the reverse of the order in which the two
            // were begun.
            if (unfoldByLongest)
                planeSingle.End();


            planeCross.End();
            // Sorting by geometry index descending interleaves bent and flat bars in reverse
            // geometry order.
            lines = lines.OrderByDescending(item => (int)item[1]).ToList();
            return lines.Select(a => (LineSegment) a[0]).ToList();
        }

        /// <summary>
        /// Host for rebars. Unfolds the reinforcement.
        /// </summary>
        /// <param name="rebarSingle">SingleRebar</param>
        /// <param name="unfoldByLongest">if set to <c>true</c> unfolds the rebars starting from the longest geometry</param>
        /// <param name="model">Tekla model to use.</param>
        /// <returns>Returns a List of LineSegments that represent the unfolded reinforcements.</returns>
        public static List<LineSegment> RebarSingle(SingleRebar rebarSingle, bool unfoldByLongest, Model model)
        {
            return new List<LineSegment> {
                RebarGeometry((RebarGeometry)rebarSingle.GetRebarGeometries(true)[0], model, unfoldByLongest)
            };
        }

        #region UnfoldingPrivateHelpers

        // Return the one of the two values with the smaller absolute value.
        private static double MinDistance(double x, double y)
        {
            // Ties, and cases where Compare.LT does not hold, return y.
            if (Compare.LT(Math.Abs(x), Math.Abs(y)))
                return x;
            else
                return y;
        }

        // Save some frequently needed data structures
        private static List<Point[]> FormDataStructures(ArrayList geometryList, ref List<int> curvedRebars, ref List<int> flatRebars, ref List<ArrayList> geometryBendingRadiuses, ref List<double> geometryDiameters)
        {
            // index follows geometryList, so every geometry gets exactly one vertex array, two
            // points for flat bars and all points otherwise.
            var flatShapeVertices = new List<Point[]>();
            var index = 0;

            foreach (RebarGeometry geometry in geometryList)
            {
                geometryBendingRadiuses.Add(geometry.BendingRadiuses);
                geometryDiameters.Add(geometry.Diameter);

                if (geometry.Shape.Points.Count != 2)
                {
                    curvedRebars.Add(index);
                    var points = new List<Point>();
                    foreach (Point geometryPoint in geometry.Shape.Points)
                        points.Add(geometryPoint);
                    flatShapeVertices.Add(points.ToArray());
                }
                else
                {
                    flatRebars.Add(index);
                    flatShapeVertices.Add(
                        new[] {(Point) geometry.Shape.Points[0], (Point) geometry.Shape.Points[1]});
                }

                index++;
            }

            return flatShapeVertices;
        }


        // Calculate the length along the path up to the segment closest to the given edge.
        private static double Distance(Point[] path, Point coordinateA, Point coordinateB, out double distancePrev,
            double min = 0)
        {
            // If no segment qualifies, point stays 0 and the first path segment is used.
            var point = 0;
            double minDistance = double.MaxValue;

            for (var i = 0; i < path.Length - 1; i++)
            {
                var segment = new LineSegment();
                var edge = new LineSegment();

                segment.Point1 = path[i];
                segment.Point2 = path[i + 1];

                edge.Point1 = coordinateA;
                edge.Point2 = coordinateB;

                var distanceTemp =
                    Geo.GetDistanceBetweenTwoLineSegments3D(edge.Point1, edge.Point2, segment.Point1, segment.Point2,
                        true);

                // Segments nearer than min are skipped, so a flat bar is not matched to a segment
                // closer than touching distance.
                if (!Compare.LT(distanceTemp, minDistance) || !Compare.GE(distanceTemp, min)) continue;

                point = i;
                minDistance = distanceTemp;
            }

            var intersect = Intersect.IntersectionPointBetweenTwoLinesegments3D(path[point], path[point + 1],
                coordinateA, coordinateB, true);
            var closest = ClosestPoint(path[point], path[point + 1], intersect);
            // The gap is twice the distance from the intersection point to its projection on the
            // chosen segment's line.
            distancePrev = Geo.GetDistanceBeetveenTwoPoints3D(intersect, closest) * 2;

            double length = 0;

            // The full lengths of the segments before the chosen one are summed, then the part up
            // to the projection is added. For example, segments 100 and 200 and 40 into the third
            // give 340.
            var j = 0;
            while (j < point)
            {
                length += Geo.GetDistanceBeetveenTwoPoints3D(path[j], path[j + 1]);
                j++;
            }

            length += Geo.GetDistanceBeetveenTwoPoints3D(path[point], closest);

            return length;
        }

        // Get the developed length of the rebar up to the selected segment.
        private static double GetEdgeBendLength(RebarGeometry geometry, int selectedIndex)
        {
            // The result is the centreline length before segment selectedIndex, with each corner
            // counted as an arc instead of two straight legs.
            var arrayList = geometry.BendingRadiuses;
            var diameter = geometry.Diameter;
            double length = 0;

            var i = 0;
            while (i < selectedIndex - 1)
            {
                var pointA = (Point) geometry.Shape.Points[i];
                var pointB = (Point) geometry.Shape.Points[i + 1];

                length += Geo.GetDistanceBeetveenTwoPoints3D(pointA, pointB);

                // A bend at the start of this segment removes its tangent length r/tan(θ/2) and
                // adds half its arc, r(π/2 − θ/2). Each bend is visited from both neighbouring
                // segments, so the two halves together give the full arc.
                if (i != 0)
                {
                    var pointPrev = (Point) geometry.Shape.Points[i - 1];

                    // Bend radii are read at corner index minus one and clamped to the list.
                    // Adding half the diameter turns them into centreline radii.
                    var radius = (double) arrayList[Index(0, arrayList.Count - 1, i - 1)] + (diameter / 2);
                    var angle = Geo.VectorAngle(pointA, pointPrev, pointA, pointB);
                    length -= radius / Math.Tan(angle / 2);
                    length += (2 * Math.PI * radius) * (((Math.PI / 2) - (angle / 2)) / (2 * Math.PI));
                }

                if (i + 2 < geometry.Shape.Points.Count)
                {
                    var pointNext = (Point) geometry.Shape.Points[i + 2];

                    var radius = (double) arrayList[Index(0, arrayList.Count - 1, i)] + (diameter / 2);
                    var angle = Geo.VectorAngle(pointB, pointA, pointB, pointNext);
                    length -= radius / Math.Tan(angle / 2);
                    length += (2 * Math.PI * radius) * (((Math.PI / 2) - (angle / 2)) / (2 * Math.PI));
                }

                i++;
            }

            // The loop counts only the first half of the bend just before the selected segment, so
            // its second half is added here. For example, one 1000 leg and a 90° bend with
            // centreline radius 50 give 1000 − 2·50 + 2·39.27 ≈ 978.5.
            if (selectedIndex - 1 > 0)
            {
                var radius = (double) arrayList[Index(0, arrayList.Count - 1, selectedIndex - 2)] + (diameter / 2);
                var angle = Geo.VectorAngle((Point) geometry.Shape.Points[selectedIndex - 1],
                    (Point) geometry.Shape.Points[selectedIndex - 2],
                    (Point) geometry.Shape.Points[selectedIndex - 1],
                    (Point) geometry.Shape.Points[selectedIndex]);
                length -= radius / Math.Tan(angle / 2);
                length += (2 * Math.PI * radius) * (((Math.PI / 2) - (angle / 2)) / (2 * Math.PI));
            }

            return length;
        }

        // Returns the end index of the longest segment of a path.
        private static int LongestPointOfPolyline(PolyLine path)
        {
            // The result is the end index of the longest segment, and the first one wins on equal
            // lengths. A path with fewer than two points returns 1.
            var index = 1;
            double distance = double.MinValue;
            int i = 1;

            while (i < path.Points.Count)
            {
                var p1 = (Point) path.Points[i - 1];
                var p2 = (Point) path.Points[i];
                var lineDistance = Geo.GetDistanceBeetveenTwoPoints3D(p1, p2);

                if (lineDistance <= distance)
                {
                    i++;
                    continue;
                }

                distance = lineDistance;
                index = i;
                i++;
            }

            return index;
        }

        // Get the combined length of multiple points.
        private static double RebarLength(List<Point> points)
        {
            // Fewer than two points give 0.
            double length = 0;
            for (var counter = 0; counter < points.Count - 1; counter++)
                length += Geo.GetDistanceBeetveenTwoPoints3D(points[counter], points[counter + 1]);

            return length;
        }

        // Compare point order.
        private static bool IsOrderCorrect(Point P1, Point P2, Point P3, Point P4)
        {
            // Each endpoint of the first segment is projected onto the second segment. The result
            // is true when both endpoints are equally far from it, within Compare's tolerance.
            var p1Point = Geo.GetClosestPointBetweenPointAndLineSegment3D(P1, P3, P4, true);
            var p2Point = Geo.GetClosestPointBetweenPointAndLineSegment3D(P2, P3, P4, true);

            var dist1 = Geo.GetDistanceBeetveenTwoPoints3D(p1Point, P1);
            var dist2 = Geo.GetDistanceBeetveenTwoPoints3D(p2Point, P2);
            return Compare.EQ(dist1, dist2);
        }

        // Order two polylines
        private static bool PolyLinesAreOrdered(Point a1, Point a2, Point b1, Point b2)
        {
            // The result is true when both ends of one segment project onto the same point of the
            // other segment, in either direction.
            var p1Point = Geo.GetClosestPointBetweenPointAndLineSegment3D(a1, b1, b2, true);
            var p2Point = Geo.GetClosestPointBetweenPointAndLineSegment3D(a2, b1, b2, true);

            var segmentPoint1 = Geo.GetClosestPointBetweenPointAndLineSegment3D(b1, a1, a2, true);
            var segmentPoint2 = Geo.GetClosestPointBetweenPointAndLineSegment3D(b2, a1, a2, true);

            return Geo.CompareTwoPoints3D(p1Point, p2Point) || Geo.CompareTwoPoints3D(segmentPoint1, segmentPoint2);
        }

        // Returns an int within the collection.
        private static int Index(int min, int max, int value)
        {
            // Clamps value into min..max. For example, Index(0, 3, 5) is 3 and Index(0, 3, -1) is
            // 0.
            if (value >= min)
                return (value <= max) ? value : max;
            else
                return min;
        }

        /// <summary>
        /// Projects B onto the unbounded line through A1 and A2, so the result can lie beyond
        /// either endpoint.
        /// </summary>
        private static Point ClosestPoint(Point A1, Point A2, Point B)
        {
            var segment = new Vector(B - A1);
            var dir = new Vector(A2 - A1);
            var closest = A1 + new Vector(Vector.Dot(segment, dir) / Vector.Dot(dir, dir) * dir);
            return closest;
        }

        /// <summary>
        /// Bars with fewer than three points are returned as their first two points without
        /// unfolding.
        /// </summary>
        private static LineSegment RebarGeometry(RebarGeometry geometry, Model model, bool longest, int index = 1)
        {
            var pointCount = geometry.Shape.Points.Count;
            if (pointCount < 3)
                return new LineSegment((Point) geometry.Shape.Points[0], (Point)geometry.Shape.Points[1]);

            var longestPart = index;
            var retVal = new LineSegment();
            var plane1 = new SetPlane(model);
            var points = new List<Point>();

            for (var i = 0; i < geometry.Shape.Points.Count; ++i)
                points.Add((Point)geometry.Shape.Points[i]);
            plane1.Add(points.ToArray());
            plane1.Begin(Geo.GetCoordinateSystemFromPolygon(points));
            plane1.RemoveAllPoints();
            // The total length is taken over the rounded path, so bends count as arcs.
            double totalLength = RebarLength(Geo.RoundPath2D(points, geometry.BendingRadiuses, geometry.Diameter));
            if (longest)
                longestPart = LongestPointOfPolyline(geometry.Shape);
            var bendLength = GetEdgeBendLength(geometry, longestPart);
            var plane2 = new SetPlane(model);
            // The third point that defines plane2 is a copy of the anchor start offset 10 in Z, so
            // plane2 contains the anchor segment.
            var point1 = new Point(points[longestPart - 1]);
            point1.Z += 10.0;
            plane2.Add(new[] {points[longestPart - 1], points[longestPart]});
            plane2.Begin(points[longestPart - 1], points[longestPart], point1);
            // The anchor start sits at X 0 and the bar extends bendLength before it. For example,
            // total 2500 and bend 600 give X from −600 to 1900.
            retVal.Point1 = new Point(0.0, points[longestPart - 1].Y, points[longestPart].Z);
            retVal.Point1.X -= bendLength;
            retVal.Point2 = new Point(totalLength - bendLength, retVal.Point1.Y, retVal.Point1.Z);
            plane2.RemoveAllPoints();
            plane2.Add(new []{retVal.Point1, retVal.Point2});
            // plane2 is ended first, and the same points then go to plane1 before its End, so both
            // ends act on the segment in nested order.
            plane2.End();

            plane1.Add(new[] {retVal.Point1, retVal.Point2});
            plane1.End();
            return retVal;
        }

        #endregion
    }
}
