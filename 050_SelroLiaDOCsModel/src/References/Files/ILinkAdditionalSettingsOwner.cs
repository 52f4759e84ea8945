/*
 * Owner of extra link settings, exposing its parameter group and that group's class.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Files
{
    public interface ILinkAdditionalSettingsOwner
    {
        ParameterGroup ParameterGroup { get; }

        ClassObject ClassOfGroup { get; }
    }
}
