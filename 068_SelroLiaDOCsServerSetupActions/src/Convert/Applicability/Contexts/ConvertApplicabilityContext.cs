/*
 * Gathers, in one object, the database ids and parameter groups that an applicability conversion
 * needs. The constructor runs its loading steps in a fixed order. First come the ids of four
 * applicability-related classes plus a ProductClassesContext for four product classes, then the
 * key of the base structure variant, then six system parameter groups. Only after that does it
 * build the three sub-contexts, because the records and option-records contexts are built from
 * groups the previous step loads. Every lookup that finds nothing throws a Fault, so a constructed
 * instance has all its ids and groups set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerSetup.WindowsServices.Interop.Convert;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Contexts
{
    internal class ConvertApplicabilityContext
    {
        /// <summary>
        /// Class GUIDs that are resolved to integer ids through ClassesGateway: LoadClassesId loads
        /// the first four, and CreateClassesContext loads the last four.
        /// </summary>
        private static class Classes
        {
            public static readonly Guid BaseApplicabilityType = new Guid( "c5826d50-3c86-456d-bb94-7fb3344206af" );
            public static readonly Guid ChangedApplicabilityType = new Guid( "188ca49f-e3ec-4a27-83bd-9a9615498cd5" );
            public static readonly Guid ApplicabilityRecordsType = new Guid( "d49bf4b8-34ff-4a99-82b4-c8dfbda082e8" );
            public static readonly Guid OptionRecordsType = new Guid( "fd669510-a2a1-4522-8e67-c8db6c9faa83" );

            public static readonly Guid ProjectClassId = new Guid( "86fb19c8-7275-4cf6-a428-971b4cb29d18" );
            public static readonly Guid ProductClassId = new Guid( "de2ada6b-5567-41cd-831b-101642190f39" );
            public static readonly Guid ConfigurationClassId = new Guid( "ebf5ffe2-cf41-4d22-8a36-3378e1f604f1" );
            public static readonly Guid ModificationClassId = new Guid( "93c1aabb-e78e-4c79-af1c-ad40fdc673df" );
        }

        /// <summary>
        /// GUID matched against the Name field of the structure variants group to find the base
        /// variant's key.
        /// </summary>
        private static class Objects
        {
            public static readonly Guid BaseStructureVariantId = new Guid( "76982549-351d-49d7-8a11-dbb3a29a673b" );
        }

        /// <summary>
        /// Created empty with each context. The property has no setter, but callers can still add
        /// to the list it returns.
        /// </summary>
        public List<Guid> NotConvertedData { get; } = new List<Guid>();

        /// <summary>
        /// None of the arguments is checked for null. The gateways are used only during
        /// construction and are not stored, apart from the Database taken from
        /// parameterGroupsGateway.
        /// </summary>
        public ConvertApplicabilityContext(ParameterGroup applicabilityGroup, ParameterGroupsGateway parameterGroupsGateway, ClassesGateway classesGateway)
        {
            ApplicabilityGroup = applicabilityGroup;
            Database = parameterGroupsGateway.Database;
            LoadClassesId(classesGateway);
            LoadBaseStructureVariantId(parameterGroupsGateway);
            // Must run before the sub-contexts below, which read ApplicabilityRecordsGroup and
            // OptionRecordsGroup; both are still null until this call sets them.
            LoadParameterGroups(parameterGroupsGateway);

            // Built from the group passed in, not from a group loaded by this class.
            ApplicabilityObjectContext = new ApplicabilityObjectContext(applicabilityGroup);
            // Throws if the records group lacks any of its required parameters.
            RecordsDataContext = new ApplicabilityRecordsDataContext(ApplicabilityRecordsGroup);
            OptionRecordsDataContext = new OptionRecordsDataContext(OptionRecordsGroup);
        }

        public DatabaseGateway Database { get; }
        /// <summary>
        /// These ids stay 0 until LoadClassesId or LoadBaseStructureVariantId sets them; the
        /// private setters keep them fixed after construction.
        /// </summary>
        public int ApplicabilityRecordClassId { get; private set; }
        public int OptionRecordClassId { get; private set; }
        public int BaseApplicabilityClassId { get; private set; }
        public int ChangedApplicabilityClassId { get; private set; }
        public int BaseStructureVariantId { get; private set; }

        public ParameterGroup ApplicabilityGroup { get; }
        /// <summary>
        /// Set only by LoadParameterGroups; each is non-null once the constructor returns.
        /// </summary>
        public ParameterGroup ProductsClassifierGroup { get; private set; }
        public ParameterGroup ProductOptionValuesGroup { get; private set; }
        public ParameterGroup ProductOptionsGroup { get; private set; }
        public ParameterGroup ProductOptionValuesToOptionLink { get; private set; }
        public ParameterGroup ApplicabilityRecordsGroup { get; private set; }
        public ParameterGroup OptionRecordsGroup { get; private set; }
        public ApplicabilityObjectContext ApplicabilityObjectContext { get; private set; }
        public ApplicabilityRecordsDataContext RecordsDataContext { get; private set; }
        public OptionRecordsDataContext OptionRecordsDataContext { get; private set; }
        public ProductClassesContext ProductClassesContext { get; private set; }

        private void LoadClassesId(ClassesGateway classesGateway)
        {
            // One gateway call fetches all four keys. Each key is then found by GUID rather than
            // taken by position, and a missing one is reported with its own GUID.
            var classesKeysList = classesGateway.GetClassesKeys( new List<Guid>( 4 )
            {
                Classes.BaseApplicabilityType,
                Classes.ChangedApplicabilityType,
                Classes.ApplicabilityRecordsType,
                Classes.OptionRecordsType
            } );

            GuidKey baseApplicabilityClassGuidKey = classesKeysList.FirstOrDefault( k => k.Guid == Classes.BaseApplicabilityType );
            if ( baseApplicabilityClassGuidKey == null )
                throw Fault.Build( FaultType.ObjectNotFound, $"Class = {Classes.BaseApplicabilityType}" );

            GuidKey changedApplicabilityClassGuidKey = classesKeysList.FirstOrDefault( k => k.Guid == Classes.ChangedApplicabilityType );
            if ( changedApplicabilityClassGuidKey == null )
                throw Fault.Build( FaultType.ObjectNotFound, $"Class = {Classes.ChangedApplicabilityType}" );

            GuidKey applicabilityRecordClassGuidKey = classesKeysList.FirstOrDefault( k => k.Guid == Classes.ApplicabilityRecordsType );
            if ( applicabilityRecordClassGuidKey == null )
                throw Fault.Build( FaultType.ObjectNotFound, $"Class = {Classes.ApplicabilityRecordsType}" );

            GuidKey optionRecordClassGuidKey = classesKeysList.FirstOrDefault( k => k.Guid == Classes.OptionRecordsType );
            if ( optionRecordClassGuidKey == null )
                throw Fault.Build( FaultType.ObjectNotFound, $"Class = {Classes.OptionRecordsType}" );

            // Assigned only after all four lookups succeed, so a failure leaves every class-id
            // property at 0.
            BaseApplicabilityClassId = baseApplicabilityClassGuidKey.Id;
            ChangedApplicabilityClassId = changedApplicabilityClassGuidKey.Id;
            ApplicabilityRecordClassId = applicabilityRecordClassGuidKey.Id;
            OptionRecordClassId = optionRecordClassGuidKey.Id;

            // Product class ids come from a second gateway call. A missing product class throws
            // after the applicability ids have already been assigned.
            ProductClassesContext = CreateClassesContext( classesGateway );
        }

        private void LoadBaseStructureVariantId(ParameterGroupsGateway parameterGroupsGateway)
        {
            // A missing structure variants group throws ParameterGroupNotFound before any query is
            // built.
            var structureVariantGroup = parameterGroupsGateway.GetParameterGroup( SystemParameterGroups.StructureVariants, false );
            if ( structureVariantGroup == null )
                throw Fault.Build( FaultType.ParameterGroupNotFound, $"parameterGroup = {SystemParameterGroups.StructureVariants}" );

            // Selects the Key field of the row whose Name equals the GUID. The GUID is passed
            // through the database's ValuesManager.Escape before it is placed in the term.
            BaseStructureVariantId = SelectQueryBuilder.Create( structureVariantGroup, parameterGroupsGateway.Database )
                .AddField( SystemFields.Key )
                .WithTerm( SystemFields.Name, OperationType.Equal, parameterGroupsGateway.Database.ValuesManager.Escape( Objects.BaseStructureVariantId ) )
                .ExecuteInt();

            // A result of 0 from ExecuteInt is treated as no matching row, so a variant whose key
            // is 0 would also be rejected.
            if ( BaseStructureVariantId == 0 )
                throw Fault.Build( FaultType.ObjectNotFound, $"object = {Objects.BaseStructureVariantId}" );
        }

        /// <summary>
        /// Loads six system groups in a fixed order with identical flags. The first missing group
        /// throws ParameterGroupNotFound, so any groups after it stay null.
        /// </summary>
        private void LoadParameterGroups(ParameterGroupsGateway parameterGroupsGateway)
        {
            ProductsClassifierGroup = parameterGroupsGateway.GetParameterGroup( SystemParameterGroups.ProductsClassifier, true, true, true, true );
            if ( ProductsClassifierGroup == null )
                throw Fault.Build( FaultType.ParameterGroupNotFound, $"guid = {SystemParameterGroups.ProductsClassifier}" );

            ProductOptionValuesGroup = parameterGroupsGateway.GetParameterGroup( SystemParameterGroups.ProductOptionValues, true, true, true, true );
            if ( ProductOptionValuesGroup == null )
                throw Fault.Build( FaultType.ParameterGroupNotFound, $"guid = {SystemParameterGroups.ProductOptionValues}" );

            ProductOptionsGroup = parameterGroupsGateway.GetParameterGroup( SystemParameterGroups.ProductOptions, true, true, true, true );
            if ( ProductOptionsGroup == null )
                throw Fault.Build( FaultType.ParameterGroupNotFound, $"guid = {SystemParameterGroups.ProductOptions}" );

            ProductOptionValuesToOptionLink = parameterGroupsGateway.GetParameterGroup( SystemParameterGroups.ProductOptionValuesToOptionLink, true, true, true, true );
            if ( ProductOptionValuesToOptionLink == null )
                throw Fault.Build( FaultType.ParameterGroupNotFound, $"guid = {SystemParameterGroups.ProductOptionValuesToOptionLink}" );

            // These two groups feed RecordsDataContext and OptionRecordsDataContext in the
            // constructor.
            ApplicabilityRecordsGroup = parameterGroupsGateway.GetParameterGroup( SystemParameterGroups.ApplicabilityRecords, true, true, true, true );
            if ( ApplicabilityRecordsGroup == null )
                throw Fault.Build( FaultType.ParameterGroupNotFound, $"guid = {SystemParameterGroups.ApplicabilityRecords}" );

            OptionRecordsGroup = parameterGroupsGateway.GetParameterGroup( SystemParameterGroups.OptionRecords, true, true, true, true );
            if ( OptionRecordsGroup == null )
                throw Fault.Build( FaultType.ParameterGroupNotFound, $"guid = {SystemParameterGroups.OptionRecords}" );
        }

        /// <summary>
        /// Static and free of instance state. It resolves the project, product, configuration and
        /// modification class GUIDs with one gateway call, throws ObjectNotFound for the first one
        /// that is absent, and returns their ids.
        /// </summary>
        private static ProductClassesContext CreateClassesContext(ClassesGateway classesGateway)
        {
            var classesKeysList = classesGateway.GetClassesKeys( new List<Guid>( 4 )
                {
                    Classes.ProjectClassId,
                    Classes.ProductClassId,
                    Classes.ConfigurationClassId,
                    Classes.ModificationClassId
                }
            );

            GuidKey projectClassGuidKey = classesKeysList.FirstOrDefault( c => c.Guid == Classes.ProjectClassId );
            if ( projectClassGuidKey == null )
                throw Fault.Build( FaultType.ObjectNotFound, $"Class = {Classes.ProjectClassId}" );

            GuidKey productClassGuidKey = classesKeysList.FirstOrDefault( c => c.Guid == Classes.ProductClassId );
            if ( productClassGuidKey == null )
                throw Fault.Build( FaultType.ObjectNotFound, $"Class = {Classes.ProductClassId}" );

            GuidKey configurationClassGuidKey = classesKeysList.FirstOrDefault( c => c.Guid == Classes.ConfigurationClassId );
            if ( configurationClassGuidKey == null )
                throw Fault.Build( FaultType.ObjectNotFound, $"Class = {Classes.ConfigurationClassId}" );

            GuidKey modificationClassGuidKey = classesKeysList.FirstOrDefault( c => c.Guid == Classes.ModificationClassId );
            if ( modificationClassGuidKey == null )
                throw Fault.Build( FaultType.ObjectNotFound, $"Class = {Classes.ModificationClassId}" );

            // The ids are passed by position, in the order project, product, configuration,
            // modification.
            return new ProductClassesContext(
                projectClassGuidKey.Id,
                productClassGuidKey.Id,
                configurationClassGuidKey.Id,
                modificationClassGuidKey.Id
            );
        }
    }
}
