/*
 * Declares PDF drawing import: counting a file's pages, turning one page into a scene node under a
 * transformation and scale ratio, and reading or writing a node's ratio.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.IO;


public interface IPDFDrawingService
{
    ISceneNode<Vector3> ImportPDFDrawing(string filePath, int page, ITransformation<Vector3, double> transformation, double ratio = 1);

    int GetPagesCount(string filePath);

    double GetDrawingRatio(ISceneNode<Vector3> sceneNode);

    void SetDrawingRatio(ISceneNode<Vector3> sceneNode, double ratio);
}
