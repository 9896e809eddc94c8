/*
 * Holds the cull mode and alpha-blend flag the scene viewer applies before drawing.
 */
namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers
{
	using SharpDX.Direct3D9;


	public class RenderingSettings
	{
		public Cull Cull;
		public bool AlphaBlendEnabled;
	}
}
