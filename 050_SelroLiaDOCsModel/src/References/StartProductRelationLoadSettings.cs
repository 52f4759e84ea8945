/*
 * Load settings that pair the products classifier's group with the owner's group: the constructor
 * looks the classifier up through the owner's connection and hands both groups to the base
 * settings.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

#nullable enable

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Load settings of the start products of applicability intervals: the products classifier's
	/// objects, loaded with the owner's objects.
	/// </summary>
	public class StartProductRelationLoadSettings : RelationLoadSettings
	{
		/// <summary>
		/// The classifier is resolved before the base constructor runs, so a missing classifier
		/// stops construction with an exception.
		/// </summary>
		internal StartProductRelationLoadSettings( LoadSettings owner ) :
			base( owner, GetMasterGroup( owner ), owner.MasterGroup, null )
		{
		}

		internal override LoadSettingsType Type => LoadSettingsType.StartProduct;

		public override string ToString() => Texts.StartProductText + " [" + MasterGroup.Name + "]";

		private static ParameterGroup GetMasterGroup( LoadSettings owner )
		{
			// When the catalog has no such reference, the null-conditional leaves masterGroup
			// null, which the next check turns into an error.
			var masterGroup = owner.MasterGroup.Connection.ReferenceCatalog.Find( SystemParameterGroups.ProductsClassifier )?.Description;

			if ( masterGroup is null )
				throw new InvalidOperationException( string.Format( Texts.ReferenceNotFoundFormat, SystemParameterGroups.ProductsClassifier ) );

			return masterGroup;
		}
	}
}
