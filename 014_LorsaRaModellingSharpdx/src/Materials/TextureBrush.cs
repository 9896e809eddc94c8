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
                // SetValue receives whether the value changed, the new and old textures, and the
                // setter to run; a reference comparison means assigning the same texture instance
                // counts as no change.
                SetValue("Texture", value != _texture, value, _texture, () => { _texture = value; }, false);
            }
        }
    }
}
