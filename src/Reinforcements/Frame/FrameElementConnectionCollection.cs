/*
 * Finds frame joints through shared points. Every added element registers its key points under
 * Geometry.RoundPoint, and any point held by two or more elements becomes a list of connections.
 * At a point with a column, that column is the parent of every other element there; without a
 * column, exactly two elements are connected first to second, and points with more are skipped.
 * Lookups by element or by column return all connections at that element's key points, and
 * enumeration flattens every list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Multicad.Geometry;

namespace Reinforcements.Frame
{
    public class FrameElementConnectionCollection : IEnumerable<FrameElementConnection>
    {

        public FrameElementConnectionCollection()
        {
            RoundedConnectionPoints = new Dictionary<Point3d, List<FrameElementInsert>>();
            _connections = new Dictionary<Point3d, List<FrameElementConnection>>();
        }

        /// <summary>
        /// Accumulates across AddToConnections calls and is not cleared here, so adding the same
        /// elements again lists them twice at their points.
        /// </summary>
        public Dictionary<Point3d, List<FrameElementInsert>> RoundedConnectionPoints { get; set; }

        /// <summary>
        /// Rebuilt from the whole point map at the end of each AddToConnections call; empty before
        /// the first call.
        /// </summary>
        private Dictionary<Point3d, List<FrameElementConnection>> _connections;



        public void AddToConnections(List<FrameElementInsert> frameElementsList)
        {

            foreach (FrameElementInsert frameElement in frameElementsList)
            {
                if (frameElement is BeamInsert)
                {
                    BeamInsert beam = (BeamInsert)frameElement;

                    // Beams whose StrTheType contains "Slab" (case-sensitive) register no points
                    // and so join no connection.
                    if (!beam.StrTheType.Contains("Slab"))
                    {
                        AddToRoundedConnectionPoints(beam.PntOrigin, beam);
                        AddToRoundedConnectionPoints(beam.PntEnd, beam);

                        foreach (Point3d inwardPoint in InwardPoints(beam))
                            AddToRoundedConnectionPoints(inwardPoint, beam);
                    }

                }
                else
                if (frameElement is ColumnInsert)
                {
                    ColumnInsert column = (ColumnInsert)frameElement;

                    // Columns and parts register only their origin point.
                    AddToRoundedConnectionPoints(column.PntOrigin, column);

                }
                else
                if (frameElement is PartInsert)
                {

                    PartInsert part = (PartInsert)frameElement;

                    AddToRoundedConnectionPoints(part.PntOrigin, part);

                }
            }

            _connections = GetConnections();


        }



        /// <summary>
        /// Список всех вхождений элемента frameElement в соединения
        /// </summary>
        /// <param name="frameElement">Исходный элемент</param>
        /// <returns></returns>
        public List<FrameElementConnection> ConnectionsOf(FrameElementInsert frameElement)
        {
            List<FrameElementConnection> list = new List<FrameElementConnection>();

            // Other element types, parts included, get an empty list.
            if (frameElement is ColumnInsert)
            {

                Point3d keyPoint = Geometry.RoundPoint(frameElement.PntOrigin);

                if (_connections.ContainsKey(keyPoint))
                {
                    // The list holds every connection at that point, including ones between other
                    // elements that share it.
                    list.AddRange(_connections[keyPoint]);
                }

            }



            if (frameElement is BeamInsert)
            {
                BeamInsert beam = (BeamInsert)frameElement;

                Point3d startPoint = Geometry.RoundPoint(beam.PntOrigin);

                if (_connections.ContainsKey(startPoint))
                {
                    list.AddRange(_connections[startPoint]);
                }

                Point3d endPoint = Geometry.RoundPoint(beam.PntEnd);

                if (_connections.ContainsKey(endPoint))
                {
                    list.AddRange(_connections[endPoint]);
                }

                // The points 210 inward from both ends are registered in AddToConnections too.
                foreach (Point3d inwardPoint in InwardPoints(beam))
                {
                    Point3d keyPoint = Geometry.RoundPoint(inwardPoint);
                    if (_connections.ContainsKey(keyPoint))
                    {
                        list.AddRange(_connections[keyPoint]);
                    }
                }
            }


            return list;

        }

        /// <summary>
        /// Joins the connections at each insert's origin; a column with no connections gives an
        /// empty list.
        /// </summary>
        public List<FrameElementConnection> ConnectionsOf(Column column)
        {
            List<FrameElementConnection> list = new List<FrameElementConnection>();

            foreach (ColumnInsert columnInsert in column)
            {
                Point3d keyPoint = Geometry.RoundPoint(columnInsert.PntOrigin);
                if (_connections.ContainsKey(keyPoint))
                {
                    list.AddRange(_connections[keyPoint]);
                }
            }

            return list;
        }

        private bool HasColumn(List<FrameElementInsert> listOfElements, out ColumnInsert column)
        {
            // The first column in list order is returned, so other columns at the same point
            // become its children.
            foreach (FrameElementInsert frameElementInsert in listOfElements)
            {
                if (frameElementInsert is ColumnInsert)
                {
                    column = (ColumnInsert)frameElementInsert;

                    return true;

                }

            }

            column = null;

            return false;
        }

        public IEnumerator<FrameElementConnection> GetEnumerator()
        {
            // Each call builds a new flattened list in the dictionary's key order, and enumeration
            // walks that list.
            List<FrameElementConnection> list = new List<FrameElementConnection>();

            foreach (Point3d point3d in _connections.Keys)
            {
                list.AddRange(_connections[point3d]);
            }


            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #region Private Methods
        /// <summary>
        /// The two points 210 units inward from the beam's ends along its axis.
        /// </summary>
        private static Point3d[] InwardPoints(BeamInsert beam)
        {
            // The direction is divided by its length, so both points sit 210 along the axis
            // whatever the vector's length. Example: origin (0,0,0), end (6000,0,0) and direction
            // (1000,0,0) give (210,0,0) and (5790,0,0).
            return new[] { beam.PntOrigin + beam.VecDirection * 210 / beam.VecDirection.Length, beam.PntEnd - beam.VecDirection * 210 / beam.VecDirection.Length };
        }

        private void AddToRoundedConnectionPoints(Point3d point, FrameElementInsert frameElement)
        {
            Point3d roundedConnectionPoint = Geometry.RoundPoint(point);

            if (!RoundedConnectionPoints.ContainsKey(roundedConnectionPoint))
            {
                RoundedConnectionPoints.Add(roundedConnectionPoint, new List<FrameElementInsert>());
            }

            // No duplicate check, so an element registered twice is listed twice at that point.
            RoundedConnectionPoints[roundedConnectionPoint].Add(frameElement);

        }

        private Dictionary<Point3d, List<FrameElementConnection>> GetConnections()
        {
            Dictionary<Point3d, List<FrameElementConnection>> roundedConnections = new Dictionary<Point3d, List<FrameElementConnection>>();


            foreach (KeyValuePair<Point3d, List<FrameElementInsert>> connectionPoint in RoundedConnectionPoints)
            {
                // A point touched by only one element is not a joint.
                if (connectionPoint.Value.Count >= 2)
                {
                    List<FrameElementConnection> connections = new List<FrameElementConnection>();


                    ColumnInsert columnInsert = null;

                    if (HasColumn(connectionPoint.Value, out columnInsert))
                    {
                        foreach (FrameElementInsert frameElement in connectionPoint.Value)
                        {
                            // Reference comparison, so only that one column instance is left out
                            // as a child.
                            if (frameElement != columnInsert)
                            {
                                FrameElementConnection frameElementConnection = new FrameElementConnection(columnInsert, frameElement, connectionPoint.Key);
                                connections.Add(frameElementConnection);
                            }

                        }
                    }
                    else if (connectionPoint.Value.Count> 2)
                    {

                        // Three or more elements with no column give no connections at that point.
                        continue;
                    }
                    else
                    {
                        FrameElementConnection frameElementConnection = new FrameElementConnection(connectionPoint.Value[0], connectionPoint.Value[1], connectionPoint.Key);
                        connections.Add(frameElementConnection);
                    }


                    // Sorting here means ConnectionsOf returns each point's connections in
                    // FrameElementConnectionCompare order.
                    connections.Sort(FrameElementComparer.FrameElementConnectionCompare);

                    roundedConnections.Add(connectionPoint.Key, connections);
                }
            }

            return roundedConnections;
        }



        #endregion
    }
}
