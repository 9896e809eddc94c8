/*
 * Builds a plain-text report line by line, indenting each line by IndentString repeated Offset
 * times. Single-line entries are a padded name column followed by the value. Multi-line values and
 * nested IBugInfo blocks get a heading with a dash underline instead, and nested blocks raise
 * Offset by one while they write.
 */
#region Usings

using System;
using System.Text;

#endregion

namespace LorsaRa.Common.Bugs
{
	public class TextReportBuilder
	{
		private readonly StringBuilder _builder;

		public string IndentString = "  ";

		public string NullString = "--NULL--";

		public uint Offset;

		public int NameMaxLength = 30;

		public TextReportBuilder()
		{
			_builder = new StringBuilder();
		}
		
		public void AddEntry(string name, string value)
		{
			ValidationHelper.ValidateNonNullArgument(name, "name");

			if (value == null)
				value = NullString;

			// Multi-line values are written below a heading instead of after the name column.
			if (value.Contains(Environment.NewLine))
			{
				AppendLine();
				AppendLine(name);
				AppendLine(string.Empty.PadRight(NameMaxLength + 2, '-'));

				AppendLine(value);
				AppendLine();
			}
			else
			{
				// With NameMaxLength 30, a 35-character name is cut to 30. "name: " is then padded
				// to 32 characters, so every value starts in the same column.
				if (name.Length > NameMaxLength)
					name = name.Substring(0, NameMaxLength);

				name = (name + ": ").PadRight(NameMaxLength + 2);

				AppendLine(name + value);
			}
		}

		/// <summary>
		/// value must not be null, because ToString is called on it directly.
		/// </summary>
		public void AddEntry(string name, object value)
		{
			AddEntry(name, value.ToString());
		}

		public void AddEntry(string name, IBugInfo value)
		{
			ValidationHelper.ValidateNonNullArgument(name, "name");

			// A null block is left out entirely, heading included.
			if (value == null)
				return;

			AppendLine();
			AppendLine(name);
			AppendLine(string.Empty.PadRight(NameMaxLength + 2, '-'));
			
			Offset++;

			value.WriteToText(this);

			Offset--;

			AppendLine();
		}

		public void AppendLine(string line)
		{
			for (int i = 0; i < Offset; i++)
			{
				_builder.Append(IndentString);
			}

			_builder.AppendLine(line);
		}

		/// <summary>
		/// This overload writes no indent, so blank lines carry no leading spaces.
		/// </summary>
		public void AppendLine()
		{
			_builder.AppendLine();
		}

		public override string ToString()
		{
			return _builder.ToString();
		}
	}
}
