/*
 * Represents a group operation that, when first saved, fills itself with a copy of each group DSE
 * element from its process, committing them one by one. CreateGroupDSEInOperation is also called
 * by StructuredGroupDSE when it propagates an include flag. GetStructuredGroupDSECollection
 * returns the operation's DSE children through a loader that reads them lazily and caches them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.GOST;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Resources;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.References.TechnologyElements
{
    public class StructuredGroupTechnologicalOperation : StructuredTechnologicalOperation
    {
        /// <summary>
        /// Cached loader returned by GetStructuredGroupDSECollection; it is replaced whenever a
        /// reload is requested.
        /// </summary>
        private GroupDSELoader _groupDSELoader;

        public StructuredGroupTechnologicalOperation(TechnologicalProcessReference reference)
            : base(reference)
        {
        }

        public StructuredGroupTechnologicalProcess Process
        {
            // Same ancestor walk as StructuredGroupDSE.Process: it finds the nearest group
            // process, prefers that process's first stand-alone copy while the process is in
            // stand-alone change, and returns null if none is found.
            get
            {
                ReferenceObject parent = Parent;
                while (parent != null)
                {
                    if (parent is StructuredGroupTechnologicalProcess)
                    {
                        if (parent.StandAloneChanging && parent.StandAloneCopies.Any())
                        {
                            return parent.StandAloneCopies.FirstOrDefault() as StructuredGroupTechnologicalProcess;
                        }
                        else
                        {
                            return parent as StructuredGroupTechnologicalProcess;
                        }
                    }
                    parent = parent.Parent;
                }
                return null;
            }
        }

        protected override void OnSave(bool isAdded)
        {
            // The base save runs first. Then, on the first save only, each process-level DSE
            // element is copied here. If a copy fails, only that copy is cancelled before
            // rethrowing; copies committed earlier stay.
            base.OnSave(isAdded);
            if (isAdded)
            {
                foreach(var groupDSE in Process.GetStructuredGroupDSECollection(true))
                {
                    StructuredGroupDSE groupDSEInOperation = null;
                    try
                    {
                        groupDSEInOperation = CreateGroupDSEInOperation(groupDSE);
                        groupDSEInOperation.EndChanges();
                    }
                    catch
                    {
                        if (groupDSEInOperation != null && groupDSEInOperation.Changing)
                        {
                            groupDSEInOperation.CancelChanges();
                        }
                        throw;
                    }
                }
            }
        }

        public StructuredGroupDSE CreateGroupDSEInOperation(ReferenceObject groupDSE)
        {
            // A null argument creates the element without a prototype, and a non-null argument
            // that is not a StructuredGroupDSE throws InvalidOperationException. The returned
            // element is committed by the callers, which call EndChanges on it.
            if (groupDSE != null && !(groupDSE is StructuredGroupDSE))
            {
                throw new InvalidOperationException("Incorrect prototype type.");
            }
            var prototype = groupDSE as StructuredGroupDSE;
            return CreateElement(Reference.Classes.GroupDSE, prototype) as StructuredGroupDSE;
        }

        public IEnumerable<StructuredGroupDSE> GetStructuredGroupDSECollection(bool reload)
        {
            // Passing true, or calling this before any loader exists, creates a fresh loader.
            // Otherwise the cached loader and its cached list are returned, so children added
            // since then may be missing.
            if (reload || _groupDSELoader == null)
            {
                _groupDSELoader = new GroupDSELoader(this);
            }

            return _groupDSELoader;
        }

        private class GroupDSELoader : IEnumerable<StructuredGroupDSE>
        {
            private StructuredGroupTechnologicalOperation _owner;
            private List<StructuredGroupDSE> _dseCollection;

            public GroupDSELoader(StructuredGroupTechnologicalOperation groupOperation)
            {
                _owner = groupOperation;
            }

            private void Load()
            {
                _dseCollection = _owner.Children.OfType<StructuredGroupDSE>().ToList();
            }

            public IEnumerator<StructuredGroupDSE> GetEnumerator()
            {
                // The children are read on the first enumeration. They are read again on each
                // later enumeration while the list is empty, so an operation with no DSE children
                // re-reads Children every time. A non-empty list stays fixed until a new loader
                // replaces it.
                if (_dseCollection == null || !_dseCollection.Any())
                {
                    Load();
                }

                return _dseCollection.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
