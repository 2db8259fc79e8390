/*
 * Merges bounding boxes into one box that encloses every valid input; if no input is valid, the
 * result stays empty.
 */
using Rhino.Geometry;
using System.Collections.Generic;

namespace Converter;

static class GeometryUtils
{
    internal static BoundingBox UnionBoundingBoxes(IEnumerable<BoundingBox> boundingBoxes)
    {
        BoundingBox output = BoundingBox.Empty;

        foreach (var boundingBox in boundingBoxes)
        {
            // Invalid boxes are skipped.
            if (boundingBox.IsValid)
            {
                output.Union(boundingBox);
            }
        }

        return output;
    }
}
