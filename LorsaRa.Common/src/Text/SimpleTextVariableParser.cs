using System;
using System.Collections.Generic;

namespace LorsaRa.Common.Text
{
    /// <summary>
    /// Defines simple text variable parser.
    /// </summary>
    public class SimpleTextVariableParser : ITextVariableParser
    {
        private string _leftMark = null;
        private string _rightMark = null;
        private bool _sameMarks = false;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="leftMark">Left variable mark.</param>
        /// <param name="rightMark">Right variable mark.</param>
        public SimpleTextVariableParser(string leftMark, string rightMark)
        {
            //Validate.
            if (string.IsNullOrEmpty(leftMark))
            {
                throw new ArgumentNullException("leftMark");
            }
            if (string.IsNullOrEmpty(rightMark))
            {
                throw new ArgumentNullException("rightMark");
            }

            _leftMark = leftMark;
            _rightMark = rightMark;
            // When the marks are the same, GetVariables pairs them in order, so the text between a
            // closing mark and the next opening mark is skipped.
            _sameMarks = leftMark == rightMark;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="mark">Both left and right variable marks.</param>
        public SimpleTextVariableParser(string mark) : this(mark, mark) { }

        /// <summary>
        /// Return left variable mark.
        /// </summary>
        public string LeftMark
        {
            get
            {
                return _leftMark;
            }
        }

        /// <summary>
        /// Return right variable mark.
        /// </summary>
        public string RightMark
        {
            get
            {
                return _rightMark;
            }
        }

        /// <summary>
        /// Return true if left and right marks are the same.
        /// </summary>
        public bool SameMarks
        {
            get
            {
                return _sameMarks;
            }
        }

        /// <summary>
        /// Return variables in the text.
        /// </summary>
        /// <param name="text">Text to parse.</param>
        /// <returns>List of variables.</returns>
        public IEnumerable<string> GetVariables(string text)
        {
            List<string> variables = new List<string>();

            if (!string.IsNullOrEmpty(text))
            {
                // Every part after the first follows a left mark. With different marks, "a[x]b[y"
                // splits into "a", "x]b" and "y". The part "x]b" yields [x], and "y" is dropped
                // because it has no right mark.
                string[] parts = text.Split(new string[] { LeftMark }, StringSplitOptions.None);

                for (int i = 1; i < parts.Length; i++)
                {
                    string part = parts[i];

                    // With the same mark, parts alternate between inside and outside. "a%x%b%y%"
                    // splits into "a", "x", "b", "y" and "", and this extra step moves from "x" to
                    // "y", passing over "b".
                    if (SameMarks) i++;

                    if (part.Length > 0)
                    {
                        //Check that text contains variable mark. If not, ignore.
                        string variableName = string.Empty;
                        if (SameMarks)
                        {
                            if (!text.Contains(part + RightMark)) continue;

                            variableName = part;
                        }
                        else
                        {
                            int index = part.IndexOf(RightMark);
                            // Index 0 means an empty name such as "[]", which is ignored like a
                            // missing right mark.
                            if (index <= 0) continue;

                            variableName = part.Substring(0, index);
                        }

                        // Variables keep their marks and come back in text order; a repeated
                        // variable appears once per occurrence.
                        variables.Add(LeftMark + variableName + RightMark);
                    }
                }
            }

            return variables;
        }

        /// <summary>
        /// Returns variable name
        /// </summary>
        /// <param name="variable">Variable.</param>
        /// <returns>Variable name.</returns>
        public string GetVariableName(string variable)
        {
            if (string.IsNullOrEmpty(variable))
            {
                throw new ArgumentNullException("variable");
            }
            if (!variable.StartsWith(LeftMark))
            {
                throw new ArgumentException(string.Format("\"{0}\" must start with \"{1}\".", variable, LeftMark), "variable");
            }
            if (!variable.EndsWith(RightMark))
            {
                throw new ArgumentException(string.Format("\"{0}\" must end with \"{1}\".", variable, RightMark), "variable");
            }

            // Strips both marks: "%name%" gives Substring(1, 6 - 2) = "name".
            string name = variable.Substring(LeftMark.Length, variable.Length - (RightMark.Length + LeftMark.Length));
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(string.Format("\"{0}\" does not have variable name.", variable), "variable");
            }

            return name;
        }

        #region PROPERTIES

        /// <summary>
        /// Return parser supporting variables marked using percentage sign (%).
        /// </summary>
        public static readonly SimpleTextVariableParser Percentage = new SimpleTextVariableParser("%");

        /// <summary>
        /// Return parser supporting variables marked using square brackets ([]).
        /// </summary>
        public static readonly SimpleTextVariableParser SquareBrackets = new SimpleTextVariableParser("[", "]");

        /// <summary>
        /// Return parser supporting variables marked using braces ({}).
        /// </summary>
        public static readonly SimpleTextVariableParser Braces = new SimpleTextVariableParser("{", "}");
                                                                 
        #endregion
    }
}
