/*
 * Copies posts, roles and users from a legacy source database into a destination reference group,
 * then links them into a hierarchy. Run loads the group mapping and the destination's existing
 * objects. RunImportUsers then reads three source queries: it builds new objects, or registers a
 * source row against the destination object it matches. After the new objects are imported and the
 * objects reloaded, RegisterUsersHierarchy turns source relations into hierarchy links.
 * existingGuids and HierarchyList are filled during RunImportUsers and read during hierarchy
 * registration, so RunImportUsers must run first.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Converter.Legacy;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.Converter.Actions
{
    /// <summary>
    /// One instance serves one run. Both fields keep growing across the calls Run makes, and
    /// nothing here clears them.
    /// </summary>
    class ImportUsersAction : ImportRefrenceObjectsAction
    {
        /// <summary>
        /// Maps a source rowguid to the guid of the destination object it was matched with, so a
        /// later lookup by source guid can still find that object. Only the first mapping for a
        /// given source guid is kept.
        /// </summary>
        Dictionary<Guid, Guid> existingGuids = new Dictionary<Guid, Guid>();
        /// <summary>
        /// Each post and role that is created as a new object adds a child/root guid pair here.
        /// Guids are stored instead of ids because the final ids are only known after the import
        /// and reload. RegisterHierarchyProfiles reads this list.
        /// </summary>
        List<GuidLinkInfo> HierarchyList;

        public ImportUsersAction(DatabaseGateway SourceDatabase, int SourceRefrence, Guid SourceGroupGuid, string Caption, SelroLia.DOCs.DatabaseObjects.Import.ImportContext context, bool objectAccess, Guid destinationGroupGuid)
            : base(SourceDatabase, SourceRefrence, SourceGroupGuid, Caption, context, objectAccess, destinationGroupGuid, 0)
        {
            HierarchyList = new List<GuidLinkInfo>();
        }
        /// <summary>
        /// Checking first means a repeated source guid is ignored and keeps its earlier target.
        /// Dictionary.Add would throw on a key that is already present.
        /// </summary>
        private void AddExistingGuid(Guid oldGuid, Guid newGuid)
        {
            if (!existingGuids.ContainsKey(oldGuid))
            {
                existingGuids.Add(oldGuid, newGuid);
            }
        }
        /// <summary>
        /// Guid.Empty means "no mapping". The GetObjectIDByGUID override checks for that value.
        /// </summary>
        private Guid FindGuid(Guid oldGuid)
        {
            Guid newGuid;
            if (existingGuids.TryGetValue(oldGuid, out newGuid))
            {
                return newGuid;
            }
            return Guid.Empty;
        }
        /// <summary>
        /// Appends every new object to importedDataObjects. _dataObjects is the destination's
        /// current content, and it is searched by guid to find rows that already exist. Posts and
        /// roles get made-up ids drawn from one shared counter, while users keep their source
        /// UserID. Each of the three passes opens its own source session and reader.
        /// </summary>
        private void RunImportUsers(DatabaseSession DestinationDatabaseSession, ReferenceGateway referenceGateway, ParameterGroupCollection groups, ParameterGroupsGateway groupsGateway, List<ReferenceDataObject> importedDataObjects, List<ReferenceDataObject> _dataObjects)
        {
            #region импортируем должности
            // The master group id is negated in the same way as the class and parameter ids.
            // Posts, roles and users all end up in this one group.
            int PostGroupId = -groups.GetMasterGroup().Id;

            const String PostRoleClassGuid = "ea7c8581-c329-48bc-9e54-9becdccc5ae7";
            Guid secondParameterGuid = new Guid("7ac986dd-cbb4-4c0b-819e-7bdaa756c6a8");

            // This id is used without negation. Every object built below, roots included, gets it
            // as a parameter with a null value.
            int secondParameterId = GetParameter(groups, secondParameterGuid).Key.Id;

            const String PostQueryString = @"Select TypeID,isnull(name,''),IsNull(Comment,''),rowguid from [5F0F8D7C7D0D44C4BC0FC3F7D9F80776] 
Where TypeID in (Select Post From UserStructAdditional)";
            // The counter starts one above the legacy group's largest old id and is shared by both
            // post and role passes. For example, if GetMaxOldID returns 40, the post root gets 41
            // and the posts get 42, 43 and so on. The role root then takes the next free number
            // after the last post.
            int maxOldId = GetMaxOldID(_legacyGroup.OldGuid) + 1;

            // The reader is closed in the finally block while the session is still open, before
            // the using block disposes the session.
            using (new DatabaseSession(_sourceDatabase))
            {
                DbDataReader Reader = null;
                try
                {
                    Reader = _sourceDatabase.ExecuteReader(PostQueryString, -1, "");
                    // If the query returns no rows, no root object is built and no posts are
                    // added.
                    if (Reader.HasRows)
                    {
                        // The root has a fixed guid. It is added whenever rows exist, without the
                        // guid lookup that the individual posts go through.
                        ReferenceDataObject rootPostObject = new ReferenceDataObject(maxOldId++, new Guid("A3D6F68B-2C7A-494C-A2E9-5D73486A60F2"));
                        // GetParameterID returns zero when the parameter is not found, and
                        // negating zero still gives zero. The checks below therefore skip
                        // parameters that are missing from the group.
                        int fullNameParameterID = -GetParameterID(groups, _legacyGroup, SystemObjects.UserFullName);
                        int PostNameParameter = -GetParameterID(groups, _legacyGroup, new Guid("C96C2BBF-8563-47C0-8842-A1E2CC42092A"));
                        if (fullNameParameterID != 0)
                        {
                            Parameter<string> TmpCheckParam = new Parameter<string>(fullNameParameterID, Properties.Resources.ImportedPosts);
                            rootPostObject.Parameters.Add(TmpCheckParam);
                        }
                        // Every post copies this negated class id from its root.
                        rootPostObject.ClassId = -GetClassID(groups, groupsGateway, new Guid(PostRoleClassGuid), SystemParameterGroups.Users);
                        rootPostObject.GroupId = PostGroupId;
                        rootPostObject.Parameters.Add(new Parameter(secondParameterId, null));

                        importedDataObjects.Add(rootPostObject);
                        // Column 1 is the name and column 2 the comment. The query's isnull turns
                        // NULL into an empty string, so GetString never sees DBNull in these
                        // columns. Column 3 is the source rowguid.
                        while (Reader.Read())
                        {
                            // The id is taken from the counter before the existence check, so a
                            // post that matches an existing object still uses up a number.
                            int PostId = maxOldId++;
                            string PostNameValue = Reader.GetString(1);
                            string PostFullNameValue = Reader.GetString(2);
                            Guid OldGuid = Reader.GetGuid(3);
                            // This is the override below: it first searches _dataObjects directly
                            // and then tries existingGuids.
                            GuidKey serverKey = GetObjectIDByGUID(_dataObjects, OldGuid);
                            if (serverKey.Id == 0)
                            {
                                ReferenceDataObject refDataObject = new ReferenceDataObject(PostId, OldGuid);
                                refDataObject.ClassId = rootPostObject.ClassId;
                                if (fullNameParameterID != 0)
                                {
                                    refDataObject.Parameters.Add(new Parameter<string>(fullNameParameterID, PostNameValue));
                                }
                                if (PostNameParameter != 0)
                                {
                                    refDataObject.Parameters.Add(new Parameter<string>(PostNameParameter, PostFullNameValue));
                                }
                                HierarchyLinkData linkData = new HierarchyLinkData();
                                linkData.ObjectId = refDataObject.Key.Id;
                                linkData.ObjectId = refDataObject.ParentId;
                                // The pair records the post's source guid and the root's fixed
                                // guid. It is resolved to destination ids only once the objects
                                // have been imported.
                                HierarchyList.Add(new GuidLinkInfo(refDataObject.Key.Guid, rootPostObject.Key.Guid, linkData));
                                // The parent is the root's made-up id from the counter. The root
                                // was added to importedDataObjects before any post.
                                refDataObject.ParentId = rootPostObject.Key.Id;
                                refDataObject.GroupId = PostGroupId;
                                refDataObject.Parameters.Add(new Parameter(secondParameterId, null));
                                importedDataObjects.Add(refDataObject);
                            }
                            else
                            {
                                // FindNewObject returns 0 when the made-up id has not been
                                // registered yet. Registration then happens only once, even when
                                // the same row is seen again in a later run.
                                if (_context.FindNewObject(PostId, -groups.Find(_legacyGroup.NewGuid).Id, ImportedObjectType.Object) == 0)
                                {
                                    _context.RegisterCompleteImportedObject(new GuidKey(PostId, OldGuid), -groups.Find(_legacyGroup.NewGuid).Id, serverKey.Id, ImportedObjectType.Object);
                                }
                                // Records the mapping so that hierarchy lookups by this source
                                // guid find the existing destination object.
                                AddExistingGuid(OldGuid, serverKey.Guid);
                            }
                        }
                    }
                }
                finally
                {
                    if (Reader != null)
                    {
                        Reader.Close();
                    }
                }
            }
            #endregion
            #region импортируем роли
            // Roles go into the same master group as the posts.
            int ProfileGroupId = -groups.GetMasterGroup().Id;
            const String ProfilesRoleClassGuid = "8c34b00d-d26b-4f7d-88ab-4e4a07595669";
            const String ProfileQueryString = @"Select [UserProfilesID],isnull([ProfileName],''),isnull([Comment],''),[rowguid] 
FROM [UserProfiles] Where UserProfilesID in (Select Profile From UserStructAdditional)";
            using (new DatabaseSession(_sourceDatabase))
            {
                DbDataReader Reader = null;
                try
                {
                    Reader = _sourceDatabase.ExecuteReader(ProfileQueryString, -1, "");
                    if (Reader.HasRows)
                    {
                        // The role root's id comes from the same counter, after the last post id.
                        ReferenceDataObject rootRoleObject = new ReferenceDataObject(maxOldId++, new Guid("877C90BE-51CE-4FFD-92DB-926A166E3A23"));
                        int fullNameParameterID = -GetParameterID(groups, _legacyGroup, SystemObjects.UserFullName);
                        int ProfileNameParameter = -GetParameterID(groups, _legacyGroup, new Guid("C96C2BBF-8563-47C0-8842-A1E2CC42092A"));
                        if (fullNameParameterID != 0)
                        {
                            Parameter TmpCheckParam = new Parameter<string>(fullNameParameterID, Properties.Resources.ImportedRoles);
                            rootRoleObject.Parameters.Add(TmpCheckParam);
                        }
                        // Every role copies this negated class id from its root.
                        rootRoleObject.ClassId = -GetClassID(groups, groupsGateway, new Guid(ProfilesRoleClassGuid), SystemParameterGroups.Users);
                        rootRoleObject.GroupId = ProfileGroupId;
                        rootRoleObject.Parameters.Add(new Parameter(secondParameterId, null));

                        importedDataObjects.Add(rootRoleObject);
                        while (Reader.Read())
                        {
                            // As with posts, a number is used up even when the role matches an
                            // existing object.
                            int ProfileId = maxOldId++;
                            string ProfileNameValue = Reader.GetString(1);
                            string ProfileFullNameValue = Reader.GetString(2);
                            Guid OldGuid = Reader.GetGuid(3);
                            GuidKey serverKey = GetObjectIDByGUID(_dataObjects, OldGuid);
                            if (serverKey.Id == 0)
                            {
                                ReferenceDataObject refDataObject = new ReferenceDataObject(ProfileId, OldGuid);
                                refDataObject.ClassId = rootRoleObject.ClassId;
                                if (fullNameParameterID != 0)
                                {
                                    refDataObject.Parameters.Add(new Parameter<string>(fullNameParameterID, ProfileNameValue));
                                }
                                if (ProfileNameParameter != 0)
                                {
                                    refDataObject.Parameters.Add(new Parameter<string>(ProfileNameParameter, ProfileFullNameValue));
                                }
                                // Points the role at the role root's made-up id. The link recorded
                                // below uses guids for the same pair.
                                refDataObject.ParentId = rootRoleObject.Key.Id;
                                HierarchyLinkData linkData = new HierarchyLinkData();
                                linkData.ObjectId = refDataObject.Key.Id;
                                linkData.ObjectId = refDataObject.ParentId;
                                HierarchyList.Add(new GuidLinkInfo(refDataObject.Key.Guid, rootRoleObject.Key.Guid, linkData));
                                refDataObject.GroupId = ProfileGroupId;
                                refDataObject.Parameters.Add(new Parameter(secondParameterId, null));
                                importedDataObjects.Add(refDataObject);
                            }
                            else
                            {
                                // Registers the existing role only once, using the same
                                // FindNewObject check as for posts.
                                if (_context.FindNewObject(ProfileId, -groups.Find(_legacyGroup.NewGuid).Id, ImportedObjectType.Object) == 0)
                                {
                                    _context.RegisterCompleteImportedObject(new GuidKey(ProfileId, OldGuid), -groups.Find(_legacyGroup.NewGuid).Id, serverKey.Id, ImportedObjectType.Object);
                                }
                                AddExistingGuid(OldGuid, serverKey.Guid);
                            }
                        }
                    }
                }
                finally
                {
                    if (Reader != null)
                    {
                        Reader.Close();
                    }
                }
            }
            #endregion
            #region импорт пользователей
            // These class ids are kept positive here and negated only when one is assigned to a
            // user.
            int evreTroClassID = GetClassID(groups, groupsGateway, new Guid("0bc8a939-2914-4e79-9621-3e03c39b9c31"), SystemParameterGroups.Users);
            int technicalUserClassID = GetClassID(groups, groupsGateway, new Guid("41ca5dde-4b17-4144-b12f-447eacefd7e8"), SystemParameterGroups.Users);
            int userClassID = GetClassID(groups, groupsGateway, new Guid("0cd9d71d-e1e3-490a-87d4-526bad216b21"), SystemParameterGroups.Users);
            int DomainUserClassID = GetClassID(groups, groupsGateway, new Guid("8C34B00D-D26B-4F7D-88AB-4E4A07595669"), SystemParameterGroups.Users);
            int DboUserClassID = GetClassID(groups, groupsGateway, new Guid("43BCAFC5-9F4F-48EF-ACB2-2C0177AD1A7C"), SystemParameterGroups.Users);
            // The left outer join keeps users that have no UserStructAdditional row, and isnull
            // supplies empty strings or zeros for them. The IS_DBO column (index 21) is 0 when
            // UserStatus is 2; otherwise it is the result of dbo.IS_DBO for the user name.
            const String UsercQueryString = @"SELECT UserStruct.UserID, UserStruct.rowguid, isnull(UserStruct.UserName,'') UserName, 
isnull(UserStruct.UserFullName,'') UserFullName, isnull(UserStruct.UserDescription,'') UserDescription, isnull(UserStruct.IsSleep,0), 
isnull(UserStruct.UserStatus,0) UserStatus, isnull(UserStruct.DomainName,'') DomainName, isnull(UserStructAdditional.Email,'') Email, 
isnull(UserStructAdditional.Phone1,'') Phone1, isnull(UserStructAdditional.Phone2,'') Phone2, isnull(UserStructAdditional.FaxNum,'') FaxNum, 
isnull(UserStructAdditional.Photo,'') Photo, isnull(UserStructAdditional.OrgAddress,'') OrgAddress, isnull(UserStructAdditional.Subdivision,'') Subdivision, isnull(UserStructAdditional.WebSait,'') WebSait, 
isnull(UserStructAdditional.JobState,0) JobState, isnull(UserStructAdditional.ServicePhone,'') ServicePhone, isnull(UserStructAdditional.sex,'') sex, 
isnull(UserStructAdditional.profile,0) profile, isnull(UserStructAdditional.Post,0) Post, case UserStatus when 2 then 0 else dbo.IS_DBO(UserStruct.UserName) end IS_DBO 
FROM UserStruct left OUTER JOIN UserStructAdditional ON UserStruct.UserID = UserStructAdditional.UserID";
            using (new DatabaseSession(_sourceDatabase))
            {
                DbDataReader Reader = null;
                try
                {
                    Reader = _sourceDatabase.ExecuteReader(UsercQueryString, -1, "");
                    if (Reader.HasRows)
                    {
                        int LoginParameter = -GetParameterID(groups, _legacyGroup, SystemObjects.UserFullName);
                        // Old and new guid are the same value. This legacy group is used only to
                        // look up the system parameters below.
                        LegacyGroups.LegacyGroup _legacyGroupPost = new LegacyGroups.LegacyGroup(new Guid("1A78CC76-8DD0-4263-98E7-D6525813E89C"), new Guid("1A78CC76-8DD0-4263-98E7-D6525813E89C"), SystemParameterGroups.Users, 0, SourceImport.auto);
                        int UserNameParameter = -GetParameterID(groups, _legacyGroup, new Guid("C96C2BBF-8563-47C0-8842-A1E2CC42092A"));
                        // Системные параметры
                        int SourceLogin = -GetParameterID(groups, _legacyGroupPost, SystemObjects.LoginField);
                        int SourcePassword = -GetParameterID(groups, _legacyGroupPost, new Guid("E17261A6-3082-4D2A-8FDE-4AEE7156EE80"));
                        int SourceEmail = -GetParameterID(groups, _legacyGroupPost, new Guid("21BAB9DE-CFBF-4870-BB9E-D0855D0A5C4A"));
                        int SourceDescription = -GetParameterID(groups, _legacyGroupPost, new Guid("65F7E888-F2FA-471E-98EA-125802CA7D25"));
                        int SourcePhone1 = -GetParameterID(groups, _legacyGroupPost, new Guid("1DA394A2-3FC4-4E3A-943D-DC9E1457AFD7"));
                        int SourcePhoto = -GetParameterID(groups, _legacyGroupPost, new Guid("C3813063-EDE2-45B8-925C-7B09E7D83687"));
                        int SourceOrgAddress = -GetParameterID(groups, _legacyGroupPost, new Guid("3686CD58-D837-4707-ABD2-8EC7F9410E75"));
                        int SourceFullName = -GetParameterID(groups, _legacyGroupPost, new Guid("76A97C36-F2D6-49AD-ABB0-F5FDC91C071B"));
                        GetParameterID(groups, _legacyGroupPost, new Guid("0F3B4B68-72D6-4376-8258-F41A512CAC73"));
                        GetParameterID(groups, _legacyGroupPost, new Guid("6D5A1CE6-59FC-4D1C-9B1F-67980695EDC0"));
                        // This parameter is looked up by name in its own legacy group, not by
                        // guid.
                        int SourcePost = -GetParameterID(groups, new LegacyGroups.LegacyGroup(new Guid("fc572ad6-d4e8-415e-b9c7-62c800cd9361"), new Guid("fc572ad6-d4e8-415e-b9c7-62c800cd9361"), SystemParameterGroups.Users, 0, SourceImport.auto), "PostAddress");
                        while (Reader.Read())
                        {
                            // Users keep their source UserID as the key id. They do not draw from
                            // the counter used for posts and roles.
                            int UserId = Reader.GetInt32(0);
                            Guid OldGuid = Reader.GetGuid(1);
                            GuidKey serverKey = GetObjectIDByGUID(_dataObjects, OldGuid);
                            // Source users 1 and 2 replace their own rowguid with the
                            // destination's built-in administrator object and administrators group
                            // guids. The existence check then matches those built-in objects, and
                            // the replacement guid is also the one used for registration and
                            // mapping.
                            if (UserId == 1)
                            {
                                OldGuid = SystemObjects.AdiministratorObject;
                                serverKey = GetObjectIDByGUID(_dataObjects, OldGuid);
                            }
                            else if (UserId == 2)
                            {
                                OldGuid = SystemObjects.AdiministratorsGroup;
                                serverKey = GetObjectIDByGUID(_dataObjects, OldGuid);
                            }
                            if (serverKey.Id == 0)
                            {
                                ReferenceDataObject userObject = new ReferenceDataObject(UserId, OldGuid);
                                String Login = Reader.GetString(2);
                                String FullName = Reader.GetString(3);
                                // An empty UserName makes the login fall back to the full name.
                                // For example, UserName '' with UserFullName 'J. Smith' gives the
                                // login 'J. Smith'.
                                if (String.IsNullOrEmpty(Login))
                                {
                                    userObject.Parameters.Add(new Parameter<string>(SourceLogin, FullName));
                                }
                                else
                                {
                                    userObject.Parameters.Add(new Parameter<string>(SourceLogin, Login));
                                }
                                userObject.Parameters.Add(new Parameter<string>(LoginParameter, FullName));
                                userObject.Parameters.Add(new Parameter<string>(SourceFullName, FullName));
                                String UserName = Reader.GetString(4);
                                userObject.Parameters.Add(new Parameter<string>(UserNameParameter, UserName));
                                String Email = Reader.GetString(8);
                                userObject.Parameters.Add(new Parameter<string>(SourcePassword, Email));
                                int isSleep = Reader.GetInt32(5);
                                int UserStatus = Reader.GetInt32(6);
                                int IsDBO = Reader.GetInt32(21);
                                // The first condition that holds picks the class, in this order:
                                // status, empty login, IsSleep, IS_DBO. For example, status 0,
                                // login 'adm', IsSleep 1 and IS_DBO 1 give DboUserClassID, because
                                // IsSleep is checked before IS_DBO.
                                if (UserStatus == 2)
                                {
                                    userObject.ClassId = -DomainUserClassID;
                                }
                                else if (String.IsNullOrEmpty(Login))
                                {
                                    userObject.ClassId = -userClassID;
                                }
                                else if (isSleep == 1)
                                {
                                    userObject.ClassId = -DboUserClassID;
                                }
                                else if (IsDBO == 1)
                                {
                                    userObject.ClassId = -evreTroClassID;
                                }
                                else
                                {
                                    userObject.ClassId = -technicalUserClassID;
                                }
                                String Phone1 = Reader.GetString(9);
                                userObject.Parameters.Add(new Parameter<string>(SourceEmail, Phone1));

                                String Phone2 = Reader.GetString(10);
                                userObject.Parameters.Add(new Parameter<string>(SourceDescription, Phone2));

                                String FaxNum = Reader.GetString(11);
                                userObject.Parameters.Add(new Parameter<string>(SourcePhone1, FaxNum));

                                // The photo parameter is added only when the column is not DBNull.
                                // The value is cast directly to a byte array.
                                if (!Reader.IsDBNull(12)) // Photo
                                {
                                    Byte[] Photo = (byte[])Reader.GetValue(12);
                                    userObject.Parameters.Add(new Parameter<Byte[]>(SourcePhoto, Photo));
                                }

                                String OrgAddress = Reader.GetString(13);
                                userObject.Parameters.Add(new Parameter<string>(SourcePost, OrgAddress));

                                String servicePhone = Reader.GetString(17);
                                userObject.Parameters.Add(new Parameter<string>(SourceOrgAddress, servicePhone));

                                String DomainName = Reader.GetString(7);
                                String subdivision = Reader.GetString(14);
                                String webSite = Reader.GetString(15);
                                String jobState = Reader.GetString(16);
                                String sex = Reader.GetString(18);
                                object profile = Reader.GetInt32(19);
                                object post = Reader.GetInt32(20);
                                // Users are placed in the master group, the same group as posts
                                // and roles.
                                userObject.GroupId = PostGroupId;
                                userObject.Parameters.Add(new Parameter(secondParameterId, null));
                                {
                                    // CheckUnique works on stored identifiers, while objects built
                                    // here carry negated class and parameter ids. The signs are
                                    // made positive for the check and restored afterwards, so
                                    // the object reaches importedDataObjects in the same
                                    // form as the posts and roles. Math.Abs is used rather than
                                    // negation, so an id that is already positive stays positive.
                                    int originalClassId = userObject.ClassId;
                                    List<int> originalParameterIds = new List<int>();
                                    userObject.ClassId = Math.Abs(userObject.ClassId);
                                    foreach (Parameter parameter in userObject.Parameters)
                                    {
                                        originalParameterIds.Add(parameter.ParameterId);
                                        parameter.ParameterId = Math.Abs(parameter.ParameterId);
                                    }
                                    // A null result means no unique index conflict. Otherwise the
                                    // error carries the id and guid of the destination object that
                                    // already holds the values.
                                    UniqueIndexCheckError error = referenceGateway.CheckUnique(userObject, 0);
                                    userObject.ClassId = originalClassId;
                                    int parameterIndex = 0;
                                    foreach (Parameter parameter in userObject.Parameters)
                                    {
                                        parameter.ParameterId = originalParameterIds[parameterIndex++];
                                    }
                                    // Only a user with no conflict is sent for import. A
                                    // conflicting user is treated like an existing object and
                                    // mapped to the object the check reported.
                                    if (error == null)
                                    {
                                        importedDataObjects.Add(userObject);
                                    }
                                    else
                                    {
                                        if (_context.FindNewObject(UserId, -groups.Find(_legacyGroup.NewGuid).Id, ImportedObjectType.Object) == 0)
                                        {
                                            // The source user is registered against the
                                            // conflicting object's id, not against a new object.
                                            _context.RegisterCompleteImportedObject(new GuidKey(UserId, OldGuid), -groups.Find(_legacyGroup.NewGuid).Id, error.ObjectId, ImportedObjectType.Object);
                                        }
                                        // Maps the user's guid to the conflicting object, so that
                                        // hierarchy links for this user attach to it.
                                        AddExistingGuid(OldGuid, error.ObjectGuid);
                                    }
                                }
                            }
                            else
                            {

                                // Same path as for posts and roles: register the existing object
                                // once, then map its guid.
                                if (_context.FindNewObject(UserId, -groups.Find(_legacyGroup.NewGuid).Id, ImportedObjectType.Object) == 0)
                                {
                                    _context.RegisterCompleteImportedObject(new GuidKey(UserId, OldGuid), -groups.Find(_legacyGroup.NewGuid).Id, serverKey.Id, ImportedObjectType.Object);
                                }
                                AddExistingGuid(OldGuid, serverKey.Guid);
                            }
                        }
                    }
                }
                finally
                {
                    if (Reader != null)
                    {
                        Reader.Close();
                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// Adds each post and role link to its root from HierarchyList. The ids come from
        /// dataObjects, so this needs the list reloaded after the import; before that, new objects
        /// have no destination id to resolve.
        /// </summary>
        void RegisterHierarchyProfiles(List<ReferenceDataObject> dataObjects, ParameterGroupCollection groups, List<HierarchyLinkData> saveLinks)
        {
            GetParameterID(groups, new LegacyGroups.LegacyGroup(new Guid("5B55EBA1-9AB2-41F3-A092-019F26E49234"), new Guid("5B55EBA1-9AB2-41F3-A092-019F26E49234"),
            SystemParameterGroups.Users, 0, SourceImport.auto), "BeginDate");
            // A pair whose guids cannot both be resolved is dropped inside AddObjectToHierarchy,
            // not reported.
            foreach (GuidLinkInfo info in HierarchyList)
            {
                AddObjectToHierarchy(dataObjects, groups, info.Guid, info.ParentGuid, saveLinks);
            }
        }
        /// <summary>
        /// Resolves both guids through the override, so source guids mapped in existingGuids also
        /// work. A link is added only when both ids are positive and different. For example, child
        /// 15 under parent 3 gives ObjectId -15 and ParentId -3. A parent that is not found (0), or
        /// an object linked to itself, adds nothing.
        /// </summary>
        void AddObjectToHierarchy(List<ReferenceDataObject> dataObjects, ParameterGroupCollection groups,
            Guid SlaveGuid, Guid ParentGuid, List<HierarchyLinkData> saveLinks)
        {
            // The period parameter is looked up again on every call. If it is found, each link
            // gets the current time as its start date.
            int fromPeriod = -GetParameterID(groups, new LegacyGroups.LegacyGroup(new Guid("5B55EBA1-9AB2-41F3-A092-019F26E49234"), new Guid("5B55EBA1-9AB2-41F3-A092-019F26E49234"),
            SystemParameterGroups.Users, 0, SourceImport.auto), "BeginDate");
            int ObjectId = GetObjectIDByGUID(dataObjects, SlaveGuid).Id;
            int ParentId = GetObjectIDByGUID(dataObjects, ParentGuid).Id;
            if ((ObjectId > 0) && (ParentId > 0) && (!(ObjectId == ParentId)))
            {
                HierarchyLinkData data = new HierarchyLinkData();
                if (fromPeriod != 0)
                {
                    // DateTime.Now is read separately for each link, so links made in one run can
                    // carry slightly different times.
                    data.Parameters.Add(new Parameter<DateTime>(fromPeriod, DateTime.Now));
                }
                data.ParentId = -ParentId;
                data.ObjectId = -ObjectId;
                saveLinks.Add(data);
            }
        }
        /// <summary>
        /// The query must return the child guid in column 0 and the parent guid in column 1. Each
        /// row is handed to AddObjectToHierarchy, which collects the resulting links in saveLinks.
        /// </summary>
        void RegisterHierarchyByType(String QueryText, DatabaseSession DestinationDatabaseSession,
            ReferenceGateway referenceGateway, ParameterGroupCollection groups, ParameterGroupsGateway groupsGateway,
            List<ReferenceDataObject> dataObjects, List<HierarchyLinkData> saveLinks)
        {
            using (new DatabaseSession(_sourceDatabase))
            {
                DbDataReader Reader = null;
                try
                {
                    Reader = _sourceDatabase.ExecuteReader(QueryText, -1, "");
                    while (Reader.Read())
                    {
                        Guid objectGuid = Reader.GetGuid(0);
                        Guid parentObjectGuid = Reader.GetGuid(1);
                        // One fixed parent guid is replaced by another before the lookup. Every
                        // other pair is used unchanged.
                        if (parentObjectGuid == new Guid("0190ccc2-3140-4a12-9e17-1d5ee34b9427"))
                        {
                            parentObjectGuid = new Guid("23652bb9-627c-41df-a285-876202e69e15");
                        }
                        AddObjectToHierarchy(dataObjects, groups, objectGuid, parentObjectGuid, saveLinks);
                    }
                }
                finally
                {
                    if (Reader != null)
                    {
                        Reader.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Collects every link into one list and then imports it in a single call. Links are added
        /// in this order: group membership (only rows with a positive ParentGroupID), user to role,
        /// user to post, and finally posts and roles to their roots. Nothing here removes duplicate
        /// links.
        /// </summary>
        void RegisterUsersHierarchy(DatabaseSession DestinationDatabaseSession, ReferenceGateway referenceGateway, ParameterGroupCollection groups,
            ParameterGroupsGateway groupsGateway, List<ReferenceDataObject> dataObjects)
        {
            List<HierarchyLinkData> saveLinks = new List<HierarchyLinkData>();
            String QueryString = @"select US.rowguid as SlaveGuid, US1.rowguid as ParentGuid 
from GroupStruct GS join UserStruct US on GS.GroupID = US.UserID join UserStruct US1 on GS.ParentGroupID = US1.UserID WHERE GS.ParentGroupID > 0";
            RegisterHierarchyByType(QueryString, DestinationDatabaseSession, referenceGateway, groups, groupsGateway, dataObjects, saveLinks);
            // Users whose profile value has no matching UserProfiles row fall out of the inner
            // join and get no role link.
            QueryString = @"select GS.rowguid as SlaveGuid, US1.rowguid as ParentGuid 
from UserStruct GS join UserStructAdditional US on GS.UserID = US.UserID join UserProfiles US1 on US.Profile = US1.UserProfilesID";
            RegisterHierarchyByType(QueryString, DestinationDatabaseSession, referenceGateway, groups, groupsGateway, dataObjects, saveLinks);
            // A post value with no matching TypeID gives no post link for that user.
            QueryString = @"select GS.rowguid as SlaveGuid, US1.rowguid as ParentGuid 
from UserStruct GS join UserStructAdditional US on GS.UserID = US.UserID join [5F0F8D7C7D0D44C4BC0FC3F7D9F80776] US1 on US.Post = US1.TypeID";
            RegisterHierarchyByType(QueryString, DestinationDatabaseSession, referenceGateway, groups, groupsGateway, dataObjects, saveLinks);
            RegisterHierarchyProfiles(dataObjects, groups, saveLinks);
            // The import gateway is built on the destination database, so the links are written
            // there and not to the source.
            SelroLia.DOCs.DatabaseObjects.Import.ImportGateway importGateway = new SelroLia.DOCs.DatabaseObjects.Import.ImportGateway(
                DestinationDatabaseSession.Database, DefaultSession);
            importGateway.ImportComplexHierarchyLinks(referenceGateway.Group, saveLinks, _context);
        }
        /// <summary>
        /// Tries the plain lookup first. If it finds nothing, the source guid is replaced by the
        /// destination guid recorded in existingGuids and the lookup is repeated. When there is no
        /// mapping, or the mapping points to the same guid, the base result with Id 0 is returned.
        /// </summary>
        protected override GuidKey GetObjectIDByGUID(List<ReferenceDataObject> dataObjects, Guid guid)
        {
            GuidKey result = base.GetObjectIDByGUID(dataObjects, guid);
            if (result.Id != 0)
            {
                return result;
            }
            Guid newGuid = FindGuid(guid);
            if ((newGuid != guid) && (newGuid != Guid.Empty))
            {
                return base.GetObjectIDByGUID(dataObjects, newGuid);
            }
            return result;
        }

        /// <summary>
        /// The steps depend on each other: the context and legacy groups must be loaded before
        /// groups can be resolved, the existing objects must be read before the duplicate checks,
        /// and the import must finish before the reload that hierarchy resolution depends on.
        /// </summary>
        protected override void Run(DatabaseSession DestinationDatabaseSession)
        {
            LoadContext();
            _legacyGroups = new LegacyGroups(DestinationDatabaseSession);

            _legacyGroups.Load();
            _legacyGroup = _legacyGroups.FindNew(_sourceGroupGuid, _sourceGroupGuid, _sourceGroupGuid);
            comareRefrence = new ComareRefrence(_legacyGroup, _sourceDatabase, DestinationDatabaseSession.Database, _legacyGroups, true, 0);

            ParameterGroupsGateway gateway = new ParameterGroupsGateway(DestinationDatabaseSession.Database, DefaultSession);
            // The group's destination id comes from the import context's mapping of the legacy
            // group's old guid.
            GuidKey groupKey = new GuidKey(_context.FindNewObject(_legacyGroup.OldGuid), _legacyGroup.OldGuid);
            ParameterGroupCollection groups = gateway.GetParameterGroupTree(groupKey, LoadChildParameterGroupsMode.None, true, true);
            ReferenceGateway referenceGateway = new ReferenceGateway(gateway, groups.GetMasterGroup());

            // When the master group's status is anything other than Normal, Run imports nothing
            // and creates no links.
            if (groups.GetMasterGroup().ActivityStatus == GroupActivityStatus.Normal)
            {
                ReferenceClassesInfo restrictions = new ClassesGateway(gateway).GetReferenceClasses(groups.Find(_sourceGroupGuid).Id, true, false);

                DataLoadSettings dataSettings = new DataLoadSettings(groups);
                dataSettings.TreeMode = DataLoadSettings.LoadTreeMode.Force;

                // This is the destination's current content, which RunImportUsers searches to find
                // rows that already exist.
                ReferenceDataObjectCollection objects = referenceGateway.GetReferenceData(dataSettings, -1, 0, false);
                List<ReferenceDataObject> importedObjects = new List<ReferenceDataObject>();
                RunImportUsers(DestinationDatabaseSession, referenceGateway, groups, gateway, importedObjects, objects);
                // The context is saved only when new objects were sent for import. Registrations
                // made for matched objects alone are not saved here.
                if (importedObjects.Count > 0)
                {
                    TaskSyncCall.Execute(new SelroLia.DOCs.DatabaseObjects.Import.ImportGateway(referenceGateway).ImportObjects(importedObjects, referenceGateway, _context, null, restrictions));
                    SaveContext();
                }
                // The reload also includes objects in the Unactual state, so hierarchy lookups can
                // find them. It also picks up the objects that were just imported.
                dataSettings.States.Add(ReferenceDataObject.States.Unactual);
                objects = referenceGateway.GetReferenceData(dataSettings, -1, 0, false);
                RegisterUsersHierarchy(DestinationDatabaseSession, referenceGateway, groups, gateway, objects);
            }
        }

    }
}
