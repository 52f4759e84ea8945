using System;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.ConversionTaskQueue.FileConversionModule
{
    /// <summary>
    /// Объект справочника "Модули конвертации".
    /// </summary>
    public class FileConversionModuleReferenceObject : SpecialReferenceObject<FileConversionModuleReference>
    {
        /// <summary>
        /// Наименования полей объекта справочника "Модули конвертации".
        /// </summary>
        public static class FieldKeys
        {
            /// <summary>
            /// Название модуля конвертации.
            /// </summary>
            public static readonly Guid Name = new Guid("0f249440-ce2d-4b9f-a4e9-d76ec5913b90");

            /// <summary>
            /// Путь к модулю конвертации.
            /// </summary>
            public static readonly Guid Path = new Guid("1358d1ed-844b-4785-829d-f8aaae62c5ca");

            /// <summary>
            /// Описание модуля конвертации.
            /// </summary>
            public static readonly Guid Description = new Guid("15774865-9020-4ff2-93af-b41226559b89");

            /// <summary>
            /// Параметр определения пути к исполняемому файлу конвертора в системном реестре.
            /// </summary>
            public static readonly Guid PathInRegistry = new Guid("0702fa1e-2efe-4508-b775-4c123f89dd97");

            /// <summary>
            /// Параметр совместимости с версией CAD-системы для конвертации модели на сервере конвертации.
            /// </summary>
            public static readonly Guid CADVersionFrom = new Guid("aad0d632-154c-4bf2-bb97-c00d4e6d1e9d");

            /// <summary>
            /// Параметр совместимости с версией CAD-системы, в формат которой необходимо конвертировать модель.
            /// </summary>
            public static readonly Guid CADVersionTo = new Guid("76ceead2-948c-4685-bab7-1328eafc1950");

            /// <summary>
            /// Тайм-аут конвертации.
            /// </summary>
            public static readonly Guid ConversionTimeoutMinutes = new Guid("e54d1739-e87a-46e9-91b0-deda2da6f9cc");

            /// <summary>
            /// Максимальное кол-во попыток конвертации объекта.
            /// </summary>
            public static readonly Guid MaxConversionAttempts = new Guid("4a69379c-12c8-4b89-b1e7-5121edb00caf");

            /// <summary>
            /// Количество воркеров конвертации.
            /// </summary>
            public static readonly Guid WorkerCount = new Guid("ae011dd6-e566-4b5c-9ed4-ebf3b911952f");
        }

        /// <summary>
        /// Ключи отношений объекта справочника "Модули конвертации".
        /// </summary>
        public static class RelationKeys
        {
			/// <summary>
			/// Конфигурации конвертации.
			/// </summary>
			public static readonly Guid LinkToConversionModule = new Guid("14f3bc66-dbb5-4d4c-80c0-f1599321ad13");

            /// <summary>
			/// Правила интеграции приложений.
			/// </summary>
			public static readonly Guid LinkApplicationIntegrationConfigurationRules = new Guid("56e16323-bf6c-4785-84cd-4a2c814d1586");
		}

        internal FileConversionModuleReferenceObject(
            FileConversionModuleReference reference)
            : base(reference)
        {
        }

        /// <summary>
        /// Класс объекта справочника "Модули конвертации".
        /// </summary>
        public new FileConversionModuleType Class
        {
            get => (FileConversionModuleType)base.Class;
        }

        /// <summary>
        /// Название модуля конвертации.
        /// </summary>
        public StringParameter Name => (StringParameter)this[FieldKeys.Name];

        /// <summary>
        /// Путь к исполняемому файлу модуля конвертации.
        /// </summary>
        public StringParameter Path => (StringParameter)this[FieldKeys.Path];

        /// <summary>
        /// Описание модуля конвертации.
        /// </summary>
        public StringParameter Description => (StringParameter)this[FieldKeys.Description];

        /// <summary>
        /// Тайм-аут конвертации.
        /// </summary>
        public Int32Parameter ConversionTimeoutMinutes => (Int32Parameter)this[FieldKeys.ConversionTimeoutMinutes];

        /// <summary>
        /// Максимальное кол-во попыток конвертации объекта.
        /// </summary>
        public ByteParameter MaxConversionAttempts => (ByteParameter)this[FieldKeys.MaxConversionAttempts];

        /// <summary>
        /// Количество воркеров конвертации.
        /// </summary>
        public ByteParameter WorkerCount => (ByteParameter)this[FieldKeys.WorkerCount];

        /// <summary>
        /// Модуль конвертации.
        /// </summary>
        public ReferenceObject LinkToConversionModule
        {
            get => GetObject(RelationKeys.LinkToConversionModule);
            set => SetLinkedObject(RelationKeys.LinkToConversionModule, value);
        }
    }
}
