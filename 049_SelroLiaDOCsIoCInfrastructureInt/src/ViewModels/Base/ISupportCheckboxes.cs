using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    /// <summary>
    /// Checkbox display and automatic checking of children whose parents are checked.
    /// </summary>
    public interface ISupportCheckboxes
    {
        /// <summary>
        /// Отображение чекбоксов
        /// </summary>
        bool ShowCheckboxes { get; set; }
        /// <summary>
        /// Выделение всех, чьи родители являются выделенными
        /// </summary>
        bool CheckboxesAutoSelection { get; set; }
    }
}
