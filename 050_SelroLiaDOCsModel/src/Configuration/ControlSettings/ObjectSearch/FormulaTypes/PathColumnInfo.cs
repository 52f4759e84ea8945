using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.ObjectSearch.FormulaTypes
{
    /// <summary>
    /// Путь колонки для выбора объекта
    /// </summary>
    public sealed class PathColumnInfo
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="systemColumn">Переменная <see cref="ObjectSearchSystemColumnType"/> </param>
        /// <param name="isVisibleDefault"> Выводить ли колонку по умолчанию</param>
        /// <param name="isVisibleForce">Если не null, то пользователь не может изменить отображение колонки </param>
        public PathColumnInfo(ObjectSearchSystemColumnType systemColumn, bool isVisibleDefault, bool? isVisibleForce)
        {
            // A system column has no path. ToString relies on SystemColumn not being None in this
            // case.
            Path = null;
            IsVisibleDefault = isVisibleDefault;
            IsVisibleForce = isVisibleForce;
            SystemColumn = systemColumn;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="path">Путь, по которому выставляется значение в колонку</param>
        /// <param name="isVisibleDefault">Выводить ли колонку по умолчанию</param>
        /// <param name="isVisibleForce">Если не null, то пользователь не может изменить отображение колонки </param>
        public PathColumnInfo(ReferencePath path, bool isVisibleDefault, bool? isVisibleForce)
        {
            // A path column always reports SystemColumn None, so ToString shows the path.
            Path = path;
            IsVisibleDefault = isVisibleDefault;
            IsVisibleForce = isVisibleForce;
            SystemColumn = ObjectSearchSystemColumnType.None;
        }

        /// <summary>
        /// Переменная <see cref="ObjectSearchSystemColumnType"/> 
        /// </summary>
        public ObjectSearchSystemColumnType SystemColumn { get; }

        /// <summary>
        /// Путь, по которому выставляется значение в колонку
        /// </summary>
        public ReferencePath Path { get; }

        /// <summary>
        /// Выводить ли колонку по умолчанию
        /// </summary>
        public bool IsVisibleDefault { get; }

        /// <summary>
        /// Если не null, то пользователь не может изменить отображение колонки 
        /// </summary>
        public bool? IsVisibleForce { get; }
        /// <inheritdoc/>
        public override string ToString()
        {
            // For system columns this returns the literal text "SystemColumn", not the enum value.
            // For path columns Path must be non-null.
            return SystemColumn != ObjectSearchSystemColumnType.None ? $"{nameof(SystemColumn)}" : Path.ToString();
        }
    }
}
