/*
 * Load settings for the end-product relation. The owner's master group becomes the relation group,
 * and the system products classifier, found in the catalog of that group's connection, becomes the
 * master group. No static reference function is passed to the base.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

#nullable enable

namespace SelroLia.DOCs.Model.References
{
	public class EndProductRelationLoadSettings : RelationLoadSettings
	{
		internal EndProductRelationLoadSettings( LoadSettings owner ) :
			base( owner, GetMasterGroup( owner ), owner.MasterGroup, null )
		{
		}

		internal override LoadSettingsType Type => LoadSettingsType.EndProduct;

		public override string ToString() => Texts.EndProductText + " [" + MasterGroup.Name + "]";

		private static ParameterGroup GetMasterGroup( LoadSettings owner )
		{
			// This runs inside the base constructor call, so a missing classifier stops
			// construction with InvalidOperationException instead of handing the base a null
			// master group.
			var masterGroup = owner.MasterGroup.Connection.ReferenceCatalog.Find( SystemParameterGroups.ProductsClassifier )?.Description;

			if ( masterGroup is null )
				throw new InvalidOperationException( string.Format( Texts.ReferenceNotFoundFormat, SystemParameterGroups.ProductsClassifier ) );

			return masterGroup;
		}
	}
}
