using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Signatures;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure.Builders
{
	/// <summary>
	/// Класс для создания, сохранения и редактирования группы параметров.
	/// <para xml:lang="en">Class for creation, saving and editing of a group of parameters.</para>
	/// </summary>
	public class ParameterGroupBuilder : ParameterGroupBuilderBase
	{
		/// <summary>
		/// Held as objects, while Data stores only the parameter id and the serialized format. Both
		/// are copied from the edited group in Initialize and InitializeAsync.
		/// </summary>
		private ParameterInfo _defaultParameter;
		private ObjectFormat _objectFormat;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ParameterGroupBuilder"/>.
		/// <para xml:lang="en">Initializes new instance of the <see cref="ParameterGroupBuilder"/> class.</para>
		/// </summary>
		protected ParameterGroupBuilder()
		{
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ParameterGroupBuilder"/>.
		/// <para xml:lang="en">Initializes new instance of the <see cref="ParameterGroupBuilder"/> class.</para>
		/// </summary>
		/// <param name="group">Группа параметров, которую нужно отредактировать.<para xml:lang="en">The group of parameters, which need to edit.</para></param>
		public ParameterGroupBuilder(ParameterGroup group)
			: base(group)
		{
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ParameterGroupBuilder"/>.
		/// <para xml:lang="en">Initializes new instance of the <see cref="ParameterGroupBuilder"/> class.</para>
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
		public ParameterGroupBuilder(ParameterGroupType type, ParameterGroup masterGroup, ClassObject classObject)
			: base(type, masterGroup, classObject)
		{
		}


		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ParameterGroupBuilder"/>.
		/// <para xml:lang="en">Initializes new instance of the <see cref="ParameterGroupBuilder"/> class.</para>
		/// </summary>
		/// <param name="masterGroup">
		/// Группа параметров, в которой будет создаваться новая группа параметров.
		/// <para xml:lang="en">The group of parameters in which a new group of parameters will be created.</para>
		/// </param>
		/// <param name="tableClass">
		/// Класс, в котором будет создаваться новая группа параметров.
		/// <para xml:lang="en">The class of parameters in which a new group of parameters will be created.</para>
		/// </param>
		/// <param name="sourceTable">
		/// Копируемая группа параметров.
		/// <para xml:lang="en">The copied group of parameters.</para>
		/// </param>
		public ParameterGroupBuilder(ParameterGroup masterGroup, ClassObject tableClass, ParameterGroup sourceTable)
			: this(sourceTable.Type, masterGroup, tableClass)
		{
			// A copy takes only the comment, icon and name of the source. Its table name,
			// type-specific options and parameters are not carried over. The type comes from the
			// source through the chained constructor.
			Comment = sourceTable.Comment;
			Icon = sourceTable.Icon;
			Name = sourceTable.Name;
		}

		/// <summary>
		/// Builds a new group with no master group, so SaveData skips linking it to a master.
		/// </summary>
		internal ParameterGroupBuilder(ServerConnection connection, ParameterGroupType type)
			: base(connection, type)
		{
		}

		/// <summary>
		/// Возвращает или задает параметр, который будет показываться в ссылающейся таблице.
		/// <para xml:lang="en">Gets or sets parameter that will be displayed in referencing table.</para>
		/// </summary>
		/// <value>
		/// Параметр группы параметров.
		/// <para xml:lang="en">Parameter of a group of parameters.</para>
		/// </value>
		/// <exception cref="NotSupportedException">
		/// Метод не поддерживается типом группы параметров.
		/// <para xml:lang="en">Method is not supported by the group of parameters.</para>
		/// </exception>
		/// <exception cref="ArgumentException">
		/// Параметр не находится в группе параметров.
		/// <para xml:lang="en">The parameter isn't in the group of parameters.</para>
		/// </exception>
		/// <exception cref="ArgumentException">
		/// Цель параметра <see cref="ParameterInfo.IsSystem"/> - <see langword="true"/>.
		/// Список свойств параметра, который возможно указать в качестве параметра доступного для редактирования, регламентируется системой и не может быть расширен (изменен).
		/// <para xml:lang="en">Target parameter <see cref="ParameterInfo.IsSystem"/> is <see langword="true"/>.
		/// List of properties of the parameter which it is possible to specify as a parameter available for editing is regulated by the system and cannot be extended (changed).</para>
		/// </exception>
		public ParameterInfo DefaultVisibleParameter
		{
			get
			{
				return _defaultParameter;
			}
			set
			{
				// Only reference groups and one-to-many tables keep a default visible parameter.
				// Every other type throws, even when the value is null.
				if (Type != ParameterGroupType.Reference && Type != ParameterGroupType.TableOneToMany)
				{
					throw new NotSupportedException();
				}

				if (value != null)
				{
					// A non-null value is checked against ParameterGroup.Parameters, so the group
					// must already exist. Save assigns the created name parameter only after the
					// first SaveData for this reason.
					if (!ParameterGroup.Parameters.Contains(value))
					{
						throw new ArgumentException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.ParameterGroupDoesNotContainParameterError, ParameterGroup, value), nameof(value));
					}

					// System parameters cannot become the default visible parameter.
					if (value.IsSystem)
					{
						throw new ArgumentException(string.Format(Strings.Messages.CanNotSetDefaultSystemParameterError, value), nameof(value));
					}
				}

				// Assigning the current value again leaves IsModified untouched.
				if (DefaultVisibleParameter != value)
				{
					_defaultParameter = value;
					// Null is stored as id 0. A parameter with Id 42 is stored as 42.
					Data.DefaultParameterId = _defaultParameter == null ? 0 : _defaultParameter.Id;
					SetModified();
				}
			}
		}

		/// <summary>
		/// Возвращает или задает формат описания объектов.
		/// <para xml:lang="en">Gets or sets object format.</para>
		/// </summary>
		/// <value>
		/// Формат объекта.
		/// <para xml:lang="en">Object format.</para>
		/// </value>
		/// <exception cref="NotSupportedException"/>
		/// <exception cref="ArgumentException"/>
		/// <exception cref="InvalidOperationException"/>
		public ObjectFormat ObjectFormat
		{
			get
			{
				return _objectFormat;
			}
			set
			{
				if (Type != ParameterGroupType.Reference && Type != ParameterGroupType.TableOneToMany)
				{
					throw new NotSupportedException();
				}

				// The format must belong to this group. Null is accepted and clears the format.
				if (value != null && value.MasterGroup != ParameterGroup)
				{
					throw new ArgumentException(SelroLia.DOCs.Resources.Strings.Messages.ParameterGroupNotFoundExceptionMessage);
				}

				if (_objectFormat != value)
				{
					_objectFormat = value;
					// Data keeps only the serialized form, and null stores null.
					Data.ObjectFormat = _objectFormat?.SerializeData();
					SetModified();
				}
			}
		}

		/// <summary>
		/// Возвращает или задает значение, указывающее, поддерживает ли группа параметров сортировку объектов в ней.
		/// <para xml:lang="en">Gets or sets a value indicating whether the group of parameters supports sorting objects in it.</para>
		/// </summary>
		/// <value>
		/// <see langword="true"/>, если группа параметров поддерживает сортировку, в противном случае <see langword="false"/>.
		/// <para xml:lang="en"><see langword="true"/> if the group of parameters supports sorting, otherwise <see langword="false"/>.</para>
		/// </value>
		/// <exception cref="NotSupportedException"/>
		public bool SupportsOrder
		{
			get
			{
				return Data.SupportsOrder;
			}
			set
			{
				if (Type != ParameterGroupType.Reference && Type != ParameterGroupType.TableOneToMany)
				{
					throw new NotSupportedException();
				}

				if (SupportsOrder != value)
				{
					Data.SupportsOrder = value;
					SetModified();
				}
			}
		}

		/// <summary>
		/// Возвращает или задает значение, указывающее, поддерживает ли группа параметров объектов подпись.
		/// <para xml:lang="en">Gets or sets a value indicating whether the group of parameters supports signature of objects.</para>
		/// </summary>
		/// <value>
		/// <see langword="true"/>, если группа параметров поддерживает подписи объектов, в противном случае <see langword="false"/>.
		/// <para xml:lang="en"><see langword="true"/> if the group of parameters supports signature of objects, otherwise <see langword="false"/>.</para>
		/// </value>
		/// <exception cref="NotSupportedException"/>
		public bool SupportsSignature
		{
			get
			{
				return Data.SupportsSignature;
			}
			set
			{
				if (Type != ParameterGroupType.Reference && Type != ParameterGroupType.TableOneToMany)
				{
					throw new NotSupportedException();
				}

				if (SupportsSignature != value)
				{
					Data.SupportsSignature = value;
					SetModified();
				}
			}
		}

		/// <summary>
		/// Возвращает или задает значение, указывающее, содержит ли группа параметров список используемых для объектов подписей.
		/// <para xml:lang="en">Gets or sets a value indicating whether a group of parameters contains the list of signatures used for objects.</para>
		/// </summary>
		/// <value>
		/// <see langword="true"/>, если группа параметров содержит список подписей и объекты могут подписываться одной из подписей в списке, в противном случае <see langword="false"/>.
		/// <para xml:lang="en"><see langword="true"/> if the group of parameters contains the list of signatures and objects can be signed with one of signatures in the list, otherwise <see langword="false"/>.</para>
		/// </value>
		/// <exception cref="NotSupportedException"/>
		public bool UseAllSignatureTypes
		{
			get
			{
				return Data.UseAllSignatureTypes;
			}
			set
			{
				if (Type != ParameterGroupType.Reference && Type != ParameterGroupType.TableOneToMany)
				{
					throw new NotSupportedException();
				}

				if (UseAllSignatureTypes != value)
				{
					Data.UseAllSignatureTypes = value;
					SetModified();
				}
			}
		}

		/// <summary>
		/// Возвращает или задает список типов подписей, используемых для объектов в группе параметров.
		/// <para xml:lang="en">Gets or sets the list of signature types used for objects in a group of parameters.</para>
		/// </summary>
		/// <value>
		/// <see langword="List{T}"/> объектов типа <see cref="SignatureType">SignatureType</see>, содержащихся в группе.
		/// <para xml:lang="en"><see langword="List{T}"/> of <see cref="SignatureType">SignatureType</see> objects contained in the group.</para>
		/// </value>
		/// <exception cref="NotSupportedException"/>
		public List<SignatureType> SignatureTypes
		{
			get
			{
				// The getter has no type check and resolves the stored ids through the connection
				// on each call. Changing the returned list does not change the stored ids; use the
				// setter.
				return Connection.Data.Find(Data.SignatureTypeIds);
			}
			set
			{
				if (Type != ParameterGroupType.Reference && Type != ParameterGroupType.TableOneToMany)
				{
					throw new NotSupportedException();
				}

				// A null value stores null ids. Only ids are kept, so a list holding the same
				// signature types counts as unchanged.
				List<int> types = value != null ? value.Select(st => st.Id).ToList() : null;
				if (!Data.SignatureTypeIds.IdenticalItemsEqual(types))
				{
					Data.SignatureTypeIds = types;
					SetModified();
				}
			}
		}
		/// <summary>
		/// Возвращает или задает значение, указывающее, возможно ли изменить класс объекта.
		/// <para xml:lang="en">Gets or sets a value indicating whether it is possible to change the class of the object.</para>
		/// </summary>
		/// <value>
		/// <see langword="true"/>, если можно изменить класс объекта, в противном случае <see langword="false"/>.
		/// <para xml:lang="en"><see langword="true"/> if you can change the class of the object, otherwise <see langword="false"/>.</para>
		/// </value>
		/// <exception cref="NotSupportedException"/>
		public bool CanChangeClass
		{
			get
			{
				return Data.CanChangeClass;
			}
			set
			{
				// The equality check comes before the type check. Assigning the current value
				// therefore never throws, even for types that do not support the option.
				if (CanChangeClass == value)
				{
					return;
				}

				if (Type != ParameterGroupType.Reference && Type != ParameterGroupType.TableOneToMany)
				{
					throw new NotSupportedException();
				}

				Data.CanChangeClass = value;
				SetModified();
			}
		}

		/// <summary>
		/// Возвращает задачу, которая создает экземпляр класса <see cref="ParameterGroupBuilder"/> с указанной группой параметров.
		/// <para xml:lang="en">Returns a task that creates a new instance of the <see cref="ParameterGroupBuilder"/> class with the specified group of parameters.</para>
		/// </summary>
		/// <param name="group">
		/// Группа параметров, которую нужно отредактировать.
		/// <para xml:lang="en">The group of parameters, which need to edit.</para>
		/// </param>
		/// <param name="token">Токен отмены задачи.<para xml:lang="en">Task cancellation token.</para></param>
		/// <returns>Задача, которая создает экземпляр класса.<para xml:lang="en">A task that creates a class instance.</para></returns>
		/// <exception cref="Exception"/>
		/// <exception cref="OperationCanceledException"/>
		public static async ValueTask<ParameterGroupBuilder> CreateForEditAsync(ParameterGroup group, CancellationToken token = default)
		{
			// The protected constructor leaves the builder empty and InitializeAsync fills it.
			// This loads the icon asynchronously instead of through the synchronous Initialize
			// used by the group constructor.
			ParameterGroupBuilder builder = new ParameterGroupBuilder();
			await builder.InitializeAsync(group, token).ConfigureAwait(false);
			return builder;
		}

		/// <summary>
		/// Сохраняет изменения.
		/// Если группа параметров ссылающаяся или является страницей журнала, тогда кроме самой группы создается видимый параметр и записывается в свойство <see cref="DefaultVisibleParameter"/>.
		/// <para xml:lang="en">Saves changes.
		/// If a group of parameters is referencing or is a page of journal, then apart from group itself a visible parameter is created and written down in the <see cref="DefaultVisibleParameter"/> property.</para>
		/// </summary>
		/// <exception cref="ObjectsCachedCountExceededException"/>
		/// <exception cref="InvalidOperationException"/>
		/// <exception cref="ArgumentException"/>
		/// <exception cref="UniqueKeyViolationException"/>
		/// <exception cref="CommandTimeoutException"/>
		public override void Save()
		{
			// Save and SaveAsync without an argument always try to create the name parameter for a
			// new group.
			Save(true);
		}

		/// <summary>
		/// Возвращает задачу, которая асинхронно сохраняет изменения.
		/// Если группа параметров ссылающаяся или является страницей журнала, тогда кроме самой группы создается видимый параметр и записывается в свойство <see cref="DefaultVisibleParameter"/>.
		/// <para xml:lang="en">Returns a task that asynchronously saves changes.
		/// If a group of parameters is referencing or is a page of journal, then apart from group itself a visible parameter is created and written down in the <see cref="DefaultVisibleParameter"/> property.</para>
		/// </summary>
		/// <param name="token">Токен отмены задачи.<para xml:lang="en">Task cancellation token.</para></param>
		/// <returns>Задача.<para xml:lang="en">A task.</para></returns>
		public override Task SaveAsync(CancellationToken token = default)
		{
			return SaveAsync(true, token);
		}

		/// <summary>
		/// Сохраняет изменения.
		/// </summary>
		/// <param name="createNameParameter">
		/// <see langword="true"/>, если нужно создавать видимый параметр для ссылающейся группы параметров и записать его в свойство <see cref="DefaultVisibleParameter"/>, иначе <see langword="false"/>.
		/// <para xml:lang="en"><see langword="true"/>, if it is necessary to create a visible parameter for a referencing group of parameters and write it down in the <see cref="DefaultVisibleParameter"/> property, otherwise <see langword="false"/>.</para>
		/// </param>
		public virtual void Save(bool createNameParameter)
		{
			// This must be decided before SaveData, because saving a new group sets ParameterGroup
			// and IsAdded turns false. Editing an existing group never creates a name parameter.
			if (!IsAdded)
			{
				createNameParameter = false;
			}

			SaveData();

			if (createNameParameter)
			{
				// Reads the flags of the group just saved, which exists at this point.
				if (ParameterGroup.IsTableOneToMany || ParameterGroup.IsReference)
				{
					ParameterInfoBuilder createdParameter = CreateNameParameterInfo();
					createdParameter.Save();
					// The setter marks the builder modified. This ensures the second SaveData runs
					// as an update of the now existing group instead of returning early.
					DefaultVisibleParameter = createdParameter.ParameterInfo;

					// The second round trip stores the DefaultParameterId of the new parameter on
					// the server.
					SaveData();
				}
			}
		}

		/// <summary>
		/// Возвращает задачу, которая асинхронно сохраняет изменения.
		/// </summary>
		/// <param name="createNameParameter">
		/// <see langword="true"/>, если нужно создавать видимый параметр для ссылающейся группы параметров и записать его в свойство <see cref="DefaultVisibleParameter"/>, иначе <see langword="false"/>.
		/// <para xml:lang="en"><see langword="true"/>, if it is necessary to create a visible parameter for a referencing group of parameters and write it down in the <see cref="DefaultVisibleParameter"/> property, otherwise <see langword="false"/>.</para>
		/// </param>
		/// <param name="token">Токен отмены задачи.<para xml:lang="en">Task cancellation token.</para></param>
		/// <returns>Задача.<para xml:lang="en">A task.</para></returns>
		public virtual async Task SaveAsync(bool createNameParameter, CancellationToken token = default)
		{
			// Same order as Save: the flag is fixed while IsAdded still reflects creation.
			if (!IsAdded)
			{
				createNameParameter = false;
			}

			await SavaDataAsync(token).ConfigureAwait(false);

			if (createNameParameter)
			{
				if (ParameterGroup.IsTableOneToMany || ParameterGroup.IsReference)
				{
					ParameterInfoBuilder nameParameter = CreateNameParameterInfo();
					await nameParameter.SaveAsync(token).ConfigureAwait(false);
					// Setting this only after the parameter is saved lets it pass the Parameters
					// membership check.
					DefaultVisibleParameter = nameParameter.ParameterInfo;

					// Stores the new DefaultParameterId; it runs because the setter above marked
					// the builder modified.
					await SavaDataAsync(token).ConfigureAwait(false);
				}
			}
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
		protected override void Initialize(ParameterGroup group)
		{
			base.Initialize(group);

			// Read after base.Initialize, which validates the group and sets ParameterGroup.
			_defaultParameter = group.DefaultVisibleParameter;
			_objectFormat = group.ObjectFormat;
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
		protected override async ValueTask InitializeAsync(ParameterGroup group, CancellationToken token = default)
		{
			await base.InitializeAsync(group, token).ConfigureAwait(false);

			_defaultParameter = group.DefaultVisibleParameter;
			_objectFormat = group.ObjectFormat;
		}

		private ParameterInfoBuilder CreateNameParameterInfo()
		{
			// The name parameter is an NVarChar of up to 255 characters in the field "Name",
			// captioned with the localized name text.
			ParameterInfoBuilder builder = new ParameterInfoBuilder(ParameterGroup)
			{
				Type = ParameterType.NVarChar,
				MaxLength = 255,
				Name = Strings.Texts.NameText,
				FieldName = "Name"
			};

			return builder;
		}
	}
}
