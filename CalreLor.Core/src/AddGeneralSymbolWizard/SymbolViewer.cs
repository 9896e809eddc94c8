/*
 * Scene viewer host that auto-zooms to its content, pads the render view by 0.2 on both axes and
 * creates no cursor node.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Nodes;

namespace CalreLor.Core.AddGeneralSymbolWizard
{
    public class SymbolViewer : SceneViewerHost
    {
        public SymbolViewer()
        {
            ContentViewMode = ContentViewMode.AutoZoom;
        }

        public override RenderWindow<Vector2> CreateRenderWindow()
        {
            RenderWindow<Vector2> renderWindow = base.CreateRenderWindow();

            // A null window from the base is returned as is, without padding.
            if (renderWindow == null)
            {
                return null;
            }

            renderWindow.SceneViewer.Padding = new LorsaRa.Math.LinearAlgebra.Vector2(0.2, 0.2);

            return renderWindow;
        }

        protected override ISceneNode<Vector2> CreateDefaultCursorNode()
        {
            // Supplies null instead of a default cursor node.
            return null;
        }
    }
}
