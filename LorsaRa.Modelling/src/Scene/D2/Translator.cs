/*
 * Supplies the generic translator with 2D translation matrices built from the given offset.
 */
namespace LorsaRa.Modelling.Scene.D2
{
    using LorsaRa.Math.LinearAlgebra;

    public class Translator : Scene.Translator<Vector2>
    {
        protected override ITransformation<Vector2, double> CreateTranslation(Vector2 offset)
        {
            return MatrixD2.Translation(offset);
        }
    }
}
