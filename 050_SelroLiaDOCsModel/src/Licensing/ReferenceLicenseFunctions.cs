using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

using static SelroLia.DOCs.Common.SystemParameterGroups;

namespace SelroLia.DOCs.Model.Licensing
{
	/// <summary>
	/// Maps a data directory id to the license function needed to work with it. Some directories
	/// also map individual object types to their own functions.
	/// </summary>
	internal static class ReferenceLicenseFunctions
	{
		/// <summary>
		/// The lookup is by directory id only. A type-specific function has to be read from
		/// ReferenceTypesFunctions of the returned entry.
		/// </summary>
		public static ReferenceFunctionInfo Get(Guid referenceId)
		{
			return _referenceFunctions.GetDictValueOrDefault(referenceId);
		}

		/// <summary>
		/// The collection initializer calls Add for every entry, so a repeated directory id throws
		/// while the type is initialised. After that, every use of this class fails. When adding an
		/// entry, check that its id is not already listed under a named constant or a literal Guid.
		/// Several directories share one function: for example, all chancellery directories map to
		/// EditChancelleryObjects. Removing an entry changes the result of Get for that id rather
		/// than merely narrowing it. The navigation panel entry needs EditReferenceObjects in
		/// general, but only Connect for its Shortcut type. The route documents entry needs
		/// EditProcedures in general, but EditLinearProcedures for one of its types.
		/// </summary>
		private static readonly Dictionary<Guid, ReferenceFunctionInfo> _referenceFunctions = new()
		{
			{ Reports, new ReferenceFunctionInfo(LicenseFunction.CreateReports) },
			{ Users, new ReferenceFunctionInfo(LicenseFunction.Configuration) },
			{ SystemParameterGroups.Macros, new ReferenceFunctionInfo(LicenseFunction.MacroDevelopment) },
			{ TechnologicalProcesses, new ReferenceFunctionInfo(LicenseFunction.Technology) },
			{ SystemParameterGroups.Files, new ReferenceFunctionInfo(LicenseFunction.EditFiles) },
			{ GlobalParameters, new ReferenceFunctionInfo(LicenseFunction.Connect) },
			{
				NavigationPanel,
				new ReferenceFunctionInfo(
					LicenseFunction.EditReferenceObjects,
					Model.References.NavigationPanel.NavigationPanelTypes.Keys.Shortcut, LicenseFunction.Connect)
			},
			{ UserDialogs, new ReferenceFunctionInfo(LicenseFunction.Connect) },

			// Справочник "Разрешения"
			{
				new Guid("23b96dac-400b-44cd-b7f0-36512062db01"),
				new ReferenceFunctionInfo(LicenseFunction.EditAssignments)
			},

			// Справочник "Ресурсы"
			{
				new Guid("cb825bbe-a119-4712-a610-e86a59ad1450"),
				new ReferenceFunctionInfo(LicenseFunction.EditAssignments)
			},

			// Справочник "Обозначения"
			{
				new Guid("71384391-a828-4861-926e-c2070b1b5bb2"),
				new ReferenceFunctionInfo(LicenseFunction.EditAssignments)
			},

			// Справочник "Документы маршрутов"
			{
				new Guid("61d922d0-4d60-49f1-a6a0-9b6d22d3d8b3"),
				new ReferenceFunctionInfo(
					LicenseFunction.EditProcedures,
					new Guid("5350e608-6719-410c-b2e2-f582cb6b5dca"), LicenseFunction.EditLinearProcedures)
			},

			// Справочник "Процессы"
			{
				new Guid("e0c70b3c-bee1-4321-87b0-c44f3d8b5f68"),
				new ReferenceFunctionInfo(LicenseFunction.RunProcesses)
			},

			// Справочник "Запуск процессов"
			{
				new Guid("07a3cde7-5c60-445c-8e36-c8efad241e9e"),
				new ReferenceFunctionInfo(LicenseFunction.RunProcesses)
			},

			// Справочник "Входящие документы"
			{
				new Guid("2e6a9419-e008-4f45-901a-30ce2caff481"),
				new ReferenceFunctionInfo(LicenseFunction.EditChancelleryObjects)
			},

			// Справочник "Исходящие документы"
			{
				new Guid("0c6cd73f-214a-47e8-933c-68a510556567"),
				new ReferenceFunctionInfo(LicenseFunction.EditChancelleryObjects)
			},

			// Справочник "Внутренние документы"
			{
				new Guid("b9acb7eb-13b5-49b7-94d6-987b4adc54d8"),
				new ReferenceFunctionInfo(LicenseFunction.EditChancelleryObjects)
			},

			// Справочник "Задания на доработку документов"
			{
				new Guid("1389fba1-73ee-483f-a12c-733dd51d0dba"),
				new ReferenceFunctionInfo(LicenseFunction.EditChancelleryObjects)
			},

			// Справочник "Задания на оформление документов"
			{
				new Guid("0b60a94f-ead6-4770-b1d2-e6f39c7f0716"),
				new ReferenceFunctionInfo(LicenseFunction.EditChancelleryObjects)
			},

			// Справочник "Задания на оформление документов по классификатору работ"
			{
				new Guid("0ba877d8-b0c8-4ca3-b25b-361c5d0707c2"),
				new ReferenceFunctionInfo(LicenseFunction.EditChancelleryObjects)
			},

			// Справочник "Задания на исполнение"
			{
				new Guid("0564ff25-ed71-477b-83e3-ac94be36d43f"),
				new ReferenceFunctionInfo(LicenseFunction.EditChancelleryObjects)
			},

			// Справочник "Контрольные задания"
			{
				new Guid("80831dc7-9740-437c-b461-8151c9f85e59"),
				new ReferenceFunctionInfo(LicenseFunction.EditChancelleryObjects)
			},

			// Справочник "Контрагенты"
			{
				new Guid("e814922d-10e3-49ee-9920-aaea2e19cc4d"),
				new ReferenceFunctionInfo(LicenseFunction.EditCRM)
			},

			// Справочник "Договоры"
			{
				new Guid("71f942b1-d103-4e9e-baba-de756a6b2040"),
				new ReferenceFunctionInfo(LicenseFunction.EditCRM)
			},

			// Справочник "Контактные лица"
			{
				new Guid("b1e53a83-9d59-43c8-9715-594eb8cd0df6"),
				new ReferenceFunctionInfo(LicenseFunction.EditCRM)
			},

			// Справочник "События контрагентов"
			{
				new Guid("423839f0-4705-4252-b8c1-011a938ef21f"),
				new ReferenceFunctionInfo(LicenseFunction.EditCRM)
			},

			// Номенклатура
			{ Nomenclature, new ReferenceFunctionInfo(LicenseFunction.EditNomenclature) },

			// Структуры изделий
			{ ProductsStructures, new ReferenceFunctionInfo(LicenseFunction.EditNomenclature) },

			// Физическая структура
			{ PhysicalStructure, new ReferenceFunctionInfo(LicenseFunction.EditNomenclature) },

			// Справочник "Комплект документов"
			{
				new Guid("67892771-adc2-4e78-b052-302ad7d10915"),
				new ReferenceFunctionInfo(LicenseFunction.EditNomenclature)
			},

			// Справочник "Позиции комплектов"
			{
				new Guid("80bf50ce-c4f8-4e15-8f54-254174d2b4eb"),
				new ReferenceFunctionInfo(LicenseFunction.EditNomenclature)
			},

			// Справочник "Структуры типа КИ"
			{
				new Guid("f6c95c62-663f-40ac-aca0-cd4665b9effc"),
				new ReferenceFunctionInfo(LicenseFunction.EditNomenclature)
			},

			// Значения опций
			{ ProductOptionValues, new ReferenceFunctionInfo(LicenseFunction.EditNomenclature) },

			// Категории номенклатуры
			{ SelroLia.DOCs.References.Nomenclature.Categories.CategoriesReference.ReferenceId, new ReferenceFunctionInfo(LicenseFunction.EditNomenclature) },

			// Классификатор
			{ ProductsClassifier, new ReferenceFunctionInfo(LicenseFunction.EditNomenclature) },

			// Расчётные характеристики
			{ SystemParameterGroups.DesignContexts, new ReferenceFunctionInfo(LicenseFunction.EditNomenclature) },

			// Опции
			{ ProductOptions, new ReferenceFunctionInfo(LicenseFunction.EditNomenclature) },

			// Типы структур
			{ StructureTypes, new ReferenceFunctionInfo(LicenseFunction.EditNomenclature) },

			// Справочник "Дубликаты состава"
			{
				new Guid("f4cf09ef-eb95-4711-ad13-7590d8d479cc"),
				new ReferenceFunctionInfo(LicenseFunction.EditNomenclature)
			},

			// Серийный выпуск
			{
				Model.References.Nomenclature.ProductsInstancesReference.ReferenceId,
				new ReferenceFunctionInfo(LicenseFunction.EditNomenclature)
			},

			// Конструкторские и технологические извещения об изменении
			{
				ModificationNotices,
				new ReferenceFunctionInfo(LicenseFunction.EditModificationNotices)
			},

			// Конструкторские и технологические извещения об исправлении ошибок в документации
			{
				new Guid("ae32c9f4-40cd-47ca-9bb6-b2434cf6cb6f"),
				new ReferenceFunctionInfo(LicenseFunction.EditModificationNotices)
			},

			// Заказы на модификацию
			{
				Model.References.Modifications.ModificationReference.ReferenceId,
				new ReferenceFunctionInfo(LicenseFunction.EditModificationNotices)
			},

			// Материалы
			{ Materials, new ReferenceFunctionInfo(LicenseFunction.EditMaterials) },

			// Свойства материалов
			{
				new Guid("28029923-4832-4875-a274-dfd3628a9157"),
				new ReferenceFunctionInfo(LicenseFunction.EditMaterials)
			},

			// Номенклатура материалов
			{
				new Guid("fe60bf63-8cc3-4a25-bc46-798a0e09dcdb"),
				new ReferenceFunctionInfo(LicenseFunction.EditMaterials)
			},

			// Свойства сортамента
			{
				new Guid("e0ebbdf1-9a92-4b54-b490-7d37fb1cd51e"),
				new ReferenceFunctionInfo(LicenseFunction.EditMaterials)
			},

			// Сортамент
			{
				new Guid("244bec06-cbb2-4688-8aad-be87a6f6a2b2"),
				new ReferenceFunctionInfo(LicenseFunction.EditMaterials)
			},

			// Значения свойств сортамента
			{
				new Guid("9c5d65f6-d5d6-4495-b09d-2c8a27df5598"),
				new ReferenceFunctionInfo(LicenseFunction.EditMaterials)
			},

			// Единицы измерения свойств сортамента
			{
				new Guid("fd8c8718-f22e-494b-ade5-cdca91704178"),
				new ReferenceFunctionInfo(LicenseFunction.EditMaterials)
			},

			// Дубликаты сортамента
			{
				new Guid("29d98631-8d3e-4db1-b81e-eb37435a0c80"),
				new ReferenceFunctionInfo(LicenseFunction.EditMaterials)
			},

			// Управление проектами
			{ SystemParameterGroups.ProjectManagement, new ReferenceFunctionInfo(LicenseFunction.EditProjects) },

			// Справочник "Электронное производство"
			{
				new Guid("fe80ab68-01e1-4a95-96cf-602ec877ff19"),
				new ReferenceFunctionInfo(LicenseFunction.EditProjects)
			},

			// Справочник "Разделы проекта"
			{
				new Guid("3459a8fb-6bca-47ca-971a-1572b684e92e"),
				new ReferenceFunctionInfo(LicenseFunction.EditProjects)
			},

			// Справочник "Вопросы"
			{
				new Guid("e13cee45-39fa-43ff-ba2a-957294d975bf"),
				new ReferenceFunctionInfo(LicenseFunction.EditProjects)
			},

			// Справочник "Связи документов с вопросами"
			{
				new Guid("a4515680-da88-4693-ba85-69c10f8a0896"),
				new ReferenceFunctionInfo(LicenseFunction.EditProjects)
			},

			// Справочник "Документы, требующие подписания"
			{
				new Guid("9f221964-a141-4e3c-a37a-aace145e2383"),
				new ReferenceFunctionInfo(LicenseFunction.EditProjects)
			},

			// Справочник "Документы, обрабатываемые группой"
			{
				new Guid("ace3b82f-60ff-406d-a644-47f432f93560"),
				new ReferenceFunctionInfo(LicenseFunction.EditProjects)
			},

			// Справочник "ЭВМ"
			{
				new Guid("84c51d0b-3700-409b-9b81-912b548cbadf"),
				new ReferenceFunctionInfo(LicenseFunction.EditProjects)
			},

			// Справочник "Модели ЭВМ"
			{
				new Guid("2b688455-be77-408e-a7b8-efd6d840a36f"),
				new ReferenceFunctionInfo(LicenseFunction.EditProjects)
			},

			// Справочник "Эротипы"
			{
				new Guid("df54c55b-6381-40a4-9122-bf5a2a03e97f"),
				new ReferenceFunctionInfo(LicenseFunction.EditProjects)
			},

			// Задачи
			{ SystemParameterGroups.Tasks, new ReferenceFunctionInfo(LicenseFunction.EditTasks) },

			// Справочник "Структурированные документы"
			{
				new Guid("2b610882-d4a3-41b3-859d-8545191f8671"),
				new ReferenceFunctionInfo(LicenseFunction.StructuredDocuments)
			},

			// Справочник "Требования"
			{
				new Guid("4f529b3c-ddda-48ec-a254-ccac30bb286b"),
				new ReferenceFunctionInfo(LicenseFunction.RequirementsManagement)
			},

			// Справочник "Исходные данные для верификации"
			{
				new Guid("e8be9f02-4b96-400b-9cee-b4df4698cf70"),
				new ReferenceFunctionInfo(LicenseFunction.RequirementsManagement)
			},

			// Справочник "Документы, подлежащие верификации"
			{
				new Guid("48c51985-0f22-4315-a965-7b49888f4098"),
				new ReferenceFunctionInfo(LicenseFunction.RequirementsManagement)
			},

			// Справочник "МДМ"
			{
				new Guid("a169916f-fa02-417b-b52f-63de54b06a59"),
				new ReferenceFunctionInfo(LicenseFunction.Mdm)
			},

			// Справочник "Конфигурация МДМ"
			{
				new Guid("a2791cdd-0877-425a-8721-18736092ecfa"),
				new ReferenceFunctionInfo(LicenseFunction.Mdm)
			},

			// Справочник "Справочники МДМ"
			{
				new Guid("b37f89ec-c636-43d8-903e-5f084dd79ef3"),
				new ReferenceFunctionInfo(LicenseFunction.Mdm)
			},

			// Справочник "Атрибуты МДМ"
			{
				new Guid("7e7be674-84c8-45d2-bed4-f58376cddd50"),
				new ReferenceFunctionInfo(LicenseFunction.Mdm)
			},

			// Справочник "Правила идентификации"
			{
				new Guid("d75aefde-4b3f-4063-b465-a7654edc26bb"),
				new ReferenceFunctionInfo(LicenseFunction.Mdm)
			},

			// Справочник "Правила идентификации с признаками"
			{
				new Guid("85527a96-f420-491a-9523-08abee8f1088"),
				new ReferenceFunctionInfo(LicenseFunction.Mdm)
			},

			// Справочник "Правила идентификации<->атрибут"
			{
				new Guid("1c251905-d2f7-4c3e-827c-991c44481a53"),
				new ReferenceFunctionInfo(LicenseFunction.Mdm)
			},

			// Справочник "Связанные элементы"
			{
				new Guid("c6ab7204-b846-41c0-9181-6613d1a6980f"),
				new ReferenceFunctionInfo(LicenseFunction.Mdm)
			},

			// Справочник МДМ заказчика
			{
				new Guid("599f351b-6335-4d6e-8c56-859147f8775a"),
				new ReferenceFunctionInfo(LicenseFunction.Mdm)
			},

			// Справочник "Пересечения справочников МДМ"
			{
				new Guid("cdff9e9b-2d86-49f2-a481-f03ce30601b5"),
				new ReferenceFunctionInfo(LicenseFunction.Mdm)
			},

			// Справочник "Запланированные обращения с внешней системе (МДМ)"
			{
				new Guid("4c359557-6d39-49ff-adec-ed70553d098b"),
				new ReferenceFunctionInfo(LicenseFunction.Mdm)
			},

			// Справочник "Обращения к внешним системам (МДМ)"
			{
				new Guid("f0e4891b-9fed-49dc-a067-8a644671836e"),
				new ReferenceFunctionInfo(LicenseFunction.Mdm)
			},

			// Справочник "Действия с внешной системой (МДМ)"
			{
				new Guid("78400b51-5a92-409c-b242-b042694031d5"),
				new ReferenceFunctionInfo(LicenseFunction.Mdm)
			},

			// Справочник "Описания внешних сущностей (МДМ)"
			{
				new Guid("bc6065cb-ded9-4b62-87aa-9e7b030b8912"),
				new ReferenceFunctionInfo(LicenseFunction.Mdm)
			},

			// Справочник "Поля отправляемых объектов (МДМ)"
			{
				new Guid("f58609f8-1ae7-4321-a8a7-b933e13e9d30"),
				new ReferenceFunctionInfo(LicenseFunction.Mdm)
			},

			// Справочник "Связки полей объект->бизнес-сущность (МДМ)"
			{
				new Guid("bc0b402f-430e-48ab-af17-839e7cf88d90"),
				new ReferenceFunctionInfo(LicenseFunction.Mdm)
			},

			// Атрибуты (МДМ)
			{
				new Guid("dd181696-f071-42b7-93a5-86166282c29f"),
				new ReferenceFunctionInfo(LicenseFunction.Mdm)
			},

			// Объекты (МДМ)
			{
				new Guid("fc243750-b84a-4159-92b8-33f76b0483c0"),
				new ReferenceFunctionInfo(LicenseFunction.Mdm)
			},

			// Справочник "Управление рисками"
			{
				new Guid("0e4a6d5d-e821-4240-bbdc-c6082e5caf8d"),
				new ReferenceFunctionInfo(LicenseFunction.RisksManagement)
			},

			// Справочник "Реестры рисков"
			{
				new Guid("f8162ac1-8ac4-4aa8-8665-4a5eb9035578"),
				new ReferenceFunctionInfo(LicenseFunction.RisksManagement)
			},

			// Справочник "Реестр мероприятий управления рисками"
			{
				new Guid("9b84b452-6f27-4dbf-a67a-0c102a0e20f1"),
				new ReferenceFunctionInfo(LicenseFunction.RisksManagement)
			},

			// Справочник "Тип риска"
			{
				new Guid("ae64ac4d-19c0-471a-b4d6-df7a0a188293"),
				new ReferenceFunctionInfo(LicenseFunction.RisksManagement)
			},

			// Справочник "Показатели влияния реестра рисков"
			{
				new Guid("9693279a-be56-4449-896e-37dd50404c30"),
				new ReferenceFunctionInfo(LicenseFunction.RisksManagement)
			},

			// Справочник реестра рисков заказчика
			{
				new Guid("129dc479-076b-4461-8ec6-7031ad4186ae"),
				new ReferenceFunctionInfo(LicenseFunction.RisksManagement)
			},

			// Справочник "Разделы реестров рисков"
			{
				new Guid("faf3be20-0df8-44d8-9cac-a4cac95062bd"),
				new ReferenceFunctionInfo(LicenseFunction.RisksManagement)
			},

			// Коды разрешений на собственность
			{
				new Guid("bcdde5db-eea4-4917-9b08-646bc82b1a4f"),
				new ReferenceFunctionInfo(LicenseFunction.EditCodifier)
			},

			// Логи разрешений на собственность
			{
				new Guid("16175b87-d5d6-4a22-a67f-710ea07c49a6"),
				new ReferenceFunctionInfo(LicenseFunction.EditCodifier)
			},

			// Предоставления лицензий
			{
				new Guid("d7d0c60d-f0d4-4c94-9501-33a917086805"),
				new ReferenceFunctionInfo(LicenseFunction.EditCodifier)
			},

			// Библиотеки автомобилей
			{
				new Guid("48a8ff2e-a241-4716-90de-438f7778fce5"),
				new ReferenceFunctionInfo(LicenseFunction.ElectronicManuals)
			},

			// Автомобили
			{
				new Guid("ad252dfd-c5d4-4d85-aaba-1a2465b9e99e"),
				new ReferenceFunctionInfo(LicenseFunction.ElectronicManuals)
			},

			// Системы автомобилей
			{
				new Guid("26c2a72d-50cc-4d9a-a858-9d20340a8ca2"),
				new ReferenceFunctionInfo(LicenseFunction.ElectronicManuals)
			},

			// Агрегаты автомобилей
			{
				new Guid("d2c578d0-f396-4b61-a0e8-296a6c133d69"),
				new ReferenceFunctionInfo(LicenseFunction.ElectronicManuals)
			},

			// Схемы автомобилей
			{
				new Guid("024e5cb2-7602-4f8b-94e4-e2c74bd3e342"),
				new ReferenceFunctionInfo(LicenseFunction.ElectronicManuals)
			},

			// Элементы схем автомобилей
			{
				new Guid("efdf0780-9d09-4c95-b6ed-cdf3a3b95aea"),
				new ReferenceFunctionInfo(LicenseFunction.ElectronicManuals)
			},

			// Типы систем автомобилей
			{
				new Guid("01a3e6b9-4eb3-43b7-a06f-71fead3de10a"),
				new ReferenceFunctionInfo(LicenseFunction.ElectronicManuals)
			},

			// Типы агрегатов автомобилей
			{
				new Guid("21ddb139-a7df-4e76-8a5e-92479095d06d"),
				new ReferenceFunctionInfo(LicenseFunction.ElectronicManuals)
			},

			// Типы схем автомобилей
			{
				new Guid("94a2bdde-e47e-4ff1-bacb-508891929aae"),
				new ReferenceFunctionInfo(LicenseFunction.ElectronicManuals)
			},

			// Типы поставщиков автозапчастей
			{
				new Guid("6dfc6a82-d2b2-4f22-8961-7669e759f523"),
				new ReferenceFunctionInfo(LicenseFunction.ElectronicManuals)
			},

			// Поставщики автозапчастей
			{
				new Guid("7a2c02ed-573c-4061-a9f7-76f3ccf952eb"),
				new ReferenceFunctionInfo(LicenseFunction.ElectronicManuals)
			},

			// Мои поставщики автозапчастей (Справочник "Предприятия лица" без фильтра)
			{
				new Guid("03f3c2f8-97a4-481b-900b-713976427a1e"),
				new ReferenceFunctionInfo(LicenseFunction.ElectronicManuals)
			},

			// Валюты автозапчастей
			{
				new Guid("995f8d2e-5992-4def-b6eb-d6aacb156932"),
				new ReferenceFunctionInfo(LicenseFunction.ElectronicManuals)
			},

			// Курсы валют поставщиков автозапчастей
			{
				new Guid("061a2a78-6a3f-43c3-9c88-4b6f72d1d61a"),
				new ReferenceFunctionInfo(LicenseFunction.ElectronicManuals)
			},

			// Справочник "Параметры"
			{
				new Guid("1dce90df-98e0-4ca5-b449-19d5d0eed9e0"),
				new ReferenceFunctionInfo(LicenseFunction.Connect)
			},

			// Доски KanBan
			{
				new Guid("8f65dffb-2a8b-4871-a991-61d5ab02c80c"),
				new ReferenceFunctionInfo(LicenseFunction.KanbanBoards)
			},

			// Доски KanBan участников
			{
				new Guid("ea9b365a-e690-4193-a9a5-ae8114d4c72c"),
				new ReferenceFunctionInfo(LicenseFunction.KanbanBoards)
			},

			// Колонки досок KanBan
			{
				new Guid("95662169-ebd1-45c5-af08-63dbe8525a5a"),
				new ReferenceFunctionInfo(LicenseFunction.KanbanBoards)
			},

			// Действия колонок
			{
				new Guid("f9ca64ab-977d-4c07-a11c-107ef5ed3c4e"),
				new ReferenceFunctionInfo(LicenseFunction.KanbanBoards)
			},

			// Условия перехода действий колонок на следующий этап
			{
				new Guid("daa13550-23ec-4c52-8890-cdce6df0fd15"),
				new ReferenceFunctionInfo(LicenseFunction.KanbanBoards)
			},

			// Справочник "Операции действия колонок KanBan"
			{
				new Guid("6c578299-a09d-49b5-8ec1-2ab49c3d76e8"),
				new ReferenceFunctionInfo(LicenseFunction.KanbanBoards)
			},

			// Справочник "Кэши".
			{
				new Guid("4d13f309-17c8-4126-959b-eb74c39cf0cd"),
				new ReferenceFunctionInfo(LicenseFunction.KanbanBoards)
			},

			// Справочник "Журнал ошибок кэша".
			{
				new Guid("e9074267-95c5-4538-a063-640e3b8d3df2"),
				new ReferenceFunctionInfo(LicenseFunction.KanbanBoards)
			},

			// Справочник "Условия обмена с кэшем".
			{
				new Guid("38d63b35-8cfd-492c-adf6-13bdb4e50970"),
				new ReferenceFunctionInfo(LicenseFunction.KanbanBoards)
			},

			// Поля обмена в сеансе обмена
			{
				new Guid("55eb5f94-bd6e-4ae4-b63d-5ec51e03ad58"),
				new ReferenceFunctionInfo(LicenseFunction.KanbanBoards)
			},

			// Журнал обмена с кэшами.
			{
				new Guid("ba4633a3-6a96-452a-92ee-c35cdec75e29"),
				new ReferenceFunctionInfo(LicenseFunction.KanbanBoards)
			},
		};
	}

	/// <summary>
	/// Информация о функциональности справочника и его типов.
	/// </summary>
	internal class ReferenceFunctionInfo
	{
		/// <summary>
		/// Создаёт экземпляр класса.
		/// </summary>
		/// <param name="licenseFunction">Соответствующая справочнику функция лицензии.</param>
		/// <param name="typesFunctions">Список пар (идентификатор типа справочника, функция лицензии).</param>
		public ReferenceFunctionInfo(LicenseFunction licenseFunction, params object[] typesFunctions)
		{
			// The directory-wide function always applies, whether or not type pairs follow.
			LicenseFunction = licenseFunction;

			// With no pairs, ReferenceTypesFunctions stays null rather than empty, so callers must
			// check for null before looking up a type.
			if (typesFunctions == null || typesFunctions.Length == 0)
				return;

			// Capacity is one slot per pair. For example, four arguments give two pairs, so the
			// capacity is 2.
			ReferenceTypesFunctions = new Dictionary<Guid, LicenseFunction>(typesFunctions.Length / 2);

			int i;

			// Arguments are read as alternating (type Guid, LicenseFunction) pairs, so the order
			// inside each pair matters. An unpaired trailing argument is skipped by the i + 1
			// bound. A value of the wrong type throws InvalidCastException on unboxing. A repeated
			// type id throws from Dictionary.Add. Either exception raised from the static table
			// stops the table from initialising.
			for (i = 0; i + 1 < typesFunctions.Length; i += 2)
				ReferenceTypesFunctions.Add(
					(Guid)typesFunctions[i],
					(LicenseFunction)typesFunctions[i + 1]);
		}

		/// <summary>
		/// Соответствующая справочнику функция лицензии.
		/// </summary>
		public LicenseFunction LicenseFunction { get; private set; }

		/// <summary>
		/// Словарь соответствий идентификаторов типов справочника функциям лицензии.
		/// </summary>
		public Dictionary<Guid, LicenseFunction> ReferenceTypesFunctions { get; private set; }
	}
}
