/*
 * Load settings for a relation that may point to any reference. Relation ids and GUIDs are
 * resolved through the relation group's connection reference catalog, giving the found reference's
 * description group, or null when the catalog has no matching reference.
 */
using System;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

#nullable enable

namespace SelroLia.DOCs.Model.References
{
	public class AnyReferenceLoadSettings : RelationLoadSettings
	{
		internal AnyReferenceLoadSettings( LoadSettings owner, ParameterGroup masterGroup, ParameterGroup relation, Func<int, Reference>? staticReferenceFunc ) :
			base( owner, masterGroup, relation, staticReferenceFunc )
		{
		}

		internal override LoadSettingsType Type => LoadSettingsType.AnyReference;

		protected override ParameterGroup? FindRelation( int relationId, bool swapped = false ) => Relation.Connection.ReferenceCatalog.Find( relationId )?.Description;
		protected override ParameterGroup? FindRelation( Guid relationGuid ) => Relation.Connection.ReferenceCatalog.Find( relationGuid )?.Description;
	}
}
