/*
 * A group step that, when first saved, copies each group DSE of its owning group process into
 * itself, using the process's group DSE as the prototype. The owning process is found by walking
 * up the parent chain. The step's own group DSE children are read through a cached loader that
 * works like the process's.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Cells;
using SelroLia.DOCs.Model.References.Files;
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
    public class StructuredGroupTechnologicalStep : StructuredTechnologicalStep
    {
        GroupDSELoader _groupDSELoader;

        public StructuredGroupTechnologicalStep(TechnologicalProcessReference reference)
            : base(reference)
        {
        }

        /// <summary>
        /// Returns the direct parent only, or null when that parent is not a group operation.
        /// </summary>
        public StructuredGroupTechnologicalOperation Operation
        {
            get
            {
                return Parent as StructuredGroupTechnologicalOperation;
            }
        }
        public StructuredGroupTechnologicalProcess Process
        {
            get
            {
                // Climbs the ancestors until a group process is found and returns null if there is
                // none. When that process is in stand-alone editing and has stand-alone copies,
                // the first copy is returned instead, so callers read the copy being edited.
                ReferenceObject parent = Parent;
                while (parent != null)
                {
                    if (parent is StructuredGroupTechnologicalProcess)
                    {
                        return ((parent.StandAloneChanging && parent.StandAloneCopies.Any()) ? parent.StandAloneCopies.FirstOrDefault() : parent) as StructuredGroupTechnologicalProcess;
                    }
                    parent = parent.Parent;
                }
                return null;
            }
        }

        protected override void OnSave(bool isAdded)
        {
            // The base save runs first; the copying below happens only when the step is being
            // added, not on later saves.
            base.OnSave(isAdded);

            if (isAdded)
            {
                // The reload makes the process's children be read again, so group DSEs added since
                // the last read are included.
                foreach (StructuredGroupDSE groupDSE in Process.GetStructuredGroupDSECollection(true))
                {
                    StructuredGroupDSE dseObject = null;
                    try
                    {
                        dseObject = this.CreateGroupDSEInStep(groupDSE);
                        dseObject.EndChanges();
                    }
                    catch
                    {
                        // A copy still being edited is cancelled before the exception is rethrown;
                        // copies already ended for earlier group DSEs remain.
                        if (dseObject != null && dseObject.Changing)
                            dseObject.CancelChanges();
                        throw;
                    }
                }
            }
        }

        public StructuredGroupDSE CreateGroupDSEInStep(ReferenceObject groupDSE)
        {
            // Uses the same prototype rule as the process: null is passed on, and any other object
            // that is not a StructuredGroupDSE throws.
            if (groupDSE != null && !(groupDSE is StructuredGroupDSE))
                throw new InvalidOperationException("Incorrect prototype type.");

            StructuredGroupDSE prototype = groupDSE as StructuredGroupDSE;

            return CreateElement(Reference.Classes.GroupDSE, prototype) as StructuredGroupDSE;
        }

        public IEnumerable<StructuredGroupDSE> GetStructuredGroupDSECollection(bool reload)
        {
            if (reload || _groupDSELoader == null)
            {
                _groupDSELoader = new GroupDSELoader(this);
            }
            return _groupDSELoader;
        }

        /// <summary>
        /// Caches like the process's loader: the children list is read on the first enumeration and
        /// read again whenever it is empty.
        /// </summary>
        class GroupDSELoader : IEnumerable<StructuredGroupDSE>
        {
            StructuredGroupTechnologicalStep _owner;
            List<StructuredGroupDSE> _dseCollection;

            public GroupDSELoader(StructuredGroupTechnologicalStep groupStep)
            {
                _owner = groupStep;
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
    }
}
