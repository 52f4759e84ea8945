using SelroLia.PdmFramework.Repository;

namespace SelroLia.PdmFramework.RecycleBin
{
    /// <summary>API PDMRecycleBin.dll.</summary>
    public interface IRecycleBin
    {
        /// <summary>Визуальная часть рабочего окна, в котором отображаются удаленные файлы.</summary>
        IRecycleBinControl CreateControl();
    }

    /// <summary>
    /// Визуальная часть рабочего окна, в котором отображаются удалённые файлы
    /// </summary>
    public interface IRecycleBinControl
    {
        /// <summary>Окно.</summary>
        System.Windows.Forms.Control Control { get; }

        /// <summary>Иконка.</summary>
        System.Drawing.Icon Icon { get; }

        /// <summary>Закрыть окно.</summary>
        void Close();
    }
}
