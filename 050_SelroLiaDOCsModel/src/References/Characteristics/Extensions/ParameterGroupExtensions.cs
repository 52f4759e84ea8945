/*
 * Tells whether a parameter group is a to-many link whose slave group belongs to the
 * characteristic reference, checking the slave group for null first.
 */
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Characteristics.Extensions
{
    public static class ParameterGroupExtensions
    {
        public static bool IsCharacteristicLink(this ParameterGroup parameterGroup)
        {
            return parameterGroup.IsLinkGroup
                && parameterGroup.IsLinkToMany
                && parameterGroup.SlaveGroup != null
                && parameterGroup.SlaveGroup.ReferenceInfo.Guid == CharacteristicReference.ReferenceId;
        }
    }
}
