/*
 * Turns a reference path into the settings that PathPerformer.Build uses. The public Create skips
 * item 0 and walks the rest in order. It collects link group Ids and notes whether any link is
 * one-to-many. It fixes the hierarchy flag from the first link's master group or the first
 * hierarchy-table group. A parameter or a trailing "all child objects" item ends the walk early.
 * Otherwise the collected links decide the result. A null result means the path has no performer.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Search.Path.Performers
{
    public abstract class PathPerformerSettings
    {
        public abstract PathPerformerType Type { get; }

        public static PathPerformerSettings Create(ReferencePath path) =>
            path != null ? Create(path, startIndex: 1) : null;

        private static PathPerformerSettings Create(ReferencePath path, int startIndex)
        {
            bool? fromHierarchy = null;
            bool isToManyLinks = false;
            // Each LinkPathItem also sets fromHierarchy when it is still null, so fromHierarchy is
            // never null once linksIds has an entry. This is why the (bool) casts below only run
            // when linksIds is non-empty.
            var linksIds = new List<int>(path.Count);
            for (int i = startIndex; i < path.Count; i++)
            {
                var item = path[i];
                if (item is LinkPathItem linkItem)
                {
                    if (linkItem.IsOneToMany())
                    {
                        isToManyLinks = true;
                    }
                    // ??= keeps the first value found, so a later link or hierarchy group cannot
                    // change the flag.
                    fromHierarchy ??= linkItem.Group.MasterGroup.IsHierarchyTable;
                    linksIds.Add(linkItem.Group.Id);
                }
                else if (item is GroupPathItem groupItem)
                {
                    // The model's group kind is a class; its server enum (TypeId) gives the constants.
                    switch (groupItem.Group.Type.TypeId)
                    {
                        case Data.ParameterGroupType.Reference:
                            {
                                // A reference group is allowed only as an "any reference" item;
                                // any other reference group makes the path unsupported.
                                if (item.Type != PathItemType.AnyReference)
                                {
                                    return null;
                                }
                            }
                            break;

                        case Data.ParameterGroupType.HierarchyTable:
                            {
                                fromHierarchy ??= true;
                            }
                            break;

                        case Data.ParameterGroupType.TableOneToOne:
                            {
                                break;
                            }

                        default:
                            {
                                // Any other group kind is valid only as the last item, and only
                                // when that item is "all child objects". For example, [root, link
                                // L1, group G(all children)] gives LinksWithAllChildren settings
                                // with Ids [L1].
                                if (item.Type == PathItemType.AllChildObjects && i + 1 == path.Count)
                                {
                                    if (linksIds.Count > 0)
                                    {
                                        return new LinksWithAllChildrenPathPerformerSettings((bool)fromHierarchy, isToManyLinks, linksIds);
                                    }

                                    return new AllChildrenPathPerformerSettings();
                                }
                                return null;
                            }
                    }
                }
                else if (item is ParameterPathItem parameterItem)
                {
                    // A parameter ends the walk. For example, [root, link L1 (one-to-many), link
                    // L2, parameter P] gives LinksParameter settings with Ids [L1, L2] and
                    // isToManyLinks true.
                    if (linksIds.Count == 0)
                    {
                        // With no links, the hierarchy flag comes from the parameter's own group
                        // and not from fromHierarchy, which may still be null here.
                        return new ParameterPathPerformerSettings(parameterItem.Parameter.Group.IsHierarchyTable, parameterItem.Parameter);
                    }

                    if (linksIds.Count == 1)
                    {
                        return new LinkParameterPathPerformerSettings((bool)fromHierarchy, isToManyLinks, linksIds[0], parameterItem.Parameter);
                    }

                    return new LinksParameterPathPerformerSettings((bool)fromHierarchy, isToManyLinks, linksIds, parameterItem.Parameter);
                }
                else if (!(item is SystemParametersPathItem))
                {
                    return null;
                }
            }

            // A path that reaches its end having followed only groups, with no link or parameter,
            // has no performer.
            if (linksIds.Count == 0)
            {
                return null;
            }

            if (linksIds.Count == 1)
            {
                return new LinkPathPerformerSettings((bool)fromHierarchy, isToManyLinks, linksIds[0]);
            }

            return new LinksPathPerformerSettings((bool)fromHierarchy, isToManyLinks, linksIds);
        }

        /// <summary>
        /// Subclasses using this constructor leave FromHierarchy false.
        /// </summary>
        protected PathPerformerSettings()
        {
        }

        protected PathPerformerSettings(bool fromHierarchy)
        {
            FromHierarchy = fromHierarchy;
        }

        public bool FromHierarchy { get; }
    }
}
