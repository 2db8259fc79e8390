/*
 * Converts Rhino objects, from an open document or an external 3dm file, into document geometries.
 * Each object is routed by its type to the matching Conversion.DocumentGeometry overload, and only
 * results marked Valid are kept. Instance references also need the bounding box of their block
 * definition. Each entry point therefore first builds a map from definition name to box, and every
 * instance then looks up its definition's name in that map. The array-returning variants gather
 * six type groups, each as its own array, and join them with ConcatenateArrays; the enumerable
 * variant yields results lazily in input order.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Chonk.DocumentGeometries;
using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;

using ChonkRhino8.Converter;
using Utils;



namespace Converter;

public static class MultiConversion
{
    /// <summary>
    /// Conversion of all document geometries of the given document. 
    /// </summary>
    /// <param name="interest">Determines, which object will be converted.</param>
    /// <param name="doc">Document, which contains the components.</param>
    /// <returns>Chonk compatible document geometries.</returns>
    public static IDocumentGeometry[] GetDocumentGeometries(ICollection<Guid> interest, RhinoDoc doc)
    {
        // The same object table feeds all six type queries. Each query keeps only objects whose Id
        // is in interest, so the cost of each Contains check depends on the collection type passed
        // in.
        var objectTable = doc.Objects;

        // Points
        var points = objectTable
            .GetObjectList(ObjectType.Point)
            .Where(o => interest.Contains(o.Id))
            .Select(o => Conversion.DocumentGeometry(((Point)o.Geometry).Location, o.Id));

        // Curves
        var curves = objectTable
            .GetObjectList(ObjectType.Curve)
            .Where(o => interest.Contains(o.Id))
            .Select(o => Conversion.DocumentGeometry((Curve)o.Geometry, o.Id));

        // Instances

        var instanceDefinitionBoundingBoxes = CreateInstanceDefinitionBoundingBoxes(doc);

        // The lookup indexes a map built from every definition in doc, keyed by name; the
        // Dictionary indexer throws KeyNotFoundException if a name is absent.
        var instances = objectTable
            .GetObjectsByType<InstanceObject>()
            .Where(o => interest.Contains(o.Id))
            .Select(o => Conversion.DocumentGeometry((InstanceReferenceGeometry)o.Geometry, o.Id, o.InstanceDefinition.Name, instanceDefinitionBoundingBoxes[o.InstanceDefinition.Name]));

        // Meshes
        var meshes = objectTable
            .GetObjectList(ObjectType.Mesh)
            .Where(o => interest.Contains(o.Id))
            .Select(m => Conversion.DocumentGeometry((Mesh)m.Geometry, m.Id));

        // Hatches
        var hatches = objectTable
            .GetObjectList(ObjectType.Hatch)
            .Where(o => interest.Contains(o.Id))
            .Select(o => Conversion.DocumentGeometry((Hatch)o.Geometry, o.Id));

        // Brep
        var breps = objectTable
            .GetObjectList(ObjectType.Brep)
            .Where(o => interest.Contains(o.Id))
            .Select(o => Conversion.DocumentGeometry((Brep)o.Geometry, o.Id));

        // All six queries are deferred LINQ, so the casts and conversions run here, one group at a
        // time, when each ToArray is called.
        return new[] {
            KeepValidConversionResults(points).ToArray(),
            KeepValidConversionResults(curves).ToArray(),
            KeepValidConversionResults(instances).ToArray(),
            KeepValidConversionResults(meshes).ToArray(),
            KeepValidConversionResults(hatches).ToArray(),
            KeepValidConversionResults(breps).ToArray()
        }.ConcatenateArrays();
    }

    /// <summary>
    /// Conversion of all document geometries of the given document. 
    /// </summary>
    /// <param name="doc">Document, which contains the components.</param>
    /// <returns>Chonk compatible document geometries.</returns>
    public static IDocumentGeometry[] GetDocumentGeometries(RhinoDoc doc)
    {
        // Passing every non-null object's Id as interest means no selection filter applies; only
        // the per-type object lists limit what is converted.
        return GetDocumentGeometries(doc
            .Objects
            .Where(o => o is not null)
            .Select(o => o.Id)
            .ToList(), doc);
    }


    /// <summary>
    /// No interest filter applies here: every given object whose geometry has one of the six types
    /// is converted. Types are read from Geometry.ObjectType rather than from per-type table lists.
    /// </summary>
    public static IDocumentGeometry[] GetDocumentGeometries(IEnumerable<RhinoObjectExternalFile> objectsExternalFile, File3dm externalFile)
    {
        // Points
        var points = objectsExternalFile
            .Where(o => o.Geometry.ObjectType is ObjectType.Point)
            .Select(o => Conversion.DocumentGeometry(((Point)o.Geometry).Location, o.Id));

        // Curves
        var curves = objectsExternalFile
            .Where(o => o.Geometry.ObjectType is ObjectType.Curve)
            .Select(o => Conversion.DocumentGeometry((Curve)o.Geometry, o.Id));

        // Instances

        var instanceDefinitionBoundingBoxes = CreateInstanceDefinitionBoundingBoxes(externalFile);

        // The definition name comes from BlockDefinitionName, and the box comes from the map built
        // from externalFile's definitions.
        var instances = objectsExternalFile
            .Where(o => o.Geometry.ObjectType is ObjectType.InstanceReference)
            .Select(o => Conversion.DocumentGeometry((InstanceReferenceGeometry)o.Geometry, o.Id, o.BlockDefinitionName, instanceDefinitionBoundingBoxes[o.BlockDefinitionName]));

        // Meshes
        var meshes = objectsExternalFile
            .Where(o => o.Geometry.ObjectType is ObjectType.Mesh)
            .Select(o => Conversion.DocumentGeometry((Mesh)o.Geometry, o.Id));

        // Hatches
        var hatches = objectsExternalFile
            .Where(o => o.Geometry.ObjectType is ObjectType.Hatch)
            .Select(o => Conversion.DocumentGeometry((Hatch)o.Geometry, o.Id));

        // Brep
        var breps = objectsExternalFile
            .Where(o => o.Geometry.ObjectType is ObjectType.Brep)
            .Select(o => Conversion.DocumentGeometry((Brep)o.Geometry, o.Id));

        return new[] {
            KeepValidConversionResults(points).ToArray(),
            KeepValidConversionResults(curves).ToArray(),
            KeepValidConversionResults(instances).ToArray(),
            KeepValidConversionResults(meshes).ToArray(),
            KeepValidConversionResults(hatches).ToArray(),
            KeepValidConversionResults(breps).ToArray()
        }.ConcatenateArrays();
    }

    /// <summary>
    /// For each instance definition in the file, unions the bounding boxes of its member objects'
    /// geometry and stores the result under the definition's name.
    /// </summary>
    private static Dictionary<string, BoundingBox> CreateInstanceDefinitionBoundingBoxes(File3dm externalFile)
    {
        // <Name, BoundingBox>
        Dictionary<string, BoundingBox> instanceDefinitionBoundingBoxes = new();

        // Boxes are built for all definitions, not only those used by the objects being converted.
        foreach (InstanceDefinitionGeometry idef in externalFile.AllInstanceDefinitions)
        {
            // Each member Id is resolved through the file's object table, and GetBoundingBox(true)
            // requests the accurate box of each member geometry. For example, members spanning x
            // 0..1 and x 3..5 give a union spanning x 0..5, if UnionBoundingBoxes merges them in
            // the usual way.
            BoundingBox bb = GeometryUtils
                .UnionBoundingBoxes(idef.GetObjectIds()
                    .Select(id => externalFile.Objects.FindId(id))
                    .Select(o => o.Geometry.GetBoundingBox(true)));

            // Add throws ArgumentException if two definitions share a name, so names must be
            // unique for the map to build.
            instanceDefinitionBoundingBoxes.Add(idef.Name, bb);
        }
        return instanceDefinitionBoundingBoxes;
    }

    /// <summary>
    /// Mirrors the external-file overload, using the live document's instance definition table and
    /// object table.
    /// </summary>
    private static Dictionary<string, BoundingBox> CreateInstanceDefinitionBoundingBoxes(RhinoDoc doc)
    {
        // <Name, BoundingBox>
        Dictionary<string, BoundingBox> instanceDefinitionBoundingBoxes = new();

        foreach (InstanceDefinition idef in doc.InstanceDefinitions)
        {
            BoundingBox bb = GeometryUtils
                .UnionBoundingBoxes(idef
                    .GetObjectIds()
                    .Select(id => doc.Objects.FindId(id))
                    .Select(o => o.Geometry.GetBoundingBox(true)));

            // As above, a repeated definition name makes Add throw.
            instanceDefinitionBoundingBoxes.Add(idef.Name, bb);
        }
        return instanceDefinitionBoundingBoxes;
    }


    /// <summary>
    /// Drops results whose Valid flag is false and unwraps the rest. The query is deferred, so the
    /// filtering runs when the caller enumerates it.
    /// </summary>
    private static IEnumerable<IDocumentGeometry> KeepValidConversionResults(IEnumerable<ConversionResult> conversionResults)
    {
        return conversionResults
            .Where(r => r.Valid)
            .Select(r => r.IDocumentGeometry);
    }

    
    /// <summary>
    /// Runs converterFunc over the objects in parallel and then appends the valid results to the
    /// shared list. converterFunc must tolerate concurrent calls, because Parallel.For invokes it
    /// from several threads.
    /// </summary>
    private static void AddValidConversionWhenPossible(List<IDocumentGeometry> allDocumentGeometries, IList<RhinoObject> rhinoObjects, Func<RhinoObject, ConversionResult> converterFunc)
    {
        // There is one slot per object. Each iteration writes only its own index, so no locking is
        // needed and results keep the input order.
        var conversions = new ConversionResult[rhinoObjects.Count];

        Parallel.For(0, rhinoObjects.Count, i =>
            conversions[i] = converterFunc(rhinoObjects[i])
        );

        // The list is changed only after Parallel.For has returned, on the calling thread, so it
        // is never touched concurrently.
        allDocumentGeometries.AddRange(KeepValidConversionResults(conversions));
    }

    /// <summary>
    /// Conversion of the selected document geometries. 
    /// </summary>
    /// <param name="relevantObjectTypes">Determines which object types will be converted.</param>
    /// <param name="relevantObjects">A dictionary from which objects can be looked up over their object type.</param>
    /// <param name="doc">Document, which contains the components.</param>
    /// <returns>Chonk compatible document geometries.</returns>
    public static IDocumentGeometry[] CreateDocumentGeometries(HashSet<ObjectType> relevantObjectTypes, Dictionary<ObjectType, IList<RhinoObject>> relevantObjects, RhinoDoc doc)
    {
        // The definition map is built once, before any group, even if instance references are not
        // requested.
        var instanceDefinitionsDocument = CreateInstanceDefinitionBoundingBoxes(doc);

        // Collection of all document geometries, that were able to convert.
        List<IDocumentGeometry> allDocumentGeometries = new();

        // Points
        if (relevantObjectTypes.Contains(ObjectType.Point))
        {
            // It ist guaranted that only relevant rhino objects are in this list!
            IList<RhinoObject> pointObjects = relevantObjects[ObjectType.Point];
            
            // The converter casts without checking. Each object in the Point list must therefore
            // carry Point geometry, or an InvalidCastException surfaces from the parallel loop.
            var converterFunc = (RhinoObject o) => Conversion.DocumentGeometry(((Point)o.Geometry).Location, o.Id);

            AddValidConversionWhenPossible(allDocumentGeometries, pointObjects, converterFunc);
        }

        // Curves
        if (relevantObjectTypes.Contains(ObjectType.Curve))
        {
            // The indexer throws if a type listed in relevantObjectTypes has no key in
            // relevantObjects, so the two arguments must agree.
            IList<RhinoObject> curveObjects = relevantObjects[ObjectType.Curve];

            var converterFunc = (RhinoObject o) => Conversion.DocumentGeometry((Curve)o.Geometry, o.Id);

            AddValidConversionWhenPossible(allDocumentGeometries, curveObjects, converterFunc);
        }

        // Instances
        if (relevantObjectTypes.Contains(ObjectType.InstanceReference))
        {
            // The list must hold InstanceObject items, because the converter below casts each one
            // to read its definition.
            IList<RhinoObject> instanceObjects = relevantObjects[ObjectType.InstanceReference];

            // Parallel iterations only read the definition map, which is fully built beforehand.
            var converterFunc = (RhinoObject o) => Conversion.DocumentGeometry(
                (InstanceReferenceGeometry)o.Geometry,
                o.Id,
                ((InstanceObject)o).InstanceDefinition.Name,
                instanceDefinitionsDocument[((InstanceObject)o).InstanceDefinition.Name]);

            AddValidConversionWhenPossible(allDocumentGeometries, instanceObjects, converterFunc);
        }

        // Meshes
        if (relevantObjectTypes.Contains(ObjectType.Mesh))
        {
            IList<RhinoObject> meshObjects = relevantObjects[ObjectType.Mesh];

            var converterFunc = (RhinoObject o) => Conversion.DocumentGeometry((Mesh)o.Geometry, o.Id);

            AddValidConversionWhenPossible(allDocumentGeometries, meshObjects, converterFunc);
        }

        // Hatches
        if (relevantObjectTypes.Contains(ObjectType.Hatch))
        {
            IList<RhinoObject> hatchObjects = relevantObjects[ObjectType.Hatch];

            var converterFunc = (RhinoObject o) => Conversion.DocumentGeometry((Hatch)o.Geometry, o.Id);

            AddValidConversionWhenPossible(allDocumentGeometries, hatchObjects, converterFunc);
        }

        // Breps
        if (relevantObjectTypes.Contains(ObjectType.Brep))
        {
            IList<RhinoObject> brepObjects = relevantObjects[ObjectType.Brep];

            var converterFunc = (RhinoObject o) => Conversion.DocumentGeometry((Brep)o.Geometry, o.Id);

            AddValidConversionWhenPossible(allDocumentGeometries, brepObjects, converterFunc);
        }

        // Groups are appended in a fixed order: points, curves, instances, meshes, hatches, breps.
        // Each group keeps the order of its input list.
        return allDocumentGeometries.ToArray();
    }


    /// <summary>
    /// Conversion of a subset of the given rhino objects. 
    /// </summary>
    /// <param name="rhinoObjects">Rhino objects, which are usually converted.</param>
    /// <param name="objectTableDocument">Object table of document containing the rhino objects.</param>
    /// <returns>Chonk compatible document geometries.</returns>
    public static IEnumerable<IDocumentGeometry> CreateDocumentGeometries(IEnumerable<RhinoObject> rhinoObjects, ObjectTable objectTableDocument)
    {
        // Block definitions live in the document's InstanceDefinitions, not in the object table, so
        // the name-to-box map is built from the document, as the other calls do.
        var instanceDefinitionsDocument = CreateInstanceDefinitionBoundingBoxes(objectTableDocument.Document);

        // As an iterator, this method does no work until the caller enumerates it, including
        // building the map above. Each new enumeration repeats the map build and every conversion.
        foreach (RhinoObject o in rhinoObjects)
        {
            ConversionResult cr;

            // Dispatch uses the object's own ObjectType. Objects of any other type fall through to
            // the default case and are skipped without a result.
            switch (o.ObjectType)
            {
                case ObjectType.Point:
                    cr = Conversion.DocumentGeometry(((Point)o.Geometry).Location, o.Id);
                    // An invalid result is dropped silently, and the loop moves on to the next
                    // object.
                    if (cr.Valid)
                        yield return cr.IDocumentGeometry;
                    break;
                case ObjectType.Curve:
                    cr = Conversion.DocumentGeometry((Curve)o.Geometry, o.Id);
                    if (cr.Valid)
                        yield return cr.IDocumentGeometry;
                    break;
                // The box comes from the document-wide map, which is indexed by the
                // InstanceObject's definition name.
                case ObjectType.InstanceReference:
                    cr = Conversion.DocumentGeometry(
                                        (InstanceReferenceGeometry)o.Geometry,
                                        o.Id,
                                        ((InstanceObject)o).InstanceDefinition.Name,
                                        instanceDefinitionsDocument[((InstanceObject)o).InstanceDefinition.Name]);
                    if (cr.Valid)
                        yield return cr.IDocumentGeometry;
                    break;
                case ObjectType.Mesh:
                    cr = Conversion.DocumentGeometry((Mesh)o.Geometry, o.Id);
                    if (cr.Valid)
                        yield return cr.IDocumentGeometry;
                    break;
                case ObjectType.Hatch:
                    cr = Conversion.DocumentGeometry((Hatch)o.Geometry, o.Id);
                    if (cr.Valid)
                        yield return cr.IDocumentGeometry;
                    break;
                case ObjectType.Brep:
                    cr = Conversion.DocumentGeometry((Brep)o.Geometry, o.Id);
                    if (cr.Valid)
                        yield return cr.IDocumentGeometry;
                    break;
                // Unhandled types produce nothing and raise no error.
                default:
                    break;
            }
        }
    }
}
