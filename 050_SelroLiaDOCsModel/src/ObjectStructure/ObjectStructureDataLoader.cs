/*
 * Loads the objects shown under the nodes of a structure tree, and answers whether a node has
 * anything to expand. The public methods branch on StructureGroup.Type: LoadStructureGroup fetches
 * a group's objects, and StructureGroupHasChildren and ReferenceObjectHasChildren answer the
 * expand question, usually from cached link state or a server count rather than a full load.
 * Before most server queries, FillLoadSettings resets the target LoadSettings: it sets the sort,
 * deleted-flag, filter, link-check and column data for that group. Link references get their own
 * settings mutated in place, while the Children paths fill a clone. Every result is wrapped in
 * ReferenceObjectWithLink, which also carries the hierarchy link for complex hierarchies.
 */
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.ObjectStructure
{
	public class ObjectStructureDataLoader
	{
		/// <summary>
		/// Loads the top-level objects for a group. If the AND-merged group and caller filter is
		/// non-null, a filtered loader is used. When the caller passed its own filter,
		/// RecursiveLoad's results are returned; otherwise the loader is loaded flat. With no
		/// filter at all, the reference's whole Objects collection is reloaded.
		/// </summary>
		public static List<ReferenceObjectWithLink> LoadReference(Reference reference, StructureGroup parentGroup, bool loadDeleted, MacroContext filterContext, Filter filter = null)
		{
			// Fills the reference's own LoadSettings, so the sort, deleted-flag and column setup
			// also applies to the unfiltered reference.Objects path below.
			FillLoadSettings(reference.LoadSettings, parentGroup, loadDeleted);

			var serverFilter = GetServerFilter(parentGroup, filter);
			if (serverFilter != null)
			{
				var referenceObjects = reference.CreateLoader(serverFilter, null, filterContext);
                if (filter != null)
                {
                    return referenceObjects.RecursiveLoad().Select(ro => new ReferenceObjectWithLink(ro)).ToList();
                }
                referenceObjects.Load();
                return referenceObjects.Select(ro => new ReferenceObjectWithLink(ro)).ToList();
            }

			reference.Objects.Reload();
            return reference.Objects.Select(ro => new ReferenceObjectWithLink(ro)).ToList();
        }

        /// <summary>
        /// Answers the expand question at the least cost it can: cached link state first, then the
        /// relation-check shortcut, then a server count. Unhandled types, and link ids that the
        /// parent's class doesn't have, yield false.
        /// </summary>
        public static bool StructureGroupHasChildren(StructureGroup structureGroup, ReferenceObject parentObject, bool loadDeleted)
		{
            if (structureGroup.Type == StructureGroupType.ToAnyReferenceLink)
            {
                return false;
            }

			// The class membership test guards the Links.ToMany indexer on the next line.
			if (structureGroup.Type.OneOf(StructureGroupType.ParameterGroup, StructureGroupType.ToCharacteristicsLinkStructure) && parentObject.Class.GetOneToManyRelations().Contains(structureGroup.GroupId))
			{
				OneToManyRelation oneToManyRelation = parentObject.Links.ToMany[structureGroup.GroupId];
				// Already-loaded relations are answered from memory, with no round trip.
				if (oneToManyRelation.State == LoadState.Loaded)
				{
					return oneToManyRelation.Objects.CountLoaded > 0;
				}

				// Returns true without any count query when the parent reference's settings list
				// this link group for checking. FillLoadSettings calls CheckLink only for
				// ParameterGroup, ToCharacteristicsLinkStructure and ToOneLink children, which are
				// exactly the types that have this shortcut here.
				if (parentObject.Reference.LoadSettings.ContainsRelationForCheck(oneToManyRelation.LinkGroup.Id))
				{
					return true;
				}

				if (oneToManyRelation.LinkReference == null)
				{
					return false;
				}

				// Fills the settings before counting, so that the deleted flag and the group
				// filter shape the count just as they shape a later LoadToManyLink.
				FillLoadSettings(oneToManyRelation.LinkReference.LoadSettings, structureGroup, loadDeleted);
				return oneToManyRelation.LinkReference.Objects.GetCount() > 0;
			}

			if (structureGroup.Type == StructureGroupType.ToOneLink && parentObject.Class.OneToOneLinks.Contains(structureGroup.GroupId))
			{
				OneToOneLink oneToOneLink = parentObject.Links.ToOne[structureGroup.GroupId];
				if (oneToOneLink.IsLoaded)
				{
					return oneToOneLink.LinkedObject != null;
				}
				
				if (parentObject.Reference.LoadSettings.ContainsRelationForCheck(oneToOneLink.LinkGroup.Id))
				{
					return true;
				}

				FillLoadSettings(oneToOneLink.LinkReference.LoadSettings, structureGroup, loadDeleted);
				return oneToOneLink.LinkReference.Objects.GetCount() > 0;
			}

			// The swapped branches have no relation-check shortcut, because FillLoadSettings never
			// registers swapped link types with CheckLink.
			if (structureGroup.Type == StructureGroupType.SwappedToManyLink && parentObject.Class.GetSwappedToManyLinks().Contains(structureGroup.GroupId))
			{
				OneToManyRelation oneToManyRelation = parentObject.Links.SwappedToMany[structureGroup.GroupId];
				if (oneToManyRelation.State == LoadState.Loaded)
				{
					return oneToManyRelation.Objects.CountLoaded > 0;
				}

				if (oneToManyRelation.LinkReference == null)
				{
					return false;
				}

				FillLoadSettings(oneToManyRelation.LinkReference.LoadSettings, structureGroup, loadDeleted);
				return oneToManyRelation.LinkReference.Objects.GetCount() > 0;
			}

			if (structureGroup.Type == StructureGroupType.SwappedToOneLink && parentObject.Class.GetSwappedToOneLinks().Contains(structureGroup.GroupId))
			{
				OneToOneLink oneToOneLink = parentObject.Links.SwappedToOne[structureGroup.GroupId];
				if (oneToOneLink.IsLoaded)
				{
					return oneToOneLink.LinkedObject != null;
				}

				FillLoadSettings(oneToOneLink.LinkReference.LoadSettings, structureGroup, loadDeleted);
				return oneToOneLink.LinkReference.Objects.GetCount() > 0;
			}

            if (structureGroup.Type == StructureGroupType.Children)
            {
				// With a filter, the count runs through a fresh loader scoped to parentObject.
				// Without one, the object's own HasChildren flag is returned and loadDeleted plays
				// no part.
				if (structureGroup.MergedFilter != null)
				{
					var collection = parentObject.Reference.CreateLoader(structureGroup.MergedFilter, parentObject);
					// Fills a copy and assigns it back, so the settings object that the loader
					// exposed is never modified.
					var clone = collection.LoadSettings.Clone();
					FillLoadSettings(clone, structureGroup, loadDeleted);
					collection.LoadSettings = clone;
					return collection.GetCount() > 0;
				}

				return parentObject.HasChildren;
			}

			if (structureGroup.Type == StructureGroupType.UserFolder)
			{
				// User folders have no count path: the value path is fully resolved and the
				// wrapped results are counted.
				return LoadUserFolder(parentObject, structureGroup.GroupSettings.UserPath).Count > 0;
			}

			return false;
		}

		/// <summary>
		/// Stops at the first displayed child group that is either set to show when empty or has
		/// children. If parentGroup yields no display groups for this object, the result is false.
		/// </summary>
		public static bool ReferenceObjectHasChildren(ReferenceObject referenceObject, StructureGroup parentGroup, bool loadDeleted)
		{
			var hasChildren = false;

			foreach (StructureGroup childGroup in parentGroup.GetDisplayChildGroups(referenceObject))
			{
				if (childGroup.GroupSettings.ShowEmptyFolder || StructureGroupHasChildren(childGroup, referenceObject, loadDeleted))
				{
					hasChildren = true;
					break;
				}
			}
			return hasChildren;
		}

		/// <summary>
		/// Returns null for types it doesn't handle, such as ToAnyReferenceLink, but the loaders
		/// return an empty list when a link is absent, so callers must handle both.
		/// </summary>
		public static List<ReferenceObjectWithLink> LoadStructureGroup(StructureGroup structureGroup, ReferenceObject parentObject, bool loadDeleted)
		{
			if (structureGroup.Type.OneOf(StructureGroupType.ParameterGroup, StructureGroupType.ToCharacteristicsLinkStructure))
			{
				return LoadToManyLink(parentObject, structureGroup, loadDeleted);
			}

			if (structureGroup.Type == StructureGroupType.SwappedToManyLink)
			{
				return LoadSwappedToManyLink(parentObject, structureGroup, loadDeleted);
			}

			if (structureGroup.Type == StructureGroupType.ToOneLink)
			{
				return LoadToOneLink(parentObject, structureGroup, loadDeleted);
			}

			if (structureGroup.Type == StructureGroupType.SwappedToOneLink)
			{
				return LoadSwappedToOneLink(parentObject, structureGroup, loadDeleted);
			}

			if (structureGroup.Type == StructureGroupType.Children)
			{
				return LoadChildren(parentObject, structureGroup, loadDeleted);
			}

			if (structureGroup.Type == StructureGroupType.UserFolder)
			{
				return LoadUserFolder(parentObject, structureGroup.GroupSettings.UserPath);
			}

			return null;
		}

		/// <summary>
		/// Returns an empty list when the class lacks the relation, when it has no link reference,
		/// or when that reference's parameter group isn't in Normal activity status.
		/// </summary>
		private static List<ReferenceObjectWithLink> LoadToManyLink(ReferenceObject parentObject, StructureGroup linkGroup, bool loadDeleted)
		{
			var res = new List<ReferenceObjectWithLink>();
			if (!parentObject.Class.GetOneToManyRelations().Contains(linkGroup.GroupId))
			{
				return res;
			}

			var oneToManyRelation = parentObject.Links.ToMany[linkGroup.GroupId];
			if (oneToManyRelation.LinkReference == null ||
				oneToManyRelation.LinkReference.ParameterGroup.ActivityStatus != GroupActivityStatus.Normal)
			{
				return res;
			}

			// Fills the link reference's shared settings before choosing between the filtered
			// loader and the plain Objects collection.
			FillLoadSettings(oneToManyRelation.LinkReference.LoadSettings, linkGroup, loadDeleted);
			
			ReferenceObjectCollection collection;
			if (linkGroup.MergedFilter != null)
			{
				collection = oneToManyRelation.LinkReference.CreateLoader(linkGroup.MergedFilter, null);
			}
            else
            {
                collection = oneToManyRelation.LinkReference.Objects;
            }

			// Reload forces a fresh fetch even when the collection was loaded before, so the newly
			// filled settings take effect.
			collection.Reload();
            res.AddRange(collection.Select(ro => new ReferenceObjectWithLink(ro)));
			
			return res;
		}

		/// <summary>
		/// Follows the same steps as LoadToManyLink, but through Links.SwappedToMany and the
		/// class's swapped to-many link ids.
		/// </summary>
		private static List<ReferenceObjectWithLink> LoadSwappedToManyLink(ReferenceObject parentObject, StructureGroup linkGroup, bool loadDeleted)
		{
			var res = new List<ReferenceObjectWithLink>();
			if (!parentObject.Class.GetSwappedToManyLinks().Contains(linkGroup.GroupId))
			{
				return res;
			}

			var oneToManyRelation = parentObject.Links.SwappedToMany[linkGroup.GroupId];
			if (oneToManyRelation.LinkReference == null ||
				oneToManyRelation.LinkReference.ParameterGroup.ActivityStatus != GroupActivityStatus.Normal)
			{
				return res;
			}

            FillLoadSettings(oneToManyRelation.LinkReference.LoadSettings, linkGroup, loadDeleted);
			
			ReferenceObjectCollection collection;
			if (linkGroup.MergedFilter != null)
			{
				collection = oneToManyRelation.LinkReference.CreateLoader(linkGroup.MergedFilter, null);
            }
			else
			{
				collection = oneToManyRelation.LinkReference.Objects;
			}

			collection.Reload();
			res.AddRange(collection.Select(ro => new ReferenceObjectWithLink(ro)));
            
			return res;
		}

		/// <summary>
		/// Yields zero or one element. The link reference's settings are filled first, then the
		/// link itself is reloaded and its LinkedObject is read.
		/// </summary>
		private static List<ReferenceObjectWithLink> LoadToOneLink(ReferenceObject parentObject, StructureGroup linkGroup, bool loadDeleted)
		{
			var res = new List<ReferenceObjectWithLink>();
			if (!parentObject.Class.OneToOneLinks.Contains(linkGroup.GroupId))
			{
				return res;
			}

			FillLoadSettings(parentObject.Links.ToOne[linkGroup.GroupId].LinkReference.LoadSettings, linkGroup, loadDeleted);
			parentObject.Links.ToOne[linkGroup.GroupId].Reload();
			var linkedObject = parentObject.Links.ToOne[linkGroup.GroupId].LinkedObject;
			if (linkedObject != null)
			{
				res.Add(new ReferenceObjectWithLink(linkedObject));
			}
			return res;
		}

		private static List<ReferenceObjectWithLink> LoadSwappedToOneLink(ReferenceObject parentObject, StructureGroup linkGroup, bool loadDeleted)
		{
			var res = new List<ReferenceObjectWithLink>();
			if (!parentObject.Class.GetSwappedToOneLinks().Contains(linkGroup.GroupId))
			{
				return res;
			}

			FillLoadSettings(parentObject.Links.SwappedToOne[linkGroup.GroupId].LinkReference.LoadSettings, linkGroup, loadDeleted);
			parentObject.Links.SwappedToOne[linkGroup.GroupId].Reload();
			var linkedObject = parentObject.Links.SwappedToOne[linkGroup.GroupId].LinkedObject;
			if (linkedObject != null)
			{
				res.Add(new ReferenceObjectWithLink(linkedObject));
			}

			return res;
		}

		/// <summary>
		/// MergedFilter is passed as is, and may be null. Simple hierarchies wrap each loaded
		/// object. Complex hierarchies wrap each hierarchy link's child together with its link. For
		/// any other HierarchyType, the list comes back empty.
		/// </summary>
		private static List<ReferenceObjectWithLink> LoadChildren(ReferenceObject parentObject, StructureGroup structureGroup, bool loadDeleted)
		{
			var res = new List<ReferenceObjectWithLink>();
			
			var referenceObjects = parentObject.Reference.CreateLoader(structureGroup.MergedFilter, parentObject);
			var clone = referenceObjects.LoadSettings.Clone();
			FillLoadSettings(clone, structureGroup, loadDeleted);
			referenceObjects.LoadSettings = clone;

            if (parentObject.Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple)
			{
				foreach (var reference in referenceObjects)
				{
					res.Add(new ReferenceObjectWithLink(reference));
				}
			}
			else if (parentObject.Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
			{
				foreach (ComplexHierarchyLink complexHierarchyLink in referenceObjects.GetHierarchyLinks())
				{
					res.Add(new ReferenceObjectWithLink(complexHierarchyLink.ChildObject, complexHierarchyLink));
				}
			}

			return res;
		}

		/// <summary>
		/// Resolves the path on the object. A single object value gives one entry, and a collection
		/// value contributes only its ReferenceObjectValue members, so other kinds of values are
		/// skipped.
		/// </summary>
		private static List<ReferenceObjectWithLink> LoadUserFolder(ReferenceObject parentObject, string path)
		{
			var res = new List<ReferenceObjectWithLink>();
			var value = parentObject.GetObjectValue(path, false);
			if (value.IsObject)
			{
				res.Add(new ReferenceObjectWithLink(((ReferenceObjectValue)value).Object));
			}

			if (value.IsCollection)
			{
				res.AddRange(((ObjectValueCollection)value).Values.OfType<ReferenceObjectValue>().Select(o => new ReferenceObjectWithLink(((ReferenceObjectValue)o).Object)));
			}

			return res;
		}

		/// <summary>
		/// Prepares a LoadSettings object for one structure group. It also runs on long-lived
		/// reference settings, so each call has to reset what earlier callers left behind.
		/// </summary>
		private static void FillLoadSettings(LoadSettings loadSettings, StructureGroup structureGroup, bool loadDeleted)
		{
            // Clears sort fields first, because these settings objects are reused and would
            // otherwise keep the ordering from an earlier group.
            loadSettings.ClearSortFields();

            loadSettings.LoadDeleted = loadDeleted;

            // Only RelationLoadSettings receive the filter here. For other settings the filter
            // reaches the server through CreateLoader instead.
            if (structureGroup.MergedFilter != null && loadSettings is RelationLoadSettings relationLoadSettings)
            {
                relationLoadSettings.Filter = structureGroup.MergedFilter;
            }

			// Marks child link groups through CheckLink(id, false). These are the same types for
			// which StructureGroupHasChildren checks ContainsRelationForCheck.
			foreach (var childGroup in structureGroup.Children)
			{
				if (childGroup.Type == StructureGroupType.ParameterGroup ||
					childGroup.Type == StructureGroupType.ToCharacteristicsLinkStructure ||
					childGroup.Type == StructureGroupType.ToOneLink)
				{
					loadSettings.CheckLink(childGroup.GroupId, false);
				}
			}

			// Column data comes from the parent group when UseParentColumns is set. Only paths
			// that are ReferencePath add anything to the settings, and other column kinds are
			// ignored.
			foreach (BaseColumnData columnData in structureGroup.UseParentColumns ? structureGroup.Parent.GroupSettings : structureGroup.GroupSettings)
			{
                switch (columnData)
                {
                case ParameterColumnData data:
                    (data.ParameterPath as Search.Path.ReferencePath)?.AddToLoadSettings(loadSettings);
                    break;

                case DynamicColumnData data:
                    (data.SourcePath as Search.Path.ReferencePath)?.AddToLoadSettings(loadSettings);
                    break;
                }
			}
		}

		/// <summary>
		/// Returns the group's merged filter AND-ed with the caller's filter, and either may be
		/// null.
		/// </summary>
		private static Filter GetServerFilter(StructureGroup structureGroup, Filter filter)
		{
			Filter groupFilter = null;
			if (structureGroup.MergedFilter != null)
			{
				groupFilter = structureGroup.MergedFilter;
			}
			return Filter.Merge(groupFilter, filter, LogicalOperator.And);
		}
	}
}
