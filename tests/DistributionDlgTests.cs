/*
 * Drives the distribution dialog on the sample drawing's single AssemblyDistribution: it edits
 * cells and presses buttons while the form is on screen, then checks the distribution after it
 * closes. Show resets the dialog, binds it to the distribution's ID and to the IDs of all Item
 * objects, and runs the action through Dialogs.Show once the form is visible. Each action ends
 * with Ok so the modal call returns. The grid lists ranges as alternating rows: indent rows
 * holding an empty McObjectId, piece rows holding the piece's ID, and a last empty row for adding
 * a piece.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Multicad;
using Multicad.Geometry;
using Multicad.Reinforcements;
using ReinforcementsNet;
using Xunit;

/// <summary>The distribution dialog on the sample drawing's distribution, opened as the module opens it.</summary>
public class DistributionDlgTests : IDisposable
{
    readonly Drawing drawing = new Drawing();
    readonly List<RFObject> objects;
    readonly AssemblyDistribution distribution;
    readonly DistributionDlg dialog = new DistributionDlg();

    public DistributionDlgTests()
    {
        Project project = Manager.GetProject(false);
        // Each drawing object is mapped to its project RF object; objects without one map to null
        // and are dropped.
        objects = drawing.All.Select(project.GetRFObject).Where(o => o != null).ToList();
        distribution = objects.OfType<AssemblyDistribution>().Single();
    }

    public void Dispose() { dialog.Dispose(); drawing.Dispose(); }

    Item Piece(string position) { return objects.OfType<Item>().Single(i => i.Position == position); }

    DataGridView Grid { get { return (DataGridView)Dialogs.Named(dialog, "dataGridView"); } }

    bool Show(Action act)
    {
        // On every showing the parameters are set in this order: reset, the distribution ID, then
        // the candidate pieces.
        dialog.SetParameter("Reset", null);
        dialog.SetParameter("AsmDistribID", distribution.ID);
        dialog.SetObjects(objects.OfType<Item>().Select(i => i.ID).ToList());
        return Dialogs.Show(dialog, () => dialog.ShowForm(null), act);
    }

    void Ok() { ((Button)Dialogs.Named(dialog, "btnOK")).PerformClick(); }

    object Cell(int row, string column) { return Grid.Rows[row].Cells[column].Value; }

    void Edit(int row, string column, object value) { Grid.Rows[row].Cells[column].Value = value; }

    /// <summary>Clicks the lock button in the header of the column.</summary>
    void Lock(string column)
    {
        // The header cell offers no public click, so the private ButtonClicked handler is read by
        // reflection and invoked as a click would; with no handler attached GetValue returns null
        // and the call throws.
        var header = (DataGridViewColumnHeaderWithButtonCell)Grid.Columns[column].HeaderCell;
        var handler = (EventHandler)typeof(DataGridViewColumnHeaderWithButtonCell)
            .GetField("ButtonClicked", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(header);
        handler(header, EventArgs.Empty);
    }

    int RowOf(Item piece)
    {
        // Indent rows hold an empty McObjectId in columnMark, so only the piece's own row matches.
        return Grid.Rows.Cast<DataGridViewRow>().First(r => piece.ID.Equals(r.Cells["columnMark"].Value)).Index;
    }

    void Press(string button) { ((Button)Dialogs.Named(dialog, button)).PerformClick(); }

    [Fact]
    public void TheTableShowsTheRangesWithTheirIndents()
    {
        Show(() =>
        {
            Assert.Equal(6, Grid.Rows.Count);
            // Rows: indent 50, piece 2 of length 10, indent 100, piece 4 of length 300, indent 50,
            // and the empty add row.
            Assert.Equal(new object[] { new McObjectId(), Piece("2").ID, new McObjectId(), Piece("4").ID, new McObjectId(), null },
                Grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["columnMark"].Value));
            Assert.Equal(new object[] { 50.0, 10.0, 100.0, 300.0, 50.0, null }, Grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["columnLength"].Value));
            // Five pieces of 10 give 850, so the interval is 200: 5 × 10 + 4 × 200 = 850.
            Assert.Equal(5, Cell(1, "columnAmount"));
            Assert.Equal(850.0, Cell(1, "columnSumm"));
            // Total length 1350 = 50 + 850 + 100 + 300 + 50.
            Assert.Equal(1350.0, double.Parse(((TextBox)Dialogs.Named(dialog, "textBoxTotalLength")).Text));
            Ok();
        });
    }

    [Fact]
    public void PickingAPieceAddsARangeWithItsFirstViewAndARefusedPieceIsCleared()
    {
        // A type whose icon was cleared in the settings leaves the row header as it was.
        Manager.GetProject(false).Settings.GetItemClass(Piece("3").Type).Icon = -1;
        Show(() =>
        {
            // Picking piece 3 in the add row makes a third range and a new add row; piece 5 in
            // that row is refused, reported in the output and cleared.
            Edit(5, "columnMark", Piece("3").ID);
            Edit(6, "columnMark", Piece("5").ID);
            Ok();
        });
        Assert.Equal(3, distribution.RangesCount);
        Assert.Equal(Piece("3").Views.First().ID, distribution.GetRangeViewID(2));
        Assert.Equal(1, distribution.GetRangeCount(2));
        // The new range takes piece 3's first view, an amount of 1 and a length of 12.
        Assert.Equal(12.0, distribution.GetRangeViewLength(2));
        Assert.Contains("Элемент не является конструктивным сечением", drawing.Output);
    }

    [Fact]
    public void AnAmountTypedIntoTheCellChangesTheRange()
    {
        Show(() =>
        {
            Grid.CurrentCell = Grid.Rows[1].Cells["columnAmount"];
            Assert.True(Grid.BeginEdit(true));
            Grid.EditingControl.Text = "3";
            Assert.True(Grid.EndEdit());
            // Typing 3 keeps the 200 interval: 3 × 10 + 2 × 200 = 430.
            Assert.Equal(430.0, Cell(1, "columnSumm"));
            Ok();
        });
        Assert.Equal(3, distribution.GetRangeCount(0));
    }

    [Fact]
    public void TheLockedColumnIsRecomputedAndTheHeaderButtonsMoveTheLock()
    {
        Show(() =>
        {
            Edit(1, "columnAmount", 3);
            Assert.Equal(430.0, Cell(1, "columnSumm"));
            // Locking the amount makes it read-only and unlocks the sum, so a typed sum now drives
            // the amount.
            Lock("columnAmount");
            Assert.True(Grid.Columns["columnAmount"].ReadOnly);
            Assert.False(Grid.Columns["columnSumm"].ReadOnly);
            // Solving 4 × 10 + 3 × 200 = 640 gives an amount of 4.
            Edit(1, "columnSumm", 640.0);
            Assert.Equal(4, Cell(1, "columnAmount"));
            // With the interval locked, a sum of 1000 at amount 4 gives (1000 − 40) / 3 = 320.
            Lock("columnInterval");
            Edit(1, "columnSumm", 1000.0);
            Assert.Equal(320.0, Cell(1, "columnInterval"));
            // Length 40 at a sum of 1000 gives (1000 − 160) / 3 = 280.
            Edit(1, "columnLength", 40.0);
            Assert.Equal(280.0, Cell(1, "columnInterval"));
            Ok();
        });
        Assert.Equal(4, distribution.GetRangeCount(0));
        Assert.Equal(280.0, distribution.GetRangeInterval(0), 6);
        Assert.Equal(1000.0, distribution.GetRangeLength(0), 6);
    }

    [Fact]
    public void IndentRowsSetTheIndentsAndTheTotalBoxSpreadsTheDifference()
    {
        Show(() =>
        {
            // Row 0 is the left indent and row 2 the indent after range 0.
            Edit(0, "columnLength", 70.0);
            Edit(2, "columnLength", 120.0);
            Lock("columnAmount");
            var total = (TextBox)Dialogs.Named(dialog, "textBoxTotalLength");
            Assert.True(total.Enabled);
            // With the amount locked the total box is enabled, and the right indent absorbs the
            // difference: 1500 − 70 − 850 − 120 − 300 = 160.
            total.Text = "1500";
            // ValidateChildren commits the typed total before Ok.
            dialog.ValidateChildren();
            Ok();
        });
        Assert.Equal(70.0, distribution.LeftIndent);
        Assert.Equal(120.0, distribution.GetRangeIndent(0));
        Assert.Equal(1500.0 - 70 - 850 - 120 - 300, distribution.RightIndent, 6);
    }

    [Fact]
    public void DeleteUpAndDownChangeTheRanges()
    {
        Show(() =>
        {
            // The row is looked up before each press because moving a piece changes its row index.
            Dialogs.Select(Grid, RowOf(Piece("4")));
            Press("btnUp");
            Dialogs.Select(Grid, RowOf(Piece("4")));
            Press("btnUp");
            Assert.Equal(Piece("4").Views.First().ID, distribution.GetRangeViewID(0));
            Assert.True(RowOf(Piece("4")) < RowOf(Piece("2")));
            Dialogs.Select(Grid, RowOf(Piece("4")));
            Press("btnDown");
            Assert.Equal(Piece("2").Views.First().ID, distribution.GetRangeViewID(0));
            Dialogs.Select(Grid, RowOf(Piece("2")));
            Press("btnDel");
            Ok();
        });
        Assert.Equal(1, distribution.RangesCount);
        Assert.Equal(Piece("4").Views.First().ID, distribution.GetRangeViewID(0));
    }

    [Fact]
    public void TheTrajectoryButtonAsksStartAndDirection()
    {
        Show(() =>
        {
            Lock("columnAmount");
            // Queued points give start 100,0,0 and direction 2000 along X; the right indent
            // becomes 2000 − 50 − 850 − 100 − 300 = 700.
            Drawing.Answer("100,0,0", "2100,0,0");
            Press("btnTraj");
            Ok();
        });
        var entity = (Multicad.DatabaseServices.McEntity)distribution.ID.GetObject();
        Assert.Equal(new Point3d(100, 0, 0), Drawing.Data(entity, "Origin"));
        Assert.Equal(new Vector3d(2000, 0, 0), Drawing.Data(entity, "Direction"));
        Assert.Equal(2000.0 - 50 - 850 - 100 - 300, distribution.RightIndent, 6);
    }

    [Fact]
    public void OkForANewDistributionAsksTheTrajectoryFirst()
    {
        while (distribution.RangesCount > 0) distribution.EraseRange(0);
        // With every range erased the distribution is new, so Ok first asks for the trajectory,
        // reading these two answers.
        Drawing.Answer("0,0,0", "0,500,0");
        Assert.True(Show(() =>
        {
            Assert.All(Grid.Rows.Cast<DataGridViewRow>(), r => Assert.Null(r.Cells["columnMark"].Value));
            Ok();
        }));
        var entity = (Multicad.DatabaseServices.McEntity)distribution.ID.GetObject();
        Assert.Equal(new Vector3d(0, 500, 0), Drawing.Data(entity, "Direction"));
        // The prompt text appears in the captured console output.
        Assert.Contains("Укажите позицию", drawing.Output);
    }

    [Fact]
    public void HelpCallsTheHostsHelpTopic()
    {
        Show(() =>
        {
            Press("btnHelp");
            Ok();
        });
        // The help topic name shows in the captured output.
        Assert.Contains("MCS_HELP_RF_GRID_DISTRIBUTION", drawing.Output);
    }
}
