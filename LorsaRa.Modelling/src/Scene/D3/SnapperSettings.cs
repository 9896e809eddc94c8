/*
 * Extends the 3D snapper settings with a hit-test predicate over scene nodes, and supplies an
 * activator so deserialization creates this derived type.
 */
using System;

using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Scene.D3
{
	public class SnapperSettings : LorsaRa.Modelling.Scene.SnapperSettings<Vector3>
	{
		private Predicate<ISceneNode<Vector3>> _hitTestPredicate;
		public Predicate<ISceneNode<Vector3>> HitTestPredicate
		{
			get => _hitTestPredicate;
			// The inequality check tells the base setter whether the value actually changed.
			set => base.SetValue(nameof(HitTestPredicate), _hitTestPredicate != value, value, ref _hitTestPredicate);
		}

		public class Activator : SnapperSettings<Vector3>.Activator
		{
			public override object CreateObject(IDeserializationData data)
			{
				return new SnapperSettings();
			}
		}
	}
}
