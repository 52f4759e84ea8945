/*
 * Holds the criteria of configurators and enforces the rules for adding and deleting them. Before
 * a criterion is created, ValidateNewReferenceObject checks that certain types are unique, that
 * version and design-number criteria have a product criterion, and that the server catalog
 * contains the references the type depends on. CreateReferenceObjectForClass then picks the
 * wrapper class from the type flags of ConfigurationCriteriaType. Deleting a product criterion is
 * refused while version or design-number criteria remain. The nested Factory builds the reference
 * and its typed class tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Nomenclature.ConfigurationsManager;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.Configurators
{
    /// <summary>
    /// Справочник критериев.
    /// </summary>
    public class ConfigurationCriteriasReference : SpecialReference<ConfigurationCriteria>
    {
        #region Overrided methods

        /// <summary>
        /// Deletion is validated as a batch: referenceObjects holds every object being deleted
        /// together.
        /// </summary>
        internal override void ValidateDeleteObjects(IReadOnlyCollection<ReferenceObject> referenceObjects)
        {
            bool isDeleteProductCriteria = referenceObjects.FirstOrDefault(o => o is ProductCriteria) != null;

            if (isDeleteProductCriteria)
            {
                // Example: deleting a product criterion alone while a version criterion exists
                // throws, but deleting both in one call passes, because each remaining
                // design-number or version criterion must itself be in the deleted set.
                bool hasNotBeenDeletedObjects = Objects.AsList.Where(c => c.Class.IsProductDesignNumberCriteria || c.Class.IsProductVersionCriteria).Any(o => !referenceObjects.Contains(o));
                if (hasNotBeenDeletedObjects)
                {
                    throw new InvalidOperationException(Resources.Strings.Messages.CanNotDeleteProductCriteriaError);
                }
            }

            // The base checks run only after the product rule has passed.
            base.ValidateDeleteObjects(referenceObjects);
        }

        /// <summary>
        /// Each rule either throws InvalidOperationException or returns false, depending on
        /// throwOnError. The first failing rule ends the check, and the base validation runs only
        /// when all of them pass.
        /// </summary>
        protected override bool ValidateNewReferenceObject(ReferenceObject prototype, ReferenceObject parentObject, ClassObject classObject, bool throwOnError, bool? parentObjectExists = null)
        {
            // Direct cast: a classObject that is not a ConfigurationCriteriaType throws
            // InvalidCastException before any rule runs.
            ConfigurationCriteriaType criteriaType = (ConfigurationCriteriaType)classObject;
            if (criteriaType.IsSystemCriteria || criteriaType.IsSelectRevisionsFilterCriteria)
            {
                // Uniqueness is per exact class: a second criterion of the same system or
                // revision-filter class is refused, while criteria of different classes may
                // coexist.
                bool hasSystemCriteria = Objects.AsList.Any(c => c.Class == classObject);
                if (hasSystemCriteria)
                {
                    if (throwOnError)
                    {
                        throw new InvalidOperationException(Resources.Strings.Messages.ConfiguratorCanNotContainsDuplicateSystemCriteriasError);
                    }

                    return false;
                }
            }

            if (criteriaType.IsProductVersionCriteria)
            {
                // Any existing criterion whose class has IsProductCriteria satisfies this, so the
                // product criterion has to be added before the version one.
                bool hasProductCriteria = Objects.AsList.Any(c => c.Class.IsProductCriteria);
                if (!hasProductCriteria)
                {
                    if (throwOnError)
                    {
                        throw new InvalidOperationException(Resources.Strings.Messages.ConfiguratorCanNotContainsVersionWithoutProductError);
                    }

                    return false;
                }
            }

            if (criteriaType.IsProductDesignNumberCriteria)
            {
                // Same prerequisite as for version criteria, with its own message.
                bool hasProductCriteria = Objects.AsList.Any(c => c.Class.IsProductCriteria);
                if (!hasProductCriteria)
                {
                    if (throwOnError)
                    {
                        throw new InvalidOperationException(Resources.Strings.Messages.ConfiguratorCanNotContainsConfigurationWithoutProductError);
                    }

                    return false;
                }
            }

            List<string> missingReferenceNames = GetMissingReferenceNames(criteriaType);
            // Example: an options criterion with both option references missing gives two names,
            // so the plural template is used; a single missing name selects the singular template.
            if (missingReferenceNames?.Count > 0)
            {
                string template = (missingReferenceNames.Count > 1)
                    ? Resources.Strings.Messages.DependentReferencesIsMissingForConfiguratorCriteriaTypeError
                    : Resources.Strings.Messages.OneDependentReferenceIsMissingForConfiguratorCriteriaTypeError;
                // Names are quoted and comma-joined, so A and B become "A", "B". The type name is
                // quoted the same way and passed as the template's first argument.
                string missingReferenceNamesString = String.Join(", ", missingReferenceNames.Select(x => "\"" + x + "\""));
                string message = String.Format(template, "\"" + criteriaType.Name + "\"", missingReferenceNamesString);
                if (throwOnError)
                {
                    throw new InvalidOperationException(message);
                }

                return false;
            }

            return base.ValidateNewReferenceObject(prototype, parentObject, classObject, throwOnError, parentObjectExists);
        }

        /// <summary>
        /// Looks references up in the catalog of the global ServerGateway connection, not this
        /// reference's connection. It returns an empty list when nothing is missing; the shown code
        /// never returns null.
        /// </summary>
        private static List<string> GetMissingReferenceNames(ConfigurationCriteriaType criteriaType)
        {
            ReferenceCatalog referenceCatalog = ServerGateway.Connection.ReferenceCatalog;
            List<string> missingReferenceNames = new List<string>();

            // Each type flag adds the names of the references it needs that Find cannot locate. If
            // a type sets several of these flags, a shared dependency such as the products
            // classifier is listed once per flag.
            if (criteriaType.IsProductCriteria)
            {
                if (referenceCatalog.Find(SystemParameterGroups.ProductsClassifier) == null)
                {
                    missingReferenceNames.Add(Resources.Strings.Messages.ProductsClassifierReferenceDefaultName);
                }
            }

            if (criteriaType.IsProductVersionCriteria)
            {
                if (referenceCatalog.Find(SystemParameterGroups.ProductsClassifier) == null)
                {
                    missingReferenceNames.Add(Resources.Strings.Messages.ProductsClassifierReferenceDefaultName);
                }

                if (referenceCatalog.Find(ProductsVersionsReference.ReferenceId) == null)
                {
                    missingReferenceNames.Add(Resources.Strings.Messages.ProductVersionReferenceDefaultName);
                }
            }

            if (criteriaType.IsSerialNumberCriteria)
            {
                if (referenceCatalog.Find(SystemParameterGroups.ProductsInstances) == null)
                {
                    missingReferenceNames.Add(Resources.Strings.Messages.ProductsInstancesReferenceDefaultName);
                }

                if (referenceCatalog.Find(SystemParameterGroups.ProductsClassifier) == null)
                {
                    missingReferenceNames.Add(Resources.Strings.Messages.ProductsClassifierReferenceDefaultName);
                }
            }

            if (criteriaType.IsOptionsCriteria)
            {
                if (referenceCatalog.Find(SystemParameterGroups.ProductOptions) == null)
                {
                    missingReferenceNames.Add(Resources.Strings.Messages.ProductOptionsReferenceDefaultName);
                }

                if (referenceCatalog.Find(SystemParameterGroups.ProductOptionValues) == null)
                {
                    missingReferenceNames.Add(Resources.Strings.Messages.ProductOptionValuesReferenceDefaultName);
                }

                if (referenceCatalog.Find(SystemParameterGroups.ProductsClassifier) == null)
                {
                    missingReferenceNames.Add(Resources.Strings.Messages.ProductsClassifierReferenceDefaultName);
                }
            }

            if (criteriaType.IsDesignContextCriteria)
            {
                if (referenceCatalog.Find(SystemParameterGroups.DesignContexts) == null)
                {
                    missingReferenceNames.Add(Resources.Strings.Messages.DesignContextsReferenceDefaultName);
                }
            }

            if (criteriaType.IsStructureTypeCriteria)
            {
                if (referenceCatalog.Find(SystemParameterGroups.StructureTypes) == null)
                {
                    missingReferenceNames.Add(Resources.Strings.Messages.StructureTypesReferenceDefaultName);
                }
            }

            if (criteriaType.IsCategoryTypeCriteria)
            {
                if (referenceCatalog.Find(SystemParameterGroups.ProductCategories) == null)
                {
                    // For categories the missing name comes from the Texts resources, a menu
                    // caption, instead of a Messages default reference name.
                    missingReferenceNames.Add(Resources.Strings.Texts.CategoriesCollectionCommandMenuCaption);
                }
            }
            return missingReferenceNames;
        }

        #endregion

        #region Contruction

        /// <summary>
        /// The constructor is private, so code outside this class obtains instances through the
        /// nested Factory.
        /// </summary>
        private ConfigurationCriteriasReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Hides the base Classes to expose the typed class tree; the cast expects the tree built
        /// by Factory.CreateClassTree.
        /// </summary>
        public new ConfigurationCriteriasTypes Classes
        {
            get { return (ConfigurationCriteriasTypes)base.Classes; }
        }

        #endregion

        #region Inner classes

        /// <summary>
        /// Builds the reference and its ConfigurationCriteriasTypes class tree, each from the
        /// master parameter group it is given.
        /// </summary>
        public class Factory : SpecialReferenceFactory<ConfigurationCriteriasReference, ConfigurationCriteriasTypes>
        {
            internal Factory()
            {
            }

            public override ConfigurationCriteriasReference CreateReference(ParameterGroup masterGroup)
            {
                return new ConfigurationCriteriasReference(masterGroup);
            }

            public override ConfigurationCriteriasTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new ConfigurationCriteriasTypes(masterGroup);
            }
        }

        #endregion

        /// <summary>
        /// The first matching flag wins, so a type that matches several flags gets the wrapper of
        /// the earliest check. CustomCriteria and then ConfigurationCriteria are tested last, and
        /// any other criteria type also gets a plain ConfigurationCriteria. A class that is not a
        /// ConfigurationCriteriaType gives null.
        /// </summary>
        protected override ConfigurationCriteria CreateReferenceObjectForClass(ClassObject classObject)
        {
            if (!(classObject is ConfigurationCriteriaType criteriaType))
            {
                return null;
            }

            if (criteriaType.IsStructureTypeCriteria)
            {
                return new StructureTypeCriteria(this);
            }

            if (criteriaType.IsSerialNumberCriteria)
            {
                return new SerialNumberCriteria(this);
            }

            if (criteriaType.IsOptionsCriteria)
            {
                return new OptionsCriteria(this);
            }

            if (criteriaType.IsProductDesignNumberCriteria)
            {
                return new ProductDesignNumberCriteria(this);
            }

            if (criteriaType.IsDesignContextCriteria)
            {
                return new DesignContextCriteria(this);
            }

            if (criteriaType.IsProductCriteria)
            {
                return new ProductCriteria(this);
            }

            if (criteriaType.IsDateCriteria)
            {
                return new DateCriteria(this);
            }

            if (criteriaType.IsProductVersionCriteria)
            {
                return new ProductVersionCriteria(this);
            }

            if (criteriaType.IsStructureVariantCriteria)
            {
                return new StructureVariantCriteria(this);
            }

            if (criteriaType.IsSystemCriteria)
            {
                return new SystemCriteria(this);
            }

            if (criteriaType.IsSelectRevisionsFilterCriteria)
            {
                return new SelectRevisionsFilterCriteria(this);
            }

            if (criteriaType.IsCategoryTypeCriteria)
            {
                // CategoryCriteria is checked before CustomCriteria, which it derives from.
                return new CategoryCriteria(this);
            }

            if (criteriaType.IsCustomCriteria)
            {
                return new CustomCriteria(this);
            }

            if (criteriaType.IsConfigurationCriteria)
            {
                return new ConfigurationCriteria(this);
            }

            return new ConfigurationCriteria(this);
        }
    }
}
