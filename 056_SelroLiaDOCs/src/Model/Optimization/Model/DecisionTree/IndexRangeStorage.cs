/*
 * Keeps IndexRange values as two parallel columns, start indexes and counts, appended together so
 * that one position addresses both. Add and AddRange return that position from the counts column.
 */
using System.Linq;
using SelroLia.DOCs.Common.DataStructures;

namespace SelroLia.DOCs.Model.Optimization.Model.DecisionTree
{
	internal class IndexRangeStorage
	{
	    private readonly IndexOffsetsStorage _startIndexes = new IndexOffsetsStorage();
	    private readonly LimitedValuesCountStorage< int > _counts = new LimitedValuesCountStorage< int >( 10 );

        public int Add(IndexRange item)
        {
	        _startIndexes.Add(item.StartIndex);
	        return _counts.Add(item.Count);
        }

        public IndexRange AddRange( System.Collections.Generic.IEnumerable< IndexRange > items )
		{
			// Materialized because the items are enumerated once for each column.
			var itemsArray = items as IndexRange[]
					?? items.ToArray();

			_startIndexes.AddRange( itemsArray.Select( x => x.StartIndex ) );
            return _counts.AddRange( itemsArray.Select( x => x.Count ) );
		}

		public IndexRange this[ int index ]
	    {
		    // A negative start reads back with count -1, whatever count was stored.
		    get => new IndexRange( _startIndexes[ index ], _startIndexes[ index ] < 0 ? -1 : _counts[ index ] );
			set
			{
				_startIndexes[ index ] = value.StartIndex;
				_counts[ index ] = value.Count;
			}
		}
    }
}
