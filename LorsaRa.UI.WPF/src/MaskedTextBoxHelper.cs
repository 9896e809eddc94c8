/*
 * Restricts typing in text boxes to a mask. Because the attached Mask property inherits, it
 * reaches text boxes below the element it is set on. Each TextBox that gets a non-empty mask
 * listens to PreviewTextInput. The handler builds the text as it would be after the input and
 * cancels the input when Fits rejects it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LorsaRa.UI.WPF
{
	/// <summary>
	/// Inherited input mask for text boxes. Mask characters: 0 and 9 a digit, L and ? a letter,
	/// A and a a letter or digit, &amp; and C any character; any other character stands for itself.
	/// </summary>
	public static class MaskedTextBoxHelper
	{
		public static readonly DependencyProperty MaskProperty = DependencyProperty.RegisterAttached("Mask", typeof(string), typeof(MaskedTextBoxHelper),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, OnMaskChanged));

		public static string GetMask(DependencyObject d) => (string)d.GetValue(MaskProperty);
		public static void SetMask(DependencyObject d, string value) => d.SetValue(MaskProperty, value);

		private static void OnMaskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (!(d is TextBox textBox))
				return;
			// Unsubscribing first keeps repeated mask changes from adding the handler twice and
			// detaches it when the mask becomes null or empty.
			textBox.PreviewTextInput -= OnPreviewTextInput;
			if (!string.IsNullOrEmpty(e.NewValue as string))
				textBox.PreviewTextInput += OnPreviewTextInput;
		}

		private static void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			TextBox textBox = (TextBox)sender;
			// The input replaces the selection. For example, "123" with selection start 1 and
			// length 1, typing "x", gives "1x3".
			string text = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, e.Text);
			e.Handled = !Fits(text, GetMask(textBox));
		}

		/// <summary>
		/// Text is checked position by position, so a partial entry that fits the start of the mask
		/// passes. For example, mask "00-00" accepts "12-" but rejects "12-345" for length.
		/// </summary>
		public static bool Fits(string text, string mask)
		{
			if (string.IsNullOrEmpty(mask))
				return true;
			if (text.Length > mask.Length)
				return false;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				switch (mask[i])
				{
					case '0': case '9': if (!char.IsDigit(c)) return false; break;
					case 'L': case '?': if (!char.IsLetter(c)) return false; break;
					case 'A': case 'a': if (!char.IsLetterOrDigit(c)) return false; break;
					case '&': case 'C': break;
					default: if (c != mask[i]) return false; break;
				}
			}
			return true;
		}
	}
}
