/*
 * Fills an in-memory document and a model file with one object of each handled kind, runs each
 * MultiConversion entry point over them and prints each result's record type, source id and
 * points. Block members enter through the definition tables, so only their instances are listed
 * beside the other objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Chonk.DocumentGeometries;
using ChonkRhino8.Converter;
using Converter;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;

// A document with one object of each handled kind.
var doc = new RhinoDoc();
doc.Objects.Add(new Point(new Point3d(1, 2, 3)));
doc.Objects.Add(new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(4, 3, 0) }));
// The two member points go into the document but not into its object list; the returned index is
// what places the instance below.
var block = doc.InstanceDefinitions.Add("Box", new GeometryBase[] { new Point(new Point3d(0, 0, 0)), new Point(new Point3d(2, 1, 1)) });
doc.Objects.AddInstanceObject(block, Transform.Translation(10, 20, 0));
var mesh = new Mesh();
mesh.Vertices.Add(0, 0, 0);
mesh.Vertices.Add(1, 0, 0);
mesh.Vertices.Add(1, 1, 0);
mesh.Vertices.Add(0, 1, 0);
mesh.Faces.AddFace(0, 1, 2, 3);
doc.Objects.Add(mesh);
var square = new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(5, 0, 0), new Point3d(5, 5, 0), new Point3d(0, 5, 0), new Point3d(0, 0, 0) });
// An outer square with no inner curves, so the hatch has a single boundary.
doc.Objects.Add(Hatch.Create(Plane.WorldXY, square, Array.Empty<Curve>(), 0, 0, 1));
doc.Objects.Add(Brep.CreateFromBox(new BoundingBox(0, 0, 0, 1, 1, 1)));

Print("GetDocumentGeometries(interest, doc)", MultiConversion.GetDocumentGeometries(doc.Objects.Select(o => o.Id).ToList(), doc));
Print("GetDocumentGeometries(doc)", MultiConversion.GetDocumentGeometries(doc));

// A model file made in code: a block, an instance of it and a point.
var file = new File3dm();
var fileBlock = file.AllInstanceDefinitions.Add("FileBox", "", Point3d.Origin, new GeometryBase[] { new Point(new Point3d(0, 0, 0)), new Point(new Point3d(3, 1, 1)) });
file.Objects.AddInstanceObject(fileBlock, Transform.Translation(0, 0, 5));
file.Objects.AddPoint(7, 8, 9);
// Definition members are skipped so they do not convert as loose objects; only an instance gets
// its block's name, looked up by its parent definition id, and every other object gets null.
var fileObjects = file.Objects
    .Where(o => !o.Attributes.IsInstanceDefinitionObject)
    .Select(o => new RhinoObjectExternalFile(
        o.Id,
        o.Geometry,
        o.Geometry is InstanceReferenceGeometry instance ? file.AllInstanceDefinitions.FindId(instance.ParentIdefId).Name : null));
Print("GetDocumentGeometries(objects, file)", MultiConversion.GetDocumentGeometries(fileObjects, file));

// Groups the document's objects by type; passing every key as the chosen set asks for all of them.
var byType = doc.Objects.GroupBy(o => o.ObjectType).ToDictionary(g => g.Key, g => (IList<RhinoObject>)g.ToList());
Print("CreateDocumentGeometries(types, objects, doc)", MultiConversion.CreateDocumentGeometries(byType.Keys.ToHashSet(), byType, doc));
// The object table serves both as the objects to convert and as the table to resolve them against.
Print("CreateDocumentGeometries(objects, table)", MultiConversion.CreateDocumentGeometries(doc.Objects, doc.Objects));

static void Print(string call, IEnumerable<IDocumentGeometry> geometries)
{
    Console.WriteLine(call);
    foreach (var geometry in geometries)
    {
        // Chooses the points to show for each kind; hatch boundaries and brep faces are flattened
        // into one run, and any other geometry shows none.
        var points = geometry switch
        {
            PointGeometry p => new[] { p.Location },
            PolylineGeometry p => p.Points,
            BlockGeometry b => b.Corners,
            MeshGeometry m => m.Vertices,
            HatchGeometry h => h.Boundaries.SelectMany(b => b).ToArray(),
            BrepGeometry b => b.Faces.SelectMany(f => f).ToArray(),
            _ => Array.Empty<Point3d>()
        };
        Console.WriteLine($"  {geometry.GetType().Name} {geometry.Id}: {string.Join(" ", points.Select(p => $"({p})"))}");
    }
}
