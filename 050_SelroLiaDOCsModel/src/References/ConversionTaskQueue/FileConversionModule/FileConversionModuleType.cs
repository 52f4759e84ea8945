using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.ConversionTaskQueue.FileConversionModule
{
    /// <summary>
    /// Класс объектов справочника "Модули конвертации".
    /// </summary>
    public class FileConversionModuleType : ClassObject
    {
        internal FileConversionModuleType(FileConversionModuleTypes owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Список классов объектов, включая данный класс.
        /// </summary>
        public new FileConversionModuleTypes Classes
        {
            get => (FileConversionModuleTypes)base.Classes;
        }

        /// <summary>
        /// Данный класс является классом объектов справочника "Модули конвертации"?
        /// </summary>
        public bool IsFileConversionModuleReferenceObject
        {
            // IsInherit makes this true for the given class and for classes derived from it.
            get => IsInherit(FileConversionModuleTypes.Keys.FileConversionModuleReferenceObject);
        }

        /// <summary>
        /// Данный класс является классом объектов стандартного модуля конвертации SelroLia CAD?
        /// </summary>
        public bool IsSelroLiaCadConversionModuleReferenceObject
        {
            // CreateReferenceObjectForClass uses this check to choose
            // SelroLiaCadConversionModuleReferenceObject.
            get => IsInherit(FileConversionModuleTypes.Keys.SelroLiaCadConversionModuleReferenceObject);
        }
    }
}
