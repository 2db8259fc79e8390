// Stand-in for Rhino's open document (RhinoCommon is not served): a plain in-memory document with
// the members that src/ calls and those a caller needs to fill it. Rhino itself is not rebuilt.
using Rhino.DocObjects.Tables;

namespace Rhino;

/// <summary>
/// An open document: its objects and its block definitions.
/// </summary>
public class RhinoDoc
{
    /// <summary>
    /// Creates an empty document.
    /// </summary>
    public RhinoDoc()
    {
        Objects = new ObjectTable(this);
        InstanceDefinitions = new InstanceDefinitionTable(this);
    }

    /// <summary>
    /// The objects of the document.
    /// </summary>
    public ObjectTable Objects { get; }

    /// <summary>
    /// The block definitions of the document.
    /// </summary>
    public InstanceDefinitionTable InstanceDefinitions { get; }
}
