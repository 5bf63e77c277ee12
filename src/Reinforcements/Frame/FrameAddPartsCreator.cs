/*
 * Adds the extra parts that frame connections need but do not yet have. The constructor copies the
 * frame's columns, elements, vertical positions and connections, and indexes the frame's existing
 * parts by rounded origin. AddParts first builds connections between vertically stacked columns.
 * It then processes those new connections and the frame's own connections, skipping connections
 * whose child is already a part. For each connection, PartParamReader supplies the part types
 * needed, and a part is placed only where no satisfying part exists at the same rounded point.
 */
using System;
using System.Collections.Generic;
using Multicad;
using Multicad.DatabaseServices;
using Multicad.Geometry;

namespace Reinforcements.Frame {
    public class FrameAddPartsCreator : FrameData {
        #region Fields

        PartParamReader partParamReader;
        /// <summary>
        /// Keyed by rounded origin, so parts whose coordinates differ only below the rounding
        /// precision share one bucket.
        /// </summary>
        Dictionary<Point3d, List<PartInsert>> roundedPartPoints;

        #endregion

        #region Constructor

        public FrameAddPartsCreator(Frame frame) {
            roundedPartPoints = new Dictionary<Point3d, List<PartInsert>>();
            ColumnInserts = frame.ColumnInserts;
            FrameElements = frame.FrameElements;
            ColumnVerticalPositions = frame.ColumnVerticalPositions;
            Connections = frame.Connections;
            foreach (PartInsert part in frame.Parts) {
                Point3d roundedPoint = Geometry.RoundPoint(part.PntOrigin);
                if (!roundedPartPoints.ContainsKey(roundedPoint)) {
                    List<PartInsert> pointParts = new List<PartInsert>();
                    roundedPartPoints.Add(roundedPoint, pointParts);
                }
                roundedPartPoints[roundedPoint].Add(part);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// If the reader throws, the error is printed with the connection point and the list stays
        /// empty, so nothing is placed for that connection.
        /// </summary>
        void FigureOutAdditionalParts(FrameElementConnection connection) {
            List<FrameElementConnection.AdditionalPartsParams> allAdditionalPartsParams = new List<FrameElementConnection.AdditionalPartsParams>();
            try {
                allAdditionalPartsParams = partParamReader.GetListOfAddPartParamsOfConnection(connection);
            } catch (Exception e) {
                PlatformOperations.WriteLine(e.Message + ". Координаты соединения: " + connection.ConnectionPoint.ToString());
            }

            foreach (FrameElementConnection.AdditionalPartsParams partTypeParams in allAdditionalPartsParams) {
                // Entries without a UID are skipped.
                if (string.IsNullOrEmpty(partTypeParams.UID)) continue;
                List<FrameElementConnection.PartPlacementParameters> partPlacements = connection.GetListOfPartPlacement(partTypeParams);
                foreach (FrameElementConnection.PartPlacementParameters partPlacementProperties in partPlacements) {
                    if (!AlreadyHasPart(partPlacementProperties)) {
                        PlaceAdditionalParts(partPlacementProperties);
                    }
                }
            }
        }

        /// <summary>
        /// Any failure creating or setting up a part is printed and only that part is skipped.
        /// </summary>
        void PlaceAdditionalParts(FrameElementConnection.PartPlacementParameters partPlacementProperties) {
            try {
                McObjectId partId = DbInserter.CreatePart(partPlacementProperties.UID, partPlacementProperties.DbMark);
                partId.GetObject().Cast<McDbObject>();
                // Setting the wrapper's properties positions, orients and levels the newly
                // inserted part.
                PartInsert partInstance = new PartInsert(partId);
                partInstance.PntOrigin = partPlacementProperties.PntOrigin;
                partInstance.VecDirection = partPlacementProperties.VecDirection;
                Utils.SetView(partInstance.MultiObject, partPlacementProperties.View);
                partInstance.StrLevel = partPlacementProperties.StrLevel;
                partInstance.YDistanceFromLevel = partPlacementProperties.YDistanceFromLevel;
            } catch (Exception e) {
                PlatformOperations.WriteLine(e.Message);
            }
        }

        public void AddParts() {
            // The reader is created lazily and reused across every connection in this call and any
            // later call.
            if (partParamReader == null) partParamReader = new PartParamReader();
            // Nothing to do when the frame has neither columns nor frame elements.
            if (ColumnInserts.Count == 0 && FrameElements.Count == 0) return;
            List<FrameElementConnection> newConnections = new List<FrameElementConnection>();
            Column lowerColumn = new Column();
            // -1 makes the first entry start a new column stack, provided no column number is -1.
            int lastColumnNumber = -1;
            // Consecutive keys with the same ColumnNumber are treated as one stack, and each entry
            // is joined to the one before it; only the first Column in each list is used. Example:
            // numbers 1,1,1,2 give connections (1st,2nd) and (2nd,3rd), and the lower member of
            // each is marked not top. The entry numbered 2 only starts a new stack.
            foreach (CompoundPosition position in ColumnVerticalPositions.Keys) {
                Column column = ColumnVerticalPositions[position][0];
                if (column.ColumnNumber != lastColumnNumber) {
                    lowerColumn = column;
                    lastColumnNumber = column.ColumnNumber;
                    continue;
                }
                lowerColumn.IsTop = false;
                FrameElementConnection newConnection = new FrameElementConnection(lowerColumn.First(), column.First());
                newConnections.Add(newConnection);
                lowerColumn = column;
            }
            foreach (FrameElementConnection newConnection in newConnections) {
                FigureOutAdditionalParts(newConnection);
            }
            foreach (FrameElementConnection connection in Connections) {
                // Connections whose child element is a part are skipped.
                if (connection.ChildElement is PartInsert) {
                    continue;
                }
                FigureOutAdditionalParts(connection);
            }
        }

        /// <summary>
        /// An existing part counts only if it sits at the same rounded point and PartSatisfies
        /// accepts it.
        /// </summary>
        bool AlreadyHasPart(FrameElementConnection.PartPlacementParameters parameters) {
            Point3d roundedPoint = Geometry.RoundPoint(parameters.PntOrigin);
            if (roundedPartPoints.ContainsKey(roundedPoint)) {
                foreach (PartInsert existingPart in roundedPartPoints[roundedPoint]) {
                    if (parameters.PartSatisfies(existingPart)) {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion
    }
}
