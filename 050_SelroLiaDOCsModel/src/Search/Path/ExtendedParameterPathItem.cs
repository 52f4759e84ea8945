/*
 * Represents one extended parameter as a path node. It derives from ExtendedGroupPathItem, but its
 * children are parameter items for the parameter itself and for each alias defined in the
 * parameter's own group. Its unique id, equality and hash all rest on the wrapped parameter, so
 * two nodes are equal only when they wrap the same parameter.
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
	public class ExtendedParameterPathItem : ExtendedGroupPathItem
	{
		internal ExtendedParameterPathItem( PathItem parent, ParameterInfo parameter )
			: base( parent )
		{
			if( parameter == null )
				throw new ArgumentNullException( nameof( parameter ) );
			// Only ExtendedParameterInfo is accepted, because GetItems casts Parameter to that
			// type when it builds aliased parameters.
			if( !( parameter is ExtendedParameterInfo ) )
				throw new ArgumentException( nameof( parameter ) );

			Parameter = parameter;
		}

		public override string Name
		{
			get { return Parameter.Name; }
		}

		public ParameterInfo Parameter { get; }

		public override PathItemType Type
		{
			get { return PathItemType.ExtendedParameter; }
		}

		protected override string GetNonSerializableUniqueId()
		{
			// The parameter's Guid identifies the node, because the inherited Serializable is
			// false.
			return Parameter.Guid.ToString();
		}

		protected override List<PathItem> GetItems()
		{
			// Aliases that are empty or belong to another group are skipped; for example, two
			// aliases in the group and one elsewhere give two aliased items, followed by the plain
			// parameter, which is always appended last.
			List<PathItem> result = Parameter.Aliases
				.Where( a => !string.IsNullOrEmpty( a.Alias ) && a.GroupId == Parameter.Group.Id )
				.Select( p => (PathItem)new ParameterPathItem( this, new AliasedParameterInfo( (ExtendedParameterInfo)Parameter, p ) ) )
				.ToList();

			result.Add( new ParameterPathItem( this, Parameter ) );

			return result;
		}

		protected override PathItem TryCreateChildItem( object searchParameter )
		{
			// Membership is checked against the whole group's one-to-one parameters, not against
			// this parameter, so any extended parameter of that group is accepted.
			if( searchParameter is ExtendedParameterInfo epi && Parameter.Group.OneToOneParameters.Contains( epi ) )
				return new ParameterPathItem( this, epi );

			return null;
		}

		protected override PathItem Clone( PathItem parent )
		{
			// Unlike the inherited Clone, no cast to GroupPathItem is made, so any parent type
			// works.
			ExtendedParameterPathItem result = new ExtendedParameterPathItem( parent, Parameter );

			CopyTo( result );

			return result;
		}

		internal override PathItem FindCopyInParent( PathItem parent )
		{
			if( parent == null )
				throw new ArgumentNullException( nameof( parent ) );

			// Finds the child of the new parent whose Parameter equals this one; if none is found,
			// the parameter name becomes the exception message.
			return parent.FindChildItem<ExtendedParameterPathItem>( Parameter, items => items.FirstOrDefault( i => i.Parameter == Parameter ) ) ??
				throw new InvalidOperationException( Parameter.Name );
		}
		
		protected override bool EqualsCore( PathItem obj )
		{
			ExtendedParameterPathItem other = obj as ExtendedParameterPathItem;

			return other != null && other.Parameter == Parameter;
		}

		protected override int GetHashCodeCore()
		{
			return Parameter.GetHashCode();
		}
	}
}
