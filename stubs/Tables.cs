// Stand-in for Rhino's document tables (RhinoCommon is not served): plain in-memory lists with
// the members that src/ calls and those a caller needs to fill a document. Rhino itself is not
// rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables;

/// <summary>
/// The objects of a document. As in Rhino, block members are found by FindId but are not
/// enumerated or listed.
/// </summary>
public class ObjectTable : IEnumerable<RhinoObject>
{
    private readonly Dictionary<Guid, RhinoObject> byId = new();
    private readonly List<RhinoObject> topLevel = new();

    internal ObjectTable(RhinoDoc document)
    {
        Document = document;
    }

    /// <summary>
    /// The document that owns this table.
    /// </summary>
    public RhinoDoc Document { get; }

    /// <summary>
    /// Adds an object with the given geometry and returns its id.
    /// </summary>
    public Guid Add(GeometryBase geometry)
    {
        return AddListed(new RhinoObject(Guid.NewGuid(), geometry));
    }

    /// <summary>
    /// Adds an instance of the block definition at the given index, placed by the transform, and
    /// returns its id.
    /// </summary>
    public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform)
    {
        var definition = Document.InstanceDefinitions.ElementAt(instanceDefinitionIndex);
        var geometry = new InstanceReferenceGeometry(definition.Id, instanceXform);
        return AddListed(new InstanceObject(Guid.NewGuid(), geometry, definition));
    }

    /// <summary>
    /// Finds an object, block members included, by its id; null where there is none.
    /// </summary>
    public RhinoObject FindId(Guid id)
    {
        return byId.GetValueOrDefault(id);
    }

    /// <summary>
    /// The objects whose type is in the filter.
    /// </summary>
    public IEnumerable<RhinoObject> GetObjectList(ObjectType typeFilter)
    {
        return topLevel.Where(o => (o.ObjectType & typeFilter) != 0).ToList();
    }

    /// <summary>
    /// The objects of the given class.
    /// </summary>
    public IEnumerable<T> GetObjectsByType<T>() where T : RhinoObject
    {
        return topLevel.OfType<T>().ToList();
    }

    private Guid AddListed(RhinoObject rhinoObject)
    {
        topLevel.Add(rhinoObject);
        byId.Add(rhinoObject.Id, rhinoObject);
        return rhinoObject.Id;
    }

    /// <summary>
    /// Stores a block member, which FindId finds but the table does not list.
    /// </summary>
    internal Guid AddMember(GeometryBase geometry)
    {
        var member = new RhinoObject(Guid.NewGuid(), geometry);
        byId.Add(member.Id, member);
        return member.Id;
    }

    /// <inheritdoc/>
    public IEnumerator<RhinoObject> GetEnumerator()
    {
        return topLevel.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}

/// <summary>
/// The block definitions of a document.
/// </summary>
public class InstanceDefinitionTable : IEnumerable<InstanceDefinition>
{
    private readonly RhinoDoc document;
    private readonly List<InstanceDefinition> definitions = new();

    internal InstanceDefinitionTable(RhinoDoc document)
    {
        this.document = document;
    }

    /// <summary>
    /// Adds a block definition, storing each member as an object of the document, and returns its
    /// index.
    /// </summary>
    public int Add(string name, IEnumerable<GeometryBase> geometry)
    {
        var ids = geometry.Select(document.Objects.AddMember).ToList();
        definitions.Add(new InstanceDefinition(name, ids));
        return definitions.Count - 1;
    }

    /// <inheritdoc/>
    public IEnumerator<InstanceDefinition> GetEnumerator()
    {
        return definitions.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
