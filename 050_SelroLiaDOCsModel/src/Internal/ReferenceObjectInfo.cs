/*
 * Holds a mutable, flat snapshot of one reference object's server record: keys, versions,
 * authorship, dates, stage, design-context and instance data, plus a word of state flags. Data
 * comes in through Update, which copies from a ReferenceDataObject, and goes out through Fill,
 * which writes into one, while Clone makes a member-wise copy of this instance. Prototype, Partial
 * and PrivateFolder are views over the single State value, so setting a flag and assigning State
 * change the same bits. The three copy paths do not cover identical member sets, so a new member
 * must be added to each path that should carry it.
 */
#nullable enable

using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Internal
{
    internal sealed class ReferenceObjectInfo
    {
        /// <summary>
        /// Only these two members are set explicitly; every other member keeps its type's default,
        /// so HasChildren starts as null and State starts with no bits set.
        /// </summary>
        public ReferenceObjectInfo()
        {
            HasSubfolders = false;
            SystemType = SystemObjectType.None;
        }

        #region State

        /// <summary>
        /// Reads and writes only the Prototype bits of State through IsStateSet and SetState,
        /// leaving any other bits untouched.
        /// </summary>
        public bool Prototype
        {
            get => IsStateSet(ReferenceDataObject.States.Prototype);

            set => SetState(ReferenceDataObject.States.Prototype, value);
        }

        public bool Partial
        {
            get => IsStateSet(ReferenceDataObject.States.Partial);

            set => SetState(ReferenceDataObject.States.Partial, value);
        }

        /// <summary>
        /// Has no setter, so this flag can only arrive through State, for example when Update
        /// copies the server's State.
        /// </summary>
        public bool PrivateFolder => IsStateSet(ReferenceDataObject.States.PrivateFolder);

        /// <summary>
        /// True only when every bit of the argument is set in State. With State = Prototype |
        /// Partial, the check for Prototype gives true, while a combined argument with one bit
        /// missing gives false.
        /// </summary>
        private bool IsStateSet(ReferenceDataObject.States state) => (State & state) == state;

        /// <summary>
        /// Setting ORs the bits in and clearing ANDs with their complement, so repeating either
        /// call changes nothing.
        /// </summary>
        private void SetState(ReferenceDataObject.States state, bool set)
        {
            if (set)
            {
                State |= state;
                return;
            }

            State &= ~state;
        }

        #endregion State

        /// <summary>
        /// Together with Guid this forms the object's key: Update reads both from source.Key and
        /// Fill writes both back to data.Key.
        /// </summary>
        public int Id { get; set; }

        public Guid Guid { get; set; }

        public int ClientViewId { get; set; }

        public int Version { get; set; }

        public int SourceVersion { get; set; }

        public int ParentId { get; set; }

        public int AuthorId { get; set; }

        public int AccessLevelId { get; set; }

        public int OwnerId { get; set; }

        public int OnBehalfOf { get; set; }

        public int CredentialId { get; set; }

        public DateTime CreationDate { get; set; }

        public int EditorId { get; set; }

        public DateTime EditDate { get; set; }

        public bool Deleted { get; set; }

        /// <summary>
        /// ReferenceReloading reads this value from each object to build the list of states it
        /// requests from the server.
        /// </summary>
        public ReferenceDataObject.States State { get; set; }

        public SystemObjectType SystemType { get; set; }

        public int Order { get; set; }

        public int PrivateFolderOwnerId { get; set; }

        public int StageId { get; set; }

        public DateTime StageEditDate { get; set; }

        /// <summary>
        /// Neither this nor LinkedObjectClassId is touched by Update, Fill or Clone, so both change
        /// only through direct assignment, and a clone has them at 0.
        /// </summary>
        [Obsolete]
        public int LinkedObjectId { get; set; }

        [Obsolete]
        public int LinkedObjectClassId { get; set; }

        /// <summary>
        /// Copied in by Update and by Clone but not written out by Fill.
        /// </summary>
        public bool IsActualVersion { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        /// <summary>
        /// This setter and the others marked internal can only be used within the assembly; Update
        /// is the path that sets them from server data.
        /// </summary>
        public int DesignContextId { get; internal set; }

        public int OriginalId { get; internal set; }

        public int StructureTypeId { get; internal set; }

        public Guid InstanceGroupGuid { get; internal set; }

        public string? InstanceSequenceNumbers { get; internal set; }

        public bool IsStandaloneProduct { get; internal set; }

        public InstancesMappingType InstanceMappingType { get; internal set; }

        public bool DeletedInDesignContext { get; internal set; }

        public ConflictWithOriginal ConflictWithOriginal { get; internal set; }

        public int MasterServerId { get; set; }

        /// <summary>
        /// Null means not yet known. ReferenceReloading checks only whether a value is present, not
        /// what it is, to decide whether child counts are requested on reload.
        /// </summary>
        public bool? HasChildren { get; set; }

        /// <summary>
        /// Set from server data only when Update is called with updateChildren; Fill never writes
        /// it out.
        /// </summary>
        public bool HasSubfolders { get;  set; }

        /// <summary>
        /// Flows only outward: Fill and Clone copy it, while Update leaves the current value in
        /// place.
        /// </summary>
        public bool Reorder { get; set; }

        /// <summary>
        /// Overwrites every key, audit, state, stage and instance member with the source's values.
        /// HasChildren and HasSubfolders are kept unless updateChildren is true, and Reorder is
        /// never changed here.
        /// </summary>
        public void Update(ReferenceDataObject source, bool updateChildren = false)
        {
            Id                        = source.Key.Id;
            Guid                      = source.Key.Guid;
            ClientViewId              = source.ClientViewId;
            Version                   = source.Version;
            SourceVersion             = source.SourceVersion;
            ParentId                  = source.ParentId;
            AuthorId                  = source.AuthorId;
            AccessLevelId             = source.AccessLevel;
            OnBehalfOf                = source.OnBehalfOf;
            CredentialId              = source.CredentialId;
            OwnerId                   = source.OwnerId;
            CreationDate              = source.CreationDate;
            EditorId                  = source.EditorId;
            EditDate                  = source.EditDate;
            Deleted                   = source.Deleted;
            State                     = source.State;
            SystemType                = source.SystemType;
            Order                     = source.Order;
            PrivateFolderOwnerId      = source.PrivateFolderOwnerId;
            StageId                   = source.StageId;
            IsActualVersion           = source.IsActualVersion;
            StartDate                 = source.StartDate;
            EndDate                   = source.EndDate;
            DesignContextId           = source.DesignContextId;
            OriginalId                = source.OriginalId;
            DeletedInDesignContext    = source.DeletedInDesignContext;
            // The data object carries this and InstanceMappingType as plain integers, so they are
            // cast to the enums here and back to int in Fill.
            ConflictWithOriginal      = (ConflictWithOriginal)source.ConflictWithOriginal;
            StageEditDate             = source.StageEditDate;
            MasterServerId            = source.MasterServerId;
            StructureTypeId           = source.StructureTypeId;
            InstanceGroupGuid         = source.InstanceGroupGuid;
            InstanceSequenceNumbers   = source.InstanceSequenceNumbers;
            IsStandaloneProduct       = source.IsStandaloneProduct;
            InstanceMappingType       = (InstancesMappingType)source.InstanceMappingType;

            // Skipped by default, so a plain reload keeps the child information already known for
            // the object.
            if (updateChildren)
            {
                HasChildren           = source.HasChildren;
                HasSubfolders         = source.HasSubfolders;
            }
        }

        /// <summary>
        /// Writes the members into an existing data object; IsActualVersion, HasChildren and
        /// HasSubfolders are not written, so the target keeps its own values for them.
        /// </summary>
        public void Fill(ReferenceDataObject data)
        {
            data.Key.Id               = Id;
            data.Key.Guid             = Guid;
            data.ClientViewId         = ClientViewId;
            data.Version              = Version;
            data.SourceVersion        = SourceVersion;
            data.ParentId             = ParentId;
            data.AuthorId             = AuthorId;
            data.AccessLevel          = AccessLevelId;
            data.OnBehalfOf           = OnBehalfOf;
            data.CredentialId         = CredentialId;
            data.OwnerId              = OwnerId;
            data.CreationDate         = CreationDate;
            data.EditorId             = EditorId;
            data.EditDate             = EditDate;
            data.Deleted              = Deleted;
            data.State                = State;
            data.SystemType           = SystemType;
            data.Order                = Order;
            data.PrivateFolderOwnerId = PrivateFolderOwnerId;
            data.StageId              = StageId;
            data.StartDate            = StartDate;
            data.EndDate              = EndDate;
            data.DesignContextId      = DesignContextId;
            data.OriginalId           = OriginalId;
            data.DeletedInDesignContext = DeletedInDesignContext;
            data.ConflictWithOriginal   = (int)ConflictWithOriginal;
            data.StageEditDate          = StageEditDate;
            data.MasterServerId         = MasterServerId;
            data.Reorder                = Reorder;
            data.StructureTypeId        = StructureTypeId;
            data.InstanceGroupGuid      = InstanceGroupGuid;
            data.InstanceSequenceNumbers= InstanceSequenceNumbers;
            data.IsStandaloneProduct    = IsStandaloneProduct;
            data.InstanceMappingType    = (int)InstanceMappingType;
        }

        /// <summary>
        /// Member-wise copy: every copied member is a value type or a string, so changing the clone
        /// does not affect this instance.
        /// </summary>
        public ReferenceObjectInfo Clone()
        {
            return new ReferenceObjectInfo
            {
                Id                      = Id,
                Guid                    = Guid,
                ClientViewId            = ClientViewId,
                Version                 = Version,
                SourceVersion           = SourceVersion,
                ParentId                = ParentId,
                AuthorId                = AuthorId,
                OwnerId                 = OwnerId,
                AccessLevelId           = AccessLevelId,
                CredentialId            = CredentialId,
                OnBehalfOf              = OnBehalfOf,
                CreationDate            = CreationDate,
                EditorId                = EditorId,
                EditDate                = EditDate,
                Deleted                 = Deleted,
                State                   = State,
                SystemType              = SystemType,
                Order                   = Order,
                PrivateFolderOwnerId    = PrivateFolderOwnerId,
                StageId                 = StageId,
                IsActualVersion         = IsActualVersion,
                StartDate               = StartDate,
                EndDate                 = EndDate,
                DesignContextId         = DesignContextId,
                OriginalId              = OriginalId,
                DeletedInDesignContext  = DeletedInDesignContext,
                ConflictWithOriginal    = ConflictWithOriginal,
                MasterServerId          = MasterServerId,
                HasChildren             = HasChildren,
                HasSubfolders           = HasSubfolders,
                StageEditDate           = StageEditDate,
                Reorder                 = Reorder,
                StructureTypeId         = StructureTypeId,
                InstanceGroupGuid       = InstanceGroupGuid,
                InstanceSequenceNumbers = InstanceSequenceNumbers,
                IsStandaloneProduct     = IsStandaloneProduct,
                InstanceMappingType     = InstanceMappingType,
            };
        }
    }
}
