/*
 * Load settings for the applicability relation. The owner's master group becomes the relation
 * group, and the system applicability-in-products reference, found in the catalog of that group's
 * connection, becomes the master group. No static reference function is passed to the base.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

#nullable enable

namespace SelroLia.DOCs.Model.References
{
	public class ApplicabilityRelationLoadSettings : RelationLoadSettings
	{
		internal ApplicabilityRelationLoadSettings( LoadSettings owner ) :
			base( owner, GetMasterGroup( owner ), owner.MasterGroup, null )
		{
		}

		internal override LoadSettingsType Type => LoadSettingsType.Applicability;

		public override string ToString() => Texts.Applicability + " [" + MasterGroup.Name + "]";

		private static ParameterGroup GetMasterGroup( LoadSettings owner )
		{
			// This runs before the base constructor, so a missing system reference stops
			// construction with InvalidOperationException instead of handing the base a null
			// master group.
			var masterGroup = owner.MasterGroup.Connection.ReferenceCatalog.Find( SystemParameterGroups.ApplicabilityInProducts )?.Description;

			if ( masterGroup is null )
				throw new InvalidOperationException( string.Format( Texts.ReferenceNotFoundFormat, SystemParameterGroups.ApplicabilityInProducts ) );

			return masterGroup;

		}
	}
}
