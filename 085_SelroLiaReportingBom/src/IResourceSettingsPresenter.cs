namespace SelroLia.Reporting.Bom
{
    /// <summary>
    /// Описывает класс, осуществляющий открытие настроек ресурса для отчётов визуализации .NET.
    /// </summary>
    public interface IResourceSettingsPresenter
    {
        /// <summary>
        /// Открывает настройки ресурса для группы отчётов визуализации .NET.
        /// </summary>
        /// <param name="group">Группа</param>
        void Show(BomGroup group);
    }

}
