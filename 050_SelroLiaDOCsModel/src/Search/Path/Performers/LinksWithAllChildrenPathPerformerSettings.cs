/*
 * Settings for a path step that follows a chain of links and then takes all children; only the
 * type tag and text differ from LinksPathPerformerSettings.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Search.Path.Performers
{
    internal sealed class LinksWithAllChildrenPathPerformerSettings : LinksPathPerformerSettings
    {
        public LinksWithAllChildrenPathPerformerSettings(bool fromHierarchy, bool isToManyLinks, List<int> linkIds)
            : base(fromHierarchy, isToManyLinks, linkIds)
        {
        }

        public override PathPerformerType Type => PathPerformerType.LinksWithAllChildren;

        public override string ToString()
        {
            // Links 3 and 7 give "Links:3,7 AllChildren".
            return "Links:" + string.Join(",", LinkIds) + " AllChildren";
        }
    }
}
