using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Resources.Strings;
using Index = SelroLia.DOCs.Data.Index;

namespace SelroLia.DOCs.Model.Structure.Builders
{
	/// <summary>
	/// Обеспечивает создание и изменение уникального индекса <see cref="UniqueIndex"/>
	/// </summary>
	public class UniqueIndexBuilder
	{
		/// <summary>
		/// Stays null when editing an existing index until Data is first read, so the source is
		/// cloned only when needed.
		/// </summary>
		private Index _data;
		private bool _isModified;

		/// <summary>
		/// Инициализирует экземпляр объекта <see cref="UniqueIndexBuilder"/>. Используется для создания нового уникального индекса.
		/// </summary>
		/// <param name="reference">Справочник, к которому будет относиться создаваемый уникальный индекс</param>
		/// <exception cref="ArgumentNullException"></exception>
		public UniqueIndexBuilder(ReferenceInfo reference)
		{
			if (reference == null)
				throw new ArgumentNullException(nameof(reference));

			// Index structure may only change while the reference is deactivated, so an active
			// reference is rejected before any state is built.
			if (reference.ActivityStatus == GroupActivityStatus.Normal)
				throw new InvalidOperationException(
					string.Format(Messages.ShouldDeactivateReference, reference));

			// A reference contributes its Description group, so both creation paths end up with a
			// ParameterGroup.
			ParameterGroup = reference.Description;
			Parameters = new ParameterCollection(this, Array.Empty<Parameter>());

			// A new index starts as a unique key bound to the group, with an empty name until the
			// caller sets one.
			_data = new Index();
			Data.UniqueKey = true;
			Data.GroupId = reference.Id;
			Data.Name = string.Empty;
		}

		/// <summary>
		/// Инициализирует экземпляр объекта <see cref="UniqueIndexBuilder"/>. Используется для создания нового уникального индекса.
		/// </summary>
		/// <param name="parameterGroup">Группа параметров, к которой будет относиться создаваемый уникальный индекс</param>
		/// <exception cref="ArgumentNullException"></exception>
		public UniqueIndexBuilder(ParameterGroup parameterGroup)
		{
			if (parameterGroup == null)
				throw new ArgumentNullException(nameof(parameterGroup));

			if (parameterGroup.ActivityStatus == GroupActivityStatus.Normal)
				throw new InvalidOperationException(
					string.Format(Messages.ShouldDeactivateReference, parameterGroup));

			ParameterGroup = parameterGroup;
			Parameters = new ParameterCollection(this, Array.Empty<Parameter>());

			_data = new Index();
			Data.UniqueKey = true;
			Data.GroupId = parameterGroup.Id;
			Data.Name = string.Empty;
		}

		/// <summary>
		/// Инициализирует экземпляр объекта <see cref="UniqueIndexBuilder"/>. Используется для редактирования существующего объекта <see cref="UniqueIndex"/>
		/// </summary>
		/// <param name="index">Объект <see cref="UniqueIndex"/>, который будет отредактирован созданным экземпляром <see cref="UniqueIndexBuilder"/></param>
		/// <exception cref="ArgumentNullException"></exception>
		public UniqueIndexBuilder(UniqueIndex index)
		{
			if (index == null)
				throw new ArgumentNullException(nameof(index));

			// Editing follows the same rule as creation: the owning group must not be in the
			// Normal activity state.
			if (index.Group.ActivityStatus == GroupActivityStatus.Normal)
				throw new InvalidOperationException(string.Format(Messages.ShouldDeactivateReference, index.Group));

			ParameterGroup = index.Group;
			// _data is left null here, so Data clones Index.Source on first access and edits never
			// touch the live source before Save.
			Index = index;
			Parameters = new ParameterCollection(this, index.Parameters);
		}

		/// <summary>
		/// Lazily yields the working copy; for a new index it was created in the constructor, for
		/// an existing one it is cloned from Index.Source.
		/// </summary>
		private Index Data
		{
			get
			{
				if (_data == null)
				{
					_data = Index.Source.Clone();
				}

				return _data;
			}
		}

		/// <summary>
		/// Определяет, что уникальный индекс еще не создан
		/// </summary>
		public bool IsAdded => Index == null;

		/// <summary>
		/// Определяет, были ли внесены изменения в Выбранный компонент
		/// </summary>
		public bool IsModified
		{
			// Changes to the parameter collection count as changes to the builder even when no
			// scalar field changed.
			get => _isModified || Parameters.IsModified;
			internal set => _isModified = value;
		}

		/// <summary>
		/// Группа параметров, к которой относится уникальный индекс
		/// </summary>
		public ParameterGroup ParameterGroup { get; private set; }

		/// <summary>
		/// Свойство Справочник <see cref="ReferenceInfo"/>
		/// </summary>
		public ReferenceInfo Reference => ParameterGroup.ReferenceInfo;

		/// <summary>
		/// Свойство Уникальный индекс <see cref="UniqueIndex"/>
		/// </summary>
		public UniqueIndex Index { get; private set; }

		/// <summary>
		/// Свойство Наименование <see cref="string"/>
		/// </summary>
		public string Name
		{
			get => Data.Name;
			set
			{
				// Assigning the same name leaves IsModified untouched.
				if (Name == value)
					return;

				Data.Name = value;
				IsModified = true;
			}
		}

		/// <summary>
		/// Свойство Параметры <see cref="ParameterCollection"/>
		/// </summary>
		public ParameterCollection Parameters { get; private set; }
		/// <summary>
		/// Сохраняет изменения, внесенные в данный объект <see cref="UniqueIndex"/>, связанные не только с самим уникальным индексом, но и с коллекцией его параметров <see cref="ParameterCollection"/>
		/// </summary>
		/// <returns></returns>
		/// <exception cref="InvalidOperationException"></exception>
		public UniqueIndex Save()
		{
			// An index with no parameters is refused before anything is sent to the server.
			if (Parameters.Count == 0)
				throw new InvalidOperationException(Messages.IndexParametersNotSet);

			// Parameters are attached only for the server call and cleared again after it, so the
			// stored copy never carries the server-side parameter list.
			Data.Parameters = Parameters.Select(p => p.ToServerParameter()).ToList();
			var key = ParameterGroup.Connection.Server.SaveIndex(Data);
			// A null key means the server did not save the index; throwing here leaves Index and
			// the group unchanged.
			Data.Key = key ?? throw new InvalidOperationException(Messages.UniqueIndexNotSaved);
			Data.Parameters = null;

			// IsAdded must be read before Index is assigned below, because assigning it flips
			// IsAdded to false.
			if (IsAdded)
			{
				Index = new UniqueIndex(Data, ParameterGroup);
				ParameterGroup.AddIndex(Index);
			}
			else
			{
				// The working copy becomes the live source; the next edit through Data works on a
				// fresh clone of it.
				Index.Source = Data;
			}

			_data = null;

			// Parameters are pushed to the index before Commit, so the collection's pending state
			// is cleared only after the index reflects it.
			Index.SetParameters(Parameters.Cast<UniqueIndex.Parameter>());
			Parameters.OnSave();
			IsModified = false;
			return Index;
		}

		/// <inheritdoc cref="Save()"/>
		/// <param name="cancellationToken">Токен<see cref="CancellationToken"/> отмены асинхронной операции</param>
		public async ValueTask<UniqueIndex> SaveAsync(CancellationToken cancellationToken = default)
		{
			// Same sequence as Save; see the comments there for order and failure behaviour.
			if (Parameters.Count == 0)
				throw new InvalidOperationException(Messages.IndexParametersNotSet);

			Data.Parameters = Parameters.Select(p => p.ToServerParameter()).ToList();
			var key = await ParameterGroup.Connection.Server.SaveIndexAsync(Data, cancellationToken)
				.ConfigureAwait(false);
			Data.Key = key ?? throw new InvalidOperationException(Messages.UniqueIndexNotSaved);
			Data.Parameters = null;

			if (IsAdded)
			{
				Index = new UniqueIndex(Data, ParameterGroup);
				ParameterGroup.AddIndex(Index);
			}
			else
			{
				Index.Source = Data;
			}

			_data = null;

			Index.SetParameters(Parameters.Cast<UniqueIndex.Parameter>());
			Parameters.OnSave();
			IsModified = false;
			return Index;
		}

		/// <inheritdoc />
		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Удаляет уникальный индекс 
		/// </summary>
		/// <param name="index">Объект <see cref="UniqueIndex"/>, корые будет удален</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="InvalidOperationException"></exception>
		public static bool Delete(UniqueIndex index)
		{
			ValidateUniqueIndexForDelete(index);
			// The local group is updated only when the server reports the delete succeeded.
			var result = index.Group.Connection.Server.DeleteIndex(index.Group.Id, index.Id);
			if (result)
			{
				index.Group.RemoveIndex(index);
			}

			return result;
		}

		/// <inheritdoc cref="Delete"/>
		/// <param name="token">Токен <see cref="CancellationToken"/> для элемента управления длительным выполнением</param>
		public static async ValueTask<bool> DeleteAsync(UniqueIndex index, CancellationToken token = default)
		{
			ValidateUniqueIndexForDelete(index);
			var result = await index.Group.Connection.Server.DeleteIndexAsync(index.Group.Id, index.Id, token)
				.ConfigureAwait(false);
			if (result)
				index.Group.RemoveIndex(index);
			return result;
		}

		private static void ValidateUniqueIndexForDelete(UniqueIndex index)
		{
			if (index == null)
				throw new ArgumentNullException(nameof(index));

			// Deletion is checked against the reference group's activity state, not the index's
			// own group.
			if (index.Group.ReferenceGroup.ActivityStatus == GroupActivityStatus.Normal)
				throw new InvalidOperationException(string.Format(
					Messages.ShouldDeactivateReference,
					index.Group.ReferenceGroup));

			// An index still used as the unique index of the group or of any of its classes cannot
			// be deleted.
			if (index.Group.Source.UniqueIndexId == index.Id || index.Group.Classes.AllClasses
				.Any(c => c.Source.UniqueIndexId == index.Id))
				throw new InvalidOperationException(Messages.CanNotDeleteUniqueIndexError);
		}

		/// <summary>
		/// Параметр уникального индекса <see cref="UniqueIndex"/>
		/// </summary>
		public class Parameter : UniqueIndex.Parameter
		{
			/// <summary>
			/// Инициализирует новый экземпляр класса <see cref="Parameter"/>
			/// </summary>
			/// <param name="builder">Строитель индекса <see cref="UniqueIndexBuilder"/>, к которому относится параметр <see cref="ParameterInfo"/></param>
			/// <param name="info">Параметр <see cref="ParameterInfo"/>, добавляемый в уникальный индекс</param>
			/// <param name="checkEmptyValue">Нужно ли учитывать пустые значения параметра на уровне СУБД</param>
			/// <exception cref="ArgumentException">Параметр не принадлежит группе параметров данного индекса.
			/// Либо это системный параметр, который нельзя использовать при создании уникального индекса.
			/// Либо тип данного параметра нельзя использовать для создания уникального индекса.</exception>
			public Parameter(UniqueIndexBuilder builder, ParameterInfo info, bool checkEmptyValue) : this(builder, info,
				checkEmptyValue, true)
			{
			}

			/// <summary>
			/// Parameters loaded from an existing index skip the system-type and data-type checks
			/// that apply to newly added parameters.
			/// </summary>
			internal Parameter(UniqueIndexBuilder builder, UniqueIndex.Parameter source) : this(builder, source.Info,
				source.CheckEmptyValue, false)
			{
			}

			private Parameter(UniqueIndexBuilder builder, ParameterInfo parameterInfo, bool checkEmptyValue,
				bool checkInfo) : base(builder.Index, parameterInfo.Id, parameterInfo.Group, checkEmptyValue)
			{
				// Only one-to-one parameters of the builder's own group can take part in the
				// index.
				if (!builder.ParameterGroup.OneToOneParameters.Contains(parameterInfo))
					throw new ArgumentException(Messages.ParameterIsNotInGroup + " " + builder.ParameterGroup,
						nameof(parameterInfo));

				// For a new index builder.Index is null here; it is set on Save.
				Index = builder.Index;
				Builder = builder;
				if (checkInfo)
				{
					if (parameterInfo.IsSystem)
					{
						// Of the system parameters only these four may be used; any other system
						// type is rejected.
						switch (parameterInfo.SystemType)
						{
							case SystemParameterType.Author:
							case SystemParameterType.Parent:
							case SystemParameterType.RevisionName:
							case SystemParameterType.DesignContextId:
								break;
							default:
								throw new ArgumentException(Messages.CannotUseSystemParameter, nameof(parameterInfo));
						}
					}

					if (!parameterInfo.Type.CanUseInUniqueIndex)
						throw new ArgumentException(
							string.Format(Messages.CanNotUseParameterInUniqueIndexError, Info.Type), nameof(parameterInfo));

					// Parameters that must always check empty values cannot be created with false.
					if (AlwaysCheckEmptyValue(parameterInfo) && !checkEmptyValue)
						throw new InvalidOperationException(
							string.Format(Messages.ParameterDoesNotSupportEmptyValuesError, parameterInfo));
				}
				else
				{
					// Loaded parameters set the base value directly, bypassing validation and
					// IsModified marking.
					base.CheckEmptyValue = checkEmptyValue;
				}
			}

			/// <summary>
			/// Строитель уникального индекса, к которому относится этот параметр <see cref="UniqueIndexBuilder"/>
			/// </summary>
			public UniqueIndexBuilder Builder { get; private set; }

			/// <summary>
			/// Нужно ли учитывать пустые значения параметра на уровне СУБД
			/// </summary>
			public new bool CheckEmptyValue
			{
				get => base.CheckEmptyValue;
				set
				{
					// Setting the same value is a no-op and does not mark the builder modified.
					if (CheckEmptyValue == value)
						return;

					if (AlwaysCheckEmptyValue(Info) && !value)
						throw new InvalidOperationException(
							string.Format(Messages.ParameterDoesNotSupportEmptyValuesError, Info));

					base.CheckEmptyValue = value;
					// A parameter not yet added to the collection changes without marking the
					// builder modified.
					if (Builder.Parameters.Contains(this))
						Builder.IsModified = true;
				}
			}

			internal IndexParameter ToServerParameter()
			{
				return new IndexParameter
				{
					ParameterId = Info.IsSystem ? -(int)Info.SystemType : Info.Id, CheckDefaultValue = CheckEmptyValue
				};
			}
		}

		/// <summary>
		/// Представляет коллекцию параметров уникального индекса <see cref="UniqueIndex.ParameterCollection"/>, к которому относится данная коллекция <see cref="UniqueIndexBuilder"/>
		/// </summary>
		public class ParameterCollection : StateCollection<Parameter>
		{
			private readonly UniqueIndexBuilder _owner;

			internal ParameterCollection(UniqueIndexBuilder owner, IEnumerable<UniqueIndex.Parameter> source)
				: base(source.Select(p => new Parameter(owner, p)).ToArray())
			{
				_owner = owner;
			}

			/// <inheritdoc />
			protected override bool CanAddItem(Parameter item)
			{
				// The base check runs first; the extra rules apply only to items the base
				// collection would accept.
				if (base.CanAddItem(item))
				{
					// A parameter built for another builder is refused.
					if (item.Builder != _owner)
						throw new ArgumentException(nameof(item));

					// Parameters of an already saved index are fixed; only a new index may gain or
					// lose parameters.
					if (!_owner.IsAdded)
						throw new NotSupportedException(Messages.UniqueIndexParameterChangeNotSupportedError);

					return true;
				}
				return false;
			}

			/// <inheritdoc />
			protected override bool CanRemoveItem(Parameter item)
			{
				if (base.CanRemoveItem(item))
				{
					if (!_owner.IsAdded)
						throw new NotSupportedException(Messages.UniqueIndexParameterChangeNotSupportedError);

					return true;
				}
				return false;
			}

			internal void OnSave()
			{
				// Accepts the current contents as the saved state, so Parameters.IsModified
				// becomes false afterwards.
				Commit();
			}
		}
	}
}
