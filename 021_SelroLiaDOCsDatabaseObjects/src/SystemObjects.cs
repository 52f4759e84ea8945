using System;

namespace SelroLia.DOCs.DatabaseObjects
{
    /// <summary>
    /// Набор идентификаторов объектов, которые определяются системой. 
    /// </summary>
    public static class SystemObjects
    {
        /// <summary>
        /// An explicit static constructor makes this registration run once, on first access to any
        /// member of this class, before any identifier below is read.
        /// </summary>
        static SystemObjects()
        {
            // Registers this assembly with the alias helper. Code that resolves aliases before
            // anything touches SystemObjects will not see this assembly's entries.
            Database.AliasByPlatformHelper.AddAssembly(typeof(SystemObjects).Assembly);
        }

        /// <summary>Идентификатор класса "Администратор"</summary>
        public static readonly Guid AdiministratorClass = new Guid("0BC8A939-2914-4E79-9621-3E03C39B9C31");

        /// <summary>Идентификатор класса "Отключенный пользователь"</summary>
        public static readonly Guid DisconnectedUserClass = new Guid("43BCAFC5-9F4F-48EF-ACB2-2C0177AD1A7C");

        /// <summary>Идентификатор группы пользователей "Администраторы"</summary>
        public static readonly Guid AdiministratorsGroup = new Guid("23652BB9-627C-41DF-A285-876202E69E15");

        /// <summary>Идентификатор класса Пользователь</summary>
        /// <remarks>Документы и объекты справочников этого класса могут быть пользователями системы. Класс абстрактный, 
        /// фактические сущности созданы для него подклассов («Администратор», «Системный пользователь» и т.п.) </remarks>
        public static readonly Guid UserClass = new Guid("E280763E-CE5A-4754-9A18-DD17554B0FFD");

        /// <summary>Идентификатор класса "Внешний пользователь"</summary>
        public static readonly Guid ExternalUserClass = new Guid("0CD9D71D-E1E3-490A-87D4-526BAD216B21");

        /// <summary>Идентификатор объекта «Администратор»</summary>
        public static readonly Guid AdiministratorObject = new Guid("de7e295e-303d-43b2-8486-f39da3d4eee0");

        /// <summary>Идентификатор объекта «Системный пользователь»</summary>
        public static readonly Guid EvreTro = new Guid("DF7EA1FF-E22C-4152-89E5-1175CA068C8F");

        /// <summary>Идентификатор параметра Пользователи, содержит информацию о настройках пользователя сервера</summary>
        public static readonly Guid UserParameters = new Guid("1A78CC76-8DD0-4263-98E7-D6525813E89C");

        /// <summary>Идентификатор поля "Конфигурация пользователя"</summary>
        public static readonly Guid UserPersonalParameters = new Guid("bf6bfd9e-8c8e-4e3c-b171-f56d176dda99");

        /// <summary>Идентификатор параметра "Полное имя", содержит информацию о полном имени пользователя</summary>
        public static readonly Guid UserFullName = new Guid("beb2d7d1-07ef-40aa-b45b-23ef3d72e5aa");

        /// <summary>Идентификатор поля "Логин"</summary>
        public static readonly Guid LoginField = new Guid("42C81C2B-7354-46AA-9547-0F1A93E9D4E1");

        /// <summary>Идентификатор поля "Мастер-пароль"</summary>
        public static readonly Guid MasterPasswordField = new Guid("bd31a90e-4c7d-44a1-aa49-a2c1187e978a");

        /// <summary>Идентификатор поля "Пароль"</summary>
        public static readonly Guid PasswordField = new Guid("5aac6ba5-4178-4d24-9ed1-ce1836ad112d");

        /// <summary>Уникальный идентификатор поля "Дата окончания действия пароля"</summary>
        public static readonly Guid PasswordExpirationDateField = new Guid("a9843504-dd09-4281-a701-ace472cd6c8b");

        /// <summary>Идентификатор поля "Идентификатор пользователя"</summary>
        public static readonly Guid UserSidField = new Guid("7ac986dd-cbb4-4c0b-819e-7bdaa756c6a8");

        /// <summary>Идентификатор поля Идентификатор пользователя (только Windows-авторизация)</summary>
        public static readonly Guid UserSidOnlyField = new Guid("af1b3a39-a7a0-44b2-ad97-099c81fe9c28");

        /// <summary>
        /// Идентификатор поля «Настройки почты пользователя»
        /// </summary>
        public static readonly Guid UserMailSettingsField = new Guid("984b83dd-3134-46d9-b20d-2f00baab06e1");

        /// <summary>Идентификатор поля «Автор в рабочих процессах»</summary>
        public static readonly Guid WorkflowAuthor = new Guid("68781b9e-5325-4e34-a239-6c6488ac9905");

        /// <summary>Идентификатор класса «Мастер-сервер данных»</summary> 
        public static readonly Guid MasterDataServerClass = new Guid("79fa745e-0d1a-44c8-be0e-36356e319621");

        /// <summary>Идентификатор параметра «Описание мастер-сервера данных»</summary> 
        public static readonly Guid MasterDataServerDescription = new Guid("203bac8f-8487-4bf6-b634-0d70a477801d");

        /// <summary>Идентификатор параметра «Название глобального параметра»</summary>
        public static readonly Guid GlobalParametersName = new Guid("13B49885-87C9-412E-BBC3-E5E76D4F9F25");

        /// <summary>Идентификатор параметра «Логическое значение глобального параметра»</summary>
        public static readonly Guid GlobalParametersBooleanValue = new Guid("30114FDB-964F-439F-BAD2-893EF406BF38");

        /// <summary>
        /// Идентификатор поля «Вариантные»
        /// </summary>
        public static readonly Guid CharacteristicObjectsIsVariable = new Guid("317afdb7-f64a-4980-bc24-56d4b5c38028");
    }
}
