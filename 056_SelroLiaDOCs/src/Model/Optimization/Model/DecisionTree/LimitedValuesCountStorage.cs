/*
 * Dictionary-encodes values: each distinct value's code is its position in _values, and only codes
 * go into VariableWordLengthIndexStorage. The width of each entry therefore depends on how many
 * distinct values exist, not on how large they are. default(T) is code 0 and is never put in the
 * map.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.DataStructures;
using SelroLia.DOCs.Common.Extensions; 

namespace SelroLia.DOCs.Model.Optimization.Model.DecisionTree
{
	internal class LimitedValuesCountStorage< T > : IEnumerable< T >
	{
	    private readonly VariableWordLengthIndexStorage _storage;
		private readonly List< T > _values = new List< T >();
		private readonly Dictionary< T, int > _valueToIndexMap = new Dictionary< T, int >();
	    public int Count => _storage.Count;

	    public LimitedValuesCountStorage( int chunkSizePower = 10 )
		{
			_storage = new VariableWordLengthIndexStorage( chunkSizePower );
			// Reserves code 0 for default(T), so storing default never grows _values.
			_values.Add( default( T ) );
		}

	    public int Add(T value)
	    {
	        var valueIndex = GetOrAddValueIndex(value);
	        return _storage.Add(valueIndex);
	    }

	    public IndexRange AddRange(IEnumerable<T> items)
	    {
	        // Lazy: codes are assigned in item order as the underlying storage enumerates them.
	        var valueIndexes = items.Select(GetOrAddValueIndex);
	        return _storage.AddRange(valueIndexes);
	    }

        public T this[ int index ]
		{
			get => _values[ _storage[ index ] ];
			set => _storage[ index ] = GetOrAddValueIndex( value );
		}

		private int GetOrAddValueIndex( T value )
		{
			if( Equals( value, default( T ) ) )
				return 0;

			var index = _valueToIndexMap.GetDictValueOrDefault( value, -1 );

			if( index < 0 )
			{
				// A new value takes the next free code, e.g. the third distinct non-default value
				// gets 3.
				index = _values.Count;
				_values.Add( value );
				_valueToIndexMap.Add( value, index );
			}

			return index;
		}

		public IEnumerator< T > GetEnumerator()
		{
			for( var i = 0; i < _storage.Count; i++ )
			{
				yield return this[ i ];
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
