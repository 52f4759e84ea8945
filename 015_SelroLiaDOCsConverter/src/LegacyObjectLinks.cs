/*
 * Collects, per imported object guid, links to other objects that are recorded before those
 * objects exist, and later writes them onto the matching ReferenceDataObject. A link stores either
 * a guid or an integer id. Links registered with source and destination group guids are remapped
 * through a LegacyObjects table, which is loaded from the destination database on first use. The
 * group-less overload stores a link already marked as replaced. FillLegacyLinks must run after
 * registration: it remaps each pending link once, then has the link add itself to the data object
 * through the import context.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Converter.Legacy;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.Converter
{
    internal class LegacyObjectLinks : ILegacyObjectLinks
    {
        /// <summary>
        /// Keyed by the guid of the object that owns the links. Because this is a SortedDictionary,
        /// GetObjectsWithLinks yields keys in Guid sort order.
        /// </summary>
        private SortedDictionary<Guid, List<Link>> _links = new SortedDictionary<Guid, List<Link>>();
        /// <summary>
        /// Loaded lazily by the first FillLegacyLinks call that finds links, then shared by every
        /// later call and never reloaded.
        /// </summary>
        private LegacyObjects _legacyObjects;

        public bool Exists(Guid objectGuid)
        {
            return _links.ContainsKey(objectGuid);
        }

        /// <summary>
        /// Adds an empty list so the object appears in GetObjectsWithLinks even without links. A
        /// duplicate guid is ignored rather than throwing.
        /// </summary>
        public void Register(Guid objectGuid)
        {
            if (!Exists(objectGuid))
                _links.Add(objectGuid, new List<Link>());
        }

        public void RegisterLink(Guid sourceGroupGuid, Guid destGroupGuid, Guid objectGuid, Int32 linkId, Guid sourceLikedObjectGuid)
        {
            // GetLinks creates the list on demand, so Register need not be called first.
            GetLinks(objectGuid).Add(new GuidLink()
            {
                SourceGroupGuid = sourceGroupGuid,
                DestinationGroupGuid = destGroupGuid,
                LinkId = linkId,
                LinkedObjectGuid = sourceLikedObjectGuid,
            });
        }

        public void RegisterLink(Guid sourceGroupGuid, Guid destGroupGuid, Guid objectGuid, Int32 linkId, Int32 sourceLikedObjectId)
        {
            GetLinks(objectGuid).Add(new IntLink()
            {
                SourceGroupGuid = sourceGroupGuid,
                DestinationGroupGuid = destGroupGuid,
                LinkId = linkId,
                LinkedObjectId = sourceLikedObjectId,
            });
        }

        /// <summary>
        /// Group guids stay empty and Replaced is set, so FillLegacyLinks uses the given guid as
        /// is, with no lookup in the legacy table.
        /// </summary>
        public void RegisterLink(Guid objectGuid, Int32 linkId, Guid sourceLikedObjectGuid)
        {
            GetLinks(objectGuid).Add(new GuidLink()
            {
                SourceGroupGuid = Guid.Empty,
                DestinationGroupGuid = Guid.Empty,
                LinkId = linkId,
                LinkedObjectGuid = sourceLikedObjectGuid,

                Replaced = true,
            });
        }

        public void FillLegacyLinks(DatabaseGateway database, ReferenceDataObject dataObject, ImportContext context)
        {
            List<Link> links;

            // Objects without registered links return here before the legacy table is loaded, so
            // the load happens only once some object needs it.
            if (!_links.TryGetValue(dataObject.Key.Guid, out links))
                return;

            if (_legacyObjects == null)
            {
                _legacyObjects = new LegacyObjects(database, Guid.Empty, Guid.Empty);
                _legacyObjects.Load();
            }

            foreach (Link link in links)
            {
                // The flag limits remapping to once per link. A second Replace would search for
                // the already remapped value as if it were a source value.
                if (!link.Replaced)
                {
                    link.Replace(_legacyObjects);
                    link.Replaced = true;
                }

                link.AddObjectLink(dataObject, context);
            }
        }

        /// <summary>
        /// Returns the live key collection in Guid order, including objects registered with no
        /// links. Adding to the dictionary while a caller enumerates it makes the enumeration
        /// throw.
        /// </summary>
        public IEnumerable<Guid> GetObjectsWithLinks()
        {
            return _links.Keys;
        }

        private List<Link> GetLinks(Guid objectGuid)
        {
            List<Link> links;

            if (!_links.TryGetValue(objectGuid, out links))
            {
                _links.Add(objectGuid, links = new List<Link>());
            }

            return links;
        }

        private abstract class Link
        {
            public Guid SourceGroupGuid;
            public Guid DestinationGroupGuid;

            public Int32 LinkId;
            public Boolean Replaced;

            public abstract void Replace(LegacyObjects legacyObjects);
            public abstract void AddObjectLink(ReferenceDataObject dataObject, ImportContext context);
        }

        private class GuidLink : Link
        {
            public Guid LinkedObjectGuid;

            public override void Replace(LegacyObjects legacyObjects)
            {
                // Takes the first legacy row whose source group, destination group and source
                // object guid all match, and swaps in its destination object guid. With no match
                // the guid stays unchanged.
                LegacyObjects.LegacyObject legacyObject = legacyObjects.FirstOrDefault(
                    lo => lo.sourceGroupGUID == SourceGroupGuid
                    && lo.destinaitionGroupGUID == DestinationGroupGuid
                    && lo.sourceObjectGUID == LinkedObjectGuid
                    );

                if (legacyObject != null)
                {
                    LinkedObjectGuid = legacyObject.destinaitionObjectGUID;
                }
            }

            public override void AddObjectLink(ReferenceDataObject dataObject, ImportContext context)
            {
                // The id found is forced to zero or below: 42 and -42 both become -42. A result of
                // zero adds no link. Math.Abs throws OverflowException for Int32.MinValue.
                Int32 linkedObjectId = -Math.Abs(context.FindNewObject(LinkedObjectGuid));
                if (linkedObjectId == 0)
                    return;

                dataObject.AddLink(LinkId, linkedObjectId, false);
            }
        }

        private class IntLink : Link
        {
            public Int32 LinkedObjectId;

            public override void Replace(LegacyObjects legacyObjects)
            {
                LegacyObjects.LegacyObject legacyObject = legacyObjects.FirstOrDefault(
                   lo => lo.sourceGroupGUID == SourceGroupGuid
                   && lo.destinaitionGroupGUID == DestinationGroupGuid
                   && lo.sourceObjectID == LinkedObjectId
                   );

                // Only a nonzero alternativeId replaces the id. A matching row whose alternativeId
                // is 0 leaves the original id in place.
                if (legacyObject != null)
                {
                    if (legacyObject.alternativeId != 0)
                        LinkedObjectId = legacyObject.alternativeId;
                }
            }

            public override void AddObjectLink(ReferenceDataObject dataObject, ImportContext context)
            {
                // Unlike GuidLink, the id is passed as stored, without negation, and an id of zero
                // adds no link.
                if (LinkedObjectId != 0)
                    dataObject.AddLink(LinkId, LinkedObjectId, false);
            }
        }
    }
}
