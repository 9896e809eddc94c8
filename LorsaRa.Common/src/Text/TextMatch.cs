using System;
using System.Text.RegularExpressions;

namespace LorsaRa.Common.Text
{
    /// <summary>
    /// Defines class containing regex match interval.
    /// </summary>
    public class TextMatch : IEquatable<TextMatch>
    {
        private string _fullText = null;

        /// <summary>
        /// When MatchFrom and MatchTo are the same object, the interval is that match. Otherwise it
        /// runs from the end of MatchFrom to the start of MatchTo, which is how gaps between
        /// matches are described.
        /// </summary>
        private Match _matchTo = null;
        private Match _matchFrom = null;

        /// <summary>
        /// Return match value.
        /// </summary>
        public string Value
        {
            get
            {
                //Check index - check that from and to are found.
                int index = this.Index;
                // Null when Index is invalid; a zero length gives an empty string.
                if (index < 0) return null;

                //Check length - check that custom match is in full text.
                int length = this.Length;
                if (length < 0) return null;

                return this.FullText.Substring(index, length);
            }
        }

        /// <summary>
        /// Return match index in full text. Returns -1 if invalid.
        /// </summary>
        public int Index
        {
            get
            {
                //Get index.
                int index = -1;
                if (this.MatchFrom != null)
                {
                    if (object.ReferenceEquals(this.MatchFrom, this.MatchTo))
                    {
                        index = this.MatchFrom.Index;
                    }
                    else
                    {
                        index = this.MatchFrom.Index + this.MatchFrom.Length;
                    }
                }
                else
                {
                    // With no start match, the interval begins at the start of the text.
                    index = 0;
                }

                //Validate.
                if (this.FullText == null || this.FullText.Length <= index)
                {
                    // An index at or past the end makes the match invalid. That includes every
                    // index on an empty or null text and an empty match at the very end.
                    return -1;
                }

                return index;
            }
        }

        /// <summary>
        /// Return match length. Returns 0 if invalid.
        /// </summary>
        public int Length
        {
            get
            {
                //Validate.
                int index = this.Index;
                if (index < 0) return 0;

                //Get length.
                int length = 0;
                if (this.MatchTo != null)
                {
                    if (object.ReferenceEquals(this.MatchFrom, this.MatchTo))
                    {
                        length = this.MatchFrom.Length;
                    }
                    else
                    {
                        // Example: in "ab,cd,ef" with MatchFrom the comma at 2 and MatchTo the
                        // comma at 5, Index is 3 and Length is 5 - 3 = 2, giving "cd".
                        length = this.MatchTo.Index - index;
                    }
                }
                else
                {
                    // With no end match, the interval runs to the end of the text.
                    length = this.FullText.Length - index;
                }

                //Validate.
                if (length < 0 || this.FullText.Length < (index + length))
                {
                    // Invalid lengths are reported as 0, never as negative values.
                    return 0;
                }

                return length;
            }
        }

        /// <summary>
        /// Return true if this object is valid, i.e. it starts inside of full text.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return this.Index >= 0;
            }
        }

        /// <summary>
        /// Return true if this object matches whole fulll text.
        /// </summary>
        public bool IsFullTextMatch
        {
            get
            {
                return this.FullText.Length == this.Length;
            }
        }

        /// <summary>
        /// Return full string.
        /// </summary>
        public string FullText
        {
            get
            {
                return _fullText;
            }
        }

        /// <summary>
        /// Return regex match result containing start of match interval.
        /// </summary>
        public Match MatchFrom
        {
            get
            {
                return _matchFrom;
            }
        }

        /// <summary>
        /// Return regex match result containing end of match interval.
        /// </summary>
        public Match MatchTo
        {
            get
            {
                return _matchTo;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fullText">Full text.</param>
        /// <param name="matchFrom">Start of match interval.</param>
        /// <param name="matchTo">End of match interval.</param>
        public TextMatch(string fullText, Match matchFrom, Match matchTo)
        {
            _fullText = fullText;

            _matchFrom = matchFrom;
            _matchTo = matchTo;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fullText">Full text.</param>
        /// <param name="match">Start and end of match interval.</param>
        public TextMatch(string fullText, Match match) : this(fullText, match, match)
        {

        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fullText">Full text.</param>
        public TextMatch(string fullText) : this(fullText, null)
        {

        }

        #region IEquatable implementation
        /// <summary>
        /// Returns true if input text match is equal to this text match.
        /// </summary>
        /// <param name="other">Text to compare with.</param>
        /// <returns>True if input text match is equal to this text match.</returns>
        public bool Equals(TextMatch other)
        {
            if (other == null) return false;

            // Compares the text and the resulting span only, so matches built from different Match
            // objects that cover the same span are equal.
            return this.FullText == other.FullText
                && this.Index == other.Index
                && this.Length == other.Length;
        }
        #endregion
    }
}
