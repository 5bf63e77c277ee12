// The example host: does what the CAD host does for the plug-in, and no more. It opens the
// drawing named on the command line, loads the plug-in, then runs the commands typed on stdin and
// prints what each one changed in the drawing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Multicad;
using Multicad.DatabaseServices;
using Multicad.Reinforcements;
using Multicad.Reinforcements.UI.SpecificationSettings;
using Multicad.Runtime;
using Multicad.Symbols.Tables;

/// <summary>
/// Main loads the plug-in and builds a table of its commands by reflection, then reads stdin;
/// Snapshot, Describe and PrintObjects turn what each command did to the active drawing into
/// printed lines.
/// </summary>
static class Program
{
    /// <summary>
    /// Always returns 0. The loop ends only when stdin ends, and a command that throws is reported
    /// without ending the session.
    /// </summary>
    static int Main(string[] args)
    {
        // The CAD host runs with visual styles on; the combo cells draw their text only then
        System.Windows.Forms.Application.EnableVisualStyles();
        // UTF-8 without a byte-order mark, so the Russian messages print as UTF-8 with no BOM
        // bytes ahead of them.
        Console.OutputEncoding = new UTF8Encoding(false);
        // The first argument is opened and made active, and OpenDocument gives a new empty drawing
        // when the file does not exist. Without an argument no drawing is open, and the listings
        // below print nothing.
        if (args.Length > 0) McDocumentsManager.OpenDocument(args[0], true);
        // Every concrete type in the plug-in that implements IExtensionApplication is created
        // through its parameterless constructor and initialised before any command runs; Terminate
        // is not called here.
        Assembly plugin = typeof(ReinforcementsNet.Initializer).Assembly;
        foreach (Type type in plugin.GetTypes().Where(t => typeof(IExtensionApplication).IsAssignableFrom(t) && !t.IsAbstract))
            ((IExtensionApplication)Activator.CreateInstance(type)).Initialize();

        // Command names match in any case. If two methods carry the same name, the one met last
        // replaces the other, and reflection does not fix that order.
        var commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        // GetMethods also returns inherited public methods, but the attribute lookup passes false
        // for inherit, so only attributes declared on the method itself register a command.
        foreach (Type type in plugin.GetTypes())
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance))
                foreach (CommandMethodAttribute attribute in method.GetCustomAttributes(typeof(CommandMethodAttribute), false))
                    commands[attribute.Name] = method;

        Console.WriteLine("Команды: " + string.Join(", ", commands.Keys.OrderBy(k => k)));
        McDocument drawing = McDocumentsManager.GetActiveDoc();
        if (drawing != null)
        {
            Console.WriteLine("Чертёж " + drawing.FileName + ":");
            foreach (McObject obj in drawing.GetObjects()) Console.WriteLine("  " + Summary(obj));
        }
        string line;
        // Prompt returns null at the end of stdin, and that ends the session.
        while ((line = Prompt()) != null)
        {
            string name = line.Trim();
            if (name == "") continue;
            // These two names open dialogs directly and are checked before the command table,
            // case-sensitively. Typing them exactly never reaches the table, while typing them in
            // another case does.
            if (name == "SpecificationEditor")
            {
                // The editor is shown without a parent window, and the project's settings are
                // printed whether it was confirmed or cancelled.
                bool ok = new ReinforcementsNet.SpecificationEditor().ShowForm(null);
                Console.WriteLine(ok ? "OK" : "Отмена");
                PrintSettings();
                continue;
            }
            if (name == "DistributionDlg")
            {
                ShowDistribution();
                continue;
            }
            MethodInfo command;
            if (!commands.TryGetValue(name, out command))
            {
                Console.WriteLine("Неизвестная команда: \"" + name + "\"");
                continue;
            }
            // The snapshots taken before and after the command are compared, and an object counts
            // as changed when its description text differs.
            var before = Snapshot();
            try
            {
                // An instance command gets a new object of its declaring type on every call, so
                // nothing kept on that instance survives from one command to the next; no
                // arguments are passed.
                command.Invoke(command.IsStatic ? null : Activator.CreateInstance(command.DeclaringType), null);
            }
            catch (TargetInvocationException e)
            {
                // Invoke wraps what the command threw, so the inner message is printed, and
                // changes made before the failure are still listed below.
                Console.WriteLine("Ошибка в команде " + name + ": " + e.InnerException.Message);
            }
            PrintObjects("Изменения в чертеже", Snapshot(), before);
        }
        return 0;
    }

    /// <summary>
    /// The answer is echoed so that a transcript of redirected input shows each command after its
    /// prompt. At the end of input an empty line is echoed and null is returned.
    /// </summary>
    static string Prompt()
    {
        Console.Write("Команда: ");
        string line = Console.ReadLine();
        Console.WriteLine(line ?? "");
        return line;
    }

    /// <summary>
    /// Maps the ids of the active drawing's objects to their full Describe text; with no drawing
    /// open the map is empty.
    /// </summary>
    static Dictionary<McObjectId, string> Snapshot()
    {
        var result = new Dictionary<McObjectId, string>();
        McDocument doc = McDocumentsManager.GetActiveDoc();
        if (doc != null)
            foreach (McObject obj in doc.GetObjects()) result[obj.ID] = Describe(obj);
        return result;
    }

    /// <summary>
    /// Only ids present now are checked, so deleted objects are not reported. An id that was
    /// missing before prints plainly, and one whose text differs prints with "изменён": before {1:
    /// a} and now {1: b, 2: c} print "  изменён b" and "  c". When nothing changed, not even the
    /// title prints.
    /// </summary>
    static void PrintObjects(string title, Dictionary<McObjectId, string> now, Dictionary<McObjectId, string> before)
    {
        var changed = now.Where(p => { string old; return !before.TryGetValue(p.Key, out old) || old != p.Value; }).ToList();
        if (changed.Count == 0) return;
        Console.WriteLine(title + ":");
        foreach (var pair in changed)
            Console.WriteLine((before.ContainsKey(pair.Key) ? "  изменён " : "  ") + pair.Value);
    }

    /// <summary>Opens the distribution dialog for the drawing's distribution and its pieces, as the module does.</summary>
    static void ShowDistribution()
    {
        Project project = Manager.GetProject(false);
        // Without a project the list is empty and the method stops at the message below. Otherwise
        // each object of the drawing is looked up in the project, and those without a
        // reinforcement object are dropped.
        var objects = project == null ? new List<RFObject>()
            : McDocumentsManager.GetActiveDoc().GetObjects().Select(o => project.GetRFObject(o.ID)).Where(o => o != null).ToList();
        // Only the first distribution found is edited.
        AssemblyDistribution distribution = objects.OfType<AssemblyDistribution>().FirstOrDefault();
        if (distribution == null) { Console.WriteLine("В чертеже нет распределения"); return; }
        var dialog = new ReinforcementsNet.DistributionDlg();
        dialog.SetParameter("Reset", null);
        dialog.SetParameter("AsmDistribID", distribution.ID);
        // The ids of every Item in the drawing are passed, not only those the distribution uses.
        dialog.SetObjects(objects.OfType<Item>().Select(i => i.ID).ToList());
        Console.WriteLine(dialog.ShowForm(null) ? "OK" : "Отмена");
        // These lines print after either answer, so a cancelled dialog shows the values as they
        // were left.
        Console.WriteLine("Распределение #" + distribution.ID + ": отступ слева " + distribution.LeftIndent + ", справа " + distribution.RightIndent);
        for (int i = 0; i < distribution.RangesCount; i++)
        {
            // A range names its view by id, and the view's container gives the piece. A missing
            // view, or a container that is not an Item, leaves those fields blank.
            var view = project.GetRFObject(distribution.GetRangeViewID(i)) as View;
            var piece = view == null ? null : view.Container as Item;
            Console.WriteLine("  " + (i + 1) + ". " + (piece == null ? "" : piece.Position + " - " + piece.Name) + ", " + (view == null ? "" : view.Name)
                + ": длина " + distribution.GetRangeViewLength(i) + ", количество " + distribution.GetRangeCount(i) + ", шаг " + distribution.GetRangeInterval(i)
                + ", всего " + distribution.GetRangeLength(i) + ", отступ " + distribution.GetRangeIndent(i));
        }
    }

    /// <summary>The project's settings as they now stand: item classes, element and steel specifications.</summary>
    static void PrintSettings()
    {
        Project project = Manager.GetProject(false);
        if (project == null) { Console.WriteLine("В чертеже нет проекта армирования"); return; }
        Settings settings = project.Settings;
        Console.WriteLine("Типы и подтипы:");
        // Each item class prints its fields joined by "; " and its default subtype, then each
        // subtype on an indented line; a class with no settings is skipped.
        foreach (Item.ItemType type in Manager.ItemClasses)
        {
            ItemClass c = settings.GetItemClass(type);
            if (c == null) continue;
            Console.WriteLine("  " + type + ": " + string.Join("; ", c.Icon, c.Prefix, c.Name, c.PluralName, c.DefaultDesignation, c.DefaultName, c.DefaultNote, c.Comment)
                + "; по умолчанию " + c.DefaultSubType);
            foreach (string id in c.SubTypes)
                Console.WriteLine("    " + id + ": " + string.Join("; ", c.GetSubTypeIcon(id), c.GetSubTypePrefix(id), c.GetSubTypeName(id), c.GetSubTypePluralName(id),
                    c.GetSubTypeDefaultDesignation(id), c.GetSubTypeDefaultName(id), c.GetSubTypeDefaultNote(id), c.GetSubTypeComment(id)));
        }
        Console.WriteLine("Спецификация элементов:");
        ElementsSpecificationStructure elements = settings.ElementsSpecificationStructure;
        // Sections and element types print in stored order, each labelled with its own Order
        // value; erased ones are skipped.
        for (int i = 0; i < elements.SectionsCount; i++)
        {
            ElementsSpecificationSection section = elements.GetSection(i);
            if (section.Erased) continue;
            Console.WriteLine("  " + section.Order + ". " + section.Header);
            for (int j = 0; j < section.ElementTypesCount; j++)
            {
                ElementTypeInfo t = section.GetElementType(j);
                if (!t.Erased) Console.WriteLine("    " + t.Order + ". " + (t.HasType ? t.Type.ToString() : "") + " " + (t.HasSubType ? t.SubType : ""));
            }
        }
        Console.WriteLine("Спецификация стали:");
        // Every value of the steel section enum is tried, and a value with no section is skipped.
        // Each steel type prints its type and subtype, then after the slash its parent type and
        // subtype, left blank where not set.
        foreach (SteelSpecificationSection.SteelSectionType type in Enum.GetValues(typeof(SteelSpecificationSection.SteelSectionType)))
        {
            SteelSpecificationSection section = settings.SteelSpecificationStructure.GetSection(type);
            if (section == null) continue;
            Console.WriteLine("  " + type);
            for (int j = 0; j < section.SteelTypesCount; j++)
            {
                SteelTypeInfo t = section.GetSteelType(j);
                if (!t.Erased)
                    Console.WriteLine("    " + (t.HasType ? t.Type.ToString() : "") + " " + (t.HasSubType ? t.SubType : "") + " / "
                        + (t.HasParentType ? t.ParentType.ToString() : "") + " " + (t.HasParentSubType ? t.ParentSubType : ""));
            }
        }
    }

    /// <summary>An object's id and type with its element type, name, levels, origin and axis names.</summary>
    static string Summary(McObject obj)
    {
        // Works on the database view of the object, which Cast finds whether obj is the entity
        // itself or its database part.
        McDbEntity db = obj.Cast<McDbEntity>();
        var text = new StringBuilder("#" + obj.ID + " " + obj.GetType().Name);
        // Only these properties and data entries are shown, and only when set, so the startup
        // listing stays short.
        foreach (string name in new[] { "strTheType", "rfName", "rfPosition", "strLevel", "Origin point X:", "Origin point Y:" })
            if (db.ObjectProperties[name] != null) text.Append("; " + name + "=" + Format(db.ObjectProperties[name]));
        foreach (string name in new[] { "Markers", "Start", "End" })
            if (db.Data[name] != null) text.Append("; " + name + "=" + Format(db.Data[name]));
        return text.ToString();
    }

    /// <summary>An object as a line of its properties and geometry; a table as its rows of cell values.</summary>
    static string Describe(McObject obj)
    {
        // Unlike Summary, this lists every property and data entry in the order they were first
        // set, so a change to any of them shows up in the comparison.
        McDbEntity db = obj.Cast<McDbEntity>();
        var text = new StringBuilder("#" + obj.ID + " " + obj.GetType().Name);
        foreach (string name in db.ObjectProperties.GetNames())
            text.Append("; " + name + "=" + Format(db.ObjectProperties[name]));
        // Rows is left out here. For a table, each row with a height above zero is written below
        // on its own line, with its cells between bars.
        foreach (string name in db.Data.GetNames().Where(n => n != "Rows"))
            text.Append("; " + name + "=" + Format(db.Data[name]));
        McTable table = obj as McTable;
        if (table != null)
            foreach (McTable.Row row in table.Rows.Where(r => r.Height > 0))
                text.Append("\n    | " + string.Join(" | ", row.Cells.Select(c => c.Value)) + " |");
        return text.ToString();
    }

    /// <summary>
    /// Nested lists print in brackets separated by spaces, strings stay whole, and numbers use the
    /// invariant culture: a list of 1, 2.5 and a list holding "a" gives "[1 2.5 [a]]".
    /// </summary>
    static string Format(object value)
    {
        var list = value as System.Collections.IEnumerable;
        if (list != null && !(value is string))
            return "[" + string.Join(" ", list.Cast<object>().Select(Format)) + "]";
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
