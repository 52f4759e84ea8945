/*
 * Represents an extended-parameters node whose group is passed in explicitly or, by default, taken
 * as the reference group of the parent group item. Its children are parameter items for every
 * extended one-to-one parameter of that group. The node has no operators, is not serialized and is
 * identified by a fixed id. Any two instances compare equal, with the item type as hash.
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
	public class ExtendedParametersPathItem : PathItem
	{
		internal ExtendedParametersPathItem( GroupPathItem parent, ParameterGroup group = null )
			: base( parent )
		{
			// Group is get-only and fixed here; without an explicit group, the parent's Group is
			// read, so a null parent fails with NullReferenceException.
			Group = group ?? ( (GroupPathItem)Parent ).Group.ReferenceGroup;
		}

		public override string Name
		{
			get { return Texts.ExtendedParametersMenuCaption; }
		}
		
		public override PathItemType Type
		{
			get { return PathItemType.ExtendedParameters; }
		}

		public ParameterGroup Group { get; }

		protected override List<PathItem> GetItems()
		{
			// Unlike ExtendedGroupPathItem, virtual extended parameters are included here.
			return Group.OneToOneParameters
				.Where( p => p.IsExtended )
				.Select( p => (PathItem)new ParameterPathItem( this, p ) )
				.ToList();
		}

		protected override PathItem TryCreateChildItem( object searchParameter )
		{
			// Requires an ExtendedParameterInfo from this group's one-to-one parameters and
			// returns null otherwise.
			if( searchParameter is ExtendedParameterInfo epi && Group.OneToOneParameters.Contains( epi ) )
				return new ExtendedParameterPathItem( this, epi );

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
			// No group is passed, and Group cannot be set later, so the clone uses the new
			// parent's reference group even if this item was built with an explicit group.
			ExtendedParametersPathItem result = new ExtendedParametersPathItem( (GroupPathItem)parent );

			CopyTo( result );

			return result;
		}

		internal override PathItem FindCopyInParent( PathItem parent )
		{
			if( parent == null )
				throw new ArgumentNullException( nameof( parent ) );

			// If no node of this type exists under the new parent, the item type's text becomes
			// the exception message.
			return parent.FindChildItem<ExtendedParametersPathItem>( PathItemType.ExtendedParameters ) ??
				throw new InvalidOperationException( PathItemType.ExtendedParameters.EnumToString() );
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
