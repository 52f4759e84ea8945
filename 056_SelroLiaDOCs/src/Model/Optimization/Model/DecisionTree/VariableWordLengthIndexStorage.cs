/*
 * Holds a growable list of ints in chunks of 2^chunkSizePower slots, each backed by a byte, short
 * or int array. A chunk's width is chosen from the first item that opens it. Writing a larger
 * value widens the chunk and copies its contents; chunks never narrow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SelroLia.DOCs.Common.DataStructures;

namespace SelroLia.DOCs.Model.Optimization.Model.DecisionTree
{
	internal class VariableWordLengthIndexStorage : IEnumerable< int >
	{
		/// <summary>
		/// Lets the storage read, write and widen a chunk without knowing its element type.
		/// </summary>
		private interface IChunk
		{
			int MaxValue { get; }

			int this[ int index ] { get; set; }

			Array ItemsArray { get; }

			void CopyFrom( Array array );
		}

		private class ByteChunk : IChunk
		{
			private readonly byte[] _items;

			public ByteChunk( int count )
			{
				_items = new byte[ count ];
			}

			public int MaxValue => byte.MaxValue;

			public int this[ int index ]
			{
				get => _items[ index ];
				set => _items[ index ] = (byte) value;
			}

			public Array ItemsArray => _items;

			public void CopyFrom( Array array )
			{
				// Array.Copy performs the primitive widening, so a narrower chunk's contents copy
				// into a ShortChunk or IntChunk.
				Array.Copy( array, _items, _items.Length );
			}
		}

		private class ShortChunk : IChunk
		{
			private readonly short[] _items;

			public ShortChunk( int count )
			{
				_items = new short[ count ];
			}

			public int MaxValue => short.MaxValue;

			public int this[ int index ]
			{
				get => _items[ index ];
				set => _items[ index ] = (short) value;
			}

			public Array ItemsArray => _items;

			public void CopyFrom( Array array )
			{
				Array.Copy( array, _items, _items.Length );
			}
		}

		private class IntChunk : IChunk
		{
			private readonly int[] _items;

			public IntChunk( int count )
			{
				_items = new int[ count ];
			}

			public int MaxValue => int.MaxValue;

			public int this[ int index ]
			{
				get => _items[ index ];
				set => _items[ index ] = value;
			}

			public Array ItemsArray => _items;

			public void CopyFrom( Array array )
			{
				Array.Copy( array, _items, _items.Length );
			}
		}

		private readonly int _chunkSizePower;
		private readonly int _chunkSize;
		private readonly List< IChunk > _chunks = new List< IChunk >();
		private int _count;

		public VariableWordLengthIndexStorage( int chunkSizePower = 10 )
		{
			_chunkSizePower = chunkSizePower;
			_chunkSize = 1 << _chunkSizePower;
		}

	    public int Count => _count;

	    public IndexRange AddRange(IEnumerable<int> range)
	    {
	        // An empty sequence returns IndexRange(-1, 0).
	        var startIndex = -1;
	        var itemsCount = 0;

	        foreach (var item in range)
	        {
	            itemsCount++;
	            var index = Add(item);

	            if (startIndex < 0)
	                startIndex = index;
	        }

	        return new IndexRange(startIndex, itemsCount);
	    }

	    public int Add(int item)
	    {
	        var index = _count;

	        // A new chunk is added once every existing slot is taken, and this first item picks
	        // its width.
	        if (index >= _chunks.Count*_chunkSize)
	        {
	            _chunks.Add(CreateChunkForItem(item));
	        }

	        _count++;
	        this[index] = item;
	        return index;
	    }

		public int this[ int index ]
		{
			// The high bits select the chunk and the remainder selects the slot: with power 10,
			// index 2,500 is slot 452 of chunk 2.
			get => _chunks[ index >> _chunkSizePower ][ index % _chunkSize ];
			set
			{
			    var chunkIndex = index >> _chunkSizePower;

                var chunk = _chunks[chunkIndex];

				// Writing 300 into a ByteChunk replaces it with a ShortChunk holding copies of all
				// its old values.
				if( value > chunk.MaxValue )
				{
				    var newChunk = CreateChunkForItem(value);

                    newChunk.CopyFrom(chunk.ItemsArray);

				    _chunks[chunkIndex] = chunk = newChunk;
				}

				chunk[ index % _chunkSize ] = value;
			}
		}

		private IChunk CreateChunkForItem( int item )
		{
			// Picks the narrowest width that can hold the item, e.g. 200 gives bytes and 40,000
			// gives ints.
			if( item <= byte.MaxValue )
				return new ByteChunk( _chunkSize );

			if( item <= short.MaxValue )
				return new ShortChunk( _chunkSize );

			return new IntChunk( _chunkSize );
		}

		public IEnumerator< int > GetEnumerator()
		{
			for( var i = 0; i < _count; i++ )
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
