/*
 * Stores decision search tree nodes as parallel columns, with one store per field, so a node lives
 * at the same index in every store. Add and AddRange append to each column in turn and return the
 * index or range from Type, so all columns must grow together to stay aligned. The constructor
 * adds a root node before any other. An extension splits node types into finalized and open ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.DataStructures;
using SelroLia.DOCs.Model.Optimization.Model.Total;

namespace SelroLia.DOCs.Model.Optimization.Model.DecisionTree
{
	internal class DecisionSearchTreeNodeCreationInfo
	{
		public DecisionSearchTreeNodeType Type;

		public Work SelectedWork;
		public DateTime? SelectedStartTime;

		public IndexRange Childs = IndexRange.Default;
	}

	internal class DecisionSearchTreeNodeStorage
	{
		public readonly LimitedValuesCountStorage<int> VisitedCount;
		public readonly LimitedValuesCountStorage<decimal> MaxValue;
		public readonly LimitedValuesCountStorage<Work> SelectedWork;
		public readonly SelectedStartTimeStorage SelectedStartTime;
		public readonly IndexRangeStorage Childs;
		public readonly ChunkedList<DecisionSearchTreeNodeType> Type = new ChunkedList<DecisionSearchTreeNodeType>( 10 );

		/// <summary>
		/// Set by the constructor, so Count is at least one once an instance exists.
		/// </summary>
		public readonly int RootNodeIndex;
		//===============================================================
		public int Count
			=> Type.Count;
		//===============================================================
		public DecisionSearchTreeNodeStorage()
		{
			MaxValue = new LimitedValuesCountStorage<decimal>( 10 );
			SelectedStartTime = new SelectedStartTimeStorage();
			VisitedCount = new LimitedValuesCountStorage<int>( 10 );
			SelectedWork = new LimitedValuesCountStorage<Work>( 10 );
			Childs = new IndexRangeStorage();
			RootNodeIndex = Add( new DecisionSearchTreeNodeCreationInfo() );
		}

		public int Add(DecisionSearchTreeNodeCreationInfo info)
		{
			var index = Type.Add( info.Type );

			// New nodes start unvisited, and MaxValue starts at decimal.MinValue so that any
			// recorded value compares greater or equal.
			VisitedCount.Add( 0 );
			MaxValue.Add( decimal.MinValue );
			SelectedWork.Add( info.SelectedWork );
			SelectedStartTime.Add( info.SelectedStartTime );
			Childs.Add( info.Childs );
			
			return index;
		}

		public IndexRange AddRange(IEnumerable<DecisionSearchTreeNodeCreationInfo> items)
		{
			// The sequence is turned into an array once, or used as is if it already is one, so
			// the six Select passes below read the same items.
			var itemsArray = items as DecisionSearchTreeNodeCreationInfo[] ?? items.ToArray();

			var range = Type.AddRange( itemsArray.Select( x => x.Type ) );
			VisitedCount.AddRange( itemsArray.Select( _ => 0 ) );
			MaxValue.AddRange( itemsArray.Select( _ => decimal.MinValue ) );
			SelectedWork.AddRange( itemsArray.Select( x => x.SelectedWork ) );
			SelectedStartTime.AddRange( itemsArray.Select( x => x.SelectedStartTime ) );
			Childs.AddRange( itemsArray.Select( x => x.Childs ) );

			return range;
		}
	}

	internal static class DecisionSearchTreeNodeTypeExtensions
	{
		/// <summary>
		/// Undefined enum values throw ArgumentOutOfRangeException instead of counting as open.
		/// </summary>
		public static Boolean IsFinalizedNodeType(this DecisionSearchTreeNodeType type)
		{
			switch( type )
			{
				case DecisionSearchTreeNodeType.None:
				case DecisionSearchTreeNodeType.NotFull:
				case DecisionSearchTreeNodeType.NotCompleted:
					return false;
				case DecisionSearchTreeNodeType.Failed:
				case DecisionSearchTreeNodeType.Completed:
				case DecisionSearchTreeNodeType.Explored:
					return true;
				default:
					throw new ArgumentOutOfRangeException( nameof( type ), type, null );
			}
		}
	}
}
