/*
 * Reads sections of an import document through a TextDataReader: folder catalogs, group headers,
 * reference data objects with their keys, signatures, nested linked objects and link paths, and
 * arrays of GuidKey entries. Key arrays become registrations on the ImportContext, either at once
 * through the RegisterExternal methods or, when the context carries ExternalData, by adding them
 * to the entry of the owning reference. RegisterExternalObjects queries the referenced parameter
 * group in batches and maps imported keys of linked objects to the ids of existing rows. Other
 * methods copy signing settings onto imported groups and classes, and save access filters after
 * remapping user ids. Most readers open an array or object, loop while the reader is on an
 * element, then read the matching end, and _currentSchemaVersion selects among several formats.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NLog;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Data;
using ParameterInfo = SelroLia.DOCs.Data.ParameterInfo;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Export;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import.Objects;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
    public partial class XmlImportGateway : ImportGateway
    {
        private static readonly Logger _logger = NLogHelper.Log;
        private static readonly Guid _defaultConfiguratorGuid = new Guid( "7db3493a-89cf-4783-bb2f-2234a7c27102" );
        public static readonly Guid ObsoleteUsingInStructuresLinkGuid = new Guid( "77726357-b0eb-4cea-afa5-182e21eb6373" );

        /// <summary>
        /// Returns the folder strings in document order. When there is no Catalog array, the result
        /// is an empty list rather than null.
        /// </summary>
        private static List<string> ReadCatalog( TextDataReader reader )
        {
            List<string> result = new List<string>();

            if ( !reader.ReadStartArray( "Catalog" ) )
                return result;

            // The loop runs while the next node is a Folder. The flag from ReadForcedStartObject
            // decides whether an end object is read, so the reader stays in step with whichever
            // form the folder was written in.
            while ( reader.IsObject( "Folder" ) )
            {
                bool isObject = reader.ReadForcedStartObject( "Folder" );

                result.Add( reader.ReadStringValue() );

                if ( isObject )
                    reader.ReadEndObject();
            }

            reader.ReadEndArray();

            return result;
        }

        /// <summary>
        /// Same as the overload below, with the caption discarded.
        /// </summary>
        private static Guid ReadGroupHeader( TextDataReader reader, bool reference )
        {
            return ReadGroupHeader( reader, reference, out _ );
        }

        /// <summary>
        /// Picks the header element name from the reference flag and takes the caption from the
        /// attribute callback. Description is read and dropped only to move past it. The result is
        /// parsed from UniqueIdentifier, so malformed text there makes the Guid constructor throw
        /// FormatException. The header object's end is not read here, so the reader is left inside
        /// the header after UniqueIdentifier.
        /// </summary>
        private static Guid ReadGroupHeader( TextDataReader reader, bool reference, out string caption )
        {
            string captionValue = default;
            // The captionValue local exists because C# does not let a lambda capture an out
            // parameter. It is copied to caption after the call.
            reader.ReadStartObject( reference ? _referenceHeaderElementName : _parameterGroupHeaderElementName, () => captionValue = reader.ReadStringAttribute( "Caption" ) );
            caption = captionValue;

            reader.ReadStartElement( "Description" );
            reader.ReadStringValue();
            reader.ReadEndElement();

            reader.ReadStartElement( "UniqueIdentifier" );
            Guid result = new Guid( reader.ReadStringValue() );
            reader.ReadEndElement();

            return result;
        }

        /// <summary>
        /// Attributes are read in the ReadStartObject callback. When ReadStartObject returns false,
        /// the object is returned with attributes only and no end object is read. Otherwise child
        /// elements are handled by name in any order and any number of times, and the object's end
        /// is read once a name matches none of the cases.
        /// </summary>
        private static ReferenceDataObject ReadDataObject( TextDataReader reader )
        {
            ReferenceDataObject dataObject = new ReferenceDataObject();

            if ( !reader.ReadStartObject( "ReferenceObject", () =>
            {
                dataObject.GroupId = reader.ReadIntAttribute( "GroupId" );
                dataObject.ClassId = reader.ReadIntAttribute( "ClassId" );
                dataObject.ParentId = reader.ReadIntAttribute( "ParentId" );
                dataObject.SystemType = reader.ReadAttribute( "SystemType", SystemObjectType.Object );
                dataObject.Version = reader.ReadIntAttribute( "Version" );
                dataObject.SourceVersion = reader.ReadIntAttribute( "SourceVersion" );
                dataObject.AuthorId = reader.ReadIntAttribute( "AuthorId" );
                dataObject.Order = reader.ReadIntAttribute( "Order" );
                dataObject.CreationDate = reader.ReadDateTimeAttribute( "CreationDate" );
                dataObject.EditorId = reader.ReadIntAttribute( "EditorId" );
                dataObject.EditDate = reader.ReadDateTimeAttribute( "EditDate" );
                dataObject.StageId = reader.ReadIntAttribute( "StageId" );
                dataObject.LinkedObjectId = reader.ReadIntAttribute( "LinkedObjectId" );
                dataObject.LinkedObjectClassId = reader.ReadIntAttribute( "LinkedObjectClassId" );
                dataObject.IsPrototype = reader.ReadBoolAttribute( "IsPrototype" );
                dataObject.LogicalObjectGuid = reader.ReadGuidAttribute( "LogicalObjectGuid" );
                dataObject.RevisionName = reader.ReadStringAttribute( "RevisionName" );
                dataObject.OwnerId = reader.ReadIntAttribute( "OwnerId" );
                dataObject.AccessLevel = reader.ReadIntAttribute( "AccessLevel" );
                dataObject.LastRevisionName = reader.ReadStringAttribute( "LastRevisionName" );
                dataObject.ApplicabilityConditions = reader.ReadStringAttribute( "ApplicabilityConditions" );
                dataObject.OnBehalfOf = reader.ReadIntAttribute( "OnBehalfOf" );
                dataObject.CredentialId = reader.ReadIntAttribute( "CredentialId" );
                dataObject.StartDate = reader.ReadNullableDateTimeAttribute( "StartDate" );
                dataObject.EndDate = reader.ReadNullableDateTimeAttribute( "EndDate" );
                dataObject.SourceRevisionName = reader.ReadStringAttribute( "SourceRevisionName" );
                dataObject.DesignContextId = reader.ReadIntAttribute( "DesignContextId" );
                dataObject.OriginalId = reader.ReadIntAttribute( "OriginalId" );
                dataObject.ConflictWithOriginal = reader.ReadIntAttribute( "ConflictWithOriginal" );
                dataObject.DeletedInDesignContext = reader.ReadBoolAttribute( "DeletedInDesignContext" );
                dataObject.StageEditDate = reader.ReadDateTimeAttribute( "StageEditDate" );
                dataObject.StructureTypeId = reader.ReadIntAttribute( "StructureTypeId" );
                dataObject.IsRevisionsContainer = reader.ReadBoolAttribute( "IsRevisionsContainer" );
                dataObject.IsStandaloneProduct = reader.ReadBoolAttribute( "IsStandaloneProduct" );
                dataObject.InstanceMappingType = reader.ReadIntAttribute( "InstanceMappingType" );
            } ) )
                return dataObject;

            // Within the switch, continue starts the next loop iteration. The break after the
            // switch is reached only for an unrecognised name and leaves the loop.
            while ( true )
            {
                switch ( reader.GetName() )
                {
                    case "Key":
                        ReadKey( dataObject, reader );
                        continue;

                    case "Signatures":
                        ReadSignatures( dataObject, reader );
                        continue;

                    case "Parameters":
                        dataObject.Parameters = DataDeserializer.ReadParameters( reader );
                        continue;

                    case "Links":
                        dataObject.Links = DataDeserializer.ReadLinks( reader );
                        continue;

                    case "AnyReferenceLinks":
                        dataObject.AnyReferenceLinks = DataDeserializer.ReadAnyReferenceLinks( reader );
                        continue;

                    case "LinkedObjects":
                        ReadLinkedObjects( dataObject, reader );
                        continue;

                    case "InstanceObjectHierarchyLinksPath":
                        ReadInstanceObjectHierarchyLinksPath( dataObject, reader );
                        continue;
                }

                break;
            }

            // Any child with an unrecognised name is still unread when this end object is read.
            reader.ReadEndObject();

            return dataObject;
        }

        /// <summary>
        /// Key is assigned even when ReadStartObject reports no content; in that case only the
        /// values the callback set are used. The end object is read only when ReadStartObject
        /// returns true, as in the other readers here.
        /// </summary>
        private static void ReadKey( ReferenceDataObject dataObject, TextDataReader reader )
        {
            int id = 0;
            Guid guid = default;
            if ( reader.ReadStartObject( "Key", () =>
            {
                id = reader.ReadIntAttribute( "Id" );
                guid = reader.ReadGuidAttribute( "Guid" );
            } ) )
                reader.ReadEndObject();

            dataObject.Key = new GuidKey( id, guid );
        }

        /// <summary>
        /// When the array is absent, Signatures keeps whatever value it had before. When the array
        /// is present, a new list replaces it, even if the array is empty.
        /// </summary>
        private static void ReadSignatures( ReferenceDataObject dataObject, TextDataReader reader )
        {
            if ( !reader.ReadStartArray( "Signatures" ) )
                return;

            dataObject.Signatures = new List<Signature>();

            while ( reader.IsElement )
            {
                Signature signature = ReadSignature( reader );
                dataObject.Signatures.Add( signature );
            }

            reader.ReadEndArray();
        }

        /// <summary>
        /// The DigitalSignature and SignedParameters elements are read only when the Signature
        /// object has content. Otherwise the signature carries just the attribute values.
        /// </summary>
        private static Signature ReadSignature( TextDataReader reader )
        {
            Signature signature = new Signature();

            if ( reader.ReadStartObject( "Signature", () =>
            {
                signature.Key = reader.ReadIntAttribute( "Key" );
                signature.TypeId = reader.ReadIntAttribute( "TypeId" );
                signature.Date = reader.ReadDateTimeAttribute( "Date" );
                signature.UserId = reader.ReadIntAttribute( "UserId" );
                signature.State = reader.ReadAttribute( "State", SignatureState.Inactive );
                signature.WorkflowId = reader.ReadIntAttribute( "WorkflowId" );
                signature.Resolution = reader.ReadStringAttribute( "Resolution" );
                signature.Actual = reader.ReadBoolAttribute( "Actual" );
                signature.OnBehalfOf = reader.ReadIntAttribute( "OnBehalfOf" );
                signature.CredentialId = reader.ReadIntAttribute( "CredentialId" );
            } ) )
            {
                signature.DigitalSignature = reader.ReadBytesElement( "DigitalSignature" );
                signature.SignedParameters = reader.ReadStringElement( "SignedParameters" );

                reader.ReadEndObject();
            }

            return signature;
        }

        /// <summary>
        /// Each GroupObjects element adds a group to the list, including a group with no content or
        /// no Objects, so the list has one entry per element in the document. Nested objects are
        /// read by recursing into ReadDataObject, and that in turn can read further LinkedObjects,
        /// so nesting depth is set only by the document.
        /// </summary>
        private static void ReadLinkedObjects( ReferenceDataObject dataObject, TextDataReader reader )
        {
            if ( !reader.ReadStartArray( "LinkedObjects" ) )
                return;

            dataObject.LinkedObjects = new List<GroupObjects<ReferenceDataObject>>();

            while ( reader.IsElement )
            {
                int groupId = 0;

                bool hasValue = reader.ReadStartObject( "GroupObjects", () =>
                {
                    groupId = reader.ReadIntAttribute( "GroupId" );
                } );

                GroupObjects<ReferenceDataObject> group = new GroupObjects<ReferenceDataObject>( groupId );
                dataObject.LinkedObjects.Add( group );

                // An object that ReadStartObject reported as having no content leaves only its
                // GroupId in the group. No end object is read for it, which matches how the other
                // readers treat that case.
                if ( !hasValue )
                    continue;

                // With no Objects array the group object's end tag is read before moving on.
                if ( !reader.ReadStartArray( "Objects" ) )
                {
                    reader.ReadEndObject();
                    continue;
                }

                while ( reader.IsElement )
                {
                    ReferenceDataObject obj = ReadDataObject( reader );
                    group.Objects.Add( obj );
                }

                // The Objects array is closed first and then the enclosing GroupObjects object, in
                // reverse order of opening.
                reader.ReadEndArray();

                reader.ReadEndObject();
            }

            reader.ReadEndArray();
        }

        /// <summary>
        /// Reads one GuidKey element. ReadKeys uses it, and so does ReadExternalLinkedObjects for
        /// documents before schema version 16.
        /// </summary>
        private static GuidKey ReadKey( TextDataReader reader )
        {
            var key = new GuidKey();

            if ( reader.ReadStartObject( "GuidKey", () =>
            {
                key.Id = reader.ReadIntAttribute( "Id" );
                key.Guid = reader.ReadGuidAttribute( "Guid" );
            } ) )
                reader.ReadEndObject();

            return key;
        }

        /// <summary>
        /// Each array element is read by the generic Deserialize for ParameterGroup. An absent
        /// array gives an empty collection.
        /// </summary>
        private static ParameterGroupCollection ReadParameterGroups( TextDataReader reader )
        {
            ParameterGroupCollection result = new ParameterGroupCollection();

            if ( !reader.ReadStartArray( "ParameterGroups" ) )
                return result;

            while ( reader.IsElement )
            {
                ParameterGroup group = reader.Deserialize<ParameterGroup>();
                result.Add( group );
            }

            reader.ReadEndArray();

            return result;
        }

        /// <summary>
        /// Reads consecutive key elements until the reader is no longer on an element. The caller
        /// must already be inside the array and must read its end. estimatedCount only sets the
        /// list's initial capacity and does not limit how many keys are read.
        /// </summary>
        private static List<GuidKey> ReadKeys( TextDataReader reader, int estimatedCount )
        {
            List<GuidKey> result = new List<GuidKey>( estimatedCount );

            while ( reader.IsElement )
            {
                var key = ReadKey( reader );
                result.Add( key );
            }

            return result;
        }

        /// <summary>
        /// Чтение и регистрация элементов, на которые есть ссылки в параметрах импортируемой таблицы.
        /// </summary>
        private void ReadParameterGroupKeys( string name, TextDataReader reader, ImportContext context, bool throwIfNotFound )
        {
            // An absent array registers nothing. throwIfNotFound is passed straight to
            // RegisterExternalGroups.
            if ( !reader.ReadStartArray( name ) )
                return;

            List<GuidKey> keys = ReadKeys( reader, 10 );
            RegisterExternalGroups( keys, context, throwIfNotFound );

            reader.ReadEndArray();
        }

        /// <summary>
        /// Same pattern as ReadParameterGroupKeys, but the keys are registered as parameters with a
        /// larger starting capacity.
        /// </summary>
        private void ReadParameterInfoKeys( string name, TextDataReader reader, ImportContext context )
        {
            if ( !reader.ReadStartArray( name ) )
                return;

            List<GuidKey> keys = ReadKeys( reader, 100 );
            RegisterExternalParameters( keys, context );

            reader.ReadEndArray();
        }

        /// <summary>
        /// Same array pattern, with the keys registered as signatures.
        /// </summary>
        private void ReadSignatureKeys( string name, TextDataReader reader, ImportContext context )
        {
            if ( !reader.ReadStartArray( name ) )
                return;

            List<GuidKey> keys = ReadKeys( reader, 10 );
            RegisterExternalSignatures( keys, context );

            reader.ReadEndArray();
        }

        /// <summary>
        /// Same array pattern, with the keys registered as stages.
        /// </summary>
        private void ReadStageKeys( string name, TextDataReader reader, ImportContext context )
        {
            if ( !reader.ReadStartArray( name ) )
                return;

            List<GuidKey> keys = ReadKeys( reader, 10 );
            RegisterExternalStages( keys, context );

            reader.ReadEndArray();
        }

        /// <summary>
        /// Unlike the other key readers, this opens and closes no array. The caller must place the
        /// reader on the first class key and read the array's end afterwards.
        /// </summary>
        private void ReadClassKeys( TextDataReader reader, ImportContext context )
        {
            List<GuidKey> keys = ReadKeys( reader, 100 );
            RegisterExternalClasses( keys, context );
        }

        private void ReadElementsFromExternalLinkedNode( TextDataReader reader, ImportContext context, Guid ownerReferenceGuid )
        {
            // Does nothing when _currentSchemaVersion is below 20, so none of the three arrays is
            // read.
            if ( _currentSchemaVersion < 20 )
                return;

            // Each of the three arrays follows the same rule. A non-empty key list is registered
            // at once when the context has no ExternalData; otherwise it is appended to the
            // ExternalData entry of ownerReferenceGuid. Empty lists are skipped in both cases, but
            // their array end is still read.
            if ( reader.ReadStartArray( "ExternalLinkedGroups" ) )
            {
                List<GuidKey> groups = ReadKeys( reader, 10 );
                if ( groups.Count != 0 )
                {
                    // Groups found here are registered with throwIfNotFound set to false.
                    if ( context.ExternalData == null )
                        RegisterExternalGroups( groups, context, false );
                    else
                        context.ExternalData[ ownerReferenceGuid ].ParameterGroups.AddRange( groups );
                }

                reader.ReadEndArray();
            }

            if ( reader.ReadStartArray( "ExternalLinkedParameters" ) )
            {
                List<GuidKey> parameters = ReadKeys( reader, 100 );
                if ( parameters.Count != 0 )
                {
                    if ( context.ExternalData == null )
                        RegisterExternalParameters( parameters, context );
                    else
                        context.ExternalData[ ownerReferenceGuid ].Parameters.AddRange( parameters );
                }

                reader.ReadEndArray();
            }

            if ( reader.ReadStartArray( "ExternalLinkedClasses" ) )
            {
                List<GuidKey> classes = ReadKeys( reader, 100 );
                if ( classes.Count != 0 )
                {
                    if ( context.ExternalData == null )
                        RegisterExternalClasses( classes, context );
                    else
                        context.ExternalData[ ownerReferenceGuid ].Classes.AddRange( classes );
                }

                reader.ReadEndArray();
            }
        }

        /// <summary>
        /// Builds a map from the key an external object is looked up by to its key in the import
        /// file. For the Files group from schema version 16, the lookup key is the path; otherwise
        /// it is the GUID. RegisterExternalObjects later consumes this map.
        /// </summary>
        private Dictionary<object, GuidKey> ReadExternalLinkedObjects( TextDataReader reader, Guid externalReferenceGuid )
        {
            bool isFile = externalReferenceGuid == SystemParameterGroups.Files;
            var references = new Dictionary<object, GuidKey>();
            // необходимо вернуть список ссылок на экзмепляры внешних объектов, где ключом является идентификатор (или идентификатор + путь для файлов).

            while ( reader.IsElement )
            {
                object externalKey;
                GuidKey localKey;
                if ( _currentSchemaVersion >= 16 )
                {
                    // Файловые объекты могут иметь одинаковые GUID, поэтому в качестве ключей добавляем также путь.
                    var tempKey = new ExternalLinkedObject();

                    if ( reader.ReadStartObject( "LinkKey", () =>
                        {
                            tempKey.Id = reader.ReadIntAttribute( "Id" );
                            tempKey.Guid = reader.ReadGuidAttribute( "Guid" );
                            tempKey.Path = reader.ReadStringAttribute( "Path" );
                        } ) )
                        reader.ReadEndObject();

                    // Example: a file entry with Path "Docs/A.TXT" is stored under "docs/a.txt",
                    // and a file entry with a blank path falls back to its GUID. The GUID is boxed
                    // to object so that string and Guid keys share one dictionary; a string key
                    // never equals a Guid key. RegisterExternalObjects applies the same ToLower
                    // before its lookup, so the two sides agree.
                    externalKey = isFile && !string.IsNullOrWhiteSpace( tempKey.Path ) ? tempKey.Path.ToLower() : (object)tempKey.Guid;
                    localKey = new GuidKey( tempKey.Id, tempKey.Guid );
                }
                else
                {
                    var tempKey = ReadKey( reader );
                    externalKey = tempKey.Guid;
                    localKey = new GuidKey( tempKey.Id, tempKey.Guid );
                }

                // From schema version 18, every entry goes straight to Add, so a repeated key
                // makes Dictionary.Add throw ArgumentException. Below 18, a repeat with the same
                // key, Id and Guid is skipped. A repeat of the key with a different Id or Guid
                // still reaches Add and throws.
                if ( _currentSchemaVersion >= 18
                     || !( references.TryGetValue( externalKey, out GuidKey referenceKey )
                          && localKey.Id == referenceKey.Id
                          && localKey.Guid == referenceKey.Guid ) )
                    references.Add( externalKey, localKey );
            }

            return references;
        }

        /// <summary>
        /// The list is set to a new empty list before the array check. Unlike Signatures, it is
        /// therefore empty rather than left unchanged when the array is absent.
        /// </summary>
        private static void ReadInstanceObjectHierarchyLinksPath( ReferenceDataObject dataObject, TextDataReader reader )
        {
            dataObject.InstanceObjectHierarchyLinksPath = new List<Guid>();

            if ( !reader.ReadStartArray( "InstanceObjectHierarchyLinksPath" ) )
                return;

            while ( reader.IsElement )
            {
                // Each GUID may or may not be wrapped in a Guid object. The end object is read
                // only when ReadStartObject reports one.
                bool isObject = reader.ReadStartObject( "Guid" );
                Guid linkGuid = reader.ReadGuidValue();

                if ( isObject )
                    reader.ReadEndObject();

                dataObject.InstanceObjectHierarchyLinksPath.Add( linkGuid );
            }

            reader.ReadEndArray();
        }

        /// <summary>
        /// Регистрация элементов, на которые есть ссылки в параметрах импортируемой таблицы.
        /// </summary>
        /// <param name="externalLinkedObjects">
        /// Список значений ключей, соотв. существующим (импортируемым), с данными об используемых идентификаторах и GUID,содержащихся в импортируемом файле).
        /// При этом, для системной группы параметров "Файлы" в качестве ключа в словаре будет использоваться путь к файлу в нижнем регистре, а не GUID.
        /// </param>
        /// <param name="externalReferenceGuid">
        /// Идентификатор таблицы, на которую есть ссылка.
        /// </param>
        /// <param name="context">
        /// Контекст импорта.
        /// </param>
        private void RegisterExternalObjects( Dictionary<object, GuidKey> externalLinkedObjects, Guid externalReferenceGuid, ImportContext context )
        {
            // An empty map returns before any database access.
            if ( externalLinkedObjects.Count == 0 )
                return;

            bool isFile = externalReferenceGuid == SystemParameterGroups.Files;

            // The referenced table's GUID is mapped to its id in the target database through the
            // context. The group is loaded with the file flag, and when no group is found a
            // warning is logged and nothing is registered.
            int newReferenceId = context.FindNewObject( externalReferenceGuid );
            ParameterGroup group = ParameterGroupsGateway.GetParameterGroup( newReferenceId, isFile, true, false );
            if ( group == null )
            {
                Gateway.GatewayLogger.Warn( "RegisterExternalObjects: Parameter group with identifier {referenceId} not found.", newReferenceId );
                return;
            }

            // This gateway is used here only to add the standard filter terms to each query below.
            var groupGateway = new ReferenceGateway( this, group )
            {
                EncryptionSupported = EncryptionSupported
            };
            // The referenced table's id on the source side. Each registration below pairs it with
            // the new row ids.
            int oldReferenceId = context.FindOldObject( externalReferenceGuid );

            // Keys are queried in segments of ImportStepSize so that each query's list of values
            // stays bounded. For example, 2500 keys with a step of 1000 would give three queries
            // of 1000, 1000 and 500 keys.
            foreach ( IReadOnlyList<object> keyCriteria in externalLinkedObjects.Keys.SplitBySegments( ImportStepSize ) )
            {
                SelectQueryBuilder builder = SelectQueryBuilder.Create( group, Database );
                builder.QueryName = "RegisterExternalObjects:: Read external objects info";
                // Column order matters because the rows are read by position: 0 is Id, 1 is Guid
                // and, only for files from schema version 16, 2 is Path.
                builder.AddField( SystemFields.Id );
                builder.AddField( SystemFields.Guid );

                if ( isFile && _currentSchemaVersion >= 16 )
                    builder.AddField( group.Parameters.Find( SystemFileReferenceFields.Path ) );

                // The loaded states are those of a default DataLoadSettings plus Normal. Deleted
                // rows are not loaded, and AccessRightsMode.None is passed, so access rights do
                // not filter the rows.
                List<ReferenceDataObject.States> states = new DataLoadSettings().States;
                states.Add( ReferenceDataObject.States.Normal );
                groupGateway.AddAdditionalTerms( group, null, builder, builder.Where, group.SupportsDesktop, AccessRightsMode.None, DeletedLoadSettings.NotLoad, states );

                // For files, a segment can mix lower-cased paths and GUIDs from entries without a
                // path. An OR block lets a row match either list.
                if ( isFile && _currentSchemaVersion >= 16 )
                {
                    ParameterInfo pathField = group.Parameters.Find( SystemFileReferenceFields.Path );

                    var pathValues = new List<string>( keyCriteria.Count );
                    var guidValues = new List<Guid>();
                    foreach ( object rawKey in keyCriteria )
                    {
                        switch ( rawKey )
                        {
                            case string key:
                                pathValues.Add( key );
                                break;

                            case Guid key:
                                guidValues.Add( key );
                                break;
                        }
                    }

                    // A segment with no usable keys of either kind skips the query entirely.
                    if ( pathValues.Count == 0 && guidValues.Count == 0 )
                        continue;

                    TermBlock block = builder.Where.AddBlock( LogicalOperatorType.Or );
                    if ( pathValues.Count > 0 )
                        block.AddOneOfStrings( pathField, pathValues );

                    if ( guidValues.Count > 0 )
                        block.AddOneOfTerm( SystemFields.Guid, guidValues );
                }
                else
                {
                    // In this branch only Guid keys are used. Any other key type is dropped from
                    // the query.
                    List<Guid> guids = new List<Guid>( keyCriteria.Count );
                    foreach ( object rawKey in keyCriteria )
                    {
                        if ( rawKey is Guid key )
                            guids.Add( key );
                    }

                    if ( guids.Count == 0 )
                        continue;

                    builder.Where.AddOneOfTerm( SystemFields.Guid, guids );
                }

                using ( var dataReader = builder.ExecuteReader() )
                {
                    while ( dataReader.Read() )
                    {
                        int newId = dataReader.GetInt32( 0 );
                        object externalKey;

                        // Column 2 exists only when the path field was added above under the same
                        // condition. For files the path is the key when the dictionary holds it,
                        // otherwise the GUID is used.
                        string path = isFile && _currentSchemaVersion >= 16 ? dataReader.GetString( 2 ) : null;
                        if ( !string.IsNullOrWhiteSpace( path ) && externalLinkedObjects.ContainsKey( path.ToLower() ) )
                            externalKey = path.ToLower();
                        else
                            externalKey = dataReader.GetGuid( 1 );

                        // Registers the imported object under its file-side GuidKey, mapping it to
                        // the row's id in the target table.
                        context.RegisterCompleteImportedObject( externalLinkedObjects[ externalKey ], oldReferenceId, newId, ImportedObjectType.Object );
                    }
                }
            }
        }

        /// <summary>
        /// Копирование признака возможности подписания для классов, отмеченных для подписания.
        /// Используется для поддержки выгрузки и загрузки сразу всей структуры.
        /// </summary>
        private void ImportSigningParameters( ParameterGroupCollection sourceGroups )
        {
            // Only groups with SupportsSignature and non-empty SigningParametersData are written.
            // The group's own Key.Id is used, and 0 is passed as the class id, whereas the
            // per-class overload passes the class's new id.
            List<ParameterGroup> signableGroups = sourceGroups.Where( group => group.SupportsSignature ).ToList();

            if ( signableGroups.IsNullOrEmpty() )
                return;

            SignatureGateway signatureGateway = new SignatureGateway( this );
            foreach ( ParameterGroup signableGroup in signableGroups )
            {
                if ( string.IsNullOrEmpty( signableGroup.SigningParametersData ) )
                    continue;

                signatureGateway.SetSigningParametersData( signableGroup.Key.Id, 0, signableGroup.SigningParametersData );
            }
        }

        /// <summary>
        /// Копирование признака возможности подписания для классов, отмеченных для подписания.
        /// </summary>
        private void ImportSigningParameters( int groupId, List<ClassObject> classes, ImportContext context )
        {
            // Because of the null-conditional, a group that is not found yields null rather than
            // false, so processing continues. Only a group that explicitly does not support
            // signatures returns early.
            if ( ParameterGroupsGateway.GetParameterGroup( groupId, true )?.SupportsSignature == false )
                return;

            SignatureGateway signatureGateway = new SignatureGateway( this );
            foreach ( ClassObject classObject in classes )
            {
                // The class GUID from the file is translated to the GUID it received in the target
                // database. The group's classes are then loaded again for every class in the loop,
                // and classes not found or without signing data are skipped.
                Guid classGuid = context.FindNewGuid( classObject.Key.Guid );
                ClassObject newClass = ClassesGateway.GetReferenceClasses( groupId, true, false ).Classes.FirstOrDefault( cl => cl.Key.Guid == classGuid );
                if ( newClass == null || string.IsNullOrEmpty( classObject.SigningParametersData ) )
                    continue;

                signatureGateway.SetSigningParametersData( groupId, newClass.Key.Id, classObject.SigningParametersData );
            }
        }

        /// <summary>
        /// Сопоставление идентификаторов пользователей импортируемых и существующих фильтров доступа и их сохранение в БД.
        /// </summary>
        /// <param name="reader">Считыватель XML-файла.</param>
        /// <param name="accessGateway">Шлюз доступа.</param>
        /// <param name="userMap">Словарь пользователей.</param>
        /// <param name="referenceId">Идентификатор таблицы, записи в которой получили фильтры доступа.</param>
        private static void ReadAccessFilters( TextDataReader reader, AccessGateway accessGateway, ChangeContext userMap, int referenceId )
        {
            // When the AccessFilters element is absent, the method returns without reading
            // anything. Otherwise every filter is deserialized before the end element is read.
            if ( !reader.ReadStartElement( "AccessFilters" ) )
                return;

            List<AccessFilter> accessFilters = new List<AccessFilter>();
            while ( reader.IsElement )
            {
                var accessFilter = reader.Deserialize<AccessFilter>();
                accessFilters.Add( accessFilter );
            }

            reader.ReadEndElement();

            if ( accessFilters.Count == 0 )
                return;

            // Each filter's user id is remapped through userMap, and filters whose user has no
            // mapping are dropped. Example: filters for users 5 and 9 with only 5 mapped to 12
            // save a single filter with UserId 12 and the same FilterXml. Nothing is saved when no
            // filter survives.
            List<AccessFilter> realAccessFilters = new List<AccessFilter>();
            foreach ( AccessFilter realAccessFilter in accessFilters )
            {
                int? newUserId = userMap.GetNewId( realAccessFilter.UserId );
                
                if ( newUserId == null )
                    continue;

                realAccessFilters.Add( new AccessFilter
                {
                    UserId = newUserId.Value,
                    FilterXml = realAccessFilter.FilterXml
                } );
            }

            if ( realAccessFilters.Count == 0 )
                return;

            accessGateway.SaveAccessFilters( referenceId, realAccessFilters );
        }
    }
}
