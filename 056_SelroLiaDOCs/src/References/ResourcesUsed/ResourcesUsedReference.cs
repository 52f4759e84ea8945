/*
 * Models the "Resources used" reference, identified by a fixed Guid, and chooses the object
 * subtype to build for each class in it. A nested factory builds the reference and its class tree
 * from a parameter group and names the link and fields to load with its objects. A static flag,
 * shared by all instances, marks recalculation as locked or unlocked.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.ResourcesUsed
{
    /// <summary>
    /// Ссылка на справочник "Используемые ресурсы".
    /// </summary>
    public class ResourcesUsedReference : SpecialReference<ResourcesUsedReferenceObject>
    {
        public static readonly Guid ReferenceId = new Guid("3459a8fb-6bca-47ca-971a-1572b684e92e");

        /// <summary>
        /// Static, so one value is shared by every instance of the reference.
        /// </summary>
        private static bool _isRecalcLocked;

        public static bool IsRecalcLocked
        {
            get { return _isRecalcLocked; }
        }

        /// <summary>
        /// Locks do not nest: a single UnLockRecalc clears the flag however many LockRecalc calls
        /// came before.
        /// </summary>
        public static void LockRecalc()
        {
            _isRecalcLocked = true;
        }

        public static void UnLockRecalc()
        {
            _isRecalcLocked = false;
        }

        #region Фабрика

        public class Factory : SpecialReferenceFactory<ResourcesUsedReference, ResourcesUsedTypes>
        {
            public override void LoadRequiredParameters(LoadSettings settings, bool oneToOneLink)
            {
                // This is checked only in debug builds; in release builds a one-to-one link passes
                // silently.
                Debug.Assert(!oneToOneLink);

                // Also loads the planning category link and the GroupUsed and UtilisationInPercent
                // fields with every object.
                settings.CheckLink(ResourcesUsedReferenceObject.RelationKeys.PlanningCategoryLink, false);
                settings.Add(ResourcesUsedReferenceObject.FieldKeys.GroupUsed);
                settings.Add(ResourcesUsedReferenceObject.FieldKeys.UtilisationInPercent);
            }

            /// <summary>
            /// Being internal, the factory can be created only inside this assembly.
            /// </summary>
            internal Factory()
            {
            }

            public override ResourcesUsedReference CreateReference(ParameterGroup masterGroup)
            {
                return new ResourcesUsedReference(masterGroup);
            }

            public override ResourcesUsedTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new ResourcesUsedTypes(masterGroup);
            }
        }

        #endregion Фабрика

        public ResourcesUsedReference(ServerConnection connection)
            : base(connection, ReferenceId)
        {
        }

        private ResourcesUsedReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        public new ResourcesUsedTypes Classes
        {
            // The cast needs the base tree to be a ResourcesUsedTypes, as built by
            // Factory.CreateClassTree; any other type throws InvalidCastException.
            get { return (ResourcesUsedTypes)base.Classes; }
        }

        /// <summary>
        /// Flags are tested in a fixed order, and the first true one wins. A class that is not a
        /// ResourcesUsedType gets null, and one with no flag set gets the base object.
        /// </summary>
        protected override ResourcesUsedReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            var specificClass = classObject as ResourcesUsedType;

            if (specificClass == null)
                return null;

            if (specificClass.IsExpendableResourcesUsedReference)
                return new ExpendableResourcesUsedReferenceObject(this);

            if (specificClass.IsNonExpendableResourcesUsedReference)
                return new NonExpendableResourcesUsedReferenceObject(this);

            if (specificClass.IsGroupUsedResourcesUsedReference)
                return new GroupUsedResourcesUsedReferenceObject(this);

            return new ResourcesUsedReferenceObject(this);
        }
    }
}
