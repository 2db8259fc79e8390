/*
 * Checks the rules each conversion keeps: which curve vertices are listed, that invalid input is
 * left out, and how mesh faces, hatch boundaries and brep faces come out. Convert puts geometries
 * into a new document and runs the lazy conversion over its object table; the tests read results
 * by position in the order given.
 */
using System.Linq;
using Chonk.DocumentGeometries;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace Converter.Tests;

public class RuleTests
{
    internal static PolylineCurve Square(double min, double max)
    {
        // The fifth point repeats the first, which closes the curve.
        return new PolylineCurve(new[] { new Point3d(min, min, 0), new Point3d(max, min, 0), new Point3d(max, max, 0), new Point3d(min, max, 0), new Point3d(min, min, 0) });
    }

    internal static Hatch Hatch(Curve outer, params Curve[] inner)
    {
        return Rhino.Geometry.Hatch.Create(Plane.WorldXY, outer, inner, 0, 0, 1);
    }

    /// <summary>
    /// A mesh of a quad and a triangle.
    /// </summary>
    internal static Mesh Mesh()
    {
        var mesh = new Mesh();
        mesh.Vertices.Add(0, 0, 0);
        mesh.Vertices.Add(1, 0, 0);
        mesh.Vertices.Add(1, 1, 0);
        mesh.Vertices.Add(0, 1, 0);
        mesh.Vertices.Add(2, 0, 0);
        // A quad 0-1-2-3 and a triangle 1-4-2 that share the edge 1-2.
        mesh.Faces.AddFace(0, 1, 2, 3);
        mesh.Faces.AddFace(1, 4, 2);
        return mesh;
    }

    /// <summary>
    /// Adds the geometries to a new document and converts its objects, as a caller of the lazy
    /// call does.
    /// </summary>
    private static IDocumentGeometry[] Convert(params GeometryBase[] geometries)
    {
        var doc = new RhinoDoc();
        foreach (var geometry in geometries)
        {
            doc.Objects.Add(geometry);
        }
        return MultiConversion.CreateDocumentGeometries(doc.Objects, doc.Objects).ToArray();
    }

    [Fact]
    public void CurveVerticesKeepTheOpenEndAndListClosedVerticesOnce()
    {
        var open = new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(4, 3, 0) });

        var result = Convert(open, Square(0, 1)).Cast<PolylineGeometry>().ToArray();

        Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(4, 3, 0) }, result[0].Points);
        Assert.False(result[0].Closed);
        // The closed square, given with five points, is expected to list its four corners once,
        // while the open curve keeps both of its ends.
        Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 1, 0), new Point3d(0, 1, 0) }, result[1].Points);
        Assert.True(result[1].Closed);
    }

    [Fact]
    public void InvalidInputIsLeftOut()
    {
        var (doc, _) = JobTests.FilledDocument();
        // An empty block has no valid box, so its instance is expected to be dropped, as is a mesh
        // with a vertex but no faces.
        var emptyBlock = doc.InstanceDefinitions.Add("Empty", new GeometryBase[0]);
        var emptyInstance = doc.Objects.AddInstanceObject(emptyBlock, Transform.Identity);
        var faceless = new Mesh();
        faceless.Vertices.Add(0, 0, 0);
        var facelessId = doc.Objects.Add(faceless);

        var ids = MultiConversion.GetDocumentGeometries(doc).Select(g => g.Id).ToList();

        Assert.DoesNotContain(emptyInstance, ids);
        Assert.DoesNotContain(facelessId, ids);
        // Seven filled objects less the unhandled extrusion leave six; the two invalid additions
        // add none.
        Assert.Equal(6, ids.Count);
    }

    [Fact]
    public void ShapesKeepTheirFacesAndBoundaries()
    {
        var hole = Square(2, 3);
        // Reversed so the hole runs opposite to the outer square.
        hole.Reverse();

        var result = Convert(Mesh(), Hatch(Square(0, 10), hole), Brep.CreateFromBox(new BoundingBox(0, 0, 0, 1, 1, 1)));

        // Each face keeps its own index count, 4 for the quad and 3 for the triangle.
        Assert.Equal(new[] { new[] { 0, 1, 2, 3 }, new[] { 1, 4, 2 } }, ((MeshGeometry)result[0]).Faces);
        Assert.Equal(5, ((MeshGeometry)result[0]).Vertices.Length);
        var boundaries = ((HatchGeometry)result[1]).Boundaries;
        Assert.Equal(2, boundaries.Length);
        // Outer boundaries come first: max x of 10 for the outer square, then 3 for the hole.
        Assert.Equal(10, boundaries[0].Max(p => p.X), 9);
        Assert.Equal(3, boundaries[1].Max(p => p.X), 9);
        var faces = ((BrepGeometry)result[2]).Faces;
        // A box brep has six faces, and each outer loop is expected to give four vertices, its
        // closing point not repeated.
        Assert.Equal(6, faces.Length);
        Assert.All(faces, face => Assert.Equal(4, face.Length));
    }
}
