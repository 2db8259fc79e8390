using System;
using System.Linq;
using Chonk.DocumentGeometries;
using Converter;
using Rhino.Geometry;

namespace ChonkRhino8.Converter;

/// <summary>
/// The outcome of one conversion: whether it is valid and, if so, the geometry.
/// </summary>
/// <param name="Valid">Whether the Rhino input was valid, so that a geometry was made.</param>
/// <param name="IDocumentGeometry">The converted geometry; null where not valid.</param>
public record ConversionResult(bool Valid, IDocumentGeometry IDocumentGeometry);

/// <summary>
/// Converts single Rhino geometries into document geometries.
/// </summary>
public static class Conversion
{
    private static readonly ConversionResult Invalid = new(false, null);

    /// <summary>
    /// Converts a point into its location.
    /// </summary>
    public static ConversionResult DocumentGeometry(Point3d point, Guid id)
    {
        return point.IsValid ? new(true, new PointGeometry(id, point)) : Invalid;
    }

    /// <summary>
    /// Converts a curve into its vertices and whether it is closed.
    /// </summary>
    public static ConversionResult DocumentGeometry(Curve curve, Guid id)
    {
        return curve.IsValid ? new(true, new PolylineGeometry(id, curve.Points(), curve.IsClosed)) : Invalid;
    }

    /// <summary>
    /// Converts a block instance into its block's name and the corners of the block's box, moved
    /// by the instance's transform. An empty block has no valid box and is not converted.
    /// </summary>
    public static ConversionResult DocumentGeometry(InstanceReferenceGeometry instance, Guid id, string name, BoundingBox definitionBox)
    {
        if (!definitionBox.IsValid)
        {
            return Invalid;
        }

        var corners = definitionBox.GetCorners().Select(corner => instance.Xform * corner).ToArray();

        return new(true, new BlockGeometry(id, name, corners));
    }

    /// <summary>
    /// Converts a mesh into its vertices and its faces of 3 or 4 vertex indices.
    /// </summary>
    public static ConversionResult DocumentGeometry(Mesh mesh, Guid id)
    {
        if (!mesh.IsValid)
        {
            return Invalid;
        }

        var faces = mesh.Faces
            .Select(f => f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C })
            .ToArray();

        return new(true, new MeshGeometry(id, mesh.Vertices.ToPoint3dArray(), faces));
    }

    /// <summary>
    /// Converts a hatch into the vertices of each boundary, outer ones first.
    /// </summary>
    public static ConversionResult DocumentGeometry(Hatch hatch, Guid id)
    {
        if (!hatch.IsValid)
        {
            return Invalid;
        }

        var boundaries = hatch.Get3dCurves(true)
            .Concat(hatch.Get3dCurves(false))
            .Select(boundary => boundary.Points())
            .ToArray();

        return new(true, new HatchGeometry(id, boundaries));
    }

    /// <summary>
    /// Converts a brep into the vertices of each face's outer loop.
    /// </summary>
    public static ConversionResult DocumentGeometry(Brep brep, Guid id)
    {
        if (!brep.IsValid)
        {
            return Invalid;
        }

        var faces = brep.Faces
            .Select(face => face.OuterLoop.To3dCurve().Points())
            .ToArray();

        return new(true, new BrepGeometry(id, faces));
    }
}
