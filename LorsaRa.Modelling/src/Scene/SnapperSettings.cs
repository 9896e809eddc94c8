/*
 * Holds the switches that decide where snapping may look, the working plane and the scene nodes,
 * plus whether scene nodes are hit-tested and a set of nodes to ignore. Changes raise property
 * notifications. Only the two snap switches are offered as property definitions. All three flags
 * are serialized by name and read back by the nested Activator, whose CreateObject derived types
 * supply.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using System;
using System.Collections.Generic;

namespace LorsaRa.Modelling.Scene
{
	public abstract class SnapperSettings<V> : Common.Events.NotifyPropertyChange, IHaveAvailableProperties, ISerializable
								where V : struct, IVector<V, Double>
	{
		/// <summary>
		/// Static definitions, one set per closed generic type, returned by AvailableProperties.
		/// HitTestSceneNodes has no definition, so it is not listed there.
		/// </summary>
		public static readonly IProperty SnapToSceneNodesProperty = Common.PropertyDefinitions.Helper.PropertyOf<SnapperSettings<V>>("SnapToSceneNodes", true, false, new ResourceValue<String>("SnapToSceneNodes"));
		public static readonly IProperty SnapToWorkingPlaneProperty = Common.PropertyDefinitions.Helper.PropertyOf<SnapperSettings<V>>("SnapToWorkingPlane", true, false, new ResourceValue<String>("SnapToWorkingPlane"));

		#region Fields
		private Boolean _snapToWorkingPlane;
		private Boolean _snapToSceneNodes;
		private Boolean _hitTestSceneNodes;
		/// <summary>
		/// Created once and exposed without a setter, so callers change its contents directly.
		/// Those changes raise no notification and are not serialized.
		/// </summary>
		private HashSet<ISceneNode<V>> _ignoredNodes = new HashSet<ISceneNode<V>>();
		#endregion

		#region Properties
		/// <summary>
		/// All three flags start true, and deserialization overwrites them.
		/// </summary>
		public SnapperSettings()
		{
			_snapToWorkingPlane = true;
			_snapToSceneNodes = true;
			_hitTestSceneNodes = true;
		}

		public Boolean SnapToWorkingPlane
		{
			get { return _snapToWorkingPlane; }
			set { SetValue("SnapToWorkingPlane", value != _snapToWorkingPlane, value, ref _snapToWorkingPlane); }
		}

		public Boolean SnapToSceneNodes
		{
			get { return _snapToSceneNodes; }
			set { SetValue("SnapToSceneNodes", value != _snapToSceneNodes, value, ref _snapToSceneNodes); }
		}

		public Boolean HitTestSceneNodes
		{
			get { return _hitTestSceneNodes; }
			set { SetValue("HitTestSceneNodes", value != _hitTestSceneNodes, value, ref _hitTestSceneNodes); }
		}

		public HashSet<ISceneNode<V>> IgnoredNodes
		{
			get { return _ignoredNodes; }
		}

		public IEnumerable<IProperty> AvailableProperties
		{
			get
			{
				yield return SnapToWorkingPlaneProperty;
				yield return SnapToSceneNodesProperty;
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Writes the three flags under the keys that FillProperties reads, so overrides should
		/// keep these entries.
		/// </summary>
		public virtual void Serialize(ISerializationData data)
		{
			data.AddValueType(_snapToWorkingPlane, "SnapToWorkingPlane");
			data.AddValueType(_snapToSceneNodes, "SnapToSceneNodes");
			data.AddValueType(_hitTestSceneNodes, "HitTestSceneNodes");
		}
		#endregion

		#region Activator
		public abstract class Activator : IObjectActivator
		{
			public abstract Object CreateObject(IDeserializationData data);

			public Boolean CanFillProperties { get { return true; } }

			/// <summary>
			/// Writes the fields directly, bypassing SetValue, so filling raises no change
			/// notifications. An item that is not a SnapperSettings&lt;V&gt; makes the as-cast
			/// yield null and throws.
			/// </summary>
			public void FillProperties(IDeserializationData data, Object item)
			{
				(item as SnapperSettings<V>)._snapToWorkingPlane = (Boolean)data.GetPropertyValue("SnapToWorkingPlane");
				(item as SnapperSettings<V>)._snapToSceneNodes = (Boolean)data.GetPropertyValue("SnapToSceneNodes");
				(item as SnapperSettings<V>)._hitTestSceneNodes = (Boolean)data.GetPropertyValue("HitTestSceneNodes");
			}
		}
		#endregion

	}
}
