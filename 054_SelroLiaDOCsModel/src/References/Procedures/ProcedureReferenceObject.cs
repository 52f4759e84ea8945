using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Processes.Properties;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Licensing;
using SelroLia.DOCs.Model.Processes.Dialogs;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.Processes.Parameters;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.Calendar;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.ProcedureDialogs;
using SelroLia.DOCs.Model.References.ActiveAction;

namespace SelroLia.DOCs.Model.References.Procedures
{
    /// <summary>
    /// Справочный объект типа "Процедура".
    /// </summary>
    public class ProcedureReferenceObject : SpecialReferenceObject<ProceduresReference>, ISupportRoles, ISupportVariableParameters, ISupportManageAttachments
    {
        /// <summary>
        /// Идетнификаторы полей справочного объекта.
        /// </summary>
        public class FieldKeys
        {
            /// <summary>
            /// Идентификатор поля "Название процесса".
            /// </summary>
            public static readonly Guid ProcessName = new Guid("EC4C1DB1-DFBE-4D5B-9763-04665A655CD1");

            /// <summary>
            /// Идентификатор поля "Название".
            /// </summary>
            public static readonly Guid Name = new Guid("5E99D9C1-4D74-4D62-8806-AEA35C4C792E");

            /// <summary>
            /// Идентификатор поля "Расположение пункта меню для запуска процедуры".
            /// </summary>
            public static readonly Guid CommandLocation = new Guid("25B17EEF-AA35-40AE-AEF0-4FE4BDCFB9ED");

            /// <summary>
            /// Идентификатор поля "Текст пункта меню для запуска процедуры".
            /// </summary>
            public static readonly Guid MenuCaption = new Guid("7CD8B3E9-5133-4A03-BE6E-E0617D7F87D5");

            /// <summary>
            /// Идентификатор поля "Текст подсказки пункта меню для запуска процедуры".
            /// </summary>
            public static readonly Guid CommandCaption = new Guid("53F3AC75-EDDD-4F6D-AE78-A3CDA7622A29");

            /// <summary>
            /// Идентификатор поля "Значок".
            /// </summary>
            public static readonly Guid Icon = new Guid("F6A3DB4F-7840-4297-91FE-6738E7704177");

            /// <summary>
            /// Идентификатор поля "Дополнительные настройки схемы".
            /// </summary>
            public static readonly Guid SchemaParameters = new Guid("A5210004-B0E1-422D-A25F-4C202E5DEB1E");

            /// <summary>
            /// Идентификатор поля "Картинка объекта". 
            /// </summary>
            public static readonly Guid Picture = new Guid("8B9EB274-ABAA-4CF8-A88A-5768104596FC");

            /// <summary>
            /// Идентификатор поля "Режим отладки".
            /// </summary>
            public static readonly Guid IsDebugMode = new Guid("A3D0B63E-9A6E-4128-98C8-3F35CB7C1BB0");

            /// <summary>
            /// Идентификатор поля "Показать Мастер запуска процедуры перед запуском" 
            /// </summary>
            public static readonly Guid IsShowWizard = new Guid("940B1164-86FA-462D-9512-D081349BF898");

            /// <summary>
            /// Идентификатор поля "Кого не выполнять".
            /// </summary>
            public static readonly Guid UseWhiteList = new Guid("CDEE3402-FC51-48AE-855B-4505B8391CD5");

            /// <summary>
            /// Идентификатор поля "Способ отправки задач".
            /// </summary>
            public static readonly Guid TaskSendMode = new Guid("53093256-A147-42E0-BE23-EA9F6FE43F60");

            /// <summary>
            /// Идентификатор поля "Дает возможность приостановки задачи, созданной процедурой".
            /// </summary>
            public static readonly Guid CanSuspendTasks = new Guid("1FE8CC3D-10CF-4F84-B505-28A8897B6B42");

            /// <summary>
            /// Идентификатор поля "Крайний срок выполнения".
            /// </summary>
            public static readonly Guid Duration = new Guid("E611C81F-C6C5-4F7A-93AD-453EB810A212");

            /// <summary>
            /// Идентификатор поля "Процедуры, срок которых продлевается (модификации) по исключению".
            /// </summary>
            public static readonly Guid DurationException = new Guid("F000A510-CFB4-40E5-B58A-E272CB67A6EF");

            /// <summary>
            /// Идентификатор поля "Использовать определённые группы лиц".
            /// </summary>
            public static readonly Guid UsingRoles = new Guid("A77C114C-1839-4DA2-8528-A9D5AB2527B7");

            /// <summary>
            /// Идентификатор поля "Процедуры, внедряющиеся модификациями по исключению".
            /// </summary>
            public static readonly Guid NativeException = new Guid("AD65B53D-1907-459D-B05B-54904B0CB35F");

            /// <summary>
            /// Идентификатор параметра "Фиксировать комментарии и наименование пользователя для задачи из".
            /// </summary>
            public static readonly Guid RecordCommenstInTask = new Guid("EC51D1B4-B16D-4240-A167-D0CEDA8A37A7");

            /// <summary>
            /// Идентификатор поля "Хранение временных данных процесса".
            /// </summary>
            public static readonly Guid VariablesData = new Guid("F981BB17-2CCC-4FC7-BCA0-33D6293BBB55");

            /// <summary>
            /// Идентификатор поля "Хранение обработчиков событий процесса".
            /// </summary>
            public static readonly Guid EventHandlersData = new Guid("DCED9545-93B7-4845-BE0F-24A8659B02E4");

            /// <summary>
            /// Идентификатор поля "Хранение данных о подстановочных диалогов процесса".
            /// </summary>
            public static readonly Guid DialogsData = new Guid("5226F6F6-F6D2-4A18-8937-C3D026595564");

            /// <summary>
            /// Идентификатор поля "Хранение данных процесса о шаблонах переменных процесса".
            /// </summary>
            public static readonly Guid VariableTemplatesData = new Guid("3DB2D638-6E9B-45FB-BA42-AB33C4579D8B");

            /// <summary>
            /// Идентификатор поля "Разрешено добавлять/удалять приложения".
            /// </summary>
            public static readonly Guid CanChangeAttachments = new Guid("A9334CCB-36C3-4CC3-A41A-7419D42DCACE");

            /// <summary>
            /// Идентификатор поля "На странице \"Процедура\" показывать вкладку \"Маршрутизация\"".
            /// </summary>
            public static readonly Guid ShowRoutingPage = new Guid("9E700A43-40D5-46C1-9D30-C37D7DCD318A");

            /// <summary>
            /// Идентификатор поля "На странице \"Процедура\" показывать вкладку \"Результат\"".
            /// </summary>
            public static readonly Guid ShowResultPage = new Guid("01B6FE05-9FB8-4190-89FC-2A134C58E5DD");

            /// <summary>
            /// Идентификатор поля "Не перезапускать процедуру с тем же объектом до его завершения".
            /// </summary>
            public static readonly Guid DontReRunOnObjects = new Guid("1B584DFB-767F-4063-B14D-67EB1D3A00BB");

            /// <summary>
            /// Идентификатор поля "Условие запуска процедуры для объекта согласования".
            /// </summary>
            public static readonly Guid RunCondition = new Guid("73AFF74C-7B97-4181-871C-D2E03527B11E");

            /// <summary>
            /// Устаревший идентификатор поля "Хранение временных данных процесса".
            /// </summary>
            [Obsolete("Use VariablesData")]
            public static readonly Guid ExtendedData = VariablesData;
        }

        /// <summary>
        /// Идентификаторы связей справочного объекта.
        /// </summary>
        public class RelationKeys
        {
            /// <summary>
            /// Идентификатор связи "Администраторы".
            /// </summary>
            public static readonly Guid Administrators = new Guid("84A43004-9FE7-49EE-99C9-D71E59D46F50");

            /// <summary>
            /// Идентификатор связи "Разрешается запускать всем, кроме".
            /// </summary>
            public static readonly Guid Documents = new Guid("D984A43C-49F6-4413-B105-FDD58F58AA00");

            /// <summary>
            /// Идентификатор связи "Состояния процедуры".
            /// </summary>
            public static readonly Guid ProcedureStates = new Guid("DE0CDB34-AEE3-459A-BF97-74094270CEF9");

            /// <summary>
            /// Идентификатор связи "Ограничения процедуры".
            /// </summary>
            public static readonly Guid ProcedureReferences = new Guid("E54A1AB2-EB94-4B79-BE8D-3722CB1D5E45");

            /// <summary>
            /// Идентификатор связи "Оформление процедуры".
            /// </summary>
            public static readonly Guid ProcedureDecorations = new Guid("7A506D3C-AC9F-49E1-ABD3-EAB55248A7BD");

            /// <summary>
            /// Идентификатор связи "Разрешается запускать".
            /// </summary>
            public static readonly Guid ProcedureRoles = new Guid("223825C0-D322-4EE7-83FB-521FF0A4EB20");

            /// <summary>
            /// Идентификатор связи "Разрешается запускать, кроме".
            /// </summary>
            public static readonly Guid RunExceptUsers = new Guid("84579EED-D8EA-404F-A8B7-A1B63C3DB722");

            /// <summary>
            /// Идентификатор связи календаря
            /// </summary>
            public static readonly Guid Calendar = new Guid("064F9A59-61BF-4D39-B128-06DA04713D96");
        }

        #region Приведение типов

        /// <summary>
        /// Объект типа "Класс процедуры" (получение или установка).
        /// </summary>
        public new ProceduresType Class
        {
            get { return base.Class as ProceduresType; }
        }

        /// <summary>
        /// Параметр "Наименование процедуры" (получение доступа к параметру).
        /// </summary>
        public StringParameter Name
        {
            get { return this.ParameterValues[FieldKeys.Name] as StringParameter; }
        }

        /// <summary>
        /// Параметр "Расположение пункта меню для запуска процедуры" (получение доступа к параметру).
        /// </summary>
        public ByteParameter CommandLocation
        {
            get { return this.ParameterValues[FieldKeys.CommandLocation] as ByteParameter; }
        }

        /// <summary>
        /// Параметр "Текст пункта меню для запуска процедуры" (получение доступа к параметру).
        /// </summary>
        public StringParameter MenuCaption
        {
            get { return this.ParameterValues[FieldKeys.MenuCaption] as StringParameter; }
        }

        /// <summary>
        /// Параметр "Текст подсказки пункта меню для запуска процедуры" (получение доступа к параметру).
        /// </summary>
        public StringParameter CommandCaption
        {
            get { return this.ParameterValues[FieldKeys.CommandCaption] as StringParameter; }
        }

        /// <summary>
        /// Параметр "Значок" (получение доступа к параметру).
        /// </summary>
        public IconParameter Icon
        {
            get { return this.ParameterValues[FieldKeys.Icon] as IconParameter; }
        }

        /// <summary>
        /// Параметр "Дополнительные настройки схемы" (получение доступа к параметру).
        /// </summary>
        public StringParameter SchemaParameters
        {
            get { return this.ParameterValues[FieldKeys.SchemaParameters] as StringParameter; }
        }

        /// <summary>
        /// Параметр "Картинка объекта" (получение доступа к параметру).
        /// </summary>
        public ImageParameter Picture
        {
            get { return this.ParameterValues[FieldKeys.Picture] as ImageParameter; }
        }

        /// <summary>
        /// Связь "Состояния процедуры" (получение доступа к связи).
        /// </summary>
        public OneToManyRelation ProcedureStatesLink => Links.ToMany[RelationKeys.ProcedureStates];

        /// <summary>
        /// Получить справочник состяний процедуры.
        /// </summary>
        public StateReference ProcedureStatesReference => ProcedureStatesLink.LinkReference as StateReference;

        /// <summary>
        /// Получить список состояний процедуры.
        /// </summary>
        public StateObject[] ProcedureStates => ProcedureStatesLink.GetLinkedObjects<StateObject>().TakeArray();

        /// <summary>
        /// Связь "Разрешается запускать всем, кроме" (получение доступа к связи).
        /// </summary>
        public AnyReferenceLink Documents => Links.AnyReference[RelationKeys.Documents];

        /// <summary>
        /// Объекты в памяти по связи "Разрешается запускать всем, кроме".
        /// </summary>
        public ICollection<ReferenceObject> StorageDocuments => this.GetStorageLinkedObjects(RelationKeys.Documents);

        /// <summary>
        /// Связь "Ограничения процедуры" (получение доступа к связи).
        /// </summary>
        public OneToManyRelation ProcedureReferencesLink => Links.ToMany[RelationKeys.ProcedureReferences];

        /// <summary>
        /// Получить список связанных с процедурой ограничений.
        /// </summary>
        public ReferenceConditionObject[] ProcedureReferences => ProcedureReferencesLink.GetLinkedObjects<ReferenceConditionObject>().TakeArray();

        /// <summary>
        /// Получить список идентификаторов справочников, связанных через ссылочные объекты.
        /// </summary>
        public Guid[] ProcedureReferenceGuids
        {
            get
            {
                if (!ProcedureReferencesLink.IsEmptyLinkedObjectsId)
                {
                    return ProcedureReferencesLink.GetLinkedObjects<ReferenceConditionObject>()
                        .Select(r => r.ConditionReference.Value)
                        .Where(g => g != Guid.Empty)
                        .ToArray();
                }
                
                return Array.Empty<Guid>();
            }
        }

        /// <summary>
        /// Связь "Оформление процедуры" (получение доступа к связи).
        /// </summary>
        public OneToManyRelation ProcedureDecorationsLink => Links.ToMany[RelationKeys.ProcedureDecorations];

        /// <summary>
        /// Получить справочник оформлений процедуры.
        /// </summary>
        public DecoratorReference ProcedureDecorationsReference => ProcedureDecorationsLink.LinkReference as DecoratorReference;

        /// <summary>
        /// Получить список оформлений процедуры.
        /// </summary>
        public DecoratorObject[] ProcedureDecorations => ProcedureDecorationsLink.GetLinkedObjects<DecoratorObject>().TakeArray();

        /// <summary>
        /// Создание объекта "Состояние процедуры".
        /// </summary>
        /// <param name="classGuid">Идентификатор класса создаваемого объекта.</param>
        /// <returns>Вновь созданный объект "Состояние процедуры".</returns>
        public StateObject CreateState(Guid classGuid)
        {
            return CreateListObject(RelationKeys.ProcedureStates, classGuid) as StateObject;
        }

        /// <summary>
        /// Создание объекта "Состояние процедуры".
        /// </summary>
        /// <param name="classObject">Класс создаваемого объекта.</param>
        /// <returns>Вновь созданный объект "Состояние процедуры".</returns>
        public StateObject CreateState(ClassObject classObject)
        {
            return Links.ToMany[RelationKeys.ProcedureStates].LinkReference.CreateReferenceObject(classObject) as StateObject;
        }

        /// <summary>
        /// Создание объекта "Ограничение процедуры".
        /// </summary>
        /// <returns>Вновь созданный объект "Ограничение процедуры".</returns>
        public ReferenceConditionObject CreateProcedureReference()
        {
            return Links.ToMany[RelationKeys.ProcedureReferences].LinkReference.CreateReferenceObject() as ReferenceConditionObject;
        }

        /// <summary>
        /// Создание объекта "Ограничение процедуры".
        /// </summary>
        /// <param name="listObjectClass">Идентификатор класса создаваемого объекта.</param>
        /// <returns>Вновь созданный объект "Ограничение процедуры".</returns>
        public ReferenceConditionObject CreateProcedureReference(Guid listObjectClass)
        {
            return CreateListObject(RelationKeys.ProcedureReferences, listObjectClass) as ReferenceConditionObject;
        }

        /// <summary>
        /// Создание объекта "Ограничение процедуры".
        /// </summary>
        /// <param name="listObjectClass">Класс создаваемого объекта.</param>
        /// <returns>Вновь созданный объект "Ограничение процедуры".</returns>
        public ReferenceConditionObject CreateProcedureReference(ClassObject listObjectClass)
        {
            return Links.ToMany[RelationKeys.ProcedureReferences].LinkReference.CreateReferenceObject(listObjectClass) as ReferenceConditionObject;
        }

        /// <summary>
        /// Создание объекта "Оформление процедуры".
        /// </summary>
        /// <param name="listObjectClass">Идентификатор класса создаваемого объекта.</param>
        /// <returns>Вновь созданный объект "Оформление процедуры".</returns>
        public ReferenceObject CreateProcedureDecorations(Guid listObjectClass)
        {
            return CreateListObject(RelationKeys.ProcedureDecorations, listObjectClass);
        }

        /// <summary>
        /// Создание объекта "Оформление процедуры".
        /// </summary>
        /// <param name="listObjectClass">Класс создаваемого объекта.</param>
        /// <returns>Вновь созданный объект "Оформление процедуры".</returns>
        public ReferenceObject CreateProcedureDecorations(ClassObject listObjectClass)
        {
            return Links.ToMany[RelationKeys.ProcedureDecorations].LinkReference.CreateReferenceObject(listObjectClass);
        }

        /// <summary>
        /// Параметр "Использовать определённые группы лиц" (получение доступа к параметру).
        /// </summary>
        public BooleanParameter UsingRoles
        {
            get { return this.ParameterValues[FieldKeys.UsingRoles] as BooleanParameter; }
        }

        /// <summary>
        /// Связь "Администраторы" (получение доступа к связи).
        /// </summary>
        public IEnumerable<UserReferenceObject> Administrators
        {
            get { return GetObjects(RelationKeys.Administrators).OfType<UserReferenceObject>(); }
        }

        /// <summary>
        /// Объекты в памяти по связи "Администраторы".
        /// </summary>
        public IEnumerable<UserReferenceObject> StorageAdministrators => this.GetStorageLinkedObjects<UserReferenceObject>(RelationKeys.Administrators);

        #endregion

        #region Инициализация

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ProcedureReferenceObject"/>.
        /// </summary>
        /// <param name="reference">Справочник объектов.</param>
        internal ProcedureReferenceObject(ProceduresReference reference)
            : base(reference)
        {
        }

        /// <summary>
        /// Создает параметры объекта.
        /// </summary>
        /// <returns>Набор параметров объекта.</returns>
        protected override ReferenceObjectParameters CreateParameters()
        {
            return new Parameters(this);
        }

        private sealed class Parameters : ReferenceObjectParameters
        {
            public Parameters(ProcedureReferenceObject owner)
                : base(owner)
            {
            }

            protected override Parameter CreateParameter(ParameterInfo info)
            {
                if (info.Guid == FieldKeys.Duration)
                    return new DurationParameter(this, info);

                return base.CreateParameter(info);
            }
        }

        public StringParameter ProcessName
        {
            get { return (StringParameter)this.ParameterValues[FieldKeys.ProcessName]; }
        }

        /// <summary>
        /// Параметр "Режим отладки" (получение доступа к параметру).
        /// </summary>
        public BooleanParameter IsDebugMode
        {
            get { return (BooleanParameter)this.ParameterValues[FieldKeys.IsDebugMode]; }
        }

        /// <summary>
        /// Параметр "Показать Мастер запуска процедуры перед запуском" (получение доступа к параметру)
        /// </summary>
        public BooleanParameter IsShowWizard
        {
            get { return (BooleanParameter)this.ParameterValues[FieldKeys.IsShowWizard]; }
        }

        /// <summary>
        /// Параметр списка кого не выполнять
        /// </summary>
        public Int32Parameter UseWhiteList 
        { 
            get { return (Int32Parameter)this.ParameterValues[FieldKeys.UseWhiteList]; }
        }

        /// <summary>
        /// Параметр "Способ отправки задач" (получение доступа к параметру).
        /// </summary>
        public Int32Parameter TaskSendModeParameter
        {
            get { return (Int32Parameter)this.ParameterValues[FieldKeys.TaskSendMode]; }
        }
        
        /// <summary>
        /// Параметр "Дает возможность приостановки задачи, созданной процедурой" (получение доступа к параметру).
        /// </summary>
        public BooleanParameter CanSuspendTasks
        {
            get { return (BooleanParameter)this.ParameterValues[FieldKeys.CanSuspendTasks]; }
        }

        /// <summary>
        /// Связь "Разрешается запускать, кроме" (получение доступа к связи).
        /// </summary>
        public OneToManyRelation RunExceptUsersLink => Links.ToMany[RelationKeys.RunExceptUsers];

        /// <summary>
        /// Связь "Разрешается запускать, кроме" (получение доступа к связи).
        /// </summary>
        public ReferenceObjectCollection RunExceptUsers => RunExceptUsersLink.Objects;

        /// <summary>
        /// Объекты в памяти по связи "Разрешается запускать, кроме".
        /// </summary>
        public IEnumerable<UserReferenceObject> StorageRunExceptUsers => this.GetStorageLinkedObjects<UserReferenceObject>(RelationKeys.RunExceptUsers);

        /// <summary>
        /// Параметр "Крайний срок выполнения" (получение доступа к параметру).
        /// </summary>
        public DurationParameter Duration
        {
            get { return this.ParameterValues[FieldKeys.Duration] as DurationParameter; }
        }

        /// <summary>
        /// Параметр "Процедуры, срок которых продлевается (модификации) по исключению" (получение доступа к параметру).
        /// </summary>
        public GuidParameter DurationException
        {
            get { return this.ParameterValues[FieldKeys.DurationException] as GuidParameter; }
        }

        /// <summary>
        /// Параметр "Процедуры, внедряющиеся модификациями по исключению" (получение доступа к параметру).
        /// </summary>
        public GuidParameter NativeException
        {
            get { return this.ParameterValues[FieldKeys.NativeException] as GuidParameter; }
        }

        /// <summary>
        /// Параметр "Фиксировать комментарии и наименование пользователя для задачи из" (получение доступа к параметру).
        /// </summary>
        public ByteParameter RecordCommenstInTask
        {
            get { return this.ParameterValues[FieldKeys.RecordCommenstInTask] as ByteParameter; }
        }

        /// <summary>
        /// Режимы получения комментариев задачи для процедуры.
        /// </summary>
        public enum RecordCommenstInTaskMode : byte
        {
            /// <summary>
            /// Комментарии предыдущей задачи.
            /// </summary>
            PreviousTask = 0,

            /// <summary>
            /// Все комментарии из всех предыдущих задач.
            /// </summary>
            AllPastTasts = 1,

            /// <summary>
            /// Не записывать.
            /// </summary>
            NotAdd = 2,
        }

        /// <summary>
        /// Параметр "Разрешено добавлять/удалять приложения" (получение доступа к параметру).
        /// </summary>
        public BooleanParameter CanChangeAttachments
        {
            get { return (BooleanParameter)this.ParameterValues[FieldKeys.CanChangeAttachments]; }
        }

        /// <summary>
        /// Параметр "На странице "Процедура" показывать вкладку "Маршрутизация"" (получение доступа к параметру).
        /// </summary>
        public BooleanParameter ShowRoutingPage
        {
            get { return (BooleanParameter)this.ParameterValues[FieldKeys.ShowRoutingPage]; }
        }

        /// <summary>
        /// Параметр "На странице "Процедура" показывать вкладку "Результат"" (получение доступа к параметру).
        /// </summary>
        public BooleanParameter ShowResultPage
        {
            get { return (BooleanParameter)this.ParameterValues[FieldKeys.ShowResultPage]; }
        }

        /// <summary>
        /// Параметр "Не перезапускать процедуру с тем же объектом до его завершения" (получение доступа к параметру).
        /// </summary>
        public BooleanParameter DontReRunOnObjects
        {
            get { return (BooleanParameter)this.ParameterValues[FieldKeys.DontReRunOnObjects]; }
        }

        /// <summary>
        /// Параметр "Условие запуска процедуры для объекта согласования" (получение доступа к параметру).
        /// </summary>
        public StringParameter RunCondition
        {
            get { return (StringParameter)this.ParameterValues[FieldKeys.RunCondition]; }
        }

        /// <summary>
        /// Параметр "Хранение данных процесса о (не)используемых переменных процесса" (получение доступа к параметру).
        /// </summary>
        internal StringParameter VariablesData
        {
            get { return this.ParameterValues[FieldKeys.VariablesData] as StringParameter; }
        }

        /// <summary>
        /// Параметр "Хранение данных процесса о обработчиках событий процесса" (получение доступа к параметру).
        /// </summary>
        internal StringParameter EventHandlersData
        {
            get { return this.ParameterValues[FieldKeys.EventHandlersData] as StringParameter; }
        }

        /// <summary>
        /// Параметр "Хранение данных процесса о подстановочных диалогов процесса" (получение доступа к параметру).
        /// </summary>
        internal StringParameter DialogsData
        {
            get { return this.ParameterValues[FieldKeys.DialogsData] as StringParameter; }
        }

        /// <summary>
        /// Параметр "Хранение данных процесса о шаблонах переменных процесса" (получение доступа к параметру).
        /// </summary>
        internal StringParameter VariableTemplatesData
        {
            get { return this.ParameterValues[FieldKeys.VariableTemplatesData] as StringParameter; }
        }

        public CalendarReferenceObject Calendar
        {
            get => GetObject(RelationKeys.Calendar) as CalendarReferenceObject;
            set => SetLinkedObject(RelationKeys.Calendar, value);
        }

        /// <summary>
        /// Получить объект календаря из памяти
        /// </summary>
        public CalendarReferenceObject StorageCalendar => this.GetStorageLinkedObject<CalendarReferenceObject>(RelationKeys.Calendar);

        #endregion

        #region Устаревшие поля и связи

        /// <summary>
        /// Создание объекта "Состояние процедуры".
        /// </summary>
        /// <param name="listObjectClass">Идентификатор класса создаваемого объекта.</param>
        /// <returns>Вновь созданный объект "Состояние процедуры".</returns>
        [Obsolete("Use CreateState")]
        public ReferenceObject CreateProcedureStates(Guid listObjectClass)
        {
            return CreateListObject(RelationKeys.ProcedureStates, listObjectClass);
        }

        /// <summary>
        /// Создание объекта "Состояние процедуры".
        /// </summary>
        /// <param name="listObjectClass">Класс создаваемого объекта.</param>
        /// <returns>Вновь созданный объект "Состояние процедуры".</returns>
        [Obsolete("Use CreateState")]
        public ReferenceObject CreateProcedureStates(ClassObject listObjectClass)
        {
            return Links.ToMany[RelationKeys.ProcedureStates].LinkReference.CreateReferenceObject(listObjectClass);
        }

        /// <summary>
        /// Создание объекта "Ограничение процедуры".
        /// </summary>
        /// <param name="listObjectClass">Идентификатор класса создаваемого объекта.</param>
        /// <returns>Вновь созданный объект "Ограничение процедуры".</returns>
        [Obsolete("Use CreateProcedureReference")]
        public ReferenceObject CreateProcedureReferences(Guid listObjectClass)
        {
            return CreateListObject(RelationKeys.ProcedureReferences, listObjectClass);
        }

        /// <summary>
        /// Создание объекта "Ограничение процедуры".
        /// </summary>
        /// <param name="listObjectClass">Класс создаваемого объекта.</param>
        /// <returns>Вновь созданный объект "Ограничение процедуры".</returns>
        [Obsolete("Use CreateProcedureReference")]
        public ReferenceObject CreateProcedureReferences(ClassObject listObjectClass)
        {
            return Links.ToMany[RelationKeys.ProcedureReferences].LinkReference.CreateReferenceObject(listObjectClass);
        }

        #endregion

        protected const string createProcessEventName = nameof(CreateProcess);

        private readonly object _extendedDataAdapterSync = new object();

        #region Свойства
        /// <summary>
        /// Получает значение переключателя 'что нельзя запускать' или 'кого нельзя запускать'
        /// </summary>
        public bool IsUseBlackList
        {
            // A stored 0 means black-list mode. Any other value reads as white-list.
            get => UseWhiteList.Value == 0;
            set => UseWhiteList.Value = value ? 0 : 1;
        }

        /// <summary>
        /// Получает или задает значения типа TaskSendMode
        /// </summary>
        public TaskSendMode TaskSendMode
        {
            get => (TaskSendMode)this.TaskSendModeParameter.Value;
            set => this.TaskSendModeParameter.Value = (int)value;
        }

        /// <summary>
        /// Получает/Задает значение расположение пункта меню 
        /// </summary>
        public CommandLocations CommandLocationType
        {
            get => (CommandLocations)this.CommandLocation.Value;
            set => this.CommandLocation.Value = (byte)value;
        }

        /// <summary>
        /// Получает или задает значение перечисления RecordCommenstInTaskMode
        /// </summary>
        public RecordCommenstInTaskMode RecordTypeCommenstInTask
        {
            get => (RecordCommenstInTaskMode)this.RecordCommenstInTask.Value;
            set => this.RecordCommenstInTask.Value = (byte)value;
        }

        private Dictionary<Guid, Guid> _map;
        internal Dictionary<Guid, Guid> Map => _map ?? (_map = new Dictionary<Guid, Guid>());

        #endregion

        protected virtual Guid ProcessClass => ProcessesClasses.Process;

        private IProcedureExtendedDataAdapter _extendedDataAdapter;
        internal IProcedureExtendedDataAdapter ExtendedDataAdapter
        {
            get
            {
                // Double-checked lazy creation under a private lock, so concurrent readers share
                // one adapter.
                if (_extendedDataAdapter is null)
                {
                    lock (_extendedDataAdapterSync)
                    {
                        if (_extendedDataAdapter is null)
                        {
                            _extendedDataAdapter = new ProcedureExtendedDataAdapter(this);
                        }
                    }
                }

                return _extendedDataAdapter;
            }
        }

        internal bool IsExtendedDataAdapterInitialized => _extendedDataAdapter != null;

        /// <inheritdoc/>
        public override bool IsModified => base.IsModified || (_extendedDataAdapter?.IsModified ?? false);

        /// <inheritdoc/>
        public override bool IsChanged => base.IsChanged || IsModified;

        public IEnumerable<ProcessEventHandlerCollection> ProcessEventHandlers => ExtendedDataAdapter.GetHandlers(this);

        public ProcessVariableCollection Variables => ExtendedDataAdapter.Variables;

        public DialogDataCollection Dialogs => ExtendedDataAdapter.Dialogs;

        public DialogData RunDialog => ExtendedDataAdapter.RunDialog;

        public Guid RunDialogGuid
        {
            get => ExtendedDataAdapter.RunDialogGuid;
            set => ExtendedDataAdapter.RunDialogGuid = value;
        }

        public VariablesTemplateCollection VariableTemplates => ExtendedDataAdapter.VariableTemplates;

        internal bool LockTablesReload { get; set; }

        /// <summary>
        /// Возвращает контекст запуска процедуры
        /// </summary>
        /// <returns><see cref="CreateProcessContext"/></returns>
        public virtual CreateProcessContext GenerateContext()
        {
            return null;
        }

        /// <summary>
        /// Возвращает установленное название процесса или пустую строку
        /// </summary>
        /// <param name="procedure"><see cref="ProcedureReferenceObject"/></param>
        /// <returns>Название процесса<see cref="string"/></returns>
        public static string GetProcessName(ProcedureReferenceObject procedure)
        {
            if (procedure is null)
            {
                return string.Empty;
            }

            var name = procedure.ProcessName.Value;

            // The fallback name is the procedure name or its Guid, with the current time added. A
            // set process name is used as it is.
            if (string.IsNullOrWhiteSpace(name))

            {
                name = procedure.Name.Value;
                if (string.IsNullOrWhiteSpace(name))
                {
                    name = procedure.Guid.ToString();
                }

                name = $"{name} {DateTime.Now:yyyy-MM-dd HH:mm:ss}";
            }

            return name;
        }

        /// <summary>
        /// Возвращает установленное название процесса или пустую строку.
        /// </summary>
        /// <returns>Название процесса<see cref="string"/></returns>
        public string GetProcessName()
        {
            return GetProcessName(this);
        }

        /// <summary>
        /// Создает новый процесс
        /// </summary>
        /// <param name="context">Контекст запуска процедуры</param>
        /// <returns>Возвращает true если процесс создан без исключений и не была отмена его создания. Иначе false</returns>
        public bool CreateProcess(CreateProcessContext context)
        {
            // The context must use this reference's connection, and the process license is
            // required before any event is raised.
            if (this.Reference.Connection != context.Connection)
            {
                throw new InvalidOperationException("Connection");
            }

            if (!this.Reference.Connection.HasLicense(LicenseFunction.RunProcesses))
            {
                throw new InvalidOperationException(SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.NoLicenseForRunProcessException);
            }
            try
            {
                if (!this.CanUserRunProcess())
                {
                    return false;
                }
                // On the server side, errors are registered and turned into a false result. On the
                // client they are rethrown.
                context.RaiseProcessEvent(createProcessEventName);
            }
            catch (Exception ex)
            {
                ExceptionManager.RegisterException(ex);

                if (DynamicMacro.ExecutionPlace.IsOnServerSide())
                {
                    return false;
                }

                throw;
            }

            // Success also requires the event handlers to have left no exception and no
            // cancellation in the context.
            return context.Exception is null && !context.Canceled;
        }

        /// <summary>
        /// Генерация объекта "Процесс"
        /// <para>Не используйте этот метод напрямую в пользовательском коде!</para>
        /// </summary>
        /// <param name="context"><see cref="CreateProcessContext"/></param>
        /// <returns><see cref="ProcessReferenceObject"/></returns>
        public ProcessReferenceObject GenerateProcess(CreateProcessContext context)
        {
            return this.GenerateProcessCore(context, saveProcess: true);
        }

        /// <summary>
        /// Генерация объекта "Процесс"
        /// </summary>
        /// <param name="context"><see cref="CreateProcessContext"/></param>
        /// <returns><see cref="ProcessReferenceObject"/></returns>
        protected virtual ProcessReferenceObject GenerateProcessCore(CreateProcessContext context, bool saveProcess)
        {
            if (!this.Reference.Connection.HasLicense(LicenseFunction.RunProcesses))
            {
                throw new InvalidOperationException(SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.NoLicenseForRunProcessException);
            }

            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (context.Procedure.IsPrototype)
            {
                throw new InvalidOperationException($"{nameof(context.Procedure)}.{nameof(context.Procedure.IsPrototype)}");
            }

            ProcessReferenceObject process = null;
            try
            {
                var processReference = new ProcessesReference(context.Connection);
                var type = processReference.Classes.Find(this.ProcessClass);
                process = (ProcessReferenceObject)processReference.CreateReferenceObject(type);
                process.AddStorageLinkedObjects(ProcessReferenceObject.Relations.Objects, context.GetObjects());
                this.UpdateProcessName(process, context);
                process.StorageProcedure = context.Procedure;
                if (context.ParentActiveAction is ActiveActionReferenceObject parentActiveAction)
                {
                    process.StorageParentActiveAction = parentActiveAction;
                }
                // Each predefined state executor resolves to a User directly, or, in a workflow
                // context, to the user chosen for that role. Anything else becomes null.
                // ToDictionary throws on duplicate states.
                var executorMap = context.PredefinedExecutors.ToDictionary(pe => pe.State, pe =>
                {
                    var role = pe.Executor;
                    if (role is null)
                    {
                        return null;
                    }
                    if (role is User user)
                    {
                        return user;
                    }
                    if (context is CreateWorkflowContext taskContext)
                    {
                        var item = taskContext.UsedExecutors.FirstOrDefault(e => e.Role == role);
                        if (item is not null)
                        {
                            return item.User;
                        }
                    }
                    return null;
                });

                EventsManager.PredefinedExecutors.Set(process, executorMap);

                if (saveProcess)
                    process.EndChanges();
            }
            catch
            {
                // A process that is still being edited when an error occurs is rolled back, so no
                // half-built object stays open.
                if (process != null && process.Changing)
                    process.CancelChanges();

                throw;
            }

            return process;
        }

        internal virtual void UpdateProcessName(ProcessReferenceObject process, CreateProcessContext context)
        {
            process.Name.Value = context.ProcessName;
        }

        /// <summary>
        /// Может ли запустить текущий процесс пользователь.
        /// </summary>
        /// <returns>True - если может, False - если не может</returns>
        public bool CanUserRunProcess()
        {
            return this.CanUserRunProcess(this.Reference.Connection.ClientView.GetUser());
        }

        /// <summary>
        /// Может ли запустить текущий процесс пользователь.
        /// </summary>
        /// <param name="user">Объект <see cref="User"/>. Проверяемый пользователь</param>
        /// <returns>True - если может, False - если не может</returns>
        public bool CanUserRunProcess(User user)
        {
            if (user is null)
            {
                throw new ArgumentNullException(nameof(user));
            }
            // A disconnected user can never run the procedure.
            if (user.Class.IsDisconnectedUser)
            {
                return false;
            }
            // Checks whether the user belongs to any listed group. In black-list mode
            // (UseWhiteList 0), membership forbids running. Otherwise it is required.
            var result = this.StorageRunExceptUsers
                .Select(u => u.Guid)
                .ToArray()
                .Any(g => ProcessNativeManager.IsObjectInGroup(user, g));

            if (this.IsUseBlackList)
            {
                return !result;
            }
            return result;
        }

        public User[] GetAdministrators()
        {
            // Falls back from the procedure's own administrators to user administrators, then to
            // system administrators, stopping at the first non-empty list.
            var administrators = this.GetProcedureAdministrators();
            if (administrators.Length != 0)
            {
                return administrators;
            }

            var connection = this.Reference.Connection;
            administrators = ProcessNativeManager.GetUsersAdministrators(connection);
            if (administrators.Length != 0)
            {
                return administrators;
            }

            return ProcessNativeManager.GetUsersSystemsAdministrators(connection);
        }

        private User[] GetProcedureAdministrators()
        {
            // Administrators set through a parameter value give an empty list here.
            if (this.GetParameterValue(ProcedureReferenceObject.RelationKeys.Administrators) is not null)
            {
                return Array.Empty<User>();
            }
            var distinctAdministrators = this.StorageAdministrators.TakeArray();

            var result = distinctAdministrators.SelectMany(a => a.GetAllInternalUsers().Where(u => !u.Class.IsDisconnectedUser));

            // The Author role stands for the current user, unless that user is a evretro.
            if (distinctAdministrators.Any(a => a.Guid == WorkflowRole.Author))
            {
                var currentUser = this.Reference.Connection.ClientView.GetUser();
                if (!currentUser.IsSystem)
                {
                    result = result.Union(new []{ currentUser});
                }
            }

            return result.Distinct().ToArray();
        }

        protected override void OnCheckIn(bool keepCheckedOut)
        {
            // Check-in drops all cached links.
            base.Links.Clear();
        }

        protected override bool OnSaving()
        {
            // Runs only when the location or caption changed. A non-empty menu caption combined
            // with either toolbar location is refused with a toolbar icon error.
            if (CommandLocation.IsModified || MenuCaption.IsModified)
            {
                var IsTollbarText = !MenuCaption.IsEmpty;
                if (IsTollbarText)
                {
                    switch (CommandLocationType)
                    {
                        case CommandLocations.Toolbar:
                        case CommandLocations.ContextMenuAndToolbar:
                            IsTollbarText = true;
                            break;
                        default:
                            IsTollbarText = false;
                            break;
                    }
                }

                if (IsTollbarText)
                {
                    throw new InvalidOperationException(SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.ToolbarIconError);
                }
            }

            return true;
        }

        /// <summary>
        /// Находит состояние процесса по его идентификатору <paramref name="objectGuid"/>.
        /// </summary>
        /// <param name="objectGuid">Идентификатор состояния процесса.</param>
        /// <returns>
        /// Состояние процесса либо <see langword="null" />, если такое состояние процесса не найдено.
        /// </returns>
        public StateObject FindState(Guid objectGuid)
        {
            return this.ProcedureStatesReference.Find(objectGuid);
        }

        /// <summary>
        /// Асинхронно находит состояние процесса по его идентификатору <paramref name="objectGuid"/>.
        /// </summary>
        /// <param name="objectGuid">Идентификатор состояния процесса.</param>
        /// <param name="token">Токен для отмены операции.</param>
        /// <returns>
        /// Представляющее собой асинхронную операцию значение задачи, которая содержит состояние процесса либо <see langword="null" />,
        /// если такое состояние процесса не найдено.
        /// </returns>
        public ValueTask<StateObject> FindStateAsync(Guid objectGuid, CancellationToken token = default)
        {
            return this.ProcedureStatesReference.FindAsync(objectGuid, token);
        }

        /// <summary>
        /// Находит переход состояния процесса по его идентификатору <paramref name="objectGuid"/>.
        /// </summary>
        /// <param name="objectGuid">Идентификатор перехода состояния процесса.</param>
        /// <returns>
        /// Переход состояния процесса либо <see langword="null" />, если такой переход не найден.
        /// </returns>
        public BranchObject FindBranch(Guid objectGuid)
        {
            if (objectGuid == Guid.Empty)
            {
                return null;
            }

            // With all branches loaded, the in-memory search is final. Otherwise loaded states are
            // searched first, then the server is queried for the single state that owns the
            // branch.
            if (this.IsBranchesLoaded())
            {
                foreach (var state in this.ProcedureStates)
                {
                    var result = state.StateBranches.FirstOrDefault(b => b.Guid == objectGuid);
                    if (result != null)
                    {
                        return result;
                    }
                }
                return null;
            }

            var stateReference = this.ProcedureStatesReference;
            foreach (var loadedState in stateReference.GetLoadedStates())
            {
                if (!loadedState.BranchesLink.IsEmptyLinkedObjects)
                {
                    var foundBranch = loadedState.BranchesReference.GetLoadedBranches().FirstOrDefault(b => b.Guid == objectGuid);
                    if (foundBranch != null)
                    {
                        return foundBranch;
                    }
                }
            }

            var parameterGroup = stateReference.ParameterGroup;
            var branchRelationGroup = parameterGroup.FindRelation(StateObject.Groups.Branches);

            StateObject owner;
            using (var filter = new Filter(parameterGroup))
            {
                filter.Terms.AddTerm(branchRelationGroup[SystemParameterType.Guid], ComparisonOperator.Equal, objectGuid, branchRelationGroup);
                owner = stateReference.Find(filter, 1, null).FirstOrDefault() as StateObject;
            }

            if (owner is null)
            {
                return null;
            }

            return owner.BranchesReference.Find(objectGuid);
        }

        /// <summary>
        /// Асинхронно находит переход состояния процесса по его идентификатору <paramref name="objectGuid"/>.
        /// </summary>
        /// <param name="objectGuid">Идентификатор перехода состояния процесса.</param>
        /// <param name="token">Токен для отмены операции.</param>
        /// <returns>
        /// Представляющее собой асинхронную операцию значение задачи, которая содержит переход состояния процесса либо <see langword="null" />,
        /// если такой переход не найден.
        /// </returns>
        public async ValueTask<BranchObject> FindBranchAsync(Guid objectGuid, CancellationToken token = default)
        {
            if (objectGuid == Guid.Empty)
            {
                return null;
            }

            if (this.IsBranchesLoaded())
            {
                foreach (var state in this.ProcedureStates)
                {
                    var result = state.StateBranches.FirstOrDefault(b => b.Guid == objectGuid);
                    if (result != null)
                    {
                        return result;
                    }
                }
                return null;
            }

            var stateReference = this.ProcedureStatesReference;
            foreach (var loadedState in stateReference.GetLoadedStates())
            {
                if (!loadedState.BranchesLink.IsEmptyLinkedObjects)
                {
                    var foundBranch = loadedState.BranchesReference.GetLoadedBranches().FirstOrDefault(b => b.Guid == objectGuid);
                    if (foundBranch != null)
                    {
                        return foundBranch;
                    }
                }
            }

            var parameterGroup = stateReference.ParameterGroup;
            var branchRelationGroup = parameterGroup.FindRelation(StateObject.Groups.Branches);

            StateObject owner;
            using (var filter = new Filter(parameterGroup))
            {
                filter.Terms.AddTerm(branchRelationGroup[SystemParameterType.Guid], ComparisonOperator.Equal, objectGuid, branchRelationGroup);
                owner = stateReference.Find(filter, 1, null).FirstOrDefault() as StateObject;
            }

            if (owner is null)
            {
                return null;
            }

            return await owner.BranchesReference.FindAsync(objectGuid, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Находит оформление процесса по его идентификатору <paramref name="objectGuid"/>.
        /// </summary>
        /// <param name="objectGuid">Идентификатор оформления процесса.</param>
        /// <returns>
        /// Оформление процесса либо <see langword="null" />, если такое оформление процесса не найдено.
        /// </returns>
        public DecoratorObject FindDecorator(Guid objectGuid)
        {
            return this.ProcedureDecorationsReference.Find(objectGuid);
        }

        /// <summary>
        /// Асинхронно находит оформление процесса по его идентификатору <paramref name="objectGuid"/>.
        /// </summary>
        /// <param name="objectGuid">Идентификатор оформления процесса.</param>
        /// <param name="token">Токен для отмены операции.</param>
        /// <returns>
        /// Представляющее собой асинхронную операцию значение задачи, которая содержит оформление процесса либо <see langword="null" />,
        /// если такое оформление процесса не найдено.
        /// </returns>
        public ValueTask<DecoratorObject> FindDecoratorAsync(Guid objectGuid, CancellationToken token = default)
        {
            return this.ProcedureDecorationsReference.FindAsync(objectGuid, token);
        }

        public ProcessEventHandlerCollection GetEventHandlers(ReferenceObject referenceObject, ProcessEvent @event)
        {
            return this.ExtendedDataAdapter.GetHandlers(referenceObject, @event);
        }

        public List<ProcedureReferenceObject> GetDependedSubprocedures()
        {
            // The starting procedure is seeded as checked, so it is never listed as its own
            // subprocedure and cycles end.
            var checkedProcedures = new HashSet<ProcedureReferenceObject> { this };
            var procedures = new List<ProcedureReferenceObject>();
            this.GetDependedSubprocedures(checkedProcedures, procedures);
            return procedures;
        }

        private void GetDependedSubprocedures(HashSet<ProcedureReferenceObject> checkedProcedures, List<ProcedureReferenceObject> procedures)
        {
            foreach (var state in this.ProcedureStates.OfType<ProcessInitiationObject>())
            {
                var procedure = state.StorageProcedure;
                if (procedure != null && !checkedProcedures.Contains(procedure))
                {
                    checkedProcedures.Add(procedure);
                    procedures.Add(procedure);
                    procedure.GetDependedSubprocedures(checkedProcedures, procedures);
                }
            }
        }

        /// <summary>
        /// Проверяет существуют ли обработчики событий для <paramref name="referenceObject"/> и <paramref name="event"/>.
        /// </summary>
        /// <param name="referenceObject">Контекст события <see cref="ReferenceObject"/></param>
        /// <param name="event">Событие <see cref="ProcessEvent"/></param>
        /// <returns></returns>
        internal bool HasEventHandlers(ReferenceObject referenceObject, ProcessEvent @event)
        {
            return this.ExtendedDataAdapter.GetHandlers(referenceObject, @event) != null;
        }

        /// <summary>
        /// Метод вызова у контекста вызова обработчиков события исключения
        /// </summary>
        internal virtual void OnException()
        {

        }

        /// <summary>
        /// Метод вызова у контекста вызова обработчиков события предупреждения
        /// </summary>
        internal virtual void OnWarning()
        {

        }

        /// <summary>
        /// Проверяет корректность взаимных связей состояний процедуры.
        /// </summary>
        /// <returns>Результат проверки.</returns>
        public virtual CheckRuleResult CheckStructure()
        {
            var states = ProcedureStates;

            var failures = new List<FailureRuleResultDetail>();

            // Begin and end states are checked first, because the graph walk has nothing to start
            // from or finish at without them. The walk runs only when both exist.
            if (!states.Any(item => item.Class.IsBegin))
            {
                failures.Add(new ProcedureNoStateResultDetail(this, ProcedureStatesReference.Classes.Begin));
            }

            if (!states.Any(item => item.Class.IsEnd))
            {
                failures.Add(new ProcedureNoStateResultDetail(this, ProcedureStatesReference.Classes.End));
            }

            if (failures.Count == 0)
            {
                var checkedStates = new Dictionary<Guid, CheckRuleResult>(states.Length);
                RuleMainParameterManager.Append(Crawlers(this, checkedStates), failures);
            }

            return CheckRuleResult.Get(failures);
        }

        /// <summary>
        /// Получить список установленных групп лиц для текущей процедуры
        /// </summary>
        /// <param name="isOnlyGeneral">Возвращать только общие роли и не возвращать элементы вызывающие рекурсию по мнению CheckStructure</param>
        /// <returns>Итератор <see cref="UserReferenceObject"/> установленных ролей</returns>
        public IEnumerable<UserReferenceObject> GetSetRoles(bool isOnlyGeneral)
        {
            return this.GetSetRoles(new HashSet<Guid>(), isOnlyGeneral);
        }

        /// <summary>
        /// Проверить установлены ли главные параметры процесса 
        /// </summary>
        /// <returns>Возвращает ответ <see cref="CheckRuleResult"/></returns>
        public CheckRuleResult IsMainParametersSet()
        {
            return this.IsMainParametersSet(new HashSet<Guid>(), new Dictionary<Guid, bool>());
        }
       
        /// <summary>
        /// Получить список установленных групп лиц для текущей процедуры
        /// </summary>
        /// <returns>Итератор <see cref="UserReferenceObject"/> установленных ролей</returns>
        private List<UserReferenceObject> GetSelfSetRoles()
        {
            var roles = new List<UserReferenceObject>();
            
            // Only the many-values variant of the administrators parameter, or no parameter at
            // all, allows role groups. Individual users and the Author role are excluded.
            var value = this.GetParameterValues(this).FirstOrDefault(o => o.Parameter == RelationKeys.Administrators);
            if (this.UsingRoles.Value)
            {
                if (value is null || value.SupportManyValues)
                {
                    roles.AddRange(this.StorageAdministrators.Where(u => !u.IsUser && u.Guid != WorkflowRole.Author));
                }
            }

            return roles;
        }
        /// <summary>
        /// Получить список установленных групп лиц для текущей процедуры
        /// </summary>
        /// <param name="checkedItems">Коллекция идентификаторов процесса и их состояний, для того чтобы избежать бесконечной рекурсии</param>
        /// <param name="isOnlyGeneral">Возвращать только общие роли и не возвращать элементы вызывающие рекурсию по мнению CheckStructure</param>
        /// <returns>Итератор <see cref="UserReferenceObject"/> установленных ролей</returns>
        public IEnumerable<UserReferenceObject> GetSetRoles(HashSet<Guid> checkedItems, bool isOnlyGeneral)
        {
            // Guids already visited return empty, which stops recursion through nested procedures.
            if (checkedItems.Contains(this.Guid))
            {
                return Array.Empty<UserReferenceObject>();
            }

            var roles = new List<UserReferenceObject>();
            checkedItems.Add(this.Guid);

            roles.AddRange(this.GetSelfSetRoles());

            roles.AddRange(this.ProcedureStates.OfType<ISupportRoles>().SelectMany(s => s.GetSetRoles(checkedItems, isOnlyGeneral)));

            var result = new List<UserReferenceObject>();
            result.AddRange(roles.Distinct());

            return new ReadOnlyCollection<UserReferenceObject>(result);
        }

        /// <summary>
        /// Проверить установлены ли главные параметры процесса 
        /// </summary>
        /// <param name="checkedItems">Коллекция идентификаторов процесса и их состояний, для того чтобы избежать бесконечной рекурсии</param>
        /// <param name="checkedData">Коллекция идентификаторов групп лиц и результат проверки их на корректность</param>
        /// <returns>Возвращает ответ <see cref="CheckRuleResult"/></returns>
        internal CheckRuleResult IsMainParametersSet(HashSet<Guid> checkedItems, Dictionary<Guid, bool> checkedData)
        {
            // Add returning false means this procedure was already checked higher in the
            // recursion, so it counts as success. The same set also keeps each common dialog from
            // being checked twice.
            if (!checkedItems.Add(this.Guid))
            {
                return CheckRuleResult.Success;
            }

            var failures = new List<FailureRuleResultDetail>();

            RuleMainParameterManager.CheckDocuments(failures, this.StorageDocuments);
            RuleMainParameterManager.CheckUsersInGroup(failures, this, (bool)this.UsingRoles, StorageAdministrators, checkedData);

            foreach (var state in this.ProcedureStates)
            {
                RuleMainParameterManager.Append(state.IsMainParametersSet(checkedItems, checkedData), failures);
            }
            foreach (var dialogData in this.ExtendedDataAdapter.Dialogs.OfType<CommonDialogData>())
            {
                var proceduredialog = dialogData.CommonDialog;
                if (checkedItems.Add(proceduredialog.Guid))
                {
                    RuleMainParameterManager.CheckLockState(proceduredialog, failures);
                }
            }

            return CheckRuleResult.Get(failures);
        
        }

        /// <summary>
        /// Возвращает коллекцию, в котором собраны роли по ключу кода состояния
        /// </summary>
        /// <returns>Коллекция<see cref="Dictionary{TKey,string, TValue}"/> где ключ это Код, а значением являются список состояний в которых он заполнен</returns>
        public IDictionary<string, List<StateObject>> GetRoleStatesMap()
        {
            var dictionary = new Dictionary<string, List<StateObject>>();

            foreach (var parameterValues in this.ExtendedDataAdapter.GetParameters())
            {
                var state = this.FindState(parameterValues.ObjectGuid);
                if (state != null)
                {
                    foreach (var name in parameterValues.SelectMany(sv => sv).OfType<ParameterSetValue>().Select(o => o.RoleName).Distinct().ToArray())
                    {
                        List<StateObject> stateList;
                        if (dictionary.TryGetValue(name, out stateList))
                        {
                            if (!stateList.Contains(state))
                            {
                                stateList.Add(state);
                            }
                        }
                        else
                        {
                            var newStateList = new List<StateObject> { state };
                            dictionary.Add(name, newStateList);
                        }
                    }
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Метод возвращает коллекцию кодов указанных в параметрах <see cref="ParameterSetValue"/> состояний процедуры
        /// </summary>
        /// <returns>Возвращает коллекцию кодов ролей указанных в параметрах <see cref="ParameterSetValue"/> состояний процедуры</returns>
        public string[] GetLinkedRoles()
        {
            return this.ExtendedDataAdapter
                .GetParameters()
                .SelectMany(p => p)
                .SelectMany(p => p)
                .OfType<ParameterSetValue>()
                .Select(p => p.RoleName)
                .Distinct()
                .ToArray();
        }

        /// <summary>
        /// Метод проверяет и возвращает значение указывающее на то что в параметрах процедуры установлены использующиеся роли <see cref="ParameterSetValue"/>
        /// </summary>
        /// <returns>Возвращает значение <see langword="true"/> если в описателях параметрах процедуры установлена
        /// хотя бы одна роль из <see cref="ParameterSetValue"/> иначе возвращает <see langword="false"/></returns>
        public bool HaveRolesInSet()
        {
            return this.ExtendedDataAdapter.GetParameters().SelectMany(p => p).SelectMany(p => p).OfType<ParameterSetValue>().Any();
        }

        internal IDictionary<ISupportRoles, HashSet<UserReferenceObject>> GetSetRolesMap(bool isOnlyGeneral)
        {
            var checkedItems = new HashSet<Guid>();

            var dictionary = new Dictionary<ISupportRoles, HashSet<UserReferenceObject>>();

            // The set is new, so this check always passes. It seeds the set so that states
            // pointing back to this procedure stop.
            if (checkedItems.Add(this.Guid))
            {
                var roles = new HashSet<UserReferenceObject>(this.GetSelfSetRoles());
                if (roles.Count > 0)
                {
                    dictionary.Add(this, roles);
                }

                foreach (var state in this.ProcedureStates.OfType<ISupportRoles>())
                {
                    var currentState = new HashSet<UserReferenceObject>(state.GetSetRoles(checkedItems, isOnlyGeneral));
                    if (currentState.Count > 0)
                    {
                        dictionary.Add(state, currentState);
                    }
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Обход состояний процедуры для проверок связей состояний процедуры.
        /// </summary>
        /// <param name="procedure">Процедура.</param>
        /// <param name="checkedStates">Коллекция обработанных состояний процедур. Ключ - идентификатор состояния процедуры, 
        /// значение - указывает найдены переход на конечное состояние или ошибка.</param>
        /// <returns><see langword="true"/> - правило удовлетворяется данным объектом, 
        /// иначе <see langword="false"/>.</returns>
        static CheckRuleResult Crawlers(ProcedureReferenceObject procedure, Dictionary<Guid, CheckRuleResult> checkedStates)
        {
            // A null procedure counts as success, so initiation states with no procedure attached
            // pass.
            if (procedure is null)
            {
                return CheckRuleResult.Success;
            }

            var procedureGuid = procedure.Guid;
            // The same dictionary holds both procedure Guids and state Guids. Storing the
            // procedure's Guid as Failure before walking it stops recursion through subprocess
            // initiation states that form a cycle between procedures.
            if (checkedStates.TryGetValue(procedureGuid, out var result))
            {
                return result;
            }

            checkedStates.Add(procedureGuid, CheckRuleResult.Failure);

            var states = procedure.ProcedureStates;

            // stopGuids is created once per procedure and shared by all of its begin states.
            var additionalCheckedStates = new HashSet<Guid>();

            var beginStates = states.Where(o => o.Class.IsBegin);
            foreach (var state in beginStates)
            {
                result = Crawlers(states, state, checkedStates, additionalCheckedStates) ?? CheckRuleResult.Success;

                if (!result.IsSuccess)
                {
                    checkedStates[procedureGuid] = result;
                    return result;
                }
            }

            // An end state that is missing from checkedStates was never reached from any begin
            // state, and it is reported by name.
            var noUsedStates = states.Where(o => o.Class.IsEnd && !checkedStates.ContainsKey(o.Guid)).ToArray();
            var noUsedStatesCount = noUsedStates.Length;

            if (noUsedStatesCount > 0)
            {
                var message = new System.Text.StringBuilder();
                foreach (var noUsedState in noUsedStates)
                {
                    message.Append($"\"{noUsedState}\", ");
                }

                // Removes the trailing ", " that the loop leaves after the last name. For example,
                // "\"A\", \"B\", " becomes "\"A\", \"B\"".
                var text = message.ToString();
                if (text.Length > 2)
                {
                    text = text.Substring(0, text.Length - 2);
                }

                var format = noUsedStatesCount > 1 ? SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.StatesNoUsedException : SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.StateNoUsedException;

                result = new FailureRuleResult(new ProcedureFailureRuleResultDetail(procedure, string.Format(format, text)));

                checkedStates[procedureGuid] = result;
                return result;
            }

            // The result is set to success before child procedures are walked, so a cycle that
            // comes back to this procedure reads success rather than Failure.
            result = CheckRuleResult.Success;
            checkedStates[procedureGuid] = result;

            foreach (var state in states.OfType<ProcessInitiationObject>())
            {
                result = Crawlers(state.StorageProcedure, checkedStates) ?? CheckRuleResult.Success;

                if (!result.IsSuccess)
                {
                    checkedStates[procedureGuid] = result;
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Обход состояний процедуры для проверок связей состояний процедуры.
        /// </summary>
        /// <param name="states">Состояния процесса.</param>
        /// <param name="state">Состояние процесса.</param>
        /// <param name="checkedStates">Коллекция обработанных состояний процедур. Ключ - идентификатор состояния процедуры, 
        /// значение - указывает найдены переход на конечное состояние или ошибка.</param>
        /// <param name="stopGuids">Множество идентификаторов состояний процедуры, из которых все исходящие
        /// переходы ведут в никуда.</param>
        /// <returns><see langword="true"/> - правило удовлетворяется данным объектом, 
        /// иначе <see langword="false"/>.</returns>
        private static CheckRuleResult Crawlers(StateObject[] states, StateObject state, Dictionary<Guid, CheckRuleResult> checkedStates, HashSet<Guid> stopGuids)
        {
            // Walks the transition graph depth-first from one state. A state is marked Failure
            // before its branches are visited, so a cycle that comes back to it reads Failure
            // instead of recursing forever. Its final result overwrites that mark when the walk
            // returns.
            var stateGuid = state.Guid;

            // A state already visited returns its cached result. A failed one is also added to
            // stopGuids, so the caller can tell a dead-end loop apart from a real structural
            // error.
            if (checkedStates.TryGetValue(stateGuid, out var result))
            {
                if (!result.IsSuccess && !stopGuids.Contains(stateGuid))
                    stopGuids.Add(stateGuid);
                return result;
            }

            // End states count as success and stop the walk. The Crawlers overload for the
            // procedure relies on their Guids being present in checkedStates to find end states
            // that were never reached.
            if (state.Class.IsEnd)
            {
                result = CheckRuleResult.Success;
                checkedStates.Add(stateGuid, result);
                return result;
            }

            checkedStates.Add(stateGuid, CheckRuleResult.Failure);

            // A non-end state with no outgoing transitions is an error about the empty relation
            // itself, not a missing-exit error.
            if (state.StateBranches.Length == 0)
            {
                result = new FailureRuleResult(new EmptyToManyRelationResultDetail(state, state.BranchesLink.LinkGroup));
                checkedStates[stateGuid] = result;
                return result;
            }

            // LinkState becomes true once any branch points to a state other than this one. If it
            // stays false, every branch loops back to the state itself, which is reported as
            // self-linking.
            bool LinkState = false; //а мы вообще не самопоглощаемся?
            bool LinkStateIsSuccess = false; //найденный правильный путь
            bool LinkStateHaveError = true; //так же чтобы понять есть ли ошибки в затупиковых переходах

            foreach (var branch in state.StateBranches)
            {
                // A branch that targets its own state is skipped. It can neither lead to an exit
                // nor cause a failure.
                if (branch.TargetState != stateGuid)
                {
                    LinkState = true;

                    // The target is looked up only among this procedure's states. A target Guid
                    // with no matching state is reported as an invalid parameter of the branch.
                    var targetState = states.FirstOrDefault(o => o.Guid == branch.TargetState);

                    if (targetState is null)
                    {
                        result = new FailureRuleResult(new FailureRuleResultDetail(
                            string.Format(SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.StateFailureRuleDetailNameFormat, state, state.OwnerProcedure),
                            string.Format(SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.InvalidListObjectParameterException,
                                state.BranchesLink.LinkGroup.Name, branch, branch.TargetState.ParameterInfo.Name)));

                        checkedStates[stateGuid] = result;
                        return result;
                    }

                    result = Crawlers(states, targetState, checkedStates, stopGuids) ?? CheckRuleResult.Success;
                    if (!result.IsSuccess)
                    {
                        // With an empty stopGuids the failure came from a real error below this
                        // state, so it is passed up at once.
                        if (stopGuids.Count == 0)
                        {
                            checkedStates[stateGuid] = result;
                            return result;
                        }
                        else
                        {
                            // A failure that carries details is a concrete error and is passed up.
                            // A failure with no details is the Failure placeholder from a state
                            // still being walked, which means a loop; the search then goes on with
                            // the remaining branches.
                            if (((FailureRuleResult)result).Details.Count != 0)
                            {
                                checkedStates[stateGuid] = result;
                                return result;
                            }
                            else
                            {
                                if (!stopGuids.Contains(stateGuid))
                                {
                                    if (LinkStateHaveError)
                                    {
                                        checkedStates[stateGuid] = result;
                                        LinkStateIsSuccess = true;
                                    }
                                }
                                else
                                {
                                    if (LinkStateHaveError)
                                    {
                                        LinkStateIsSuccess = true;
                                    }
                                    stopGuids.Remove(stateGuid);
                                }
                            }
                        }
                    }
                    else
                    {
                        // One branch reaching an exit is enough. The loop marks are cleared and
                        // LinkStateHaveError is turned off, so placeholder failures from later
                        // branches cannot turn the result back into an error.
                        stopGuids.Remove(stateGuid);
                        LinkStateIsSuccess = false;

                        LinkStateHaveError = false;
                        checkedStates[stateGuid] = result;
                    }
                }
            }

            // Once a path to an exit has been found, loop-only failures seen on this state are
            // dropped.
            if (!LinkStateHaveError)
            {
                LinkStateIsSuccess = false;
                stopGuids.Clear();
            }

            if (LinkState)
            {
                if (!LinkStateIsSuccess)
                {
                    result = CheckRuleResult.Success;
                }
                else
                {
                    // The missing-exit error is raised only when no loop marks remain. While
                    // stopGuids is not empty, the state keeps the placeholder failure, and a state
                    // higher up the chain makes the decision.
                    if (stopGuids.Count == 0)
                    {
                        result = new FailureRuleResult(new ProcedureFailureRuleResultDetail(
                            state.OwnerProcedure, string.Format(SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.NoExitException, state)));
                    }
                }
            }
            else
            {
                result = new FailureRuleResult(new ProcedureFailureRuleResultDetail(
                    state.OwnerProcedure, string.Format(SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.SelfLinkingException, state)));
            }

            checkedStates[stateGuid] = result;
            return result;
        }

        public void ReplaceVariableEntries(ProcessVariable variable, string oldName)
        {
            this.ExtendedDataAdapter.ReplaceVariableEntries(variable, oldName);
        }

        public void RemoveVariable(ProcessVariable variable)
        {
            this.ExtendedDataAdapter.RemoveVariable(variable);
        }

        public void RemoveDialog(DialogData dialogData)
        {
            this.ExtendedDataAdapter.RemoveDialog(dialogData);
        }

        public ParameterValue[] GetParameterValue(ReferenceObject ro, Guid parameterGuid)
        {
            return this.ExtendedDataAdapter.GetParameterValue(ro, parameterGuid);
        }

        public ParameterValue[] GetParameterValue(Guid parameterGuid)
        {
            return this.ExtendedDataAdapter.GetParameterValue(this, parameterGuid);
        }

        public ICollection<ParameterValueCollection> GetParameterValues(ReferenceObject ro)
        {
            return this.ExtendedDataAdapter.GetParameterValues(ro);
        }

        public ParameterValueCollection SetParameterValue(ReferenceObject ro, ProcessParameterInfo parameter, ParameterValue value)
        {
            return this.ExtendedDataAdapter.SetParameterValue(ro, parameter, value);
        }

        public void RemoveParameterValue(ReferenceObject ro, ProcessParameterInfo parameter)
        {
            this.ExtendedDataAdapter.RemoveParameterValue(ro, parameter);
        }

        /// <summary>
        /// Pending adapter changes are cancelled and the adapter is dropped. The next access builds
        /// it again from the stored parameters, which is why reload, save, cancel and delete all
        /// call this.
        /// </summary>
        internal void ClearExtendedDataAdapter()
        {
            _extendedDataAdapter?.CancelChanges();
            _extendedDataAdapter = null;
        }

        #region Методы создания копии

        /// <summary>
        /// Класс, хранящий данные для процесса создания процедуры.
        /// </summary>
        public class CreateChildProcedureData
        {
            /// <summary>
            /// Данные начальных переходов для процесса создания процедуры.
            /// </summary>
            public Dictionary<BranchObject, StateObject> beginings { get; set; }

            /// <summary>
            /// Данные конечных переходов для процесса создания процедуры.
            /// </summary>
            public Dictionary<BranchObject, StateObject> ends { get; set; }

            /// <summary>
            /// Значение минимального х объекта.
            /// </summary>
            public double minXAdd { get; set; }

            /// <summary>
            /// Значение минимального у объекта.
            /// </summary>
            public double minYAdd { get; set; }

            /// <summary>
            /// Значение максимального х объекта.
            /// </summary>
            public double maxXAdd { get; set; }

            /// <summary>
            /// Значение максимального y объекта.
            /// </summary>
            public double maxYAdd { get; set; }

            /// <summary>
            /// Названия переменных процедуры.
            /// </summary>
            public string[] DistinctVariables { get; set; }
        }

        /// <summary>
        /// Копирует значения параметров исходных объектов в их копии и возвращает имена использованных в них переменных.
        /// </summary>
        private static string[] CopyAllParameterValues(ISupportVariableParameters oldSupportedRO, ISupportVariableParameters newSupportedRO, Dictionary<ReferenceObject, ReferenceObject> map)
        {
            var variableNames = new List<string>();

            // Keys are the copies and values are their originals, as RegisterPair stores them. A
            // null original, as with an object without a prototype, is skipped.
            foreach (var newRO in map.Keys)
            {
                var oldRO = map[newRO];

                if (oldRO is null)
                {
                    continue;
                }

                var parameterValues = oldSupportedRO.GetParameterValues(oldRO);

                foreach (var pvc in parameterValues)
                {
                    foreach (var pv in pvc)
                    {
                        if (pv is ParameterVariableValue value)
                        {
                            variableNames.Add(value.VariableName);
                        }

                        // First throws unless the source object has a parameter with the same Guid
                        // and the same many-values flag.
                        newSupportedRO.SetParameterValue(newRO, ParametersProvider.GetParameter(oldRO, pvc.Parameter).First(o => o.SupportManyValues == pvc.SupportManyValues), pv.Copy());
                    }
                }
            }

            // The same variable can be used by many parameters, so duplicates are removed.
            return variableNames.Distinct().ToArray();
        }

        static internal class CreateCopyManager
        {
            /// <summary>
            /// This dictionary is static and has no lock. Each thread works only with its own
            /// entry, keyed by managed thread id.
            /// </summary>
            static readonly System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<ReferenceObject, ReferenceObject>> _maps = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<ReferenceObject, ReferenceObject>>();

            /// <summary>
            /// Pairs are recorded only between Init and Dispose on the same thread, and are
            /// silently dropped outside that window. Adding the same object twice throws.
            /// </summary>
            internal static void RegisterPair(ReferenceObject ro, ReferenceObject prototype)
            {
                var threadId = System.Environment.CurrentManagedThreadId;
                if (_maps.TryGetValue(threadId, out var map))
                    map.Add(ro, prototype);
            }

            internal static void Init()
            {
                var threadId = System.Environment.CurrentManagedThreadId;
                if (_maps.ContainsKey(threadId))
                    throw new InvalidOperationException();

                _maps[threadId] = new System.Collections.Generic.Dictionary<ReferenceObject, ReferenceObject>();
            }

            /// <summary>
            /// Returns the map and always removes the entry for this thread, so Init can be called
            /// again.
            /// </summary>
            internal static System.Collections.Generic.Dictionary<ReferenceObject, ReferenceObject> Dispose()
            {
                var threadId = System.Environment.CurrentManagedThreadId;

                if (!_maps.TryGetValue(threadId, out var map))
                    throw new InvalidOperationException();

                try
                {
                    return map;
                }
                finally
                {
                    _maps.Remove(threadId);
                }
            }

            internal static void RegisterPrototype(ReferenceObject ownerObject)
            {
                var prototypeGuid = Guid.Empty;
                RegisterPrototype(ownerObject, ref prototypeGuid);
            }

            internal static void RegisterPrototype(ReferenceObject ownerObject, ref Guid prototypeData)
            {
                RegisterPair(ownerObject, ownerObject.Prototype);

                if (ownerObject.Prototype is null)
                {
                    return;
                }

                prototypeData = ownerObject.Prototype.Guid;

                ProcedureReferenceObject procedure = ProcessNativeManager.GetProcedure(ownerObject);

                var prototypeGuid = ownerObject.Prototype.Guid;
                // When the procedure is itself a copy, the old-to-new Guid pair is kept in Map and
                // applied in OnBeginChanges. When the object is copied inside its own procedure,
                // the extended data is copied right away.
                if (procedure.Prototype != null)
                {
                    procedure.Map[prototypeGuid] = ownerObject.Guid;
                }
                else if (procedure.Guid == ProcessNativeManager.GetProcedure(ownerObject.Prototype).Guid)
                {
                    procedure.ExtendedDataAdapter.CopyData(new Dictionary<Guid, ReferenceObject>
                    {
                        { prototypeGuid, ownerObject }
                    });
                }
            }
        }

        /// <summary>
        /// Создание дочерней процедуры.
        /// </summary>
        /// <param name="objects">Объекты, которые необходимо поместить в дочернюю процедуру.</param>
        /// <param name="procedure">Дочерняя процедура.</param>
        /// <returns>Класс, хранящий данные для процесса создания процедуры.</returns>
        public CreateChildProcedureData CreateChildProcedure(ICollection<ReferenceObject> objects, out ProcedureReferenceObject procedure)
        {
            if (objects is null)
            {
                throw new ArgumentNullException(nameof(objects));
            }

            if (objects.Count == 0)
            {
                throw new ArgumentOutOfRangeException(SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.DoNotSetCollectionOfObjectsException);
            }

            var _result = new CreateChildProcedureData();

            var procedures = new ProceduresReference(this.Reference.Connection);
            var proceduresType = procedures.Classes.Find(ProceduresClasses.BusinessProcedure);
            // The child is always a business procedure. The cast guards against the class
            // resolving to a different type.
            procedure = procedures.CreateReferenceObject(proceduresType) as BusinessProcedureReferenceObject ?? throw new InvalidOperationException(nameof(procedure));

            var beginsOfChildProcedure = new List<BranchObject>();
            var endsOfChildProcedure = new List<BranchObject>();

            var states = new Dictionary<Guid, Guid>();
            var map = new Dictionary<Guid, StateObject>();
            var mapBranch = new Dictionary<Guid, Guid>();

            double minXofAllStates = double.MaxValue;
            double minYofAllStates = double.MaxValue;
            // There is no running maximum X, because the exception state is placed only by the
            // minimum X and the maximum Y.
            double maxYofAllStates = double.MinValue;

            _result.minXAdd = double.MaxValue;
            _result.minYAdd = double.MaxValue;
            _result.maxXAdd = double.MinValue;
            _result.maxYAdd = double.MinValue;

            var variableGuids = new List<string>();

            var dialogsMap = new Dictionary<Guid, DialogData>();

            // Copies each selected state into the new procedure. Per state, this takes its
            // dialogs, parameter values, event handlers and branch handlers, and gathers the names
            // of the variables they use.
            foreach (var state in objects.OfType<StateObject>())
            {
                // Incoming branches of the selected states become candidates for new begin states,
                // and outgoing branches become candidates for new end states. Branches that appear
                // in both lists run between two selected states, and the set differences below
                // drop them.
                beginsOfChildProcedure.AddRange(state.GetInBranches());
                endsOfChildProcedure.AddRange(state.StateBranches);

                Dictionary<ReferenceObject, ReferenceObject> cloningMap;
                StateObject newState;
                // Init and Dispose bracket CreateCopy so that RegisterPair fills a map from each
                // copied object to its original for this thread. Init throws if a map is already
                // open on the same thread, so these calls must not be nested.
                CreateCopyManager.Init();
                newState = state.CreateCopy((OneToManyTable)procedure.ProcedureStatesLink) as StateObject;
                cloningMap = CreateCopyManager.Dispose();
                if (state is ISupportDialogs supportDialogs)
                {
                    variableGuids.AddRange(this.CopyDialogs(supportDialogs, (ISupportDialogs)newState, procedure, dialogsMap));
                }
                variableGuids.AddRange(CopyAllParameterValues(state, newState, cloningMap));

                foreach (var eventHandlerCollection in state.ProcessEventHandlers)
                {
                    // First throws unless the copy has a handler collection for every event the
                    // source state has.
                    var newStateEventHandlerCollections = newState.ProcessEventHandlers.First(o => o.Event == eventHandlerCollection.Event);
                    foreach (var eventHandler in eventHandlerCollection)
                    {
                        if (eventHandler is ProcessEventVariableHandler handler)
                        {
                            // Handlers whose IsChild is null or false add their variable, so that
                            // variable is copied into the new procedure.
                            if (handler.IsChild is null or false)
                            {
                                variableGuids.Add(handler.Variable.Name);
                            }
                            if (eventHandler is ProcessEventConnectedPropertyVariableHandler connectedPropertyHandler && connectedPropertyHandler.ConnectedProperty is LinkedPropertyInfo lp && lp.SelectCode.StartsWith("Variables"))
                            {
                                variableGuids.Add(lp.Name);
                            }
                        }
                        newStateEventHandlerCollections.Add(eventHandler.Copy());
                    }
                }

                newState.EndChanges();

                // The chained assignments update both the running layout bounds and the bounds
                // stored in the result. The result values cover only the copied states, while the
                // local minima and maxima also include decorations and the begin and end states
                // added later.
                minXofAllStates = _result.minXAdd = Math.Min(minXofAllStates, newState.X);
                minYofAllStates = _result.minYAdd = Math.Min(minYofAllStates, newState.Y);
                _result.maxXAdd = Math.Max(_result.maxXAdd, newState.X);
                maxYofAllStates = _result.maxYAdd = Math.Max(maxYofAllStates, newState.Y);

                states.Add(state.Guid, newState.Guid);
                map.Add(newState.Guid, newState);

                foreach (var branch in newState.StateBranches)
                {
                    // When the clone map has no entry for a branch, the original is matched by
                    // target state and target port. If that also fails, orig is null and the
                    // following line throws.
                    var orig = cloningMap.TryGetValue(branch, out var origInner) ? (BranchObject)origInner : null;
                    if (orig is null)
                    {
                        orig = state.StateBranches.FirstOrDefault(b => b.TargetState.Value == branch.TargetState.Value && b.TargetPort.Value == branch.TargetPort.Value);
                    }

                    foreach (var eventHandlerCollection in orig.ProcessEventHandlers)
                    {
                        var newStateEventHandlerCollections = branch.ProcessEventHandlers.First(o => o.Event == eventHandlerCollection.Event);
                        foreach (var eventHandler in eventHandlerCollection)
                        {
                            newStateEventHandlerCollections.Add(eventHandler.Copy());
                        }
                    }
                    variableGuids.AddRange(this.CopyDialogs(orig, branch, procedure, dialogsMap));
                    mapBranch.Add(orig.Guid, branch.Guid);
                }
            }

            _result.DistinctVariables = variableGuids.Distinct().ToArray();

            // Only variables that the copied objects actually reference, and that exist in this
            // procedure, are cloned into the child procedure.
            foreach (var variables in _result.DistinctVariables)
            {
                var originalVariable = this.Variables.Find(variables);
                if (originalVariable != null)
                {
                    procedure.Variables.Add(originalVariable.Clone());
                }
            }

            foreach (var decoration in objects.OfType<DecoratorObject>())
            {
                var item = decoration.CreateCopy((OneToManyTable)procedure.ProcedureDecorationsLink) as DecoratorObject;
                item.EndChanges();
                minXofAllStates = Math.Min(minXofAllStates, item.X);
                minYofAllStates = Math.Min(minYofAllStates, item.Y);
                maxYofAllStates = Math.Max(maxYofAllStates, item.Y);
            }

            foreach (var state in map)
            {
                state.Value.BeginChanges();

                // Copied branches still point at the Guids of the original states. Targets that
                // were also copied are redirected to their copies, and the rest are deleted. Those
                // deleted branches come back as branches to the new end states further down.
                foreach (var branch in state.Value.StateBranches.Where(o => !map.ContainsKey(o.TargetState)).ToArray())
                {
                    var originalGuid = Guid.Empty;
                    if (!states.TryGetValue(branch.TargetState, out originalGuid))
                    {
                        branch.Delete();
                    }
                    else
                    {
                        branch.BeginChanges();
                        branch.TargetState.Value = originalGuid;
                        branch.EndChanges();
                    }
                }

                state.Value.EndChanges();
            }

            _result.beginings = new Dictionary<BranchObject, StateObject>();
            // A branch that comes in from outside gets a new begin state placed where its source
            // state was, so the diagram keeps its layout.
            foreach (var beginBranch in beginsOfChildProcedure.Except(endsOfChildProcedure))
            {
                _result.beginings.Add(beginBranch, null);
            }

            _result.ends = new Dictionary<BranchObject, StateObject>();
            foreach (var endBranch in endsOfChildProcedure.Except(beginsOfChildProcedure))
            {
                _result.ends.Add(endBranch, null);
            }

            foreach (var branch in _result.beginings.Keys.ToArray())
            {
                StateObject beginInProcedure = procedure.ProcedureStatesReference.CreateReferenceObject(procedure.ProcedureStatesReference.Classes.Find(StateTypes.Keys.Begin));

                var item = branch.CreateCopy((OneToManyTable)beginInProcedure.BranchesLink) as BranchObject;
                // Redirects the copied begin branch to the copy of its target. When no copy
                // exists, the target Guid is left unchanged.
                if (states.TryGetValue(branch.TargetState, out var val))
                {
                    item.TargetState.Value = val;
                }
                item.EndChanges();

                var parent = branch.MasterObject as StateObject;

                beginInProcedure.X.Value = parent.X;
                beginInProcedure.Y.Value = parent.Y;
                beginInProcedure.Width.Value = parent.Width;
                beginInProcedure.Height.Value = parent.Height;
                beginInProcedure.Name.Value = string.Format("{0}: {1}", SelroLia.DOCs.Resources.Strings.Texts.FromCaption, parent.Name);
                beginInProcedure.LayerNumber.Value = parent.LayerNumber;

                beginInProcedure.EndChanges();

                minXofAllStates = Math.Min(minXofAllStates, beginInProcedure.X);
                minYofAllStates = Math.Min(minYofAllStates, beginInProcedure.Y);
                maxYofAllStates = Math.Max(maxYofAllStates, beginInProcedure.Y);

                _result.beginings[branch] = beginInProcedure;
                mapBranch.Add(branch.Guid, item.Guid);
            }

            foreach (var branch in _result.ends.Keys.ToArray())
            {
                var originalGuid = Guid.Empty;
                // Only outgoing branches whose source state was copied get a new end state. The
                // others are skipped.
                if (!states.TryGetValue(branch.MasterObject.Guid, out originalGuid))
                {
                    continue;
                }

                var stateInMap = branch.GetTargetState();
                if (stateInMap is null)
                {
                    throw new InvalidOperationException(SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.ListObjectNotFoundText);
                }

                var endInProcedure = procedure.ProcedureStatesReference.CreateReferenceObject(procedure.ProcedureStatesReference.Classes.End);

                endInProcedure.X.Value = stateInMap.X;
                endInProcedure.Y.Value = stateInMap.Y;
                endInProcedure.Width.Value = stateInMap.Width;
                endInProcedure.Height.Value = stateInMap.Height;
                endInProcedure.Name.Value = string.Format("{0}: {1}", SelroLia.DOCs.Resources.Strings.Texts.OnText, stateInMap.Name);
                endInProcedure.LayerNumber.Value = stateInMap.LayerNumber;

                endInProcedure.EndChanges();

                minXofAllStates = Math.Min(minXofAllStates, endInProcedure.X);
                minYofAllStates = Math.Min(minYofAllStates, endInProcedure.Y);
                maxYofAllStates = Math.Max(maxYofAllStates, endInProcedure.Y);

                StateObject original;
                if (!map.TryGetValue(originalGuid, out original))
                {
                    throw new InvalidOperationException(SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.ListObjectNotFoundText);
                }

                original.BeginChanges();

                var branchInProcedure = branch.CreateCopy((OneToManyTable)original.BranchesLink) as BranchObject;
                branchInProcedure.SetTargetState(endInProcedure);

                branchInProcedure.EndChanges();

                original.EndChanges();

                _result.ends[branch] = endInProcedure;
                mapBranch[branch.Guid] = branchInProcedure.Guid;
            }

            // An exception state is always added, placed at the left edge and bottom of the copied
            // area.
            var exceptionState = procedure.ProcedureStatesReference.Classes.Exception;
            StateObject exception = procedure.ProcedureStatesReference.CreateReferenceObject(exceptionState);

            exception.X.Value = minXofAllStates;
            exception.Y.Value = maxYofAllStates;
            exception.Name.Value = exceptionState.Name;

            exception.EndChanges();

            // Shifts everything so that the smallest X and Y become 0. For example, states at X
            // 300 and 500 move to 0 and 200. Branch geometry is cleared because its stored points
            // would no longer match the moved states.
            if (minXofAllStates != 0 || minYofAllStates != 0)
            {
                foreach (var state in procedure.ProcedureStates)
                {
                    state.BeginChanges();

                    state.X.Value -= minXofAllStates;
                    state.Y.Value -= minYofAllStates;

                    foreach (var branch in state.StateBranches)
                    {
                        branch.BeginChanges();
                        branch.Geometry.Value = string.Empty;
                        branch.EndChanges();
                    }

                    state.EndChanges();
                }

                foreach (var decoration in procedure.ProcedureDecorations)
                {
                    decoration.BeginChanges();

                    decoration.X.Value -= minXofAllStates;
                    decoration.Y.Value -= minYofAllStates;

                    decoration.EndChanges();
                }
            }

            // Replaces references to the Guids of the original branches with those of the new
            // branches. Branches between copied states, new begin branches, and new end branches
            // all map here.
            foreach (var state in procedure.ProcedureStates)
            {
                state.ChangeEntries(mapBranch);
            }

            return _result;
        }



        public void Load(bool loadOnlyUnloadedRelations = false)
        {
            // When the branches are already loaded, only a system connection reloads the state
            // parameters. Otherwise states and their branches are filled in one pass.
            if (this.IsBranchesLoaded())
            {
                if (Reference.Connection.IsSystem)
                {
                    this.LoadStates();
                }
                return;
            }
            var settings = Reference.LoadSettings.Clone();

            var statesSettings = (LoadSettings)settings.AddRelation(RelationKeys.ProcedureStates);
            ProcedureLoadSettings.FillStatesParameters(statesSettings);
            statesSettings.AddRelation(StateObject.Groups.Branches);

            RelationTree.Fill(this, settings, false, loadOnlyUnloadedRelations);
        }
        public async ValueTask LoadAsync(bool loadOnlyUnloadedRelations = false, CancellationToken token = default)
        {
            if (this.IsBranchesLoaded())
            {
                if (Reference.Connection.IsSystem)
                {
                    await this.LoadStatesAsync(token).ConfigureAwait(false);
                }
                return;
            }
            var settings = Reference.LoadSettings.Clone();

            var statesSettings = (LoadSettings)settings.AddRelation(RelationKeys.ProcedureStates);
            ProcedureLoadSettings.FillStatesParameters(statesSettings);
            statesSettings.AddRelation(StateObject.Groups.Branches);

            await RelationTree.FillAsync(this, settings, false, loadOnlyUnloadedRelations, token).ConfigureAwait(false);
        }

        private bool IsBranchesLoaded()
        {
            if (this.ProcedureStatesLink.IsLoaded)
            {
                return this.ProcedureStates.All(s =>
                {
                    var link = s.BranchesLink;
                    // Branch links count as loaded when either their Ids or their objects are
                    // present.
                    return link.IsLinkedObjectIdsLoaded || link.IsLoaded;
                });
            }
            return false;
        }

        private void LoadStates()
        {
            LoadSettings settings = this.ProcedureStatesReference.LoadSettings;
            ProcedureLoadSettings.FillStatesParameters(settings);

            RelationTree.Load(this.ProcedureStates, settings);
        }
        private async ValueTask LoadStatesAsync(CancellationToken token)
        {
            LoadSettings settings = this.ProcedureStatesReference.LoadSettings;
            ProcedureLoadSettings.FillStatesParameters(settings);

            await RelationTree.LoadAsync(this.ProcedureStates, settings, false, false, default, null, token).ConfigureAwait(false);
        }
        #endregion

        private string[] CopyDialogs(ISupportDialogs oldObject, ISupportDialogs newObject, ProcedureReferenceObject newProcedure,
            Dictionary<Guid, DialogData> dialogsMap)
        {
            var variableNames = new List<string>();

            var commonDialogs = oldObject.Dialogs.Select(o => o.Dialog).OfType<DialogData>();
            foreach (var dialogData in commonDialogs)
            {
                // A dialog that several copied objects share is created only once in the new
                // procedure, through dialogsMap.
                if (!dialogsMap.TryGetValue(dialogData.Guid, out var newDialogData))
                {
                    var dialogGuid = Guid.NewGuid();
                    // Finds dialog placeholders that refer to this procedure. The text in the last
                    // bracket is taken as a variable name. The layout is then copied with this
                    // procedure's Guid replaced by the child's.
                    var pattern = $@"\[{Guid.Empty}\].\[{Guid.Empty}\].\[{this.Guid}\].\[.+?\]";
                    var regex = new System.Text.RegularExpressions.Regex(pattern);

                    foreach (var guidOfVariable in regex.Matches(dialogData.LayoutXml)
                        .OfType<System.Text.RegularExpressions.Match>()
                        .SelectMany(m => m.Captures.OfType<System.Text.RegularExpressions.Capture>().Select(o => o.Value))
                        .ToArray())
                    {
                        variableNames.Add(guidOfVariable.Split('.').Last().TrimStart('[').TrimEnd(']'));
                    }

                    newDialogData = new DialogData(newProcedure.Dialogs, dialogGuid, dialogData.Name, null, dialogData.LayoutXml.Replace(Guid.ToString(), newProcedure.Guid.ToString()));
                    newProcedure.Dialogs.Add(newDialogData);

                    dialogsMap.Add(dialogData.Guid, newDialogData);
                }

                newObject.Dialogs.Add(new DialogUsing(newDialogData));
            }

            foreach (var dialogData in oldObject.Dialogs.OfType<SystemDialogUsing>())
            {
                newObject.Dialogs.Add(dialogData.Clone());
            }

            return variableNames.ToArray();
        }

        /// <summary>
        /// Returns a collection of status ID/-status pairs for which active executor are selected.
        /// </summary>
        /// <returns><see cref="Dictionary{TKey,TValue}"/>.</returns>
        public Dictionary<Guid, StateObject> GetStatesWithActiveExecutor()
        {
            return this.GetStatesWithActiveExecutor(new HashSet<Guid>());
        }
        private Dictionary<Guid, StateObject> GetStatesWithActiveExecutor(HashSet<Guid> checkedItems)
        {
            var result = new Dictionary<Guid, StateObject>();
            if (checkedItems.Add(this.Guid))
            {
                this.FillStatesWithActiveExecutor(result, checkedItems);
            }
            return result;
        }
        private void FillStatesWithActiveExecutor(Dictionary<Guid, StateObject> stateMap, HashSet<Guid> checkedItems)
        {
            foreach (var state in ProcedureStatesReference.FindByClasses(StateTypes.Keys.Work, StateTypes.Keys.Exception))
            {
                // Exception states, and work states whose executor-check type is 1, are collected.
                // Initiation states add their subprocedure's states, and the shared set stops
                // cycles.
                if (state is not WorkObject workState
                    || workState.CheckExecutorType.Value == 1)
                {
                    stateMap[state.Guid] = state;
                }
            }
            foreach (var state in ProcedureStatesReference.FindByClass<ProcessInitiationObject>(StateTypes.Keys.ProcessInitiation))
            {
                var procedure = state.StorageProcedure;
                if (procedure is not null)
                {
                    var items = procedure.GetStatesWithActiveExecutor(checkedItems);
                    foreach (var item in items)
                    {
                        stateMap[item.Key] = item.Value;
                    }
                }
            }
        }


        /// <summary>
        /// Получает коллекцию объектов в которых настроено определение конкретного исполнителя
        /// </summary>
        /// <returns><see cref="ISupportIndirectExecutor"/>[].</returns>
        public ISupportIndirectExecutor[] GetObjectsWithIndirectExecutorSelection()
        {
            var result = new List<ISupportIndirectExecutor>();
            foreach (var state in this.ProcedureStates)
            {
                if (state is ISupportIndirectExecutor itemObject)
                {
                    result.Add(itemObject);
                }
                else if (state is DeliveryObject deliveryObject)
                {
                    result.AddRange(deliveryObject.Messages.OfType<ISupportIndirectExecutor>());
                }
                else if (state is SignObject signObject)
                {
                    result.AddRange(signObject.Signs.OfType<ISupportIndirectExecutor>());
                }
            }
            return result.ToArray();
        }

        protected override void OnBeginChanges(bool isAdded)
        {
            base.OnBeginChanges(isAdded);

            // For a copy, Map swaps every prototype Guid for the new Guid in the extended data and
            // in state entries, and includes the procedure's own Guid. Map is cleared afterwards,
            // so each pass applies the pairs only once.
            if (this.Prototype is ProcedureReferenceObject proceduray)
            {
                if (isAdded)
                {
                    ProcedureCopyManager.UpdateExtendedParameters(this, proceduray);
                }

                if (this.Map.Count is not 0)
                {
                    this.Map[this.Prototype.Guid] = this.Guid;
                    this.ExtendedDataAdapter.ChangeData(this.Map);
                    foreach (var state in this.ProcedureStates)
                    {
                        state.ChangeEntries(this.Map);
                    }
                }
            }
            this.Map.Clear();

            // The extended data starts editing only for objects that already exist.
            if (!isAdded)
            {
                this.ExtendedDataAdapter.BeginChanges();
            }
        }

        protected override bool OnApplyingChanges(bool endChanges)
        {
            // Extended data is applied before the base apply. Administrators set as a role set
            // turn off UsingRoles.
            this._extendedDataAdapter?.ApplyChanges(endChanges);

            var administrators = this.GetParameterValue(RelationKeys.Administrators);
            if (administrators is not null && administrators.OfType<ParameterSetValue>().Any())
            {
                UsingRoles.Value = false;
            }

            return base.OnApplyingChanges(endChanges);
        }

        private void ClearCache()
        {
            this.ClearExtendedDataAdapter();
        }

        protected override void OnReloadObject(bool throwOnError, bool lockObject)
        {
            base.OnReloadObject(throwOnError, lockObject);
            this.ClearCache();
        }

        protected override void OnReloadParameters()
        {
            base.OnReloadParameters();
            this.ClearCache();
        }

        protected override void OnSave(bool isAdded)
        {
            base.OnSave(isAdded);
            this.ClearCache();
        }

        protected override void OnCancelChanges(bool isAdded, ReferenceObject prototype)
        {
            base.OnCancelChanges(isAdded, prototype);
            this.ClearCache();
        }

        protected override void OnDelete()
        {
            base.OnDelete();
            this.ClearCache();
        }
    }
}
