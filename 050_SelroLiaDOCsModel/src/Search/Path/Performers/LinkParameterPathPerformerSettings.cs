/*
 * Settings for a path step that follows one link and then reads one parameter from the object it
 * reaches; the link fields come from LinkPathPerformerSettings.
 */
using System;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Search.Path.Performers
{
    internal sealed class LinkParameterPathPerformerSettings : LinkPathPerformerSettings
    {
        public LinkParameterPathPerformerSettings(bool fromHierarchy, bool isToManyLinks, int linkId, ParameterInfo parameter)
            : base(fromHierarchy, isToManyLinks, linkId)
        {
            Parameter = parameter;
        }

        public ParameterInfo Parameter { get; }

        public override PathPerformerType Type => PathPerformerType.LinkParameter;

        public override String ToString()
        {
            // Needs a non-null Parameter; link 5 with parameter 12 gives "Link:5 Parameter:12".
            return String.Format($"Link:{LinkId} Parameter:{Parameter.Id}");
        }
    }
}
