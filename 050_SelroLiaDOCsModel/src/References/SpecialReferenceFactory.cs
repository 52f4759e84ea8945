/*
 * Generic base factory that binds a concrete reference type and class-tree type to the non-generic
 * factory contract. Subclasses implement CreateReference and CreateClassTree, and the sealed
 * internal entry points call them. When a reference is created, it may also get an instance
 * creator that builds objects by registered type.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References
{
    /// <summary>
    /// Фабрика для справочников.
    /// </summary>
    /// <typeparam name="TReference">Тип, который будет порожден фабрикой.</typeparam>
    public abstract class SpecialReferenceFactory<TReference, TClassTree> : SpecialReferenceFactory
        where TReference : Reference
        where TClassTree : ClassTree
    {
        public abstract TReference CreateReference(ParameterGroup masterGroup);

        public abstract TClassTree CreateClassTree(ParameterGroup masterGroup);

        protected SpecialReferenceFactory() { }

        public override sealed Type ReferenceType => typeof(TReference);

        public override sealed Type ClassTreeType => typeof(TClassTree);

        internal override sealed Reference CreateReferenceInstance(ParameterGroup masterGroup)
        {
            var reference = CreateReference(masterGroup);

            // Both conditions must hold: the reference must accept a creator, and its master group
            // must have reserved special object types; otherwise the reference is returned
            // untouched.
            if (reference is ISupportReferenceObjectInstanceCreator instanceCreatorSupport
                && Internal.ReferenceManager.ReferenceHasReservedTypesOfSpecialReferenceObjects(masterGroup.Guid))
            {
                instanceCreatorSupport.Creator = new ReferenceObjectInstanceCreatorByRegisteredType();
            }
            return reference;
        }

        internal override sealed ClassTree CreateClassTreeInstance(ParameterGroup masterGroup)
        {
            return CreateClassTree(masterGroup);
        }
    }


}
