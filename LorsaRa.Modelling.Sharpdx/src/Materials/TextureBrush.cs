using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Materials;
using SharpDX.Direct3D9;

namespace LorsaRa.Modelling.Sharpdx.Materials
{
    public class TextureBrush : BasicBrush
    {
        private Texture _texture;

        public Texture Texture
        {
            get { return _texture; }
            set
            {
                // A reference comparison: assigning the same texture instance counts as no change.
                if (value != _texture) _texture = value;
            }
        }
    }
}
