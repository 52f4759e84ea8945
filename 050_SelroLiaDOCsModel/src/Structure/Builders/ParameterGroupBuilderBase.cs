using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Resources;
using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure.Builders
{
	/// <summary>
	/// Класс-предок, высоуровневых классов для создания, сохранения и редактирования группы параметров.
	/// <para xml:lang="en">Ancestral class, is the high level class for creation, saving and editing of a group of parameters.</para>
	/// </summary>
	public abstract class ParameterGroupBuilderBase
	{
		/// <summary>
		/// Null means the next Data access clones the source of ParameterGroup. SaveData clears it
		/// after every save.
		/// </summary>
		private Data.ParameterGroup _data;
		private IconImage _icon;

		/// <summary>
		/// Сохраняет изменения.
		/// <para xml:lang="en">Saves changes.</para>
		/// </summary>
		public abstract void Save();

		/// <summary>
		/// Возвращает задачу, которая асинхронно сохраняет изменения.
		/// <para xml:lang="en">Returns a task that asynchronously saves changes.</para>
		/// </summary>
		/// <param name="token">Токен отмены задачи.<para xml:lang="en">Task cancellation token.</para></param>
		/// <returns>Задача.<para xml:lang="en">A task.</para></returns>
		public abstract Task SaveAsync(CancellationToken token = default);

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ParameterGroupBuilderBase"/>.
		/// <para xml:lang="en">Initializes new instance of the <see cref="ParameterGroupBuilderBase"/> class.</para>
		/// </summary>
		protected ParameterGroupBuilderBase()
		{
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ParameterGroupBuilderBase"/>.
		/// <para xml:lang="en">Initializes new instance of the <see cref="ParameterGroupBuilderBase"/> class.</para>
		/// </summary>
		/// <param name="group">
		/// Группа параметров, которую нужно отредактировать.
		/// <para xml:lang="en">The group of parameters, which need to edit.</para>
		/// </param>
		protected ParameterGroupBuilderBase(ParameterGroup group)
		{
			Initialize(group);
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ParameterGroupBuilderBase"/>.
		/// <para xml:lang="en">Initializes new instance of the <see cref="ParameterGroupBuilderBase"/> class.</para>
		/// </summary>
		/// <param name="type">Тип создаваемой группы параметров.<para xml:lang="en">The type of creating group of parameters.</para></param>
		/// <param name="masterGroup">
		/// Группа параметров, в которой будет создаваться новая группа параметров.
		/// <para xml:lang="en">The group of parameters in which a new group of parameters will be created.</para>
		/// </param>
		/// <param name="classObject">
		/// Класс, в котором будет создаваться новая группа параметров.
		/// <para xml:lang="en">The class of parameters in which a new group of parameters will be created.</para>
		/// </param>
		protected ParameterGroupBuilderBase(ParameterGroupType type, ParameterGroup masterGroup, ClassObject classObject)
			: this(ValidateNotNull(masterGroup, nameof(masterGroup)).Connection, type)
		{
			if (masterGroup == null)
			{
				throw new ArgumentNullException(nameof(masterGroup));
			}

			// ValidateBuilderType tests the runtime type with "is", so it sees the derived builder
			// even from the base constructor.
			ValidateBuilderType(type);

			// A group cannot be created under a master whose reference group is active, that is,
			// has ActivityStatus Normal.
			if (masterGroup.ReferenceGroup.ActivityStatus == GroupActivityStatus.Normal)
			{
				throw new ReferenceIsActiveException(masterGroup.ReferenceGroup.ReferenceInfo);
			}

			Class = classObject;
			// Data already exists here; the chained internal constructor created it.
			Data.MasterGroupId = masterGroup.Id;
			MasterGroup = masterGroup;
		}

		internal ParameterGroupBuilderBase(ServerConnection connection, ParameterGroupType type)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
			Type = type ?? throw new ArgumentNullException(nameof(type));
			// Fresh data for a new group uses empty strings rather than null and normal
			// visibility. Class support is on only for references and one-to-many tables.
			_data = new Data.ParameterGroup
			{
				GroupType = type.TypeId,
				Visibility = ParameterGroupVisibility.Visible,
				TableName = string.Empty,
				Caption = string.Empty,
				Description = string.Empty,
				SupportsClasses = type.IsReference || type == ParameterGroupType.TableOneToMany,
			};
		}

		internal Data.ParameterGroup Data
		{
			get
			{
				// For an existing group the data is cloned on first access, so edits stay off the
				// cached group until SaveData. With neither new data nor a group, as after the
				// parameterless constructor before initialization, access throws
				// InvalidOperationException.
				if (_data == null)
				{
					if (ParameterGroup == null)
					{
						throw new InvalidOperationException();
					}

					_data = (Data.ParameterGroup)ParameterGroup.Source.Clone();
				}

				return _data;
			}
		}

		internal ClassObject Class { get; private set; }

		/// <summary>
		/// Внутренний системный идентификатор папки, за исключением ссылок, которые находятся в журнале.
		/// <para xml:lang="en">Internal system identifier of the folder, excluding references, which are in a journal.</para>
		/// </summary>
		protected internal virtual int? FolderId
		{
			get
			{
				// Null by default. Derived builders may supply a folder, which is only passed on
				// to the server.
				return null;
			}
		}

		/// <summary>
		/// Возвращает соединение, которое используется этим экземпляром.
		/// <para xml:lang="en">Gets connection, which is uses this instance.</para>
		/// </summary>
		public ServerConnection Connection { get; private set; }

		/// <summary>
		/// Возвращает группу параметров, которая была создана или отредактирована с помощью экземпляра до вызова метода <see cref="ParameterGroupBuilderBase.Save()"/>.
		/// Возвращает <see langword="null"/>, если группа параметров еще не создана.
		/// <para xml:lang="en">Gets a group of parameters, which was created or edited with instance before a call of method <see cref="ParameterGroupBuilderBase.Save()"/>.
		/// Returns <see langword="null"/>, if the group of parameters isn't created yet.</para>
		/// </summary>
		public ParameterGroup ParameterGroup { get; private set; }

		/// <summary>
		/// Возвращает тип методов группы параметров, для которой создан или отредактирован этот экземпляр.
		/// <para xml:lang="en">Gets the method type of the group of parameters, for which this instance is created or edited.</para>
		/// </summary>
		public ParameterGroupType Type { get; private set; }

		/// <summary>
		/// Возвращает группу параметров, в которой была создана или отредактирована группа параметров этого экземпляра.
		/// <para xml:lang="en">Gets a group of parameters, in which the group of parameters of this instance was created or edited.</para>
		/// </summary>
		public ParameterGroup MasterGroup { get; private set; }

		/// <summary>
		/// Возвращает или задает название группы параметров.
		/// <para xml:lang="en">Returns or sets the name of a group of parameters.</para>
		/// </summary>
		public string Name
		{
			get
			{
				return Data.Caption;
			}
			set
			{
				if (Name != value)
				{
					// Null is stored as an empty string and other values are trimmed, for example
					// "  Orders " becomes "Orders".
					Data.Caption = value == null ? string.Empty : value.Trim();
					SetModified();
				}
			}
		}

		/// <summary>
		/// Возвращает или задает имя таблицы, в которой хранятся параметры группы.
		/// <para xml:lang="en">Gets or sets the table name, in which group parameters are stored.</para>
		/// </summary>
		/// <exception cref="System.ArgumentException">
		/// Длина имени таблицы больше, чем <see cref="StringsDatabaseHelper.TableNameMaxLength"/>.
		/// <para xml:lang="en">Length of table name is more than <see cref="StringsDatabaseHelper.TableNameMaxLength"/>.</para>
		/// </exception>
		/// <exception cref="System.ArgumentException">
		/// Имя таблицы начинается с цифры.
		/// <para xml:lang="en">The name of the table begins with a digit.</para>
		/// </exception>
		/// <exception cref="System.ArgumentException">
		/// Имя таблицы содержит недопустимый символ.
		/// <para xml:lang="en">Table name contains the invalid symbol.</para>
		/// </exception>
		public string TableName
		{
			get
			{
				return Data.TableName;
			}
			set
			{
				if (TableName != value)
				{
					// Null or empty skips all checks and is stored as given.
					if (!string.IsNullOrEmpty(value))
					{
						if (value.Length > StringsDatabaseHelper.TableNameMaxLength)
						{
							throw new ArgumentException(Strings.Messages.LongTableNameError, nameof(value));
						}

						// For example, "1docs" fails here, while "docs_1" passes all three checks.
						if (char.IsDigit(value.First()))
						{
							throw new ArgumentException(Strings.Messages.TableNameCanNotStartWithDigitError, nameof(value));
						}

						// Only ASCII letters, digits and underscore are allowed, in any case.
						// Spaces, hyphens and non-Latin letters are rejected.
						if (!Regex.IsMatch(value, @"^[a-z0-9_]+$", RegexOptions.IgnoreCase))
						{
							throw new ArgumentException(Strings.Messages.BadTableNameSymbolError, nameof(value));
						}
					}

					Data.TableName = value;
					SetModified();
				}
			}
		}

		/// <summary>
		/// Возвращает или задает значение, указывающее, что имя таблицы в базе данных генерируется системой автоматически.
		/// <para xml:lang="en">Gets or sets the value indicating, that table name in database generated by system automatically.</para>
		/// </summary>
		/// <value>
		/// <see langword="true"/>, если имя таблицы в базе данных генерируется системой автоматически.
		/// <para xml:lang="en"><see langword="true"/>, if the table name in database generated by system automatically.</para>
		/// </value>
		public bool TableNameGenerated
		{
			get
			{
				return Data.TableNameGenerated;
			}
			set
			{
				if (TableNameGenerated == value)
				{
					return;
				}

				Data.TableNameGenerated = value;
				SetModified();
			}
		}


		/// <summary>
		/// Возвращает или задает комментарий к группе параметров.
		/// <para xml:lang="en">Gets or sets comment to the group of parameters.</para>
		/// </summary>
		public string Comment
		{
			get
			{
				return Data.Description;
			}
			set
			{
				if (Comment != value)
				{
					Data.Description = value;
					SetModified();
				}
			}
		}

		/// <summary>
		/// Возвращает или задает изображение группы параметров.
		/// <para xml:lang="en">Gets or sets the image of group of parameters.</para>
		/// </summary>
		public IconImage Icon
		{
			get
			{
				return _icon;
			}
			set
			{
				// The assignment is silently ignored when the icon cannot be changed: no exception
				// is thrown and the builder is not marked modified.
				if (!CanChangeIcon)
				{
					return;
				}

				if (Icon != value)
				{
					_icon = value;
					SetModified();
				}
			}
		}

		/// <summary>
		/// Возвращает значение, указывающее, можно ли изменить изображение группы параметров.
		/// <para xml:lang="en">Gets the value indicating, whether the image of group of parameters can be changed.</para>
		/// </summary>
		public bool CanChangeIcon
		{
			get
			{
				// A new group, whose ParameterGroup is null, can always change its icon.
				return !(ParameterGroup?.IsObjectsInstancesImpl ?? false);
			}
		}

		/// <summary>
		/// Возвращает или задает имя элемента управления, с помощью которого будет отображаться информация о связанных объектах.
		/// <para xml:lang="en">Gets or sets the name of the control, by means of which information about the associated objects will be displayed.</para>
		/// </summary>
		public string UserControl
		{
			get
			{
				return Data.UserControl;
			}
			set
			{
				if (UserControl == value)
				{
					return;
				}

				// Null is stored as an empty string.
				Data.UserControl = value ?? string.Empty;
				SetModified();
			}
		}

		/// <summary>
		/// Возвращает значение, указывающее, создается ли сейчас группа параметров.
		/// <para xml:lang="en">Gets the value indicating whether a group of parameters is created now.</para>
		/// </summary>
		public bool IsAdded
		{
			get
			{
				// Stays true until the first successful SaveData sets ParameterGroup.
				return ParameterGroup == null;
			}
		}

		/// <summary>
		/// Возвращает значение, указывающее, изменена ли группа параметров.
		/// <para xml:lang="en">Gets the value indicating whether a group of parameters is modified.</para>
		/// </summary>
		public bool IsModified { get; private set; }

		/// <summary>
		/// Таймаут ожидания выполнения команды на сервере для операций, связанных с сохранением параметра.
		/// <para xml:lang="en">Waiting timeout of performing big operation on the server for operations connected with parameters.</para>
		/// </summary>
		protected internal virtual TimeSpan SaveGroupTimeout
		{
			get
			{
				// Derived builders may override this to allow longer server operations.
				return ConnectionTimeouts.Change;
			}
		}

		/// <summary>
		/// Удаляет указанную группу параметров.
		/// Если группа параметров ссылающаяся или является страницей журнала, рекомендуется использовать один из следующих методов:
		/// <see cref="ReferenceBuilder.Delete(ParameterGroup)"/>,
		/// <see cref="ReferenceBuilder.DeleteAsync(ParameterGroup, CancellationToken)"/>.
		/// <para xml:lang="en">Deletes a specified parameter group.
		/// If a parameter group is referencing or is a journal page, it is recommended to use one of the following methods:
		/// <see cref="ReferenceBuilder.Delete(ParameterGroup)"/>,
		/// <see cref="ReferenceBuilder.DeleteAsync(ParameterGroup, CancellationToken)"/>.</para>
		/// </summary>
		/// <param name="group">
		/// Удаляемая группа параметров.
		/// <para xml:lang="en">The parameter group to be deleted.</para>
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// Параметр <paramref name="group"/> равен <see langword="null"/>.
		/// <para xml:lang="en">Parameter <paramref name="group"/> is <see langword="null"/>.</para>
		/// </exception>
		/// <exception cref="InvalidOperationException">
		/// Параметр <paramref name="group"/> ссылается или является страницей журнала.
		/// Используйте методы <see cref="ReferenceBuilder.Delete(ParameterGroup)"/> и <see cref="ReferenceBuilder.DeleteAsync(ParameterGroup, CancellationToken)"/>.
		/// <para xml:lang="en">Parameter <paramref name="group"/> is a reference or is a page of journal.
		/// Use <see cref="ReferenceBuilder.Delete(ParameterGroup)"/> and <see cref="ReferenceBuilder.DeleteAsync(ParameterGroup, CancellationToken)"/> methods.</para>
		/// </exception>
		/// <exception cref="InvalidOperationException">
		/// Параметр <paramref name="group"/> - системный.
		/// Системные группы параметров удалить невозможно.
		/// <para xml:lang="en">Parameter <paramref name="group"/> is a system group of parameters.
		/// System groups of parameters can't be deleted.</para>
		/// </exception>
		/// <exception cref="ObjectPermissionNotFoundException"/>
		/// <exception cref="ObjectsCachedCountExceededException"/>
		public static void Delete(ParameterGroup group)
		{
			if (group == null)
			{
				throw new ArgumentNullException(nameof(group));
			}

			// References must be deleted through ReferenceBuilder.
			if (group.IsReference)
			{
				throw new InvalidOperationException("ReferenceBuilder.Delete must be used");
			}

			// Public deletion passes false, so the active status of the reference is not checked
			// here. System groups are still rejected.
			DeleteGroup(group, false);
		}

		/// <summary>
		/// Возвращает задачу, которая удаляет указанную группу параметров.
		/// Если группа параметров ссылающаяся или является страницей журнала, рекомендуется использовать метод:
		/// <see cref="ReferenceBuilder.DeleteAsync(ParameterGroup, CancellationToken)"/>
		/// <para xml:lang="en">Returns a task that deletes the specified parameter group.
		/// If the parameter group is referencing or is a page of the journal, it is recommended to use method:
		/// <see cref="ReferenceBuilder.DeleteAsync(ParameterGroup, CancellationToken)"/>.</para>
		/// </summary>
		/// <param name="group">
		/// Удаляемая группа параметров.
		/// <para xml:lang="en">The parameter group to be deleted.</para></param>
		/// <param name="token">Токен отмены задачи.<para xml:lang="en">Task cancellation token.</para></param>
		/// <returns>Задача.<para xml:lang="en">A task.</para></returns>
		/// <exception cref="ArgumentNullException">
		/// Параметр <paramref name="group"/> равен <see langword="null"/>.
		/// <para xml:lang="en">Parameter <paramref name="group"/> is <see langword="null"/>.</para>
		/// </exception>
		/// <exception cref="InvalidOperationException">
		/// Параметр <paramref name="group"/> ссылается или является страницей журнала.
		/// Используйте метод <see cref="ReferenceBuilder.DeleteAsync(ParameterGroup, CancellationToken)"/>.
		/// <para xml:lang="en">Parameter <paramref name="group"/> is a reference or is a page of journal.
		/// Use <see cref="ReferenceBuilder.DeleteAsync(ParameterGroup, CancellationToken)"/> method.</para>
		/// </exception>
		/// <exception cref="InvalidOperationException">
		/// Параметр <paramref name="group"/> - системный.
		/// Системные группы параметров удалить невозможно.
		/// <para xml:lang="en">Parameter <paramref name="group"/> is a system group of parameters.
		/// System groups of parameters can't be deleted.</para>
		/// </exception>
		/// <exception cref="ObjectPermissionNotFoundException"/>
		/// <exception cref="ObjectsCachedCountExceededException"/>
		public static Task DeleteAsync(ParameterGroup group, CancellationToken token = default)
		{
			if (group == null)
			{
				throw new ArgumentNullException(nameof(group));
			}

			if (group.IsReference)
			{
				throw new InvalidOperationException("ReferenceBuilder.Delete must be used");
			}

			return DeleteGroupAsync(group, false, token);
		}

		internal void SaveData()
		{
			// A new group is always sent. An existing group is sent only after a setter has called
			// SetModified.
			if (!IsModified && !IsAdded)
			{
				return;
			}

			Validate();

			// The icon lives in a field and is converted into Data only at save time. Null clears
			// it.
			Data.Icon = _icon?.GetServerValue();

			int? classId = null;
			// A class id is sent only when creating; an update always sends null.
			if (IsAdded && Class != null)
			{
				classId = Class.Id;
			}

			// Swapped is taken from the local copy and put back on the result, because the server
			// result replaces _data.
			bool sw = Data.Swapped;
			_data = Connection.Server.SaveParameterGroup(
				Data,
				classId,
				FolderId,
				new ModelCallContext(
					SaveGroupTimeout,
					null,
					(type, ex) =>
					{
						// A ReferenceIsActive fault becomes ReferenceIsActiveException, except
						// when a reference itself is being created.
						if (type == FaultType.ReferenceIsActiveError)
						{
							if (!(IsAdded && Type.IsReference))
							{
								// For a new group ParameterGroup is still null, so the master's
								// reference is reported instead.
								throw new ReferenceIsActiveException((ParameterGroup ?? MasterGroup).ReferenceGroup.ReferenceInfo);
							}
						}
					}));

			_data.Swapped = sw;

			if (IsAdded)
			{
				// A master reference is reloaded by its key as a full reference description. Any
				// other group wraps the returned data directly.
				if (_data.GroupType == SelroLia.DOCs.Data.ParameterGroupType.Reference && _data.HierarchyType == SelroLia.DOCs.Data.ParameterGroupHierarchyType.Complex)
				{
					ParameterGroup = ParameterGroup.GetReferenceDescription(Connection, _data.Key.Id);
				}
				else
				{
					ParameterGroup = new ParameterGroup(Connection, _data);
				}

				ParameterGroup.Initialize();

				// The link is made on both sides: the master lists the new slave and the new group
				// points back to the master.
				if (MasterGroup != null)
				{
					MasterGroup.AddSlaveGroup(ParameterGroup);
					ParameterGroup.MasterGroup = MasterGroup;
				}

				// The new group is also registered with the class it was created in, when one was
				// given.
				Class?.AddParameterGroup(ParameterGroup, Class.Classes.GroupByBaseClass());
			}
			else
			{
				// An existing master reference without a HierarchyGroup is replaced by a fresh
				// reference description before the refresh.
				if (_data.GroupType == SelroLia.DOCs.Data.ParameterGroupType.Reference && _data.HierarchyType == SelroLia.DOCs.Data.ParameterGroupHierarchyType.Complex && ParameterGroup.HierarchyGroup == null)
				{
					ParameterGroup = ParameterGroup.GetReferenceDescription(Connection, _data.Key.Id);
				}

				ParameterGroup.Refresh(_data);
			}

			// Dropping the data makes the next Data access clone the refreshed group. Later edits,
			// such as the default parameter set by Save, therefore start from what the server
			// returned.
			_data = null;
		}

		internal async Task SavaDataAsync(CancellationToken token = default)
		{
			if (!IsModified && !IsAdded)
			{
				return;
			}

			await ValidateAsync(token).ConfigureAwait(false);

			Data.Icon = _icon?.GetServerValue();

			// The same rules apply as in SaveData: a class id is sent only when creating.
			int? classId;
			if (!IsAdded)
			{
				classId = null;
			}
			else
			{
				classId = Class?.Id;
			}

			// Swapped is preserved across the round trip as in SaveData.
			bool sw = Data.Swapped;
			_data = await Connection.Server.SaveParameterGroupAsync(
				Data,
				classId,
				FolderId,
				new ModelCallContext(
					SaveGroupTimeout,
					token,
					null,
					(type, ex) =>
					{
						if (type == FaultType.ReferenceIsActiveError)
						{
							if (!(IsAdded && Type.IsReference))
							{
								throw new ReferenceIsActiveException((ParameterGroup ?? MasterGroup).ReferenceGroup.ReferenceInfo);
							}
						}
					})).ConfigureAwait(false);

			// The local Swapped value is put back on the returned data, which replaces the local
			// copy.
			_data.Swapped = sw;

			if (IsAdded)
			{
				if (_data.GroupType == SelroLia.DOCs.Data.ParameterGroupType.Reference && _data.HierarchyType == SelroLia.DOCs.Data.ParameterGroupHierarchyType.Complex)
				{
					ParameterGroup = await ParameterGroup.GetReferenceDescriptionAsync(Connection, _data.Key.Id, token).ConfigureAwait(false);
				}
				else
				{
					ParameterGroup = new ParameterGroup(Connection, _data);
				}

				ParameterGroup.Initialize();

				if (MasterGroup != null)
				{
					MasterGroup.AddSlaveGroup(ParameterGroup);
					ParameterGroup.MasterGroup = MasterGroup;
				}

				Class?.AddParameterGroup(ParameterGroup, Class.Classes.GroupByBaseClass());
			}
			else
			{
				if (_data.GroupType == SelroLia.DOCs.Data.ParameterGroupType.Reference && _data.HierarchyType == SelroLia.DOCs.Data.ParameterGroupHierarchyType.Complex && ParameterGroup.HierarchyGroup == null)
				{
					ParameterGroup = await ParameterGroup.GetReferenceDescriptionAsync(Connection, _data.Key.Id, token).ConfigureAwait(false);
				}

				ParameterGroup.Refresh(_data);
			}

			_data = null;
		}

		internal static void DeleteGroup(ParameterGroup group, bool checkActivityStatus)
		{
			ValidateDeleteGroup(group, checkActivityStatus);

			// Local master and slave lists are updated only after the server call returns without
			// a fault.
			group.Connection.Server.DeleteParameterGroup(
				group.Id,
				new ModelCallContext(
					null,
					(type, ex) =>
					{
						if (type == FaultType.ReferenceIsActiveError)
						{
							throw new ReferenceIsActiveException(group.ReferenceGroup.ReferenceInfo);
						}
					}));

			RemoveFromMasterAndSlaveGroups(group);
		}

		internal static async Task DeleteGroupAsync(ParameterGroup group, bool checkActivityStatus, CancellationToken token = default)
		{
			ValidateDeleteGroup(group, checkActivityStatus);

			await group.Connection.Server.DeleteParameterGroupAsync(
				group.Id,
				new ModelCallContext(
					token,
					null,
					(type, ex) =>
					{
						if (type == FaultType.ReferenceIsActiveError)
						{
							throw new ReferenceIsActiveException(group.ReferenceGroup.ReferenceInfo);
						}
					})).ConfigureAwait(false);

			RemoveFromMasterAndSlaveGroups(group);
		}

		/// <summary>
		/// Returns the argument so it can be used inside a constructor initializer, where a null
		/// master group must throw before its Connection is read.
		/// </summary>
		internal static T ValidateNotNull<T>(T arg, string argName)
			where T : class
		{
			if (arg == null)
			{
				throw new ArgumentNullException(argName);
			}

			return arg;
		}

		/// <summary>
		/// Инициализирует базовые свойства этого экземпляра информацией из указанной группы параметров.
		/// Используется в конструкторах.
		/// <para xml:lang="en">Initializes the base properties of our instance with information from the specified group of params.
		/// It is used in constructors.</para>
		/// </summary>
		/// <param name="group">
		/// Группа параметров, которую нужно отредактировать.
		/// <para xml:lang="en">The group of parameters, which need to edit.</para>
		/// </param>
		protected virtual void Initialize(ParameterGroup group)
		{
			InitializeCore(group);
			// The synchronous path reads the icon property. InitializeAsync awaits GetIconAsync
			// instead.
			_icon = group.Icon;
		}

		/// <summary>
		/// Возвращает задачу, которая асинхронно заполняет свойства текущего экземпляра информацией указанной группы параметров.
		/// Используется в конструкторах.
		/// <para xml:lang="en">Returns a task that asynchronously fills the properties of the current instance with information of the specified group of parameters.
		/// Used in constructors.</para>
		/// </summary>
		/// <param name="group">
		/// Группа параметров, которую нужно отредактировать.
		/// <para xml:lang="en">The group of parameters, which need to edit.</para>
		/// </param>
		/// <param name="token">Токен отмены задачи.<para xml:lang="en">Task cancellation token.</para></param>
		/// <returns>Задача.<para xml:lang="en">A task.</para></returns>
		protected virtual async ValueTask InitializeAsync(ParameterGroup group, CancellationToken token = default)
		{
			InitializeCore(group);

			IconImage icon = await group.GetIconAsync(token).ConfigureAwait(false);
			_icon = icon;
		}

		/// <summary>
		/// Устанавливает признак изменения состояния группы параметров.
		/// <para xml:lang="en">Sets a sign of the group of parameters state change.</para>
		/// </summary>
		protected void SetModified()
		{
			IsModified = true;
		}

		/// <summary>
		/// Проверяет значения полей создаваемой группы параметров.
		/// <para xml:lang="en">Validates the value of created group of parameters.</para>
		/// </summary>
		protected virtual void Validate()
		{
		}

		/// <summary>
		/// Возвращает задачу, которая асинхронно проверяет значения полей создаваемой группы параметров.
		/// <para xml:lang="en">Returns a task that asynchronously validates the value of created group of parameters.</para>
		/// </summary>
		/// <param name="token">Токен отмены операции.<para xml:lang="en">The operation cancellation token.</para></param>
		/// <returns>Задача.<para xml:lang="en">The task.</para></returns>
		protected virtual ValueTask ValidateAsync(CancellationToken token = default)
		{
			// Returns a completed ValueTask; no checks are made by default.
			return default;
		}

		private void InitializeCore(ParameterGroup group)
		{
			// ParameterGroup is set before the checks run, and any failed check makes the
			// constructor throw.
			ParameterGroup = ValidateNotNull(group, nameof(group));
			Connection = ValidateNotNull(group.Connection, nameof(Connection));
			ValidateBuilderType(group.Type);
			ValidateEditingParameterGroup(group);

			Type = group.Type;
			MasterGroup = group.MasterGroup;
		}

		private static void ValidateEditingParameterGroup(ParameterGroup group)
		{
			// A non-reference group cannot be edited while its reference is active. A reference
			// group itself is exempt from this check.
			if (!group.IsReference && group.ReferenceGroup.ActivityStatus == GroupActivityStatus.Normal)
			{
				throw new ReferenceIsActiveException(group.ReferenceGroup.ReferenceInfo);
			}

			// Editing is blocked only for System, while deletion blocks any value other than None.
			if (group.Source.SystemType == SelroLia.DOCs.Data.SystemObjectType.System)
			{
				throw new InvalidOperationException(string.Format(Strings.Messages.CannotEditSystemObject, group));
			}
		}

		private void ValidateBuilderType(ParameterGroupType type)
		{
			// Each group type must be handled by its own builder. References go to
			// ReferenceBuilder, one-to-one and one-to-many tables to ParameterGroupBuilder, and
			// links to LinkGroupBuilder.
			if (type.IsReference && !(this is ReferenceBuilder))
			{
				throw new InvalidOperationException("ReferenceBuilder must be used");
			}

			if (type == ParameterGroupType.TableOneToOne || type == ParameterGroupType.TableOneToMany)
			{
				if (!(this is ParameterGroupBuilder))
				{
					throw new InvalidOperationException("ParameterGroupBuilder must be used");
				}
			}

			if (type.IsLink)
			{
				if (!(this is LinkGroupBuilder))
				{
					throw new InvalidOperationException("LinkGroupBuilder must be used");
				}
			}
		}

		private static void ValidateDeleteGroup(ParameterGroup group, bool checkActivityStatus)
		{
			// Callers that pass true reject deletion while the reference is active.
			if (checkActivityStatus && group.ReferenceGroup.ActivityStatus == GroupActivityStatus.Normal)
			{
				throw new ReferenceIsActiveException(group.ReferenceGroup.ReferenceInfo);
			}

			if (group.Source.SystemType != SelroLia.DOCs.Data.SystemObjectType.None)
			{
				throw new InvalidOperationException(string.Format(Strings.Messages.CannotDeleteSystemObject, group));
			}
		}

		private static void RemoveFromMasterAndSlaveGroups(ParameterGroup group)
		{
			// The group is removed from its master's slave list and from the master's classes.
			if (group.MasterGroup != null)
			{
				group.MasterGroup.RemoveSlaveGroup(group);
				group.MasterGroup.Classes?.RemoveParameterGroup(group);
			}

			if (group.SlaveGroup != null)
			{
				// The slave side keeps its own link entry with the same Id. That entry is looked
				// up and removed, and nothing happens if none is found.
				ParameterGroup groupSlaveGroup = group.SlaveGroup.GetLinks().Find(group.Id);
				if (groupSlaveGroup != null)
				{
					group.SlaveGroup.RemoveSlaveGroup(groupSlaveGroup);
					group.SlaveGroup.Classes?.RemoveParameterGroup(groupSlaveGroup);
				}
			}
		}
	}
}
