using System;
using Rhino.Geometry;

namespace ChonkRhino8.Converter;

/// <summary>
/// An object read from an external model file.
/// </summary>
/// <param name="Id">The id of the object in the file.</param>
/// <param name="Geometry">The geometry of the object.</param>
/// <param name="BlockDefinitionName">For a block instance, its block's name; else null.</param>
public record RhinoObjectExternalFile(Guid Id, GeometryBase Geometry, string BlockDefinitionName);
