/*
 * Tests the specification settings editor by opening a SpecificationEditor through Dialogs.Show,
 * driving its grids and toolbar buttons inside the callback, and then reading the project
 * Settings. Edit returns the dialog's outcome: pressing OK gives true and closing from the title
 * bar gives false. Page selects a tab and focuses its grid before any cells are edited. Drag
 * replays mouse events through Control's non-public handlers so the grid's own row-drag code runs.
 * Settings is read from Manager on each access, so the checks after the editor closes see what it
 * saved or reverted.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Multicad.Reinforcements;
using Multicad.Reinforcements.UI.SpecificationSettings;
using ReinforcementsNet;
using Xunit;

/// <summary>The settings editor on the sample drawing's project, opened as the host opens it.</summary>
public class SpecificationEditorTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test opens its own drawing, which Dispose
    /// releases.
    /// </summary>
    readonly Drawing drawing = new Drawing();

    public void Dispose() { drawing.Dispose(); }

    /// <summary>
    /// The project is fetched again on every access instead of being held, so the assertions see
    /// the settings as they stand after the editor has closed.
    /// </summary>
    static Settings Settings { get { return Manager.GetProject(false).Settings; } }

    static bool Edit(Action<SpecificationEditor> act)
    {
        var editor = new SpecificationEditor();
        // ShowForm(null) opens the editor and act runs while it is shown; each test ends act with
        // Ok or Close.
        return Dialogs.Show(editor, () => editor.ShowForm(null), () => act(editor));
    }

    static T Page<T>(SpecificationEditor editor, int tab) where T : DataGridView
    {
        var tabs = Dialogs.Find<TabControl>(editor);
        // The tab is selected before the grid is searched for on its page, so a tab holding
        // several grid types returns the one on that page.
        tabs.SelectedIndex = tab;
        var grid = Dialogs.Find<T>(tabs.TabPages[tab]);
        tabs.TabPages[tab].Focus();
        grid.Focus();
        return grid;
    }

    /// <summary>
    /// Clicking the button runs the editor's own OK handling, which stores the edits in Settings.
    /// </summary>
    static void Ok(SpecificationEditor editor) { ((Button)Dialogs.Named(editor, "OK")).PerformClick(); }

    [Fact]
    public void TypesTabEditsSubtypesAndTextsAndOkKeepsThem()
    {
        // Icon starts at -1, so the final check for 5 shows that the value came from the
        // ImageColumn cell.
        Settings.GetItemClass(Item.ItemType.PartRod).Icon = -1;
        Assert.True(Edit(editor =>
        {
            var grid = Page<TypesInfoGrid>(editor, 0);
            Assert.Contains("PartRod", Dialogs.Column(grid, "IDColumn"));
            Dialogs.Select(grid, Dialogs.Row(grid, "IDColumn", "PartRod"));
            // With the type row selected, the click adds a row named NewSubType.
            Dialogs.Click(editor, "btn_CreateSubType");
            Dialogs.Select(grid, Dialogs.Row(grid, "IDColumn", "CLAMP"));
            // With CLAMP selected, the click puts a copy of CLAMP in the row directly below it.
            // The copy keeps CLAMP's plural and default names, as the LOOP assertions show, and
            // only its id and local name are changed here.
            Dialogs.Click(editor, "btn_CreateSubType");
            int copy = Dialogs.Row(grid, "IDColumn", "CLAMP") + 1;
            grid.Rows[copy].Cells["IDColumn"].Value = "LOOP";
            grid.Rows[copy].Cells["LocalNameColumn"].Value = "Петля";
            int type = Dialogs.Row(grid, "IDColumn", "PartRod");
            Dialogs.Select(grid, Dialogs.Row(grid, "IDColumn", "NewSubType"));
            // NewSubType is made the default and is then deleted, and STUD is set as the default
            // after it, which is the value the settings keep.
            Dialogs.Click(editor, "btn_SetDefault");
            Dialogs.Click(editor, "btn_Delete");
            Assert.DoesNotContain("NewSubType", Dialogs.Column(grid, "IDColumn"));
            Dialogs.Select(grid, Dialogs.Row(grid, "IDColumn", "STUD"));
            Dialogs.Click(editor, "btn_SetDefault");
            grid.Rows[type].Cells["LocalNameColumn"].Value = "Арматура";
            grid.Rows[type].Cells["ImageColumn"].Value = "5";
            Ok(editor);
        }));
        ItemClass rod = Settings.GetItemClass(Item.ItemType.PartRod);
        // ROD stays among the subtypes next to the two added ones, while the deleted NewSubType is
        // gone.
        Assert.Equal(new[] { "CLAMP", "LOOP", "ROD", "STUD" }, rod.SubTypes.OrderBy(id => id));
        Assert.Equal("Петля", rod.GetSubTypeName("LOOP"));
        Assert.Equal("Хомуты", rod.GetSubTypePluralName("LOOP"));
        Assert.Equal("Хомут", rod.GetSubTypeDefaultName("LOOP"));
        Assert.Equal("STUD", rod.DefaultSubType);
        Assert.Equal("Арматура", rod.Name);
        Assert.Equal(5, rod.Icon);
    }

    [Fact]
    public void ClosingFromTheTitleBarRevertsTheEdits()
    {
        // Closing the form instead of pressing OK makes Edit return false and drops both the
        // prefix change and the EDGE deletion.
        Assert.False(Edit(editor =>
        {
            var grid = Page<TypesInfoGrid>(editor, 0);
            grid.Rows[Dialogs.Row(grid, "IDColumn", "Grid")].Cells["PrefixColumn"].Value = "СС";
            Dialogs.Select(grid, Dialogs.Row(grid, "IDColumn", "EDGE"));
            Dialogs.Click(editor, "btn_Delete");
            editor.Close();
        }));
        Assert.Equal("С", Settings.GetItemClass(Item.ItemType.Grid).Prefix);
        Assert.Contains("EDGE", Settings.GetItemClass(Item.ItemType.Block).SubTypes);
    }

    [Fact]
    public void BuiltInSubtypesKeepTheirIdsAndNamesStayUnique()
    {
        Edit(editor =>
        {
            var grid = Page<TypesInfoGrid>(editor, 0);
            Dialogs.Select(grid, Dialogs.Row(grid, "IDColumn", "ROD"));
            // The delete button is disabled while the built-in ROD subtype is selected.
            Assert.False(Dialogs.Find<ToolStrip>(editor).Items["btn_Delete"].Enabled);
            // The id edit from ROD to BAR is not kept, as the assertions after the editor closes
            // show.
            grid.Rows[Dialogs.Row(grid, "IDColumn", "ROD")].Cells["IDColumn"].Value = "BAR";
            Dialogs.Select(grid, Dialogs.Row(grid, "IDColumn", "PartRod"));
            // On a type row a subtype can be created, but a new type cannot.
            Assert.True(Dialogs.Find<ToolStrip>(editor).Items["btn_CreateSubType"].Enabled);
            Assert.False(Dialogs.Find<ToolStrip>(editor).Items["btn_CreateType"].Enabled);
            Dialogs.Click(editor, "btn_CreateSubType");
            // The two clicks add two entries whose ids start with NewSubType, and each entry
            // receives a different name.
            Dialogs.Click(editor, "btn_CreateSubType");
            int row = Dialogs.Row(grid, "IDColumn", "CLAMP");
            // This name is already in use, so CLAMP is expected not to end up with it.
            grid.Rows[row].Cells["LocalNameColumn"].Value = "Стержень";
            Ok(editor);
        });
        ItemClass rod = Settings.GetItemClass(Item.ItemType.PartRod);
        Assert.Contains("ROD", rod.SubTypes);
        Assert.DoesNotContain("BAR", rod.SubTypes);
        var added = rod.SubTypes.Where(id => id.StartsWith("NewSubType")).ToList();
        Assert.Equal(2, added.Count);
        Assert.Equal(2, added.Select(rod.GetSubTypeName).Distinct().Count());
        Assert.NotEqual("Стержень", rod.GetSubTypeName("CLAMP"));
    }

    [Fact]
    public void ElementTabAddsCopiesAndDeletesSectionsAndTypes()
    {
        Edit(editor =>
        {
            // The second tab lists the section rows with their type rows beneath them.
            var grid = Page<ElementSpecificationGrid>(editor, 1);
            Assert.Equal("Сборочные единицы", Dialogs.Column(grid, "TypeColumn")[0]);
            Dialogs.Select(grid, Dialogs.Row(grid, "TypeColumn", "Детали"));
            // With the Детали section selected, a copy of the section appears in the row right
            // after PartMR, which is why copy is that row plus one.
            Dialogs.Click(editor, "btn_CreateType");
            int copy = Dialogs.Row(grid, "TypeColumn", "PartMR") + 1;
            Assert.Equal("Детали", Dialogs.Column(grid, "TypeColumn")[copy]);
            Dialogs.Select(grid, copy);
            // Creating a subtype on the new section adds a type row below it, set here to Grid
            // with the subtype Сетка.
            Dialogs.Click(editor, "btn_CreateSubType");
            grid.Rows[copy + 1].Cells["TypeColumn"].Value = Item.ItemType.Grid;
            grid.Rows[copy + 1].Cells["SubTypeColumn"].Value = "Сетка";
            Dialogs.Select(grid, Dialogs.Row(grid, "TypeColumn", "PartMR"));
            // PartMR is marked Erased in the structure rather than removed, as the check on
            // sections[1] shows.
            Dialogs.Click(editor, "btn_Delete");
            Ok(editor);
        });
        var structure = Settings.ElementsSpecificationStructure;
        // Erased sections are filtered out and the rest are sorted by Order, which the editor
        // renumbers 1, 2, 3 when it saves.
        var sections = Enumerable.Range(0, structure.SectionsCount).Select(structure.GetSection).Where(s => !s.Erased).OrderBy(s => s.Order).ToList();
        Assert.Equal(new[] { "Сборочные единицы", "Детали", "Детали" }, sections.Select(s => s.Header));
        var added = sections[2].GetElementType(0);
        Assert.True(added.HasType);
        Assert.Equal(Item.ItemType.Grid, added.Type);
        Assert.Equal("Сетка", added.SubType);
        Assert.True(sections[1].GetElementType(1).Erased);
        Assert.Equal(new[] { 1, 2, 3 }, sections.Select(s => s.Order));
    }

    /// <summary>Drags the row with the left button and drops it on the target row.</summary>
    static void Drag(DataGridView grid, int row, int target)
    {
        // The rectangles of column 0 give the drag points, which are 5 pixels in from the left
        // edge at half the row height.
        var from = grid.GetCellDisplayRectangle(0, row, false);
        var to = grid.GetCellDisplayRectangle(0, target, false);
        // OnMouseDown, OnMouseMove and OnMouseUp are protected members of Control, so they are
        // called on the grid by reflection with the left button.
        foreach (var step in new[] { Tuple.Create("OnMouseDown", from), Tuple.Create("OnMouseMove", to), Tuple.Create("OnMouseUp", to) })
            typeof(Control).GetMethod(step.Item1, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, step.Item2.X + 5, step.Item2.Y + step.Item2.Height / 2, 0) });
    }

    [Fact]
    public void DraggingATypeIntoAnotherSectionRenumbersTheOrders()
    {
        Edit(editor =>
        {
            var grid = Page<ElementSpecificationGrid>(editor, 1);
            var before = Dialogs.Column(grid, "TypeColumn");
            // Dropping a row on row 0, the first section header, leaves the grid unchanged.
            Drag(grid, Dialogs.Row(grid, "TypeColumn", "PartMR"), 0);
            Assert.Equal(before, Dialogs.Column(grid, "TypeColumn"));
            // Dropping PartRod on the Grid row moves it out of the Детали section and into the
            // first section, just before Grid.
            Drag(grid, Dialogs.Row(grid, "TypeColumn", "PartRod"), Dialogs.Row(grid, "TypeColumn", "Grid"));
            Assert.Equal(new[] { "Сборочные единицы", "PRODUCT", "PartRod", "Grid", "Детали", "PartMR" }, Dialogs.Column(grid, "TypeColumn"));
            Ok(editor);
        });
        var structure = Settings.ElementsSpecificationStructure;
        var assemblies = structure.GetSection(0);
        // Erased type entries are skipped and the rest are sorted by Order, which reads 1, 2, 3
        // after the move, and PartRod keeps its subtype.
        var kept = Enumerable.Range(0, assemblies.ElementTypesCount).Select(assemblies.GetElementType).Where(t => !t.Erased).OrderBy(t => t.Order).ToList();
        Assert.Equal(new[] { (int)Item.ItemType.Product, (int)Item.ItemType.PartRod, (int)Item.ItemType.Grid }, kept.Select(t => (int)t.Type));
        Assert.Equal(new[] { 1, 2, 3 }, kept.Select(t => t.Order));
        Assert.Equal("Стержень", kept[1].SubType);
        var parts = structure.GetSection(1);
        // In the second section the moved entry at index 0 is marked Erased, and the entry that
        // remains is renumbered to Order 1.
        Assert.True(parts.GetElementType(0).Erased);
        Assert.False(parts.GetElementType(1).Erased);
        Assert.Equal(1, parts.GetElementType(1).Order);
    }

    [Fact]
    public void SteelTabAddsCopiesSetsAndDeletesEntries()
    {
        Edit(editor =>
        {
            var grid = Page<SteelSpecificationGrid>(editor, 2);
            var before = Dialogs.Column(grid, "SubTypeColumn");
            // Dropping STUD on row 0 leaves the grid unchanged, as it does on the element tab.
            Drag(grid, Dialogs.Row(grid, "SubTypeColumn", "STUD"), 0);
            Assert.Equal(before, Dialogs.Column(grid, "SubTypeColumn"));
            Dialogs.Select(grid, Dialogs.Row(grid, "TypeColumn", "Армирование"));
            // A click with the Армирование section row selected adds a third entry to that
            // section, which is saved with the type PartRod.
            Dialogs.Click(editor, "btn_CreateSubType");
            Dialogs.Select(grid, Dialogs.Row(grid, "SubTypeColumn", "STUD"));
            // A click with STUD selected copies STUD into the row below it. Its subtype and parent
            // type are changed here, but the TypeColumn change to PartMR is not kept, since the
            // saved copy still has the type PartRod.
            Dialogs.Click(editor, "btn_CreateSubType");
            int copy = Dialogs.Row(grid, "SubTypeColumn", "STUD") + 1;
            grid.Rows[copy].Cells["SubTypeColumn"].Value = "CLAMP";
            grid.Rows[copy].Cells["ParentTypeColumn"].Value = Item.ItemType.Block;
            grid.Rows[copy].Cells["TypeColumn"].Value = Item.ItemType.PartMR;
            Dialogs.Select(grid, Dialogs.Row(grid, "SubTypeColumn", "METALL_ROLLING"));
            // The deleted METALL_ROLLING entry stays in its section, marked Erased.
            Dialogs.Click(editor, "btn_Delete");
            Ok(editor);
        });
        var steel = Settings.SteelSpecificationStructure;
        var armature = steel.GetSection(SteelSpecificationSection.SteelSectionType.SST_Armature);
        Assert.Equal(3, armature.SteelTypesCount);
        Assert.Equal(Item.ItemType.PartRod, armature.GetSteelType(2).Type);
        var embedded = steel.GetSection(SteelSpecificationSection.SteelSectionType.SST_EmbeddedArmature);
        var copied = embedded.GetSteelType(1);
        Assert.Equal(Item.ItemType.PartRod, copied.Type);
        Assert.Equal("CLAMP", copied.SubType);
        Assert.Equal(Item.ItemType.Block, copied.ParentType);
        Assert.True(steel.GetSection(SteelSpecificationSection.SteelSectionType.SST_EmbeddedRolling).GetSteelType(0).Erased);
    }

    [Fact]
    public void TheCheckboxEditsTheXmlDefaultsAndOkWritesThem()
    {
        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Reinforcements", "Settings.xml");
        // The file's text is saved so that the finally block can restore it after OK has written
        // to the file.
        string text = File.ReadAllText(path);
        // The test expects the checkbox to be visible only while this variable is set, so it is
        // cleared again in finally.
        Environment.SetEnvironmentVariable("XmlSpecEditor", "1");
        try
        {
            Edit(editor =>
            {
                var box = (CheckBox)Dialogs.Named(editor, "checkBox");
                Assert.True(box.Visible);
                // With the box checked, the comment goes to Manager.XmlSettings and to the file,
                // while the project Settings keeps an empty comment.
                box.Checked = true;
                var grid = Page<TypesInfoGrid>(editor, 0);
                grid.Rows[Dialogs.Row(grid, "IDColumn", "Grid")].Cells["CommentColumn"].Value = "по умолчанию";
                Ok(editor);
            });
            Assert.Equal("по умолчанию", Manager.XmlSettings.GetItemClass(Item.ItemType.Grid).Comment);
            Assert.Equal("", Settings.GetItemClass(Item.ItemType.Grid).Comment);
            Assert.Contains("по умолчанию", File.ReadAllText(path));
        }
        finally
        {
            Environment.SetEnvironmentVariable("XmlSpecEditor", null);
            File.WriteAllText(path, text);
            // The loaded XML defaults are reset as well as the file.
            Manager.XmlSettings.GetItemClass(Item.ItemType.Grid).Comment = "";
        }
    }
}
