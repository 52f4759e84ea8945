using System;
using System.Linq;


using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model;

using SelroLia.Technology;
using SelroLia.Technology.References;
using SelroLia.DOCs.Resources;

namespace SelroLia.Model.Technology.References
{
	/// <summary>
	/// Параметр класса "Группа рассчетных единиц"
	/// </summary>
	public class DSEGroupParameter : Parameter<TechnologicalProcessVariableData>
	{
		/// <summary>
		/// Инициализирует новый экземпляр класса "DSEGroupParameter".
		/// </summary>
		/// <param name="owner">Коллекция параметров, которой принадлежит параметр</param>
		/// <param name="info">Описание параметра</param>
		internal DSEGroupParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info)
		{
		}

		/// <summary>
		/// Установка значения
		/// </summary>
		protected override void SetValue(object value)
		{
			object oldValue = _value;
			if (value == null)
			{
				_value = null;
				SetModified(oldValue);
				return;
			}
			if (!(value is TechnologicalProcessVariableData))
			{
				throw new ArgumentException("value");
			}
			// Reference comparison: the object is marked modified only when a different instance
			// is assigned.
			if (_value != (TechnologicalProcessVariableData)value)
			{
				_value = (TechnologicalProcessVariableData)value;
				SetModified(oldValue);
			}
		}

		/// <summary>
		/// Stored on the server as the Guid text, and as an empty string when unset.
		/// </summary>
		protected override object GetServerValue()
		{
			if (_value != null)
				return _value.Guid.ToString();
			return string.Empty;
		}

		/// <summary>
		/// Unparsable or empty ids leave the current value unchanged instead of clearing it.
		/// </summary>
		protected override void SetServerValue(object value)
		{
			Guid id;
			if (Guid.TryParse((string)value, out id))
			{
				if (id != Guid.Empty)
				{
					_value = GetTechnologyProcessVariableData(id);
				}
			}
		}

		/// <summary>
		/// Получить объект
		/// </summary>
		/// <param name="guid"></param>
		/// <returns></returns>
		private TechnologicalProcessVariableData GetTechnologyProcessVariableData(Guid guid)
		{
			ReferenceObjectParameters paramCollection = Owner as ReferenceObjectParameters;
			if (paramCollection != null && paramCollection.Object != null)
			{
				if (paramCollection.Object.Class.IsInherit(TechnologyClasses.TechnologicalOperationVariableDataType) && paramCollection.Object.MasterObject != null)
				{
					// For operation data the process is two levels up; for step data it is three
					// levels up.
					return FindVariableDataInTechnologyProcess((TypicalTechnologyProcess)paramCollection.Object.MasterObject.MasterObject, guid);
				}
				if (paramCollection.Object.Class.IsInherit(TechnologyClasses.TechnologicalStepVariableDataType))
				{
					if (paramCollection.Object.MasterObject?.MasterObject != null)
					{
						return FindVariableDataInTechnologyProcess((TypicalTechnologyProcess)paramCollection.Object.MasterObject.MasterObject.MasterObject, guid);
					}
				}
			}

			return null;
		}

		/// <summary>
		/// The value exposed is the group name, not the data object itself.
		/// </summary>
		protected override object GetValue()
		{
			return GetString();
		}

		/// <summary>
		/// Поиск объекта "Данные для расчёта технологического процесса"
		/// </summary>
		/// <param name="techProcess"></param>
		/// <param name="guid">Идентификатор объекта</param>
		/// <returns></returns>
		private static TechnologicalProcessVariableData FindVariableDataInTechnologyProcess(TypicalTechnologyProcess techProcess, Guid guid)
		{
			if (techProcess != null)
			{
				return (TechnologicalProcessVariableData)techProcess.VariableData.Objects.FirstOrDefault(obj => obj.Guid == guid);
			}

			return null;
		}

		/// <summary>
		/// Получить строку для вывода в таблицу
		/// </summary>
		/// <returns>Строка для вывода в таблицу</returns>
		public override string GetString()
		{
			if (_value != null)
				return (string)_value.DSEGroupName;
			return string.Empty;
		}

		/// <summary>
		/// Получить глобальный идентификатор
		/// </summary>
		public override Guid GetGuid()
		{
			if (_value != null)
				return _value.SystemFields.Guid;
			return Guid.Empty;
		}

		/// <summary>
		/// Получить строковое представление
		/// </summary>
		/// <returns>Строковое представление</returns>
		public override string ToString()
		{
			return GetString();
		}

		/// <summary>
		/// Получить код типа
		/// </summary>
		/// <returns>Код типа</returns>
		public override TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}
	}
}
