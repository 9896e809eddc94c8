/*
 * Declares a service that checks selectivity of the given MCB scene nodes against a scheme view
 * model.
 */
using System.Collections.Generic;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using CalreLor.Core.Project;

namespace CalreLor.Core
{
public interface ISelectivityService
{
    SelectivityResult CheckMCBsSelectivity(IList<ISceneNode<Vector2>> mcbNodes, SchemeViewModel schemeViewModel);
}
}
