namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Settings for the one-to-many multi-selector. Both buttons and menu flags default to true
    /// through property initializers, and these run before the constructor body.
    /// </summary>
    public class OneToManyMultiSelectorControlData : SelroliaRepositoryItemXMLData
    {
		#region ParameterPath

        /// <summary>
        /// Gets or sets a <see cref="string"/> value.
        /// </summary>
        [DefaultValue("")]
        public string ParameterPath { get; set; }

		#endregion
		#region PopupViewId

        /// <summary>
        /// Возвращает или задает значение, определяющее тип объекта, для которого строится таблица
        /// </summary>
        [DefaultValue(typeof(Guid), "00000000-0000-0000-0000-000000000000")]
        public Guid PopupViewId { get; set; }
        #endregion
        #region ShowContextMenu

        /// <summary>
        /// Возвращает или задает значение, определяющее использовать ли контекстное меню
        /// </summary>
        [DefaultValue(true)]
        public bool ShowContextMenu { get; set; } = true;
        #endregion
        #region ShowSelectObjectButton

        /// <summary>
        /// Возвращает или задает значение, определяющее показывать ли кнопку выбора объекта
        /// </summary>
        [DefaultValue(true)]
        public bool ShowSelectObjectButton { get; set; } = true;
        #endregion

        public OneToManyMultiSelectorControlData()
        {
            // Null path and empty view id mean nothing has been chosen yet. The path default
            // attribute is "", so null and "" may serialize differently.
            this.ParameterPath = null;
            this.PopupViewId = Guid.Empty;
        }
    }
}
