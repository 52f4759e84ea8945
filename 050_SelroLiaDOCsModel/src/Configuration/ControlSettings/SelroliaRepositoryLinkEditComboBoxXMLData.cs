using System.Xml.Serialization;
using SelroLia.DOCs.Model.Structure;
namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    using System.ComponentModel;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Resources.Strings;

    /// <summary>
    /// Данные для управляющего элемента типа ComboBox
    /// </summary>
    public class SelroliaRepositoryLinkEditComboBoxXMLData : SelroliaRepositoryItemXMLData
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public SelroliaRepositoryLinkEditComboBoxXMLData()
        {
            // Constructor defaults mirror the DefaultValue attributes so that XmlSerializer, which
            // omits values equal to DefaultValue, restores the same state on load. IsLinkControl
            // starts true here although its attribute says false, so a true value is never written
            // and a false one is.
            Editable = true;
            SeparatorPath = "\\";
            AllowClear = true;
            IsLinkControl = true;
            AllowSelectFromDialog = true;
        }

        /// <summary>
        /// [SourceParameter] - Guid параметра справочника
        /// </summary>
        [DefaultValue("")]
        public string ReferenceGuid { get; set; }

        /// <summary>
        /// [SourceParameter] - неактивный параметр. Было Guid картотеки, в которой находится отбор для выбора значения из отбора
        /// </summary>
        [DefaultValue("")]
        public string ReferenceFilterGuid { get; set; }

        /// <summary>
        /// Guid параметра, который, будучи заданным в отборе, определяет множество элементов справочника, в котором должен
        /// быть найден выбранный пользователем объект. Является необходимым, если отбор применяется
        /// </summary>
        [DefaultValue("")]
        public string ParameterGuid { get; set; }

        /// <summary>
        /// Флаг того, что пользователь может редактировать строку объекта
        /// </summary>
        [DefaultValue(true)]
        public bool Editable { get; set; }

        /// <summary>
        /// Флаг того, что именно путь объекта будет сохраняться в параметре
        /// </summary>
        [DefaultValue(false)]
        public bool SavePath { get; set; }

        /// <summary>
        /// Уровень, начиная с которого будет редактироваться путь, если путь будет сохранятся в параметре
        /// </summary>
        [DefaultValue(0)]
        public int LevelPath { get; set; }

        /// <summary>
        /// Разделитель пути, если путь будет сохранятся в параметре
        /// </summary>
        [DefaultValue("\\")]
        public string SeparatorPath { get; set; }

        /// <summary>
        /// [Не используется] - ссылочный контрол (Приоритет отдан, для более гибого использования, параметру Parameter)
        /// </summary>
        [DefaultValue(false)]
        public bool IsLinkControl { get; set; }

        /// <summary>
        /// Флаг того, что в контроле выполняется быстрый поиск объекта при вводе
        /// </summary>
        [DefaultValue(false)]
        public bool AutoComplete { get; set; }

        /// <summary>
        /// Режим открытия отбора в контроле. Необходимо, если нужно для каждого объекта отдельно, выбирать, какие отборы
        /// использовать при выборе объекта из отбора
        /// </summary>
        [DefaultValue(false)]
        public bool PrototypeMode { get; set; }

        /// <summary>
        /// Название шаблона отбора, который содержит описание настроек для контрола PopupContent вызываемого для выбора объекта
        /// из справочника
        /// </summary>
        [DefaultValue("")]
        public string PopupContentViewName { get; set; }

        /// <summary>
        /// Возможность очистить содержимое контрола
        /// </summary>
        [DefaultValue(true)]
        public bool AllowClear { get; set; }

        /// <summary>
        /// Возможность выбрать значение из отбора. Зависит от того, зарегистрирован у параметра, любой отбор, или отбор
        /// для выбранной картотеки, или неактивный параметр
        /// </summary>
        [DefaultValue(true)]
        public bool AllowSelectFromDialog { get; set; }
        /// <summary>
        /// Не используется
        /// </summary>

        [XmlIgnore]
        public override ParameterInfo Parameter
        {
            // The getter only forwards to the base; the override exists for the setter's side
            // effect.
            get
            {
                return base.Parameter;
            }

            // Assigning a parameter clears IsLinkControl, so the parameter takes priority over the
            // link flag. XmlIgnore keeps this out of the XML, so deserialization never triggers
            // the reset.
            set
            {
                IsLinkControl = false;
                base.Parameter = value;
            }
        }

        /// <inheritdoc />
        public override bool Validate(bool throwOnError = true)
        {
            // A reference guid is required. With throwOnError false the method returns false
            // instead of throwing, and the base checks run only after this one passes.
            if (string.IsNullOrEmpty(ReferenceGuid))
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new System.InvalidOperationException(Messages.ReferenceNotSelectedError);
            }

            return base.Validate(throwOnError);
        }
    }
}
