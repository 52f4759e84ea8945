/*
 * Turns one search-path step into a change of export settings. Add type-tests the item against a
 * fixed set of path-item kinds and hands it to the matching AddCore overload; each overload
 * returns the settings that the next step should use. Some steps change the current settings in
 * place and return the same object (load directions, parameters). Others return what AddLink or
 * the product calls give back, or step up from a link's settings to its Owner. A caller walking a
 * path therefore has to pass each returned value into the next Add call, so the order of the path
 * items decides which level each change lands on.
 */
using NET = System.Collections.Generic;

using SelroLia.DOCs.Model.DataExchange.Settings;
using SelroLia.DOCs.Model.Search.Path;
namespace SelroLia.DOCs.Model.Internal.DataExchange
{
	internal static class ExportLoadSettingsCalculation
	{
		public static ExportSettings Add( PathItem item, ExportSettings settings )
		{
			if( item is LinkPathItem link ) return AddCore( link, settings );
			if( item is MasterObjectPathItem master ) return AddCore( master, settings );
			if( item is RootObjectPathItem root ) return AddCore( root, settings );
			if( item is AllParentObjectsPathItem allParents ) return AddCore( allParents, settings );
			if( item is ChildObjectsPathItem child ) return AddCore( child, settings );
			if( item is AllChildObjectsPathItem allChildren ) return AddCore( allChildren, settings );
			if( item is ParentHierarchyLinksPathItem parents ) return AddCore( parents, settings );
			if( item is ChildHierarchyLinksPathItem children ) return AddCore( children, settings );
			if( item is ApplicabilityPathItem applicability ) return AddCore( applicability, settings );
			if( item is StartProductPathItem startProduct ) return AddCore( startProduct, settings );
			if( item is EndProductPathItem endProduct ) return AddCore( endProduct, settings );
			if( item is GroupPathItem group ) return AddCore( group, settings );
			if( item is ParameterPathItem parameter ) return AddCore( parameter, settings );

			// Path items of any kind not tested above change nothing, and the same settings come
			// back.
			return settings;
		}
		private static ExportSettings AddCore( GroupPathItem item, ExportSettings settings )
		{
			var group = item.Group;
			// A step to the group these settings are already built for adds no link to itself and
			// returns the current settings.
			if( group == settings.MasterGroup ) return settings;

			// Only one-to-many tables and hierarchy tables become link settings; a group of any
			// other kind is passed over and the current settings are kept.
			if( group.IsTableOneToMany || group.IsHierarchyTable )
				return settings.AddLink( group );

			return settings;
		}
		private static ExportSettings AddCore( MasterObjectPathItem item, ExportSettings settings )
		{
			// Going to the master object moves up one level, from link settings to the settings
			// that own them. At the top level, which is not LinkExportSettings, the settings stay
			// as they are.
			if( settings is LinkExportSettings linkSettings )
				return linkSettings.Owner;

			return settings;
		}
		private static ExportSettings AddCore( LinkPathItem item, ExportSettings settings )
		{
			// A link step adds a link for its group with no master-group or table-kind check.
			return settings.AddLink( item.Group );
		}
		private static ExportSettings AddCore( RootObjectPathItem item, ExportSettings settings )
		{
			// Load-direction steps change the current settings in place and keep the same level,
			// so later steps still apply to these settings.
			settings.AddLoadDirection( ExportSettingsLoadDirection.Root );
			return settings;
		}
		private static ExportSettings AddCore( AllParentObjectsPathItem item, ExportSettings settings )
		{
			settings.AddLoadDirection( ExportSettingsLoadDirection.AllParents );
			return settings;
		}
		private static ExportSettings AddCore( ChildObjectsPathItem item, ExportSettings settings )
		{
			settings.AddLoadDirection( ExportSettingsLoadDirection.Children );
			return settings;
		}
		private static ExportSettings AddCore( AllChildObjectsPathItem item, ExportSettings settings )
		{
			settings.AddLoadDirection( ExportSettingsLoadDirection.AllChildren );
			return settings;
		}
		private static ExportSettings AddCore( ChildHierarchyLinksPathItem item, ExportSettings settings )
		{
			var group = item.Group;
			// The hierarchy-link steps skip the master group like group steps do, but they add a
			// link without checking the table kind.
			if( group == settings.MasterGroup ) return settings;

			return settings.AddLink( group );
		}
		private static ExportSettings AddCore( ParentHierarchyLinksPathItem item, ExportSettings settings )
		{
			var group = item.Group;
			if( group == settings.MasterGroup ) return settings;

			return settings.AddLink( group );
		}
		private static ExportSettings AddCore( ParameterPathItem item, ExportSettings settings )
		{
			// A parameter is recorded on whichever level the path has reached so far.
			settings.Add( item.Parameter );

			return settings;
		}
		private static ExportSettings AddCore( ApplicabilityPathItem item, ExportSettings settings )
		{
			// The applicability and product steps return whatever settings the call gives back,
			// which the next step must then use.
			return settings.AddProductsApplilcability();
		}
		private static ExportSettings AddCore( StartProductPathItem item, ExportSettings settings )
		{
			return settings.AddStartProduct();
		}
		private static ExportSettings AddCore( EndProductPathItem item, ExportSettings settings )
		{
			return settings.AddEndProduct();
		}
	}
}
