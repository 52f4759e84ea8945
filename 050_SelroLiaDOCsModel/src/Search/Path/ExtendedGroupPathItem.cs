/*
 * Represents the extended-parameters node beneath a group in a search path. Its group comes from
 * the parent GroupPathItem, and for link groups that are not reference links it switches to the
 * slave group. Children come from that group's extended one-to-one parameters. The node has no
 * comparison operators, leaves search to its children, and is identified by a fixed id because it
 * is never serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Internal.Structure;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search.Path
{
	public class ExtendedGroupPathItem : PathItem
	{
		internal ExtendedGroupPathItem( PathItem parent )
			: base( parent )
		{
		}

		public override string Name
		{
			get { return Texts.ExtendedParametersMenuCaption; }
		}

		public override PathItemType Type
		{
			get { return PathItemType.ExtendedGroup; }
		}

		/// <summary>
		/// Requires the parent to be a GroupPathItem; any other parent makes the cast throw.
		/// </summary>
		public ParameterGroup Group
		{
			get
			{
				ParameterGroup result = ( (GroupPathItem)Parent ).Group;

				return result.IsLinkGroup && !result.IsAnyReferenceLink ? result.SlaveGroup : result;
			}
		}

		protected override List<PathItem> GetItems()
		{
			// Virtual parameters are left out of the listed children.
			return Group.OneToOneParameters
				.Where( p => p.IsExtended && !p.IsVirtual )
				.Select( p => (PathItem)new ExtendedParameterPathItem( this, p ) )
				.ToList();
		}

		protected override PathItem TryCreateChildItem( object searchParameter )
		{
			// Unlike GetItems, this accepts virtual parameters and yields a plain
			// ParameterPathItem.
			if( searchParameter is ParameterInfo pi && Group.OneToOneParameters.Contains( pi ) && pi.IsExtended )
				return new ParameterPathItem( this, pi );

			return null;
		}

		protected override List<ComparisonOperator> GetOperators()
		{
			return new List<ComparisonOperator>();
		}

		internal override bool Serializable
		{
			get { return false; }
		}

		protected override string GetNonSerializableUniqueId()
		{
			return "$ExtendedParameters";
		}

		public override SupportSearchTypes SupportSearchType
		{
			get { return SupportSearchTypes.SupportedByChildren; }
		}

		protected override PathItem Clone( PathItem parent )
		{
			// The cast throws unless the new parent is a GroupPathItem.
			ExtendedGroupPathItem result = new ExtendedGroupPathItem( (GroupPathItem)parent );

			CopyTo( result );

			return result;
		}

		internal override PathItem FindCopyInParent( PathItem parent )
		{
			if( parent == null )
				throw new ArgumentNullException( nameof( parent ) );

			// This looks for an ExtendedGroupPathItem under the ExtendedGroup type, and the
			// exception reports the ExtendedGroup type name.
			return parent.FindChildItem<ExtendedGroupPathItem>( PathItemType.ExtendedGroup ) ??
				throw new InvalidOperationException( PathItemType.ExtendedGroup.EnumToString() );
		}

		protected override bool EqualsCore( PathItem other )
		{
			// The class holds no state of its own, so any two instances compare equal here.
			return true;
		}

		protected override int GetHashCodeCore()
		{
			// Hashing on Type gives every instance the same hash, which matches EqualsCore always
			// returning true.
			return Type.GetHashCode();
		}
	}
}
