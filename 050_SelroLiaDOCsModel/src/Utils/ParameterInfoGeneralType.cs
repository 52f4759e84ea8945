/*
 * Sorts attribute data types into ten fixed general types, each of which has a display name.
 * Building each instance registers it in a list of all types and, if its flag is set, in a list of
 * types allowed in extended parameters. GetParameterGeneralType maps a ParameterType to one of
 * these instances, and GetCompatibleTypes lists the general types a value of a given type can be
 * used as. The extension class maps each instance to a fixed integer id and back.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Utils
{
	/// <summary>
	/// Общий тип параметров
	/// </summary>
	public sealed class ParameterInfoGeneralType
	{
		/// <summary>
		/// Construction order sets the order of AllParameterInfoGeneralTypes; Image, Icon and
		/// Binary pass false, so ExtendedParameterInfoGeneralTypes holds the other seven.
		/// </summary>
		public static readonly ParameterInfoGeneralType String = new ParameterInfoGeneralType(Texts.GeneralTypeString, true);
		public static readonly ParameterInfoGeneralType Integer = new ParameterInfoGeneralType(Texts.GeneralTypeInteger, true);
		public static readonly ParameterInfoGeneralType Real = new ParameterInfoGeneralType(Texts.GeneralTypeReal, true);
		public static readonly ParameterInfoGeneralType DateTime = new ParameterInfoGeneralType(Texts.GenaralTypeDateTime, true);
		public static readonly ParameterInfoGeneralType Money = new ParameterInfoGeneralType(Texts.GeneralTypeMoney, true);
		public static readonly ParameterInfoGeneralType Image = new ParameterInfoGeneralType(Texts.GeneralTypeImage, false);
		public static readonly ParameterInfoGeneralType Icon = new ParameterInfoGeneralType(Texts.GeneralTypeIcon, false);
		public static readonly ParameterInfoGeneralType Bool = new ParameterInfoGeneralType(Texts.GeneralTypeBool, true);
		public static readonly ParameterInfoGeneralType Binary = new ParameterInfoGeneralType(Texts.GeneralTypeBinary, false);
		public static readonly ParameterInfoGeneralType Guid = new ParameterInfoGeneralType(Texts.GeneralTypeGuid, true);

		/// <summary>
		/// These fields have no initializers because static initializers run in textual order: the
		/// instances above are built first, and an initializer placed here would run afterwards and
		/// replace the lists they had filled.
		/// </summary>
		private static List<ParameterInfoGeneralType> _allTypes;
		private static List<ParameterInfoGeneralType> _extendedTypes;
		
		private ParameterInfoGeneralType(string name, bool supportsInExtendedParams)
		{
			Name = name;

			// The list is created on first use because the first constructor call runs before any
			// other code in the class.
			if (_allTypes == null)
			{
				_allTypes = new List<ParameterInfoGeneralType>();
			}
			_allTypes.Add(this);

			if (supportsInExtendedParams)
			{
				if (_extendedTypes == null)
				{
					_extendedTypes = new List<ParameterInfoGeneralType>();
				}
				_extendedTypes.Add(this);
			}
		}

		/// <summary>
		/// Возвращает общий тип данных для всех типов данных атрибутов
		/// </summary>
		public static ReadOnlyCollection<ParameterInfoGeneralType> AllParameterInfoGeneralTypes
		{
			get
			{
				// A new read-only wrapper is made on each call, over the same list.
				return new ReadOnlyCollection<ParameterInfoGeneralType>(_allTypes);
			}
		}

		/// <summary>
		/// Возвращает общие типы данных для типов данных, поддерживаемых в списке расширенных параметров
		/// </summary>
		public static ReadOnlyCollection<ParameterInfoGeneralType> ExtendedParameterInfoGeneralTypes
		{
			get
			{
				return new ReadOnlyCollection<ParameterInfoGeneralType>(_extendedTypes);
			}
		}

		/// <summary>
		/// Возвращает общий тип данных для общего типа данных атрибутов
		/// </summary>
		/// <param name="parameterType">Тип данных атрибутов</param>
		public static ParameterInfoGeneralType GetParameterGeneralType(ParameterType parameterType)
		{
			if (parameterType == null)
			{
				throw new System.ArgumentNullException("parameterType");
			}

			// The checks run in order and the first match wins; String covers every IsString type
			// plus Text and NText.
			if (parameterType.IsString ||
				parameterType == ParameterType.Text ||
				parameterType == ParameterType.NText)
			{
				return String;
			}
			if (parameterType.IsInt)
			{
				return Integer;
			}
			// Money is tested before IsFloat, so a Money type always maps to Money even if it also
			// counts as a float.
			if (parameterType == ParameterType.Money)
			{
				return Money;
			}
			if (parameterType.IsFloat)
			{
				return Real;
			}
			if (parameterType.IsDateTime)
			{
				return DateTime;
			}
			if (parameterType == ParameterType.Image)
			{
				return Image;
			}
			if (parameterType == ParameterType.Icon)
			{
				return Icon;
			}
			if (parameterType.IsBoolean)
			{
				return Bool;
			}
			if (parameterType.IsBlob)
			{
				return Binary;
			}
			if (parameterType == ParameterType.UniqueIdentifier)
			{
				return Guid;
			}
			// Any type that matches none of the checks throws, with its name in the message.
			throw new System.NotSupportedException(string.Format("NotSupported parameterType '{0}'", parameterType.Name));
		}

		/// <summary>
		/// Выдаёт список сопоставимых типов для указанного типа данных атрибутов
		/// </summary>
		/// <param name="generalType">Тип данных атрибутов</param>
		/// <returns>Набор типов данных атрибутов</returns>
		public static List<ParameterInfoGeneralType> GetCompatibleTypes(ParameterInfoGeneralType generalType)
		{
			if (generalType == null)
			{
				throw new System.ArgumentNullException("generalType");
			}

			// The result always starts with the type itself; for example, Integer gives [Integer,
			// Real, Money, String], Real gives [Real, String], and Image gives [Image].
			List<ParameterInfoGeneralType> types = new List<ParameterInfoGeneralType> { generalType };

			if (generalType == Integer)
			{
				types.Add(Real);
				types.Add(Money);
				types.Add(String);
			}
			else if (generalType.OneOf(Real, DateTime, Money, Bool, Guid))
			{
				// Real, DateTime, Money, Bool and Guid are compatible only with themselves and
				// String.
				types.Add(String);
			}

			return types;
		}

		/// <summary>
		/// Возвращает наименование типа данных
		/// </summary>
		public string Name { get; private set; }
		
		/// <summary>
		/// Выдает текстовое представление объекта
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// Представляет расширения для ParameterInfoGeneralType
	/// </summary>
	public static class ParameterInfoGeneralTypeExtensions
	{
		/// <summary>
		/// Возвращает Id для типа данных
		/// </summary>
		public static int GetId(ParameterInfoGeneralType type)
		{
			// Gives fixed ids 0 to 9 in the order String, Binary, Bool, DateTime, Guid, Icon,
			// Image, Integer, Money, Real; null or any other value gives -1.
			if (type == ParameterInfoGeneralType.String)
			{
				return 0;
			}
			if (type == ParameterInfoGeneralType.Binary)
			{
				return 1;
			}
			if (type == ParameterInfoGeneralType.Bool)
			{
				return 2;
			}
			if (type == ParameterInfoGeneralType.DateTime)
			{
				return 3;
			}
			if (type == ParameterInfoGeneralType.Guid)
			{
				return 4;
			}
			if (type == ParameterInfoGeneralType.Icon)
			{
				return 5;
			}
			if (type == ParameterInfoGeneralType.Image)
			{
				return 6;
			}
			if (type == ParameterInfoGeneralType.Integer)
			{
				return 7;
			}
			if (type == ParameterInfoGeneralType.Money)
			{
				return 8;
			}
			if (type == ParameterInfoGeneralType.Real)
			{
				return 9;
			}
			return -1;
		}

		/// <summary>
		/// Предоставляет общий тип данных по идентификатору типа
		/// </summary>
		public static ParameterInfoGeneralType GetGeneralType(int id)
		{
			// The inverse of GetId: GetGeneralType(GetId(t)) returns t for each of the ten types,
			// and any id outside 0 to 9, including -1, returns null.
			if (id == 0)
			{
				return ParameterInfoGeneralType.String;
			}
			if (id == 1)
			{
				return ParameterInfoGeneralType.Binary;
			}
			if (id == 2)
			{
				return ParameterInfoGeneralType.Bool;
			}
			if (id == 3)
			{
				return ParameterInfoGeneralType.DateTime;
			}
			if (id == 4)
			{
				return ParameterInfoGeneralType.Guid;
			}
			if (id == 5)
			{
				return ParameterInfoGeneralType.Icon;
			}
			if (id == 6)
			{
				return ParameterInfoGeneralType.Image;
			}
			if (id == 7)
			{
				return ParameterInfoGeneralType.Integer;
			}
			if (id == 8)
			{
				return ParameterInfoGeneralType.Money;
			}
			if (id == 9)
			{
				return ParameterInfoGeneralType.Real;
			}
			return null;
		}
	}
}
