/*
 * Lists a curve's vertices as the start point of each duplicated segment.
 */
using System.Linq;
using Rhino.Geometry;

namespace Converter;

static class Extensions
{
    internal static Point3d[] Points(this Curve curve)
    {
        var points = curve.DuplicateSegments().Select(segment => segment.PointAtStart);

        // A closed curve ends where it starts, so adding its end point would repeat the first
        // vertex.
        if (curve.IsClosed)
        {
            return points.ToArray();
        }

        var result = points.ToList();
        result.Add(curve.PointAtEnd);

        return result.ToArray();
    }
}
