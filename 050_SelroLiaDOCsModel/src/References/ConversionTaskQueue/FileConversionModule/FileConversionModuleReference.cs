using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.ConversionTaskQueue.FileConversionModule
{
    /// <summary>
    /// Справочник "Модули конвертации".
    /// </summary>
    public class FileConversionModuleReference : SpecialReference<FileConversionModuleReferenceObject>
    {
        /// <summary>
        /// Идентификатор справочника "Модули конвертации".
        /// </summary>
        public static readonly Guid ReferenceId = new Guid("d063cd9a-b772-40b9-851f-cfd84470517c");

        /// <summary>
        /// Идентификатор стандартного модуля конвертации SelroLia CAD.
        /// </summary>
        private readonly Guid _selroliaCadConversionModule = new Guid("376faacb-c18f-49a7-9133-a32ebe2525d5");
        
        /// <summary>
        /// Создает объект типа <see cref="FileConversionModuleReference"/> и привязывает его к указанному соединению.
        /// </summary>
        /// <param name="connection">Соединение, с которым связывается справочник.</param>
        public FileConversionModuleReference(
            ServerConnection connection)
            : base(connection, ReferenceId)
        {
        }
        
        private FileConversionModuleReference(
            ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        /// <summary>
        /// Корректно типизированное свойство для получения списка классов объектов.
        /// </summary>
        public new FileConversionModuleTypes Classes
        {
            get => (FileConversionModuleTypes)base.Classes;
        }

        /// <summary>
        /// Добавляет новый объект в справочник.
        /// </summary>
        /// <param name="name">Название объекта.</param>
        /// <param name="path">Путь к сервису конвертации.</param>
        /// <param name="description">Описание объекта.</param>
        /// <returns>Созданный объект справочника "Модули конвертации".</returns>
        public FileConversionModuleReferenceObject Add(
            string name,
            string path,
            string description)
        {
            // An empty string is rejected the same way as null, and both raise
            // ArgumentNullException.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }
            
            if (Classes == null)
            {
                throw new System.InvalidOperationException(nameof(Classes) + " is null");
            }

            FileConversionModuleType fileConversionModuleType = Classes.Find(FileConversionModuleTypes.Keys.FileConversionModuleReferenceObject);

            FileConversionModuleReferenceObject referenceObject = CreateReferenceObject(fileConversionModuleType);
            referenceObject.Name.Value = name;
            referenceObject.Path.Value = path;
            // A null description is stored as an empty string; name and path are required.
            referenceObject.Description.Value = description ?? string.Empty;

            // The new module is committed right away, so it is saved when Add returns.
            referenceObject.EndChanges();

            return referenceObject;
        }

        /// <summary>
        /// Получает объект модуля конвертации SelroLia CAD по умолчанию.
        /// </summary>
        /// <returns>Объект модуля конвертации SelroLia CAD по умолчанию.</returns>
        public SelroLiaCadConversionModuleReferenceObject GetDefaultSelroLiaCadConversionModule()
        {
            // This returns null when the object is missing or is not the SelroLia CAD subtype.
            return Find(_selroliaCadConversionModule) as SelroLiaCadConversionModuleReferenceObject;
        }

        /// <inheritdoc />
        protected override FileConversionModuleReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            // Any other class type yields null instead of an object.
            if (!(classObject is FileConversionModuleType fileConversionModuleType))
            {
                return null;
            }

            // The SelroLia CAD check comes first so that its classes get the specialised object
            // rather than the base one.
            if (fileConversionModuleType.IsSelroLiaCadConversionModuleReferenceObject)
            {
                return new SelroLiaCadConversionModuleReferenceObject(this);
            }

            return new FileConversionModuleReferenceObject(this);
        }

        /// <summary>
        /// Класс, необходимый для создания справочника.
        /// </summary>
        public class Factory : SpecialReferenceFactory<FileConversionModuleReference, FileConversionModuleTypes>
        {
            internal Factory()
            {
            }

            /// <inheritdoc />
            public override FileConversionModuleReference CreateReference(
                ParameterGroup masterGroup)
            {
                return new FileConversionModuleReference(masterGroup);
            }

            /// <inheritdoc />
            public override FileConversionModuleTypes CreateClassTree(
                ParameterGroup masterGroup)
            {
                return new FileConversionModuleTypes(masterGroup);
            }
        }
    }
}
