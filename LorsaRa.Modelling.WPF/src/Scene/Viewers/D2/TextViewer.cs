/*
 * Turns a TextNode's string into WPF text geometry filled with the material colour. CreateGeometry
 * resolves the font family, reusing the last resolved family when the requested name matches it
 * ignoring case. Otherwise it falls back to a family looked up by a configurable name, "Calibri"
 * by default. The protected virtual overload builds the text itself and can be overridden to
 * change how it is laid out.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using System;

namespace LorsaRa.Modelling.WPF.Scene.Viewers.D2
{
	public class TextViewer : GeometryViewer
	{
		public TextViewer(String fallbackFontFamily)
		{
			_fallbackFontFamilyName = fallbackFontFamily;
		}

		public TextViewer() : this("Calibri")
		{
		}

		public override bool IsCompatible(ISceneNodeView<Vector2> sceneNodeView)
		{
			// Any TextNode matches. The base compatibility check is not called here.
			return sceneNodeView.SceneNode is TextNode<Vector2>;
		}

		protected override System.Windows.Media.Geometry CreateGeometry(ISceneNodeView<Vector2> nodeView)
		{
			var textNode = nodeView.SceneNode as TextNode<Vector2>;
			// Null or empty text produces no geometry.
			if (String.IsNullOrEmpty(textNode.Value))
				return null;

			var familyName = textNode.Material.Family;
			FontFamily fontFamily;

			if (_lastUsedFontFamily != null && String.Equals(_lastUsedFontFamily.Source, familyName, StringComparison.InvariantCultureIgnoreCase))
				fontFamily = _lastUsedFontFamily;
			else
				fontFamily = WPF.Helper.GetFontFamily(familyName);

			// If the requested family cannot be resolved, the fallback is looked up and cached
			// once found. If the fallback also fails, null is returned. A fallback is never stored
			// in _lastUsedFontFamily, so the next call tries the requested name again.
			if (fontFamily == null)
			{
				if (_fallbackFontFamily == null)
					_fallbackFontFamily = WPF.Helper.GetFontFamily(_fallbackFontFamilyName);

				fontFamily = _fallbackFontFamily;

				if (fontFamily == null)
					return null;
			}
			else
				_lastUsedFontFamily = fontFamily;

			return CreateGeometry(textNode, textNode.Value, fontFamily, textNode.Material.Size, WPF.Helper.Convert(textNode.Material.Weight), WPF.Helper.Convert(textNode.Material.Style), WPF.Helper.Convert(textNode.Material.Box.HorizontalAlignment));
		}

		protected virtual System.Windows.Media.Geometry CreateGeometry(TextNode<Vector2> textNode, String value, FontFamily family, Double emSize, FontWeight fontWeight, FontStyle fontStyle, TextAlignment textAlignment)
		{
			return WPF.Helper.CreateText(family, value, emSize, fontWeight, fontStyle, textAlignment, 0.0d, 0.0d);
		}

		protected override void FillMaterialData(Path path, ISceneNodeView<Vector2> nodeView)
		{
			var textNode = nodeView.SceneNode as TextNode<Vector2>;
			// Only a solid fill brush from the material colour is set; no stroke is assigned here.
			path.Fill = new SolidColorBrush(Helper.Convert(textNode.Material.Color));
		}

		private FontFamily _lastUsedFontFamily;
		private FontFamily _fallbackFontFamily;
		private String _fallbackFontFamilyName;
	}
}
