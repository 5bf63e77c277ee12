/*
 * xUnit tests that run the add-parts command on a sample drawing and check where parts land, that
 * a second run adds nothing, that a part whose level is changed is placed again, and that a
 * connection kind with no layout is reported while the other connections still get their parts.
 * Other tests call PartParamReader and GetListOfPartPlacement directly on a Frame built from the
 * same drawing. xUnit makes a new instance for each test and disposes it afterwards, so no test
 * sees another test's edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Multicad;
using Multicad.Geometry;
using Reinforcements.Frame;
using Xunit;

/// <summary>RfAddParts on the sample drawing, with the layouts the plug-in ships.</summary>
public class AddPartsTests : IDisposable
{
    readonly Drawing drawing = new Drawing();

    public void Dispose() { drawing.Dispose(); }

    /// <summary>
    /// Z is fixed at 0, so matching a part by its origin depends only on its X and Y properties.
    /// </summary>
    static Point3d Origin(McObjectId id)
    {
        return new Point3d(Utils.GetPropertyDouble(id, "Origin point X:"), Utils.GetPropertyDouble(id, "Origin point Y:"), 0);
    }

    /// <summary>
    /// The result keeps the order of drawing.Elements, and the sequence assertions below depend on
    /// that order.
    /// </summary>
    List<McObjectId> PartsAt(Point3d point, string mark)
    {
        return drawing.Elements("Part").Where(id => Origin(id) == point && Drawing.Prop(id, "dbMark") == mark).ToList();
    }

    [Fact]
    public void AddPartsPlacesTheLayoutsPartsOnceAndASecondRunAddsNone()
    {
        Drawing.Answer("*");
        Commands.CommandAddParts();
        var corner = new Point3d(12000, 6000, 0);
        // At this corner, ЗД1 comes as two parts at 100 and 300 that each carry all three levels
        // in one strLevel string. ЗД2 comes as one part per level, all at 410.
        var bottom = PartsAt(corner, "ЗД1");
        Assert.Equal(new[] { 100.0, 300.0 }, bottom.Select(id => Utils.GetPropertyDouble(id, "yDistanceFromLevel")));
        Assert.All(bottom, id => Assert.Equal("ЗД1", Drawing.Prop(id, "rfPosition")));
        Assert.All(bottom, id => Assert.Equal("3.300;6.600;9.900", Drawing.Prop(id, "strLevel")));
        Assert.All(bottom, id => Assert.Equal("Plan", Drawing.Prop(id, "strDesignName")));
        var top = PartsAt(corner, "ЗД2");
        Assert.Equal(new[] { "3.300", "6.600", "9.900" }, top.Select(id => Drawing.Prop(id, "strLevel")));
        Assert.All(top, id => Assert.Equal(410.0, Utils.GetPropertyDouble(id, "yDistanceFromLevel")));
        var part = new PartInsert(top[0]);
        // The placed part faces opposite to +X.
        Assert.Equal(FrameElementConnection.RelativeDirection.ContrDirectional,
            Geometry.VectorsRelativeDirection(part.VecDirection, new Vector3d(1, 0, 0)));
        // No ЗД1 appears at the origin, which agrees with the reader giving no layouts for the
        // beam connection there.
        Assert.Empty(PartsAt(new Point3d(0, 0, 0), "ЗД1"));

        // The part count before and after the second run must be equal, so parts that are already
        // placed have to be recognised.
        int count = drawing.Elements("Part").Count;
        Drawing.Answer("*");
        Commands.CommandAddParts();
        Assert.Equal(count, drawing.Elements("Part").Count);
    }

    [Fact]
    public void APartThatDiffersInLevelDoesNotCountAsPlaced()
    {
        // Calls AddParts directly on every element, with no prompt answer set.
        Commands.AddParts(drawing.All);
        McObjectId placed = PartsAt(new Point3d(12000, 6000, 0), "ЗД2")[0];
        // A level that is not in the layout makes that placement count as missing, so the next run
        // adds exactly one part.
        Utils.SetProperty(placed, "strLevel", "1.000");
        int count = drawing.Elements("Part").Count;
        Commands.AddParts(drawing.All);
        Assert.Equal(count + 1, drawing.Elements("Part").Count);
    }

    [Fact]
    public void AConnectionKindWithNoLayoutIsReportedAndTheOthersGoOn()
    {
        // Single throws unless exactly one beam has its origin here.
        McObjectId beam = drawing.Elements("Beam").Single(id => Origin(id) == new Point3d(6000, 6000, 0));
        // With this type the column–beam connection has no layout. The message names both types,
        // and parts at (6000, 0) are still placed.
        Utils.SetProperty(beam, "strTheType", "Girder");
        Commands.AddParts(drawing.All);
        Assert.Contains("Не найдены параметры установки деталей соединения типов Column Girder", drawing.Output);
        Assert.NotEmpty(PartsAt(new Point3d(6000, 0, 0), "ЗД1"));
    }

    FrameElementConnection ConnectionAt(Frame plan, Point3d point, string childType)
    {
        // First throws if no connection at that point has a child of that type.
        return plan.Connections.First(c => c.ConnectionPoint == point && c.ChildElement.StrTheType == childType);
    }

    [Fact]
    public void TheReaderTakesDiaphragmPartsFromTheDiaphragmAndSkipsConsolesOnTheirOwnLevel()
    {
        var plan = new Frame(drawing.All);
        var reader = new PartParamReader();
        // The diaphragm connection gives two layouts: 2 parts from 300 with a step of 1500, and 1
        // part at 450.
        var diaphragm = reader.GetListOfAddPartParamsOfConnection(ConnectionAt(plan, new Point3d(6000, 0, 0), "Diafragm"));
        Assert.Equal(new[] { 300.0, 450.0 }, diaphragm.Select(p => p.DistanceFromOrigin));
        Assert.Equal(new[] { 2, 1 }, diaphragm.Select(p => p.NumParts));
        Assert.Equal(1500, diaphragm[0].StepParts);

        Assert.Empty(reader.GetListOfAddPartParamsOfConnection(ConnectionAt(plan, new Point3d(0, 0, 0), "Beam")));
        // This gives 100 and 410 only, so layouts on the console's own level are left out.
        var noConsole = reader.GetListOfAddPartParamsOfConnection(ConnectionAt(plan, new Point3d(12000, 6000, 0), "Beam"));
        Assert.Equal(new[] { 100.0, 410.0 }, noConsole.Select(p => p.DistanceFromOrigin));
        var joint = reader.GetListOfAddPartParamsOfConnection(ConnectionAt(plan, new Point3d(0, 0, 0), "Column"));
        Assert.Equal("ЗД3", joint.Single().DbMark);
    }

    [Fact]
    public void PlacementsTurnWithTheConnectionAndKeepToTheJointOfTheChildColumn()
    {
        var plan = new Frame(drawing.All);
        var diaphragmEnd = ConnectionAt(plan, new Point3d(6000, 6000, 0), "Diafragm");
        Assert.Equal(FrameElementConnection.RelativeDirection.ContrPerpendicular, diaphragmEnd.Direction);
        var layout = new FrameElementConnection.AdditionalPartsParams { UID = "A001", DbMark = "X", NumParts = 2, DistanceFromOrigin = 50, StepParts = 100 };
        // With DistanceFromOrigin 50, StepParts 100 and NumParts 2, the offsets are 50 and 50 +
        // 100 = 150.
        var placements = diaphragmEnd.GetListOfPartPlacement(layout);
        Assert.Equal(new[] { 50.0, 150.0 }, placements.Select(p => p.YDistanceFromLevel));
        // Each direction equals (0, -1, 0) within 1e-9, because adding (0, 1, 0) leaves a
        // near-zero vector.
        Assert.All(placements, p => Assert.True((p.VecDirection + new Vector3d(0, 1, 0)).Length < 1e-9));

        var columns = ConnectionAt(plan, new Point3d(0, 0, 0), "Column");
        var onJoint = new FrameElementConnection.AdditionalPartsParams { UID = "A003", NumParts = 1, AlignTop = true, ColumnJoint = "-" };
        Assert.Single(columns.GetListOfPartPlacement(onJoint));
        // With ColumnJoint "520" instead of "-", this column connection yields no placement.
        onJoint.ColumnJoint = "520";
        Assert.Empty(columns.GetListOfPartPlacement(onJoint));
    }
}
