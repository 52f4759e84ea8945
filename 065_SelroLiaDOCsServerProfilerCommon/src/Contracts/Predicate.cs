/*
 * Builds the text of one SQL condition from a field, an operation and one or two values. The Value
 * setters keep the raw text for building and a converted form for reading, where dates and decimal
 * seconds become tick counts. Build then emits a fragment with a leading space, or applies a
 * custom format instead.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.ServerProfiler.Common.Contracts
{
    public sealed class Predicate
    {
        public string Table { get; set; }
        public string Field { get; set; }
        private string _value;
        private string _value2;
        private string _originalValue;
        private string _originalValue2;

        /// <summary>
        /// Must be set before Value or Value2, since the conversion runs inside their setters and
        /// is not redone when DataType changes.
        /// </summary>
        public Type DataType { get; set; } = typeof(string);

        public string Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._originalValue = value;
                this._value = this.GetStringValue(value);
            }
        }
        public string Value2
        {
            get
            {
                return this._value2;
            }
            set
            {
                this._originalValue2 = value;
                this._value2 = this.GetStringValue(value);
            }
        }
        public string CustomString { get; set; }
        public PredicateType PredicateType { get; set; }
        public PredicateOperation Operation { get; set; }

        public string Build()
        {
            // A custom format replaces the operation switch and receives the field and both
            // unconverted values.
            if (!string.IsNullOrEmpty(CustomString))
            {
                return CustomString.FormatWith(null, this.Field, this._originalValue, this._originalValue2);
            }

            var value = string.Empty;
            if (this.Operation == PredicateOperation.Like &&
                !string.IsNullOrEmpty(this._originalValue2))
            {
                this._originalValue2 = this._originalValue2.Replace("\"", "\\u0022");
            }

            // An operation outside these four leaves the result empty. With Table "t", Field "f"
            // and value "a'b", Starts yields " t.f like 'a''b%'".
            switch (this.Operation)
            {
                case PredicateOperation.Like:
                    value = string.IsNullOrEmpty(this.Table) ?
                        " " + Field + " like '%" + Escape(this._originalValue) + "%'" :
                        " " + this.Table + "." + this.Field + " like '%" + Escape(this._originalValue) + "%'";
                    break;
                case PredicateOperation.Starts:
                    value = string.IsNullOrEmpty(this.Table) ?
                        " " + this.Field + " like '" + Escape(this._originalValue) + "%'" :
                        " " + this.Table + "." + this.Field + " like '" + Escape(this._originalValue) + "%'";
                    break;
                case PredicateOperation.Equals:
                    value = string.IsNullOrEmpty(this.Table) ?
                        " " + this.Field + " = '" + Escape(this._originalValue) + "'" :
                        " " + this.Table + "." + this.Field + " = '" + Escape(this._originalValue) + "'";
                    break;
                // The lower bound is the raw first value, unquoted and unescaped, while the upper
                // bound is the converted Value2, so for dates it is a tick count.
                case PredicateOperation.Between:
                    value = string.IsNullOrEmpty(this.Table) ?
                        " " + this.Field + " between " + this._originalValue + " and " + this.Value2 :
                        " " + this.Table + "." + this.Field + " between " + this._originalValue + " and " + this.Value2;
                    break;
            }

            return value;
        }

        /// <summary>
        /// Doubles single quotes, so "it's" becomes "it''s"; null stays null.
        /// </summary>
        private static string Escape(string value)
        {
            return value?.Replace("'", "''");
        }

        private string GetStringValue(string value)
        {
            // Null or empty input converts to null rather than to "0".
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            string res;
            if (this.DataType == typeof(DateTime))
            {
                // A parsed date becomes its tick count; text that fails to parse becomes "0".
                res = DateTime.TryParse(value, out DateTime dateTime) ? dateTime.Ticks.ToString() : "0";
            }
            else if (this.DataType == typeof(double))
            {
                // Dots become commas before parsing; a parsed 2 seconds becomes 20000000 ticks,
                // and unparsable text becomes "0".
                res = double.TryParse(value.Replace('.', ','), out double time) ?
                    TimeSpan.FromSeconds(time).Ticks.ToString() :
                    "0";
            }
            else
            {
                res = value;
            }

            return res;
        }
    }
}
