/*
 * Checks MultiConversion through each of its entry shapes: chosen ids in a document, a whole
 * document, objects read back from a model file, objects grouped by type, and a lazy sequence.
 * Most tests share FilledDocument, whose extrusion is a kind no test expects to come out, and
 * AssertSpan, which checks a placed block box along x.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Chonk.DocumentGeometries;
using ChonkRhino8.Converter;
using Converter;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Xunit;

namespace Converter.Tests;

public class JobTests
{
    /// <summary>
    /// Fills a document with one object of each handled kind, an extrusion and a block of two
    /// boxes spanning x 0..2 and x 1..5, placed with a move of (10, 20, 0); returns their ids.
    /// </summary>
    internal static (RhinoDoc Doc, Dictionary<string, Guid> Ids) FilledDocument()
    {
        var doc = new RhinoDoc();
        // The block's two boxes become members that the object table finds by id but does not
        // list, and they get no key in ids.
        var block = doc.InstanceDefinitions.Add("Boxes", TwoBoxes());
        var ids = new Dictionary<string, Guid>
        {
            ["brep"] = doc.Objects.Add(Brep.CreateFromBox(new BoundingBox(0, 0, 0, 1, 1, 1))),
            ["extrusion"] = doc.Objects.Add(Extrusion.Create(new Circle(1).ToNurbsCurve(), 2, true)),
            ["hatch"] = doc.Objects.Add(RuleTests.Hatch(RuleTests.Square(0, 10))),
            ["point"] = doc.Objects.Add(new Point(new Point3d(1, 2, 3))),
            ["mesh"] = doc.Objects.Add(RuleTests.Mesh()),
            ["instance"] = doc.Objects.AddInstanceObject(block, Transform.Translation(10, 20, 0)),
            ["curve"] = doc.Objects.Add(new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0) })),
        };
        return (doc, ids);
    }

    /// <summary>
    /// Together the boxes span x 0..5, y 0..1, z 0..1, so a move of (10, 20, 0) puts the block's
    /// box at x 10..15 and y 20..21.
    /// </summary>
    internal static GeometryBase[] TwoBoxes()
    {
        return new GeometryBase[]
        {
            Brep.CreateFromBox(new BoundingBox(0, 0, 0, 2, 1, 1)),
            Brep.CreateFromBox(new BoundingBox(1, 0, 0, 5, 1, 1)),
        };
    }

    private static void AssertSpan(BlockGeometry block, double minX, double maxX)
    {
        Assert.Equal(8, block.Corners.Length);
        Assert.Equal(minX, block.Corners.Min(c => c.X), 9);
        Assert.Equal(maxX, block.Corners.Max(c => c.X), 9);
    }

    [Fact]
    public void ChosenObjectsComeOutGroupedByType()
    {
        var (doc, ids) = FilledDocument();
        var interest = new[] { "brep", "extrusion", "hatch", "mesh", "instance", "curve" }.Select(k => ids[k]).ToList();

        var result = MultiConversion.GetDocumentGeometries(interest, doc);

        // The interest list runs brep, extrusion, hatch, mesh, instance, curve, but the result is
        // expected in a fixed type order instead, with the extrusion dropped.
        Assert.Equal(new[] { "curve", "instance", "mesh", "hatch", "brep" }.Select(k => ids[k]), result.Select(g => g.Id));
        var block = Assert.IsType<BlockGeometry>(result[1]);
        Assert.Equal("Boxes", block.Name);
        AssertSpan(block, 10, 15);
        Assert.Equal(20, block.Corners.Min(c => c.Y), 9);
        Assert.Equal(21, block.Corners.Max(c => c.Y), 9);
    }

    [Fact]
    public void WholeDocumentConvertsEachObjectOnceAndNoBlockMembers()
    {
        var (doc, ids) = FilledDocument();

        var result = MultiConversion.GetDocumentGeometries(doc);

        // Both sides are sorted because only the set is checked: every listed object but the
        // extrusion, once each, and no block member, since member ids are not in ids.
        Assert.Equal(ids.Where(i => i.Key != "extrusion").Select(i => i.Value).OrderBy(id => id), result.Select(g => g.Id).OrderBy(id => id));
    }

    [Fact]
    public void FileObjectsConvertWithTheFilesBlockBoxes()
    {
        var model = new File3dm();
        var block = model.AllInstanceDefinitions.Add("FileBoxes", "", Point3d.Origin, TwoBoxes());
        model.Objects.AddInstanceObject(block, Transform.Translation(10, 0, 0));
        model.Objects.AddPoint(7, 8, 9);
        // A round trip through a temporary file, written as version 8, makes the test convert
        // definitions and objects as they are read back.
        var path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.3dm");
        Assert.True(model.Write(path, 8));
        var read = File3dm.Read(path);
        File.Delete(path);
        var objects = read.Objects
            .Where(o => !o.Attributes.IsInstanceDefinitionObject)
            .Select(o => new RhinoObjectExternalFile(
                o.Id,
                o.Geometry,
                o.Geometry is InstanceReferenceGeometry instance ? read.AllInstanceDefinitions.FindId(instance.ParentIdefId).Name : null));

        var result = MultiConversion.GetDocumentGeometries(objects, read);

        // The point is expected first though the instance was added first, and the length check
        // shows the filtered-out block members add nothing.
        Assert.Equal(new Point3d(7, 8, 9), Assert.IsType<PointGeometry>(result[0]).Location);
        var blockGeometry = Assert.IsType<BlockGeometry>(result[1]);
        Assert.Equal("FileBoxes", blockGeometry.Name);
        AssertSpan(blockGeometry, 10, 15);
        Assert.Equal(2, result.Length);
    }

    [Fact]
    public void ChosenTypesKeepTypeOrderAndInputOrder()
    {
        var (doc, ids) = FilledDocument();
        var secondPoint = doc.Objects.Add(new Point(new Point3d(4, 5, 6)));
        // Each type's list is reversed so the result can show that input order within a type is
        // kept: the second point comes before the first.
        var byType = doc.Objects.GroupBy(o => o.ObjectType).ToDictionary(g => g.Key, g => (IList<RhinoObject>)g.Reverse().ToList());

        var result = MultiConversion.CreateDocumentGeometries(new HashSet<ObjectType> { ObjectType.Mesh, ObjectType.Point, ObjectType.InstanceReference }, byType, doc);

        // The expected order is point, instance, mesh whatever the order of the chosen set;
        // unchosen types are absent.
        Assert.Equal(new[] { secondPoint, ids["point"], ids["instance"], ids["mesh"] }, result.Select(g => g.Id));
    }

    [Fact]
    public void LazySequenceConvertsInstancesAndSkipsUnhandledTypes()
    {
        var (doc, ids) = FilledDocument();
        // Left as an unevaluated Select, so the conversion is handed a lazy sequence; the
        // extrusion among these is expected to be skipped.
        var objects = new[] { "instance", "extrusion", "point" }.Select(k => doc.Objects.FindId(ids[k]));

        var result = MultiConversion.CreateDocumentGeometries(objects, doc.Objects).ToArray();

        Assert.Equal(new[] { ids["instance"], ids["point"] }, result.Select(g => g.Id));
        AssertSpan(Assert.IsType<BlockGeometry>(result[0]), 10, 15);
    }
}
