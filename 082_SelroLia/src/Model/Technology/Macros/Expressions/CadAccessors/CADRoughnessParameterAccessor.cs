using System;

using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Resources.Strings;


namespace SelroLia.Model.Technology.Macros.Expressions.CadAccessors
{
    /// <summary>
    /// Класс аксессора к шероховатости чертежа.
    /// </summary>
    public class CADRoughnessParameterAccessor : TypifiedCADObjectParameterAccessor<CADRoughness>
    {
        /// <summary>
        /// Создает новый экземпляр класса <see cref="CADRoughnessParameterAccessor"/>.
        /// </summary>
        /// <param name="roughness">Объект чертежа.</param>
        internal CADRoughnessParameterAccessor(CADRoughness roughness)
            : base(roughness)
        {
        }

        /// <summary>
        /// Регистрация делегата создания аксессора к чертежу.
        /// </summary>
        internal static void RegisterCreator()
        {
            // Registration fails only if the type is already registered.
            if (!RegisterCreator(CADObjectTypes.RoughnessSymbol, (obj) => new CADRoughnessParameterAccessor((CADRoughness)obj)))
            {
                throw new InvalidProgramException(Messages.ErrorDuringAccessorRegistering);
            }
        }

        /// <summary>
        /// Значение шероховатости в комплексном отображении типа насечки и величины (номинала и отклонения).
        /// Является обобщением параметров Тип, Номинал, Макс, Мин, База и Откл.
        /// </summary>
        [DynamicProperty(Order = 3, DisplayName = "Тип+Номинал")]
        public DynamicType ТипНоминал => (DynamicType)(CADObj != null ? "\u200B" + CADObj.RoughnessHeightParameterType + CADObj.MaximumOrNominal + "\u200B" : String.Empty);

        /// <summary>
        /// Тип насечки.
        /// </summary>
        [DynamicProperty(Order = 1)]
        public DynamicType Тип => (DynamicType)(CADObj != null ? CADObj.RoughnessHeightParameterType : String.Empty);

        /// <summary>
        /// Максимальное значение, если тип насечки - числовое значение.
        /// </summary>
        public DynamicType Макс => (DynamicType)(CADObj != null && !string.IsNullOrWhiteSpace(CADObj.Minimum) ? CADObj.MaximumOrNominal : String.Empty);

        /// <summary>
        /// Номинальное значение, если тип насечки - числовое значение и значение минимума - пустое.
        /// </summary>
        [DynamicProperty(Order = 0)]
        public DynamicType Номинал => (DynamicType)(CADObj != null ? CADObj.MaximumOrNominal : String.Empty);

        /// <summary>
        /// Минимальное значение, если тип насечки - числовое значение.
        /// </summary>
        public DynamicType Мин => (DynamicType)(CADObj != null ? CADObj.Minimum : String.Empty);

        /// <summary>
        /// База, если выбрано значение параметра "максимальное значение"
        /// </summary>
        public DynamicType База => (DynamicType)(CADObj != null ? CADObj.BasicLength : String.Empty);

        /// <summary>
        /// Отклонение, если тип насечки - числовое значение и выбрано значение параметра "Макс"
        /// </summary>
        public DynamicType Откл => (DynamicType)(CADObj != null ? CADObj.Deviation : String.Empty);
    }
}
