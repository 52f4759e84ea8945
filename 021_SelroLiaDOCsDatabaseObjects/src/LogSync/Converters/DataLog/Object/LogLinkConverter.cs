/*
 * Replays logged link changes onto a ReferenceDataObject. For each linked object in each logged
 * link, the link GUID is resolved to a parameter group id, and the child reference and child GUIDs
 * are resolved to an object id. The pair is then filed into Links for CREATE_LINK or into
 * DeletedLinks for DELETE_LINK, grouped by group id. Each list is created only when first needed,
 * so it stays as it was when no entry of that kind occurs.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.LogSync.Readers;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.Converters.DataLog.Object
{
    internal sealed class LogLinkConverter
    {
        private readonly DatabaseGateway _database;

        public LogLinkConverter(DatabaseGateway database)
        {
            _database = database;
        }

        public void ConvertLinksData(List<LogLinkXML> logLinks, ReferenceDataObject referenceData)
        {
            // An empty list returns before referenceData is touched, leaving both link lists
            // unchanged.
            if (logLinks.Count == 0)
                return;

            foreach (var linkParameter in logLinks)
            {
                foreach (var linkedObject in linkParameter.LinkedObjects)
                {
                    // Both database lookups run before the action is checked, so an unrecognised
                    // action is only detected after they are done.
                    var (groupId, objectId) = GetLinkedOjectInfo(linkParameter, linkedObject);

                    switch (linkedObject.Action)
                    {
                        case "CREATE_LINK":
                            if (referenceData.Links == null)
                                referenceData.Links = new List<GroupObjects<int>>();

                            AddLinkToGroupObjects(groupId, objectId, referenceData.Links);
                            break;
                        case "DELETE_LINK":
                            if (referenceData.DeletedLinks == null)
                                referenceData.DeletedLinks = new List<GroupObjects<int>>();

                            AddLinkToGroupObjects(groupId, objectId, referenceData.DeletedLinks);
                            break;
                        default:
                            // Any other action aborts the whole conversion, but links already
                            // added to referenceData by earlier entries stay there.
                            throw new NotSupportedException(linkedObject.Action);
                    }
                }
            }
        }

        private (int, int) GetLinkedOjectInfo(LogLinkXML linkParameter, LogLinkedObjectXML linkedObject)
        {
            var parameterGroup = DatabaseObjectsReader.GetParameterGroup(linkParameter.Guid, _database);
            var groupId = ((PrimaryKey)parameterGroup.Key).Id;
            var objectId = DatabaseObjectsReader.GetObjectIdActualOrLast(linkedObject.ChildReferenceGuid, linkedObject.ChildGuid, _database);

            return (groupId, objectId);
        }

        private static void AddLinkToGroupObjects(int groupId, int objectId, List<GroupObjects<int>> groupObjectsCollection)
        {
            // Objects of one group share a single entry: adding (5, 10) and then (5, 11) gives one
            // group 5 holding 10 and 11. The object id is added without checking whether it is
            // already present.
            var groupObjects = groupObjectsCollection.Find(x => x.GroupId == groupId);
            if (groupObjects == null)
            {
                groupObjects = new GroupObjects<int>(groupId);
                groupObjectsCollection.Add(groupObjects);
            }

            groupObjects.Objects.Add(objectId);
        }
    }
}
