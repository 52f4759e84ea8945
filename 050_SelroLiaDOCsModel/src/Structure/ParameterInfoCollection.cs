using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Serialization;

namespace SelroLia.DOCs.Model.Structure
{
    /// <summary>
	/// Представляет коллекцию информаций о рабочих параметрах.
	/// </summary>
    public class ParameterInfoCollection : GuidDomainObjectCollection<ParameterInfo>
	{
		public ParameterInfoCollection(ServerConnection connection, IEnumerable<ParameterInfo> collection)
			: base(connection, collection)
		{
		}

		public ParameterInfoCollection(ServerConnection connection, IDictionary<int, ParameterInfo> collection)
			: base(connection, collection)
		{
		}

		/// <summary>
		/// Возвращает информацию о рабочем параметре по имени поля таблицы, которое ему соответствует.
		/// </summary>
		/// <param name="fieldName">Имя поля в таблице, в которой хранится значения рабочего параметра.</param>
		public ParameterInfo Find(String fieldName)
		{
			// Field names are compared case-sensitively and the first match wins; null is returned
			// when nothing matches.
			return this.FirstOrDefault(p => p.FieldName == fieldName);
		}

		/// <summary>
		/// Возвращает информацию о рабочем параметре по имени.
		/// </summary>
		/// <param name="name">Имя рабочего параметра.</param>
		public ParameterInfo FindByName(String name)
		{
			// The order matters: a unique identifier string is tried first, then the XML id form,
			// and only then the display name.
			if (Guid.TryParse(name, out Guid guid))
			{
				return base.Find(guid);
			}
			else if (ParameterInfo.TryParseXmlId(name, out int id, out bool isSystemId))
			{
				// An XML id that marks a system parameter never resolves here and yields null;
				// other ids are looked up by numeric id through the base collection.
				return isSystemId ? null : ((DomainObjectCollection<ParameterInfo>)this).Find(id);
			}
			else
			{
				// Display names are compared ignoring case, so the first of two names differing
				// only in case wins.
				return this.FirstOrDefault(p => String.Compare(p.Name, name, true) == 0);
			}
		}

		/// <summary>
		/// Возвращает информацию о системном рабочем параметре.
		/// </summary>
		/// <param name="field">Системный рабочий параметр.</param>
		public ParameterInfo Find(SystemParameterType field)
		{
			return this.FirstOrDefault(p => p.SystemType == field);
		}

		/// <summary>
		/// Возвращает внутренний объект рабочего параметра по внешнему с которыми работает пользователь.
		/// Если это конфигурация, значит то же.
		/// Если это версия рабочего параметра конфигурации, то вернёт внутренний объект независимо от того созданы ли версии рабочих параметров конфигурации сейчас
		/// </summary>
		internal ParameterInfo GetActualParameterInfo(ParameterInfo source)
        {
			// Lookup is by unique identifier only, so a version object that shares the identifier
			// resolves to the object held in this collection.
			return base.Find(source.Guid);
        }
    }
}
