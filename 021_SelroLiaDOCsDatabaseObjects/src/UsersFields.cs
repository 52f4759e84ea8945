using System;

namespace SelroLia.DOCs.DatabaseObjects
{
	/// <summary>
	/// Содержит список идентификаторов полей главного справочника "Пользователи".
	/// </summary>
	public static class UsersFields
	{
	    /// <summary>Идентификатор поля "Полное имя"</summary>
		public static readonly Guid FullName = new Guid("BEB2D7D1-07EF-40AA-B45B-23EF3D72E5AA");

        /// <summary>Идентификатор поля "Описание"</summary>
        public static readonly Guid Description = new Guid("c96c2bbf-8563-47c0-8842-a1e2cc42092a");

        /// <summary>Идентификатор поля "Конфигурация пользователя"</summary>
        public static readonly Guid ClientConfiguration = new Guid("605608c3-8410-4cb3-8932-64b36b903b36");

        /// <summary> "Пол"</summary>
        public static readonly Guid Sex = new Guid("69AFB207-CB47-4D4C-B482-9565320E2256");

        /// <summary> "Фотография"</summary>
        public static readonly Guid Photo = new Guid("C3813063-EDE2-45B8-925C-7B09E7D83687");

        /// <summary>"Фамилия"</summary>
        public static readonly Guid LastName = new Guid("76A97C36-F2D6-49AD-ABB0-F5FDC91C071B");

        /// <summary>"Имя"</summary>
        public static readonly Guid FirstName = new Guid("0F3B4B68-72D6-4376-8258-F41A512CAC73");

        /// <summary>"Отчество"</summary>
        public static readonly Guid Patronymic = new Guid("6D5A1CE6-59FC-4D1C-9B1F-67980695EDC0");

        /// <summary>"Сокращенное имя"</summary>
        public static readonly Guid ShortName = new Guid("00E19B83-9889-40B1-BEF9-F4098DD9D783");

        /// <summary>"День рождения"</summary>
        public static readonly Guid Birthday = new Guid("5BA4B32F-A189-47AC-802A-E8D03220CCA9");

        /// <summary>"Дата окончания действия пароля"</summary>
        public static readonly Guid PasswordExpirationDate = new Guid("a9843504-dd09-4281-a701-ace472cd6c8b");

        /// <summary>"Логин"</summary>
        public static readonly Guid Login = new Guid("42C81C2B-7354-46AA-9547-0F1A93E9D4E1");

        /// <summary>"Идентификатор пользователя"</summary>
        public static readonly Guid SID = new Guid("7ac986dd-cbb4-4c0b-819e-7bdaa756c6a8");

        /// <summary>"Пароль"</summary>
        public static readonly Guid Password = new Guid("5AAC6BA5-4178-4D24-9ED1-CE1836AD112D");


        /// <summary> "Служебный телефон"</summary>
        public static readonly Guid BusinessPhone = new Guid("21BAB9DE-CFBF-4870-BB9E-D0855D0A5C4A");

        /// <summary> "Внутренний телефон"</summary>
        public static readonly Guid InternalPhone = new Guid("65F7E888-F2FA-471E-98EA-125802CA7D25");

        /// <summary> "Сотовый телефон"</summary>
        public static readonly Guid MobilePhone = new Guid("3686CD58-D837-4707-ABD2-8EC7F9410E75");

        /// <summary> "Факс"</summary>
        public static readonly Guid Fax = new Guid("1DA394A2-3FC4-4E3A-943D-DC9E1457AFD7");

        /// <summary> "Домашний телефон"</summary>
        public static readonly Guid HomePhone = new Guid("FF8B90CD-D396-43FD-93A6-ED6A03AE1878");

        /// <summary> "Электронная почта"</summary>
        public static readonly Guid EMail = new Guid("E17261A6-3082-4D2A-8FDE-4AEE7156EE80");

        /// <summary> Идентификатор поля Идентификатор пользователя (только Windows-авторизация)</summary>
        public static readonly Guid SIDOnly = new Guid("af1b3a39-a7a0-44b2-ad97-099c81fe9c28");

        /// <summary> "Изображение подписи пользователя"</summary>
        public static readonly Guid SignatureImage = new Guid("4af0e216-71de-4040-8622-99281d8054bb");

        /// <summary>"Квалификация"</summary>
        public static readonly Guid Qualification = new Guid("75d314a4-6bf9-441c-a4a1-1184deaecf1b");

        /// <summary>"Кадровый номер"</summary>
        public static readonly Guid Number = new Guid("c750b669-e335-48ab-b369-d91b34c15c14");

        /// <summary>
        /// Идентификатор поля «Настройки почты пользователя»
        /// </summary>
        public static readonly Guid MailSettings = new Guid("984b83dd-3134-46d9-b20d-2f00baab06e1");

        /// <summary>
        /// Идентификатор поля «Способ рассылки»
        /// </summary>
        public static readonly Guid MailSendType = new Guid("0aede98d-00b7-4512-9a04-80d143ac9c21");

        /// <summary>
        /// Идентификатор поля «Текущее рабочее место»
        /// </summary>
        public static readonly Guid SharedWorkspace = new Guid("c2cc6bfc-5d71-4ed1-8cc8-27e2a099e0c7");

        /// <summary>
        /// Идентификатор поля «Первый рабочий день»
        /// </summary>
        public static readonly Guid FirstWorkDay = new Guid("5B0B8D92-E0F6-4CBC-BBFA-BB071E07206B");
    }
}
