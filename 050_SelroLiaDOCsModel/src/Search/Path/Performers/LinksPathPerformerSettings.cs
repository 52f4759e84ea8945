/*
 * Base settings for path steps that follow a chain of link ids; the parameter and all-children
 * variants derive from it.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Search.Path.Performers
{
    internal class LinksPathPerformerSettings : PathPerformerSettings
    {
        public LinksPathPerformerSettings(bool fromHierarchy, bool isToManyLinks, List<int> linkIds) : base(fromHierarchy)
        {
            IsToManyLinks = isToManyLinks;
            // The list is kept by reference, not copied, so later changes to it reach every
            // performer built from these settings.
            LinkIds = linkIds;
        }

        public Boolean IsToManyLinks { get; }

        public List<int> LinkIds { get; }

        public override PathPerformerType Type => PathPerformerType.Links;

        public override String ToString()
        {
            return "Links:" + String.Join(",", LinkIds);
        }
    }
}
