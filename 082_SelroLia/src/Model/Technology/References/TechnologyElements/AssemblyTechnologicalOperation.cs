/*
 * Represents an assembly operation in a technological process. It limits which nomenclature
 * objects may be linked as its root assembly, exposes its operation-set components and material
 * objects as link references, and can search the process's product structure for a given object.
 * CanChangeLink adds ValidateConnectingAssembly to the base decision only when an object is being
 * added to the Assembly link group. Removals and other link groups follow the base rules alone.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.AssemblyOperationSet;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.References.TechnologyElements
{
    public class AssemblyTechnologicalOperation : StructuredTechnologicalOperation, IAssemblyTechnologicalOperationParametersProvider, IAssemblyTechnologicalOperation, ISupportAssemblyNode
    {
        public AssemblyTechnologicalOperation( TechnologicalProcessReference reference ) : base( reference )
        {
        }

        private static Guid[] _allowedNomenclatureTypesGuids;

        public static Guid[] AllowedNomenclatureTypesGuids
        {
            get
            {
                // Built on first access and then reused. It holds a single type key, so only
                // material-object classes and their descendants pass ValidateConnectingAssembly.
                return _allowedNomenclatureTypesGuids ?? (_allowedNomenclatureTypesGuids = new[]
                {
                    NomenclatureTypes.Keys.MaterialObject,
                });
            }
        }

        /// <summary>
        /// Link group GUIDs used by the properties and link checks below.
        /// </summary>
        public static class AssemblyOperationRelations
        {
            public static readonly Guid
                Assembly = new Guid( "1caaf34a-744e-42a7-b618-a90e2f8e34f4" ),
                OperationSet = new Guid( "499df4d1-a899-441a-99bf-1a3ab59d0ce8" ),
                LinkToParts = new Guid( "25a393dc-8f97-4e25-aa68-30f8382cd756" );
        }

        public override bool CanChangeLink(LinkInfo link, ReferenceObject addObject, ReferenceObject removeObject)
        {
            var canChange = base.CanChangeLink(link, addObject, removeObject);
            if (link.LinkGroup.Guid == AssemblyOperationRelations.Assembly) //when this operation references a root DSE
            {
                if (addObject != null) //when user attempts to establish the link
                    canChange &= ValidateConnectingAssembly(addObject);
            }
            return canChange;
        }

        /// <summary>
        /// Throws ArgumentNullException for null and returns false for objects that are not
        /// nomenclature objects. For a nomenclature object whose class inherits none of the allowed
        /// types, it throws InvalidOperationException with the class name in the message. Because
        /// of that throw, CanChangeLink can end in an exception rather than a false result.
        /// </summary>
        public bool ValidateConnectingAssembly(ReferenceObject referenceObject)
        {
            if (referenceObject == null)
                throw new ArgumentNullException("referenceObject");
            var dse = referenceObject as NomenclatureReferenceObject;

            if (dse == null) return false;

            //Нельзя добавить неподходящую позицию ПС в качестве корневого узла
            if (!AllowedNomenclatureTypesGuids.Any(nt => dse.Class.IsInherit(nt)))
            {
                throw new InvalidOperationException(string.Format(Messages.TechnologyAttempToWrongObjectTypeToAssemblyOperation, dse.Class.Name));
            }
            return true;
        }

        /// <summary>
        /// Searches depth-first from the root nomenclature object of the process's product
        /// structure and returns the first object equal to the search object in preorder, or null
        /// if none is found.
        /// </summary>
        public NomenclatureReferenceObject FindObjectInProcessProductStructure(NomenclatureReferenceObject searchObject)
        {
            return FindObject(Process.ProductStructure.NomenclatureObject, searchObject);
        }

        private NomenclatureReferenceObject FindObject(NomenclatureReferenceObject structureObject, NomenclatureReferenceObject searchObject)
        {
            // The comparison uses ==, so the root itself is returned when it is the search object.
            if (structureObject == searchObject)
            {
                return structureObject;
            }

            foreach (var child in structureObject.Children.OfType<NomenclatureReferenceObject>())
            {
                // Stops at the first child subtree that contains a match; later siblings are not
                // visited.
                NomenclatureReferenceObject ret = FindObject(child, searchObject);
                if (ret != null)
                {
                    return ret;
                }
            }
            return null;
        }

        [Obsolete("Использовать связку методов GetAssemblyNode, SetAssemblyNode")]
        public ReferenceObject Assembly
        {
            get
            {
                return AssemblyLink?.LinkedObject;
            }
            set
            {
                AssemblyLink?.SetLinkedObject(value);
            }
        }

        public Reference OperationSet
        {
            get
            {
                return OperationSetRelation?.LinkReference;
            }
        }

        /// <summary>
        /// Null when the operation-set link group is absent, which also makes OperationSet null.
        /// </summary>
        public OneToManyRelation OperationSetRelation
        {
            get
            {
                return Links.ToMany.LinkGroups.Find(AssemblyOperationRelations.OperationSet) == null ? null : Links.ToMany[AssemblyOperationRelations.OperationSet];
            }
        }
        public Reference MaterialObjects
        {
            get
            {
                return MaterialObjectsGroup?.LinkReference;
            }
        }
    }
}
