// Stand-in for RhinoCommon's Curve.DuplicateSegments, which Rhino3dm lacks: an extension method
// that splits a curve into its segments with Rhino3dm's own geometry.
using System.Linq;

namespace Rhino.Geometry;

/// <summary>
/// Curve members of RhinoCommon that Rhino3dm does not have.
/// </summary>
public static class CurveExtensions
{
    /// <summary>
    /// The segments of a curve: a polycurve's segments, exploded down to plain curves; one line
    /// curve per segment of a polyline; else a copy of the curve.
    /// </summary>
    public static Curve[] DuplicateSegments(this Curve curve)
    {
        if (curve is PolyCurve polyCurve)
        {
            return polyCurve.Explode().SelectMany(segment => segment.DuplicateSegments()).ToArray();
        }

        if (curve.TryGetPolyline(out var polyline))
        {
            return polyline.GetSegments().Select(line => (Curve)new LineCurve(line)).ToArray();
        }

        return new[] { curve.DuplicateCurve() };
    }
}
