using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Events
{
	/// <summary>
	/// Класс, содержащий информацию о событии группы.
	/// </summary>
	public class ParameterGroupEvent
		: IComparable<ParameterGroupEvent>
	{
		/// <summary>
		/// Параметры еще не созданного объекта.
		/// </summary>
		public static readonly ParameterGroupEvent ReferenceObjectCreating =
			new ParameterGroupEvent(-1, SelroLia.DOCs.Resources.Strings.Texts.ObjectCreatingEventName,
				new Guid("8121C9D3-8A9F-4D50-BB65-0A0B5963761D"));

		/// <summary>
		/// Параметры объекта сохранены, ссылка на файловый архив захвачена, объект НЕ сохранен.
		/// </summary>
		public static readonly ParameterGroupEvent ReferenceObjectSaving =
			new ParameterGroupEvent(-2, SelroLia.DOCs.Resources.Strings.Texts.ObjectSavingEventName,
				new Guid("5A59F9AA-6E67-4BE4-8CCF-A2A9775B3610"));

		/// <summary>
		/// Объект будет удален, отмена отменяет удаление.
		/// </summary>
		public static readonly ParameterGroupEvent ReferenceObjectDeleting =
			new ParameterGroupEvent(-3, SelroLia.DOCs.Resources.Strings.Texts.ObjectDeletingEventName,
				new Guid("3FA4F26C-C6ED-4BE9-AD31-FE56253C5618"));

		/// <summary>
		/// Параметры объекта изменены, но объект НЕ сохранен.
		/// </summary>
		public static readonly ParameterGroupEvent ReferenceObjectParameterChanged =
			new ParameterGroupEvent(-4, SelroLia.DOCs.Resources.Strings.Texts.EndChangeParameterEventName,
				new Guid("1225D8C3-6B30-4C37-A882-4343C43F1867"));

		/// <summary>
		/// Связи объекта изменены, но объект НЕ сохранен.
		/// </summary>
		public static readonly ParameterGroupEvent ReferenceObjectLinkChanged =
			new ParameterGroupEvent(-5, SelroLia.DOCs.Resources.Strings.Texts.EndChangeLinkEventName,
				new Guid("07612EAB-2BDE-46DB-A7C3-8B4969DC6D00"));

		/// <summary>
		/// Начало открытия объекта для редактирования его параметров.
		/// </summary>
		public static readonly UIEvent ReferenceUIObjectBeginEdit =
			new UIEvent(-6, SelroLia.DOCs.Resources.Strings.Texts.ObjectStartEditProperties,
				new Guid("8A1147C8-D8BD-4D77-B6D1-FC5073357F32"));

		/// <summary>
		/// Закрытие диалога с параметрами объекта.
		/// </summary>
		public static readonly UIEvent ReferenceUIObjectEndEdit =
			new UIEvent(-7, SelroLia.DOCs.Resources.Strings.Texts.ObjectEndEditProperties,
				new Guid("D9BA997A-EA4B-4583-8CA9-7D2F21DF5A3F"));

		/// <summary>
		/// Событие сохранения объекта после смены этапа. Параметры объекта уже применены.
		/// </summary>
		public static readonly ParameterGroupEvent ReferenceObjectStageChanged =
			new ParameterGroupEvent(-8, SelroLia.DOCs.Resources.Strings.Texts.ReferenceObjectStageChangedEventName,
				new Guid("25F02387-E0FF-41FC-8CBC-13D692525862"));

		/// <summary>
		/// Изменение признака группы подписантов в объекте.
		/// </summary>
		public static readonly ParameterGroupEvent ReferenceObjectSignatureChanged =
			new ParameterGroupEvent(-9, SelroLia.DOCs.Resources.Strings.Texts.ObjectChangeSignature,
				new Guid("4ACD4451-7F80-42E7-9223-5C0B69023A65"));

		/// <summary>
		/// Создание связи объекта с родителем. Объект найден, его параметры получены, родитель захвачен.
		/// </summary>
		public static readonly ParameterGroupEvent HierarchyLinkCreating =
			new ParameterGroupEvent(-10, SelroLia.DOCs.Resources.Strings.Texts.ObjectCreateLink,
				new Guid("92CB923C-F4B0-4AF5-B7C9-77D82C2BC62D"));

		/// <summary>
		/// Сохранение связи объекта с родителем. Параметры объекта сохранены, ссылка на файловый архив дочернего объекта захвачена, родитель захвачен, связь еще не сохранена.
		/// </summary>
		public static readonly ParameterGroupEvent HierarchyLinkSaving =
			new ParameterGroupEvent(-11, SelroLia.DOCs.Resources.Strings.Texts.ObjectSaveLink,
				new Guid("60A1D4CA-72B2-497E-BDD2-9F93248550A5"));

		/// <summary>
		/// Удаление связи объекта с родителем. Объект найден, его параметры получены, родитель захвачен.
		/// </summary>
		public static readonly ParameterGroupEvent HierarchyLinkDeleting =
			new ParameterGroupEvent(-12, SelroLia.DOCs.Resources.Strings.Texts.ObjectDeleteLink,
				new Guid("51937BF4-174E-4807-A884-2E4206DB695D"));

		/// <summary>
		/// Применение объекта с захватом. Как изменение, только свой. В событии можно сделать $promptCheckOut.
		/// В этом случае сначала будет вызван диалог свойств, где при нажатии Ok будет запущено данное событие.
		/// В нем $promptCheckOut уже установлен и применен, не надо открывать забор повторно.
		/// Если в обработчике было Cancel(), то при нажатии Ok в диалоге свойств это событие запущено не будет,
		/// будет выдано сообщение и после закрытия диалога с отменой.
		/// </summary>
		public static readonly ParameterGroupEvent ReferenceObjectCheckingIn =
			new ParameterGroupEvent(-13, SelroLia.DOCs.Resources.Strings.Texts.ObjectApplyChanges,
				new Guid("566B2A9B-E671-45DE-A20A-B9EDF64E470F"));

		/// <summary>
		/// Перед отменой захвата объекта на изменение.
		/// </summary>
		public static readonly ParameterGroupEvent ReferenceObjectUndoCheckOut =
			new ParameterGroupEvent(-14, SelroLia.DOCs.Resources.Strings.Texts.ObjectCancelChanges,
				new Guid("62848D42-CA0C-4EE4-BBD7-FAAA916559B3"));

		/// <summary>
		/// Перед открытием объекта для изменения. Аналог ReferenceUIObjectBeginEdit, но вызывается из командной строки и API.
		/// </summary>
		public static readonly ParameterGroupEvent ReferenceObjectCheckingOut =
			new ParameterGroupEvent(-15, SelroLia.DOCs.Resources.Strings.Texts.ObjectCheckOutForEdit,
				new Guid("5AAA2144-8E75-4031-9069-FCFA589E713A"));

		/// <summary>
		/// Инициализация списка комманд для группы.
		/// </summary>
		public static readonly UIEvent CreateCommandCollection =
			new UIEvent(-16, SelroLia.DOCs.Resources.Strings.Texts.CreateCommandCollectionEventName,
				new Guid("622224AA-C9AD-4546-B875-DB6262FE8904"));

		/// <summary>
		/// Создание версии объекта. Срабатывает для базового и существующего объекта.
		/// </summary>
		public static readonly ParameterGroupEvent NomenclatureCreateVersion =
			new ParameterGroupEvent(-17, SelroLia.DOCs.Resources.Strings.Texts.NomenclatureCreateVersionEventName,
				new Guid("749BD2CA-6B43-45CC-A82B-74962F364C10"));

		/// <summary>
		/// Создание варианта объекта. Срабатывает для базового и существующего объекта.
		/// </summary>
		public static readonly ParameterGroupEvent NomenclatureCreateVariant =
			new ParameterGroupEvent(-18, SelroLia.DOCs.Resources.Strings.Texts.NomenclatureCreateVariantEventName,
				new Guid("5C15ED61-5FDB-4042-BAC2-8AA395F260D8"));

		/// <summary>
		/// Обновление объекта на основе указанного. Срабатывает для версии или варианта.
		/// </summary>
		public static readonly ParameterGroupEvent NomenclatureUpdateByVariant =
			new ParameterGroupEvent(-19, SelroLia.DOCs.Resources.Strings.Texts.NomenclatureUpdateByVariantEventName,
				new Guid("E63CAC3F-B722-4940-9CAC-CD6577BF22C3"));

		/// <summary>
		/// Событие, которое возникает при смене порядка объекта
		/// </summary>
		public static readonly ParameterGroupEvent ReferenceObjectOrderChanged =
			new ParameterGroupEvent(-20, SelroLia.DOCs.Resources.Strings.Texts.ReferenceObjectOrderChangedEventName,
				new Guid("557B7658-86BE-4680-98E3-B4CF7AE6D457"));

		/// <summary>
		/// Объект со всеми параметрами и признаками сохранен.
		/// </summary>
		public static readonly ParameterGroupEvent ReferenceObjectSaved =
			new ParameterGroupEvent(-21, SelroLia.DOCs.Resources.Strings.Texts.ReferenceObjectSavedEventName,
				new Guid("3697889A-088D-4BE1-A255-EC477B12CFC6"));

		/// <summary>
		/// Изменение этапа объекта. В событии стоят новый и старый. Отмена блокирует смену этапа.
		/// </summary>
		public static readonly ParameterGroupEvent ReferenceObjectStageChanging =
			new ParameterGroupEvent(-22, SelroLia.DOCs.Resources.Strings.Texts.ObjectChangeStage,
				new Guid("33944FF8-1A2C-4995-8C43-EE1D451ADBC3"));

		/// <summary>
		/// Событие изготовления значения параметра технологического параметра
		/// </summary>
		public static readonly UIEvent TechnologyGenerateParameterValue =
			new UIEvent(-23, SelroLia.DOCs.Resources.Strings.Texts.TechnologyGenerateParameterValueEventName,
				new Guid("60D46955-D043-4E06-9BAC-5332676D67AC"));

		/// <summary>
		/// Событие, которое возникает при установке прав доступа для роли
		/// </summary>
		public static readonly ParameterGroupEvent AccessChanged =
			new ParameterGroupEvent(-24, SelroLia.DOCs.Resources.Strings.Texts.AccessChangedEventName,
				new Guid("7985EDB0-C9D0-435B-B79B-BAA6B5561198"));

		/// <summary>
		/// Восстановление объекта из корзины, не могут быть удалены файлы, созданные позднее (новая версия файла) его.
		/// </summary>
		public static readonly ParameterGroupEvent RestoreObjectChanged =
			new ParameterGroupEvent(-25, SelroLia.DOCs.Resources.Strings.Texts.RestoreObjectEventName,
				new Guid("29A54F68-B40E-4944-8173-09FA8061175B"));

		/// <summary>
		/// Событие, которое возникает перед тем, как будет изменена связь объекта с родительским объектом, для которого включен учёт этапов
		/// </summary>
		public static readonly ParameterGroupEvent ReferenceObjectLinkChanging =
			new ParameterGroupEvent(-26, SelroLia.DOCs.Resources.Strings.Texts.ChangeLinkEventName,
				new Guid("7F9A8E58-E21A-4170-8F3A-63E40B4FE7AD"));

		/// <summary>
		/// Событие, которое возникает перед тем, как будет изменён параметр объекта справочника, для которого включен учёт этапов
		/// </summary>
		public static readonly ParameterGroupEvent ReferenceObjectParameterChanging =
			new ParameterGroupEvent(-27, SelroLia.DOCs.Resources.Strings.Texts.ObjectParameterChangedEventName,
				new Guid("E9F92AD9-FF98-4151-9482-E4C997A6D0D2"));

		/// <summary>
		/// Действие "Принять" (Check In) над объектом справочника, событие перед совершением действия
		/// </summary>
		public static readonly ParameterGroupEvent ReferenceObjectCheckIn =
			new ParameterGroupEvent(-28, SelroLia.DOCs.Resources.Strings.Texts.ObjectCheckInEventName,
				new Guid("7CA396E1-3D26-443C-8B5C-7BC6D491D643"));

		/// <summary>
		/// Создание ревизии объекта
		/// </summary>
		public static readonly ParameterGroupEvent ReferenceObjectCreateRevision =
			new ParameterGroupEvent(-29, SelroLia.DOCs.Resources.Strings.Texts.CreateRevisionEventName,
				new Guid("99BE6A62-A27F-49DB-8993-334337CC1E6F"));

		/// <summary>
		/// Событие, которое возникает перед тем, как будет изменён класс объекта, для которого включен учёт этапов
		/// </summary>
		public static readonly ParameterGroupEvent ReferenceObjectClassChanging =
			new ParameterGroupEvent(-30, SelroLia.DOCs.Resources.Strings.Texts.ReferenceObjectClassChangingEventName,
				new Guid("8D8D9D39-3DB4-4E0D-9F25-7DF484F1A049"));

		/// <summary>
		/// Восстановление объекта из корзины, проверка прав
		/// </summary>
		public static readonly ParameterGroupEvent ReferenceObjectRestoring =
			new ParameterGroupEvent(-31, SelroLia.DOCs.Resources.Strings.Texts.RestoringObjectEventName,
				new Guid("E8EDC424-0D9B-4EE6-B625-1CA45B2669CA"));

		/// <summary>
		/// Событие перед совершением удаления объекта из корзины. Отмена отменяет удаление
		/// </summary>
		public static readonly ParameterGroupEvent ReferenceObjectDeletingFromRecycleBin =
			new ParameterGroupEvent(-32, SelroLia.DOCs.Resources.Strings.Texts.ObjectDeletingFromRecycleBinEventName,
				new Guid("662D2A42-32A4-42E7-95C1-B88F5F3984F1"));

		/// <summary>
		/// A name is required: null throws before any field is set. The Id and Guid are taken as
		/// given, with no check for duplicates.
		/// </summary>
		internal ParameterGroupEvent(int id, string name, Guid guid)
		{
			Name = name ?? throw new ArgumentNullException(nameof(name));
			Id = id;
			Guid = guid;
		}

		/// <summary>
		/// Идентификатор события.
		/// </summary>
		/// <value>Идентификатор события.</value>
		public int Id { get; internal set; }

		/// <summary>
		/// Внешний идентификатор события.
		/// </summary>
		/// <value>Внешний идентификатор события.</value>
		public Guid Guid { get; }

		/// <summary>
		/// Имя события.
		/// </summary>
		/// <value>Имя события.</value>
		public string Name { get; internal set; }

		/// <summary>
		/// Признак того, что данное событие является системным.
		/// </summary>
		/// <value>
		/// <see langword="true" />, если событие является системным, иначе <see langword="false" />.
		/// </value>
		public bool IsSystem
		{
			get
			{
				// Every built-in event in this class has an Id from -1 to -32. Any new built-in
				// event needs a negative Id, or it will not be treated as system and the macro
				// re-entry guard will skip it.
				return Id < 0;
			}
		}

		/// <summary>
		/// The static object.Equals is used so that comparing with null works: null == null is
		/// true, and an event never equals null.
		/// </summary>
		public static bool operator ==(ParameterGroupEvent event1, ParameterGroupEvent event2)
		{
			return Equals(
				event1,
				event2);
		}

		public static bool operator !=(ParameterGroupEvent event1, ParameterGroupEvent event2)
		{
			return !(event1 == event2);
		}

		/// <summary>
		/// Events are equal when their Ids match. Name and Guid are ignored, so two instances with
		/// the same Id are treated as the same event.
		/// </summary>
		public override bool Equals(object obj)
		{
			ParameterGroupEvent @event = obj as ParameterGroupEvent;

			return @event != null && Id == @event.Id;
		}

		/// <summary>
		/// The hash code is the Id, which matches Equals and keeps events usable as dictionary
		/// keys.
		/// </summary>
		public override int GetHashCode()
		{
			return Id;
		}

		/// <summary>
		/// Получает строку, представляющую текущий объект.
		/// </summary>
		/// <returns>Строка, представляющая текущий объект.</returns>
		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// The result lists events in the order they are added, not sorted. The first thirteen are
		/// offered for every group. The rest are added only when the group has the matching
		/// feature.
		/// </summary>
		internal static List<ParameterGroupEvent> GetSystemEvents(ParameterGroup group)
		{
			var list = new List<ParameterGroupEvent>() {
				ReferenceObjectCreating,
				ReferenceObjectSaving,
				ReferenceObjectSaved,
				ReferenceObjectDeleting,
				ReferenceObjectParameterChanging,
				ReferenceObjectParameterChanged,
				ReferenceObjectLinkChanging,
				ReferenceObjectLinkChanged,
				ReferenceUIObjectBeginEdit,
				ReferenceUIObjectEndEdit,
				CreateCommandCollection,
				AccessChanged,
				ReferenceObjectClassChanging
			};

			if (group.SupportsDesktop)
			{
				list.Add(ReferenceObjectCheckingOut);
				list.Add(ReferenceObjectCheckingIn);
				list.Add(ReferenceObjectCheckIn);
				list.Add(ReferenceObjectUndoCheckOut);
			}

			if (group.SupportsRecycleBin)
			{
				list.Add(ReferenceObjectRestoring);
				list.Add(RestoreObjectChanged);
				list.Add(ReferenceObjectDeletingFromRecycleBin);
			}

			if (group.SupportsStages)
			{
				list.Add(ReferenceObjectStageChanging);
				list.Add(ReferenceObjectStageChanged);
			}

			if (group.SupportsSignature)
			{
				list.Add(ReferenceObjectSignatureChanged);
			}

			// Hierarchy link events need a complex hierarchy.
			if (group.HierarchyType == ReferenceHierarchyType.Complex)
			{
				list.Add(HierarchyLinkCreating);
				list.Add(HierarchyLinkSaving);
				list.Add(HierarchyLinkDeleting);

				// Version and variant events are added only when a group is both the nomenclature
				// group and has a complex hierarchy.
				if (group.Guid == SystemParameterGroups.Nomenclature)
				{
					list.Add(NomenclatureCreateVersion);
					list.Add(NomenclatureCreateVariant);
					list.Add(NomenclatureUpdateByVariant);
				}
			}

			if (group.SupportsOrder)
			{
				list.Add(ReferenceObjectOrderChanged);
			}

			// This is checked by group Guid, not by a feature flag, so only that one group
			// receives this UI event.
			if (group.Guid == SystemParameterGroups.TechnologicalParameters)
			{
				list.Add(TechnologyGenerateParameterValue);
			}

			if (group.SupportsRevisions)
			{
				list.Add(ReferenceObjectCreateRevision);
			}

			// Special events are appended last, after all the feature-based ones.
			list.AddRange(ReferenceManager.GetSpecialEvents(group.Guid));

			return list;
		}

		/// <summary>
		/// System events sort before user events. Among system events a higher Id comes first, so
		/// -1 sorts before -2. User events sort by Name using culture-sensitive string comparison.
		/// </summary>
		public int CompareTo(ParameterGroupEvent other)
		{
			// Null sorts before any event.
			if (other == null)
				return 1;

			if (IsSystem == other.IsSystem)
			{
				if (IsSystem)
				{
					if (Id <= other.Id)
						return 1;
					else
						return -1;
				}
				else
					return Name.CompareTo(other.Name);
			}
			else
			{
				if (IsSystem)
					return -1;
				else
					return 1;
			}
		}
	}
}
