/*
 * Declares, inside the static class Fields, one enum per record layout, each member naming a field
 * of that layout. Nothing here runs: there are no methods, fields or shared state, only names with
 * numbers. Because no member after the first is given an explicit value, each member's number is
 * its position counted from zero. A trailing Count member therefore equals the number of members
 * before it. Field-type attributes taking a boolean, CheckColumnExists markers and Obsolete
 * markers add metadata to single members but never change their numbers, so inserting, removing or
 * reordering a member renumbers everything after it.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using System;

namespace SelroLia.DOCs.DatabaseObjects
{
	public static partial class Fields
	{
		/// <summary>
		/// PK is set to 0 explicitly, which is the value the first member gets anyway, so UserID,
		/// ReferenceID and Filter are 1, 2 and 3. There is no Count member, so code that needs the
		/// number of fields here cannot read it from the enum.
		/// </summary>
		public enum AccessFilters
		{
            PK = 0,
            UserID,
            ReferenceID,
            Filter,
        }

		/// <summary>
		/// Three members numbered 0 to 2 with no Count. CommandID comes before GroupID here, so its
		/// number differs from the order used in AccessGroups, where PK leads.
		/// </summary>
		public enum AccessGroupCommands
		{
            CommandID,
            GroupID,
            Enable,
        }

		public enum AccessGroups
		{
            PK,
            Guid,
            Name,
            TypeID,
            Temporary,
            SystemType,
        }

		/// <summary>
		/// Marked Obsolete, so every reference to this enum or its members from code not itself
		/// marked Obsolete raises a compiler warning carrying the attached message. The values are
		/// unaffected: UserID is 0, LinkID 5 and Count 6.
		/// </summary>
		[Obsolete("Используется только для конвертации старых БД")]
		public enum AccessRights
		{
            UserID,
            ReferenceID,
            ObjectID,
            AccessGroupID,
            StageID,
            LinkID,
            Count,
        }

		/// <summary>
		/// Numbered from arc_UserID at 0 to arc_EndDate at 11, so Count is 12. A member added
		/// before Count raises it to 13 and shifts every later member by one.
		/// </summary>
		public enum AccessRightsCache
		{
            arc_UserID,
            arc_CommandID,
            arc_Enabled,
            arc_ReferenceID,
            arc_s_AccessObjectID,
			/// <summary>
			/// arc_AccessDirection is the only member of this enum marked CheckColumnExists. The
			/// attribute does not affect numbering, so it stays 5 and arc_s_StageID stays 6.
			/// </summary>
			[CheckColumnExists]
            arc_AccessDirection,
            arc_s_StageID,
            arc_s_AuthorID,
			arc_FromReferenceID,
			arc_FromObjectID,
            arc_StartDate,
            arc_EndDate,
            Count,
        }

		/// <summary>
		/// The field-type attributes here are written with the full namespace path instead of the
		/// short form used in later enums. Every member except Count carries one, and only ObjectId
		/// passes true. UserId is 3 and HostId 4, the reverse of ExportLog and ImportLog, so the
		/// same name can mean a different number in another log enum. Count is 8.
		/// </summary>
		public enum AccessesLog
		{
            [SelroLia.DOCs.Data.Int64FieldType(false)]
            PK,
            [SelroLia.DOCs.Data.DateTimeWithOffsetFieldType(false)]
            EventTime,
            [SelroLia.DOCs.Data.Int32FieldType(false)]
            EventType,
            [SelroLia.DOCs.Data.Int32FieldType(false)]
            UserId,
            [SelroLia.DOCs.Data.Int32FieldType(false)]
            HostId,
            [SelroLia.DOCs.Data.StringFieldType(false)]
            ReferenceCaption,
            [SelroLia.DOCs.Data.GuidFieldType(false)]
            ReferenceGuid,
            [SelroLia.DOCs.Data.Int32FieldType(true)]
            ObjectId,
            Count,
        }

		/// <summary>
		/// PK, AppID and ClientConfId are 0 to 2, so Count is 3.
		/// </summary>
		public enum AppConfigurations
		{
            PK,
            AppID,
            ClientConfId,
            Count,
        }

		/// <summary>
		/// Seven members before Count, from PK at 0 to ConfigurationUseType at 6, so Count is 7.
		/// </summary>
		public enum Applications
		{
            PK,
            Guid,
            Name,
            Description,
            EventServiceApp,
            FileObjectId,
            ConfigurationUseType,
            Count,
        }

		/// <summary>
		/// Shares its layout with ArLinkedStages position by position. The only difference is at 7,
		/// which is UserID here and StageID there, and AccessGroupID 8 and EditDate 9 sit at the
		/// same numbers in both. Neither enum has a Count member.
		/// </summary>
		public enum ArLinkedObjects
		{
			PK,
			ReferenceID,
			LinkID,
			ObjectID,
			xReferenceID,
			xObjectID,
			xAccessObjectID,
			UserID,
			AccessGroupID,
			EditDate,
		}

		public enum ArLinkedStages
		{
			PK,
			ReferenceID,
			LinkID,
			ObjectID,
			xReferenceID,
			xObjectID,
			xAccessObjectID,
			StageID,
			AccessGroupID,
			EditDate,
		}

		/// <summary>
		/// The Ar enums share names but not positions. ObjectID is 4 here, 3 in ArReferenceObjects
		/// and ArLinkedObjects, while EditDate is 6 here and 4 in ArReferences. A number taken from
		/// one of these enums must never be used to read a layout described by another.
		/// </summary>
		public enum ArLinks
		{
			PK,
			ReferenceID,
			LinkID,
			UserID,
			ObjectID,
			AccessGroupID,
			EditDate,
		}

		/// <summary>
		/// AccessDirection sits at 4, between ObjectID and AccessGroupID, so AccessGroupID is 5 and
		/// EditDate 6, matching their numbers in ArLinks.
		/// </summary>
		public enum ArReferenceObjects
		{
			PK,
			ReferenceID,
			UserID,
			ObjectID,
			AccessDirection,
			AccessGroupID,
			EditDate,
		}

		/// <summary>
		/// The shortest of the reference-level Ar enums: PK, ReferenceID, AccessGroupID and
		/// EditDate are 0 to 3.
		/// </summary>
		public enum ArReferenceOwners
		{
			PK,
			ReferenceID,
			AccessGroupID,
			EditDate,
		}

		public enum ArReferences
		{
			PK,
			ReferenceID,
			UserID,
			AccessGroupID,
			EditDate,
		}

		/// <summary>
		/// Same shape as ArReferences, with StageID in place of ReferenceID at 1, so EditDate is 4
		/// in both.
		/// </summary>
		public enum ArStages
		{
			PK,
			StageID,
			UserID,
			AccessGroupID,
			EditDate,
		}

		/// <summary>
		/// Without a reference or stage column, AccessGroupID falls to 2 and EditDate to 3.
		/// </summary>
		public enum ArSystem
		{
			PK,
			UserID,
			AccessGroupID,
			EditDate,
		}

		public enum CatalogFolderItems
		{
			CatalogFolderID,
			ObjectID,
		}

		/// <summary>
		/// Eleven members precede Count: PK 0, Guid 1, ParentID 2, CatalogID 3, then Type through
		/// CustomIcon at 4 to 10. That gives Count 11.
		/// </summary>
		public enum CatalogFolders
		{
			PK,
			Guid,
			ParentID,
			CatalogID,
			Type,
			Name,
			Icon,
			Properties,
			Filter,
			ParameterSearchFolder,
			CustomIcon,
			Count,
		}

		public enum CatalogUsers
		{
			CatalogID,
			UserID,
		}

		/// <summary>
		/// PK through UsersUseType are 0 to 5, so Count is 6.
		/// </summary>
		public enum Catalogs
		{
			PK,
			Guid,
			ReferenceID,
			UserID,
			Name,
			UsersUseType,
			Count,
		}

		/// <summary>
		/// The first fourteen members, s_PK at 0 through s_AccessObjectID at 13, have the same
		/// names and numbers as in Users. The layouts differ at 14 (s_ParentID here, s_SystemObject
		/// there), and both have s_SourceVersion at 15.
		/// </summary>
		public enum Certificates
		{
            s_PK,
            s_ObjectID,
            s_Guid,
            s_Version,
            s_ActualVersion,
            s_ClientViewID,
            s_Deleted,
            s_State,
            s_AuthorID,
            s_CreationDate,
            s_EditorID,
            s_EditDate,
            s_ClassID,
            s_AccessObjectID,
            s_ParentID,
            s_SourceVersion,
            Name,
            ExpirationDate,
            Algorithm,
            Hash,
            OpenKey,
            PrivateKey,
            Note,
            Schedule,
			/// <summary>
			/// Key is the last member before Count, at 24, so Count is 25. Members added after Key
			/// and before Count raise Count without moving any earlier number.
			/// </summary>
			Key,
			Count,
        }

		/// <summary>
		/// PK through VersionDeleted are 0 to 7, so Count is 8.
		/// </summary>
		public enum ChangelistObjects
		{
			PK,
			ChangelistID,
			GroupID,
			ObjectID,
			ObjectVersion,
			SourceVersion,
			Deleted,
			VersionDeleted,
			Count,
		}

		/// <summary>
		/// PK through Label are 0 to 6, so Count is 7.
		/// </summary>
		public enum Changelists
		{
			PK,
			UserID,
			UserName,
			HostID,
			Date,
			Comment,
			Label,
			Count,
		}

		/// <summary>
		/// Every member has a field-type attribute with false. PK alone uses the 64-bit variant and
		/// the four id members use the 32-bit one. There is no Count member.
		/// </summary>
		public enum CharacteristicsUsage
		{
            [Int64FieldType(false)]
            PK,
            [Int32FieldType(false)]
            CharacteristicID,
            [Int32FieldType(false)]
            LinkGroupID,
            [Int32FieldType(false)]
            ObjectID,
            [Int32FieldType(false)]
            ClassID,
		}

		public enum ClassChildren
		{
            ClassID,
            ChildClassGuid,
        }

		public enum ClassGroupSettings
		{
			ClassID,
			GroupID,
			SettingsID,
			Data,
		}

		public enum ClassGroups
		{
            ClassID,
            GroupGuid,
            IsSwappedToSelf,
        }

		public enum ClassMasters
		{
            ClassID,
            MasterClassGuid,
        }

		/// <summary>
		/// Twenty-five members precede Count, so Count is 25. Attributes, at 18, is the only member
		/// with a field-type attribute, and it passes true. Inserting a member before it would move
		/// Attributes to 19 and Count to 26.
		/// </summary>
		public enum Classes
		{
            PK,
            Guid,
            GroupID,
            BaseClassID,
            Name,
            Comment,
            Icon,
            Sealed,
            Abstract,
            UseBaseClassIcon,
            Root,
            SystemType,
            PropertiesDisplayType,
            CreateFromPrototype,
            SupportsSaveAndCreate,
            UniqueIndexID,
            SchemeID,
            DefaultStageID,
            [StringFieldType(true)]
            Attributes,
            CanChange,
            InheritMasterClasses,
            Hidden,
            ObjectFormat,
            SupportMultiAttachment,
            /// <summary>
            /// In C#, CheckColumnExists() with empty parentheses is the same attribute usage as
            /// CheckColumnExists without them, as on arc_AccessDirection. ChangeCommandVisible
            /// keeps number 24.
            /// </summary>
            [CheckColumnExists()]
            ChangeCommandVisible,
            Count,
        }

		/// <summary>
		/// Unlike most log enums in this class, PK here uses the 32-bit field-type attribute, and
		/// LogType is the only member in the class marked with the 16-bit variant. ReferenceId
		/// alone passes true. There is no Count member.
		/// </summary>
		public enum CleanLogHistory
		{
            [Int32FieldType(false)]
            PK,
            [Int16FieldType(false)]
            LogType,
            [DateTimeWithOffsetFieldType(false)]
            DateTo,
            [DateTimeWithOffsetFieldType(false)]
            DateFrom,
            [Int32FieldType(false)]
            UserId,
            [Int32FieldType(false)]
            HostId,
            [DateTimeWithOffsetFieldType(false)]
            EventTime,
            [Int32FieldType(true)]
            ReferenceId,
        }

		public enum ClientConfigurationGroups
		{
            ConfigurationID,
            GroupID,
        }

		public enum ClientConfigurationLicenses
		{
            ConfigurationID,
            LicenseID,
            UserID,
        }

		public enum ClientConfigurationUsers
		{
            ConfigurationID,
            UserID,
        }

		/// <summary>
		/// Eighteen members from PK at 0 to ConfiguratorGuid at 17 give Count 18. ReferencesUseType
		/// and UsersUseType are 12 and 13.
		/// </summary>
		public enum ClientConfigurations
		{
            PK,
            Guid,
            Name,
            Comment,
            RegistryName,
            CommandLineArguments,
            MainWindowTitle,
            MainWindowIcon,
            SkinName,
            LoginWindowTitle,
            LoginWindowImage,
            SystemType,
            ReferencesUseType,
            UsersUseType,
            Type,
            MenuStructure,
            IsVisibleControlPanel,
            ConfiguratorGuid,
            Count,
        }

		/// <summary>
		/// Prefixed and unprefixed names are mixed: s_ClientViewID is 0 and s_Guid 4. Count is 10.
		/// </summary>
		public enum ClientViews
		{
            s_ClientViewID,
            UserID,
            HostID,
            ClientSID,
            s_Guid,
            s_Name,
            WorkingFolder,
            Visits,
            LastVisit,
            WebConfigurationGuid,
            Count,
        }

		public enum CredentialTargets
		{
			Name,
			ItemGuid,
			ItemStringId,
			AccessGroupGuid,
			IsEnabled,
			CredentialOwner,
			AccessRightPK,
		}

		/// <summary>
		/// Ten members from LinkID at 0 to DeletedClientViewID at 9, with no Count.
		/// </summary>
		public enum CrossLinks
		{
            LinkID,
            MasterGroupID,
            MasterID,
            SlaveGroupID,
            SlaveID,
            Context,
            CreateChangeListID,
            DeleteChangeListID,
            AddedClientViewID,
            DeletedClientViewID,
        }

		/// <summary>
		/// Every member passes false to its field-type attribute, and there is no Count. EventGuid
		/// at 3 pushes UserId to 4 and HostId to 5, one place later than in AccessesLog.
		/// </summary>
		public enum DataLog
		{
            [Int64FieldType(false)]
            PK,
            [DateTimeWithOffsetFieldType(false)]
            EventTime,
            [Int32FieldType(false)]
            EventType,
            [GuidFieldType(false)]
            EventGuid,
            [Int32FieldType(false)]
            UserId,
            [Int32FieldType(false)]
            HostId,
            [GuidFieldType(false)]
            Guid,
            [StringFieldType(false)]
            Name,
            [StringFieldType(false)]
            Description,
            [GuidFieldType(false)]
            LinkGuid,
        }

		/// <summary>
		/// ClientViewID through PacketGUID are 0 to 3, so Count is 4.
		/// </summary>
		public enum Desktop
		{
            ClientViewID,
            GroupID,
            ObjectPK,
            PacketGUID,
            Count,
        }

		public enum DialogGroupPages
		{
            DialogGroupID,
            PageID,
            Order,
        }

		/// <summary>
		/// PK through Order are 0 to 7, so Count is 8.
		/// </summary>
		public enum DialogGroups
		{
            PK,
            Guid,
            DialogID,
            Name,
            Comment,
            Icon,
            GeneratedForGroupID,
            Order,
            Count,
        }

		public enum DialogLinks
		{
            DialogID,
            LinkGuid,
        }

		public enum DialogPageConfigurations
		{
            PK,
            PageID,
            ConfigurationID,
            ConfigurationGuid,
        }

		public enum DialogPageUsers
		{
            PageID,
            UserID,
        }

		/// <summary>
		/// Twenty-three members precede Count. Data is 8, DataXml 20 and NativeData 22, so Count is
		/// 23.
		/// </summary>
		public enum DialogPages
		{
            PK,
            Guid,
            Name,
            Comment,
            GroupID,
            ClassID,
            Type,
            Icon,
            Data,
            Assembly,
            ClassName,
            UsedInPanel,
            UsedInDialog,
            Hidden,
            UsedInClient,
            GeneratedForGroupID,
            DialogType,
            AccessType,
            ConfigurationUseType,
            Filter,
            DataXml,
            HasNativeData,
            NativeData,
            Count,
        }

		/// <summary>
		/// PK through HideToolbarInSeparateWindow are 0 to 9, so Count is 10.
		/// </summary>
		public enum Dialogs
		{
            PK,
            Guid,
            Name,
            Comment,
            GroupID,
            ClassID,
            Type,
            Dockable,
            EditObjectListInPropertyPanel,
            HideToolbarInSeparateWindow,
            Count,
        }

		/// <summary>
		/// PK through Data are 0 to 10, so Count is 11. Priority is 7 and Disabled 9.
		/// </summary>
		public enum EventHandlers
		{
            PK,
            GroupID,
            ClassID,
            Type,
            EventID,
            HandlerID,
            EntryPoint,
            Priority,
            RunOnlyOnClient,
            Disabled,
            Data,
            Count,
        }

		/// <summary>
		/// ClassId, EventId and Inherit are 0 to 2, so Count is 3.
		/// </summary>
		public enum EventHandlersInheritance
		{
            ClassId,
            EventId,
            Inherit,
            Count,
        }

		public enum Events
		{
            PK,
            Guid,
            GroupID,
            Name,
            ButtonData,
            Count,
        }

		/// <summary>
		/// Matches ImportLog member for member except at 7 (ExportedObjects here, ImportedObjects
		/// there). HostId is 3 and UserId 4, FileName, ExportedObjects, ErrorText and ErrorStack
		/// pass true, and Count is 10.
		/// </summary>
		public enum ExportLog
		{
            [Int64FieldType(false)]
            PK,
            [DateTimeWithOffsetFieldType(false)]
            EventTime,
            [Int32FieldType(false)]
            EventType,
            [Int32FieldType(false)]
            HostId,
            [Int32FieldType(false)]
            UserId,
            [StringFieldType(true)]
            FileName,
            [Int32FieldType(false)]
            GroupID,
            [StringFieldType(true)]
            ExportedObjects,
            [StringFieldType(true)]
            ErrorText,
            [StringFieldType(true)]
            ErrorStack,
            Count,
        }

		public enum FileServers
		{
            Name,
            ServerAddress,
            Storage,
            DefaultServer,
        }

		public enum Files
		{
            DuplicateAuthorID,
            DuplicateSourceID,
            DuplicateDate,
            Name,
            FileServerID,
            s_ParentID,
            s_ActualVersion,
            Path,
        }

		/// <summary>
		/// The first five members carry no field-type attribute. The last five, from Description at
		/// 5 to FileName at 9, each carry StringFieldType with true. There is no Count.
		/// </summary>
		public enum FilesHistory
		{
            PK,
            FileID,
            ClientViewID,
            Timestamp,
            HostID,
            [StringFieldType(true)]
            Description,
            [StringFieldType(true)]
            FileKey,
            [StringFieldType(true)]
            ClientAddress,
            [StringFieldType(true)]
            LocalPath,
            [StringFieldType(true)]
            FileName,
        }

		public enum FilterFolders
		{
            PK,
            Guid,
            ParentID,
            UserID,
            Name,
            Count,
        }

		/// <summary>
		/// PK through Sorting are 0 to 8, so Count is 9.
		/// </summary>
		public enum Filters
		{
            PK,
            Guid,
            UserID,
            GroupID,
            FolderID,
            Name,
            Filter,
            Output,
            Sorting,
            Count,
        }

		public enum GetClassStages
		{
            ClassID,
            SchemeID,
            DefaultStageID,
        }

		public enum GetClassUniqueIndexes
		{
            ClassID,
            UniqueIndexID,
        }

		public enum Hosts
		{
            HostID,
            HostName,
            s_Guid,
        }

		/// <summary>
		/// Same numbering as ExportLog: GroupID is 6, ImportedObjects 7 and Count 10.
		/// </summary>
		public enum ImportLog
		{
            [Int64FieldType(false)]
            PK,
            [DateTimeWithOffsetFieldType(false)]
            EventTime,
            [Int32FieldType(false)]
            EventType,
            [Int32FieldType(false)]
            HostId,
            [Int32FieldType(false)]
            UserId,
            [StringFieldType(true)]
            FileName,
            [Int32FieldType(false)]
            GroupID,
            [StringFieldType(true)]
            ImportedObjects,
            [StringFieldType(true)]
            ErrorText,
            [StringFieldType(true)]
            ErrorStack,
            Count,
        }

		public enum IndexParameters
		{
            IndexID,
            ParameterID,
            CheckDefaultValue,
            Count,
        }

		/// <summary>
		/// PK through UniqueKey are 0 to 4, so Count is 5.
		/// </summary>
		public enum Indexes
		{
            PK,
            Guid,
            GroupID,
            Name,
            UniqueKey,
            Count,
        }

		public enum InstalledConfigurations
		{
            Name,
        }

		/// <summary>
		/// Three 32-bit members, all passing false, numbered 0 to 2, with no Count.
		/// </summary>
		public enum LicensesQuota
		{
            [Int32FieldType(false)]
            UserId,
            [Int32FieldType(false)]
            LicenseId,
            [Int32FieldType(false)]
            TotalCount,
        }

		/// <summary>
		/// Duration, at 11, is the only member besides PK using the 64-bit field-type attribute.
		/// MacroName, MacroMethod and ErrorText pass true. Count is 13.
		/// </summary>
		public enum MacroRunLog
		{
            [Int64FieldType(false)]
            PK,
            [DateTimeWithOffsetFieldType(false)]
            EventTime,
            [Int32FieldType(false)]
            EventType,
            [Int32FieldType(false)]
            HostId,
            [Int32FieldType(false)]
            UserId,
            [Int32FieldType(false)]
            MacroId,
            [StringFieldType(true)]
            MacroName,
            [Int32FieldType(false)]
            MacroVersion,
            [StringFieldType(true)]
            MacroMethod,
            [DateTimeWithOffsetFieldType(false)]
            StartTime,
            [DateTimeWithOffsetFieldType(false)]
            EndTime,
            [Int64FieldType(false)]
            Duration,
            [StringFieldType(true)]
            ErrorText,
            Count,
        }

		public enum MailAccess
		{
            PK,
            AccountID,
            OwnerID,
            UserObjectID,
            AccessType,
            Access,
            Count,
        }

		/// <summary>
		/// PK through ParentID are 0 to 7, so Count is 8.
		/// </summary>
		public enum MailAccounts
		{
            PK,
            Name,
            Email,
            UserName,
            Guid,
            UserID,
            Settings,
            ParentID,
            Count,
        }

		public enum MailAttachedFiles
		{
            PK,
            Name,
            Size,
            Data,
        }

		public enum MailAttachedObjects
		{
            PK,
            GroupID,
            ObjectID,
            ClassID,
            ObjectName,
            GroupName,
        }

		public enum MailAttachments
		{
            PK,
            ItemID,
            AttachmentID,
            AttachmentType,
            ExtendedType,
            ExtendedData,
        }

		public enum MailCategories
		{
            PK,
            Guid,
            UserID,
            Name,
            Color,
            Count,
        }

		public enum MailFolders
		{
            PK,
            Guid,
            ParentID,
            UserID,
            Type,
            Name,
            Comment,
            Icon,
            TaskFilter,
            LoadSharedTasks,
            AccountID,
            Count,
        }

		public enum MailItemCategories
		{
            PK,
            MailItemUserID,
            ItemType,
            CategoryID,
            Count,
        }

		public enum MailItems
		{
            PK,
            Guid,
            Type,
            Subject,
            SentDate,
            BodyType,
            Body,
            AttachmentCount,
            VisibleAttachmentCount,
            ParentID,
            ThreadGUID,
            Count,
        }

		public enum MailMessageParameters
		{
            PK,
            Users,
            UID,
            AccountID,
            Count,
        }

		public enum MailMessageUserParams
		{
            PK,
            ItemID,
            UserID,
            IsSender,
            FolderID,
            ReceivedDate,
            ReadDate,
        }

		public enum MailMessageUsers
		{
            PK,
            ItemID,
            Name,
            UserID,
            Type,
            Deleted,
        }

		public enum MailRules
		{
            PK,
            Guid,
            Name,
            AccountID,
            UserID,
            IsActive,
            PriorityIndex,
            Settings,
            Count,
        }

		/// <summary>
		/// PercentComplete, Status, ExtendedType and ExtendedData are 7, 9, 10 and 11 here but 9,
		/// 10, 12 and 13 in MailTaskUsers. Count is 12.
		/// </summary>
		public enum MailTaskParameters
		{
            PK,
            SenderID,
            OnBehalfID,
            ControllerID,
            StartDate,
            EndDate,
            CheckDate,
            PercentComplete,
            Priority,
            Status,
            ExtendedType,
            ExtendedData,
            Count,
        }

		/// <summary>
		/// Fifteen members from PK at 0 to Deleted at 14 give Count 15.
		/// </summary>
		public enum MailTaskUsers
		{
            PK,
            ItemID,
            UserID,
            Name,
            Type,
            ReceivedDate,
            ReadDate,
            AcceptDate,
            CompleteDate,
            PercentComplete,
            Status,
            Comment,
            ExtendedType,
            ExtendedData,
            Deleted,
            Count,
        }

		public enum MandatoryAccessLevels
		{
            Level,
            Name,
            Alias,
            SystemLevel,
            Icon,
        }

		public enum MandatoryAccessUserLevels
		{
            UserID,
            Level,
        }

		/// <summary>
		/// ExecutionPlace, at 10, is the only member marked with the byte field-type attribute.
		/// Transaction sits at 2, so EventType is 3 rather than the 2 it has in most log enums
		/// here. Count is 12.
		/// </summary>
		public enum MasterServerLog
		{
            [Int64FieldType(false)]
            PK,
            [DateTimeWithOffsetFieldType(false)]
            EventTime,
            [GuidFieldType(false)]
            Transaction,
            [Int32FieldType(false)]
            EventType,
            [StringFieldType(false)]
            Description,
            [GuidFieldType(false)]
            Source,
            [GuidFieldType(false)]
            Receiver,
            [GuidFieldType(false)]
            Reference,
            [GuidFieldType(false)]
            MasterServer,
            [GuidFieldType(false)]
            MasterDataBinding,
            [ByteFieldType(false)]
            ExecutionPlace,
            [GuidFieldType(false)]
            User,
            Count,
        }

		/// <summary>
		/// All seven members pass true to the 32-bit field-type attribute, from MasterReferenceID
		/// at 0 to LinkToAltRepID at 6. There is no Count.
		/// </summary>
		public enum ObjectsInstances
		{
            [Int32FieldType(true)]
            MasterReferenceID,
            [Int32FieldType(true)]
            InstancesReferenceID,
            [Int32FieldType(true)]
            LinkToObjectID,
            [Int32FieldType(true)]
            LinkToHierarchyID,
            [Int32FieldType(true)]
            InstanceMainClassID,
            [Int32FieldType(true)]
            LinkToInstancesMappingID,
            [Int32FieldType(true)]
            LinkToAltRepID,
        }

		public enum ParameterCalculations
		{
            ClassID,
            ParameterID,
            Calculation,
            Count,
        }

		/// <summary>
		/// Fifty-eight members numbered 0 to 57 and no Count, so the highest value is
		/// SupportsStructureTypes at 57. Members marked CheckColumnExists are interleaved with
		/// unmarked ones. For example, LogDataTableName 3 and LogData 4 are marked, while Caption 5
		/// is not.
		/// </summary>
		public enum ParameterGroups
		{
            PK,
            Guid,
            TableName,
			[CheckColumnExists()]
            LogDataTableName,
			[CheckColumnExists()]
            LogData,
            Caption,
            Comment,
            Type,
            MasterGroupID,
            SlaveGroupID,
            LinkType,
            LinkVisibility,
			[CheckColumnExists()]
            LinkRequired,
            Icon,
            DefaultParameterID,
			[CheckColumnExists()]
            ObjectFormat,
            Visible,
            HierarchyType,
            ActivityStatus,
            CheckAccess,
            SupportsClasses,
            SupportsDesktop,
            SupportsRecycleBin,
            SupportsSystemObjects,
            SupportsPrototypes,
            SupportsOrder,
            SystemType,
            SupportsSignature,
            [CheckColumnExists()]
            UseAllSignatureTypes,
            SupportsStages,
            [CheckColumnExists()]
            SupportsRevisions,
            [CheckColumnExists()]
            RevisionNamingRuleGuid,
            UniqueIndexID,
            SchemeID,
            DefaultStageID,
            PrivateFolderPrototypeID,
			[CheckColumnExists()]
			DoubleDirectionLink,
            UserControl,
            SelectionPath,
            CanChangeClass,
			[CheckColumnExists()]
            IsAsymmetricLink,
			[CheckColumnExists()]
			SupportsEncryption,
			[CheckColumnExists()]
			SupportsExtendedParameters,
			[CheckColumnExists()]
			ExtendedParametersStorage,
			[CheckColumnExists()]
			SupportsOwner,
			/// <summary>
			/// AuthorAccessGroupID is number 45 and is marked Obsolete. Any reference to it warns,
			/// but it still holds its place. Deleting it would move SupportsMandatoryAccess from 46
			/// to 45 and each later member down by one.
			/// </summary>
			[Obsolete("Данное поле использовалось в T-FLEX DOCs 14")]
			AuthorAccessGroupID,
			[CheckColumnExists()]
			SupportsMandatoryAccess,
			[CheckColumnExists()]
			DefaultAccessLevel,
			[CheckColumnExists()]
			SupportsConfigurationSettings,
			[CheckColumnExists()]
			SupportsDesignContexts,
			[CheckColumnExists()]
			SearchQueryLinkFilter,
			[CheckColumnExists()]
			SearchQueryLinkPathToFilter,
			[CheckColumnExists()]
			ConfiguratorGuid,
			[CheckColumnExists()]
			SupportsObjectsInstances,
			[CheckColumnExists()]
			IsObjectsInstancesImpl,
			[CheckColumnExists()]
			SupportsActivityDates,
			[CheckColumnExists()]
			SupportsApplicability,
			[CheckColumnExists()]
			SupportsStructureTypes,
        }

		/// <summary>
		/// Eight members before Count, so Count is 8. ReferenceCaption and ReferenceGuid come
		/// before UserId, which puts UserId at 5.
		/// </summary>
		public enum ParameterGroupsLog
		{
            [Int64FieldType(false)]
            PK,
            [DateTimeWithOffsetFieldType(false)]
            EventTime,
            [Int32FieldType(false)]
            EventType,
            [StringFieldType(false)]
            ReferenceCaption,
            [GuidFieldType(false)]
            ReferenceGuid,
            [Int32FieldType(false)]
            UserId,
            [Int32FieldType(false)]
            HostId,
            [StringFieldType(false)]
            Description,
            Count,
        }

		public enum ParameterGroupsSignatureTypes
		{
            ParameterGroupID,
            SignatureTypeID,
        }

		public enum ParameterListValues
		{
            Guid,
            ParameterID,
            Name,
            Value,
            Icon,
            Order,
            Count,
        }

		/// <summary>
		/// MinParameterId and MaxParameterId pass true, while PK, Guid and Name pass false. The
		/// numbers run 0 to 4 with no Count.
		/// </summary>
		public enum ParameterRanges
		{
            [Int32FieldType(false)]
            PK,
            [GuidFieldType(false)]
            Guid,
            [Int32FieldType(true)]
            MinParameterId,
            [Int32FieldType(true)]
            MaxParameterId,
			[StringFieldType(false)]
			Name,
        }

		/// <summary>
		/// Twenty-seven members, 0 to 26, and no Count. The members marked CheckColumnExists are
		/// UnitGuid at 10 and the trailing run CertificateGuid 22 through RangeID 26.
		/// </summary>
		public enum Parameters
		{
            PK,
            Guid,
            GroupID,
            Type,
            FieldName,
            Caption,
            Comment,
            Format,
            DefaultValue,
            Length,
			[CheckColumnExists()]
			UnitGuid,
            ListType,
            Required,
            Visible,
            Editable,
            Nullable,
            Indexed,
            ActivityStatus,
            SystemType,
            CalculationType,
            State,
            UserControl,
			[CheckColumnExists()]
			CertificateGuid,
			[CheckColumnExists()]
			PreviousState,
			[CheckColumnExists()]
			FullTextSearch,
			[CheckColumnExists()]
			NormalizedFieldName,
			[CheckColumnExists()]
			RangeID,
        }

		/// <summary>
		/// EndDate, at 3, is the only member passing true. Count is 16, one past Result at 15.
		/// </summary>
		public enum ProcessLog
		{
            [Int64FieldType(false)]
            PK,
            [GuidFieldType(false)]
            Task,
            [DateTimeWithOffsetFieldType(false)]
            StartDate,
            [DateTimeWithOffsetFieldType(true)]
            EndDate,
            [GuidFieldType(false)]
            Process,
            [GuidFieldType(false)]
            MainProcess,
            [GuidFieldType(false)]
            ActiveAction,
            [GuidFieldType(false)]
            ParentActiveAction,
            [GuidFieldType(false)]
            Procedure,
            [GuidFieldType(false)]
            State,
            [GuidFieldType(false)]
            Transition,
            [Int32FieldType(false)]
            Event,
            [Int32FieldType(false)]
            ThreadId,
            [Int32FieldType(false)]
            ThreadCount,
            [Int32FieldType(false)]
            TaskCount,
            [StringFieldType(false)]
            Result,
            Count,
        }

		public enum ProductsStructuresExclusions
		{
            ProductStructureID,
            ExclusionGuid,
        }

		public enum RaisedServerEvents
		{
            PK,
            EventHandlerId,
            ObjectId,
            Date,
            EventArgs,
            Count,
        }

		public enum ReferenceCatalog
		{
            PK,
            Guid,
            Name,
            ParentID,
        }

		public enum ReferenceCatalogItems
		{
            ReferenceCatalogID,
            GroupID,
            Count,
        }

		/// <summary>
		/// CreationDate and ExpirationDate use DateTimeFieldType, not the
		/// DateTimeWithOffsetFieldType the log enums use for times.
		/// </summary>
		public enum RefreshSessions
		{
            [Int64FieldType(false)]
            PK,
            [GuidFieldType(false)]
            RefreshToken,
            [GuidFieldType(false)]
            UserGuid,
            [StringFieldType(false)]
            Fingerprint,
            [DateTimeFieldType(false)]
            CreationDate,
            [DateTimeFieldType(false)]
            ExpirationDate,
        }

		public enum Reminders
		{
            PK,
            Guid,
            UserID,
            DateTime,
            Text,
            Type,
        }

		public enum RemindersMailItems
		{
            ReminderID,
            MailItemID,
            OwnerID,
        }

		public enum RemindersObjects
		{
            ReminderID,
            ReferenceID,
            ReferenceObjectID,
        }

		public enum SchemeStages
		{
            SchemeID,
            StageID,
            Count,
        }

		/// <summary>
		/// SchemeID through IsManual are 0 to 4, so Count is 5.
		/// </summary>
		public enum SchemeStagesGraph
		{
            SchemeID,
            FromStageID,
            ToStageID,
            IsAutomatic,
            IsManual,
            Count,
        }

		public enum Schemes
		{
            PK,
            Guid,
            Name,
            Comment,
            Count,
        }

		public enum SelectionObjectsRanking
		{
            ReferenceID,
            ObjectID,
            Context,
            Rank,
        }

		public enum ServerEventHandlerConditions
		{
            PK,
            EventHandlerID,
            ParameterID,
            LinkGroupID,
            Condition,
            Value,
            Count,
        }

		/// <summary>
		/// Fifteen members from PK at 0 to IsCommon at 14 give Count 15.
		/// </summary>
		public enum ServerEventHandlers
		{
            PK,
            Guid,
            Name,
            Comment,
            EventType,
            EventSource,
            Reference,
            Object,
            ActionType,
            ActionXml,
            Enabled,
            UserId,
            CreationDate,
            Filter,
            IsCommon,
            Count,
        }

		/// <summary>
		/// LastSuccessExecuteTime and LastExecuteTime, at 10 and 11, pass true to
		/// DateTimeFieldType, and every other member passes false. Count is 14.
		/// </summary>
		public enum ServerTasks
		{
            [Int32FieldType(false)]
            PK,
            [GuidFieldType(false)]
            Guid,
            [Int32FieldType(false)]
            UserID,
            [StringFieldType(false)]
            Name,
            [StringFieldType(false)]
            Comment,
            [BooleanFieldType(false)]
            Enabled,
            [StringFieldType(false)]
            TriggerType,
            [StringFieldType(false)]
            TriggerXml,
            [StringFieldType(false)]
            ActionType,
            [StringFieldType(false)]
            ActionXml,
            [DateTimeFieldType(true)]
            LastSuccessExecuteTime,
            [DateTimeFieldType(true)]
            LastExecuteTime,
            [StringFieldType(false)]
            LastExecuteResult,
            [Int32FieldType(false)]
            ExecuteCount,
            Count,
        }

		/// <summary>
		/// ConfigurationName and SessionGuid pass true. Count is 9, one past SessionGuid at 8.
		/// </summary>
		public enum SessionsLog
		{
            [Int64FieldType(false)]
            PK,
            [DateTimeWithOffsetFieldType(false)]
            EventTime,
            [Int32FieldType(false)]
            EventType,
            [Int32FieldType(false)]
            UserId,
            [Int32FieldType(false)]
            HostId,
            [Int32FieldType(false)]
            ConfigurationId,
            [StringFieldType(true)]
            ConfigurationName,
            [StringFieldType(false)]
            Description,
            [GuidFieldType(true)]
            SessionGuid,
            Count,
        }

		public enum SettingParameterNames
		{
            PK,
            Name,
            Type,
        }

		/// <summary>
		/// There is no PK member, so Guid is 0. Seventeen members precede Count, so Count is 17.
		/// </summary>
		public enum Settings
		{
            Guid,
            Name,
            IsView,
            ViewID,
            UserID,
            GroupID,
            ObjectID,
            FolderGUID,
            ApplicationID,
            InterfaceID,
            ContextID,
            ConfigurationID,
            ConfigurationUseType,
            Data,
            ShowOpenAsCommand,
            AccessType,
            Comment,
            Count,
        }

		public enum SettingsConfigurations
		{
            PK,
            SettingsGuid,
            ConfigurationID,
            ConfigurationGuid,
        }

		public enum SettingsDefaultViews
		{
            PK,
            SettingsGuid,
            ConfigurationID,
            ConfigurationGuid,
            /// <summary>
            /// IsDeleted is the only attributed member here and takes 4.
            /// </summary>
            [BooleanFieldType(true)]
            IsDeleted,
        }

		public enum SettingsViewUsers
		{
            SettingsGuid,
            UserID,
        }

		public enum SignatureTypeAccessUsers
		{
            SignatureTypeID,
            UserGuid,
        }

		public enum SignatureTypes
		{
            PK,
            Name,
            Description,
            Guid,
            /// <summary>
            /// Only the last two members, UsersAccessType 4 and ReferencesUseType 5, are marked
            /// CheckColumnExists.
            /// </summary>
            [CheckColumnExists()]
            UsersAccessType,
            [CheckColumnExists()]
            ReferencesUseType,
        }

		public enum Signatures
		{
            PK,
            SignatureID,
            UserID,
            ReferenceID,
            ObjectPK,
            SignatureDate,
            State,
            WorkflowID,
            Resolution,
            Actual,
            DigitalSignature,
            SignedParameters,
            s_OnBehalfOf,
			s_CredentialId,
        }

		public enum SigningParameters
		{
            [Int32FieldType(false)]
            GroupID,
            [Int32FieldType(false)]
            ClassID,
            [StringFieldType(false)]
            Data,
        }

		public enum Stages
		{
            PK,
            Guid,
            Name,
            Comment,
            Count,
        }

		/// <summary>
		/// EndDate passes true, and every other member passes false. Count is 10, one past Comment
		/// at 9.
		/// </summary>
		public enum StagesHistory
		{
            [Int32FieldType(false)]
            PK,
            [Int32FieldType(false)]
            StageId,
            [Int32FieldType(false)]
            ReferenceId,
            [Int32FieldType(false)]
            ObjectId,
            [DateTimeFieldType(false)]
            StartDate,
            [DateTimeFieldType(true)]
            EndDate,
            [BooleanFieldType(false)]
            IsActual,
            [Int32FieldType(false)]
            ProcessActionId,
			[Int32FieldType(false)]
			UserId,
			[StringFieldType(false)]
			Comment,
			Count,
        }

		/// <summary>
		/// StageId, SchemeId, StageName and SchemeName pass true. Count is 9.
		/// </summary>
		public enum StagesLog
		{
            [Int64FieldType(false)]
            PK,
            [DateTimeWithOffsetFieldType(false)]
            EventTime,
            [Int32FieldType(false)]
            EventType,
            [Int32FieldType(false)]
            UserId,
            [Int32FieldType(false)]
            HostId,
            [Int32FieldType(true)]
            StageId,
            [Int32FieldType(true)]
            SchemeId,
            [StringFieldType(true)]
            StageName,
            [StringFieldType(true)]
            SchemeName,
            Count,
        }

		public enum StartPageUsers
		{
            WorkingPageID,
            UserID,
        }

		/// <summary>
		/// Four members use the byte field-type attribute: ExchangeMode, ProcessingMode,
		/// ObjectStatus and Status. UserId is 12, HostId 13 and Count 14.
		/// </summary>
		public enum SyncDataLog
		{
            [Int64FieldType(false)]
            PK,
            [DateTimeWithOffsetFieldType(false)]
            EventTime,
            [GuidFieldType(false)]
            Transaction,
            [StringFieldType(false)]
            Description,
            [ByteFieldType(false)]
            ExchangeMode,
            [ByteFieldType(false)]
            ProcessingMode,
            [GuidFieldType(false)]
            MasterDataBinding,
            [StringFieldType(false)]
            Path,
            [StringFieldType(false)]
            ExternalPath,
            [StringFieldType(false)]
            Comment,
            [ByteFieldType(false)]
            ObjectStatus,
            [ByteFieldType(false)]
            Status,
            [Int32FieldType(false)]
            UserId,
            [Int32FieldType(false)]
            HostId,
            Count,
        }

		/// <summary>
		/// Every member passes true to its attribute, and EventType uses StringFieldType, where
		/// other logs mark it as 32-bit. There is no Count.
		/// </summary>
		public enum SystemLog
		{
            [Int64FieldType(true)]
            PK,
            [DateTimeWithOffsetFieldType(true)]
            EventTime,
            [StringFieldType(true)]
            EventType,
            [Int32FieldType(true)]
            UserId,
            [Int32FieldType(true)]
            HostId,
            [StringFieldType(true)]
            Description,
        }

		/// <summary>
		/// Every member passes true, with six members numbered 0 to 5 and no Count.
		/// </summary>
		public enum UpdateActionsApplied
		{
            [Int32FieldType(true)]
            PK,
            [Int32FieldType(true)]
            UpdatesHistoryPK,
            [GuidFieldType(true)]
            UpdateActionGuid,
            [DateTimeWithOffsetFieldType(true)]
            ApplyDate,
            [StringFieldType(true)]
            UpdateName,
            [StringFieldType(true)]
            UpdateComment,
        }

		/// <summary>
		/// EventType is 1, ahead of EventTime at 2, which reverses the order in other log enums.
		/// Count is 9.
		/// </summary>
		public enum UpdatesHistory
		{
            [Int32FieldType(false)]
            PK,
            [Int32FieldType(false)]
            EventType,
            [DateTimeWithOffsetFieldType(false)]
            EventTime,
            [StringFieldType(false)]
            AppVersion,
            [StringFieldType(false)]
            DBVersion,
            [StringFieldType(false)]
            ContractVersion,
            [StringFieldType(false)]
            PrevDBVersion,
            [Int32FieldType(false)]
            Result,
            [StringFieldType(false)]
            Comment,
            Count,
        }

		public enum UserParameters
		{
			SharedWorkspace,
		}

		/// <summary>
		/// Twenty-one members numbered 0 to 20 and no Count, ending with ClientConfiguration at 20.
		/// </summary>
		public enum Users
		{
            s_PK,
            s_ObjectID,
            s_Guid,
            s_Version,
            s_ActualVersion,
            s_ClientViewID,
            s_Deleted,
            s_State,
            s_AuthorID,
            s_CreationDate,
            s_EditorID,
            s_EditDate,
            s_ClassID,
            s_AccessObjectID,
            s_SystemObject,
            s_SourceVersion,
            FullName,
            Description,
            AttachDate,
            Expiredate,
            ClientConfiguration,
        }

		/// <summary>
		/// Every member passes true to its attribute. The numbers run from PK 0 to MasterPassword
		/// 4.
		/// </summary>
		public enum UsersPasswordHistory
		{
            [Int32FieldType(true)]
            PK,
            [Int32FieldType(true)]
            UserId,
            [StringFieldType(true)]
            PasswordHash,
            [DateTimeWithOffsetFieldType(true)]
            EventTime,
            [BooleanFieldType(true)]
            MasterPassword,
        }

		public enum UsingInStructures
		{
            [Int64FieldType(false)]
            PK,
            [Int32FieldType(false)]
            NomenclatureLinkId,
            [Int32FieldType(false)]
            StructureTypeId,
        }

		/// <summary>
		/// Twelve members before Count, from PK at 0 to Response at 11, so Count is 12.
		/// </summary>
		public enum WebServicesLog
		{
            [Int64FieldType(false)]
            PK,
            [DateTimeWithOffsetFieldType(false)]
            EventTime,
            [GuidFieldType(false)]
            WebServiceGuid,
            [StringFieldType(false)]
            ServiceContract,
            [StringFieldType(false)]
            OperationName,
            [Int32FieldType(false)]
            UserId,
            [Int32FieldType(false)]
            ClientViewId,
            [ByteFieldType(false)]
            ExecutionPlace,
            [ByteFieldType(false)]
            ProtocolType,
            [StringFieldType(false)]
            Uri,
            [StringFieldType(false)]
            Request,
            [StringFieldType(false)]
            Response,
            Count,
        }

		public enum WindowsInCompatibilityMode
		{
            ViewID,
        }

		public enum WorkingPageAccessUsers
		{
            PageID,
            UserID,
        }

		public enum WorkingPageConfigurations
		{
            PK,
            WorkingPageID,
            ConfigurationID,
            ConfigurationGuid,
        }

		/// <summary>
		/// Fifteen members give Count 15. AccessType is 12 and DataXml 14.
		/// </summary>
		public enum WorkingPages
		{
            PK,
            Guid,
            UserID,
            Name,
            Comment,
            Data,
            Icon,
            Order,
            AlwaysVisible,
            ConfigurationUseType,
            LastEditorID,
            LastEditDate,
            AccessType,
            PageType,
            DataXml,
            Count,
        }

		/// <summary>
		/// PrimaryKey rather than PK is member 0. Twenty-one members run to EditDate at 20, with no
		/// Count.
		/// </summary>
		public enum xAccessRights
		{
			PrimaryKey,
			AccessTypeID,
			AccessGroupID,
			UserID,
			ReferenceID,
			ObjectID,
			StageID,
			LinkID,
			LinkTypeID,
			AccessDirection,
			xAuthorID,
			xReferenceID,
			xObjectID,
			xAccessObjectID,
			xReferenceAuthorGroupID,
			StartDate,
			EndDate,
			AuthorID,
			CreationDate,
			EditorID,
			EditDate,
		}
	}
}
