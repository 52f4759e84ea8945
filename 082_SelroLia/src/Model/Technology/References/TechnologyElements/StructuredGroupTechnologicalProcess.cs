/*
 * Keeps a group process's group DSE children in step with the DSE objects linked to it. When an
 * object is added to the produced-DSE link group, OnLinkChanged creates a matching group DSE child
 * that carries the object's Guid. It then gives every group operation and group step under the
 * process its own copy, unless one with that Guid already exists. Group DSE children are read
 * through a cached GroupDSELoader, which GetStructuredGroupDSECollection replaces when a reload is
 * requested.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Cells;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Refs.Nodes;
using SelroLia.DOCs.Model.Scripts;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Query;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Queries;
using SelroLia.Technology;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.References.TechnologyElements
{
    public class StructuredGroupTechnologicalProcess : StructuredTechnologicalProcess
    {
        /// <summary>
        /// Cached enumerable of this process's group DSE children. It is replaced when reload is
        /// true or when nothing has been cached yet.
        /// </summary>
        GroupDSELoader _groupDSELoader;

        internal StructuredGroupTechnologicalProcess(TechnologicalProcessReference reference) : base(reference)
        {
        }

        /// <summary>
        /// Returns the object on the far end of the available DSE parameters link, or null when the
        /// process has no such link group; a linked object of any other type makes the cast throw.
        /// </summary>
        public AvailableDSEParameterReference AvailableParameters
        {
            get
            {
                if (AvailableDSEParametersGroup == null)
                    return null;
                return (AvailableDSEParameterReference)AvailableDSEParametersGroup.LinkReference;
            }
        }

        public OneToManyRelation AvailableDSEParametersGroup
        {
            get
            {
                // Looks the group up first, so the indexer is used only for a group that exists;
                // otherwise the property returns null.
                if (Links.ToMany.LinkGroups.Find(OneToManyGroups.AvailableDSEParametersGroup) != null)
                    return Links.ToMany[OneToManyGroups.AvailableDSEParametersGroup];

                return null;
            }
        }

        protected override void OnLinkChanged(LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
        {
            // Only additions to the produced-DSE link group are handled here; removals and other
            // links go straight to the base handler.
            if (link != null && link.LinkGroup == ProducedDSEGroup.LinkGroup)
            {
                if (addedObject != null)
                {
                    // Matching is by the linked object's Guid, so an object that already has a
                    // group DSE in this process does not get a second one.
                    StructuredGroupDSE newGroupDSE = FindGroupDSE(addedObject.SystemFields.Guid);
                    if (newGroupDSE == null)
                    {
                        try
                        {
                            // A process that has not been saved yet is committed first, before a
                            // group DSE is created under it.
                            if (IsAdded)
                                ApplyChanges();

                            newGroupDSE = CreateGroupDSEInProcess(null);
                            newGroupDSE.Name.Value = addedObject.ToString();
                            newGroupDSE.LinkedDSEGuid.Value = addedObject.SystemFields.Guid;
                            newGroupDSE.ApplyChanges();

                            newGroupDSE.IsInclude.Value = true;

                            newGroupDSE.EndChanges();

                            // Each group operation and each of its group steps gets a copy built
                            // with newGroupDSE as the prototype. The Guid check skips holders that
                            // already have one, so adding the same link again creates no
                            // duplicates.
                            foreach (StructuredGroupTechnologicalOperation operation in GetOperations(true).OfType<StructuredGroupTechnologicalOperation>())
                            {
                                if (operation.GetStructuredGroupDSECollection(true).FirstOrDefault(groupDSE => groupDSE.LinkedDSEGuid.Value == newGroupDSE.LinkedDSEGuid.Value) == null)
                                    operation.CreateGroupDSEInOperation(newGroupDSE).EndChanges();

                                foreach (StructuredGroupTechnologicalStep step in operation.GetSteps(true).OfType<StructuredGroupTechnologicalStep>())
                                {
                                    if (step.GetStructuredGroupDSECollection(true).FirstOrDefault(groupDSE => groupDSE.LinkedDSEGuid.Value == newGroupDSE.LinkedDSEGuid.Value) == null)
                                        step.CreateGroupDSEInStep(newGroupDSE).EndChanges();
                                }
                            }
                        }
                        catch
                        {
                            // On any failure, the new group DSE is cancelled only if it is still
                            // being edited, and the exception is then rethrown to the caller.
                            if (newGroupDSE != null && newGroupDSE.Changing)
                                newGroupDSE.CancelChanges();

                            throw;
                        }
                    }
                    // Runs whether or not a group DSE was just created, committing the process
                    // after the link change.
                    ApplyChanges();
                }
            }
            base.OnLinkChanged(link, addedObject, removedObject);
        }


        public StructuredGroupDSE CreateGroupDSEInProcess(ReferenceObject groupDSE)
        {
            // A null prototype is passed through to CreateElement as no prototype, while any
            // non-null object that is not a StructuredGroupDSE is rejected.
            if (groupDSE != null && !(groupDSE is StructuredGroupDSE))
                throw new InvalidOperationException("Incorrect prototype type.");

            StructuredGroupDSE prototype = groupDSE as StructuredGroupDSE;

            return CreateElement(Reference.Classes.GroupDSE, prototype) as StructuredGroupDSE;
        }

        StructuredGroupDSE FindGroupDSE(Guid linkedDSEGuid)
        {
            // Always reloads the children and returns the first group DSE with the given linked
            // Guid, or null if none matches.
            return this.GetStructuredGroupDSECollection(true).FirstOrDefault(dse => dse.LinkedDSEGuid.Value == linkedDSEGuid);
        }
        public IEnumerable<StructuredGroupDSE> GetStructuredGroupDSECollection(bool reload)
        {
            // A fresh loader holds no list yet, so the children are read on its first enumeration
            // rather than here.
            if (reload || _groupDSELoader == null)
            {
                _groupDSELoader = new GroupDSELoader(this);
            }
            return _groupDSELoader;
        }

        /// <summary>
        /// Lists the owner's StructuredGroupDSE children. The list is read on the first enumeration
        /// and read again whenever it is found empty, so an empty result is never cached.
        /// </summary>
        class GroupDSELoader : IEnumerable<StructuredGroupDSE>
        {
            StructuredGroupTechnologicalProcess _owner;
            List<StructuredGroupDSE> _dseCollection;

            public GroupDSELoader(StructuredGroupTechnologicalProcess process)
            {
                _owner = process;
            }

            void Load()
            {
                _dseCollection = _owner.Children.OfType<StructuredGroupDSE>().ToList();
            }

            public IEnumerator<StructuredGroupDSE> GetEnumerator()
            {
                if (_dseCollection == null || !_dseCollection.Any())
                    Load();
                return _dseCollection.GetEnumerator();
            }
            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        public static class OneToManyGroups
        {
            /// <summary>
            /// Guid of the one-to-many link group that AvailableDSEParametersGroup reads.
            /// </summary>
            public static readonly Guid AvailableDSEParametersGroup = new Guid("25479a3c-bb6e-429f-9c66-457b64fc5ac2");
        }

    }
}
