/*
 * Matches date, time or date-time values against a text mask, both in local comparisons and in
 * server search terms. Every operand passes through ConvertToMask, so both sides reach the base
 * mask match in the same layout. A DateTime is formatted according to MaskMode. A string in
 * day.month.year order is rearranged into year-month-day order. GetServerItem builds the server
 * term from the converted mask and adds a '%' wildcard that depends on the mode. ParseTermValue
 * performs the reverse rearrangement and turns stored year-month-day text back into day.month.year
 * order.
 */
using System;
using System.Linq;
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Search;
using TermGroupItem = SelroLia.DOCs.Data.Search.TermGroupItem;
using SearchTerm = SelroLia.DOCs.Data.Search.SearchTerm;

namespace SelroLia.DOCs.Model.Internal.Search
{
    internal abstract class BaseDateTimeMaskMatchOperator : MatchMaskOperator, ISupportSecondOperatorCustomValue
    {
        /// <summary>
        /// MaskMode is assigned only here because its setter is private, so ConvertToMask and
        /// GetServerItem see the same mode for the whole life of the instance.
        /// </summary>
        public BaseDateTimeMaskMatchOperator( DateTimeMaskMode mode )
        {
            MaskMode = mode;
        }

        internal DateTimeMaskMode MaskMode
        {
            get;
            private set;
        }

        public override ComparisonOperatorType Type => ComparisonOperatorType.MatchMask;

        /// <summary>
        /// Only a DateTime first operand is converted, and any other first operand reaches the base
        /// match unchanged. The second operand is always converted, so a null mask becomes an empty
        /// string.
        /// </summary>
        public override bool Compare( object firstOperand, object secondOperand )
        {
            if ( firstOperand is DateTime )
                firstOperand = ConvertToMask( firstOperand );

			secondOperand = ConvertToMask( secondOperand );

			return base.Compare( firstOperand, secondOperand );
        }

        internal override TermGroupItem GetServerItem( Term source, MacroContext formulaContext )
        {
            // A server term needs both a second operand and a concrete mode. With a None mode,
            // ConvertToMask would turn a DateTime into an empty mask.
            if ( !SupportsSecondOperand )
                throw new NotImplementedException();

            if ( MaskMode == DateTimeMaskMode.None )
                throw new NotImplementedException();

            object value = source.GetValueForSearch( formulaContext );

            string mask = ConvertToMask( value );

            // An empty mask comes from a null value, an empty string or a value that is neither a
            // string nor a DateTime. Any of these is rejected before a term is created.
            if ( String.IsNullOrEmpty( mask ) )
                throw new ArgumentNullException( "mask" );

            // A Date mask of the form yyyy-MM-dd becomes yyyy-MM-dd%, so it matches whatever time
            // follows the date. A Time mask HH:mm:ss becomes %HH:mm:ss. DateTime mode adds no
            // wildcard.
            if ( MaskMode == DateTimeMaskMode.Date )
                mask = String.Format( "{0}%", mask );
            else if ( MaskMode == DateTimeMaskMode.Time )
                mask = String.Format( "%{0}", mask );

            SearchTerm searchTerm = source.CreateSearchTerm();

            searchTerm.Operation = ServerOperationType;

            searchTerm.Second = ValueOperand.Create( mask );

            return searchTerm;
        }

        #region ISupportSecondOperatorCustomValue

        /// <summary>
        /// Serialization uses the same conversion as matching, so a stored term value is always in
        /// year-month-day layout.
        /// </summary>
        string ISupportSecondOperatorCustomValue.SerializeTermValue( object value, ObjectSerializationMode? mode ) => ConvertToMask( value );

        object ISupportSecondOperatorCustomValue.ParseTermValue( string value )
        {
            string originalValue = value;

            // Text in the form YYYY-MM-DD hh:mm becomes DD.MM.YYYY hh:mm. The day is the two
            // characters after the last '-', the month is the two characters after the first '-',
            // and the year is everything before the first '-'. The time is everything from the
            // first space onward. Each '-' must be followed by at least two characters, otherwise
            // Substring throws. Text without '-' is returned unchanged.
            int index = originalValue.IndexOf( '-' );

            if ( index > -1 )
            {
                int lastIndex = originalValue.LastIndexOf( '-' );

                StringBuilder sb = new StringBuilder( originalValue.Length );

                sb.Append( originalValue.Substring( lastIndex + 1, 2 ) );
                sb.Append( "." );
                sb.Append( originalValue.Substring( index + 1, 2 ) );
                sb.Append( "." );
                sb.Append( originalValue.Substring( 0, index ) );

                index = originalValue.IndexOf( ' ' );

                if ( index > -1 )
                    sb.Append( originalValue.Substring( index, originalValue.Length - index ) );

                originalValue = sb.ToString();
            }

            return originalValue;
        }

        /// <summary>
        /// A value is valid exactly when ConvertToMask yields non-empty text, so null, an empty
        /// string and unsupported types are rejected.
        /// </summary>
        bool ISupportSecondOperatorCustomValue.IsValidTermValue( object value, Term term, bool throwOnError )
        {
            if ( String.IsNullOrEmpty( ConvertToMask( value ) ) )
            {
                if ( throwOnError )
                    throw new InvalidCastException();

                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Produces the year-month-day text used by matching, serialization and server terms. Null
        /// and any type other than string or DateTime yield an empty string.
        /// </summary>
        private string ConvertToMask( object value )
        {
            if ( value == null )
                return String.Empty;

            if ( value is string stringValue )
            {
                int index = stringValue.IndexOf( '.' );

                // A string containing '.' is read as day.month.year. For example, DD.MM.YYYY hh:mm
                // becomes YYYY-MM-DD hh:mm. At least four characters must follow the last '.' and
                // two must follow the first '.', otherwise Substring throws. Strings without '.'
                // are returned unchanged.
                if ( index > -1 )
                {
                    int lastIndex = stringValue.LastIndexOf( '.' );

                    StringBuilder sb = new StringBuilder( stringValue.Length );

                    sb.Append( stringValue.Substring( lastIndex + 1, 4 ) );
                    sb.Append( "-" );
                    sb.Append( stringValue.Substring( index + 1, 2 ) );
                    sb.Append( "-" );
                    sb.Append( stringValue.Substring( 0, index ) );

                    index = stringValue.IndexOf( ' ' );

                    if ( index != -1 )
                        sb.Append( stringValue.Substring( index, stringValue.Length - index ) );

                    stringValue = sb.ToString();
                }

                return stringValue;
            }
            
            // In these custom formats ':' is the current culture's time separator, while '-' and '
            // ' are literal characters. The None mode yields an empty string.
            if ( value is DateTime dateTimeValue )
            {
                switch ( MaskMode )
                {
                    case DateTimeMaskMode.Date:
                        return dateTimeValue.ToString( "yyyy-MM-dd" );
                    
                    case DateTimeMaskMode.Time:
                        return dateTimeValue.ToString( "HH:mm:ss" );
                    
                    case DateTimeMaskMode.DateTime:
                        return dateTimeValue.ToString( "yyyy-MM-dd HH:mm:ss" );
                    
                    default:
                        return String.Empty;
                }
            }

            return String.Empty;
        }
    }
}
