/*
 * Represents a folder of the appointments reference and classifies it, once, as an appointment,
 * deleted or unknown folder from its class flags. The classification lets callers find the first
 * folder of a kind in the object's path, and it gates re-parenting: a folder may move only under a
 * parent whose appointment root allows exactly the same child classes as its own. New subfolders
 * are created with the folder base class.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Messages
{
    public class Folder : AppointmentsReferenceObject
    {
        /// <summary>
        /// Undefined means not yet computed; the value is worked out on first read and then kept.
        /// </summary>
        private FolderType _appointmentsFolderType = FolderType.Undefined;
        internal Folder(AppointmentsReference reference) : base(reference)
        {
        }

        public static class FolderFields
        {
            public static readonly Guid PrivateFolder = new Guid("43d9d44a-b610-4aef-8d5e-5cdcf1e14041");
            public static readonly Guid PrivateFolderUserGuid = new Guid("2a5a43a8-17ac-4d82-bef8-fb9e09fcd96e");
        }

        public enum FolderType
        {
            Undefined,
            Appointment,
            SharedAppointment,
            Deleted,
            Unknown,
        }

        public FolderType AppointmentsFolderType
        {
            get
            {
                if (_appointmentsFolderType == FolderType.Undefined)
                {
                    _appointmentsFolderType = GetAppointmentsFolderType();
                }

                return _appointmentsFolderType;
            }
        }

        /// <summary>
        /// Appointment is tested before Deleted; SharedAppointment is never returned here, and
        /// anything else becomes Unknown, which is cached like the others.
        /// </summary>
        private FolderType GetAppointmentsFolderType()
        {
            if (Class.IsFolderAppointment)
            {
                return FolderType.Appointment;
            }
            if (Class.IsFolderDeleted)
            {
                return FolderType.Deleted;
            }

            return FolderType.Unknown;
        }

        public Folder FindParentByType(FolderType fldrType)
        {
            // Returns the first match in the order GetPath yields, or null.
            foreach (var ro in GetPath())
            {
                var folder = (ro as Folder);

                if (folder != null && folder.AppointmentsFolderType == fldrType)
                {
                    return folder;
                }
            }

            return null;
        }

        public override bool ValidateParentObject(ReferenceObject parentObject, ClassObject classObject = null, bool throwOnError = true)
        {
            // The appointment-folder check runs first; when it fails, false is returned even if
            // throwOnError is set.
            if (!CanSetAppointmentsFolderParent(parentObject))
            {
                return false;
            }
            return base.ValidateParentObject(parentObject, classObject, throwOnError);
        }

        /// <summary>
        /// Each side takes the child classes of the first appointment-class folder on its own path.
        /// They match when both exist, are non-empty, have equal lengths and every proposed class
        /// is found in the parent's list: parent {A, B} and proposed {B, A} pass, {A} against {A,
        /// B} fails.
        /// </summary>
        private bool CanSetAppointmentsFolderParent(ReferenceObject parentObject)
        {
            var prntFolder = (parentObject as Folder);
            if (prntFolder == null) return false;
            //Получаем классы дочерних объектов у родителя с предлагаемыми классами дочерних объектов
            ClassObject[] parentChildClasses = null;
            ClassObject[] proposedParentChildClasses = null;
            foreach (var fldr in prntFolder.GetPath().OfType<Folder>())
            {
                if (fldr.Class.IsFolderAppointment)
                {
                    parentChildClasses = fldr.Class.ChildObjectClasses.ToArray();
                    break;
                }
            }
            foreach (var fldr in this.GetPath().OfType<Folder>())
            {
                if (fldr.Class.IsFolderAppointment)
                {
                    proposedParentChildClasses = fldr.Class.ChildObjectClasses.ToArray();
                    break;
                }
            }
            //Сравнение классов дочерних объектов
            if (proposedParentChildClasses == null || parentChildClasses == null) return false;
            if (proposedParentChildClasses.Length < 1 || proposedParentChildClasses.Length != parentChildClasses.Length)
                return false;
            bool allClassesFound = true;
            foreach (var childClass in proposedParentChildClasses)
                if (!parentChildClasses.Contains(childClass))
                {
                    allClassesFound = false;
                    break;
                }
            return allClassesFound;
        }

        public Folder CreateSubFolder()
        {
            // Uses the folder base class; the result is null if the created object is not a
            // Folder.
            return Reference.CreateReferenceObject(this, Reference.Classes.Find(AppointmentsTypes.Keys.FolderBase)) as Folder;
        }
    }
}
