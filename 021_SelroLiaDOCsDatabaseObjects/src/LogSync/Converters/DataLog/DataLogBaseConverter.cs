/*
 * Builds ReferenceDataObject contents from log XML by turning the GUIDs in the log into database
 * integer ids, using DatabaseObjectsReader, RecordsIdReader and the parameter and class caches.
 * Subclasses share the database gateway and session passed to the constructor, and the same
 * gateway goes to a LogLinkConverter that handles link data. Parameter values become Parameter
 * objects that are added to the target one at a time. The linked-object fields come from one of
 * two references, and the nomenclature reference is checked first.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.LogSync.Converters.DataLog.Object;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;
using SelroLia.DOCs.DatabaseObjects.LogSync.Readers;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.Converters.DataLog
{
    internal abstract class DataLogBaseConverter
    {
        protected readonly DatabaseGateway _database;
        protected readonly ClientSessionData _session;
        protected readonly LogLinkConverter _linksConverter;

        protected DataLogBaseConverter(DatabaseGateway database, ClientSessionData session)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
            _session = session ?? throw new ArgumentNullException(nameof(session));
            
            // Built once per instance over the same gateway, so link lookups read the same
            // database as every other lookup in this class.
            _linksConverter = new LogLinkConverter(_database);
        }
      
        protected ParameterGroup GetParameterGroup(Guid parameterGroupGuid) => DatabaseObjectsReader.GetParameterGroup(parameterGroupGuid, _database);
        
        protected static int GetClassId(Guid objectClassGuid) => DatabaseObjectsReader.GetClassId(objectClassGuid);
        
        protected SignatureType GetSignatureType(Guid signatureTypeGuid) => DatabaseObjectsReader.GetSignatureType(signatureTypeGuid, _database);

        protected int GetObjectIdActualOrLast(int groupId, Guid objectGuid) =>
            DatabaseObjectsReader.GetObjectIdActualOrLast(groupId, objectGuid, _database);

        /// <summary>
        /// Adds to the existing Parameters collection without clearing it, in the order of the
        /// input. If a GUID is unknown, ConvertParameterData throws partway through and the
        /// parameters converted before it stay added.
        /// </summary>
        protected static void ConvertParametersData(IReadOnlyCollection<LogParameterValueXML> parameters, ReferenceDataObject referenceData)
        {
            foreach (var parameterXml in parameters)
            {
                var parameter = ConvertParameterData(parameterXml);

                referenceData.Parameters.Add(parameter);
            }
        }
        
        protected void ConvertLinksData(List<LogLinkXML>? logLinks, ReferenceDataObject referenceData) => 
            _linksConverter.ConvertLinksData(logLinks, referenceData);

        protected static Parameter ConvertParameterData(LogParameterValueXML logParameterValueXml)
        {
            // A GUID missing from the cache throws instead of being skipped, so one unknown
            // parameter fails the whole conversion; the message includes that GUID.
            var parameterInfo = ParameterInfoCache.Find(logParameterValueXml.Guid);
            if (parameterInfo is null)
                throw new InvalidOperationException($"Не найден параметр с Guid='{logParameterValueXml.Guid}'");
                
            var parameter = new Parameter()
            {
                ParameterId = parameterInfo.Key.Id,
                DataValue = LogParameterValueXMLToDynamicData.ConvertToDynamicData(logParameterValueXml, parameterInfo),
            };
            
            return parameter;
        }

        /// <summary>
        /// An empty GUID returns 0 and makes no database query. Any other GUID is looked up among
        /// the records of the Users system parameter group.
        /// </summary>
        protected int GetUserId(Guid userGuid)
        {
            if (userGuid == Guid.Empty)
                return 0;
            
            var parameterGroups = DatabaseObjectsReader.GetParameterGroup(SystemParameterGroups.Users, _database);
            return RecordsIdReader.GetObjectIdByGuid(_database, parameterGroups, false, userGuid);
        }

        /// <summary>
        /// When the nomenclature GUID is non-empty, only it is used and linkedObject is ignored
        /// even if it is set. When both GUIDs are empty, referenceData is not changed.
        /// </summary>
        protected void ConvertNomenclatureHierarchy(ReferenceObjectElement nomenclatureLinkedObject,
            ReferenceObjectElement linkedObject, ObjectClassElement linkedObjectClass, ReferenceDataObject referenceData)
        {
            if (nomenclatureLinkedObject.Guid != Guid.Empty)
            {
                ConvertNomenclatureLinkedObject(nomenclatureLinkedObject, referenceData);
                return;
            }

            if (linkedObject.Guid != Guid.Empty)
            {
                ConvertLinkedObject(linkedObject, linkedObjectClass, referenceData);
            }
        }

        private void ConvertNomenclatureLinkedObject(ReferenceObjectElement nomenclatureLinkedObject, ReferenceDataObject referenceData)
        {
            var linkedObjectId = DatabaseObjectsReader.GetObjectIdActualOrLast(
                SystemParameterGroups.Nomenclature, nomenclatureLinkedObject.Guid, _database);

            referenceData.LinkedObjectId = linkedObjectId;
            // The class id is set to 0 for nomenclature links because the group is the fixed
            // Nomenclature system group and does not come from an object class.
            referenceData.LinkedObjectClassId = 0;
        }
        
        private void ConvertLinkedObject(ReferenceObjectElement linkedObject, ObjectClassElement linkedObjectClass, ReferenceDataObject referenceData)
        {
            // The class is found by GUID through ClassesCache. Its GroupId chooses the group in
            // which the object's GUID is looked up, and its Key.Id is stored as
            // LinkedObjectClassId.
            var linkedObjectClassObject = ClassesCache.GetOrAdd(linkedObjectClass.Guid);
            var linkedObjectId = DatabaseObjectsReader.GetObjectIdActualOrLast(
                linkedObjectClassObject.GroupId, linkedObject.Guid, _database);

            referenceData.LinkedObjectId = linkedObjectId;
            referenceData.LinkedObjectClassId = linkedObjectClassObject.Key.Id;
        }
    }
}
