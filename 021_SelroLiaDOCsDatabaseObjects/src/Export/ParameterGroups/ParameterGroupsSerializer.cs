/*
 * Writes one parameter group's definition as a ParameterGroup object: type and behaviour
 * attributes, then nested elements for its key, parameters, indexes, icon, signature types,
 * handlers, events, inner text elements and instance data. The optional
 * ExportDataReferenceSettings is split into field arrays in the constructor, and these narrow the
 * output. A property list chosen by the group's kind decides which optional properties canWrite
 * allows. A parameter list selects which parameters are written, and for one-to-many tables the
 * group settings decide whether the group is written at all. A null settings object, or a null
 * array within it, imposes no restriction.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Export.Parameters;
using Index = SelroLia.DOCs.Data.Index;
using LinkRequired = SelroLia.DOCs.Model.Structure.LinkRequired;
using ParameterGroupVisibility = SelroLia.DOCs.Model.Structure.ParameterGroupVisibility;

namespace SelroLia.DOCs.DatabaseObjects.Export.ParameterGroups
{
    internal class ParameterGroupsSerializer
    {
        private readonly TextDataWriter _writer;
        private readonly DatabaseGateway _database;
        /// <summary>
        /// Property list for groups that are neither tables nor links; null allows every property.
        /// </summary>
        private readonly ParameterGroupProperties[] _properties;
        /// <summary>
        /// When null, every parameter of a group is written; otherwise only listed ones and the
        /// group's default parameter are written.
        /// </summary>
        private readonly ExportParameterSettings[] _parametersSettings;
        /// <summary>
        /// Per-table settings matched by group Id, used for table property lists and for the
        /// one-to-many inclusion check.
        /// </summary>
        private readonly ExportParameterGroupSettings[] _parameterGroupsSettings;
        /// <summary>
        /// Per-link settings matched by group Id, whose Properties list filters link groups.
        /// </summary>
        private readonly ExportLinkSettings[] _linksSettings;
        private readonly ExportMode _mode;
        /// <summary>
        /// Cached once and passed to every filtered attribute and element call.
        /// </summary>
        private readonly bool _isIncrementalMode;

        public ParameterGroupsSerializer( TextDataWriter writer, DatabaseGateway database,
            ExportDataReferenceSettings settings = null, ExportMode mode = ExportMode.Normal )
        {
            // The writer and database are required, while settings may be null, which leaves all
            // filter arrays null.
            _writer = writer ?? throw new ArgumentNullException( nameof( writer ) );
            _database = database ?? throw new ArgumentNullException( nameof( database ) );
            _properties = settings?.Properties;
            _parametersSettings = settings?.Parameters;
            _parameterGroupsSettings = settings?.ParameterGroups;
            _linksSettings = settings?.Links;
            _mode = mode;
            _isIncrementalMode = _mode == ExportMode.Incremental;
        }

        /// <summary>
        /// Throws on null, chooses a property filter for the group's kind, and writes the group
        /// unless one-to-many table filtering excludes it.
        /// </summary>
        public void Serialize( ParameterGroup parameterGroup )
        {
            if ( parameterGroup == null )
                throw new ArgumentNullException( nameof( parameterGroup ) );

            Func<ParameterGroupProperties, Boolean> canWrite;
            ParameterGroupProperties[] properties;
            Boolean writeParameterGroup = true;

            // Table groups are tested before link groups, so a group that reports both is treated
            // as a table.
            if ( parameterGroup.IsTable )
            {
                ExportParameterGroupSettings parameterGroupSettings = _parameterGroupsSettings
                    ?.FirstOrDefault( pg => pg.Id == parameterGroup.Key.Id );

                // A matching settings entry with null Properties still allows every property.
                properties = parameterGroupSettings?.Properties;

                if ( parameterGroup.GroupType == ParameterGroupType.TableOneToMany )
                {
                    // Example: null group settings means the group is written; an empty array
                    // means it is skipped; [{Id = 3}] with group Id 4 means it is skipped. Other
                    // table types are always written.
                    writeParameterGroup = _parameterGroupsSettings == null ||
                                          _parameterGroupsSettings.Length != 0 && parameterGroupSettings != null;
                }
            }
            else if ( parameterGroup.IsLink )
            {
                properties = _linksSettings?.FirstOrDefault( l => l.Id == parameterGroup.Key.Id )?.Properties;
            }
            else
            {
                properties = _properties;
            }

            // A null property list allows everything; otherwise only the listed properties pass.
            canWrite = properties == null
                ? p => true
                : p => properties.Contains( p );

            if ( writeParameterGroup )
            {
                _writer.WriteStartObject( "ParameterGroup" );
                WriteAttributes( parameterGroup, canWrite );
                WriteElements( parameterGroup, canWrite );
                _writer.WriteEndObject();
            }
        }

        private void WriteAttributes( ParameterGroup parameterGroup, Func<ParameterGroupProperties, Boolean> canWrite )
        {
            // TableName and GroupType are written through the forced method. Properties with a
            // matching ParameterGroupProperties flag pass both the incremental flag and the
            // canWrite result to the writer. Attributes such as MasterGroupId and SlaveGroupId get
            // no filter.
            _writer.WriteForcedAttribute( "TableName", parameterGroup.TableName );
            _writer.WriteAttribute( "LogData", parameterGroup.LogData, _isIncrementalMode, canWrite( ParameterGroupProperties.LogData ) );
            _writer.WriteAttribute( "SupportsRevisions", parameterGroup.SupportsRevisions, _isIncrementalMode, canWrite( ParameterGroupProperties.SupportsRevisions ) );
            _writer.WriteAttribute( "SupportsExtendedParameters", parameterGroup.SupportsExtendedParameters, _isIncrementalMode, canWrite( ParameterGroupProperties.SupportsExtendedParameters ) );
            _writer.WriteAttribute( "Caption", parameterGroup.Caption, _isIncrementalMode, canWrite( ParameterGroupProperties.Caption ) );
            _writer.WriteAttribute( "MasterGroupId", parameterGroup.MasterGroupId );
            _writer.WriteAttribute( "SlaveGroupId", parameterGroup.SlaveGroupId );
            _writer.WriteForcedAttribute( "GroupType", parameterGroup.GroupType.EnumToString() );
            // The fourth argument is the value handed to the writer as this attribute's default.
            // Visibility is filtered by the Visible property, and Description below by Comment.
            _writer.WriteAttribute( "Visibility", parameterGroup.Visibility, ParameterGroupVisibility.Visible, _isIncrementalMode, canWrite( ParameterGroupProperties.Visible ) );
            _writer.WriteAttribute( "Description", parameterGroup.Description, _isIncrementalMode, canWrite( ParameterGroupProperties.Comment ) );

            // DefaultParameterId is written, through the forced method, only for reference and
            // hierarchy-table groups.
            if ( parameterGroup.GroupType == ParameterGroupType.Reference || parameterGroup.GroupType == ParameterGroupType.HierarchyTable )
            {
                _writer.WriteForcedAttribute( "DefaultParameterId", parameterGroup.DefaultParameterId );
            }

            _writer.WriteAttribute( "HierarchyType", parameterGroup.HierarchyType, ParameterGroupHierarchyType.None );
            _writer.WriteAttribute( "SupportsClasses", parameterGroup.SupportsClasses );
            _writer.WriteAttribute( "SupportsDesktop", parameterGroup.SupportsDesktop, _isIncrementalMode, canWrite( ParameterGroupProperties.SupportsDesktop ) );
            _writer.WriteAttribute( "SupportsRecycleBin", parameterGroup.SupportsRecycleBin, _isIncrementalMode, canWrite( ParameterGroupProperties.SupportsRecycleBin ) );
            _writer.WriteAttribute( "SupportsSystemObjects", parameterGroup.SupportsSystemObjects, _isIncrementalMode, canWrite( ParameterGroupProperties.SupportsSystemObjects ) );
            _writer.WriteAttribute( "CheckAccessMode", parameterGroup.CheckAccess, _isIncrementalMode, canWrite( ParameterGroupProperties.CheckAccess ) );
            _writer.WriteAttribute( "SupportsEncryption", parameterGroup.SupportsEncryption, _isIncrementalMode, canWrite( ParameterGroupProperties.SupportsEncryption ) );
            _writer.WriteAttribute( "SupportsPrototype", parameterGroup.SupportsPrototype, _isIncrementalMode, canWrite( ParameterGroupProperties.SupportsPrototypes ) );

            // Link-only attributes are spread through the sequence, each under its own GroupType
            // check, so their position among the other attributes is kept.
            if ( parameterGroup.GroupType == ParameterGroupType.Link )
            {
                _writer.WriteForcedAttribute( "LinkType", parameterGroup.LinkType.ToString() );
                _writer.WriteForcedAttribute( "LinkVisibility", parameterGroup.LinkVisibility.ToString() );
            }

            _writer.WriteAttribute( "SupportsOrder", parameterGroup.SupportsOrder, _isIncrementalMode, canWrite( ParameterGroupProperties.SupportsOrder ) );
            _writer.WriteAttribute( "SupportsMandatoryAccess", parameterGroup.SupportsMandatoryAccess, _isIncrementalMode, canWrite( ParameterGroupProperties.SupportsMandatoryAccess ) );
            _writer.WriteAttribute( "SupportsOwner", parameterGroup.SupportsOwner, _isIncrementalMode, canWrite( ParameterGroupProperties.SupportsOwner ) );
            _writer.WriteAttribute( "SupportsObjectsInstances", parameterGroup.SupportsObjectsInstances, _isIncrementalMode, canWrite( ParameterGroupProperties.SupportsObjectsInstances ) );
            _writer.WriteAttribute( "SupportsStructureTypes", parameterGroup.SupportsStructureTypes, _isIncrementalMode, canWrite( ParameterGroupProperties.SupportsStructureTypes ) );
            _writer.WriteAttribute( "IsObjectsInstancesImpl", parameterGroup.IsObjectsInstancesImpl, _isIncrementalMode, canWrite( ParameterGroupProperties.IsObjectsInstancesImpl ) );
            _writer.WriteAttribute( "SystemType", parameterGroup.SystemType, SystemObjectType.None );
            _writer.WriteAttribute( "SupportsSignature", parameterGroup.SupportsSignature, _isIncrementalMode, canWrite( ParameterGroupProperties.SupportsSignature ) );
            _writer.WriteAttribute( "UseAllSignatureTypes", parameterGroup.UseAllSignatureTypes, true, _isIncrementalMode, canWrite( ParameterGroupProperties.UseAllSignatureTypes ) );
            _writer.WriteAttribute( "PrivateFolderPrototypeId", parameterGroup.PrivateFolderPrototypeId );
            _writer.WriteAttribute( "SupportsStages", parameterGroup.SupportsStages, _isIncrementalMode, canWrite( ParameterGroupProperties.SupportsStages ) );
            _writer.WriteAttribute( "UniqueIndexId", parameterGroup.UniqueIndexId );
            // Attribute names and property flags differ here: SchemeId is filtered by StageScheme
            // and DefaultStageId by DefaultStage, so adding a property needs the flag mapping
            // checked.
            _writer.WriteAttribute( "SchemeId", parameterGroup.SchemeId, _isIncrementalMode, canWrite( ParameterGroupProperties.StageScheme ) );
            _writer.WriteAttribute( "DefaultStageId", parameterGroup.DefaultStageId, _isIncrementalMode, canWrite( ParameterGroupProperties.DefaultStage ) );

            if ( parameterGroup.GroupType == ParameterGroupType.Link )
            {
                _writer.WriteAttribute( "DoubleDirectionLink", parameterGroup.DoubleDirectionLink, _isIncrementalMode, canWrite( ParameterGroupProperties.DoubleDirectionLink ) );
            }

            _writer.WriteAttribute( "AuthorAccessGroup", parameterGroup.AuthorAccessGroup, _isIncrementalMode, canWrite( ParameterGroupProperties.AuthorAccessGroup ) );
            _writer.WriteAttribute( "CanChangeClass", parameterGroup.CanChangeClass, _isIncrementalMode, canWrite( ParameterGroupProperties.CanChangeClass ) );
            _writer.WriteAttribute( "SupportsConfigurationSettings", parameterGroup.SupportsConfigurationSettings, _isIncrementalMode, canWrite( ParameterGroupProperties.SupportsConfigurationSettings ) );
            _writer.WriteAttribute( "SupportsDesignContexts", parameterGroup.SupportsDesignContexts, _isIncrementalMode, canWrite( ParameterGroupProperties.SupportsDesignContexts ) );
            _writer.WriteAttribute( "SupportsActivityDates", parameterGroup.SupportsActivityDates, _isIncrementalMode, canWrite( ParameterGroupProperties.SupportsActivityDates ) );
            _writer.WriteAttribute( "SupportsApplicability", parameterGroup.SupportsApplicability, _isIncrementalMode, canWrite( ParameterGroupProperties.SupportsApplicability ) );
            _writer.WriteAttribute( "DefaultAccessLevel", parameterGroup.DefaultAccessLevel );
            // The attribute is named RevisionNamingRule but writes the Guid value and is filtered
            // by RevisionNamingRuleGuid.
            _writer.WriteAttribute( "RevisionNamingRule", parameterGroup.RevisionNamingRuleGuid, _isIncrementalMode, canWrite( ParameterGroupProperties.RevisionNamingRuleGuid ) );

            if ( parameterGroup.GroupType == ParameterGroupType.Link )
            {
                _writer.WriteAttribute( "LinkRequired", parameterGroup.LinkRequired, LinkRequired.NotRequired, _isIncrementalMode, canWrite( ParameterGroupProperties.LinkRequired ) );
            }

            _writer.WriteAttribute( "Configurator", parameterGroup.ConfiguratorGuid, _isIncrementalMode, canWrite( ParameterGroupProperties.Configurator ) );

            if ( parameterGroup.GroupType == ParameterGroupType.Link )
            {
                _writer.WriteAttribute( "IsAsymmetricLink", parameterGroup.IsAsymmetricLink, _isIncrementalMode, canWrite( ParameterGroupProperties.IsAsymmetricLink ) );
            }
        }

        /// <summary>
        /// Writes the nested elements after the attributes in a fixed order. Only Icon and the
        /// inner text elements go through canWrite; the collections and data objects are governed
        /// by null and empty checks or by the parameter settings.
        /// </summary>
        private void WriteElements( ParameterGroup parameterGroup, Func<ParameterGroupProperties, Boolean> canWrite )
        {
            // Start Key
            _writer.WriteStartObject( "Key" );
            // The key is always written with forced Id and Guid, whatever the filters are.
            _writer.WriteForcedAttribute( "Id", parameterGroup.Key.Id );
            _writer.WriteForcedAttribute( "Guid", parameterGroup.Key.Guid );
            _writer.WriteEndObject();
            // End Key

            // Start Parameters
            if ( !parameterGroup.Parameters.IsNullOrEmpty() )
            {
                // The array is opened before any filtering, so it is written even when every
                // parameter is then skipped.
                _writer.WriteStartArray( "Parameters" );

                foreach ( ParameterInfo parameter in parameterGroup.Parameters )
                {
                    ExportParameterSettings parameterSettings = null;

                    if ( _parametersSettings != null )
                    {
                        Int32 parameterId = parameter.Key.Id;
                        parameterSettings = _parametersSettings.FirstOrDefault( p => p.Id == parameterId );

                        // Example: settings Ids {10} with DefaultParameterId 12 and parameters 10,
                        // 11 and 12 writes 10 with its settings, skips 11, and writes 12 with null
                        // settings.
                        if ( parameterSettings == null && parameterGroup.DefaultParameterId != parameter.Key.Id )
                        {
                            continue;
                        }
                    }

                    // A new serializer per parameter gets the full settings list, the entry
                    // matched for this parameter (or null), and the export mode.
                    var serializer = new ParametersSerializer( _writer, _database, _parametersSettings,
                        parameterSettings, _mode );

                    serializer.Serialize( parameter );
                }
                _writer.WriteEndArray();
            }
            // End Parameters

            // Start Indexes
            if ( !parameterGroup.Indexes.IsNullOrEmpty() )
            {
                // Indexes, signature types, event handlers and user events each become an array
                // only when their collection is non-empty, with each item written through the
                // writer's Serialize overload for its type.
                _writer.WriteStartArray( "Indexes" );
                foreach ( Index index in parameterGroup.Indexes )
                {
                    _writer.Serialize( index );
                }
                _writer.WriteEndArray();
            }
            // End Indexes

            if ( parameterGroup.Icon != null )
            {
                // The icon element appears only when an icon exists, and is then subject to the
                // Icon property filter.
                _writer.WriteElement( "Icon", parameterGroup.Icon, _isIncrementalMode, canWrite( ParameterGroupProperties.Icon ) );
            }

            // Start SignatureTypes
            if ( !parameterGroup.SignatureTypes.IsNullOrEmpty() )
            {
                _writer.WriteStartArray( "SignatureTypes" );
                foreach ( SignatureType signatureType in parameterGroup.SignatureTypes )
                {
                    _writer.Serialize( signatureType );
                }
                _writer.WriteEndArray();
            }
            // End SignatureTypes

            // Start EventHandlers
            if ( !parameterGroup.EventHandlers.IsNullOrEmpty() )
            {
                _writer.WriteStartArray( "EventHandlers" );
                foreach ( ParameterGroupEventHandler parameterGroupEvent in parameterGroup.EventHandlers )
                {
                    _writer.Serialize( parameterGroupEvent );
                }
                _writer.WriteEndArray();
            }
            // End EventHandlers

            // Start UserEvents
            if ( !parameterGroup.UserEvents.IsNullOrEmpty() )
            {
                _writer.WriteStartArray( "UserEvents" );
                foreach ( ParameterGroupEvent parameterGroupEvent in parameterGroup.UserEvents )
                {
                    _writer.Serialize( parameterGroupEvent );
                }
                _writer.WriteEndArray();
            }
            // End UserEvents

            _writer.WriteInnerElement( "UserControl", parameterGroup.UserControl, _isIncrementalMode, canWrite( ParameterGroupProperties.UserControl ) );
            // These inner elements are written unconditionally from here, with the incremental
            // flag and each one's canWrite result passed to the writer.
            _writer.WriteInnerElement( "SelectionPath", parameterGroup.SelectionPath, _isIncrementalMode, canWrite( ParameterGroupProperties.SelectionPath ) );
            _writer.WriteInnerElement( "ObjectFormat", parameterGroup.ObjectFormat, _isIncrementalMode, canWrite( ParameterGroupProperties.ObjectFormat ) );
            _writer.WriteInnerElement( "SearchQueryLinkFilter", parameterGroup.SearchQueryLinkFilter, _isIncrementalMode, canWrite( ParameterGroupProperties.SearchQueryLinkFilter ) );
            _writer.WriteInnerElement( "SearchQueryLinkPathToFilter", parameterGroup.SearchQueryLinkPathToFilter, _isIncrementalMode, canWrite( ParameterGroupProperties.SearchQueryLinkPathToFilter ) );

            // Start ObjectsInstancesData
            if ( parameterGroup.ObjectsInstancesData != null )
            {
                _writer.WriteStartObject( "ObjectsInstancesData" );
                // Instance data is written as one object with seven ID attributes, and only when
                // the group has such data.
                _writer.WriteAttribute( "MasterReferenceID", parameterGroup.ObjectsInstancesData.MasterReferenceID );
                _writer.WriteAttribute( "InstancesReferenceID", parameterGroup.ObjectsInstancesData.InstancesReferenceID );
                _writer.WriteAttribute( "LinkToObjectID", parameterGroup.ObjectsInstancesData.LinkToObjectID );
                _writer.WriteAttribute( "LinkToHierarchyID", parameterGroup.ObjectsInstancesData.LinkToHierarchyID );
                _writer.WriteAttribute( "InstanceMainClassID", parameterGroup.ObjectsInstancesData.InstanceMainClassID );
                _writer.WriteAttribute( "LinkToInstancesMappingID", parameterGroup.ObjectsInstancesData.LinkToInstancesMappingID );
                _writer.WriteAttribute( "LinkToAltRepID", parameterGroup.ObjectsInstancesData.LinkToAltRepID );
                _writer.WriteEndObject();
            }
            // End ObjectsInstancesData

            _writer.WriteElement( "SigningParametersData", parameterGroup.SigningParametersData );
        }
    }
}
