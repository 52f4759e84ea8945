/*
 * Produces and orders alphabetic revision labels such as A, B, …, Z, AA. The letter sequence comes
 * from Format, or from the uppercase Latin alphabet when Format is empty. GetNextValue strips
 * leading padding and increments the label like a counter with carry over that letter sequence,
 * then pads it back with the EmptyValue character up to MinLength. RegexTemplate and Compare match
 * and order labels built this way. Format may hold only letters, and changing it resets FirstValue
 * when the old value no longer fits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Revisions
{
    public class AlphabeticRevisionLevelObject : RevisionLevelObject
    {
        internal AlphabeticRevisionLevelObject(RevisionLevelsReference reference) : base(reference)
        {
            _defaultFirstValue = "A";
        }


        public StringParameter EmptyValue => (StringParameter)this[FieldKeys.EmptyValue];

        public Int32Parameter MinLength => (Int32Parameter)this[FieldKeys.MinLength];

        /// <summary>
        /// The order of these characters defines the increment sequence: the first is the starting
        /// letter and the last one triggers a carry.
        /// </summary>
        private string PossibleLetters
        {
            get
            {
                if (string.IsNullOrEmpty(Format.Value))
                {
                    return "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
                }
                var formatValue = Format.Value;
                return formatValue;
            }
        }
        private void UpdateFirstValue()
        {
            // FirstValue is kept when it is a substring of the letter set; otherwise it becomes
            // the first letter, so "D" with Format "ABC" becomes "A".
            if(string.IsNullOrEmpty(FirstValue.Value)||!PossibleLetters.Contains(FirstValue.Value))
            {
                FirstValue.Value = PossibleLetters[0].ToString();
            }
        }
        public override string GetNextValue(string previousValue)
        {
            string newStringValue = string.Empty;
            if(previousValue == null)
            {
                newStringValue = FirstValue;
            }
            else
            {
                // Removes padding, so "__B" with EmptyValue "_" becomes "B"; with no EmptyValue
                // the empty array makes TrimStart strip leading white space instead.
                previousValue = previousValue.TrimStart((EmptyValue.Value ?? string.Empty).ToCharArray());
                // When every character is the last letter the carry runs past the leftmost
                // position, so "ZZ" gives "AAA"; an empty string after trimming also lands here
                // and gives "A".
                if(previousValue.All(v=>v==PossibleLetters.Last()))
                {
                    var previousValueLength = previousValue.Length;
                    var chars = new List<char>();
                    for (int i = 0; i <= previousValueLength; i++)
                    {
                        chars.Add(PossibleLetters.First());
                    }
                    newStringValue = new string(chars.ToArray());
                }
                else
                {
                    newStringValue = IncrementStringValue(previousValue);
                }
               
            }
            return GetStringValue(newStringValue);
        }

        /// <summary>
        /// Scans right to left for the first character that is not the last letter, advances it and
        /// resets every character to its right to the first letter: "AZZ" gives "BAA". A character
        /// outside the set has IndexOf -1, so it becomes the first letter.
        /// </summary>
        private string IncrementStringValue(string previousValue)
        {
            var chars = previousValue.ToCharArray();
            for (int i = chars.Length - 1; i >= 0; i--)
            {
                var ch = chars[i];

                if (ch != PossibleLetters.Last())
                {
                    var index = PossibleLetters.IndexOf(ch);
                    var newChar = PossibleLetters[index + 1];
                    chars[i] = newChar;
                    while ((i = i + 1) < chars.Length)
                    {
                        chars[i] = PossibleLetters.First();
                    }
                    break;
                }
            }
            return new string(chars);
        }

        /// <summary>
        /// With Format "ABC" and EmptyValue "_" this yields "_*[ABC]+", allowing any run of padding
        /// before the letters.
        /// </summary>
        public override string RegexTemplate
        {
            get
            {
                var value = "[" + PossibleLetters + "]+";
                var emptyLetter = EmptyValue.Value;
                if (!string.IsNullOrEmpty(emptyLetter))
                {
                    return Regex.Escape(emptyLetter) + "*" + value;
                }
                return value;
            }
        }

        /// <summary>
        /// Shorter labels sort first, so "Z" precedes "AA"; equal lengths fall back to
        /// string.CompareTo.
        /// </summary>
        public override int Compare(string x, string y)
        {
            if (x.Length != y.Length)
            {
                return x.Length.CompareTo(y.Length);
            }
            return x.CompareTo(y);
        }

        /// <summary>
        /// Rejects a Format such as "AB1" that contains any non-letter; values that are not strings
        /// go straight to the base check.
        /// </summary>
        public override bool CanChangeParameter(Parameter p, object newValue)
        {
            if (p.ParameterInfo == Format.ParameterInfo)
            {
                if (newValue is string str)
                {
                    var containSymbolsOtherThanLetters = str.Any(ch => !char.IsLetter(ch));
                    if (containSymbolsOtherThanLetters)
                    {
                        return false;
                    }
                }
            }
            return base.CanChangeParameter(p, newValue);
        }

        protected override void OnParameterChanged(Parameter p, object oldValue)
        {
            if (p.ParameterInfo == Format.ParameterInfo)
            {
                UpdateFirstValue();
            }
            base.OnParameterChanged(p, oldValue);
        }
        /// <summary>
        /// Pads only when EmptyValue is non-empty and MinLength is positive, using just its first
        /// character: "B" with "_" and MinLength 3 gives "__B". Longer values are not truncated.
        /// </summary>
        private string GetStringValue(string stringValue)
        {
            var emptyLetter = EmptyValue.Value;
            if(string.IsNullOrEmpty(emptyLetter))
            {
                return stringValue;
            }

            var minLength = MinLength.Value;
            if (minLength <= 0)
            {
                return stringValue;
            }
            return stringValue.PadLeft(minLength, emptyLetter[0]);
        }
    }
}
