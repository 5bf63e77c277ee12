/*
 * Wraps one column object in the drawing, reading its parameters from the object's stored
 * properties once in the constructor and keeping them in fields. Each setter writes the field and
 * the stored property together, so the two stay in step as long as changes go through these
 * properties. From the cached heights and the lower joint type, ConnectionLevels computes console
 * heights for each level, and AddDimensions draws a dimension chain and an overall height along
 * the column. MatchCopyAttributes pushes the identifying values onto another object.
 */
using System.Collections.Generic;

using Multicad.Geometry;
using McObjectId = Multicad.McObjectId;

namespace Reinforcements.Frame {
    public class ColumnInsert : FrameElementInsert {
        private readonly List<string> _jointTypes = new List<string>() { "520", "720", "4", "6", "8" };

        private int _columnNumber;
        private double _h;
        private double _hConsole1;
        private double _hConsole2;
        private double _hConsole3;
        private int _rFloor;
        private bool _leftConsole;
        private bool _rightConsole;
        private string _dbUpperJoint;
        private string _dbLowerJoint;
        private double _selfLoad;
        private string _dbDesignation;
        private string _dbMark;
        private double _columnLoad;

        /// <summary>
        /// Numeric properties come back as doubles and are truncated to int for the number and the
        /// floor count. The console flags are true only for a positive stored value. The stored
        /// mass is divided by 1000 for SelfLoad, so 2500 gives 2.5. IsTop starts as true and is not
        /// read from or written to a property.
        /// </summary>
        public ColumnInsert(McObjectId objectId) : base(objectId) {
            _columnNumber = (int) Utils.GetPropertyDouble(MultiObject.ID, "ColumnNumber");

            _h = Utils.GetPropertyDouble(MultiObject.ID, "H");
            _hConsole1 = Utils.GetPropertyDouble(MultiObject.ID, "hConsole1");
            _hConsole2 = Utils.GetPropertyDouble(MultiObject.ID, "hConsole2");
            _hConsole3 = Utils.GetPropertyDouble(MultiObject.ID, "hConsole3");

            _rFloor = (int) Utils.GetPropertyDouble(MultiObject.ID, "rFloor");
            _leftConsole = 0 < Utils.GetPropertyDouble(MultiObject.ID, "leftConsole");
            _rightConsole = 0 < Utils.GetPropertyDouble(MultiObject.ID, "rightConsole");

            _dbUpperJoint = Utils.GetProperty(MultiObject.ID, "dbUpperJoint");
            _dbLowerJoint = Utils.GetProperty(MultiObject.ID, "dbLowerJoint");

            _columnLoad = Utils.GetPropertyDouble(MultiObject.ID, "ColumnLoad");
            _selfLoad = Utils.GetPropertyDouble(MultiObject.ID, "massa")/1000;

            _dbDesignation = Utils.GetProperty(MultiObject.ID, "dbDesignation");
            _dbMark = Utils.GetProperty(MultiObject.ID, "dbMark");

            IsTop = true;

        }
        
        public string DbDesignation {
            get {
                return _dbDesignation;
            }
            set {
                _dbDesignation = value;
                Utils.SetProperty(MultiObject.ID, "dbDesignation", value);
            }
        }

        public string DbMark {
            get {
                return _dbMark;
            }
            set {
                _dbMark = value;
                Utils.SetProperty(MultiObject.ID, "dbMark", value);
            }
        }

        public int ColumnNumber {
            get {
                return _columnNumber;
            }
            set {
                _columnNumber = value;
                // The number is stored as text here, while the other numeric setters pass the
                // value itself.
                Utils.SetProperty(MultiObject.ID, "ColumnNumber", value.ToString());
            }
        }

        public double H {
            get {
                return _h;
            }
            set {
                _h = value;
                Utils.SetProperty(MultiObject.ID, "H", value);
            }
        }

        public double HConsole1 {
            get {
                return _hConsole1;
            }
            set {
                _hConsole1 = value;
                Utils.SetProperty(MultiObject.ID, "hConsole1", value);
            }
        }

        public double HConsole2 {
            get {
                return _hConsole2;
            }
            set {
                _hConsole2 = value;
                Utils.SetProperty(MultiObject.ID, "hConsole2", value);
            }
        }

        public double HConsole3 {
            get {
                return _hConsole3;
            }
            set {
                _hConsole3 = value;
                Utils.SetProperty(MultiObject.ID, "hConsole3", value);
            }
        }

        public bool LeftConsole {
            get {
                return _leftConsole;
            }
        }

        /// <summary>
        /// Computes a new list on each read. For each level the base is the level plus
        /// YDistanceFromLevel, plus 20 when the lower joint is 520 or 720, and each non-zero
        /// console height adds one entry. The first two consoles are measured up from the base, and
        /// the third is measured down from the column top. Example: level 0, distance 0, joint 520,
        /// H 3000, hConsole1 300, hConsole2 0, hConsole3 200 gives a base of 20 and the entries 320
        /// and 2820.
        /// </summary>
        public List<double> ConnectionLevels {
            get {
                List<double> res = new List<double>();
                var jointOffset = 0.0;
                if (DbLowerJoint=="520" || DbLowerJoint=="720") {
                    jointOffset = 20;
                }
                foreach (double lvl in Levels.Values) {
                    var connLvl = lvl + YDistanceFromLevel + jointOffset;
                    if (_hConsole1 != 0) {
                        res.Add(connLvl + _hConsole1);
                    }
                    if (_hConsole2 != 0) {
                        res.Add(connLvl + _hConsole1 + _hConsole2);
                    }
                    if (_hConsole3 != 0) {
                        res.Add(connLvl + _h - _hConsole3);
                    }
                }
                return res;
            }
        }

        public bool RightConsole {
            get {
                return _rightConsole;
            }
        }

        public int FloorCount {
            get {
                return _rFloor;
            }
            set {
                _rFloor = value;
                Utils.SetProperty(MultiObject.ID, "rFloor", value);
            }
        }

        public string DbUpperJoint {
            get {
                return _dbUpperJoint;
            }
            set {
                _dbUpperJoint = value;
                Utils.SetProperty(MultiObject.ID, "dbUpperJoint", value);
            }
        }

        public string DbLowerJoint {
            get {
                return _dbLowerJoint;
            }
            set {
                _dbLowerJoint = value;
                Utils.SetProperty(MultiObject.ID, "dbLowerJoint", value);
            }
        }

        public bool IsTop { get; set; }

        public double ColumnLoad {
            get {
                return _columnLoad;
            }
            set {
                // The value is written first and then read back, so the field holds whatever the
                // stored property returns rather than the value passed in.
                Utils.SetProperty(MultiObject.ID, "ColumnLoad", value);
                _columnLoad=Utils.GetPropertyDouble(MultiObject.ID, "ColumnLoad");
            }
        }

        public double SelfLoad {
            get {
                return _selfLoad;
            }
        }

        /// <summary>
        /// Base attributes are copied first. The position is written under ColumnPosition, and the
        /// mark and designation come from the cached fields.
        /// </summary>
        public override void MatchCopyAttributes(McObjectId objID){
            base.MatchCopyAttributes(objID);
            Utils.SetProperty(objID, "ColumnNumber", this.ColumnNumber);
            Utils.SetProperty(objID, "ColumnPosition", this.Position);
            Utils.SetProperty(objID, "H", this.H);
            Utils.SetProperty(objID, "dbMark", this._dbMark);
            Utils.SetProperty(objID, "dbDesignation", this._dbDesignation);
        }

        /// <summary>
        /// Does nothing when the object's strDesignName is Plan. Points run upward from the origin,
        /// raised by 20 for a 520 or 720 lower joint: the base, the first console, one point for
        /// each floor above the first, and then the top at H. Example: hConsole1 300, hConsole2
        /// 3000, rFloor 3, H 9000 and no joint offset give 0, 300, 3300, 6300 and 9000.
        /// </summary>
        public void AddDimensions() {
            if (Utils.GetProperty(MultiObject.ID, "strDesignName") == "Plan") {
                return;
            }

            var points = new List<Point3d>();
            double jointOffset = 0.0;
            if (_dbLowerJoint == "520" || _dbLowerJoint == "720") {
                jointOffset = 20;
            }
            Point3d curPoint = this.PntOrigin + new Vector3d(0, jointOffset, 0);
            points.Add(curPoint);
            if (_hConsole1 != 0) {
                // The first console's point is added only when there is a first console. This
                // keeps the chain from having an empty first segment.
                points.Add(curPoint + new Vector3d(0, _hConsole1, 0));
            }
            // With one floor or fewer, no intermediate points are added; each further floor i adds
            // a point at hConsole1 + i × hConsole2.
            if (_rFloor>1) {
                for (int i = 1; i < _rFloor; i++) {
                    points.Add(curPoint + new Vector3d(0, _hConsole1 + i * _hConsole2, 0));
                }
            }
            points.Add(curPoint + new Vector3d(0, H, 0));

            // The chain uses offset 30 and the single base-to-top dimension uses offset 40.
            Utils.CreateDimensionChain(points, 30);
            Utils.CreateLinearDimension(curPoint,
                                        curPoint + new Vector3d(0, _h, 0),
                                        40);
        }
    }
}
