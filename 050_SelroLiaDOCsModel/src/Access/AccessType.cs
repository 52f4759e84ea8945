/*
 * Defines the four access kinds of the application as static single instances (System, Reference,
 * Object, Link), each a subclass that registers its commands in the base class's list from its
 * constructor. Each command is built with a back reference to the kind that created it, so a
 * command knows its kind and the kind lists its commands. The order of the Add calls in a
 * constructor is the order Commands yields them in. Some commands are also kept in named
 * properties, so callers reach them without searching Commands. The static fields are created when
 * AccessType is first used.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Access
{
	/// <summary>
	/// Вид прав доступа: системные права, права на справочники, на объекты и на связи. Каждый вид
	/// один на всё приложение и перечисляет команды, которые настраиваются в его группах доступа.
	/// </summary>
	public abstract class AccessType
	{
		/// <summary>
		/// Системные права (команды, которые проверяются в справочнике системных объектов).
		/// </summary>
		public static readonly SystemAccessType System = new SystemAccessType();

		/// <summary>
		/// Права на справочники.
		/// </summary>
		public static readonly ReferenceAccessType Reference = new ReferenceAccessType();

		/// <summary>
		/// Права на объекты справочников.
		/// </summary>
		public static readonly ObjectAccessType Object = new ObjectAccessType();

		/// <summary>
		/// Права на связи объектов.
		/// </summary>
		public static readonly LinkAccessType Link = new LinkAccessType();

		/// <summary>
		/// Filled only through Add while a subclass constructor runs; Commands hands out this same
		/// list, typed as IEnumerable.
		/// </summary>
		private readonly List<AccessCommand> _commands = new List<AccessCommand>();

		/// <summary>
		/// Being private protected, only subclasses in this assembly can call this, and they pass a
		/// matching pair of record kind and command target.
		/// </summary>
		private protected AccessType(AccessTypeID accessTypeID, AccessCommandType type)
		{
			AccessTypeID = accessTypeID;
			Type = type;
		}

		/// <summary>
		/// Идентификатор вида прав, как его хранит группа доступа (AccessGroup.TypeId).
		/// </summary>
		public int Id => (int)AccessTypeID;

		/// <summary>
		/// Вид записей прав, которые сохраняются для групп этого вида.
		/// </summary>
		public AccessTypeID AccessTypeID { get; }

		/// <summary>
		/// К чему относятся команды этого вида.
		/// </summary>
		public AccessCommandType Type { get; }

		/// <summary>
		/// Имя вида прав.
		/// </summary>
		public abstract string Name { get; }

		/// <summary>
		/// Команды, которые настраиваются в группах доступа этого вида.
		/// </summary>
		public IEnumerable<AccessCommand> Commands => _commands;

		/// <summary>
		/// Права на объекты справочников.
		/// </summary>
		public bool IsObject => this == Object;

		/// <summary>
		/// Makes a command owned by this kind, appends it to the list and returns it, so a
		/// constructor can also keep it in a named property. Ids are not checked, so a repeated id
		/// would be listed twice.
		/// </summary>
		private protected AccessCommand Add(AccessCommandId commandId)
		{
			var command = new AccessCommand(commandId, this);
			_commands.Add(command);
			return command;
		}

		/// <summary>
		/// Lists and combo boxes that show a kind display its localized name.
		/// </summary>
		public override string ToString() => Name;
	}

	/// <summary>
	/// Системные права.
	/// </summary>
	public sealed class SystemAccessType : AccessType
	{
		/// <summary>
		/// The commands checked in the system objects' reference; ten of them are also kept in
		/// properties for direct checks.
		/// </summary>
		internal SystemAccessType() : base(AccessTypeID.System, AccessCommandType.System)
		{
			Add(AccessCommandId.SystemCreateReference);
			Add(AccessCommandId.SystemEditCommonWorkingPages);
			Add(AccessCommandId.SystemEditPersonalWorkingPages);
			EditCommonSearchConditions = Add(AccessCommandId.SystemEditCommonSearchConditions);
			EditPersonalSearchConditions = Add(AccessCommandId.SystemEditPersonalSearchConditions);
			EditCommonFilters = Add(AccessCommandId.SystemEditCommonFilters);
			EditPersonalFilters = Add(AccessCommandId.SystemEditPersonalFilters);
			Add(AccessCommandId.SystemEditCommonViews);
			Add(AccessCommandId.SystemEditPersonalViews);
			Add(AccessCommandId.SystemEditCommonCatalogs);
			Add(AccessCommandId.SystemEditPersonalCatalogs);
			Add(AccessCommandId.SystemEditConfigurations);
			EditEmailAccounts = Add(AccessCommandId.SystemEditEmailAccounts);
			EditCommonEventHandlers = Add(AccessCommandId.SystemEditCommonEventHandlers);
			EditPersonalEventHandlers = Add(AccessCommandId.SystemEditPersonalEventHandlers);
			DevelopmentCommonPrototypeLinearBusinessProcesses = Add(AccessCommandId.SystemDevelopmentCommonPrototypeLinearBusinessProcesses);
			ManageServerTasks = Add(AccessCommandId.SystemManageServerTasks);
			Add(AccessCommandId.SystemSecurityAdministrator);
			// Registered under the system kind and kept in its own property, though its id's name
			// starts with Object.
			ObjectChangeMasterServer = Add(AccessCommandId.ObjectChangeMasterServer);
		}

		/// <summary>
		/// Taken from the string resources, so the name follows the current UI language.
		/// </summary>
		public override string Name => Texts.SystemAccessType;

		public AccessCommand EditCommonSearchConditions { get; }
		public AccessCommand EditPersonalSearchConditions { get; }
		public AccessCommand EditCommonFilters { get; }
		public AccessCommand EditPersonalFilters { get; }
		public AccessCommand EditEmailAccounts { get; }
		public AccessCommand EditCommonEventHandlers { get; }
		public AccessCommand EditPersonalEventHandlers { get; }
		public AccessCommand DevelopmentCommonPrototypeLinearBusinessProcesses { get; }
		public AccessCommand ManageServerTasks { get; }
		public AccessCommand ObjectChangeMasterServer { get; }
	}

	/// <summary>
	/// Права на справочники.
	/// </summary>
	public sealed class ReferenceAccessType : AccessType
	{
		/// <summary>
		/// Commands set per reference; only ChangeStructure is also kept in a property.
		/// </summary>
		internal ReferenceAccessType() : base(AccessTypeID.Reference, AccessCommandType.Reference)
		{
			ChangeStructure = Add(AccessCommandId.ReferenceChangeStructure);
			Add(AccessCommandId.ReferenceChangeExtendedParameters);
			Add(AccessCommandId.ReferenceChangeAccess);
			Add(AccessCommandId.ReferenceDelete);
			Add(AccessCommandId.ReferenceExport);
			Add(AccessCommandId.ReferenceTablePaste);
			Add(AccessCommandId.ReferenceVisible);
			Add(AccessCommandId.ReferenceShowInCatalog);
			Add(AccessCommandId.ReferenceChangeWindowSettings);
			Add(AccessCommandId.ReferenceEditCommonViews);
			Add(AccessCommandId.ReferenceEditPersonalViews);
			Add(AccessCommandId.ReferenceEditCommonCatalogs);
			Add(AccessCommandId.ReferenceEditPersonalCatalogs);
		}

		/// <summary>
		/// Localized like the other kinds' names.
		/// </summary>
		public override string Name => Texts.ReferenceAccessType;

		public AccessCommand ChangeStructure { get; }
	}

	/// <summary>
	/// Права на объекты справочников.
	/// </summary>
	public sealed class ObjectAccessType : AccessType
	{
		/// <summary>
		/// Commands set per reference object; five of them are also kept in properties. IsObject
		/// compares by reference, so it is true only for the static Object instance, not for
		/// another ObjectAccessType built in this assembly.
		/// </summary>
		internal ObjectAccessType() : base(AccessTypeID.Object, AccessCommandType.Object)
		{
			Add(AccessCommandId.ObjectRead);
			Add(AccessCommandId.AttributeRead);
			// Edit rights on an object are reached through the property named Change, not by the
			// id's name.
			Change = Add(AccessCommandId.ObjectEdit);
			CreateChildren = Add(AccessCommandId.ObjectCreateChildren);
			Add(AccessCommandId.ObjectPrint);
			Add(AccessCommandId.ObjectChangeAccess);
			Add(AccessCommandId.ObjectCopy);
			Add(AccessCommandId.ObjectClearHistory);
			Add(AccessCommandId.ObjectReadHistory);
			Add(AccessCommandId.ObjectDelete);
			Add(AccessCommandId.ObjectChangeStage);
			Add(AccessCommandId.ObjectChangeSignature);
			Add(AccessCommandId.ObjectEditSaveSignature);
			Add(AccessCommandId.ObjectChangeClass);
			Add(AccessCommandId.ObjectMoving);
			Add(AccessCommandId.ObjectCreateDuplicate);
			UnlockReferenceObject = Add(AccessCommandId.ObjectUnlockReferenceObject);
			Add(AccessCommandId.ObjectChangeOwner);
			Add(AccessCommandId.ObjectEditingRemarks);
			Add(AccessCommandId.ObjectVersionDelete);
			Add(AccessCommandId.ObjectChangeOrderIndex);
			// The creation and deletion of hierarchy links are kept as a pair of properties, so
			// callers can check each direction apart.
			ObjectCreateHierarchyLink = Add(AccessCommandId.ObjectCreateHierarchyLink);
			ObjectDeleteHierarchyLink = Add(AccessCommandId.ObjectDeleteHierarchyLink);
			Add(AccessCommandId.ObjectChangeInstances);
		}

		public override string Name => Texts.ReferenceObjectsAccessType;

		public AccessCommand Change { get; }
		public AccessCommand CreateChildren { get; }
		public AccessCommand UnlockReferenceObject { get; }
		public AccessCommand ObjectCreateHierarchyLink { get; }
		public AccessCommand ObjectDeleteHierarchyLink { get; }
	}

	/// <summary>
	/// Права на связи объектов.
	/// </summary>
	public sealed class LinkAccessType : AccessType
	{
		/// <summary>
		/// Link rights hold two commands, adding and removing a link, and expose no named property,
		/// so callers find them in Commands.
		/// </summary>
		internal LinkAccessType() : base(AccessTypeID.Link, AccessCommandType.Link)
		{
			Add(AccessCommandId.LinkAdd);
			Add(AccessCommandId.LinkRemove);
		}

		public override string Name => Texts.LinkAccessType;
	}
}
