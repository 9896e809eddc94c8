/*
 * A condition on strings that passes values containing a search text, with settings for case,
 * partial matching and the FindTextTypes mode. A null or empty text accepts every value; Clear
 * produces that state and IsAlwaysSatisfied reports it. Equality compares all four settings,
 * serialization writes them, and the Activator reads them straight into the fields.
 */
using LorsaRa.Common.Properties;
using LorsaRa.Common.Text;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Conditions
{

    public class TextCondition : Condition<string>
    {
        public TextCondition() :
            base(Resources.TextCondition)
        {
            //
        }

        public TextCondition(string text, FindTextTypes findTextTypes) :
            base(Resources.TextCondition)
        {
            _text = text;
            _textType = findTextTypes;
        }

        public bool MatchCase
        {
            set
            {
                this.SetValue(nameof(MatchCase), value != _matchCase, value, ref _matchCase);
            }
            get
            {
                return _matchCase;
            }
        }

        public bool MatchPart
        {
            set
            {
                this.SetValue(nameof(MatchPart), value != _matchPart, value, ref _matchPart);
            }
            get
            {
                return _matchPart;
            }
        }

        public string Text
        {
            set
            {
                this.SetValue(nameof(Text), value != _text, value, ref _text);
            }
            get
            {
                return _text;
            }
        }

        public FindTextTypes TextType
        {
            set
            {
                this.SetValue(nameof(TextType), value != _textType, value, ref _textType);
            }
            get
            {
                return _textType;
            }
        }

        public override void Clear()
        {
            // A null text turns the filter off.
            Text = null;
        }

        public override bool Equals(object obj)
        {
            TextCondition textCondition = obj as TextCondition;
            if (textCondition == null)
            {
                return false;
            }
            // Only these four settings are compared; state held by the base class is not.
            if (Text == textCondition.Text &&
                TextType == textCondition.TextType &&
                MatchCase == textCondition.MatchCase &&
                MatchPart == textCondition.MatchPart)
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // The hash uses TextType and Text only, which stays consistent with Equals. With an
            // empty text the hash is just the enum's integer value.
            int hash = (int)TextType;
            if (!string.IsNullOrEmpty(Text))
            {
                hash *= Text.GetHashCode();
            }
            return hash;
        }

        public override bool IsSatisfied(string value)
        {
            // This is checked before the value is used, so a null value passes while the text is
            // empty.
            if (string.IsNullOrEmpty(_text))
            {
                return true;
            }

            return value.Contains(Text, TextType, MatchCase, MatchPart);
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddValueType(MatchCase, nameof(MatchCase));
            data.AddValueType(MatchPart, nameof(MatchPart));
            data.AddReferenceType(Text, nameof(Text));
            data.AddValueType(TextType, nameof(TextType));
        }

        public override bool IsAlwaysSatisfied()
        {
            return string.IsNullOrEmpty(_text);
        }

        public new class Activator : Condition<string>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                // Fields are set directly, with no change notifications. The casts require all
                // four properties to be present with matching types.
                return new TextCondition
                {
                    _matchCase = (bool)data.GetPropertyValue(nameof(MatchCase)),
                    _matchPart = (bool)data.GetPropertyValue(nameof(MatchPart)),
                    _text = (string)data.GetPropertyValue(nameof(Text)),
                    _textType = (FindTextTypes)data.GetPropertyValue(nameof(TextType))
                };
            }
        }

        private bool _matchCase;
        /// <summary>
        /// The defaults are empty text, which accepts everything, MatchCase off, MatchPart on, and
        /// the Plain text type.
        /// </summary>
        private string _text = string.Empty;
        private bool _matchPart = true;
        private FindTextTypes _textType = FindTextTypes.Plain;
    }
}
