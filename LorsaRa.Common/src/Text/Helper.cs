/*
 * Provides text helpers built on two mechanisms: variable expansion and pattern search or replace.
 * Variable expansion asks a parser (DefaultParser unless one is passed) for the variable tokens in
 * a text, resolves each token's name through the ordered VariableValueProviders list, expands the
 * value recursively and substitutes it. The static constructor sets the default parser and
 * registers the constant provider before any member runs. Search and replace turn a plain,
 * wildcard or regular-expression value into a regex pattern; the Contains and Replace overloads
 * funnel into FindOrReplace, except the simplest Contains, which uses the lighter Find. Smaller
 * helpers cover multi-character replacement, hex output and generic formatting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace LorsaRa.Common.Text
{
    /// <summary>
    /// The parser and provider list are static, so a change made through DefaultParser or Register
    /// affects every later call in the process.
    /// </summary>
    public static class Helper
    {
        #region Constructors

        /// <summary>
        /// The constant provider is registered first, so its values win over providers registered
        /// later.
        /// </summary>
        static Helper()
        {
            // Writes the backing field directly, skipping the setter's null check; this parser is
            // used whenever a caller passes no parser.
            _defaultParser = SimpleTextVariableParser.Percentage;

            Register(ConstantVariableValueProvider.Instance);
        }

        #endregion Constructors

        #region Fields

        /// <summary>
        /// The list is public and mutable, so callers can add, remove or reorder providers directly
        /// and bypass Register's duplicate check. List order is lookup priority.
        /// </summary>
        public static readonly IList<IVariableValueProvider> VariableValueProviders =
            new List<IVariableValueProvider>();

        #endregion Fields

        #region Properties

        public static ITextVariableParser DefaultParser
        {
            get { return _defaultParser; }
            set
            {
                // Refusing null means ReplaceVariables always has a parser to fall back on.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(DefaultParser));
                }

                _defaultParser = value;
            }
        }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Replaces every one of the given characters with the same new character.
        /// </summary>
        public static string Replace(this String text, Char newChar, params Char[] oldChars)
        {
            // A null text yields an empty builder, so the result is an empty string rather than an
            // exception.
            StringBuilder builder = new StringBuilder(text);

            // Every old character maps to the same new one, so their order does not change the
            // result; for example, "a-b_c" with '-' and '_' replaced by ' ' gives "a b c".
            foreach (Char oldChar in oldChars)
            {
                builder.Replace(oldChar, newChar);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Variables with no value are left in the text unchanged; values are expanded recursively,
        /// so a value may itself contain variables.
        /// </summary>
        public static string ReplaceVariables(this string text, ITextVariableParser parser = null)
        {
            if (parser == null)
            {
                parser = DefaultParser;
            }

            string variableValue;

            // The full token is what gets replaced in the text, while only the name taken from it
            // by GetVariableName is looked up.
            foreach (string variable in parser.GetVariables(text))
            {
                variableValue = GetVariableValue(parser.GetVariableName(variable));
                // Null means no provider knows the name, so the token stays in the text as
                // written.
                if (variableValue != null)
                {
                    // A value that refers back to its own variable recurses without end.
                    variableValue = ReplaceVariables(variableValue, parser);
                    // Every occurrence of the token is replaced at once, so a token listed again
                    // by the parser later finds nothing left and is a no-op.
                    ReplaceVariable(ref text, variable, variableValue);
                }
            }

            return text;
        }

        /// <summary>
        /// Non-string values are converted to text with the invariant culture, expanded, and
        /// converted back to their own type.
        /// </summary>
        public static object ReplaceVariables(object value, ITextVariableParser parser = null)
        {
            // Strings are expanded directly; null and values that fail the TypeHelper check are
            // returned unchanged.
            if (value is string)
            {
                value = ReplaceVariables((string) value, parser);
            }
            else if (value != null && TypeHelper.CanConvertTo(typeof(string), value.GetType(), null, null))
            {
                // Both conversions use the invariant culture, so the text form and its parse back
                // do not depend on the current culture.
                value = TypeHelper.ConvertTo(
                    ReplaceVariables(
                        (string) TypeHelper.ConvertTo(value, typeof(string), null, null, CultureInfo.InvariantCulture),
                        parser),
                    value.GetType(), null, null, CultureInfo.InvariantCulture);
            }

            return value;
        }

        /// <summary>
        /// Empty text is left as is; an empty variable name throws.
        /// </summary>
        public static void ReplaceVariable(ref string text, string variable, string variableValue)
        {
            // Returns before the variable is checked, so empty text never throws even with an
            // empty variable.
            if (String.IsNullOrEmpty(text))
            {
                return;
            }

            if (String.IsNullOrEmpty(variable))
            {
                throw new ArgumentNullException(nameof(variable));
            }

            // String.Replace swaps every occurrence; a null variableValue would remove the token
            // instead.
            if (text.Contains(variable))
            {
                text = text.Replace(variable, variableValue);
            }
        }

        /// <summary>
        /// Asks each registered provider in order and returns the first non-null value as text, or
        /// null when none knows the name.
        /// </summary>
        public static string GetVariableValue(string variableName)
        {
            // An empty name throws instead of returning null, so a parser that yields an empty
            // name makes ReplaceVariables throw.
            if (String.IsNullOrEmpty(variableName))
            {
                throw new ArgumentNullException(nameof(variableName));
            }

            object variableValue = null;

            // A provider returning null passes the name on to the next one; null entries in the
            // list are skipped.
            foreach (var valueProvider in VariableValueProviders)
            {
                if (valueProvider != null)
                {
                    variableValue = valueProvider.GetValue(variableName);

                    if (variableValue != null)
                    {
                        break;
                    }
                }
            }

            if (variableValue != null)
            {
                // Uses the value's own ToString, so numbers here follow the current culture,
                // unlike the invariant conversion in ReplaceVariables(object).
                return variableValue.ToString();
            }

            return null;
        }

        /// <summary>
        /// A provider already in the list is not added twice.
        /// </summary>
        public static void Register(this IVariableValueProvider provider)
        {
            // Uses the list's default equality, so two distinct provider objects that are equal
            // are treated as the same provider.
            if (!VariableValueProviders.Contains(provider))
            {
                VariableValueProviders.Add(provider);
            }
        }

        /// <summary>
        /// Returns only whether the value is found, without building the match list.
        /// </summary>
        public static bool Contains(this string text,
            string value,
            FindTextTypes valueType,
            bool matchCase = false,
            bool matchPart = true)
        {
            // Find neither negates nor builds a TextMatchList.
            return Find(text, value, valueType, matchCase, matchPart);
        }

        /// <summary>
        /// Also returns the matches, unless the single match is the whole text.
        /// </summary>
        public static bool Contains(this string text,
            string value,
            FindTextTypes valueType,
            out TextMatchList matches,
            bool matchCase = false,
            bool matchPart = true,
            bool isNegated = false)
        {
            // replace is false and fillMatches true, so the text is left unchanged and only the
            // matches are returned.
            return FindOrReplace(ref text, value, valueType, false, null, true, out matches,
                matchCase, matchPart, isNegated);
        }

        public static string Replace(this string text,
            string value,
            FindTextTypes valueType,
            string replacementValue,
            bool matchCase = false,
            bool matchPart = true,
            bool isNegated = false)
        {
            TextMatchList matches;
            // fillMatches is false, so FindOrReplace sets the matches to null and they are
            // discarded.
            FindOrReplace(ref text, value, valueType, true, replacementValue, false, out matches,
                matchCase, matchPart, isNegated);
            return text;
        }

        public static string Replace(this string text,
            string value,
            FindTextTypes valueType,
            string replacementValue,
            out TextMatchList matches,
            bool matchCase = false,
            bool matchPart = true,
            bool isNegated = false)
        {
            // The text is returned unchanged when nothing matches.
            FindOrReplace(ref text, value, valueType, true, replacementValue, true, out matches,
                matchCase, matchPart, isNegated);
            return text;
        }

        /// <summary>
        /// Each byte is written without padding, so bytes below 16 give one digit; for example,
        /// 0x0A and 0xFF give "aff".
        /// </summary>
        public static string ToHex(this IEnumerable<byte> bytes, bool capitals)
        {
            StringBuilder hex = new StringBuilder();
            foreach (byte chr in bytes)
            {
                hex.Append((capitals ? chr.ToString("X") : chr.ToString("x")));
            }

            return hex.ToString();
        }

        /// <summary>
        /// Formattable items use their own formatting; for other items the format is wrapped as
        /// "{0:format}", for example "N2" gives "{0:N2}".
        /// </summary>
        public static string Format<T>(this T item, string format = null, IFormatProvider formatProvider = null)
        {
            // Formattable items get the format and provider as given; with both null this is the
            // type's default ToString output.
            if (item is IFormattable formattable)
            {
                return formattable.ToString(format, formatProvider);
            }

            format = String.Format("{{0:{0}}}", format);

            if (formatProvider == null)
            {
                return String.Format(format, item);
            }

            return String.Format(formatProvider, format, item);
        }

        #endregion Public methods

        #region Private fields

        private static ITextVariableParser _defaultParser;

        #endregion Private fields

        #region Private methods

        /// <summary>
        /// Shared search and replace; the flags choose whether to replace and whether to return
        /// matches.
        /// </summary>
        private static bool FindOrReplace(ref string text, string value, FindTextTypes valueType, bool replace,
            string replacementValue,
            bool fillMatches, out TextMatchList matches,
            bool matchCase = false, bool matchPart = true,
            bool isNegated = false)
        {
            bool contains = false;
            matches = null;

            // In this branch nothing is ever replaced and matches stays null, whatever the flags;
            // only the negation is applied.
            if (String.IsNullOrEmpty(value) || String.IsNullOrEmpty(text))
            {
                // With partial matching an empty value is found in any non-null text.
                if (matchPart && value == String.Empty && text != null)
                {
                    contains = true;
                }
                else
                {
                    // For example, an empty value against empty text with matchPart false gives
                    // true, and "abc" against empty text gives false.
                    contains = value.Equals(text);
                }

                if (isNegated)
                {
                    contains = !contains;
                }
            }
            else if (valueType == FindTextTypes.Plain && !matchPart)
            {
                // Whole-text comparison is ordinal, ignoring case unless matchCase; for example,
                // "ABC" equals "abc" by default.
                contains = String.Equals(value, text, matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
                if (isNegated)
                {
                    contains = !contains;
                }

                // After negation, contains is true when the text differs, so a negated replace
                // swaps the whole text only when it does not equal the value.
                if (contains && replace)
                {
                    text = replacementValue;
                }
            }
            else
            {
                // Singleline lets "." match newlines, so a "*" wildcard can span lines.
                RegexOptions options = RegexOptions.Singleline | (matchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
                String pattern = String.Empty;

                switch (valueType)
                {
                    case FindTextTypes.Plain:
                        {
                            // Escaping makes metacharacters literal; for example, "a.b" becomes
                            // "a\.b".
                            pattern = Regex.Escape(value);
                        }
                        break;
                    // Wildcards become a regex: "?" matches one character and "*" any run; for
                    // example, "a?b*c" becomes "a.b.*c".
                    case FindTextTypes.WildCards:
                        {
                            // Splitting on both wildcard characters; for example, "a?b*c" gives
                            // the parts "a", "b" and "c".
                            String[] parts = value.Split("?*".ToCharArray());

                            // One part means the value has no wildcards, so it is treated like
                            // plain text.
                            if (parts.Length == 1)
                            {
                                pattern = Regex.Escape(parts[0]);
                            }
                            else
                            {
                                String part;
                                int partCount = parts.Length;
                                int offset = 0;
                                StringBuilder builder = new StringBuilder(value.Length + parts.Length);
                                for (int i = 0; i < partCount; i++)
                                {
                                    part = parts[i];
                                    builder.Append(Regex.Escape(part));

                                    // The last part has no wildcard after it, so nothing is
                                    // appended.
                                    if (i == partCount - 1)
                                    {
                                        break;
                                    }

                                    // The offset walks the original value to tell whether the
                                    // split was made at "?" or "*".
                                    offset = offset + part.Length;
                                    builder.Append('.');

                                    // Tracing "a?b*c": after "a" the offset is 1 and points at
                                    // '?', giving "."; after "b" it is 3 and points at '*', giving
                                    // ".*". Adjacent wildcards give empty parts, so "**" becomes
                                    // ".*.*".
                                    if (value[offset] == '*')
                                    {
                                        builder.Append('*');
                                    }

                                    // Steps past the wildcard character itself, which the split
                                    // removed from the parts.
                                    offset++;
                                }

                                pattern = builder.ToString();
                            }
                        }
                        break;
                    // A regular expression is used as given, so a bad pattern throws from the
                    // regex engine.
                    case FindTextTypes.RegularExpression:
                        {
                            pattern = value;
                        }
                        break;
                }

                // Negation and partial matching are handed to TextMatchList here, while the
                // branches above apply them inline.
                matches = new TextMatchList(text, pattern,
                    options, isNegated, true, matchPart);
                contains = matches.Count > 0;

                if (contains && replace)
                {
                    // The match list builds the replaced text, so a replacement only happens when
                    // at least one match was found.
                    text = matches.Replace(replacementValue);
                }

                // Matches are dropped when not asked for, or when one match covers the whole text.
                if (!fillMatches || (matches.Count == 1 && matches[0].IsFullTextMatch))
                {
                    matches = null;
                }
            }

            return contains;
        }

        /// <summary>
        /// Same tests as FindOrReplace, but only returns whether the value is found.
        /// </summary>
        private static bool Find(string text,
            string value,
            FindTextTypes valueType,
            bool matchCase = false, bool matchPart = true)
        {
            bool contains = false;

            // Same empty-input rule as FindOrReplace, but with no negation.
            if (String.IsNullOrEmpty(value) || String.IsNullOrEmpty(text))
            {
                if (matchPart && value == String.Empty && text != null)
                {
                    contains = true;
                }
                else
                {
                    contains = value.Equals(text);
                }
            }
            else if (valueType == FindTextTypes.Plain && !matchPart)
            {
                // Same ordinal whole-text comparison as in FindOrReplace.
                contains = String.Equals(value, text, matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                RegexOptions options = RegexOptions.Singleline | (matchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
                String pattern = String.Empty;

                switch (valueType)
                {
                    case FindTextTypes.Plain:
                        {
                            pattern = Regex.Escape(value);
                        }
                        break;
                    // Same wildcard-to-regex conversion as in FindOrReplace, so the two must be
                    // changed together.
                    case FindTextTypes.WildCards:
                        {
                            String[] parts = value.Split("?*".ToCharArray());

                            if (parts.Length == 1)
                            {
                                pattern = Regex.Escape(parts[0]);
                            }
                            else
                            {
                                String part;
                                int partCount = parts.Length;
                                int offset = 0;
                                StringBuilder builder = new StringBuilder(value.Length + parts.Length);
                                for (int i = 0; i < partCount; i++)
                                {
                                    part = parts[i];
                                    builder.Append(Regex.Escape(part));

                                    if (i == partCount - 1)
                                    {
                                        break;
                                    }

                                    offset = offset + part.Length;
                                    builder.Append('.');

                                    if (value[offset] == '*')
                                    {
                                        builder.Append('*');
                                    }

                                    offset++;
                                }

                                pattern = builder.ToString();
                            }
                        }
                        break;
                    case FindTextTypes.RegularExpression:
                        {
                            pattern = value;
                        }
                        break;
                }

                // Whole-text matching anchors the pattern at both ends; the group keeps an
                // alternation inside the anchors, so "x|y" becomes "\A(?:x|y)\z" and matches only
                // the whole text "x" or "y".
                if (!matchPart)
                {
                    pattern = @"\A(?:" + pattern + @")\z";
                }

                // A regular-expression value is used unescaped, so a malformed pattern throws
                // here.
                contains = Regex.IsMatch(text, pattern, options);
            }

            return contains;
        }

        #endregion Private methods
    }
}
