// Stand-in for the CAD host's reinforcement module: the project of the active drawing with its
// settings (item classes, specification structures), and its objects (pieces, views, assembly
// units, distributions). Everything is kept in the drawing's objects, so it saves with the drawing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Multicad.AplicationServices;
using Multicad.DatabaseServices;
using Multicad.Geometry;
using Multicad.Reinforcements.UI.SpecificationSettings;

namespace Multicad.Reinforcements
{
    /// <summary>A drawing object of the module; its kind and data are in its Data.</summary>
    internal class RFEntity : McEntity { }

    /// <summary>Fields kept in a property bag, with a kept copy that Save makes and Load restores.</summary>
    public abstract class Record
    {
        internal readonly PropertyBag bag;
        internal Record(PropertyBag bag) { this.bag = bag; }

        internal T Get<T>(string name, T otherwise) { object v = bag[name]; return v is T ? (T)v : otherwise; }
        internal void Set(string name, object value) { bag[name] = value; }
        internal Item.ItemType GetType(string name) { return (Item.ItemType)Enum.Parse(typeof(Item.ItemType), Get(name, "Part")); }
        internal List<object> List(string name)
        {
            var list = bag[name] as List<object>;
            if (list == null) bag[name] = list = new List<object>();
            return list;
        }

        /// <summary>Keeps the state as it is found, so that Load can return to it.</summary>
        internal void Keep()
        {
            if (bag["Kept"] == null) Save();
        }

        public void Save()
        {
            var kept = new PropertyBag();
            foreach (string name in bag.GetNames().Where(n => n != "Kept")) kept[name] = PropertyBag.DeepCopy(bag[name]);
            bag["Kept"] = kept;
        }

        public void Load()
        {
            var kept = bag["Kept"] as PropertyBag;
            if (kept == null) return;
            bag.Clear();
            foreach (string name in kept.GetNames()) bag[name] = PropertyBag.DeepCopy(kept[name]);
            bag["Kept"] = kept;
        }
    }

    public static class Manager
    {
        static Settings xmlSettings;

        /// <summary>The project of the active drawing; a new one only when asked to create it.</summary>
        public static Project GetProject(bool create)
        {
            McDocument doc = McDocumentsManager.GetActiveDoc();
            if (doc == null) return null;
            var entity = doc.GetObjects().OfType<RFEntity>().FirstOrDefault(e => (e.Get("RF") as string) == "Project");
            if (entity == null && create)
            {
                entity = new RFEntity();
                entity.Set("RF", "Project");
                entity.Set("Settings", new PropertyBag());
                McObjectManager.Add2Document(entity.DbEntity);
            }
            return entity == null ? null : new Project(entity);
        }

        /// <summary>The module's defaults, kept in Reinforcements/Settings.xml of the data folder.</summary>
        public static Settings XmlSettings
        {
            get
            {
                if (xmlSettings == null)
                {
                    string path = Path.Combine(McContext.GetDataPath(McContext.DataPathType.APP), "Reinforcements", "Settings.xml");
                    var doc = new McDocument { FileName = path };
                    if (File.Exists(path)) DrawingFile.Load(doc, path);
                    var entity = doc.GetObjects().OfType<McEntity>().FirstOrDefault() ?? new RFEntity();
                    xmlSettings = new Settings(entity.Get("Settings") as PropertyBag ?? new PropertyBag(), doc);
                }
                return xmlSettings;
            }
        }

        public static IEnumerable<Item.ItemType> ItemClasses
        {
            get { return Enum.GetValues(typeof(Item.ItemType)).Cast<Item.ItemType>().Distinct(); }
        }
    }

    public class Project
    {
        readonly McEntity entity;
        internal Project(McEntity entity) { this.entity = entity; }

        public Settings Settings { get { return new Settings((PropertyBag)entity.Get("Settings"), null); } }

        /// <summary>The module's object with that id, or null.</summary>
        public RFObject GetRFObject(McObjectId id) { return RFObject.Wrap(id); }

        public void Commit(McObjectId id) { }
        public void Commit() { }
        public void RunDeferredTasks() { }
        public void UpdateCurrentDocumentObjects(bool all) { }
    }

    public class Settings : Record
    {
        readonly McDocument file;
        internal Settings(PropertyBag bag, McDocument file) : base(bag) { this.file = file; }

        /// <summary>The class of that item type, or null when the settings have none.</summary>
        public ItemClass GetItemClass(Item.ItemType type)
        {
            var found = List("ItemClasses").Cast<PropertyBag>().FirstOrDefault(b => new ItemClass(b).Type == type);
            return found == null ? null : new ItemClass(found);
        }

        public ElementsSpecificationStructure ElementsSpecificationStructure
        {
            get { return new ElementsSpecificationStructure(Child("Elements")); }
        }

        public SteelSpecificationStructure SteelSpecificationStructure
        {
            get { return new SteelSpecificationStructure(Child("Steel")); }
        }

        PropertyBag Child(string name)
        {
            var child = bag[name] as PropertyBag;
            if (child == null) bag[name] = child = new PropertyBag();
            return child;
        }

        /// <summary>Writes the defaults back to their file.</summary>
        public void SaveToXML()
        {
            if (file == null) return;
            var entity = file.Objects.FirstOrDefault();
            if (entity == null) file.Objects.Add(entity = new RFEntity());
            entity.Set("Settings", bag);
            Directory.CreateDirectory(Path.GetDirectoryName(file.FileName));
            DrawingFile.Save(file, file.FileName);
        }
    }

    /// <summary>An item type's texts and icon, and its subtypes with their own.</summary>
    public class ItemClass : Record
    {
        internal ItemClass(PropertyBag bag) : base(bag) { Keep(); }

        internal Item.ItemType Type { get { return GetType("Type"); } }
        public int Icon { get { return Get("Icon", -1); } set { Set("Icon", value); } }
        public string Prefix { get { return Get("Prefix", ""); } set { Set("Prefix", value); } }
        public string Name { get { return Get("Name", ""); } set { Set("Name", value); } }
        public string PluralName { get { return Get("PluralName", ""); } set { Set("PluralName", value); } }
        public string DefaultDesignation { get { return Get("DefaultDesignation", ""); } set { Set("DefaultDesignation", value); } }
        public string DefaultName { get { return Get("DefaultName", ""); } set { Set("DefaultName", value); } }
        public string DefaultNote { get { return Get("DefaultNote", ""); } set { Set("DefaultNote", value); } }
        public string Comment { get { return Get("Comment", ""); } set { Set("Comment", value); } }
        public string DefaultSubType { get { return Get("DefaultSubType", ""); } set { Set("DefaultSubType", value); } }

        /// <summary>The subtype ids, in order.</summary>
        public List<string> SubTypes { get { return List("SubTypes").Cast<PropertyBag>().Select(b => (string)b["Id"]).ToList(); } }

        PropertyBag SubType(string id)
        {
            var found = List("SubTypes").Cast<PropertyBag>().FirstOrDefault(b => (string)b["Id"] == id);
            if (found == null) throw new ArgumentException("Нет подтипа " + id);
            return found;
        }

        string Text(string id, string name) { return SubType(id)[name] as string ?? ""; }

        public void AddSubType(string id)
        {
            if (SubTypes.Contains(id)) return;
            var sub = new PropertyBag();
            sub["Id"] = id;
            sub["Icon"] = -1;
            List("SubTypes").Add(sub);
        }

        /// <summary>Removes the subtype; when it was the default, the first one left becomes the default.</summary>
        public void RemoveSubType(string id)
        {
            List("SubTypes").Remove(SubType(id));
            if (DefaultSubType == id) DefaultSubType = SubTypes.FirstOrDefault() ?? "";
        }

        public int GetSubTypeIcon(string id) { return SubType(id)["Icon"] as int? ?? -1; }
        public void SetSubTypeIcon(string id, int icon) { SubType(id)["Icon"] = icon; }
        public string GetSubTypeName(string id) { return Text(id, "Name"); }
        public void SetSubTypeName(string id, string value) { SubType(id)["Name"] = value; }
        public string GetSubTypePluralName(string id) { return Text(id, "PluralName"); }
        public void SetSubTypePluralName(string id, string value) { SubType(id)["PluralName"] = value; }
        public string GetSubTypePrefix(string id) { return Text(id, "Prefix"); }
        public void SetSubTypePrefix(string id, string value) { SubType(id)["Prefix"] = value; }
        public string GetSubTypeDefaultName(string id) { return Text(id, "DefaultName"); }
        public void SetSubTypeDefaultName(string id, string value) { SubType(id)["DefaultName"] = value; }
        public string GetSubTypeDefaultDesignation(string id) { return Text(id, "DefaultDesignation"); }
        public void SetSubTypeDefaultDesignation(string id, string value) { SubType(id)["DefaultDesignation"] = value; }
        public string GetSubTypeDefaultNote(string id) { return Text(id, "DefaultNote"); }
        public void SetSubTypeDefaultNote(string id, string value) { SubType(id)["DefaultNote"] = value; }
        public string GetSubTypeComment(string id) { return Text(id, "Comment"); }
        public void SetSubTypeComment(string id, string value) { SubType(id)["Comment"] = value; }
    }

    public static class PartRodSubTypes
    {
        public const string ROD = "ROD", CATCH = "CATCH", CLAMP = "CLAMP", CLAW = "CLAW", HINGE = "HINGE", STUD = "STUD";
    }
    public static class ProductSubTypes { public const string EMBEDDED = "EMBEDDED", FRAME = "FRAME", PRODUCT = "PRODUCT"; }
    public static class BlockSubTypes { public const string BLOCK = "BLOCK", EDGE = "EDGE", SLAB = "SLAB"; }
    public static class GridSubTypes { public const string GRID = "GRID"; }
    public static class ElementSubTypes { public const string ELEMENT = "ELEMENT"; }
    public static class PartMRSubTypes { public const string METALL_ROLLING = "METALL_ROLLING"; }

    public class SteelSpecificationStructure : Record
    {
        internal SteelSpecificationStructure(PropertyBag bag) : base(bag) { Keep(); }

        /// <summary>The section of that kind, or null when the structure has none.</summary>
        public SteelSpecificationSection GetSection(SteelSpecificationSection.SteelSectionType type)
        {
            var found = List("Sections").Cast<PropertyBag>().FirstOrDefault(b => (string)b["Type"] == type.ToString());
            return found == null ? null : new SteelSpecificationSection(found);
        }
    }

    public class SteelSpecificationSection : Record
    {
        public enum SteelSectionType { SST_StrainArmature, SST_Armature, SST_EmbeddedArmature, SST_EmbeddedRolling }
        internal SteelSpecificationSection(PropertyBag bag) : base(bag) { }
        public int SteelTypesCount { get { return List("Types").Count; } }
        public SteelTypeInfo GetSteelType(int index) { return new SteelTypeInfo((PropertyBag)List("Types")[index]); }
        public int AddSteelType()
        {
            List("Types").Add(new PropertyBag());
            return SteelTypesCount - 1;
        }
    }

    public class SteelTypeInfo : Record
    {
        internal SteelTypeInfo(PropertyBag bag) : base(bag) { }
        public bool Erased { get { return Get("Erased", false); } set { Set("Erased", value); } }
        public bool HasType { get { return Get("HasType", false); } set { Set("HasType", value); } }
        public Item.ItemType Type { get { return GetType("Type"); } set { Set("Type", value.ToString()); } }
        public bool HasSubType { get { return Get("HasSubType", false); } set { Set("HasSubType", value); } }
        public string SubType { get { return Get("SubType", ""); } set { Set("SubType", value); } }
        public bool HasParentType { get { return Get("HasParentType", false); } set { Set("HasParentType", value); } }
        public Item.ItemType ParentType { get { return GetType("ParentType"); } set { Set("ParentType", value.ToString()); } }
        public bool HasParentSubType { get { return Get("HasParentSubType", false); } set { Set("HasParentSubType", value); } }
        public string ParentSubType { get { return Get("ParentSubType", ""); } set { Set("ParentSubType", value); } }
    }

    /// <summary>A drawing object of the module: a piece, a view, an assembly unit or a distribution.</summary>
    public class RFObject
    {
        internal readonly McEntity entity;
        internal RFObject(McEntity entity) { this.entity = entity; }

        public McObjectId ID { get { return entity.ID; } }
        public string Name { get { return entity.Get("Name") as string ?? ""; } set { entity.Set("Name", value); } }
        public T Cast<T>() where T : class { return this as T; }

        /// <summary>The object of the module with that id, as its own kind; null for other ids.</summary>
        internal static RFObject Wrap(McObjectId id)
        {
            var entity = id.GetObject() as RFEntity;
            switch (entity == null ? null : entity.Get("RF") as string)
            {
                case "Item": return new Item(entity);
                case "View": return new View(entity);
                case "AssemblyUnit": return new AssemblyUnit(entity);
                case "AssemblyDistribution": return new AssemblyDistribution(entity);
                default: return null;
            }
        }

        internal RFObject Reference(string name)
        {
            object id = entity.Get(name);
            return id is int ? Wrap(new McObjectId((int)id)) : null;
        }
    }

    /// <summary>A piece: an item of the project with its position, type and views.</summary>
    public class Item : RFObject
    {
        public enum ItemType
        {
            Construction, Variant, Element, Block, Product, Part, PartRod, PartMR, Grid, Material,
            PART_ROD = PartRod, PRODUCT = Product, BLOCK = Block, GRID = Grid, ELEMENT = Element, PART_MR = PartMR
        }

        internal Item(McEntity entity) : base(entity) { }

        public string Position { get { return entity.Get("Position") as string ?? ""; } }
        public ItemType Type { get { return (ItemType)Enum.Parse(typeof(ItemType), entity.Get("ItemType") as string ?? "Part"); } }
        public IEnumerable<View> Views
        {
            get { return (entity.Get("Views") as List<object> ?? new List<object>()).Select(v => (View)Wrap(new McObjectId((int)v))); }
        }

        /// <summary>An item holds items of a lower kind: a construction holds elements, an element holds parts.</summary>
        public bool CanContain(Item item) { return item != null && item.ID != ID && Type < item.Type; }
    }

    public class View : RFObject
    {
        internal View(McEntity entity) : base(entity) { }
        public AssemblyUnit AssemblyUnit { get { return (AssemblyUnit)Reference("AssemblyUnit"); } }
        public RFObject Container { get { return Reference("Container"); } }
        public int Number { get { return entity.Get("Number") as int? ?? 0; } }
        /// <summary>The view's length along a distribution.</summary>
        internal double Length { get { return entity.Get("Length") as double? ?? 0; } }
    }

    public class AssemblyUnit : RFObject
    {
        internal AssemblyUnit(McEntity entity) : base(entity) { }
        /// <summary>A unit can go into any other unit but itself.</summary>
        public bool CanBeChildOf(AssemblyUnit parent) { return parent != null && parent.ID != ID; }
    }

    /// <summary>Pieces laid out in ranges along a trajectory, with indents between the ranges.</summary>
    public class AssemblyDistribution : AssemblyUnit
    {
        internal AssemblyDistribution(McEntity entity) : base(entity) { }

        List<object> Ranges
        {
            get
            {
                var ranges = entity.Get("Ranges") as List<object>;
                if (ranges == null) entity.Set("Ranges", ranges = new List<object>());
                return ranges;
            }
        }

        /// <summary>The range; the index one past the last adds a new one.</summary>
        PropertyBag Range(int index)
        {
            if (index == Ranges.Count)
            {
                var range = new PropertyBag();
                range["View"] = 0;
                range["ViewLength"] = 0.0;
                range["Count"] = 1;
                range["Interval"] = 0.0;
                range["Indent"] = 0.0;
                Ranges.Add(range);
            }
            return (PropertyBag)Ranges[index];
        }

        public View View { get { return (View)Reference("View"); } }
        public bool CanBeParentOf(AssemblyUnit child) { return child != null && child.CanBeChildOf(this); }

        public int RangesCount { get { return Ranges.Count; } }
        public McObjectId GetRangeViewID(int i) { return new McObjectId((int)Range(i)["View"]); }
        public double GetRangeViewLength(int i) { return (double)Range(i)["ViewLength"]; }
        public int GetRangeCount(int i) { return (int)Range(i)["Count"]; }
        public double GetRangeInterval(int i) { return (double)Range(i)["Interval"]; }
        public double GetRangeIndent(int i) { return (double)Range(i)["Indent"]; }
        /// <summary>(interval + view length) x count - interval.</summary>
        public double GetRangeLength(int i) { return (GetRangeInterval(i) + GetRangeViewLength(i)) * GetRangeCount(i) - GetRangeInterval(i); }

        /// <summary>Sets the range's view; its length becomes the view's length.</summary>
        public void SetRangeViewID(int i, McObjectId id)
        {
            var view = Wrap(id) as View;
            Range(i)["View"] = (int)id.Value;
            Range(i)["ViewLength"] = view == null ? 0.0 : view.Length;
        }
        public void SetRangeViewLength(int i, double length) { Range(i)["ViewLength"] = length; }
        public void SetRangeCount(int i, int count) { Range(i)["Count"] = count; }
        public void SetRangeInterval(int i, double interval) { Range(i)["Interval"] = interval; }
        public void SetRangeIndent(int i, double indent) { Range(i)["Indent"] = indent; }
        public void EraseRange(int i) { Ranges.RemoveAt(i); }
        /// <summary>Moves the range from one index to another; an index one past the last adds a range first.</summary>
        public void MoveRange(int from, int to)
        {
            PropertyBag range = Range(from);
            Ranges.RemoveAt(from);
            Ranges.Insert(to, range);
        }

        public double LeftIndent { get { return entity.Get("LeftIndent") as double? ?? 0; } set { entity.Set("LeftIndent", value); } }
        public double RightIndent { get { return entity.Get("RightIndent") as double? ?? 0; } set { entity.Set("RightIndent", value); } }
        public Point3d Origin { set { entity.Set("Origin", value); } }
        public Vector3d Direction { set { entity.Set("Direction", value); } }

        /// <summary>Works out the distribution's total length from its indents and ranges.</summary>
        public void Update()
        {
            double length = LeftIndent + RightIndent;
            for (int i = 0; i < RangesCount; i++) length += GetRangeLength(i) + (i < RangesCount - 1 ? GetRangeIndent(i) : 0);
            entity.Set("Length", length);
        }
    }

    /// <summary>The module's user commands, on the console.</summary>
    public static class Functions
    {
        public static void EnableMainWindow(bool enable) { }
        public static void RefreshMainWindow() { }

        /// <summary>Asks for a view (its object id); null when none is given.</summary>
        public static object SelectRFView()
        {
            string answer = HostConsole.Ask("Выберите вид (номер объекта)");
            long id;
            if (!long.TryParse(answer, out id) || !(RFObject.Wrap(new McObjectId(id)) is View)) return null;
            return new McObjectId(id);
        }

        /// <summary>The distance between two points the user gives; 0 when cancelled.</summary>
        public static double Measure()
        {
            var jig = new InputJig();
            InputResult first = jig.GetPoint("Первая точка");
            if (first.Result != InputResult.ResultCode.RC_OK) return 0;
            InputResult second = jig.GetPoint("Вторая точка");
            return second.Result != InputResult.ResultCode.RC_OK ? 0 : first.Point.DistanceTo(second.Point);
        }
    }
}
