/*
 * Sets up and tears down the Direct3D 9 rendering used by the project views, and registers which
 * viewers draw which scene content. Init creates the shared Direct3D and device containers, and
 * CreateRenderWindow2D/3D build a SharpDX control with a main and a macro scene viewer on top of
 * them. Each scene view mode gets the same static lists of node and geometry viewers; the 2D
 * geometry list and the 3D list are each built on the first call. OnDeviceInitialized retries a
 * failed device without multisampling and otherwise records the multisample modes the device
 * supports. Property changes listed in _propertyNames make viewers recreate their views.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Sharpdx;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Direct3D9;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views.D3;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers;
using WPFHelper = LorsaRa.Modelling.WPF.Helper;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D2;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D3;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using System.ComponentModel;
using LorsaRa.Common.Events;
using LorsaRa.Modelling;
using System.Windows;
using System.Drawing;
using LorsaRa.Products;
using LorsaRa.Data;
using LibHelper = LorsaRa.Modelling.WPF.Helper;
using SharpDX.Direct3D9;
using SharpDX;
using Vector2 = LorsaRa.Math.LinearAlgebra.Vector2;
using Vector3 = LorsaRa.Math.LinearAlgebra.Vector3;
using IGeometry = LorsaRa.Math.LinearAlgebra.Geometry.IGeometry;
using Ellipse = LorsaRa.Math.LinearAlgebra.Geometry.D2.Ellipse;
using TriangleMesh = LorsaRa.Math.LinearAlgebra.Geometry.D2.TriangleMesh;

namespace CalreLor.Core.Project
{
	public static class D3D9RenderingBackend
	{
		#region static 

		/// <summary>
		/// Property names whose change forces a full view recreate in
		/// OnSceneViewerUpdateRequestEvent rather than an in-place update.
		/// </summary>
		static HashSet<String> _propertyNames = new HashSet<string>();

		static D3D9RenderingBackend()
		{
			_propertyNames.Add("Geometry.Mode");
			_propertyNames.Add("Material.Fill");
			_propertyNames.Add("Layer.IsVisible");
			_propertyNames.Add("Layer");
			_propertyNames.Add("IsEnabledInStructure");
			_propertyNames.Add("IsVisibleInStructure");

			// The text viewer is kept in a public property as well as in the 2D node viewer list,
			// so callers reach the same instance that draws scene text.
			TextMeshNodeViewer = new TextMeshNodeViewer<Vector2>(0.01, false, "Calibri", 1.0);
            _sceneNodeViewers2D = new List<ISceneNodeViewer<Vector2>>();
            _sceneNodeViewers2D.Add(new LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.GeometryNodeViewer<Vector2>());
            _sceneNodeViewers2D.Add(TextMeshNodeViewer);
			_sceneNodeViewers2D.Add(new HatchGeometryNodeViewer());
		}

		public static SceneViewMode<Vector2> CreateViewMode()
		{
			// Surface material with no argument plus a 10-unit Arial text material anchored
			// right-top; CreateRenderWindow2D builds the same pair when the host supplies no view
			// mode.
			var result = new SceneViewMode(
				Helper.CreateSurfaceMaterial(null),
				Helper.CreateTextMaterial(10.0, 
				"Arial", RelativePositions.RightTop));
			InitViewers(result);

			return result;
		}
		public static SceneViewMode<Vector3> CreateViewMode3D()
		{
			var result = new SceneViewMode<Vector3>(Helper.CreateDefaultMaterial3D(),
				Helper.CreateDefaultTextMaterial3D());
			AddDefaultViewers(result);
			return result;
		}
		/// <summary>
		/// Node viewers are filled by the static constructor; the two geometry viewer lists stay
		/// null until InitViewers or AddDefaultViewers first runs.
		/// </summary>
		private static List<ISceneNodeViewer<Vector2>> _sceneNodeViewers2D;
		private static List<IGeometryViewer<Vector2>> _geometryViewers2D;
		private static List<IGeometryViewer<Vector3>> _geometryViewers3D;

		/// <summary>
		/// Both containers are null until Init and again after Clear; the 2D render window and the
		/// device retry read them.
		/// </summary>
		private static Direct3DContainer _direct3DContainer;
		private static DeviceContainer _deviceContainer;
		public static Direct3DContainer Direct3DContainer
		{
			get
			{
				return _direct3DContainer;
			}
		}
		public static DeviceContainer DeviceContainer
		{
			get
			{
				return _deviceContainer;
			}
		}

		public class OverHeatingViewer : LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.GeometryNodeViewer<Vector2>
		{
			/// <summary>
			/// Only non-cabinet products get an overheating overlay. A product with power loss 0
			/// that is not overheated is skipped; one with power loss 5, or one flagged overheated,
			/// is accepted.
			/// </summary>
			public override bool IsCompatible(ISceneNode<Vector2> sceneNode)
			{
				var refProd = sceneNode.Tag as Product;
                if (refProd == null || Core.Helper.IsCabinet(refProd)) return false;
				if (refProd.Value<double>(Core.Helper.PowerLossProperty) == 0.0 && !refProd.Value<bool>(Core.Helper.IsOverheatedProperty))
					return false;

				return true;
			}
			public override ISceneNodeView<Vector2> CreateView(ISceneNode<Vector2> node, ISceneViewer<Vector2> sceneViewer)
			{
                var refProd = node.Tag as Product;
                // Returning null leaves the node without an overheating view when it has no
                // product or no geometry to bound.
                var boundingBox = Core.Helper.GetBoundingBoxOfGeometryNodes(node, false, true);
                if (refProd == null || boundingBox == null) return null;

                var material = Helper.CreateOverheatedMaterial(refProd.Value<bool>(Core.Helper.IsOverheatedProperty));
                
                // The overlay is a rectangle the size of the bounding box: half-size (3, 2) gives
                // a 6 by 4 rectangle. Its position is mapped back through the node's inverse
                // transformation so that it lands in the node's local frame.
                var geo = new LorsaRa.Math.LinearAlgebra.Geometry.D2.Rectangle(new LorsaRa.Math.LinearAlgebra.Size2(2 * boundingBox.HalfSize.X1, 2 * boundingBox.HalfSize.X2));
                var pos = boundingBox.Position;
                node.InverseTransformation?.TransformPoint(ref pos);
                geo.Transform(MatrixD2.Translation(pos));

                return new View(node, geo, material, this, sceneViewer, refProd);
			}

			/// <summary>
			/// Keeps its material in step with the product's overheated flag while the view lives.
			/// </summary>
			public class View : GeometryNodeView<Vector2>
			{
                private Product _product;

                #region constructors 
                public View(ISceneNode<Vector2> sceneNode, IGeometry<Vector2> geometry,
                    IMaterial<Vector2> material,
                    ISceneNodeViewer<Vector2> sceneNodeViewer,
                    ISceneViewer<Vector2> sceneViewer,
                    Product product)
                    : base(sceneNode, geometry, material, sceneNodeViewer, sceneViewer)
				{
					// The subscription holds this view from the product, so Dispose must run to
					// detach it.
					product.PropertyChanged += OnProductPropertyChanged;
					this._product = product;
                }
                #endregion

                public override void Dispose()
				{
					base.Dispose();

					if (this._product != null)
					{
						// Unsubscribing and clearing the field makes a second Dispose do nothing
						// here.
						this._product.PropertyChanged -= OnProductPropertyChanged;
						this._product = null;
					}
				}
				private void OnProductPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
				{
					var propertyName = LorsaRa.Common.Events.Helper.SinglePropertyName(e);
					if (propertyName == Core.Helper.IsOverheatedProperty.Name)
					{
                            // Only the overheated flag changes the colour; power loss changes
                            // leave the material as it is.
                            base.Material = Helper.CreateOverheatedMaterial(this._product.Value<bool>(Core.Helper.IsOverheatedProperty));
                    }
				}
			}
		}
		#endregion

		public static TextMeshNodeViewer<Vector2> TextMeshNodeViewer { get; }

		public static void Init()
		{
			// The multisample mode comes from the settings, which OnDeviceInitialized sets to no
			// multisampling after a failed multisampled device.
			var multisampleMode = ApplicationSettings.Instance.GetValue<MultisampleMode>(CalreLor.Core.Helper.AntialiasingProperty);

            _direct3DContainer = new Direct3DContainer(false);
            _deviceContainer = new DeviceContainer(false, true, multisampleMode);
            // The handler removes itself after the first result, so it runs once per device
            // initialization, or twice if a retry runs.
            _deviceContainer.DeviceInitialized += OnDeviceInitialized;
        }

		public static void Clear()
		{
			if (_deviceContainer != null)
			{
				// The device container is released before the Direct3D container, the reverse of
				// the order Init creates them in.
				_deviceContainer.Dispose();
				_deviceContainer = null;
			}
			if (_direct3DContainer != null)
			{
				_direct3DContainer.Dispose();
				_direct3DContainer = null;
			}
		}

		public static RenderWindow<Vector2> CreateRenderWindow2D(ISceneViewerHost<Vector2> sceneViewerHost)
		{
			// Uses the shared containers, so Init must have run first.
			var sharpDXControl = new SharpDXControl(Direct3DContainer, DeviceContainer);
			sharpDXControl.BackgroundColor = Colors.Black;

			// A scene editor host brings its own view mode; any other host gets a new default one.
			// In both cases InitViewers installs the shared viewer lists.
			var viewMode = (sceneViewerHost as ProjectViewViewModel.SceneEditor)?.SceneViewMode;
			if (viewMode == null)
				viewMode = new SceneViewMode(
					Helper.CreateSurfaceMaterial(null),
					Helper.CreateTextMaterial(10.0,
					"Arial", RelativePositions.RightTop));
			InitViewers(viewMode);

			var sceneViewer = new LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D2.SceneViewer(viewMode) { Padding = new Vector2(Helper.ScenePadding, Helper.ScenePadding) };
			var macroViewer = new LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D2.SceneViewer(viewMode) { Padding = new Vector2(Helper.ScenePadding, Helper.ScenePadding) };

            sceneViewer.Camera = new LorsaRa.Modelling.Scene.Nodes.D2.CameraNode(0.5);
            macroViewer.Camera = new LorsaRa.Modelling.Scene.Nodes.D2.CameraNode(0.5);

			// Both viewers share one handler, so the same property changes trigger recreation in
			// the main view and the macro view.
			sceneViewer.UpdateRequestEvent += OnSceneViewerUpdateRequestEvent;
			macroViewer.UpdateRequestEvent += OnSceneViewerUpdateRequestEvent;
			return new RenderWindow<Vector2>(sharpDXControl, sceneViewer, macroViewer);
		}
		public static RenderWindow<Vector3> CreateRenderWindow3D(ISceneViewerHost<Vector3> sceneViewerControl)
		{
			var antialiasing = MultisampleMode.NoMultisampling;
			// Picks the last entry of the supported list, which OnDeviceInitialized fills from a
			// successful device; with an empty list the window renders without multisampling.
			if (AppInitialization<CalreLorInitialization>.Instance.SupportedMultiSampleTypes.Count > 0)
				antialiasing = AppInitialization<CalreLorInitialization>.Instance.SupportedMultiSampleTypes[AppInitialization<CalreLorInitialization>.Instance.SupportedMultiSampleTypes.Count - 1];

            // Each 3D window gets its own device container, held only by the returned control and
            // not by the static fields.
            var deviceContainer3D = new DeviceContainer(true, true, antialiasing);
            deviceContainer3D.DeviceInitialized += OnDeviceInitialized;
			var sharpDXControl = new SharpDXControl(Direct3DContainer, deviceContainer3D);
			sharpDXControl.BackgroundColor = Colors.Black;

			var viewMode = CreateViewMode3D();
			var mainViewer = new LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D3.SceneViewer(viewMode);

			var viewMode2D = CreateViewMode();
			var macroViewer = new LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D2.SceneViewer(viewMode2D);
            macroViewer.Camera = new LorsaRa.Modelling.Scene.Nodes.D2.CameraNode(0.5);

			return new RenderWindow<Vector3>(sharpDXControl, mainViewer, macroViewer);
		}

		public static void InitViewers(ISceneViewMode<Vector2> viewMode)
		{
			// Built on the first call and reused after; each view mode receives copies of the list
			// as arrays, while the viewer instances are shared.
			if (_geometryViewers2D == null)
			{
				_geometryViewers2D = new List<IGeometryViewer<Vector2>>();
				var colorWithtoutLightingsPath = LorsaRa.Modelling.Sharpdx.Direct3D9.Helper.GetShaderPath(@"D3D9\Color_NoLighting");
				var textureWithoutLightingsPath = LorsaRa.Modelling.Sharpdx.Direct3D9.Helper.GetShaderPath(@"D3D9\Texture_NoLighting");
				var colorSimpleLinePath = LorsaRa.Modelling.Sharpdx.Direct3D9.Helper.GetShaderPath(@"D3D9\ColorSimpleLine2D");
				var colorLinePath = LorsaRa.Modelling.Sharpdx.Direct3D9.Helper.GetShaderPath(@"D3D9\ColorLine2D");
				var pointPath = LorsaRa.Modelling.Sharpdx.Direct3D9.Helper.GetShaderPath(@"D3D9\PointSprite");

				// The integer passed to each viewer is its sort order: filled text 0, opaque
				// surfaces 1, transparent surfaces 10, image textures 2, wires 100 to 105, point
				// ellipses 200, manipulation sprites 250.
				_geometryViewers2D.Add(new TextMeshFilledGeometryViewer<Vector2>(colorWithtoutLightingsPath, 0, false));

				_geometryViewers2D.Add(new LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D2.ColorWithoutLightingGeometryViewer(colorWithtoutLightingsPath, 1, false,
					new LorsaRa.Modelling.Scene.Viewers.VertexDeclaration(LorsaRa.Modelling.Sharpdx.Helper.PositionsElement2D)));
				_geometryViewers2D.Add(new LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D2.ColorWithoutLightingGeometryViewer(colorWithtoutLightingsPath, 10, true,
					new LorsaRa.Modelling.Scene.Viewers.VertexDeclaration(LorsaRa.Modelling.Sharpdx.Helper.PositionsElement2D)));

				// Elements lines
				_geometryViewers2D.Add(new LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D2.WireGeometryViewer(colorLinePath, 105, false)
				{
					IsSuitable = sceneNodeView =>
					{
						// Thick wires go to the full line shader at 105.
						return LorsaRa.Modelling.Sharpdx.Direct3D9.Helper.IsThickWire(sceneNodeView, out _);
					}
				});
				_geometryViewers2D.Add(new ThinWireWithDashGeometryViewer(colorSimpleLinePath, 101, false)
				{
					IsSuitable = sceneNodeView =>
					{
						// The thin flag from IsThickWire splits the non-thick wires: thin ones go
						// to the dashed viewer at 101, the rest to the plain viewer at 100, so
						// each wire view matches exactly one of the three.
						return (!LorsaRa.Modelling.Sharpdx.Direct3D9.Helper.IsThickWire(sceneNodeView as GeometryNodeView<Vector2>, out bool thin))
							&& thin;
					}
				});
				_geometryViewers2D.Add(new LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D2.ThinWireWithoutDashGeometryViewer(colorSimpleLinePath, 100, false)
				{
					IsSuitable = sceneNodeView =>
					{
						return (!LorsaRa.Modelling.Sharpdx.Direct3D9.Helper.IsThickWire(sceneNodeView as GeometryNodeView<Vector2>, out bool thin))
							&& !thin;
					}
				});

				_geometryViewers2D.Add(new ImageSourceGeometryViewer(textureWithoutLightingsPath, 2, false));

				_geometryViewers2D.Add(new EllipsePointViewer(colorWithtoutLightingsPath, 200, false));

				_geometryViewers2D.Add(new PointSpriteGeometryViewer<Vector2>(pointPath, 250, false)
				{
					IsSuitable = nodeView =>
					{
                        // Point sprites are drawn only for factory manipulation nodes.
                        return nodeView.SceneNode.IsFactoryManipulationNode();
					}
				});
			}

			viewMode.SetViewers(_sceneNodeViewers2D.ToArray(), _geometryViewers2D.ToArray());
		}
		/// <summary>
		/// The 3D counterpart of InitViewers: lit surfaces (opaque 1, transparent 10) and thin wires (100), the
		/// list built once and shared.
		/// </summary>
		public static void AddDefaultViewers(ISceneViewMode<Vector3> viewMode)
		{
			if (_geometryViewers3D == null)
			{
				_geometryViewers3D = new List<IGeometryViewer<Vector3>>();
				var colorWithLightingsPath = LorsaRa.Modelling.Sharpdx.Direct3D9.Helper.GetShaderPath(@"D3D9\Color_Lighting");
				var colorSimpleLinePath = LorsaRa.Modelling.Sharpdx.Direct3D9.Helper.GetShaderPath(@"D3D9\ColorSimpleLine");
				_geometryViewers3D.Add(new ColorWithLightingGeometryViewer(colorWithLightingsPath, 1, false));
				_geometryViewers3D.Add(new ColorWithLightingGeometryViewer(colorWithLightingsPath, 10, true));
				_geometryViewers3D.Add(new LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D3.ThinWireWithoutDashGeometryViewer(colorSimpleLinePath, 100, false));
			}

			// A fresh geometry node viewer is created on every call, while the geometry viewers
			// come from the shared list.
			viewMode.SetViewers(new ISceneNodeViewer<Vector3>[] { new LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.GeometryNodeViewer<Vector3>() }, _geometryViewers3D.ToArray());
		}

		/// <summary>
		/// Draws each point as one small filled ellipse of fixed size, coloured with the point
		/// material's fill.
		/// </summary>
		public class EllipsePointViewer : LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D2.ColorWithoutLightingGeometryViewer
		{
			public EllipsePointViewer(string effectPath, int sortOrder, bool useWithTransparency)
				: base(effectPath, sortOrder, useWithTransparency)
			{
				// The ellipse and its mesh are built once per viewer and reused for every point it
				// draws.
				_ellipse = new Ellipse(0.002, GeometryWithBorderModes.All);
				_triangleMesh = LorsaRa.Math.LinearAlgebra.Geometry.D2.Helper.ToTriangles(_ellipse, Helper.MeshParameters2D);
				_ellipse.Mesh(_triangleMesh, Helper.MeshParameters2D);
			}

			public override bool IsCompatible(ISceneNodeView<Vector2> sceneNodeView)
			{
				var polyLineView = sceneNodeView as LorsaRa.Modelling.Scene.Views.GeometryNodeView<LorsaRa.Modelling.Sharpdx.Direct3D9.Views.Mesh<Vector2>, Vector2>;
				// A geometry node view of a mesh whose node has a parent is needed; any other view
				// is rejected before the material is checked.
				if (polyLineView != null && polyLineView.SceneNode.Parent != null)
				{
					var geometry = polyLineView.Geometry;
					var material = polyLineView.ActualMaterial;
					return IsCompatible(geometry, material);
				}
				return false;
			}
			protected override void GetGeometryAndMaterial(ISceneNodeView<Vector2> view, out IGeometry geometry, out IMaterial<Vector2> material, out IMeshParameters<Vector2> meshParameters)
			{
				geometry = _ellipse;
				// Material is null unless the node's own material and its actual material for this
				// view are both point materials.
				var pointMaterial = (view.SceneNode as LorsaRa.Modelling.Scene.Nodes.IGeometryNode<Vector2>)?.Material as LorsaRa.Modelling.Scene.Materials.PointMaterial<Vector2>;
				if (pointMaterial != null)
				{
					pointMaterial = LorsaRa.Modelling.Scene.Materials.Helper.GetActualMaterial(view, pointMaterial) as PointMaterial<Vector2>;
					if (pointMaterial != null)
					{
						// The point is converted to a filled surface using the point's fill colour
						// and the 2D mesh parameters.
						material = new LorsaRa.Modelling.Scene.Materials.SurfaceMaterial<Vector2>(
							LorsaRa.Modelling.Materials.SurfaceModes.Filled, pointMaterial.Fill, Helper.MeshParameters2D, null);
					}
					else material = null;
				}
				else material = null;

				// Mesh parameters follow the material, so both are null together.
				if (material != null)
					meshParameters = LorsaRa.Modelling.Scene.Materials.Helper.MeshParameters(material);
				else meshParameters = null;
			}
			protected override bool IsCompatible(IGeometry<Vector2> geometry, IMaterial<Vector2> material)
			{
				// geometry is ignored
				return material is PointMaterial<Vector2>;
			}

			private Ellipse _ellipse;
			private TriangleMesh _triangleMesh;
		}

		public static void OnSceneViewerUpdateRequestEvent(object sender, LorsaRa.Modelling.Scene.Viewers.SceneViewer<Vector2>.UpdateRequestEventArgs e)
		{
			// A name in the set recreates the view for any sender: "Material.Fill" always does,
			// whereas "Material" does so only when a geometry node sends it.
			if (_propertyNames.Contains(e.Args.PropertyName))
			{
				e.RequestRecreate();
				return;
			}
			if(e.Args.PropertyName == "Material" && 
				e.Sender is LorsaRa.Modelling.Scene.Nodes.IGeometryNode<Vector2>)
			{
                e.RequestRecreate();
            }
        }

        private static void OnDeviceInitialized(object sender, EventArgs e)
		{
			var deviceContainer = sender as DeviceContainer;
			// A null device after initialization means creation failed; a retry is worth trying
			// only if multisampling was requested.
			if (deviceContainer.Device == null) // perhaps CreateDevice failed using multisampling
			{
				if (deviceContainer.PresentParameters.MultiSampleType > 0 ||
					deviceContainer.PresentParameters.MultiSampleQuality > 0) // retry device initialization without multisampling
				{
					// The retry runs without multisampling, and the setting is stored so that the
					// next Init starts without it as well.
					deviceContainer.SetMultisampleMode(MultisampleMode.NoMultisampling);
					deviceContainer.Initialize(_direct3DContainer);
					deviceContainer.DeviceInitialized -= OnDeviceInitialized;
					ApplicationSettings.Instance.SetValue(CalreLor.Core.Helper.AntialiasingProperty, MultisampleMode.NoMultisampling);
				}
				else // all initialization attempts failed, too bad
					deviceContainer.DeviceInitialized -= OnDeviceInitialized;
			}
			else // success!
			{
				deviceContainer.DeviceInitialized -= OnDeviceInitialized;
				deviceContainer.UpdateUsableMultiSampleModes(_direct3DContainer);
				AppInitialization<CalreLorInitialization>.Instance.SupportedMultiSampleTypes.Clear();
				// The supported list is replaced, not appended, so it reflects only the latest
				// successful device.
				foreach (var mode in _deviceContainer.SupportedMultisampleModes)
					AppInitialization<CalreLorInitialization>.Instance.SupportedMultiSampleTypes.Add(mode);
			}
		}

		/// <summary>
		/// Holds the viewport saved by SetTmpViewport between its two calls.
		/// </summary>
		private static SharpDX.Mathematics.Interop.RawViewport _tmpViewport;

		#region events 

		private static void OnWireViewerRendering(Effect effect, LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.SceneViewer<Vector3> sceneViewer, bool setData)
		{
			var control = sceneViewer.RenderWindowHost as SharpDXControl;
			// A small constant depth bias applied before wire drawing and undone after it.
			SetTmpViewport(control.Device, setData, 3.05176e-06f, ref _tmpViewport);
		}

		private static void SetTmpViewport(SharpDX.Direct3D9.Device device, bool setData, float bias, ref SharpDX.Mathematics.Interop.RawViewport tmpViewPort)
		{
			// A call with setData true saves the viewport and shifts both depth bounds down by the
			// bias, so a range of 0 to 1 becomes -bias to 1 - bias. A call with false restores the
			// saved viewport, so calls must alternate true then false on the same device.
			if (setData)
			{
				tmpViewPort = device.Viewport;
				var MinDepth = tmpViewPort.MinDepth - bias;
				var MaxDepth = tmpViewPort.MaxDepth - bias;
				device.Viewport = new SharpDX.Mathematics.Interop.RawViewport
				{
					X = tmpViewPort.X,
					Y = tmpViewPort.Y,
					Width = tmpViewPort.Width,
					Height = tmpViewPort.Height,
					MinDepth = MinDepth,
					MaxDepth = MaxDepth,
				};
			}
			else
				device.Viewport = tmpViewPort;
		}
		#endregion
	}
}
