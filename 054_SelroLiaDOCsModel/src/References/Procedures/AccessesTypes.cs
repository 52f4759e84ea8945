/*
 * Defines the class tree of the accesses reference. AccessesTypes returns a new AccessType for any
 * class GUID it is asked for, and AccessType hands back its owner cast to AccessesTypes.
 * AccessesClasses holds the GUID of the Access class.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Procedures
{
    public static class AccessesClasses
    {
        public static readonly Guid Access = new Guid("969a73cc-ee18-4a26-b7ea-c01710f7f7d5");
    }

    public class AccessesTypes : SpecialClassTree<AccessType>
    {
        internal AccessesTypes(ParameterGroup group)
            : base(group)
        {
        }

        protected override AccessType CreateClassObject(Guid classGuid)
        {
            // The classGuid argument is not read, so every class in this tree is an AccessType.
            return new AccessType(this);
        }
    }

    /// <summary>
    /// Класс объектов справочника "Типы доступов".
    /// </summary>
    public class AccessType : ClassObject
    {
        internal AccessType(AccessesTypes owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Список типов доступов.
        /// </summary>
        public AccessesTypes Classes
        {
            get { return (AccessesTypes)base.Classes; }
        }
    }
}
