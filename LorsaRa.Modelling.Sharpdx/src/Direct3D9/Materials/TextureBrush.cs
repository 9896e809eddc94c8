/*
 * Wraps a Direct3D9 texture as a material brush; the texture is set once in the constructor and
 * exposed only through a read-only property.
 */
using LorsaRa.Modelling.Materials;

using SharpDX.Direct3D9;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Materials;

public class TextureBrush : Brush
{
    #region instances

    private Texture _texture;

    #endregion

    #region constructors

    public TextureBrush(Texture texture)
    {
        _texture = texture;
    }

    #endregion

    #region properties

    public Texture Texture
    {
        get => _texture;
    }

    #endregion
}
