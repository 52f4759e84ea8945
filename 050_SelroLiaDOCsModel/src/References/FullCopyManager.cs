/*
 * Copies a reference object or a complex hierarchy link together with its links, duplicating the
 * linked objects for link groups whose Guids were passed in and copying the other links as plain
 * references to the same objects. CopyObject and its CopyXxxLink helpers build the new object
 * first and queue a PendingLink for each link to restore. CreateDesktopObjectCopy then applies
 * those queued links, grouped by master object, and finally rewires links among all created copies
 * so that copies point at copies instead of at the originals. _createdObjects, keyed by source
 * Guid, is shared by every step so that each linked source is duplicated once and then reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References
{
    class FullCopyManager
    {
        /// <summary>
        /// Class applied to every new reference object created by CopyReferenceObject; when null,
        /// the source object's own class is used.
        /// </summary>
        readonly ClassObject _classObject;
        /// <summary>
        /// Parent passed both to CreateReferenceObject and to CopyToNew for each new reference
        /// object.
        /// </summary>
        readonly ReferenceObject _parentObject;
        /// <summary>
        /// Link group Guids whose linked objects are duplicated (FullCopyLink); links of any other
        /// group are copied by SimpleLink and keep pointing at the original objects.
        /// </summary>
        readonly Guid[] _copiedLinks;
        /// <summary>
        /// Maps source Guid to its copy. It is never cleared, so entries from an earlier CreateCopy
        /// call on the same manager are reused and also take part in later rewiring.
        /// </summary>
        readonly Dictionary<Guid, ReferenceObject> _createdObjects;
        /// <summary>
        /// Links queued during copying; they are applied and then cleared at the end of each
        /// CreateDesktopObjectCopy.
        /// </summary>
        readonly List<PendingLink> _pendingLinks;

        /// <summary>
        /// copiedLinks is enumerated once into an array; its length is only a capacity hint for the
        /// dictionary.
        /// </summary>
        public FullCopyManager(IEnumerable<Guid> copiedLinks, ClassObject classObject = null, ReferenceObject parentObject = null)
        {
            _classObject = classObject;
            _parentObject = parentObject;
            _copiedLinks = copiedLinks.ToArray();
            _createdObjects = new Dictionary<Guid, ReferenceObject>(_copiedLinks.Length);
            _pendingLinks = new List<PendingLink>();
        }

        /// <summary>
        /// newParent and newChild go to CreateCopyInternal; the resulting link is not stored in
        /// _createdObjects, because CopyObject caches only reference objects.
        /// </summary>
        public ComplexHierarchyLink CreateCopy(ComplexHierarchyLink sourceHierarchyLink, ReferenceObject newParent = null, ReferenceObject newChild = null)
        {
            return CreateDesktopObjectCopy(sourceHierarchyLink, null, () => CopyObject(sourceHierarchyLink, null, true, newParent, newChild)) as ComplexHierarchyLink;
        }

        /// <summary>
        /// A null reference makes CopyReferenceObject fall back to the source object's own
        /// reference.
        /// </summary>
        public ReferenceObject CreateCopy(ReferenceObject sourceObject, Reference reference)
        {
            return CreateDesktopObjectCopy(sourceObject, reference, () => CopyObject(sourceObject, reference, true)) as ReferenceObject;
        }

        /// <summary>
        /// Runs the copy delegate, which fills _pendingLinks and _createdObjects, then applies the
        /// queued links and rewires the copies; this order matters because the rewiring reads links
        /// that the pending-link step has just set.
        /// </summary>
        DesktopObject CreateDesktopObjectCopy(DesktopObject sourceObject, Reference reference, Func<DesktopObject> copyObject)
        {
            var newObject = copyObject();

            // Grouping by master opens each master's change session once for all of its links
            // instead of once per link.
            foreach (var group in _pendingLinks.GroupBy(pl => pl.MasterObject))
            {
                BeginChanges(group.Key);

                foreach (var link in group)
                {
                    link.Link();
                }

                EndChanges(group.Key);
            }

            _pendingLinks.Clear();

            // Parameter group Guids of every reference that holds a copy; only links into those
            // references can point at a copied object, so all other links are skipped.
            var references = _createdObjects.Values.Select(o => o.Reference.ParameterGroup.Guid).Distinct().ToArray();

            foreach (var createdObject in _createdObjects.Values)
            {
                createdObject.BeginChanges(true);

                try
                {
                    // Example: copy A' lists original B in a to-many link and B was copied to B';
                    // B is removed and B' added. The list is loaded first, and ToList takes a
                    // snapshot because the loop changes the collection it reads.
                    foreach (var link in createdObject.Links.ToMany.OfType<OneToManyLink>().Where(o => !(o.LinkReference is null) && references.Contains(o.LinkReference.ParameterGroup.Guid)))
                    {
                        link.Objects.Load();

                        foreach (var linkedObject in link.Objects.ToList())
                        {
                            if (_createdObjects.TryGetValue(linkedObject.SystemFields.Guid, out var copy))
                            {
                                link.RemoveLinkedObject(linkedObject);
                                link.AddLinkedObject(copy);
                            }
                        }
                    }

                    // To-one links are rewired the same way, by replacing the linked original with
                    // its copy.
                    foreach (var link in createdObject.Links.ToOne.Where(o => !(o.LinkedObject is null) && !(o.LinkReference is null) && references.Contains(o.LinkReference.ParameterGroup.Guid)))
                    {
                        if (_createdObjects.TryGetValue(link.LinkedObject.SystemFields.Guid, out var copy))
                        {
                            link.SetLinkedObject(copy);
                        }
                    }

                    createdObject.EndChanges();
                }
                catch
                {
                    createdObject.CancelChanges();
                }
            }

            return newObject;
        }

        /// <summary>
        /// For a row of a table one-to-many slave reference, the master's change session is opened
        /// first, walking up the chain recursively. Objects already changing are left as they are.
        /// </summary>
        void BeginChanges(DesktopObject desktopObject)
        {
            if (desktopObject is null || desktopObject.Changing)
            {
                return;
            }

            if (desktopObject.Reference.IsSlave && desktopObject.Reference.LinkInfo.IsTableOneToMany)
            {
                if (desktopObject is ReferenceObject referenceObject)
                {
                    BeginChanges(referenceObject.MasterObject);
                }
            }

            desktopObject.BeginChanges();
        }

        /// <summary>
        /// Mirrors BeginChanges in reverse order: the object is closed first, then its master, so a
        /// row is committed before the master that owns it.
        /// </summary>
        void EndChanges(DesktopObject desktopObject)
        {
            if (desktopObject is null || !desktopObject.Changing)
            {
                return;
            }

            desktopObject.EndChanges();

            if (desktopObject.Reference.IsSlave && desktopObject.Reference.LinkInfo.IsTableOneToMany)
            {
                if (desktopObject is ReferenceObject referenceObject)
                {
                    EndChanges(referenceObject.MasterObject);
                }
            }
        }

        /// <summary>
        /// Creates the copy, commits its own fields, then queues its links. Links of a group the
        /// destination lacks are skipped, for example when _classObject has no such group.
        /// </summary>
        DesktopObject CopyObject(
            DesktopObject sourceObject,
            Reference reference,
            bool cacheObject,
            ReferenceObject newHierarchyLinkParent = null,
            ReferenceObject newHierarchyLinkChild = null)
        {
            DesktopObject desktopObject;

            if (sourceObject is ReferenceObject referenceObject)
            {
                var newObject = CopyReferenceObject(referenceObject, reference);
                desktopObject = newObject;
                // The new object's change session is closed before its links are queued; the links
                // are applied later inside a separate session opened by BeginChanges.
                desktopObject.EndChanges();

                if (cacheObject)
                {
                    _createdObjects.Add(sourceObject.Guid, newObject);
                }
            }
            else if (sourceObject is ComplexHierarchyLink hierarchyLink)
            {
                desktopObject = hierarchyLink.CreateCopyInternal(null, false, newHierarchyLinkParent, newHierarchyLinkChild);
                desktopObject.EndChanges();
            }
            else
            {
                throw new ArgumentException(string.Format(DOCs.Resources.Strings.Messages.ItemNotSupportedError, sourceObject), nameof(sourceObject));
            }

            foreach (var link in sourceObject.Links.ToMany.Where(o => o.IsLinkOneToMany))
            {
                if (desktopObject.Links.ToMany.Find(link.LinkGroup) != null)
                {
                    // Objects are loaded so that CopyToManyLink sees the stored list and its
                    // CountLoaded.
                    link.Objects.Load();
                    CopyToManyLink(link, desktopObject);
                }
            }

            foreach (var link in sourceObject.Links.ToOne.Where(o => o.LinkedObject != null))
            {
                if (desktopObject.Links.ToOne.Find(link.LinkGroup) != null)
                {
                    CopyToOneLink(link, desktopObject);
                }
            }

            foreach (var link in sourceObject.Links.AnyReference)
            {
                if (desktopObject.Links.AnyReference.Find(link.LinkGroup) != null)
                {
                    CopyAnyReferenceLink(link, desktopObject);
                }
            }

            return desktopObject;
        }

        /// <summary>
        /// Resolves the target reference: a slave reference that is not a table one-to-many is
        /// replaced by a fresh reference found in the catalog by its parameter group Guid. Table
        /// rows are copied at once rather than queued, because they belong to the new object.
        /// </summary>
        ReferenceObject CopyReferenceObject(ReferenceObject sourceObject, Reference reference)
        {
            if (reference is null)
            {
                reference = sourceObject.Reference;
            }

            if (reference.IsSlave && !reference.LinkInfo.IsTableOneToMany)
            {
                reference = reference.Connection.ReferenceCatalog.Find(reference.ParameterGroup.Guid).CreateReference();
            }

            var newObject = reference.CreateReferenceObject(_parentObject, _classObject ?? sourceObject.Class);
            var copyContext = new CopyReferenceObjectsContext();

            // Each object gets its own CopyReferenceObjectsContext; none is shared across objects.
            sourceObject.CopyToNew(newObject, copyContext, _parentObject);

            foreach (var link in sourceObject.Links.ToMany.Where(o => o.IsTableOneToMany))
            {
                if (newObject.Links.ToMany.Find(link.LinkGroup) != null)
                {
                    link.Objects.Load();
                    CopyTableToMany(link, newObject);
                }
            }

            return newObject;
        }

        /// <summary>
        /// For a listed group, every linked object is duplicated or reused from _createdObjects and
        /// queued in a FullCopyLink; otherwise a SimpleLink copies the source link as is. A
        /// FullCopyLink with no objects is not queued, while a SimpleLink is always queued.
        /// </summary>
        void CopyAnyReferenceLink(AnyReferenceLink sourceLink, DesktopObject destinationObject)
        {
            sourceLink.Load();
            var destinationLink = destinationObject.Links.AnyReference[sourceLink.LinkGroup];

            PendingLink result;

            if (_copiedLinks.Contains(sourceLink.LinkGroup.Guid))
            {
                result = new FullCopyLink(destinationLink, sourceLink.CountLoaded);

                foreach (var linkedObject in sourceLink.ToArray())
                {
                    if (!_createdObjects.TryGetValue(linkedObject.Guid, out var copy))
                    {
                        // The copy comes from the linked object's own CreateCopy rather than from
                        // CopyObject, so _copiedLinks is not applied to its links here, but it is
                        // still rewired at the end because it is cached.
                        copy = linkedObject.CreateCopy();
                        copy.EndChanges();
                        _createdObjects.Add(linkedObject.Guid, copy);
                    }

                    result.AddObject(copy);
                }
            }
            else
            {
                result = new SimpleLink(destinationLink, sourceLink);
            }

            if (!result.IsEmpty)
            {
                _pendingLinks.Add(result);
            }
        }

        /// <summary>
        /// Same scheme as CopyAnyReferenceLink for one-to-many relations; objects are keyed by
        /// SystemFields.Guid and the list capacity comes from CountLoaded.
        /// </summary>
        void CopyToManyLink(OneToManyRelation sourceLink, DesktopObject destinationObject)
        {
            var sourceGroup = sourceLink.LinkGroup;
            var destinationLink = destinationObject.Links.ToMany[sourceGroup];

            PendingLink result;

            if (_copiedLinks.Contains(sourceGroup.Guid))
            {
                result = new FullCopyLink(destinationLink, sourceLink.Objects.CountLoaded);

                foreach (var linkedObject in sourceLink.Objects.ToArray())
                {
                    if (!_createdObjects.TryGetValue(linkedObject.SystemFields.Guid, out var copy))
                    {
                        copy = linkedObject.CreateCopy();
                        copy.EndChanges();
                        _createdObjects.Add(linkedObject.SystemFields.Guid, copy);
                    }

                    result.AddObject(copy);
                }
            }
            else
            {
                result = new SimpleLink(destinationLink, sourceLink);
            }

            if (!result.IsEmpty)
            {
                _pendingLinks.Add(result);
            }
        }

        /// <summary>
        /// Each table row is copied straight into the destination's matching table link and
        /// committed; no pending link is needed.
        /// </summary>
        void CopyTableToMany(OneToManyRelation sourceLink, ReferenceObject destinationObject)
        {
            foreach (var item in sourceLink.Objects.ToArray())
            {
                var copy = item.CreateCopy(destinationObject.Links.ToMany[sourceLink.LinkGroup] as OneToManyTable);
                copy.EndChanges();
            }
        }

        /// <summary>
        /// Callers pass only links whose LinkedObject is set, so sourceObject is not null; the
        /// result is always queued, because a FullCopyLink here always holds one object.
        /// </summary>
        void CopyToOneLink(OneToOneLink sourceLink, DesktopObject destinationObject)
        {
            var destinationLink = destinationObject.Links.ToOne[sourceLink.LinkGroup];

            PendingLink result;

            if (_copiedLinks.Contains(sourceLink.LinkGroup.Guid))
            {
                var sourceObject = sourceLink.LinkedObject;

                if (!_createdObjects.TryGetValue(sourceObject.Guid, out var copy))
                {
                    copy = sourceObject.CreateCopy();
                    copy.EndChanges();
                    _createdObjects.Add(sourceObject.Guid, copy);
                }

                result = new FullCopyLink(destinationLink, 1);
                result.AddObject(copy);
            }
            else
            {
                result = new SimpleLink(destinationLink, sourceLink);
            }

            _pendingLinks.Add(result);
        }

        /// <summary>
        /// A link to restore after copying; MasterObject is the owner of the destination link and
        /// is the key used to group pending links.
        /// </summary>
        abstract class PendingLink
        {
            protected PendingLink(LinkInfo linkInfo)
            {
                DestinationLink = linkInfo;
            }

            protected LinkInfo DestinationLink { get; }

            public DesktopObject MasterObject => DestinationLink.Master;

            public abstract bool IsEmpty { get; }

            public abstract void Link();

            public abstract void AddObject(ReferenceObject linkedObject);
        }

        /// <summary>
        /// Holds the copies to attach; Link adds them all for any-reference and one-to-many links,
        /// or sets the first one for a one-to-one link.
        /// </summary>
        class FullCopyLink : PendingLink
        {
            readonly List<ReferenceObject> _linkedObjects;

            public FullCopyLink(LinkInfo linkInfo, int count)
                : base(linkInfo)
            {
                _linkedObjects = new List<ReferenceObject>(count);
            }

            public override bool IsEmpty => _linkedObjects.Count == 0;

            public override void Link()
            {
                if (DestinationLink.IsAnyReference || DestinationLink.IsLinkOneToMany)
                {
                    _linkedObjects.ForEach(o => MasterObject.AddLinkedObject(DestinationLink.LinkGroup, o));
                }
                else if (DestinationLink.IsOneToOne)
                {
                    // CopyToOneLink adds exactly one object, so FirstOrDefault returns it.
                    MasterObject.SetLinkedObject(DestinationLink.LinkGroup, _linkedObjects.FirstOrDefault());
                }
            }

            public override void AddObject(ReferenceObject linkedObject)
            {
                _linkedObjects.Add(linkedObject);
            }
        }

        /// <summary>
        /// Restores a link by copying the source link's contents into the destination through the
        /// matching CopyTo, so the destination refers to the same objects as the source.
        /// </summary>
        class SimpleLink : PendingLink
        {
            readonly LinkInfo _sourceLink;

            public SimpleLink(LinkInfo destinationLink, LinkInfo sourceLink)
                : base(destinationLink)
            {
                _sourceLink = sourceLink;
            }

            /// <summary>
            /// Never empty, so callers always queue a SimpleLink.
            /// </summary>
            public override bool IsEmpty => false;

            public override void Link()
            {
                // Each Link call uses a fresh copy context.
                var copyContext = new CopyReferenceObjectsContext();

                if (_sourceLink.IsOneToOne)
                {
                    ((OneToOneLink)_sourceLink).CopyTo((OneToOneLink)DestinationLink, copyContext);
                }
                else if (_sourceLink.IsOneToMany)
                {
                    ((OneToManyRelation)_sourceLink).CopyTo((OneToManyRelation)DestinationLink, copyContext);
                }
                else if (_sourceLink.IsAnyReference)
                {
                    ((AnyReferenceLink)_sourceLink).CopyTo((AnyReferenceLink)DestinationLink, copyContext);
                }
            }

            /// <summary>
            /// No shown caller adds objects to a SimpleLink; only FullCopyLink results receive
            /// AddObject.
            /// </summary>
            public override void AddObject(ReferenceObject linkedObject)
            {
                throw new NotSupportedException();
            }
        }
    }
}
