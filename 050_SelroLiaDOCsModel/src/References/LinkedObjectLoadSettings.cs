/*
 * Load settings for objects linked to the owner's master group, which serves as both master and
 * relation group. Relations are looked up among linked groups of the master group's reference
 * classes, cast to NomenclatureTypes; a failed cast throws InvalidCastException.
 */
using System;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.Structure;

#nullable enable

namespace SelroLia.DOCs.Model.References
{
	public class LinkedObjectLoadSettings : RelationLoadSettings
	{
		internal LinkedObjectLoadSettings( LoadSettings owner ) :
			base( owner, owner.MasterGroup, owner.MasterGroup, null )
		{
		}

		internal override LoadSettingsType Type => LoadSettingsType.LinkedObject;

		protected override ParameterGroup? FindRelation( int relationId, bool swapped = false ) => ( (NomenclatureTypes)MasterGroup.ReferenceInfo.Classes ).FindLinkedGroup( relationId );
		protected override ParameterGroup? FindRelation( Guid relationGuid ) => ( (NomenclatureTypes)MasterGroup.ReferenceInfo.Classes ).FindLinkedGroup( relationGuid );
	}
}
