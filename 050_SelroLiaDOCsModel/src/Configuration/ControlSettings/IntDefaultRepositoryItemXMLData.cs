namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    using System.ComponentModel;

    /// <summary>
    /// Представляет данные конфигурации для <see cref="DevExpress.XtraEditors.TextEdit"/>, редактор которого предназначен для ввода целых чисел
    /// </summary>
    public class IntDefaultRepositoryItemXMLData : SelroliaRepositoryItemXMLData
    {
        #region Конструкторы
        /// <summary>
        /// Конструктор
        /// </summary>
        public IntDefaultRepositoryItemXMLData()
        {
            // No bounds are set by default. Both Use flags start as true, so a bound takes effect
            // as soon as a value is given.
            int? nullableInteger = null;
            this.MaxValue = nullableInteger;
            this.MinValue = nullableInteger;
            this.UseMinValue = this.UseMaxValue = true;
        }
        #endregion
        #region Свойства
        /// <summary>
        /// Максимальное значение для свойства <see cref="DevExpress.XtraEditors.BaseEdit.EditValue">BaseEdit.EditValue</see>
        /// </summary>
        [DefaultValue(null)]
        public int? MaxValue { get; set; }

        /// <summary>
        /// Минимальное значение для свойства <see cref="DevExpress.XtraEditors.BaseEdit.EditValue">BaseEdit.EditValue</see>
        /// </summary>
        [DefaultValue(null)]
        public int? MinValue { get; set; }

        /// <summary>
        /// Флаг, указывающий на необходимость использование минимального значения
        /// </summary>
        [DefaultValue(true)]
        public bool UseMinValue { get; set; }

        /// <summary>
        /// Флаг, указывающий на необходимость использование максимального значения
        /// </summary>
        [DefaultValue(true)]
        public bool UseMaxValue { get; set; }
        #endregion
    }
}
