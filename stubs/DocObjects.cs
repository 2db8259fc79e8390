// Stand-in for Rhino's document objects (RhinoCommon is not served): plain holders of an id and
// a Rhino3dm geometry, with the members that src/ calls. Rhino itself is not rebuilt.
using System;
using System.Linq;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Rhino.DocObjects;

/// <summary>
/// An object of a document: an id and its geometry.
/// </summary>
public class RhinoObject
{
    internal RhinoObject(Guid id, GeometryBase geometry)
    {
        Id = id;
        Geometry = geometry;
    }

    /// <summary>
    /// The id of the object in its document.
    /// </summary>
    public Guid Id { get; }

    /// <summary>
    /// The geometry of the object.
    /// </summary>
    public GeometryBase Geometry { get; }

    /// <summary>
    /// The type of the object, which is its geometry's.
    /// </summary>
    public ObjectType ObjectType => Geometry.ObjectType;
}

/// <summary>
/// A block instance: an object whose geometry is an InstanceReferenceGeometry of a definition.
/// </summary>
public class InstanceObject : RhinoObject
{
    internal InstanceObject(Guid id, InstanceReferenceGeometry geometry, InstanceDefinition instanceDefinition)
        : base(id, geometry)
    {
        InstanceDefinition = instanceDefinition;
    }

    /// <summary>
    /// The block definition that this instance places.
    /// </summary>
    public InstanceDefinition InstanceDefinition { get; }
}

/// <summary>
/// A block definition: a name and the ids of its member objects.
/// </summary>
public class InstanceDefinition
{
    private readonly Guid[] objectIds;

    internal InstanceDefinition(string name, IEnumerable<Guid> objectIds)
    {
        Name = name;
        this.objectIds = objectIds.ToArray();
    }

    /// <summary>
    /// The id of the definition.
    /// </summary>
    public Guid Id { get; } = Guid.NewGuid();

    /// <summary>
    /// The name of the definition.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// The ids of the member objects, which the document's object table finds.
    /// </summary>
    public Guid[] GetObjectIds()
    {
        return objectIds.ToArray();
    }
}
