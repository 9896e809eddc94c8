using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using LorsaRa.Common;
using LorsaRa.Common.Actions;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;

namespace CalreLor.Core
{
	/// <summary>
	/// Defines the text node view model class.
	/// </summary>
	public class TextNodeViewModel : SimpleViewModelBase<TextNode<Vector2>[]>
	{
		public enum TextHorizontalAlignment
		{
			Left,
			Center,
			Right,
		}

		TextHorizontalAlignment _horizontalAlignment;
		/// <summary>
		/// _skipPropertyChange is set while values are loaded from the model, so that loading
		/// neither records undo entries nor rewrites materials.
		/// </summary>
		bool _allowTextValueEditation, _allowPrefixAndPositionEditation, _skipPropertyChange;
		ActionStack _actionStack;
		double _size;
		FontWeights _weight;
		FontStyles _style;
		IColor _color;
		string _family, _text;

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		/// <param name="actionStack">The action stack instance.</param>
		public TextNodeViewModel(ActionStack actionStack)
		{
			ValidationHelper.ValidateNonNullArgument(actionStack, "actionStack");
			// Every style or text edit is recorded as a transaction on this stack.
			_actionStack = actionStack;

			_allowTextValueEditation = true;
			_allowPrefixAndPositionEditation = true;
		}

		/// <summary>
		/// Gets or sets a value indicating that property value 'Text' editation is allowed.
		/// </summary>
		public bool AllowTextValueEditation
		{
			get { return _allowTextValueEditation; }
			set { base.SetValue<bool>("AllowTextValueEditation", _allowTextValueEditation != value, value, ref _allowTextValueEditation, true); }
		}

		/// <summary>
		/// Gets or sets a value indicating that product description prefix or position editation is allowed.
		/// </summary>
		public bool AllowPrefixAndPositionEditation
		{
			get { return _allowPrefixAndPositionEditation; }
			set { base.SetValue<bool>("AllowPrefixAndPositionEditation", _allowPrefixAndPositionEditation != value, value, ref _allowPrefixAndPositionEditation, true); }
		}

		/// <summary>
		/// Gets or sets the text size.
		/// </summary>
		public double Size
		{
			get { return _size; }
			set { base.SetValue<double>("Size", _size != value, value, ref _size, true); }
		}

		/// <summary>
		/// Gets or sets the text weight.
		/// </summary>
		public FontWeights Weight
		{
			get { return _weight; }
			set { base.SetValue<FontWeights>("Weight", _weight != value, value, ref _weight, true); }
		}

		/// <summary>
		/// Gets or sets the text style.
		/// </summary>
		public FontStyles Style
		{
			get { return _style; }
			set { base.SetValue<FontStyles>("Style", _style != value, value, ref _style, true); }
		}

		/// <summary>
		/// Gets or sets the text color.
		/// </summary>
		public IColor Color
		{
			get { return _color; }
			set { base.SetValue<IColor>("Color", _color != value, value, ref _color, true); }
		}

		/// <summary>
		/// Gets or sets the text family.
		/// </summary>
		public string Family
		{
			get { return _family; }
			set { base.SetValue<string>("Family", _family != value, value, ref _family, true); }
		}

		/// <summary>
		/// Gets or sets the text property.
		/// </summary>
		public string Text
		{
			get { return _text; }
			set { base.SetValue<string>("Text", _text != value, value, ref _text, true); }
		}

		/// <summary>
		/// Gets or sets the text horizontal alignment.
		/// </summary>
		public TextHorizontalAlignment HorizontalAlignment
		{
			get { return _horizontalAlignment; }
			set { base.SetValue<TextHorizontalAlignment>("HorizontalAlignment", _horizontalAlignment != value, value, ref _horizontalAlignment, true); }
		}

		/// <summary>
		/// Parses product description prefix and position.
		/// </summary>
		/// <param name="value">The symbol text value.</param>
		/// <param name="prefix">The prefix [out].</param>
		/// <param name="position">The position [out].</param>
		public static void ParsePrefixAndPosition(string value, out string prefix, out string position)
		{
			if (!string.IsNullOrEmpty(value))
			{
				// Splits at the first run of digits. "Pos 12" gives prefix "Pos" and position
				// "12". "A12b" fails because "12b" is not an integer. "12" fails because its
				// prefix is empty. Digits beyond the int range also fail.
				Match m = Regex.Match(value, @"\d+");
				if (m.Success)
				{
					string s1 = value.Substring(0, m.Index);
					string s2 = value.Substring(m.Index);
					int note;
					if (int.TryParse(s2, out note))
					{
						prefix = s1.Trim();
						position = s2.Trim();
						if (!string.IsNullOrEmpty(prefix) && !string.IsNullOrEmpty(position))
							return;
					}
				}
			}
			// Every failed path sets both outputs to null, never just one.
			prefix = position = null;
		}

		/// <summary>
		/// Clears the instance.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			_actionStack = null;
			this.Model = null;
		}

		/// <summary>
		/// Called when property is changed.
		/// </summary>
		/// <param name="propertyName">The property name.</param>
		/// <param name="newValue">The new value.</param>
		/// <param name="oldValue">The old value.</param>
		protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
		{
			base.DoOnPropertyChanged(propertyName, newValue, oldValue);

			// These only re-evaluate whether the text can be edited. They create no undo record.
			if (propertyName == "Model" || propertyName == "AllowPrefixAndPositionEditation")
			{
				EnsureTextValueEditation();
				return;
			}

			// Any style change rebuilds the materials of every selected node inside one
			// transaction.
			if (propertyName == "Size" || propertyName == "Family" || propertyName == "Weight" || propertyName == "Color" || propertyName == "Style" || propertyName == "HorizontalAlignment")
			{
				if (!_skipPropertyChange)
				{
					string undoText = string.Empty;
					if (propertyName == "Size")
						undoText = ResourceValue<string>.GetValue("Size");
					else if (propertyName == "Family")
						undoText = ResourceValue<string>.GetValue("FontFamily");
					else if (propertyName == "Weight")
						undoText = ResourceValue<string>.GetValue("FontWeight");
					else if (propertyName == "Color")
						undoText = ResourceValue<string>.GetValue("Color");
					else if (propertyName == "Style")
						undoText = ResourceValue<string>.GetValue("FontStyle");
					else if (propertyName == "HorizontalAlignment")
						undoText = ResourceValue<string>.GetValue("TextAlignment");

					using (ActionStack.NewTransactionRecord record = _actionStack.BeginTransaction(undoText))
					{
						// Maps each original material to its replacement, so nodes that shared a
						// material still share one. Nodes using A, A and B end up with two new
						// materials, not three.
						Dictionary<TextMaterial<Vector2>, TextMaterial<Vector2>> map = new Dictionary<TextMaterial<Vector2>, TextMaterial<Vector2>>();
						foreach (TextNode<Vector2> n in this.Model)
						{
							if (!map.ContainsKey(n.Material))
							{
									// All current values are applied together, not only the
									// changed one. In a multiple selection, changing Size also
									// gives every node the family, style, weight, color and
									// alignment loaded from the first node. Stretch, decoration
									// and outline are kept from each original material.
									CalculateTextAlignment(this.HorizontalAlignment, out Alignment horizontalAlignment, out RelativePositions anchor);
									ContentBox<Vector2> textAlignment = new ContentBox<Vector2>(Size2.Zero, anchor, horizontalAlignment, Alignment.Center, 0.0, null);
									TextMaterial<Vector2> newMaterial = new TextMaterial<Vector2>(this.Family, this.Size, n.Material.Stretch, this.Style, this.Weight, n.Material.Decoration, n.Material.Outline, this.Color, textAlignment);
									map[n.Material] = newMaterial;
									n.Material = newMaterial;
							}
							else
								n.Material = map[n.Material];
						}
					}
				}
			}
			else if (propertyName == "Text")
			{
				if (!_skipPropertyChange)
				{
					// The text is written to every selected node in one transaction.
					using (ActionStack.NewTransactionRecord record = _actionStack.BeginTransaction(ResourceValue<string>.GetValue("Text")))
					{
						foreach (TextNode<Vector2> n in this.Model)		//multiselection edit
						{
							n.Value = this.Text;

							// A product that owns the memo gets the same text as its invariant
							// memo value.
							Product product = n.Value<Product>(Helper.MemoOwnerProperty);
							if (product != null)
								product.SetValue(LorsaRa.Products.Helper.MemoProperty, LorsaRa.Common.Collections.Helper.Invariant(this.Text));
						}

						// Only the first node is checked. The symbol product is the nearest
						// ancestor whose Tag is a Product. Prefix and position are updated only
						// when both parse.
						if ((this.Model[0] as SceneItem)?.Tag as string == "SYMBOL")
						{
							Product symbol = (LorsaRa.Common.Helper.FindParent<ISceneNode<Vector2>>(this.Model[0], n => (n as ISceneNode<Vector2>)?.Tag is Product) as ISceneNode<Vector2>)?.Tag as Product;   //symbol
							if (symbol != null)
							{
								ParsePrefixAndPosition(this.Model[0].Value, out string prefix, out string position);
								if (!string.IsNullOrEmpty(prefix) && !string.IsNullOrEmpty(position))
								{
									symbol.SetValue(Helper.PositionPrefixProperty, prefix);
									symbol.SetValue<IMultiCulture<string>>(Helper.PositionProperty, LorsaRa.Common.Collections.Helper.Invariant(position));
								}
							}
						}
					}
				}
			}
		} //do on property changed

		/// <summary>
		/// On model changed: calls commands validation.
		/// </summary>
		/// <param name="newValue">The new model.</param>
		/// <param name="oldValue">The old model.</param>
		protected override void OnModelChanged(TextNode<Vector2>[] newValue, TextNode<Vector2>[] oldValue)
		{
			base.OnModelChanged(newValue, oldValue);

			// A null or empty model leaves the displayed values unchanged.
			if (!newValue.IsNullOrEmpty())
			{
				_skipPropertyChange = true;

				// The first node's material stands for the whole selection.
				TextNode<Vector2> text = newValue[0];   //first TextNode in multiselection edit
				this.Size = text.Material.Size;
				this.Family = text.Material.Family;
				this.Style = text.Material.Style;
				this.Weight = text.Material.Weight;
				this.Color = text.Material.Color;
				// Near maps to Left, Far to Right, and every other value to Center. This is the
				// inverse of CalculateTextAlignment.
				if (text.Material.Box.HorizontalAlignment == Alignment.Near)
					this.HorizontalAlignment = TextHorizontalAlignment.Left;
				else if (text.Material.Box.HorizontalAlignment == Alignment.Far)
					this.HorizontalAlignment = TextHorizontalAlignment.Right;
				else
					this.HorizontalAlignment = TextHorizontalAlignment.Center;

				// With several nodes selected, Text keeps its previous value.
				if (newValue.Length == 1)   //text content edit is not allowed for multiple selection
					this.Text = text.Value;

				EnsureTextValueEditation();
				_skipPropertyChange = false;
			}
		}

		/// <summary>
		/// Initializes the item commands.
		/// </summary>
		protected override void InitCommands()
		{
		}

		/// <summary>
		/// Ensures text value editation is enabled or disabled considering also symbol (prefix and position) editation view settings.
		/// </summary>
		private void EnsureTextValueEditation()
		{
			// Text editing is disabled for an empty model and for a multiple selection.
			if (this.Model.IsNullOrEmpty() || this.Model.Length > 1)    //multiselection textNode edit
			{
				this.AllowTextValueEditation = false;
				return;
			}

			string tag = this.Model[0].Tag as string;
			if (tag == "DESCRIPTION")	//product short or long description editation is not allowed
				this.AllowTextValueEditation = false;
			else if (tag == "SYMBOL" && !this.AllowPrefixAndPositionEditation)	//product number (position and prefix) edit is not allowed
				this.AllowTextValueEditation = false;
			else
				this.AllowTextValueEditation = true;
		}

		/// <summary>
		/// Calculates text alignment.
		/// </summary>
		/// <param name="alignment">The text alignment.</param>
		/// <param name="horizontalAlignment">The horizontal Alignment [out].</param>
		/// <param name="anchor">The anchor [out].</param>
		private static void CalculateTextAlignment(TextHorizontalAlignment alignment, out Alignment horizontalAlignment, out RelativePositions anchor)
		{
			// The anchor follows the alignment, so left-aligned text is anchored on its left side.
			if (alignment == TextHorizontalAlignment.Left)
			{
				horizontalAlignment = Alignment.Near;
				anchor = RelativePositions.Left;
			}
			else if (alignment == TextHorizontalAlignment.Right)
			{
				horizontalAlignment = Alignment.Far;
				anchor = RelativePositions.Right;
			}
			else
			{
				horizontalAlignment = Alignment.Center;
				anchor = RelativePositions.Center;
			}
		}
	} //TextNodeViewModel
}
