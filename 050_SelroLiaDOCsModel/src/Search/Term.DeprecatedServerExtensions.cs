/*
 * Converts a search term's values and value types into the forms the server compares, and makes
 * the server-building overrides of the term throw. GetServerTermValue chooses whether a list is
 * kept whole, split into separate values or cut to its first element, and GetNativeServerValue
 * turns objects into ids and enums into numbers. GetServerTermValueType works out a type from the
 * value's declared or element types and maps it with the same rules as the value conversion, so
 * the value and its type agree.
 */
using System;
using System.Collections;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path.LoadOptions;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Extensions;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search
{
    public partial class Term
    {
        /// <summary>
        /// Each of these three overrides throws NotSupportedException, with a message formatted
        /// with the term's runtime type.
        /// </summary>
        internal override SelroLia.DOCs.Data.Search.TermGroupItem ToServerItem( MacroContext formulaContext, ref ConfigurationSettings configurationSettings )
        {
            throw new NotSupportedException( string.Format( Strings.Messages.TypeCannotBeUsed, GetType() ) );
        }

        internal override void BuildLoadOptions( MacroContext formulaContext, ref LoadOptionsParameters loadOptions )
        {
            throw new NotSupportedException( string.Format( Strings.Messages.TypeCannotBeUsed, GetType() ) );
        }

        internal override void BuildConfigurationSettings( MacroContext formulaContext, ref ConfigurationSettings configurationSettings )
        {
            throw new NotSupportedException( string.Format( Strings.Messages.TypeCannotBeUsed, GetType() ) );
        }

        /// <summary>
        /// Calling this on a type that does not override it throws NotSupportedException with no
        /// message.
        /// </summary>
        internal virtual SearchTerm CreateSearchTerm()
        {
            throw new NotSupportedException();
        }

        internal virtual object GetServerTermValue( object value )
        {
            // Only IsOneOf and IsNotOneOf send a list as separate values; any other operator
            // passes a list through as it is.
            bool listAsSeparateValues = Operator.ServerOperationType == OperationType.IsOneOf || Operator.ServerOperationType == OperationType.IsNotOneOf;

            // For Between and NotBetween, a collection is cut to its first element, e.g. [5, 10]
            // becomes 5. An empty collection stays as it is and is not split.
            if ( Operator.ServerOperationType == OperationType.Between || Operator.ServerOperationType == OperationType.NotBetween )
            {
                if ( value is ICollection collection )
                {
                    foreach ( var x in collection )
                    {
                        value = x;
                        listAsSeparateValues = false;
                        break;
                    }
                }
            }

            return GetNativeServerValue( value, listAsSeparateValues );
        }

        /// <summary>
        /// The value in the form the server compares: desktop and domain objects by their id, enums
        /// by their number (GetServerTermValueTypeCore gives the matching types). A list sent as
        /// separate values becomes an array of such values; any other value is passed as it is.
        /// </summary>
        private static object GetNativeServerValue( object value, bool listAsSeparateValues )
        {
            switch ( value )
            {
                case null:
                    return null;
                case DesktopObject desktopObject:
                    return desktopObject.Id;
                case DomainObject domainObject:
                    return domainObject.Id;
                case Enum enumValue:
                    return Convert.ChangeType( enumValue, Enum.GetUnderlyingType( enumValue.GetType() ), System.Globalization.CultureInfo.InvariantCulture );
                // Strings and byte arrays are also IEnumerable, so they are matched before the
                // list case to keep them from being split into characters or bytes.
                case string _:
                case byte[] _:
                    return value;
                case IEnumerable list when listAsSeparateValues:
                    // Each item is converted with listAsSeparateValues set to false, so a nested
                    // list inside the list is passed as it is, not split again.
                    return list.Cast<object>().Select( item => GetNativeServerValue( item, false ) ).ToArray();
                default:
                    return value;
            }
        }

        internal virtual Type GetServerTermValueType( object sourceValue )
        {
            Type defaultType = null;

            if ( sourceValue != null )
            {
                Type type = sourceValue.GetType();
                defaultType = type.GetGenericArgumentType();

                // When the lookup gives object, the runtime types of the elements are used
                // instead.
                if ( defaultType == typeof( object ) )
                {
                    defaultType = GetSourceValueElementType( sourceValue );
                }

                if ( defaultType == null && type.IsGenericType )
                {
                    defaultType = type.GetGenericArgumentType();
                }

                // For arrays, the element type is used when no type was found yet. If it is
                // object, as for object[] { 1, 2 }, the runtime types of the elements are used.
                if ( type.IsArray )
                {
                    defaultType ??= type.GetElementType();

                    if ( defaultType == null || defaultType == typeof( object ) )
                    {
                        defaultType = GetSourceValueElementType( sourceValue );
                    }
                }
            }

            return GetServerTermValueTypeCore( defaultType );
        }

        /// <summary>
        /// A value that is not enumerable gives an empty type array; null elements are skipped by
        /// OfType.
        /// </summary>
        private static Type GetSourceValueElementType( object sourceValue )
        {
            var enumerable = sourceValue as IEnumerable;

            return ( enumerable?.OfType<object>().Select( x => x.GetType() ).ToArray() ?? Array.Empty<Type>() )
                .GetCommonType();
        }

        /// <summary>
        /// An unknown type or object becomes int, as do desktop and domain objects, which are sent
        /// as their ids. An enum becomes its underlying type, e.g. a byte-based enum gives byte.
        /// </summary>
        private static Type GetServerTermValueTypeCore( Type defaultType )
        {
            if ( defaultType is null || defaultType == typeof( object ) )
            {
                return typeof( int );
            }

            if ( defaultType.IsEnum )
            {
                return Enum.GetUnderlyingType( defaultType );
            }

            if ( defaultType.IsInherit<DesktopObject>() || defaultType.IsInherit<DomainObject>() )
            {
                return typeof( int );
            }

            return defaultType;
        }

        /// <summary>
        /// The term adds no parameters.
        /// </summary>
        internal override void GetParameters( DomainObjectCollection<ParameterInfo>.CreationHelper parameters ) { }
    }
}
