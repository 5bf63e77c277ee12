/*
 * Groups linear axes into sections keyed by marker text, and separately into groups keyed by
 * rounded slope. AddAxis fills both maps, so every axis should be added before
 * AnalyzeAxesIntersections. That method records, on each section axis, every axis of a different
 * slope that roughly intersects it, together with the distance from the axis start. DrawSections
 * places the sections left to right in name order.
 */
using System;
using System.Collections.Generic;
using Multicad;
using Multicad.DatabaseServices;
using Multicad.Geometry;
using Multicad.Symbols;

namespace Reinforcements.Frame {
    public class SectionCollection : IEnumerable<Section> {
        Dictionary<string, Section> _sections;
        Dictionary<double, List<LinearAxis>> _axisSlopes;

        #region Properties

        public IEnumerable<string> Names {
            get { return _sections.Keys; }
        }

        #endregion

        #region Constructor

        public SectionCollection() {
            _sections = new Dictionary<string, Section>();
            _axisSlopes = new Dictionary<double, List<LinearAxis>>();
        }

        #endregion

        #region Methods

        public void AddAxis(McObjectId objectId) {
            McAxisEntity multiAxis = (McAxisEntity)objectId.GetObject();
            if (multiAxis.Axis.TypeAxis == Axis_type.axialLinear){
                LinearAxis axis = new LinearAxis(multiAxis);
                // Axes with zero or infinite length are dropped and added to neither map.
                if (axis.Length == 0 || Double.IsInfinity(axis.Length)) return;
                // An axis with several markers joins several sections, and all of them share the
                // same LinearAxis object.
                foreach (string marker in axis.Markers) {
                    if (!_sections.ContainsKey(marker)) {
                        _sections.Add(marker, new Section(marker, axis));
                    } else {
                        _sections[marker].Axes.Add(axis);
                    }
                }
                // Slopes are already rounded to two decimals, so nearly parallel axes land in one
                // group.
                if (!_axisSlopes.ContainsKey(axis.AxisSlope)) {
                    List<LinearAxis> parallelAxes = new List<LinearAxis>();
                    parallelAxes.Add(axis);
                    _axisSlopes.Add(axis.AxisSlope, parallelAxes);
                } else {
                    _axisSlopes[axis.AxisSlope].Add(axis);
                }
            }
        }

        public void AnalyzeAxesIntersections() {
            foreach (Section section in _sections.Values) {
                foreach (LinearAxis sectionAxis in section.Axes) {
                    foreach (double slope in _axisSlopes.Keys) {
                        // Axes with the same rounded slope are treated as parallel and are never
                        // tested for intersection.
                        if (slope != sectionAxis.AxisSlope) {
                            foreach (LinearAxis axis in _axisSlopes[slope]) {
                                // Axes named like the section itself are skipped; Name is the
                                // axis's first marker.
                                if (axis.Name != section.Name && Geometry.CanAxesIntersect(sectionAxis, axis)) {
                                    Point3d intersectionPoint;
                                    if (Geometry.IsRoughlyAxisIntersection(sectionAxis, axis, out intersectionPoint)) {
                                        Section.RelativeAxisIntersection intersection = new Section.RelativeAxisIntersection();
                                        intersection.Axis = axis;
                                        // Measured from the normalized start, so distances grow
                                        // along +X or +Y for axis-aligned axes.
                                        intersection.DistanceFromOrigin = sectionAxis.StartPoint.DistanceTo(intersectionPoint);
                                        sectionAxis.CrossingAxes.Add(intersection);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public void DrawSections(Point3d pointForSections) {
            // Spacing in drawing units. The next section starts 20000 plus the current section's
            // length further along X; for example, after a section 5000 long it starts 25000
            // further on.
            double distBetweenSections = 20000;
            Point3d pntForSection = pointForSections;
            if (_sections.Count == 0) {
                return;
            }
            List<string> names = new List<string>();
            names.AddRange(Names);
            // This is a string sort, so "10" comes before "2".
            names.Sort();
            foreach (string name in names) {
                Section section = _sections[name];
                section.Draw(pntForSection);
                pntForSection = pntForSection.Add(new Vector3d(distBetweenSections + section.Length, 0, 0));
            }
        }

        public bool HasElement(FrameElementInsert element) {
            bool hasElement = false;
            // The break leaves only the innermost loop; the result is true if any position on any
            // axis of any section holds the element.
            foreach (Section section in this) {
                foreach (LinearAxis axis in section.Axes) {
                    foreach (Section.PositionOnAxis positionOnAxis in axis.ObjectsOnAxis) {
                        if (positionOnAxis.FrameElement == element) {
                            hasElement = true;
                            break;
                        }
                    }
                }
            }
            return hasElement;
        }

        #endregion

        #region Indexing methods

        public IEnumerator<Section> GetEnumerator() {
            return _sections.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public Section this[String sectionName] {
            get {
                // An unknown name throws IndexOutOfRangeException; the setter adds or replaces
                // without any check.
                if (!_sections.ContainsKey(sectionName)) throw new IndexOutOfRangeException();
                return _sections[sectionName];
            }
            set {
                _sections[sectionName] = value;
            }
        }

        public void Remove(string sectionName) {
            // Removing a name that is not present does nothing.
            if (_sections.ContainsKey(sectionName)) {
                _sections.Remove(sectionName);
            }
        }

        public int Count {
            get { return _sections.Count ; }
        }

        #endregion

    }
}
