using System.Collections;
using System.Collections.Generic;
using Tekla.Structures;
using Tekla.Structures.Geometry3d;

namespace pelnovel
{
    using Tekla.Structures.Model;
    using Tekla.Structures.Solid;

    public static partial class GetProjectedShape
    {
        /// <summary>
        /// Return the shaped entities in the projetion in ZALVETIA plane of the WP of work plane
        /// </summary>
        /// <param name="partId">Part Id entrada</param>
        /// <param name="resultShapePolygons">Resultado Shape</param>
        /// <returns>Resultado booleano</returns>
        public static bool GetShape(Identifier partId, ref List<Polygon> resultShapePolygons)
        {
            // A fresh Model connection is opened on every call, and the part is looked up by its
            // identifier in that connection.
            Model thisTeklaModel = new Model();
            var modelObj = thisTeklaModel.SelectModelObject(partId);

            // A missing object gives false.
            if (modelObj != null)
            {
                var result = false;
                // Objects that are not a Part are found but not projected, and the call reports
                // false.
                if (modelObj is Part)
                {
                    result = GetProjectedShape.GetShape(modelObj as Part, ref resultShapePolygons);
                }

                return result;
            }

            return false;
        }

        /// <summary>
        /// Return the shaped entities in the projetion in ZALVETIA plane of the WP of work plane
        /// </summary>
        /// <param name="partId">Part Id entrada</param>
        /// <param name="coordinateSystem">Sistema de coordenadas de la proyección</param>
        /// <param name="resultShapePolygons">Resultado Shape</param>
        /// <returns>Resultado booleano</returns>
        public static bool GetShape(Identifier partId, Tekla.Structures.Geometry3d.CoordinateSystem coordinateSystem, ref List<Polygon> resultShapePolygons)
        {
            Model thisTeklaModel = new Model();
            var modelObj = thisTeklaModel.SelectModelObject(partId);

            // A missing object gives false.
            if (modelObj != null)
            {
                var result = false;
                // Objects that are not a Part are found but not projected, and the call reports
                // false.
                if (modelObj is Part)
                {
                    result = GetProjectedShape.GetShape(modelObj as Part, coordinateSystem, ref resultShapePolygons);
                }

                return result;
            }

            return false;
        }

        /// <summary>
        /// Construye y devuelve una lista de poligonos contorno a partir de una lista de caras ya proyectadas
        /// </summary>
        /// <param name="faces">Lista de caras a partir de las que se construira la lista de poligonos devueltos</param>
        /// <param name="resultPolygons">Poligonos contorno resultantes</param>
        /// <returns>True si todos los contornos se han podido construir</returns>
        private static bool GetShape(List<Polygon> faces, ref List<Polygon> resultPolygons)
        {
            #region Lista resultado
            // The caller's list is replaced, not appended to, so earlier contents are discarded
            // even when this returns false.
            resultPolygons = new List<Polygon>();
            #endregion

            #region Inicializacion
            Polygon newPolygon = new Polygon();
            List<LineSegment> pts;
            List<Point> convexHull;
            Point pointdelPolyContorno = new Point();
            #endregion

            // Each face yields one segment per vertex, including the closing edge from its last
            // point back to its first. Edges shared by adjacent faces appear more than once here.
            List<LineSegment> ltsCandidatas = GetProjectedShape.EdgeUtilities.GetPolygonEdges(faces);

            #region Eliminar Lineas segment repetidos
            // Duplicate and zero-length edges must be gone before the hull and tracing steps. The
            // tracing relies on point matching, and a zero-length segment has no direction for the
            // angle tests.
            ltsCandidatas = GetProjectedShape.EdgeUtilities.RemoveDegenerateSegments(ltsCandidatas);
            #endregion

            // Each pass traces one outline polygon and then removes the segments it encloses. The
            // loop ends only when every candidate segment has been consumed. If a pass removes
            // nothing, the loop does not advance.
            do
            {
                #region Buscar el poligono exterior
                // The hull is rebuilt on every pass because the candidate list shrinks after each
                // polygon is extracted.
                convexHull = GetProjectedShape.ProjectionGeometry.GetConvexHullPoints(ltsCandidatas);
                // Seleccionar una linea exterior
                pts = GetProjectedShape.ProjectionGeometry.CollectBoundarySegments(ltsCandidatas, convexHull, ref pointdelPolyContorno);

                // Si el poly no tiene lineas en su contorno
                if (pts.Count == 0)
                {
                    // Seleccionar una line que contenga el primero de los puntos de la lista convexHull (Poligono mas externo que contenga todas las caras)
                    List<LineSegment> auxiliar = GetProjectedShape.EdgeUtilities.GetSegmentsTouchingPoint(convexHull[0], ltsCandidatas);
                    // This fallback indexes convexHull[0] and convexHull[1], so it needs at least
                    // two distinct hull points. The second hull point serves as the "previous"
                    // point, so the turn is measured as if arriving at convexHull[0] from
                    // convexHull[1].
                    LineSegment lineaCandidata = GetProjectedShape.ProjectionGeometry.FindNearestSegment(convexHull[0], convexHull[1], auxiliar);
                    // The trace starts at the end of the chosen segment opposite the hull corner.
                    pointdelPolyContorno = GetProjectedShape.ProjectionGeometry.GetEndpointAwayFrom(lineaCandidata, convexHull[0]);
                    // añadir esta line a la lista pts
                    pts.Add(lineaCandidata);
                }
                #endregion

                // A GeometryException from any helper in the trace aborts the whole computation.
                // Polygons already added stay in resultPolygons, but false is returned.
                try
                {
                    #region Seleccionar lineas del poligono interior
                    // TraceOutline removes the first entry from pts as it starts, and it also
                    // removes entries as it follows them.
                    List<LineSegment> lineasDelContorno = GetProjectedShape.ProjectionGeometry.TraceOutline(ltsCandidatas, pts, pointdelPolyContorno);

                    //Recoger los puntos interiores
                    System.Collections.ArrayList puntosDelInterior = GetProjectedShape.ProjectionGeometry.GetOrderedPointArray(pointdelPolyContorno, lineasDelContorno);
                    #endregion

                    #region Crear poligono
                    // The points are stored by reference in this polygon. This polygon is then
                    // added to the result list, which is why a new instance is created below
                    // rather than this one being cleared.
                    newPolygon.Points = puntosDelInterior;
                    // eliminar las lineas interiores al poligono creado
                    GetProjectedShape.EdgeUtilities.RemoveSegmentsInsidePolygon(ltsCandidatas, newPolygon);
                    // Redundant points are dropped after the inside test. The test therefore runs
                    // against the full traced point list.
                    PolygonOperation.RemoveUnnecessaryPolygonPoints(newPolygon);
                    resultPolygons.Add(newPolygon);

                    newPolygon = new Polygon();
                    #endregion
                }
                catch (GeometryException)
                {
                    return false;
                }
            }
            while (ltsCandidatas.Count != 0);
            return true;
        }

        #region Auxiliares startegia 2
        private static class EdgeUtilities
        {
            /// <summary>
            /// Elimina de la lista de lineas aquellas cuyo primer punto queda dentro del poligono
            /// (no aceptamos lineas en el interior)
            /// </summary>
            /// <param name="segments">La lista de lineas que se modificará</param>
            /// <param name="polygon">El poligono del qué recogeremos los puntos</param>
            public static void RemoveSegmentsInsidePolygon(List<LineSegment> segments, Polygon polygon)
            {
                // The loop walks backwards so that RemoveAt does not shift entries that have not
                // yet been visited.
                for (int i = segments.Count - 1; i > -1; i--)
                {
                    // Only Point1 is tested. A segment that starts outside but ends inside is
                    // kept.
                    if (Geo.IsPointInsidePolygon2D(polygon, segments[i].Point1, true))
                    {
                        // si el primero de los puntos de la linea queda dentro del poligono, borramos la line
                        segments.RemoveAt(i);
                    }
                }
            }

            /// <summary>
            /// crear un lista de lineas que contenga lineas que tengan como vertice el punto pasado por parametro
            /// </summary>
            /// <param name="point">El punto vertice</param>
            /// <param name="segments">Las lineas candidatas</param>
            /// <returns>Una lista de lineas con puntos vertices a apartir de un punto</returns>
            public static List<LineSegment> GetSegmentsTouchingPoint(Point point, List<LineSegment> segments)
            {
                //Copiar en la lista solo aquellas lineas que tengan
                //puntos que coincidan con el punto de entrada
                List<LineSegment> result = new List<LineSegment>();
                foreach (LineSegment segment in segments)
                {
                    // A segment matches if either end coincides with the point, so the result has
                    // no fixed orientation.
                    if (Geo.CompareTwoPoints2D(point, segment.Point1) || Geo.CompareTwoPoints2D(point, segment.Point2))
                    {
                        result.Add(segment);
                    }
                }
                return result;
            }

            /// <summary>
            /// generador de la lista de lineas que forman los lados de las caras seleccionadas
            /// </summary>
            /// <param name="polygons">contenedor de caras</param>
            /// <returns>lista de lineas de las caras</returns>
            public static List<LineSegment> GetPolygonEdges(List<Polygon> polygons)
            {
                List<LineSegment> ltpts = new List<LineSegment>();
                foreach (Polygon tf in polygons)
                {
                    ArrayList ptsInternos = tf.Points;
                    for (int indice = 0; indice < ptsInternos.Count; indice++)
                    {
                        // The last vertex closes back to vertex 0. A polygon with a single point
                        // therefore yields one zero-length segment, which RemoveDegenerateSegments
                        // later drops.
                        if (indice >= ptsInternos.Count - 1)
                        {
                            ltpts.Add(new LineSegment((Point)ptsInternos[indice],
                                                         (Point)ptsInternos[0]));
                        }
                        else
                        {
                            // añadir line segment a la lista de lineas candidatas
                            ltpts.Add(new LineSegment((Point)ptsInternos[indice],
                                                         (Point)ptsInternos[indice + 1]));
                        }
                    }
                }
                return ltpts;
            }

            /// <summary>
            /// Generador de la lista de poligonos de las caras de un solido dado, proyectadas sobre el plano por defecto
            /// </summary>
            /// <param name="solid">El solido origen</param>
            /// <returns>Lista de poligonos contenida en el solido</returns>
            public static List<Polygon> GetSolidFacePolygons(Solid solid)
            {
                // A default-constructed GeometricPlane is used as the projection plane. This
                // overload always projects onto that plane, whatever the part's orientation.
                GeometricPlane plano = new GeometricPlane();
                List<Polygon> polygons = new List<Polygon>();
                // The polygon instance is replaced after each add, because the list keeps a
                // reference to it and reusing it would merge the faces.
                Polygon polygon = new Polygon();
                // recogemos las caras del solido
                FaceEnumerator faceEnumerator = solid.GetFaceEnumerator();
                while (faceEnumerator.MoveNext())
                {
                    // Null faces, loops and vertices are skipped silently, so a face can yield a
                    // polygon with fewer points than it has vertices, or none at all.
                    Face face = faceEnumerator.Current;
                    if (face == null)
                    {
                        continue;
                    }

                    LoopEnumerator loopEnumerator = face.GetLoopEnumerator();
                    // loopIndex counts only non-null loops, so the "first loop" is the first
                    // non-null one the enumerator yields. Any further loops of the face are
                    // ignored.
                    int loopIndex = 0;
                    while (loopEnumerator.MoveNext())
                    {
                        Loop loop = loopEnumerator.Current;
                        if (loop == null)
                        {
                            continue;
                        }

                        // solo se usa el primer loop de cada cara
                        if (loopIndex == 0)
                        {
                            VertexEnumerator vertexEnumerator = loop.GetVertexEnumerator();
                            while (vertexEnumerator.MoveNext())
                            {
                                Point vertex = vertexEnumerator.Current;
                                if (vertex != null)
                                {
                                    // The vertex is copied before projecting, so the solid's own
                                    // point is not passed to the projection.
                                    vertex = Projection.PointToPlane(new Point(vertex), plano);
                                    // añadir a la lista de puntos
                                    polygon.Points.Add(vertex);
                                }
                            }
                            // añadir a la lista de poligonos
                            polygons.Add(polygon);
                            // The polygon instance is replaced after each add, because the list
                            // keeps a reference to it and reusing it would merge the faces.
                            polygon = new Polygon();
                        }
                        loopIndex++;
                    }
                }
                return polygons;
            }

            /// <summary>
            /// Generador de la lista de poligonos de las caras de un solido dado proyectadas sobre el plano seleccionado
            /// </summary>
            /// <param name="solid">El solido origen</param>
            /// <param name="plano">Plano sobre el que proyectaremos las caras</param>
            /// <returns>La lista de poligonos a partir del solido propuesto</returns>
            public static List<Polygon> ProjectSolidToPlane(Solid solid, GeometricPlane plano)
            {
                List<Polygon> polygons = new List<Polygon>();
                Polygon polygon = new Polygon();
                // recogemos las caras del solido
                FaceEnumerator faceEnumerator = solid.GetFaceEnumerator();
                while (faceEnumerator.MoveNext())
                {
                    Face face = faceEnumerator.Current;
                    if (face == null)
                    {
                        continue;
                    }

                    LoopEnumerator loopEnumerator = face.GetLoopEnumerator();
                    // loopIndex counts only non-null loops, so only the first non-null loop of
                    // each face is projected. Any further loops of the face are ignored.
                    int loopIndex = 0;
                    while (loopEnumerator.MoveNext())
                    {
                        Loop loop = loopEnumerator.Current;
                        if (loop == null)
                        {
                            continue;
                        }

                        // solo se usa el primer loop de cada cara
                        if (loopIndex == 0)
                        {
                            VertexEnumerator vertexEnumerator = loop.GetVertexEnumerator();
                            while (vertexEnumerator.MoveNext())
                            {
                                Point vertex = vertexEnumerator.Current;
                                if (vertex != null)
                                {
                                    // The vertex is copied before projecting, so the solid's own
                                    // point is not passed to the projection.
                                    vertex = Projection.PointToPlane(new Point(vertex), plano);
                                    // añadir a la lista de puntos
                                    polygon.Points.Add(vertex);
                                }
                            }
                            // añadir a la lista de poligonos
                            polygons.Add(polygon);
                            // The polygon instance is replaced after each add, because the list
                            // keeps a reference to it and reusing it would merge the faces.
                            polygon = new Polygon();
                        }
                        loopIndex++;
                    }
                }
                return polygons;
            }

            /// <summary>
            /// Elimina todos las rectas coindidentes de la lista de rectas a pasar por parámetro
            /// </summary>
            /// <param name="lts">La lista de rectas </param>
            /// <returns>La misma lista que la entrada pero corregida eliminando las lineas coincidentes</returns>
            public static List<LineSegment> RemoveDegenerateSegments(List<LineSegment> lts)
            {
                // Recorremos todas las filas, recogiendo una y a partir de ahi buscaremos las coincidentes en
                // todas las demas filas
                for (int rowfirst = 0; rowfirst < lts.Count; rowfirst++)
                {
                    // The inner loop runs backwards from the end and stops above rowfirst.
                    // Removals therefore never shift the current row or rows not yet compared. The
                    // first occurrence of each duplicate is the one kept.
                    for (int rowSecond = lts.Count - 1; rowSecond > rowfirst; rowSecond--)
                    {
                        if (Geo.CompareTwoLinesSegment2D(lts[rowfirst], lts[rowSecond]))
                        {
                            lts.RemoveAt(rowSecond);
                        }
                    }
                }
                // asegurar que en ninguna linea el punto de inicio y final es el mismo
                for (int idx = lts.Count - 1; idx > -1; idx--)
                {
                    // Zero-length segments are removed after the duplicates have been removed.
                    if (Geo.CompareTwoPoints2D(lts[idx].Point1, lts[idx].Point2))
                    {
                        lts.RemoveAt(idx);
                    }
                }
                // The same list instance is modified in place and also returned.
                return lts;
            }
        }

        private static class ProjectionGeometry
        {
            /// <summary>
            /// Función que calcula el angulo formado entre 2 líneas, desde la línea previous a la linea next
            /// </summary>
            /// <param name="previous">Primera linea</param>
            /// <param name="vertex">Punto comun a partir del que se definen las lineas</param>
            /// <param name="next">Segunda línea</param>
            /// <returns>El angulo resultado</returns>
            public static double GetSignedAngleAtPoint(LineSegment previous, Point vertex, LineSegment next)
            {
                // Obtener el extremo de la primera linea
                Point extremo = GetFarEndpoint(vertex, previous);

                // v1 is the incoming direction, from the far end of "previous" toward the vertex.
                // v2 is v1 rotated a quarter turn, (x, y) -> (y, -x), and the sign of the result
                // is decided by which side of v2 the outgoing vector falls on.
                Vector v1 = new Vector(vertex - extremo);
                Vector v2 = new Vector(v1.Y, -v1.X, 0);
                // Obtenemos el ultimo punto de la segunda linea
                Point e = GetFarEndpoint(vertex, next);

                // Calculamos el angulo entre el perpendicular y la segunda linea
                Vector v3 = new Vector(e - vertex);
                double perpendicularAngle = GetAngleDegrees(v2, v3);

                double alfa = GetAngleDegrees(v1, v3);

                double alfa2;
                // Worked example for vectors in the XY plane, with v1 = (1,0,0) and therefore v2 =
                // (0,-1,0). An outgoing vector v3 = (0,-1,0) gives -90. v3 = (0,1,0) gives +90. v3
                // = (1,0,0), going straight on, gives 0. v3 = (-1,0,0), going back along the same
                // line, gives 180 negated to -180.
                if (Compare.LE(perpendicularAngle, 90))
                {
                    alfa2 = alfa * -1;
                }
                else if (Compare.EQ(alfa, 180))
                {
                    alfa *= -1;
                    alfa2 = alfa;
                }
                else
                {
                    alfa2 = alfa;
                }

                return alfa2;
            }

            /// <summary>
            /// Calcula los angulos de todas las lineas de la lista desde la línea reference
            /// </summary>
            /// <param name="reference">Linea de la que partiremos</param>
            /// <param name="vertex">Punto comun a partir del que se establecen las lineas</param>
            /// <param name="segments">La lista de lineas</param>
            /// <returns>Lista de angulos</returns>
            public static List<double> GetAnglesToSegments(LineSegment reference, Point vertex, List<LineSegment> segments)
            {
                // Lista de valores resultados
                List<double> angles = new List<double>();
                double alfa;

                // Recojo cual sera el utimo punto de la linea de referencia
                Point farPoint = GetFarEndpoint(vertex, reference);

                // v1 and v2 follow the same convention as GetSignedAngleAtPoint. All angles in the
                // list are measured against one reference direction, so they can be compared with
                // each other.
                Vector v1 = new Vector(vertex - farPoint);
                Vector v2 = new Vector(v1.Y, -v1.X, 0);

                // Hacemos el calculo para el resto de las lineas
                foreach (LineSegment lineSegment in segments)
                {
                    // Calculamos datos temporales necesarios
                    farPoint = GetFarEndpoint(vertex, lineSegment);
                    Vector v3 = new Vector(farPoint - vertex);

                    // Inicialización de variables
                    double ang2;
                    double perpendicularAngle = GetAngleDegrees(v2, v3);

                    alfa = GetAngleDegrees(v1, v3);

                    // verficamos el angulo con la perpendicular para corregir el signo
                    if (Compare.LE(perpendicularAngle, 90))
                    {
                        ang2 = alfa * -1;
                    }
                    else if (Compare.EQ(alfa, 180))
                    {
                        alfa *= -1;
                        ang2 = alfa;
                    }
                    else
                    {
                        ang2 = alfa;
                    }

                    angles.Add(ang2);
                }
                return angles;
            }

            /// <summary>
            /// Calcula el punto que no coincide con el pasado por parámetro de la linea
            /// </summary>
            /// <param name="segment">La linea</param>
            /// <param name="point">El punto a comprobar</param>
            /// <returns>El punto que no coincida con el comprobado</returns>
            public static Point GetEndpointAwayFrom(LineSegment segment, Point point)
            {
                // If neither end matches the point, Point1 is returned.
                return Geo.CompareTwoPoints2D(point, segment.Point1) ? segment.Point2 : segment.Point1;
            }

            public static LineSegment FindNearestSegment(Point start, Point previous, List<LineSegment> segments)
            {
                // The reference segment runs from "previous" to "start", so angles are measured as
                // if arriving at "start" from "previous". Among the segments with the largest
                // signed angle, the longest one is returned.
                List<double> angles = GetAnglesToSegments(new LineSegment(previous, start), start, segments);
                return GetLongestSegment(GetSegmentsWithMaxAngle(segments, angles));
            }

            /// <summary>
            /// Returns a list of lines in which all the points have contact with the points in the contour poly returned
            /// </summary>
            /// <param name="ltsCandidatas">The lines from which we will extract the ones belongs to a polygon contour</param>
            /// <param name="convexHullPoints">The polygon</param>
            /// <param name="pointOfStart">A parameter that returns the first point in the perimeter, is not precisly because the will be a candidate after the last interior point</param>
            /// <returns>List with external polytono lines defined</returns>
            public static List<LineSegment> CollectBoundarySegments(List<LineSegment> ltsCandidatas, List<Point> convexHullPoints, ref Point pointOfStart)
            {
                // lista de resultados
                List<LineSegment> boundary = new List<LineSegment>();
                List<LineSegment> matches = new List<LineSegment>();
                bool segundaVarianteDePuntoDeInicio = false;
                // seleccionar las lineas que corresponden al contorno exterior
                for (int index = 0; index < convexHullPoints.Count; index++)
                {
                    // The last hull vertex pairs with vertex 0, so the closing edge of the hull is
                    // also checked.
                    if (index == convexHullPoints.Count - 1)
                    {
                        // linea de cierre del contorno
                        matches = ltsCandidatas.FindAll(obj =>
                            Geo.CompareTwoPoints2D(obj.Point1, convexHullPoints[index]) &&
                            Geo.CompareTwoPoints2D(obj.Point2, convexHullPoints[0]) ||
                            Geo.CompareTwoPoints2D(obj.Point2, convexHullPoints[index]) &&
                            Geo.CompareTwoPoints2D(obj.Point1, convexHullPoints[0]));
                        // The start point is taken from the first hull edge that has a matching
                        // segment, and later matches do not move it. It is the second vertex of
                        // that edge, or vertex 0 for the closing edge.
                        if (!segundaVarianteDePuntoDeInicio && matches.Count != 0)
                        {
                            segundaVarianteDePuntoDeInicio = true;
                            pointOfStart = convexHullPoints[0];
                        }
                    }
                    else
                    {
                        // Segments match in either direction, so the orientation of a segment
                        // relative to the hull edge does not matter.
                        matches = ltsCandidatas.FindAll(obj =>
                            Geo.CompareTwoPoints2D(obj.Point1, convexHullPoints[index]) &&
                            Geo.CompareTwoPoints2D(obj.Point2, convexHullPoints[index + 1]) ||
                            Geo.CompareTwoPoints2D(obj.Point2, convexHullPoints[index]) &&
                            Geo.CompareTwoPoints2D(obj.Point1, convexHullPoints[index + 1]));
                        if (!segundaVarianteDePuntoDeInicio && matches.Count != 0)
                        {
                            segundaVarianteDePuntoDeInicio = true;
                            pointOfStart = convexHullPoints[index + 1];
                        }
                    }

                    // Every segment that lies exactly on a hull edge is collected, in hull order.
                    // An empty result means no segment spans a whole hull edge.
                    foreach (LineSegment segment in matches)
                    {
                        boundary.Add(segment);
                    }
                }
                return boundary;
            }

            /// <summary>
            /// Genera la lista de puntos que compondran las lineas del poligono contorno
            /// </summary>
            /// <param name="segments">Lista de lineas a tratar</param>
            /// <param name="start">El punto inicial</param>
            /// <returns>Lista de puntos no repetidos que trazaran el perimetro de las líneas contorno</returns>
            public static List<Point> GetOrderedPoints(List<LineSegment> segments, Point start)
            {
                // Inicializacion de la lista de puntos
                List<Point> points = new List<Point>();

                {
                    // Ordenamos los puntos de la primera linea en caso de que esten
                    // colocados al reves del sentido seguido por las rectas
                    if (Geo.CompareTwoPoints2D(start, segments[0].Point1))
                    {
                        // Creamos el punto temporal x intercambio
                        Point tempPoint = new Point(segments[0].Point1);
                        segments[0].Point1 = segments[0].Point2;
                        segments[0].Point2 = tempPoint;
                    }
                }

                //crear la list candidata a devolverse como resultado
                foreach (LineSegment segment in segments)
                {
                    // insertar el primero
                    points.Add(segment.Point1);
                    // insertar el segundo
                    points.Add(segment.Point2);
                }

                // asegurarnos de que todos los puntos de la lista no se repiten
                RemoveRepeatedPoints(points);
                return points;
            }

            /// <summary>
            /// Operador para devolver un lista de puntos a apartir de un listado de rectas
            /// </summary>
            /// <param name="start">El punto inicial de la nueva lista de rectas </param>
            /// <param name="segments">El listado de rectas</param>
            /// <returns>Una lista de puntos intercambiables como puntos dni o como puntos de control</returns>
            public static System.Collections.ArrayList GetOrderedPointArray(Point start, List<LineSegment> segments)
            {
                // Inicializacion de la lista de puntos
                System.Collections.ArrayList points = new System.Collections.ArrayList();

                {
                    // Ordenamos los puntos de la primera linea en caso de que esten
                    // colocados al reves del sentido seguido por las rectas
                    if (Geo.CompareTwoPoints2D(start, segments[0].Point1))
                    {
                        // Creamos el punto temporal x intercambio
                        Point tempPoint = new Point(segments[0].Point1);
                        segments[0].Point1 = segments[0].Point2;
                        segments[0].Point2 = tempPoint;
                    }
                }

                //crear la list candidata a devolverse como resultado
                foreach (LineSegment segment in segments)
                {
                    // insertar el primero
                    points.Add(segment.Point1);
                    // insertar el segundo
                    points.Add(segment.Point2);
                }
                // asegurarnos de que todos los puntos de la lista no se repiten
                RemoveRepeatedPoints(points);

                return points;
            }

            /// <summary>
            /// Procesado de extracción del poligono interior
            /// </summary>
            /// <param name="allSegments">Cantidad total de rectas.</param>
            /// <param name="outerSegments">Rectas del poligono mas exterior.</param>
            /// <param name="startPoint">Punto de inicio</param>
            /// <returns>Lista de rectas que describiran el contorno interior</returns>
            public static List<LineSegment> TraceOutline(List<LineSegment> allSegments, List<LineSegment> outerSegments, Point startPoint)
            {
                List<LineSegment> outline = new List<LineSegment>();
                LineSegment candidateSegment = new LineSegment();
                Point currentPoint = new Point(startPoint);
                LineSegment alternativeSegment = new LineSegment();
                List<Point> intersectionPoints = new List<Point>();
                List<double> angles;
                List<LineSegment> candidates = new List<LineSegment>();
                IntersectionSet intersections;
                IntersectionSet nearestIntersections;
                IntersectionSet endIntersections = new IntersectionSet();
                // Selection modes: 0 picks the widest turn among segments touching the current
                // point, 1 reuses the segment found in the previous step, and the default uses
                // GetCandidateSegments. Each step along a boundary segment resets the mode to the
                // default.
                int selectionMode = 2;
                bool found = false;
                int iterations = 0;

                // The first boundary segment is taken as the opening edge and removed from
                // outerSegments, so it is not matched again.
                outline.Add(outerSegments[0]);
                LineSegment currentSegment = outerSegments[0];
                outerSegments.RemoveAt(0);
                // endPoint is the end of the opening edge away from startPoint. Reaching it closes
                // the loop.
                Point endPoint = GetFarEndpoint(currentPoint, currentSegment);
                // The closing segment joins endPoint back to startPoint. A traced segment that
                // crosses it signals that the outline has come round.
                LineSegment closingSegment = new LineSegment(endPoint, startPoint);

                while (true)
                {
                    // Boundary segments are preferred. Each one found is removed from
                    // outerSegments, so it is followed at most once.
                    if (TakeSegmentTouchingPoint(outerSegments, currentPoint, ref currentSegment))
                    {
                        // seguimos por el contorno exterior
                        double angle = GetSignedAngleAtPoint(outline[outline.Count - 1], currentPoint, currentSegment);
                        // A -180 turn means the boundary segment runs back over the last edge. The
                        // last edge is kept as the current segment and nothing is added.
                        if (Compare.EQ(-180, angle))
                        {
                            currentSegment = outline[outline.Count - 1];
                        }
                        else
                        {
                            outline.Add(currentSegment);
                            currentPoint = GetEndpointAwayFrom(currentSegment, currentPoint);
                            selectionMode = 2;
                        }
                    }
                    else if (Intersect.IntersectLineSegmentToLineSegment2D(closingSegment, currentSegment, ref intersectionPoints, true) && iterations > 2)
                    {
                        // cerramos el contorno
                        currentPoint = GetFarEndpoint(currentPoint, currentSegment);
                        // The last outline segment is rewritten in place to end at endPoint. This
                        // sets currentPoint so that the exit test below stops the trace.
                        outline[outline.Count - 1].Point2 = endPoint;
                        outline[outline.Count - 1].Point1 = currentPoint;
                        currentPoint = endPoint;
                    }
                    else
                    {
                        // Proceso de seleccion
                        switch (selectionMode)
                        {
                            case 0:
                                candidates = GetSegmentsAtPoint(currentPoint, allSegments);
                                angles = GetAnglesToSegments(currentSegment, currentPoint, candidates);
                                candidateSegment = GetLongestSegment(GetSegmentsWithMaxAngle(candidates, angles));
                                break;
                            case 1:
                                candidateSegment = alternativeSegment;
                                break;
                            default:
                                candidates = GetCandidateSegments(allSegments, currentSegment, currentPoint);
                                angles = GetAnglesToSegments(currentSegment, currentPoint, candidates);
                                candidateSegment = GetLongestSegment(GetSegmentsWithMaxAngle(candidates, angles));
                                break;
                        }

                        // This also resets endIntersections. Any collinear overlap ending at the
                        // far point of the candidate is reported there.
                        intersections = FindRayIntersections(allSegments, candidateSegment, currentPoint, ref endIntersections);
                        if (intersections.Segments.Count > 0)
                        {
                            do
                            {
                                // Intersections are consumed nearest-first. ExtractByDistance
                                // removes the nearest ones from "intersections", so each pass of
                                // this loop looks at the next distance band.
                                double minDistance = GetMinimumDistance(intersections);
                                nearestIntersections = ExtractByDistance(intersections, minDistance);
                                angles = GetAnglesToSegments(new LineSegment(currentPoint, nearestIntersections.Points[0]), nearestIntersections.Points[0], nearestIntersections.Segments);
                                for (int index = angles.Count - 1; index > -1; index--)
                                {
                                    // Branches at zero angle continue straight on and are
                                    // discarded, so only real turns can redirect the trace.
                                    if (Compare.ZR(angles[index]))
                                    {
                                        nearestIntersections.Points.RemoveAt(index);
                                        nearestIntersections.Segments.RemoveAt(index);
                                        nearestIntersections.Distances.RemoveAt(index);
                                        angles.RemoveAt(index);
                                    }
                                }

                                if (TrySelectSegment(angles, nearestIntersections, ref alternativeSegment))
                                {
                                    // If the hit lies behind the candidate's far end, relative to
                                    // the current point, the step is clamped to that far end.
                                    if (!IsWithinRightAngle(candidateSegment, nearestIntersections.Points[0], currentPoint))
                                    {
                                        nearestIntersections.Points[0] = GetFarEndpoint(currentPoint, candidateSegment);
                                    }

                                    selectionMode = 1;
                                    // The step runs only to the intersection point, and the branch
                                    // chosen there is carried into the next iteration through mode
                                    // 1.
                                    currentSegment = new LineSegment(currentPoint, nearestIntersections.Points[0]);
                                    outline.Add(currentSegment);
                                    currentPoint = nearestIntersections.Points[0];
                                    found = true;
                                }
                            }
                            while (intersections.Segments.Count > 0 && !found);
                        }

                        if (!found && endIntersections.Segments.Count > 0)
                        {
                            angles = GetAnglesToSegments(new LineSegment(currentPoint, endIntersections.Points[0]), endIntersections.Points[0], endIntersections.Segments);
                            for (int index = angles.Count - 1; index > -1; index--)
                            {
                                // Here, unlike above, only zero-angle branches are kept. These are
                                // the continuations along the collinear overlap.
                                if (Compare.NZ(angles[index]))
                                {
                                    endIntersections.Points.RemoveAt(index);
                                    endIntersections.Segments.RemoveAt(index);
                                    angles.RemoveAt(index);
                                }
                            }

                            if (TrySelectSegment(angles, endIntersections, ref alternativeSegment))
                            {
                                selectionMode = 1;
                                // The alternative is rebuilt to start at the current point, so the
                                // next step in mode 1 runs straight to the overlap's far end.
                                Point farPoint = GetFarEndpoint(endIntersections.Points[0], alternativeSegment);
                                alternativeSegment = new LineSegment(currentPoint, farPoint);
                                // This adjustment step is not counted against the iteration limit.
                                iterations--;
                                found = true;
                            }
                        }

                        // With no usable intersection, the whole candidate segment is followed and
                        // the widest-turn search is used at its end.
                        if (!found)
                        {
                            selectionMode = 0;
                            currentSegment = candidateSegment;
                            outline.Add(currentSegment);
                            currentPoint = GetEndpointAwayFrom(currentSegment, currentPoint);
                        }

                        found = false;
                    }

                    iterations++;
                    // Each segment can be visited about twice at most. Beyond 2 × the segment
                    // count the trace is treated as stuck, and the exception aborts the whole
                    // shape.
                    if (iterations > 2 * allSegments.Count)
                    {
                        throw new GeometryException(ResourceStrings.LookupString(97798));
                    }

                    // Condiciones de salida
                    if (Geo.CompareTwoPoints2D(currentPoint, endPoint))
                    {
                        break;
                    }

                    // Coming back to startPoint also ends the trace, but not in the first steps,
                    // where the trace is still next to it.
                    if (Geo.CompareTwoPoints2D(currentPoint, startPoint) && iterations > 2)
                    {
                        break;
                    }
                }

                return outline;
            }

            /// <summary>
            /// Devuelve los puntos de la envolvente convexa de las rectas pasadas por parametro.
            /// </summary>
            /// <param name="segments">La lista de rectas a tratar.</param>
            /// <returns>Los puntos de la envolvente convexa.</returns>
            public static List<Point> GetConvexHullPoints(List<LineSegment> segments)
            {
                // recogida de puntos
                List<Point> points = new List<Point>();
                foreach (LineSegment segment in segments)
                {
                    // El primer punto recogido
                    points.Add(segment.Point1);
                    // El segundo punto recogido
                    points.Add(segment.Point2);
                }

                RemoveRepeatedPoints(points);
                // The points are deduplicated first, then replaced in place by their hull, with
                // false passed as the second argument.
                Geo.ConvexHull(ref points, false);

                return points;
            }

            ///<summary>
            ///Devuelve la line mas larga de la lista pasada por parametro
            /// </summary>
            /// <param name="segments">Lista de rectas a tratar</param>
            /// <returns>La mejor linea de la lista (la más larga)</returns>
            private static LineSegment GetLongestSegment(List<LineSegment> segments)
            {
                // Lo que recogeremos como elección
                double maxLength = 0;
                // An empty list, or one where every length is zero under Compare, leaves the index
                // at -1, and the indexer then throws ArgumentOutOfRangeException.
                int maxIndex = -1;

                for (int index = 0; index < segments.Count; index++)
                {
                    double length = Geo.GetDistanceBeetveenTwoPoints2D(segments[index].Point1, segments[index].Point2);
                    if (Compare.GT(length, maxLength))
                    {
                        maxLength = length;
                        maxIndex = index;
                    }
                }
                return segments[maxIndex];
            }

            /// <summary>
            /// Selecciona, entre las rectas de mayor angulo, la mas larga
            /// </summary>
            /// <param name="angles">Lista de angulos coincidentes con las rectas de las intersecciones.</param>
            /// <param name="intersections">Las intersecciones con sus rectas.</param>
            /// <param name="selected">La linea seleccionada</param>
            /// <returns>Devuelve true o false en función de si ha habido éxito en la asignacion de una linea la recta que verifique condiciones</returns>
            private static bool TrySelectSegment(List<double> angles, IntersectionSet intersections, ref LineSegment selected)
            {
                //Inicializacion
                List<LineSegment> candidates = new List<LineSegment>();
                selected = new LineSegment();
                // Starting at -1 lets any non-negative angle win. The result is false when every
                // remaining angle is negative, meaning only turns to the negative side are
                // available.
                double maxAngle = -1;
                int maxIndex = -1;
                for (int index = 0; index < angles.Count; index++)
                {
                    if (Compare.GT(angles[index], maxAngle))
                    {
                        maxAngle = angles[index];
                        maxIndex = index;
                    }
                }

                if (Compare.LT(maxAngle, 0))
                {
                    return false;
                }

                // Entries before maxIndex are known to be smaller, so ties are searched only from
                // maxIndex onward.
                for (int index = maxIndex; index < intersections.Segments.Count; index++)
                {
                    if (Compare.EQ(angles[index], maxAngle))
                    {
                        candidates.Add(intersections.Segments[index]);
                    }
                }

                selected = GetLongestSegment(candidates);

                return true;
            }

            /// <summary>
            /// Selecciona las rectas cuyo angulo es el mayor de la lista
            /// </summary>
            /// <param name="segments">Las rectas a verificar</param>
            /// <param name="angles">Los angulos de las rectas candidatas</param>
            /// <returns>Rectas que verifican el angulo deseado</returns>
            private static List<LineSegment> GetSegmentsWithMaxAngle(List<LineSegment> segments, List<double> angles)
            {
                List<LineSegment> result = new List<LineSegment>();
                // -181 is below any angle the helpers return, since they range down to -180. It
                // staying unchanged means the angle list was empty.
                double maxAngle = -181;
                int maxIndex = -1;
                for (int index = 0; index < angles.Count; index++)
                {
                    if (Compare.GT(angles[index], maxAngle))
                    {
                        maxAngle = angles[index];
                        maxIndex = index;
                    }
                }

                if (Compare.EQ(maxAngle, -181))
                {
                    throw new GeometryException(ResourceStrings.LookupString(97848));
                }

                // Entries before maxIndex are smaller, so only ties from maxIndex onward are
                // collected.
                for (int index = maxIndex; index < segments.Count; index++)
                {
                    if (Compare.EQ(angles[index], maxAngle))
                    {
                        result.Add(segments[index]);
                    }
                }
                return result;
            }

            /// <summary>
            /// Extrae de las intersecciones aquellas cuya distancia coincide con la distancia indicada
            /// </summary>
            /// <param name="source">Intersecciones de las que se extraen</param>
            /// <param name="distance">Distancia buscada</param>
            /// <returns>Intersecciones a la distancia indicada</returns>
            private static IntersectionSet ExtractByDistance(IntersectionSet source, double distance)
            {
                IntersectionSet result = new IntersectionSet();
                for (int index = 0; index < source.Distances.Count; index++)
                {
                    if (Compare.EQ(source.Distances[index], distance))
                    {
                        result.Distances.Add(source.Distances[index]);
                        result.Points.Add(source.Points[index]);
                        result.Segments.Add(source.Segments[index]);
                        // Matches are moved out of the source, not copied. The index is stepped
                        // back so the entry that shifts into this slot is still checked.
                        source.Distances.RemoveAt(index);
                        source.Points.RemoveAt(index);
                        source.Segments.RemoveAt(index);
                        index--;
                    }
                }
                return result;
            }

            /// <summary>
            /// Devuelve la distancia mínima de las intersecciones
            /// </summary>
            /// <param name="intersections">Las intersecciones</param>
            /// <returns>distancia mínima</returns>
            private static double GetMinimumDistance(IntersectionSet intersections)
            {
                // This reads Distances[0], so the set must not be empty.
                double minimum = intersections.Distances[0];
                foreach (double distance in intersections.Distances)
                {
                    if (Compare.LT(distance, minimum))
                    {
                        minimum = distance;
                    }
                }
                return minimum;
            }

            /// <summary>
            /// Busca una recta de la lista que toque el punto; si existe, la quita de la lista y la devuelve.
            /// </summary>
            /// <param name="segments">Lista de rectas a revisar</param>
            /// <param name="point">Punto de contacto</param>
            /// <param name="found">La recta encontrada</param>
            /// <returns>True en caso de haber linea candidata</returns>
            private static bool TakeSegmentTouchingPoint(List<LineSegment> segments, Point point, ref LineSegment found)
            {
                foreach (LineSegment segment in segments)
                {
                    if (Geo.CompareTwoPoints2D(point, segment.Point1) || Geo.CompareTwoPoints2D(point, segment.Point2))
                    {
                        found = segment;
                        // Removing during foreach is allowed here only because the method returns
                        // immediately after.
                        segments.Remove(segment);
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Retorna la lista de lineas que tienen contacto con el punto pasado por parametro
            /// </summary>
            /// <param name="point">Punto de referencia a seleccionar las rectas</param>
            /// <param name="segments">Candidatos</param>
            /// <returns>Lista de rectas que tienen punto de contacto con el punto</returns>
            private static List<LineSegment> GetSegmentsAtPoint(Point point, List<LineSegment> segments)
            {
                List<LineSegment> result = new List<LineSegment>();
                for (int index = 0; index < segments.Count; index++)
                {
                    if (Geo.CompareTwoPoints2D(point, segments[index].Point1))
                    {
                        result.Add(segments[index]);
                    }
                    else if (Geo.CompareTwoPoints2D(point, segments[index].Point2))
                    {
                        result.Add(segments[index]);
                    }
                }
                // A point touching no segment means the trace has lost the segment network, so
                // this stops the trace with an exception.
                if (result.Count == 0)
                {
                    // error irrecuperable: el punto en examen no existe en ninguna linea
                    throw new GeometryException(ResourceStrings.LookupString(97877) + point.X.ToString() + ResourceStrings.LookupString(97911) + point.Y.ToString());
                }

                return result;
            }

            /// <summary>
            /// Método interno para sacar el punto de una linea que no coincide con la referencia
            /// </summary>
            /// <param name="reference">Referencia de punto de contacto</param>
            /// <param name="segment">Linea de la que comprobaremos los puntos</param>
            /// <returns>El extremo de la linea distinto de la referencia</returns>
            private static Point GetFarEndpoint(Point reference, LineSegment segment)
            {
                // If neither end matches the reference, Point1 is returned.
                return Geo.CompareTwoPoints2D(segment.Point1, reference) ? segment.Point2 : segment.Point1;
            }

            /// <summary>
            /// Localiza todas las posibles intersecciones de la linea con las demas lineas
            /// </summary>
            /// <param name="segments">Lista de rectas a usar para establecer una referencia </param>
            /// <param name="segment">Linea a usar en calculo de intersecciones</param>
            /// <param name="origin">Punto a efectos de referencia para comprobar puntos de intersección</param>
            /// <param name="endIntersections">Intersecciones en el extremo de la linea</param>
            /// <returns>Las intersecciones encontradas</returns>
            private static IntersectionSet FindRayIntersections(List<LineSegment> segments, LineSegment segment, Point origin, ref IntersectionSet endIntersections)
            {
                List<Point> points = new List<Point>();
                IntersectionSet result = new IntersectionSet();
                // endIntersections is rebuilt on every call, so results from a previous step never
                // leak into this one.
                endIntersections = new IntersectionSet();
                Point farPoint = GetFarEndpoint(origin, segment);
                LineSegment ray = new LineSegment(origin, farPoint);
                foreach (LineSegment other in segments)
                {
                    if (Intersect.IntersectLineSegmentToLineSegment2D(ray, other, ref points, true))
                    {
                        // Two points means the segments overlap or touch at more than one place.
                        if (points.Count > 1)
                        {
                            // identificamos los puntos en comun
                            double angle = GetAngleDegrees(new Vector(ray.Point2 - ray.Point1), new Vector(other.Point2 - other.Point1));
                            // For non-aligned segments, the point that is an endpoint of either
                            // segment is kept and the other is dropped.
                            if (IsNotAligned(angle))
                            {
                                if (Geo.CompareTwoPoints2D(points[1], ray.Point1) ||
                                    Geo.CompareTwoPoints2D(points[1], ray.Point2) ||
                                    Geo.CompareTwoPoints2D(points[1], other.Point1) ||
                                    Geo.CompareTwoPoints2D(points[1], other.Point2))
                                {
                                    points.Remove(points[0]);
                                }
                                else if (Geo.CompareTwoPoints2D(points[0], ray.Point1) ||
                                         Geo.CompareTwoPoints2D(points[0], ray.Point2) ||
                                         Geo.CompareTwoPoints2D(points[0], other.Point1) ||
                                         Geo.CompareTwoPoints2D(points[0], other.Point2))
                                {
                                    points.Remove(points[1]);
                                }
                            }
                            else if (Geo.CompareTwoPoints2D(points[1], farPoint) && !Geo.CompareTwoPoints2D(points[1], other.Point1) && !Geo.CompareTwoPoints2D(points[1], other.Point2))
                            {
                                // ASIGNAMOS EL PUNTO EXTREMO
                                double rayDistance = Geo.GetDistanceBeetveenTwoPoints2D(points[0], ray.Point2);
                                Point endPoint;
                                if (Compare.ZR(angle))
                                {
                                    endPoint = other.Point2;
                                }
                                else
                                {
                                    endPoint = other.Point1;
                                }

                                if (Compare.LT(Geo.GetDistanceBeetveenTwoPoints2D(points[0], endPoint), rayDistance))
                                {
                                    points[1] = endPoint;
                                }
                            }

                            // An overlap that still ends at the far point inside the other segment
                            // splits that segment into two branches from the far point. Both
                            // branches are offered to the caller.
                            if (points.Count != 1 && Geo.CompareTwoPoints2D(points[1], farPoint) && !Geo.CompareTwoPoints2D(points[1], other.Point1) && !Geo.CompareTwoPoints2D(points[1], other.Point2))
                            {
                                endIntersections.Points.Add(farPoint);
                                endIntersections.Segments.Add(new LineSegment(farPoint, other.Point1));
                                endIntersections.Points.Add(farPoint);
                                endIntersections.Segments.Add(new LineSegment(farPoint, other.Point2));
                            }
                        }

                        // CASO DE CORTE EN UN UNICO PUNTO
                        if (points.Count == 1 && IsNotEndpoint(other, origin) && IsNotEndpoint(other, farPoint) &&
                            IsValidIntersection(ray, points[0], other))
                        {
                            if (Geo.CompareTwoPoints2D(points[0], other.Point1) ||
                                Geo.CompareTwoPoints2D(points[0], other.Point2))
                            {
                                result.Segments.Add(other);
                                result.Points.Add(points[0]);
                                result.Distances.Add(Geo.GetDistanceBeetveenTwoPoints2D(origin, points[0]));
                            }
                            else
                            {
                                // A crossing inside the other segment splits it into two halves
                                // from the crossing point. Each half gets the same distance.
                                result.Segments.Add(new LineSegment(points[0], other.Point1));
                                result.Points.Add(points[0]);
                                result.Distances.Add(Geo.GetDistanceBeetveenTwoPoints2D(origin, points[0]));
                                result.Segments.Add(new LineSegment(points[0], other.Point2));
                                result.Points.Add(points[0]);
                                result.Distances.Add(Geo.GetDistanceBeetveenTwoPoints2D(origin, points[0]));
                            }
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// Devuelve las rectas candidatas a continuar el recorrido desde el punto dado
            /// </summary>
            /// <param name="segments">Lista de rectas a usar para establecer una referencia </param>
            /// <param name="segment">Linea actual</param>
            /// <param name="point">Punto a efectos de referencia para comprobar puntos de intersección</param>
            /// <returns>Las rectas candidatas</returns>
            private static List<LineSegment> GetCandidateSegments(List<LineSegment> segments, LineSegment segment, Point point)
            {
                //Punto donde se almacenan los puntos del corte
                List<Point> points = new List<Point>();
                List<LineSegment> result = new List<LineSegment>();
                // The ray runs from the far end of the current segment toward the point, so
                // overlaps that end at the point can be detected.
                LineSegment ray = new LineSegment(GetFarEndpoint(point, segment), point);
                foreach (LineSegment other in segments)
                {
                    if (Intersect.IntersectLineSegmentToLineSegment2D(ray, other, ref points, true))
                    {
                        // Segments with an end at the point, met in a single spot, continue the
                        // path as they are.
                        if (!IsNotEndpoint(other, point) && points.Count == 1)
                        {
                            result.Add(other);
                        }
                        else if (points.Count > 1 && Geo.CompareTwoPoints2D(points[1], point) &&
                                 !Geo.CompareTwoPoints2D(points[1], other.Point1) &&
                                 !Geo.CompareTwoPoints2D(points[1], other.Point2))
                        {
                            result.Add(new LineSegment(point, other.Point1));
                            result.Add(new LineSegment(point, other.Point2));
                        }
                    }
                    else
                    {
                        // Segments not met by the ray still count if exactly one end sits on the
                        // point.
                        if (Geo.CompareTwoPoints2D(point, other.Point1) && !Geo.CompareTwoPoints2D(point, other.Point2))
                        {
                            result.Add(other);
                        }
                        else if (Geo.CompareTwoPoints2D(point, other.Point2) && !Geo.CompareTwoPoints2D(point, other.Point1))
                        {
                            result.Add(other);
                        }
                    }
                }

                return result;
            }

            #region Funciones auxiliares

            /// <summary>
            /// Calcula y devuelve el angulo formado entre dos vectores dando el resultado en coordenadas positivas
            /// </summary>
            /// <param name="first">El primer vector a comparar</param>
            /// <param name="second">El segundo vector a comparar</param>
            /// <returns>El angulo positivo formado por ambos vectores</returns>
            private static double GetAngleDegrees(Vector first, Vector second)
            {
                double angle;
                angle = first.GetAngleBetween(second) * Constants.RAD_TO_DEG;

                // The angle is mirrored to 360 minus itself when the normalised cross product
                // points to positive Y. For vectors in the XY plane that cross product has no Y
                // part, and the base angle is returned.
                if (Compare.GT((first.GetNormal().Cross(second.GetNormal()).GetNormal()).Y, 0))
                {
                    angle = 360 - angle;
                }

                return angle;
            }

            /// <summary>
            /// Comprobar si el ángulo calculado no corresponde a rectas alineadas
            /// </summary>
            /// <param name="angle">El angulo a comprobar .</param>
            /// <returns>Devuelve true si el angulo no es ni 0 ni 180.</returns>
            private static bool IsNotAligned(double angle)
            {
                return
                    Compare.NZ(angle) && Compare.NE(angle, 180);
            }
            #endregion

            #region Selecters ec

            /// <summary>
            /// Comprueba si el angulo formado en el punto de referencia entre la linea y el punto es menor de 90 grados
            /// </summary>
            /// <param name="segment">La recta en referencia de los puntos</param>
            /// <param name="point">Punto a comprobar</param>
            /// <param name="reference">Punto de referencia</param>
            /// <returns>True si el angulo es menor de 90 grados</returns>
            private static bool IsWithinRightAngle(LineSegment segment, Point point, Point reference)
            {
                // Both vectors start from the segment end away from the reference. The result is
                // true when the point lies within 90 degrees of the reference direction, as seen
                // from that end.
                Vector v11 = new Vector(reference - GetFarEndpoint(reference, segment));
                Vector v12 = new Vector(point - GetFarEndpoint(reference, segment));
                double cmp1 = GetAngleDegrees(v11, v12);
                return !(Compare.GE(cmp1, 90));
            }

            /// <summary>
            /// Comprueba si la interseccion de la recta con el rayo es valida para la seleccion
            /// </summary>
            /// <param name="ray">Rayo</param>
            /// <param name="point">Punto a comprobar</param>
            /// <param name="segment">Recta de comprobación</param>
            /// <returns>True si la interseccion es valida</returns>
            private static bool IsValidIntersection(LineSegment ray, Point point, LineSegment segment)
            {
                Vector v1 = new Vector(ray.Point2 - ray.Point1);
                Vector v2 = new Vector(point - ray.Point1);
                double le = GetAngleDegrees(v1, v2);

                Point farPoint = GetFarEndpoint(point, segment);
                Vector v4 = new Vector(v1.Y, -v1.X, 0);
                // A point straight along the ray direction, at angle 0, is always accepted.
                if (!Compare.GT(le, 0))
                {
                    return true;
                }

                Vector v3 = new Vector(farPoint - point);
                double le1 = GetAngleDegrees(v4, v3);
                double ang2 = GetAngleDegrees(v1, v3);
                // This uses the same perpendicular sign rule as GetSignedAngleAtPoint. Only
                // branches whose signed angle lies strictly between 0 and 90 are accepted.
                if (Compare.LE(le1, 90))
                {
                    le = ang2 * -1;
                }
                else
                {
                    le = ang2;
                }

                if (Compare.LE(le, 0))
                {
                    return false;
                }

                if (Compare.GE(le, 90))
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Comprobar si el punto no coincide con ninguno de los extremos de la recta
            /// </summary>
            /// <param name="segment">La recta a comprobar</param>
            /// <param name="point">El punto de entrada</param>
            /// <returns>True si el punto no es extremo de la recta</returns>
            private static bool IsNotEndpoint(LineSegment segment, Point point)
            {
                return
                    !(Geo.CompareTwoPoints2D(point, segment.Point1) || Geo.CompareTwoPoints2D(point, segment.Point2));
            }

            /// <summary>
            /// Elimina los puntos repetidos en la lista de puntos elegida.
            /// </summary>
            /// <param name="points">la list inicial</param>
            private static void RemoveRepeatedPoints(System.Collections.IList points)
            {
                // comprobamos si para cada punto hay un punto igual mas adelante en la lista
                for (int r0 = 0; r0 < points.Count; r0++)
                {
                    // Later duplicates are removed from the end backwards, so the first occurrence
                    // and the order are kept. The loop is quadratic in the number of points.
                    for (int r1 = points.Count - 1; r1 > r0; r1--)
                    {
                        if (Geo.CompareTwoPoints2D((Point)points[r0], (Point)points[r1]))
                        {
                            // si es asi quitamos el punto repetido
                            points.RemoveAt(r1);
                        }
                    }
                }
            }
            #endregion
        }
        #endregion

        #region Información complementaria a las lineas
        /// <summary>
        /// Conjunto de intersecciones: distancias, puntos de intersección y lineas correspondientes
        /// </summary>
        private class IntersectionSet
        {
            /// <summary>
            /// Constructor para la clase IntersectionSet
            /// </summary>
            public IntersectionSet()
            {
                // The three lists are parallel. Entry i of Points, Segments and Distances describe
                // the same intersection, and removals must keep them aligned.
                Points = new List<Point>();
                Segments = new List<LineSegment>();
                Distances = new List<double>();
            }

            /// <summary>
            /// Coleccion con las distancias al punto de intersección
            /// </summary>
            public List<double> Distances { get; set; }

            /// <summary>
            /// Coleccion con los puntos de intersección
            /// </summary>
            public List<Point> Points { get; set; }

            /// <summary>
            /// coleccion con lineas de intersección
            /// </summary>
            public List<LineSegment> Segments { get; set; }
        }

        /// <summary>
        /// Excepcion producida durante el calculo geometrico del contorno
        /// </summary>
        private class GeometryException : System.Exception
        {
            /// <summary>
            /// Construye una instancia de GeometryException y guarda el informe de error
            /// </summary>
            /// <param name="message">Informe de error</param>
            public GeometryException(string message)
                : base(message)
            {
            }
        }
        #endregion
    }
}
