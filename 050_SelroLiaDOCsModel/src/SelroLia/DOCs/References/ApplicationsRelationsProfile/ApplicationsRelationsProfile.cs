/*
 * Defines a reference of applications-relations profiles. A factory builds the reference and its
 * class tree from one master parameter group. The reference hands out profile objects only for the
 * profile class, and each profile object reads its stored fields and links by fixed Guid keys. On
 * save, a profile checks its linked relation elements and collects every duplicate or empty
 * parameter into one message, then refuses to save if any was found. Which check applies depends
 * on whether the profile names a data-exchange reference other than the nomenclature group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ApplicationsRelations;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.ApplicationRelation;

namespace SelroLia.DOCs.References.ApplicationsRelationsProfile
{
    public class ApplicationsRelationsProfileReference : SpecialReference<ApplicationsRelationsProfileReferenceObject>
    {
        /// <summary>
        /// Builds the reference and its class tree from the same master parameter group; the
        /// internal constructor keeps creation inside this assembly.
        /// </summary>
        public class Factory : SpecialReferenceFactory<ApplicationsRelationsProfileReference, ApplicationsRelationsProfileTypes>
        {
            internal Factory()
            {
            }

            public override ApplicationsRelationsProfileReference CreateReference(ParameterGroup masterGroup)
            {
                return new ApplicationsRelationsProfileReference(masterGroup);
            }

            public override ApplicationsRelationsProfileTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new ApplicationsRelationsProfileTypes(masterGroup);
            }
        }

        /// <summary>
        /// Obsolete constructor that passes only the reference Guid to the base, with no server
        /// connection.
        /// </summary>
        [Obsolete]
        public ApplicationsRelationsProfileReference()
            : base(Guid)
        {
        }

        public ApplicationsRelationsProfileReference(ServerConnection connection)
            : base(connection, Guid)
        {
        }

        /// <summary>
        /// Private; reached only through Factory.CreateReference.
        /// </summary>
        ApplicationsRelationsProfileReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        /// <summary>
        /// Parses the same constant on every read, so each call returns a new but equal value.
        /// </summary>
        public static Guid Guid 
        {
            get { return new Guid("67892771-adc2-4e78-b052-302ad7d10915"); }
        }

        /// <summary>
        /// Static, so one value is shared across the whole process and all threads; callers assign
        /// and read it.
        /// </summary>
        public static ApplicationsRelationsProfileReferenceObject CurrentProflie { get; set; }

        public new ApplicationsRelationsProfileTypes Classes
        {
            get { return (ApplicationsRelationsProfileTypes)base.Classes; }
        }

        /// <summary>
        /// Returns null for any class that is not an ApplicationsRelationsProfileType, so only
        /// profile classes yield profile objects.
        /// </summary>
        protected override ApplicationsRelationsProfileReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            ApplicationsRelationsProfileType profileType = classObject as ApplicationsRelationsProfileType;

            if (profileType == null)
                return null;

            return new ApplicationsRelationsProfileReferenceObject(this);
        }
    }

    public class ApplicationsRelationsProfileReferenceObject : SpecialReferenceObject<ApplicationsRelationsProfileReference>
    {
        /// <summary>
        /// Guid keys of the stored fields, passed to the indexer by the properties below.
        /// </summary>
        public class FieldKeys
        {
            public static readonly Guid
                Name = new Guid( "a14eaf5b-beae-434e-ad9c-2f4bb3fb3178" ),
                AppCode = new Guid( "d5cdcb27-31c9-4fa4-a8ec-868ba01409ca" ),
                LocalFilePaths = new Guid( "d388dff8-4ae6-4bc6-bf22-2727a38dd1c9" ),
                LoadingFolderPaths = new Guid( "dd9ec209-504b-4389-978f-e1b7027cba40" ),
                DisallowEditStructure = new Guid( "4cbb1dda-72dd-4e74-b037-b12026e1015e" ),
                ReferenceForDataExchange = new Guid( "025bce87-b3a9-4dc1-854d-c7e5554a3adf" ),
                UseSimplifiedRepresentations = new Guid("c1d0d83e-32a7-4c4a-bd12-37d469075de8");
        }

        /// <summary>
        /// Guid keys of the links; the first three are read as to-many links, and
        /// EnvironmentSettingsFileGuid is read as a to-one link.
        /// </summary>
        public class RelationKeys
        {
            public static readonly Guid
                ApplicationsRelations = new Guid( "7c5867bd-c457-4c55-b426-1c8f2a967010" ),
                TypesRelations = new Guid( "16c70322-ad6c-4741-a94f-86bc332b7ad8" ),
                ParametersAssociation = new Guid( "45850a49-23eb-4002-acd1-a917fbd1bc3d" ),
                EnvironmentSettingsFileGuid = new Guid( "c200840f-f516-4411-9d72-571060823783" );
        }

        internal ApplicationsRelationsProfileReferenceObject(ApplicationsRelationsProfileReference reference)
            : base(reference)
        {
        }

        public new ApplicationsRelationsProfileType Class 
        {
            get { return (ApplicationsRelationsProfileType)base.Class; }
        }

        public StringParameter Name
        {
            get { return (StringParameter)this[FieldKeys.Name]; }
        }

        public StringParameter AppCode
        {
            get { return (StringParameter)this[FieldKeys.AppCode]; }
        }

        public StringParameter LocalFilePaths
        {
            get { return (StringParameter)this[FieldKeys.LocalFilePaths]; }
        }

        public StringParameter LoadingFolderPaths
        {
            get { return (StringParameter)this[FieldKeys.LoadingFolderPaths]; }
        }

        public BooleanParameter DisallowEditStructure
        {
            get { return (BooleanParameter)this[FieldKeys.DisallowEditStructure]; }
        }

        /// <summary>
        /// Read as a raw Guid rather than a parameter wrapper; OnSave compares it with Guid.Empty
        /// and the nomenclature group to choose its check.
        /// </summary>
        public Guid ReferenceForDataExchange
        {
            get { return (Guid)this[FieldKeys.ReferenceForDataExchange]; }
        }

        /// <summary>
        /// Reads the stored integer and casts it to the enum; an integer outside the enum's named
        /// values passes through unchanged.
        /// </summary>
        public SimplifiedRepresentationState UseSimplifiedRepresentations => (SimplifiedRepresentationState)((Int32Parameter)this[FieldKeys.UseSimplifiedRepresentations]).Value;

        public ReferenceObjectCollection ApplicationsRelations
        {
            get { return Links.ToMany[RelationKeys.ApplicationsRelations].Objects; }
        }

        public ReferenceObjectCollection TypeRelations
        {
            get { return Links.ToMany[RelationKeys.TypesRelations].Objects; }
        }

        public ReferenceObjectCollection AssocParameters
        {
            get { return Links.ToMany[RelationKeys.ParametersAssociation].Objects; }
        }

        /// <summary>
        /// Creates a new element in the ApplicationsRelations list from a class Guid.
        /// </summary>
        public ReferenceObject AddApplicationRelation(Guid listObjectClass)
        {
            return CreateListObject(RelationKeys.ApplicationsRelations, listObjectClass);
        }

        /// <summary>
        /// Overload that takes a class object and creates the element through the target reference
        /// of the ApplicationsRelations link.
        /// </summary>
        public ReferenceObject AddApplicationRelation(ClassObject listObjectClass)
        {
            return Links.ToMany[RelationKeys.ApplicationsRelations].LinkReference.CreateReferenceObject(listObjectClass);
        }

        /// <summary>
        /// Both accessors go through ?., so a missing link gives null on get and makes set do
        /// nothing; get also yields null when the linked object is not a FileObject.
        /// </summary>
        public FileObject EnvironmentSettingsFile
        {
            get { return Links.ToOne[RelationKeys.EnvironmentSettingsFileGuid]?.LinkedObject as FileObject; }
            set { Links.ToOne[RelationKeys.EnvironmentSettingsFileGuid]?.SetLinkedObject(value); }
        }

        /// <summary>
        /// Checks every ApplicationRelationReferenceObject element before saving, and OfType skips
        /// other linked types. Each problem adds a line to sb and the loop goes on, so all problems
        /// are reported at once.
        /// </summary>
        protected override void OnSave(bool isAdded)
        {
            // Holds the keys already seen in this save. Empty keys are never added, so two empty
            // elements each report as empty, not as duplicates.
            HashSet<string> setOfParameters = new HashSet<string>();

            StringBuilder sb = new StringBuilder();

            foreach (ApplicationRelationReferenceObject element in ApplicationsRelations.OfType<ApplicationRelationReferenceObject>())
            {
                string value;

                // Data-exchange case: elements are keyed either by their parameter path or by
                // their relation type number.
                if (ReferenceForDataExchange != Guid.Empty && ReferenceForDataExchange != SystemParameterGroups.Nomenclature)
                {
                    // Path-based elements are keyed by their path. A repeat is reported and
                    // skipped, while a new path goes on to the empty check and is recorded.
                    if (element.TypeRelation == (int)TypeRelation.DpWithDpParameterPath)
                    {
                        value = element.DOCsParameterPath;

                        if (!setOfParameters.Contains(value))
                            goto METKA;

                        sb.AppendFormat(Resources.Strings.Messages.ParameterAlreadyExistsInIntegrationRule, value).AppendLine();

                        continue;
                    }

                    // Other elements are keyed by the type number as text. For example, two
                    // elements with the same TypeRelation give the same key, and the second one
                    // adds a TypeRuleElementOnlyOne line.
                    value = element.TypeRelation.ToString();

                    // There is no continue here, so a repeated type still falls through to the
                    // label, where Add leaves the set unchanged.
                    if (setOfParameters.Contains(value))
                    {
                        string message = element.TypeRelation == (int)TypeRelation.DpType
                            ? Resources.Strings.Texts.DescriptionDocsType
                            : Resources.Strings.Texts.DescriptionAmountParameter;

                        sb.AppendFormat(Resources.Strings.Texts.TypeRuleElementOnlyOne, message, element.Name).AppendLine();
                    }
                }
                else
                {
                    // Without a data-exchange reference, the key is the parameter path for
                    // reference-object parameters that have a path, and the parameter itself
                    // otherwise. For example, a reference-object parameter with an empty path is
                    // keyed by DOCsParameter.
                    value = element.DOCsParameterType == (int)ParameterType.ReferenceObject && !String.IsNullOrEmpty(element.DOCsParameterPath)
                        ? element.DOCsParameterPath
                        : element.DOCsParameter;

                    if (!setOfParameters.Contains(value))
                        goto METKA;

                    sb.AppendFormat(Resources.Strings.Messages.ParameterAlreadyExistsInIntegrationRule, value).AppendLine();

                    continue;
                }

            // Shared tail for new keys: an empty or null key is reported with the element name,
            // and a real key is recorded.
            METKA:

                if (String.IsNullOrEmpty(value))
                {
                    sb.AppendFormat(Resources.Strings.Texts.DocsParamaterCannotBeEmpty, element.Name).AppendLine();
                    continue;
                }

                setOfParameters.Add(value);
            }

            // Throwing here means base.OnSave is only reached when no problem was found.
            if (sb.Length > 0)
            {
                throw new InvalidOperationException(sb.ToString());
            }

            base.OnSave(isAdded);
        }
    }

    public class ApplicationsRelationsProfileTypes : SpecialClassTree<ApplicationsRelationsProfileType>
    {
        public class Keys
        {
            public static readonly Guid ApplicationsRelationsProfileType = new Guid("668046ba-1503-4783-be2f-328012513e4b");
        }

        internal ApplicationsRelationsProfileTypes(ParameterGroup group) : base(group)
        {

        }

        public ApplicationsRelationsProfileType ApplicationsRelationsProfileType
        {
            get { return Find(Keys.ApplicationsRelationsProfileType); }
        }

        protected override ApplicationsRelationsProfileType CreateClassObject(Guid classGuid)
        {
            return new ApplicationsRelationsProfileType(this);
        }
    }

    public class ApplicationsRelationsProfileType : ClassObject
    {
        internal ApplicationsRelationsProfileType(ApplicationsRelationsProfileTypes owner) : base(owner)
        {
        }

        public new ApplicationsRelationsProfileTypes Classes
        {
            get
            {
                return (ApplicationsRelationsProfileTypes)base.Classes;
            }
        }

        public bool IsApplicationsRelationsProfileType
        {
            get { return IsInherit(ApplicationsRelationsProfileTypes.Keys.ApplicationsRelationsProfileType); }
        }
    }
}
