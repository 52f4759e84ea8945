/*
 * Groups works for optimization into hard-linked groups and records the time-shift intervals
 * between those groups. The constructor stores the work-to-group map first. It then converts the
 * per-work-pair shift dictionary into lists of start-to-start group shifts keyed by hard-group
 * pairs, and derives a source-to-targets map from those keys. Callers look up a work's hard or
 * start-to-start group, the shifts between two groups and the groups a group links to. Identity
 * and hashing rest only on the Guid, and two debug helpers render the structure as a text tree or
 * a text graph.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using SelroLia.DOCs.Common.DataStructures.Intervals;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.Helpers.TextTables;
using SelroLia.DOCs.Model.Optimization.Model.Total;

namespace SelroLia.DOCs.Model.Optimization.Model.Groups
{
	[ReadOnly(true)]
	internal sealed class SoftWorkLinkGroupInfo : IEquatable<SoftWorkLinkGroupInfo>, IEnumerable<Work>
	{
		[ReadOnly(true)]
		public class SoftInterGroupShiftInfo
		{
			/// <summary>
			/// Start-to-start group of the first work of the shift pair this entry came from.
			/// </summary>
			public readonly HardStartToStartWorkLinkGroupInfo Source;
			public readonly HardStartToStartWorkLinkGroupInfo Target;
			public readonly TimeSpanInterval Shift;


			public SoftInterGroupShiftInfo( HardStartToStartWorkLinkGroupInfo source, HardStartToStartWorkLinkGroupInfo target, TimeSpanInterval shift )
			{
				Source = source;
				Target = target;
				Shift  = shift;
			}
		}
		
		
		/// <summary>
		/// GetGroup throws KeyNotFoundException for any work missing here, including during
		/// construction.
		/// </summary>
		private readonly Dictionary<Work, HardWorkLinkGroupInfo> _hardGroups;

		/// <summary>
		/// Each list gathers one entry per work-pair shift whose two works fall into this ordered
		/// pair of hard groups.
		/// </summary>
		private readonly Dictionary<SoftInterGroupShiftKey, List<SoftInterGroupShiftInfo>> _softGroupsShifts;

		//Источники <=> Цели
		private readonly Dictionary<HardWorkLinkGroupInfo, HardWorkLinkGroupInfo[]> _linkMap;

		/// <summary>
		/// Backs Contains and enumeration, independently of HardWorkGroups and SingleWorks.
		/// </summary>
		private readonly HashSet<Work> _allWorks;

		public readonly ReadOnlyCollection<HardWorkLinkGroupInfo>	HardWorkGroups;
		public readonly ReadOnlyCollection<Work>					SingleWorks;

		public readonly HashSet<Work> Roots;
		public readonly Guid Guid;

		public SoftWorkLinkGroupInfo( HashSet<Work> allWorks, ReadOnlyCollection<HardWorkLinkGroupInfo> hardLinkedWorkGroups,
													Dictionary<Work, HardWorkLinkGroupInfo> workToGroupMap, ReadOnlyCollection<Work> softLinkedWorks,
													HashSet<Work> roots, Guid guid, Dictionary<(Work, Work), TimeSpanInterval> shifts )
		{
			HardWorkGroups = hardLinkedWorkGroups;
			SingleWorks    = softLinkedWorks;
			_allWorks      = allWorks;
			_hardGroups    = workToGroupMap;
			Roots = roots;
			Guid = guid;

			// Must run after _hardGroups is assigned, because PrepareGroupShifts resolves groups
			// through it.
			_softGroupsShifts = PrepareGroupShifts(shifts);

			// Keys are unique ordered pairs, so no target repeats within one source's array, and
			// groups with no outgoing shift get no entry.
			_linkMap = _softGroupsShifts .Keys.GroupBy( x => x.Source ).ToDictionary( x => x.Key, x => x.Select( y => y.Target ).ToArray() );
		}


		public string DebugView => GetDebug();


		public bool Contains( Work work ) => _allWorks.Contains( work );


		/// <summary>
		/// Two lookups: first the work's hard group, then the start-to-start group inside it.
		/// </summary>
		public HardStartToStartWorkLinkGroupInfo GetSsHardGroup( Work work ) => GetGroup( work ).GetGroup( work );


		public HardWorkLinkGroupInfo GetGroup( Work work ) => _hardGroups[work];


		/// <summary>
		/// The key is built as (sourceGroup, targetGroup) even though the target is passed first; a
		/// missing pair yields a new empty list.
		/// </summary>
		public IEnumerable<SoftInterGroupShiftInfo> GetGroupShifts( HardWorkLinkGroupInfo targetGroup, HardWorkLinkGroupInfo sourceGroup ) => _softGroupsShifts.GetDictValueOrDefault( new SoftInterGroupShiftKey( sourceGroup, targetGroup ), null ) ?? new List<SoftInterGroupShiftInfo>();


		/// <summary>
		/// A group without outgoing shifts gets an empty array.
		/// </summary>
		public HardWorkLinkGroupInfo[] GetSoftLinkedGroups( HardWorkLinkGroupInfo group ) => _linkMap.GetDictValueOrDefault( group, null ) ?? Array.Empty<HardWorkLinkGroupInfo>();


		private Dictionary<SoftInterGroupShiftKey, List<SoftInterGroupShiftInfo>> PrepareGroupShifts( Dictionary<(Work, Work), TimeSpanInterval> shiftsSource )
		{
			var	shifts = new Dictionary<SoftInterGroupShiftKey, List<SoftInterGroupShiftInfo>>();
			foreach( var item in shiftsSource )
			{
				// Item1 is the source side. For a shift (A, B) with A in hard group G1 and SS
				// group S1, and B in G2 and S2, the key is (G1, G2) and the entry is (S1, S2,
				// interval).
				var	tg = GetGroup( item.Key.Item1 );
				var	sg = GetGroup( item.Key.Item2 );
				
				var	shg = tg.GetGroup( item.Key.Item1 );
				var	ssg = sg.GetGroup( item.Key.Item2 );

				var	key = new SoftInterGroupShiftKey( tg, sg );

				// Several work pairs between the same two hard groups accumulate in one list.
				shifts.GetOrAdd( key,() => new List<SoftInterGroupShiftInfo>()).Add( new SoftInterGroupShiftInfo( shg, ssg, item.Value ) );
			}

			return shifts;
		}

		/// <summary>
		/// Ordered pair: (G1, G2) and (G2, G1) are different keys.
		/// </summary>
		private class SoftInterGroupShiftKey : IEquatable<SoftInterGroupShiftKey>
		{
			public readonly HardWorkLinkGroupInfo	Source;
			public readonly HardWorkLinkGroupInfo	Target;

			public SoftInterGroupShiftKey( HardWorkLinkGroupInfo source, HardWorkLinkGroupInfo target )
			{
				Source = source;
				Target = target;
			}

			public bool Equals( SoftInterGroupShiftKey other )
			{
				if ( other is null )
					return false;

				if ( ReferenceEquals( this, other ) )
					return true;

				return Source.Equals( other.Source ) && Target.Equals( other.Target );
			}

			public override bool Equals( object obj )
			{
				if ( obj is null )
					return false;

				if ( ReferenceEquals( this, obj ) )
					return true;

				return obj.GetType() == GetType() && Equals( (SoftInterGroupShiftKey) obj );
			}

			/// <summary>
			/// Multiplying by 397 before the XOR makes swapped pairs usually hash differently.
			/// </summary>
			public override int GetHashCode() => ( Source.GetHashCode() * 397 ) ^ Target.GetHashCode();


			public static bool operator ==( SoftInterGroupShiftKey left, SoftInterGroupShiftKey right ) => Equals( left, right );


			public static bool operator !=( SoftInterGroupShiftKey left, SoftInterGroupShiftKey right ) => !Equals( left, right );
		}

		public string GetDebug()
		{
					// Roots are wrapped in Tuple<Work> so that the tree expands them through their
					// links rather than through their resource usages.
					var	dependencyRoots	= HierarchyHelper.GetRoots( this, x => x.Guid, x => x.Get().Child().Flat().LinkedWorks() ).Select( x => Tuple.Create( x ) );

					// Labels hard groups by position; ToDictionary throws if a group appears
					// twice.
					var hgId = HardWorkGroups.Select( (x,i) => new {x, i}).ToDictionary( x => x.x, x => x.i );
					// Numbers SS groups consecutively across hard groups: if the first hard group
					// holds two, they get 0 and 1, and the next group's first gets 2.
					var ssHgId = HardWorkGroups.SelectMany( x => x.StartToStartWorkGroups ).Select( (x, i) => new {x, i}).ToDictionary( x => x.x, x => x.i );
					
					return TreeToTextConversionHelper<object>.TreeToText( this,
						x =>
						{
							switch( x )
							{
								case SoftWorkLinkGroupInfo _:
									return new object[] { "Hard groups", "Link hierarchy" };

								case "Hard groups":
									return HardWorkGroups;

								case "Link hierarchy":
									return dependencyRoots;

								case HardWorkLinkGroupInfo group:
								{
									// The ES Links node appears only when the group has such
									// links.
									return group.EsHardLinks.Count > 0
											   ? new object[] { Tuple.Create( "SS groups", group ), Tuple.Create( "ES Links", group ) }
											   : new object[] { Tuple.Create( "SS groups", group ) };
								}

								// The string tag lets one hard group yield two distinct child
								// nodes.
								case Tuple<string, HardWorkLinkGroupInfo> tuple:
								{
									if( tuple.Item1 == "SS groups" )
										return tuple.Item2.StartToStartWorkGroups;

									if( tuple.Item1 == "ES Links" )
										return tuple.Item2.EsHardLinks;

									return Array.Empty<object>();
								}

								case HardStartToStartWorkLinkGroupInfo ssGroup:
									return ssGroup.Works;

								case Work work:
									return work.ResourceUsages;

								case Tuple<Work> workTuple:
									// Each link of the work's flattened child is wrapped so that
									// it reaches the Tuple<WorkLink> case, which leads on to the
									// slave work and so follows the link chain.
									return workTuple.Item1.Get().Child().Flat().Links().Select( y => Tuple.Create( y ) );

								case Tuple<WorkLink> linkTuple:
									return Tuple.Create( linkTuple.Item1.SlaveWork ).AsEnumerable();
							
								default:
									return Array.Empty<object>();
							}
						},
						x =>
						{
							switch( x )
							{
								case SoftWorkLinkGroupInfo group:
									// GetHashCode is the Guid's hash, so this label identifies the
									// group.
									return $"Soft group {group.GetHashCode()}";

								case HardWorkLinkGroupInfo group:
									return $"Hard group {hgId[group]}";

								case HardStartToStartWorkLinkGroupInfo group:
									return $"HardSs group {ssHgId[group]}";

								case Tuple<string, HardWorkLinkGroupInfo> tuple:
									return tuple.Item1;

								case Work work:
									return work.Name;

								case Tuple<Work> work:
									return work.Item1.Name;

								case Tuple<WorkLink> link:
									return link.Item1.ToString();

								default:
									return x.ToString();
							}
						}, true );
		}


		/// <summary>
		/// One node per work in _allWorks, with an edge to each slave work of its child's links,
		/// labelled with link type and minimum delay.
		/// </summary>
		public string GetDebugGraph() => 
			GraphToTextConversionHelper.GraphToText( 
				( Work x ) => x.Get().Child().Links().Select( y => (y.SlaveWork, GraphToTextConversionHelper.EdgeType.GreaterThan, $"{y.LinkType} {y.MinDelay}" ) ),
				x => x.Name, x => x.Guid, _allWorks.ToArray() );


		public bool Equals( SoftWorkLinkGroupInfo other )
		{
			if( other is null )
				return false;

			if( ReferenceEquals( this, other ) )
				return true;

			// Compares only the Guid hash codes, not the works or the groups.
			return GetHashCode().Equals( other.GetHashCode() );
		}


		/// <summary>
		/// Enumerates _allWorks in the HashSet's own order.
		/// </summary>
		public IEnumerator<Work> GetEnumerator() => _allWorks.GetEnumerator();


		public override bool Equals( object obj )
		{
			if( obj is null )
				return false;

			if( ReferenceEquals( this, obj ) )
				return true;

			// An exact type match is required before the typed comparison.
			return obj.GetType() == GetType() && Equals( (SoftWorkLinkGroupInfo) obj );
		}


		public override int GetHashCode() => Guid.GetHashCode();


		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();


		public static bool operator ==( SoftWorkLinkGroupInfo left, SoftWorkLinkGroupInfo right ) => Equals( left, right );


		public static bool operator !=( SoftWorkLinkGroupInfo left, SoftWorkLinkGroupInfo right ) => !Equals( left, right );
	}
}
