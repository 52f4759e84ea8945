/*
 * Holds the settings for a paged, filtered load of entities from a master group, serialized as a
 * data contract on top of the base load settings. The constructor stores parameters, hierarchy
 * parameters, offset and count only when they carry something. Empty collections and non-positive
 * paging values therefore stay unset and, with EmitDefaultValue false, drop out of the serialized
 * form. FindLink searches the link tree for a link id, and Clone copies every setting.
 * CloneForLoadSpecificObjects builds a copy with a new filter that leaves paging, sorting, object
 * ids and inheritance level unset. Both clone methods assign the same collection and filter
 * references to the copy rather than copying their contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class EntityLoadSettings : ReferenceLoadSettings, IEntityLinkLoadSettings
    {
        /// <summary>
        /// Used by the object initializers in Clone and CloneForLoadSpecificObjects.
        /// </summary>
        private EntityLoadSettings()
        {
        }

        public EntityLoadSettings(
            int masterGroupId,
            IReadOnlyCollection<int> parameters,
            IReadOnlyCollection<int> hierarchyParameters,
            int offset,
            int count,
            LoadSettingsFilter filter,
            string selectionContext,
            DeletedLoadSettings loadDeleted,
            bool loadHierarchy)
        {
            MasterGroupId    = masterGroupId;
            // A null or empty list leaves Parameters null, so readers of these settings see null
            // rather than an empty collection.
            if (parameters != null && parameters.Count > 0)
            {
                Parameters = parameters;
            }
            // Hierarchy parameters are kept only when loadHierarchy is true; with it false, any
            // list passed in is dropped.
            if (loadHierarchy && hierarchyParameters != null && hierarchyParameters.Count > 0)
            {
                HierarchyParameters = hierarchyParameters;
            }
            Filter = filter;
            SelectionContext = selectionContext;
            LoadDeleted = loadDeleted;
            LoadHierarchy = loadHierarchy;
            // Zero or negative offset and count are ignored and keep the values the base class
            // starts with. For example, offset -5 and count 0 set neither property.
            if (offset > 0)
            {
                Offset = offset;
            }
            if (count > 0)
            {
                Count  = count;
            }
        }

        [DataMember(Order = 100, EmitDefaultValue = false)]
        public virtual int MasterGroupId
        {
            get; set;
        }

        [DataMember(Order = 101, EmitDefaultValue = false)]
        public virtual IReadOnlyCollection<int>                      Parameters
        {
            get; set;
        }

        [DataMember(Order = 102, EmitDefaultValue = false)]
        public virtual bool                                          LoadHierarchy
        {
            get; set;
        }

        [DataMember(Order = 103, EmitDefaultValue = false)]
        public virtual IReadOnlyCollection<int>                      ObjectIds
        {
            get; set;
        }

        [DataMember(Order = 104, EmitDefaultValue = false)]
        public virtual int                            InheritanceLevel
        {
            get; set;
        }

        [DataMember(Order = 105, EmitDefaultValue = false)]
        public virtual IReadOnlyCollection<EntityLinkLoadSettings>   Links
        {
            get; set;
        }

        /// <summary>
        /// Checks the top-level links first, then falls back to the nested search. For example,
        /// with Links = [A(id 1, Links = [B(id 5)])], FindLink(5) finds no 5 at the top, then the
        /// recursion looks inside A and returns B. It returns null when no link at any depth
        /// matches.
        /// </summary>
        public EntityLinkLoadSettings FindLink(int linkId)
        {
            return
                Links?.FirstOrDefault(l => l.LinkId == linkId) ??
                FindLink(linkId, this);
        }

        /// <summary>
        /// Depth-first search. For each link that has children, it checks the direct children and
        /// then descends into them before moving to the next sibling, so the first match in that
        /// order wins. Links without children are skipped, because their own ids were already
        /// compared one level up.
        /// </summary>
        static EntityLinkLoadSettings FindLink(int linkId, IEntityLinkLoadSettings settings)
        {
            if (settings.Links == null)
            {
                return null;
            }
            foreach (var link in settings.Links)
            {
                if (link.Links != null)
                {
                    var nestLink =
                        link.Links.FirstOrDefault(l => l.LinkId == linkId) ??
                        FindLink(linkId, link);

                    if (nestLink != null)
                    {
                        return nestLink;
                    }
                }
            }
            return null;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            
            if (Count > 0)
            {
                sb.Append("Count:" + Count + " ");
            }
            if (Offset > 0)
            {
                sb.Append("Offset:" + Offset + " ");
            }
            // The deletion mode is reported only when it differs from NotLoad.
            if (LoadDeleted != DeletedLoadSettings.NotLoad)
            {
                sb.Append("Deleted:" + LoadDeleted + " ");
            }
            // This part is always appended, so the builder is never empty when the trailing
            // character is checked below.
            sb.Append("Parameters:" + Parameters?.Count);
            if (States != null && States.Count > 0)
            {
                sb.Append("States: " + string.Join(", ", States) + " ");
            }
            // With a null Filter the lifted comparison is false, so no filter part is written.
            if (Filter?.Terms.Items.Count > 0)
            {
                sb.Append("Filter: " + Filter.Terms + " ");
            }
            if (!OrderParameters.IsNullOrEmpty())
            {
                sb.Append("Sorting: " + string.Join(", ", OrderParameters) + " ");
            }
            // Trims the one trailing space left by the last part that was appended.
            if (sb[sb.Length - 1] == ' ')
            {
                sb.Length -= 1;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Copies every base and own setting; the collections, Filter and Links are the same
        /// instances as in the source.
        /// </summary>
        public EntityLoadSettings Clone()
        {
            return
                new EntityLoadSettings
                {
                    // ReferenceLoadSettings
                    Offset               = Offset,
                    Count                = Count,
                    Filter               = Filter,
                    OrderParameters      = OrderParameters,
                    SelectionContext     = SelectionContext,
                    LoadDeleted          = LoadDeleted,
                    States               = States,
                    PrivateFolderOwnerId = PrivateFolderOwnerId,
                    ProductStructureId   = ProductStructureId,

                    // EntityLoadSettings
                    MasterGroupId        = MasterGroupId,
                    Parameters           = Parameters,
                    HierarchyParameters  = HierarchyParameters,
                    LoadHierarchy        = LoadHierarchy,
                    ObjectIds            = ObjectIds,
                    InheritanceLevel     = InheritanceLevel,
                    Links                = Links,
                    Flags                = Flags
                };
        }

        /// <summary>
        /// Keeps context, deletion mode, states, owner, structure, master group, parameters, links
        /// and flags, and swaps in the given filter. Offset, Count, OrderParameters, ObjectIds and
        /// InheritanceLevel are left at their initial values. When loadHierarchy is false,
        /// LoadHierarchy stays false and HierarchyParameters stays unset, even if the source had
        /// them.
        /// </summary>
        public EntityLoadSettings CloneForLoadSpecificObjects(LoadSettingsFilter filter, bool loadHierarchy = true)
        {
            var result =
                new EntityLoadSettings
                {
                    // ReferenceLoadSettings
                    Filter               = filter,
                    SelectionContext     = SelectionContext,
                    LoadDeleted          = LoadDeleted,
                    States               = States,
                    PrivateFolderOwnerId = PrivateFolderOwnerId,
                    ProductStructureId   = ProductStructureId,
                
                    // EntityLoadSettings
                    MasterGroupId        = MasterGroupId,
                    Parameters           = Parameters,
                    Links                = Links,
                    Flags                = Flags
                };

            if (loadHierarchy)
            {
                result.LoadHierarchy = true;
                result.HierarchyParameters = HierarchyParameters;
            }

            return result;
        }
    }
}
