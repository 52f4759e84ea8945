/*
 * Holds one connected property's name, description, kind, return type and internal select code,
 * all fixed at construction. The internal constructor rejects null or empty strings and a null
 * return type. Copy, which subclasses may override, duplicates an instance through the protected
 * copy constructor. Equality and hashing use only Name, so two instances with the same name but
 * different descriptions compare equal and hash alike.
 */
using System;

using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Processes.Properties
{
	public class ConnectedPropertyInfo
	{
		/// <summary>
		/// Copies every property from the source and repeats none of the field checks; only a null
		/// source throws.
		/// </summary>
		protected ConnectedPropertyInfo( ConnectedPropertyInfo source )
		{
			if( source is null )
			{
				throw new ArgumentNullException( nameof( source ) );
			}
			Name = source.Name;
			Description = source.Description;
			Type = source.Type;
			ReturnType = source.ReturnType;
			SelectCode = source.SelectCode;
		}

		internal ConnectedPropertyInfo( string name, string description, PropertyType type, Type returnType, string selectCode )
		{
			if( String.IsNullOrEmpty( name ) )
			{
				throw new ArgumentNullException( nameof( name ) );
			}
			if( String.IsNullOrEmpty( description ) )
			{
				throw new ArgumentNullException( nameof( description ) );
			}
			if( String.IsNullOrEmpty( selectCode ) )
			{
				throw new ArgumentNullException( nameof( selectCode ) );
			}

			Name = name;
			Description = description;
			Type = type;
			ReturnType = returnType ?? throw new ArgumentNullException( nameof( returnType ) );
			SelectCode = selectCode;
		}

		public Type ReturnType { get; }

		public string Name { get; }

		public string Description { get; }

		public PropertyType Type { get; }

		internal string SelectCode { get; }

		/// <summary>
		/// Two nulls are equal, and one null against an instance is not; otherwise Equals decides
		/// by Name.
		/// </summary>
		public static bool operator ==( ConnectedPropertyInfo left, ConnectedPropertyInfo right )
		{
			if( left is null && right is null )
			{
				return true;
			}

			return !( left is null ) && !( right is null ) && left.Equals( right );
		}

		public static bool operator !=( ConnectedPropertyInfo left, ConnectedPropertyInfo right )
		{
			return !( left == right );
		}

		public virtual ConnectedPropertyInfo Copy()
		{
			return new ConnectedPropertyInfo( this );
		}

		public override bool Equals( object obj )
		{
			return obj is ConnectedPropertyInfo other && Name == other.Name;
		}

		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}

		public override string ToString()
		{
			return Description;
		}
	}
}
