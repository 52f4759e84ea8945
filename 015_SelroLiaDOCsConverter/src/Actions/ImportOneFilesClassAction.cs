/*
 * Builds one ClassObject from the given parameters and imports it into a destination parameter
 * group. SetClassParameters must run before Import, or Import fails on a null _classObject. Import
 * finds the group by id or by guid under an administrator session on the destination database. It
 * then gives the class the group's negated id, passes the class through ImportGateway, and reads
 * the group's classes back from the database so the caller sees the stored result.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.Converter.Actions
{
    /// <summary>
    /// Makes one class of the destination files group (a class for a file extension no class
    /// has yet) through the import gateway, and gives back the group's classes with it.
    /// </summary>
    class ImportOneFilesClassAction
    {
        /// <summary>
        /// Zero means the group is looked up by _destinationGroupGuid; otherwise the absolute value
        /// of this number is used as the group id.
        /// </summary>
        private readonly int _groupId;
        private readonly ImportContext _context;
        private readonly Guid _destinationGroupGuid;
        private ClassObject _classObject;

        public ImportOneFilesClassAction(DatabaseGateway sourceDatabase, int groupId, Guid sourceGroupGuid, string caption, ImportContext context, bool objectAccess, Guid destinationGroupGuid)
        {
            _groupId = groupId;
            _context = context;
            _destinationGroupGuid = destinationGroupGuid;
        }

        public void SetClassParameters(Guid guid, int id, string name, string description, bool canCreateInRoot, string fileExtension, string comment,
            int baseClassId, int defaultStageId, bool isAbstract, bool useBaseClassIcon, int schemeId, bool isSealed)
        {
            // Each call replaces the previous class object, so only the last parameters set are
            // imported.
            _classObject = new ClassObject();
            _classObject.Key.Id = id;
            _classObject.Key.Guid = guid;
            _classObject.Name = name;
            _classObject.Description = description;
            _classObject.CanCreateInRoot = canCreateInRoot;
            // A null or empty extension leaves the class without one.
            if (!string.IsNullOrEmpty(fileExtension))
                _classObject.SetFileExtension(fileExtension);
            _classObject.BaseClassId = baseClassId;
            _classObject.DefaultStageId = defaultStageId;
            _classObject.Abstract = isAbstract;
            _classObject.UseBaseClassIcon = useBaseClassIcon;
            _classObject.SchemeId = schemeId;
            _classObject.Sealed = isSealed;
        }

        public ReferenceClassesInfo Import(DatabaseSession destinationDatabaseSession)
        {
            // The session is disposed when Import returns, so it serves both the import and the
            // read-back.
            using (var session = ClientSessionData.CreateAdministratorSession(destinationDatabaseSession.Database))
            {
                var groupsGateway = new ParameterGroupsGateway(destinationDatabaseSession.Database, session);
                // Example: a _groupId of -12 looks up group 12, and 0 falls back to the guid.
                var group = _groupId != 0
                    ? groupsGateway.GetParameterGroup(Math.Abs(_groupId), false)
                    : groupsGateway.GetParameterGroup(_destinationGroupGuid, false);
                // The class's GroupId is always negative: group id 12 gives -12, whatever the sign
                // of the lookup value.
                _classObject.GroupId = -Math.Abs(group.Key.Id);
                var classes = new ReferenceClassesInfo();
                classes.Classes.Add(_classObject);
                new ImportGateway(groupsGateway).ImportClasses(group.Key, classes, _context);
                // The returned list comes from a fresh query of the group's classes, not from the
                // object built above.
                return new ClassesGateway(destinationDatabaseSession.Database, session).GetReferenceClasses(group.Key.Id, true, false);
            }
        }
    }
}
