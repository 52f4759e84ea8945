/*
 * Resolves a search path step from a nomenclature object to its linked object, optionally
 * following a further parameter path on that object. The path string is parsed against the linked
 * object's reference parameter group each time a value or load state is requested, so GetValue and
 * IsLoaded follow the same resolution. The step offers no child items or comparison operators of
 * its own, and identity rests only on the path string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search.Path
{
	[Obsolete]
	class AnyLinkedObjectItem : PathItem
	{
		internal static string DefaultName => Texts.AnyLinkedObjectItemDefaultName;

		public AnyLinkedObjectItem( PathItem parent, string linkedObjectPath )
			: base( parent )
		{
			LinkedObjectPath = linkedObjectPath;
		}

		internal string LinkedObjectPath { get; }

		public override SupportSearchTypes SupportSearchType => SupportSearchTypes.SupportedByChildren;

		public override bool UseLinkSeparator => true;

		public override string Name => DefaultName;

		public override PathItemType Type => PathItemType.LinkedObject;

		#region Методы

		protected override List<PathItem> GetItems()
		{
			return new List<PathItem>();
		}

		protected override List<ComparisonOperator> GetOperators()
		{
			return new List<ComparisonOperator>();
		}

		protected override PathItem Clone( PathItem parent )
		{
			return new AnyLinkedObjectItem( parent, LinkedObjectPath );
		}

		#endregion

		#region Общие методы реализации

		internal override PathItem FindCopyInParent( PathItem parent )
		{
			if ( parent == null )
				throw new ArgumentNullException( nameof( parent ) );

			// Matches the first AnyLinkedObjectItem under the new parent whatever its
			// LinkedObjectPath, and yields null when there is none.
			return parent.Items
				.FirstOrDefault( item => item is AnyLinkedObjectItem );
		}

		internal override ObjectValue GetValue( int index, PathCalculationSettings settings, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance )
		{
			// Objects other than nomenclature, or a nomenclature without a linked object, give
			// ObjectValue.Null; an empty path returns the linked object itself.
			if ( !( @object is NomenclatureObject nomenclature ) || nomenclature.LinkedObject == null )
				return ObjectValue.Null;
			if ( string.IsNullOrEmpty( LinkedObjectPath ) )
				return new ReferenceObjectValue( nomenclature.LinkedObject, null );
			// A path that fails to parse gives ObjectValue.Null rather than throwing.
			if ( !ReferencePath.TryParse( LinkedObjectPath, nomenclature.LinkedObject.Reference.ParameterGroup, out var path ) )
				return ObjectValue.Null;
			return nomenclature.LinkedObject.GetObjectValue( path );
		}

		internal override bool IsLoaded( int index, ReferenceObject @object, ComplexHierarchyLink link )
		{
			if ( !( @object is NomenclatureObject nomenclature ) )
				return true;
			// Loading of the linked object is checked before it is read, so an unloaded link
			// reports false without touching LinkedObject.
			if ( !nomenclature.IsLinkedObjectLoaded )
				return false;
			if ( string.IsNullOrEmpty( LinkedObjectPath ) || nomenclature.LinkedObject == null )
				return true;
			// An unparsable path reports not loaded.
			if ( !ReferencePath.TryParse( LinkedObjectPath, nomenclature.LinkedObject.Reference.ParameterGroup, out var path ) )
				return false;
			return nomenclature.LinkedObject.IsLoaded( path );
		}

		protected override bool EqualsCore( PathItem other )
		{
			return other is AnyLinkedObjectItem item
				&& Equals( LinkedObjectPath, item.LinkedObjectPath );
		}

		protected override int GetHashCodeCore()
		{
			// A null path falls back to the Type hash, so all items with a null path hash alike,
			// matching EqualsCore, where two null paths are equal.
			return LinkedObjectPath?.GetHashCode() ?? Type.GetHashCode();
		}

		#endregion
	}
}
