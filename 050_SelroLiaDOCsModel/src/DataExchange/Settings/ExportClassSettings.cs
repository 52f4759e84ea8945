using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Events;

namespace SelroLia.DOCs.Model.DataExchange.Settings
{
	public sealed class ExportClassSettings
	{
		private readonly HashSet<int> _eventHandlers = new HashSet<int>();
		private readonly HashSet<ClassProperties> _properties = new HashSet<ClassProperties>();

		internal ExportClassSettings(ClassObject сlassObject)
		{
			ClassObject = сlassObject ?? throw new ArgumentNullException(nameof(сlassObject));
		}

		/// <summary>
		/// Возвращает класс
		/// </summary>
		public ClassObject ClassObject { get; }

		#region Передача настроек на сервер
		/// <summary>
		/// Получение настроек экспорта для отдправки их серверу
		/// </summary>
		internal Data.ExportClassSettings ToServerSettings()
		{
			var serverSettings = new Data.ExportClassSettings(ClassObject.Id);

			// With IncludeAllProperties on, Properties is left unset and the server receives no
			// property list.
			if(!IncludeAllProperties)
			{
				// Если все параметры класса не включают в настройки, то передаем только нужные
				int propertiesCounter = 0;

				// The array is sized from the set count so the counter fills it exactly, one slot
				// per chosen property.
				serverSettings.Properties = new Data.ClassProperties[_properties.Count];
				foreach(var property in _properties)
				{
					serverSettings.Properties[propertiesCounter++] = (Data.ClassProperties)property;
				}
			}

			return serverSettings;
		}
		#endregion

		#region Передаваемые обработчики событий

		/// <summary>
		/// Возвращает список ид-ов обработчиков событий, передаваемых на и с сервера
		/// </summary>
		public IReadOnlyCollection<int> HandlerEvents => _eventHandlers;

		/// <summary>
		/// Возвращает значение, указывающее, имеет ли данный класс обработчики событий
		/// </summary>
		public bool HasEventHandlers => _eventHandlers.Count > 0;

		/// <summary>
		/// Возвращает или задает значение, указывающее, включенны ли в обмен все обработчики событий с данного класса
		/// </summary>
		public bool IncludeAllEventHandlers { get; set; } = true;

		/// <summary>
		/// Добавляет ид обработчика событий
		/// </summary>
		/// <param name="id">Ид обработчика событий</param>
		/// <returns>true если обработчик был добавлен</returns>
		public bool AddEventHandler(int id)
		{
			// Only handlers of the owning reference group that belong to this exact class are
			// accepted; unknown ids or handlers of another class return false and are not stored.
			return ClassObject.Classes.Owner.ReferenceGroup.EventHandlers.Any(d => d.Id == id && d.Class?.Id == ClassObject.Id) && _eventHandlers.Add(id);
		}

		/// <summary>
		/// Добавляет ид обработчиков событий
		/// </summary>
		/// <param name="ids">Набор ид-ов обработчиков событий</param>
		public void AddEventHandlers(params int[] ids)
		{
			foreach(var id in ids)
			{
				AddEventHandler(id);
			}
		}

		/// <summary>
		/// Добавляет ид обработчиков событий
		/// </summary>
		/// <param name="ids">Набор ид-ов обработчиков событий</param>
		public void AddEventHandlers(IEnumerable<int> ids)
		{
			if(ids == null)
			{
				return;
			}

			foreach(var id in ids)
			{
				AddEventHandler(id);
			}
		}

		/// <summary>
		/// Добавляет обработчик событий
		/// </summary>
		/// <param name="handler">Обработчик событий</param>
		/// <returns>true если обработчик был добавлен</returns>
		public bool Add(ParameterGroupEventHandler handler)
		{
			// Same rule as AddEventHandler: null, foreign or duplicate handlers are skipped and
			// give false.
			return handler != null &&
					ClassObject.Classes.Owner.ReferenceGroup.EventHandlers.Any(d => d.Id == handler.Id && d.Class?.Id == ClassObject.Id) &&
					_eventHandlers.Add(handler.Id);
		}

		/// <summary>
		/// Добавляет обработчик событий
		/// </summary>
		/// <param name="handlers">Наборы обработчиков событий</param>
		public void Add(params ParameterGroupEventHandler[] handlers)
		{
			foreach(var handler in handlers)
			{
				Add(handler);
			}
		}

		/// <summary>
		/// Добавляет обработчик событий
		/// </summary>
		/// <param name="handlers">Набор обработчиков событий</param>
		public void Add(IEnumerable<ParameterGroupEventHandler> handlers)
		{
			if(handlers == null)
			{
				return;
			}

			foreach(var handler in handlers)
			{
				Add(handler);
			}
		}

		/// <summary>
		/// Определят, содержит ли данный список выбранный ид обработчика событий
		/// </summary>
		/// <param name="id">Ид обработчика событий</param>
		/// <returns>Значение, указывающее, содержит ли данный список ид обработчика событий</returns>
		public bool ContainsEventHandler(int id)
		{
			return _eventHandlers.Contains(id);
		}

		/// <summary>
		/// Определят, содержит ли данный список выбранный обработчик событий
		/// </summary>
		/// <param name="handler">Обработчик событий</param>
		/// <returns>Значение, указывающее, содержит ли данный список обработчик событий</returns>
		public bool Contains(ParameterGroupEventHandler handler)
		{
			return handler != null && _eventHandlers.Contains(handler.Id);
		}

		/// <summary>
		/// Удаляет из данного списка выбранный ид обработчика событий
		/// </summary>
		/// <param name="id">Ид обработчика событий</param>
		/// <returns>Значение, указывающее, удален ли выбранный ид обработчика событий из данного списка</returns>
		public bool RemoveEventHandler(int id)
		{
			return _eventHandlers.Remove(id);
		}

		/// <summary>
		/// Удаляет из данного списка выбранный обработчик событий
		/// </summary>
		/// <param name="handler">Обработчик событий</param>
		/// <returns>Значение, указывающее, удален ли выбранный обработчик событий из данного списка</returns>
		public bool Remove(ParameterGroupEventHandler handler)
		{
			return handler != null && _eventHandlers.Remove(handler.Id);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal HashSet<int> GetEventHandlers()
		{
			// Hands out the live set; changes made through it change this object's selection.
			return _eventHandlers;
		}
		#endregion

		#region Передаваемые свойства

		/// <summary>
		/// Возвращает набор включенных в экспорт свойств
		/// </summary>
		public IReadOnlyCollection<ClassProperties> Properties => _properties;

		/// <summary>
		/// Возвращает или задает значение, указывающее, включены ли все свойства класса в обмен
		/// </summary>
		public bool IncludeAllProperties { get; set; } = true;

		/// <summary>
		/// Добавляет свойства класса в список для обмена
		/// </summary>
		/// <param name="property">Добавляемое свойство класса</param>
		/// <returns>true если свойство класса было добавлено в список передаваемых параметров</returns>
		public bool AddProperty(ClassProperties property)
		{
			// Only properties listed in ExportProperties.Class can be added; any other value is
			// refused with false.
			return ExportProperties.Class.Contains(property) && _properties.Add(property);
		}

		/// <summary>
		/// Добавляет свойства класса в список для обмена
		/// </summary>
		/// <param name="properties">Свойствa класса, передаваемые для обмена</param>
		public void AddProperties(params ClassProperties[] properties)
		{
			foreach(var property in properties)
			{
				AddProperty(property);
			}
		}

		/// <summary>
		/// Добавляет свойства класса в список для обмена
		/// </summary>
		/// <param name="properties">Свойствa класса, передаваемые для обмена</param>
		public void AddProperties(IEnumerable<ClassProperties> properties)
		{
			if(properties == null)
			{
				return;
			}

			foreach(var property in properties)
			{
				AddProperty(property);
			}
		}

		/// <summary>
		/// Определяет, содержит ли данный список выбранное свойство класса 
		/// </summary>
		/// <param name="property">Список данных с классом</param>
		/// <returns>true, если данный список содержит выбранный набор данных с классом</returns>
		public bool ContainsProperty(ClassProperties property)
		{
			return _properties.Contains(property);
		}

		/// <summary>
		/// Удаляет выбранное свойство класса из данного списка
		/// </summary>
		/// <param name="property">Свойстов класса, которое необходимо удалить</param>
		/// <returns>true, если выбранное свойство удалено успешно</returns>
		public bool RemoveProperty(ClassProperties property)
		{
			return _properties.Remove(property);
		}
		#endregion
	}
}
