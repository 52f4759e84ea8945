/*
 * Abstract base for search operands. Its defaults describe an operand with no groups or
 * parameters, and derived types override the flags and queries. It also keeps a static registry of
 * derived types, which the data contract serializer reads as known types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using SelroLia.DOCs.Common;


namespace SelroLia.DOCs.Data.Search
{
	[DataContract]
	[KnownType( nameof(GetDerivedTypes) )]
	public abstract class Operand : ICloneable
	{
		private static List<Type> GetDerivedTypes()
		{
			return _derivedTypes.ConvertAll( t => t.Type );
		}

		/// <summary>
		/// Call this for each derived type before a serializer for Operand is built, or instances
		/// of that type cannot be deserialized.
		/// </summary>
		public static void RegisterDerivedClass<TType>()
		{
			var type = new TypeHolder( typeof(TType) );
			if ( !_derivedTypes.Contains( type ) )
				_derivedTypes.Add( type );
		}

		public virtual bool IsField => false;

		public virtual bool IsValue => false;

		public virtual bool IsValueList => false;

		public virtual IEnumerable<int> GetGroups()
		{
			return Array.Empty<int>();
		}

		public virtual IEnumerable<int> GetParameters()
		{
			return Array.Empty<int>();
		}

		public virtual bool ContainsGroup( int groupId )
		{
			return false;
		}

		public virtual int FirstGroup()
		{
			return 0;
		}

		/// <summary>
		/// Returns the same instance; types that hold state, such as SearchField, override it.
		/// </summary>
		public virtual object Clone()
		{
			return this;
		}

		#region Поля

		private static readonly List<TypeHolder> _derivedTypes = new();

		#endregion
	}
}
