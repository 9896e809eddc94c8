/*
 * Edits the line and fill styling of a selection of 2D geometry nodes and writes each edit back to
 * their materials as an undoable step. When the selection changes, OnModelChanged reads the first
 * node's curve material, or the wire of its surface material, into thickness, wire colour and dash
 * style. It reads the fill settings from the first node whose geometry supports a border mode.
 * While that load runs, _skipPropertyChange is true, so the setters it calls do not write back to
 * the nodes. Later user edits reach DoOnPropertyChanged or the thickness handler. Each opens a
 * transaction on the action stack and calls SetMaterialProperties, which gives every node a cloned
 * material carrying the current values.
 */
namespace CalreLor.Core
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using LorsaRa.Common;
	using LorsaRa.Common.Actions;
	using LorsaRa.Common.Collections;
	using LorsaRa.Common.Colors;
	using LorsaRa.Common.MVVM;
	using LorsaRa.Math.LinearAlgebra;

	using LorsaRa.Math.LinearAlgebra.Geometry;
	using LorsaRa.Modelling;
	using LorsaRa.Modelling.Materials;
	using LorsaRa.Modelling.Scene.Materials;
	using LorsaRa.Modelling.Scene.Nodes;
	using LorsaRa.Products;
	using LorsaRa.UI.WPF;

	public class CurveMaterialViewModel : SimpleViewModelBase<IGeometryNode<Vector2>[]>
	{
		#region Fields

		/// <summary>
		/// Colour used for the wire when the first selected node has neither a curve material nor a
		/// surface material with a wire; it starts as white.
		/// </summary>
		IColor             _defaultColor;
		/// <summary>
		/// True while the view is being filled from the model, so DoOnPropertyChanged and the
		/// thickness handler return before touching any node materials.
		/// </summary>
		Boolean            _skipPropertyChange;

		FillMode     _fillMode;
		Boolean      _showFillMode;

		HatchPattern  _hatchPattern;
		Boolean       _showHatchPattern;

		Boolean       _showFillColor;
		/// <summary>
		/// Every material edit is grouped into a named transaction on this stack; Clear sets it to
		/// null.
		/// </summary>
		ActionStack   _actionStack;
		CurveDashStyle[]   _curveDashStyles;
		IColor             _wireColor;
		IColor             _fillColor;

		CurveDashStyle     _dashStyle;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="CurveMaterialViewModel"/> class.
		/// </summary>
		/// <param name="actionStack">The application's action stack.</param>
		public CurveMaterialViewModel(ActionStack actionStack)
		{
			ValidationHelper.ValidateNonNullArgument(actionStack, "actionStack");

			_actionStack = actionStack;

			// The order matters: OnModelChanged falls back to index 0, Solid, when the first node
			// has no curve material to read a style from.
			this.CurveDashStyles = new[]
				{
					LorsaRa.Modelling.Materials.CurveDashStyles.Solid,
					LorsaRa.Modelling.Materials.CurveDashStyles.Dash,
					LorsaRa.Modelling.Materials.CurveDashStyles.DashDot,
					LorsaRa.Modelling.Materials.CurveDashStyles.DashDotDot

				};


			// The up-down view-model holds the thickness in its Model property; the handler
			// subscribed below turns each new value into a recorded material edit.
			this.ThicknessViewModel = new UpDownDoubleViewModel();
			this.ThicknessViewModel.Step = 0.5;
			this.ThicknessViewModel.PropertyChanged +=
				this.OnThicknessViewModelPropertyChanged;

			this._defaultColor = Colors.White;
		}

		/// <summary>
		/// Gets or sets the available curve dash styles
		/// </summary>
		public CurveDashStyle[] CurveDashStyles
		{
			get { return (this._curveDashStyles); }
			set
			{
				// Every settable property here follows the same pattern: SetValue takes the name,
				// whether the value differs, the new value and the backing field.
				// DoOnPropertyChanged in this class then reacts by name for the properties that
				// change materials.
				this.SetValue("CurveDashStyles",
					this._curveDashStyles != value,
					value, ref this._curveDashStyles,
					refreshCommandStatus: true);
			}
		}

		/// <summary>
		/// Gets or sets the selected curve dash style
		/// </summary>
		public CurveDashStyle DashStyle
		{
			get { return (this._dashStyle); }
			set
			{
				this.SetValue("DashStyle",
					this._dashStyle != value,
					value, ref this._dashStyle,
					refreshCommandStatus: true);
			}
		}

		/// <summary>
		/// Gets the view-model for the wire thickness.
		/// </summary>
		public UpDownDoubleViewModel ThicknessViewModel { get; private set; }

		/// <summary>
		/// Gets or sets the wire's color.
		/// </summary>
		public IColor WireColor
		{
			get { return (this._wireColor); }
			set
			{
				this.SetValue("WireColor",
					this._wireColor != value,
					value, ref this._wireColor,
					refreshCommandStatus: true);
			}
		}

		/// <summary>
		/// Gets or sets the fill's color
		/// </summary>
		public IColor FillColor
		{
			get { return (this._fillColor); }
			set
			{
				this.SetValue("FillColor",
					this._fillColor != value,
					value, ref this._fillColor,
					refreshCommandStatus: true);
			}
		}

		/// <summary>
		/// Gets or sets the shape's fill mode
		/// </summary>
		public FillMode FillMode
		{
			get { return (this._fillMode); }
			set
			{
				this.SetValue("FillMode",
					this._fillMode != value,
					value, ref this._fillMode,
					refreshCommandStatus: true);
			}
		}

		/// <summary>
		/// Gets the available fill modes.
		/// </summary>
		public IEnumerable<FillMode> AllFillModes
		{
			get
			{
				// Built from the enum on each read, so it lists FillMode values in their declared
				// order; DoOnPropertyChanged handles Border, Fill and Hatch.
				return (Enum.GetValues(typeof(FillMode)).OfType<FillMode>());
			}
		}

		/// <summary>
		/// Gets or sets the shape's hatch pattern
		/// </summary>
		public HatchPattern HatchPattern
		{
			get { return (this._hatchPattern); }
			set
			{
				this.SetValue("HatchPattern",
					this._hatchPattern != value,
					value, ref this._hatchPattern,
					refreshCommandStatus: true);
			}
		}

		/// <summary>
		/// Gets the available hatch pattern
		/// </summary>
		public IEnumerable<HatchPattern> AllHatchPatterns
		{
			get
			{
				return (Enum.GetValues(typeof(HatchPattern)).OfType<HatchPattern>());
			}
		}

		/// <summary>
		/// Gets or sets whether to show FillMode
		/// </summary>
		public Boolean ShowFillMode
		{
			get { return (this._showFillMode); }
			set
			{
				this.SetValue("ShowFillMode",
					this._showFillMode != value,
					value, ref this._showFillMode,
					refreshCommandStatus: true);
			}
		}

		/// <summary>
		/// Gets or sets whether to show HatchPattern
		/// </summary>
		public Boolean ShowHatchPattern
		{
			get { return (this._showHatchPattern); }
			set
			{
				this.SetValue("ShowHatchPattern",
					this._showHatchPattern != value,
					value, ref this._showHatchPattern,
					refreshCommandStatus: true);
			}
		}

		/// <summary>
		/// Gets or sets whether to show FillColor
		/// </summary>
		public Boolean ShowFillColor
		{
			get { return (this._showFillColor); }
			set
			{
				this.SetValue("ShowFillColor",
					this._showFillColor != value,
					value, ref this._showFillColor,
					refreshCommandStatus: true);
			}
		}

		/// <summary>
		/// Gets or sets the default color.
		/// </summary>
		public IColor DefaultColor
		{
			get { return (this._defaultColor); }
			set
			{
				this.SetValue("DefaultColor",
					this._defaultColor != value,
					value, ref this._defaultColor,
					refreshCommandStatus: true);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Detaches the thickness handler before dropping the thickness view-model and the action
		/// stack. After this the instance has no ThicknessViewModel and cannot record edits.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			this.ThicknessViewModel.Clear();
			this.ThicknessViewModel.PropertyChanged -=
			  this.OnThicknessViewModelPropertyChanged;
			this.ThicknessViewModel = null;

			this.Model = null;
			this._actionStack = null;
		}

		/// <summary>
		/// Sets the dialog from the specified surface material.
		/// </summary>
		/// <param name="surfaceMaterial">The surface material.</param>
		public void SetFromSurfaceMaterial(SurfaceMaterial<Vector2> surfaceMaterial)
		{
			// Raised so the property setters below only update the view and do not rewrite the
			// selected nodes' materials.
			this._skipPropertyChange = true;
			// With no surface material, all fill controls are hidden and the current fill values
			// are left as they were.
			if (surfaceMaterial == null)
			{
				ShowFillMode = false;
				this.ShowFillColor = false;
				this.ShowHatchPattern = false;
			}
			else
			{
				ShowFillMode = true;
				// A filled surface is shown as Fill or Hatch depending on the brush type. A brush
				// of any other type leaves FillMode and the show flags unchanged.
				if (LorsaRa.Modelling.Materials.Helper.IsFilled(surfaceMaterial.Mode))
				{
					if (surfaceMaterial.Fill is ColorBrush)
					{
						this.ShowFillColor = true;
						this.ShowHatchPattern = false;
						this.FillColor = ((ColorBrush)surfaceMaterial.Fill).Color;
						this.FillMode = FillMode.Fill;
					}
					else if (surfaceMaterial.Fill is HatchBrush)
					{
						this.ShowFillColor = false;
						this.ShowHatchPattern = true;
						this.FillMode = FillMode.Hatch;
						this.HatchPattern = ((HatchBrush)surfaceMaterial.Fill).HatchPattern;
					}
				}
				else
				{
					// A surface that is not filled is shown as border-only, with no colour or
					// hatch control.
					this.ShowFillColor = false;
					this.ShowHatchPattern = false;
					this.FillMode = FillMode.Border;
				}
			}
			this._skipPropertyChange = false;
		}

		protected override void InitCommands()
		{
		}

		/// <summary>
		/// Loads the view from a new selection. Wire settings come only from element 0; fill
		/// settings come from the first node whose geometry supports a border mode. A null or empty
		/// selection changes nothing, so the view keeps its previous values.
		/// </summary>
		protected override void OnModelChanged(IGeometryNode<Vector2>[] newValue,
			   IGeometryNode<Vector2>[] oldValue)
		{
			base.OnModelChanged(newValue, oldValue);
			if (newValue.IsNullOrEmpty() == false)
			{
				this._skipPropertyChange = true;
				var drawingNode = newValue[0];
				// Prefers a plain curve material and otherwise takes the wire of a surface
				// material; any other material type leaves this null.
				var curveMaterial = (drawingNode.Material as CurveMaterial<Vector2>)
					?? (drawingNode.Material as SurfaceMaterial<Vector2>)?.Wire;
				if (curveMaterial != null)
				{
					this.ThicknessViewModel.Model = curveMaterial.Thickness;
					this.WireColor = (curveMaterial.Fill as ColorBrush).Color;
					this.DashStyle = curveMaterial.Style;
				}
				else
				{
					// Fallbacks when the first node has no wire to read: thickness 1, DefaultColor
					// and the first dash style (Solid).
					this.ThicknessViewModel.Model = 1;
					this.WireColor = this.DefaultColor;
					this.DashStyle= this.CurveDashStyles[0];
				}
				var surfaceMaterial = (SurfaceMaterial<Vector2>)null;
				var supportsFill = false;
				// Stops at the first geometry with a border mode. If that node's material is not a
				// surface material, surfaceMaterial stays null and the fill shows as Border even
				// though ShowFillMode is true.
				foreach (var geometryNode in newValue)
				{
					var supportsMode = geometryNode.Geometry as IGeometryWithBorderMode;
					if (supportsMode != null)
					{
						surfaceMaterial = geometryNode.Material as SurfaceMaterial<Vector2>;
						supportsFill = true;
						break;
					}
				}

				this.ShowFillMode = supportsFill;
				
				if (surfaceMaterial != null)
					SetFromSurfaceMaterial(surfaceMaterial);
				else
				{
					this.ShowFillColor = false;
					this.ShowHatchPattern = false;
					this.FillMode = FillMode.Border;
				}
				this._skipPropertyChange = false;
			}
		}

		/// <summary>
		/// Turns a user edit into a material change. Only WireColor, FillColor, DashStyle,
		/// HatchPattern and FillMode are acted on, and nothing happens while loading or with no
		/// selection. Each case opens a transaction named from a resource string, so the edit is
		/// recorded as one undoable step.
		/// </summary>
		protected override void DoOnPropertyChanged(String propertyName,
			 Object newValue = null, Object oldValue = null)
		{
			base.DoOnPropertyChanged(propertyName, newValue, oldValue);

			if (this._skipPropertyChange || this.Model == null)
				return;

			if(propertyName == "WireColor" || propertyName == "FillColor")
			{
				using (var record = _actionStack
					.BeginTransaction(ActionStack.FormatPropertyChangedActionName(ResourceValue<String>.GetValue("Color"))))
				{
					this.SetMaterialProperties();
				}
			}
			else if(propertyName == "DashStyle")
			{
				using (var record = _actionStack
					.BeginTransaction(ActionStack.FormatPropertyChangedActionName(ResourceValue<String>.GetValue("Property_DashStyle_DisplayName"))))
				{
					this.SetMaterialProperties();
				}
			}
			else if(propertyName == "HatchPattern")
            {
				using (var record = this._actionStack
					.BeginTransaction(ActionStack.FormatPropertyChangedActionName(ResourceValue<String>.GetValue("HatchPattern"))))
				{
					this.SetMaterialProperties();
				}
			}
			else if (propertyName == "FillMode")
			{
				// Border shows neither fill colour nor hatch pattern.
				if (this.FillMode == FillMode.Border)
				{
					this.ShowFillColor = false;
					this.ShowHatchPattern = false;
				}
				else if (this.FillMode == FillMode.Fill)
				{
                    this.ShowFillColor = true;
                    this.ShowHatchPattern = false;
                }
				else if (this.FillMode == FillMode.Hatch)
				{
                    this.ShowFillColor = false;
                    this.ShowHatchPattern = true;
                }

                // Geometry modes and materials are changed inside one transaction, so switching
                // fill mode is recorded as a single step.
                using (var record = this._actionStack
					.BeginTransaction(ActionStack.FormatPropertyChangedActionName(ResourceValue<String>.GetValue("Fill"))))
				{
					foreach (var m in this.Model)
					{
						// Fill and Hatch both switch a border-mode geometry to
						// GeometryWithBorderModes.All. Border switches it back to the border-only
						// mode; geometries without a border mode keep their mode.
						if (this.FillMode == FillMode.Fill || this.FillMode == FillMode.Hatch)
						{
							var supportsMode = m.Geometry as IGeometryWithBorderMode;
							if (supportsMode != null)
							{
								supportsMode.Mode = GeometryWithBorderModes.All;
								if (!(m.Material is SurfaceMaterial<Vector2>))
								{
									// A filled shape needs a surface material to carry the fill
									// brush, so a node with a curve, point or no material gets a
									// new surface material here before SetMaterialProperties
									// applies the current values.
									m.Material = Core.Helper.CreateSurfaceMaterial(null);
								}
							}
						}
						else
						{
							var supportsMode = m.Geometry as IGeometryWithBorderMode;
							if (supportsMode != null)
								supportsMode.Mode = GeometryWithBorderModes.Border;
						}

						// Runs over the whole selection on each pass, after this node's geometry
						// mode has been set.
						SetMaterialProperties();
					}
				}
			}
			
		}

        void OnThicknessViewModelPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Only a new thickness value is recorded; other property changes of the up-down
            // view-model are ignored, as are changes while the view is being filled or with no
            // shapes selected.
            if (e.PropertyName != "Model" || this._skipPropertyChange || this.Model == null)
                return;

            using (var record = this._actionStack
.BeginTransaction(ResourceValue<String>.GetValue("CurveThickness")))
			{
                this.SetMaterialProperties();
            }
		}

        /// <summary>
        /// Replaces each selected node's material with one carrying the current dash style,
        /// thickness, wire colour and fill. Each dictionary maps an original material to its
        /// replacement, so nodes that shared a material still share one afterwards. For example,
        /// nodes A and B sharing material M and node C with N end with A and B on one clone of M
        /// and C on a clone of N. Materials of other types are left in place.
        /// </summary>
        private void SetMaterialProperties()
		{
            Dictionary<CurveMaterial<Vector2>, CurveMaterial<Vector2>> curveDictionary = new Dictionary<CurveMaterial<Vector2>, CurveMaterial<Vector2>>();
			Dictionary<SurfaceMaterial<Vector2>, SurfaceMaterial<Vector2>> surfaceDictionary = new Dictionary<SurfaceMaterial<Vector2>, SurfaceMaterial<Vector2>>();
			Dictionary<PointMaterial<Vector2>, PointMaterial<Vector2>> pointDictionary = new Dictionary<PointMaterial<Vector2>, PointMaterial<Vector2>>();
			CurveMaterial<Vector2> curveMaterial = null;
			// A null WireColor is painted white. Only the brush is covered by this fallback;
			// CreateCurveMaterial below still receives WireColor itself.
			var wireBrush = new ColorBrush(this.WireColor ?? Colors.White);
			IBrush fillBrush = null;
            // fillBrush stays null for Border, so border-only surface clones get no fill brush.
            if (this.FillMode == FillMode.Fill)
            {
                fillBrush = new ColorBrush(this.FillColor ?? Colors.White);
			}
			else if(this.FillMode == FillMode.Hatch)
			{
                fillBrush = new HatchBrush(this.HatchPattern);
			}

            foreach (var node in Model)

			{
				if (node.Material is null)
				{
					// Every node without a material receives the same newly created curve
					// material, built once on first need.
					if (curveMaterial == null)
						curveMaterial = Core.Helper.CreateCurveMaterial(this.WireColor, ThicknessViewModel.Model, DashStyle);
					node.Material = curveMaterial;
				}
				else if (node.Material is CurveMaterial<Vector2>)
				{
					var cm = node.Material as CurveMaterial<Vector2>;
					if(!curveDictionary.ContainsKey(cm))
					{
						var newCm = cm.CloneWithChange(this.DashStyle, this.ThicknessViewModel.Model, wireBrush);
						curveDictionary[cm] = newCm;
						node.Material = newCm;
					}
					else
					{
						node.Material = curveDictionary[cm];
					}
				}
				else if (node.Material is SurfaceMaterial<Vector2>)
				{ 
					var surfaceMaterial = node.Material as SurfaceMaterial<Vector2>;
					if(surfaceMaterial != null)
					{
						if (!surfaceDictionary.ContainsKey(surfaceMaterial))
						{
							CurveMaterial<Vector2> newCurveMaterial;
							// A surface without a wire gets a new curve material built from the
							// current thickness, brush and dash style with the helper's 2D mesh
							// parameters.
							if(surfaceMaterial.Wire != null) 
							newCurveMaterial = surfaceMaterial.Wire.CloneWithChange(this.DashStyle, this.ThicknessViewModel.Model, wireBrush);
							else
							{
                                newCurveMaterial = new CurveMaterial<Vector2>(this.ThicknessViewModel.Model, wireBrush, this.DashStyle, Core.Helper.MeshParameters2D);
                            }
							// FillMode.Border makes the surface border-only; every other mode sets it to Fill.
							var newSurafceMaterial = surfaceMaterial.CloneWithChange(this.FillMode == FillMode.Border ? SurfaceModes.Border : SurfaceModes.Fill, newCurveMaterial, fillBrush);
							surfaceDictionary[surfaceMaterial] = newSurafceMaterial;
							node.Material = newSurafceMaterial;
						}
						else
						{
							node.Material = surfaceDictionary[surfaceMaterial];
						}
					}
				}
                else if (node.Material is PointMaterial<Vector2>)
                {
					var pointMaterial = node.Material as PointMaterial<Vector2>;
					if(pointMaterial != null)
					{
						if(!pointDictionary.ContainsKey(pointMaterial))
						{
							// Points keep their size and shape and take only the wire colour.
							var newPointMaterial = new PointMaterial<Vector2>(pointMaterial.Size, pointMaterial.Shape, wireBrush);
							pointDictionary[pointMaterial] = newPointMaterial;
							node.Material = newPointMaterial;
						}
						else
                        {
							node.Material = pointDictionary[pointMaterial];

						}
					}
				}
			}
        }
		#endregion

	}

}
