using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SelroLia.PdmFramework.Product;
using SelroLia.PdmFramework.WorkSession.PMI;

namespace SelroLia.PdmFramework.WorkSession
{
    /// <summary>
    /// Assembly work session: structure tree, icons, commands, temporary annotations and settings.
    /// </summary>
    public interface IWorkSession
    {
        Guid Id { get; }

        /// <summary> Название сборки. </summary>
        String Name { get; }

        /// <summary>
        /// Flag returned by the session.
        /// </summary>
        Boolean IsLinearAssembly { get; }

        /// <summary>
        /// Словарь с иконками объектов компоновки
        /// Ключ - ID ассоциации с объектом (ObjectTypeAssociation.Id), Значение - массив байтов content (ObjectIcon.Content)
        /// </summary>
        Dictionary<int, byte[]> ObjectIcons { get; }

        /// <summary>
        /// Хранилище иконок 
        /// Ключ - ID иконки ObjectIcon.Id, значение - Объект Icon 
        /// </summary>
        Dictionary<Guid, byte[]> IconsStorage { get; }

        /// <summary>
        /// Command service of the session.
        /// </summary>
        IWorkSessionCommandService CommandService { get; }

        /// <summary>
        /// Configuration settings gateway of the session.
        /// </summary>
        IConfigurationSettingsGateway ConfigurationSettings { get; }

        /// <summary> Возвращает структуру сборки. </summary>
        IWorkObjectItem GetStructure();

        /// <summary>
        /// Raised when the structure of the session changes.
        /// </summary>
        event EventHandler StructureChanged;

        /// <summary> Возвращает объект родительской структуры. </summary>
        IWorkObjectItem GetFromParentStructure();

        /// <summary> Сохраняет изменения в структуре сборки. </summary>
        void SaveStructureChanges();

        /// <summary>
        /// The owner window is passed in for any dialogs shown on close.
        /// </summary>
        void Close(IWin32Window owner);

        /// <summary>
        /// Temporary annotations belong to the session, not to an item; compare
        /// IWorkObjectItem.AddPmi.
        /// </summary>
        PmiData AddTemporaryPmi(Guid pmiId, Guid type, byte[] data);

        ICollection<PmiData> GetTemporaryPmi();

        void DeleteTemporaryPmi(Guid pmiId);

        /// <summary>
        /// Settings are an opaque byte array; GetSettings returns what SaveSettings stored.
        /// </summary>
        void SaveSettings(byte[] settings);

        byte[] GetSettings();
    }
}
