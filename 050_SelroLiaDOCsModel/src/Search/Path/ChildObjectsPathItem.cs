/*
 * Represents the child-objects step of a search path. It resolves the hierarchy group whose
 * children are navigated, then either yields an object's children or tests them against a
 * condition. GetValue, IsLoaded and Match walk the object's Children, using ComplexHierarchyLink
 * entries when the hierarchy is complex and plain objects otherwise. Each child is handed to the
 * next path item at index + 1 when one exists. As the last item, the step offers only IsNull and
 * IsNotNull. AddToLoadSettings requests recursive child loading from relation load settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search.Path
{
	public class ChildObjectsPathItem : GroupPathItem
	{
		/// <summary>
		/// Serialized form written by Serialize outside Name mode.
		/// </summary>
		internal const string Id = "$Children";
		
		internal static string DefaultName
		{
			get { return SelroLia.DOCs.Resources.Strings.Texts.ChildObjects; }
		}

		/// <summary>
		/// parent.Group is read while evaluating the base arguments, so a null parent fails here
		/// with NullReferenceException.
		/// </summary>
		internal ChildObjectsPathItem( GroupPathItem parent )
			: base( parent, GetGroup( parent.Group ) )
		{
		}

		/// <summary>
		/// Walks from the parent's group to the group holding the children: a link group is
		/// replaced by its slave group, then a hierarchy table by its master group, and both steps
		/// can apply in turn.
		/// </summary>
		private static ParameterGroup GetGroup(ParameterGroup parentGroup)
		{
			if( parentGroup.IsLinkGroup )
				parentGroup = parentGroup.SlaveGroup;
			if( parentGroup.IsHierarchyTable )
				parentGroup = parentGroup.MasterGroup;

			return parentGroup;
		}

		public override string Name
		{
			get { return DefaultName; }
		}

		public override PathItemType Type
		{
			get { return PathItemType.ChildObjects; }
		}
		
		protected override PathItem Clone( PathItem parent )
		{
			ChildObjectsPathItem result = new ChildObjectsPathItem( (GroupPathItem)parent );

			CopyTo( result );

			return result;
		}

		public override SupportSearchTypes SupportSearchType
		{
			get { return SupportSearchTypes.Supported; }
		}

		protected override List<ComparisonOperator> GetOperators()
		{
			// Only existence tests are offered, because Match without a following item compares
			// just the first child with null.
			return new List<ComparisonOperator>( 2 )
			{
				ComparisonOperator.IsNull,
				ComparisonOperator.IsNotNull,
			};
		}

		internal override void AddToSearchField( SelroLia.DOCs.Data.Search.SearchField searchField )
		{
			base.AddToSearchField( searchField );

			// The parameter id is overwritten only when this item is the path's current item;
			// otherwise the values set by the base call stand.
			if( Path.CurrentItem == this )
				searchField.ParameterId = -2;
		}

		internal override string Serialize(ObjectSerializationMode mode)
		{
			return mode == ObjectSerializationMode.Name ? Name : Id;
		}

		internal override PathItem FindCopyInParent( PathItem parent )
		{
			if( parent == null )
				throw new ArgumentNullException( nameof( parent ) );

			return parent.FindChildItem<ChildObjectsPathItem>( PathItemType.ChildObjects ) ??
				throw new InvalidOperationException( PathItemType.ChildObjects.EnumToString() );
		}

		/// <summary>
		/// One object yields many children, so GetValue returns a collection for this step.
		/// </summary>
		public override bool IsOneToMany()
		{
			return true;
		}

		internal override ObjectValue GetValue( int index, PathCalculationSettings settings, ReferenceObject @object, ComplexHierarchyLink link, Model.References.ObjectsInstances.ReferenceObjectInstance objectInstance )
		{
			// With neither an object nor a link there is nothing to navigate, so the value is
			// null.
			if( @object == null && link == null )
				return ObjectValue.Null;

			// With only a link, its ChildObject is passed on to the next item if there is one;
			// otherwise it is wrapped together with the link as the final value.
			if( @object == null && link != null )
			{
				if( Path.Count > index + 1 )
					return Path[ index + 1 ].GetValue( index + 1, settings, link.ChildObject, link, null );

				return new ReferenceObjectValue( link.ChildObject, link );
			}

			// Children are loaded first so that CountLoaded can size the result list.
			@object.Children.Load();

			List<ObjectValue> children = new List<ObjectValue>( @object.Children.CountLoaded );

			// Complex hierarchies are iterated through their hierarchy links so each child keeps
			// its link; other hierarchies pass a null link.
			if( Group.HierarchyType == ReferenceHierarchyType.Complex )
			{
				foreach( ComplexHierarchyLink child in @object.Children.GetHierarchyLinks() )
					AddValues( index, settings, children, child.ChildObject, child );
			}
			else
			{
				foreach( ReferenceObject child in @object.Children )
					AddValues( index, settings, children, child, null );
			}

			// An object without children yields an empty collection, not ObjectValue.Null.
			return new ListObjectValueCollection( children );
		}

		internal override bool IsLoaded( int index, ReferenceObject @object, ComplexHierarchyLink link )
		{
			// The step counts as loaded only once the children are loaded and, if a next item
			// exists, every child reports itself loaded for that item.
			if( @object.Children.State != LoadState.Loaded )
				return false;

			// As the last item in the path, loaded children are enough.
			if( Path.Count == index + 1 )
				return true;

			if( Group.HierarchyType == ReferenceHierarchyType.Complex )
			{
				foreach( ComplexHierarchyLink child in @object.Children.GetHierarchyLinks() )
				{
					if( !Path[ index + 1 ].IsLoaded( index + 1, child.ChildObject, child ) )
						return false;
				}
			}
			else
			{
				foreach( ReferenceObject child in @object.Children )
				{
					if( !Path[ index + 1 ].IsLoaded( index + 1, child, null ) )
						return false;
				}
			}

			return true;
		}

		internal override bool Match( int index, ReferenceObject @object, ComplexHierarchyLink link, Model.References.ObjectsInstances.ReferenceObjectInstance objectInstance, ComparisonOperator @operator, object value)
		{
			@object.Children.Load();

			if( Path.Count > index + 1 )
			{
				// The hierarchy type here is read from the object's own reference group, not from
				// this item's Group.
				if( @object.Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex )
				{
					foreach( ComplexHierarchyLink child in @object.Children.GetHierarchyLinks() )
					{
						// A single child that matches the rest of the path is enough for the whole
						// step to match.
						if( Path[ index + 1 ].Match( index + 1, child.ChildObject, child, null, @operator, value ) )
							return true;
					}
				}
				else
				{
					foreach( ReferenceObject child in @object.Children )
					{
						if( Path[ index + 1 ].Match( index + 1, child, null, null, @operator, value ) )
							return true;
					}
				}

				return false;
			}

			// As the last item, the operator compares the first child, or null when there are
			// none, with null, so the result depends only on whether a first child exists.
			return @operator.Compare( ( (IEnumerable<ReferenceObject>)@object.Children ).FirstOrDefault(), null );
		}

		internal override LoadSettings AddToLoadSettings( LoadSettings loadSettings )
		{
			// Only RelationLoadSettings are extended; any other settings are returned unchanged.
			if( loadSettings is RelationLoadSettings relationLoadSettings )
				relationLoadSettings.AddChildrenRecursiveLoad();

			return loadSettings;
		}
	}
}
