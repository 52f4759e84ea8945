/*
 * Link-load settings for links whose counterparty type is not fixed: both FindLink overloads
 * resolve the relation through the connection's reference catalog and return that reference's
 * description group, or null when the catalog has no match.
 */
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Entities
{
    /// <summary>
    /// Information about loading links to a potentially unknown counterparty type.
    /// </summary>
    public class EntityAnyLinkLoadSettings : EntityLinkLoadSettings
    {
        internal EntityAnyLinkLoadSettings(EntityLoadSettings owner, ParameterGroup masterGroup, ParameterGroup linkGroup)
            : base(owner, masterGroup, linkGroup)
        {

        }

        internal override LoadSettingsType Type => LoadSettingsType.AnyReference;

        /// <inheritdoc />
        protected override ParameterGroup FindLink(int relationId, bool swapped = false)
        {
            // The swapped flag plays no part in this lookup, so both directions resolve the same
            // group.
            return LinkGroup.Connection.ReferenceCatalog.Find(relationId)?.Description;
        }
        /// <inheritdoc />
        protected override ParameterGroup FindLink(System.Guid relationGuid)
        {
            return LinkGroup.Connection.ReferenceCatalog.Find(relationGuid)?.Description;
        }
    }
}
