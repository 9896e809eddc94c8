using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Text.RegularExpressions;

namespace LorsaRa.Common.Text
{
    /// <summary>
    /// Defines list of text matches.
    /// </summary>
    public class TextMatchList : ReadOnlyCollection<TextMatch>
    {
        private string _fullText = null;
        private string _matchPattern = null;
        private RegexOptions _regexOptions = RegexOptions.None;
        private bool _resultInversion = false;
        private bool _allowEmptyResult = false;
        private bool _matchPart = true;

        /// <summary>
        /// See <see cref="FullText"/>.
        /// </summary>
        public string FullText
        {
            get
            {
                return _fullText;
            }
            set
            {
                if (_fullText == value) return;

                _fullText = value;
                this.Init();
            }
        }

        /// <summary>
        /// See <see cref="MatchPattern"/>.
        /// </summary>
        public string MatchPattern
        {
            get
            {
                return _matchPattern;
            }
            set
            {
                if (_matchPattern == value) return;

                _matchPattern = value;
                this.Init();
            }
        }

        /// <summary>
        /// See <see cref="RegexOptions"/>.
        /// </summary>
        public RegexOptions RegexOptions
        {
            get
            {
                return _regexOptions;
            }
            set
            {
                if (_regexOptions == value) return;

                _regexOptions = value;
                this.Init();
            }
        }

        /// <summary>
        /// See <see cref="ResultInversion"/>.
        /// </summary>
        public bool ResultInversion
        {
            get
            {
                return _resultInversion;
            }
            set
            {
                if (_resultInversion == value) return;

                _resultInversion = value;
                this.Init();
            }
        }

        /// <summary>
        /// Returns true if empty results are allowed.
        /// </summary>
        public bool AllowEmptyResult
        {
            get
            {
                return _allowEmptyResult;
            }
            set
            {
                if (_allowEmptyResult == value) return;

                _allowEmptyResult = value;
                this.Init();
            }
        }

        /// <summary>
        /// Returns true if pattern can match a part of text. Otherwise whole text must be matched.
        /// </summary>
        public bool MatchPart
        {
            get
            {
                return _matchPart;
            }
            set
            {
                if (_matchPart == value) return;

                _matchPart = value;
                this.Init();
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fullText">Full text.</param>
        /// <param name="matchPattern">Regex match pattern.</param>
        /// <param name="regexOptions">Regex match options.</param>
        /// <param name="resultInversion">If true, inversion of match results is retunred.</param>
        /// <param name="allowEmptyResult">If true, empty result is allowed.</param>
        /// <param name="matchPart">If true, matching can match part of text. Otherwise whole text must match.</param>
        public TextMatchList(
            string fullText,
            string matchPattern,
            RegexOptions regexOptions,
            bool resultInversion,
            bool allowEmptyResult,
            bool matchPart) : base(new List<TextMatch>())
        {
            _fullText = fullText;

            _matchPattern = matchPattern;
            _regexOptions = regexOptions;
            _resultInversion = resultInversion;
            _allowEmptyResult = allowEmptyResult;
            _matchPart = matchPart;

            this.Init();
        }

        /// <summary>
        /// Replace match occurences with input text.
        /// </summary>
        /// <param name="replaceText">Text that replaces matched text.</param>
        /// <returns></returns>
        public string Replace(string replaceText)
        {
            string text = this.FullText;
            StringBuilder builder = new StringBuilder();

            //Replace match ocurences. Add rest of text after last match.
            int i = 0;
            foreach (TextMatch match in this)
            {
                //An empty match at the end of text has index -1 (not valid), so it is replaced at the text end.
                int index = match.IsValid ? match.Index : text.Length;
                int length = index - i;
                if (length > 0)
                {
                    builder.Append(text.Substring(i, length));
                }

                i = index + match.Length;

                builder.Append(replaceText);
            }
            if (i < text.Length)
            {
                builder.Append(text.Substring(i));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Initialize list.
        /// </summary>
        private void Init()
        {
            //Get matches for full text collection.
            var matches = Regex.Matches(this.FullText, this.MatchPattern, this.RegexOptions);
            this.Items.Clear();

            //Create text matches.
            int n = matches.Count;
            Match previousMatch = null;
            for (int i = 0; i <= n; ++i)
            {
                //Get match. Don't allow empty matches.
                Match match;
                if (i < n)
                {
                    match = matches[i];

                    if (!this.AllowEmptyResult) //Check empty match.
                    {
                        if (match.Length == 0) continue;
                    }

                    if (!this.MatchPart) //If we dont match part, pattern must match whole text.
                    {
                        if(match.Index != 0) continue;
                        if(match.Length != this.FullText.Length) continue;
                    }
                }
                else
                {
                    match = null;
                }

                //If we return result inversion, create text matches from each interval.
                if(this.ResultInversion)
                {
                    TextMatch textMatch = new TextMatch(this.FullText, previousMatch, match);
                    previousMatch = match;

                    if (textMatch.IsValid) //Check if match starts inside of full text.
                    {
                        //Add if it's valid. If we allow empty results, don't check if it's empty.
                        if (this.AllowEmptyResult || textMatch.Length > 0)
                        {
                            this.Items.Add(textMatch);
                        }
                    }
                }
                //If we don't return result inversion, add match.
                else
                {
                    if(match != null)
                    {
                        this.Items.Add(new TextMatch(this.FullText, match));
                    }
                }
            }
        }
    }
}
