using System.Linq;

namespace Utils;

static class ArrayExtensions
{
    /// <summary>
    /// Joins an array of arrays into one array, keeping their order.
    /// </summary>
    internal static T[] ConcatenateArrays<T>(this T[][] arrays)
    {
        return arrays.SelectMany(array => array).ToArray();
    }
}
