namespace LorsaRa.Data
{
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Rows of text whose fields are separated by semicolons; a field in double quotes may hold
    /// separators, and a doubled quote inside it stands for one quote.
    /// </summary>
    public class CsvDataSource
    {
        public const char Separator = ';';

        /// <summary>
        /// Adds the fields of one row to values; value is the buffer reused between rows.
        /// </summary>
        public static void SplitLine(string text, IList<string> values, ref StringBuilder value)
        {
            if (value == null)
                value = new StringBuilder();
            else
                value.Clear();

            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '"')
                {
                    if (quoted && i + 1 < text.Length && text[i + 1] == '"')
                        value.Append(text[++i]);
                    else
                        quoted = !quoted;
                }
                else if (c == Separator && !quoted)
                {
                    values.Add(value.ToString());
                    value.Clear();
                }
                else
                    value.Append(c);
            }
            values.Add(value.ToString());
        }
    }
}
