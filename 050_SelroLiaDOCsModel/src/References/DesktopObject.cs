using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.References.Links.Extensions;

namespace SelroLia.DOCs.Model.References {
	/// <summary>
	/// Объект рабочего стола.
	/// </summary>
	public abstract class DesktopObject : ParameterContainer {
		/// <summary>
		/// This is null until Links is first read, and again after ClearLinks. Code that reads it
		/// directly must tolerate null, as IsModified and ResetLinks do.
		/// </summary>
		internal Links.ReferenceObjectLinks _links;

		/// <summary>
		/// The constructor is internal, so only types in this assembly can derive from
		/// DesktopObject. Internal abstract members such as ValidateChanging also require that.
		/// </summary>
		internal DesktopObject() {
		}

		#region Свойства

		/// <summary>
		/// Идентификатор объекта
		/// </summary>
		public abstract int Id { get; }

		/// <summary>
		/// Глобальный идентификатор объекта
		/// </summary>
		public abstract Guid Guid { get; }

		/// <summary>
		/// Флаг наличия прав на редактирование объекта
		/// </summary>
		public abstract bool CanEdit { get; }

		/// <summary>
		/// Флаг наличия прав на удаление объекта
		/// </summary>
		public abstract bool CanDelete { get; }

		/// <summary>
		/// Флаг состояния объекта на рабочем столе. Показывает, взят ли файл на текущую рабочую станцию из хранилища.
		/// </summary>          
		public abstract bool IsCheckedOut { get; }

		/// <summary>
		/// Флаг состояния объекта на рабочем столе. Показывает, взят ли файл на текущую рабочую станцию из хранилища пользователем, работающим сейчас в этой программе.
		/// </summary>   
		public abstract bool IsCheckedOutByCurrentUser { get; }

		/// <summary>
		/// Флаг, показывающий, можно ли взять объект из хранилища на текущую рабочую станцию.
		/// </summary>
		public abstract bool CanCheckOut { get; }

		/// <summary>
		/// Флаг, показывающий, можно ли вернуть объект в хранилище с текущей рабочей станции.
		/// </summary>
		public abstract bool CanCheckIn { get; }

		/// <summary>
		/// Флаг, показывающий, можно ли отменить взятие объекта в активную версию на текущей рабочей станции.
		/// </summary>
		public abstract bool CanUndoCheckOut { get; }

		/// <summary>
		/// Режим блокировки объекта
		/// </summary>
		public abstract ReferenceObjectLockState LockState { get; }

		/// <summary>
		/// Поиск связи объекта по глобальному идентификатору группы параметров.
		/// </summary>
		/// <param name="groupGuid">Глобальный идентификатор группы параметров.</param>
		/// <returns>Группа параметров связи или null.</returns>
		public abstract Structure.ParameterGroup FindRelation(Guid groupGuid);

		/// <summary>
		/// Проверяет, содержит ли объект связь с указанным идентификатором группы параметров.
		/// </summary>
		/// <param name="groupId">Идентификатор группы параметров.</param>
		public abstract bool ContainsRelation(int groupId);

		/// <summary>
		/// Справочник объекта
		/// </summary>
		public abstract Reference Reference { get; }
		
		/// <summary>
		/// Описание состояния блокировки объекта
		/// </summary>
		public string LockStateDescription => Utils.DesktopObjectResources.GetLockStateDescription(LockState);
		
		/// <summary>
		/// Иконка состояния блокировки объекта
		/// </summary>
		public IconImage LockStateIcon => Utils.DesktopObjectResources.GetLockStateIcon(LockState);

		/// <summary>
		/// Получает значение свойства объекта по указанному полному пути.
		/// </summary>
		/// <param name="path">Путь.</param>
		/// <param name="throwOnError">Нужно ли бросать исключение при возникновении ошибки или нет.</param>
		/// <returns>Значение свойства объекта.</returns>
		public ObjectValue GetObjectValue(Model.Search.Path.ReferencePath path, bool throwOnError = false) {
			// Null settings are passed on to the abstract overload.
			return GetObjectValue(path, null, throwOnError);
		}

		/// <summary>
		/// Получает значение свойства объекта по указанному полному пути.
		/// </summary>
		/// <param name="path">Путь.</param>
		/// <param name="throwOnError">Нужно ли бросать исключение при возникновении ошибки или нет.</param>
		/// <param name="settings">Параметры расчета значения по пути.</param>
		/// <returns>Значение свойства объекта.</returns>
		public abstract ObjectValue GetObjectValue(Model.Search.Path.ReferencePath path, Model.Search.Path.PathCalculationSettings settings, bool throwOnError = false);
		
		/// <summary>
		/// Объект редактируется или формируется?
		/// </summary>
		public abstract bool IsAdded { get; internal set; }
		
		/// <summary>
		/// Объект новый и его параметры еще не загружены?
		/// </summary>
		public abstract bool IsNew { get; }
		
		/// <summary>
		/// Объект помечен на удаление?
		/// </summary>
		public abstract bool IsDeleted { get; internal set; }
		
		/// <summary>
		/// Флаг возможности записи в объект
		/// </summary>
		public abstract bool Changing { get; }

		#endregion

		#region Методы

		/// <summary>
		/// Функция резервирования данных, которая вызывается перед началом редактирования объекта.
		/// </summary>
		public abstract void BeginChanges();

		/// <summary>
		/// Функция резервирования данных, которая вызывается перед началом редактирования объекта.
		/// </summary>
		public abstract ValueTask BeginChangesAsync(CancellationToken token = default);
		
		/// <summary>
		/// Функция, вызывающаяся при окончании редактирования объекта.
		/// </summary>
		/// <returns>Признак сохранения объекта.</returns>

		public abstract bool EndChanges();
		/// <summary>
		/// Функция, вызывающаяся при окончании редактирования объекта.
		/// </summary>
		/// <returns>Признак сохранения объекта.</returns>
		public abstract ValueTask<bool> EndChangesAsync(CancellationToken token = default);

		/// <summary>
		/// Функция восстановления данных, которая вызывается прервании редактирования объекта или при неудачном сохранении.
		/// </summary>
		public abstract void CancelChanges();
		
		/// <summary>
		/// Функция восстановления данных, которая вызывается прервании редактирования объекта или при неудачном сохранении.
		/// </summary>
		public abstract ValueTask CancelChangesAsync(CancellationToken token = default);

		/// <summary>
		/// Being internal abstract, this can only be implemented by subclasses in this assembly.
		/// </summary>
		internal abstract void ValidateChanging();

		/// <summary>
		/// Проверяет, принадлежит ли объект контейнеру настроек для просмотра и редактирования во внутренней справочной информации.
		/// </summary>
		/// <returns>Результат проверки.</returns>
		public abstract bool BelongsToConfigurationSettings();

		/// <summary>
		/// Взятие объекта в активную версию на текущей рабочей станции
		/// </summary>
		/// <returns>Список взятых на рабочий стол объекта и зависимых объектов, для которых параметр "Рекурсивная обработка" не отключен.</returns>
		public IEnumerable<DesktopObject> CheckOut() {
			// Checks out with delete false and no context, so the empty-result exception below
			// still applies.
			return CheckOut(false, null);
		}

		/// <summary>
		/// Взятие объекта в активную версию на текущей рабочей станции
		/// </summary>
		/// <returns>Список взятых на рабочий стол объекта и зависимых объектов, для которых параметр "Рекурсивная обработка" не отключен.</returns>
		public ValueTask<IEnumerable<DesktopObject>> CheckOutAsync(CancellationToken token = default) {
			// Passes delete false and no context.
			return CheckOutAsync(false, null, token);
		}

		/// <summary>
		/// Взятие объекта в активную версию на текущей рабочей станции
		/// </summary>
		/// <param name="delete">Взять объект на рабочий стол в режиме редактирования.</param>
		/// <returns>Список взятых на рабочий стол объекта и зависимых объектов, для которых параметр "Рекурсивная обработка" не отключен.</returns>
		public IEnumerable<DesktopObject> CheckOut(bool delete) {
			// Passes no context.
			return CheckOut(delete, null);
		}

		/// <summary>
		/// Взятие объекта в активную версию на текущей рабочей станции
		/// </summary>
		/// <param name="delete">Взять объект на рабочий стол в режиме редактирования.</param>
		/// <returns>Список взятых на рабочий стол объекта и зависимых объектов, для которых параметр "Рекурсивная обработка" не отключен.</returns>
		public ValueTask<IEnumerable<DesktopObject>> CheckOutAsync(bool delete, CancellationToken token = default) {
			// Passes no context. Exceptions arrive through the awaited ValueTask.
			return CheckOutAsync(delete, null, token);
		}

		/// <summary>
		/// Взятие объекта в активную версию на текущей рабочей станции
		/// </summary>
		/// <param name="delete">Взять объект на рабочий стол в режиме редактирования.</param>
		/// <param name="context">Контекст.</param>
		/// <returns>Список взятых на рабочий стол объекта и зависимых объектов, для которых параметр "Рекурсивная обработка" не отключен.</returns>
		public IEnumerable<DesktopObject> CheckOut(bool delete, object context) {
			// Objects whose reference's parameter group does not support the desktop cannot be
			// checked out, checked in or have checkout undone. Each entry point repeats this check
			// before reaching Desktop.Desktop.
			if (!Reference.ParameterGroup.SupportsDesktop) {
				throw new NotSupportedException();
			}

			var items = Desktop.Desktop.CheckOut(this, delete, context);
			// An empty result from the desktop is turned into CanNotCheckOutException naming this
			// object, so CheckOut never returns an empty sequence. CheckIn and UndoCheckOut have
			// no such check and pass an empty result through as it is.
			if (!items.Any()) {
				throw new Desktop.CanNotCheckOutException(new[] { this });
			}

			return items;
		}

		/// <summary>
		/// Взятие объекта в активную версию на текущей рабочей станции
		/// </summary>
		/// <param name="delete">Взять объект на рабочий стол в режиме редактирования.</param>
		/// <param name="context">Контекст.</param>
		/// <returns>Список взятых на рабочий стол объекта и зависимых объектов, для которых параметр "Рекурсивная обработка" не отключен.</returns>
		public async ValueTask<IEnumerable<DesktopObject>> CheckOutAsync(bool delete, object context, CancellationToken token = default) {
			// Because this method is async, both NotSupportedException and CanNotCheckOutException
			// reach the caller through the returned ValueTask, on await, not at the call.
			if (!Reference.ParameterGroup.SupportsDesktop) {
				throw new NotSupportedException();
			}

			var items = await Desktop.Desktop.CheckOutAsync(this, delete, context, token).ConfigureAwait(false);
			if (!items.Any()) {
				throw new Desktop.CanNotCheckOutException(new[] { this });
			}

			return items;
		}

		/// <summary>
		/// Возвратить последние произведённые изменения этого объекта в хранилище. 
		/// Все файлы будут исправлены на последние версии, если получается. 
		/// Если какие-то объекты взяты на рабочий стол в режиме редактирования, 
		/// то возврат в хранилище данного объекта выполнить нельзя, а редактирование этого объекта 
		/// на рабочем столе никак не зависит от редактирования других объектов. 
		/// </summary>
		/// <param name="comment">Комментарий к внесённым изменениям.</param>
		/// <returns>Список объекта и зависимых объектов, для которых это возможно, для которых параметр "Рекурсивная обработка" не отключен.</returns>
		public IEnumerable<DesktopObject> CheckIn(string comment) {
			// Business process callbacks run by default, and the object is not kept checked out.
			return CheckIn(comment, true);
		}

		/// <summary>
		/// Возвратить последние произведённые изменения этого объекта в хранилище. 
		/// Все файлы будут исправлены на последние версии, если получается. 
		/// Если какие-то объекты взяты на рабочий стол в режиме редактирования, 
		/// то возврат в хранилище данного объекта выполнить нельзя, а редактирование этого объекта 
		/// на рабочем столе никак не зависит от редактирования других объектов. 
		/// </summary>
		/// <param name="comment">Комментарий к внесённым изменениям.</param>
		/// <returns>Список объекта и зависимых объектов, для которых это возможно, для которых параметр "Рекурсивная обработка" не отключен.</returns>
		public ValueTask<IEnumerable<DesktopObject>> CheckInAsync(string comment, CancellationToken token = default) {
			// Passes no context, runs callbacks and does not keep the object checked out.
			return CheckInAsync(comment, null, true, token);
		}

		/// <summary>
		/// Возвратить последние произведённые изменения этого объекта в хранилище. 
		/// Все файлы будут исправлены на последние версии, если получается. 
		/// Если какие-то объекты взяты на рабочий стол в режиме редактирования, 
		/// то возврат в хранилище данного объекта выполнить нельзя, а редактирование этого объекта 
		/// на рабочем столе никак не зависит от редактирования других объектов. 
		/// </summary>
		/// <param name="comment">Комментарий к внесённым изменениям.</param>
		/// <param name="executeCallBack">Запускать ли сценарии и обработчики событий бизнес-процессов.</param>
		/// <returns>Список объекта и зависимых объектов, для которых это возможно, для которых параметр "Рекурсивная обработка" не отключен.</returns>
		public IEnumerable<DesktopObject> CheckIn(string comment, bool executeCallBack) {
			// Passes keepCheckedOut false.
			return CheckIn(comment, executeCallBack, false);
		}

		/// <summary>
		/// Возвратить последние произведённые изменения этого объекта в хранилище. 
		/// Все файлы будут исправлены на последние версии, если получается. 
		/// Если какие-то объекты взяты на рабочий стол в режиме редактирования, 
		/// то возврат в хранилище данного объекта выполнить нельзя, а редактирование этого объекта 
		/// на рабочем столе никак не зависит от редактирования других объектов. 
		/// </summary>
		/// <param name="comment">Комментарий к внесённым изменениям.</param>
		/// <param name="executeCallBack">Запускать ли сценарии и обработчики событий бизнес-процессов.</param>
		/// <returns>Список объекта и зависимых объектов, для которых это возможно, для которых параметр "Рекурсивная обработка" не отключен.</returns>
		/// <param name="keepCheckedOut">Оставить отмеченным как взятый на рабочий стол.</param>	
		public IEnumerable<DesktopObject> CheckIn(string comment, bool executeCallBack, bool keepCheckedOut) {
			// Passes no context.
			return CheckIn(comment, null, executeCallBack, keepCheckedOut);
		}

		/// <summary>
		/// Возвратить последние произведённые изменения этого объекта в хранилище. 
		/// Все файлы будут исправлены на последние версии, если получается. 
		/// Если какие-то объекты взяты на рабочий стол в режиме редактирования, 
		/// то возврат в хранилище данного объекта выполнить нельзя, а редактирование этого объекта 
		/// на рабочем столе никак не зависит от редактирования других объектов.
		/// </summary>
		/// <param name="comment">Комментарий к внесённым изменениям.</param>
		/// <param name="executeCallBack">Запускать ли сценарии и обработчики событий бизнес-процессов.</param>
		/// <returns>Список объекта и зависимых объектов, для которых это возможно, для которых параметр "Рекурсивная обработка" не отключен.</returns>
		public ValueTask<IEnumerable<DesktopObject>> CheckInAsync(string comment, bool executeCallBack, CancellationToken token = default) {
			// Passes keepCheckedOut false.
			return CheckInAsync(comment, executeCallBack, false, token);
		}
		
		/// <summary>
		/// Возвратить последние произведённые изменения этого объекта в хранилище. 
		/// Все файлы будут исправлены на последние версии, если получается. 
		/// Если какие-то объекты взяты на рабочий стол в режиме редактирования, 
		/// то возврат в хранилище данного объекта выполнить нельзя, а редактирование этого объекта 
		/// на рабочем столе никак не зависит от редактирования других объектов.
		/// </summary>
		/// <param name="comment">Комментарий к внесённым изменениям.</param>
		/// <param name="executeCallBack">Запускать ли сценарии и обработчики событий бизнес-процессов.</param>
		/// <returns>Список объекта и зависимых объектов, для которых это возможно, для которых параметр "Рекурсивная обработка" не отключен.</returns>
		/// <param name="keepCheckedOut">Оставить отмеченным как взятый на рабочий стол.</param>	
		public ValueTask<IEnumerable<DesktopObject>> CheckInAsync(string comment, bool executeCallBack, bool keepCheckedOut, CancellationToken token = default) {
			// Passes no context.
			return CheckInAsync(comment, null, executeCallBack, keepCheckedOut, token);
		}

		/// <summary>
		/// Возвратить последние произведённые изменения этого объекта в хранилище. 
		/// Все файлы будут исправлены на последние версии, если получается. 
		/// Если какие-то объекты взяты на рабочий стол в режиме редактирования, 
		/// то возврат в хранилище данного объекта выполнить нельзя, а редактирование этого объекта 
		/// на рабочем столе никак не зависит от редактирования других объектов. 
		/// </summary>
		/// <param name="comment">Комментарий к внесённым изменениям.</param>
		/// <param name="context">Контекст.</param>
		/// <param name="executeCallBack">Запускать ли сценарии и обработчики событий бизнес-процессов.</param>
		/// <returns>Список объекта и зависимых объектов, для которых это возможно, для которых параметр "Рекурсивная обработка" не отключен.</returns>
		public IEnumerable<DesktopObject> CheckIn(string comment, object context, bool executeCallBack = true) {
			// Passes keepCheckedOut false.
			return CheckIn(comment, context, executeCallBack, false);
		}

		/// <summary>
		/// Возвратить последние произведённые изменения этого объекта в хранилище. 
		/// Все файлы будут исправлены на последние версии, если получается. 
		/// Если какие-то объекты взяты на рабочий стол в режиме редактирования, 
		/// то возврат в хранилище данного объекта выполнить нельзя, а редактирование этого объекта 
		/// на рабочем столе никак не зависит от редактирования других объектов. 
		/// </summary>
		/// <param name="comment">Комментарий к внесённым изменениям.</param>
		/// <param name="context">Контекст.</param>
		/// <param name="executeCallBack">Запускать ли сценарии и обработчики событий бизнес-процессов.</param>
		/// <returns>Список объекта и зависимых объектов, для которых это возможно, для которых параметр "Рекурсивная обработка" не отключен.</returns>	
		/// <param name="keepCheckedOut">Оставить отмеченным как взятый на рабочий стол.</param>
		public IEnumerable<DesktopObject> CheckIn(string comment, object context, bool executeCallBack = true, bool keepCheckedOut = false) {
			if (!Reference.ParameterGroup.SupportsDesktop) {
				throw new NotSupportedException();
			}

			return Desktop.Desktop.CheckIn(this, comment, executeCallBack, context, keepCheckedOut);
		}
		
		/// <summary>
		/// Возвратить последние произведённые изменения этого объекта в хранилище. 
		/// Все файлы будут исправлены на последние версии, если получается. 
		/// Если какие-то объекты взяты на рабочий стол в режиме редактирования, 
		/// то возврат в хранилище данного объекта выполнить нельзя, а редактирование этого объекта 
		/// на рабочем столе никак не зависит от редактирования других объектов. 
		/// </summary>
		/// <param name="comment">Комментарий к внесённым изменениям.</param>
		/// <param name="context">Контекст.</param>
		/// <param name="executeCallBack">Запускать ли сценарии и обработчики событий бизнес-процессов.</param>
		/// <returns>Список объекта и зависимых объектов, для которых это возможно, для которых параметр "Рекурсивная обработка" не отключен.</returns>	
		public ValueTask<IEnumerable<DesktopObject>> CheckInAsync(string comment, object context, bool executeCallBack = true, CancellationToken token = default) {
			// Passes keepCheckedOut false.
			return CheckInAsync(comment, context, executeCallBack, false, token);
		}

		/// <summary>
		/// Возвратить последние произведённые изменения этого объекта в хранилище. 
		/// Все файлы будут исправлены на последние версии, если получается. 
		/// Если какие-то объекты взяты на рабочий стол в режиме редактирования, 
		/// то возврат в хранилище данного объекта выполнить нельзя, а редактирование этого объекта 
		/// на рабочем столе никак не зависит от редактирования других объектов.
		/// </summary>
		/// <param name="comment">Комментарий к внесённым изменениям.</param>
		/// <param name="context">Контекст.</param>
		/// <param name="executeCallBack">Запускать ли сценарии и обработчики событий бизнес-процессов.</param>
		/// <returns>Список объекта и зависимых объектов, для которых это возможно, для которых параметр "Рекурсивная обработка" не отключен.</returns>	
		/// <param name="keepCheckedOut">Оставить отмеченным как взятый на рабочий стол.</param>	
		public ValueTask<IEnumerable<DesktopObject>> CheckInAsync(string comment, object context, bool executeCallBack, 
			bool keepCheckedOut, CancellationToken token = default) {
			// This method is not async, so NotSupportedException is thrown at the call itself and
			// is not stored in the returned ValueTask. Failures from Desktop.Desktop.CheckInAsync
			// travel in the task it returns.
			if (!Reference.ParameterGroup.SupportsDesktop) {
				throw new NotSupportedException();
			}

			return Desktop.Desktop.CheckInAsync(this, comment, executeCallBack, context, keepCheckedOut, token);
		}

		/// <summary>
		/// Отменить взятие объекта в активную версию на текущей рабочей станции. 
		/// Если рабочая станция является рабочей группой, то произойдет отмена 
		/// для всех членов рабочей группы. 
		/// </summary>
		/// <returns>Список сброшенных со стола объекта и зависимых объектов, для которых это возможно, для которых параметр "Рекурсивная обработка" не отключен.</returns>
		public IEnumerable<DesktopObject> UndoCheckOut() {
			// Passes no context.
			return UndoCheckOut(null);
		}

		/// <summary>
		/// Отменить взятие объекта в активную версию на текущей рабочей станции. 
		/// Если рабочая станция является рабочей группой, то произойдет отмена 
		/// для всех членов рабочей группы. 
		/// </summary>
		/// <returns>Список сброшенных со стола объекта и зависимых объектов, для которых это возможно, для которых параметр "Рекурсивная обработка" не отключен.</returns>
		public ValueTask<IEnumerable<DesktopObject>> UndoCheckOutAsync(CancellationToken token = default) {
			// Passes no context.
			return UndoCheckOutAsync(null, token);
		}

		/// <summary>
		/// Отменить взятие объекта в активную версию на текущей рабочей станции. 
		/// Если рабочая станция является рабочей группой, то произойдет отмена 
		/// для всех членов рабочей группы. 
		/// </summary>
		/// <param name="context">Контекст.</param>
		/// <returns>Список сброшенных со стола объекта и зависимых объектов, для которых это возможно, для которых параметр "Рекурсивная обработка" не отключен.</returns>
		public IEnumerable<DesktopObject> UndoCheckOut(object context) {
			if (!Reference.ParameterGroup.SupportsDesktop) {
				throw new NotSupportedException();
			}

			return Desktop.Desktop.UndoCheckOut(this, context);
		}

		/// <summary>
		/// Отменить взятие объекта в активную версию на текущей рабочей станции. 
		/// Если рабочая станция является рабочей группой, то произойдет отмена 
		/// для всех членов рабочей группы. 
		/// </summary>
		/// <param name="context">Контекст.</param>
		/// <returns>Список сброшенных со стола объекта и зависимых объектов, для которых это возможно, для которых параметр "Рекурсивная обработка" не отключен.</returns>
		public ValueTask<IEnumerable<DesktopObject>> UndoCheckOutAsync(object context, CancellationToken token = default) {
			// This method is not async either, so NotSupportedException is thrown at the call and
			// not through the returned ValueTask.
			if (!Reference.ParameterGroup.SupportsDesktop) {
				throw new NotSupportedException();
			}
			
			return Desktop.Desktop.UndoCheckOutAsync(this, context, token);
		}

		/// <summary>
		/// Returning false vetoes the checkout of this object. The base ignores operation; the
		/// method is virtual so that derived types can use it before the protected hook is reached.
		/// </summary>
		internal virtual bool RaiseCheckingOut(Desktop.DesktopOperationInfo operation, bool delete) {
			return OnCheckingOut(delete);
		}

		/// <summary>
		/// Данная функция вызывается перед взятием объекта из хранилища на рабочий стол, для редактирования или просмотра.
		/// </summary>
		/// <param name="delete">true - взятие объекта из хранилища в режиме редактирования, false - взятие объекта из хранилища в режиме просмотра.</param>
		/// <returns>Продолжить (true) или нет (false) взятие объекта из хранилища на рабочий стол в указанном режиме.</returns>
		protected virtual bool OnCheckingOut(bool delete) {
			return true;
		}

		/// <summary>
		/// Unlike RaiseCheckingOut this is not virtual, so the after-hook can only be customized
		/// through OnCheckOut.
		/// </summary>
		internal void RaiseCheckOut(bool delete) {
			OnCheckOut(delete);
		}

		/// <summary>
		/// Данная функция вызывается после взятия объекта из хранилища на рабочий стол, для редактирования или просмотра.
		/// </summary>
		/// <param name="delete">true - взятие объекта из хранилища в режиме редактирования, false - взятие объекта из хранилища в режиме просмотра.</param>
		protected virtual void OnCheckOut(bool delete) {
		}

		/// <summary>
		/// The operation's KeepCheckedOut is passed on so the hook knows whether the object stays
		/// marked as checked out.
		/// </summary>
		internal virtual bool RaiseCheckingIn(Desktop.DesktopOperationInfo operation) {
			return OnCheckingIn(operation.KeepCheckedOut);
		}

		/// <summary>
		/// Данная функция вызывается перед возвратом объекта в хранилище.
		/// </summary>
		/// <param name="keepCheckedOut">Оставить отмеченным как взятый на рабочий стол.</param>
		/// <returns>Продолжить (true) или нет (false) возврат объекта в хранилище.</returns>	
		protected virtual bool OnCheckingIn(bool keepCheckedOut) {
			return true;
		}

		/// <summary>
		/// The after-hook receives the same KeepCheckedOut value as the before-hook did.
		/// </summary>
		internal virtual void RaiseCheckIn(Desktop.DesktopOperationInfo operation) {
			OnCheckIn(operation.KeepCheckedOut);
		}

		/// <summary>
		/// Данная функция вызывается после возврата объекта в хранилище.
		/// </summary>
		/// <param name="keepCheckedOut">Оставить отмеченным как взятый на рабочий стол.</param>	
		protected virtual void OnCheckIn(bool keepCheckedOut) {
		}

		/// <summary>
		/// Returning false stops the undo of this object's checkout. The base ignores operation.
		/// </summary>
		internal virtual bool RaiseUndoingCheckOut(Desktop.DesktopOperationInfo operation) {
			return OnUndoingCheckOut();
		}

		/// <summary>
		/// Данная функция вызывается перед отменой взятия объекта в хранилище.
		/// </summary>
		/// <returns>Продолжить (true) или нет (false) отмену взятия объекта в хранилище.</returns>
		protected virtual bool OnUndoingCheckOut() {
			return true;
		}

		internal void RaiseUndoCheckOut() {
			OnUndoCheckOut();
		}

		/// <summary>
		/// Данная функция вызывается после отмены взятия объекта в хранилище.
		/// </summary>
		protected virtual void OnUndoCheckOut() {
		}

		/// <summary>
		/// Returning false stops restoring this object from the recycle bin.
		/// </summary>
		internal virtual bool RaiseRestoring(Desktop.DesktopOperationInfo operation) {
			return OnRestoring();
		}

		/// <summary>
		/// Данная функция вызывается перед восстановлением объекта из корзины.
		/// </summary>
		/// <returns>Продолжить (true) или нет (false) восстановление объекта из корзины.</returns>
		protected virtual bool OnRestoring() {
			return true;
		}

		internal void RaiseRestore() {
			OnRestore();
		}

		/// <summary>
		/// Данная функция вызывается после восстановлением объекта из корзины.
		/// </summary>
		protected virtual void OnRestore() {
		}

		/// <summary>
		/// This takes the version number instead of an operation and is not virtual. Its result
		/// decides whether that version is checked out.
		/// </summary>
		internal bool RaiseCheckingOutVersion(int version) {
			return OnCheckingOutVersion(version);
		}

		/// <summary>
		/// Данная функция вызывается перед взятием версии объекта из хранилища на рабочий стол в режиме просмотра.
		/// </summary>
		/// <param name="version">Номер версии.</param>
		/// <returns>Продолжить (true) или нет (false) взятие объекта из хранилища на рабочий стол в указанном режиме.</returns>
		protected virtual bool OnCheckingOutVersion(int version) {
			return true;
		}

		internal void RaiseCheckOutVersion(int version) {
			OnCheckOutVersion(version);
		}

		/// <summary>
		/// Данная функция вызывается после взятия версии объекта из хранилища на рабочий стол в режиме просмотра.
		/// </summary>
		/// <param name="version">Номер версии.</param>
		protected virtual void OnCheckOutVersion(int version) {
		}

		/// <summary>
		/// Returning false stops clearing this object before its removal from the recycle bin.
		/// </summary>
		internal virtual bool RaiseClearingRecycleBin(Desktop.DesktopOperationInfo operation) {
			return OnClearingRecycleBin();
		}

		/// <summary>
		/// Данная функция вызывается перед очисткой объекта перед удалением из корзины.
		/// </summary>
		/// <returns>Продолжить (true) или нет (false) очистку объекта перед удалением из корзины.</returns>
		protected virtual bool OnClearingRecycleBin() {
			return true;
		}

		internal void RaiseClearRecycleBin() {
			OnClearRecycleBin();
		}

		/// <summary>
		/// Данная функция вызывается после очистка объекта перед удалением из корзины.
		/// </summary>
		protected virtual void OnClearRecycleBin() {
		}
        
			internal virtual void OnDesktopOperationLoad(
			Dictionary<Reference, List<ReferenceObject>> loadingParents, 
			Dictionary<Reference, List<ReferenceObject>> loadingChildren,
			Desktop.DesktopOperationInfo info) {

		}

		/// <summary>
		/// Adds this object under parent to the operation and returns the new item.
		/// ignoreMultipleEntry is passed on unchanged.
		/// </summary>
		internal virtual Desktop.DesktopOperationItem OnDesktopOperation(Desktop.DesktopOperationInfo info, 
			Desktop.DesktopOperationItem parent, bool ignoreMultipleEntry = false) {
			return info.AddItem(this, parent, ignoreMultipleEntry);
		}

		#endregion

		#region Связи

		/// <summary>
		/// Ссылки объекта
		/// </summary>
		public Links.ReferenceObjectLinks Links => _links ??= new Links.ReferenceObjectLinks(this);

		/// <summary>
		/// The reference-level changing event is raised first. A MacroException with Cancel set and
		/// ShowMessage off is a silent veto and becomes false. Any other MacroException, including
		/// a cancel that is meant to show a message, is rethrown with its stack intact.
		/// CanChangeLink is consulted only when no handler vetoed.
		/// </summary>
		internal bool RaiseChangingLink(Links.LinkInfo link, ReferenceObject addObject, ReferenceObject removeObject) {
			try {
				Reference.RaiseObjectChanged(new ObjectLinkChangingEventArgs(this, link, addObject, removeObject));
			}
			catch (Model.Macros.MacroException e) {
				if (e.Cancel && !e.ShowMessage) {
					return false;
				}

				throw;
			}

			return CanChangeLink(link, addObject, removeObject);
		}

		/// <summary>
		/// Функция, проверяющая, можно ли удалить/добавить связь.
		/// </summary>
		/// <param name="link">Параметры связи.</param>
		/// <param name="addObject">Присоединяемый объект новый/редактируемый.</param>
		/// <param name="removeObject">Присоединяемый объект старый/отключаемый.</param>
		public virtual bool CanChangeLink(Links.LinkInfo link, ReferenceObject addObject, ReferenceObject removeObject) {
			return true;
		}

		/// <summary>
		/// The OnLinkChanged override runs before the reference-level event, so subclass state is
		/// already updated when event handlers see the change.
		/// </summary>
		internal void RaiseLinkChanged(Links.LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject) {
			OnLinkChanged(link, addedObject, removedObject);
			Reference.RaiseObjectChanged(new ObjectLinkChangedEventArgs(this, link, addedObject, removedObject));
		}

		/// <summary>
		/// Функция, вызывается после удаления/добавления связи.
		/// </summary>
		/// <param name="link">Параметры связи.</param>
		/// <param name="addedObject">Присоединяемый объект новый/редактируемый.</param>
		/// <param name="removedObject">Присоединяемый объект старый/отключаемый.</param>
		protected virtual void OnLinkChanged(Links.LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject) {
		}

		/// <summary>
		/// Only link groups whose LinkRequired is MasterOnly or Anywhere are collected; groups with
		/// any other setting are not checked here. The method throws one RequiredLinksException
		/// that lists every required link without a linked object, so the caller sees all of them
		/// at once rather than only the first.
		/// </summary>
		internal void ValidateRequiredLinks() {
			var mandatoryToOneLinks = Links.ToOne.LinkGroups.Where(x => x.LinkRequired == Structure.LinkRequired.MasterOnly ||
				x.LinkRequired == Structure.LinkRequired.Anywhere).Select(x => Links.ToOne.Find(x)).ToList();

			var mandatoryToOneToComplexHierarchyLinks = Links.ToOneToComplexHierarchy.LinkGroups.Where(x => x.LinkRequired == Structure.LinkRequired.MasterOnly ||
				x.LinkRequired == Structure.LinkRequired.Anywhere).Select(x => Links.ToOneToComplexHierarchy.Find(x)).ToList();

			// OfType keeps only entries that are Links.OneToManyLink, so any other kind of to-many
			// link found for a required group is left out of both the load and the emptiness
			// check.
			var mandatoryToManyLinks = Links.ToMany.LinkGroups.Where(x => x.LinkRequired == Structure.LinkRequired.MasterOnly ||
				x.LinkRequired == Structure.LinkRequired.Anywhere).Select(x => Links.ToMany.Find(x)).OfType<Links.OneToManyLink>().ToList();

			var mandatoryToManyToComplexHierarchyLinks = Links.ToManyToComplexHierarchy.LinkGroups.Where(x => x.LinkRequired == Structure.LinkRequired.MasterOnly ||
				x.LinkRequired == Structure.LinkRequired.Anywhere).Select(x => Links.ToManyToComplexHierarchy.Find(x)).ToList();

			var mandatoryReferenceLinks = Links.AnyReference.LinkGroups.Where(x => x.LinkRequired == Structure.LinkRequired.MasterOnly ||
				x.LinkRequired == Structure.LinkRequired.Anywhere).Select(x => Links.AnyReference.Find(x)).ToList();

			// With no required groups of any kind, the method returns before any loading is
			// attempted.
			if (mandatoryToOneLinks.Count == 0 && mandatoryToManyLinks.Count == 0 && mandatoryReferenceLinks.Count == 0 && 
				mandatoryToOneToComplexHierarchyLinks.Count == 0 && mandatoryToManyToComplexHierarchyLinks.Count == 0) {
				return;
			}

			// Loading is attempted only for objects with a positive Id. For an Id of zero or less,
			// the check below uses only what is already in memory.
			if (Id > 0) {
				var notLoadedLinks = new List<Links.LinkInfo>();
				// A to-one link is treated as not loaded only when neither its linked ids are
				// loaded nor its state is Loaded. Either one is enough to judge emptiness.
				notLoadedLinks.AddRange(mandatoryToOneLinks.Where(x => !x.IsLinkedObjectIdsLoaded && x.State != LoadState.Loaded));
				notLoadedLinks.AddRange(mandatoryToOneToComplexHierarchyLinks.Where(x => !x.IsLinkedObjectIdsLoaded && x.State != LoadState.Loaded));
				// For to-many, complex to-many and any-reference links, a partial load is accepted
				// when it already holds at least one object, because one object is enough to pass
				// the emptiness check below. For example, State PartLoaded with CountLoaded 3 is
				// not reloaded, while PartLoaded with CountLoaded 0 is. An uninitialized linked
				// reference always forces a load unless the linked ids are already loaded.
				notLoadedLinks.AddRange(mandatoryToManyLinks.Where(x => !x.IsLinkedObjectIdsLoaded && (!x.IsLinkedReferenceInitialized || (x.State != LoadState.Loaded && (x.State != LoadState.PartLoaded || !(x.LinkReference.Objects.CountLoaded > 0))))));
				notLoadedLinks.AddRange(mandatoryToManyToComplexHierarchyLinks.Where(x => !x.IsLinkedObjectIdsLoaded && (!x.IsLinkedReferenceInitialized || (x.State != LoadState.Loaded && (x.State != LoadState.PartLoaded || !(x.LinkReference.Objects.CountLoaded > 0))))));
				notLoadedLinks.AddRange(mandatoryReferenceLinks.Where(x => !x.IsLinkedObjectIdsLoaded && (!x.IsLinkedReferenceInitialized || (x.State != LoadState.Loaded && (x.State != LoadState.PartLoaded || !(x.Loader.CountLoaded > 0))))));
				if (notLoadedLinks.Count > 0) {
					// A ReferenceObject gets one batched load. Every missing group is marked in a
					// single LoadSettings, and one loader run covers all of them.
					var referenceObject = this as ReferenceObject;
					if (referenceObject != null) {
						var settings = new LoadSettings(Reference.ParameterGroup, false);
						foreach (var link in notLoadedLinks) {
							settings.CheckLink(link.LinkGroup);
						}

						var loader = new Internal.Loaders.ObjectsAdditionalParametersLoader(referenceObject);
						loader.Load(settings);
					} else {
						// A ComplexHierarchyLink reads each missing link separately by its group
						// Guid. Any other type gets no load and is judged on the state it already
						// has.
						switch (this) {
							case ComplexHierarchyLink linkedObject:
								notLoadedLinks.ForEach(l => linkedObject.GetStorageLinkedObjects(l.LinkGroup.Guid));
								break;
						}
					}
				}
			}

			// This must run after the load step above, or IsEmptyLinkedObjects could report empty
			// for a link whose objects have simply not been read yet.
			var linksWithoutObject = new List<Links.LinkInfo>();
			linksWithoutObject.AddRange(mandatoryToOneLinks.Where(x => x.IsEmptyLinkedObjects));
			linksWithoutObject.AddRange(mandatoryToOneToComplexHierarchyLinks.Where(x => x.IsEmptyLinkedObjects));
			linksWithoutObject.AddRange(mandatoryToManyLinks.Where(x => x.IsEmptyLinkedObjects));
			linksWithoutObject.AddRange(mandatoryToManyToComplexHierarchyLinks.Where(x => x.IsEmptyLinkedObjects));
			linksWithoutObject.AddRange(mandatoryReferenceLinks.Where(x => x.IsEmptyLinkedObjects));
			if (linksWithoutObject.Count > 0) {
				throw new RequiredLinksException(linksWithoutObject);
			}
		}

		/// <summary>
		/// Функция получения разрешенных классов для списка объектов, связанных типом связи Один-ко-многим.
		/// </summary>
		/// <param name="linkGroup">Группа параметров связи.</param>
		public Classes.ClassObjectCollection GetAllowedClassesToLink(Structure.ParameterGroup linkGroup) {
			// To-many links are tried before to-one links. A group that matches neither gives an
			// empty collection, not null and not an exception.
			var toManyLink = Links.FindToManyRelation(linkGroup);
			if (toManyLink != null) {
				return toManyLink.GetAllowedClassesToLink();
			}

			var toOneLink = Links.FindToOneLink(linkGroup);
			if (toOneLink != null) {
				return toOneLink.GetAllowedClassesToLink();
			}

			return new Classes.ClassObjectCollection(Reference.Connection, Array.Empty<Classes.ClassObject>());
		}

		/// <summary>
		/// Функция получения списка объектов, связанных виртуальной связью с запросом или связью типа Один-ко-многим или Много-ко-многим.
		/// </summary>
		/// <param name="linkGuid">Глобальный идентификатор связи.</param>
		public List<ReferenceObject> GetObjects(Guid linkGuid) {
			return GetObjects <ReferenceObject>(linkGuid);
		}
		/// <summary>
		/// Функция получения списка объектов, связанных виртуальной связью с запросом или связью типа Один-ко-многим или Много-ко-многим.
		/// </summary>
		/// <param name="linkGuid">Глобальный идентификатор связи.</param>
		public List<TReferenceObject> GetObjects<TReferenceObject>(Guid linkGuid) where TReferenceObject : ReferenceObject {
			// An unknown Guid throws ArgumentException naming the Guid here. Otherwise the null
			// relation would reach GetObjects and surface as ArgumentNullException.
			var relation = FindRelation(linkGuid) ?? throw new ArgumentException(string.Format(
				DOCs.Resources.Strings.Messages.RelationNotFoundError, linkGuid), nameof(linkGuid));
			return GetObjects<TReferenceObject>(relation, true);
		}
		/// <summary>
		/// Функция получения списка объектов, связанных виртуальной связью с запросом или связью типа Один-ко-многим или Много-ко-многим.
		/// </summary>
		/// <param name="linkGuid">Глобальный идентификатор связи.</param>
		public ValueTask<List<ReferenceObject>> GetObjectsAsync(Guid linkGuid, CancellationToken token = default) {
			return GetObjectsAsync<ReferenceObject>(linkGuid, token);
		}
		/// <summary>
		/// Функция получения списка объектов, связанных виртуальной связью с запросом или связью типа Один-ко-многим или Много-ко-многим.
		/// </summary>
		/// <param name="linkGuid">Глобальный идентификатор связи.</param>
		public ValueTask<List<TReferenceObject>> GetObjectsAsync<TReferenceObject>(Guid linkGuid, 
			CancellationToken token = default) where TReferenceObject : ReferenceObject {
			var relation = FindRelation(linkGuid) ?? throw new ArgumentException(string.Format(
				DOCs.Resources.Strings.Messages.RelationNotFoundError, linkGuid), nameof(linkGuid));
			return GetObjectsAsync<TReferenceObject>(relation, true, token);
		}

		/// <summary>
		/// Функция получения списка объектов, связанных виртуальной связью с запросом или связью типа Один-ко-многим или Много-ко-многим.
		/// </summary>
		/// <param name="relation">Группа параметров, виртуальная связь с запросом или связь типа Один-ко-многим или Много-ко-многим.</param>
		public List<ReferenceObject> GetObjects(Structure.ParameterGroup relation) {
			return GetObjects<ReferenceObject>(relation, true);
		}

		/// <summary>
		/// Функция получения списка объектов, связанных виртуальной связью с запросом или связью типа Один-ко-многим или Много-ко-многим.
		/// </summary>
		/// <param name="relation">Группа параметров, виртуальная связь с запросом или связь типа Один-ко-многим или Много-ко-многим.</param>
		public List<TReferenceObject> GetObjects<TReferenceObject>(Structure.ParameterGroup relation) where TReferenceObject : ReferenceObject {
			return GetObjects<TReferenceObject>(relation, true);
		}

		/// <summary>
		/// Функция получения списка объектов, связанных виртуальной связью с запросом или связью типа Один-ко-многим или Много-ко-многим.
		/// </summary>
		/// <param name="relation">Группа параметров, виртуальная связь с запросом или связь типа Один-ко-многим или Много-ко-многим.</param>
		public ValueTask<List<ReferenceObject>> GetObjectsAsync(Structure.ParameterGroup relation, CancellationToken token = default) {
			return GetObjectsAsync<ReferenceObject>(relation, true, token);
		}

		/// <summary>
		/// Функция получения списка объектов, связанных виртуальной связью с запросом или связью типа Один-ко-многим или Много-ко-многим.
		/// </summary>
		/// <param name="relation">Группа параметров, виртуальная связь с запросом или связь типа Один-ко-многим или Много-ко-многим.</param>
		public ValueTask<List<TReferenceObject>> GetObjectsAsync<TReferenceObject>(Structure.ParameterGroup relation, 
			CancellationToken token = default) where TReferenceObject : ReferenceObject {
			return GetObjectsAsync<TReferenceObject>(relation, true, token);
		}

		/// <summary>
		/// Попытка получить список объектов, связанных виртуальной связью с запросом или связью типа Один-ко-многим или Много-ко-многим.
		/// </summary>
		/// <param name="linkGuid">Глобальный идентификатор связи.</param>
		/// <returns>Признак, является ли указанная связь типа Один-ко-многим (Много-ко-многим).</returns>
		public bool TryGetObjects(Guid linkGuid, out List<ReferenceObject> objects) {
			return TryGetObjects<ReferenceObject>(linkGuid, out objects);
		}

		/// <summary>
		/// Попытка получить список объектов, связанных виртуальной связью с запросом или связью типа Один-ко-многим или Много-ко-многим.
		/// </summary>
		/// <param name="linkGuid">Глобальный идентификатор связи.</param>
		/// <returns>Признак, является ли указанная связь типа Один-ко-многим (Много-ко-многим).</returns>
		public bool TryGetObjects<TReferenceObject>(Guid linkGuid, out List<TReferenceObject> objects) where TReferenceObject: ReferenceObject {
			// Returns false with null objects both for an unknown Guid and for a relation that is
			// not a list kind or that this object does not have. An existing but empty link gives
			// true with an empty list.
			var link = FindRelation(linkGuid);
			if (link == null) {
				objects = null;
				return false;
			}
			objects = GetObjects<TReferenceObject>(link, false);
			return objects != null;
		}

		/// <summary>
		/// Попытка получить список объектов, связанных виртуальной связью с запросом или связью типа Один-ко-многим или Много-ко-многим.
		/// </summary>
		/// <param name="linkGuid">Глобальный идентификатор связи.</param>
		/// <returns>Признак, является ли указанная связь типа Один-ко-многим (Много-ко-многим).</returns>
		public async ValueTask<(bool result, List<ReferenceObject> objects)> TryGetObjectsAsync(Guid linkGuid, 
			CancellationToken token = default) {
			// Async methods cannot have out parameters, so the flag and the list come back as a
			// tuple with the same meaning as in TryGetObjects.
			return await TryGetObjectsAsync<ReferenceObject>(linkGuid, token).ConfigureAwait(false);
		}

		/// <summary>
		/// Попытка получить список объектов, связанных виртуальной связью с запросом или связью типа Один-ко-многим или Много-ко-многим.
		/// </summary>
		/// <param name="linkGuid">Глобальный идентификатор связи.</param>
		/// <returns>Признак, является ли указанная связь типа Один-ко-многим (Много-ко-многим).</returns>
		public async ValueTask<(bool result, List<TReferenceObject> objects)> TryGetObjectsAsync<TReferenceObject>(Guid linkGuid,
		CancellationToken token = default) where TReferenceObject : ReferenceObject {
			var link = FindRelation(linkGuid);
			if (link == null) {
				return (false, null);
			}

			var objects = await GetObjectsAsync<TReferenceObject>(link, false, token).ConfigureAwait(false);
			return (objects != null, objects);
		}

		/// <summary>
		/// throwOnError chooses between returning null and throwing ArgumentNullException or
		/// ArgumentException. This applies to a null relation, a link this object does not have,
		/// and a relation kind that holds no object list. A link that exists but is empty always
		/// yields a new empty list, never null, so null means only that the relation does not
		/// apply.
		/// </summary>
		private List<TReferenceObject> GetObjects<TReferenceObject>(Structure.ParameterGroup relation, bool throwOnError) where TReferenceObject : ReferenceObject {
			if (relation == null) {
				if (!throwOnError) {
					return null;
				}
				
				throw new ArgumentNullException(nameof(relation));
			}

			switch (relation.LinkType) {
				case Structure.LinkType.SearchQuery: {
						var linkInfo = Links.FindSearchQueryLink(relation);
						if (linkInfo == null) {
							if (!throwOnError) {
								return null;
							}

							throw new ArgumentException(string.Format(DOCs.Resources.Strings.Messages.ObjectNotContainsLinkError,
								this, relation), nameof(relation));
						}

						if (linkInfo.IsEmptyLinkedObjects) {
							return new List<TReferenceObject>();
						}

						return linkInfo.GetLinkedObjects<TReferenceObject>().ToList();
					}
				case Structure.LinkType.AnyReference: {
						var linkInfo = Links.AnyReference.Find(relation);
						if (linkInfo == null) {
							if (!throwOnError) {
								return null;
							}

							throw new ArgumentException(string.Format(DOCs.Resources.Strings.Messages.ObjectNotContainsLinkError,
								this, relation), nameof(relation));
						}

						if (linkInfo.IsEmptyLinkedObjects) {
							return new List<TReferenceObject>();
						}
						
						return linkInfo.GetLinkedObjects<TReferenceObject>().ToList();
					}
				case Structure.LinkType.OneToMany:
				case Structure.LinkType.ManyToMany: {
						var linkInfo = Links.FindToManyRelation(relation);
						if (linkInfo == null) {
							if (!throwOnError) {
								return null;
							}

							throw new ArgumentException(string.Format(DOCs.Resources.Strings.Messages.ObjectNotContainsLinkError,
								this, relation), nameof(relation));
						}

						if (linkInfo.IsEmptyLinkedObjects) {
							return new List<TReferenceObject>();
						}

						return linkInfo.GetLinkedObjects<TReferenceObject>().ToList();
					}
				default:
					// A table-style one-to-many group whose LinkType matches none of the cases
					// above is handled as ManyToMany. Any other type yields null or
					// ArgumentException, depending on throwOnError.
					if (relation.IsTableOneToMany) {
						goto case Structure.LinkType.ManyToMany;
					}

					if (!throwOnError) {
						return null;
					}
					
					throw new ArgumentException(string.Format(DOCs.Resources.Strings.Messages.RelationIsNotOneToManyError, relation),
						nameof(relation));
			}
		}

		/// <summary>
		/// This mirrors the synchronous GetObjects branch for branch. A change to one must be made
		/// to the other, or the two will return different results for the same relation.
		/// </summary>
		private async ValueTask<List<TReferenceObject>> GetObjectsAsync<TReferenceObject>(Structure.ParameterGroup relation, 
			bool throwOnError, CancellationToken token) where TReferenceObject : ReferenceObject {
			if (relation == null) {
				if (!throwOnError) {
					return null;
				}

				throw new ArgumentNullException(nameof(relation));
			}

			switch (relation.LinkType) {
				case Structure.LinkType.SearchQuery: {
					var linkInfo = Links.FindSearchQueryLink(relation);
					if (linkInfo == null) {
						if (!throwOnError) {
							return null;
						}

						throw new ArgumentException(string.Format(DOCs.Resources.Strings.Messages.ObjectNotContainsLinkError,
							this, relation), nameof(relation));
					}

					if (linkInfo.IsEmptyLinkedObjects) {
						return new List<TReferenceObject>();
					}

					return (await linkInfo.GetLinkedObjectsAsync<TReferenceObject>(token).ConfigureAwait(false)).ToList();
				}
				case Structure.LinkType.AnyReference: {
					var linkInfo = Links.AnyReference.Find(relation);
					if (linkInfo == null) {
						if (!throwOnError) {
							return null;
						}

						throw new ArgumentException(string.Format(DOCs.Resources.Strings.Messages.ObjectNotContainsLinkError,
							this, relation), nameof(relation));
					}

					if (linkInfo.IsEmptyLinkedObjects) {
						return new List<TReferenceObject>();
					}

					return (await linkInfo.GetLinkedObjectsAsync<TReferenceObject>(token).ConfigureAwait(false)).ToList();
				}
				case Structure.LinkType.OneToMany:
				case Structure.LinkType.ManyToMany: {
						var linkInfo = Links.FindToManyRelation(relation);
						if (linkInfo == null) {
							if (!throwOnError) {
								return null;
							}

							throw new ArgumentException(string.Format(DOCs.Resources.Strings.Messages.ObjectNotContainsLinkError,
								this, relation), nameof(relation));
						}

						if (linkInfo.IsEmptyLinkedObjects) {
							return new List<TReferenceObject>();
						}

						return (await linkInfo.GetLinkedObjectsAsync<TReferenceObject>(token).ConfigureAwait(false)).ToList();
					}
				default:
					// Same redirect as in the synchronous version: table one-to-many groups are
					// handled as ManyToMany.
					if (relation.IsTableOneToMany) {
						goto case Structure.LinkType.ManyToMany;
					}

					if (!throwOnError) {
						return null;
					}

					throw new ArgumentException(string.Format(DOCs.Resources.Strings.Messages.RelationIsNotOneToManyError, relation),
						nameof(relation));
			}
		}

		/// <summary>
		/// Функция получения связанного объекта.
		/// </summary>
		/// <param name="linkGroup">Глобальный идентификатор связи.</param>
		public ReferenceObject GetObject(Guid linkGroup) {
			// The link is found through the ToOne indexer by Guid, and the linked object is
			// returned as it is.
			return Links.ToOne[linkGroup].LinkedObject;
		}

		/// <summary>
		/// Функция получения связанного объекта.
		/// </summary>
		/// <param name="linkGroup">Глобальный идентификатор связи.</param>
		public TReferenceObject GetObject<TReferenceObject>(Guid linkGroup) where TReferenceObject : ReferenceObject {
			// With as, a linked object of another type comes back as null, the same as when
			// nothing is linked.
			return Links.ToOne[linkGroup].LinkedObject as TReferenceObject;
		}

		/// <summary>
		/// Функция получения связанного объекта.
		/// </summary>
		/// <param name="linkGroup">Глобальный идентификатор связи.</param>
		public ValueTask<ReferenceObject> GetObjectAsync(Guid linkGroup, CancellationToken token = default) {
			// The linked object is obtained through the link's async getter, not the LinkedObject
			// property.
			return Links.ToOne[linkGroup].GetLinkedObjectAsync(token);
		}

		/// <summary>
		/// Функция получения связанного объекта.
		/// </summary>
		/// <param name="linkGroup">Глобальный идентификатор связи.</param>
		public ValueTask<TReferenceObject> GetObjectAsync<TReferenceObject>(Guid linkGroup, CancellationToken token = default) where TReferenceObject : ReferenceObject {
			return Links.ToOne[linkGroup].GetLinkedObjectAsync<TReferenceObject>(token);
		}

		/// <summary>
		/// Функция получения связанного объекта.
		/// </summary>
		/// <param name="linkGroup">Группа параметров связи.</param>
		public ReferenceObject GetObject(Structure.ParameterGroup linkGroup) {
			// The group must be a to-one link that FindToOneLink resolves for this object.
			return Links.FindToOneLink(linkGroup).LinkedObject;
		}

		/// <summary>
		/// Функция получения связанного объекта.
		/// </summary>
		/// <param name="linkGroup">Группа параметров связи.</param>
		public TReferenceObject GetObject<TReferenceObject>(Structure.ParameterGroup linkGroup) where TReferenceObject : ReferenceObject {
			return Links.FindToOneLink(linkGroup).LinkedObject as TReferenceObject;
		}

		/// <summary>
		/// Функция получения связанного объекта.
		/// </summary>
		/// <param name="linkGroup">Группа параметров связи.</param>
		public ValueTask<ReferenceObject> GetObjectAsync(Structure.ParameterGroup linkGroup, CancellationToken token = default) {
			return Links.FindToOneLink(linkGroup).GetLinkedObjectAsync(token);
		}

		/// <summary>
		/// Функция получения связанного объекта.
		/// </summary>
		/// <param name="linkGroup">Группа параметров связи.</param>
		public ValueTask<TReferenceObject> GetObjectAsync<TReferenceObject>(Structure.ParameterGroup linkGroup, 
			CancellationToken token = default) where TReferenceObject : ReferenceObject {
			return Links.FindToOneLink(linkGroup).GetLinkedObjectAsync<TReferenceObject>(token);
		}

		/// <summary>
		/// Попытка получить связанный объект.
		/// </summary>
		/// <param name="linkGroup">Глобальный идентификатор связи.</param>
		/// <returns>Признак, является ли указанная связь типа Один-к-одному.</returns>
		public bool TryGetObject(Guid linkGroup, out ReferenceObject linkedObject) {
			return TryGetObject<ReferenceObject>(linkGroup, out linkedObject);
		}

		/// <summary>
		/// Попытка получить связанный объект.
		/// </summary>
		/// <param name="linkGroup">Глобальный идентификатор связи.</param>
		/// <returns>Признак, является ли указанная связь типа Один-к-одному.</returns>
		public bool TryGetObject<TReferenceObject>(Guid linkGroup, out TReferenceObject linkedObject) where TReferenceObject : ReferenceObject {
			// The result says only that a to-one link exists for the Guid. It is true even when
			// the linked object is null or, through as, is not a TReferenceObject.
			var link = Links.ToOne.Find(linkGroup);
			if (link == null) {
				linkedObject = default;
				return false;
			}

			linkedObject = link.LinkedObject as TReferenceObject;
			return true;
		}

		/// <summary>
		/// Попытка получить связанный объект.
		/// </summary>
		/// <param name="linkGroup">Глобальный идентификатор связи.</param>
		/// <returns>Признак, является ли указанная связь типа Один-к-одному.</returns>
		public async ValueTask<(bool result, ReferenceObject linkedObject)> TryGetObjectAsync(Guid linkGroup, 
			CancellationToken token = default) {
			return await TryGetObjectAsync<ReferenceObject>(linkGroup, token).ConfigureAwait(false);
		}

		/// <summary>
		/// Попытка получить связанный объект.
		/// </summary>
		/// <param name="linkGroup">Глобальный идентификатор связи.</param>
		/// <returns>Признак, является ли указанная связь типа Один-к-одному.</returns>
		public async ValueTask<(bool result, TReferenceObject linkedObject)> TryGetObjectAsync<TReferenceObject>(Guid linkGroup,
			CancellationToken token = default) where TReferenceObject : ReferenceObject {
			// Same rule as TryGetObject: true means the link exists, and the linked object in the
			// tuple may still be null.
			var link = Links.ToOne.Find(linkGroup);
			if (link == null) {
				return (false, default);
			}

			var linkedObject = await link.GetLinkedObjectAsync<TReferenceObject>(token).ConfigureAwait(false);
			return (true, linkedObject);
		}

		/// <summary>
		/// Функция получения связанного комплексного объекта.
		/// </summary>
		/// <param name="linkGroup">Глобальный идентификатор связи.</param>
		public ComplexHierarchyLink GetLinkedComplexLink(Guid linkGroup) {
			// The link is found through the ToOneToComplexHierarchy indexer by Guid.
			return Links.ToOneToComplexHierarchy[linkGroup].LinkedComplexLink;
		}

		/// <summary>
		/// Функция получения связанного комплексного объекта.
		/// </summary>
		/// <param name="linkGroup">Группа параметров связи.</param>
		public ComplexHierarchyLink GetLinkedComplexLink(Structure.ParameterGroup linkGroup) {
			return Links.FindToOneToComplexHierarchyLink(linkGroup).LinkedComplexLink;
		}

		/// <summary>
		/// Попытка получить связанный комплексный объект.
		/// </summary>
		/// <param name="linkGroup">Глобальный идентификатор связи.</param>
		/// <returns>Признак, является ли указанная связь типа Один-к-одному.</returns>
		public bool TryLinkedComplexLink(Guid linkGroup, out ComplexHierarchyLink link) {
			// True means the to-one complex link exists, while the linked complex link itself may
			// be null.
			var toLink = Links.ToOneToComplexHierarchy.Find(linkGroup);
			if (toLink == null) {
				link = null;
				return false;
			}

			link = toLink.LinkedComplexLink;
			return true;
		}

		/// <summary>
		/// Попытка получить связанный комплексный объект.
		/// </summary>
		/// <param name="linkGroup">Группа параметров связи.</param>
		/// <returns>Признак, является ли указанная связь типа Один-к-одному.</returns>
		public bool TryLinkedComplexLink(Structure.ParameterGroup linkGroup, out ComplexHierarchyLink link) {
			// Same rule as the Guid overload: true only proves the link exists.
			var toLink = Links.ToOneToComplexHierarchy.Find(linkGroup);
			if (toLink == null) {
				link = null;
				return false;
			}

			link = toLink.LinkedComplexLink;
			return true;
		}

		/// <summary>
		/// Функция создания объекта связанного список объектов с неперечисляемым классом.
		/// </summary>
		/// <param name="objectList">Глобальный идентификатор связи Один-ко-многим.</param>
		public ReferenceObject CreateListObject(Guid objectList) {
			// The group is looked up among to-many link groups only, and it must be a table
			// one-to-many list.
			var relation = Links.ToMany.LinkGroups.Find(objectList) ?? throw new ArgumentException(string.Format(
				DOCs.Resources.Strings.Messages.ObjectListNotFoundError, objectList), nameof(objectList));

			if (!relation.IsTableOneToMany) {
				throw new ArgumentException(string.Format(DOCs.Resources.Strings.Messages.RelationIsNotObjectListError, relation),
					nameof(objectList));
			}

			// The class is the first non-abstract class in the order GetNotAbstractClasses returns
			// it. A list with only abstract classes throws InvalidOperationException.
			var listObjectClass = relation.Classes.GetNotAbstractClasses().FirstOrDefault() ?? throw new InvalidOperationException(
				DOCs.Resources.Strings.Messages.BaseClassNotFoundError);

			return CreateListObject(relation, listObjectClass);
		}

		/// <summary>
		/// Функция создания объекта связанного список объектов с перечисляемым классом.
		/// </summary>
		/// <param name="objectList">Глобальный идентификатор связи Один-ко-многим.</param>
		/// <param name="listObjectClass">Глобальный идентификатор класса связанного объекта.</param>
		public ReferenceObject CreateListObject(Guid objectList, Guid listObjectClass) {
			// The same list lookup rules apply as in the single-argument overload.
			var relation = Links.ToMany.LinkGroups.Find(objectList) ?? throw new ArgumentException(string.Format(
				DOCs.Resources.Strings.Messages.ObjectListNotFoundError, objectList), nameof(objectList));

			if (!relation.IsTableOneToMany) {
				throw new ArgumentException(string.Format(DOCs.Resources.Strings.Messages.RelationIsNotObjectListError, relation),
					nameof(objectList));
			}

			// The class Guid must belong to this list's own classes. A class that is not among
			// them throws ArgumentException.
			var @class = relation.Classes.Find(listObjectClass) ?? throw new ArgumentException(string.Format(
				DOCs.Resources.Strings.Messages.ClassObjectNotFoundError, listObjectClass), nameof(listObjectClass));

			return CreateListObject(relation, @class);
		}

		/// <summary>
		/// Функция создания объекта связанного список объектов.
		/// </summary>
		/// <param name="objectList">Группа параметров связи Один-ко-многим.</param>
		/// <param name="listObjectClass">Класс связанного объекта.</param>
		public ReferenceObject CreateListObject(Structure.ParameterGroup objectList, Classes.ClassObject listObjectClass) {
			// These checks repeat those of the Guid overloads because this overload is public and
			// can be called directly.
			if (objectList == null) {
				throw new ArgumentNullException(nameof(objectList));
			}

			if (listObjectClass == null) {
				throw new ArgumentNullException(nameof(listObjectClass));
			}

			if (!objectList.IsTableOneToMany) {
				throw new ArgumentException(string.Format(DOCs.Resources.Strings.Messages.RelationIsNotObjectListError, objectList), 
					nameof(objectList));
			}

			// The new object is created in the list's linked reference with the given class.
			return Links.ToMany[objectList].LinkReference.CreateReferenceObject(listObjectClass);
		}

		/// <summary>
		/// Функция удаления связанных объектов, связанных связью типа Один-ко-многим "Список объектов".
		/// </summary>
		/// <param name="objectList">Глобальный идентификатор связи Один-ко-многим.</param>
		public void ClearObjectList(Guid objectList) {
			// The group is looked up among to-many link groups only, and an unknown Guid throws
			// ArgumentException.
			var relation = Links.ToMany.LinkGroups.Find(objectList) ?? throw new ArgumentException(string.Format(
				DOCs.Resources.Strings.Messages.ObjectListNotFoundError, objectList), nameof(objectList));

			if (!relation.IsTableOneToMany) {
				throw new ArgumentException(string.Format(DOCs.Resources.Strings.Messages.RelationIsNotObjectListError, relation),
					nameof(objectList));
			}
			
			ClearObjectList(relation);
		}

		/// <summary>
		/// Функция удаления связанных объектов, связанных связью типа Один-ко-многим "Список объектов".
		/// </summary>
		/// <param name="objectList">Группа параметров связи Один-ко-многим.</param>
		public void ClearObjectList(Structure.ParameterGroup objectList) {
			if (objectList == null) {
				throw new ArgumentNullException(nameof(objectList));
			}
			
			// The group must be a table one-to-many so that the cast to OneToManyTable below
			// holds. Entries are cleared through DeleteAll, not through the RemoveAll that
			// ClearLinks uses.
			if (!objectList.IsTableOneToMany) {
				throw new ArgumentException(string.Format(DOCs.Resources.Strings.Messages.RelationIsNotObjectListError, objectList), 
					nameof(objectList));
			}
			
			((Links.OneToManyTable)Links.ToMany[objectList]).DeleteAll();
		}

		/// <summary>
		/// Функция установки связи типа Один-к-одному.
		/// </summary>
		/// <param name="linkGroup">Глобальный идентификатор связи.</param>
		/// <param name="newLinkedObject">Присоединяемый объект.</param>
		/// <exception cref="ArgumentException"></exception>
		public void SetLinkedObject(Guid linkGroup, ReferenceObject newLinkedObject) {
			// The link is found through the ToOne indexer by Guid.
			Links.ToOne[linkGroup].SetLinkedObject(newLinkedObject);
		}

		/// <summary>
		/// Функция установки связи типа Один-к-одному.
		/// </summary>
		/// <param name="linkGroup">Глобальный идентификатор связи.</param>
		/// <param name="newLinkedObject">Присоединяемый объект.</param>
		/// <exception cref="ArgumentException"></exception>
		public void SetLinkedObject(Structure.ParameterGroup linkGroup, ReferenceObject newLinkedObject) {
			// The group must be a to-one link that FindToOneLink resolves for this object.
			Links.FindToOneLink(linkGroup).SetLinkedObject(newLinkedObject);
		}

		/// <summary>
		/// Функция добавления связи типа Много-ко-многим.
		/// </summary>
		/// <param name="linkGuid">Глобальный идентификатор связи.</param>
		/// <param name="newLinkedObject">Присоединяемый объект.</param>
		/// <exception cref="ArgumentException"></exception>
		/// <returns>Созданный/добавленный объект.</returns>
		public ReferenceObject AddLinkedObject(Guid linkGuid, ReferenceObject newLinkedObject) {
			// An unknown Guid throws ArgumentException naming the Guid, before the group-based
			// overload runs.
			var relation = FindRelation(linkGuid) ?? throw new ArgumentException(string.Format(
				DOCs.Resources.Strings.Messages.RelationNotFoundError, linkGuid), nameof(linkGuid));

			return AddLinkedObject(relation, newLinkedObject);
		}

		/// <summary>
		/// Функция добавления связи с новым объектом.
		/// </summary>
		/// <param name="linkGroup">Группа параметров связи.</param>
		/// <param name="newLinkedObject">Присоединяемый объект.</param>
		/// <exception cref="ArgumentException"></exception>
		/// <returns>Созданный/добавленный объект.</returns>
		public ReferenceObject AddLinkedObject(Structure.ParameterGroup linkGroup, ReferenceObject newLinkedObject) {
			// Both arguments are required. A null object is rejected here, whereas
			// RemoveLinkedObject only returns false for one.
			if (linkGroup == null) {
				throw new ArgumentNullException(nameof(linkGroup));
			}

			if (newLinkedObject == null) {
				throw new ArgumentNullException(nameof(newLinkedObject));
			}

			// Only OneToMany, ManyToMany and AnyReference groups accept added objects. A to-one
			// group throws ArgumentException and goes through SetLinkedObject instead. Unlike
			// GetObjects, a table group with another LinkType is not routed to the to-many branch
			// here.
			switch (linkGroup.LinkType) {
				case Structure.LinkType.OneToMany:
				case Structure.LinkType.ManyToMany:
					// The to-many entry must be a Links.OneToManyLink. The explicit cast throws
					// InvalidCastException for any other kind.
					return ((Links.OneToManyLink)Links.FindToManyRelation(linkGroup)).AddLinkedObject(newLinkedObject);
				case Structure.LinkType.AnyReference:
					return Links.AnyReference[linkGroup].AddLinkedObject(newLinkedObject);
				default:
					throw new ArgumentException(string.Format(
						DOCs.Resources.Strings.Messages.RelationIsNotLinkToManyOrAnyReference, linkGroup), 
						nameof(linkGroup));
			}
		}

		/// <summary>
		/// Функция установки связи типа Один-к-одному к комплексному объекту.
		/// </summary>
		/// <param name="linkGroup">Глобальный идентификатор связи.</param>
		/// <param name="link">Присоединяемый объект.</param>
		/// <exception cref="ArgumentException"></exception>
		public void SetLinkedComplexLink(Guid linkGroup, ComplexHierarchyLink link) {
			Links.ToOneToComplexHierarchy[linkGroup].SetLinkedComplexLink(link);
		}

		/// <summary>
		/// Функция установки связи типа Один-к-одному к комплексному объекту.
		/// </summary>
		/// <param name="linkGroup">Глобальный идентификатор связи.</param>
		/// <param name="link">Присоединяемый объект.</param>
		/// <exception cref="ArgumentException"></exception>
		public void SetLinkedComplexLink(Structure.ParameterGroup linkGroup, ComplexHierarchyLink link) {
			Links.FindToOneToComplexHierarchyLink(linkGroup).SetLinkedComplexLink(link);
		}

		/// <summary>
		/// Функция добавления связи типа Много-ко-многим к комплексному объекту.
		/// </summary>
		/// <param name="linkGroup">Глобальный идентификатор связи.</param>
		/// <param name="link">Присоединяемый объект.</param>
		/// <exception cref="ArgumentException"></exception>
		public void AddLinkedComplexLink(Guid linkGroup, ComplexHierarchyLink link) {
			// The link is found through the ToManyToComplexHierarchy indexer by Guid.
			Links.ToManyToComplexHierarchy[linkGroup].AddLinkedComplexLink(link);
		}

		/// <summary>
		/// Функция добавления связи типа Много-ко-многим к комплексному объекту.
		/// </summary>
		/// <param name="linkGroup">Группа параметров связи.</param>
		/// <param name="link">Присоединяемый объект.</param>
		/// <exception cref="ArgumentException"></exception>
		public void AddLinkedComplexLink(Structure.ParameterGroup linkGroup, ComplexHierarchyLink link) {
			Links.FindToManyToComplexHierarchyLink(linkGroup).AddLinkedComplexLink(link);
		}

		/// <summary>
		/// Функция удаления связи типа Один-ко-многим или Много-ко-многим.
		/// </summary>
		/// <param name="linkGuid">Глобальный идентификатор связи.</param>
		/// <param name="linkedObject">Присоединяемый объект.</param>
		/// <exception cref="ArgumentException"></exception>
		public bool RemoveLinkedObject(Guid linkGuid, ReferenceObject linkedObject) {
			var relation = FindRelation(linkGuid) ?? throw new ArgumentException(string.Format(
				DOCs.Resources.Strings.Messages.RelationNotFoundError, linkGuid), nameof(linkGuid));

			return RemoveLinkedObject(relation, linkedObject);
		}

		/// <summary>
		/// Функция удаления связи типа Один-ко-многим или Много-ко-многим.
		/// </summary>
		/// <param name="linkGroup">Группа параметров связи.</param>
		/// <param name="linkedObject">Присоединяемый объект.</param>
		/// <exception cref="ArgumentException"></exception>
		public bool RemoveLinkedObject(Structure.ParameterGroup linkGroup, ReferenceObject linkedObject) {
			// A null object returns false before the group is examined, so an unsupported or null
			// group goes unreported in that case.
			if (linkedObject == null) {
				return false;
			}

			// The same three link kinds as AddLinkedObject are accepted, and the same cast rule
			// applies to the to-many entry.
			switch (linkGroup.LinkType) {
				case Structure.LinkType.OneToMany:
				case Structure.LinkType.ManyToMany:
					return ((Links.OneToManyLink)Links.FindToManyRelation(linkGroup)).RemoveLinkedObject(linkedObject);
				case Structure.LinkType.AnyReference:
					return Links.AnyReference[linkGroup].RemoveLinkedObject(linkedObject);
				default:
					throw new ArgumentException(string.Format(
						DOCs.Resources.Strings.Messages.RelationIsNotLinkToManyOrAnyReference, linkGroup), 
						nameof(linkGroup));
			}
		}

		/// <summary>
		/// Функция удаления связи типа Много-ко-многим к комплексному объекту.
		/// </summary>
		/// <param name="linkGuid">Глобальный идентификатор связи.</param>
		/// <param name="link">Присоединяемый объект.</param>
		/// <exception cref="ArgumentException"></exception>
		public bool RemoveLinkedComplexLink(Guid linkGuid, ComplexHierarchyLink link) {
			// A null link returns false before the Guid is looked up, so an unknown Guid is not
			// reported in that case.
			if (link == null) {
				return false;
			}

			return (Links.ToManyToComplexHierarchy[linkGuid] ?? throw new ArgumentException(string.Format(
				DOCs.Resources.Strings.Messages.RelationNotFoundError, linkGuid), 
				nameof(linkGuid))).RemoveLinkedComplexLink(link);
		}

		/// <summary>
		/// Функция удаления связи типа Много-ко-многим к комплексному объекту.
		/// </summary>
		/// <param name="linkGroup">Группа параметров связи.</param>
		/// <param name="link">Присоединяемый объект.</param>
		/// <exception cref="ArgumentException"></exception>
		public bool RemoveLinkedComplexLink(Structure.ParameterGroup linkGroup, ComplexHierarchyLink link) {
			// A null link returns false before the group is looked up.
			if (link == null) {
				return false;
			}

			return (Links.FindToManyToComplexHierarchyLink(linkGroup) ?? throw new ArgumentException(string.Format(
				DOCs.Resources.Strings.Messages.RelationNotFoundError, linkGroup), 
				nameof(linkGroup))).RemoveLinkedComplexLink(link);
		}

		/// <summary>
		/// Функция удаления связи типа Один-ко-многим или Много-ко-многим всех объектов.
		/// </summary>
		/// <param name="linkGuid">Глобальный идентификатор связи.</param>
		/// <exception cref="ArgumentException"></exception>
		public void ClearLinks(Guid linkGuid) {
			// An unknown Guid throws ArgumentException naming the Guid instead of passing null to
			// the overload below.
			var relation = FindRelation(linkGuid) ?? throw new ArgumentException(string.Format(
				DOCs.Resources.Strings.Messages.RelationNotFoundError, linkGuid), nameof(linkGuid));

			ClearLinks(relation);
		}

		/// <summary>
		/// Функция удаления связи типа Один-ко-многим или Много-ко-многим всех объектов.
		/// </summary>
		/// <param name="linkGroup">Группа параметров связи.</param>
		/// <exception cref="ArgumentException"></exception>
		public void ClearLinks(Structure.ParameterGroup linkGroup) {
			if (linkGroup == null) {
				throw new ArgumentNullException(nameof(linkGroup));
			}

			// The same kinds as AddLinkedObject apply. A to-one group cannot be cleared here and
			// throws ArgumentException.
			switch (linkGroup.LinkType) {
				case Structure.LinkType.OneToMany:
				case Structure.LinkType.ManyToMany:
					((Links.OneToManyLink)Links.FindToManyRelation(linkGroup)).RemoveAll();
					break;
				case Structure.LinkType.AnyReference:
					Links.AnyReference[linkGroup].RemoveAll();
					break;
				default:
					throw new ArgumentException(string.Format(
						DOCs.Resources.Strings.Messages.RelationIsNotLinkToManyOrAnyReference, linkGroup), 
						nameof(linkGroup));
			}
		}

		/// <summary>
		/// Функция удаления всех связей объекта.
		/// </summary>
		public virtual void ClearLinks() {
			// While Changing is true the call does nothing, so link edits made during the current
			// edit, which IsModified reports, are kept.
			if (Changing) {
				return;
			}

			// Setting the field to null after clearing makes the next Links access build a fresh
			// collection.
			_links?.Clear();
			_links = null;
		}
		
		/// <summary>
		/// Unlike ClearLinks, this ignores Changing and keeps the existing collection instance,
		/// only clearing it.
		/// </summary>
		internal virtual void ResetLinks() {
			_links?.Clear();
		}
		#endregion

		#region Методы IsModified, IsChanged

		/// <summary>
		/// Содержит ли объект несохраненные изменения.
		/// </summary>
		public virtual bool IsModified => ParameterValues.IsModified || (_links?.IsModified ?? false);

		/// <summary>
		/// Содержит ли объект несохраненные изменения.
		/// </summary>
		public virtual bool IsChanged => IsModified || IsDeleted || IsAdded;

		#endregion
		
		
		#region Равенство
		/// <summary>
		/// Служит по умолчанию хэш-функцией.
		/// </summary>
		public override int GetHashCode() {
			// Both equality overrides defer to the base class, so equality and hashing follow
			// ParameterContainer. They must change together so that equal objects keep equal
			// hashes.
			return base.GetHashCode();
		}
		
		/// <summary>
		/// Определяет, равен ли заданный объект текущему объекту.
		/// </summary>
		/// <param name="obj">Объект, который необходимо сравнить с текущим объектом.</param>
		public override bool Equals(object obj) {
			return base.Equals(obj);
		}
        
		/// <summary>
		/// Определяет, равен ли первый объект второму объекту.
		/// </summary>
		/// <param name="obj1">Первый сравниваемый тип объектов.</param>
		/// <param name="obj2">Второй сравниваемый тип объектов.</param>
		public static bool operator ==(DesktopObject obj1, DesktopObject obj2) {
			// Static object.Equals treats two nulls or the same reference as equal and a single
			// null as unequal. Otherwise the virtual Equals of obj1 decides. Comparing with null
			// therefore never calls an override.
			return Equals(obj1, obj2);
		}

		/// <summary>
		/// Определяет, равен ли первый объект второму объекту.
		/// </summary>
		/// <param name="obj1">Первый сравниваемый тип объектов.</param>
		/// <param name="obj2">Второй сравниваемый тип объектов.</param>
		public static bool operator !=(DesktopObject obj1, DesktopObject obj2) {
			// This is defined as the negation of ==, so the two operators cannot disagree.
			return !(obj1 == obj2);
		}
		#endregion
	}
}
