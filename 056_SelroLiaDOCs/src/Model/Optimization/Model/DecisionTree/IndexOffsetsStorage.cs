/*
 * Stores each int as its difference from its own position. Values that track their index then
 * share one code: 5 at position 3 and 6 at position 4 are both stored as 2. A value of -1 is kept
 * as int.MinValue and restored on read.
 */
using System.Collections;
using System.Collections.Generic;
using SelroLia.DOCs.Common.DataStructures;

namespace SelroLia.DOCs.Model.Optimization.Model.DecisionTree
{
	internal class IndexOffsetsStorage : IEnumerable<int>
	{
		private readonly LimitedValuesCountStorage<int> _offsets = new LimitedValuesCountStorage<int>( 10 );

	    public int Add(int item)
	    {
	        // A default slot is reserved first because the stored offset depends on the index the
	        // value receives.
	        var index = _offsets.Add(new int());
	        this[index] = item;
	        return index;
	    }

	    public IndexRange AddRange(IEnumerable<int> items)
        {
            var range = _offsets.AddRange(items);

	        for (var i = 0; i < range.Count; i++)
	        {
                // The range was stored raw, so each item is read back and rewritten through the
                // indexer, which turns it into an offset.
                this[range.StartIndex + i] = _offsets[range.StartIndex + i];
            }

            return range;
        }

	    public int this[ int index ]
	    {
			get => GetItem( index );
			set => SetItem( index, value );
		}

		private void SetItem( int index, int value )
		{
			if( value == -1 )
			{
				_offsets[ index ] = int.MinValue;
				return;
			}

			_offsets[ index ] = value - index;
		}

		private int GetItem( int index )
		{
			var value = _offsets[ index ];

			if( value == int.MinValue )
				return -1;

			return value + index;
		}

		public IEnumerator< int > GetEnumerator()
		{
			for( var i = 0; i < _offsets.Count; i++ )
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
