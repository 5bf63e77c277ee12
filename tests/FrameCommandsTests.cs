/*
 * Runs the frame commands and the frame-model classes on a fresh copy of the sample drawing, and
 * checks the properties, notes, dimensions and console output they leave. Commands read their
 * prompts from console input queued by Drawing.Answer, so each answer list is set just before the
 * command that consumes it. FrameRulesTests builds a Frame from every object ID and checks its
 * position grouping, position ordering, level parsing, axis geometry, direction classes and
 * connections directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Multicad;
using Multicad.Dimensions;
using Multicad.Geometry;
using Multicad.Symbols;
using Reinforcements.Frame;
using Xunit;

/// <summary>The frame commands on the sample drawing, answered as a user would.</summary>
public class FrameCommandsTests : IDisposable
{
    readonly Drawing drawing = new Drawing();

    public void Dispose() { drawing.Dispose(); }

    /// <summary>
    /// Origin coordinates are read through the element's named properties.
    /// </summary>
    static double X(McObjectId id) { return Utils.GetPropertyDouble(id, "Origin point X:"); }
    static double Y(McObjectId id) { return Utils.GetPropertyDouble(id, "Origin point Y:"); }

    [Fact]
    public void AssignPositionsWritesPositionsAndKeepsSetOnesUnlessRedefined()
    {
        var columns = drawing.Elements("Column");
        // A hand-set position is kept by a run answered N at the redefine prompt, while unset
        // elements get computed ones.
        Utils.SetProperty(columns[0], "rfPosition", "K99");
        Drawing.Answer("*", "N");
        Commands.CommandAssignPositions();
        Assert.Equal("K99", Drawing.Prop(columns[0], "rfPosition"));
        Assert.Equal("K1-3", Drawing.Prop(columns[1], "rfPosition"));
        Assert.Equal("Р-1а", Drawing.Prop(drawing.Elements("Beam")[0], "rfPosition"));
        Assert.Equal("Д-1а", Drawing.Prop(drawing.Elements("Diafragm")[0], "rfPosition"));

        // Answering Y overwrites the hand-set K99 with the computed K1-2.
        Drawing.Answer("*", "Y");
        Commands.CommandAssignPositions();
        Assert.Equal("K1-2", Drawing.Prop(columns[0], "rfPosition"));
    }

    [Fact]
    public void AssignPositionsWithAnEmptySelectionDoesNothing()
    {
        // An empty selection answer assigns nothing, so every column position stays empty.
        Drawing.Answer("", "Y");
        Commands.CommandAssignPositions();
        Assert.All(drawing.Elements("Column"), id => Assert.Equal("", Drawing.Prop(id, "rfPosition")));
    }

    [Fact]
    public void ColumnConnectionCheckReportsAndReassignsMismatchedJoints()
    {
        // Positions are assigned first because the report names joints by position.
        Drawing.Answer("*", "Y");
        Commands.CommandAssignPositions();
        // With N the mismatch is only reported: K4-2 at 3.300 with 520 against K4-3 at 9.900 with
        // 720.
        Drawing.Answer("*", "N");
        Commands.CommandPrintColumnConnectionCheck();
        Assert.Contains("K4-2 (3.300): '520' и K4-3 (9.900): '720' - не совпадают", drawing.Output);
        // The column whose lower joint is 720 is the one the check rewrites.
        McObjectId upper = drawing.Elements("Column").Single(id => Drawing.Prop(id, "dbLowerJoint") == "720");

        // With Y the upper joint is set to the lower one's 520.
        Drawing.Answer("*", "Y");
        Commands.CommandPrintColumnConnectionCheck();
        Assert.Equal("520", Drawing.Prop(upper, "dbLowerJoint"));
        // A further N run finds no mismatch and ends its output with that message.
        Drawing.Answer("*", "N");
        Commands.CommandPrintColumnConnectionCheck();
        Assert.EndsWith("Все стыки колонн совпадают" + Environment.NewLine, drawing.Output);
    }

    [Fact]
    public void MarkColumnsPutsAPositionNoteAtEachColumn()
    {
        Drawing.Answer("*", "Y");
        Commands.CommandAssignPositions();
        // Only the selection is answered.
        Drawing.Answer("*");
        new Commands().CommandMarkColumns();
        var notes = drawing.Objects<McNotePosition>();
        var columns = drawing.Elements("Column");
        Assert.Equal(columns.Count, notes.Count);
        // Notes and columns are paired by index, so notes must be created in drawing order.
        for (int i = 0; i < columns.Count; i++)
        {
            Assert.Equal(Drawing.Prop(columns[i], "rfPosition"), Drawing.Data(notes[i], "FirstLine"));
            // Each note sits 10 up and right of its column: a column at X, Y gets a note at X +
            // 10, Y + 10, 0.
            Assert.Equal(new Point3d(X(columns[i]) + 10, Y(columns[i]) + 10, 0), Drawing.Data(notes[i], "Origin"));
        }
    }

    [Fact]
    public void ColumnSectionDrawsEachAxisWithMarksAndDimensions()
    {
        int axes = drawing.Objects<McAxisEntity>().Count;
        // Selects everything and places the section at 0,-20000,0.
        Drawing.Answer("*", "0,-20000,0");
        Commands.CommandColumnSection();
        Assert.True(drawing.Objects<McAxisEntity>().Count > axes);
        Assert.NotEmpty(drawing.Objects<McSymbolVS>());
        Assert.NotEmpty(drawing.Objects<McNoteKnot>());
        // Level texts come from every object's Text property; 3.3 is formatted with the current
        // culture, so the decimal separator follows the machine.
        var levelTexts = drawing.Document.GetObjects().Select(o => o.Cast<Multicad.DatabaseServices.McDbEntity>().ObjectProperties["Text"]).ToList();
        Assert.Contains("+" + 3.3.ToString("0.000"), levelTexts);
        var dimensions = drawing.Objects<McLinearDimension>();
        // At least one dimension measures 3300.
        Assert.Contains(dimensions, d => (double)Drawing.Data(d, "Measurement") == 3300);
        Assert.DoesNotContain("Ошибка", drawing.Output);
    }

    [Fact]
    public void ColumnSectionWithoutAPointStopsBeforeDrawing()
    {
        int count = drawing.All.Length;
        // An empty point answer throws, and the unchanged object count shows nothing was left in
        // the drawing.
        Drawing.Answer("*", "");
        Assert.Throws<Exception>(() => Commands.CommandColumnSection());
        Assert.Equal(count, drawing.All.Length);
    }
}

/// <summary>The rules the frame commands rest on.</summary>
public class FrameRulesTests : IDisposable
{
    readonly Drawing drawing = new Drawing();

    public void Dispose() { drawing.Dispose(); }

    [Fact]
    public void SetPositionsForAllGroupsEqualColumnsAndLettersBeamsByParts()
    {
        // A Frame built from all objects computes positions without prompts.
        var plan = new Frame(drawing.All);
        plan.SetPositionsForAll();
        // Columns are grouped by CompoundPosition into eight groups in sorted order.
        var positions = plan.ColumnPositions.Cast<ElementsGroup<CompoundPosition, Column>.Subgroup>().Select(g => g.Tag.ToString()).ToList();
        Assert.Equal(new[] { "K1-2", "K1-3", "K2-2", "K2-3", "K3-2", "K3-3", "K4-2", "K4-3" }, positions);
        // The first group holds two equal columns.
        Assert.Equal(2, plan.ColumnPositions.Cast<ElementsGroup<CompoundPosition, Column>.Subgroup>().First().Elements.Count);
        // Beams are counted by position key: two Р-1а, two Р-1 and one Д-1а.
        var beams = plan.Beams.ToDictionary(p => p.Key.ToString(), p => p.Value.Count);
        Assert.Equal(2, beams["Р-1а"]);
        Assert.Equal(2, beams["Р-1"]);
        Assert.Equal(1, beams["Д-1а"]);
    }

    [Fact]
    public void CompoundPositionsOrderByPrefixNumbersThenSuffix()
    {
        // a, b and c differ only in suffix or number; k adds a prefix number.
        var a = new CompoundPosition { Prefix = "Р", Number = 1 };
        var b = new CompoundPosition { Prefix = "Р", Number = 1, Suffix = "а" };
        var c = new CompoundPosition { Prefix = "Р", Number = 2 };
        var k = new CompoundPosition { Prefix = "K", PrefixNumber = 3, Number = 0 };
        Assert.True(a.CompareTo(b) < 0);
        Assert.True(b.CompareTo(c) < 0);
        // k sorts before a.
        Assert.True(k.CompareTo(a) < 0);
        // Any position sorts before null.
        Assert.True(a.CompareTo(null) < 0);
        // Positions without a prefix compare equal even with different numbers.
        Assert.Equal(0, new CompoundPosition { Number = 1 }.CompareTo(new CompoundPosition { Number = 2 }));
        Assert.Equal(0, FrameElementComparer.CompareBeamsByPosition(null, null));
        // With Number 0, k prints as K3-.
        Assert.Equal("K3-", k.ToString());
        Assert.Equal("Р-1а", b.ToString());
    }

    [Fact]
    public void LevelsAreParsedInMillimetresAndBadOnesSkipped()
    {
        McObjectId beam = drawing.Elements("Beam")[0];
        // Levels are ';'-separated metres: spaces are trimmed, a comma is accepted as the
        // separator, "x" and the repeated 6.6 are skipped, giving 6600 and 3300 in first-seen
        // order.
        Utils.SetProperty(beam, "strLevel", "6.6; 3,3;x;6.6");
        // yDistanceFromLevel shifts each connection level: 6600 + 150 = 6750 and 3300 + 150 =
        // 3450.
        Utils.SetProperty(beam, "yDistanceFromLevel", 150.0);
        var insert = new BeamInsert(beam);
        Assert.Equal(new[] { 6600.0, 3300.0 }, insert.Levels.Values);
        Assert.Equal(3300, insert.MinLevel);
        Assert.Equal(6600, insert.MaxLevel);
        Assert.Equal(new[] { 6750.0, 3450.0 }, insert.ConnectionLevels);
        // Assigning StrLevel reparses, so both min and max become 9900.
        insert.StrLevel = "9.9";
        Assert.Equal(new[] { 9900.0 }, insert.Levels.Values);
        Assert.Equal(9900, insert.MinLevel);
        Assert.Equal(9900, insert.MaxLevel);
        // An empty level string leaves MinLevel as NaN.
        Utils.SetProperty(beam, "strLevel", "");
        Assert.True(double.IsNaN(new BeamInsert(beam).MinLevel));
    }

    [Fact]
    public void AxesKeepTheirEndsWhenReversedAndFindThePointsOnThem()
    {
        var entity = drawing.Objects<McAxisEntity>()[0];
        var linear = (McBasicAxis.McAxisSpecificLinear)entity.Axis;
        // The axis runs down from y 7500 to y -1500, so (1000.25, 0) lies on it and a point 300 to
        // the side does not.
        linear.setPoints(new Point3d(1000.25, 7500, 0), new Point3d(1000.25, -1500, 0));
        var axis = new LinearAxis(entity);
        Assert.True(Geometry.CanPointBeOnAxis(axis, new Point3d(1000.25, 0, 0)));
        Assert.True(Geometry.IsRoughlyPointOnSegment(new Point3d(1000.25, 0, 0), axis));
        Assert.False(Geometry.IsRoughlyPointOnSegment(new Point3d(1300.25, 0, 0), axis));
        // For this downward axis the wrapper's start is the underlying EndPoint; setting it to y
        // -2000 leaves StartPoint at 7500.
        axis.StartPoint = new Point3d(1000.25, -2000, 0);
        Assert.Equal(new Point3d(1000.25, -2000, 0), linear.EndPoint);
        Assert.Equal(new Point3d(1000.25, 7500, 0), linear.StartPoint);
        axis.Markers = new List<string> { "1а" };
        Assert.Equal("1а", axis.Markers[0]);
    }

    [Fact]
    public void ConnectionDirectionsFollowTheVectors()
    {
        // Directions are classed against x regardless of length: same sense, opposite, +y, -y, and
        // the 45° vector (1,1,0) as Free.
        var x = new Vector3d(2, 0, 0);
        Assert.Equal(FrameElementConnection.RelativeDirection.CoDirectional, Geometry.VectorsRelativeDirection(x, new Vector3d(5, 0, 0)));
        Assert.Equal(FrameElementConnection.RelativeDirection.ContrDirectional, Geometry.VectorsRelativeDirection(x, new Vector3d(-1, 0, 0)));
        Assert.Equal(FrameElementConnection.RelativeDirection.Perpendicular, Geometry.VectorsRelativeDirection(x, new Vector3d(0, 3, 0)));
        Assert.Equal(FrameElementConnection.RelativeDirection.ContrPerpendicular, Geometry.VectorsRelativeDirection(x, new Vector3d(0, -3, 0)));
        Assert.Equal(FrameElementConnection.RelativeDirection.Free, Geometry.VectorsRelativeDirection(x, new Vector3d(1, 1, 0)));
    }

    [Fact]
    public void ConnectionsMakeTheColumnTheParentAndOrientTheBeamAwayFromIt()
    {
        var plan = new Frame(drawing.All);
        // At the corner (12000, 0, 0) every connection's parent is a column.
        var atCorner = plan.Connections.Where(c => c.ConnectionPoint == new Point3d(12000, 0, 0)).ToList();
        Assert.All(atCorner, c => Assert.Equal("Column", c.ParentElement.StrTheType));
        var beam = atCorner.Single(c => c.ChildElement is BeamInsert);
        // The beam there runs opposite to its connection direction, and a column also connects
        // there as a child.
        Assert.Equal(FrameElementConnection.RelativeDirection.ContrDirectional, beam.Direction);
        Assert.Contains(atCorner, c => c.ChildElement is ColumnInsert);
    }

    [Fact]
    public void ABeamConnectsTwoHundredTenInwardFromItsEndsToo()
    {
        McObjectId part = drawing.Elements("Part")[0];
        var beam = new BeamInsert(drawing.Elements("Beam")[0]);
        // inward = PntEnd − unit(VecDirection) × 210, so the part sits 210 from the beam end along
        // its axis.
        Point3d inward = beam.PntEnd - beam.VecDirection * 210 / beam.VecDirection.Length;
        Utils.SetProperty(part, "Origin point X:", inward.X);
        Utils.SetProperty(part, "Origin point Y:", inward.Y);
        var plan = new Frame(drawing.All);
        var planBeam = plan.FrameElements.Single(b => b.MultiObject.ID.Equals(beam.MultiObject.ID));
        // The beam must still connect with the moved part, as parent or child.
        Assert.Contains(plan.Connections.ConnectionsOf(planBeam), c => c.ChildElement is PartInsert || c.ParentElement is PartInsert);
    }
}
