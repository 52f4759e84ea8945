using SelroLia.DOCs.Model.Configuration.Dialogs;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.ObjectSearch.FormulaTypes
{
    /// <summary>
    /// Настройки выбора объектов справочника или документа.
    /// Для вариантов выбора <see cref="ObjectSearchFormulaSelectMode.UsualList"/>.
    /// Для вариантов выбора <see cref="ObjectSearchFormulaSelectMode.Hierarchical"/> бывают только одна область отбора. 
    /// В этом случае первый путь одной из областей отобора это путь к родителю в иерархии объекта.
    /// </summary>
    public sealed class ObjectSearchSettings
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="searchAreas">Области отбора</param>
        /// <param name="columns">Пути, по которым формируются значения колонок в списке выбора объекта</param>
        public ObjectSearchSettings(
            ObjectSearchAreaSettings[] searchAreas,
            PathColumnInfo[] columns
        )
        {
            // Both arrays are stored by reference, without copying or null checks. Columns is a
            // readonly field rather than a property.
            SearchAreas = searchAreas;
            Columns = columns;
        }

        /// <summary>
        /// Области отбора
        /// </summary>
        public ObjectSearchAreaSettings[] SearchAreas { get; }

        /// <summary>
        /// Пути, по которым формируются значения колонок в списке выбора объекта
        /// Для каждой колонки можно указать флаг <see cref="PathColumnInfo.IsVisibleDefault"/>
        /// - показывать или нет колонку в списке выбора по умолчанию.
        /// По умолчанию пользователь может сам изменить отображение колонки
        /// Однако, если флаг <see cref="PathColumnInfo.IsVisibleForce"/> не null, то отображение 
        /// колонки не может быть изменено пользователем.
        /// </summary>
        public readonly PathColumnInfo[] Columns;
    }
}
