/*
 * Represents the characteristic-types node of a search path under a group item. It sets no
 * condition of its own and exposes one child per characteristic class loaded from the parent
 * group's connection. GetItems loads those classes and sorts the children by name. AddItem
 * resolves a typed name or GUID string against the same children and appends the match to the
 * path. EqualsCore returns true for any other item and the hash is the item type, so the node
 * carries no distinguishing data.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Characteristics;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search.Path
{
	public class CharacteristicsTypesPathItem : PathItem
	{
		/// <summary>
		/// Fixed identifier that Serialize writes outside Name mode; every instance serializes to
		/// this same value.
		/// </summary>
		public static readonly Guid Id = new Guid( "C6A979AF-ED86-457B-8D47-0E71436275EA" );
		internal static readonly IconImage ItemIcon = IconImage.Get( "Categories_small", null );

		internal CharacteristicsTypesPathItem( GroupPathItem parent )
			: base( parent )
		{
			// The parent is required because GetItems casts it to GroupPathItem and reads its
			// group's connection.
			if( parent == null )
				throw new ArgumentNullException( nameof( parent ) );
		}

		internal static string DefaultName
		{
			get { return SelroLia.DOCs.Resources.Strings.Texts.CharacteristicsTypes; }
		}

		public override IconImage Icon
		{
			get { return CharacteristicsTypesPathItem.ItemIcon; }
		}

		public override string Name
		{
			get { return DefaultName; }
		}
		
		/// <summary>
		/// The node itself offers no operators (GetOperators returns an empty list), so conditions
		/// are set on the characteristic-type children.
		/// </summary>
		public override SupportSearchTypes SupportSearchType
		{
			get { return SupportSearchTypes.SupportedByChildren; }
		}

		public override PathItemType Type
		{
			get { return PathItemType.CharacteristicsTypes; }
		}

		protected override PathItem Clone( PathItem parent )
		{
			CharacteristicsTypesPathItem result = new CharacteristicsTypesPathItem( (GroupPathItem)parent );

			CopyTo( result );

			return result;
		}

		protected override List<PathItem> GetItems()
		{
			// Each call builds a new reference over the parent group's connection and loads its
			// objects before the children are created.
			CharacteristicClassReference reference = new CharacteristicClassReference( ( (GroupPathItem)Parent ).Group.Connection );
			ReferenceObjectCollection<CharacteristicClassReferenceObject> objects = reference.Objects;
			objects.Load();
			// Children are ordered by display name, so types named B and A are listed as A, B.
			return objects.AsList.Select( ct => new CharacteristicsTypePathItem( this, ct ) ).OrderBy( i => i.Name ).ToList<PathItem>();
		}

		protected override PathItem TryCreateChildItem( object searchParameter )
		{
			// The search parameter is cast directly, so an object that is not a
			// CharacteristicClassReferenceObject throws InvalidCastException instead of yielding
			// null.
			return new CharacteristicsTypePathItem( this, (CharacteristicClassReferenceObject)searchParameter );
		}

		internal override bool AddItem( string name, bool throwOnError )
		{
			CharacteristicsTypePathItem item =
				FindChildItem<CharacteristicsTypePathItem>( name,
					items =>
					{
						// A name that parses as a GUID is matched only against the characteristic
						// type's Guid and never against display names; any other text needs an
						// exact, case-sensitive name match.
						if( Guid.TryParse( name, out Guid guid ) )
							return items.FirstOrDefault( i => i.CharacteristicsType.Guid == guid );

						return items.FirstOrDefault( i => i.Name == name );
					} );

			if( item != null )
			{
				Path.Add( item );
				return true;
			}

			// No child matched, so the lookup falls back to the base implementation, which
			// receives throwOnError.
			return base.AddItem( name, throwOnError );
		}

		protected override List<ComparisonOperator> GetOperators()
		{
			return new List<ComparisonOperator>();
		}

		internal override PathItem FindCopyInParent( PathItem parent )
		{
			if( parent == null )
				throw new ArgumentNullException( nameof( parent ) );

			// Finds the matching node among a new parent's children; if it is absent, the item
			// type's text becomes the exception message.
			return parent.FindChildItem<CharacteristicsTypesPathItem>( PathItemType.CharacteristicsTypes ) ??
				throw new InvalidOperationException( PathItemType.CharacteristicsTypes.EnumToString() );
		}

		internal override string Serialize( ObjectSerializationMode mode )
		{
			// Name mode writes the localized caption; any other mode writes the Id GUID.
			return mode == ObjectSerializationMode.Name ? Name : Id.ToString();
		}

		protected override bool EqualsCore( PathItem other )
		{
			return true;
		}

		protected override int GetHashCodeCore()
		{
			return Type.GetHashCode();
		}
	}
}
