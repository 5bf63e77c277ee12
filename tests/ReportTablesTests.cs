/*
 * Tests the parts-list and column-load report tables by running the commands on a fresh Drawing
 * and reading back the single McTable they place. Positions are assigned in the constructor before
 * every test, so rows can be found by the position in column 0. PlacedRows turns the table into
 * arrays of cell values, and Row and Groups pick single rows or group headers out of that list.
 * Tests that go through a dialog register AnswerTypes before calling the command, so the handler
 * is in place when the element types form opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Multicad;
using Multicad.Symbols.Tables;
using Reinforcements.Frame;
using Xunit;

/// <summary>The report tables on the sample drawing, placed as the commands place them.</summary>
public class ReportTablesTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test works on its own drawing, which
    /// Dispose releases.
    /// </summary>
    readonly Drawing drawing = new Drawing();

    public ReportTablesTests()
    {
        // The answer has to be registered before the command that asks for it is called.
        Drawing.Answer("*", "Y");
        Commands.CommandAssignPositions();
    }

    public void Dispose() { drawing.Dispose(); }

    /// <summary>The visible rows of the table the command placed, as cell values.</summary>
    List<string[]> PlacedRows()
    {
        // Single throws when the command placed no table or more than one, so every caller expects
        // exactly one.
        McTable table = drawing.Objects<McTable>().Single();
        // Zero-height rows are dropped, so indices into the result count only visible rows, and
        // each row becomes its cell values in column order.
        return table.Rows.Where(r => r.Height > 0).Select(r => r.Cells.Select(c => c.Value).ToArray()).ToList();
    }

    /// <summary>Unchecks types in the element types dialog when it opens, then closes it with result.</summary>
    static void AnswerTypes(Action<CheckedListBox> uncheck, DialogResult result)
    {
        // Setting DialogResult on the modal form closes it with that result, after the caller has
        // unchecked items in the form's CheckedListBox.
        Dialogs.WhenOpen(f => f is ElementsForm, form =>
        {
            uncheck(Dialogs.Find<CheckedListBox>(form));
            form.DialogResult = result;
        });
    }

    /// <summary>
    /// Single throws if the position is missing or sits on more than one row.
    /// </summary>
    static string[] Row(List<string[]> rows, string position) { return rows.Single(r => r[0] == position); }

    /// <summary>The names in the group rows, which have no other value.</summary>
    static List<string> Groups(List<string[]> rows) { return rows.Where(r => r.Count(c => c != "") == 1).Select(r => r[2]).ToList(); }

    [Fact]
    public void ListOfPartsGroupsPositionsByTypeWithCountsAndMass()
    {
        // Groups come in the fixed order asserted below, and a header row holds only its name, in
        // column 2.
        Commands.ListOfParts(drawing.All, true);
        var rows = PlacedRows();
        var groups = Groups(rows);
        Assert.Equal(new[] { "Колонны нижние", "Колонны верхние", "Ригели", "Диафрагмы", "Соединительные детали" }, groups);
        Assert.Equal(new[] { "", "", "Ригели", "", "", "" }, rows.Single(r => r[2] == "Ригели"));
        Assert.Equal(new[] { "K1-2", "ГОСТ 123", "1К1", "4", "5000", "" }, Row(rows, "K1-2"));
        Assert.Equal("6", Row(rows, "Р-1а")[3]);
        Assert.Equal("1", Row(rows, "Д-1а")[3]);
    }

    [Fact]
    public void ListOfPartsByLevelCountsEachLevelInItsOwnColumn()
    {
        // Here the header gets one column for each level mark between the name and the total,
        // three in this case, so the total moves to column 6.
        Commands.ListOfPartsByLevel(drawing.All, true);
        var rows = PlacedRows();
        Assert.Equal(new[] { "Поз.", "Обозначение", "Наименование", "3.300 ", "6.600 ", "9.900 ", "Всего", "Масса ед., кг", "Примечание" }, rows[0]);
        // K1-2 counts 2 at 3.300, 2 at 6.600 and none at 9.900, so the total column holds 2 + 2 =
        // 4.
        Assert.Equal(new[] { "K1-2", "ГОСТ 123", "1К1", "2", "2", "", "4", "5000", "" }, Row(rows, "K1-2"));
        // Skip(3).Take(4) takes the three level columns and the total: 2 + 2 + 2 = 6.
        Assert.Equal(new[] { "2", "2", "2", "6" }, Row(rows, "Р-1").Skip(3).Take(4));
    }

    [Fact]
    public void UncheckedTypesInTheDialogAreLeftOut()
    {
        // Unchecking the Ригели item and confirming with OK leaves that whole group out of the
        // list.
        AnswerTypes(list => list.SetItemChecked(list.Items.IndexOf("Ригели"), false), DialogResult.OK);
        // The point given here is the insertion point, which the test then finds stored under Base
        // on the placed table.
        Drawing.Answer("*", "0,-5000,0");
        Commands.CommandListOfParts();
        var groups = Groups(PlacedRows());
        Assert.Equal(new[] { "Колонны нижние", "Колонны верхние", "Диафрагмы", "Соединительные детали" }, groups);
        Assert.Equal(new Multicad.Geometry.Point3d(0, -5000, 0), Drawing.Data(drawing.Objects<McTable>().Single(), "Base"));
    }

    [Fact]
    public void CancelledDialogSkipsNothing()
    {
        // With Cancel the unchecked item has no effect, so all five groups remain.
        AnswerTypes(list => list.SetItemChecked(0, false), DialogResult.Cancel);
        Drawing.Answer("*", "0,0,0");
        Commands.CommandListOfPartsByLevel();
        Assert.Equal(5, Groups(PlacedRows()).Count);
    }

    [Fact]
    public void ColumnLoadsKeepARunningTotalPerColumnAndReportOverloads()
    {
        Drawing.Answer("*", "N", "0,0,0");
        Commands.CommandPrintColumnLoads();
        // The first three rows are headers, which leaves 18 load rows.
        var rows = PlacedRows().Skip(3).ToList();
        Assert.Equal(18, rows.Count);
        // In this row 2.5 + 31 = 33.5, and the running total in the eighth value is also 33.5
        // because K2-3 at 9.900 is the first row of its column.
        Assert.Equal(new[] { "3", "3", "9.900", "K2-3", "2.5", "31", "33.5", "33.5", "40" }, rows[6]);
        // At 3.300, K2-2 adds 5 + 31 = 36, and the running total reaches 105.5, above the last
        // value of 40, so the output reports an overload.
        Assert.Equal(new[] { "3", "1", "3.300", "K2-2", "5", "31", "36", "105.5", "40" }, rows[8]);
        Assert.Equal("16", rows[12][7]);
        Assert.Contains("Колонна K2-2 расчетная нагрузка 105.5; несущая способность колонны: 40", drawing.Output);
        Assert.DoesNotContain("K1-3 расчетная", drawing.Output);
    }

    [Fact]
    public void ColumnLoadsAnsweredYesWriteTheRunningTotalToEachColumn()
    {
        Commands.PrintColumnLoads(drawing.All, true, true);
        McObjectId upper = drawing.Elements("Column").First(id => Drawing.Prop(id, "rfPosition") == "K2-3");
        // K2-3 receives 33.5, the same running total as in its table row.
        Assert.Equal(33.5, Utils.GetPropertyDouble(upper, "ColumnLoad"));
        Assert.Contains("Колонне K2-2 назначена расчетная нагрузка 105.5", drawing.Output);
    }

    [Fact]
    public void BeamLoadsCountOnceAndABeamWithoutSpanTakesHalfItsMass()
    {
        // Setting every beam's rL to NaN removes its span, so K2-3's beam load falls from 31 to
        // 13.
        foreach (McObjectId beam in drawing.Elements("Beam")) Utils.SetProperty(beam, "rL", double.NaN);
        var plan = new Frame(drawing.All);
        plan.SetPositionsForAll();
        var calculator = new FrameColumnLoadsCalculator(plan);
        calculator.PrintColumnLoads(false, true);
        // A second print on the same calculator has to give an identical table, which shows that
        // beam loads are not added a second time.
        calculator.PrintColumnLoads(false, true);
        var tables = drawing.Objects<McTable>().Select(t => t.Rows.Skip(3).Select(r => r.Cells.Select(c => c.Value).ToArray()).ToList()).ToList();
        Assert.Equal(tables[0], tables[1]);
        Assert.Equal(new[] { "3", "3", "9.900", "K2-3", "2.5", "13", "15.5", "15.5", "40" }, tables[1].First(r => r[3] == "K2-3"));
    }

    [Fact]
    public void AMissingTemplateIsReportedAndNothingIsPlaced()
    {
        var plan = new Frame(drawing.All);
        plan.SetPositionsForAll();
        // No template matches the id passed, so a message is written and no table is placed.
        new PartList(plan, true).ReportTable(12345L, true);
        Assert.Empty(drawing.Objects<McTable>());
        Assert.Contains("Шаблон таблицы не найден.", drawing.Output);
    }

    [Fact]
    public void PositionsOfAGroupAreOrderedByTheirNumbers()
    {
        // A plain ordinal sort would give Р-1, Р-10, Р-1а, but the expected order compares the
        // number first and the suffix after it.
        Utils.SetProperty(drawing.Elements("Beam")[0], "rfPosition", "Р-10");
        Commands.ListOfParts(drawing.All, true);
        var beams = PlacedRows().Select(r => r[0]).Where(p => p.StartsWith("Р-")).ToList();
        Assert.Equal(new[] { "Р-1", "Р-1а", "Р-10" }, beams);
    }
}
