/*
 * A search path step that goes from a reference object up through every ancestor, not only the
 * direct parent. In a complex hierarchy it follows each hierarchy link in Parents upward and
 * carries the link along. In a simple hierarchy it follows the Parent chain. GetValue gathers the
 * values that the base AddValues gives for each ancestor into one list value. IsLoaded and Match
 * hand each parent to the next path item, and Match climbs until one ancestor succeeds.
 * AddToSearchField and AddToLoadSettings make the server search and the load recursive over all
 * parents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search.Path
{
	public class AllParentObjectsPathItem : GroupPathItem
	{
		#region Константы

		internal const string Id = "$AllParents";

		#endregion
		
		#region Конструкторы

		/// <summary>
		/// The item takes its parent's group, but takes the slave group when that group is a link
		/// group, so later steps work on the objects on the far side of the link.
		/// </summary>
		internal AllParentObjectsPathItem( GroupPathItem parent )
			: base( parent, parent.Group.IsLinkGroup ? parent.Group.SlaveGroup : parent.Group )
		{
		}

		#endregion

		#region Свойства

		internal static string DefaultName => Texts.AllParents;

		/// <summary>
		/// Иконка для отображения в интерфейсе пользователя.
		/// </summary>
		public override IconImage Icon => IconImage.Get( "SpecificationRequirements_small" );

		/// <summary>
		/// Имя (для сериализации).
		/// </summary>
		public override string Name => DefaultName;

		/// <summary>
		/// Тип пункта.
		/// </summary>
		public override PathItemType Type => PathItemType.AllParentObjects;

		#endregion

		#region Методы

		/// <summary>
		/// The cast throws if the given parent is not a GroupPathItem.
		/// </summary>
		protected override PathItem Clone( PathItem parent )
		{
			var item = new AllParentObjectsPathItem( (GroupPathItem)parent );
			CopyTo( item );
			return item;
		}

		#endregion

		#region PathItem

		public override SupportSearchTypes SupportSearchType => SupportSearchTypes.SupportedByChildren;

		protected override List<ComparisonOperator> GetOperators()
		{
			return new List<ComparisonOperator>()
			{
				ComparisonOperator.IsNull,
				ComparisonOperator.IsNotNull,
			};
		}

		internal override void AddToSearchField( SearchField searchField )
		{
			base.AddToSearchField( searchField );

			// ParameterId is set to -2 only when this item is the path's current item; otherwise
			// the value set by the base call stays.
			if ( Path.CurrentItem == this )
				searchField.ParameterId = -2;

			// Only recursive search fields get the all-parents traversal type; other fields keep
			// just what the base call set.
			if ( searchField is RecursiveSearchField recursive )
				recursive.RecursiveSearchType = RecursiveSearchType.AllParents;
		}

		/// <summary>
		/// Name mode writes the localized display name; every other mode writes the fixed
		/// "$AllParents" id.
		/// </summary>
		internal override string Serialize( ObjectSerializationMode mode )
		{
			return mode == ObjectSerializationMode.Name
				? Name
				: Id;
		}

		internal override PathItem FindCopyInParent( PathItem parent )
		{
			if ( parent == null )
				throw new ArgumentNullException( nameof( parent ) );

			// The copy must exist under the new parent, so a missing one throws instead of
			// returning null.
			var item = parent.FindChildItem<AllParentObjectsPathItem>( PathItemType.AllParentObjects );
			if ( item == null )
				throw new InvalidOperationException( PathItemType.AllParentObjects.EnumToString() );

			return item;
		}

		public override bool IsOneToMany() => true;

		internal override ObjectValue GetValue( int index, PathCalculationSettings settings, ReferenceObject referenceObject, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance )
		{
			List<ObjectValue> result = null;
			if ( Group.HierarchyType == ReferenceHierarchyType.Complex )
			{
				var parents = referenceObject.Parents;
				int capacity = 0;
				// If the whole parents tree is already loaded, the capacity is the sum of the
				// CountLoaded values that IsLoaded gathered. Otherwise the recursive load of
				// hierarchy links runs here and its count is used, so this call can load data.
				if ( IsLoaded( parents, ref capacity ) )
					result = new List<ObjectValue>( capacity );
				else
					result = new List<ObjectValue>( referenceObject.Parents.RecursiveLoadHierarchyLinks().Count );
				// Only the direct links are iterated here; AddParent climbs further on its own.
				foreach ( var parentLink in parents.GetHierarchyLinks() )
					AddParent( index, settings, result, parentLink.ParentObject, parentLink );
			}
			else if ( referenceObject.Parent != null )
			{
				result = new List<ObjectValue>( 1 );
				AddParent( index, settings, result, referenceObject.Parent );
			}

			// A root object in a simple hierarchy yields ObjectValue.Null. A complex hierarchy
			// always yields a list value, which can be empty.
			return result != null
				? new ListObjectValueCollection( result )
				: ObjectValue.Null;
		}

		/// <summary>
		/// CountLoaded is added before the state check, so capacity grows even on a false return.
		/// Example: two loaded parents, each with one loaded parent whose collections are empty,
		/// give 2 + 1 + 1 + 0 + 0 = 4.
		/// </summary>
		private static bool IsLoaded( ReferenceObjectCollection objects, ref int capacity )
		{
			capacity += objects.CountLoaded;
			if ( objects.State != LoadState.Loaded )
				return false;

			foreach ( var item in objects )
			{
				if ( !IsLoaded( item.Parents, ref capacity ) )
					return false;
			}

			return true;
		}

		/// <summary>
		/// Values are added nearest first: the parent, then the grandparent, and so on up to the
		/// root.
		/// </summary>
		private void AddParent( int index, PathCalculationSettings settings, List<ObjectValue> result, ReferenceObject parent )
		{
			AddValues( index, settings, result, parent, null );

			if ( parent.Parent != null )
				AddParent( index, settings, result, parent.Parent );
		}

		private void AddParent( int index, PathCalculationSettings settings, List<ObjectValue> result, ReferenceObject parent, ComplexHierarchyLink link )
		{
			AddValues( index, settings, result, parent, link );

			// The climb continues only when the ancestor has both Parent and Parents. An ancestor
			// that several routes reach is added once per route.
			if ( parent.Parent != null && parent.Parents != null )
			{
				foreach ( var parentOfParentLink in parent.Parents.GetHierarchyLinks() )
					AddParent( index, settings, result, parentOfParentLink.ParentObject, parentOfParentLink );
			}
		}

		/// <summary>
		/// Returns false while the object's Parents are not loaded. Returns true at the last path
		/// item. Otherwise the next item is asked about each direct parent.
		/// </summary>
		internal override bool IsLoaded( int index, ReferenceObject referenceObject, ComplexHierarchyLink link )
		{
			if ( referenceObject.Parents != null && referenceObject.Parents.State != LoadState.Loaded )
				return false;

			if ( Path.Count == index + 1 )
				return true;

			if ( Group.HierarchyType == ReferenceHierarchyType.Complex )
			{
				foreach ( var parentLink in referenceObject.Parents.GetHierarchyLinks() )
				{
					if ( !Path[ index + 1 ].IsLoaded( index + 1, parentLink.ParentObject, parentLink ) )
						return false;
				}
			}
			else if ( referenceObject.Parent != null && !Path[ index + 1 ].IsLoaded( index + 1, referenceObject.Parent, null ) )
				return false;

			return true;
		}

		internal override bool Match( int index, ReferenceObject referenceObject, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance, ComparisonOperator comparisonOperator, object value )
		{
			referenceObject.Children.Load();

			if ( Path.Count > index + 1 )
			{
				if ( referenceObject.Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex )
				{
					if ( referenceObject.Parents != null )
					{
						// The GUID set makes sure each link is tried once, because the recursive
						// load can return the direct links again after they have been tried.
						var links = new HashSet<Guid>();
						foreach ( var parentLink in referenceObject.Parents.GetHierarchyLinks() )
						{
							if ( links.Add( parentLink.Guid ) && Path[ index + 1 ].Match( index + 1, parentLink.ParentObject, parentLink, null, comparisonOperator, value ) )
								return true;
						}
						foreach ( var parentLink in referenceObject.Parents.RecursiveLoadHierarchyLinks() )
						{
							if ( links.Add( parentLink.Guid ) && Path[ index + 1 ].Match( index + 1, parentLink.ParentObject, parentLink, null, comparisonOperator, value ) )
								return true;
						}
					}
				}
				else if ( referenceObject.Parent != null )
				{
					// If the next item fails on the parent, the method recurses with the parent as
					// the object and climbs until a match or the root.
					if ( Path[ index + 1 ].Match( index + 1, referenceObject.Parent, null, null, comparisonOperator, value ) )
						return true;
					return Match( index, referenceObject.Parent, link, null, comparisonOperator, value );
				}

				return false;
			}

			// As the last step this compares the first entry of Parents, or Parent when Parents is
			// null, with null, so IsNull holds for an object without parents.
			return comparisonOperator.Compare( referenceObject.Parents?.FirstOrDefault() ?? referenceObject.Parent, null );
		}

		internal override LoadSettings AddToLoadSettings( LoadSettings loadSettings )
		{
			// Only relation load settings are extended; any other settings are returned unchanged.
			if ( loadSettings is RelationLoadSettings relationSettings )
				relationSettings.AddParentsRecursiveLoad();
			return loadSettings;
		}

		#endregion
	}
}
