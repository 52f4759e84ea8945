/*
 * Settings for a path step that follows a chain of links, in LinkIds order, and then reads one
 * parameter from each object reached at the end.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Search.Path.Performers
{
    internal sealed class LinksParameterPathPerformerSettings : LinksPathPerformerSettings
    {
        public LinksParameterPathPerformerSettings(bool fromHierarchy, bool isToManyLinks, List<int> linkIds, ParameterInfo parameter)
            : base(fromHierarchy, isToManyLinks, linkIds)
        {
            Parameter = parameter;
        }

        public ParameterInfo Parameter { get; }

        public override PathPerformerType Type => PathPerformerType.LinksParameter;

        public override String ToString()
        {
            // Links 3 and 7 with parameter 12 give "Links:3,7 Parameter:12"; a null Parameter
            // throws here.
            return String.Format("Links:{0} Parameter:{1}", String.Join(",", LinkIds), Parameter.Id);
        }
    }
}
