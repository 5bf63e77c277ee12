// Stand-in for the CAD host's API: axes, notes, section marks, dimensions, tables and parametric
// parts. Each keeps its geometry and texts in its DbEntity, so they move, copy and save with it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Multicad.AplicationServices;
using Multicad.DatabaseServices;
using Multicad.Geometry;

namespace Multicad.Symbols
{
    public enum Axis_type { axialLinear, axialArc }

    public enum Arrows { AD_NONE }

    /// <summary>An axis line with its markers (axis names).</summary>
    public class McAxisEntity : McEntity
    {
        public McBasicAxis Axis
        {
            get
            {
                return (Get("AxisType") as string ?? "axialLinear") == "axialLinear"
                    ? new McBasicAxis.McAxisSpecificLinear(this) : new McBasicAxis(this);
            }
        }
    }

    public class McBasicAxis
    {
        internal readonly McAxisEntity owner;
        internal McBasicAxis(McAxisEntity owner) { this.owner = owner; }

        public Axis_type TypeAxis
        {
            get { return (Axis_type)Enum.Parse(typeof(Axis_type), owner.Get("AxisType") as string ?? "axialLinear"); }
        }

        public class McMarker
        {
            readonly List<object> markers;
            readonly int index;
            internal McMarker(List<object> markers, int index) { this.markers = markers; this.index = index; }
            public string Value { get { return (string)markers[index]; } set { markers[index] = value; } }
        }

        public class MarkerCollection : IEnumerable<McMarker>
        {
            readonly List<object> markers;
            internal MarkerCollection(List<object> markers) { this.markers = markers; }
            public McMarker First { get { return this[0]; } }
            public McMarker this[int index] { get { return new McMarker(markers, index); } }
            public IEnumerator<McMarker> GetEnumerator()
            {
                for (int i = 0; i < markers.Count; i++) yield return this[i];
            }
            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }

        public class McAxisSpecificLinear : McBasicAxis
        {
            internal McAxisSpecificLinear(McAxisEntity owner) : base(owner) { }

            public MarkerCollection Markers
            {
                get
                {
                    var markers = owner.Get("Markers") as List<object>;
                    if (markers == null) owner.Set("Markers", markers = new List<object>());
                    return new MarkerCollection(markers);
                }
            }
            public Point3d StartPoint { get { return (Point3d)owner.Get("Start"); } set { owner.Set("Start", value); } }
            public Point3d EndPoint { get { return (Point3d)owner.Get("End"); } set { owner.Set("End", value); } }
            public double Length { get { return StartPoint.DistanceTo(EndPoint); } }
            public Vector3d getDirection() { return (EndPoint - StartPoint).GetNormal(); }
            public void setPoints(Point3d start, Point3d end) { StartPoint = start; EndPoint = end; }
        }
    }

    /// <summary>Collects the leader's segments as pairs of points.</summary>
    public class McLeader
    {
        readonly McEntity owner;
        internal McLeader(McEntity owner) { this.owner = owner; }
        public void AddSegment(Point3d start, Point3d end)
        {
            var segments = owner.Get("Leader") as List<object> ?? new List<object>();
            segments.Add(new List<object> { start, end });
            owner.Set("Leader", segments);
        }
    }

    /// <summary>A position note: a text on a shelf with a leader.</summary>
    public class McNotePosition : McEntity
    {
        public static readonly Guid TypeID = new Guid("1c3b2e5a-0d7e-4c1f-9f60-5a1b2c3d4e01");
        public string FirstLine { set { Set("FirstLine", value); } }
        public Arrows Arrow { set { Set("Arrow", value.ToString()); } }
        public Point3d Origin { set { Set("Origin", value); } }
        public McLeader Leader { get { return new McLeader(this); } }
    }

    /// <summary>A comb note: one text for several points.</summary>
    public class McNoteComb : McEntity
    {
        public static readonly Guid TypeID = new Guid("1c3b2e5a-0d7e-4c1f-9f60-5a1b2c3d4e02");
        public string FirstLine { set { Set("FirstLine", value); } }
        public Arrows Arrow { set { Set("Arrow", value.ToString()); } }
        public Point3d Start { set { Set("Start", value); } }
        public Point3d End { set { Set("End", value); } }
        public McLeader Leader { get { return new McLeader(this); } }
    }

    /// <summary>A detail (knot) note.</summary>
    public class McNoteKnot : McEntity
    {
        public static readonly Guid TypeID = new Guid("1c3b2e5a-0d7e-4c1f-9f60-5a1b2c3d4e03");
        public string Knot { set { Set("Knot", value); } }
        public string Note { set { Set("Note", value); } }
        public bool Circle { set { Set("Circle", value); } }
        public double XRadius { set { Set("XRadius", value); } }
        public double YRadius { set { Set("YRadius", value); } }
        public Point3d Center { set { Set("Center", value); } }
        public Point3d Rack { set { Set("Rack", value); } }
    }

    public class McEntityVS : McEntity
    {
        public enum VSTypesType { REBPLOW_VS, VS_CCW }
        public string Word { set { Set("Word", value); } }
    }

    /// <summary>A section mark.</summary>
    public class McSymbolVS : McEntityVS
    {
        public static readonly Guid TypeID = new Guid("1c3b2e5a-0d7e-4c1f-9f60-5a1b2c3d4e04");
        public Point3d Origin { set { Set("Origin", value); } }
        public VSTypesType Type { set { Set("Type", value.ToString()); } }
    }
}

namespace Multicad.Dimensions
{
    /// <summary>A linear dimension between two points, measured along its direction.</summary>
    public class McLinearDimension : McEntity
    {
        public static readonly Guid TypeID = new Guid("1c3b2e5a-0d7e-4c1f-9f60-5a1b2c3d4e05");
        public Vector3d Direction { set { Set("Direction", value); } }
        public void SetPosition(int index, Point3d point) { Set("Point" + (index + 1), point); }
        public Point3d LinePosition { set { Set("LinePosition", value); } }
        public override bool PlaceObject(PlaceFlags flags)
        {
            var p1 = Get("Point1") as Point3d?;
            var p2 = Get("Point2") as Point3d?;
            var direction = (Get("Direction") as Vector3d?) ?? new Vector3d(1, 0, 0);
            if (p1.HasValue && p2.HasValue)
                Set("Measurement", Math.Abs((p2.Value - p1.Value).DotProduct(direction.GetNormal())));
            return base.PlaceObject(flags);
        }
    }
}

namespace Multicad.Objects
{
    /// <summary>A part from the host's parts database, made from its definition record.</summary>
    public class McParametricObject : McEntity
    {
        /// <summary>Takes the properties and geometry of the part definition with that id.</summary>
        public bool Initialize(long id)
        {
            string path = Path.Combine(McContext.GetDataPath(McContext.DataPathType.APP), "Parts", id.ToString("X") + ".xml");
            if (!File.Exists(path)) throw new ArgumentException("Деталь " + id.ToString("X") + " не найдена в базе");
            McDocument definition = new McDocument();
            DrawingFile.Load(definition, path);
            McDbEntity source = definition.Objects[0].DbEntity;
            DbEntity.ObjectProperties.CopyFrom(source.ObjectProperties);
            DbEntity.Data.CopyFrom(source.Data);
            return true;
        }
    }
}

namespace Multicad.Symbols.Tables
{
    /// <summary>A table cell: its text and comment.</summary>
    public class Cell
    {
        readonly McTable table;
        readonly List<object> cell;
        internal Cell(McTable table, List<object> cell) { this.table = table; this.cell = cell; }
        public string Value { get { return (string)cell[0]; } set { cell[0] = value; } }
        public string ValueComment { get { return (string)cell[1]; } set { cell[1] = value; } }
        public int RowIndex { get { return table.RowList.FindIndex(r => ((List<object>)r).Contains(cell)); } }
        public int ColumnIndex { get { return ((List<object>)table.RowList[RowIndex]).IndexOf(cell) - 1; } }
    }

    /// <summary>A table from a template of the host's database; rows hold a height and cells.</summary>
    public class McTable : McEntity
    {
        internal List<object> RowList
        {
            get
            {
                var rows = Get("Rows") as List<object>;
                if (rows == null) Set("Rows", rows = new List<object>());
                return rows;
            }
        }

        public class Row
        {
            readonly McTable table;
            readonly List<object> row;
            internal Row(McTable table, List<object> row) { this.table = table; this.row = row; }
            public double Height { get { return (double)row[0]; } set { row[0] = value; } }
            public CellCollection Cells { get { return new CellCollection(table, row); } }
        }

        public class CellCollection : IEnumerable<Cell>
        {
            readonly McTable table;
            readonly List<object> row;
            internal CellCollection(McTable table, List<object> row) { this.table = table; this.row = row; }
            public Cell this[int index] { get { return new Cell(table, (List<object>)row[index + 1]); } }
            public int Count { get { return row.Count - 1; } }
            public IEnumerator<Cell> GetEnumerator()
            {
                for (int i = 0; i < Count; i++) yield return this[i];
            }
            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }

        public class RowCollection : IEnumerable<Row>
        {
            readonly McTable table;
            internal RowCollection(McTable table) { this.table = table; }
            public Row this[int index] { get { return new Row(table, (List<object>)table.RowList[index]); } }
            public int Count { get { return table.RowList.Count; } }
            /// <summary>Inserts copies of count rows from source at destination; later rows shift down.</summary>
            public void CopyRange(int source, int destination, int count, bool withFormat)
            {
                var copies = table.RowList.GetRange(source, count).Select(PropertyBag.DeepCopy).ToList();
                table.RowList.InsertRange(destination, copies);
            }
            public IEnumerator<Row> GetEnumerator()
            {
                for (int i = 0; i < Count; i++) yield return this[i];
            }
            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }

        public class ColumnCollection
        {
            readonly McTable table;
            internal ColumnCollection(McTable table) { this.table = table; }
            /// <summary>Inserts copies of count columns from source at destination; later columns shift right.</summary>
            public void CopyRange(int source, int destination, int count, bool withFormat)
            {
                foreach (List<object> row in table.RowList)
                {
                    var copies = row.GetRange(source + 1, count).Select(PropertyBag.DeepCopy).ToList();
                    row.InsertRange(destination + 1, copies);
                }
            }
        }

        public RowCollection Rows { get { return new RowCollection(this); } }
        public ColumnCollection Columns { get { return new ColumnCollection(this); } }
        public Cell this[int row, int column] { get { return Rows[row].Cells[column]; } }

        /// <summary>Loads the template record with that id from the data folder; false when there is none.</summary>
        public bool LoadFromBase(long id)
        {
            string path = Path.Combine(McContext.GetDataPath(McContext.DataPathType.APP), "Tables", id + ".xml");
            if (!File.Exists(path)) return false;
            var rows = new List<object>();
            foreach (XElement row in XDocument.Load(path).Root.Elements("row"))
            {
                var cells = new List<object> { double.Parse((string)row.Attribute("height") ?? "8", CultureInfo.InvariantCulture) };
                cells.AddRange(row.Elements("cell").Select(c => (object)new List<object> { c.Value, (string)c.Attribute("comment") ?? "" }));
                rows.Add(cells);
            }
            Set("Rows", rows);
            Set("Base", new Point3d());
            return true;
        }

        /// <summary>Asks the insertion point and adds the table to the active drawing; false when cancelled.</summary>
        public override bool PlaceObject()
        {
            InputResult point = new InputJig().GetPoint("Укажите точку вставки таблицы");
            if (point.Result != InputResult.ResultCode.RC_OK) return false;
            DbEntity.Transform(Matrix3d.Displacement(point.Point - (Point3d)Get("Base")));
            return base.PlaceObject();
        }
    }
}
