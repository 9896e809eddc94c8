using System;
using LorsaRa.Common.Collections;

namespace LorsaRa.Math.LinearAlgebra.Geometry.Channels
{
    /// <summary>
    /// Typed channel filler to be used in IParametricMesher.
    /// </summary>
    /// <typeparam name="TData">Type of data stored in channel</typeparam>
    /// <typeparam name="V"><see cref="LorsaRa.Math.LinearAlgebra.IVector{V,S}"/> type</typeparam>
    /// <remarks>Generic filler using function for filing data</remarks>
    public class ChannelFiller<TData, V> : IChannelFiller<V>
        where V : struct, IVector<V, double>
    {
        #region Private members

        /// <summary>
        /// Set only between Begin and End; null outside that window.
        /// </summary>
        IParametricMesher<V> _mesher;
        /// <summary>
        /// Null when the channel passed to Begin is not a Channel&lt;string, TData&gt;, because the
        /// as cast yields null on mismatch.
        /// </summary>
        Channel<string, TData> _channel;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fillFunction">Function for filling channel data accessible using <see cref="ChannelFiller{TData,V}.GetTypedValue"/> property</param>
        /// <param name="equals">Function for comparing two data objects accessible using <see cref="ChannelFiller{TData,V}.TypedEquals"/> property.</param>
        public ChannelFiller(Func<ChannelFiller<TData, V>, TData> fillFunction, Func<TData, TData, bool> equals)
        {
            // Stored as given; GetValue and AddValue call it with this filler, so it can read
            // Mesher while filling.
            GetTypedValue = fillFunction;
            TypedEquals = equals;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets parametric mesher set using <see cref="ChannelFiller{TData,V}.Begin"/> method.
        /// </summary>
        public IParametricMesher<V> Mesher { get { return _mesher; } }

        /// <summary>
        /// Gets typed function for filling channel data accessible using <see cref="ChannelFiller{TData,V}.GetTypedValue"/> property.
        /// </summary>
        public Func<ChannelFiller<TData, V>,
                    TData> GetTypedValue { get; private set; }

        /// <summary>
        /// Gets typed function for comparing two data objects accessible using <see cref="ChannelFiller{TData,V}.TypedEquals"/> property.
        /// </summary>
        public Func<TData, TData, bool> TypedEquals { get; private set; }

        #endregion

        #region IChannelFiller<V> implementation

        /// <summary>
        /// Sets filler for data filling. Must by called before any filling.
        /// </summary>
        /// <param name="mesher">Parametric mesher to be set. Available for this object until <see cref="ChannelFiller{TData,V}.End"/> method is called.</param>
        /// <param name="channel">Channel to be filled.</param>
        public virtual void Begin(IParametricMesher<V> mesher, IChannel<string> channel)
        {
            // Must run before GetValue or AddValue, which depend on the mesher and channel
            // captured here.
            _mesher = mesher;
            // A channel of another data type leaves this null, and AddValue then fails with a null
            // reference.
            _channel = channel as Channel<string, TData>;
        }

        /// <summary>
        /// Completes channel filling. All cached values must be cleared by calling this method.
        /// </summary>
        public virtual void End()
        {
            // Dropping both references releases the mesher and channel after filling; a later fill
            // without a new Begin sees null.
            _mesher = null;
            _channel = null;
        }

        /// <summary>
        /// Returns current data as object (generically)
        /// </summary>
        /// <returns>data</returns>
        public object GetValue()
        {
            // Computes a fresh value each call without storing it in the channel.
            return GetTypedValue(this);
        }

        /// <summary>
        /// Adds value to the channel.
        /// </summary>
        public void AddValue()
        {
            // Appends one element per call, so call it once per generated vertex or polygon to
            // keep channel data aligned.
            _channel.Data.Add(GetTypedValue(this));
        }

        /// <summary>
        /// Compares two objects - must be private members (Ie. objects using declaration.FillerInitialFunction)
        /// </summary>
        /// <param name="o1">First object to compare</param>
        /// <param name="o2">Second object to compare</param>
        /// <returns>true if first and second object represents same value.</returns>
        public bool Equals(object o1, object o2)
        {
            // Requires an exact runtime type match; a value of a derived type of TData, or a boxed
            // mismatch, compares unequal rather than being cast. A null argument throws here.
            if (o1.GetType() != typeof(TData) || o2.GetType() != typeof(TData))
            {
                return false;
            }
            return TypedEquals((TData)o1, (TData)o2);
        }

        #endregion
    }

    /// <summary>
    /// Basic fillers
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Position fillers.
        /// </summary>
        /// <typeparam name="V"><see cref="LorsaRa.Math.LinearAlgebra.IVector{V,S}"/> type</typeparam>
        public static V FillPosition<V>(this ChannelFiller<V, V> filler)
            where V : struct, IVector<V, double>
        {
            // Curve meshers are checked before surface meshers; a mesher implementing both is
            // treated as a curve.
            if (filler.Mesher is IParametricCurveMesher<V>)
            {
                var mesher = filler.Mesher as IParametricCurveMesher<V>;
                IParametricCurve<V> c = mesher.ParametricCurve;
                double t = mesher.T;
                return c.Position(true, t);
            }
            if (filler.Mesher is IParametricSurfaceMesher<V>)
            {
                var mesher = filler.Mesher as IParametricSurfaceMesher<V>;
                IParametricSurface<V> s = mesher.ParametricSurface;
                Vector2 uv = mesher.UV;
                return s.Position(true, uv);
            }

            // Only curve and surface meshers are supported; anything else, including a null
            // mesher, ends here.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Normal filler.
        /// </summary>
        public static Vector3 FillNormal(this ChannelFiller<Vector3, Vector3> filler)
        {
            // Normals exist only for surfaces; a curve mesher is not supported here.
            if (filler.Mesher is IParametricSurfaceMesher<Vector3>)
            {
                var mesher = filler.Mesher as IParametricSurfaceMesher<Vector3>;
                IParametricSurface<Vector3> s = mesher.ParametricSurface;
                Vector2 uv = mesher.UV;
                return s.Normal(true, uv);
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Texture coordinates filler.
        /// </summary>
        /// <typeparam name="V"><see cref="LorsaRa.Math.LinearAlgebra.IVector{V,S}"/> type</typeparam>
        public static Vector2 FillTextureCoordinate<V>(this ChannelFiller<Vector2, V> filler)
            where V : struct, IVector<V, double>
        {
            // Texture coordinates come from the surface UV; curves have none and throw.
            if (filler.Mesher is IParametricSurfaceMesher<V>)
            {
                var mesher = filler.Mesher as IParametricSurfaceMesher<V>;
                IParametricSurface<V> s = mesher.ParametricSurface;
                Vector2 uv = mesher.UV;
                return s.TextureCoordinate(uv);
            }

            throw new NotSupportedException();
        }
    }
}
