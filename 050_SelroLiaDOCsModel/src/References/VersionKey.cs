/*
 * Identifies a stored object by its Id and Version. Keys order by Id and then by Version, and
 * compare equal only when both numbers match.
 */
using System;

namespace SelroLia.DOCs.Model.References
{
	internal sealed class VersionKey : IComparable<VersionKey>, IEquatable<VersionKey>
	{
		/// <summary>
		/// Shared key returned by Get for a null object; its Id of 0 makes IsEmpty true.
		/// </summary>
		public static readonly VersionKey Empty = new VersionKey( 0, 0 );

		/// <summary>
		/// Leaves Version at 0.
		/// </summary>
		public VersionKey( int id )
		{
			Id = id;
		}

		public VersionKey( int id, int version )
		{
			Id = id;
			Version = version;
		}

		/// <summary>
		/// Unlike Get, this constructor dereferences ro without a null check.
		/// </summary>
		public VersionKey( ReferenceObject ro )
		{
			Id = ro._baseObject.Id;
			Version = ro._baseObject.ObjectInfo.Version;
		}

		public static VersionKey Get( ReferenceObject ro )
		{
			return ro != null ? new VersionKey( ro._baseObject.Id, ro._baseObject.ObjectInfo.Version ) : Empty;
		}

		public int Id { get; }

		public int Version { get; }

		/// <summary>
		/// Any Id of zero or below counts as empty, not just the Empty instance.
		/// </summary>
		public bool IsEmpty => Id <= 0;

		public VersionKey Clone()
		{
			return new VersionKey( Id, Version );
		}

		/// <summary>
		/// A null other sorts first. For example, (3,7) against (3,9) has equal Ids, so the Version
		/// comparison decides and returns a negative value.
		/// </summary>
		public int CompareTo( VersionKey other )
		{
			if( other == null )
				return 1;

			int result = Id.CompareTo( other.Id );

			if( result == 0 )
				result = Version.CompareTo( other.Version );

			return result;
		}

		public bool Equals( VersionKey other )
		{
			return Id == other.Id && Version == other.Version;
		}

		/// <summary>
		/// Mixes Version in with a multiplier so that swapped pairs rarely collide; for Id 5 and
		/// Version 2 the hash is 5 ^ 794 = 799. unchecked lets the multiplication wrap instead of
		/// throwing on overflow.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				return ( Id ^ ( Version * 397 ) );
			}
		}

		public override bool Equals( object obj )
		{
			return obj is VersionKey key && Id == key.Id && Version == key.Version;
		}

		public override string ToString()
		{
			return String.Format( "Id:{0} Version:{1}", Id, Version );
		}
	}
}
