namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    /// <summary>
    /// A uniform parametric curve mesher. The curve is divided into equal parts in the parameter space.
    /// </summary>
    public class UniformParametricCurveMesher : Geometry.UniformParametricCurveMesher<Vector3>
    {
        public UniformParametricCurveMesher(double step) : base(step) { }

        /// <summary>
        /// Parameterless form for the activator; the step is filled in from saved data.
        /// </summary>
        protected UniformParametricCurveMesher() { }
        
        public new class Activator : Geometry.UniformParametricCurveMesher<Vector3>.Activator
        {
            public override System.Object CreateObject(LorsaRa.Common.XML.IDeserializationData data)
            {
                return new UniformParametricCurveMesher();
            }
        }
    }
}
