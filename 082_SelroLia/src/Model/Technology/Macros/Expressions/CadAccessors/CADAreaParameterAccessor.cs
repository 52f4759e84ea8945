using System;

using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Resources.Strings;


namespace SelroLia.Model.Technology.Macros.Expressions.CadAccessors
{
    /// <summary>
    /// Класс аксессора к площади сложной фигуры.
    /// </summary>
    public class CADAreaParameterAccessor : TypifiedCADObjectParameterAccessor<CADArea>
    {
        /// <summary>
        /// Создает новый экземпляр класса <see cref="CADAreaParameterAccessor"/>.
        /// </summary>
        /// <param name="cadArea">Объект чертежа.</param>
        internal CADAreaParameterAccessor(CADArea cadArea)
            : base(cadArea)
        {
        }

        /// <summary>
        /// регистрация делегата создания аксессора к чертежу.
        /// </summary>
        internal static void RegisterCreator()
        {
            // A false result means the type was already taken, which is reported as an exception
            // at static initialization.
            if (!RegisterCreator(CADObjectTypes.Area, (obj) => new CADAreaParameterAccessor((CADArea)obj)))
            {
                throw new InvalidOperationException(Messages.ErrorDuringAccessorRegistering);
            }
        }

        /// <summary>
        /// Значение площади области.
        /// </summary>
        [DynamicProperty(Order = 0)]
        public DynamicType Площадь => (DynamicType)(CADObj?.Area ?? 0);

        /// <summary>
        /// Периметр сложной фигуры.
        /// </summary>
        [DynamicProperty(Order = 1)]
        public DynamicType Периметр => (DynamicType)(CADObj?.Perimeter ?? 0);
    }
}
