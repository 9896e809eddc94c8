/*
 * Edits the text, arrow end, colour and line thickness of a selection of 2D dimensions that is
 * held as an array model. Assigning a model runs OnModelChanged, which copies the first
 * dimension's settings into the properties while _skipPropertyChange blocks write-back. After
 * that, each property change handled in DoOnPropertyChanged, and each thickness change from the
 * nested up-down editor, is applied to every selected dimension inside one named transaction on
 * the shared ActionStack. Materials are replaced by changed clones, never edited in place, and a
 * dictionary keyed by the old material makes dimensions that shared a material share one new
 * clone.
 */
using LorsaRa.Common;
using LorsaRa.Common.Actions;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Dimensions;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.UI.WPF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LorsaRa.Common.MVVM;

namespace CalreLor.Core
{
    public class DimensionMaterialViewModel : SimpleViewModelBase<Dimension2[]>
    {
        DimensionEnd _dimensionEnd;
        /// <summary>
        /// Filled once per instance with every DimensionEnd value and exposed through DimensionEnds
        /// as the list of arrow ends to choose from.
        /// </summary>
        readonly DimensionEnd[] _dimensionEnds = (DimensionEnd[])Enum.GetValues(typeof(DimensionEnd));
        ActionStack _actionStack;
        UpDownDoubleViewModel _thicknessViewModel;
        IColor _color;
        IColor _textColor;
        bool _allowTextValueEditation;
        /// <summary>
        /// True only while OnModelChanged loads values from the model, so that loading is not
        /// written back as an edit or recorded on the action stack.
        /// </summary>
        bool _skipPropertyChange;
        double _size;
        FontWeights _weight;
        FontStyles _style;
        string _family;
        string _text;

        public DimensionMaterialViewModel(ActionStack actionStack)
        {
            // A null stack is rejected here, because every write-back opens a transaction on it.
            ValidationHelper.ValidateNonNullArgument(actionStack, "actionStack");
            _actionStack = actionStack;
            _thicknessViewModel = new UpDownDoubleViewModel();
            // The thickness editor steps in increments of 0.5.
            _thicknessViewModel.Step = 0.5;
            // The thickness editor reports its value through this handler, which
            // DoOnPropertyChanged does not cover; Clear removes the subscription.
            _thicknessViewModel.PropertyChanged += OnThicknessViewModelPropertyChanged;
        }

        public DimensionEnd[] DimensionEnds { get => _dimensionEnds; }
        public UpDownDoubleViewModel ThicknessViewModel { get => _thicknessViewModel; }

        public DimensionEnd DimensionEnd
        {
            get => _dimensionEnd;
            // Each setter hands SetValue the inequality test as a flag, together with the property
            // name, the new value and the backing field.
            set => SetValue(nameof(DimensionEnd), _dimensionEnd != value, value, ref _dimensionEnd);
        }

        public IColor Color
        {
            get => _color;
            set => SetValue(nameof(Color), _color != value, value, ref _color);
        }

        public IColor TextColor
        {
            get => _textColor;
            set => SetValue(nameof(TextColor), _textColor != value, value, ref _textColor);
        }

        public bool AllowTextValueEditation
        {
            get => _allowTextValueEditation;
            set => SetValue(nameof(AllowTextValueEditation), _allowTextValueEditation != value, value, ref _allowTextValueEditation);
        }

        public double Size
        {
            get => _size;
            set => SetValue(nameof(Size), _size != value, value, ref _size);
        }

        public FontWeights Weight
        {
            get => _weight;
            set => SetValue(nameof(Weight), _weight != value, value, ref _weight);
        }

        public FontStyles Style
        {
            get => _style;
            set => SetValue(nameof(Style), _style != value, value, ref _style);
        }

        public string Family
        {
            get => _family;
            set => SetValue(nameof(Family), _family != value, value, ref _family);
        }

        public string Text
        {
            get => _text;
            set => SetValue(nameof(Text), _text != value, value, ref _text);
        }

        /// <summary>
        /// The thickness editor is cleared and unsubscribed before its reference is dropped. Model
        /// is set to null last, and OnModelChanged returns early for a null model, so after Clear
        /// the instance holds no stack, editor or selection.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _thicknessViewModel.Clear();
            _thicknessViewModel.PropertyChanged -= OnThicknessViewModelPropertyChanged;
            _thicknessViewModel = null;
            _actionStack = null;
            Model = null;
        }

        /// <summary>
        /// No commands are defined for this view model.
        /// </summary>
        protected override void InitCommands()
        {
        }

        /// <inheritdoc/>
        protected override void OnModelChanged(Dimension2[] newValue, Dimension2[] oldValue)
        {
            base.OnModelChanged(newValue, oldValue);
            // A null or empty selection leaves the current property values as they are.
            if (newValue.IsNullOrEmpty()) return;
            _skipPropertyChange = true;
            // The first dimension stands for the whole selection; differing values on the others
            // are overwritten only when the user edits a property.
            var dimension = newValue[0];
            Size = dimension.TextMaterial.Size;
            Family = dimension.TextMaterial.Family;
            Style = dimension.TextMaterial.Style;
            Weight = dimension.TextMaterial.Weight;
            TextColor = dimension.TextMaterial.Color;
            // Text is loaded only for a single dimension, so with several selected the previous
            // Text remains; editing it then gives all of them the same value.
            if (newValue.Length == 1)
            {
                Text = dimension.Value;
            }
            DimensionEnd = dimension.DimensionEnd;
            // The colour is read only from a ColorBrush fill; any other fill, or no material at
            // all, shows white.
            Color = (dimension.Material?.Fill as ColorBrush)?.Color ?? Colors.White;
            if (dimension.Material?.Wire != null)
            {
                ThicknessViewModel.Model = dimension.Material.Wire.Thickness;
            }
            else
            {
                // Dimensions without a wire show a thickness of 1.
                ThicknessViewModel.Model = 1;
            }
            // Setting the thickness editor's model above also reaches
            // OnThicknessViewModelPropertyChanged, which returns early because of the flag cleared
            // here.
            _skipPropertyChange = false;
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            // With no dimensions selected, changes are not written back.
            if(_skipPropertyChange || Model == null) return;
            // All five text properties share one branch. CloneWithChange receives all five current
            // values, so editing one also writes the other four to every dimension. For example,
            // if two dimensions have sizes 10 and 12 and Size shows 10 from the first, changing
            // Family gives both size 10.
            if (propertyName == nameof(Size) 
                || propertyName == nameof(Family) 
                || propertyName == nameof(Weight) 
                || propertyName == nameof(TextColor)
                || propertyName == nameof(Style))
            {
                // The resource string labels the transaction, naming the edited setting.
                var resource = string.Empty;
                if(propertyName == nameof(Size))
                {
                    resource = ResourceValue<string>.GetValue("Size");
                }
                else if(propertyName == nameof(Family))
                {
                    resource = ResourceValue<string>.GetValue("FontFamily");
                }
                else if (propertyName == nameof(Weight))
                {
                    resource = ResourceValue<string>.GetValue("FontWeight");
                }
                else if (propertyName == nameof(TextColor))
                {
                    resource = ResourceValue<string>.GetValue("Color");
                }
                else if (propertyName == nameof(Style))
                {
                    resource = ResourceValue<string>.GetValue("FontStyle");
                }
                // The transaction groups the changes to all selected dimensions into one undoable
                // step.
                using (_actionStack.BeginTransaction(resource))
                {
                    // Maps each original text material to its clone. If A and B share material M1
                    // and C has M2, two clones are made and A and B still share one.
                    var dict = new Dictionary<TextMaterial<Vector2>, TextMaterial<Vector2>>();
                    foreach (var model in Model)
                    {
                        if (!dict.ContainsKey(model.TextMaterial))
                        {
                            var newTM = model.TextMaterial.CloneWithChange(Family, Size, TextColor, Weight, Style);
                            dict[model.TextMaterial] = newTM;
                            model.TextMaterial = newTM;
                        }
                        else
                        {
                            model.TextMaterial = dict[model.TextMaterial];
                        }
                    }
                }
            }
            else if (propertyName == nameof(DimensionEnd))
            {
                // The arrow end is set directly on each dimension, since it is not held in a
                // material.
                using (_actionStack.BeginTransaction(ResourceValue<string>.GetValue("DimensionArrow")))
                {
                    foreach (var model in Model)
                    {
                        model.DimensionEnd = DimensionEnd;
                    }
                }
            }
            else if(propertyName == nameof(Color))
            {
                using (_actionStack.BeginTransaction(ResourceValue<string>.GetValue("Color")))
                {
                    // Keyed by the original surface material so shared materials stay shared after
                    // recolouring.
                    var dict = new Dictionary<SurfaceMaterial<Vector2>, SurfaceMaterial<Vector2>>();
                    // Dimensions with no material all get this one material, created on first need
                    // from Color.
                    SurfaceMaterial<Vector2> customMaterial = null;
                    foreach (var model in Model)
                    {
                        if(model.Material == null)
                        {
                            if(customMaterial == null)
                            {
                                customMaterial = Core.Helper.CreateSurfaceMaterial(Color);
                            }
                            model.Material = customMaterial;
                        }
                        else if (!dict.ContainsKey(model.Material))
                        {
                            // One brush is used for both the wire and the fill, so the outline and
                            // fill take the same colour.
                            var brush = new ColorBrush(Color);
                            CurveMaterial<Vector2> curveMaterial;
                            if(model.Material.Wire == null)
                            {
                                // A missing wire is created from Color with the helper's fixed
                                // arguments instead of being cloned.
                                curveMaterial = Core.Helper.CreateCurveMaterial(Color, 1, null, 1);
                            }
                            else
                            {
                                // An existing wire is cloned with the new brush.
                                curveMaterial = model.Material.Wire.CloneWithChange(brush);
                            }
                            // The surface material is cloned with the new wire and brush, and the
                            // clone replaces it on this and every later dimension that shared it.
                            var newMaterial = model.Material.CloneWithChange(curveMaterial, brush);
                            dict[model.Material] = newMaterial;
                            model.Material = newMaterial;
                        }
                        else
                        {
                            // Later dimensions that had the same original material reuse the clone
                            // made for the first one.
                            model.Material = dict[model.Material];
                        }
                        
                    }
                }
            }
            else if (propertyName == nameof(Text))
            {
                // The same text is written to every selected dimension.
                using (_actionStack.BeginTransaction(ResourceValue<string>.GetValue("Text")))
                {
                    foreach (var model in Model)
                    {
                        model.Value = Text;
                    }
                }
            }

        }

        private void OnThicknessViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Ignores other properties, the values set while a model is loaded and changes with no
            // dimensions selected.
            if (e.PropertyName != nameof(ThicknessViewModel.Model) || _skipPropertyChange || Model == null) return;
            // All thickness changes in one edit form a single undoable step on the stack.
            using(_actionStack.BeginTransaction(ResourceValue<string>.GetValue("CurveThickness")))
            {
                // Works like the colour branch: one clone per distinct original material, so
                // sharing is kept.
                var dict = new Dictionary<SurfaceMaterial<Vector2>, SurfaceMaterial<Vector2>>();
                SurfaceMaterial<Vector2> customMaterial = null;
                foreach (var model in Model)
                {
                    if (model.Material == null)
                    {
                        // Dimensions without a material all receive one newly created material,
                        // whose wire takes the edited thickness.
                        if (customMaterial == null)
                        {
                            customMaterial = Core.Helper.CreateSurfaceMaterial(null);
                            // The helper's material is made once per transaction, and its wire is
                            // swapped for a clone that carries the edited thickness.
                            customMaterial = customMaterial.CloneWithChange(customMaterial.Wire.CloneWithChange(_thicknessViewModel.Model, null));
                        }
                        model.Material = customMaterial;
                    }
                    else if (!dict.ContainsKey(model.Material))
                    {
                        // Only the thickness is taken from the editor; the wire keeps its other
                        // settings apart from the null argument. A missing wire is created in the
                        // fill colour (white without a colour brush), as the editor shows it.
                        var newMaterial = model.Material.CloneWithChange(model.Material.Wire?.CloneWithChange(_thicknessViewModel.Model, null)
                            ?? Core.Helper.CreateCurveMaterial((model.Material.Fill as ColorBrush)?.Color, _thicknessViewModel.Model));
                        // The clone is remembered under the original material before it replaces
                        // it on this dimension.
                        dict[model.Material] = newMaterial;
                        model.Material = newMaterial;
                    }
                    else
                    {
                        // A material already handled in this pass is replaced by the clone made
                        // for it.
                        model.Material = dict[model.Material];
                    }

                }
            }
        }
    }
}
