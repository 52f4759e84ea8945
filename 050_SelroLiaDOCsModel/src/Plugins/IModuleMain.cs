using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources.Images;

namespace SelroLia.DOCs.Model.Plugins
{
    /// <summary>
    /// Entry point of a plugin library. RegisterPlugin registers it, and the two callbacks let it
    /// adjust visual representations as they are created.
    /// </summary>
    public interface IPluginLibrary
    {
        /// <summary>
        /// Метод регистрирования библиотеки плагинов в PluginStorage.
        /// </summary>
        void RegisterPlugin();

        /// <summary>
        /// Метод вызывается классами, которые используют интерфейс IModelVisualRepresentation (ModelGraphics, ModelAnalies ...),
        /// при создании объекта, в котором можно изменить свойства в зависимости от своих настроек.
        /// </summary>
        /// <param name="VisualRepresentation">Объект, который реализует интерфейс IModelVisualRepresentation</param>
        void OnCreatingVisualRepresentation(IModelVisualRepresentation VisualRepresentation);
        
        /// <summary>
        /// Метод вызывается классами, которые используют интерфейс IReferenceVisualRepresentation (ModelGraphics, ModelAnalies ...),
        /// при создании объекта, в котором можно изменить свойства в зависимости от своих настроек.
        /// </summary>
        /// <param name="reference">Справочник, для которого создается объект IReferenceVisualRepresentation</param>
        /// <param name="VisualRepresentation">Объект, который реализует интерфейс IModelVisualRepresentation</param>
        void OnCreatingReferenceVisualRepresentation(Reference reference, IModelVisualRepresentation VisualRepresentation);
    }

    /// <summary>
    /// Размер иконки
    /// </summary>
    public enum IconSize
    {
        /// <summary>
        /// 16 x 16 пикселей
        /// </summary>
        Size16 = 16,

        /// <summary>
        /// 24 x 24 пикселей
        /// </summary>
        Size24 = 24,

        /// <summary>
        /// 32 x 32 пикселей
        /// </summary>
        Size32 = 32,

        /// <summary>
        /// 48 x 48 пикселей
        /// </summary>
        Size48 = 48,

        /// <summary>
        /// 64 x 64 пикселей
        /// </summary>
        Size64 = 64,

        /// <summary>
        /// 128 x 128 пикселей
        /// </summary>
        Size128 = 128,

        /// <summary>
        /// 256 x 256 пикселей
        /// </summary>
        Size256 = 256,
    }
}
