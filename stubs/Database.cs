// Stand-in for the CAD host's API: drawing objects with their properties, documents held in
// memory and saved to a plain XML file of the stand-in's own, and object selection on the console.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Multicad.AplicationServices;
using Multicad.Geometry;

namespace Multicad.DatabaseServices
{
    /// <summary>Named values of an object, in the order they were first set.</summary>
    public class PropertyBag
    {
        readonly List<string> names = new List<string>();
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly bool typed;

        /// <summary>A typed bag keeps each value in the type its property already has, as object properties do.</summary>
        internal PropertyBag(bool typed = false) { this.typed = typed; }

        /// <summary>The value, or null for an unknown name.</summary>
        public object this[string name]
        {
            get { object v; return values.TryGetValue(name, out v) ? v : null; }
            set
            {
                object old;
                if (!values.TryGetValue(name, out old)) names.Add(name);
                else if (typed && old is IConvertible && value is IConvertible && old.GetType() != value.GetType())
                {
                    try { value = Convert.ChangeType(value, old.GetType(), CultureInfo.InvariantCulture); }
                    catch (FormatException) { }
                    catch (InvalidCastException) { }
                }
                values[name] = value;
            }
        }
        public IEnumerable<string> GetNames() { return names.ToList(); }
        internal void CopyFrom(PropertyBag other)
        {
            foreach (string name in other.names) this[name] = DeepCopy(other.values[name]);
        }
        internal static object DeepCopy(object value)
        {
            var bag = value as PropertyBag;
            if (bag != null)
            {
                var copy = new PropertyBag(bag.typed);
                copy.CopyFrom(bag);
                return copy;
            }
            var list = value as List<object>;
            return list == null ? value : list.Select(DeepCopy).ToList();
        }

        internal void Clear() { names.Clear(); values.Clear(); }
    }

    public class McPropertySource : McObject
    {
        internal readonly PropertyBag properties = new PropertyBag(true);
        public PropertyBag ObjectProperties { get { return properties; } }
    }

    public class McDbObject : McPropertySource
    {
        internal McEntity entity;
        public McEntity Entity { get { return entity; } }
        internal override McObject OtherView { get { return entity; } }
    }

    public class BoundingBox3d
    {
        readonly McDbEntity owner;
        internal BoundingBox3d(McDbEntity owner) { this.owner = owner; }
        public Vector3d Direction1 { get { return owner.Data["Dir1"] as Vector3d? ?? new Vector3d(1, 0, 0); } }
        public Vector3d Direction2 { get { return owner.Data["Dir2"] as Vector3d? ?? new Vector3d(0, 1, 0); } }
        public Point3d BasePoint { get { return owner.Points().DefaultIfEmpty(new Point3d()).First(); } }
        public Point3d GetMaximumPoint()
        {
            var points = owner.Points().DefaultIfEmpty(new Point3d()).ToList();
            return new Point3d(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z));
        }
    }

    /// <summary>The database part of a drawing object: its properties, geometry and layer.</summary>
    public class McDbEntity : McDbObject
    {
        static readonly string[] OriginNames = { "Origin point X:", "Origin point Y:", "Origin point Z:" };
        readonly PropertyBag data = new PropertyBag();
        /// <summary>The geometry that the object's own type keeps (points, vectors, texts).</summary>
        public PropertyBag Data { get { return data; } }
        public string Layer { get; set; }
        public BoundingBox3d BoundingBox { get { return new BoundingBox3d(this); } }

        internal Point3d? Origin
        {
            get
            {
                if (!OriginNames.All(n => properties[n] is double)) return null;
                return new Point3d((double)properties[OriginNames[0]], (double)properties[OriginNames[1]], (double)properties[OriginNames[2]]);
            }
            set
            {
                properties[OriginNames[0]] = value.Value.X;
                properties[OriginNames[1]] = value.Value.Y;
                properties[OriginNames[2]] = value.Value.Z;
            }
        }

        /// <summary>The origin first, then every point of the geometry.</summary>
        internal IEnumerable<Point3d> Points()
        {
            if (Origin.HasValue) yield return Origin.Value;
            foreach (string name in Data.GetNames())
                foreach (Point3d p in PointsIn(Data[name])) yield return p;
        }

        static IEnumerable<Point3d> PointsIn(object value)
        {
            if (value is Point3d) return new[] { (Point3d)value };
            var list = value as List<object>;
            return list == null ? Enumerable.Empty<Point3d>() : list.SelectMany(PointsIn);
        }

        public bool Transform(Matrix3d matrix)
        {
            if (Origin.HasValue) Origin = matrix.Apply(Origin.Value);
            foreach (string name in Data.GetNames()) Data[name] = Transformed(Data[name], matrix);
            return true;
        }

        static object Transformed(object value, Matrix3d matrix)
        {
            if (value is Point3d) return matrix.Apply((Point3d)value);
            if (value is Vector3d) return matrix.Apply((Vector3d)value);
            var list = value as List<object>;
            return list == null ? value : list.Select(v => Transformed(v, matrix)).ToList();
        }

        public void Update() { }

        /// <summary>A copy of the object, not yet in any drawing.</summary>
        public object Clone()
        {
            var copy = McEntity.New(entity.GetType());
            copy.DbEntity.properties.CopyFrom(properties);
            copy.DbEntity.Data.CopyFrom(Data);
            copy.DbEntity.Layer = Layer;
            return copy.DbEntity;
        }
    }

    /// <summary>A drawing object as the user sees it; its DbEntity holds the data.</summary>
    public class McEntity : McObject
    {
        [Flags]
        public enum PlaceFlags { AddToDocument = 1, AddToCurrentView = 2, PF_POINTS = 4, PF_INTERNAL_RUN = 8 }

        readonly McDbEntity dbEntity;

        public McEntity()
        {
            dbEntity = new McDbEntity { entity = this };
            ID = dbEntity.ID = McDocumentsManager.NewId(this);
        }

        internal static McEntity New(Type type) { return (McEntity)Activator.CreateInstance(type, true); }

        public McDbEntity DbEntity { get { return dbEntity; } }
        internal override McObject OtherView { get { return dbEntity; } }

        internal object Get(string name) { return dbEntity.Data[name]; }
        internal void Set(string name, object value) { dbEntity.Data[name] = value; }

        /// <summary>Adds the object to the active drawing, once.</summary>
        public virtual bool PlaceObject() { return McObjectManager.Add2Document(dbEntity); }
        public virtual bool PlaceObject(PlaceFlags flags)
        {
            return (flags & PlaceFlags.AddToDocument) == 0 || PlaceObject();
        }
    }

    public class McObjectStyle
    {
        public double Scale { get; set; }
    }

    public class ObjectFilter
    {
        internal readonly List<McDocument> Documents = new List<McDocument>();
        public bool AllObjects { get; set; }
        public void AddDoc(McDocument document) { Documents.Add(document); }
    }

    public static class McObjectManager
    {
        static readonly McObjectStyle style = new McObjectStyle { Scale = 1 };
        public static McObjectStyle CurrentStyle { get { return style; } }

        /// <summary>Asks the user to pick objects of the active drawing: ids, or * for all.</summary>
        public static McObjectId[] SelectObjects(string prompt)
        {
            // Here the user types object ids on the console, or * for all, and ids not in the
            // drawing are dropped; the host instead has the user pick the objects in the drawing.
            McDocument doc = McDocumentsManager.GetActiveDoc();
            string answer = HostConsole.Ask(prompt + " (номера объектов через пробел, * - все)");
            if (doc == null || string.IsNullOrWhiteSpace(answer)) return new McObjectId[0];
            if (answer.Trim() == "*") return doc.Objects.Select(o => o.ID).ToArray();
            var result = new List<McObjectId>();
            foreach (string word in answer.Split(new[] { ' ', ',', ';', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                long value;
                if (long.TryParse(word, out value) && doc.Objects.Any(o => o.ID.Value == value))
                    result.Add(new McObjectId(value));
            }
            return result.ToArray();
        }

        public static List<McObjectId> SelectObjects(ObjectFilter filter)
        {
            var docs = filter.Documents.Count > 0 ? filter.Documents : new List<McDocument> { McDocumentsManager.GetActiveDoc() };
            return docs.Where(d => d != null).SelectMany(d => d.Objects).Select(o => o.ID).ToList();
        }

        /// <summary>Adds the object to the active drawing; false when it is in a drawing already.</summary>
        public static bool Add2Document(McDbObject obj)
        {
            McDocument doc = McDocumentsManager.GetActiveDoc();
            if (doc == null || McDocumentsManager.DocumentOf(obj.Entity) != null) return false;
            doc.Objects.Add(obj.Entity);
            return true;
        }

        /// <summary>A new object of the type registered under the id; other ids give a plain entity.</summary>
        public static McObject Create(Guid typeId)
        {
            foreach (Type type in typeof(McObjectManager).Assembly.GetTypes())
            {
                var field = type.GetField("TypeID");
                if (field != null && field.IsStatic && typeId.Equals(field.GetValue(null)))
                    return McEntity.New(type);
            }
            var entity = new McEntity();
            entity.Set("TypeID", typeId.ToString());
            entity.Set("Base", new Point3d());
            entity.Set("Dir1", new Vector3d(1, 0, 0));
            entity.Set("Dir2", new Vector3d(0, 1, 0));
            return entity;
        }
    }

    public class McDocument
    {
        internal readonly List<McEntity> Objects = new List<McEntity>();
        public string FileName { get; internal set; }

        public void Activate() { McDocumentsManager.Activate(this); }
        public void Close() { McDocumentsManager.Close(this); }

        /// <summary>Copies the objects into the target drawing.</summary>
        public void CopyObjects(IEnumerable<McObjectId> ids, McDocument target)
        {
            foreach (McObjectId id in ids.ToList())
            {
                var obj = id.GetObject() as McEntity;
                if (obj != null && Objects.Contains(obj))
                    target.Objects.Add(((McDbEntity)obj.DbEntity.Clone()).Entity);
            }
        }

        /// <summary>Writes the drawing to its file and says so on the command line.</summary>
        public void Save()
        {
            DrawingFile.Save(this, FileName);
            McContext.ShowNotification("Чертёж сохранён: " + FileName);
        }

        public IEnumerable<McObject> GetObjects() { return Objects.ToList(); }
    }

    public static class McDocumentsManager
    {
        static readonly List<McDocument> open = new List<McDocument>();
        static readonly Dictionary<long, McEntity> live = new Dictionary<long, McEntity>();
        static long lastId;

        internal static McObjectId NewId(McEntity entity)
        {
            live[++lastId] = entity;
            return new McObjectId(lastId);
        }

        /// <summary>Gives the object the id it had in its file, when no other open object has it.</summary>
        internal static void Renumber(McEntity entity, long id)
        {
            if (live.ContainsKey(id)) return;
            live.Remove(entity.ID.Value);
            entity.ID = entity.DbEntity.ID = new McObjectId(id);
            live[id] = entity;
            lastId = Math.Max(lastId, id);
        }

        internal static McObject Find(McObjectId id)
        {
            McEntity entity;
            return live.TryGetValue(id.Value, out entity) ? entity : null;
        }

        internal static McDocument DocumentOf(McEntity entity) { return open.FirstOrDefault(d => d.Objects.Contains(entity)); }

        public static IList<McDocument> Documents { get { return open.AsReadOnly(); } }

        /// <summary>The active drawing is the last one opened or activated.</summary>
        public static McDocument GetActiveDoc() { return open.LastOrDefault(); }

        public static McDocument GetDocument(string path)
        {
            string full = Path.GetFullPath(path);
            return open.FirstOrDefault(d => string.Equals(Path.GetFullPath(d.FileName), full, StringComparison.OrdinalIgnoreCase));
        }

        public static McDocument OpenDocument(string path, bool activate) { return OpenDocument(path, activate, false); }

        /// <summary>Opens the drawing (a new empty one when the file does not exist) or activates it.</summary>
        public static McDocument OpenDocument(string path, bool activate, bool readOnly)
        {
            McDocument doc = GetDocument(path);
            if (doc == null)
            {
                doc = new McDocument { FileName = Path.GetFullPath(path) };
                if (File.Exists(path)) DrawingFile.Load(doc, path);
                open.Insert(0, doc);
            }
            if (activate) Activate(doc);
            return doc;
        }

        internal static void Activate(McDocument doc)
        {
            if (open.Remove(doc)) open.Add(doc);
        }

        internal static void Close(McDocument doc)
        {
            open.Remove(doc);
            foreach (McEntity entity in doc.Objects) live.Remove(entity.ID.Value);
        }
    }

    /// <summary>The stand-in's drawing file: an XML list of objects with their properties and geometry.</summary>
    internal static class DrawingFile
    {
        static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        internal static void Save(McDocument doc, string path)
        {
            var root = new XElement("drawing");
            foreach (McEntity entity in doc.Objects)
            {
                var element = new XElement("object", new XAttribute("id", entity.ID.Value), new XAttribute("type", entity.GetType().FullName));
                if (!string.IsNullOrEmpty(entity.DbEntity.Layer)) element.Add(new XAttribute("layer", entity.DbEntity.Layer));
                AddBag(element, "p", entity.DbEntity.ObjectProperties);
                AddBag(element, "d", entity.DbEntity.Data);
                root.Add(element);
            }
            new XDocument(root).Save(path);
        }

        static void AddBag(XElement element, string tag, PropertyBag bag)
        {
            foreach (string name in bag.GetNames())
            {
                var item = Write(tag, bag[name]);
                item.Add(new XAttribute("name", name));
                element.Add(item);
            }
        }

        static XElement Write(string tag, object value)
        {
            var list = value as List<object>;
            if (list != null) return new XElement(tag, new XAttribute("t", "list"), list.Select(v => Write("i", v)));
            var bag = value as PropertyBag;
            if (bag != null)
            {
                var element = new XElement(tag, new XAttribute("t", "bag"));
                AddBag(element, "f", bag);
                return element;
            }
            string type = value == null ? "null" : value is Point3d ? "point" : value is Vector3d ? "vector"
                : value is double ? "double" : value is int ? "int" : value is bool ? "bool" : "string";
            string text = value is Point3d ? Xyz(((Point3d)value).X, ((Point3d)value).Y, ((Point3d)value).Z)
                : value is Vector3d ? Xyz(((Vector3d)value).X, ((Vector3d)value).Y, ((Vector3d)value).Z)
                : Convert.ToString(value, inv);
            return new XElement(tag, new XAttribute("t", type), text);
        }

        static string Xyz(double x, double y, double z) { return string.Format(inv, "{0:R},{1:R},{2:R}", x, y, z); }

        static object Read(XElement element)
        {
            string text = element.Value;
            switch ((string)element.Attribute("t") ?? "string")
            {
                case "list": return element.Elements("i").Select(Read).ToList();
                case "bag":
                    {
                        var bag = new PropertyBag();
                        foreach (XElement field in element.Elements("f")) bag[(string)field.Attribute("name")] = Read(field);
                        return bag;
                    }
                case "null": return null;
                case "point": return Point3d.Parse(text);
                case "vector": { Point3d p = Point3d.Parse(text); return new Vector3d(p.X, p.Y, p.Z); }
                case "double": return double.Parse(text, inv);
                case "int": return int.Parse(text, inv);
                case "bool": return bool.Parse(text);
                default: return text;
            }
        }

        internal static void Load(McDocument doc, string path)
        {
            foreach (XElement element in XDocument.Load(path).Root.Elements("object"))
            {
                Type type = typeof(DrawingFile).Assembly.GetType((string)element.Attribute("type"), true);
                McEntity entity = McEntity.New(type);
                long id;
                if (long.TryParse((string)element.Attribute("id"), out id)) McDocumentsManager.Renumber(entity, id);
                entity.DbEntity.Layer = (string)element.Attribute("layer");
                foreach (XElement p in element.Elements("p")) entity.DbEntity.ObjectProperties[(string)p.Attribute("name")] = Read(p);
                foreach (XElement d in element.Elements("d")) entity.DbEntity.Data[(string)d.Attribute("name")] = Read(d);
                doc.Objects.Add(entity);
            }
        }
    }
}
