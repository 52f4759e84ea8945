/*
 * Defines the class tree of configurator criteria and the class object used for every node in it.
 * Known criterion classes are identified by fixed Guid keys. The tree's properties return the
 * class stored under a key, and each flag on ConfigurationCriteriaType passes one key to
 * IsInherit. ConfigurationCriteriasReference reads these flags to validate new criteria and to
 * choose the wrapper object for each class.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.Configurators
{
    /// <summary>
    /// Typed class tree, created by ConfigurationCriteriasReference.Factory.CreateClassTree.
    /// </summary>
    public class ConfigurationCriteriasTypes : SpecialClassTree<ConfigurationCriteriaType>
    {
        #region Construction

        internal ConfigurationCriteriasTypes(ParameterGroup group)
            : base(group)
        {
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Each property looks the class up with Find on every access; nothing is cached here.
        /// </summary>
        public ConfigurationCriteriaType ConfigurationCriteria
        {
            get { return Find(Keys.ConfigurationCriteria); }
        }

        public ConfigurationCriteriaType CustomCriteria
        {
            get { return Find(Keys.CustomCriteria); }
        }

        public ConfigurationCriteriaType SelectRevisionsFilterCriteria
        {
            get { return Find(Keys.SelectRevisionsFilterCriteria); }
        }

        public ConfigurationCriteriaType SystemCriteria
        {
            get { return Find(Keys.SystemCriteria); }
        }

        public ConfigurationCriteriaType ProductVersionCriteria
        {
            get { return Find(Keys.ProductVersionCriteria); }
        }

        public ConfigurationCriteriaType DateCriteria
        {
            get { return Find(Keys.DateCriteria); }
        }

        public ConfigurationCriteriaType ProductCriteria
        {
            get { return Find(Keys.ProductCriteria); }
        }

        public ConfigurationCriteriaType DesignContextCriteria
        {
            get { return Find(Keys.DesignContextCriteria); }
        }

        /// <summary>
        /// Reads the class under the ProductDesignNumberCriteria key; Keys has no entry named after
        /// this property.
        /// </summary>
        public ConfigurationCriteriaType ProductConfigurationCriteria
        {
            get { return Find(Keys.ProductDesignNumberCriteria); }
        }

        public ConfigurationCriteriaType OptionsCriteria
        {
            get { return Find(Keys.OptionsCriteria); }
        }

        public ConfigurationCriteriaType SerialNumberCriteria
        {
            get { return Find(Keys.SerialNumberCriteria); }
        }

        public ConfigurationCriteriaType StructureTypeCriteria
        {
            get { return Find(Keys.StructureTypeCriteria); }
        }

        public ConfigurationCriteriaType CategoryTypeCriteria
        {
            get { return Find(Keys.CategoryTypeCriteria); }
        }

        public ConfigurationCriteriaType StructureVariantCriteria
        {
            get { return Find(Keys.StructureVariantCriteria); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// classGuid is not used: every class in this tree, known key or not, is built as a
        /// ConfigurationCriteriaType, which keeps the casts in the reference valid.
        /// </summary>
        protected override ConfigurationCriteriaType CreateClassObject(Guid classGuid)
        {
            return new ConfigurationCriteriaType(this);
        }

        #endregion

        #region Statics

        /// <summary>
        /// Fixed class identifiers that must equal the Guids of the stored classes; otherwise Find
        /// and the IsInherit flags below no longer match that class.
        /// </summary>
        public class Keys
        {
            public static readonly Guid ConfigurationCriteria = new Guid("3a2ff92d-3a88-4453-97db-613ce80be389");
            public static readonly Guid CustomCriteria = new Guid("561360db-fadb-4332-badf-2a983ba2abd7");
            public static readonly Guid SelectRevisionsFilterCriteria = new Guid("0edef9eb-2417-4572-9efa-44e19ed6e84c");
            public static readonly Guid SystemCriteria = new Guid("09dee31c-cd6c-4622-8af0-213df2d4839e");
            public static readonly Guid ProductVersionCriteria = new Guid("505232a3-730d-4861-9c6a-a2d7d591d718");
            public static readonly Guid DateCriteria = new Guid("66d2dc46-9edd-4b42-80e2-393c6f054769");
            public static readonly Guid ProductCriteria = new Guid("20c671bc-7db6-49b7-9d99-c85eba83f82e");
            public static readonly Guid DesignContextCriteria = new Guid("499d6f22-1502-4ffa-b163-bfe31e488f80");
            public static readonly Guid ProductDesignNumberCriteria = new Guid("4b17a9fd-6bd4-47fa-8fae-9946ac284877");
            public static readonly Guid OptionsCriteria = new Guid("120492c2-528a-4277-985b-ad79dc7c4b59");
            public static readonly Guid SerialNumberCriteria = new Guid("c9497da2-5052-4e49-a34a-01320f28a4c7");
            public static readonly Guid StructureTypeCriteria = new Guid("2ca8cb61-c417-4553-968f-35ad644e118e");
            public static readonly Guid CategoryTypeCriteria = new Guid("8401e5d9-6704-4504-95ce-ac175dc7ec9b");
            public static readonly Guid StructureVariantCriteria = new Guid("b9cce65e-282c-4ddb-9968-61bf0ef65795");
        }

        #endregion

    }

    /// <summary>
    /// Wraps one class of the criteria tree and adds one flag per key.
    /// </summary>
    public class ConfigurationCriteriaType : ClassObject
    {
        /// <summary>
        /// Called from ConfigurationCriteriasTypes.CreateClassObject with the owning tree.
        /// </summary>
        internal ConfigurationCriteriaType(ConfigurationCriteriasTypes owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Typed view of the owning tree; the cast expects the class to belong to a
        /// ConfigurationCriteriasTypes.
        /// </summary>
        public new ConfigurationCriteriasTypes Classes
        {
            get { return (ConfigurationCriteriasTypes)base.Classes; }
        }

        /// <summary>
        /// Flags are computed on every read through IsInherit against one key each; none is stored.
        /// </summary>
        public Boolean IsConfigurationCriteria
        {
            get { return this.IsInherit(ConfigurationCriteriasTypes.Keys.ConfigurationCriteria); }
        }

        public Boolean IsCustomCriteria
        {
            get { return this.IsInherit(ConfigurationCriteriasTypes.Keys.CustomCriteria); }
        }

        public Boolean IsSelectRevisionsFilterCriteria
        {
            get { return this.IsInherit(ConfigurationCriteriasTypes.Keys.SelectRevisionsFilterCriteria); }
        }

        /// <summary>
        /// Together with IsSelectRevisionsFilterCriteria, this makes the reference allow only one
        /// criterion of the class.
        /// </summary>
        public Boolean IsSystemCriteria
        {
            get { return this.IsInherit(ConfigurationCriteriasTypes.Keys.SystemCriteria); }
        }

        public Boolean IsProductVersionCriteria
        {
            get { return this.IsInherit(ConfigurationCriteriasTypes.Keys.ProductVersionCriteria); }
        }

        public Boolean IsDateCriteria
        {
            get { return this.IsInherit(ConfigurationCriteriasTypes.Keys.DateCriteria); }
        }

        /// <summary>
        /// A product criterion must exist before version or design-number criteria can be added,
        /// and it cannot be deleted while such criteria remain.
        /// </summary>
        public Boolean IsProductCriteria
        {
            get { return this.IsInherit(ConfigurationCriteriasTypes.Keys.ProductCriteria); }
        }

        public Boolean IsDesignContextCriteria
        {
            get { return this.IsInherit(ConfigurationCriteriasTypes.Keys.DesignContextCriteria); }
        }

        public Boolean IsProductDesignNumberCriteria
        {
            get { return this.IsInherit(ConfigurationCriteriasTypes.Keys.ProductDesignNumberCriteria); }
        }

        public Boolean IsOptionsCriteria
        {
            get { return this.IsInherit(ConfigurationCriteriasTypes.Keys.OptionsCriteria); }
        }

        /// <summary>
        /// Serial number criteria need both the products instances and the products classifier
        /// references in the catalog.
        /// </summary>
        public Boolean IsSerialNumberCriteria
        {
            get { return this.IsInherit(ConfigurationCriteriasTypes.Keys.SerialNumberCriteria); }
        }

        public Boolean IsStructureTypeCriteria
        {
            get { return this.IsInherit(ConfigurationCriteriasTypes.Keys.StructureTypeCriteria); }
        }

        /// <summary>
        /// Category criteria are exempt from the Code requirement in CustomCriteria.
        /// </summary>
        public Boolean IsCategoryTypeCriteria
        {
            get { return this.IsInherit(ConfigurationCriteriasTypes.Keys.CategoryTypeCriteria); }
        }

        public Boolean IsStructureVariantCriteria
        {
            get { return this.IsInherit(ConfigurationCriteriasTypes.Keys.StructureVariantCriteria); }
        }
    }
}
