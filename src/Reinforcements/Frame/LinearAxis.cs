/*
 * Wraps a linear axis drawing object and normalizes its direction so it never points along -X or
 * -Y. For such axes the direction is negated, start and end are swapped, and _reversed records the
 * flip, so the StartPoint and EndPoint setters write back to the matching end of the drawing
 * object. The marker texts are cached, and Name is the first marker. CrossingAxes and
 * ObjectsOnAxis start empty and are filled by section analysis.
 */
using System.Collections.Generic;
using Multicad.DatabaseServices;
using Multicad.Geometry;
using Multicad.Symbols;
using System;

namespace Reinforcements.Frame {
    public class LinearAxis {
        McBasicAxis.McAxisSpecificLinear _multiAxis;
        Point3d _startPoint, _endPoint;
        Vector3d _direction;
        List<string> _markers;
        bool _reversed;

        public LinearAxis(McAxisEntity multicadAxis) {
            _multiAxis = (McBasicAxis.McAxisSpecificLinear)multicadAxis.Axis;
            Entity = multicadAxis;
            Name = _multiAxis.Markers.First.Value;
            CrossingAxes = new List<Section.RelativeAxisIntersection>();
            ObjectsOnAxis = new List<Section.PositionOnAxis>();
            _direction = _multiAxis.getDirection();
            _startPoint = _multiAxis.StartPoint;
            _endPoint = _multiAxis.EndPoint;
            Vector3d xMinus = new Vector3d(-1.0, 0.0, 0.0);
            Vector3d yMinus = new Vector3d(0.0, -1.0, 0.0);
            // Only axes codirectional with -X or -Y are flipped; a diagonal axis keeps its drawn
            // direction.
            if (_direction.IsCodirectionalTo(xMinus) || _direction.IsCodirectionalTo(yMinus)) {
                _direction = -_direction;
                _reversed = true;
                _startPoint = _multiAxis.EndPoint;
                _endPoint = _multiAxis.StartPoint;
            }
            _markers = new List<string>();
            foreach (McBasicAxis.McMarker marker in _multiAxis.Markers) {
                _markers.Add(marker.Value);
            }
        }

        #region Properties

        public Point3d StartPoint {
            get { return _startPoint; }
            set { 
                _startPoint = value;
                // For a reversed axis the normalized start is the drawing object's end.
                if (_reversed) _multiAxis.EndPoint = value; else _multiAxis.StartPoint = value;
            } 
        }

        public Point3d EndPoint {
            get { return _endPoint; }
            set {
                _endPoint = value;
                if (_reversed) _multiAxis.StartPoint = value; else _multiAxis.EndPoint = value;
            }
        }

        public Vector3d Direction {
            get { return _direction; }
        }

        /// <summary>
        /// Read from the drawing object on each access, not cached.
        /// </summary>
        public double Length {
            get { return _multiAxis.Length; }
        }

        public List<string> Markers {
            get { return _markers; }
            set { 
                // Overwrites markers in the drawing object and the cached list by index; value must
                // not have more items than the axis has markers.
                for (int i = 0; i < value.Count; i++) {
                    string marker = value[i];
                    // The drawing object's marker and the cached copy are updated together.
                    _multiAxis.Markers[i].Value = marker;
                    _markers[i] = marker;
                }
            }
        }

        public McEntity Entity { get; set; }

        public List<Section.RelativeAxisIntersection> CrossingAxes { get; set; }

        public List<Section.PositionOnAxis> ObjectsOnAxis { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Angle to +X rounded to two decimals and used as a grouping key. For example, a vertical
        /// axis with direction (0,1,0) gives π/2, which becomes 1.57.
        /// </summary>
        public double AxisSlope {
            get {
                return Math.Round(_direction.GetAngleTo(new Vector3d(1, 0, 0)), 2);
            }
        }

        #endregion
    }
}
