/*
 * Lets date-time fields be searched by substring. Values are turned into text in a fixed format
 * and passed to the inherited string-contains logic for local checks. For the server, the same
 * text is sent in a ContainsDateTime term. ConvertToString is the one conversion used by
 * comparison, serialization and validation, so changing it changes all three at once.
 */
using System;

using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;
using TermGroupItem = SelroLia.DOCs.Data.Search.TermGroupItem;

namespace SelroLia.DOCs.Model.Internal.Search
{
	internal class DateTimeContainsSubstringOperator : ContainsSubstringOperator, ISupportSecondOperatorCustomValue
    {
        /// <summary>
        /// Two-digit day and month, four-digit year and a 24-hour clock; as a static non-readonly
        /// field, it is shared by this class and its subclass.
        /// </summary>
        internal static string DateTimeFormat = "dd.MM.yyyy HH:mm:ss";

        public override string ToString()
		{
			return Texts.ContainsOperationText;
		}

		internal override OperationType ServerOperationType => OperationType.ContainsDateTime;
		public override ComparisonOperatorType Type => ComparisonOperatorType.ContainsSubstring;

        public override bool Compare(object firstOperand, object secondOperand)
        {
            // Only a DateTime first operand is converted; a first operand of another type goes to
            // the base unchanged.
            if (firstOperand is DateTime)
                firstOperand = ConvertToString(firstOperand);

            // The second operand is always converted, so a second operand that is neither a string
            // nor a DateTime becomes the empty string.
            secondOperand = ConvertToString(secondOperand);

            return base.Compare(firstOperand, secondOperand);
        }

        internal override TermGroupItem GetServerItem(Term source, MacroContext formulaContext)
		{
			if (!SupportsSecondOperand)
			{
				throw new NotImplementedException();
			}

			var mask = ConvertToString(source.GetValueForSearch(formulaContext));

			// ConvertToString maps null, an unsupported type and a real empty string all to the
			// empty string, so this check rejects all three.
			if (string.IsNullOrEmpty(mask))
			{
				throw new ArgumentNullException(nameof(mask));
			}

			var extSearchTerm = source.CreateSearchTerm();

			extSearchTerm.Operation = ServerOperationType;
			extSearchTerm.Second = ValueOperand.Create(mask);

			return extSearchTerm;
		}

        string ISupportSecondOperatorCustomValue.SerializeTermValue(object value, ObjectSerializationMode? mode)
        {
            return ConvertToString(value);
        }

        object ISupportSecondOperatorCustomValue.ParseTermValue(string value)
        {
            // Parsing keeps the text as it is and rebuilds no DateTime, so a stored value comes
            // back as a string.
            return value;
        }

        bool ISupportSecondOperatorCustomValue.IsValidTermValue(object value, Term term, bool throwOnError)
        {
            // Uses the same conversion, so only non-empty strings and DateTime values pass; with
            // throwOnError set, the others raise InvalidCastException instead of returning false.
            if (String.IsNullOrEmpty(ConvertToString(value)))
            {
                if (!throwOnError)
                    return false;

                throw new InvalidCastException();
            }

            return true;
        }

        /// <summary>
        /// Null and unsupported types map to the empty string instead of throwing.
        /// </summary>
        private static string ConvertToString(object value)
        {
            if (value == null)
                return string.Empty;

            if (value is string)
                return (string)value;

            if (value is DateTime)
                return ((DateTime)value).ToString(DateTimeFormat);

            return string.Empty;
        }
    }
}
