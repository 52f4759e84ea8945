using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

using SelroLia.DOCs.Data;
using Index = SelroLia.DOCs.Data.Index;

namespace SelroLia.DOCs.Model.Structure
{
	/// <summary>
	/// Индекс уникальности для ссылочного представления.
	/// </summary>
	public class UniqueIndex : GuidDomainObject
	{
		#region Private fields

		private List<Parameter> _parameters;

		#endregion

		#region Constructors

		internal UniqueIndex(Data.Index source, ParameterGroup owner)
		{
			Group = owner;
			Source = source;

			// Negative ids from the server hold the system parameter type; they are remapped to
			// this group's synthetic id so Info lookups find them.
			if (Source.Parameters != null)
			{
				_parameters = new List<Parameter>(Source.Parameters.Count);

				foreach (var parameter in Source.Parameters)
				{
					var parameterId = parameter.ParameterId;
					if (parameterId < 0)
					{
						parameterId = ((SystemParameterType)(-parameterId)).GetId(owner);
					}

					_parameters.Add(new Parameter(this, parameterId, Group, parameter.CheckDefaultValue));
				}

				// The raw list is dropped after conversion so _parameters is the only parameter
				// list in use.
				Source.Parameters = null;
			}
			else
			{
				_parameters = new List<Parameter>();
			}
		}
		#endregion

		#region Properties

		/// <summary>
		/// Исходный объект индекса уникальности.
		/// </summary>
		internal Index Source { get; set; }

		/// <summary>
		/// Группа параметров, для которой определен данный индекс уникальности.
		/// </summary>
		public ParameterGroup Group { get; internal set; }

		/// <inheritdoc />
		public override int Id { get { return Source.Key.Id; } }

		/// <inheritdoc />
		public override Guid Guid { get { return Source.Key.Guid; } }

		/// <summary>
		/// Наименование индекса уникальности.
		/// </summary>
		public string Name { get { return Source.Name; } }

		/// <summary>
		/// Коллекция параметров, по которым проверяется уникальность.
		/// </summary>
		public ReadOnlyCollection<Parameter> Parameters { get { return _parameters.AsReadOnly(); } }

		#endregion

		#region Internal methods

		/// <summary>
		/// On first call builds the list; afterwards merges by Info, adding new parameters and
		/// updating the flag of existing ones, but never removing any.
		/// </summary>
		internal void SetParameters(IEnumerable<Parameter> collection)
		{
			if (_parameters == null)
			{
				// В этом блоке создаётся коллекция _parameters
				_parameters = collection.Select(source =>
				{
					var clone = new Parameter(this, source.Id, source.Group, source.CheckEmptyValue)
					{
					};
					return clone;
				}).ToList();

				return;
			}

			// А здесь она только обновляется
			foreach (var parameter in collection)
			{
				// Matching is by Info reference, so two ids resolving to one ParameterInfo count
				// as the same parameter.
				var oldParameter = _parameters.Find(p => p.Info == parameter.Info);
				if (oldParameter == null)
				{
					//	В этом блоке обновленная коллекция _parameters будет содержать новый параметр
					_parameters.Add(new Parameter(this, parameter.Id, parameter.Group, parameter.CheckEmptyValue));
				}
				else
				{
					//	В этом блоке обновленная коллекция _parameters получит обновленный параметр
					oldParameter.CheckEmptyValue = parameter.CheckEmptyValue;
				}
			}
		}

		#endregion

		#region Overrides

		public override string ToString()
		{
			// Unnamed indexes show the comma-joined names of their parameters instead.
			if (!string.IsNullOrEmpty(Name))
			{
				return Name;
			}

			var stringBuilder = new StringBuilder();
			foreach (var parameter in Parameters)
			{
				if (stringBuilder.Length > 0)
				{
					stringBuilder.Append(", ");
				}

				stringBuilder.Append(parameter.Info.Name);
			}
			return stringBuilder.ToString();
		}

		#endregion

		#region Nested types

		/// <summary>
		/// Параметр, по которому необходимо проверить уникальности сервисных записей.
		/// </summary>
		public class Parameter
		{
			#region Private fields

			private bool _checkEmptyValue;

			#endregion

			#region Constructors

			internal Parameter(ParameterGroup owner)
			{
				Group = owner;
			}

			internal Parameter(UniqueIndex index, int id, ParameterGroup owner, bool checkEmptyValue) : this(owner)
			{
				Index = index;
				Id = id;
				_checkEmptyValue = checkEmptyValue;
			}
			#endregion

			#region Properties

			public ParameterGroup Group { get; private set; }

			/// <summary>
			/// Индекс уникальности для ссылочного представления.
			/// </summary>
			public UniqueIndex Index { get; internal set; }

			/// <summary>
			/// Идентификатор параметра, по которому проеряется уникальность.
			/// </summary>
			public int Id { get; internal set; }

			/// <summary>
			/// Параметр, по которому проеряется уникальность.
			/// </summary>
			public ParameterInfo Info
			{
				get
				{
					// Resolved on each access by id, so it is null if the group holds no
					// one-to-one parameter with that id.
					return Group.OneToOneParameters.Find(Id);
				}
			}

			/// <summary>
			/// Флаг проверки на отсутствие значений (по умолчанию false).
			/// Если параметр нельзя проверить на отсутствующее значение, то сервер вернёт исключение ArgumentException.
			/// </summary>
			public bool CheckEmptyValue
			{
				get
				{
					// The stored flag can only add checking; types that always need it report true
					// whatever was set.
					return _checkEmptyValue || AlwaysCheckEmptyValue(Info);
				}
				internal set
				{
					_checkEmptyValue = value;
				}
			}
			#endregion

			#region Overrides

			public override int GetHashCode()
			{
				// Hash and equality go through Info, which throws on null, so parameters must
				// resolve before being used in sets or as keys.
				return Info.GetHashCode();
			}

			public override bool Equals(object obj)
			{
				if (obj is Parameter parameter)
				{
					return Index == parameter.Index && Info == parameter.Info;
				}

				return base.Equals(obj);
			}

			public override string ToString()
			{
				return Info.ToString();
			}

			#endregion

			#region Auxiliary methods

			/// <summary>
			/// Strings and booleans never force an empty-value check; nullable dates, numbers and
			/// unique identifiers neither. All other types always do.
			/// </summary>
			public static bool AlwaysCheckEmptyValue(ParameterInfo info)
			{
				if (info == null)
				{
					throw new ArgumentNullException(nameof(info));
				}

				if (info.Type.IsString || info.Type.IsBoolean)
				{
					return false;
				}

				if (info.Nullable)
				{
					if (info.Type.IsDateTime || info.Type.IsNumber || info.Type == ParameterType.UniqueIdentifier)
					{
						return false;
					}
				}

				return true;
			}

			#endregion
		}

		#endregion
	}
}
