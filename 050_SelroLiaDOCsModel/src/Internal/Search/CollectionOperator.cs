/*
 * Base for list operators. It turns a term's collection value into a server search term whose
 * second operand is a typed list of mapped values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Search;
using TermGroupItem = SelroLia.DOCs.Data.Search.TermGroupItem;

namespace SelroLia.DOCs.Model.Internal.Search
{
    internal abstract class CollectionOperator : ComparisonOperator
    {
        public override bool RequireValueList => true;

        internal override TermGroupItem GetServerItem( Term source, MacroContext formulaContext )
        {
            object value = source.GetValueForSearch( formulaContext );

            Type typeForMapping = source.GetServerTermValueType( value );

            // An ICollection pre-sizes the list to its count, and any other value starts with a
            // capacity of 8.
            int count = (value is ICollection collection ? collection.Count : 8);

            // A List<T> of the mapping type is built by reflection so the server receives a typed
            // list. Each item is mapped by the term and converted to that type. A value that is
            // not enumerable leaves the list empty.
            IList serverValues = (IList)Activator.CreateInstance( typeof( List<> ).MakeGenericType( typeForMapping ), count );

            if ( value is IEnumerable enumerable )
            {
                foreach ( object item in enumerable.OfType<object>() )
                {
                    object serverValue = source.GetServerTermValue( item );
                    serverValues.Add( TypesHelper.Convert( serverValue, typeForMapping, true ) );
                }
            }

            SearchTerm searchTerm = source.CreateSearchTerm();

            searchTerm.Operation = ServerOperationType;

            searchTerm.Second = ValueListOperand.Create( (object)serverValues );

            return searchTerm;
        }
    }
}
