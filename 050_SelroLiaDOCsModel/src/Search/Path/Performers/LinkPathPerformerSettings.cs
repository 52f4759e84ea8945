/*
 * Settings for a path that follows exactly one link group, identified by its Id.
 * PathPerformer.BuildLink uses IsToManyLinks to choose between the to-one and the to-many link
 * performer.
 */
namespace SelroLia.DOCs.Model.Search.Path.Performers
{
    internal class LinkPathPerformerSettings : PathPerformerSettings
    {
        public LinkPathPerformerSettings(bool fromHierarchy, bool isToManyLinks, int linkId) : base(fromHierarchy)
        {
            IsToManyLinks = isToManyLinks;
            LinkId = linkId;
        }

        public bool IsToManyLinks { get; }
        public int LinkId { get; }
        public override PathPerformerType Type => PathPerformerType.Link;

        /// <summary>
        /// Gives text such as "Link:15". This text shows the link Id only.
        /// </summary>
        public override string ToString() => $"Link:{LinkId}";
    }
}
