/*
 * Holds the options for importing a CAD drawing: the source path fixed at construction, the
 * drawing unit, the target layers and node, and a file name taken from the path.
 */
using WW.Cad.Model;

using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Math.LinearAlgebra;

using System.IO;

namespace LorsaRa.Modelling.IO;

public class CADImportSettings
{
    public CADImportSettings(string path)
    {
        Path = path;
    }

    public DrawingUnits DrawingUnit { get; set; }

    /// <summary>
    /// Null when Path is null or empty; otherwise only the last segment of the path.
    /// </summary>
    public string? FileName
    {
        get
        {
            if (!Common.Collections.Helper.IsNullOrEmpty(Path))
                return System.IO.Path.GetFileName(Path);
            return null;
        }
    }

    public ISceneNodeLayer[]? Layers { get; set; }

    public ISceneNode<Math.LinearAlgebra.Vector3>? Node { get; set; }

    public string Path { get; }    
}
