/*
 * Declares asynchronous loading and saving of a project view's macros, each macro being a Vector2
 * scene node.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using CalreLor.Core.Project;
using System.Threading.Tasks;

namespace CalreLor.Core.Macros
{
	public interface IMacrosService
	{
		Task<ISceneNode<Vector2>[]> LoadMacros(ProjectView projectView);
		Task SaveMacros(ISceneNode<Vector2>[] macros, ProjectView projectView);
	}
}
