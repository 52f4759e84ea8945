/*
 * Gives access to the messages reference as a process-wide singleton and resolves its folder
 * layout. That layout is each user's private folder, the deleted and appointment folders under it,
 * and the shared folder with its appointment subfolder. Folder lookups are cached lazily in a
 * per-user dictionary, an array indexed by FolderType and a list of the current user's private
 * subfolders. A null result is not cached, so it is looked up again next time. Object creation
 * maps an item's class to Folder, Appointment or a plain object, and CreateAppointment fills new
 * appointments with default values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Messages
{
    public class AppointmentsReference : SpecialReference<AppointmentsReferenceObject>
    {
        /// <summary>
        /// Cached singleton, created on the first Instance access that finds the reference active;
        /// nothing here resets it.
        /// </summary>
        private static AppointmentsReference _instance;
        /// <summary>
        /// Maps a user id to that user's private folder; only non-null lookups are stored, so a
        /// user without a private folder is queried again on every call.
        /// </summary>
        private Dictionary<int, Folder> _privateFolderCollection;
        /// <summary>
        /// Subfolders of the current user's private folder, loaded once by FolderCollection; stays
        /// null while that folder is missing.
        /// </summary>
        private List<Folder> _folderCollection;        
        /// <summary>
        /// Lazy cache of well-known folders, one slot per FolderType value below Count.
        /// </summary>
        private readonly Folder[] _folders = new Folder[(int)FolderType.Count];

        private AppointmentsReference(ParameterGroup masterGroup) : base(masterGroup)
        {
            _privateFolderCollection = new Dictionary<int, Folder>();
            _folderCollection = null;
        }

        public static AppointmentsReference Instance
        {
            get
            {
                // The catalog is checked on every access, so the property returns null whenever
                // the messages reference is missing, not in Normal status or without a class tree,
                // even after the instance has been created.
                var rTypInfo = ServerGateway.Connection.ReferenceCatalog.Find(SpecialReference.Messages);
                if ((rTypInfo == null) || (rTypInfo.ActivityStatus != GroupActivityStatus.Normal) || (rTypInfo.Classes == null))
                    return null;
                if (_instance == null)
                    _instance = (AppointmentsReference)rTypInfo.CreateReference();
                return _instance;
            }
        }

        public new AppointmentsTypes Classes => base.Classes as AppointmentsTypes;

        /// <summary>
        /// Indexes into _folders; Count sizes the array and must stay the last value.
        /// </summary>
        private enum FolderType
        {
            DeletedMailFolder = 0,
            AppointmentFolder = 1,
            SharedFolder = 2,
            SharedAppointmentFolder = 3,
            Count = 4,
        }

        public Folder PrivateFolder
        {
            get
            {
                return GetPrivateFolderForUser(Connection.ClientView.UserId);
            }
        }

        public Folder SharedFolder
        {
            get
            {
                // Found by its group through Find and kept once a non-null folder is returned.
                if (_folders[(int)FolderType.SharedFolder] == null)
                {
                    _folders[(int)FolderType.SharedFolder] = Find(AppointmentsReferenceGroups.SharedFolder) as Folder;
                }
                return _folders[(int)FolderType.SharedFolder];
            }
        }

        public Folder SharedAppointmentFolder
        {
            get
            {
                if (_folders[(int)FolderType.SharedAppointmentFolder] == null)
                {
                    // Children are loaded before the search; the first child folder whose class is
                    // marked as an appointment folder is taken.
                    SharedFolder.Children.Load();
                    _folders[(int)FolderType.SharedAppointmentFolder] = SharedFolder.Children.FirstOrDefault(fld => fld is Folder && ((Folder)fld).Class.IsFolderAppointment) as Folder;
                }
                return _folders[(int)FolderType.SharedAppointmentFolder];
            }
        }

        private List<Folder> FolderCollection
        {
            get
            {
                // PrivateFolder looks up the current user through the per-user cache; the list is
                // built only once, so later changes to that folder's children are not reflected
                // here.
                if (_folderCollection == null && PrivateFolder != null && PrivateFolder.Children != null)
                {
                    PrivateFolder.Children.Load();
                    _folderCollection = PrivateFolder.Children.OfType<Folder>().ToList();
                }
                return _folderCollection;
            }
        }

        /// <summary>
        /// Fills the slot for type by calling getMethod with the current user id, keeping the
        /// result once it is non-null; for example, DeletedFolder passes GetFolderDeletedForUser.
        /// </summary>
        private Folder GetCurrentUserFolder(FolderType type, Func<int, Folder> getMethod)
        {
            if (_folders[(int)type] == null)
            {
                _folders[(int)type] = getMethod(Connection.ClientView.UserId);
            }
            return _folders[(int)type];
        }

        public Folder DeletedFolder => GetCurrentUserFolder(FolderType.DeletedMailFolder, GetFolderDeletedForUser);

        public Folder AppointmentFolder => GetCurrentUserFolder(FolderType.AppointmentFolder, GetFolderAppointmentForUser);

        internal Folder GetFolderDeletedForUser(int userId)
        {
            // The current user is served from the cached FolderCollection; for other users the
            // private folder's children are loaded on each call.
            if (userId == Connection.ClientView.UserId)
            {
                return FolderCollection.FirstOrDefault(folder => folder.Class.IsFolderDeleted);
            }

            var folders = GetPrivateUserFolders(userId);
            return folders.FirstOrDefault(ro => ro is Folder && (ro as Folder).Class.IsFolderDeleted) as Folder;
        }

        /// <summary>
        /// Same search as GetFolderDeletedForUser, matching the appointment-folder class flag
        /// instead.
        /// </summary>
        internal Folder GetFolderAppointmentForUser(int userId)
        {
            if (userId == Connection.ClientView.UserId)
            {
                return FolderCollection.FirstOrDefault(folder => folder.Class.IsFolderAppointment);
            }

            var folders = GetPrivateUserFolders(userId);
            return folders.FirstOrDefault(ro => ro is Folder && (ro as Folder).Class.IsFolderAppointment) as Folder;
        }

        internal Folder GetPrivateFolderForUser(int userId)
        {
            // Recreates the dictionary if it has been set to null; the constructor already creates
            // it.
            if (_privateFolderCollection == null)
            {
                _privateFolderCollection = new Dictionary<int, Folder>();
            }
            if (_privateFolderCollection.ContainsKey(userId) == false)
            {
                Folder prvFldr = GetPrivateFolder(userId) as Folder;
                if (prvFldr == null)
                {
                    return null;
                }
                _privateFolderCollection.Add(userId, prvFldr);
            }

            return _privateFolderCollection[userId];
        }

        /// <summary>
        /// Returns an empty array rather than null when the user has no private folder, so the
        /// callers' FirstOrDefault then yields null.
        /// </summary>
        private AppointmentsReferenceObject[] GetPrivateUserFolders(int userId)
        {
            if (userId == Connection.ClientView.UserId)
            {
                return FolderCollection.ToArray();
            }
            Folder folder = GetPrivateFolderForUser(userId);
            if (folder == null)
                return new AppointmentsReferenceObject[0];
            folder.Children.Load();
            return folder.Children.OfType<AppointmentsReferenceObject>().ToArray();
        }

        /// <summary>
        /// Class flags are tested in order, so a folder-base class wins over an appointment class.
        /// Any other AppointmentsType gives a plain AppointmentsReferenceObject, and a class that
        /// is not an AppointmentsType gives null.
        /// </summary>
        protected override AppointmentsReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            AppointmentsType appointmentsType = classObject as AppointmentsType;

            if (appointmentsType == null)
                return null;
            if (appointmentsType.IsFolderBase)
                return new Folder(this);
            if (appointmentsType.IsAppointment)
                return new Appointment(this);
            return new AppointmentsReferenceObject(this);
        }        

        /// <summary>
        /// Uses the current user's appointment folder; when none is found it is null, and the
        /// overload below then throws ArgumentNullException.
        /// </summary>
        public Appointment CreateAppointment()
        {
            return CreateAppointment(AppointmentFolder);
        }

        public Appointment CreateAppointment(Folder appointmentFolder)
        {
            if (appointmentFolder == null)
            {
                throw new ArgumentNullException(nameof(appointmentFolder));
            }

            // FindParentByType must find an appointment-type folder for the target folder,
            // otherwise InvalidOperationException is thrown. A missing appointment class yields
            // null instead of an exception.
            var userFolder = appointmentFolder.FindParentByType(Folder.FolderType.Appointment);
            if (userFolder == null)
            {
                throw new InvalidOperationException("folder is not appointment Folder");
            }

            var classObject = Classes.GetAppointmentClass();
            if (classObject == null)
            {
                return null;
            }

            var app = CreateReferenceObject(appointmentFolder, classObject) as Appointment;
            if (app != null)
            {
                // Defaults are no label, shown as busy and lasting 15 minutes from now; for
                // example, created at 10:00 it runs from 10:00 to 10:15. DateTime.Now is read
                // twice, so the end can lie a few ticks past start plus 15 minutes.
                app.LabelAsEnum = Appointment.LabelType.None;
                app.ShowTimeAsEnum = Appointment.ShowTimeAsType.Busy;
                app.StartTime.Value = DateTime.Now;
                app.EndTime.Value = DateTime.Now.AddMinutes(15);
            }
            
            return app;
        }

        /// <summary>
        /// Builds the reference and its class tree from the same master group.
        /// </summary>
        internal class Factory : SpecialReferenceFactory<AppointmentsReference, AppointmentsTypes>
        {
            public override AppointmentsReference CreateReference(ParameterGroup masterGroup)
            {
                return new AppointmentsReference(masterGroup);
            }

            public override AppointmentsTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new AppointmentsTypes(masterGroup);
            }

            public override bool IsStatic => true;
        }
    }
}
