using SelroLia.DOCs.IoC.Infrastructure.Enums.Columns;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Settings;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns
{
    /// <summary>
    /// Column appearance, together with plain serializable copies of it.
    /// </summary>
    public interface IAppearanceColumnSettings
    {
        #region Interface

        /// <summary>
        /// Выравнивание по вертикали
        /// </summary>
        TextAlignment TextVerticalAlignment { get; set; }

        /// <summary>
        /// Выравнивание по горизонтали
        /// </summary>
        TextAlignment TextHorizontalAlignment { get; set; }

        /// <summary>
        /// Тип фиксации
        /// </summary>
        FixStyle FixStyle { get; set; }

        /// <summary>
        /// Редактирование по месту
        /// </summary>
        InplaceEditType InplaceEdit { get; set; }

        /// <summary>
        /// Заголовок
        /// </summary>
        string CustomCaption { get; set; }

        /// <summary>
        /// Фиксированная ширина колонки
        /// </summary>
        bool FixWidth { get; set; }

        /// <summary>
        /// Сохранять значение сразу
        /// </summary>
        bool ImmediatePosting { get; set; }

        #endregion Interface

        #region Serializable properties

        /// <summary>
        /// Enum values stored as int for serialization; keep them in step with the typed
        /// properties.
        /// </summary>
        int SerializableVerticalAlignment { get; set; }

        int SerializableHorizontalAlignment { get; set; }

        int SerializableFixedStyle { get; set; }

        /// <summary>
        /// Colours stored as strings; their format is not defined here.
        /// </summary>
        string SerializableBackground { get; set; }

        string SerializableForeground { get; set; }

        int SerializableInplaceEdit { get; set; }

        /// <summary>
        /// Stored as int, which may hold more than two states.
        /// </summary>
        int SerializableAllowTextWrapping { get; set; }

        #endregion Serializable properties
    }
}
