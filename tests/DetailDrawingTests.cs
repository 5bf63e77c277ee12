/*
 * Runs the beam and column detail-drawing commands on a fresh copy of the sample drawing, then
 * opens the .dwg files they write into the same temporary folder and checks them. Each test builds
 * its own Drawing in a field, so every test gets a separate folder and document. The constructor
 * assigns positions first, because the copies are named after those positions. WithTemplate edits
 * shared templates under Data/Frame in place and restores them in a finally block; the
 * assembly-level CollectionBehavior setting keeps tests from running in parallel over those files.
 */
using System;
using System.IO;
using System.Linq;
using Multicad;
using Multicad.DatabaseServices;
using Multicad.Dimensions;
using Multicad.Geometry;
using Multicad.Symbols;
using Reinforcements.Frame;
using Xunit;

/// <summary>The working drawings of beams and columns, written beside the sample drawing.</summary>
public class DetailDrawingTests : IDisposable
{
    readonly Drawing drawing = new Drawing();

    public DetailDrawingTests()
    {
        // Answers the selection prompt with "*" and the redefine prompt with "Y", so every element
        // gets a freshly computed position before any detail drawing is made.
        Drawing.Answer("*", "Y");
        Commands.CommandAssignPositions();
    }

    public void Dispose() { drawing.Dispose(); }

    McDocument Open(string name)
    {
        // Copies are named "<type> <name> (<position>)" plus a fixed suffix; passing path as the
        // message shows which expected name was absent.
        string path = Path.Combine(drawing.Folder, name + ". Установка дополнительных закладных деталей.dwg");
        Assert.True(File.Exists(path), path);
        return McDocumentsManager.OpenDocument(path, false);
    }

    [Fact]
    public void BeamDrawingsCarryThePositionWithCombNoteAndDimensionChains()
    {
        // The source file is read as text before the command runs, so the comparison afterwards
        // proves the command did not save over the source.
        string before = File.ReadAllText(drawing.Document.FileName);
        Commands.DetailDrawing(drawing.All, false);
        // The command must hand activity back to the source document and close each copy it
        // opened, leaving exactly one open document.
        Assert.Same(drawing.Document, McDocumentsManager.GetActiveDoc());
        Assert.Single(McDocumentsManager.Documents);
        Assert.Equal(before, File.ReadAllText(drawing.Document.FileName));
        // Three files means sample.dwg plus the two beam-position drawings, Р-1а and Р-1, both
        // opened below.
        Assert.Equal(3, Directory.GetFiles(drawing.Folder, "*.dwg").Length);

        McDocument copy = Open("Ригели Р60 (Р-1а)");
        // The beam inserted into the copy is found by strTheType; it carries the group's position,
        // its length and the part count and step.
        McObject beam = copy.GetObjects().First(o => Utils.GetProperty(o.ID, "strTheType") == "Beam");
        Assert.Equal("Р-1а", Utils.GetProperty(beam.ID, "rfPosition"));
        Assert.Equal(5600.0, Utils.GetPropertyDouble(beam.ID, "L"));
        Assert.Equal(3.0, Utils.GetPropertyDouble(beam.ID, "numParts"));
        Assert.Equal(2500.0, Utils.GetPropertyDouble(beam.ID, "stepParts"));
        var comb = copy.GetObjects().OfType<McNoteComb>().Single();
        Assert.Equal("ЗД1", Drawing.Data(comb, "FirstLine"));
        Assert.Equal(3, ((System.Collections.IList)Drawing.Data(comb, "Leader")).Count);
        var lengths = copy.GetObjects().OfType<McLinearDimension>().Select(d => (double)Drawing.Data(d, "Measurement")).ToList();
        // Measurements come in drawing order; the last three close on themselves: 200 + 5600 + 200
        // = 6000.
        Assert.Equal(new[] { 300.0, 2500.0, 2500.0, 200.0, 5600.0, 200.0, 6000.0 }, lengths);
        // Only the Р-1а copy gets a comb note; the Р-1 copy has none.
        Assert.Empty(Open("Ригели Р60 (Р-1)").GetObjects().OfType<McNoteComb>());
    }

    [Fact]
    public void ColumnDrawingsCarryTheColumnWithItsHeightChain()
    {
        Commands.ColumnDetailDrawing(drawing.All, false);
        Assert.Same(drawing.Document, McDocumentsManager.GetActiveDoc());
        // Subtracting sample.dwg leaves eight column drawings, one per column position.
        Assert.Equal(8, Directory.GetFiles(drawing.Folder, "*.dwg").Length - 1);
        McDocument lower = Open("Колонны нижние 1К1 (K2-2)");
        McObject column = lower.GetObjects().First(o => Utils.GetProperty(o.ID, "strTheType") == "Column");
        Assert.Equal("3", Utils.GetProperty(column.ID, "ColumnNumber"));
        var lengths = lower.GetObjects().OfType<McLinearDimension>().Select(d => (double)Drawing.Data(d, "Measurement")).ToList();
        // Lower column chain: 3300 + 3300 + 600 = 7200, closed by the overall height.
        Assert.Equal(new[] { 3300.0, 3300.0, 600.0, 7200.0 }, lengths);
        var upper = Open("Колонны верхние 2К1 (K2-3)").GetObjects().OfType<McLinearDimension>().Select(d => (double)Drawing.Data(d, "Measurement"));
        // Upper column chain: 3300 + 300 = 3600.
        Assert.Equal(new[] { 3300.0, 300.0, 3600.0 }, upper);
    }

    /// <summary>Runs act with the text of a template changed, then puts the template back.</summary>
    static void WithTemplate(string name, string from, string to, Action act)
    {
        // Templates are read from Data/Frame under the run's base directory, where the command
        // reads them from.
        string template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Frame", name);
        string text = File.ReadAllText(template);
        try
        {
            // Replace changes every occurrence; if from is absent the template is written back
            // unchanged and only the caller's assertions can reveal it.
            File.WriteAllText(template, text.Replace(from, to));
            act();
        }
        finally
        {
            // Restoring in finally keeps the template intact for later tests even when act throws.
            File.WriteAllText(template, text);
        }
    }

    [Fact]
    public void AColumnWithoutAFirstConsoleChainsFromBottomToTop()
    {
        // With hConsole1 set to 0.0 in C0200, the upper chain becomes 3600 followed by the 3600
        // overall, instead of 3300, 300, 3600.
        WithTemplate("C0200.dwg", "\"hConsole1\" t=\"double\">3300.0<", "\"hConsole1\" t=\"double\">0.0<", () =>
            Commands.ColumnDetailDrawing(drawing.All, false));
        var upper = Open("Колонны верхние 2К1 (K2-3)").GetObjects().OfType<McLinearDimension>().Select(d => (double)Drawing.Data(d, "Measurement"));
        Assert.Equal(new[] { 3600.0, 3600.0 }, upper);
    }

    [Fact]
    public void APlanViewColumnGetsNoDimensions()
    {
        // The assertion runs inside act, while C0100 still has its view switched from Facade to
        // Plan.
        WithTemplate("C0100.dwg", ">Facade<", ">Plan<", () =>
        {
            Commands.ColumnDetailDrawing(drawing.All, false);
            Assert.Empty(Open("Колонны нижние 1К1 (K2-2)").GetObjects().OfType<McLinearDimension>());
        });
    }

    [Fact]
    public void AMissingTemplateIsAskedForAndCancellingStops()
    {
        string template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Frame", "B0600.dwg");
        // Renaming the beam template makes the command prompt for one; the name is restored in
        // finally.
        File.Move(template, template + ".off");
        string asked = null;
        // WhenOpen polls on Application.Idle, records the prompt's text and cancels it once the
        // command shows it.
        Dialogs.WhenOpen(f => f.Text.StartsWith("Шаблон чертежа"), dialog =>
        {
            asked = dialog.Text;
            dialog.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        });
        try
        {
            // Cancelling becomes an exception naming the element type, and no copy is written, so
            // only sample.dwg remains.
            var error = Assert.Throws<Exception>(() => Commands.DetailDrawing(drawing.All, false));
            Assert.Equal("Не найден шаблон для Ригели", error.Message);
            Assert.Equal("Шаблон чертежа для типа Ригели имя Р60", asked);
            Assert.Single(Directory.GetFiles(drawing.Folder, "*.dwg"));
        }
        finally
        {
            File.Move(template + ".off", template);
        }
    }

    [Fact]
    public void AppendingADrawingShiftsOnlyTheCopies()
    {
        string target = Path.Combine(drawing.Folder, "target.dwg");
        File.Copy(drawing.Document.FileName, target);
        McObjectId column = drawing.Elements("Column")[0];
        // Appending the sample into a copy of itself must leave the source column at X = 0, while
        // some object in the target ends up at X = 13500.
        PlatformOperations.AppendAllContentsToDocument(drawing.Document.FileName, target);
        Assert.Equal(0.0, Utils.GetPropertyDouble(column, "Origin point X:"));
        var copied = McDocumentsManager.GetDocument(target).GetObjects().Select(o => Utils.GetPropertyDouble(o.ID, "Origin point X:"));
        Assert.Contains(13500.0, copied);
    }

    [Fact]
    public void InvalidFileNameCharactersBecomeSpaces()
    {
        McObjectId beam = drawing.Elements("Beam")[0];
        // The slash is invalid in file names, so position "Р/1" yields "(Р 1)" in the path.
        Utils.SetProperty(beam, "rfPosition", "Р/1");
        var insert = new BeamInsert(beam);
        McDocument copy = insert.GetCopiedDrawing(drawing.Folder, insert.GetTemplate());
        Assert.Equal(Path.Combine(drawing.Folder, "Ригели Р60 (Р 1). Установка дополнительных закладных деталей.dwg"), copy.FileName);
        Assert.Same(copy, McDocumentsManager.GetActiveDoc());
    }
}
