/*
 * Event arguments carrying the single column whose change is being reported.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns
{
    public interface IColumnChangedEventArgs
    {
        /// <summary>
        /// Измененная колонка
        /// </summary>
        IColumnViewModel Column { get; }
    }
}
