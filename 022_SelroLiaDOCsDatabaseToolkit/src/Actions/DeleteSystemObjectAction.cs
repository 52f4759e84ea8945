/*
 * Carries out one forced deletion described by a ForceDeleteInfo, choosing the handler from its
 * ObjectType when the base class invokes Run. Parameter groups, parameters, event handlers and
 * class group settings are passed to child setup actions with Parent set to this instance.
 * Dialogs, classes, reference objects and schemes are handled here through gateways built over
 * Database and DefaultSession. Every public property just reads a field of the stored info, so a
 * handler only sees the values its factory or caller filled in.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit.Setup;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class DeleteSystemObjectAction : SetupAction
    {
        /// <summary>
        /// Holds every deletion parameter; the properties below read from it and nothing writes to
        /// it after construction.
        /// </summary>
        private readonly ForceDeleteInfo _deleteInfo;

        public DeleteSystemObjectAction(ForceDeleteInfo deleteInfo)
        {
            _deleteInfo = deleteInfo;
        }

        /// <summary>
        /// A null newClassGuid deletes the class only when it has no objects; Guid.Empty deletes
        /// its objects first; any other value moves the objects to that class before the class is
        /// deleted.
        /// </summary>
        public static DeleteSystemObjectAction DeleteClass(Guid classGuid, Guid? newClassGuid)
        {
            return new DeleteSystemObjectAction(new ForceDeleteInfo
            {
                ObjectType = DeleteObjectType.Class,
                Guid = classGuid,
                NewClassGuid = newClassGuid
            });
        }

        /// <summary>
        /// Guid and GroupGuid get the same value because the parameter-group handler reads
        /// GroupGuid, not Guid.
        /// </summary>
        public static DeleteSystemObjectAction DeleteParameterGroup(Guid groupGuid)
        {
            return new DeleteSystemObjectAction(new ForceDeleteInfo
            {
                ObjectType = DeleteObjectType.ParameterGroup,
                Guid = groupGuid,
                GroupGuid = groupGuid
            });
        }

        protected override void Run(DatabaseSession session)
        {
            // A type with no case here, or an unset type, makes Run do nothing.
            switch (ObjectType)
            {
                case DeleteObjectType.ParameterGroup:
                    DeleteParameterGroup();
                    break;

                case DeleteObjectType.Parameter:
                    DeleteParameter();
                    break;

                case DeleteObjectType.DialogGroup:
                    DeleteDialogGroup();
                    break;

                case DeleteObjectType.DialogPage:
                    DeleteDialogPage();
                    break;

                case DeleteObjectType.Class:
                    DeleteClass();
                    break;

                case DeleteObjectType.ReferenceObject:
                    DeleteReferenceObject();
                    break;

                case DeleteObjectType.EventHandler:
                    DeleteEventHandler();
                    break;

                case DeleteObjectType.ClassGroupSettings:
                    DeleteClassGroupSettings();
                    break;

                case DeleteObjectType.SchemeStages:
                    DeleteSchemeStages();
                    break;
            }
        }

        private void DeleteClassGroupSettings()
        {
            new DeleteClassGroupSettingsAction(Guid, GroupGuid, SettingsGuid) { Parent = this }.Run();
        }

        private void DeleteParameterGroup()
        {
            new DeleteParameterGroupAction(GroupGuid) { Parent = this }.Run();
        }

        private void DeleteParameter()
        {
            // GroupGuid names the owning group and Guid the parameter to remove from it.
            new DeleteParametersFromGroupAction(GroupGuid, Guid) { Parent = this }.Run();
        }

        private void DeleteDialogGroup()
        {
            DialogsGateway dialogsGateway = new DialogsGateway(Database, DefaultSession);
            
            // An id of zero or below is taken to mean the group was not found, and then nothing is
            // deleted.
            int dialogGroupId = dialogsGateway.GetDialogGroupId(Guid);

            if (dialogGroupId > 0)
            {
                dialogsGateway.DeleteDialogGroup(dialogGroupId);
            }
        }

        private void DeleteDialogPage()
        {
            DialogsGateway dialogsGateway = new DialogsGateway(Database, DefaultSession);

            int dialogPageId = dialogsGateway.GetDialogPageId(Guid);

            if (dialogPageId > 0)
            {
                // When a group is given, the page is only detached from that group and the page
                // itself is kept; with no group the page is deleted outright.
                if (GroupGuid != Guid.Empty)
                {
                    int dialogGroupId = dialogsGateway.GetDialogGroupId(GroupGuid);
                    
                    dialogsGateway.RemovePageFromGroup(dialogGroupId, dialogPageId);
                }
                else
                {
                    dialogsGateway.DeleteDialogPage(dialogPageId);
                }
            }
        }

        private void DeleteClass()
        {
            ClassesGateway impClasses = new ClassesGateway(Database, DefaultSession);
            
            GuidKey impClassKey = new GuidKey(Guid);

            // Example: NewClassGuid = Guid.Empty deletes all objects, then the class; NewClassGuid
            // = X moves the objects to X, then deletes the class; NewClassGuid = null with objects
            // present returns with nothing deleted. A failed delete or move also stops before the
            // class is removed.
            if (NewClassGuid.HasValue)
            {
                if (NewClassGuid.Value == Guid.Empty)
                {
                    if (!impClasses.DeleteObjects(Guid))
                    {
                        return;
                    }
                }
                else if (!impClasses.ChangeObjectsClass(Guid, NewClassGuid.Value))
                {
                    return;
                }
            }
            else if (impClasses.CheckObjectExistence(impClassKey))
            {
                return;
            }

            // Reached only when the objects were removed or moved, or when no objects of the class
            // exist.
            impClasses.DeleteClassObject(impClassKey);
        }

        private void DeleteReferenceObject()
        {
            ParameterGroupsGateway paramGroupGateway = new ParameterGroupsGateway(Database, DefaultSession);

            var masterGroup = paramGroupGateway.GetParameterGroup(GroupGuid, true, true);

            // A reference object can only be located through its master group, so a missing group
            // ends the deletion quietly.
            if (masterGroup == null)
            {
                return;
            }

            ReferenceGateway refGateway = new ReferenceGateway(paramGroupGateway, masterGroup);

            // Guid is resolved to a row id inside the master group; a result of zero or below
            // skips the delete.
            int refObjectId = refGateway.GetObjectIdByGuid(Guid, masterGroup);

            if (refObjectId > 0)
            {
                refGateway.DeleteRecord(refObjectId, false);
            }
        }

        private void DeleteEventHandler()
        {
            // Event handlers are identified by group, event identifier, handler Guid and entry
            // point together.
            new DeleteEventHandlerAction(GroupGuid, EventIdentifier, Guid, EntryPoint) { Parent = this }.Run();
        }

        private void DeleteSchemeStages()
        {
            SchemeStageGateway schemeGateway = new SchemeStageGateway(Database, DefaultSession);
            int schemeId = schemeGateway.GetSchemeId(Guid);
            schemeGateway.DeleteScheme(schemeId);
        }

        public string EntryPoint
        {
            get
            {
                return _deleteInfo.EntryPoint;
            }
        }

        public string EventIdentifier
        {
            get
            {
                return _deleteInfo.EventIdentifier;
            }
        }

        public Guid GroupGuid
        {
            get
            {
                return _deleteInfo.GroupGuid;
            }
        }

        public Guid Guid
        {
            get
            {
                return _deleteInfo.Guid;
            }
        }
        
        public Guid? NewClassGuid
        {
            get
            {
                return _deleteInfo.NewClassGuid;
            }
        }

        public DeleteObjectType ObjectType
        {
            get
            {
                return _deleteInfo.ObjectType;
            }
        }

        public Guid SettingsGuid
        {
            get
            {
                return _deleteInfo.SettingsGuid;
            }
        }

        public override bool Visible
        {
            get
            {
                return false;
            }
        }
    }
}
