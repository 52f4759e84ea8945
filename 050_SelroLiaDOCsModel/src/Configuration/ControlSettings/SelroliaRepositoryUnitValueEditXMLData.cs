using System.ComponentModel;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    /// <summary>Управляющий элемент типа Редактируемый текст значения с единицей измерения</summary>
    public class SelroliaRepositoryUnitValueEditXMLData : SelroliaRepositoryItemXMLData
    {
        /// <summary>
        ///  Конструктор по умолчанию
        /// </summary>
        public SelroliaRepositoryUnitValueEditXMLData()
        {
            // DataSource starts at 0 and the buttons start visible, matching the DefaultValue
            // attributes so these values are omitted from serialized XML.
            DataSource = 0;
            ParameterPath = string.Empty;
            StoreInBaseUnit = false;
            ShowChooseButton = true;
            ShowClearButton = true;
        }
        /// <summary> Источник данных </summary>
        [DefaultValue(0)]
        public int DataSource { get; set; }

        /// <summary> Путь к параметру </summary>
        [DefaultValue("")]
        public string ParameterPath { get; set; }

        /// <summary> Хранить в базовой единице измерения </summary>
        [DefaultValue(false)]
        public bool StoreInBaseUnit { get; set; }

        /// <summary> Показывать кнопку "Выбрать объет из списка" </summary>
        [DefaultValue(true)]
        public bool ShowChooseButton { get; set; }

        /// <summary> Показывать кнопку "Очистить значение" </summary>
        [DefaultValue(true)]
        public bool ShowClearButton { get; set; }
    }
}
