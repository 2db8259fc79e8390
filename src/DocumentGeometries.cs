using System;
using Rhino.Geometry;

namespace Chonk.DocumentGeometries;

/// <summary>
/// A geometry of a document, converted from a Rhino object of the same id.
/// </summary>
public interface IDocumentGeometry
{
    /// <summary>
    /// The id of the Rhino object that this geometry comes from.
    /// </summary>
    Guid Id { get; }
}

/// <summary>
/// A point, by its location.
/// </summary>
public record PointGeometry(Guid Id, Point3d Location) : IDocumentGeometry;

/// <summary>
/// A curve, by its vertices and whether it is closed.
/// </summary>
public record PolylineGeometry(Guid Id, Point3d[] Points, bool Closed) : IDocumentGeometry;

/// <summary>
/// A block instance, by its block's name and the 8 corners of the block's box as placed.
/// </summary>
public record BlockGeometry(Guid Id, string Name, Point3d[] Corners) : IDocumentGeometry;

/// <summary>
/// A mesh, by its vertices and its faces of 3 or 4 vertex indices.
/// </summary>
public record MeshGeometry(Guid Id, Point3d[] Vertices, int[][] Faces) : IDocumentGeometry;

/// <summary>
/// A hatch, by the vertices of each boundary, outer ones first.
/// </summary>
public record HatchGeometry(Guid Id, Point3d[][] Boundaries) : IDocumentGeometry;

/// <summary>
/// A brep, by the vertices of each face's outer loop.
/// </summary>
public record BrepGeometry(Guid Id, Point3d[][] Faces) : IDocumentGeometry;
