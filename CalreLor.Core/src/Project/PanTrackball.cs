/*
 * Overrides the left mouse button press so it only sets the trackball's active mode to pan,
 * without calling the base handler.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Nodes;

namespace CalreLor.Core.Project
{
    public class PanTrackball : Trackball
    {
        #region overrides

        protected override void OnMouseLeftButtonDown(object sender, System.EventArgs e)
        {
            ActiveMode = TrackballModes.Pan;
        }

        #endregion
    }
}
