/*
 * Models one cross-section through a frame and draws it into the drawing. It holds a name, the
 * axes it runs along and a map from level names to heights. Length is the longest finite axis
 * length, and MinLevel and MaxLevel span the level heights. Draw copies the first axis as a
 * horizontal baseline and the crossing axes as vertical lines. It then places copies of the
 * elements that sit on the section's levels, using a view chosen from their direction. While doing
 * so it collects level marks, column heights, joint codes and dimension points, and afterwards
 * emits the title, notes, marks and two dimension chains.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Multicad;
using Multicad.Symbols;
using Multicad.DatabaseServices;
using Multicad.Geometry;

namespace Reinforcements.Frame
{
    public class Section
    {
        public string Name { get; set; }
        public List<LinearAxis> Axes { get; set; }
        private Dictionary<string, double> _levels;
        public Dictionary<string, double> Levels { get { return _levels; } }
        public double Length
        {
            get
            {
                // Infinite axis lengths are skipped. With no finite axis, the result is 0.
                double maximalLength = 0;
                foreach (LinearAxis axis in Axes)
                {
                    if (!double.IsInfinity(axis.Length))
                    {
                        if (axis.Length > maximalLength)
                        {
                            maximalLength = axis.Length;
                        }
                    }
                }
                return maximalLength;
            }
        }
        public double MinLevel
        {
            get
            {
                // With no levels this stays +Infinity, and MaxLevel stays −Infinity. Draw returns
                // before using them in that case.
                double minLevel = double.PositiveInfinity;
                foreach (string key in Levels.Keys)
                {
                    if (Levels[key] < minLevel)
                    {
                        minLevel = Levels[key];
                    }
                }
                return minLevel;
            }
        }
        public double MaxLevel
        {
            get
            {
                double maxLevel = double.NegativeInfinity;
                foreach (string key in Levels.Keys)
                {
                    if (Levels[key] > maxLevel)
                    {
                        maxLevel = Levels[key];
                    }
                }
                return maxLevel;
            }
        }

        /// <summary>
        /// Pairs an element with its distance along the axis. Draw uses that distance as the
        /// element's X offset from the section point.
        /// </summary>
        public struct PositionOnAxis
        {
            public double DistanceFromOrigin;
            public FrameElementInsert FrameElement;
        }
        /// <summary>
        /// Draw uses the distance as the X position of the crossing axis on the section.
        /// </summary>
        public struct RelativeAxisIntersection
        {
            public double DistanceFromOrigin;
            public LinearAxis Axis;
        }

        /// <summary>
        /// The given axis becomes Axes[0], which Draw copies as the baseline. Because of that, Axes
        /// is never empty after construction.
        /// </summary>
        public Section(string name, LinearAxis axis)
        {
            this.Name = name;
            this.Axes = new List<LinearAxis>();
            this._levels = new Dictionary<string, double>();
            this.Axes.Add(axis);
        }

        public void AddLevels(FrameElementInsert element)
        {
            foreach (KeyValuePair<string, double> pair in element.Levels)
            {
                // The first height stored under a name wins. Example: with A=0 already present, an
                // element carrying A=100 and B=300 adds only B=300.
                if (!this.Levels.ContainsKey(pair.Key))
                {
                    this.Levels.Add(pair.Key, pair.Value);
                }
            }
        }

        public void Draw(Point3d pntForSection)
        {
            System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
            
            // The axis entity is copied so the original stays in place. Only the copy is moved to
            // run from the section point along +X for Length.
            McObjectId sectionAxisId = PlatformOperations.Copy(this.Axes[0].Entity.ID);
            McAxisEntity sectionAxis = (McAxisEntity)sectionAxisId.GetObject();
            McBasicAxis.McAxisSpecificLinear linearAxis = (McBasicAxis.McAxisSpecificLinear)sectionAxis.Axis;
            Point3d pnt1 = new Point3d(pntForSection.X, pntForSection.Y, pntForSection.Z);
            Point3d pnt2 = new Point3d(pntForSection.X + this.Length, pntForSection.Y, pntForSection.Z);
            linearAxis.setPoints(pnt1, pnt2);
            McEntity ent = sectionAxis;
            ent.DbEntity.Layer = "CS_UNPLOTTED";
            ent.DbEntity.Update();
            // Without levels, only the baseline is drawn. This return also keeps the infinite
            // MinLevel and MaxLevel out of the geometry below.
            if (_levels.Count == 0)
            {
                return;
            }
            double positionNoteLevel = 400;
            // Keyed by axis name, so an axis crossing several section axes is drawn once.
            HashSet<string> drawnCrossingAxes = new HashSet<string>();
            // Keyed by absolute Y, so the first label recorded for a height is the one shown.
            Dictionary<double, string> levelsToOutput = new Dictionary<double, string>();
            Dictionary<Point3d, string> lowerJoints = new Dictionary<Point3d, string>();
            // Column bottoms and tops feed the low and high level marks. Part heights feed the
            // right dimension chain, and beam heights feed the left one.
            HashSet<double> heightNoteLevelsColumn = new HashSet<double>();
            HashSet<double> heightNoteLevelsBeam = new HashSet<double>();
            HashSet<double> heightNoteLevelsPart = new HashSet<double>();
            foreach (LinearAxis axis in this.Axes)
            {
                foreach (RelativeAxisIntersection intersection in axis.CrossingAxes)
                {
                    if (!drawnCrossingAxes.Contains(intersection.Axis.Name))
                    {
                        McObjectId axisId = PlatformOperations.Copy(intersection.Axis.Entity.ID);
                        McAxisEntity sectionCrossingAxis = (McAxisEntity)axisId.GetObject();
                        McBasicAxis.McAxisSpecificLinear crossingLinearAxis = (McBasicAxis.McAxisSpecificLinear)(sectionCrossingAxis.Axis);
                        // The copied crossing axis becomes vertical: its end sits at MinLevel and
                        // its start at the top value set just below.
                        crossingLinearAxis.EndPoint = new Point3d(pntForSection.X + intersection.DistanceFromOrigin, pntForSection.Y + this.MinLevel, pntForSection.Z);
                        double axisLength = this.MaxLevel;
                        // When all levels are equal the line would have zero length, so its top
                        // becomes MinLevel + 200. Example: levels all 0 give a line from 0 to 200.
                        if (this.MinLevel == this.MaxLevel)
                        {
                            axisLength = this.MinLevel + 200;
                        }
                        crossingLinearAxis.StartPoint = new Point3d(pntForSection.X + intersection.DistanceFromOrigin, pntForSection.Y + axisLength, pntForSection.Z);
                        sectionCrossingAxis.DbEntity.Update();
                        drawnCrossingAxes.Add(intersection.Axis.Name);
                        if (axisLength > positionNoteLevel)
                        {
                            positionNoteLevel = axisLength;
                        }
                    }
                }
                foreach (PositionOnAxis objectOnAxis in axis.ObjectsOnAxis)
                {
                    foreach (string levelKey in this.Levels.Keys)
                    {
                        Dictionary<string, double> objectLevels = objectOnAxis.FrameElement.Levels;
                        // Levels match by exact equality of height values. Any element whose type
                        // text contains "Slab" is skipped.
                        if (objectLevels.ContainsValue(this.Levels[levelKey]) && !(objectOnAxis.FrameElement.StrTheType.Contains("Slab")))
                        {
                            bool objectIsVertical = Geometry.IsRoughlyParallel(objectOnAxis.FrameElement.VecDirection, axis.Direction);
                            // An element is placed if it is a column or if its direction is
                            // roughly parallel to the axis.
                            if (objectOnAxis.FrameElement.StrTheType == "Column" || objectIsVertical)
                            {
                                FrameElementConnection.RelativeDirection relDirection = Geometry.VectorsRelativeDirection(objectOnAxis.FrameElement.VecDirection, axis.Direction);
                                McObjectId objId = PlatformOperations.Copy(objectOnAxis.FrameElement.MultiObject.ID);
                                FrameElementInsert element = new FrameElementInsert(objId);
                                // The view follows the element's direction relative to the axis.
                                // Any relative direction not listed leaves the copy's view
                                // unchanged.
                                if (relDirection == FrameElementConnection.RelativeDirection.CoDirectional)
                                {
                                    element.SetView(FrameElementInsert.View.Facade);
                                }
                                else
                                {
                                    if (relDirection == FrameElementConnection.RelativeDirection.ContrDirectional)
                                    {
                                        element.SetView(FrameElementInsert.View.Back);
                                    }
                                    else if (relDirection == FrameElementConnection.RelativeDirection.Perpendicular)
                                    {
                                        element.SetView(FrameElementInsert.View.RightSection);
                                    }
                                    else if (relDirection == FrameElementConnection.RelativeDirection.ContrPerpendicular)
                                    {
                                        element.SetView(FrameElementInsert.View.Section);
                                    }
                                }
                                element.VecDirection = new Vector3d(1, 0, 0);
                                // X is the distance along the axis, and Y is the matched level
                                // height, both measured from the section point.
                                Point3d newPnt = new Point3d(pntForSection.X + objectOnAxis.DistanceFromOrigin, pntForSection.Y + this.Levels[levelKey], pntForSection.Z);
                                element.PntOrigin = newPnt;
                                // The final origin is the level point moved up by the element's
                                // YDistanceFromLevel. newPnt itself stays at the level and is used
                                // for the notes and heights below.
                                element.PntOrigin = newPnt.Add(new Vector3d(0, element.YDistanceFromLevel, 0));

                                if (objectOnAxis.FrameElement is ColumnInsert)
                                {
                                    ColumnInsert column = new ColumnInsert(objId);
                                    Utils.CreatePositionNote(column.RfPosition, newPnt.Add(new Vector3d(0, column.H / 2, 0)), Utils.DefaultPositionNoteRightOffset, -Utils.DefaultPositionNoteTopOffset);
                                    ColumnInsert columnOnSection = (ColumnInsert)objectOnAxis.FrameElement;
                                    double jointOffset = 0;
                                    // Lower joint codes "520" and "720" raise the recorded bottom
                                    // and top by 20. Example: Y = 1000 and H = 4800 give 1020 and
                                    // 5820.
                                    if (columnOnSection.DbLowerJoint == "520" || columnOnSection.DbLowerJoint == "720")
                                    {
                                        jointOffset = 20;
                                    }
                                    heightNoteLevelsColumn.Add(newPnt.Y + jointOffset);
                                    heightNoteLevelsPart.Add(newPnt.Y + jointOffset);

                                    heightNoteLevelsColumn.Add(newPnt.Y + jointOffset + columnOnSection.H);
                                    heightNoteLevelsPart.Add(newPnt.Y + jointOffset + columnOnSection.H);

                                    // Only the first column found at a point keeps its joint code.
                                    if (!lowerJoints.ContainsKey(newPnt))
                                    {
                                        lowerJoints.Add(newPnt, column.DbLowerJoint);
                                    }
                                    // Уровни коротышей
                                    if (relDirection == FrameElementConnection.RelativeDirection.CoDirectional ||
                                        relDirection == FrameElementConnection.RelativeDirection.ContrDirectional)
                                    {
                                        // Console levels are recorded only for co- or
                                        // contra-directional columns. Example: base 1020,
                                        // HConsole1 3000, HConsole2 3300 and FloorCount 2 give
                                        // 4020 and 7320.
                                        for (int i = 0; i < columnOnSection.FloorCount; i++)
                                        {
                                            double levelValue = (newPnt.Y + jointOffset + columnOnSection.HConsole1 + columnOnSection.HConsole2 * i);
                                            if (!levelsToOutput.ContainsKey(levelValue))
                                            {
                                                levelsToOutput.Add(levelValue, "в. к.");
                                            }
                                        }
                                    }
                                }
                                else if (objectOnAxis.FrameElement is BeamInsert)
                                {
                                    // The rAngle property of the copied beam is set to 0. Only
                                    // beams of type "Diafragm" add their bottom and top to the
                                    // left chain.
                                    Utils.SetProperty(objId, "rAngle", 0);
                                    BeamInsert beamOnSection = (BeamInsert)objectOnAxis.FrameElement;
                                    if (beamOnSection.StrTheType == "Diafragm")
                                    {
                                        heightNoteLevelsBeam.Add(newPnt.Y + beamOnSection.H);
                                        heightNoteLevelsBeam.Add(newPnt.Y);
                                    }
                                }
                                else if (objectOnAxis.FrameElement is PartInsert)
                                {
                                    PartInsert part = (PartInsert)objectOnAxis.FrameElement;
                                    Utils.SetProperty(element.MultiObject.ID, "ZOrder", 4200);
                                    // A part adds a level mark labelled with its position only for
                                    // the three listed positions, and only if no label is already
                                    // stored at that height.
                                    if (!levelsToOutput.ContainsKey(newPnt.Y))
                                    {
                                        if (part.RfPosition == "ТК-3"
                                            || part.RfPosition == "МС-15"
                                            || part.RfPosition == "ОКС1*")
                                        {
                                            levelsToOutput.Add(newPnt.Y, part.RfPosition);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //Отображение отметок уровней//
            Point3d titlePoint = new Point3d((pnt1.X + pnt2.X) / 2, 3000 + pnt1.Y + positionNoteLevel, pnt1.Z);
            // The title is centred over the baseline and raised 3000 above the highest
            // crossing-axis top.
            Utils.CreateSectionMark(this.Name, titlePoint, true);

            Point3d jointsNotePoint = new Point3d(pnt1.X, -6000 + pnt1.Y, pnt1.Z);
            Utils.CreateSectionMark("Все необозначенные стыки принимать Ст. 1, 4.50", jointsNotePoint, false);

            foreach (double key in levelsToOutput.Keys)
            {
                // Marks use heights relative to the section point, so a stored Y of 5020 with a
                // section at Y = 1000 reads 4020.
                double mark = key - pntForSection.Y;
                Utils.CreateLevelMark(mark, levelsToOutput[key], pnt1.Add(new Vector3d(0, mark, 0)), 2);
            }

            // The MaxValue and MinValue sentinels surviving the loop means no column was placed,
            // so the column marks are skipped.
            double minHeightNoteLevel = double.MaxValue;
            double maxHeightNoteLevel = double.MinValue;
            foreach (double height in heightNoteLevelsColumn)
            {
                if (height < minHeightNoteLevel)
                {
                    minHeightNoteLevel = height;
                }
                if (height > maxHeightNoteLevel)
                {
                    maxHeightNoteLevel = height;
                }
            }
            if (minHeightNoteLevel != double.MaxValue)
            {
                Point3d heightLevelPoint = pnt2.Add(new Vector3d(0, minHeightNoteLevel - pnt2.Y, 0));
                Utils.CreateLevelMark((minHeightNoteLevel - pnt2.Y), "низ кол.", heightLevelPoint, 4);

                // The second mark sits 600 above the lowest column bottom. Example: a bottom at
                // relative 20 puts it at 620.
                double foundationTopOffset = 600;
                Point3d foundationTopPoint = pnt2.Add(new Vector3d(0, (foundationTopOffset + minHeightNoteLevel - pnt2.Y), 0));
                Utils.CreateLevelMark(foundationTopOffset + (minHeightNoteLevel - pnt2.Y), "Верх фунд.", foundationTopPoint, 1);
            }
            if (maxHeightNoteLevel != double.MinValue)
            {
                Point3d heightLevelPoint = pnt2.Add(new Vector3d(0, maxHeightNoteLevel - pnt2.Y, 0));
                Utils.CreateLevelMark((maxHeightNoteLevel - pnt2.Y), "верх кол.", heightLevelPoint, 1);
            }
            //Вывод заметок к стыкам//
            bool dashNoteDrawn = false;
            // Code "-" gets a note only the first time it appears, and code "520" gets none. Other
            // codes keep the default texts unless one of the checks below replaces them.
            foreach (Point3d key in lowerJoints.Keys)
            {
                string lowerJoint = lowerJoints[key];
                if (lowerJoint == "-")
                {
                    if (dashNoteDrawn)
                    {
                        continue;
                    }
                    else
                    {
                        dashNoteDrawn = true;
                    }
                }
                if (lowerJoint != "520")
                {
                    string mainText = "Cт 1, 4.50";
                    string secondaryText = "вып. 2-15";
                    if (lowerJoint == "6")
                    {
                        mainText = "Cт 1, 6";
                    }
                    if (lowerJoint == "8")
                    {
                        mainText = "Cт 1, 8";
                    }
                    if (lowerJoint == "720")
                    {
                        mainText = "Cт 1, 4.70";
                    }
                    if (lowerJoint == "4")
                    {
                        mainText = "у. 2";
                        secondaryText = "вып. 6-1";
                    }
                    if (lowerJoint == "-")
                    {
                        mainText = "1";
                        secondaryText = "вып. 6-1";
                    }
                    Utils.CreateNodeNote(mainText, secondaryText, key);
                }
            }

            //Цепочка размеров высоты колонн
            List<Point3d> points = new List<Point3d>();
            // The column-height chain runs 4000 to the right of the baseline end. Heights come
            // from a set, so repeated values add one point only.
            foreach (double level in heightNoteLevelsPart)
            {
                points.Add(new Point3d(pnt2.X + 4000, level, pnt2.Z));
            }
            Utils.CreateDimensionChain(points, -Utils.DefaultDimensionLineShift);

            //Цепочка размеров высоты балок
            List<Point3d> beamPoints = new List<Point3d>();
            // The beam chain runs 4000 to the left of the baseline start, with the line shift of
            // the opposite sign to the column chain.
            foreach (double level in heightNoteLevelsBeam)
            {
                beamPoints.Add(new Point3d(pnt1.X - 4000, level, pnt1.Z));
            }
            Utils.CreateDimensionChain(beamPoints, Utils.DefaultDimensionLineShift);

            // Writes the elapsed milliseconds of the whole Draw call to the debug output.
            PlatformOperations.WriteLine(PlatformOperations.DebugMessageWriteMedia.Debug, "Время создания разреза {0}: {1}",
                this.Name, stopwatch.ElapsedMilliseconds);
        }
    }
}
